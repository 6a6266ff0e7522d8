/*
 * Shows the main form, then an FInstall dialog. On OK it starts the bundled web installer
 * executable from the application directory through the shell and reports Success; otherwise it
 * reports Failure.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionFileInstall : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            state.MainForm.Show();

            using (FInstall fInstall = new FInstall())
            {
                if (fInstall.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // Process.Start returns once the process is launched, so Success means the
                    // installer started, not that it finished.
                    Process.Start(new ProcessStartInfo(Path.Combine(Global.Instance.ApplicationDirectory, "Belverel.Console.Web.Installer.exe"))
                    {
                        UseShellExecute = true,
                        LoadUserProfile = true
                    });

                    return UIActionResult.Success;
                }
            }

            return UIActionResult.Failure;
        }
    }
}
