using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belverel.Licensing;

namespace Belverel.BDC.Studio
{
    /// <summary>
    /// Shown at start-up without a full licence: tells the trial state, offers to register a key,
    /// and lets the user continue only while a licence (trial or full) is valid. Exit cancels.
    /// </summary>
    class FTrialDisplay : Form
    {
        private readonly string applicationName;
        private readonly Label labelStatus;
        private readonly Button buttonContinue;
        private StdEditionLicense license;

        public FTrialDisplay(StdEditionLicense license, string applicationName)
        {
            this.applicationName = applicationName;
            Text = applicationName;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(420, 150);
            UIHelper.SetDialogDefaults(this);

            labelStatus = new Label();
            labelStatus.Location = new Point(12, 12);
            labelStatus.Size = new Size(396, 80);

            buttonContinue = new Button();
            buttonContinue.Text = "Continue";
            buttonContinue.Location = new Point(171, 110);
            buttonContinue.DialogResult = DialogResult.OK;

            Button buttonRegister = new Button();
            buttonRegister.Text = "Register...";
            buttonRegister.Location = new Point(252, 110);
            buttonRegister.Click += buttonRegister_Click;

            Button buttonExit = new Button();
            buttonExit.Text = "Exit";
            buttonExit.Location = new Point(333, 110);
            buttonExit.DialogResult = DialogResult.Cancel;

            Controls.AddRange(new Control[] { labelStatus, buttonContinue, buttonRegister, buttonExit });
            CancelButton = buttonExit;

            ShowLicense(license);
        }

        private void ShowLicense(StdEditionLicense lic)
        {
            license = lic;
            if (lic == null)
            {
                labelStatus.Text = string.Format("{0} is not licensed and its trial period is not active.\n\nRegister a licence key to continue.", applicationName);
            }
            else if (lic is TrialLicense)
            {
                labelStatus.Text = string.Format("This is a trial version of {0}.\n\nThe trial ends on {1:D}.", applicationName, lic.Expires);
            }
            else
            {
                labelStatus.Text = string.Format("{0} is licensed.", applicationName);
            }
            buttonContinue.Enabled = lic != null;
            AcceptButton = lic != null ? buttonContinue : null;
        }

        private void buttonRegister_Click(object sender, EventArgs e)
        {
            using (FRegisterLicenseKey f = new FRegisterLicenseKey(license))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    ShowLicense(new MyLicenseProvider().GetLicense(null, typeof(FMain), null, false) as StdEditionLicense);
                }
            }
        }
    }
}
