/*
 * Closes the UI context through state.Close and reports Success unconditionally.
 */
namespace Belverel.DataSync.Studio.Actions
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
