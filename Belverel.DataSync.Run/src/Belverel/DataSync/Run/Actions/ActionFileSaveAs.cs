/*
 * Always asks for a new .dsrun path, then writes the project through SaveProject, inherited from
 * ActionFileSave, and clears the Dirty flag.
 */
using System.Windows.Forms;

namespace Belverel.DataSync.Run.Actions
{
    class ActionFileSaveAs : ActionFileSave
    {
        
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "Data Sync Run Files (*.dsrun)|*.dsrun";
                dlg.CheckPathExists = true;
                dlg.Title = "Save Project";

                if (dlg.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    SaveProject(state, dlg.FileName);
                    state.Dirty = false;
                    return UIActionResult.Success;
                }
            }

           // Cancelling the dialog writes nothing and leaves Dirty unchanged.
           return UIActionResult.Failure;
        }



    }
}
