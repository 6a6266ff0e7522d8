/*
 * Asks whether to save unsaved changes. It reports Success when the caller may go on to discard
 * the current project and Failure when the user cancels; it closes nothing itself.
 */
using System.IO;
using System.Windows.Forms;
using Belverel.DataSync.Studio.Properties;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionFileClose : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // A project that was never saved has no file name, so the prompt shows this
            // placeholder. Otherwise only the file part is shown, e.g. a project at
            // C:\Work\sales.dsprj appears as [sales.dsprj].
            string filename = "Untitled.dsprj";
            
            if (!string.IsNullOrEmpty(Project.Current.FileName))
            {
                filename = Path.GetFileName(Project.Current.FileName);
            }

            UIActionResult uiActionResult;

            if (state.IsDirty())
            {
                DialogResult dialogResult = MessageBox.Show(state.MainForm, $"Do you want to save your changes to [{filename}] ?", Resources.ApplicationName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                
                if (dialogResult == DialogResult.No)
                {
                    uiActionResult = UIActionResult.Success;
                } 
                else if (dialogResult == DialogResult.Yes)
                {
                    // Yes defers to the File.Save action, so whatever that save returns, including
                    // Failure, becomes this action's result.
                    uiActionResult = ActionFactory.GetAction("File.Save").ExecuteAppAction(state);
                } 
                else
                {
                    uiActionResult = UIActionResult.Failure;
                }
            } 
            else
            {
                uiActionResult = UIActionResult.Success;
            }

            return uiActionResult;
        }
    }
}
