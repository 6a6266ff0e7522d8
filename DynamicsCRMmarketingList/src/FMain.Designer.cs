namespace DynamicsCRMmarketingList
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using System;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FMain));
            this.btnGenerate = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.txtSourceFIleName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.chkCreateifNotExist = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtMarketingListName = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.crmServerControl = new DynamicsCRMtoSQLQuickStart.CRMServerControl();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnGenerate
            // 
            this.btnGenerate.Location = new System.Drawing.Point(377, 637);
            this.btnGenerate.Name = "btnGenerate";
            this.btnGenerate.Size = new System.Drawing.Size(142, 35);
            this.btnGenerate.TabIndex = 10;
            this.btnGenerate.Text = "Generate";
            this.btnGenerate.UseVisualStyleBackColor = true;
            this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(26, 38);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(84, 15);
            this.label3.TabIndex = 1;
            this.label3.Text = "List File Name:";
            // 
            // txtSourceFIleName
            // 
            this.txtSourceFIleName.Location = new System.Drawing.Point(115, 35);
            this.txtSourceFIleName.Name = "txtSourceFIleName";
            this.txtSourceFIleName.Size = new System.Drawing.Size(313, 23);
            this.txtSourceFIleName.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(134, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(332, 15);
            this.label2.TabIndex = 8;
            this.label2.Text = "Easily import Marketing lists into you Dynamics CRM soltuion";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::DynamicsCRMmarketingList.Properties.Resources.Logo3_1;
            this.pictureBox1.Location = new System.Drawing.Point(39, 27);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(50, 50);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(128, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(404, 25);
            this.label1.TabIndex = 6;
            this.label1.Text = "Belverel - Dynamics CRM Marketing List Import";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnBrowse);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.txtSourceFIleName);
            this.groupBox1.Location = new System.Drawing.Point(38, 260);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(481, 127);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Marketing List Source File";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(286, 75);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(142, 35);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.chkCreateifNotExist);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.txtMarketingListName);
            this.groupBox3.Location = new System.Drawing.Point(38, 111);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(481, 126);
            this.groupBox3.TabIndex = 13;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Marketing List Settings";
            // 
            // chkCreateifNotExist
            // 
            this.chkCreateifNotExist.AutoSize = true;
            this.chkCreateifNotExist.Location = new System.Drawing.Point(115, 74);
            this.chkCreateifNotExist.Name = "chkCreateifNotExist";
            this.chkCreateifNotExist.Size = new System.Drawing.Size(269, 19);
            this.chkCreateifNotExist.TabIndex = 1;
            this.chkCreateifNotExist.Text = "Create a New List if cannot find the above list?";
            this.chkCreateifNotExist.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(26, 38);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(63, 15);
            this.label4.TabIndex = 1;
            this.label4.Text = "List Name:";
            // 
            // txtMarketingListName
            // 
            this.txtMarketingListName.Location = new System.Drawing.Point(115, 35);
            this.txtMarketingListName.Name = "txtMarketingListName";
            this.txtMarketingListName.Size = new System.Drawing.Size(300, 23);
            this.txtMarketingListName.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.crmServerControl);
            this.groupBox2.Location = new System.Drawing.Point(39, 399);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(480, 217);
            this.groupBox2.TabIndex = 14;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Source CRM Server:";
            // 
            // crmServerControl
            // 
            this.crmServerControl.BackColor = System.Drawing.SystemColors.Window;
            this.crmServerControl.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.crmServerControl.Location = new System.Drawing.Point(25, 22);
            this.crmServerControl.Name = "crmServerControl";
            this.crmServerControl.Size = new System.Drawing.Size(439, 189);
            this.crmServerControl.TabIndex = 0;
            // 
            // FMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(556, 684);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.btnGenerate);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FMain";
            this.Text = "Belverel QuickStart - Dynamics CRM Markering List Import";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// The generate button.
        /// </summary>
        private Button btnGenerate;

        /// <summary>
        /// The label3 label.
        /// </summary>
        private Label label3;

        /// <summary>
        /// The txt source f i le name.
        /// </summary>
        private TextBox txtSourceFIleName;

        /// <summary>
        /// The label2 label.
        /// </summary>
        private Label label2;

        /// <summary>
        /// The picture box1.
        /// </summary>
        private PictureBox pictureBox1;

        /// <summary>
        /// The label1 label.
        /// </summary>
        private Label label1;

        /// <summary>
        /// The group box1.
        /// </summary>
        private GroupBox groupBox1;

        /// <summary>
        /// The browse button.
        /// </summary>
        private Button btnBrowse;

        /// <summary>
        /// The group box3.
        /// </summary>
        private GroupBox groupBox3;

        /// <summary>
        /// The chk create if not exist.
        /// </summary>
        private CheckBox chkCreateifNotExist;

        /// <summary>
        /// The label4 label.
        /// </summary>
        private Label label4;

        /// <summary>
        /// The txt marketing list name.
        /// </summary>
        private TextBox txtMarketingListName;

        /// <summary>
        /// The CRM server group.
        /// </summary>
        private GroupBox groupBox2;

        /// <summary>
        /// The CRM server control.
        /// </summary>
        private DynamicsCRMtoSQLQuickStart.CRMServerControl crmServerControl;
    }
}
