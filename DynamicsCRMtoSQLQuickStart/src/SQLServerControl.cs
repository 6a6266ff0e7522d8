using System;
using System.Windows.Forms;

namespace DynamicsCRMtoSQLQuickStart
{
    /// <summary>
    /// SQL Server settings of the target database. FMain reads the server and database names and
    /// the connection string, which goes into the projects and the .dsconn file and is opened
    /// through OLE DB, so it names a Provider.
    /// </summary>
    public partial class SQLServerControl : UserControl
    {
        public string SQLServerName { get { return textServerName.Text; } }
        public string SQLServerDatabaseName { get { return textDatabaseName.Text; } }
        public string SQLServerConnectonString { get { return GetConnectionString(); } }

        public SQLServerControl()
        {
            InitializeComponent();
            SetUp();
        }

        public void SetUp()
        {
            radioWindows.Checked = true;
            radioWindows.CheckedChanged += (sender, args) => UpdateDisplay();
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            labelUserName.Enabled = textUserName.Enabled = !radioWindows.Checked;
            labelPassword.Enabled = textPassword.Enabled = !radioWindows.Checked;
        }

        private string GetConnectionString()
        {
            if (radioWindows.Checked)
                return $"Provider=SQLOLEDB;Data Source={SQLServerName};Initial Catalog={SQLServerDatabaseName};Integrated Security=SSPI";

            return $"Provider=SQLOLEDB;Data Source={SQLServerName};Initial Catalog={SQLServerDatabaseName};User ID={textUserName.Text};Password={textPassword.Text}";
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textServerName = new System.Windows.Forms.TextBox();
            this.radioWindows = new System.Windows.Forms.RadioButton();
            this.radioSql = new System.Windows.Forms.RadioButton();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textDatabaseName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 6);
            this.label1.Text = "SQL Server Name:";
            this.textServerName.Location = new System.Drawing.Point(147, 3);
            this.textServerName.Name = "textServerName";
            this.textServerName.Size = new System.Drawing.Size(258, 23);
            this.radioWindows.AutoSize = true;
            this.radioWindows.Location = new System.Drawing.Point(147, 37);
            this.radioWindows.Text = "Windows Authentication";
            this.radioSql.AutoSize = true;
            this.radioSql.Location = new System.Drawing.Point(147, 62);
            this.radioSql.Text = "SQL Server Authentication";
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(160, 92);
            this.labelUserName.Text = "User Name:";
            this.textUserName.Location = new System.Drawing.Point(238, 89);
            this.textUserName.Name = "textUserName";
            this.textUserName.Size = new System.Drawing.Size(166, 23);
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(160, 121);
            this.labelPassword.Text = "Password:";
            this.textPassword.Location = new System.Drawing.Point(238, 118);
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new System.Drawing.Size(166, 23);
            this.textPassword.UseSystemPasswordChar = true;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 153);
            this.label2.Text = "Database Name:";
            this.textDatabaseName.Location = new System.Drawing.Point(147, 150);
            this.textDatabaseName.Name = "textDatabaseName";
            this.textDatabaseName.Size = new System.Drawing.Size(258, 23);
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.AddRange(new Control[] { label1, textServerName, radioWindows, radioSql, labelUserName, textUserName, labelPassword, textPassword, label2, textDatabaseName });
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.Name = "SQLServerControl";
            this.Size = new System.Drawing.Size(414, 184);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textServerName;
        private System.Windows.Forms.RadioButton radioWindows;
        private System.Windows.Forms.RadioButton radioSql;
        private System.Windows.Forms.Label labelUserName;
        private System.Windows.Forms.TextBox textUserName;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textDatabaseName;
    }
}
