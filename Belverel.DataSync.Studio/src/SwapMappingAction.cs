/*
 * Exchanges the two ends of the sync. The current source reader becomes the destination, the
 * destination reader becomes the source, and the schema map is replaced by its swapped form.
 */
using Belverel.DataSync.Studio.Actions;

internal sealed class SwapMappingAction : ActionBase
{
    public SwapMappingAction()
    {
    }

    public override ActionResult2 Execute(IUIContext ui)
    {
        var currentsource = SyncSettings.GetInstance().GetSourceReader();
        var currenttarget = SyncSettings.GetInstance().GetDestinationReader();
        // The swapped map is taken before either reader is reloaded, so it reflects the schema as
        // it stood before the swap.
        var currentmap = ui.GetDataSchema(false).ToSwappedMap();

        ui.LoadDataDestination(currentsource);
        ui.LoadDataSource(currenttarget);
        ui.LoadMap(currentmap);

        return ActionResult2.Undefined;
    }
}
