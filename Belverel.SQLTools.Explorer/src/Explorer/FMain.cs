/*
 * Main window of a SQL explorer. It builds the menu bar and toolbar, shows the schema and template
 * panes, and restores the saved docking layout. Menu clicks, toolbar clicks and most shortcut keys
 * go through MenuActionHandler, which passes a UIState to AppAction.ExecuteAppAction. When the
 * schema selection, the server or the active script window changes, schemaWindow_OnClick and
 * ScriptWindow_Update work out which buttons and menu items are enabled or visible, from the
 * current SqlServer and the selected node's object type. Files named on the command line or
 * dropped onto the window open as script windows, and closing the form saves the window placement,
 * the server list and the dock layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Controls;
using Belverel.SQLTools.Compiler;
using Belverel.SQLTools.Controls;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Derives from FMainBase, which supplies the members used here but not declared here, such as
    /// dockManager, tabbedGroups, schemaWindow, templateWindow, windowMenu, SqlServer, AppMenuBar
    /// and AppToolbar.
    /// </summary>
    internal class FMain : FMainBase
    {
        #region FMain Init

        /// <summary>
        /// Created by the field initialiser, so it already exists when the constructor runs;
        /// SetupDefaultMenus fills it and adds it to the form's controls.
        /// </summary>
        private MenuStrip mainMenu = new MenuStrip();
        /// <summary>
        /// Assigned only inside InitializeComponent, so the constructor must call that before using
        /// the toolbar.
        /// </summary>
        private System.Windows.Forms.ToolStrip toolControl1;
        /// <summary>
        /// One context menu is shared by the schema tree and the template tree; contextMenu_Opening
        /// rebuilds its items each time it opens.
        /// </summary>
        private ContextMenuStrip contextMenu = new ContextMenuStrip();

        /// <summary>
        /// Chains to the parameterless constructor first, so the whole UI exists before the
        /// arguments are stored. The files they name are opened later, in FMain_Load.
        /// </summary>
        public FMain(string[] args) : this()
        {
            this.KeyPreview = true;

            // With an empty array startup_args stays null, and FMain_Load opens nothing.
            if ((args.Length > 0))
            {
                startup_args = args;
            }
        }

        /// <summary>
        /// Builds the form in a fixed order: designer controls, saved placement, globals, menus,
        /// toolbar, panes, saved dock layout, initial button states, drag-and-drop and context-menu
        /// wiring, and finally the About action.
        /// </summary>
        public FMain()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.toolControl1.RenderMode = ToolStripRenderMode.Professional;
            this.mainMenu.RenderMode = ToolStripRenderMode.Professional;
            // Manual start position is needed so that the saved Location below is used rather than
            // a position chosen by Windows.
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.WindowState = Global.ApplicationSettings.FormWindowState;
            this.Location = Global.ApplicationSettings.Location;
            this.Size = Global.ApplicationSettings.Size;
            this.toolControl1.Font = Global.DefaultFont;

            this.Text = Global.ApplicationName;

            var wp = Global.WebProxy;
            string settingsPath = Global.SettingsPath;
            var ss = Global.SqlServers;
            /* Need to pre-load, order is important */
            var settings = Global.ApplicationSettings;
            /* Global Templates instantiated */
            var templates = Global.Templates;

            // SetupDefaultToolBar ends by calling schemaWindow_OnClick, and that method uses
            // FindButton, so AppToolbar must be created there before any such call.
            SetupDefaultMenus();

            SetupDefaultToolBar();

            dockManager.OuterControl = this.toolControl1;

            // Show Main Windows
            ShowSchemaWindow();
            ShowTemplateWindow();

            // The saved layout is applied only after both panes are shown, so it has panes to
            // arrange. If the file is missing or fails to load, the default layout stays.
            if (System.IO.File.Exists(Global.DockManagerSettingsFileName))
            {
                try
                {
                    dockManager.LoadConfigFromFile(Global.DockManagerSettingsFileName);
                }
                catch
                {
                    // failed to load it
                }
            }

            // A null node clears the CanScript, Selectable and IsFunction flags, so the first
            // paint hides all object-specific toolbar buttons.
            this.schemaWindow_OnClick(null, null, EventArgs.Empty);

            // Drag and Drop Support
            this.DragOver += new DragEventHandler(FMain_DragOver);
            this.DragDrop += new DragEventHandler(FMain_DragDrop);
            this.AllowDrop = true;
            this.schemaWindow.DragOver += new DragEventHandler(FMain_DragOver);
            this.schemaWindow.DragDrop += new DragEventHandler(FMain_DragDrop);
            this.schemaWindow.AllowDrop = true;
            this.tabbedGroups.DragOver += new DragEventHandler(FMain_DragOver);
            this.tabbedGroups.DragDrop += new DragEventHandler(FMain_DragDrop);
            this.tabbedGroups.AllowDrop = true;

            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(contextMenu_Opening);
            // Both trees get the same strip; the Opening handler tells them apart by the parent of
            // the control that opened it.
            this.schemaWindow.TreeContextMenuStrip = this.contextMenu;
            this.templateWindow.TreeContextMenuStrip = this.contextMenu;

            // Double-clicking a template runs the same QueryEditTemplate action as the menu
            // command.
            this.templateWindow.OnTemplateDblClick += new EventHandler(templateWindow_OnTemplateDblClick);

            // Runs the FileAbout action through the normal dispatcher when the form is
            // constructed.
            this.MenuActionHandler(MenuActionCommand.FileAbout);
        }

        /// <summary>
        /// With no saved servers it first runs the FileNewServer action. In every case it then
        /// refreshes the schema view.
        /// </summary>
        public void ConnectFirstServer()
        {
            if (Global.SqlServers.Count == 0)
            {
                this.MenuActionHandler(MenuActionCommand.FileNewServer);
            }

            this.schemaWindow.RefreshView();
        }

        void templateWindow_OnTemplateDblClick(object sender, EventArgs e)
        {
            this.MenuActionHandler(MenuActionCommand.QueryEditTemplate);
        }

        /// <summary>
        /// Clears the shared strip and refills it for whichever tree opened it. If nothing was
        /// added, the opening is cancelled so an empty menu never appears. A sender that is not a
        /// ContextMenuStrip is left cleared and not cancelled.
        /// </summary>
        void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.contextMenu.Items.Clear();

            ContextMenuStrip c = (sender as ContextMenuStrip);

            if ((c != null))
            {
                // SourceControl is the tree that was right-clicked; its Parent is the pane that
                // holds it, so the pane type picks which menu builder runs.
                if ((c.SourceControl.Parent is SchemaWindow))
                {
                    //Are we over a node
                    if (this.schemaWindow.SelectedNodeHasInfo)
                    {
                        var i = this.schemaWindow.SelectedNodeInfo;
                        // Update Menu
                        if ((i != null))
                        {
                            // Items depend on both the selected node and the current server, so
                            // the same node can show different items under different servers.
                            this.AppMenuBar.PopulateContextMenu(this.contextMenu, i, this.SqlServer);
                        }
                    }
                }
                else if (c.SourceControl.Parent is TemplateExplorer && this.templateWindow.SelectedNodeHasInfo)
                {
                    this.AppMenuBar.PopulateTemplateContextMenu(this.contextMenu, this.templateWindow.SelectedNodeInfo);
                }

                // Covers the cases where no node is selected, the node has no info, or the builder
                // added nothing.
                if (this.contextMenu.Items.Count == 0)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Disposes the designer container when disposing, then lets the base class release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FMain));
            this.toolControl1 = new System.Windows.Forms.ToolStrip();
            ((System.ComponentModel.ISupportInitialize)(this.tabbedGroups)).BeginInit();
            this.SuspendLayout();
            // 
            // tabbedGroups
            // 
            this.tabbedGroups.Location = new System.Drawing.Point(0, 25);
            this.tabbedGroups.Size = new System.Drawing.Size(808, 477);
            // 
            // toolControl1
            // 
            this.toolControl1.Location = new System.Drawing.Point(0, 0);
            this.toolControl1.Name = "toolControl1";
            this.toolControl1.Padding = new System.Windows.Forms.Padding(0);
            this.toolControl1.Size = new System.Drawing.Size(808, 25);
            this.toolControl1.TabIndex = 9;
            // 
            // FMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(808, 502);
            this.Controls.Add(this.toolControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FMain";
            this.Load += new System.EventHandler(this.FMain_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FMain_Closing);
            this.Controls.SetChildIndex(this.schemaWindow, 0);
            this.Controls.SetChildIndex(this.toolControl1, 0);
            this.Controls.SetChildIndex(this.tabbedGroups, 0);
            ((System.ComponentModel.ISupportInitialize)(this.tabbedGroups)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #endregion

        #region Event Handlers

        /// <summary>
        /// Non-null only when the constructor received at least one argument.
        /// </summary>
        private string[] startup_args;

        /// <summary>
        /// Shows the window before loading files, so the user sees the form while they load. A null
        /// sender to ScriptWindow_Update disables Save, Execute, Save As, Print and Save All. Each
        /// argument that is an existing file opens in a new script window bound to the current
        /// server and database. Arguments that are not existing files are skipped without notice.
        /// </summary>
        private void FMain_Load(object sender, System.EventArgs e)
        {
            this.Show();

            this.ScriptWindow_Update(null, EventArgs.Empty);

            if ((startup_args != null))
            {
                if ((startup_args.Length > 0))
                {
                    foreach (string s in startup_args)
                    {
                        if (System.IO.File.Exists(s))
                        {
                            // Called once for each existing file, so opening three files creates
                            // three script windows.
                            ScriptWindow w = AppAction.WindowManager.GetNewScriptWindow(new UIState(this, schemaWindow, templateWindow), s);
                            if ((this.SqlServer != null))
                            {
                                w.SetServer(SqlServer.Connection.Name);
                            }

                            if ((schemaWindow.Database != null))
                            {
                                w.SetDatabase(schemaWindow.Database.Name);
                            }

                            w.FileName = s;
                            w.Editor.Document.LoadFile(s);
                            // Resets the dirty flag after loading, so the text matches the disk
                            // and the update below leaves the Save button disabled.
                            w.IsDirty = false;

                            // Refreshes the toolbar for this window. After the loop, the states
                            // reflect the last file opened.
                            ScriptWindow_Update(w, System.EventArgs.Empty);
                        }
                    }
                }
            }
        }

        #region SchemaWindow Events

        /// <summary>
        /// Stores the new server even when it is null. Only a non-null server changes the title,
        /// for example "AppName - [Connection]", and notifies the base class. The button states are
        /// then recomputed with no node selected.
        /// </summary>
        protected override void schemaWindow_OnServer(object sender, SqlServer server, EventArgs e)
        {
            this.SqlServer = server;

            if ((this.SqlServer != null))
            {
                this.Text = String.Format("{0} - [{1}]", Global.ApplicationName, this.SqlServer.Connection.Name);

                base.schemaWindow_OnServer(sender, server, e);
                this.schemaWindow_OnClick(null, null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Maps the node's object type to three flags. Procedure, View and Trigger set CanScript,
        /// which drives the drop, open, design, alter and script buttons. Table sets Selectable,
        /// which drives select-top, script-data and create. ScalarFunction sets IsFunction, which
        /// drives execute. A button is visible only when its flag is set, a server is present and
        /// that server supports the matching client command. For example, a table node on a server
        /// that supports SelectCommand but not CreateCommand shows select-top and hides create and
        /// all script buttons.
        /// </summary>
        protected override void schemaWindow_OnClick(object sender, NodeInfo nodeInfo, System.EventArgs e)
        {
            bool CanScript = false;
            bool Selectable = false;
            bool IsFunction = false;

            System.Windows.Forms.ToolStripButton newWindow;
            System.Windows.Forms.ToolStripButton drop;
            System.Windows.Forms.ToolStripButton open;
            System.Windows.Forms.ToolStripButton design;
            System.Windows.Forms.ToolStripButton alter;
            System.Windows.Forms.ToolStripButton script;
            System.Windows.Forms.ToolStripButton top;
            System.Windows.Forms.ToolStripButton tabletopselect;
            System.Windows.Forms.ToolStripButton create;
            System.Windows.Forms.ToolStripButton execute;


            System.Windows.Forms.ToolStripButton refresh;

            if (nodeInfo != null)
            {
                if ((nodeInfo.ObjectType == SqlObject.SqlObjectType.Procedure || nodeInfo.ObjectType == SqlObject.SqlObjectType.View || nodeInfo.ObjectType == SqlObject.SqlObjectType.Trigger))
                {
                    CanScript = true;
                }
            }

            if (((nodeInfo != null)) && (nodeInfo.ObjectType == SqlObject.SqlObjectType.Table))
            {
                Selectable = true;
            }

            if (((nodeInfo != null)) && (nodeInfo.ObjectType == SqlObject.SqlObjectType.ScalarFunction))
            {
                IsFunction = true;
            }

            // The menus are rebuilt from the current SqlServer before their states are set.
            SetupDefaultMenus();

            // Searches the freshly rebuilt menu; if the item is not in this server's menu, it is
            // skipped.
            System.Windows.Forms.ToolStripMenuItem newTemplateMenu = FindMenu(this.mainMenu.Items, MenuActionCommand.TemplateNewTemplate);
            if (newTemplateMenu != null)
            {
                newTemplateMenu.Enabled = (this.SqlServer != null);
            }

            System.Windows.Forms.ToolStripMenuItem newFolderMenu = FindMenu(this.mainMenu.Items, MenuActionCommand.TemplateNewFolder);
            if (newFolderMenu != null)
            {
                // New Folder is enabled only when a node is selected and that node belongs to a
                // database.
                newFolderMenu.Enabled = nodeInfo != null && nodeInfo.Database != null;
            }

            System.Windows.Forms.ToolStripMenuItem newWindowMenu = FindMenu(this.mainMenu.Items, MenuActionCommand.QueryNewWindow);
            if (newWindowMenu != null)
            {
                newWindowMenu.Enabled = (this.SqlServer != null);
            }

            // The toolbar's new-window button follows the same rule as the menu item above:
            // enabled only while a server is set.
            newWindow = FindButton(MenuActionCommand.QueryNewWindow);
            if (newWindow != null)
            {
                newWindow.Enabled = (this.SqlServer != null);
            }

            drop = FindButton(MenuActionCommand.ToolbarDrop);
            if (drop != null)
            {
               drop.Visible = CanScript && SqlServer != null && SqlServer.Supports(SqlServer.ClientSupports.DropCommand);
            }

            open = FindButton(MenuActionCommand.ToolbarOpen);
            if (open != null)
            {
                open.Visible = CanScript && SqlServer != null && SqlServer.Supports(SqlServer.ClientSupports.OpenCommand);
            }

            design = FindButton(MenuActionCommand.ToolbarDesign);
            if (design != null)
            {
                design.Visible = CanScript && SqlServer != null && SqlServer.Supports(SqlServer.ClientSupports.DesignCommand);
            }

            alter = FindButton(MenuActionCommand.ToolbarAlter);
            if (alter != null)
            {
                alter.Visible = CanScript && SqlServer != null && SqlServer.Supports(SqlServer.ClientSupports.AlterCommand);
            }

            script = FindButton(MenuActionCommand.ToolbarScript);
            if (script != null)
            {
                script.Visible = CanScript && SqlServer != null && SqlServer.Supports(SqlServer.ClientSupports.ScriptCommand);
            }

            top = FindButton(MenuActionCommand.ToolbarSelectTops);
            if (top != null)
            {
                top.Visible = (Selectable && SqlServer != null && SqlServer.Supports(SqlServer.ClientSupports.SelectCommand));
            }

            tabletopselect = FindButton(MenuActionCommand.ToolbarScriptDataTable);
            if (tabletopselect != null)
            {
                tabletopselect.Visible = (Selectable && SqlServer != null && SqlServer.Supports(SqlServer.ClientSupports.ScriptDataCommand));
            }

            create = FindButton(MenuActionCommand.ToolbarCreate);
            if (create != null)
            {
                create.Visible = (Selectable && SqlServer != null && SqlServer.Supports(SqlServer.ClientSupports.CreateCommand));
            }

            execute = FindButton(MenuActionCommand.ToolbarExecuteFunction);
            if (execute != null)
            {
                execute.Visible = (IsFunction && SqlServer != null && SqlServer.Supports(SqlServer.ClientSupports.ExecuteFunctionCommand));
            }

            refresh = FindButton(MenuActionCommand.QueryNewWindow);
            if (refresh != null)
            {
                refresh.Enabled = (this.schemaWindow.Server != null);
            }

            // The base handler runs last, after every button and menu state has been set.
            base.schemaWindow_OnClick(sender, nodeInfo, e);
        }
        #endregion

        #region ScriptWindow Events

        /// <summary>
        /// Activating a script window refreshes the toolbar and menus for it, through the same path
        /// as any other script window update.
        /// </summary>
        protected void ScriptWindowActivated(ScriptWindow window)
        {
            this.ScriptWindow_Update(window, EventArgs.Empty);
        }
        #endregion

        #endregion

        #region Menu/Toolbar/KeyMap Handlers

        /// <summary>
        /// Creates AppToolbar and subscribes to its click event only on the first call, so repeated
        /// calls never attach the handler twice. Each call rebuilds the buttons on toolControl1 and
        /// then resets their states as though no node were selected.
        /// </summary>
        public void SetupDefaultToolBar()
        {
            if ((this.AppToolbar == null))
            {
                this.AppToolbar = new UIToolBar();
                this.AppToolbar.ToolbarButtonClick += new UIToolBar.ButtonClickHandler(AppToolbar_ToolbarButtonClick);
            }

            this.AppToolbar.SetupDefaultToolBar(this.toolControl1);
            this.schemaWindow_OnClick(this, null, EventArgs.Empty);
        }

        private void AppToolbar_ToolbarButtonClick(MenuActionCommand command)
        {
            this.MenuActionHandler(command);
        }

        /// <summary>
        /// Creates AppMenuBar and subscribes to it only once, but rebuilds the menu bar for the
        /// current SqlServer on every call, so server-dependent items change with the connection.
        /// The Windows menu is located by its caption "&amp;Windows"; if that caption changes,
        /// windowMenu becomes null and the window-list updates do nothing.
        /// </summary>
        public void SetupDefaultMenus()
        {
            if ((this.AppMenuBar == null))
            {
                this.AppMenuBar = new UIMenuBar();
                this.AppMenuBar.MenuClick += new UIMenuBar.MenuClickHandler(this.AppMenuBar_MenuClick);
            }

            this.AppMenuBar.SetupDefaultMenuBar(this.mainMenu, this.SqlServer);

            this.windowMenu = AppMenuBar.FindMenu(this.mainMenu, "&Windows");
            this.Controls.Add(this.mainMenu);

            UpdateWindowList();
        }

        private void AppMenuBar_MenuClick(MenuActionCommand command, string text)
        {
            this.MenuActionHandler(command, text);
        }

        /// <summary>
        /// Delegates to AppMenuBar; it returns null when no item carries that command, and every
        /// caller checks for that.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem FindMenu(System.Windows.Forms.ToolStripItemCollection menu, MenuActionCommand command)
        {
            return AppMenuBar.FindMenu(menu, command);
        }

        /// <summary>
        /// Searches only the buttons on toolControl1; callers treat a null result as the button
        /// being absent.
        /// </summary>
        public System.Windows.Forms.ToolStripButton FindButton(MenuActionCommand command)
        {
            return AppToolbar.FindButton(this.toolControl1, command);
        }


        /// <summary>
        /// Dispatches with an empty name, for commands that need no extra text.
        /// </summary>
        public void MenuActionHandler(MenuActionCommand action)
        {
            MenuActionHandler(action, string.Empty);
        }

        /// <summary>
        /// Shows the wait cursor, records this form as Global.MainForm, and passes the action, the
        /// name, the selected schema node and both panes to AppAction. Any exception becomes a
        /// message box titled with the form's caption instead of ending the application. The cursor
        /// is restored in finally, whether the action succeeds or throws.
        /// </summary>
        public override void MenuActionHandler(MenuActionCommand action, string name)
        {
            this.Cursor = Cursors.WaitCursor;

            try
            {
                Global.MainForm = this;
                AppAction.ExecuteAppAction(new UIState(action, name, schemaWindow.SelectedNodeInfo, this, schemaWindow, templateWindow));
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(this, ex.Message, this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// A single flag enables or disables the execute button, the execute menu, Find/Replace and
        /// Execution Plan together; any item that is missing is skipped.
        /// </summary>
        protected override void UpdateExecuteStatus(bool value)
        {
            System.Windows.Forms.ToolStripButton guiBtnExecute = FindButton(MenuActionCommand.QueryExecute);
            if ((guiBtnExecute != null))
            {
                guiBtnExecute.Enabled = value;
            }

            System.Windows.Forms.ToolStripMenuItem guiMnuExecute = FindMenu(this.mainMenu.Items, MenuActionCommand.QueryExecute);
            if ((guiMnuExecute != null))
            {
                guiMnuExecute.Enabled = value;
            }

            System.Windows.Forms.ToolStripMenuItem guiMnuFindReplace = FindMenu(this.mainMenu.Items, MenuActionCommand.EditFindReplace);
            if ((guiMnuFindReplace != null))
            {
                guiMnuFindReplace.Enabled = value;
            }

            System.Windows.Forms.ToolStripMenuItem guiMnuExecPlan = FindMenu(this.mainMenu.Items, MenuActionCommand.QueryExecutionPlan);
            if ((guiMnuExecPlan != null))
            {
                guiMnuExecPlan.Enabled = value;
            }
        }
        #endregion

        #region Form Eventhandlers

        /// <summary>
        /// Does nothing if another handler has already cancelled the close. Size and Location are
        /// saved only in the Normal state, so maximised or minimised bounds never replace the
        /// restore bounds. Settings, the server list and the dock layout are saved before the
        /// script windows are cleared and the UI thread's message loop is ended.
        /// </summary>
        private void FMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (e.Cancel == true)
            {
                return;
            }

            Global.ApplicationSettings.FormWindowState = this.WindowState;

            if (this.WindowState == FormWindowState.Normal)
            {
                Global.ApplicationSettings.Size = this.Size;
                Global.ApplicationSettings.Location = this.Location;
            }

            Global.ApplicationSettings.Save();

            Global.SqlServers.Save();

            dockManager.SaveConfigToFile(Global.DockManagerSettingsFileName);

            AppAction.WindowManager.ScriptWindows.Clear();

            System.Windows.Forms.Application.ExitThread();
        }

        #endregion

        #region Window Menu Stuff

        /// <summary>
        /// Clears the Windows menu and refills it from every tab group leaf in order, leaving out
        /// the page passed in. The guard is checked after each leaf is processed and stops once it
        /// exceeds 100, so at most 101 leaves are listed.
        /// </summary>
        protected override void UpdateWindowList(Crownwood.DotNetMagic.Controls.TabPage page)
        {
            if ((windowMenu != null))
            {
                windowMenu.DropDownItems.Clear();

                int guard = 0;
                TabGroupLeaf leaf = this.tabbedGroups.FirstLeaf();
                while (leaf != null)
                {
                    guard += 1;
                    UpdateWindowList(leaf.TabControl, page);
                    leaf = this.tabbedGroups.NextLeaf(leaf);
                    if (guard > 100)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one FocusWindow item for each page whose control is a StdControl, labelled with its
        /// ShortName and its tab image index. Visibility is set after each tab control, while the
        /// item count keeps growing across calls, so the last call leaves the menu visible only if
        /// any leaf added an item.
        /// </summary>
        protected void UpdateWindowList(Crownwood.DotNetMagic.Controls.TabControl tc, Crownwood.DotNetMagic.Controls.TabPage page)
        {
            if ((windowMenu != null))
            {
                foreach (Crownwood.DotNetMagic.Controls.TabPage p in tc.TabPages)
                {
                    if ((p != page))
                    {
                        if ((p.Control != null))
                        {
                            StdControl c = p.Control as StdControl;
                            if ((c != null))
                            {
                                System.Windows.Forms.ToolStripMenuItem mi = AppMenuBar.CreateMenuCommand(c.ShortName, p.ImageIndex, MenuActionCommand.FocusWindow);
                                this.windowMenu.DropDownItems.Add(mi);
                            }
                        }
                    }
                }

                windowMenu.Visible = (windowMenu.DropDownItems.Count > 0);
            }
        }
        #endregion

        #region Global Keyboard Short Cut Handler

        /// <summary>
        /// Handles shortcuts before the focused child control sees them. Returning true marks a key
        /// as handled, so the editor does not also act on it. Keys not listed fall through to the
        /// base class.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.Shift | Keys.C))
            {
                // Closes the selected page of the active tab group, if there is one. The page is
                // taken out of its tab control
                // first, and then a StdControl page is asked to close. The loop stops after one
                // page because the collection has just been changed.
                TabGroupLeaf leaf = this.tabbedGroups.ActiveLeaf;

                if ((leaf != null) && (leaf.TabControl != null))
                {
                    foreach (Crownwood.DotNetMagic.Controls.TabPage p in leaf.TabControl.TabPages)
                    {
                        if ((p.Selected))
                        {
                            leaf.TabControl.TabPages.Remove(p);

                            if ((p.Control != null))
                            {
                                if ((p.Control is StdControl))
                                {
                                    ((StdControl)p.Control).Close();
                                    break;
                                }
                            }

                            break;
                        }
                    }
                }
                // Returns true even when no leaf is active, so Ctrl+Shift+C never reaches the
                // editor.
                return true;
            }

            if (keyData == (Keys.Control | Keys.N))
            {
                this.MenuActionHandler(MenuActionCommand.FileNew);
                return true;
            }

            if (keyData == (Keys.Control | Keys.S))
            {
                this.MenuActionHandler(MenuActionCommand.FileSave);
                return true;
            }

            if (keyData == (Keys.Control | Keys.O))
            {
                this.MenuActionHandler(MenuActionCommand.FileOpen);
                return true;
            }

            if (keyData == (Keys.Control | Keys.E))
            {
                this.MenuActionHandler(MenuActionCommand.QueryExecute);
                return true;
            }

            // Alt+X, and F5 below, run the same QueryExecute action as Ctrl+E.
            if (keyData == (Keys.Alt | Keys.X))
            {
                this.MenuActionHandler(MenuActionCommand.QueryExecute);
                return true;
            }

            // Ctrl+F and Ctrl+H both open the same Find/Replace action.
            if (keyData == (Keys.Control | Keys.F) || keyData == (Keys.Control | Keys.H))
            {
                this.MenuActionHandler(MenuActionCommand.EditFindReplace);
                return true;
            }

            if (keyData == (Keys.F5))
            {
                this.MenuActionHandler(MenuActionCommand.QueryExecute);
                return true;
            }

            if (keyData == (Keys.Control | Keys.G))
            {
                // Ctrl+G copies a new GUID to the clipboard in the "B" format, 32 hex digits with
                // hyphens inside braces, with its letters in upper case.
                Clipboard.SetDataObject(Guid.NewGuid().ToString("B").ToUpper());
                return true;
            }

            if (keyData == (Keys.Control | Keys.I))
            {
                if (Global.ApplicationSettings.IntellisenseEnabled != 0)
                {
                    Global.ApplicationSettings.IntellisenseEnabled = 0;
                }
                else
                {
                    Global.ApplicationSettings.IntellisenseEnabled = 1;
                }

                return true;
            }

            // Ctrl+Tab and Ctrl+Shift+Tab move between pages across tab groups; see
            // TabToNextWindow and TabToPreviousWindow.
            if (keyData == (Keys.Control | Keys.Tab))
            {
                TabToNextWindow(this.tabbedGroups.ActiveLeaf);
                return true;
            }

            if (keyData == (Keys.Shift | Keys.Control | Keys.Tab))
            {
                TabToPreviousWindow(this.tabbedGroups.ActiveLeaf);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Selects the next page in the leaf if there is one. Otherwise it recurses into the next
        /// leaf, where it starts from that leaf's own selected index rather than from its first
        /// page. At the last leaf it wraps to page 0 of that same leaf. For example, with pages 0
        /// to 2 and page 2 selected, it moves to the next leaf; if that leaf has page 0 of 2
        /// selected, page 1 becomes selected. A leaf with no pages does nothing and does not pass
        /// control on.
        /// </summary>
        protected void TabToNextWindow(TabGroupLeaf leaf)
        {
            if ((leaf != null))
            {
                if ((leaf.TabControl != null))
                {
                    if ((leaf.TabControl.TabPages.Count > 0))
                    {
                        if (leaf.TabControl.SelectedIndex + 1 < leaf.TabControl.TabPages.Count)
                        {
                            this.tabbedGroups.ActiveLeaf = leaf;
                            // The += first writes the incremented SelectedIndex back to the
                            // control, then uses the new value as the page index.
                            leaf.TabControl.SelectedTab = leaf.TabControl.TabPages[leaf.TabControl.SelectedIndex += 1];
                            leaf.TabControl.SelectedTab.Control.Focus();
                        }
                        else
                        {
                            if ((this.tabbedGroups.NextLeaf(leaf) != null))
                            {
                                TabToNextWindow(this.tabbedGroups.NextLeaf(leaf));
                            }
                            else
                            {
                                this.tabbedGroups.ActiveLeaf = leaf;
                                leaf.TabControl.SelectedTab = leaf.TabControl.TabPages[0];
                                leaf.TabControl.SelectedTab.Control.Focus();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors TabToNextWindow. It moves back one page, recurses into the previous leaf from
        /// that leaf's selected index, and at the first leaf wraps to the last page of that same
        /// leaf.
        /// </summary>
        protected void TabToPreviousWindow(TabGroupLeaf leaf)
        {
            if ((leaf != null))
            {
                if ((leaf.TabControl != null))
                {
                    if ((leaf.TabControl.TabPages.Count > 0))
                    {
                        if (leaf.TabControl.SelectedIndex - 1 > -1)
                        {
                            this.tabbedGroups.ActiveLeaf = leaf;
                            // The -= writes the decremented SelectedIndex back before it indexes
                            // TabPages.
                            leaf.TabControl.SelectedTab = leaf.TabControl.TabPages[leaf.TabControl.SelectedIndex -= 1];
                            leaf.TabControl.SelectedTab.Control.Focus();
                        }
                        else
                        {
                            if ((this.tabbedGroups.PreviousLeaf(leaf) != null))
                            {
                                TabToPreviousWindow(this.tabbedGroups.PreviousLeaf(leaf));
                            }
                            else
                            {
                                this.tabbedGroups.ActiveLeaf = leaf;
                                leaf.TabControl.SelectedTab = leaf.TabControl.TabPages[leaf.TabControl.TabPages.Count - 1];
                                leaf.TabControl.SelectedTab.Control.Focus();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region ScriptWindow Events

        /// <summary>
        /// The sender decides every state. Save is enabled only for a dirty script window. Execute
        /// is enabled for a script window that is not a template, or for any results window, and
        /// disabled otherwise. Save As, Print and Save All follow whether the sender is a script
        /// window. A null sender therefore disables all of them.
        /// </summary>
        public override void ScriptWindow_Update(object sender, EventArgs e)
        {
            System.Windows.Forms.ToolStripButton toolbarSaveBtn = FindButton(MenuActionCommand.FileSave);
            if ((toolbarSaveBtn != null))
            {
                if ((sender != null) && ((sender is ScriptWindow)))
                {
                    toolbarSaveBtn.Enabled = (((ScriptWindow)sender).IsDirty) ? true : false;
                }
                else
                {
                    toolbarSaveBtn.Enabled = false;
                }
            }

            System.Windows.Forms.ToolStripButton executeButton = FindButton(MenuActionCommand.QueryExecute);
            if ((executeButton != null))
            {
                if ((executeButton != null) && ((sender is ScriptWindow) | (sender is ResultsWindow)))
                {
                    if ((sender is ScriptWindow))
                    {
                        executeButton.Enabled = !((ScriptWindow)sender).IsTemplate;
                    }
                    else
                    {
                        executeButton.Enabled = true;
                    }
                }
                else
                {
                    executeButton.Enabled = false;
                }
            }

            System.Windows.Forms.ToolStripMenuItem executeMenu = FindMenu(this.mainMenu.Items, MenuActionCommand.QueryExecute);
            // The execute menu copies the button's state, so it is updated only when the execute
            // button exists.
            if (((executeMenu != null)) && ((executeButton != null)))
            {
                executeMenu.Enabled = executeButton.Enabled;
            }

            bool isScriptWindow = (sender is ScriptWindow);

            System.Windows.Forms.ToolStripMenuItem saveAsMenu = FindMenu(this.mainMenu.Items, MenuActionCommand.FileSaveAs);
            if ((saveAsMenu != null))
            {
                saveAsMenu.Enabled = isScriptWindow;
            }

            System.Windows.Forms.ToolStripMenuItem printMenu = FindMenu(this.mainMenu.Items, MenuActionCommand.FilePrint);
            if ((printMenu != null))
            {
                printMenu.Enabled = isScriptWindow;
            }

            System.Windows.Forms.ToolStripMenuItem saveAllMenu = FindMenu(this.mainMenu.Items, MenuActionCommand.FileSaveAll);
            if ((saveAllMenu != null))
            {
                saveAllMenu.Enabled = isScriptWindow;
            }

            System.Windows.Forms.ToolStripButton saveAsButton = FindButton(MenuActionCommand.FileSaveAs);
            if ((saveAsButton != null))
            {
                saveAsButton.Enabled = isScriptWindow;
            }

            System.Windows.Forms.ToolStripButton saveAllButton = FindButton(MenuActionCommand.FileSaveAll);
            if ((saveAllButton != null))
            {
                saveAllButton.Enabled = isScriptWindow;
            }
        }

        #endregion

       

        #region Drag and Drop

        private void FMain_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            DoDragOver(e);
        }

        private void FMain_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            DoDragDrop(e);
        }

        /// <summary>
        /// Offers a Copy effect only when the data contains the "FileDrop" format, compared
        /// case-insensitively. Otherwise the effect is left unchanged.
        /// </summary>
        public void DoDragOver(System.Windows.Forms.DragEventArgs e)
        {
            foreach (string format in e.Data.GetFormats())
            {
                if (String.Compare(format, "FileDrop", true) == 0)
                {
                    e.Effect = DragDropEffects.Copy;
                    return;
                }
            }
        }

        /// <summary>
        /// Opens only the first path of a FileDrop, so dropping three files opens only the first
        /// one. Data in other formats is ignored.
        /// </summary>
        public void DoDragDrop(System.Windows.Forms.DragEventArgs e)
        {
            foreach (string format in e.Data.GetFormats())
            {
                if (String.Compare(format, "FileDrop", true) == 0)
                {
                    object files = e.Data.GetData("FileDrop");
                    if (((files is string[])) && ((((string[])files).Length > 0)))
                    {
                        this.OpenFile(((string[])files)[0]);
                        return;
                    }
                }
            }
        }
        #endregion

        #region Public

        /// <summary>
        /// Wraps the form and both panes in a UIState so AppAction can open the file in a script
        /// window.
        /// </summary>
        public void OpenFile(string filename)
        {
            AppAction.OpenFile(new UIState(this, schemaWindow, this.templateWindow), filename);
        }

        /// <summary>
        /// Creates a script window holding the given text, with the same form and pane context that
        /// OpenFile uses.
        /// </summary>
        public void CreateNewScriptWindow(string text)
        {
            AppAction.WindowManager.CreateNewScriptWindow(new UIState(this, schemaWindow, this.templateWindow), text);
        }

        /// <summary>
        /// Same as the overload above, but also passes the server and database names to the window
        /// manager.
        /// </summary>
        public void CreateNewScriptWindow(string serverName, String databaseName, string text)
        {
            AppAction.WindowManager.CreateNewScriptWindow(new UIState(this, schemaWindow, this.templateWindow), serverName, databaseName, text);
        }

        #endregion
    }
}
