/*
 * Action that starts a process with arguments formatted from the connector path, and returns
 * Success without waiting for that process or checking its outcome.
 */
using System.Diagnostics;
using Belverel.DataSync.Studio.Actions;

internal sealed class OpenConnectorFolderAction : ActionBase
{
    public OpenConnectorFolderAction()
    {
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        Process.Start(StringLookup.o(-85460651), string.Format(StringLookup.o(-85468980), (object)Belverel.DataSync.ProductInfo.ConnectorPath));
        return ActionResult2.Success;
    }
}
