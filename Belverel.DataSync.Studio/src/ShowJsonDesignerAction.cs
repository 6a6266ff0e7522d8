/*
 * An action that asks the UI context to open the JSON designer window and always returns
 * Undefined.
 */
using Belverel.DataSync.Studio.Actions;

internal sealed class ShowJsonDesignerAction : ActionBase
{
    public ShowJsonDesignerAction()
    {
    }

    public override ActionResult2 Execute(IUIContext ui)
    {
        ui.ShowJsonDesignerWindow();
        return ActionResult2.Undefined;
    }
}
