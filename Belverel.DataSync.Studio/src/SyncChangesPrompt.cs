/*
 * Checks pending sync changes from the UI context against the license limit for the current sync
 * option, then shows them in a dialog and returns Ok only when the user confirms.
 */
using System.Windows.Forms;
using Belverel.DataSync.Studio.Actions;

internal sealed class SyncChangesPrompt : ActionBase
{
    public SyncChangesPrompt()
    {
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        ICompareValidator syncChanges = context.GetSyncChanges();
        // The license dialog is shown only when the limit is exceeded; any result but Cancel
        // continues to the changes dialog.
        if (LicenseCache.GetLicense().IsLimitExceeded(SyncSettings.GetInstance().GetSynchronisationOption(), syncChanges.Prepare()) && this.ShowLicenseDialog(context) == ActionResult2.Cancel)
        {
            return ActionResult2.Cancel;
        }

        using (SyncChangesDialog dialog = new SyncChangesDialog(syncChanges))
        {
            if (dialog.ShowDialog(context.MainForm) == DialogResult.OK)
            {
                return ActionResult2.Ok;
            }
        }

        return ActionResult2.Cancel;
    }
}
