/*
 * Shows a modal copy-data form built from the context's sync changes, and returns Success only
 * when that form closes with OK. The form is disposed either way.
 */
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    class ActionSyncChanges : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (var copyData = new FCopyData(state.GetSyncChanges()))
            {
                if (copyData.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    return UIActionResult.Success;
                }
            }
            return UIActionResult.Failure;
        }
    }
}
