namespace Belverel.DataSync.Studio.SqlQueryTool
{
    partial class QueryWindow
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
            this.components = new System.ComponentModel.Container();
            ActiproSoftware.SyntaxEditor.Document document1 = new ActiproSoftware.SyntaxEditor.Document();
            ActiproSoftware.UIStudio.TabStrip.MetroLightDocumentWindowTabStripRenderer metroLightDocumentWindowTabStripRenderer1 = new ActiproSoftware.UIStudio.TabStrip.MetroLightDocumentWindowTabStripRenderer();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QueryWindow));
            ActiproSoftware.UIStudio.Bar.BarButtonCommand queryConnectionBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Query", "Connection", "Connection", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand queryExecuteQueryBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Query", "ExecuteQuery", "Execute Query", -1);
            ActiproSoftware.UIStudio.Bar.DockableToolBar mainMenuDockableToolBar = new ActiproSoftware.UIStudio.Bar.DockableToolBar("Main Menu");
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink1 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(queryConnectionBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink2 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(queryExecuteQueryBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink3 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(queryConnectionBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink4 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(queryExecuteQueryBarButtonCommand);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.Editor = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
            this.tabStrip1 = new ActiproSoftware.UIStudio.TabStrip.TabStrip();
            this.images = new System.Windows.Forms.ImageList(this.components);
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.barManager1 = new ActiproSoftware.UIStudio.Bar.BarManager(this.components);
            this.barDockArea1 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea2 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea3 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea4 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabStrip1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 25);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.Editor);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tabStrip1);
            this.splitContainer1.Size = new System.Drawing.Size(962, 398);
            this.splitContainer1.SplitterDistance = 203;
            this.splitContainer1.TabIndex = 13;
            // 
            // Editor
            // 
            this.Editor.AllowDrop = true;
            this.Editor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Editor.Document = document1;
            this.Editor.IndicatorMarginVisible = false;
            this.Editor.LineNumberMarginVisible = true;
            this.Editor.Location = new System.Drawing.Point(0, 0);
            this.Editor.Name = "Editor";
            this.Editor.Size = new System.Drawing.Size(962, 203);
            this.Editor.SplitType = ActiproSoftware.SyntaxEditor.SyntaxEditorSplitType.None;
            this.Editor.TabIndex = 0;
            this.Editor.KeyTyping += new ActiproSoftware.SyntaxEditor.KeyTypingEventHandler(this.sourceEditor_KeyTyping);
            this.Editor.PasteDragDrop += new ActiproSoftware.SyntaxEditor.PasteDragDropEventHandler(this.Editor_PasteDragDrop);
            // 
            // tabStrip1
            // 
            this.tabStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabStrip1.Location = new System.Drawing.Point(0, 0);
            this.tabStrip1.Name = "tabStrip1";
            this.tabStrip1.Renderer = metroLightDocumentWindowTabStripRenderer1;
            this.tabStrip1.Size = new System.Drawing.Size(962, 191);
            this.tabStrip1.TabAlignment = ActiproSoftware.UIStudio.TabStrip.TabStripTabAlignment.Bottom;
            this.tabStrip1.TabIndex = 0;
            this.tabStrip1.Text = "tabStrip1";
            // 
            // images
            // 
            this.images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("images.ImageStream")));
            this.images.TransparentColor = System.Drawing.Color.Fuchsia;
            this.images.Images.SetKeyName(0, "method_16xSM.png");
            this.images.Images.SetKeyName(1, "Database_16x.png");
            this.images.Images.SetKeyName(2, "Table_16x.png");
            this.images.Images.SetKeyName(3, "View_16x.png");
            this.images.Images.SetKeyName(4, "Column_16x.png");
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // barManager1
            // 
            queryConnectionBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("queryConnectionBarButtonCommand.Image")));
            queryConnectionBarButtonCommand.Text = "Connection";
            queryExecuteQueryBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("queryExecuteQueryBarButtonCommand.Image")));
            queryExecuteQueryBarButtonCommand.Text = "Execute Query";
            this.barManager1.Commands.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommand[] {
            queryConnectionBarButtonCommand,
            queryExecuteQueryBarButtonCommand});
            mainMenuDockableToolBar.Active = true;
            mainMenuDockableToolBar.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanDockHostBottom = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanDockHostLeft = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanDockHostRight = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanDockHostTop = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanDrag = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanFloat = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            barButtonLink1.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink2.BeginAGroup = true;
            barButtonLink2.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            mainMenuDockableToolBar.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
            barButtonLink1,
            barButtonLink2});
            barButtonLink3.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink4.BeginAGroup = true;
            barButtonLink4.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            mainMenuDockableToolBar.DefaultCommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
            barButtonLink3,
            barButtonLink4});
            mainMenuDockableToolBar.DockedRow = 0;
            mainMenuDockableToolBar.HasOptionsButton = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.RequiresFullRow = true;
            this.barManager1.DockableToolBars.Add(mainMenuDockableToolBar);
            this.barManager1.HostContainerControl = this;
            this.barManager1.CommandClick += new ActiproSoftware.UIStudio.Bar.BarCommandLinkEventHandler(this.barManager1_CommandClick);
            // 
            // barDockArea1
            // 
            this.barDockArea1.BarManager = this.barManager1;
            this.barDockArea1.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockArea1.Location = new System.Drawing.Point(0, 25);
            this.barDockArea1.Name = "barDockArea1";
            this.barDockArea1.Size = new System.Drawing.Size(0, 398);
            this.barDockArea1.TabIndex = 14;
            this.barDockArea1.TabStop = false;
            // 
            // barDockArea2
            // 
            this.barDockArea2.BarManager = this.barManager1;
            this.barDockArea2.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockArea2.Location = new System.Drawing.Point(0, 0);
            this.barDockArea2.Name = "barDockArea2";
            this.barDockArea2.Size = new System.Drawing.Size(962, 25);
            this.barDockArea2.TabIndex = 15;
            this.barDockArea2.TabStop = false;
            // 
            // barDockArea3
            // 
            this.barDockArea3.BarManager = this.barManager1;
            this.barDockArea3.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockArea3.Location = new System.Drawing.Point(962, 25);
            this.barDockArea3.Name = "barDockArea3";
            this.barDockArea3.Size = new System.Drawing.Size(0, 398);
            this.barDockArea3.TabIndex = 16;
            this.barDockArea3.TabStop = false;
            // 
            // barDockArea4
            // 
            this.barDockArea4.BarManager = this.barManager1;
            this.barDockArea4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockArea4.Location = new System.Drawing.Point(0, 423);
            this.barDockArea4.Name = "barDockArea4";
            this.barDockArea4.Size = new System.Drawing.Size(962, 0);
            this.barDockArea4.TabIndex = 17;
            this.barDockArea4.TabStop = false;
            // 
            // QueryWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.barDockArea3);
            this.Controls.Add(this.barDockArea1);
            this.Controls.Add(this.barDockArea4);
            this.Controls.Add(this.barDockArea2);
            this.Name = "QueryWindow";
            this.Size = new System.Drawing.Size(962, 423);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabStrip1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private ActiproSoftware.UIStudio.TabStrip.TabStrip tabStrip1;
        private ActiproSoftware.SyntaxEditor.SyntaxEditor Editor;
        private System.Windows.Forms.ImageList images;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        private ActiproSoftware.UIStudio.Bar.BarManager barManager1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea3;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea4;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea2;
    }
}
