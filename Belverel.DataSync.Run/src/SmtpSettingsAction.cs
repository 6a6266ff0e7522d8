using System.Windows.Forms;
using Belverel.DataSync.Run.Actions;

// ReSharper disable once CheckNamespace
internal sealed class SmtpSettingsAction : UiAction
{
    /// <summary>
    /// Stateless; all state lives in the mail settings of AppEnvironment.Current().
    /// </summary>
    public SmtpSettingsAction()
    {
    }

    /// <summary>
    /// Loads the dialog from the stored mail settings and writes them back only when the user
    /// confirms with OK.
    /// </summary>
    public override ActionResult Execute(IUIContext context)
    {
        using (var dlg = new SmtpSettingsDialog())
        {
            // SMTP Server
            dlg.SetServer(AppEnvironment.Current().GetMailSettings().SMTPServer);

            // SMTP Port
            dlg.SetPort(AppEnvironment.Current().GetMailSettings().SMTPPort);

            // SMTP Use SSL
            dlg.SetUseSsl(AppEnvironment.Current().GetMailSettings().SMTPUseSSL);

            // SMTP Username
            dlg.SetUserName(AppEnvironment.Current().GetMailSettings().SMTPUsername);

            // SMTP Password
            dlg.SetPassword(AppEnvironment.Current().GetMailSettings().SMTPPassword);

            // The dialog's logging checkbox is bound to the logging setting, and is read back
            // into it below.
            dlg.SetEnableLogging(AppEnvironment.Current().GetMailSettings().LogToSolution());

            if (dlg.ShowDialog(context.MainForm) == DialogResult.OK)
            {
                // SMTP Server
                AppEnvironment.Current().GetMailSettings().SetSmtpServer(dlg.GetServer());

                // SMTP Port
                AppEnvironment.Current().GetMailSettings().SetSmtpPort(dlg.GetPort());

                // SMTP Use SSL
                AppEnvironment.Current().GetMailSettings().SetSmtpUseSsl(dlg.GetUseSsl());

                // SMTP Username
                AppEnvironment.Current().GetMailSettings().SetSmtpUsername(dlg.GetUserName());

                // SMTP Password
                AppEnvironment.Current().GetMailSettings().SetSmtpPassword(dlg.GetPassword());

                AppEnvironment.Current().GetMailSettings().SetLogToSolution(dlg.GetEnableLogging());

                // Every setter runs before this single save, so a cancelled dialog leaves the
                // stored settings untouched.
                AppEnvironment.Current().GetMailSettings().SaveSettings();

                return ActionResult.DataUpdated;
            }
        }
        // Reached on any result other than OK, including Cancel and closing the window.
        return ActionResult.NoAction;
    }
}
