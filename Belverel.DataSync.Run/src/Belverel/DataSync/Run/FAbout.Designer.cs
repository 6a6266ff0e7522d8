namespace Belverel.DataSync.Run
{
    partial class FAbout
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FAbout));
            this.labelFrameworkVersion = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.labelLicenseType = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.linkWebSite = new System.Windows.Forms.LinkLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelExpires = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.labelLicenseKey = new System.Windows.Forms.TextBox();
            this.labelSubscription = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // labelFrameworkVersion
            // 
            this.labelFrameworkVersion.Location = new System.Drawing.Point(100, 60);
            this.labelFrameworkVersion.Name = "labelFrameworkVersion";
            this.labelFrameworkVersion.Size = new System.Drawing.Size(224, 24);
            this.labelFrameworkVersion.TabIndex = 31;
            this.labelFrameworkVersion.Text = "label2";
            this.labelFrameworkVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(10, 188);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(100, 23);
            this.label6.TabIndex = 27;
            this.label6.Text = "License Key:";
            // 
            // labelLicenseType
            // 
            this.labelLicenseType.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLicenseType.Location = new System.Drawing.Point(133, 102);
            this.labelLicenseType.Name = "labelLicenseType";
            this.labelLicenseType.Size = new System.Drawing.Size(256, 16);
            this.labelLicenseType.TabIndex = 26;
            this.labelLicenseType.Text = "label5";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 103);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 23);
            this.label2.TabIndex = 25;
            this.label2.Text = "License Type:";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(10, 259);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(208, 16);
            this.label3.TabIndex = 22;
            this.label3.Text = "© Belverel Ltd 2009-2012";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelVersion.Location = new System.Drawing.Point(100, 36);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(43, 14);
            this.labelVersion.TabIndex = 20;
            this.labelVersion.Text = "label2";
            this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // linkWebSite
            // 
            this.linkWebSite.Location = new System.Drawing.Point(10, 283);
            this.linkWebSite.Name = "linkWebSite";
            this.linkWebSite.Size = new System.Drawing.Size(184, 16);
            this.linkWebSite.TabIndex = 19;
            this.linkWebSite.TabStop = true;
            this.linkWebSite.Text = "http://www.vendor.example";
            this.linkWebSite.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.linkWebSite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkWebSite_LinkClicked);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Navy;
            this.label1.Location = new System.Drawing.Point(100, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 17);
            this.label1.TabIndex = 18;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(301, 279);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(88, 24);
            this.buttonOK.TabIndex = 17;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // labelExpires
            // 
            this.labelExpires.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelExpires.Location = new System.Drawing.Point(133, 125);
            this.labelExpires.Name = "labelExpires";
            this.labelExpires.Size = new System.Drawing.Size(256, 16);
            this.labelExpires.TabIndex = 33;
            this.labelExpires.Text = "label5";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(12, 126);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(100, 23);
            this.label8.TabIndex = 32;
            this.label8.Text = "License Expires:";
            // 
            // labelLicenseKey
            // 
            this.labelLicenseKey.Location = new System.Drawing.Point(136, 188);
            this.labelLicenseKey.Multiline = true;
            this.labelLicenseKey.Name = "labelLicenseKey";
            this.labelLicenseKey.ReadOnly = true;
            this.labelLicenseKey.Size = new System.Drawing.Size(253, 52);
            this.labelLicenseKey.TabIndex = 34;
            // 
            // labelSubscription
            // 
            this.labelSubscription.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSubscription.Location = new System.Drawing.Point(133, 148);
            this.labelSubscription.Name = "labelSubscription";
            this.labelSubscription.Size = new System.Drawing.Size(256, 16);
            this.labelSubscription.TabIndex = 36;
            this.labelSubscription.Text = "label5";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(12, 149);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(131, 23);
            this.label5.TabIndex = 35;
            this.label5.Text = "Subscription Expires:";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Belverel.DataSync.Run.Properties.Resources.DS_Run_2012_Icon;
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 64);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 21;
            this.pictureBox1.TabStop = false;
            // 
            // FAbout
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(407, 310);
            this.Controls.Add(this.labelSubscription);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.labelLicenseKey);
            this.Controls.Add(this.labelExpires);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.labelFrameworkVersion);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.labelLicenseType);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.linkWebSite);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FAbout";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FAbout";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelFrameworkVersion;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label labelLicenseType;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.LinkLabel linkWebSite;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label labelExpires;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox labelLicenseKey;
        private System.Windows.Forms.Label labelSubscription;
        private System.Windows.Forms.Label label5;
    }
}
