namespace Belverel.DataSync.Studio.Controls
{
    partial class NavDataGrid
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationUpBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "Up", "Move Up", -1);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NavDataGrid));
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationDownBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "Down", "Move Down", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationDeleteBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "Delete", "Delete", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationPreviewABarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "PreviewA", "Preview A", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationPreviewBBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "PreviewB", "Preview B", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationSQLToolBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "SQLTool", "SQL", -1);
            ActiproSoftware.UIStudio.Bar.DockableToolBar navigationToolbarDockableToolBar = new ActiproSoftware.UIStudio.Bar.DockableToolBar("Navigation Toolbar");
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink1 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationUpBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink2 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationDownBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink3 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationDeleteBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink4 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationPreviewABarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink5 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationPreviewBBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink6 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationSQLToolBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink7 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationUpBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink8 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationDownBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink9 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationDeleteBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink10 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationPreviewABarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink11 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationPreviewBBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink12 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationSQLToolBarButtonCommand);
            this.barManager1 = new ActiproSoftware.UIStudio.Bar.BarManager(this.components);
            this.barDockArea1 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea2 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea3 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea4 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // barManager1
            // 
            navigationUpBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationUpBarButtonCommand.Image")));
            navigationUpBarButtonCommand.Text = "Move Up";
            navigationDownBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationDownBarButtonCommand.Image")));
            navigationDownBarButtonCommand.Text = "Move Down";
            navigationDeleteBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationDeleteBarButtonCommand.Image")));
            navigationDeleteBarButtonCommand.Text = "Delete";
            navigationPreviewABarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationPreviewABarButtonCommand.Image")));
            navigationPreviewABarButtonCommand.Text = "Preview A";
            navigationPreviewBBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationPreviewBBarButtonCommand.Image")));
            navigationPreviewBBarButtonCommand.Text = "Preview B";
            navigationSQLToolBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationSQLToolBarButtonCommand.Image")));
            navigationSQLToolBarButtonCommand.Text = "SQL";
            navigationSQLToolBarButtonCommand.ToolTipText = "Generate SQL Script";
            this.barManager1.Commands.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommand[] {
            navigationUpBarButtonCommand,
            navigationDownBarButtonCommand,
            navigationDeleteBarButtonCommand,
            navigationPreviewABarButtonCommand,
            navigationPreviewBBarButtonCommand,
            navigationSQLToolBarButtonCommand});
            this.barManager1.CustomizeEnabled = false;
            navigationToolbarDockableToolBar.Active = true;
            navigationToolbarDockableToolBar.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            navigationToolbarDockableToolBar.CanDockHostBottom = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            navigationToolbarDockableToolBar.CanDockHostLeft = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            navigationToolbarDockableToolBar.CanDockHostRight = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            navigationToolbarDockableToolBar.CanDrag = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            navigationToolbarDockableToolBar.CanFloat = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            barButtonLink1.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink2.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink3.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink4.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink5.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink6.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            navigationToolbarDockableToolBar.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
            barButtonLink1,
            barButtonLink2,
            barButtonLink3,
            barButtonLink4,
            barButtonLink5,
            barButtonLink6});
            barButtonLink7.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink8.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink9.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink10.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink11.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink12.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            navigationToolbarDockableToolBar.DefaultCommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
            barButtonLink7,
            barButtonLink8,
            barButtonLink9,
            barButtonLink10,
            barButtonLink11,
            barButtonLink12});
            navigationToolbarDockableToolBar.DockedRow = 0;
            navigationToolbarDockableToolBar.HasOptionsButton = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            navigationToolbarDockableToolBar.RequiresFullRow = true;
            this.barManager1.DockableToolBars.Add(navigationToolbarDockableToolBar);
            this.barManager1.HostContainerControl = this;
            this.barManager1.CommandClick += new ActiproSoftware.UIStudio.Bar.BarCommandLinkEventHandler(this.barManager1_CommandClick);
            // 
            // barDockArea1
            // 
            this.barDockArea1.BarManager = this.barManager1;
            this.barDockArea1.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockArea1.Location = new System.Drawing.Point(0, 25);
            this.barDockArea1.Name = "barDockArea1";
            this.barDockArea1.Size = new System.Drawing.Size(0, 242);
            this.barDockArea1.TabIndex = 0;
            this.barDockArea1.TabStop = false;
            // 
            // barDockArea2
            // 
            this.barDockArea2.BarManager = this.barManager1;
            this.barDockArea2.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockArea2.Location = new System.Drawing.Point(0, 0);
            this.barDockArea2.Name = "barDockArea2";
            this.barDockArea2.Size = new System.Drawing.Size(543, 25);
            this.barDockArea2.TabIndex = 1;
            this.barDockArea2.TabStop = false;
            // 
            // barDockArea3
            // 
            this.barDockArea3.BarManager = this.barManager1;
            this.barDockArea3.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockArea3.Location = new System.Drawing.Point(543, 25);
            this.barDockArea3.Name = "barDockArea3";
            this.barDockArea3.Size = new System.Drawing.Size(0, 242);
            this.barDockArea3.TabIndex = 2;
            this.barDockArea3.TabStop = false;
            // 
            // barDockArea4
            // 
            this.barDockArea4.BarManager = this.barManager1;
            this.barDockArea4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockArea4.Location = new System.Drawing.Point(0, 267);
            this.barDockArea4.Name = "barDockArea4";
            this.barDockArea4.Size = new System.Drawing.Size(543, 0);
            this.barDockArea4.TabIndex = 3;
            this.barDockArea4.TabStop = false;
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 25);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowTemplate.Height = 26;
            this.dataGridView1.Size = new System.Drawing.Size(543, 242);
            this.dataGridView1.TabIndex = 4;
            // 
            // NavDataGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.barDockArea3);
            this.Controls.Add(this.barDockArea1);
            this.Controls.Add(this.barDockArea4);
            this.Controls.Add(this.barDockArea2);
            this.Name = "NavDataGrid";
            this.Size = new System.Drawing.Size(543, 267);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private ActiproSoftware.UIStudio.Bar.BarManager barManager1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea2;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea3;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea4;
        private System.Windows.Forms.DataGridView dataGridView1;
    }
}
