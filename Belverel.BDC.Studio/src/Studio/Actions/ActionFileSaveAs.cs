/*
 * Save As action: it asks the user for a project file path, stores that path as the context's
 * current file name, and then writes the project through the inherited SaveProject. Cancelling the
 * dialog leaves the file name unchanged and saves nothing.
 */
using System.Windows.Forms;
using Belverel.BDC.Studio.Properties;

namespace Belverel.BDC.Studio.Actions
{
    class ActionFileSaveAs : ActionFileSave
    {

        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (SaveFileDialog dlgSave = new SaveFileDialog())
            {
                dlgSave.CheckPathExists = true;
                dlgSave.Filter = Resources.ProjectFileFilter;
                if (dlgSave.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    state.CurrentFileName = dlgSave.FileName;
                    SaveProject(state, state.CurrentFileName);
                }
            }
            // The status refresh and the Success result happen whether or not the dialog was
            // confirmed.
            state.UpdateApplicationStatus();
            return UIActionResult.Success;
        }
    }
}
