/*
 * Copies the SMTP and event-logging settings from the shared application settings into the options
 * dialog. On OK it writes every field back and saves them. Nothing is written unless the dialog
 * returns OK, so cancelling discards any edits made in the dialog.
 */
using System.Windows.Forms;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.Actions
{
    class ActionToolsOptions : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (FOptions f = new FOptions())
            {
                //Setup Options
                f.SMTPServer = Global.Instance.ApplicationSettings.SMTPServer;
                f.SMTPServerPort = Global.Instance.ApplicationSettings.SMTPPort;
                f.SMTPServerUseSSL = Global.Instance.ApplicationSettings.SMTPUseSSL;
                f.SMTPUsername = Global.Instance.ApplicationSettings.SMTPUsername;
                f.SMTPPassword = Global.Instance.ApplicationSettings.SMTPPassword;
                f.LogEventsToWindowsApplicationLog = Global.Instance.ApplicationSettings.LogEventsToWindowsApplicationLog;

                if (f.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    //Change Options
                    Global.Instance.ApplicationSettings.SMTPServer = f.SMTPServer;
                    Global.Instance.ApplicationSettings.SMTPPort = f.SMTPServerPort;
                    Global.Instance.ApplicationSettings.SMTPUseSSL = f.SMTPServerUseSSL;
                    Global.Instance.ApplicationSettings.SMTPUsername = f.SMTPUsername;
                    Global.Instance.ApplicationSettings.SMTPPassword = f.SMTPPassword;
                    Global.Instance.ApplicationSettings.LogEventsToWindowsApplicationLog = f.LogEventsToWindowsApplicationLog;
                    // Save runs only after all six fields are assigned, so the stored settings are
                    // written as one consistent set.
                    Global.Instance.ApplicationSettings.Save();

                    return UIActionResult.Success;
                }
            }
            // Cancelling or closing the dialog returns Failure and leaves the settings unchanged.
            return UIActionResult.Failure;
        }        
    }
}
