/*
 * Shows a modal item list over a new certificate manager and returns Success however the dialog is
 * closed.
 */
using Belverel.DataSync.Studio.Actions;

internal sealed class OpenOptionsAction : ActionBase
{
    public override ActionResult2 Execute(IUIContext context)
    {
        using (var form = new ItemListForm(new CertificateManager()))
        {
            form.ShowDialog(context.MainForm);
        }

        return ActionResult2.Success;
    }
}
