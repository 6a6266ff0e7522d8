namespace Belverel.DataSync.Studio.Controls
{
    partial class Connect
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
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationAllBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "All", "All", -1);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Connect));
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationSQLBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "SQL", "SQL", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationSharePointBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "SharePoint", "SharePoint", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationCRMBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "CRM", "CRM", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationTextFilesBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "TextFiles", "Text Files", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand navigationFavouritesBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Navigation", "Favourites", "Favourites", -1);
            ActiproSoftware.UIStudio.Bar.DockableToolBar toolBar = new ActiproSoftware.UIStudio.Bar.DockableToolBar("Filter Menu");
            ActiproSoftware.UIStudio.Bar.BarButtonLink allCommandLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationAllBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink sqlCommandLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationSQLBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink sharePointCommandLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationSharePointBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink cRMCommandLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationCRMBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink textFilesCommandLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationTextFilesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink favouritesCommandLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationFavouritesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink1 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationAllBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink2 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationSQLBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink3 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationSharePointBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink4 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationCRMBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink5 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationTextFilesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink6 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(navigationFavouritesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.VisualStudio2002BarRenderer barRenderer1 = new ActiproSoftware.UIStudio.Bar.VisualStudio2002BarRenderer();
            ActiproSoftware.Drawing.MultiColorLinearGradient multiColorLinearGradient1 = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            this.button1 = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.listProviders = new Belverel.DataSync.Studio.Controls.MenuList();
            this.barDockArea3 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barManager1 = new ActiproSoftware.UIStudio.Bar.BarManager(this.components);
            this.barDockArea1 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea4 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea2 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(343, 401);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(150, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Add/Remove Providers";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.addDataSourceButton_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(744, 401);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(825, 401);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Location = new System.Drawing.Point(520, 17);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(384, 293);
            this.panel1.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.BackColor = System.Drawing.Color.Transparent;
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Controls.Add(this.buttonCancel);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Controls.Add(this.button1);
            this.panel2.Controls.Add(this.buttonOK);
            this.panel2.Controls.Add(this.barDockArea3);
            this.panel2.Controls.Add(this.barDockArea1);
            this.panel2.Controls.Add(this.barDockArea4);
            this.panel2.Controls.Add(this.barDockArea2);
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Margin = new System.Windows.Forms.Padding(0);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(0, 9, 0, 0);
            this.panel2.Size = new System.Drawing.Size(923, 441);
            this.panel2.TabIndex = 10;
            // 
            // panel4
            // 
            this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panel4.BackColor = System.Drawing.SystemColors.MenuBar;
            this.panel4.Controls.Add(this.textBox1);
            this.panel4.Location = new System.Drawing.Point(713, 10);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(200, 34);
            this.panel4.TabIndex = 12;
            this.panel4.Paint += new System.Windows.Forms.PaintEventHandler(this.panel4_Paint);
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.BackColor = System.Drawing.Color.White;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.ForeColor = System.Drawing.Color.Silver;
            this.textBox1.Location = new System.Drawing.Point(9, 7);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(182, 19);
            this.textBox1.TabIndex = 0;
            this.textBox1.TabStop = false;
            this.textBox1.Text = "search";
            this.textBox1.Enter += new System.EventHandler(this.textBox1_Enter);
            this.textBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyUp);
            this.textBox1.Leave += new System.EventHandler(this.textBox1_Leave);
            this.textBox1.MouseEnter += new System.EventHandler(this.textBox1_MouseEnter);
            this.textBox1.MouseLeave += new System.EventHandler(this.textBox1_MouseLeave);
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.BackColor = System.Drawing.Color.Transparent;
            this.panel3.Controls.Add(this.listProviders);
            this.panel3.Controls.Add(this.panel1);
            this.panel3.Location = new System.Drawing.Point(3, 56);
            this.panel3.Margin = new System.Windows.Forms.Padding(0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(920, 327);
            this.panel3.TabIndex = 10;
            // 
            // listProviders
            // 
            this.listProviders.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listProviders.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listProviders.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.listProviders.FormattingEnabled = true;
            this.listProviders.ItemHeight = 72;
            this.listProviders.Location = new System.Drawing.Point(-2, 0);
            this.listProviders.Margin = new System.Windows.Forms.Padding(0);
            this.listProviders.Name = "listProviders";
            this.listProviders.Size = new System.Drawing.Size(504, 327);
            this.listProviders.TabIndex = 0;
            this.listProviders.SelectedIndexChanged += new System.EventHandler(this.listProviders_SelectedIndexChanged);
            // 
            // barDockArea3
            // 
            this.barDockArea3.BarManager = this.barManager1;
            this.barDockArea3.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockArea3.Location = new System.Drawing.Point(923, 50);
            this.barDockArea3.Name = "barDockArea3";
            this.barDockArea3.Size = new System.Drawing.Size(0, 391);
            this.barDockArea3.TabIndex = 8;
            this.barDockArea3.TabStop = false;
            // 
            // navigationAllBarButtonCommand
            // 
            navigationAllBarButtonCommand.Checkable = true;
            navigationAllBarButtonCommand.Checked = true;
            navigationAllBarButtonCommand.CheckGroupName = "Filters";
            navigationAllBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationAllBarButtonCommand.Image")));
            navigationAllBarButtonCommand.Text = "All";
            // 
            // navigationSQLBarButtonCommand
            // 
            navigationSQLBarButtonCommand.Checkable = true;
            navigationSQLBarButtonCommand.CheckGroupName = "Filters";
            navigationSQLBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationSQLBarButtonCommand.Image")));
            navigationSQLBarButtonCommand.Text = "SQL";
            // 
            // navigationSharePointBarButtonCommand
            // 
            navigationSharePointBarButtonCommand.Checkable = true;
            navigationSharePointBarButtonCommand.CheckGroupName = "Filters";
            navigationSharePointBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationSharePointBarButtonCommand.Image")));
            navigationSharePointBarButtonCommand.Text = "SharePoint";
            // 
            // navigationCRMBarButtonCommand
            // 
            navigationCRMBarButtonCommand.Checkable = true;
            navigationCRMBarButtonCommand.CheckGroupName = "Filters";
            navigationCRMBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationCRMBarButtonCommand.Image")));
            navigationCRMBarButtonCommand.Text = "CRM";
            // 
            // navigationTextFilesBarButtonCommand
            // 
            navigationTextFilesBarButtonCommand.Checkable = true;
            navigationTextFilesBarButtonCommand.CheckGroupName = "Filters";
            navigationTextFilesBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationTextFilesBarButtonCommand.Image")));
            navigationTextFilesBarButtonCommand.Text = "Text Files";
            // 
            // navigationFavouritesBarButtonCommand
            // 
            navigationFavouritesBarButtonCommand.Checkable = true;
            navigationFavouritesBarButtonCommand.CheckGroupName = "Filters";
            navigationFavouritesBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("navigationFavouritesBarButtonCommand.Image")));
            navigationFavouritesBarButtonCommand.Text = "Favourites";
            // 
            // barManager1
            // 
            this.barManager1.Commands.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommand[] {
            navigationAllBarButtonCommand,
            navigationSQLBarButtonCommand,
            navigationSharePointBarButtonCommand,
            navigationCRMBarButtonCommand,
            navigationTextFilesBarButtonCommand,
            navigationFavouritesBarButtonCommand});
            // 
            // 
            // 
            toolBar.Active = true;
            toolBar.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            toolBar.CanDrag = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            toolBar.CanFloat = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            allCommandLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            sqlCommandLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            sharePointCommandLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            cRMCommandLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            textFilesCommandLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            favouritesCommandLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            toolBar.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
            allCommandLink,
            sqlCommandLink,
            sharePointCommandLink,
            cRMCommandLink,
            textFilesCommandLink,
            favouritesCommandLink});
            barButtonLink1.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink2.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink3.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink4.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink5.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink6.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            toolBar.DefaultCommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
            barButtonLink1,
            barButtonLink2,
            barButtonLink3,
            barButtonLink4,
            barButtonLink5,
            barButtonLink6});
            toolBar.DockedRow = 0;
            toolBar.HasOptionsButton = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            toolBar.RequiresFullRow = true;
            this.barManager1.DockableToolBars.Add(toolBar);
            this.barManager1.HostContainerControl = this.panel2;
            multiColorLinearGradient1.Angle = 90F;
            multiColorLinearGradient1.IntermediateColors = new ActiproSoftware.Drawing.LinearGradientColorPosition[] {
        new ActiproSoftware.Drawing.LinearGradientColorPosition(System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(169)))), ((int)(((byte)(169))))), 0.5F)};
            multiColorLinearGradient1.RotationType = ActiproSoftware.Drawing.BackgroundFillRotationType.FrameBackwardDiagonalToOpposite;
            multiColorLinearGradient1.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(183)))), ((int)(((byte)(183)))), ((int)(((byte)(183)))));
            barRenderer1.ToolBarDefaultOptionsButtonBackgroundFill = multiColorLinearGradient1;
            this.barManager1.Renderer = barRenderer1;
            this.barManager1.CommandClick += new ActiproSoftware.UIStudio.Bar.BarCommandLinkEventHandler(this.barManager1_CommandClick);
            // 
            // barDockArea1
            // 
            this.barDockArea1.BarManager = this.barManager1;
            this.barDockArea1.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockArea1.Location = new System.Drawing.Point(0, 50);
            this.barDockArea1.Name = "barDockArea1";
            this.barDockArea1.Size = new System.Drawing.Size(0, 391);
            this.barDockArea1.TabIndex = 6;
            this.barDockArea1.TabStop = false;
            // 
            // barDockArea4
            // 
            this.barDockArea4.BarManager = this.barManager1;
            this.barDockArea4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockArea4.Location = new System.Drawing.Point(0, 441);
            this.barDockArea4.Name = "barDockArea4";
            this.barDockArea4.Size = new System.Drawing.Size(923, 0);
            this.barDockArea4.TabIndex = 9;
            this.barDockArea4.TabStop = false;
            // 
            // barDockArea2
            // 
            this.barDockArea2.BarManager = this.barManager1;
            this.barDockArea2.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockArea2.Location = new System.Drawing.Point(0, 9);
            this.barDockArea2.Name = "barDockArea2";
            this.barDockArea2.Size = new System.Drawing.Size(923, 41);
            this.barDockArea2.TabIndex = 7;
            this.barDockArea2.TabStop = false;
            // 
            // Connect
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.MenuBar;
            this.Controls.Add(this.panel2);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Connect";
            this.Size = new System.Drawing.Size(923, 441);
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Panel panel1;
        private MenuList listProviders;
        private System.Windows.Forms.Panel panel2;
        private ActiproSoftware.UIStudio.Bar.BarManager barManager1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea3;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea4;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Panel panel4;

    }
}
