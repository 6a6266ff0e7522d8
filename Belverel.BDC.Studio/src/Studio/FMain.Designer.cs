namespace Belverel.BDC.Studio
{
    partial class FMain
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileNewBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "New", "&New...", -1);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FMain));
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileOpenBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "Open", "&Open...", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileSaveBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "Save", "&Save", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileSaveAsBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "SaveAs", "Save &As...", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileExitBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "Exit", "E&xit", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand editPasteBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "Paste", "&Paste", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand editSelectAllBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "SelectAll", "Select &All", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand editFindBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "Find", "&Find && Replace", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand toolsOptionsBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Tools", "Options", "&Options...", -1);
            ActiproSoftware.UIStudio.Bar.BarExpanderButtonCommand windowWindowListBarExpanderButtonCommand = new ActiproSoftware.UIStudio.Bar.BarExpanderButtonCommand("Window", "WindowList", "Window List", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand helpContentsBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Help", "Contents", "&Contents...", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand helpSearchBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Help", "Search", "&Search...", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand helpAboutBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Help", "About", "&About...", -1);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonCommand newMenuBarPopupButtonCommand = new ActiproSoftware.UIStudio.Bar.BarPopupButtonCommand("New Menu", "New Menu", "New Menu", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand helpActivateLicenseBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Help", "ActivateLicense", "Register License", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand buildBuildBDCXmlBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Build", "BuildBDCXml", "Build BDC Xml", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand editPropertiesBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "Properties", "Properties", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand toolsCreateEntityfromSQLBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Tools", "CreateEntityfromSQL", "Create Entity from SQL", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileSaveBDCXmlBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "SaveBDCXml", "Save BDC Xml", -1);
            ActiproSoftware.UIStudio.Bar.MenuBar mainMenuBar = new ActiproSoftware.UIStudio.Bar.MenuBar("Main Menu");
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink barPopupButtonLink1 = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink1 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileNewBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink2 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileOpenBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink3 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink4 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveAsBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink5 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBDCXmlBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink6 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileExitBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink barPopupButtonLink2 = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink7 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editPropertiesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink8 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editFindBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink barPopupButtonLink3 = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink9 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(buildBuildBDCXmlBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink barPopupButtonLink4 = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink10 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(toolsCreateEntityfromSQLBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink barPopupButtonLink5 = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink11 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(helpContentsBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink12 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(helpActivateLicenseBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink13 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(helpAboutBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink barPopupButtonLink6 = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink14 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileNewBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink15 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileOpenBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink16 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink17 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveAsBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink18 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBDCXmlBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink19 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileExitBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink barPopupButtonLink7 = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink20 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editPropertiesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink21 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editFindBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink barPopupButtonLink8 = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink22 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(buildBuildBDCXmlBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink barPopupButtonLink9 = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink23 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(toolsCreateEntityfromSQLBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink barPopupButtonLink10 = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink24 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(helpContentsBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink25 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(helpActivateLicenseBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink26 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(helpAboutBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.DockableToolBar standardToolBar = new ActiproSoftware.UIStudio.Bar.DockableToolBar("Standard");
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink27 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileNewBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink28 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileOpenBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink29 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink30 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editPropertiesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink31 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(buildBuildBDCXmlBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink32 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBDCXmlBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink33 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileNewBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink34 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileOpenBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink35 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink36 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editPropertiesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink37 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(buildBuildBDCXmlBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink38 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBDCXmlBarButtonCommand);
            ActiproSoftware.UIStudio.Dock.Office2003DockRenderer office2003DockRenderer1 = new ActiproSoftware.UIStudio.Dock.Office2003DockRenderer(default(ActiproSoftware.Drawing.WindowsColorSchemeType));
            ActiproSoftware.Drawing.MultiColorLinearGradient multiColorLinearGradient1 = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            ActiproSoftware.Drawing.MultiColorLinearGradient multiColorLinearGradient2 = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            ActiproSoftware.Drawing.MultiColorLinearGradient multiColorLinearGradient3 = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            ActiproSoftware.Drawing.MultiColorLinearGradient multiColorLinearGradient4 = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            ActiproSoftware.UIStudio.TabStrip.Office2003DocumentWindowTabStripRenderer office2003DocumentWindowTabStripRenderer1 = new ActiproSoftware.UIStudio.TabStrip.Office2003DocumentWindowTabStripRenderer(default(ActiproSoftware.Drawing.WindowsColorSchemeType));
            ActiproSoftware.Drawing.MultiColorLinearGradient multiColorLinearGradient5 = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            ActiproSoftware.Drawing.MultiColorLinearGradient multiColorLinearGradient6 = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            ActiproSoftware.UIStudio.TabStrip.Office2003ToolWindowTabStripRenderer office2003ToolWindowTabStripRenderer1 = new ActiproSoftware.UIStudio.TabStrip.Office2003ToolWindowTabStripRenderer(default(ActiproSoftware.Drawing.WindowsColorSchemeType));
            ActiproSoftware.Drawing.MultiColorLinearGradient multiColorLinearGradient7 = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            ActiproSoftware.Drawing.MultiColorLinearGradient multiColorLinearGradient8 = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            this.barManager1 = new ActiproSoftware.UIStudio.Bar.BarManager(this.components);
            this.dockManager1 = new ActiproSoftware.UIStudio.Dock.DockManager(this.components);
            this.barDockArea1 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea2 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea3 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea4 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.toolWindow1 = new ActiproSoftware.UIStudio.Dock.ToolWindow();
            this.schemaExplorer1 = new Belverel.BDC.Studio.Controls.SchemaExplorer();
            this.toolWindowContainer1 = new ActiproSoftware.UIStudio.Dock.ToolWindowContainer();
            this.designWorkspace1 = new Belverel.BDC.Studio.Controls.DesignWorkspace();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).BeginInit();
            this.toolWindow1.SuspendLayout();
            this.toolWindowContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // fileNewBarButtonCommand
            // 
            fileNewBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("fileNewBarButtonCommand.Image")));
            fileNewBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)});
            fileNewBarButtonCommand.Text = "&New...";
            // 
            // fileOpenBarButtonCommand
            // 
            fileOpenBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("fileOpenBarButtonCommand.Image")));
            fileOpenBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)});
            fileOpenBarButtonCommand.Text = "&Open...";
            // 
            // fileSaveBarButtonCommand
            // 
            fileSaveBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("fileSaveBarButtonCommand.Image")));
            fileSaveBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)});
            fileSaveBarButtonCommand.Text = "&Save";
            // 
            // fileSaveAsBarButtonCommand
            // 
            fileSaveAsBarButtonCommand.Text = "Save &As...";
            // 
            // fileExitBarButtonCommand
            // 
            fileExitBarButtonCommand.Text = "E&xit";
            // 
            // editPasteBarButtonCommand
            // 
            editPasteBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("editPasteBarButtonCommand.Image")));
            editPasteBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V, false)});
            editPasteBarButtonCommand.Text = "&Paste";
            // 
            // editSelectAllBarButtonCommand
            // 
            editSelectAllBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A, false)});
            editSelectAllBarButtonCommand.Text = "Select &All";
            // 
            // editFindBarButtonCommand
            // 
            editFindBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("editFindBarButtonCommand.Image")));
            editFindBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)});
            editFindBarButtonCommand.Text = "&Find && Replace";
            // 
            // toolsOptionsBarButtonCommand
            // 
            toolsOptionsBarButtonCommand.Text = "&Options...";
            // 
            // windowWindowListBarExpanderButtonCommand
            // 
            windowWindowListBarExpanderButtonCommand.PopulationStyle = ActiproSoftware.UIStudio.Bar.BarExpanderButtonCommandPopulationStyle.WindowList;
            windowWindowListBarExpanderButtonCommand.Text = "Window List";
            // 
            // helpContentsBarButtonCommand
            // 
            helpContentsBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F1)});
            helpContentsBarButtonCommand.Text = "&Contents...";
            // 
            // helpSearchBarButtonCommand
            // 
            helpSearchBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F3)});
            helpSearchBarButtonCommand.Text = "&Search...";
            // 
            // helpAboutBarButtonCommand
            // 
            helpAboutBarButtonCommand.Text = "&About...";
            // 
            // newMenuBarPopupButtonCommand
            // 
            newMenuBarPopupButtonCommand.Text = "New Menu";
            // 
            // helpActivateLicenseBarButtonCommand
            // 
            helpActivateLicenseBarButtonCommand.Text = "Register License";
            // 
            // buildBuildBDCXmlBarButtonCommand
            // 
            buildBuildBDCXmlBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("buildBuildBDCXmlBarButtonCommand.Image")));
            buildBuildBDCXmlBarButtonCommand.Text = "Build BDC Xml";
            // 
            // editPropertiesBarButtonCommand
            // 
            editPropertiesBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("editPropertiesBarButtonCommand.Image")));
            editPropertiesBarButtonCommand.Text = "Properties";
            // 
            // toolsCreateEntityfromSQLBarButtonCommand
            // 
            toolsCreateEntityfromSQLBarButtonCommand.Text = "Create Entity from SQL";
            // 
            // fileSaveBDCXmlBarButtonCommand
            // 
            fileSaveBDCXmlBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("fileSaveBDCXmlBarButtonCommand.Image")));
            fileSaveBDCXmlBarButtonCommand.Text = "Save BDC Xml";
            // 
            // barManager1
            // 
            this.barManager1.Commands.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommand[] {
                fileNewBarButtonCommand,
                fileOpenBarButtonCommand,
                fileSaveBarButtonCommand,
                fileSaveAsBarButtonCommand,
                fileExitBarButtonCommand,
                editPasteBarButtonCommand,
                editSelectAllBarButtonCommand,
                editFindBarButtonCommand,
                toolsOptionsBarButtonCommand,
                windowWindowListBarExpanderButtonCommand,
                helpContentsBarButtonCommand,
                helpSearchBarButtonCommand,
                helpAboutBarButtonCommand,
                newMenuBarPopupButtonCommand,
                helpActivateLicenseBarButtonCommand,
                buildBuildBDCXmlBarButtonCommand,
                editPropertiesBarButtonCommand,
                toolsCreateEntityfromSQLBarButtonCommand,
                fileSaveBDCXmlBarButtonCommand});
            mainMenuBar.Active = true;
            barButtonLink3.BeginAGroup = true;
            barButtonLink5.BeginAGroup = true;
            barButtonLink6.BeginAGroup = true;
            barPopupButtonLink1.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink1,
                barButtonLink2,
                barButtonLink3,
                barButtonLink4,
                barButtonLink5,
                barButtonLink6});
            barPopupButtonLink1.DefaultText = "&File";
            barPopupButtonLink1.Text = "&File";
            barButtonLink7.BeginAGroup = true;
            barButtonLink8.BeginAGroup = true;
            barPopupButtonLink2.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink7,
                barButtonLink8});
            barPopupButtonLink2.DefaultText = "&Edit";
            barPopupButtonLink2.Text = "&Edit";
            barPopupButtonLink3.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink9});
            barPopupButtonLink3.DefaultText = "Build";
            barPopupButtonLink3.Text = "Build";
            barPopupButtonLink4.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink10});
            barPopupButtonLink4.DefaultText = "&Tools";
            barPopupButtonLink4.Text = "&Tools";
            barButtonLink13.BeginAGroup = true;
            barPopupButtonLink5.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink11,
                barButtonLink12,
                barButtonLink13});
            barPopupButtonLink5.DefaultText = "&Help";
            barPopupButtonLink5.Text = "&Help";
            mainMenuBar.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barPopupButtonLink1,
                barPopupButtonLink2,
                barPopupButtonLink3,
                barPopupButtonLink4,
                barPopupButtonLink5});
            barButtonLink16.BeginAGroup = true;
            barButtonLink18.BeginAGroup = true;
            barButtonLink19.BeginAGroup = true;
            barPopupButtonLink6.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink14,
                barButtonLink15,
                barButtonLink16,
                barButtonLink17,
                barButtonLink18,
                barButtonLink19});
            barPopupButtonLink6.DefaultText = "&File";
            barPopupButtonLink6.Text = "&File";
            barButtonLink20.BeginAGroup = true;
            barButtonLink21.BeginAGroup = true;
            barPopupButtonLink7.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink20,
                barButtonLink21});
            barPopupButtonLink7.DefaultText = "&Edit";
            barPopupButtonLink7.Text = "&Edit";
            barPopupButtonLink8.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink22});
            barPopupButtonLink8.DefaultText = "Build";
            barPopupButtonLink8.Text = "Build";
            barPopupButtonLink9.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink23});
            barPopupButtonLink9.DefaultText = "&Tools";
            barPopupButtonLink9.Text = "&Tools";
            barButtonLink26.BeginAGroup = true;
            barPopupButtonLink10.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink24,
                barButtonLink25,
                barButtonLink26});
            barPopupButtonLink10.DefaultText = "&Help";
            barPopupButtonLink10.Text = "&Help";
            mainMenuBar.DefaultCommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barPopupButtonLink6,
                barPopupButtonLink7,
                barPopupButtonLink8,
                barPopupButtonLink9,
                barPopupButtonLink10});
            standardToolBar.Active = true;
            barButtonLink30.BeginAGroup = true;
            standardToolBar.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink27,
                barButtonLink28,
                barButtonLink29,
                barButtonLink30,
                barButtonLink31,
                barButtonLink32});
            barButtonLink36.BeginAGroup = true;
            standardToolBar.DefaultCommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barButtonLink33,
                barButtonLink34,
                barButtonLink35,
                barButtonLink36,
                barButtonLink37,
                barButtonLink38});
            standardToolBar.DockedRow = 1;
            this.barManager1.DockableToolBars.Add(mainMenuBar);
            this.barManager1.DockableToolBars.Add(standardToolBar);
            this.barManager1.HostContainerControl = this;
            this.barManager1.CommandClick += new ActiproSoftware.UIStudio.Bar.BarCommandLinkEventHandler(this.barManager1_CommandClick);
            // 
            // dockManager1
            // 
            multiColorLinearGradient1.Angle = 90F;
            multiColorLinearGradient1.EndColor = System.Drawing.Color.FromArgb(254, 128, 62);
            multiColorLinearGradient1.IntermediateColors = new ActiproSoftware.Drawing.LinearGradientColorPosition[] {
                new ActiproSoftware.Drawing.LinearGradientColorPosition(System.Drawing.Color.FromArgb(255, 177, 109), 0.5F)};
            multiColorLinearGradient1.StartColor = System.Drawing.Color.FromArgb(255, 223, 154);
            office2003DockRenderer1.DockContainerTitleBarActiveBackgroundFill = multiColorLinearGradient1;
            multiColorLinearGradient2.Angle = 90F;
            multiColorLinearGradient2.EndColor = System.Drawing.Color.FromArgb(255, 203, 136);
            multiColorLinearGradient2.IntermediateColors = new ActiproSoftware.Drawing.LinearGradientColorPosition[] {
                new ActiproSoftware.Drawing.LinearGradientColorPosition(System.Drawing.Color.FromArgb(255, 225, 172), 0.5F)};
            multiColorLinearGradient2.StartColor = System.Drawing.Color.FromArgb(255, 255, 222);
            office2003DockRenderer1.DockContainerTitleBarButtonHotBackgroundFill = multiColorLinearGradient2;
            multiColorLinearGradient3.Angle = 90F;
            multiColorLinearGradient3.EndColor = System.Drawing.Color.FromArgb(255, 223, 154);
            multiColorLinearGradient3.IntermediateColors = new ActiproSoftware.Drawing.LinearGradientColorPosition[] {
                new ActiproSoftware.Drawing.LinearGradientColorPosition(System.Drawing.Color.FromArgb(255, 177, 109), 0.5F)};
            multiColorLinearGradient3.StartColor = System.Drawing.Color.FromArgb(254, 128, 62);
            office2003DockRenderer1.DockContainerTitleBarButtonHotPressedBackgroundFill = multiColorLinearGradient3;
            multiColorLinearGradient4.Angle = 90F;
            multiColorLinearGradient4.EndColor = System.Drawing.Color.FromArgb(123, 164, 224);
            multiColorLinearGradient4.IntermediateColors = new ActiproSoftware.Drawing.LinearGradientColorPosition[] {
                new ActiproSoftware.Drawing.LinearGradientColorPosition(System.Drawing.Color.FromArgb(203, 225, 252), 0.5F)};
            multiColorLinearGradient4.StartColor = System.Drawing.Color.FromArgb(227, 239, 255);
            office2003DockRenderer1.DockContainerTitleBarInactiveBackgroundFill = multiColorLinearGradient4;
            this.dockManager1.DockRenderer = office2003DockRenderer1;
            this.dockManager1.HostContainerControl = this;
            multiColorLinearGradient5.Angle = 90F;
            multiColorLinearGradient5.EndColor = System.Drawing.Color.FromArgb(255, 203, 136);
            multiColorLinearGradient5.IntermediateColors = new ActiproSoftware.Drawing.LinearGradientColorPosition[] {
                new ActiproSoftware.Drawing.LinearGradientColorPosition(System.Drawing.Color.FromArgb(255, 225, 172), 0.5F)};
            multiColorLinearGradient5.StartColor = System.Drawing.Color.FromArgb(255, 255, 222);
            office2003DocumentWindowTabStripRenderer1.TabStripButtonHotBackgroundFill = multiColorLinearGradient5;
            multiColorLinearGradient6.Angle = 90F;
            multiColorLinearGradient6.EndColor = System.Drawing.Color.FromArgb(255, 223, 154);
            multiColorLinearGradient6.IntermediateColors = new ActiproSoftware.Drawing.LinearGradientColorPosition[] {
                new ActiproSoftware.Drawing.LinearGradientColorPosition(System.Drawing.Color.FromArgb(255, 177, 109), 0.5F)};
            multiColorLinearGradient6.StartColor = System.Drawing.Color.FromArgb(254, 128, 62);
            office2003DocumentWindowTabStripRenderer1.TabStripButtonHotPressedBackgroundFill = multiColorLinearGradient6;
            this.dockManager1.TabbedMdiContainerTabStripRenderer = office2003DocumentWindowTabStripRenderer1;
            multiColorLinearGradient7.Angle = 90F;
            multiColorLinearGradient7.EndColor = System.Drawing.Color.FromArgb(255, 203, 136);
            multiColorLinearGradient7.IntermediateColors = new ActiproSoftware.Drawing.LinearGradientColorPosition[] {
                new ActiproSoftware.Drawing.LinearGradientColorPosition(System.Drawing.Color.FromArgb(255, 225, 172), 0.5F)};
            multiColorLinearGradient7.StartColor = System.Drawing.Color.FromArgb(255, 255, 222);
            office2003ToolWindowTabStripRenderer1.TabStripButtonHotBackgroundFill = multiColorLinearGradient7;
            multiColorLinearGradient8.Angle = 90F;
            multiColorLinearGradient8.EndColor = System.Drawing.Color.FromArgb(255, 223, 154);
            multiColorLinearGradient8.IntermediateColors = new ActiproSoftware.Drawing.LinearGradientColorPosition[] {
                new ActiproSoftware.Drawing.LinearGradientColorPosition(System.Drawing.Color.FromArgb(255, 177, 109), 0.5F)};
            multiColorLinearGradient8.StartColor = System.Drawing.Color.FromArgb(254, 128, 62);
            office2003ToolWindowTabStripRenderer1.TabStripButtonHotPressedBackgroundFill = multiColorLinearGradient8;
            this.dockManager1.ToolWindowContainerTabStripRenderer = office2003ToolWindowTabStripRenderer1;
            this.dockManager1.ToolWindowsCanClose = false;
            // 
            // barDockArea1
            // 
            this.barDockArea1.BarManager = this.barManager1;
            this.barDockArea1.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockArea1.Location = new System.Drawing.Point(0, 52);
            this.barDockArea1.Name = "barDockArea1";
            this.barDockArea1.Size = new System.Drawing.Size(0, 489);
            this.barDockArea1.TabIndex = 0;
            this.barDockArea1.TabStop = false;
            // 
            // barDockArea2
            // 
            this.barDockArea2.BarManager = this.barManager1;
            this.barDockArea2.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockArea2.Location = new System.Drawing.Point(0, 0);
            this.barDockArea2.Name = "barDockArea2";
            this.barDockArea2.Size = new System.Drawing.Size(810, 52);
            this.barDockArea2.TabIndex = 1;
            this.barDockArea2.TabStop = false;
            // 
            // barDockArea3
            // 
            this.barDockArea3.BarManager = this.barManager1;
            this.barDockArea3.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockArea3.Location = new System.Drawing.Point(810, 52);
            this.barDockArea3.Name = "barDockArea3";
            this.barDockArea3.Size = new System.Drawing.Size(0, 489);
            this.barDockArea3.TabIndex = 2;
            this.barDockArea3.TabStop = false;
            // 
            // barDockArea4
            // 
            this.barDockArea4.BarManager = this.barManager1;
            this.barDockArea4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockArea4.Location = new System.Drawing.Point(0, 541);
            this.barDockArea4.Name = "barDockArea4";
            this.barDockArea4.Size = new System.Drawing.Size(810, 0);
            this.barDockArea4.TabIndex = 3;
            this.barDockArea4.TabStop = false;
            // 
            // toolWindow1
            // 
            this.toolWindow1.Controls.Add(this.schemaExplorer1);
            this.toolWindow1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolWindow1.DockedSize = new System.Drawing.Size(289, 200);
            this.toolWindow1.DockManager = this.dockManager1;
            this.toolWindow1.Location = new System.Drawing.Point(0, 27);
            this.toolWindow1.Name = "toolWindow1";
            this.toolWindow1.Size = new System.Drawing.Size(289, 462);
            this.toolWindow1.TabIndex = 0;
            this.toolWindow1.Text = "Data Source Schema";
            // 
            // schemaExplorer1
            // 
            this.schemaExplorer1.BackColor = System.Drawing.SystemColors.Window;
            this.schemaExplorer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.schemaExplorer1.Location = new System.Drawing.Point(0, 0);
            this.schemaExplorer1.Name = "schemaExplorer1";
            this.schemaExplorer1.Size = new System.Drawing.Size(289, 462);
            this.schemaExplorer1.TabIndex = 0;
            // 
            // toolWindowContainer1
            // 
            this.toolWindowContainer1.Controls.Add(this.toolWindow1);
            this.toolWindowContainer1.Dock = System.Windows.Forms.DockStyle.Left;
            this.toolWindowContainer1.DockManager = this.dockManager1;
            this.toolWindowContainer1.Location = new System.Drawing.Point(0, 52);
            this.toolWindowContainer1.Name = "toolWindowContainer1";
            this.toolWindowContainer1.Size = new System.Drawing.Size(293, 489);
            this.toolWindowContainer1.TabIndex = 5;
            // 
            // designWorkspace1
            // 
            this.designWorkspace1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.designWorkspace1.Location = new System.Drawing.Point(293, 52);
            this.designWorkspace1.Name = "designWorkspace1";
            this.designWorkspace1.Size = new System.Drawing.Size(517, 489);
            this.designWorkspace1.TabIndex = 6;
            // 
            // FMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(810, 541);
            this.Controls.Add(this.designWorkspace1);
            this.Controls.Add(this.toolWindowContainer1);
            this.Controls.Add(this.barDockArea3);
            this.Controls.Add(this.barDockArea1);
            this.Controls.Add(this.barDockArea4);
            this.Controls.Add(this.barDockArea2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FMain";
            this.Text = "MOSS Business Data Catalog Design Studio";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FMain_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).EndInit();
            this.toolWindow1.ResumeLayout(false);
            this.toolWindowContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private ActiproSoftware.UIStudio.Bar.BarManager barManager1;
        private ActiproSoftware.UIStudio.Dock.DockManager dockManager1;
        private ActiproSoftware.UIStudio.Dock.ToolWindowContainer toolWindowContainer1;
        private ActiproSoftware.UIStudio.Dock.ToolWindow toolWindow1;
        private Belverel.BDC.Studio.Controls.SchemaExplorer schemaExplorer1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea3;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea4;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea2;
        private Belverel.BDC.Studio.Controls.DesignWorkspace designWorkspace1;
    }
}
