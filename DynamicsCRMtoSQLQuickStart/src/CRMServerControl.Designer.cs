using System.ComponentModel;

namespace DynamicsCRMtoSQLQuickStart
{
    partial class CRMServerControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
            this.label5 = new System.Windows.Forms.Label();
            this.textOrgainisation = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.listAuthenticationList = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textCRMServerName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(5, 77);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(107, 15);
            this.label5.TabIndex = 22;
            this.label5.Text = "CRM Organisation:";
            // 
            // textOrgainisation
            // 
            this.textOrgainisation.Location = new System.Drawing.Point(146, 74);
            this.textOrgainisation.Name = "textOrgainisation";
            this.textOrgainisation.Size = new System.Drawing.Size(258, 23);
            this.textOrgainisation.TabIndex = 2;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(142, 146);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(60, 15);
            this.labelPassword.TabIndex = 19;
            this.labelPassword.Text = "Password:";
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(238, 143);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new System.Drawing.Size(166, 23);
            this.textPassword.TabIndex = 4;
            this.textPassword.UseSystemPasswordChar = true;
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(142, 113);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(66, 15);
            this.labelUserName.TabIndex = 17;
            this.labelUserName.Text = "User name:";
            // 
            // textUserName
            // 
            this.textUserName.Location = new System.Drawing.Point(238, 109);
            this.textUserName.Name = "textUserName";
            this.textUserName.Size = new System.Drawing.Size(166, 23);
            this.textUserName.TabIndex = 3;
            // 
            // listAuthenticationList
            // 
            this.listAuthenticationList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listAuthenticationList.FormattingEnabled = true;
            this.listAuthenticationList.Location = new System.Drawing.Point(147, 37);
            this.listAuthenticationList.Name = "listAuthenticationList";
            this.listAuthenticationList.Size = new System.Drawing.Size(258, 23);
            this.listAuthenticationList.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 40);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(118, 15);
            this.label4.TabIndex = 15;
            this.label4.Text = "Authentication Type:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(95, 15);
            this.label3.TabIndex = 14;
            this.label3.Text = "CRM Server URL:";
            // 
            // textCRMServerName
            // 
            this.textCRMServerName.Location = new System.Drawing.Point(147, 3);
            this.textCRMServerName.Name = "textCRMServerName";
            this.textCRMServerName.Size = new System.Drawing.Size(258, 23);
            this.textCRMServerName.TabIndex = 0;
            // 
            // CRMServerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textOrgainisation);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.labelUserName);
            this.Controls.Add(this.textUserName);
            this.Controls.Add(this.listAuthenticationList);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textCRMServerName);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.Name = "CRMServerControl";
            this.Size = new System.Drawing.Size(414, 177);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textOrgainisation;
        protected System.Windows.Forms.Label labelPassword;
        protected System.Windows.Forms.TextBox textPassword;
        protected System.Windows.Forms.Label labelUserName;
        protected System.Windows.Forms.TextBox textUserName;
        protected System.Windows.Forms.ComboBox listAuthenticationList;
        protected System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textCRMServerName;
        #endregion
    }
}
