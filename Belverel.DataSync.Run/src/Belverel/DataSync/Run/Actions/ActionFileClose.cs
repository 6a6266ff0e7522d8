/*
 * Closes the current project by replacing it with a new empty one, asking first whether to save
 * when there are unsaved changes. A Yes answer runs the File.Save action from ActionFactory and
 * clears the project only if that save reports Success. A Cancel answer or a failed save returns
 * Failure and leaves the project open. A No answer discards the changes.
 */
using System.Windows.Forms;
using System.IO;

namespace Belverel.DataSync.Run.Actions
{
    class ActionFileClose : UIAction {

        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // This name appears in the prompt when the project has never been saved.
            string fileName = "Untitled.dsrun";

            if (!string.IsNullOrEmpty(state.Solution.SolutionFileName))
                fileName = Path.GetFileName(state.Solution.SolutionFileName);

            if (state.Dirty)
            {

                DialogResult dr = MessageBox.Show(state.MainForm, string.Format("Do you want to save your changes to [{0}] ?", fileName), Global.Instance.ApplicationName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (dr == System.Windows.Forms.DialogResult.No)
                {
					state.SolutionNew();
                    return UIActionResult.Success;
                }

                if (dr == System.Windows.Forms.DialogResult.Yes)
                {
                    UIAction action = ActionFactory.GetAction("File.Save");
                    UIActionResult result = action.ExecuteAppAction(state);
                    if (result == UIActionResult.Success)
                    {
						state.SolutionNew();
                        return UIActionResult.Success;
                    }
                }
                return UIActionResult.Failure;
            }

			state.SolutionNew();
            return UIActionResult.Success;

        }
       
    }
}
