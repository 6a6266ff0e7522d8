/*
 * A menu action that closes the UI context and always reports success.
 */
using System.Windows.Forms;

namespace Belverel.BDC.Studio.Actions
{
    internal class ActionFileExit : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            state.Close();
            return UIActionResult.Success;
        }
    }
}
