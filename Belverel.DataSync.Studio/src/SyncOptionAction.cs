/*
 * Copies the sync mode chosen in the UI into the shared settings as full or incremental
 * synchronisation, then clears the application status.
 */
using System;
using Belverel.DataSync;
using Belverel.DataSync.Studio.Actions;

internal sealed class SyncOptionAction : ActionBase
{
    public override ActionResult2 Execute(IUIContext context)
    {
        // Any mode other than the looked-up incremental value counts as full.
        bool incremental = context.GetSyncMode() == StringLookup.Get(-85468385);
        SynchronisationOption option = SyncSettings.GetInstance().GetSynchronisationOption();
        // Only a current setting of Full or Incremental is changed. Any other setting throws,
        // naming that setting in the message.
        if (option == SynchronisationOption.Full || option == SynchronisationOption.Incremental)
        {
            SyncSettings.GetInstance().SetSynchronisationOption(incremental ? SynchronisationOption.Incremental : SynchronisationOption.Full);
        }
        else
        {
            throw new InvalidOperationException(string.Format(StringLookup.Get(-85468183), SyncSettings.GetInstance().GetSynchronisationOption()));
        }
        context.SetApplicationStatus(null);
        return ActionResult2.Success;
    }
}
