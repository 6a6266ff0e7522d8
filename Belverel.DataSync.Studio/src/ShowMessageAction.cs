/*
 * Shows an error-titled message box with the stored text formatted into it, and always returns
 * Cancel.
 */
using CoreS = Belverel.DataSync.Studio.Actions;
using Shared = Belverel.DataSync.Shared;
using System.Windows.Forms;

internal sealed class ShowMessageAction : ActionBase
{
    /// <summary>
    /// Set by the constructor or SetMessage, and read by GetCapturedException for the message.
    /// </summary>
    string _packageFileName;

    public ShowMessageAction(string packageFileName)
    {
        this.SetMessage(packageFileName);
    }

    public string GetCapturedException()
    {
        return this._packageFileName;
    }

    public void SetMessage(string packageFileName)
    {
        this._packageFileName = packageFileName;
    }

    public override ActionResult2 Execute(CoreS.IUIContext context)
    {
        MessageBox.Show(context.MainForm, string.Format(Shared.RS.Source3003, this.GetCapturedException()), Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

        return ActionResult2.Cancel;
    }
}
