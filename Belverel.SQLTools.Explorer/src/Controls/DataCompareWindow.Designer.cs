namespace Belverel.SQLTools.Controls
{
    partial class DataCompareWindow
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataCompareWindow));
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.listDatabaseB = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.listServerB = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.listDatabaseA = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.listServerA = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.dataCompareTableList1 = new Belverel.SQLTools.Explorer.Controls.DataCompareTableList();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.dataCompareResults1 = new Belverel.SQLTools.Explorer.Controls.DataCompareResults();
            this.toolStripContainer2 = new System.Windows.Forms.ToolStripContainer();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.buttonShowTables = new System.Windows.Forms.ToolStripButton();
            this.buttonCompare = new System.Windows.Forms.ToolStripButton();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.toolStripContainer2.ContentPanel.SuspendLayout();
            this.toolStripContainer2.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer2.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.label5.BackColor = System.Drawing.Color.LemonChiffon;
            this.label5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(13, 11);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(610, 23);
            this.label5.TabIndex = 13;
            this.label5.Text = " Compare Data in Database A to Database B to Make Database B the same as Database" +
                " A";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.listDatabaseB);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.listServerB);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Location = new System.Drawing.Point(323, 43);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(300, 144);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Database B";
            // 
            // listDatabaseB
            // 
            this.listDatabaseB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listDatabaseB.Location = new System.Drawing.Point(16, 104);
            this.listDatabaseB.Name = "listDatabaseB";
            this.listDatabaseB.Size = new System.Drawing.Size(208, 21);
            this.listDatabaseB.TabIndex = 5;
            this.listDatabaseB.SelectedIndexChanged += new System.EventHandler(this.listDatabaseB_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 23);
            this.label3.TabIndex = 3;
            this.label3.Text = "Database:";
            // 
            // listServerB
            // 
            this.listServerB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listServerB.Location = new System.Drawing.Point(16, 48);
            this.listServerB.Name = "listServerB";
            this.listServerB.Size = new System.Drawing.Size(208, 21);
            this.listServerB.TabIndex = 4;
            this.listServerB.SelectedIndexChanged += new System.EventHandler(this.listServerB_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(16, 24);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 23);
            this.label4.TabIndex = 1;
            this.label4.Text = "Server:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.listDatabaseA);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.listServerA);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(13, 43);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(300, 144);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Database A (Master)";
            // 
            // listDatabaseA
            // 
            this.listDatabaseA.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listDatabaseA.Location = new System.Drawing.Point(16, 104);
            this.listDatabaseA.Name = "listDatabaseA";
            this.listDatabaseA.Size = new System.Drawing.Size(208, 21);
            this.listDatabaseA.TabIndex = 2;
            this.listDatabaseA.SelectedIndexChanged += new System.EventHandler(this.listDatabaseA_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 80);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "Database:";
            // 
            // listServerA
            // 
            this.listServerA.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listServerA.Location = new System.Drawing.Point(16, 48);
            this.listServerA.Name = "listServerA";
            this.listServerA.Size = new System.Drawing.Size(208, 21);
            this.listServerA.TabIndex = 1;
            this.listServerA.SelectedIndexChanged += new System.EventHandler(this.listServerA_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Server:";
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(3, 194);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(627, 189);
            this.tabControl1.TabIndex = 14;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.dataCompareTableList1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(619, 163);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Tables to Compare";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // dataCompareTableList1
            // 
            this.dataCompareTableList1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataCompareTableList1.Location = new System.Drawing.Point(3, 3);
            this.dataCompareTableList1.Name = "dataCompareTableList1";
            this.dataCompareTableList1.Size = new System.Drawing.Size(613, 157);
            this.dataCompareTableList1.TabIndex = 0;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.dataCompareResults1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(602, 163);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Results";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // dataCompareResults1
            // 
            this.dataCompareResults1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataCompareResults1.Location = new System.Drawing.Point(3, 3);
            this.dataCompareResults1.Name = "dataCompareResults1";
            this.dataCompareResults1.Size = new System.Drawing.Size(596, 157);
            this.dataCompareResults1.TabIndex = 0;
            this.dataCompareResults1.SyncChanges += new System.EventHandler(this.dataCompareResults1_SyncChanges);
            this.dataCompareResults1.ScriptChanges += new System.EventHandler(this.dataCompareResults1_ScriptChanges);
            // 
            // toolStripContainer2.ContentPanel
            // 
            this.toolStripContainer2.ContentPanel.AutoScroll = true;
            this.toolStripContainer2.ContentPanel.BackColor = System.Drawing.SystemColors.Window;
            this.toolStripContainer2.ContentPanel.Controls.Add(this.tabControl1);
            this.toolStripContainer2.ContentPanel.Controls.Add(this.label5);
            this.toolStripContainer2.ContentPanel.Controls.Add(this.groupBox2);
            this.toolStripContainer2.ContentPanel.Controls.Add(this.groupBox1);
            this.toolStripContainer2.ContentPanel.Size = new System.Drawing.Size(633, 386);
            this.toolStripContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer2.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer2.Name = "toolStripContainer2";
            this.toolStripContainer2.Size = new System.Drawing.Size(633, 411);
            this.toolStripContainer2.TabIndex = 15;
            this.toolStripContainer2.Text = "toolStripContainer2";
            // 
            // toolStripContainer2.TopToolStripPanel
            // 
            this.toolStripContainer2.TopToolStripPanel.Controls.Add(this.toolStrip2);
            // 
            // toolStrip2
            // 
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonShowTables,
            this.buttonCompare});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(633, 25);
            this.toolStrip2.Stretch = true;
            this.toolStrip2.TabIndex = 0;
            // 
            // buttonShowTables
            // 
            this.buttonShowTables.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowTables.Image")));
            this.buttonShowTables.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonShowTables.Name = "buttonShowTables";
            this.buttonShowTables.Size = new System.Drawing.Size(93, 22);
            this.buttonShowTables.Text = "Show Tables";
            this.buttonShowTables.Click += new System.EventHandler(this.buttonShowTables_Click);
            // 
            // buttonCompare
            // 
            this.buttonCompare.Image = ((System.Drawing.Image)(resources.GetObject("buttonCompare.Image")));
            this.buttonCompare.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonCompare.Name = "buttonCompare";
            this.buttonCompare.Size = new System.Drawing.Size(76, 22);
            this.buttonCompare.Text = "Compare";
            this.buttonCompare.Click += new System.EventHandler(this.buttonCompare_Click);
            // 
            // DataCompareWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer2);
            this.Name = "DataCompareWindow";
            this.Size = new System.Drawing.Size(633, 411);
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.toolStripContainer2.ContentPanel.ResumeLayout(false);
            this.toolStripContainer2.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer2.TopToolStripPanel.PerformLayout();
            this.toolStripContainer2.ResumeLayout(false);
            this.toolStripContainer2.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox listDatabaseB;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox listServerB;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox listDatabaseA;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox listServerA;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.ToolStripContainer toolStripContainer2;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton buttonShowTables;
        private System.Windows.Forms.ToolStripButton buttonCompare;
        private Belverel.SQLTools.Explorer.Controls.DataCompareResults dataCompareResults1;
        private Belverel.SQLTools.Explorer.Controls.DataCompareTableList dataCompareTableList1;
    }
}
