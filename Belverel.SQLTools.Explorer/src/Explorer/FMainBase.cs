/*
 * Main window base that hosts a docked database explorer and template explorer around a central
 * tabbed document area, and tracks the script, designer and results windows opened in that area.
 * Each tab control reported by TabControlCreated gets add, remove, selection and click handlers;
 * added controls are registered in AppAction.WindowManager.ScriptWindows and hooked by type, and
 * removed controls are unhooked and unregistered. Selection and active-leaf changes feed the
 * virtual UpdateExecuteStatus, ScriptWindowActivated, ScriptWindow_Update and UpdateWindowList
 * hooks, which are empty here for a derived form to fill. Closing a page or the form prompts to
 * save dirty script windows and cancels when the user cancels or the window is still dirty
 * afterwards. Keyword suggestions are built on an asynchronous delegate call and shown back on the
 * UI thread through Invoke.
 */
using System.Collections.Generic;

namespace Belverel.SQLTools.Explorer {
    using ActiproSoftware.SyntaxEditor;
    using Belverel.SQLTools.Controls;
    using Crownwood.DotNetMagic.Controls;
    using Crownwood.DotNetMagic.Docking;
    using Belverel.SQLTools.Common;
    using Belverel.SQLTools.MsSql;
    using Belverel.SQLTools.QueryDesigner;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using TabControl = Crownwood.DotNetMagic.Controls.TabControl;
    using TabPage = Crownwood.DotNetMagic.Controls.TabPage;

    internal class FMainBase : Form
    {
        /// <summary>
        /// Backing field for SqlServer; designers receive it through window_OnSqlServer and
        /// scriptWindow_Load lists its databases.
        /// </summary>
        private SqlServer _sqlServer;

        public SqlServer SqlServer
        {
            get
            {
                return _sqlServer;
            }
            set
            {
                _sqlServer = value;
            }
        }

        /// <summary>
        /// Created in the constructor with tabbedGroups as its inner control; ShowSchemaWindow and
        /// ShowTemplateWindow add their panels to it.
        /// </summary>
        public DockingManager dockManager;

        /// <summary>
        /// WindowManager.ScriptWindows on this object is the registry of open editor windows, used
        /// for active-window tracking, results links and suggestions.
        /// </summary>
        public UIAction AppAction = new UIAction();

        #region Windows Form / IComponent Declarations

        /// <summary>
        /// Created in InitializeComponent; schemaWindow also supplies the image list for suggestion
        /// icons and the server used by SaveDatabaseCache().
        /// </summary>
        protected SchemaWindow schemaWindow;
        protected TemplateExplorer templateWindow;
        public TabbedGroups tabbedGroups;

        private System.ComponentModel.IContainer components;

        #endregion

        protected ToolStripMenuItem windowMenu;

        public UIToolBar AppToolbar;
        public UIMenuBar AppMenuBar;

        /// <summary>
        /// InitializeComponent must run first because schemaWindow and tabbedGroups are created
        /// there and dereferenced by every later step.
        /// </summary>
        public FMainBase()
        {
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // Setup Docking Manager
            dockManager = new DockingManager(this, Global.VisualStyle);
            dockManager.AutoResize = false;
            // Docked panels are laid out around tabbedGroups, which holds the document pages.
            dockManager.InnerControl = tabbedGroups;

            tabbedGroups.Style = Global.VisualStyle;
            tabbedGroups.RootSequence.Clear();
            var tabControlRoot = tabbedGroups.RootSequence[0];

            // Tab controls are configured and unhooked through these handlers, so leaf creation
            // and removal drive all per-page event wiring.
            tabbedGroups.TabControlCreated += new TabbedGroups.TabControlCreatedHandler(this.tabbedGroups_TabControlCreated);
            tabbedGroups.TabControlRemoved += new TabbedGroups.TabControlRemovedHandler(this.tabbedGroups_TabControlRemoved);
            tabbedGroups.PageCloseRequest += new TabbedGroups.PageCloseRequestHandler(this.tabbedGroups_PageCloseRequest);
            tabbedGroups.ActiveLeafChanged += new EventHandler(this.tabbedGroups_ActiveLeafChanged);

            // Fill docking is applied only at run time, leaving the designer positions from
            // InitializeComponent in place otherwise.
            if (!DesignMode)
            {
                tabbedGroups.Dock = DockStyle.Fill;
                schemaWindow.Dock = DockStyle.Fill;
            }

            // Schema tree events are routed to virtual handlers that derived forms override.
            schemaWindow.OnServer += new SchemaWindow.OnServerEventHandler(schemaWindow_OnServer);
            schemaWindow.OnDatabase += new SchemaWindow.OnDatabaseEventHandler(schemaWindow_OnDatabase);
            schemaWindow.OnClick += new SchemaWindow.OnClickEventHandler(this.schemaWindow_OnClick);

            // Prompts for unsaved script windows before the form closes.
            this.Closing += new CancelEventHandler(this.FMainBase_Closing);
        }

