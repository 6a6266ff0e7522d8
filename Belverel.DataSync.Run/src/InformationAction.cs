/*
 * Shows the about dialog modally over the main form, filled with AppContext's license details. It
 * reports DataUpdated every time the dialog closes.
 */
using System.Windows.Forms;
using Belverel.DataSync.Run.Actions;

// ReSharper disable once CheckNamespace
internal sealed class InformationAction : UiAction
{
    public InformationAction()
    {
    }

    public override ActionResult Execute(IUIContext context)
    {
        using (var dialog = new AboutDialog(AppContext.GetLicenseDetails()))
        {
            dialog.ShowDialog(context.MainForm);
        }

        return ActionResult.DataUpdated;
    }
}
