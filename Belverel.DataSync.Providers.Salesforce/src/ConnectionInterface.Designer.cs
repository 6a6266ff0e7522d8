using System;

namespace Belverel.DataSync.Providers.Salesforce
{
    partial class ConnectionInterface
    {
        private System.ComponentModel.IContainer components = null;
        protected System.Windows.Forms.ComboBox listObjects;
        protected System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox2;
        protected System.Windows.Forms.Label label1;
        protected System.Windows.Forms.TextBox textConsumerSecret;
        protected System.Windows.Forms.Label label2;
        protected System.Windows.Forms.TextBox textConsumerKey;
        private System.Windows.Forms.Button buttonAuthorize;
        private System.Windows.Forms.CheckBox checkIsSandBoxUser;
        private System.Windows.Forms.TextBox textRedirectPort;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label5;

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
            listObjects = new System.Windows.Forms.ComboBox();
            label4 = new System.Windows.Forms.Label();
            groupBox2 = new System.Windows.Forms.GroupBox();
            label5 = new System.Windows.Forms.Label();
            textRedirectPort = new System.Windows.Forms.TextBox();
            label3 = new System.Windows.Forms.Label();
            buttonAuthorize = new System.Windows.Forms.Button();
            checkIsSandBoxUser = new System.Windows.Forms.CheckBox();
            label1 = new System.Windows.Forms.Label();
            textConsumerSecret = new System.Windows.Forms.TextBox();
            label2 = new System.Windows.Forms.Label();
            textConsumerKey = new System.Windows.Forms.TextBox();
            groupBox2.SuspendLayout();
            SuspendLayout();
            // 
            // listObjects
            // 
            listObjects.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            listObjects.FormattingEnabled = true;
            listObjects.Location = new System.Drawing.Point(102, 270);
            listObjects.Name = "listObjects";
            listObjects.Size = new System.Drawing.Size(260, 21);
            listObjects.TabIndex = 0;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(14, 273);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(72, 13);
            label4.TabIndex = 19;
            label4.Text = "Object Name:";
            // 
            // groupBox2
            // 
            groupBox2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            groupBox2.Controls.Add(label5);
            groupBox2.Controls.Add(textRedirectPort);
            groupBox2.Controls.Add(label3);
            groupBox2.Controls.Add(buttonAuthorize);
            groupBox2.Controls.Add(checkIsSandBoxUser);
            groupBox2.Controls.Add(label1);
            groupBox2.Controls.Add(textConsumerSecret);
            groupBox2.Controls.Add(label2);
            groupBox2.Controls.Add(textConsumerKey);
            groupBox2.Location = new System.Drawing.Point(15, 17);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(347, 233);
            groupBox2.TabIndex = 22;
            groupBox2.TabStop = false;
            groupBox2.Text = "API Configuration";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(24, 143);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(96, 13);
            label5.TabIndex = 27;
            label5.Text = "OAuth Redirect Url";
            // 
            // textRedirectPort
            // 
            textRedirectPort.Location = new System.Drawing.Point(226, 140);
            textRedirectPort.Name = "textRedirectPort";
            textRedirectPort.Size = new System.Drawing.Size(46, 20);
            textRedirectPort.TabIndex = 3;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(137, 143);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(83, 13);
            label3.TabIndex = 25;
            label3.Text = "http://localhost:";
            // 
            // buttonAuthorize
            // 
            buttonAuthorize.BackColor = System.Drawing.Color.DodgerBlue;
            buttonAuthorize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            buttonAuthorize.ForeColor = System.Drawing.Color.White;
            buttonAuthorize.Location = new System.Drawing.Point(138, 187);
            buttonAuthorize.Name = "buttonAuthorize";
            buttonAuthorize.Size = new System.Drawing.Size(134, 23);
            buttonAuthorize.TabIndex = 4;
            buttonAuthorize.Text = "Authorise Connection";
            buttonAuthorize.UseVisualStyleBackColor = false;
            buttonAuthorize.Click += new System.EventHandler(this.buttonAuthorize_Click);
            // 
            // checkIsSandBoxUser
            // 
            checkIsSandBoxUser.AutoSize = true;
            checkIsSandBoxUser.Location = new System.Drawing.Point(138, 104);
            checkIsSandBoxUser.Name = "checkIsSandBoxUser";
            checkIsSandBoxUser.Size = new System.Drawing.Size(134, 17);
            checkIsSandBoxUser.TabIndex = 2;
            checkIsSandBoxUser.Text = "Use Sandbox Instance";
            checkIsSandBoxUser.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(24, 69);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(91, 13);
            label1.TabIndex = 16;
            label1.Text = "Consumer Secret:";
            // 
            // textConsumerSecret
            // 
            textConsumerSecret.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            textConsumerSecret.Location = new System.Drawing.Point(138, 66);
            textConsumerSecret.Name = "textConsumerSecret";
            textConsumerSecret.PasswordChar = '*';
            textConsumerSecret.Size = new System.Drawing.Size(189, 20);
            textConsumerSecret.TabIndex = 1;
            textConsumerSecret.UseSystemPasswordChar = true;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(22, 33);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(78, 13);
            label2.TabIndex = 14;
            label2.Text = "Consumer Key:";
            // 
            // textConsumerKey
            // 
            textConsumerKey.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            textConsumerKey.Location = new System.Drawing.Point(138, 30);
            textConsumerKey.Name = "textConsumerKey";
            textConsumerKey.Size = new System.Drawing.Size(189, 20);
            textConsumerKey.TabIndex = 0;
            textConsumerKey.UseSystemPasswordChar = true;
            // 
            // ConnectionInterface
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(groupBox2);
            Controls.Add(label4);
            Controls.Add(listObjects);
            Name = "ConnectionInterface";
            Size = new System.Drawing.Size(379, 320);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion
    }
}
