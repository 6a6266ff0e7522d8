/*
 * Opens document windows as tabs in the main form's tabbed groups and tracks which script window
 * is active. Most window kinds come as a pair of methods: the name-only one passes the active
 * leaf's tab control to the other. That overload first searches every leaf for a window with that
 * full name and returns it if found; otherwise it constructs the window, wraps it in a TabPage
 * with its icon, and adds and selects it. The CreateNew methods build numbered default names from
 * a counter shared by script and design windows, fill in server, database and text, then notify
 * the main form.
 */
using Belverel.SQLTools.Controls;
using Belverel.SQLTools.QueryDesigner;
using Belverel.SQLTools.Common;

using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Docking;

using Microsoft.Win32;

using System;

namespace Belverel.SQLTools.Explorer
{
    class UIWindowManager
    {
        private const string NEW_WND_NAME = "New Script";
        private const string NEW_DESIGN_WND_NAME = "New Design";
        /// <summary>
        /// Holds the script windows and which one is active; user script and template windows are
        /// marked active here when opened, designers only when added to a tab control, and results
        /// and other windows never.
        /// </summary>
        public ScriptWindowCollection ScriptWindows = new ScriptWindowCollection();
        /// <summary>
        /// One counter numbers both script and design defaults and is only ever incremented, so
        /// numbers are not reused: on a fresh manager a script then a design window get "New
        /// Script1" and "New Design2".
        /// </summary>
        protected int scriptWindowIndex = 0;

        /// <summary>
        /// Walks the leaves from FirstLeaf through NextLeaf and returns the first StdControl whose
        /// FullName equals fullName by ordinal string comparison; as a side effect its tab is
        /// selected and its leaf becomes the active leaf. Pages with no control, or whose control
        /// is not a StdControl, are skipped; null means no match.
        /// </summary>
        protected Belverel.SQLTools.Controls.StdControl FindWindow(UIState state, string fullName)
        {
            TabGroupLeaf leaf = state.MainForm.tabbedGroups.FirstLeaf();
            int i = 0;

            while (leaf != null)
            {
                i++;
                foreach (TabPage t in leaf.TabControl.TabPages)
                {
                    if (t != null && t.Control != null)
                    {
                        Belverel.SQLTools.Controls.StdControl wnd = t.Control as Belverel.SQLTools.Controls.StdControl;
                        if ( wnd != null && wnd.FullName == fullName)
                        {
                            leaf.TabControl.SelectedTab = t;
                            state.MainForm.tabbedGroups.ActiveLeaf = leaf;
                            return wnd;
                        }
                    }
                }
                // The count is checked after a leaf is scanned, so the walk stops after 101 leaves
                // even if NextLeaf never returns null.
                if (i > 100)
                    break;

                leaf = state.MainForm.tabbedGroups.NextLeaf(leaf);
            }

            return null;
        }

        /// <summary>
        /// Opens or reuses, by name, a user script window, takes server and database from the
        /// schema window when it has them, and switches the editor to plain text. A reused window's
        /// existing text is replaced.
        /// </summary>
        public ScriptWindow CreateNewTextWindow(UIState state, string name, string text)
        {
            ScriptWindow wnd = GetNewScriptWindow(state, name);

            if (state.Schema.Server != null && state.Schema.Server.Connection != null)
                wnd.SetServer(state.Schema.Server.Connection.Name);
            if (state.Schema.Database != null)
                wnd.SetDatabase(state.Schema.Database.Name);

            wnd.SetLanguage("Text");

            wnd.Editor.Text = text;
            // A window holding text starts dirty and an empty one does not; for example, "" gives
            // IsDirty false.
            wnd.IsDirty = (text.Length > 0);

            // Runs after every field is set, so whatever the main form reads from the window
            // already reflects them.
            state.MainForm.ScriptWindow_Update(wnd, EventArgs.Empty);

            return wnd;
        }

        /// <summary>
        /// The counter is advanced before the first probe, so on a fresh manager the first name is
        /// "New Script1"; if "New Script1" and "New Script2" already exist in ScriptWindows, the
        /// loop settles on "New Script3". Server and database come from the arguments, not from the
        /// schema window.
        /// </summary>
        public ScriptWindow CreateNewScriptWindow(UIState state, string serverName, string databaseName, string text)
        {
            scriptWindowIndex++;
            while (ScriptWindows.Exists(NEW_WND_NAME + scriptWindowIndex.ToString()))
            {
                scriptWindowIndex++;
            }

            ScriptWindow wnd = GetNewScriptWindow(state, NEW_WND_NAME + scriptWindowIndex.ToString());

            wnd.SetServer(serverName);

            wnd.SetDatabase(databaseName);

            wnd.Editor.Text = text;
            wnd.IsDirty = (text.Length > 0);

            state.MainForm.ScriptWindow_Update(wnd, EventArgs.Empty);

            return wnd;
        }

