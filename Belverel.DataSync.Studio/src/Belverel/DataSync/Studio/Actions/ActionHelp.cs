using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Belverel.Licensing;

namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// Opens a folder or a web page with the desktop's default handler.
    /// </summary>
    internal static class ShellOpen
    {
        public static UIActionResult Open(IUIContext state, string target)
        {
            try
            {
                if (!target.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !Directory.Exists(target))
                    Directory.CreateDirectory(target);
                Start(target);
                return UIActionResult.Success;
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(state.MainForm, $"{target}\r\n\r\n{ex.Message}", Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return UIActionResult.Failure;
            }
        }

        /// <summary>
        /// Opens a folder in the file manager (explorer.exe on Windows; xdg-open on Linux, where Mono's shell
        /// execute would try to run the folder itself) or anything else with its default handler.
        /// </summary>
        public static void Start(string target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix && Directory.Exists(target))
                Process.Start(new ProcessStartInfo("xdg-open", $"\"{target}\"") { UseShellExecute = false });
            else
                Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }
    }

    internal class ActionOpenConnectionLibraryFolder : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state) => ShellOpen.Open(state, Project.Current.ConnectionRegistry?.RegistryPath ?? ProductInfo.ConnectionRegistryPath);
    }

    internal class ActionOpenConnectorFolder : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state) => ShellOpen.Open(state, ProductInfo.ConnectorPath);
    }

    internal class ActionOpenSchemaCacheFolder : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state) => ShellOpen.Open(state, ProductInfo.SchemaCachePath);
    }

    /// <summary>
    /// Help pages: their addresses are settings (ApplicationSettings), which point at this machine.
    /// </summary>
    internal class ActionHelpContents : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state) => ShellOpen.Open(state, Global.Instance.ApplicationSettings.HelpUrl);
    }

    internal class ActionHelpSupport : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state) => ShellOpen.Open(state, Global.Instance.ApplicationSettings.SupportUrl);
    }

    internal class ActionHelpCheckUpdates : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state) => ShellOpen.Open(state, Global.Instance.ApplicationSettings.UpdatesUrl);
    }

    /// <summary>
    /// Help > Register License: the licence dialog; LicenseRefresh when a licence is now in place.
    /// </summary>
    internal class ActionHelpActivateLicense : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (var f = new FRegisterLicenseKey())
            {
                f.ShowDialog(state.MainForm);
            }

            var license = MyLicenseProvider.GetLicense();
            return license != null && !license.IsUnlicensed ? UIActionResult.LicenseRefresh : UIActionResult.Failure;
        }
    }

    /// <summary>
    /// Help > About: product, version and licence details.
    /// </summary>
    internal class ActionHelpAbout : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            var license = MyLicenseProvider.GetLicense();
            var text = $"{Properties.Resources.ApplicationName}\r\n{StringTable.FAbout_Version}{typeof(ActionHelpAbout).Assembly.GetName().Version}\r\n\r\n";
            if (license != null)
            {
                text += $"{StringTable.FAbout_License_Type} {(license.IsUnlicensed ? "Unlicensed" : license.IsTrial ? StringTable.FAbout_Trial : license.Title)}\r\n";
                if (!license.IsUnlicensed)
                {
                    text += $"{StringTable.FAbout_License_Key} {license.LicenseKey}\r\n";
                    text += $"{StringTable.FAbout_License_Expires} {(license.Expires == DateTime.MaxValue ? StringTable.FAbout_No_Expiry_Date : license.Expires.ToShortDateString())}\r\n";
                }
            }

            using (var f = new Form { Text = StringTable.FAbout_About, ClientSize = new Size(420, 200), StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(332, 164) };
                f.Controls.Add(new Label { Text = text, Location = new Point(12, 12), Size = new Size(396, 140) });
                f.Controls.Add(ok);
                f.AcceptButton = ok;
                f.ShowDialog(state.MainForm);
            }

            return UIActionResult.Success;
        }
    }
}
