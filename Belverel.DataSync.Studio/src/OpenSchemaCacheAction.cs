/*
 * Starts an external process whose arguments hold the schema cache path, then returns result e.
 */
using Belverel.DataSync;
using Belverel.DataSync.Studio.Actions;
using System.Diagnostics;

internal sealed class OpenSchemaCacheAction : ActionBase
{
    public override ActionResult2 Execute(IUIContext context)
    {
        Process.Start(StringLookup.o(-85460651), string.Format(StringLookup.o(-85468980), ProductInfo.SchemaCachePath));
        return ActionResult2.e;
    }
}
