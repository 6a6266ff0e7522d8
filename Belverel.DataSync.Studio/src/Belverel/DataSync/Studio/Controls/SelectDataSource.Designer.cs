namespace Belverel.DataSync.Studio.Controls
{
    partial class SelectDataSource
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private PropertyGridWithTextBox propertyGrid1;
        private TreeWithMenu treeWithMenu1;
        private System.Windows.Forms.Label labelLoading;
        private System.Windows.Forms.Label labelError;
        private System.Windows.Forms.Panel panel1;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDataSource));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.labelInfo = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.labelLoading = new System.Windows.Forms.Label();
            this.labelError = new System.Windows.Forms.Label();
            this.treeWithMenu1 = new TreeWithMenu();
            this.propertyGrid1 = new PropertyGridWithTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList.Images.SetKeyName(0, "Table_16x.png");
            this.imageList.Images.SetKeyName(1, "TableFunction_16x.png");
            this.imageList.Images.SetKeyName(2, "CSClassFile_16x.png");
            this.imageList.Images.SetKeyName(3, "Column_16x.png");
            this.imageList.Images.SetKeyName(4, "ColumnComponent_16x.png");
            this.imageList.Images.SetKeyName(5, "VariableExpression_16x.png");
            this.imageList.Images.SetKeyName(6, "ComputedColumn_16x.png");
            this.imageList.Images.SetKeyName(7, "TableKeyColumn_16x.png");
            this.imageList.Images.SetKeyName(8, "ColumnLink_16x.png");
            this.imageList.Images.SetKeyName(9, "preview.gif");
            this.imageList.Images.SetKeyName(10, "connect.gif");
            this.imageList.Images.SetKeyName(11, "refresh.gif");
            this.imageList.Images.SetKeyName(12, "Loding.gif");
            this.imageList.Images.SetKeyName(13, "results.gif");
            // 
            // labelInfo
            // 
            this.labelInfo.BackColor = System.Drawing.Color.FromArgb(57, 66, 73);
            this.labelInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelInfo.ForeColor = System.Drawing.SystemColors.MenuBar;
            this.labelInfo.Location = new System.Drawing.Point(0, 0);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(246, 24);
            this.labelInfo.TabIndex = 2;
            this.labelInfo.Text = "label1";
            this.labelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 26);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.labelLoading);
            this.splitContainer1.Panel1.Controls.Add(this.labelError);
            this.splitContainer1.Panel1.Controls.Add(this.treeWithMenu1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.propertyGrid1);
            this.splitContainer1.Size = new System.Drawing.Size(246, 621);
            this.splitContainer1.SplitterDistance = 352;
            this.splitContainer1.TabIndex = 3;
            // 
            // labelLoading
            // 
            this.labelLoading.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLoading.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelLoading.Image = global::Belverel.DataSync.Studio.Properties.Resources.loader;
            this.labelLoading.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.labelLoading.Location = new System.Drawing.Point(0, 150);
            this.labelLoading.Name = "labelLoading";
            this.labelLoading.Size = new System.Drawing.Size(246, 40);
            this.labelLoading.TabIndex = 4;
            this.labelLoading.Text = "Loading Default Schema";
            this.labelLoading.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // labelError
            // 
            this.labelError.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelError.ForeColor = System.Drawing.Color.Red;
            this.labelError.Location = new System.Drawing.Point(3, 72);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(240, 174);
            this.labelError.TabIndex = 5;
            this.labelError.Text = "Error";
            this.labelError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // treeWithMenu1
            // 
            this.treeWithMenu1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeWithMenu1.Location = new System.Drawing.Point(0, 0);
            this.treeWithMenu1.Name = "treeWithMenu1";
            this.treeWithMenu1.Size = new System.Drawing.Size(246, 352);
            this.treeWithMenu1.TabIndex = 3;
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(246, 265);
            this.propertyGrid1.TabIndex = 1;
            this.propertyGrid1.TextBoxVisible = true;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panel1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(246, 623);
            this.panel1.TabIndex = 6;
            // 
            // SelectDataSource
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.labelInfo);
            this.Name = "SelectDataSource";
            this.Size = new System.Drawing.Size(246, 647);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
