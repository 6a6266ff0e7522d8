/*
 * Shows a modal WinForms dialog where the user types a license key or imports a license file, and
 * passes either one to a MyLicenseProvider. The constructor fills the box with any key the
 * provider already holds and wires text events to UpdateView, which fills the read-only client ID
 * box only for keys of one shape. OK first checks that a network is available, then asks the
 * provider to install the trimmed key and reports failures or exceptions in message boxes. A
 * successful key install or file import sets DialogResult.OK and closes the dialog.
 */
using System;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Belverel.DataSync.Studio;
using Belverel.DataSync.Studio.Properties;

namespace Belverel.Licensing
{
    internal class FRegisterLicenseKey : Form
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox textLicense;
        private Button buttonOK;
        private Button buttonCancel;
        private TextBox textClientID;
        private Label label2;
        private Button buttonInstallLicense;

        /// <summary>
        /// A single provider instance serves the constructor, UpdateView and both install paths, so
        /// TryGetReason reads the state left by the failed TryInstallKey call on this same object.
        /// </summary>
        private readonly MyLicenseProvider provider = new MyLicenseProvider();

        public FRegisterLicenseKey()
        {
            InitializeComponent();
            UIHelper.SetDialogDefaults(this);
            UIHelper.SetFont(this);

            textLicense.Text = provider.TryGetLicenseKey();
            // Selecting the whole prefilled key lets the first keystroke replace it.
            textLicense.Select(0, textLicense.Text.Length);

            textLicense.LostFocus += textLicense_LostFocus;
            // TextChanged reuses the LostFocus handler, so the client ID is recomputed on every
            // edit and not only when focus leaves.
            textLicense.TextChanged += textLicense_LostFocus;

            UpdateView();
        }

        private void textLicense_LostFocus(object sender, EventArgs e)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // The test uses the untrimmed text and ignores case: a 14-character key ending in "-q"
            // gets a client ID, while a 12-character one gets an empty box because the length must
            // exceed 12.
            textClientID.Text = textLicense.Text.Length > 12 &&
                                textLicense.Text.EndsWith("-Q", StringComparison.OrdinalIgnoreCase)
                                    ? MyLicenseProvider.MachineHash(textLicense.Text)
                                    : string.Empty;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                // With no network available, the method returns before the provider is called, so
                // nothing is installed and the text is left as typed.
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    MessageBox.Show(this,
                        "Sorry, an Internet connection is required to download the License file.",
                        Text, MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);

                    return;
                }

                // Surrounding spaces are trimmed here, though UpdateView still judges the
                // untrimmed text.
                if (provider.TryInstallKey(textLicense.Text.Trim(), true))
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    var reason = provider.TryGetReason();

                    // A null or blank reason falls back to the generic message.
                    if (!String.IsNullOrWhiteSpace(reason))
                    {
                        MessageBox.Show(this,
                            $"Sorry, your license key is invalid.\r\n\r\n{reason}",
                            Text, MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(this,
                        "Sorry, your license key is invalid please check that you have entered the right key.",
                        Text, MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    }

                    textLicense.Select(0, textLicense.Text.Length);
                }
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show(this,
                    $"Sorry, you do not have enough permission to install the license key please try running {Resources.ApplicationName} as an Administrator.",
                    Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception)
            {
                MessageBox.Show(this,
                    "Sorry, unable to validate your license key please check that you have entered the right key.",
                    Text, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                textLicense.Select(0, textLicense.Text.Length);
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonInstallLicense_Click(object sender, EventArgs e)
        {
            using (var openFileDialog = new OpenFileDialog())
            {
                // The "All Files" entry still lets non-XML files through to the provider.
                openFileDialog.Filter = @"Belverel License File (*.xml)|*.xml|All Files (*.*)|*.*";
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.Title = @"Open License";

                if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    if (provider.TryInstallLicenseFile(openFileDialog.FileName, false))
                    {
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                    else
                    {
                        // A failed file import shows the same text as a bad typed key and leaves
                        // the dialog open.
                        MessageBox.Show(this,
                            "Sorry, your license key is invalid please check that you have entered the right key.",
                            Text, MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);
                    }
                }
            }
        }

        /// <summary>
        /// Only the designer container is disposed here; the provider field is not.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            textLicense = new TextBox();
            buttonOK = new Button();
            buttonCancel = new Button();
            textClientID = new TextBox();
            label2 = new Label();
            buttonInstallLicense = new Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(13, 13);
            label1.Name = "label1";
            label1.Size = new Size(114, 13);
            label1.TabIndex = 0;
            label1.Text = "Enter your license key:";
            // 
            // textLicense
            // 
            textLicense.Location = new Point(16, 42);
            textLicense.Name = "textLicense";
            textLicense.Size = new Size(404, 20);
            textLicense.TabIndex = 1;
            // 
            // buttonOK
            // 
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.Location = new Point(251, 154);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 5;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += buttonOK_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(345, 154);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 6;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonCancel_Click;
            // 
            // textClientID
            // 
            textClientID.Location = new Point(82, 81);
            textClientID.Name = "textClientID";
            textClientID.ReadOnly = true;
            textClientID.Size = new Size(201, 20);
            textClientID.TabIndex = 3;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(16, 84);
            label2.Name = "label2";
            label2.Size = new Size(50, 13);
            label2.TabIndex = 2;
            label2.Text = "Client ID:";
            // 
            // buttonInstallLicense
            // 
            buttonInstallLicense.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonInstallLicense.Location = new Point(19, 154);
            buttonInstallLicense.Name = "buttonInstallLicense";
            buttonInstallLicense.Size = new Size(144, 23);
            buttonInstallLicense.TabIndex = 4;
            buttonInstallLicense.Text = "Import License File";
            buttonInstallLicense.UseVisualStyleBackColor = true;
            buttonInstallLicense.Click += buttonInstallLicense_Click;
            // 
            // FRegisterLicenseKey
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(432, 189);
            Controls.Add(buttonInstallLicense);
            Controls.Add(label2);
            Controls.Add(textClientID);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(textLicense);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "FRegisterLicenseKey";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Register License Key";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
