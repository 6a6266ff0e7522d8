/*
 * Prepares a blank project. Unsaved changes go through the File.Close prompt, and a cancel or
 * failed save stops here; otherwise a new project is created and marked clean.
 */
namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionFileNew : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (state.IsDirty() && ActionFactory.GetAction("File.Close").ExecuteAppAction(state) != UIActionResult.Success)
            {
                return UIActionResult.Failure;
            }

            state.NewProject(string.Empty, string.Empty, string.Empty, true, true, false, string.Empty, true, false, null, null, null);
            state.Dirty(false);

            return UIActionResult.Success;
        }
    }
}
