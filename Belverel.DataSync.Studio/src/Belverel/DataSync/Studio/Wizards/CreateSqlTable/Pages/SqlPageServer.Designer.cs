namespace Belverel.DataSync.Studio.Wizards.CreateSqlTable.Pages
{
    internal partial class SqlPageServer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.checkTrust = new System.Windows.Forms.CheckBox();
            this.checkEncypt = new System.Windows.Forms.CheckBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.radioSQL = new System.Windows.Forms.RadioButton();
            this.radioWindows = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.listServers = new System.Windows.Forms.ComboBox();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.checkTrust.AutoSize = true;
            this.checkTrust.Location = new System.Drawing.Point(211, 258);
            this.checkTrust.Name = "checkTrust";
            this.checkTrust.Size = new System.Drawing.Size(134, 17);
            this.checkTrust.TabIndex = 37;
            this.checkTrust.Text = "Trust Server Certificate";
            this.checkTrust.UseVisualStyleBackColor = true;

            this.checkEncypt.AutoSize = true;
            this.checkEncypt.Location = new System.Drawing.Point(131, 258);
            this.checkEncypt.Name = "checkEncypt";
            this.checkEncypt.Size = new System.Drawing.Size(59, 17);
            this.checkEncypt.TabIndex = 36;
            this.checkEncypt.Text = "Encypt";
            this.checkEncypt.UseVisualStyleBackColor = true;

            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(165, 219);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 39;
            this.labelPassword.Text = "Password:";

            this.textPassword.Location = new System.Drawing.Point(228, 216);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new System.Drawing.Size(192, 20);
            this.textPassword.TabIndex = 34;

            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(160, 193);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(61, 13);
            this.labelUserName.TabIndex = 38;
            this.labelUserName.Text = "User name:";

            this.textUserName.Location = new System.Drawing.Point(228, 190);
            this.textUserName.Name = "textUserName";
            this.textUserName.Size = new System.Drawing.Size(192, 20);
            this.textUserName.TabIndex = 33;

            this.radioSQL.AutoSize = true;
            this.radioSQL.Location = new System.Drawing.Point(131, 158);
            this.radioSQL.Name = "radioSQL";
            this.radioSQL.Size = new System.Drawing.Size(173, 17);
            this.radioSQL.TabIndex = 32;
            this.radioSQL.Text = "Use SQL Server Authentication";
            this.radioSQL.UseVisualStyleBackColor = true;
            this.radioSQL.CheckedChanged += new System.EventHandler(this.radioSQL_CheckedChanged);

            this.radioWindows.AutoSize = true;
            this.radioWindows.Checked = true;
            this.radioWindows.Location = new System.Drawing.Point(131, 135);
            this.radioWindows.Name = "radioWindows";
            this.radioWindows.Size = new System.Drawing.Size(162, 17);
            this.radioWindows.TabIndex = 31;
            this.radioWindows.TabStop = true;
            this.radioWindows.Text = "Use Windows Authentication";
            this.radioWindows.UseVisualStyleBackColor = true;
            this.radioWindows.CheckedChanged += new System.EventHandler(this.radioWindows_CheckedChanged);

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(42, 92);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 35;
            this.label1.Text = "Server Name:";

            this.listServers.FormattingEnabled = true;
            this.listServers.Location = new System.Drawing.Point(131, 89);
            this.listServers.Name = "listServers";
            this.listServers.Size = new System.Drawing.Size(258, 21);
            this.listServers.TabIndex = 29;
            this.listServers.TextChanged += new System.EventHandler(this.listServers_TextChanged);

            this.buttonRefresh.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonRefresh.Location = new System.Drawing.Point(395, 87);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(67, 23);
            this.buttonRefresh.TabIndex = 30;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = false;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkTrust);
            this.Controls.Add(this.checkEncypt);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.labelUserName);
            this.Controls.Add(this.textUserName);
            this.Controls.Add(this.radioSQL);
            this.Controls.Add(this.radioWindows);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listServers);
            this.Controls.Add(this.buttonRefresh);
            this.Name = "SqlPageServer";
            this.SubTitle = "";
            this.Title = "Connect to SQL Server";
            this.Controls.SetChildIndex(this.buttonRefresh, 0);
            this.Controls.SetChildIndex(this.listServers, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.radioWindows, 0);
            this.Controls.SetChildIndex(this.radioSQL, 0);
            this.Controls.SetChildIndex(this.textUserName, 0);
            this.Controls.SetChildIndex(this.labelUserName, 0);
            this.Controls.SetChildIndex(this.textPassword, 0);
            this.Controls.SetChildIndex(this.labelPassword, 0);
            this.Controls.SetChildIndex(this.checkEncypt, 0);
            this.Controls.SetChildIndex(this.checkTrust, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox checkTrust;
        private System.Windows.Forms.CheckBox checkEncypt;
        protected System.Windows.Forms.Label labelPassword;
        protected System.Windows.Forms.TextBox textPassword;
        protected System.Windows.Forms.Label labelUserName;
        protected System.Windows.Forms.TextBox textUserName;
        protected System.Windows.Forms.RadioButton radioSQL;
        protected System.Windows.Forms.RadioButton radioWindows;
        protected System.Windows.Forms.Label label1;
        protected System.Windows.Forms.ComboBox listServers;
        protected System.Windows.Forms.Button buttonRefresh;
    }
}
