namespace Belverel.BDC.Studio.SystemSettings
{
    partial class DatabaseLobSettings
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.listConnectionOptions = new System.Windows.Forms.ComboBox();
            this.groupDatabaseCredentials = new System.Windows.Forms.GroupBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.groupSSO = new System.Windows.Forms.GroupBox();
            this.textApplicationName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupDatabaseCredentials.SuspendLayout();
            this.groupSSO.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Connection Type:";
            // 
            // listConnectionOptions
            // 
            this.listConnectionOptions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listConnectionOptions.FormattingEnabled = true;
            this.listConnectionOptions.Items.AddRange(new object[] {
            "PassThrough ",
            "RevertToSelf ",
            "Database Credentials",
            "SSO - Credentials ",
            "SSO - WindowsCredentials "});
            this.listConnectionOptions.Location = new System.Drawing.Point(6, 16);
            this.listConnectionOptions.Name = "listConnectionOptions";
            this.listConnectionOptions.Size = new System.Drawing.Size(331, 21);
            this.listConnectionOptions.TabIndex = 1;
            this.listConnectionOptions.SelectedIndexChanged += new System.EventHandler(this.listConnectionOptions_SelectedIndexChanged);
            // 
            // groupDatabaseCredentials
            // 
            this.groupDatabaseCredentials.Controls.Add(this.labelPassword);
            this.groupDatabaseCredentials.Controls.Add(this.textPassword);
            this.groupDatabaseCredentials.Controls.Add(this.labelUserName);
            this.groupDatabaseCredentials.Controls.Add(this.textUserName);
            this.groupDatabaseCredentials.Location = new System.Drawing.Point(6, 55);
            this.groupDatabaseCredentials.Name = "groupDatabaseCredentials";
            this.groupDatabaseCredentials.Size = new System.Drawing.Size(331, 124);
            this.groupDatabaseCredentials.TabIndex = 6;
            this.groupDatabaseCredentials.TabStop = false;
            this.groupDatabaseCredentials.Text = "Database Credentials:";
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(18, 63);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 4;
            this.labelPassword.Text = "Password:";
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(21, 79);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new System.Drawing.Size(192, 20);
            this.textPassword.TabIndex = 5;
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(18, 22);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(61, 13);
            this.labelUserName.TabIndex = 2;
            this.labelUserName.Text = "User name:";
            // 
            // textUserName
            // 
            this.textUserName.Location = new System.Drawing.Point(21, 38);
            this.textUserName.Name = "textUserName";
            this.textUserName.Size = new System.Drawing.Size(192, 20);
            this.textUserName.TabIndex = 3;
            // 
            // groupSSO
            // 
            this.groupSSO.Controls.Add(this.textApplicationName);
            this.groupSSO.Controls.Add(this.label2);
            this.groupSSO.Location = new System.Drawing.Point(6, 198);
            this.groupSSO.Name = "groupSSO";
            this.groupSSO.Size = new System.Drawing.Size(331, 80);
            this.groupSSO.TabIndex = 9;
            this.groupSSO.TabStop = false;
            this.groupSSO.Text = "Single Sign-On:";
            // 
            // textApplicationName
            // 
            this.textApplicationName.Location = new System.Drawing.Point(17, 41);
            this.textApplicationName.Name = "textApplicationName";
            this.textApplicationName.Size = new System.Drawing.Size(196, 20);
            this.textApplicationName.TabIndex = 10;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 25);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(93, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Application Name:";
            // 
            // DatabaseLobSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupSSO);
            this.Controls.Add(this.groupDatabaseCredentials);
            this.Controls.Add(this.listConnectionOptions);
            this.Controls.Add(this.label1);
            this.Name = "DatabaseLobSettings";
            this.Size = new System.Drawing.Size(384, 325);
            this.groupDatabaseCredentials.ResumeLayout(false);
            this.groupDatabaseCredentials.PerformLayout();
            this.groupSSO.ResumeLayout(false);
            this.groupSSO.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox listConnectionOptions;
        protected System.Windows.Forms.GroupBox groupDatabaseCredentials;
        protected System.Windows.Forms.Label labelPassword;
        protected System.Windows.Forms.TextBox textPassword;
        protected System.Windows.Forms.Label labelUserName;
        protected System.Windows.Forms.TextBox textUserName;
        private System.Windows.Forms.GroupBox groupSSO;
        private System.Windows.Forms.TextBox textApplicationName;
        private System.Windows.Forms.Label label2;
    }
}