        /// <summary>
        /// Registers schemaWindow as a closeable docked panel with a width of 260 pixels, both
        /// docked and auto-hidden, then shows all docked contents.
        /// </summary>
        protected void ShowSchemaWindow()
        {
            var schemaWindowContent = dockManager.Contents.Add(schemaWindow, "Database Explorer", Global.DefaultImageList, 0);
            schemaWindowContent.CloseButton = true;
            schemaWindowContent.DisplaySize = new Size(260, schemaWindowContent.DisplaySize.Height);
            schemaWindowContent.AutoHideSize = new Size(260, schemaWindowContent.DisplaySize.Height);

            dockManager.ShowAllContents();
        }

        /// <summary>
        /// Same setup as ShowSchemaWindow, applied to the template explorer.
        /// </summary>
        protected void ShowTemplateWindow()
        {
            var templateWindowContent = dockManager.Contents.Add(templateWindow, "Template Explorer", Global.DefaultImageList, 0);
            templateWindowContent.CloseButton = true;
            templateWindowContent.DisplaySize = new Size(260, templateWindowContent.DisplaySize.Height);
            templateWindowContent.AutoHideSize = new Size(260, templateWindowContent.DisplaySize.Height);

            dockManager.ShowAllContents();
        }

        /// <summary>
        /// Clean up any resources being used.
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.schemaWindow = new SchemaWindow();
            this.templateWindow = new TemplateExplorer();
            this.tabbedGroups = new TabbedGroups();
            ((System.ComponentModel.ISupportInitialize)(this.tabbedGroups)).BeginInit();
            this.SuspendLayout();
            // 
            // schemaWindow
            // 
            this.schemaWindow.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.schemaWindow.Location = new System.Drawing.Point(48, 64);
            this.schemaWindow.Name = "schemaWindow";
            this.schemaWindow.Size = new System.Drawing.Size(144, 304);
            this.schemaWindow.TabIndex = 11;
            // 
            // tabbedGroups
            // 
            this.tabbedGroups.AllowDrop = true;
            this.tabbedGroups.AtLeastOneLeaf = true;
            this.tabbedGroups.Location = new System.Drawing.Point(224, 64);
            this.tabbedGroups.Name = "tabbedGroups";
            this.tabbedGroups.ProminentLeaf = null;
            this.tabbedGroups.ResizeBarColor = System.Drawing.SystemColors.Control;
            this.tabbedGroups.Size = new System.Drawing.Size(360, 216);
            this.tabbedGroups.TabIndex = 12;
            // 
            // FMainBase
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(808, 502);
            this.Controls.Add(this.tabbedGroups);
            this.Controls.Add(this.schemaWindow);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.KeyPreview = true;
            this.Name = "FMainBase";
            this.Text = "SQL Tools Explorer";
            ((System.ComponentModel.ISupportInitialize)(this.tabbedGroups)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Hook receiving true when the focused page is one on which execution applies; the base
        /// does nothing with it.
        /// </summary>
        protected virtual void UpdateExecuteStatus(bool value)
        {}
        /// <summary>
        /// Empty hook subscribed to schemaWindow.OnDatabase in the constructor.
        /// </summary>
        protected virtual void schemaWindow_OnDatabase(object sender, SqlDatabase database, EventArgs e)
        {}

        /// <summary>
        /// Empty hook subscribed to schemaWindow.OnClick in the constructor.
        /// </summary>
        protected virtual void schemaWindow_OnClick(object sender, NodeInfo nodeInfo, EventArgs e)
        {}

        /// <summary>
        /// Receives the newly selected script window, or null after a script window is removed or
        /// closed.
        /// </summary>
        protected virtual void ScriptWindowActivated(ScriptWindow window)
        {}

        /// <summary>
        /// Called with a page's control after each selection change, on UpdateView from script,
        /// template and designer windows, and after a save during form close.
        /// </summary>
        public virtual void ScriptWindow_Update(object sender, EventArgs e)
        {}

        /// <summary>
        /// When a results window finishes, the tab page hosting it is brought to the front, then
        /// execution is re-enabled; if its parent is not a TabControl only the status update runs.
        /// </summary>
        public void resultsWindow_OnResultsComplete(object sender, EventArgs e)
        {
            TabControl tC = ((ResultsWindow)sender).Parent as TabControl;
            if (tC != null)
            {
                foreach (TabPage page in tC.TabPages)
                {
                    if (page.Control == sender)
                    {
                        tC.SelectedTab = page;
                        break;
                    }
                }
            }
            UpdateExecuteStatus(true);
        }

        /// <summary>
        /// Load the server's databases into the script window
        /// </summary>
        public virtual void scriptWindow_Load(object sender, EventArgs e)
        {
            // Only a ScriptWindow with a database list is filled; the list is cleared first so
            // repeated loads do not duplicate names.
            var window = sender as ScriptWindow;
            if (window != null && window.Databases != null)
            {
                window.Databases.Items.Clear();
                // Any exception while enumerating databases is swallowed, leaving the list with
                // whatever names were added before the failure.
                try
                {
                    if (SqlServer != null && SqlServer.Databases != null)
                    {
                        foreach (SqlDatabase db in SqlServer.Databases)
                            window.Databases.Items.Add(db.Name);

                        if (window.Databases.Items.Count > 0)
                        {
                            // The first database becomes the default selection; an empty server
                            // leaves nothing selected.
                            window.Databases.SelectedIndex = 0;
                        }
                    }
                }
                catch
                { }
            }
        }

        protected virtual void schemaWindow_OnServer(object sender, SqlServer server, EventArgs e)
        {
            // Templates are loaded for the runtime type of the server that was opened.
            Global.LoadTemplates(server.GetType());
        }

        #region TabControl Handlers

        /// <summary>
        /// Selection order matters: the registry's active window is set before
        /// ScriptWindowActivated so the hook sees the new active window.
        /// </summary>
        void TabControl_SelectionChanged(TabControl sender, TabPage oldPage, TabPage newPage)
        {
            //Check for ScriptWindow
            if (sender != null && newPage != null && newPage.Control is ScriptWindow)
            {
                AppAction.WindowManager.ScriptWindows.SetActiveWindow(newPage.Control as ScriptWindow);
                ScriptWindowActivated(newPage.Control as ScriptWindow);
            }

            // Execute status comes from the new page when present; otherwise it falls back to the
            // active leaf's selected tab, and to false when that is missing too. For example,
            // closing the last page gives a null newPage and no selected tab, so execution is
            // disabled.
            if (newPage != null && newPage.Control != null)
            {
                UpdateExecuteStatus(newPage.Control is ScriptWindow || newPage.Control is ResultsWindow);
            }
            else
            {
                TabGroupLeaf l = tabbedGroups.ActiveLeaf;
                if (l != null && l.TabControl != null && l.TabControl.SelectedTab != null)
                {
                    UpdateExecuteStatus(l.TabControl.SelectedTab.Control is ScriptWindow || l.TabControl.SelectedTab.Control is ResultsWindow);
                }
                else
                    UpdateExecuteStatus(false);
            }

            // Runs for any non-null control, not only script windows.
            if (newPage != null && newPage.Control != null)
                ScriptWindow_Update(newPage.Control, EventArgs.Empty);
        }

        /// <summary>
        /// Branches are exclusive and checked in this order, so a control matching UserScriptWindow
        /// is handled only by the first branch.
        /// </summary>
        void TabControl_ControlRemoved(object sender, ControlEventArgs e)
        {
            if (e.Control != null && e.Control is UserScriptWindow)
            {
                UserScriptWindow window = e.Control as UserScriptWindow;
                // Detaches the form's handlers so the removed window no longer calls back into the
                // form.
                window.Load -= new EventHandler(scriptWindow_Load);
                window.ShowIntellisense -= new EventHandler(Editor_ShowIntellisense);
                window.UpdateView -= new EventHandler(ScriptWindow_Update);

                // Drops the link to the window's results pane before the window leaves the
                // registry.
                if (window.ResultsWindow != null)
                    window.ResultsWindow = null;

                AppAction.WindowManager.ScriptWindows.Remove(window);
                ScriptWindowActivated(null);
            }
            else if (e.Control != null && e.Control is Designer)
            {
                Designer designer = e.Control as Designer;
                designer.OnSqlServer -= new ServerEventHandler(this.window_OnSqlServer);
                designer.OnMenuActionCommand -=new Designer.MenuActionEventHander(window_OnMenuActionCommand);
                designer.Load -= new EventHandler(scriptWindow_Load);
                designer.UpdateView -= new EventHandler(ScriptWindow_Update);

                // Unlike the script branches, this branch does not call
                // ScriptWindowActivated(null).
                AppAction.WindowManager.ScriptWindows.Remove(designer);
            }
            else if (e.Control != null && e.Control is ResultsWindow)
            {
                ((ResultsWindow)e.Control).OnResultsComplete -= new EventHandler(resultsWindow_OnResultsComplete);
                // Any script window still pointing at the removed results window has its link
                // cleared.
                foreach (ScriptWindow window in AppAction.WindowManager.ScriptWindows)
                {
                    if (window.ResultsWindow != null && window.ResultsWindow == e.Control)
                        window.ResultsWindow = null;
                }

            }
            else if (e.Control != null && e.Control is TemplateScriptWindow)
            {
                TemplateScriptWindow window = e.Control as TemplateScriptWindow;
                window.Load -= new EventHandler(scriptWindow_Load);
                window.UpdateView -= new EventHandler(ScriptWindow_Update);

                if (window.ResultsWindow != null)
                    window.ResultsWindow = null;

                AppAction.WindowManager.ScriptWindows.Remove(window);
                ScriptWindowActivated(null);
            }
        }

        /// <summary>
        /// The checks are independent, so a control matching several types receives every matching
        /// hook, and any ScriptWindow is registered before those hooks are attached.
        /// </summary>
        void TabControl_ControlAdded(object sender, ControlEventArgs e)
        {
            if (e.Control != null && e.Control is ScriptWindow)
            {
                AppAction.WindowManager.ScriptWindows.Add(e.Control as ScriptWindow);
            }


            if (e.Control != null && e.Control is UserScriptWindow)
            {
                ((UserScriptWindow)e.Control).ShowIntellisense += new EventHandler(Editor_ShowIntellisense);
                ((UserScriptWindow)e.Control).UpdateView += new EventHandler(ScriptWindow_Update);
            }

            if (e.Control != null && e.Control is TemplateScriptWindow)
            {
                ((TemplateScriptWindow)e.Control).UpdateView += new EventHandler(ScriptWindow_Update);
            }

            if (e.Control != null && e.Control is Designer)
            {
                ((Designer)e.Control).OnSqlServer += new ServerEventHandler(this.window_OnSqlServer);
                ((Designer)e.Control).OnMenuActionCommand += new Designer.MenuActionEventHander(window_OnMenuActionCommand);
                ((Designer)e.Control).UpdateView += new EventHandler(ScriptWindow_Update);
            }

            // The window list is rebuilt after every added control, whatever its type.
            UpdateWindowList();
        }

        #endregion

        #region TabbedGroups Handlers

        /// <summary>
        /// Each new tab control gets tooltips, the add, remove, selection and click handlers, and a
        /// 3-pixel inset on every side for its hosted control.
        /// </summary>
        void tabbedGroups_TabControlCreated(TabbedGroups tg, TabControl tc)
        {
            tc.ToolTips = true;
            tc.SelectionChanged += new SelectTabHandler(TabControl_SelectionChanged);
            tc.ControlRemoved += new ControlEventHandler(TabControl_ControlRemoved);
            tc.ControlAdded += new ControlEventHandler(TabControl_ControlAdded);
            tc.Click += new EventHandler(tc_Click);
            tc.ControlTopOffset = 3;
            tc.ControlBottomOffset = 3;
            tc.ControlLeftOffset = 3;
            tc.ControlRightOffset = 3;
            UpdateWindowList();
        }

        void tabbedGroups_ActiveLeafChanged(object sender, EventArgs e)
        {

            // Status is first set from whether the selected control is a ScriptWindow;
            // TabControl_SelectionChanged then recomputes it including results windows, so its
            // value is the one that remains.
            TabGroupLeaf a = (sender as TabbedGroups).ActiveLeaf;
            if (a != null)
            {
                if (a.TabControl != null && a.TabControl.SelectedTab != null && a.TabControl.SelectedTab.Control != null)
                {
                    UpdateExecuteStatus((a.TabControl.SelectedTab.Control is ScriptWindow));
                }
                else
                    UpdateExecuteStatus(false);

                TabControl_SelectionChanged(a.TabControl, null, a.TabControl.SelectedTab);
            }
            UpdateWindowList();
        }

        /// <summary>
        /// Pages are cleared before the handlers are detached, and the handlers here mirror those
        /// attached in tabbedGroups_TabControlCreated.
        /// </summary>
        void tabbedGroups_TabControlRemoved(TabbedGroups tg, TabControl tc)
        {
            tc.TabPages.Clear();
            tc.SelectionChanged -= new SelectTabHandler(TabControl_SelectionChanged);
            tc.ControlRemoved -= new ControlEventHandler(TabControl_ControlRemoved);
            tc.ControlAdded -= new ControlEventHandler(TabControl_ControlAdded);
            tc.Click -= new EventHandler(tc_Click);
        }

        void tabbedGroups_PageCloseRequest(TabbedGroups tg, TGCloseRequestEventArgs e)
        {
            // The close request is applied to the selected tab of the tab control named in the
            // event.
            TabPage page = e.TabControl.SelectedTab;
            if (page != null)
            {

                #region ScriptWindow
                if (page.Control != null && page.Control is ScriptWindow)
                {
                    // A dirty script window offers Yes, No or Cancel: Cancel stops the close, No
                    // closes without saving, Yes saves first.
                    if  (((ScriptWindow)page.Control).IsDirty)
                    {
                        switch (MessageBox.Show(this, String.Format("The text in the [{0}] file has changed.\n\nDo you want to save the changes?", ((ScriptWindow)page.Control).Title), this.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                        {
                            case DialogResult.Cancel:
                                {
                                    e.Cancel = true;
                                    return;
                                }
                            case DialogResult.Yes:
                                {
                                    // Saving is delegated to MenuActionHandler, which is empty in
                                    // this class; the close continues only if IsDirty is false
                                    // afterwards.
                                    MenuActionHandler(MenuActionCommand.Save, string.Empty);
                                    if (((ScriptWindow)page.Control).IsDirty)
                                    {
                                        e.Cancel = true;
                                        return;
                                    }
                                    break;
                                }
                            case DialogResult.No:
                                {
                                    break;
                                }
                        }
                    }
                    // The closed script window leaves the registry and the activation hook is told
                    // no script window is active.
                    AppAction.WindowManager.ScriptWindows.Remove(page.Control as ScriptWindow);
                    ScriptWindowActivated(null);
                }
                else if (page.Control != null && page.Control is ResultsWindow)
                {
                    // Closing a results page clears the link from any script window that
                    // referenced it.
                    foreach (ScriptWindow window in AppAction.WindowManager.ScriptWindows)
                    {
                        if (window.ResultsWindow != null && window.ResultsWindow == page.Control)
                            window.ResultsWindow = null;
                    }
                }
                #endregion

                // Any page hosting a StdControl is closed through it, including the script and
                // results windows handled above.
                if (page.Control != null && page.Control is StdControl)
                {
                    ((StdControl)page.Control).Close();
                }
            }
            // The window list is rebuilt even when no page was selected.
            UpdateWindowList(null);
        }

        #endregion

        #region Editor Suggestions (Intellisense / Auto Complete)

        /// <summary>
        /// Signature used to run GetIntellisenseList through BeginInvoke off the UI thread.
        /// </summary>
        delegate ArrayList DoIntellisense(string database, string word);

        /// <summary>
        /// Runs on the UI thread through Invoke; all exceptions are swallowed, so failures simply
        /// show no list.
        /// </summary>
        private void ShowIntellisense(ArrayList items)
        {
            try
            {
                ScriptWindow window = AppAction.WindowManager.ScriptWindows.GetActiveWindow();
                SyntaxEditor editor = window.Editor;
                if (editor != null)
                {
                    if (window != null)
                    {
                        // An already visible list is left alone rather than rebuilt.
                        if (editor.IntelliPrompt.MemberList.Visible)
                            return;

                        string word = String.Empty;

                        // The word before the caret is read again because the user may have kept
                        // typing while the list was built.
                        if (editor.SelectedView.Selection.EndOffset > 0)
                        {
                            word = editor.Document.GetWordText(editor.SelectedView.Selection.EndOffset - 1);
                            if (word != null)
                                word = word.Trim();
                        }

                        // Double Check Results Still valid
                        if (items != null && items.Count > 0 && !Convert.ToString(items[0]).ToLower().StartsWith(word.ToLower()))
                            return;

                        // Keyword icons come from schemaWindow's image list, matched by the image
                        // index stored in each item.
                        IntelliPromptMemberList list = editor.IntelliPrompt.MemberList;
                        list.Clear();
                        list.HideOnParentFormDeactivate = true;
                        list.CaseSensitiveMatch = false;
                        list.ImageList = schemaWindow.ImageList;
                        foreach (IntelliPromptMemberListItem item in items)
                        {
                            list.Add(item);
                        }

                        if (list != null)
                        {
                            list.ImageList = schemaWindow.ImageList;
                            // With a word of length 3 and the caret at offset 20, the list is
                            // shown over offsets 17 to 20 so a pick replaces the typed word; an
                            // empty word shows the list at the caret.
                            if (list.Count > 0 && word != null)
                            {
                                int len = word.Trim().Length;
                                if (len > 0)
                                {
                                    list.Show(editor.SelectedView.Selection.EndOffset - len, len);
                                }
                                else
                                {
                                    list.Show();
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Lets the worker's result be marshalled to ShowIntellisense on the UI thread.
        /// </summary>
        private delegate void ShowIntellisenseUI(ArrayList items);

        /// <summary>
        /// Runs on the callback thread: EndInvoke returns the worker's list or rethrows its
        /// exception, and Invoke blocks until ShowIntellisense has run on the UI thread.
        /// </summary>
        private void GetIntellisenseListResult(IAsyncResult iar)
        {
            try
            {
                DoIntellisense worker = (DoIntellisense)iar.AsyncState;
                this.Invoke(new ShowIntellisenseUI(ShowIntellisense), new object[] { worker.EndInvoke(iar) });
            }
            catch
            { }
        }

        /// <summary>
        /// Return the SQL keywords starting with the word as intellisense items
        /// </summary>
        /// <returns></returns>
        private ArrayList GetIntellisenseList(string database, string word)
        {
            // Keywords are matched by case-insensitive prefix, and an empty word matches all of
            // them; for example "sel" keeps any keyword starting with SEL in any case. Any
            // exception, such as a null word, returns null.
            try
            {
                ArrayList items = new ArrayList();

                foreach (string item in Global.SqlKeywords)
                {
                    if (item.ToLower().StartsWith(word.ToLower()) || word.Length == 0)
                    {
                        items.Add(new IntelliPromptMemberListItem(item, (int)SqlTokenClass.Keyword));
                    }
                }

                return items;
            }
            catch
            { }
            return null;
        }

        private void Editor_ShowIntellisense(object sender, EventArgs e)
        {
            try
            {
                var window = AppAction.WindowManager.ScriptWindows.GetActiveWindow();
                SyntaxEditor editor = window.Editor;
                if (editor != null)
                {
                    if (window != null)
                    {
                        // Template do not support intellisense
                        if (window.IsTemplate)
                            return;

                        string word = string.Empty;
                        string prevChar = string.Empty;

                        if (editor.SelectedView.Selection.EndOffset > 0)
                        {

                            string currentLineText = editor.SelectedView.CurrentDocumentLine.Text;
                            if (currentLineText.Trim().StartsWith(@"--"))
                                return;

                            if (currentLineText.Trim().StartsWith(@"/*"))
                                return;

                            // The word ending just before the caret is taken, then prevChar is the
                            // character before that word.
                            word = editor.Document.GetWordText(editor.SelectedView.Selection.EndOffset - 1);
                            if (word != null)
                                word = word.Trim();

                            // prevChar is read only when that character's offset is above zero;
                            // otherwise it stays empty, which the empty case below still accepts.
                            if (word.Length > 0 && editor.SelectedView.Selection.EndOffset - 1 - word.Length > 0)
                                prevChar = editor.Document.GetSubstring(editor.SelectedView.Selection.EndOffset - 1 - word.Length, 1);

                        }

                        // Suggestions are requested only after a separator or an empty prevChar.
                        // For example, "SELECT a.na" gives word "na" and prevChar ".", so a
                        // request is made, while a word after "=" gets none.
                        switch (prevChar)
                        {
                            case @"(":
                            case @")":
                            case @"@":
                            case @",":
                            case @"`":
                            case @"[":
                            case "\t":
                            case "\n":
                            case "\r":
                            case @".":
                            case @" ":
                            case @"":
                                {
                                    DoIntellisense worker = new DoIntellisense(GetIntellisenseList);
                                    // The worker is passed as the async state so the callback can
                                    // call EndInvoke on it; the selected database name travels
                                    // with the word.
                                    worker.BeginInvoke(window.Databases.Text, word, new AsyncCallback(GetIntellisenseListResult), worker);
                                    break;
                                }
                        }
                    }
                }
            }
            catch
            { }
        }

        #endregion

        /// <summary>
        /// Empty command hook; receives Save from the page close path and commands forwarded by
        /// designers.
        /// </summary>
        public virtual void MenuActionHandler(MenuActionCommand action, string name)
        {}

        /// <summary>
        /// Answers a designer's request for a server with the form's current SqlServer.
        /// </summary>
        private SqlServer window_OnSqlServer(object sender)
        {
            return SqlServer;
        }

        /// <summary>
        /// Forwards designer menu commands to MenuActionHandler.
        /// </summary>
        private void window_OnMenuActionCommand(object sender, MenuActionCommand command, string name)
        {
            MenuActionHandler(command, name);
        }

        /// <summary>
        /// Parameterless form of the window-list refresh used by the tab and leaf handlers.
        /// </summary>
        public void UpdateWindowList()
        {
            UpdateWindowList(null);
        }

        /// <summary>
        /// Empty hook for rebuilding the window list; page is null in every call made from this
        /// class.
        /// </summary>
        protected virtual void UpdateWindowList(TabPage page)
        {}

        public virtual void UpdateSchema(NodeInfo nInfo)
        {
            if (schemaWindow != null)
                schemaWindow.Update(nInfo);
        }

        public virtual void UpdateSchema(SqlTable table)
        {
            if (schemaWindow != null)
                schemaWindow.Update(table);
        }

        /// <summary>
        /// The database is refreshed before the tree is updated; a null database does nothing.
        /// </summary>
        public virtual void UpdateSchema(SqlDatabase database)
        {
            if (database != null)
            {
                database.Refresh();
                if (schemaWindow != null)
                    schemaWindow.Update(database);
            }
        }

        /// <summary>
        /// Searches every leaf for the first StdControl whose FullName matches, selects its tab and
        /// makes its leaf active before returning it; returns null when none matches.
        /// </summary>
        protected StdControl FindWindow(string fullName)
        {
            TabGroupLeaf tabGroup = tabbedGroups.FirstLeaf();
            int ix = 0;
            while (tabGroup != null)
            {
                ix++;
                foreach (TabPage tabPage in tabGroup.TabControl.TabPages)
                {
                    if (tabPage != null && tabPage.Control != null)
                    {
                        StdControl td = tabPage.Control as StdControl;
                        if (td != null && td.FullName == fullName)
                        {
                            tabGroup.TabControl.SelectedTab = tabPage;
                            tabbedGroups.ActiveLeaf = tabGroup;
                            return td;
                        }
                    }
                }
                // Caps the walk: the counter is raised before each leaf is searched, so at most
                // 101 leaves are visited.
                if (ix > 100)
                    break;
                tabGroup = tabbedGroups.NextLeaf(tabGroup);
            }
            return null;
        }

        /// <summary>
        /// Makes the leaf owning the clicked tab control the active one, with the same 101-leaf cap
        /// on the walk.
        /// </summary>
        void tc_Click(object sender, EventArgs e)
        {
            TabGroupLeaf tabGroup = tabbedGroups.FirstLeaf();
            int ix = 0;
            while (tabGroup != null)
            {
                ix++;
                if (tabGroup.TabControl == sender)
                {
                    tabbedGroups.ActiveLeaf = tabGroup;
                    return;
                }
                tabGroup = tabbedGroups.NextLeaf(tabGroup);
                if (ix > 100)
                    break;
            }
        }

        #region Form Events

        /// <summary>
        /// Each dirty script window in every leaf is prompted in turn; Cancel on any prompt cancels
        /// the whole close, though windows saved earlier stay saved.
        /// </summary>
        private void FMainBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            TabGroupLeaf tabGroup = tabbedGroups.FirstLeaf();
            int ix = 0;
            while (tabGroup != null)
            {
                ix++;
                if (tabGroup != null)
                {
                    foreach (TabPage tabPage in tabGroup.TabPages)
                    {
                        if (tabPage != null && tabPage.Control != null)
                        {
                            if (tabPage.Control is ScriptWindow && ((ScriptWindow)tabPage.Control).IsDirty)
                            {
                                DialogResult dr = MessageBox.Show(this, String.Format("The text in the [{0}] file has changed.\n\nDo you want to save the changes?", ((ScriptWindow)tabPage.Control).Title), this.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                                switch (dr)
                                {
                                    case DialogResult.Cancel:
                                        {
                                            e.Cancel = true;
                                            return;
                                        }
                                    case DialogResult.Yes:
                                        {
                                            ScriptWindow window = tabPage.Control as ScriptWindow;
                                            if (window != null)
                                            {
                                                // A window with a file name is saved directly as
                                                // UTF-8 with CR-LF line endings; one without asks
                                                // for a path first.
                                                if (window.FileName != null && window.FileName.Length > 0)
                                                {
                                                    window.Editor.Document.SaveFile(window.FileName, new UTF8Encoding(), LineTerminator.CarriageReturnNewline);
                                                    window.IsDirty = false;
                                                }
                                                else
                                                {
                                                    using (SaveFileDialog saveDialog = new SaveFileDialog())
                                                    {
                                                        saveDialog.Filter = "SQL Files (*.sql)|*.sql|XML Files (*.xml)|*.xml|CSV Files (*.csv)|*.csv|All Files (*.*)|*.*";

                                                        // Dismissing the dialog leaves the window dirty,
                                                        // which cancels the form close below.
                                                        if (saveDialog.ShowDialog(this) == DialogResult.OK)
                                                        {
                                                            // The title is derived from the chosen path before
                                                            // the file name is stored and the file written.
                                                            window.Title = AppAction.CalculateShortFileName(saveDialog.FileName);
                                                            window.FileName = saveDialog.FileName;
                                                            window.Editor.Document.SaveFile(window.FileName, new UTF8Encoding(), LineTerminator.CarriageReturnNewline);
                                                            window.IsDirty = false;
                                                        }
                                                    }

                                                }
                                            }
                                            // Refreshes the UI for the window after the save
                                            // attempt.
                                            ScriptWindow_Update(window, EventArgs.Empty);

                                            if (((ScriptWindow)tabPage.Control).IsDirty)
                                            {
                                                e.Cancel = true;
                                                return;
                                            }
                                            break;
                                        }
                                    case DialogResult.No:
                                        {
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
                tabGroup = tabbedGroups.NextLeaf(tabGroup);
                if (ix > 100)
                    break;
            }

        }


        #endregion

        public void SaveDatabaseCache()
        {
            // Uses the server held by schemaWindow, not the SqlServer property.
            if (schemaWindow.Server != null)
                SaveDatabaseCache(schemaWindow.Server);
        }

        /// <summary>
        /// Writes the server's database list as indented XML to a file named by the connection's
        /// SafeConnectionName under Global.SettingsPath, only for connections flagged to be saved;
        /// an empty list writes nothing and leaves any existing file as it is.
        /// </summary>
        public void SaveDatabaseCache(SqlServer server)
        {
            if (server != null && server.Connection != null && server.Connection.SaveConnection)
            {
                string filename = System.IO.Path.Combine(Global.SettingsPath, string.Format("{0}.xml", server.Connection.SafeConnectionName));
                if (server.Databases.Count > 0)
                {
                    XmlTextWriter xSave = new XmlTextWriter(filename, new UTF8Encoding());
                    xSave.Formatting = Formatting.Indented;
                    server.Databases.WriteXml(xSave);
                    xSave.Close();
                }
            }
        }
    }
}
