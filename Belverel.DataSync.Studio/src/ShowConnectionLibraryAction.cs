/*
 * Opens the connection library window, passing true, and always reports success without checking
 * the result.
 */
using Belverel.DataSync.Studio.Actions;

sealed class ShowConnectionLibraryAction : ActionBase
{
    public ShowConnectionLibraryAction()
        : base()
    {
    }

    public override ActionResult2 Execute(IUIContext actions)
    {
        actions.ShowConnectionLibraryWindow(true);

        return ActionResult2.Success;
    }
}
