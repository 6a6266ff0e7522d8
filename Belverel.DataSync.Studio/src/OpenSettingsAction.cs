/*
 * Opens AboutDialog2 over the main form, passing the cached license, then disposes it and reports
 * no result.
 */
using Belverel.DataSync.Studio.Actions;

internal sealed class OpenSettingsAction : ActionBase
{
    public OpenSettingsAction()
    {
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        using (var dialog = new AboutDialog2(LicenseCache.GetLicense()))
        {
            dialog.ShowDialog(context.MainForm);
        }

        return ActionResult2.None;
    }
}
