using System.Drawing;
using System.Windows.Forms;
using Belverel.Licensing;
using Belverel.BDC.Studio.Properties;

namespace Belverel.BDC.Studio
{
    /// <summary>
    /// Application name, version and the licence state.
    /// </summary>
    class FAbout : Form
    {
        public FAbout(StdEditionLicense license)
        {
            Text = "About " + Resources.ApplicationName;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(360, 150);
            UIHelper.SetDialogDefaults(this);

            Label title = new Label();
            title.Location = new Point(12, 12);
            title.Size = new Size(336, 24);
            title.Font = new Font(SystemFonts.DialogFont, FontStyle.Bold);
            title.Text = Resources.ApplicationName;

            Label version = new Label();
            version.Location = new Point(12, 40);
            version.Size = new Size(336, 18);
            version.Text = "Version " + GetType().Assembly.GetName().Version;

            Label licence = new Label();
            licence.Location = new Point(12, 62);
            licence.Size = new Size(336, 40);
            if (license == null)
                licence.Text = "Not licensed.";
            else if (license is TrialLicense)
                licence.Text = string.Format("Trial licence, expires {0:D}.", license.Expires);
            else
                licence.Text = string.Format("Licence key: {0}", license.LicenseKey);

            Button ok = new Button();
            ok.Text = "OK";
            ok.Location = new Point(273, 115);
            ok.DialogResult = DialogResult.OK;

            Controls.AddRange(new Control[] { title, version, licence, ok });
            AcceptButton = ok;
            CancelButton = ok;
        }
    }
}
