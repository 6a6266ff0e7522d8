using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.Licensing;
using Belverel.BDC.Studio.Properties;

namespace Belverel.BDC.Studio
{
    /// <summary>
    /// Takes a licence key and installs it through the licence provider, which accepts only a
    /// valid key; OK is returned only when the key was installed.
    /// </summary>
    class FRegisterLicenseKey : Form
    {
        private readonly TextBox textKey;

        public FRegisterLicenseKey(StdEditionLicense currentLicense)
        {
            Text = "Register Licence Key";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(420, 150);
            UIHelper.SetDialogDefaults(this);

            Label current = new Label();
            current.Location = new Point(12, 12);
            current.Size = new Size(396, 30);
            current.Text = currentLicense == null ? "No licence is installed."
                : currentLicense is TrialLicense ? string.Format("Trial licence, expires {0:d}.", currentLicense.Expires)
                : string.Format("Licensed ({0}).", currentLicense.LicenseKey);

            Label label = new Label();
            label.Location = new Point(12, 48);
            label.Size = new Size(396, 16);
            label.Text = "Licence key:";

            textKey = new TextBox();
            textKey.Location = new Point(12, 66);
            textKey.Size = new Size(396, 20);

            Button ok = new Button();
            ok.Text = "Register";
            ok.Location = new Point(252, 110);
            ok.Click += ok_Click;

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.Location = new Point(333, 110);
            cancel.DialogResult = DialogResult.Cancel;

            Controls.AddRange(new Control[] { current, label, textKey, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            MyLicenseProvider provider = new MyLicenseProvider();
            if (provider.TryInstallKey(textKey.Text.Trim()))
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show(this, "The licence key is not valid.", Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
