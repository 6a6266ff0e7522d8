/*
 * First page of the create-list wizard: it takes a SharePoint site URL and a logon choice and
 * turns them into the SharePointConnection stored on the shared controller. The URL box is
 * prefilled from the recent provider settings when the page is activated. Next is enabled whenever
 * the box holds text. The connection is built only when Next is pressed, so edits made before that
 * point are what gets used.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync.Wizard;
using SharePointSchemaNavigator;
using Belverel.DataSync.Providers.SharePoint;

namespace Belverel.DataSync.Studio.Wizards.CreateSharePointList.Pages
{
    public class ListPageServer : ListInternalWizardPage
    {
        private System.ComponentModel.IContainer components;
        private TextBox textSharePointUrl;
        protected GroupBox groupBox1;
        protected Label labelPassword;
        protected TextBox textPassword;
        protected Label labelUserName;
        protected TextBox textUserName;
        protected RadioButton radioCredentials;
        protected RadioButton radioWindows;
        protected Label label1;
        protected Label label2;
        protected TextBox textDomain;

        /// <summary>
        /// Reads the recent settings kept in Global.Instance, and the URL prefill comes from here.
        /// </summary>
        private RecentSettingsManager RecentSettings = new RecentSettingsManager(Global.Instance.RecentProviderSettings);

        public ListPageServer()
        {
            InitializeComponent();
        }

        public override void OnSetActive(System.ComponentModel.CancelEventArgs e)
        {
            base.OnSetActive(e);

            // The "as string" cast yields null when the setting is missing or not a string, and
            // the TextBox then shows empty text, which disables Next.
            this.textSharePointUrl.Text = RecentSettings.GetSetting("SharePointListDataSourceReader.ListUrl", typeof(string)) as string;

            UpdateView();
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            SharePointConnection connection = new SharePointConnection();

            connection.Url = Utility.GetCleanServerPath(textSharePointUrl.Text);

            // Only the Credentials choice copies the user name, password and domain. With Current
            // User these stay at the connection's defaults.
            if (radioCredentials.Checked)
            {
                connection.UserName = this.textUserName.Text;
                connection.Password = this.textPassword.Text;
                connection.Domain = this.textDomain.Text;
            }

            // The next page reads this connection when it builds its navigator, so it must be set
            // before base.OnWizardNext.
            SharedData.Connection = connection;

            base.OnWizardNext(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Generated Code

        private void InitializeComponent()
        {
            this.textSharePointUrl = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textDomain = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.radioCredentials = new System.Windows.Forms.RadioButton();
            this.radioWindows = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textSharePointUrl
            // 
            this.textSharePointUrl.Location = new System.Drawing.Point(92, 85);
            this.textSharePointUrl.Name = "textSharePointUrl";
            this.textSharePointUrl.Size = new System.Drawing.Size(331, 20);
            this.textSharePointUrl.TabIndex = 14;
            this.textSharePointUrl.TextChanged += new System.EventHandler(this.textSharePointUrl_TextChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.textDomain);
            this.groupBox1.Controls.Add(this.labelPassword);
            this.groupBox1.Controls.Add(this.textPassword);
            this.groupBox1.Controls.Add(this.labelUserName);
            this.groupBox1.Controls.Add(this.textUserName);
            this.groupBox1.Controls.Add(this.radioCredentials);
            this.groupBox1.Controls.Add(this.radioWindows);
            this.groupBox1.Location = new System.Drawing.Point(92, 111);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(331, 161);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Log on to the server";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(55, 133);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(46, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Domain:";
            // 
            // textDomain
            // 
            this.textDomain.Location = new System.Drawing.Point(112, 130);
            this.textDomain.Name = "textDomain";
            this.textDomain.Size = new System.Drawing.Size(192, 20);
            this.textDomain.TabIndex = 7;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(49, 107);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 4;
            this.labelPassword.Text = "Password:";
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(112, 104);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new System.Drawing.Size(192, 20);
            this.textPassword.TabIndex = 5;
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(44, 81);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(61, 13);
            this.labelUserName.TabIndex = 2;
            this.labelUserName.Text = "User name:";
            // 
            // textUserName
            // 
            this.textUserName.Location = new System.Drawing.Point(112, 78);
            this.textUserName.Name = "textUserName";
            this.textUserName.Size = new System.Drawing.Size(192, 20);
            this.textUserName.TabIndex = 3;
            // 
            // radioCredentials
            // 
            this.radioCredentials.AutoSize = true;
            this.radioCredentials.Location = new System.Drawing.Point(17, 53);
            this.radioCredentials.Name = "radioCredentials";
            this.radioCredentials.Size = new System.Drawing.Size(77, 17);
            this.radioCredentials.TabIndex = 1;
            this.radioCredentials.Text = "Credentials";
            this.radioCredentials.UseVisualStyleBackColor = true;
            // 
            // radioWindows
            // 
            this.radioWindows.AutoSize = true;
            this.radioWindows.Checked = true;
            this.radioWindows.Location = new System.Drawing.Point(17, 30);
            this.radioWindows.Name = "radioWindows";
            this.radioWindows.Size = new System.Drawing.Size(84, 17);
            this.radioWindows.TabIndex = 0;
            this.radioWindows.TabStop = true;
            this.radioWindows.Text = "Current User";
            this.radioWindows.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(89, 67);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(133, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "SharePoint Server Site Url:";
            // 
            // ListPageServer
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.textSharePointUrl);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Name = "ListPageServer";
            this.SubTitle = "Connect to the SharePoint Server";
            this.Title = "SharePoint Server";
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.textSharePointUrl, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void textSharePointUrl_TextChanged(object sender, EventArgs e)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // This page never offers Back, and any text at all, even whitespace, enables Next.
            if (this.textSharePointUrl.Text.Length > 0)
            {
                SetWizardButtons(WizardButtons.Next);
            }
            else
            {
                SetWizardButtons(WizardButtons.DisabledNext);
            }
        }
    }
}
