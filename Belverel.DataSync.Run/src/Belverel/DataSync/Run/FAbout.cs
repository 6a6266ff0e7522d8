/*
 * Builds the About dialog. The parameterless constructor fills in the version, runtime and
 * application name and clears the license fields. The license constructor chains to it and then
 * fills those fields from the license. The OK button closes the form, and clicking the link starts
 * an external process with the link text, ignoring any failure.
 */
using System;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.Licensing;

namespace Belverel.DataSync.Run
{
    public partial class FAbout : Form
    {
        public FAbout()
        {
            InitializeComponent();

            UIFontHelper.SetFont(this);

            this.Text = "About";
            // The version is printed with all four parts, for example 2.1.0.345.
            labelVersion.Text = "Version: " + this.GetType().Assembly.GetName().Version.ToString(4);
            // ImageRuntimeVersion is the runtime the assembly was built against, such as
            // v4.0.30319, not necessarily the one that is running it.
            labelFrameworkVersion.Text = ".NET Framework: " + this.GetType().Assembly.ImageRuntimeVersion.ToString();
            label1.Text = Belverel.DataSync.Run.Global.Instance.ApplicationName;
            linkWebSite.Text = "http://www.vendor.example";
            labelLicenseType.Text = string.Empty;
            labelLicenseKey.Text = string.Empty;
            labelExpires.Text = string.Empty;
            labelSubscription.Text = string.Empty;

            //Geometry
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        internal FAbout(StdEditionLicense license) : this()
        {
            labelLicenseType.Text = string.Empty;

            if (license is TrialLicense)
            {
                labelLicenseType.Text = "Trial";
            }
            else if (license is StdEditionLicense)
            {
                var stdlicense = license as StdEditionLicense;

                // Fewer than three users is shown as a single-user license: Users 2 gives "Single
                // User License", while Users 5 gives "5 User Floating License".
                if (stdlicense.Users < 3)
                    labelLicenseType.Text = "Single User License";
                else
                    labelLicenseType.Text = String.Format("{0} User Floating License", stdlicense.Users);

                // The subscription date is filled only in this branch; for a trial it stays empty,
                // as the chained constructor left it.
                labelSubscription.Text = stdlicense.MaintenanceExpires.ToString("dd MMMM yyyy");
            }

            labelLicenseKey.Text = license.LicenseKey;

            // DateTime.MaxValue marks a license with no expiry. Any other date is shown as the
            // day, the full month name and a four-digit year.
            if (license.Expires == DateTime.MaxValue)
            {
                labelExpires.Text = "No Expiry Date";
            }
            else
            {
                labelExpires.Text = license.Expires.ToString("dd MMMM yyyy");
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void linkWebSite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Any failure to start the process is swallowed, so a click on the link raises no
                // error.
                System.Diagnostics.Process.Start("iexplore.exe", linkWebSite.Text);
            }
            catch
            {
            }
        }
    }
}