        /// <summary>
        /// Same as CreateNewTextWindow without the language switch: a window already named name is
        /// reused and its text overwritten.
        /// </summary>
        public ScriptWindow CreateNewScriptWindow(UIState state, string name, string text)
        {
            ScriptWindow wnd = GetNewScriptWindow(state, name);

            if (state.Schema.Server != null && state.Schema.Server.Connection != null)
                wnd.SetServer(state.Schema.Server.Connection.Name);
            if (state.Schema.Database != null)
                wnd.SetDatabase(state.Schema.Database.Name);

            wnd.Editor.Text = text;
            wnd.IsDirty = (text.Length > 0);

            state.MainForm.ScriptWindow_Update(wnd, EventArgs.Empty);

            return wnd;
        }

        /// <summary>
        /// Numbered like the server and database overload, but server and database are taken from
        /// the schema window and left unset when it has none.
        /// </summary>
        public ScriptWindow CreateNewScriptWindow(UIState state, string text)
        {
            scriptWindowIndex++;
            while (ScriptWindows.Exists(NEW_WND_NAME + scriptWindowIndex.ToString()))
            {
                scriptWindowIndex++;
            }

            ScriptWindow wnd = GetNewScriptWindow(state, NEW_WND_NAME + scriptWindowIndex.ToString());

             if (state.Schema.Server != null && state.Schema.Server.Connection != null)
                wnd.SetServer(state.Schema.Server.Connection.Name);
            
            if (state.Schema.Database != null)
                wnd.SetDatabase(state.Schema.Database.Name);

            wnd.Editor.Text = text;
            wnd.IsDirty = (text.Length > 0);

            state.MainForm.ScriptWindow_Update(wnd, EventArgs.Empty);

            return wnd;
        }

        public ScriptWindow CreateNewScriptWindow(UIState state)
        {
            return CreateNewScriptWindow(state, string.Empty);
        }

        /// <summary>
        /// Falls back to a new, empty, numbered script window when ScriptWindows has no active one,
        /// so callers get a window rather than null.
        /// </summary>
        public ScriptWindow GetActiveScriptWindow(UIState state)
        {
            ScriptWindow wnd = ScriptWindows.GetActiveWindow();

            if (wnd == null)
            {
                wnd = CreateNewScriptWindow(state, "");
                ScriptWindows.SetActiveWindow(wnd);
            }

            return wnd;
        }

        /// <summary>
        /// Requires the main form to have an active leaf; that leaf's tab control receives the new
        /// tab.
        /// </summary>
        public ScriptWindow GetNewScriptWindow(UIState state, string name)
        {
            TabGroupLeaf leaf = state.MainForm.tabbedGroups.ActiveLeaf;
            return GetNewScriptWindow(state, leaf.TabControl, name);
        }

        /// <summary>
        /// Only a UserScriptWindow with this full name is reused; a window of another type under
        /// the same name fails the cast, and a second window is created. Whether reused or new, the
        /// window becomes active in ScriptWindows.
        /// </summary>
        public ScriptWindow GetNewScriptWindow(UIState state, TabControl tabs, string name)
        {
            UserScriptWindow wnd = FindWindow(state, name) as UserScriptWindow;

            if (wnd == null)
            {

                wnd = new UserScriptWindow(name);
                wnd.SetFont(Belverel.SQLTools.Explorer.Global.ApplicationSettings.EditorFontFamily, Belverel.SQLTools.Explorer.Global.ApplicationSettings.EditorFontSize);
                // Font and Load handler are set only on creation, so a reused window is not
                // subscribed twice.
                wnd.Load += state.MainForm.scriptWindow_Load;

                TabPage page = new TabPage(wnd.ShortName, wnd, Global.DefaultImageList, (int)Global.DefaultImageIndex.NewScriptWindow);
                page.ToolTip = wnd.FullName;

                
                // With tabs null the window is built and marked active but not placed in any tab
                // control.
                if (tabs != null)
                {
                    tabs.ToolTips = true;
                    tabs.TabPages.Add(page);
                    tabs.SelectedTab = page;
                }

            }

            ScriptWindows.SetActiveWindow(wnd);
            return wnd;
        }

