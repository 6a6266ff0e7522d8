using System.Windows.Forms;

namespace Belverel.DataSync.Run
{
    partial class FMain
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileNewBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "New", "&New...", -1);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FMain));
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileOpenBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "Open", "&Open...", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileCloseBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "Close", "&Close", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileSaveBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "Save", "&Save", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileSaveAsBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "SaveAs", "Save &As...", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileExitBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "Exit", "E&xit", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand toolsOptionsBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Tools", "Options", "&Options...", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand helpContentsBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Help", "Contents", "&Contents...", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand helpAboutBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Help", "About", "&About...", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand editCopyBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "Copy", "&Copy", -1);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonCommand newMenuBarPopupButtonCommand = new ActiproSoftware.UIStudio.Bar.BarPopupButtonCommand("New Menu", "New Menu", "New Menu", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand projectMoveUpBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Project", "MoveUp", "Move Up", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand projectMoveDownBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Project", "MoveDown", "Move Down", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand projectDeleteBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Project", "Delete", "Delete", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand projectRunBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Project", "Run", "Run", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand projectStopBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Project", "Stop", "Stop", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand logClearLogBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Log", "ClearLog", "Clear Log", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand insertSendEmailStepBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Insert", "SendEmailStep", "Send Email Step", -1);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonCommand insertInsertBarPopupButtonCommand = new ActiproSoftware.UIStudio.Bar.BarPopupButtonCommand("Insert", "Insert", "Insert", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand insertExecuteSQLStepBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Insert", "ExecuteSQLStep", "Execute SQL Step", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand toolsCreateSQLDatabaseSyncWizardBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Tools", "CreateSQLDatabaseSyncWizard", "SQL Database Sync Wizard", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand toolsCreateScheduledTaskBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Tools", "CreateScheduledTask", "Create Scheduled Task", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand fileImportBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("File", "Import", "Import", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand insertRunProgramBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Insert", "RunProgram", "Run External Program Step", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand insertDownloadFileBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Insert", "DownloadFile", "HTTP Download File Step", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand insertDeleteFileBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Insert", "DeleteFile", "Delete File Step", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand insertCopyFileBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Insert", "CopyFile", "Copy File Step", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand insertUploadFileBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Insert", "UploadFile", "HTTP Upload File Step", -1);
            ActiproSoftware.UIStudio.Bar.MenuBar mainMenuBar = new ActiproSoftware.UIStudio.Bar.MenuBar("Main Menu");
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink fileMenuLink = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink fileNewLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileNewBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink fileOpenLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileOpenBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink fileImportLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileImportBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink fileCloseLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileCloseBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink fileSaveLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink fileSaveAsLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveAsBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink fileExitLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileExitBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink toolsMenuLink = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink toolsOptionsLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(toolsOptionsBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink toolsCreateScheduledTaskLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(toolsCreateScheduledTaskBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink toolsSqlWizardLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(toolsCreateSQLDatabaseSyncWizardBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink helpMenuLink = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink helpContentsLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(helpContentsBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink helpAboutLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(helpAboutBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink defaultFileMenuLink = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultFileNewLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileNewBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultFileOpenLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileOpenBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultFileImportLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileImportBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultFileCloseLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileCloseBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultFileSaveLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultFileSaveAsLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveAsBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultFileExitLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileExitBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink defaultToolsMenuLink = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultToolsOptionsLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(toolsOptionsBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultToolsCreateScheduledTaskLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(toolsCreateScheduledTaskBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultToolsSqlWizardLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(toolsCreateSQLDatabaseSyncWizardBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink defaultHelpMenuLink = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(newMenuBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultHelpContentsLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(helpContentsBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultHelpAboutLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(helpAboutBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.DockableToolBar standardToolBar = new ActiproSoftware.UIStudio.Bar.DockableToolBar("Standard");
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardNewLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileNewBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardOpenLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileOpenBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardSaveLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink standardInsertLink = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(insertInsertBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardSendEmailLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertSendEmailStepBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardExecuteSqlLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertExecuteSQLStepBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardRunProgramLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertRunProgramBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardDownloadFileLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertDownloadFileBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardUploadFileLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertUploadFileBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardCopyFileLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertCopyFileBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardDeleteFileLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertDeleteFileBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardMoveUpLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(projectMoveUpBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardMoveDownLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(projectMoveDownBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardDeleteLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(projectDeleteBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardRunLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(projectRunBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardStopLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(projectStopBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink standardClearLogLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(logClearLogBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardNewLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileNewBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardOpenLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileOpenBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardSaveLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(fileSaveBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarPopupButtonLink defaultStandardInsertLink = new ActiproSoftware.UIStudio.Bar.BarPopupButtonLink(insertInsertBarPopupButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardSendEmailLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertSendEmailStepBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardExecuteSqlLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertExecuteSQLStepBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardRunProgramLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertRunProgramBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardDownloadFileLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertDownloadFileBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardUploadFileLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertUploadFileBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardCopyFileLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertCopyFileBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardDeleteFileLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(insertDeleteFileBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardMoveUpLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(projectMoveUpBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardMoveDownLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(projectMoveDownBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardDeleteLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(projectDeleteBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardRunLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(projectRunBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardStopLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(projectStopBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultStandardClearLogLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(logClearLogBarButtonCommand);
            this.dockManager1 = new ActiproSoftware.UIStudio.Dock.DockManager(this.components);
            this.barManager1 = new ActiproSoftware.UIStudio.Bar.BarManager(this.components);
            this.barDockArea1 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea2 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea3 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea4 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripProjectCountLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.tabStrip1 = new ActiproSoftware.UIStudio.TabStrip.TabStrip();
            this.tabProjects = new ActiproSoftware.UIStudio.TabStrip.TabStripPage();
            this.tabLog = new ActiproSoftware.UIStudio.TabStrip.TabStripPage();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabStrip1)).BeginInit();
            this.tabStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dockManager1
            // 
            this.dockManager1.HostContainerControl = this;
            // 
            // barManager1
            // 
            fileNewBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("fileNewBarButtonCommand.Image")));
            fileNewBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, 0, (int)(Keys.Control | Keys.N))});
            fileNewBarButtonCommand.Text = "&New...";
            fileOpenBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("fileOpenBarButtonCommand.Image")));
            fileOpenBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, 0, (int)(Keys.Control | Keys.O))});
            fileOpenBarButtonCommand.Text = "&Open...";
            fileCloseBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, 0, (int)(Keys.Control | Keys.W))});
            fileCloseBarButtonCommand.Text = "&Close";
            fileSaveBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("fileSaveBarButtonCommand.Image")));
            fileSaveBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, 0, (int)(Keys.Control | Keys.S))});
            fileSaveBarButtonCommand.Text = "&Save";
            fileSaveAsBarButtonCommand.Text = "Save &As...";
            fileExitBarButtonCommand.Text = "E&xit";
            toolsOptionsBarButtonCommand.Text = "&Options...";
            helpContentsBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, 0, (int)(Keys.Control | Keys.Alt | Keys.F1))});
            helpContentsBarButtonCommand.Text = "&Contents...";
            helpAboutBarButtonCommand.Text = "&About...";
            editCopyBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("editCopyBarButtonCommand.Image")));
            editCopyBarButtonCommand.KeyboardShortcuts.AddRange(new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut[] {
                new ActiproSoftware.UIStudio.Bar.BarKeyboardShortcut(null, 0, (int)(Keys.Control | Keys.C), false)});
            editCopyBarButtonCommand.Text = "&Copy";
            newMenuBarPopupButtonCommand.Text = "New Menu";
            projectMoveUpBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("projectMoveUpBarButtonCommand.Image")));
            projectMoveUpBarButtonCommand.Text = "Move Up";
            projectMoveDownBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("projectMoveDownBarButtonCommand.Image")));
            projectMoveDownBarButtonCommand.Text = "Move Down";
            projectDeleteBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("projectDeleteBarButtonCommand.Image")));
            projectDeleteBarButtonCommand.Text = "Delete";
            projectRunBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("projectRunBarButtonCommand.Image")));
            projectRunBarButtonCommand.Text = "Run";
            projectStopBarButtonCommand.Enabled = false;
            projectStopBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("projectStopBarButtonCommand.Image")));
            projectStopBarButtonCommand.Text = "Stop";
            logClearLogBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("logClearLogBarButtonCommand.Image")));
            logClearLogBarButtonCommand.Text = "Clear Log";
            insertSendEmailStepBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("insertSendEmailStepBarButtonCommand.Image")));
            insertSendEmailStepBarButtonCommand.Text = "Send Email Step";
            insertInsertBarPopupButtonCommand.Text = "Insert";
            insertExecuteSQLStepBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("insertExecuteSQLStepBarButtonCommand.Image")));
            insertExecuteSQLStepBarButtonCommand.Text = "Execute SQL Step";
            toolsCreateSQLDatabaseSyncWizardBarButtonCommand.Text = "SQL Database Sync Wizard";
            toolsCreateScheduledTaskBarButtonCommand.Text = "Create Scheduled Task";
            fileImportBarButtonCommand.Text = "Import";
            insertRunProgramBarButtonCommand.Text = "Run External Program Step";
            insertDownloadFileBarButtonCommand.Text = "HTTP Download File Step";
            insertDeleteFileBarButtonCommand.Text = "Delete File Step";
            insertCopyFileBarButtonCommand.Text = "Copy File Step";
            insertUploadFileBarButtonCommand.Text = "HTTP Upload File Step";
            this.barManager1.Commands.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommand[] {
                fileNewBarButtonCommand,
                fileOpenBarButtonCommand,
                fileCloseBarButtonCommand,
                fileSaveBarButtonCommand,
                fileSaveAsBarButtonCommand,
                fileExitBarButtonCommand,
                toolsOptionsBarButtonCommand,
                helpContentsBarButtonCommand,
                helpAboutBarButtonCommand,
                editCopyBarButtonCommand,
                newMenuBarPopupButtonCommand,
                projectMoveUpBarButtonCommand,
                projectMoveDownBarButtonCommand,
                projectDeleteBarButtonCommand,
                projectRunBarButtonCommand,
                projectStopBarButtonCommand,
                logClearLogBarButtonCommand,
                insertSendEmailStepBarButtonCommand,
                insertInsertBarPopupButtonCommand,
                insertExecuteSQLStepBarButtonCommand,
                toolsCreateSQLDatabaseSyncWizardBarButtonCommand,
                toolsCreateScheduledTaskBarButtonCommand,
                fileImportBarButtonCommand,
                insertRunProgramBarButtonCommand,
                insertDownloadFileBarButtonCommand,
                insertDeleteFileBarButtonCommand,
                insertCopyFileBarButtonCommand,
                insertUploadFileBarButtonCommand});
            mainMenuBar.Active = true;
            fileSaveLink.BeginAGroup = true;
            fileExitLink.BeginAGroup = true;
            fileMenuLink.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                fileNewLink,
                fileOpenLink,
                fileImportLink,
                fileCloseLink,
                fileSaveLink,
                fileSaveAsLink,
                fileExitLink});
            fileMenuLink.DefaultText = "&File";
            fileMenuLink.Text = "&File";
            toolsCreateScheduledTaskLink.BeginAGroup = true;
            toolsSqlWizardLink.BeginAGroup = true;
            toolsMenuLink.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                toolsOptionsLink,
                toolsCreateScheduledTaskLink,
                toolsSqlWizardLink});
            toolsMenuLink.DefaultText = "&Tools";
            toolsMenuLink.Text = "&Tools";
            helpAboutLink.BeginAGroup = true;
            helpMenuLink.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                helpContentsLink,
                helpAboutLink});
            helpMenuLink.DefaultText = "&Help";
            helpMenuLink.Text = "&Help";
            mainMenuBar.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                fileMenuLink,
                toolsMenuLink,
                helpMenuLink});
            defaultFileSaveLink.BeginAGroup = true;
            defaultFileExitLink.BeginAGroup = true;
            defaultFileMenuLink.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                defaultFileNewLink,
                defaultFileOpenLink,
                defaultFileImportLink,
                defaultFileCloseLink,
                defaultFileSaveLink,
                defaultFileSaveAsLink,
                defaultFileExitLink});
            defaultFileMenuLink.DefaultText = "&File";
            defaultFileMenuLink.Text = "&File";
            defaultToolsCreateScheduledTaskLink.BeginAGroup = true;
            defaultToolsSqlWizardLink.BeginAGroup = true;
            defaultToolsMenuLink.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                defaultToolsOptionsLink,
                defaultToolsCreateScheduledTaskLink,
                defaultToolsSqlWizardLink});
            defaultToolsMenuLink.DefaultText = "&Tools";
            defaultToolsMenuLink.Text = "&Tools";
            defaultHelpAboutLink.BeginAGroup = true;
            defaultHelpMenuLink.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                defaultHelpContentsLink,
                defaultHelpAboutLink});
            defaultHelpMenuLink.DefaultText = "&Help";
            defaultHelpMenuLink.Text = "&Help";
            mainMenuBar.DefaultCommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                defaultFileMenuLink,
                defaultToolsMenuLink,
                defaultHelpMenuLink});
            standardToolBar.Active = true;
            standardToolBar.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            standardToolBar.CanDockHostBottom = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            standardToolBar.CanDockHostLeft = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            standardToolBar.CanDockHostRight = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            standardToolBar.CanDrag = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            standardToolBar.CanFloat = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            standardInsertLink.BeginAGroup = true;
            standardInsertLink.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                standardSendEmailLink,
                standardExecuteSqlLink,
                standardRunProgramLink,
                standardDownloadFileLink,
                standardUploadFileLink,
                standardCopyFileLink,
                standardDeleteFileLink});
            standardMoveUpLink.BeginAGroup = true;
            standardMoveUpLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            standardMoveDownLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            standardDeleteLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            standardRunLink.BeginAGroup = true;
            standardRunLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            standardStopLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            standardClearLogLink.BeginAGroup = true;
            standardClearLogLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            standardToolBar.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                standardNewLink,
                standardOpenLink,
                standardSaveLink,
                standardInsertLink,
                standardMoveUpLink,
                standardMoveDownLink,
                standardDeleteLink,
                standardRunLink,
                standardStopLink,
                standardClearLogLink});
            defaultStandardInsertLink.BeginAGroup = true;
            defaultStandardInsertLink.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                defaultStandardSendEmailLink,
                defaultStandardExecuteSqlLink,
                defaultStandardRunProgramLink,
                defaultStandardDownloadFileLink,
                defaultStandardUploadFileLink,
                defaultStandardCopyFileLink,
                defaultStandardDeleteFileLink});
            defaultStandardMoveUpLink.BeginAGroup = true;
            defaultStandardMoveUpLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            defaultStandardMoveDownLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            defaultStandardDeleteLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            defaultStandardRunLink.BeginAGroup = true;
            defaultStandardRunLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            defaultStandardStopLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            defaultStandardClearLogLink.BeginAGroup = true;
            defaultStandardClearLogLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            standardToolBar.DefaultCommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                defaultStandardNewLink,
                defaultStandardOpenLink,
                defaultStandardSaveLink,
                defaultStandardInsertLink,
                defaultStandardMoveUpLink,
                defaultStandardMoveDownLink,
                defaultStandardDeleteLink,
                defaultStandardRunLink,
                defaultStandardStopLink,
                defaultStandardClearLogLink});
            standardToolBar.DockedRow = 1;
            standardToolBar.HasOptionsButton = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            standardToolBar.RequiresFullRow = true;
            this.barManager1.DockableToolBars.Add(mainMenuBar);
            this.barManager1.DockableToolBars.Add(standardToolBar);
            this.barManager1.HostContainerControl = this;
            // 
            // barDockArea1
            // 
            this.barDockArea1.BarManager = this.barManager1;
            this.barDockArea1.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockArea1.Location = new System.Drawing.Point(0, 52);
            this.barDockArea1.Name = "barDockArea1";
            this.barDockArea1.Size = new System.Drawing.Size(0, 457);
            this.barDockArea1.TabIndex = 0;
            this.barDockArea1.TabStop = false;
            // 
            // barDockArea2
            // 
            this.barDockArea2.BarManager = this.barManager1;
            this.barDockArea2.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockArea2.Location = new System.Drawing.Point(0, 0);
            this.barDockArea2.Name = "barDockArea2";
            this.barDockArea2.Size = new System.Drawing.Size(637, 52);
            this.barDockArea2.TabIndex = 1;
            this.barDockArea2.TabStop = false;
            // 
            // barDockArea3
            // 
            this.barDockArea3.BarManager = this.barManager1;
            this.barDockArea3.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockArea3.Location = new System.Drawing.Point(637, 52);
            this.barDockArea3.Name = "barDockArea3";
            this.barDockArea3.Size = new System.Drawing.Size(0, 457);
            this.barDockArea3.TabIndex = 2;
            this.barDockArea3.TabStop = false;
            // 
            // barDockArea4
            // 
            this.barDockArea4.BarManager = this.barManager1;
            this.barDockArea4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockArea4.Location = new System.Drawing.Point(0, 509);
            this.barDockArea4.Name = "barDockArea4";
            this.barDockArea4.Size = new System.Drawing.Size(637, 0);
            this.barDockArea4.TabIndex = 3;
            this.barDockArea4.TabStop = false;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.toolStripProgressBar1,
                this.toolStripProjectCountLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 509);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(637, 22);
            this.statusStrip1.TabIndex = 6;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(100, 16);
            // 
            // toolStripProjectCountLabel
            // 
            this.toolStripProjectCountLabel.Name = "toolStripProjectCountLabel";
            this.toolStripProjectCountLabel.Size = new System.Drawing.Size(118, 17);
            this.toolStripProjectCountLabel.Text = "toolStripStatusLabel1";
            // 
            // tabStrip1
            // 
            this.tabStrip1.Controls.Add(this.tabProjects);
            this.tabStrip1.Controls.Add(this.tabLog);
            this.tabStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabStrip1.Location = new System.Drawing.Point(0, 52);
            this.tabStrip1.Name = "tabStrip1";
            this.tabStrip1.Size = new System.Drawing.Size(637, 457);
            this.tabStrip1.TabIndex = 9;
            this.tabStrip1.Text = "tabStrip";
            // 
            // tabProjects
            // 
            this.tabProjects.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.tabProjects.Key = "TabStripPage";
            this.tabProjects.Location = new System.Drawing.Point(0, 21);
            this.tabProjects.Name = "tabProjects";
            this.tabProjects.Size = new System.Drawing.Size(637, 436);
            this.tabProjects.TabIndex = 0;
            this.tabProjects.Text = "Steps";
            // 
            // tabLog
            // 
            this.tabLog.Key = "TabStripPage";
            this.tabLog.Location = new System.Drawing.Point(0, 21);
            this.tabLog.Name = "tabLog";
            this.tabLog.Size = new System.Drawing.Size(637, 436);
            this.tabLog.TabIndex = 1;
            this.tabLog.Text = "Log";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "project.gif");
            this.imageList1.Images.SetKeyName(1, "run.gif");
            this.imageList1.Images.SetKeyName(2, "info.gif");
            this.imageList1.Images.SetKeyName(3, "success.gif");
            this.imageList1.Images.SetKeyName(4, "error.gif");
            // 
            // FMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(637, 531);
            this.Controls.Add(this.tabStrip1);
            this.Controls.Add(this.barDockArea3);
            this.Controls.Add(this.barDockArea1);
            this.Controls.Add(this.barDockArea4);
            this.Controls.Add(this.barDockArea2);
            this.Controls.Add(this.statusStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FMain";
            this.Text = "Data Synchronisation Studio [Run]";
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabStrip1)).EndInit();
            this.tabStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private ActiproSoftware.UIStudio.Dock.DockManager dockManager1;
        private ActiproSoftware.UIStudio.Bar.BarManager barManager1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea3;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea4;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea2;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripProjectCountLabel;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private ActiproSoftware.UIStudio.TabStrip.TabStrip tabStrip1;
        private ActiproSoftware.UIStudio.TabStrip.TabStripPage tabProjects;
        private ActiproSoftware.UIStudio.TabStrip.TabStripPage tabLog;
        private System.Windows.Forms.ImageList imageList1;
    }
}
