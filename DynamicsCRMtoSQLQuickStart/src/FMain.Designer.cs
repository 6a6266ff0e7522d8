using System.ComponentModel;
using System.Windows.Forms;
using DynamicsCRMtoSQLQuickStart.Properties;

namespace DynamicsCRMtoSQLQuickStart
{
    partial class FMain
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FMain));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.crmServerControl = new CRMServerControl();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.sqlServerControl = new SQLServerControl();
            this.buttonGenerate = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(114, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(353, 25);
            this.label1.TabIndex = 0;
            this.label1.Text = "Dynamics CRM to SQL Server Quick Start";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(119, 61);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(369, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "Easily create Data Sync Projects to copy your CRM data to SQL Server";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.crmServerControl);
            this.groupBox1.Location = new System.Drawing.Point(37, 120);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(480, 217);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Source CRM Server:";
            // 
            // crmServerControl
            // 
            this.crmServerControl.BackColor = System.Drawing.SystemColors.Window;
            this.crmServerControl.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.crmServerControl.Location = new System.Drawing.Point(25, 22);
            this.crmServerControl.Name = "crmServerControl";
            this.crmServerControl.Size = new System.Drawing.Size(439, 189);
            this.crmServerControl.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.sqlServerControl);
            this.groupBox2.Location = new System.Drawing.Point(37, 360);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(480, 226);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Target SQL Server:";
            // 
            // sqlServerControl
            // 
            this.sqlServerControl.BackColor = System.Drawing.SystemColors.Window;
            this.sqlServerControl.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.sqlServerControl.Location = new System.Drawing.Point(25, 36);
            this.sqlServerControl.Name = "sqlServerControl";
            this.sqlServerControl.Size = new System.Drawing.Size(414, 184);
            this.sqlServerControl.TabIndex = 0;
            // 
            // buttonGenerate
            // 
            this.buttonGenerate.Location = new System.Drawing.Point(395, 621);
            this.buttonGenerate.Name = "buttonGenerate";
            this.buttonGenerate.Size = new System.Drawing.Size(122, 30);
            this.buttonGenerate.TabIndex = 5;
            this.buttonGenerate.Text = "Generate";
            this.buttonGenerate.UseVisualStyleBackColor = true;
            this.buttonGenerate.Click += new System.EventHandler(this.ButtonGenerateClick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::DynamicsCRMtoSQLQuickStart.Properties.Resources.Belverel;
            this.pictureBox1.Location = new System.Drawing.Point(37, 25);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(50, 50);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // FMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(571, 672);
            this.Controls.Add(this.buttonGenerate);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FMain";
            this.Text = "Belverel - Dynamics CRM to SQL Server Quick Start";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Label label1;
        private PictureBox pictureBox1;
        private Label label2;
        private GroupBox groupBox1;
        private CRMServerControl crmServerControl;
        private GroupBox groupBox2;
        private SQLServerControl sqlServerControl;
        private Button buttonGenerate;
    }
}