        /// <summary>
        /// Advances the shared counter past any design name already in ScriptWindows, then opens
        /// the designer through the active leaf.
        /// </summary>
        public Designer CreateNewQueryWindow(UIState state)
        {
            scriptWindowIndex++;
            while (ScriptWindows.Exists(NEW_DESIGN_WND_NAME + scriptWindowIndex.ToString()))
            {
                scriptWindowIndex++;
            }

            return GetNewQueryWindow(state, NEW_DESIGN_WND_NAME + scriptWindowIndex.ToString());
        }

        public Designer GetNewQueryWindow(UIState state, string name)
        {
            TabGroupLeaf leaf = state.MainForm.tabbedGroups.ActiveLeaf;
            return GetNewQueryWindow(state, leaf.TabControl, name);
        }

        /// <summary>
        /// A reused designer is returned without being marked active in ScriptWindows, and a new
        /// one is marked active only when it was added to tabs. Its tab caption is the name itself
        /// rather than ShortName.
        /// </summary>
        public Designer GetNewQueryWindow(UIState state, TabControl tabs, string name)
        {
            Designer wnd = FindWindow(state, name) as Designer;

            if (wnd != null)
                return wnd;

            wnd = new Belverel.SQLTools.QueryDesigner.Designer(name);
            wnd.Load += state.MainForm.scriptWindow_Load;
            
            TabPage page = new TabPage(name, wnd, Global.DefaultImageList, (int)Global.DefaultImageIndex.NewDesignerWindow);
            page.ToolTip = wnd.FullName;

            if (tabs != null)
            {
                tabs.ToolTips = true;
                tabs.TabPages.Add(page);
                tabs.SelectedTab = page;

                ScriptWindows.SetActiveWindow(wnd);
            }

            return wnd;
        }

        /// <summary>
        /// Creates the results window on first use and caches it on the script window, so later
        /// calls return the cached one. The cast requires the script window's parent to be a
        /// TabControl, and the results tab goes into that same control.
        /// </summary>
        public ResultsWindow GetScriptWindowResultsWindow(UIState state, ScriptWindow w)
        {
            if (w.ResultsWindow == null)
            {
                TabControl tabs = (TabControl)w.Parent;
                // Each script window gets its own results window; it is not looked up by the
                // shared "Results" name, which another script's results window may also have.
                w.ResultsWindow = AddResultsWindow(state, tabs, "Results");
            }

            return w.ResultsWindow;
        }

        public ResultsWindow GetNewResultsWindow(UIState state, string name)
        {
            TabGroupLeaf leaf = state.MainForm.tabbedGroups.ActiveLeaf;
            return GetNewResultsWindow(state, leaf.TabControl, name);
        }

        /// <summary>
        /// Reuses any ResultsWindow with this full name, otherwise adds a new one.
        /// </summary>
        public ResultsWindow GetNewResultsWindow(UIState state, TabControl tabs, string name)
        {
            ResultsWindow wnd = FindWindow(state, name) as ResultsWindow;

            if (wnd != null)
                return wnd;

            return AddResultsWindow(state, tabs, name);
        }

        /// <summary>
        /// Always creates a window, with no name lookup; the main form's handler is attached to
        /// OnResultsComplete, and the window is not registered in ScriptWindows.
        /// </summary>
        private ResultsWindow AddResultsWindow(UIState state, TabControl tabs, string name)
        {
            ResultsWindow wnd = new ResultsWindow(name);
            wnd.OnResultsComplete += state.MainForm.resultsWindow_OnResultsComplete;

            TabPage page = new TabPage(wnd.ShortName, wnd, Global.DefaultImageList, (int)Global.DefaultImageIndex.NewResultsWindow);
            page.ToolTip = wnd.FullName;

            if (tabs != null)
            {
                tabs.ToolTips = true;
                tabs.TabPages.Add(page);
                tabs.SelectedTab = page;
            }

            return wnd;
        }

        public DesignTableWindow GetNewTableDesignWindow(UIState state, string name, SqlDatabase database, SqlTable table)
        {
            TabGroupLeaf leaf = state.MainForm.tabbedGroups.ActiveLeaf;
            return GetNewTableDesignWindow(state, leaf.TabControl, name, database, table);
        }

        /// <summary>
        /// When a window with this name exists it is returned unchanged, so the database and table
        /// passed here are ignored for it.
        /// </summary>
        public DesignTableWindow GetNewTableDesignWindow(UIState state, TabControl tabs, string name, SqlDatabase database, SqlTable table)
        {
            DesignTableWindow wnd = FindWindow(state, name) as DesignTableWindow;

            if (wnd != null)
                return wnd;

            wnd = new DesignTableWindow(name, database, table);

            TabPage page = new TabPage(wnd.ShortName, wnd, Global.DefaultImageList, (int)Global.DefaultImageIndex.NewTableDesignWindow);
            page.ToolTip = wnd.FullName;

            if (tabs != null)
            {
                tabs.ToolTips = true;
                tabs.TabPages.Add(page);
                tabs.SelectedTab = page;
            }

            return wnd;
        }

        public ServerProcessesWindow GetNewServerProcessesWindow(UIState state, string name, SqlServer server)
        {
            TabGroupLeaf leaf = state.MainForm.tabbedGroups.ActiveLeaf;
            return GetNewServerProcessesWindow(state, leaf.TabControl, name, server);
        }

        /// <summary>
        /// As with table design, server only applies to a newly created window.
        /// </summary>
        public ServerProcessesWindow GetNewServerProcessesWindow(UIState state, TabControl tabs, string name, SqlServer server)
        {
            ServerProcessesWindow wnd = FindWindow(state, name) as ServerProcessesWindow;

            if (wnd != null)
                return wnd;

            wnd = new ServerProcessesWindow(name,server);

            TabPage page = new TabPage(wnd.ShortName, wnd, Global.DefaultImageList, (int)Global.DefaultImageIndex.NewServerProcessesWindow);
            page.ToolTip = wnd.FullName;

            if (tabs != null)
            {
                tabs.ToolTips = true;
                tabs.TabPages.Add(page);
                tabs.SelectedTab = page;
            }

            return wnd;
        }

        public ScriptWindow GetNewTemplateWindow(UIState state, string name)
        {
            TabGroupLeaf leaf = state.MainForm.tabbedGroups.ActiveLeaf;
            return GetNewTemplateWindow(state, leaf.TabControl, name);
        }

        /// <summary>
        /// Follows the user script window path for TemplateScriptWindow: reused only when the found
        /// window is that type, font and Load handler set only on creation, and the result marked
        /// active in ScriptWindows.
        /// </summary>
        public ScriptWindow GetNewTemplateWindow(UIState state, TabControl tabs, string name)
        {
            TemplateScriptWindow wnd = FindWindow(state, name) as TemplateScriptWindow;

            if (wnd == null)
            {

                wnd = new TemplateScriptWindow(name);
                wnd.SetFont(Belverel.SQLTools.Explorer.Global.ApplicationSettings.EditorFontFamily, Belverel.SQLTools.Explorer.Global.ApplicationSettings.EditorFontSize);
                wnd.Load += state.MainForm.scriptWindow_Load;

                TabPage page = new TabPage(wnd.ShortName, wnd, Global.DefaultImageList, (int)Global.DefaultImageIndex.NewScriptWindow);
                page.ToolTip = wnd.FullName;

                if (tabs != null)
                {
                    tabs.ToolTips = true;
                    tabs.TabPages.Add(page);
                    tabs.SelectedTab = page;
                }

            }

            ScriptWindows.SetActiveWindow(wnd);
            return wnd;
        }

        public DataCompareWindow GetNewDataCompareWindow(UIState state, string name, string databaseName, SqlServer server)
        {
            TabGroupLeaf leaf = state.MainForm.tabbedGroups.ActiveLeaf;
            return GetNewDataCompareWindow(state, leaf.TabControl, name, databaseName,server);
        }

        /// <summary>
        /// databaseName and server only reach a newly created window; an existing one with this
        /// name is returned as it is.
        /// </summary>
        public DataCompareWindow GetNewDataCompareWindow(UIState state, TabControl tabs, string name, string databaseName, SqlServer server)
        {
            DataCompareWindow wnd = FindWindow(state, name) as DataCompareWindow;

            if (wnd != null)
                return wnd;

            wnd = new DataCompareWindow(name, databaseName, server);

            TabPage page = new TabPage(wnd.ShortName, wnd, Global.DefaultImageList, (int)Global.DefaultImageIndex.NewDataComparisonWindow);
            page.ToolTip = wnd.FullName;

            if (tabs != null)
            {
                tabs.ToolTips = true;
                tabs.TabPages.Add(page);
                tabs.SelectedTab = page;
            }

            return wnd;
        }

    }
}
