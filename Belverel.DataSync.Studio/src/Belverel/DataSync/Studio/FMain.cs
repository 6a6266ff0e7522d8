/*
 * Hosts the main studio window and keeps its two data source panels (side A and side B), the
 * schema map document and the shared Project.Current state in step. Menu and toolbar clicks go
 * through barManager1_CommandClick to ActionFactory actions. Those actions call back through
 * IUIContext to load readers, show previews and compare results, and reset or save the project.
 * Saved projects load through IProjectLoading: a start call clears the UI, per-side callbacks fill
 * the panels, a map call rebuilds the mapping and a completion call copies the rest. Calls from
 * other threads are marshalled to the UI thread, and callbacks from a superseded loader are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ActiproSoftware.UIStudio.Dock;
using Belverel.DataSync.ConnectionRegistry;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Ado;
using Belverel.DataSync.Studio.Actions;
using Belverel.DataSync.Studio.Controls;
using Belverel.DataSync.Studio.ServerExplorer;
using Belverel.DataSync.Studio.SqlQueryTool;
using Belverel.DataSync.Studio.SqlTableTool;
using Belverel.DataSync.Studio.Interfaces;
using Belverel.DataSync.TokenStore;
using Belverel.Licensing;
using System.Net;
using UIBar = ActiproSoftware.UIStudio.Bar;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Acts both as the IUIContext that actions call back into and as the IProjectLoading sink for
    /// project loads. Side-specific work uses dataSourceSource for side A and dataSourceDestination
    /// for side B. Nearly all project data is read from and written to Project.Current rather than
    /// held in this form.
    /// </summary>
    internal class FMain : Form, IUIContext, IProjectLoading
    {
        /// <summary>
        /// The schema map control. It is null from the moment the Schema Map document closes until
        /// CreateSchemaMapWindow builds a new one, so callers that may run in that gap check for
        /// null.
        /// </summary>
        private MapDataSource mapCtrl;
        private StartPage startPageCtrl;
        private TransformWindow transformCtrl;
        private AutomationWindow automationCtrl;
        /// <summary>
        /// Panel for side A. Its DataSource is copied to Project.Current.SourceData when it raises
        /// DataSourceLoaded, and shared handlers tell the panels apart by comparing the sender with
        /// this field.
        /// </summary>
        private SelectDataSource dataSourceSource;
        /// <summary>
        /// Panel for side B. The same handlers serve both panels, so the sender comparison decides
        /// which side a handler acts on.
        /// </summary>
        private SelectDataSource dataSourceDestination;
        /// <summary>
        /// Compare results view. DisplayCompareResults creates it once and then reuses it. The
        /// window's Closed handler disposes it and sets this field back to null, so the next
        /// compare builds a fresh one.
        /// </summary>
        private CompareResults dataCompareResults;
        /// <summary>
        /// Owns the recent file list and calls RecentFilesChanged when the list changes, possibly
        /// from a thread other than the UI thread.
        /// </summary>
        private RecentFileManager recentFileManager;

        /// <summary>
        /// Created on first use and kept even if its tool window is removed, so a recreated
        /// Connection Library window reuses the same control and its two delegates.
        /// </summary>
        private ServerExplorerControl serverExplorer;
        private OutputLog outputLog;
        /// <summary>
        /// The window fields are kept for two reasons: a stale window can be disposed before a
        /// replacement with the same key is created, and Dispose can release them.
        /// </summary>
        private ToolWindow dataSourceWindow;
        private ToolWindow dataDestWindow;
        private ToolWindow serverExplorerWindow;
        private ToolWindow outputLogWindow;
        private DocumentWindow schemaMapWindow;
        private DocumentWindow sourceTransformWindow;
        private DocumentWindow automationWindow;
        private DocumentWindow startPageWindow;
        private DocumentWindow dataCompareWindow;
        /// <summary>
        /// Sign-in form, created the first time it is needed and reused for later sign-ins.
        /// </summary>
        private FOuvviSignIn _fOuvviSignin;

        private IContainer components;
        /// <summary>
        /// Bar, dock area, dock manager and auto-hide fields are created and laid out by
        /// InitializeComponent. SetUp later replaces their renderers with the ones from the
        /// application settings.
        /// </summary>
        private UIBar.BarManager barManager1;
        private UIBar.BarDockArea barDockArea1;
        private UIBar.BarDockArea barDockArea2;
        private UIBar.BarDockArea barDockArea3;
        private UIBar.BarDockArea barDockArea4;
        private DockManager dockManager1;
        private UIBar.BarDockArea barDockArea7;
        private UIBar.BarDockArea barDockArea5;
        private UIBar.BarDockArea barDockArea8;
        private UIBar.BarDockArea barDockArea6;
        private UIBar.StatusBar statusBar1;
        private AutoHideContainer autoHideContainer3;
        private AutoHideTabStripPanel autoHideTabStripPanel3;
        private AutoHideContainer autoHideContainer4;
        private AutoHideTabStripPanel autoHideTabStripPanel4;
        private AutoHideTabStripPanel autoHideTabStripPanel2;
        private AutoHideTabStripPanel autoHideTabStripPanel1;
        private AutoHideContainer autoHideContainer1;
        private AutoHideContainer autoHideContainer2;

        /// <summary>
        /// Unsaved-change flag exposed through IUIContext. Map, property, transform and data source
        /// handlers set it. New projects, completed loads and the command-line constructor clear
        /// it.
        /// </summary>
        private bool IsDirty { get; set; }
        /// <summary>
        /// True between ProjectLoadStart and ProjectLoadComplete. While it is set,
        /// ctrl_DataSourceLoaded neither offers mapping rules nor pushes the new reader into the
        /// map, and ProjectLoadMap builds the map instead.
        /// </summary>
        private bool IsProjectLoading { get; set; }

        /// <summary>
        /// The order matters. InitializeComponent must create barManager1 and the other controls
        /// before InitializeLicense removes a command from it and before SetUp wires renderers and
        /// windows.
        /// </summary>
        public FMain()
        {
            InitializeComponent();
            InitializeLicense();
            SetUp();
        }

        public FMain(string[] commandline, EventWaitHandle handle)
        {
            InitializeComponent();
            InitializeLicense();
            SetUp();

            // The handle is set once setup has finished but before any argument is processed, so a
            // thread waiting on it is released without waiting for files to open or installs to
            // run.
            handle.Set();

            // Arguments are handled in order. '-install', compared case-insensitively, runs the
            // install action, and any other argument is opened as a project file path. For the
            // arguments "-INSTALL" then "p1", the install runs first and then p1 is opened.
            if(commandline.Length > 0)
            {
                // One try covers the whole loop, so the first failure shows its message and skips
                // every remaining argument.
                try
                {
                    foreach (var arg in commandline)
                    {
                        if (string.Compare("-install", arg, true) == 0)
                        {
                            new ActionFileInstall().ExecuteAppAction(this);
                        }
                        else
                        {
                            var action = new ActionFileOpen();
                            action.OpenFile(this, arg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Opening files here goes through the same handlers that mark the project dirty. The
            // flag is therefore cleared afterwards, so the opened project starts with no unsaved
            // changes.
            IsDirty = false;
        }

        /// <summary>
        /// Builds the runtime state in a fixed order: appearance and key handling, the recent file
        /// manager, the side panels, server explorer and start page, an empty project through
        /// ActionFileNew, then the saved window size and layout. It ends with the status bar
        /// double-click handlers and the trace listener that feeds the Output window.
        /// </summary>
        public void SetUp()
        {
            Icon = UIHelper.AppIcon;
            Text = GetApplicationName();
            UIHelper.SetFont(this);

            // KeyPreview lets FMain_KeyDown see keys before the focused child control does, so its
            // shortcuts work from any panel.
            KeyPreview = true;
            KeyDown += FMain_KeyDown;

            // Brings the form to the foreground when it is first shown.
            Shown += (sender, e) => Activate();

            ActiproSoftware.WinUICore.UIRendererManager.ColorScheme = ActiproSoftware.Drawing.WindowsColorScheme.MetroLight;
            // These renderers replace the ones InitializeComponent assigned, so the application
            // settings decide the final look.
            barManager1.Renderer = Global.Instance.ApplicationSettings.GetBarRenderer();
            dockManager1.DockRenderer = Global.Instance.ApplicationSettings.GetDockRenderer();
            dockManager1.TabbedMdiContainerTabStripRenderer = Global.Instance.ApplicationSettings.GetTabStripRenderer();
            dockManager1.ToolWindowContainerTabStripRenderer = Global.Instance.ApplicationSettings.GetTabStripRenderer();
            statusBar1.Renderer = Global.Instance.ApplicationSettings.GetStatusBarRenderer();
            dockManager1.DocumentMdiStyle = Global.Instance.DocumentMdiStyle;

            recentFileManager = new RecentFileManager(Global.Instance.RecentFileList, RecentFilesChanged);

            // The panels are created before ActionFileNew runs because NewProject calls
            // OpenDataSource on both of them.
            CreateDataSourceToolWindow(); 
            CreateDataDestToolWindow();
            CreateServerExplorerToolWindow(false);
            CreateStartPageWindow();

            UpdateTitleText();

            //Create Empty Project
            new ActionFileNew().ExecuteAppAction(this);

            // Failures while applying saved settings or reading the layout file are caught as
            // SystemException and ignored, leaving the default size and layout in place.
            try
            {
                //Use the Default Position from WindowSettings - Fix for the Off Screen Issue
                StartPosition = FormStartPosition.WindowsDefaultLocation;

                // If shift key is pressed then reset the layout.
                if ((ModifierKeys & Keys.Shift) == 0)
                {
                    // Without Shift held, the saved window state and size are restored. Holding
                    // Shift at start skips them and the saved layout, and instead forces the
                    // Connection Library window back to the left edge.
                    WindowState = Global.Instance.ApplicationSettings.FormWindowState;
                    Size = Global.Instance.ApplicationSettings.Size;

                    // The layout file is first loaded as XML only to inspect it. A layout that
                    // lists any child under ToolWindowLayout/LayoutData/Hidden is not applied at
                    // all, and the default arrangement stays.
                    if(File.Exists(Global.Instance.ToolWindowLayoutFileName))
                    {
                        // A null XmlResolver stops XmlDocument from resolving external resources,
                        // such as a DTD, while the file loads.
                        var doc = new XmlDocument { XmlResolver = null };
                        doc.Load(Global.Instance.ToolWindowLayoutFileName);
                        var node = doc.SelectSingleNode("/ToolWindowLayout/LayoutData/Hidden");
                        if(node == null || node.ChildNodes.Count <= 0)
                            dockManager1.LoadToolWindowLayoutFromFile(Global.Instance.ToolWindowLayoutFileName);
                    }
                }
                else
                {
                    CreateServerExplorerToolWindow(true);
                }

            }
            catch (SystemException)
            {

            }


            // These calls repeat after the layout is applied. The two panel calls do nothing once
            // their controls exist. The server explorer call re-titles the window the layout kept,
            // or creates one if it is absent. The Output window is created if it does not exist
            // yet, then cleared.
            CreateServerExplorerToolWindow(false);
            CreateDataSourceToolWindow();
            CreateDataDestToolWindow();
            CreateOutputToolWindow(true);

            // The start page is brought to the front after the other windows are arranged, so it
            // is what the user sees first.
            dockManager1.DocumentWindows["StartPage"].Activate();
            dockManager1.DocumentWindows["StartPage"].Focus();

            //Open Properties on double click of the Sync Mode
            var modePanel = statusBar1.Panels["Status.SyncMode"] as ActiproSoftware.UIStudio.Bar.StatusBarLabelPanel;
            // Double-clicking the sync mode panel opens the project properties. The ?. operator
            // skips the call when the factory returns no action.
            if (modePanel != null) modePanel.DoubleClick += (sender, e) => ActionFactory.GetAction("File.Properties")?.ExecuteAppAction(this);
            var libPanel = statusBar1.Panels["Status.Library"] as ActiproSoftware.UIStudio.Bar.StatusBarLabelPanel;
            // Double-clicking the library panel hands the registry's navigate URL to
            // Process.Start, which opens it with the shell's default handler.
            if (libPanel != null) libPanel.DoubleClick += (sender, e) => Process.Start(Project.Current?.ConnectionRegistry.RegistryNavigateUrl);
            var senPanel = statusBar1.Panels["Status.TextSensitivity"] as ActiproSoftware.UIStudio.Bar.StatusBarLabelPanel;
            // Double-clicking the sensitivity panel flips IgnoreCase. SetApplicationStatus then
            // repaints the I/S text and tooltip, and the project is marked dirty.
            if (senPanel != null) senPanel.DoubleClick += (sender, e) =>
            {
                Project.Current.IgnoreCase = !Project.Current.IgnoreCase;
                ((IUIContext)this).SetApplicationStatus(null);
                ((IUIContext)this).Dirty(true);
            };

            // From here on, every Trace call in the process reaches AddMessage and so the Output
            // window. The listener is registered under the name traceListener.
            Trace.Listeners.Add(new LogTraceListener(AddMessage) { Name = "traceListener" });
        }

        /// <summary>
        /// Trace messages can arrive on any thread, and BeginInvoke queues them for the UI thread
        /// without blocking the writer. Messages that arrive before the Output window exists are
        /// dropped. Error and Warning get their own styles; every other event type, such as
        /// Information, is written as plain trace text.
        /// </summary>
        private void AddMessage(TraceEventType eventType, string message)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<TraceEventType, string>(AddMessage), eventType, message);
                return;
            }

            if (outputLog != null)
            {
                switch (eventType)
                {
                    case TraceEventType.Error:
                        outputLog.AppendError(message);
                        break;
                    case TraceEventType.Warning:
                        outputLog.AppendWarning(message);
                        break;
                    default:
                        outputLog.AppendTrace(message);
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the Recent Files submenu. It scans each top-level menu for a child whose
        /// command is File.RecentFiles, replaces that popup's entries with the first 20 paths, and
        /// stops at the first match. Each entry stores its path in Tag, which
        /// barManager1_CommandClick passes to ActionFactory. A null list leaves the menu unchanged.
        /// Invoke is synchronous, so a caller on another thread waits for the rebuild.
        /// </summary>
        private void RecentFilesChanged(IList<string> files)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<IList<string>>(RecentFilesChanged), files);
                return;
            }

            if (files != null)
            {
                var recentFilesCommand = ((ActiproSoftware.UIStudio.Bar.BarPopupButtonCommand)barManager1.Commands["File.RecentFiles"]);

                foreach (ActiproSoftware.UIStudio.Bar.BarPopupButtonLink link in barManager1.MenuBar.CommandLinks)
                {
                    foreach (ActiproSoftware.UIStudio.Bar.BarCommandLink linkSub in link.CommandLinks)
                    {
                        if (linkSub.CommandCore.FullName == "File.RecentFiles")
                        {
                            var pLink = linkSub as ActiproSoftware.UIStudio.Bar.BarPopupButtonLink;
                            // A matching link that is not a popup ends the search in this menu
                            // only; the outer loop still checks the remaining menus.
                            if (pLink == null)
                                break;

                            pLink.CommandLinks.Clear();

                            // Take(20) caps the submenu, so with 25 recent files only the first 20
                            // appear.
                            foreach (var file in files.Take(20))
                            {
                                var actionCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("RecentFiles", String.Empty, file, -1, true, false, false) { Tag = file };
                                pLink.CommandLinks.Add(new ActiproSoftware.UIStudio.Bar.BarButtonLink(actionCommand));
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Form-wide shortcuts, seen first because KeyPreview is on. F1 opens help. Alt+C adds a
        /// calculated column to side A only when side A has a data source, but consumes the key
        /// either way. Ctrl+NumPad1 and Ctrl+NumPad2 resize the window to two fixed sizes.
        /// </summary>
        private void FMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                new ActionHelpContents().ExecuteAppAction(this);
            }
            else if (e.Alt && e.KeyCode == Keys.C)
            {
                if (dataSourceSource != null && dataSourceSource.DataSource != null)
                {
                    dataSourceSource.AddNewCalculatedColumn(); 
                }
                e.Handled = true;
            }
            else if (e.Control && e.KeyCode == Keys.NumPad1)
            {
                Size = new Size(1934, 1086);
                e.Handled = true;
            }
            else if (e.Control && e.KeyCode == Keys.NumPad2)
            {
                Size = new Size(1294, 726);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds a fresh map and its non-closable document. LoadMap with all nulls starts it with
        /// nothing mapped, and callers load real schemas later through LoadMap or
        /// UpdateMapDatasource. SchemaMap_Closed removes the four handlers wired here.
        /// </summary>
        private void CreateSchemaMapWindow()
        {
            mapCtrl = new MapDataSource { Dock = DockStyle.Fill };
            mapCtrl.MapChanged += mapCtrl_MapChanged;
            mapCtrl.PreviewSource += mapCtrl_PreviewSource;
            mapCtrl.PreviewDestination += mapCtrl_PreviewDestination;
            mapCtrl.SQLTool += mapCtrl_SqlTool;
            mapCtrl.LoadMap(null, null, null, null, null);
            schemaMapWindow = new DocumentWindow(dockManager1, "SchemaMap", "Schema Map", -1, mapCtrl) { CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False };
            schemaMapWindow.Closed += SchemaMap_Closed;
            schemaMapWindow.Activate();
        }

        /// <summary>
        /// Shows the Dynamic Columns document. The editor control is built once and seeded from
        /// Project.Current.SourceTransform; later calls reuse it, so its current text wins over the
        /// stored code. The window is rebuilt, after disposing the old one, when the dock manager
        /// no longer holds a SourceTransform window; otherwise the existing window is activated.
        /// The focus flag lets project loading open it without taking focus.
        /// </summary>
        private void CreateTransformWindow(bool focus)
        {
            if (transformCtrl == null)
            {
                transformCtrl = new TransformWindow(this) {Dock = DockStyle.Fill};
                transformCtrl.SetCode(Project.Current.SourceTransform);
                transformCtrl.UpdateDataSource += transformCtrl_UpdateDataSource;
                transformCtrl.PreviewData += transformCtrl_PreviewData;
            }

            if (dockManager1.DocumentWindows["SourceTransform"] == null)
            {
                if (sourceTransformWindow != null)
                    sourceTransformWindow.Dispose();

                sourceTransformWindow = new DocumentWindow(dockManager1, "SourceTransform", "Dynamic Columns", -1, transformCtrl) { CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False };
                sourceTransformWindow.Activate(focus);
            }
            else
            {
                dockManager1.DocumentWindows["SourceTransform"].Activate(focus);
            }
        }

        /// <summary>
        /// Follows the same pattern as CreateTransformWindow for the Project Automation document.
        /// One editor is seeded once from AutomationSource, and a window is created only when the
        /// Automation key is missing from the dock manager.
        /// </summary>
        private void CreateAutomationWindow(bool focus)
        {
            if (automationCtrl == null)
            {
                automationCtrl = new AutomationWindow(this) { Dock = DockStyle.Fill };
                automationCtrl.SetCode(Project.Current.AutomationSource);
            }

            if (dockManager1.DocumentWindows["Automation"] == null)
            {
                if (automationWindow != null)
                    automationWindow.Dispose();

                automationWindow = new DocumentWindow(dockManager1, "Automation", "Project Automation", -1, automationCtrl) { CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False };
                automationWindow.Activate(focus);
            }
            else
            {
                dockManager1.DocumentWindows["Automation"].Activate(focus);
            }
        }

        /// <summary>
        /// Each call builds a new start page control and window and disposes the previous window;
        /// SetUp calls it once.
        /// </summary>
        private void CreateStartPageWindow()
        {
            startPageCtrl = new StartPage { Dock = DockStyle.Fill };
            startPageCtrl.OpenProjectClick += startPageCtrl_OpenProjectClick;
            startPageCtrl.NewProjectClick += startPageCtrl_NewProjectClick;
            startPageCtrl.OpenRecentProjectDoubleClick += startPageCtrl_OpenRecentProjectDoubleClick;
            startPageCtrl.ActivateLicenseClick += startPageCtrl_ActivateLicenseClick;

            if (startPageWindow != null)
                startPageWindow.Dispose();

            startPageWindow = new DocumentWindow(dockManager1, "StartPage", "Start Page", -1, startPageCtrl);
            startPageWindow.Activate();
        }

        /// <summary>
        /// Asks the control in the Connection Library window to refresh only if its contents
        /// changed. Nothing happens when that window's first control is not a
        /// ServerExplorerControl.
        /// </summary>
        private void RefreshServerExplorerView()
        {
            if (serverExplorerWindow != null)
            {
                var serverExplorerControl = serverExplorerWindow.Controls[0] as ServerExplorerControl;
                serverExplorerControl?.RefreshViewIfChanged();
            }
        }

        /// <summary>
        /// Opens the start page's selected project as a recent file. A sender that is not a
        /// StartPage is ignored.
        /// </summary>
        private void startPageCtrl_OpenRecentProjectDoubleClick(object sender, EventArgs e)
        {
            var startPage = sender as StartPage;
            if (startPage != null)
                new ActionFileOpenRecent(startPage.SelectedProject).ExecuteAppAction(this);
        }

        /// <summary>
        /// When license activation returns LicenseRefresh, LicenseRefresh updates the command list,
        /// the title and the start page.
        /// </summary>
        private void startPageCtrl_ActivateLicenseClick(object sender, EventArgs e)
        {
            var result = new ActionHelpActivateLicense().ExecuteAppAction(this);
            if (result == UIActionResult.LicenseRefresh)
            {
                ((IUIContext)this).LicenseRefresh();
            }
        }

        private void startPageCtrl_NewProjectClick(object sender, EventArgs e)
        {
            new ActionFileNew().ExecuteAppAction(this);
        }

        private void startPageCtrl_OpenProjectClick(object sender, EventArgs e)
        {
            new ActionFileOpen().ExecuteAppAction(this);
        }

        /// <summary>
        /// Previews side B through the map. The map is converted with ToValidBMap, and the preview
        /// runs only when the result has at least one entry. The B panel's calculated columns,
        /// lookups and reader come first and A's reader is passed as the other side, mirroring
        /// mapCtrl_PreviewSource.
        /// </summary>
        private void mapCtrl_PreviewDestination(object sender, EventArgs e)
        {
            if (dataSourceDestination.DataSource != null)
            {
                var schema = mapCtrl.GetDataSchema(true).ToValidBMap();
                if (schema != null && schema.Map.Count > 0)
                    new ActionPreviewSource(dataSourceDestination.CalculatedColumns,dataSourceDestination.Lookups, dataSourceDestination.DataSource, dataSourceSource.DataSource, schema).ExecuteAppAction(this);
            }
        }

        /// <summary>
        /// Previews side A. The map is converted with ToValidAMap, and the preview runs only when
        /// the result is non-empty. The Dynamic Columns editor also reaches this through
        /// transformCtrl_PreviewData.
        /// </summary>
        private void mapCtrl_PreviewSource(object sender, EventArgs e)
        {
            if (dataSourceSource.DataSource != null)
            {
                var schema = mapCtrl.GetDataSchema(true).ToValidAMap();
                if (schema != null && schema.Map.Count > 0)
                    new ActionPreviewSource(dataSourceSource.CalculatedColumns, dataSourceSource.Lookups, dataSourceSource.DataSource, dataSourceDestination.DataSource, schema).ExecuteAppAction(this);
            }
        }

        /// <summary>
        /// Any map edit marks the project dirty and pushes the current map to both panels, so their
        /// column lists follow the mapping.
        /// </summary>
        private void mapCtrl_MapChanged(object sender, EventArgs e)
        {
            IsDirty = true;

            var schema = mapCtrl.GetDataSchema(true);
            dataSourceSource.SynchroniseMap(schema);
            dataSourceDestination.SynchroniseMap(schema);
        }

        /// <summary>
        /// When the Schema Map document closes, its handlers are removed and the reference is
        /// dropped. Events from the closed control then stop reaching this form, and null checks
        /// elsewhere cover the gap until CreateSchemaMapWindow runs again.
        /// </summary>
        private void SchemaMap_Closed(object sender, TabbedMdiWindowEventArgs e)
        {
            if (mapCtrl != null)
            {
                mapCtrl.MapChanged -= mapCtrl_MapChanged;
                mapCtrl.PreviewSource -= mapCtrl_PreviewSource;
                mapCtrl.PreviewDestination -= mapCtrl_PreviewDestination;
                mapCtrl.SQLTool -= mapCtrl_SqlTool;
                mapCtrl = null;
            }
        }

        /// <summary>
        /// If a ServerExplorer window already exists, this only refreshes its title from the
        /// current registry; when force is set it also redocks the window on the left and activates
        /// it. Otherwise it builds the control once, wires its connect and preview delegates, and
        /// places it in a new closable window on the left. ChangeConnectionLibrary depends on
        /// serverExplorer having been set by an earlier call.
        /// </summary>
        public void CreateServerExplorerToolWindow(bool force)
        {
            var serverExplorerToolWindow = dockManager1.ToolWindows["ServerExplorer"];
            if (serverExplorerToolWindow != null)
            {
                serverExplorerToolWindow.TitleBarText = Project.Current.ConnectionRegistry.Title;
                serverExplorerToolWindow.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.True;

                if (force)
                {
                    serverExplorerToolWindow.DockTo(dockManager1, DockOperationType.LeftOuter);
                    serverExplorerToolWindow.Activate();
                }
            }
            else
            {
                if (serverExplorer == null)
                {
                    serverExplorer = new ServerExplorerControl(this);
                    // Connect delegate. Side A or B opens the reader on that panel. Side None
                    // fills the first empty panel, A before B, and opens nothing when both panels
                    // already hold a source. The cursor is restored in finally even if opening
                    // throws.
                    serverExplorer.ConnectDatasource = new Action<IDataSourceReader, DataSchemaSide>((ds, side) =>
                    {
                        try
                        {
                            Cursor = Cursors.WaitCursor;
                            switch (side)
                            {
                                case DataSchemaSide.A:
                                    dataSourceSource.OpenDataSource(ds, true);
                                    break;
                                case DataSchemaSide.B:
                                    dataSourceDestination.OpenDataSource(ds, true);
                                    break;
                                case DataSchemaSide.None:
                                    {
                                        if (dataSourceSource.DataSource == null)
                                        {
                                            dataSourceSource.OpenDataSource(ds, true);
                                        }
                                        else if (dataSourceDestination.DataSource == null)
                                        {
                                            dataSourceDestination.OpenDataSource(ds, true);
                                        }
                                    }
                                    break;
                            }
                        }
                        finally {
                            Cursor = Cursors.Default;
                        }
                    });

                    // Preview delegate. It replaces the reader's SchemaMap with the reader's
                    // default schema, runs the transform with the reader as ReaderA and no source
                    // schema, calculated columns, lookups or code, and shows the result in a new
                    // document titled s. ContinueLoad returns false once the row count reaches
                    // 1000, which bounds how much the preview loads.
                    serverExplorer.PreviewData = new Action<IDataSourceReader, string>((ds, s) =>
                    {
                        try
                        {
                            Cursor = Cursors.WaitCursor;

                            var window = new DocumentWindow();
                            ds.SchemaMap = ds.GetDefaultDataSchema();

                            var dt = Engine.DataTransform.Transform(new Engine.DataTransform.TransformOptions { Properties = Project.Current.Properties, SourceSchema = null, TargetSchema = ds.SchemaMap, CalculatedColumns = null, Lookups = null, ReaderA = ds, ReaderB = null, TransformCode = null, Trace = new ProjectTraceWriter(), ValueStoreService = Project.Current.ValueStoreService, RowCountUpdate = null, ContinueLoad = (count) => count < 1000, Runtime = false }, DataSchemaSide.Source);

                            var previewCtrl = new DataPreview { DataSource = dt };
                            previewCtrl.FormatGrid();

                            var docWindow = new DocumentWindow(dockManager1, s, s, -1, previewCtrl);
                            // Clearing DataSource on close detaches the preview grid from its data
                            // table.
                            docWindow.Closed += (e, args) => previewCtrl.DataSource = null;
                            docWindow.Activate();

                        }
                        finally {
                            Cursor = Cursors.Default;
                        }

                    });
                }

                serverExplorerWindow = new ToolWindow(dockManager1, "ServerExplorer", "Connection Library", -1, serverExplorer);
                serverExplorerWindow.DockTo(dockManager1, DockOperationType.LeftOuter);
                serverExplorerWindow.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.True;

                serverExplorerWindow.Activate();
            }


        }

        /// <summary>
        /// Creates the Output window once, docked at the bottom and not closable, and clears its
        /// log when clear is true. outputLog is never reset here, so later calls only clear it.
        /// </summary>
        public void CreateOutputToolWindow(bool clear)
        {
            if (outputLog == null)
            {
                outputLog = new OutputLog();
                if (outputLogWindow != null)
                   outputLogWindow.Dispose();

                outputLogWindow = new ToolWindow(dockManager1, "Output", "Output", -1, outputLog);
                outputLogWindow.DockTo(dockManager1, DockOperationType.BottomOuter);
                outputLogWindow.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            }

            if (clear)
                outputLog.Clear();
        }

        /// <summary>
        /// Builds the side A panel once, docked left and not closable. It receives
        /// GetSourceTransformCode and AppendTransformLine as delegates. Through them it reads the
        /// current Dynamic Columns code (editor text or stored source) and sends output lines,
        /// which are dropped while no editor exists.
        /// </summary>
        public void CreateDataSourceToolWindow()
        {
            if (dataSourceSource == null)
            {
                dataSourceSource = new SelectDataSource(GetSourceTransformCode, AppendTransformLine, DataSchemaSide.A) { Dock = DockStyle.Fill, Side = DataSchemaSide.A}; //Not the nicest
                dataSourceSource.DataSourceLoaded += ctrl_DataSourceLoaded;
                dataSourceSource.PreviewData += dataSourceSource_PreviewData;
                dataSourceSource.PropertyChanged += dataSourceSource_PropertyChanged;
                dataSourceSource.ItemDoubleClick += dataSourceSource_ItemDoubleClick;
                dataSourceSource.UserRefreshDataSource += DataSourceSourceOnUserRefreshDataSource;
                dataSourceSource.AddItemToMap += dataSourceSource_AddItemToMap;
                dataSourceSource.RemoveItemFromMap += dataSourceSource_RemoveItemFromMap;

                if (dataSourceWindow != null)
                    dataSourceWindow.Dispose();

                dataSourceWindow = new ToolWindow(dockManager1, "DataSource", "Data Source (A)", -1, dataSourceSource);
                dataSourceWindow.DockTo(dockManager1, DockOperationType.LeftOuter);
                dataSourceWindow.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
                dataSourceWindow.Activate();

            }
        }

        /// <summary>
        /// Shared by both panels. The item is removed from the sender's side of the map, then only
        /// the opposite panel is resynchronised with the resulting map.
        /// </summary>
        private void dataSourceSource_RemoveItemFromMap(object sender, SelectDataSource.DataSchemaItemEventArgs e)
        {
            if (sender.Equals(dataSourceSource))
            {
                mapCtrl.RemoveFromMapA(e.Item);
                dataSourceDestination.SynchroniseMap(mapCtrl.GetDataSchema(true));
            }
            else
            {
                mapCtrl.RemoveFromMapB(e.Item);
                dataSourceSource.SynchroniseMap(mapCtrl.GetDataSchema(true));
            }
        }

        /// <summary>
        /// Shared by both panels. The item is added to the sender's side of the map, then only the
        /// opposite panel is resynchronised with the resulting map.
        /// </summary>
        private void dataSourceSource_AddItemToMap(object sender, SelectDataSource.DataSchemaItemEventArgs e)
        {
            if (sender.Equals(dataSourceSource))
            {
                mapCtrl.AddToMapA(e.Item);
                dataSourceDestination.SynchroniseMap(mapCtrl.GetDataSchema(true));
            }
            else
            {
                mapCtrl.AddToMapB(e.Item);
                dataSourceSource.SynchroniseMap(mapCtrl.GetDataSchema(true));
            }
        }

        /// <summary>
        /// Reloads a panel's reader from its default schema when the user asks for a refresh. For
        /// side A, the default schema first passes through TransformSchema with the project's
        /// calculated columns, lookups, both readers and the current transform code, and the result
        /// is used for both schema arguments. Side B reloads with its raw default schema and no
        /// calculated columns or lookups. Each side then resynchronises with the map.
        /// </summary>
        private void DataSourceSourceOnUserRefreshDataSource(object sender, EventArgs eventArgs)
        {
            if (sender.Equals(dataSourceSource))
            {
                var defaultSchema = Engine.DataTransform.TransformSchema(new Engine.DataTransform.TransformSchemaOptions { Properties = Project.Current.Properties, SourceSchema = dataSourceSource.DataSource.GetDefaultDataSchema(), CalculatedColumns = Project.Current.CalculatedColumns, Lookups = Project.Current.Lookups, ReaderA = Project.Current.SourceData, ReaderB = Project.Current.DestData, TransformCode = GetSourceTransformCode(), Trace = new ProjectTraceWriter() });

                dataSourceSource.OpenDataSource(dataSourceSource.DataSource, Project.Current.CalculatedColumns, Project.Current.Lookups, defaultSchema, defaultSchema, true);
                dataSourceSource.SynchroniseMap(mapCtrl.GetDataSchema(true));
            }
            else if (sender.Equals(dataSourceDestination))
            {
                dataSourceDestination.OpenDataSource(dataSourceDestination.DataSource, null, null, dataSourceDestination.DataSource.GetDefaultDataSchema(), true );
                dataSourceDestination.SynchroniseMap(mapCtrl.GetDataSchema(true));
            }
        }

        /// <summary>
        /// Only side A subscribes to this event. Double-clicking a dynamic item opens the
        /// calculated column editor under a wait cursor; other items are ignored.
        /// </summary>
        private void dataSourceSource_ItemDoubleClick(object sender, SelectDataSource.DataSchemaItemEventArgs e)
        {
            if (e.Item != null && e.Item.Dynamic)
            {
                try
                {
                    Cursor = Cursors.WaitCursor;
                    dataSourceSource.EditCalculatedColumn(e.Item);
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Both panels route property changes here to mark the project dirty.
        /// </summary>
        private void dataSourceSource_PropertyChanged(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Both panels share this handler, and the sender's own reader is previewed.
        /// </summary>
        private void dataSourceSource_PreviewData(object sender, EventArgs e)
        {
            new ActionPreviewData(((SelectDataSource) sender).DataSource).ExecuteAppAction(this);
        }

        /// <summary>
        /// Runs when either panel finishes loading a reader. It stores the reader in
        /// Project.Current for that side and decides whether the source was replaced. A replacement
        /// outside project loading, with both sides present, triggers the mapping rule offer. After
        /// that, the map is either pointed at the new source or rebuilt. Finally the sending panel
        /// is resynchronised, and the Schema Map is brought forward if the start page is showing.
        /// </summary>
        private void ctrl_DataSourceLoaded(object sender, EventArgs e)
        {
            IsDirty = true;

            var transfer = false;
            var replacedDataSource = false;

            var control = sender as SelectDataSource;

            if (sender.Equals(dataSourceSource))
            {
                // A side counts as replaced when it had no reader before or the reader's type name
                // differs. Type names, not instances, are compared, so swapping one instance of a
                // reader class for another instance of the same class leaves replacedDataSource
                // false.
                if (Project.Current.SourceData == null || control == null)
                    replacedDataSource = true;
                else if(Project.Current.SourceData.GetType().Name != control.DataSource.GetType().Name)
                    replacedDataSource = true;

                Project.Current.SourceData = control.DataSource;
            }
            else if (sender.Equals(dataSourceDestination))
            {
                if (Project.Current.DestData == null || control == null)
                    replacedDataSource = true;
                else if (Project.Current.DestData.GetType().Name != control.DataSource.GetType().Name)
                    replacedDataSource = true;

                Project.Current.DestData = control.DataSource;
            }

            // Mapping rules are considered only when a source was replaced, no project is loading
            // and both sides now hold a reader.
            if (IsProjectLoading == false &&
                replacedDataSource &&
                Project.Current.SourceData != null &&
                Project.Current.DestData != null)
            {
                // User rules are added before system rules. The dialog therefore lists them first,
                // and its default selection, index 0, is the first matching user rule when one
                // exists.
                var rules = new List<MappingRule>();

                rules.AddRange(MappingRulesDatabase.Current.UserRules.Where(
                    rule => rule.IsMatch(Project.Current.SourceData, Project.Current.DestData)).ToList());

                rules.AddRange(MappingRulesDatabase.Current.SystemRules.Where(
                    rule => rule.IsMatch(Project.Current.SourceData, Project.Current.DestData)).ToList());

                // Without a map control, or when no rule matches, the dialog is skipped and the
                // plain update path below runs.
                if (mapCtrl != null && rules.Count > 0)
                {
                    using (var dlg = new FMappingRuleSelect())
                    {
                        foreach (var r in rules)
                        {
                            dlg.RulesList.Items.Add(r.Name);
                        }

                        dlg.RulesList.SelectedIndex = 0;

                        if (dlg.ShowDialog(this) == DialogResult.OK)
                        {
                            var selectedRule = rules[dlg.RulesList.SelectedIndex];

                            // Each rule action is applied to both readers and the calculated
                            // columns. The callback sets project settings by name, converting
                            // booleans through DataSchemaTypeConverter and parsing enums
                            // case-insensitively with Enum.Parse. Names not listed in the switch
                            // are ignored.
                            foreach(var action in selectedRule.Actions)
                            {
                                MappingRuleHelper.ApplyAction(action, Project.Current.SourceData, Project.Current.DestData, Project.Current.CalculatedColumns, (p,n) =>
                                {
                                    switch (p)
                                    {
                                        case "EmptyStringAndNullAreEqual":
                                            Project.Current.EmptyStringAndNullAreEqual = DataSchemaTypeConverter.ConvertTo<bool>(n);
                                            break;
                                        case "DuplicateKeyMode":
                                            Project.Current.DuplicateKeyMode = (DuplicateKeyMode)Enum.Parse(typeof(DuplicateKeyMode), n, true);
                                            break;
                                        case "IgnoreCase":
                                            Project.Current.IgnoreCase = DataSchemaTypeConverter.ConvertTo<bool>(n);
                                            break;
                                        case "IgnoreWhiteSpace":
                                            Project.Current.IgnoreWhiteSpace = DataSchemaTypeConverter.ConvertTo<bool>(n);
                                            break;
                                        case "IgnoreInvalidXmlChars":
                                            Project.Current.IgnoreInvalidXmlChars = DataSchemaTypeConverter.ConvertTo<bool>(n);
                                            break;
                                        case "OverrideSSLCheck":
                                            Project.Current.OverrideSSLCheck = DataSchemaTypeConverter.ConvertTo<bool>(n);
                                            break;
                                        case "SyncFailOnError":
                                            Project.Current.SyncFailOnError = DataSchemaTypeConverter.ConvertTo<bool>(n);
                                            break;
                                        case "SyncOption":
                                            Project.Current.SyncOption = (SynchronisationOption)Enum.Parse(typeof(SynchronisationOption), n, true);
                                            break;
                                        case "ExecutionMode":
                                            Project.Current.ExecutionMode = (SynchronisationProjectExecutionMode) Enum.Parse(typeof (SynchronisationProjectExecutionMode), n, true);
                                            break;
                                    }
                                });
                            }

                            // Both panels are refreshed before their Schema values are read for
                            // the reload from the rule's DataSourceMap, with side A's schema
                            // expanded by the project's lookups. transfer is then set, so the code
                            // below rebuilds the map rather than only redirecting it.
                            dataSourceSource.RefreshDataSource();
                            dataSourceDestination.RefreshDataSource();

                            mapCtrl.LoadMap(Project.Current.SourceData, GetSchemaPlusLookups(dataSourceSource.Schema, Project.Current.Lookups), Project.Current.DestData, dataSourceDestination.Schema, selectedRule.DataSourceMap);
                            dataSourceSource.SynchroniseMap(mapCtrl.GetDataSchema());
                            dataSourceDestination.SynchroniseMap(mapCtrl.GetDataSchema());
                            dataSourceSource.UpdatePropertyGrid();
                            dataSourceDestination.UpdatePropertyGrid();
                            transfer = true;
                        }
                    }
                }
            }

            //Just NullSource or NullDest -  Update the Map with the new Source/Dest
            if (transfer == false && replacedDataSource)
            {
                // A replaced source with no rule applied only swaps the reader and schema on the
                // map for the sender's side, with lookup columns added for side A. During project
                // loading this step is skipped and ProjectLoadMap builds the map instead.
                if (mapCtrl != null)
                {
                    if (sender.Equals(dataSourceSource) && IsProjectLoading == false)
                        mapCtrl.UpdateMapDatasource(Project.Current.SourceData, GetSchemaPlusLookups(control.Schema, Project.Current.Lookups));
                    if (sender.Equals(dataSourceDestination) && IsProjectLoading == false)
                        mapCtrl.UpdateMapDatasource(Project.Current.DestData, control.Schema);
                }
            }
            else
            {
                // This branch runs when the source kept its type or a rule was applied. The map is
                // reloaded with both current readers and schemas, keeping the mapping that
                // GetDataSchema recomputes against those schemas. Side A's lookup columns are
                // stripped and re-added from the panel's lookups, so they come from its current
                // lookups rather than from columns left in the schema.
                if (mapCtrl != null)
                {
                    var sourceSchema = GetSchemaPlusLookups(RemoveSchemaLookupColumns(dataSourceSource.Schema), dataSourceSource.Lookups);
                    var destSchema = dataSourceDestination.Schema;

                    mapCtrl.LoadMap(dataSourceSource.DataSource, sourceSchema, dataSourceDestination.DataSource, destSchema, mapCtrl.GetDataSchema(true, true, sourceSchema, destSchema));   
                }               
            }

            // Only the panel that raised the event is resynchronised here.
            if (sender.Equals(dataSourceSource) && mapCtrl != null)
            {
                dataSourceSource.SynchroniseMap(mapCtrl.GetDataSchema(true));
            }
            if (sender.Equals(dataSourceDestination) && mapCtrl != null)
            {
                dataSourceDestination.SynchroniseMap(mapCtrl.GetDataSchema(true));
            }
            control.UpdatePropertyGrid();
            ActivateSchemaMapWindow();
        }

        /// <summary>
        /// Side B counterpart of CreateDataSourceToolWindow, docked right. It shares the side A
        /// handlers except ItemDoubleClick, which it does not subscribe to.
        /// </summary>
        public void CreateDataDestToolWindow()
        {
            if (dataSourceDestination == null)
            {
                dataSourceDestination = new SelectDataSource(GetSourceTransformCode, AppendTransformLine, DataSchemaSide.B) { Dock = DockStyle.Fill, Side = DataSchemaSide.B};
                dataSourceDestination.DataSourceLoaded += ctrl_DataSourceLoaded;
                dataSourceDestination.PreviewData += dataSourceSource_PreviewData;
                dataSourceDestination.PropertyChanged += dataSourceSource_PropertyChanged;
                dataSourceDestination.UserRefreshDataSource += DataSourceSourceOnUserRefreshDataSource;
                dataSourceDestination.AddItemToMap += dataSourceSource_AddItemToMap;
                dataSourceDestination.RemoveItemFromMap += dataSourceSource_RemoveItemFromMap;


                if (dataDestWindow != null)
                    dataDestWindow.Dispose();

                dataDestWindow = new ToolWindow(dockManager1, "DataDest", "Data Target (B)", -1, dataSourceDestination);
                dataDestWindow.DockTo(dockManager1, DockOperationType.RightOuter);
                dataDestWindow.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
                dataDestWindow.Activate();
            }
        }

        /// <summary>
        /// Every menu and toolbar click lands here. Pending map edits are committed first, so the
        /// action works on the current map. The command's full name and its Tag (the file path for
        /// Recent Files entries) select the action from ActionFactory. The cursor is reset in
        /// finally even when the action throws.
        /// </summary>
        private void barManager1_CommandClick(object sender, ActiproSoftware.UIStudio.Bar.BarCommandLinkEventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                if (mapCtrl != null)
                {
                    mapCtrl.CommitChanges();
                }

                var result = ActionFactory.GetAction(e.Command.FullName, e.Command.Tag as string).ExecuteAppAction(this);
                if (result == UIActionResult.LicenseRefresh)
                {
                    ((IUIContext)this).LicenseRefresh();
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Removes the Activate License command when the license reports IsAws. The Contains check
        /// means repeated calls, such as from LicenseRefresh, do nothing once the command is gone.
        /// </summary>
        public void InitializeLicense()
        {
            var myLicense = MyLicenseProvider.GetLicense();

            if (myLicense != null && myLicense.IsAws && barManager1.Commands.Contains("Help.ActivateLicense"))
            {
                barManager1.Commands.Remove(barManager1.Commands["Help.ActivateLicense"]);
            }
        }

        void IUIContext.Dirty(bool value)
        {
            IsDirty = value;
        }

        bool IUIContext.IsDirty()
        {
            return IsDirty;
        }

        void IUIContext.Close()
        {
            Close();
        }

        Control IUIContext.MainForm => this;

        RecentFileManager IUIContext.RecentManager => recentFileManager;

        /// <summary>
        /// Delegates to the map control, so the caller gets the map as it stands; includeUnMapped
        /// is passed through unchanged.
        /// </summary>
        DataSchema IUIContext.GetDataSchema(bool includeUnMapped)
        {
            return mapCtrl.GetDataSchema(includeUnMapped);
        }

        DataSchema IUIContext.SourceSchema => dataSourceSource.Schema;

        DataSchema IUIContext.DestSchema => dataSourceDestination.Schema;

        /// <summary>
        /// Detaches the compare data and automation from the results view without closing its
        /// window or disposing the compare.
        /// </summary>
        void IUIContext.ClearCompareResults()
        {
            if (dataCompareResults != null)
            {
                dataCompareResults.DataCompare = null;
                dataCompareResults.Automation = null;
            }
        }

        /// <summary>
        /// The first call creates the results view and its window; later calls reuse them and swap
        /// in the new compare and automation. Closing the window disposes the compare and the view
        /// and clears the field, so the next call builds both again. Statistics and the status tree
        /// are refreshed on every call, and both property grids update after the window is
        /// activated.
        /// </summary>
        void IUIContext.DisplayCompareResults(DataCompare dc, ProjectAutomationBase automation, List<string> errorList, List<string> warningList, List<string> informationList, DataStatistic statistics)
        {
            if(dataCompareResults == null)
            {
                dataCompareResults = new CompareResults(dc, automation) { Dock = DockStyle.Fill };
                dataCompareResults.SyncChanges += dataCompareResults_SyncChanges;
                dataCompareResults.SyncExportResults += dataCompareResults_SyncExportResults;
                dataCompareResults.SyncExportResultsXml += DataCompareResults_SyncExportResultsXml;

                if (dataCompareWindow != null)
                    dataCompareWindow.Dispose();

                dataCompareWindow = new DocumentWindow(dockManager1, "DataCompare", "Compare Results", -1, dataCompareResults);
                dataCompareWindow.Closed += (e, args) =>
                {
                    if (dataCompareResults != null)
                    {
                        dataCompareResults.Automation = null;
                        dataCompareResults.DataCompare?.Dispose();
                        dataCompareResults.DataCompare = null;
                        dataCompareResults.Dispose();
                        dataCompareResults = null;
                    }
                };
            }
            else
            {
                dataCompareResults.DataCompare = dc;
                dataCompareResults.Automation = automation;
            }

            dataCompareResults.Statistics = statistics;
            dataCompareResults.UpdateStatusTree(errorList, warningList, informationList);
             
            dockManager1.DocumentWindows["DataCompare"].Activate();
            dataSourceSource?.UpdatePropertyGrid();
            dataSourceDestination?.UpdatePropertyGrid();
        }

        /// <summary>
        /// Prefers the editor's live code over the stored AutomationSource. Blank or
        /// whitespace-only code yields null, meaning no automation. The log callback passed to the
        /// generator discards its messages.
        /// </summary>
        ProjectAutomationBase IUIContext.GetAutomationInstance()
        {
            var code = automationCtrl == null ? Project.Current.AutomationSource : automationCtrl.GetCode();

            if (string.IsNullOrWhiteSpace(code))
                return null;

            return ProjectAutomationGenerator.AutomationInstance(Project.Current.SourceData, Project.Current.DestData, code, (s) => { });

        }

        void IUIContext.UpdateDataSourceAPropertyGrid()
        {
            dataSourceSource?.UpdatePropertyGrid();
        }

        void IUIContext.UpdateDataSourceBPropertyGrid()
        {
            dataSourceDestination?.UpdatePropertyGrid();
        }

        /// <summary>
        /// Resolves each project assembly name in order. First it tries the name as given, where
        /// relative names resolve against the current directory, which new, save and load move to
        /// the project's folder. Then it looks beside the assembly that holds ProductInfo, then in
        /// the runtime directory. The first name not found in any of these throws and skips the
        /// remaining names. Loaded assemblies go only to the editors that exist at the time.
        /// </summary>
        void IUIContext.UpdateAssemblies()
        {
            try
            {
                foreach (var assemblyName in Project.Current.Assembiles)
                {
                    string assemblyPath;

                    if (File.Exists(assemblyName))
                    {
                        assemblyPath = assemblyName;
                    }
                    else
                    {
                        var runtimeDirectory = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                        var applicationDirectory = Path.GetDirectoryName(typeof(ProductInfo).Assembly.Location);

                        if (File.Exists(Path.Combine(applicationDirectory, assemblyName)))
                            assemblyPath = Path.Combine(applicationDirectory, assemblyName);
                        else if (File.Exists(Path.Combine(runtimeDirectory, assemblyName)))
                            assemblyPath = Path.Combine(runtimeDirectory, assemblyName);
                        else
                            throw new FileNotFoundException(string.Format("Cannot Load Assembly {0}", assemblyName), assemblyName);
                    }

                    var assembly = AssemblyResolver.LoadAssembly(assemblyPath);
                    if (assembly != null)
                    {
                        transformCtrl?.LoadAssemby(assembly);
                        automationCtrl?.LoadAssemby(assembly);
                    }
                }
            }
            catch (FileNotFoundException fnex)
            {
                // Missing and unloadable assemblies are reported in a message box; any other
                // exception propagates to the caller.
                MessageBox.Show(fnex.Message, Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (FileLoadException fEx)
            {
                MessageBox.Show(fEx.Message, Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        IDataSourceSecurityService IUIContext.GetSecurityService()
        {
            return Project.Current.SecurityService;
        }

        ITokenStoreService IUIContext.GetTokenStoreService()
        {
            return Project.Current.TokenStoreService;
        }

        IValueStoreService IUIContext.GetValueStoreService()
        {
            return Project.Current.ValueStoreService;
        }

        List<ProjectProperty> IUIContext.ProjectProperties => Project.Current.Properties;

        /// <summary>
        /// Rebuilds the project's connection registry from ConnectionLibrary. With no library set,
        /// it uses the file system provider, rooted at the project file's folder once the project
        /// has a file name and built with no folder before that. A non-empty value selects the
        /// other registry provider, built from that value.
        /// </summary>
        void IUIContext.RefreshConnectionLibrary()
        {
            if (string.IsNullOrEmpty(Project.Current.ConnectionLibrary))
            {
                //If Filename not set then default to just the current directory.
                if (string.IsNullOrEmpty(Project.Current.FileName))
                {
                    Project.Current.ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider());
                }
                else
                {
                    Project.Current.ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(Project.Current.FileName)));
                }
            }
            else
            {
                Project.Current.ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryOuvviProvider(Project.Current.ConnectionLibrary));
            }
        }

        /// <summary>
        /// Sets DATASYNCREGISTRYPATH at process scope, then rebuilds the registry with the default
        /// file system provider and refreshes the explorer and the library panel. Side A, every
        /// lookup and side B are then re-initialised from the new registry when their readers
        /// implement IDataSourceRegistry.
        /// </summary>
        void IUIContext.ChangeConnectionLibrary(string path)
        {
            //Global Environment
            Environment.SetEnvironmentVariable("DATASYNCREGISTRYPATH", path, EnvironmentVariableTarget.Process);
            //Project Context
            Project.Current.ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider());

            serverExplorer.RefreshView();

            var libPanel = statusBar1.Panels["Status.Library"] as ActiproSoftware.UIStudio.Bar.StatusBarLabelPanel;
            if (libPanel != null)
                libPanel.Text = Project.Current.ConnectionRegistry.RegistryNavigateUrl;

            //Update DataSourceA
            if (Project.Current.SourceData is IDataSourceRegistry)
            {
                // An ArgumentException from one reader is logged and skipped, so the remaining
                // readers are still re-initialised; other exceptions are not caught.
                try
                {
                    ((IDataSourceRegistry)Project.Current.SourceData).InitializeFromRegistry(Project.Current.ConnectionRegistry);
                }
                catch (ArgumentException ex)
                {
                    Trace.TraceError(ex.Message);
                }
            }

            //Update Lookups
            foreach (var l in Project.Current.Lookups)
            {
                if (l.DataSource is IDataSourceRegistry)
                {
                    try
                    {
                        ((IDataSourceRegistry)l.DataSource).InitializeFromRegistry(Project.Current.ConnectionRegistry);
                    }
                    catch (ArgumentException ex)
                    {
                        Trace.TraceError(ex.Message);
                    }
                }
            }

            //Update DataSourceB
            if (Project.Current.DestData is IDataSourceRegistry)
            {
                try
                {
                    ((IDataSourceRegistry) Project.Current.DestData).InitializeFromRegistry(Project.Current.ConnectionRegistry);
                }
                catch (ArgumentException ex)
                {
                    Trace.TraceError(ex.Message);
                }
            }
        }

        /// <summary>
        /// The export and sync events from the results view forward to their named actions in
        /// ActionFactory.
        /// </summary>
        private void dataCompareResults_SyncExportResults(object sender, EventArgs e)
        {
            ActionFactory.GetAction("Sync.ExportResults").ExecuteAppAction(this);
        }

        private void DataCompareResults_SyncExportResultsXml(object sender, EventArgs e)
        {
            ActionFactory.GetAction("Sync.ExportResultsXml").ExecuteAppAction(this);
        }

        private void dataCompareResults_SyncChanges(object sender, EventArgs e)
        {
            ActionFactory.GetAction("Sync.Changes").ExecuteAppAction(this);
        }

        /// <summary>
        /// Both load methods call OpenDataSource with false as the second argument, where the
        /// Connection Library path passes true.
        /// </summary>
        void IUIContext.LoadDataDestination(IDataSourceReader datasource)
        {
            dataSourceDestination.OpenDataSource(datasource, false);
        }

        void IUIContext.LoadDataSource(IDataSourceReader datasource)
        {
            dataSourceSource.OpenDataSource(datasource, false);
        }

        /// <summary>
        /// Loads a given map against both panels' current readers and schemas, with side A's lookup
        /// columns stripped and re-added from its lookups. The resulting map is then pushed to both
        /// panels and their property grids.
        /// </summary>
        void IUIContext.LoadMap(DataSchema schema)
        {
            mapCtrl.LoadMap(dataSourceSource.DataSource, GetSchemaPlusLookups(RemoveSchemaLookupColumns(dataSourceSource.Schema), dataSourceSource.Lookups), dataSourceDestination.DataSource, dataSourceDestination.Schema, schema);
            var schemaMap = mapCtrl.GetDataSchema(true);
            dataSourceSource.SynchroniseMap(schemaMap);
            dataSourceSource.UpdatePropertyGrid();
            dataSourceDestination.SynchroniseMap(schemaMap);
            dataSourceDestination.UpdatePropertyGrid();
        }

        /// <summary>
        /// Resets Project.Current to a blank project built from the arguments. Settings not passed
        /// in get fixed defaults: DuplicateKeyMode.Abort, OverrideSSLCheck false, InProc execution,
        /// empty lookup, column, assembly and property lists, a new value store and a default file
        /// system registry. An empty syncOption means SyncAtoB; any other value is parsed
        /// case-insensitively. Both readers are cleared, old documents close, the panels are
        /// emptied, and a new map and a cleared Output window are created.
        /// </summary>
        void IUIContext.NewProject(string fileName, string name, string version, bool ignoreCase, bool ignoreWhiteSpace, bool ignoreInvalidXmlChars, string syncOption, bool syncFailOnError, bool emptyStringAndNullAreEqual, IDataSourceReader source, IDataSourceReader dest, DataSchema map)
        {
            // After this, relative paths such as the assembly names in UpdateAssemblies resolve
            // against the project's folder.
            if (!string.IsNullOrEmpty(fileName))
                Environment.CurrentDirectory = Path.GetDirectoryName(fileName);

            Project.Current.Source = null;
            Project.Current.ProjectName = name;
            Project.Current.Version = version;
            Project.Current.FileName = fileName;
            Project.Current.IgnoreCase = ignoreCase;
            Project.Current.IgnoreWhiteSpace = ignoreWhiteSpace;
            Project.Current.IgnoreInvalidXmlChars = ignoreInvalidXmlChars;
            Project.Current.SourceTransform = null;

            Project.Current.OverrideSSLCheck = false;

            Project.Current.EmptyStringAndNullAreEqual = emptyStringAndNullAreEqual;
            Project.Current.DuplicateKeyMode = DuplicateKeyMode.Abort;

            Project.Current.Lookups = new List<DataLookup>();
            Project.Current.CalculatedColumns = new List<DataCalculatedColumn>();

            Project.Current.Assembiles = new List<string>();
            Project.Current.Properties = new List<ProjectProperty>();
            Project.Current.AutomationSource = null;
            Project.Current.ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider());
            Project.Current.ConnectionLibrary = null;

            Project.Current.ValueStoreService = new ValueStoreService();
            Project.Current.SecurityService = SecurityServiceFactory.GetService(null);

            // Certificate checking follows OverrideSSLCheck, which was just reset to false.
            CertificateValidation.SetCertificateMode(Project.Current.OverrideSSLCheck);

            if (string.IsNullOrEmpty(syncOption))
            {
                Project.Current.SyncOption = SynchronisationOption.SyncAtoB;
            }
            else
            {
                Project.Current.SyncOption = (SynchronisationOption)Enum.Parse(typeof(SynchronisationOption), syncOption, true);
            }

            Project.Current.SyncFailOnError = syncFailOnError;

            Project.Current.SourceData = null;
            Project.Current.DestData = null;

            Project.Current.ExecutionMode = SynchronisationProjectExecutionMode.InProc;
       
            //Clear Tracked Documents
            if (dockManager1.ActiveDocuments["DataCompare"] != null)
                dockManager1.ActiveDocuments["DataCompare"].Close();
            // Documents tied to the old project are closed by key. Closing the Schema Map runs
            // SchemaMap_Closed, which nulls mapCtrl before CreateSchemaMapWindow builds the new
            // one.
            if (dockManager1.ActiveDocuments["SchemaMap"] != null)
                dockManager1.ActiveDocuments["SchemaMap"].Close();
            if (dockManager1.ActiveDocuments["DataPreviewA"] != null)
                dockManager1.ActiveDocuments["DataPreviewA"].Close();
            if (dockManager1.ActiveDocuments["DataPreviewB"] != null)
                dockManager1.ActiveDocuments["DataPreviewB"].Close();
            // Closing an editor also drops its control, so the next Show call seeds a new editor
            // from the empty project code.
            if (dockManager1.ActiveDocuments["SourceTransform"] != null)
            {
                dockManager1.ActiveDocuments["SourceTransform"].Close();
                transformCtrl = null;
            }
            if (dockManager1.ActiveDocuments["Automation"] != null)
            {
                dockManager1.ActiveDocuments["Automation"].Close();
                automationCtrl = null;
            }

            if((Project.Current.SourceData == null) && (Project.Current.DestData == null))
            {
                if (dockManager1.ActiveDocuments["DataCompare"] != null)
                    dockManager1.ActiveDocuments["DataCompare"].Close();
                dataCompareResults = null;
            }

            // Both panels are emptied, side B first, with no reader, columns, lookups or schema.
            dataSourceDestination.OpenDataSource(null, null, null, null, false);
            dataSourceSource.OpenDataSource(null, null, null, null, false);

            // Update repaints invalidated areas now, so the emptied panels show before the map and
            // Output windows are rebuilt.
            Update(); //- Allow All UI Updates.

            CreateSchemaMapWindow();
            CreateOutputToolWindow(true);

            // The dirty flag is cleared after every step that could have set it.
            IsDirty = false;
            UpdateTitleText();
            ActivateSchemaMapWindow();
            RefreshServerExplorerView();
            ((IUIContext)this).SetApplicationStatus(null);
        }

        /// <summary>
        /// Records the new file name, moves the current directory to its folder and refreshes the
        /// title; this method writes nothing to disk.
        /// </summary>
        void IUIContext.SaveProject(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
                Environment.CurrentDirectory = Path.GetDirectoryName(fileName);

            Project.Current.FileName = fileName;
            UpdateTitleText();
        }

        string IUIContext.GetSourceTransformCode()
        {
            return GetSourceTransformCode();
        }

        /// <summary>
        /// The editor's text wins when the editor exists; otherwise an empty stored source is
        /// returned as null.
        /// </summary>
        string IUIContext.GetAutomationCode()
        {
            return automationCtrl != null ? automationCtrl.GetCode() : string.IsNullOrEmpty(Project.Current.AutomationSource) ? null : Project.Current.AutomationSource;
        }

        /// <summary>
        /// Returns the results view itself, or null when no compare window is open, because its
        /// Closed handler clears the field.
        /// </summary>
        ISyncChanges IUIContext.GetSyncChanges()
        {
            return dataCompareResults;
        }

        /// <summary>
        /// Clears the data in the side's preview window if one is open; the window itself stays
        /// open.
        /// </summary>
        void IUIContext.ClearDataPreview(DataSchemaSide side)
        {
            var previewKey = side == DataSchemaSide.A ? "DataPreviewA" : "DataPreviewB";

            if (dockManager1.ActiveDocuments.Contains(previewKey))
            {
                ((DataPreview)((DocumentWindow)dockManager1.ActiveDocuments[previewKey]).Controls[0]).DataSource = null;
            } 
        }

        /// <summary>
        /// Reuses the side's preview window when one is open, replacing its data and reformatting
        /// the grid. Otherwise it creates a window keyed DataPreviewA or DataPreviewB whose close
        /// handler drops the data. NewProject and ProjectLoadStart close these windows by the same
        /// keys.
        /// </summary>
        void IUIContext.DisplayDataPreview(DataTableStore dt, DataSchemaSide side)
        {
             DocumentWindow docWindow = null;
             var previewKey = side == DataSchemaSide.A ? "DataPreviewA" : "DataPreviewB";

             if (dockManager1.ActiveDocuments.Contains(previewKey))
             {
                 docWindow = (DocumentWindow)dockManager1.ActiveDocuments[previewKey];
                 ((DataPreview)docWindow.Controls[0]).DataSource = dt;
                 ((DataPreview)docWindow.Controls[0]).FormatGrid();
             }
             else
             {
                 var previewCtrl = new DataPreview { DataSource = dt };
                 previewCtrl.FormatGrid();

                 if(side == DataSchemaSide.A)
                 {
                     docWindow = new DocumentWindow(dockManager1, previewKey, "Data Preview (A)", -1, previewCtrl);
                     docWindow.Closed += (e, args) => previewCtrl.DataSource = null;
                 }
                 else
                 {
                     docWindow = new DocumentWindow(dockManager1, previewKey, "Data Preview (B)", -1, previewCtrl);
                     docWindow.Closed += (e, args) => previewCtrl.DataSource = null;
                 }
             }

            docWindow.Activate();
        }

        /// <summary>
        /// Each call opens a new floatable SQL Query Tool document; earlier ones stay open.
        /// </summary>
        void IUIContext.DisplaySqlQueryTool(AdoDbProviderFactory providerFactory, string connectionString, string startQuoteChar, string endQuoteChar, string parameterMarker)
        {
            var queryCtrl = new QueryWindow(providerFactory, connectionString, startQuoteChar, endQuoteChar, parameterMarker);

            var sqlWindow = new DocumentWindow(dockManager1, "SqlQueryTool", "SQL Query Tool", -1, queryCtrl) { CanFloat = ActiproSoftware.ComponentModel.DefaultableBoolean.True };
            sqlWindow.Activate();
        }

        /// <summary>
        /// Offers the registry's connections in a dialog. On OK it opens a floatable table window
        /// for the chosen connection, database type, schema and table, titled by combining the
        /// schema and table names.
        /// </summary>
        void IUIContext.DisplaySqlTableTool(DataSchema schema)
        {
            using (var dlg = new FCreateSQLScript(Project.Current.ConnectionRegistry.Items.Values))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    var connectionItem = Project.Current.ConnectionRegistry.Get(dlg.ConnectionName);


                    var name = Utility.CombineString(dlg.SchemaName, dlg.TableName);

                    var queryCtrl = new SqlTableWindow(Project.Current.SecurityService, schema, connectionItem, dlg.DatabaseType, dlg.SchemaName, dlg.TableName);

                    var sqlWindow = new DocumentWindow(dockManager1, "SqlTableWindow", name, -1, queryCtrl) { CanFloat = ActiproSoftware.ComponentModel.DefaultableBoolean.True };
                    sqlWindow.Activate();
                }
            }
        }

        void IUIContext.UpdateStartScreen()
        {
            UpdateStartScreen();
        }

        void IUIContext.ShowDynamicColumnsWindow()
        {
            CreateTransformWindow(true);
        }

        void IUIContext.ShowProjectAutomationWindow()
        {
            CreateAutomationWindow(true);
        }

        /// <summary>
        /// With force true, an existing Connection Library window is redocked and activated; with
        /// false it is only re-titled. A missing window is created in either case.
        /// </summary>
        void IUIContext.ShowConnectionLibraryWindow(bool force)
        {
            CreateServerExplorerToolWindow(force);
        }

        /// <summary>
        /// Returns the toolbar combo's text, "Normal" or "Incremental" as set by
        /// SetApplicationStatus, or null when the command is absent.
        /// </summary>
        string IUIContext.GetSyncMode()
        {
            var cmdSyncMode = barManager1.Commands["File.SyncMode"] as ActiproSoftware.UIStudio.Bar.BarComboBoxCommand;
            return cmdSyncMode?.ControlValue as string;
        }

        void IUIContext.SetApplicationStatus(string status)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(((IUIContext)this).SetApplicationStatus), status);
                return;
            }

            var panelStatus = statusBar1.Panels["Status.Text"] as ActiproSoftware.UIStudio.Bar.StatusBarLabelPanel;
            if (panelStatus != null)
                panelStatus.Text = string.IsNullOrEmpty(status) ? "Ready" : status;

            var modePanel = statusBar1.Panels["Status.SyncMode"] as ActiproSoftware.UIStudio.Bar.StatusBarLabelPanel;
            if (modePanel != null)
                modePanel.Text = Project.Current.SyncOption.ToString();

            var libPanel = statusBar1.Panels["Status.Library"] as ActiproSoftware.UIStudio.Bar.StatusBarLabelPanel;
            if (libPanel != null)
                libPanel.Text = Project.Current.ConnectionRegistry.RegistryNavigateUrl;

            var senPanel = statusBar1.Panels["Status.TextSensitivity"] as ActiproSoftware.UIStudio.Bar.StatusBarLabelPanel;
            if (senPanel != null)
            {
                senPanel.Text = Project.Current.IgnoreCase ? "I" : "S";
                senPanel.ToolTipText = Project.Current.IgnoreCase ? "Text Compare Case Insensitive" : "Text Compare Case Sensitive";
            }

            var cmdSyncMode = barManager1.Commands["File.SyncMode"] as ActiproSoftware.UIStudio.Bar.BarComboBoxCommand;
            if (cmdSyncMode != null)
            {
                if (Project.Current.SyncOption == SynchronisationOption.SyncAtoBIncremental ||
                    Project.Current.SyncOption == SynchronisationOption.SyncBtoAIncremental)
                {
                    cmdSyncMode.ControlValue = "Incremental";
                }
                else
                {
                    cmdSyncMode.ControlValue = "Normal";
                }
            }
        }

        /// <summary>
        /// Re-runs the license-dependent steps: the command removal, the title (which carries the
        /// license title) and the start page message.
        /// </summary>
        void IUIContext.LicenseRefresh()
        {
            InitializeLicense();
            UpdateTitleText();
            UpdateStartScreen();
        }

        /// <summary>
        /// Asks the start page control, found by name inside the StartPage document, to rebuild its
        /// message.
        /// </summary>
        private void UpdateStartScreen()
        {
            var ctrl = (StartPage)dockManager1.DocumentWindows["StartPage"].Controls["StartPage"];
            ctrl?.SetupMessage();
        }

        /// <summary>
        /// For a file named Sales.xml, a project with a Source set gets the title 'Sales (source) -
        /// app name'. With only a file name it gets 'Sales - app name', and with neither it gets
        /// just the application name.
        /// </summary>
        private void UpdateTitleText()
        {
            if (!string.IsNullOrEmpty(Project.Current.Source))
            {
                Text = $"{Path.GetFileNameWithoutExtension(Project.Current.FileName)} ({Project.Current.Source}) - {GetApplicationName()}";
            }
            else if (!string.IsNullOrEmpty(Project.Current.FileName))
            {
                Text = $"{Path.GetFileNameWithoutExtension(Project.Current.FileName)} - {GetApplicationName()}";
            }
            else
            {
                Text = GetApplicationName();
            }
        }

        /// <summary>
        /// Builds the application name from the license title with a bitness suffix. A 64-bit
        /// process gets (64-Bit), a 32-bit process on a 64-bit OS gets (32-Bit), and a 32-bit OS
        /// gets no suffix.
        /// </summary>
        private string GetApplicationName()
        {
            if (Environment.Is64BitProcess)
                return $"{MyLicenseProvider.GetLicense().Title} (64-Bit)";
            
            return Environment.Is64BitOperatingSystem ? $"{MyLicenseProvider.GetLicense().Title} (32-Bit)" : MyLicenseProvider.GetLicense().Title;
        }

        /// <summary>
        /// Runs the File.Close action, which decides whether closing may continue. Only on Success
        /// are the window state, size, location and dock layout saved. Size and location are saved
        /// only in the Normal state, so closing while maximised or minimised keeps the last
        /// restored bounds. Save errors are ignored and never block closing; any other result
        /// cancels the close.
        /// </summary>
        private void FMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            var result = ActionFactory.GetAction("File.Close").ExecuteAppAction(this);
            if (result == UIActionResult.Success)
            {
                try
                {
                    //Save the Form Size
                    Global.Instance.ApplicationSettings.FormWindowState = WindowState;

                    if (WindowState == FormWindowState.Normal)
                    {
                        Global.Instance.ApplicationSettings.Size = Size;
                        Global.Instance.ApplicationSettings.Location = Location;
                    }

                    Global.Instance.ApplicationSettings.Save();

                    dockManager1.SaveToolWindowLayoutToFile(Global.Instance.ToolWindowLayoutFileName);
                }
                catch (SystemException)
                {
                    
                }


            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Shows the sign-in form for a project source. The form is created once and reused. The
        /// browser navigates to source up to and including the slash that begins '/datasync',
        /// matched case-insensitively; for 'ab/DataSync/p' that is 'ab/'. When the marker is
        /// missing or at position 0, no dialog is shown.
        /// </summary>
        void IProjectLoading.DoOuvviSignIn(ProjectLoader loader, string source, Control callback)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<ProjectLoader, string, Control>(((IProjectLoading)this).DoOuvviSignIn), loader, source, callback);
                return;
            }

            _fOuvviSignin = _fOuvviSignin ?? new FOuvviSignIn();

            var index = source.IndexOf("/datasync", 0, StringComparison.OrdinalIgnoreCase);
            if (index > 0)
            {
                _fOuvviSignin.Browser.Navigate(source.Substring(0, index + 1));
                _fOuvviSignin.ShowDialog(callback);
            }

        }

        /// <summary>
        /// First call of a project load. It sets IsProjectLoading and a wait cursor, copies the
        /// loader's file, source, instance ID, transform, lookups, columns, assemblies, registry
        /// and security service into Project.Current, and clears both readers. It then closes the
        /// old documents, empties both panels and rebuilds the map and Output. Later callbacks
        /// compare their loader's InstanceID against the one stored here, and the listed commands
        /// stay disabled until ProjectLoadComplete.
        /// </summary>
        void IProjectLoading.ProjectLoadStart(ProjectLoader loader)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<ProjectLoader>(((IProjectLoading)this).ProjectLoadStart), loader);
                return;
            }

            Cursor = Cursors.WaitCursor;
            IsProjectLoading = true;

            if (!string.IsNullOrEmpty(loader.FileName))
                Environment.CurrentDirectory = Path.GetDirectoryName(loader.FileName);

            ((IUIContext)this).SetApplicationStatus("Project Loading");

            Project.Current.FileName = loader.FileName;
            Project.Current.Source = loader.Source;
            Project.Current.SourceData = null;
            Project.Current.DestData = null;
            Project.Current.InstanceID = loader.InstanceID;
            Project.Current.SourceTransform = loader.SourceTransform;
            Project.Current.Lookups = loader.Lookups;
            Project.Current.CalculatedColumns = loader.CalculatedColumns;
            Project.Current.Assembiles = loader.Assembiles;
            Project.Current.ConnectionRegistry = loader.ConnectionRegistry;
            Project.Current.SecurityService = loader.SecurityService;

            //Clear Tracked Documents
            if (dockManager1.ActiveDocuments["DataCompare"] != null)
                dockManager1.ActiveDocuments["DataCompare"].Close();
            if (dockManager1.ActiveDocuments["SchemaMap"] != null)
                dockManager1.ActiveDocuments["SchemaMap"].Close();
            if (dockManager1.ActiveDocuments["DataPreviewA"] != null)
                dockManager1.ActiveDocuments["DataPreviewA"].Close();
            if (dockManager1.ActiveDocuments["DataPreviewB"] != null)
                dockManager1.ActiveDocuments["DataPreviewB"].Close();
            if (dockManager1.ActiveDocuments["SourceTransform"] != null)
            {
                dockManager1.ActiveDocuments["SourceTransform"].Close();
                transformCtrl = null;
            }
            if (dockManager1.ActiveDocuments["Automation"] != null)
            {
                dockManager1.ActiveDocuments["Automation"].Close();
                automationCtrl = null;
            }

            // Side A is emptied with the loader's calculated columns and lookups already attached;
            // side B gets none.
            dataSourceSource.OpenDataSource(null, Project.Current.CalculatedColumns, Project.Current.Lookups, null, false);
            dataSourceDestination.OpenDataSource(null, null, null, null, false);

            CreateSchemaMapWindow();
            CreateOutputToolWindow(true);

            UpdateTitleText();
            UpdateProjectLoadingCommands(false);

            Trace.TraceInformation("========== Opening Project: {0} ========== ", loader.FileName);
        }

        /// <summary>
        /// Puts side A into its loading display. Like each later load callback, it returns early
        /// when Project.Current.InstanceID no longer matches the loader, so a superseded load
        /// cannot touch the UI.
        /// </summary>
        void IProjectLoading.ProjectDatasourceALoading(ProjectLoader loader)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<ProjectLoader>(((IProjectLoading)this).ProjectDatasourceALoading), loader);
                return;
            }

            if (Project.Current.InstanceID != loader.InstanceID)
                return;

            dataSourceSource.Loading();
            ((IUIContext) this).SetApplicationStatus("Loading Data sources");
        }

        /// <summary>
        /// Side B counterpart of ProjectDatasourceALoading, with the same instance check.
        /// </summary>
        void IProjectLoading.ProjectDatasourceBLoading(ProjectLoader loader)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<ProjectLoader>(((IProjectLoading)this).ProjectDatasourceBLoading), loader);
                return;
            }

            if (Project.Current.InstanceID != loader.InstanceID)
                return;

            dataSourceDestination.Loading();
            ((IUIContext) this).SetApplicationStatus("Loading Data sources");
        }

        /// <summary>
        /// Called when side A finishes loading. An error from the loader, or an exception from
        /// OpenDataSource, goes to HandleDataSourceLoadError. On success the reader becomes
        /// SourceData and the loader's SourceB is stored as DestData at the same time. The panel
        /// then opens with the loader's columns, lookups and default schema. The Schema Map is
        /// brought forward after success or a caught exception, but not when the loader passed an
        /// error.
        /// </summary>
        void IProjectLoading.ProjectDatasourceALoaded(ProjectLoader loader, IDataSourceReader reader, DataSchema defaultSchema, Exception e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<ProjectLoader, IDataSourceReader, DataSchema, Exception>(((IProjectLoading)this).ProjectDatasourceALoaded), loader, reader, defaultSchema, e);
                return;
            }

            if (Project.Current.InstanceID != loader.InstanceID)
                return;

            if (e != null)
            {
                HandleDataSourceLoadError(reader, DataSchemaSide.A, dataSourceSource, e);
                return;
            }

            try
            {
                Project.Current.SourceData = reader;
                Project.Current.DestData = loader.SourceB;

                Project.Current.SourceTransform = loader.SourceTransform;
                dataSourceSource.OpenDataSource(reader, loader.CalculatedColumns, loader.Lookups, defaultSchema, true);
                ((IUIContext) this).SetApplicationStatus("Data source (A) Loaded");
            }
            catch (Exception ex)
            {
                HandleDataSourceLoadError(reader, DataSchemaSide.A, dataSourceSource, ex);
            }

            ActivateSchemaMapWindow();
        }

        /// <summary>
        /// Side B finished: handled as for side A, except that only DestData is set and the panel
        /// opens with no calculated columns or lookups.
        /// </summary>
        void IProjectLoading.ProjectDatasourceBLoaded(ProjectLoader loader, IDataSourceReader reader, DataSchema defaultSchema, Exception e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<ProjectLoader, IDataSourceReader, DataSchema, Exception>(((IProjectLoading)this).ProjectDatasourceBLoaded), loader, reader, defaultSchema, e);
                return;
            }

            if (Project.Current.InstanceID != loader.InstanceID)
                return;

            if (e != null)
            {
                HandleDataSourceLoadError(reader, DataSchemaSide.B, dataSourceDestination, e);
                return;
            }

            try
            {
                Project.Current.DestData = reader;
                dataSourceDestination.OpenDataSource(reader, null, null, defaultSchema, true);
                ((IUIContext)this).SetApplicationStatus("Data source (B) Loaded");
            }
            catch (Exception ex)
            {
                HandleDataSourceLoadError(reader, DataSchemaSide.B, dataSourceDestination, ex);
            }

            ActivateSchemaMapWindow();
        }

        /// <summary>
        /// Builds the map from the loader's readers and saved schema. It reads both panels' current
        /// Schema, so the panels should already hold their loaded schemas. Side A's lookup columns
        /// are stripped and rebuilt from the loader's lookups.
        /// </summary>
        void IProjectLoading.ProjectLoadMap(ProjectLoader loader)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<ProjectLoader>(((IProjectLoading)this).ProjectLoadMap), loader);
                return;
            }

            if (Project.Current.InstanceID != loader.InstanceID)
                return;

            ((IUIContext)this).SetApplicationStatus("Loading Schema Map");
            mapCtrl.LoadMap(loader.SourceA, GetSchemaPlusLookups(RemoveSchemaLookupColumns(dataSourceSource.Schema), loader.Lookups), loader.SourceB, dataSourceDestination.Schema, loader.Schema);
        }

        /// <summary>
        /// Last call of a load. It copies the remaining loader settings into Project.Current; empty
        /// sync option and execution mode default to SyncAtoB and InProc, and other values are
        /// parsed case-insensitively. It opens the Dynamic Columns and Automation editors without
        /// focus when they have code, clears the dirty flag, resynchronises both panels and
        /// re-enables the commands. The finally block restores the cursor and status even if a step
        /// throws.
        /// </summary>
        void IProjectLoading.ProjectLoadComplete(ProjectLoader loader)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<ProjectLoader>(((IProjectLoading)this).ProjectLoadComplete), loader);
                return;
            }

            if (Project.Current.InstanceID != loader.InstanceID)
                return;

            try
            {
                // Cleared first, so any DataSourceLoaded raised by the steps below takes the
                // normal, non-loading path.
                IsProjectLoading = false;

                Project.Current.Source = loader.Source;
                Project.Current.ProjectName = loader.ProjectName;
                Project.Current.Version = loader.ProjectVersion;
                Project.Current.FileName = loader.FileName;
                Project.Current.IgnoreCase = loader.ProjectIgnoreCase;
                Project.Current.IgnoreWhiteSpace = loader.ProjectIgnoreWhiteSpace;
                Project.Current.IgnoreInvalidXmlChars = loader.ProjectIgnoreInvalidXmlChars;
                Project.Current.SyncFailOnError = loader.ProjectSyncFailOnError;
                Project.Current.EmptyStringAndNullAreEqual = loader.ProjectEmptyStringAndNullAreEqual;
                Project.Current.DuplicateKeyMode = loader.ProjectDuplicateKeyMode;
                Project.Current.SourceTransform = loader.SourceTransform;
                Project.Current.Lookups = loader.Lookups;
                Project.Current.CalculatedColumns = loader.CalculatedColumns;
                Project.Current.Properties = loader.Properties;
                Project.Current.Assembiles = loader.Assembiles;
                Project.Current.AutomationSource = loader.AutomationSource;
                Project.Current.ConnectionRegistry = loader.ConnectionRegistry;
                Project.Current.ConnectionLibrary = loader.ConnectionLibrary;
                Project.Current.License = loader.License;
                Project.Current.ValueStoreService = loader.ValueStoreService;
                Project.Current.SecurityService = loader.SecurityService;
                Project.Current.ChangeSetMode = loader.ProjectChangeSetMode;
                Project.Current.SyncOption = string.IsNullOrEmpty(loader.ProjectSyncOption) ? SynchronisationOption.SyncAtoB : (SynchronisationOption)Enum.Parse(typeof(SynchronisationOption), loader.ProjectSyncOption, true);
                Project.Current.ExecutionMode = string.IsNullOrEmpty(loader.ProjectExecutionMode) ? SynchronisationProjectExecutionMode.InProc : (SynchronisationProjectExecutionMode)Enum.Parse(typeof(SynchronisationProjectExecutionMode), loader.ProjectExecutionMode, true);

                // With neither reader loaded, the earlier compare results are closed and dropped.
                if ((Project.Current.SourceData == null) && (Project.Current.DestData == null))
                {
                    if (dockManager1.ActiveDocuments["DataCompare"] != null)
                        dockManager1.ActiveDocuments["DataCompare"].Close();
                    dataCompareResults = null;
                }

                if (!string.IsNullOrEmpty(loader.SourceTransform))
                {
                    CreateTransformWindow(false);
                }

                if (!string.IsNullOrEmpty(Project.Current.AutomationSource))
                {
                    CreateAutomationWindow(false);
                }

                IsDirty = false;
                UpdateTitleText();
                ActivateSchemaMapWindow();
                dataSourceSource.SynchroniseMap(mapCtrl.GetDataSchema(true));
                dataSourceDestination.SynchroniseMap(mapCtrl.GetDataSchema(true));
                UpdateProjectLoadingCommands(true);
                RefreshServerExplorerView();
            }
            finally
            {
                Cursor = Cursors.Default;
                ((IUIContext) this).SetApplicationStatus(null);
                Trace.TraceInformation("========== Ready ==========");
            }
        }

        /// <summary>
        /// Logs a load error and shows it on the panel. For a WebException with a readable response
        /// body, the message and the body are logged separately and shown together, separated by a
        /// blank line. With a response but no readable stream, only the message is used. Any other
        /// exception logs the full text from ExceptionHelper but shows only its Message.
        /// </summary>
        private void HandleDataSourceLoadError(IDataSourceReader reader, DataSchemaSide side, SelectDataSource source, Exception e)
        {
            if (e is WebException && ((WebException)e).Response != null)
            {
                var stream = ((WebException)e).Response.GetResponseStream();

                if (stream != null && stream.CanRead)
                {
                    using (var streamReader = new StreamReader(stream))
                    {
                        var serverError = streamReader.ReadToEnd();
                        Trace.TraceError("Data source ({0}) : {1}", (side.Equals(DataSchemaSide.A) ? "A" : "B"), e.Message);
                        if (!string.IsNullOrEmpty(serverError))
                        {
                            Trace.TraceError("Data source ({0}) : {1}", (side.Equals(DataSchemaSide.A) ? "A" : "B"), serverError);
                        }
                        source.SetErrorDisplay(reader, string.Format("{0}\r\n\r\n{1}", e.Message, serverError));
                    }
                }
                else
                {
                    Trace.TraceError(e.Message);
                    source.SetErrorDisplay(reader, e.Message);
                }
            }
            else
            {
                Trace.TraceError("Data source ({0}) : {1}", (side.Equals(DataSchemaSide.A) ? "A" : "B"), ExceptionHelper.GetExceptionMessage(e));
                source.SetErrorDisplay(reader, e.Message);
            }
        }

        /// <summary>
        /// Enables or disables the commands that need a fully loaded project: save, save as, sync
        /// mode, both compares, the Dynamic Columns and Automation views, swap sides and open in
        /// run tool.
        /// </summary>
        private void UpdateProjectLoadingCommands(bool enable)
        {
            foreach (var cmd in new[] { "File.Save", "File.SaveAs", "File.SyncMode", "Data.CompareBA", "Data.CompareAB", "View.DynamicColumnsWindow", "View.DynamicColumns", "View.ProjectAutomationWindow", "View.ProjectAutomation", "Tools.SwapSides", "Tools.OpeninRunTool" })
                barManager1.Commands[cmd].Enabled = enable;
        }

        /// <summary>
        /// Brings the Schema Map forward only when the Start Page is the selected document, so
        /// loading never pulls focus away from a preview or results window the user is viewing.
        /// </summary>
        private void ActivateSchemaMapWindow()
        {
            if (dockManager1.ActiveDocuments["StartPage"] != null && dockManager1.SelectedDocument == dockManager1.ActiveDocuments["StartPage"])
                if (dockManager1.ActiveDocuments["SchemaMap"] != null) 
                    dockManager1.ActiveDocuments["SchemaMap"].Activate();
        }

        /// <summary>
        /// Returns the editor text first, then the stored SourceTransform, with empty stored code
        /// returned as null. Both panels receive it as a delegate, and IUIContext exposes it.
        /// </summary>
        private string GetSourceTransformCode()
        {
            if (transformCtrl != null)
                return transformCtrl.GetCode();

            if (!string.IsNullOrEmpty(Project.Current.SourceTransform))
                return Project.Current.SourceTransform;

            return null;
        }

        /// <summary>
        /// Output callback handed to both panels. It may run off the UI thread and waits for the
        /// append to finish. Lines are dropped when no Dynamic Columns editor exists.
        /// </summary>
        private void AppendTransformLine(string line)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(AppendTransformLine), line);
                return;
            }

            if (transformCtrl != null)
                transformCtrl.AppendOutput(line + Environment.NewLine);
        }

        /// <summary>
        /// Runs when the Dynamic Columns editor raises UpdateDataSource, and marks the project
        /// dirty. Side A is refreshed from its reader. The map is then pointed at that reader and
        /// its schema, with lookup columns stripped and re-added from the project's lookups, and
        /// side A is resynchronised with the result.
        /// </summary>
        private void transformCtrl_UpdateDataSource(object sender, EventArgs e)
        {
            //Update the data in Current Session Only
            IsDirty = true;

            if (dataSourceSource != null)
            {
                dataSourceSource.RefreshDataSource();
            }

            if (mapCtrl != null && dataSourceSource != null)
            {
                mapCtrl.UpdateMapDatasource(dataSourceSource.DataSource, GetSchemaPlusLookups(RemoveSchemaLookupColumns(dataSourceSource.Schema), Project.Current.Lookups));
                var schema = mapCtrl.GetDataSchema(true);
                dataSourceSource.SynchroniseMap(schema);
            }
        }

        /// <summary>
        /// Previews side A through the map, the same way the map's Preview Source request does.
        /// </summary>
        private void transformCtrl_PreviewData(object sender, EventArgs e)
        {
            mapCtrl_PreviewSource(sender, e);
        }

        /// <summary>
        /// Removes every lookup column from schema.Map in place and returns the same instance.
        /// After each removal the scan restarts from index 0. For Map [Id, L1, Name, L2], the first
        /// pass removes L1, the second removes L2, and the third finds none and ends. A null schema
        /// is returned as null.
        /// </summary>
        private DataSchema RemoveSchemaLookupColumns(DataSchema schema)
        {
            if (schema != null)
            {
                bool removed;
                do
                {
                    removed = false;

                    for (var i = 0; i < schema.Map.Count; i++)
                    {
                        if (schema.Map[i].Lookup)
                        {
                            schema.Map.RemoveAt(i);
                            removed = true;
                            break;
                        }
                    }
                } while (removed);
            }

            return schema;
        }

        /// <summary>
        /// Inserts each lookup's columns right after the non-lookup column whose ColumnNameA equals
        /// the lookup's FromColumn, skipping the lookup column named FromColumn itself. For Map
        /// [Id, CustId, Name] and a lookup from CustId with columns CustId, CustName and CustCity,
        /// the result is [Id, CustId, CustName, CustCity, Name]. The map changes in place, and a
        /// null schema or null lookups leave it untouched.
        /// </summary>
        private DataSchema GetSchemaPlusLookups(DataSchema schema, ICollection<DataLookup> lookups)
        {
            if (lookups != null && schema != null)
            {
                foreach (var l in lookups)
                {
                    for (var i = 0; i < schema.Map.Count; i++)
                    {
                        //Just Insert Each Column For Every Lookup Column where the ReferenceColumn = Current Map Record
                        var ii = 0;
                        // ii counts the columns already inserted after position i, so they keep
                        // the lookup's column order; it restarts at 0 for every map row.
                        if (l.FromColumn == schema.Map[i].ColumnNameA && schema.Map[i].Lookup == false)
                        {
                            foreach (var lookupColumn in l.Columns)
                            {
                                if (lookupColumn.LookupColumnName != l.FromColumn)
                                    schema.Map.Insert(1 + i + ii++, lookupColumn.ToDataSchemaItem());
                            }
                        }
                    }
                }
            }
            return schema;
        }

        /// <summary>
        /// Opens the table tool with the sender's current map when the map raises its SQL tool
        /// request.
        /// </summary>
        private void mapCtrl_SqlTool(object sender, EventArgs e)
        {
            var control = sender as MapDataSource;
            if (control != null)
                ((IUIContext)this).DisplaySqlTableTool(control.GetDataSchema(true));
        }

        /// <summary>
        /// Disposes the designer components, then every control and window this form created at run
        /// time, setting each field to null, and finally the recent file manager.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (mapCtrl != null)
                {
                    mapCtrl.Dispose();
                    mapCtrl = null;
                }
                if (startPageCtrl != null)
                {
                    startPageCtrl.Dispose();
                    startPageCtrl = null;
                }
                if (transformCtrl != null)
                {
                    transformCtrl.Dispose();
                    transformCtrl = null;
                }
                if (automationCtrl != null)
                {
                    automationCtrl.Dispose();
                    automationCtrl = null;
                }
                if (dataSourceSource != null)
                {
                    dataSourceSource.Dispose();
                    dataSourceSource = null;
                }
                if (dataSourceDestination != null)
                {
                    dataSourceDestination.Dispose();
                    dataSourceDestination = null;
                }
                if (dataCompareResults != null)
                {
                    dataCompareResults.Dispose();
                    dataCompareResults = null;
                }
                if (dataSourceWindow != null)
                {
                    dataSourceWindow.Dispose();
                    dataSourceWindow = null;
                }
                if (dataDestWindow != null)
                {
                    dataDestWindow.Dispose();
                    dataDestWindow = null;
                }
                if (schemaMapWindow != null)
                {
                    schemaMapWindow.Dispose();
                    schemaMapWindow = null;
                }
                if (sourceTransformWindow != null)
                {
                    sourceTransformWindow.Dispose();
                    sourceTransformWindow = null;
                }
                if (automationWindow != null)
                {
                    automationWindow.Dispose();
                    automationWindow = null;
                }
                if (startPageWindow != null)
                {
                    startPageWindow.Dispose();
                    startPageWindow = null;
                }
                if (dataCompareWindow != null)
                {
                    dataCompareWindow.Dispose();
                    dataCompareWindow = null;
                }
                if (recentFileManager != null)
                {
                    recentFileManager.Dispose();
                    recentFileManager = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every command, the menu bar and toolbar (each filled twice, once as current links
        /// and once as default links), the renderers, the dock areas, the four keyed status panels
        /// that SetApplicationStatus updates, and the auto-hide panels. The File, Data, Tools and
        /// Help menus all hang off newMenuCommand and differ only by text. File.RecentFiles is the
        /// popup that RecentFilesChanged refills. The CommandClick and FormClosing handlers are
        /// wired here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(FMain));

            var fileNewCommand = new UIBar.BarButtonCommand("File", "New", "New Project", -1);
            var fileOpenCommand = new UIBar.BarButtonCommand("File", "Open", "&Open...", -1);
            var fileSaveCommand = new UIBar.BarButtonCommand("File", "Save", "&Save", -1);
            var fileSaveAsCommand = new UIBar.BarButtonCommand("File", "SaveAs", "Save &As...", -1);
            var fileExitCommand = new UIBar.BarButtonCommand("File", "Exit", "E&xit", -1);
            var toolsCustomizeCommand = new UIBar.BarButtonCommand("Tools", "Customize", "&Customize...", -1);
            var windowListCommand = new UIBar.BarExpanderButtonCommand("Window", "WindowList", "Window List", -1);
            var helpContentsCommand = new UIBar.BarButtonCommand("Help", "Contents", "View Help", -1);
            var helpIndexCommand = new UIBar.BarButtonCommand("Help", "Index", "&Index...", -1);
            var helpSearchCommand = new UIBar.BarButtonCommand("Help", "Search", "&Search...", -1);
            var helpAboutCommand = new UIBar.BarButtonCommand("Help", "About", "&About...", -1);
            var newMenuCommand = new UIBar.BarPopupButtonCommand("New Menu", "New Menu", "New Menu", -1);
            var dataCompareABCommand = new UIBar.BarButtonCommand("Data", "CompareAB", "Compare A->B", -1);
            var helpActivateLicenseCommand = new UIBar.BarButtonCommand("Help", "ActivateLicense", "Register License", -1);
            var toolsCreateSharePointListCommand = new UIBar.BarButtonCommand("Tools", "CreateSharePointList", "Create SharePoint List", -1);
            var toolsCreateSQLTableCommand = new UIBar.BarButtonCommand("Tools", "CreateSQLTable", "Create Sql Table", -1);
            var dataCompareBACommand = new UIBar.BarButtonCommand("Data", "CompareBA", "Compare B->A", -1);
            var toolsCreateScheduledTaskCommand = new UIBar.BarButtonCommand("Tools", "CreateScheduledTask", "Create Scheduled Task", -1);
            var filePropertiesCommand = new UIBar.BarButtonCommand("File", "Properties", "Properties", -1);
            var toolsCreateSharePointColumnCommand = new UIBar.BarButtonCommand("Tools", "CreateSharePointColumn", "Create SharePoint Column", -1);
            var fileRecentFilesCommand = new UIBar.BarPopupButtonCommand("File", "RecentFiles", "Recent Files", -1);
            var toolsCreateXmlDataSetCommand = new UIBar.BarButtonCommand("Tools", "CreateXmlDataSet", "Create Xml DataSet", -1);
            var toolsCreateSqlCeDatabaseCommand = new UIBar.BarButtonCommand("Tools", "CreateSqlCeDatabase", "Create Sql Ce Database Table", -1);
            var toolsCreateNullDatasourceCommand = new UIBar.BarButtonCommand("Tools", "CreateNullDatasource", "Create Null/Empty Datasource", -1);
            var toolsCreateMappingRuleCommand = new UIBar.BarButtonCommand("Tools", "CreateMappingRule", "Create Mapping Rule", -1);
            var toolsMappingCommand = new UIBar.BarPopupButtonCommand("Tools", "Mapping", "Mapping", -1);
            var toolsOpeninRunToolCommand = new UIBar.BarButtonCommand("Tools", "OpeninRunTool", "Open in Run Tool", -1);
            var toolsSwapSidesCommand = new UIBar.BarButtonCommand("Tools", "SwapSides", "Swap Sides", -1);
            var toolsCreateExcelSheetCommand = new UIBar.BarButtonCommand("Tools", "CreateExcelSheet", "Create Excel Sheet", -1);
            var viewMenuCommand = new UIBar.BarPopupButtonCommand("View", "View", "View", -1);
            var viewDynamicColumnsWindowCommand = new UIBar.BarButtonCommand("View", "DynamicColumnsWindow", "Dynamic Columns Window", -1);
            var viewProjectAutomationWindowCommand = new UIBar.BarButtonCommand("View", "ProjectAutomationWindow", "Project Automation Window", -1);
            var toolsCreateCSVFileCommand = new UIBar.BarButtonCommand("Tools", "CreateCSVFile", "Create CSV File", -1);
            var viewConnectionLibraryCommand = new UIBar.BarButtonCommand("View", "ConnectionLibrary", "Connection Library", -1);
            var toolsOpenConnectionLibraryFolderCommand = new UIBar.BarButtonCommand("Tools", "OpenConnectionLibraryFolder", "Open Connection Library Folder", -1);
            var toolsCreateAccessTableCommand = new UIBar.BarButtonCommand("Tools", "CreateAccessTable", "Create Access Table", -1);
            var toolsCreateDataProviderVSProjectCommand = new UIBar.BarButtonCommand("Tools", "CreateDataProviderVSProject", "Create Data Provider VS Project", -1);
            var toolsUseProjectwithAnalysisGroupingCommand = new UIBar.BarButtonCommand("Tools", "UseProjectwithAnalysisGrouping", "Use Project with Analysis Grouping", -1);
            var toolsCreateAzureTableCommand = new UIBar.BarButtonCommand("Tools", "CreateAzureTable", "Create Azure Table", -1);
            var toolsCreateStaticDatasourceCommand = new UIBar.BarButtonCommand("Tools", "CreateStaticDatasource", "Create Static Datasource", -1);
            var toolsCreateAmazonSimpleDBDomainCommand = new UIBar.BarButtonCommand("Tools", "CreateAmazonSimpleDBDomain", "Create Amazon SimpleDB Domain", -1);
            var fileSyncModeCommand = new UIBar.BarComboBoxCommand("File", "SyncMode", "Sync Mode", -1);
            var viewDynamicColumnsCommand = new UIBar.BarButtonCommand("View", "DynamicColumns", "Dynamic Columns", -1);
            var viewProjectAutomationCommand = new UIBar.BarButtonCommand("View", "ProjectAutomation", "Project Automation", -1);
            var helpSupportCommand = new UIBar.BarButtonCommand("Help", "Support", "Technical Support", -1);
            var helpCheckUpdatesCommand = new UIBar.BarButtonCommand("Help", "CheckUpdates", "Check for Updates", -1);
            var toolsCreateSqliteDatabaseCommand = new UIBar.BarButtonCommand("Tools", "CreateSqliteDatabase", "Create Sqlite Database Table", -1);
            var toolsOpenSchemaCacheFolderCommand = new UIBar.BarButtonCommand("Tools", "OpenSchemaCacheFolder", "Open Schema Cache Folder", -1);
            var toolsApplyMappingRuleCommand = new UIBar.BarButtonCommand("Tools", "ApplyMappingRule", "Apply Mapping Rule", -1);
            var toolsConvertToGroupandAggregateProjectCommand = new UIBar.BarButtonCommand("Tools", "ConvertToGroupandAggregateProject", "Convert To Group and Aggregate Project", -1);
            var toolsEncryptionKeysCommand = new UIBar.BarButtonCommand("Tools", "EncryptionKeys", "Encryption Keys", -1);
            var toolsOuvviDeploymentManagerCommand = new UIBar.BarButtonCommand("Tools", "OuvviDeploymentManager", "Ouvvi Deployment Manager", -1);
            var toolsSQLQueryToolCommand = new UIBar.BarButtonCommand("Tools", "SQLQueryTool", "SQL Query Tool", -1);
            var toolsCreateOpenXmlExcelSheetCommand = new UIBar.BarButtonCommand("Tools", "CreateOpenXmlExcelSheet", "Create Open Xml Excel Sheet", -1);
            var toolsCreateOuvviAppCommand = new UIBar.BarButtonCommand("Tools", "CreateOuvviApp", "Create Ouvvi App", -1);
            var toolsOuvviCommand = new UIBar.BarPopupButtonCommand("Tools", "Ouvvi", "Ouvvi", -1);
            var fileChangeConnectionLibraryCommand = new UIBar.BarButtonCommand("File", "ChangeConnectionLibrary", "Change Connection Library", -1);
            var toolsCreateEmailDatasetCommand = new UIBar.BarButtonCommand("Tools", "CreateEmailDataset", "Create Email Dataset", -1);
            var toolsOpenConnectorFolderCommand = new UIBar.BarButtonCommand("Tools", "OpenConnectorFolder", "Open Connector Folder", -1);
            var fileInstallDataConnectorCommand = new UIBar.BarButtonCommand("File", "InstallDataConnector", "Install Data Connector", -1);

            var mainMenuBar = new UIBar.MenuBar("Main Menu");
            var mainToolBar = new UIBar.DockableToolBar("Main Toolbar");
            var barRenderer = new UIBar.Office2003BarRenderer(ActiproSoftware.Drawing.WindowsColorSchemeType.WindowsDefault);
            var menuImageColumnFill = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            var toolBarLinkSelectedFill = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            var toolBarOptionsButtonFill = new ActiproSoftware.Drawing.MultiColorLinearGradient();
            var dockRenderer = new VisualStudio2005DockRenderer();
            var documentTabStripRenderer = new ActiproSoftware.UIStudio.TabStrip.VisualStudio2005DocumentWindowTabStripRenderer();
            var toolWindowTabStripRenderer = new ActiproSoftware.UIStudio.TabStrip.VisualStudio2005ToolWindowTabStripRenderer();
            var statusBarLabelPanel1 = new UIBar.StatusBarLabelPanel();
            var statusBarLabelPanel2 = new UIBar.StatusBarLabelPanel();
            var statusBarLabelPanel3 = new UIBar.StatusBarLabelPanel();
            var statusBarLabelPanel4 = new UIBar.StatusBarLabelPanel();
            var statusBarRenderer = new UIBar.VisualStudio2005StatusBarRenderer();

            barManager1 = new UIBar.BarManager(components);
            barDockArea1 = new UIBar.BarDockArea();
            barDockArea2 = new UIBar.BarDockArea();
            barDockArea3 = new UIBar.BarDockArea();
            barDockArea4 = new UIBar.BarDockArea();
            dockManager1 = new DockManager(components);
            barDockArea5 = new UIBar.BarDockArea();
            barDockArea6 = new UIBar.BarDockArea();
            barDockArea7 = new UIBar.BarDockArea();
            barDockArea8 = new UIBar.BarDockArea();
            statusBar1 = new UIBar.StatusBar();
            autoHideTabStripPanel1 = new AutoHideTabStripPanel();
            autoHideContainer1 = new AutoHideContainer();
            autoHideTabStripPanel2 = new AutoHideTabStripPanel();
            autoHideContainer2 = new AutoHideContainer();
            autoHideTabStripPanel3 = new AutoHideTabStripPanel();
            autoHideContainer3 = new AutoHideContainer();
            autoHideTabStripPanel4 = new AutoHideTabStripPanel();
            autoHideContainer4 = new AutoHideContainer();
            ((ISupportInitialize)barManager1).BeginInit();
            ((ISupportInitialize)dockManager1).BeginInit();
            SuspendLayout();

            fileNewCommand.Image = (Image)resources.GetObject("fileNewBarButtonCommand.Image");
            fileNewCommand.KeyboardShortcuts.AddRange(new[] { new UIBar.BarKeyboardShortcut(null, Keys.None, Keys.Control | Keys.N) });
            fileOpenCommand.Image = (Image)resources.GetObject("fileOpenBarButtonCommand.Image");
            fileOpenCommand.KeyboardShortcuts.AddRange(new[] { new UIBar.BarKeyboardShortcut(null, Keys.None, Keys.Control | Keys.O) });
            fileSaveCommand.Image = (Image)resources.GetObject("fileSaveBarButtonCommand.Image");
            fileSaveCommand.KeyboardShortcuts.AddRange(new[] { new UIBar.BarKeyboardShortcut(null, Keys.None, Keys.Control | Keys.S) });
            windowListCommand.PopulationStyle = UIBar.BarExpanderButtonCommandPopulationStyle.StandardMdiWindowList;
            helpContentsCommand.KeyboardShortcuts.AddRange(new[] { new UIBar.BarKeyboardShortcut(null, Keys.None, Keys.Control | Keys.Alt | Keys.F1) });
            helpIndexCommand.KeyboardShortcuts.AddRange(new[] { new UIBar.BarKeyboardShortcut(null, Keys.None, Keys.Control | Keys.Alt | Keys.F2) });
            helpSearchCommand.KeyboardShortcuts.AddRange(new[] { new UIBar.BarKeyboardShortcut(null, Keys.None, Keys.Control | Keys.Alt | Keys.F3) });
            dataCompareABCommand.Image = (Image)resources.GetObject("dataCompareABBarButtonCommand.Image");
            dataCompareABCommand.KeyboardShortcuts.AddRange(new[] { new UIBar.BarKeyboardShortcut(null, Keys.None, Keys.F5) });
            dataCompareBACommand.Image = (Image)resources.GetObject("dataCompareBABarButtonCommand.Image");
            toolsMappingCommand.DefaultCommandLinks.AddRange(new UIBar.BarCommandLink[] { new UIBar.BarButtonLink(toolsCreateMappingRuleCommand) });
            toolsOpeninRunToolCommand.Image = (Image)resources.GetObject("toolsOpeninRunToolBarButtonCommand.Image");
            toolsSwapSidesCommand.Image = (Image)resources.GetObject("toolsSwapSidesBarButtonCommand.Image");
            toolsSwapSidesCommand.KeyboardShortcuts.AddRange(new[] { new UIBar.BarKeyboardShortcut(null, Keys.None, Keys.Control | Keys.W) });
            viewConnectionLibraryCommand.KeyboardShortcuts.AddRange(new[] { new UIBar.BarKeyboardShortcut(null, Keys.None, Keys.Control | Keys.L) });
            toolsUseProjectwithAnalysisGroupingCommand.Image = (Image)resources.GetObject("toolsUseProjectwithAnalysisGroupingBarButtonCommand.Image");
            fileSyncModeCommand.Items.Add("Normal");
            fileSyncModeCommand.Items.Add("Incremental");
            fileSyncModeCommand.Style = UIBar.BarComboBoxCommandStyle.DropDownList;
            viewDynamicColumnsCommand.Image = (Image)resources.GetObject("viewDynamicColumnsBarButtonCommand.Image");
            viewProjectAutomationCommand.Image = (Image)resources.GetObject("viewProjectAutomationBarButtonCommand.Image");
            toolsApplyMappingRuleCommand.Image = (Image)resources.GetObject("toolsApplyMappingRuleBarButtonCommand.Image");
            toolsConvertToGroupandAggregateProjectCommand.Image = (Image)resources.GetObject("toolsConvertToGroupandAggregateProjectBarButtonCommand.Image");
            fileChangeConnectionLibraryCommand.Image = (Image)resources.GetObject("fileChangeConnectionLibraryBarButtonCommand.Image");

            barManager1.Commands.AddRange(new UIBar.BarCommand[]
            {
                fileNewCommand, fileOpenCommand, fileSaveCommand, fileSaveAsCommand, fileExitCommand, toolsCustomizeCommand, windowListCommand,
                helpContentsCommand, helpIndexCommand, helpSearchCommand, helpAboutCommand, newMenuCommand, dataCompareABCommand, helpActivateLicenseCommand,
                toolsCreateSharePointListCommand, toolsCreateSQLTableCommand, dataCompareBACommand, toolsCreateScheduledTaskCommand, filePropertiesCommand,
                toolsCreateSharePointColumnCommand, fileRecentFilesCommand, toolsCreateXmlDataSetCommand, toolsCreateSqlCeDatabaseCommand,
                toolsCreateNullDatasourceCommand, toolsCreateMappingRuleCommand, toolsMappingCommand, toolsOpeninRunToolCommand, toolsSwapSidesCommand,
                toolsCreateExcelSheetCommand, viewMenuCommand, viewDynamicColumnsWindowCommand, viewProjectAutomationWindowCommand, toolsCreateCSVFileCommand,
                viewConnectionLibraryCommand, toolsOpenConnectionLibraryFolderCommand, toolsCreateAccessTableCommand, toolsCreateDataProviderVSProjectCommand,
                toolsUseProjectwithAnalysisGroupingCommand, toolsCreateAzureTableCommand, toolsCreateStaticDatasourceCommand, toolsCreateAmazonSimpleDBDomainCommand,
                fileSyncModeCommand, viewDynamicColumnsCommand, viewProjectAutomationCommand, helpSupportCommand, helpCheckUpdatesCommand,
                toolsCreateSqliteDatabaseCommand, toolsOpenSchemaCacheFolderCommand, toolsApplyMappingRuleCommand, toolsConvertToGroupandAggregateProjectCommand,
                toolsEncryptionKeysCommand, toolsOuvviDeploymentManagerCommand, toolsSQLQueryToolCommand, toolsCreateOpenXmlExcelSheetCommand,
                toolsCreateOuvviAppCommand, toolsOuvviCommand, fileChangeConnectionLibraryCommand, toolsCreateEmailDatasetCommand,
                toolsOpenConnectorFolderCommand, fileInstallDataConnectorCommand
            });
            barManager1.CustomizeEnabled = false;

            mainMenuBar.Active = true;

            // Main menu links
            var fileMenuLink = new UIBar.BarPopupButtonLink(newMenuCommand);
            fileMenuLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(fileNewCommand),
                new UIBar.BarButtonLink(fileOpenCommand),
                new UIBar.BarButtonLink(fileChangeConnectionLibraryCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(fileInstallDataConnectorCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(fileSaveCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(fileSaveAsCommand),
                new UIBar.BarPopupButtonLink(fileRecentFilesCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(filePropertiesCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(fileExitCommand) { BeginAGroup = true }
            });
            fileMenuLink.DefaultText = "&File";
            fileMenuLink.Text = "&File";

            var viewMenuLink = new UIBar.BarPopupButtonLink(viewMenuCommand);
            viewMenuLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(viewDynamicColumnsWindowCommand),
                new UIBar.BarButtonLink(viewProjectAutomationWindowCommand),
                new UIBar.BarButtonLink(viewConnectionLibraryCommand) { BeginAGroup = true }
            });

            var dataMenuLink = new UIBar.BarPopupButtonLink(newMenuCommand);
            dataMenuLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(dataCompareABCommand),
                new UIBar.BarButtonLink(dataCompareBACommand)
            });
            dataMenuLink.DefaultText = "Data";
            dataMenuLink.Text = "Data";

            var mappingMenuLink = new UIBar.BarPopupButtonLink(toolsMappingCommand) { BeginAGroup = true };
            mappingMenuLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(toolsApplyMappingRuleCommand),
                new UIBar.BarButtonLink(toolsCreateMappingRuleCommand)
            });

            var toolsMenuLink = new UIBar.BarPopupButtonLink(newMenuCommand);
            toolsMenuLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(toolsCreateSharePointListCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsCreateSharePointColumnCommand),
                new UIBar.BarButtonLink(toolsCreateSQLTableCommand),
                new UIBar.BarButtonLink(toolsCreateAccessTableCommand),
                new UIBar.BarButtonLink(toolsCreateAzureTableCommand),
                new UIBar.BarButtonLink(toolsCreateAmazonSimpleDBDomainCommand),
                new UIBar.BarButtonLink(toolsCreateSqlCeDatabaseCommand),
                new UIBar.BarButtonLink(toolsCreateSqliteDatabaseCommand),
                new UIBar.BarButtonLink(toolsCreateXmlDataSetCommand),
                new UIBar.BarButtonLink(toolsCreateExcelSheetCommand),
                new UIBar.BarButtonLink(toolsCreateOpenXmlExcelSheetCommand),
                new UIBar.BarButtonLink(toolsCreateCSVFileCommand),
                new UIBar.BarButtonLink(toolsCreateEmailDatasetCommand),
                new UIBar.BarButtonLink(toolsCreateNullDatasourceCommand),
                new UIBar.BarButtonLink(toolsCreateStaticDatasourceCommand),
                new UIBar.BarButtonLink(toolsCreateOuvviAppCommand),
                new UIBar.BarButtonLink(toolsUseProjectwithAnalysisGroupingCommand) { BeginAGroup = true },
                mappingMenuLink,
                new UIBar.BarButtonLink(toolsSwapSidesCommand),
                new UIBar.BarButtonLink(toolsOpeninRunToolCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsOuvviDeploymentManagerCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsOpenConnectionLibraryFolderCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsOpenConnectorFolderCommand),
                new UIBar.BarButtonLink(toolsOpenSchemaCacheFolderCommand),
                new UIBar.BarButtonLink(toolsCreateDataProviderVSProjectCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsSQLQueryToolCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsEncryptionKeysCommand) { BeginAGroup = true }
            });
            toolsMenuLink.DefaultText = "&Tools";
            toolsMenuLink.Text = "&Tools";

            var helpMenuLink = new UIBar.BarPopupButtonLink(newMenuCommand);
            helpMenuLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(helpContentsCommand),
                new UIBar.BarButtonLink(helpSupportCommand),
                new UIBar.BarButtonLink(helpCheckUpdatesCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(helpActivateLicenseCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(helpAboutCommand) { BeginAGroup = true }
            });
            helpMenuLink.DefaultText = "&Help";
            helpMenuLink.Text = "&Help";

            mainMenuBar.CommandLinks.AddRange(new UIBar.BarCommandLink[] { fileMenuLink, viewMenuLink, dataMenuLink, toolsMenuLink, helpMenuLink });

            // Main menu default links
            var fileMenuDefaultLink = new UIBar.BarPopupButtonLink(newMenuCommand);
            fileMenuDefaultLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(fileNewCommand),
                new UIBar.BarButtonLink(fileOpenCommand),
                new UIBar.BarButtonLink(fileChangeConnectionLibraryCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(fileInstallDataConnectorCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(fileSaveCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(fileSaveAsCommand),
                new UIBar.BarPopupButtonLink(fileRecentFilesCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(filePropertiesCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(fileExitCommand) { BeginAGroup = true }
            });
            fileMenuDefaultLink.DefaultText = "&File";
            fileMenuDefaultLink.Text = "&File";

            var viewMenuDefaultLink = new UIBar.BarPopupButtonLink(viewMenuCommand);
            viewMenuDefaultLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(viewDynamicColumnsWindowCommand),
                new UIBar.BarButtonLink(viewProjectAutomationWindowCommand),
                new UIBar.BarButtonLink(viewConnectionLibraryCommand) { BeginAGroup = true }
            });

            var dataMenuDefaultLink = new UIBar.BarPopupButtonLink(newMenuCommand);
            dataMenuDefaultLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(dataCompareABCommand),
                new UIBar.BarButtonLink(dataCompareBACommand)
            });
            dataMenuDefaultLink.DefaultText = "Data";
            dataMenuDefaultLink.Text = "Data";

            var mappingMenuDefaultLink = new UIBar.BarPopupButtonLink(toolsMappingCommand) { BeginAGroup = true };
            mappingMenuDefaultLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(toolsApplyMappingRuleCommand),
                new UIBar.BarButtonLink(toolsCreateMappingRuleCommand)
            });

            var toolsMenuDefaultLink = new UIBar.BarPopupButtonLink(newMenuCommand);
            toolsMenuDefaultLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(toolsCreateSharePointListCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsCreateSharePointColumnCommand),
                new UIBar.BarButtonLink(toolsCreateSQLTableCommand),
                new UIBar.BarButtonLink(toolsCreateAccessTableCommand),
                new UIBar.BarButtonLink(toolsCreateAzureTableCommand),
                new UIBar.BarButtonLink(toolsCreateAmazonSimpleDBDomainCommand),
                new UIBar.BarButtonLink(toolsCreateSqlCeDatabaseCommand),
                new UIBar.BarButtonLink(toolsCreateSqliteDatabaseCommand),
                new UIBar.BarButtonLink(toolsCreateXmlDataSetCommand),
                new UIBar.BarButtonLink(toolsCreateExcelSheetCommand),
                new UIBar.BarButtonLink(toolsCreateOpenXmlExcelSheetCommand),
                new UIBar.BarButtonLink(toolsCreateCSVFileCommand),
                new UIBar.BarButtonLink(toolsCreateEmailDatasetCommand),
                new UIBar.BarButtonLink(toolsCreateNullDatasourceCommand),
                new UIBar.BarButtonLink(toolsCreateStaticDatasourceCommand),
                new UIBar.BarButtonLink(toolsCreateOuvviAppCommand),
                new UIBar.BarButtonLink(toolsUseProjectwithAnalysisGroupingCommand) { BeginAGroup = true },
                mappingMenuDefaultLink,
                new UIBar.BarButtonLink(toolsSwapSidesCommand),
                new UIBar.BarButtonLink(toolsOpeninRunToolCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsOuvviDeploymentManagerCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsOpenConnectionLibraryFolderCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsOpenConnectorFolderCommand),
                new UIBar.BarButtonLink(toolsOpenSchemaCacheFolderCommand),
                new UIBar.BarButtonLink(toolsCreateDataProviderVSProjectCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsSQLQueryToolCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsEncryptionKeysCommand) { BeginAGroup = true }
            });
            toolsMenuDefaultLink.DefaultText = "&Tools";
            toolsMenuDefaultLink.Text = "&Tools";

            var helpMenuDefaultLink = new UIBar.BarPopupButtonLink(newMenuCommand);
            helpMenuDefaultLink.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(helpContentsCommand),
                new UIBar.BarButtonLink(helpSupportCommand),
                new UIBar.BarButtonLink(helpCheckUpdatesCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(helpActivateLicenseCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(helpAboutCommand) { BeginAGroup = true }
            });
            helpMenuDefaultLink.DefaultText = "&Help";
            helpMenuDefaultLink.Text = "&Help";

            mainMenuBar.DefaultCommandLinks.AddRange(new UIBar.BarCommandLink[] { fileMenuDefaultLink, viewMenuDefaultLink, dataMenuDefaultLink, toolsMenuDefaultLink, helpMenuDefaultLink });

            // Main toolbar
            mainToolBar.Active = true;
            mainToolBar.CommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(fileNewCommand),
                new UIBar.BarButtonLink(fileOpenCommand),
                new UIBar.BarButtonLink(fileSaveCommand),
                new UIBar.BarButtonLink(toolsOpeninRunToolCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(viewDynamicColumnsCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(viewProjectAutomationCommand),
                new UIBar.BarButtonLink(toolsSwapSidesCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsApplyMappingRuleCommand),
                new UIBar.BarButtonLink(toolsConvertToGroupandAggregateProjectCommand),
                new UIBar.BarComboBoxLink(fileSyncModeCommand) { BeginAGroup = true, DefaultText = "", Text = "" },
                new UIBar.BarButtonLink(dataCompareABCommand) { BeginAGroup = true, DisplayStyle = UIBar.BarCommandLinkDisplayStyle.ImageAndText }
            });
            mainToolBar.DefaultCommandLinks.AddRange(new UIBar.BarCommandLink[]
            {
                new UIBar.BarButtonLink(fileNewCommand),
                new UIBar.BarButtonLink(fileOpenCommand),
                new UIBar.BarButtonLink(fileSaveCommand),
                new UIBar.BarButtonLink(toolsOpeninRunToolCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(viewDynamicColumnsCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(viewProjectAutomationCommand),
                new UIBar.BarButtonLink(toolsSwapSidesCommand) { BeginAGroup = true },
                new UIBar.BarButtonLink(toolsApplyMappingRuleCommand),
                new UIBar.BarButtonLink(toolsConvertToGroupandAggregateProjectCommand),
                new UIBar.BarComboBoxLink(fileSyncModeCommand) { BeginAGroup = true, DefaultText = "", Text = "" },
                new UIBar.BarButtonLink(dataCompareABCommand) { BeginAGroup = true, DisplayStyle = UIBar.BarCommandLinkDisplayStyle.ImageAndText }
            });
            mainToolBar.DockedColumn = 3;
            mainToolBar.DockedRow = 1;
            mainToolBar.HasOptionsButton = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainToolBar.RequiresFullRow = true;

            barManager1.DockableToolBars.Add(mainMenuBar);
            barManager1.DockableToolBars.Add(mainToolBar);
            barManager1.HostContainerControl = this;

            menuImageColumnFill.EndColor = SystemColors.Control;
            menuImageColumnFill.IntermediateColors = new[] { new ActiproSoftware.Drawing.LinearGradientColorPosition(Color.FromArgb(249, 249, 249), 0.5f) };
            menuImageColumnFill.StartColor = Color.FromArgb(253, 253, 253);
            barRenderer.MenuDefaultImageColumnBackgroundFill = menuImageColumnFill;
            toolBarLinkSelectedFill.Angle = 90f;
            toolBarLinkSelectedFill.EndColor = SystemColors.Control;
            toolBarLinkSelectedFill.IntermediateColors = new[] { new ActiproSoftware.Drawing.LinearGradientColorPosition(Color.FromArgb(249, 249, 249), 0.5f) };
            toolBarLinkSelectedFill.StartColor = Color.FromArgb(253, 253, 253);
            barRenderer.ToolBarDefaultCommandLinkSelectedBackgroundFill = toolBarLinkSelectedFill;
            toolBarOptionsButtonFill.Angle = 90f;
            toolBarOptionsButtonFill.IntermediateColors = new[] { new ActiproSoftware.Drawing.LinearGradientColorPosition(Color.FromArgb(169, 169, 169), 0.5f) };
            toolBarOptionsButtonFill.RotationType = ActiproSoftware.Drawing.BackgroundFillRotationType.Side;
            toolBarOptionsButtonFill.StartColor = Color.FromArgb(183, 183, 183);
            barRenderer.ToolBarDefaultOptionsButtonBackgroundFill = toolBarOptionsButtonFill;
            barManager1.Renderer = barRenderer;
            barManager1.CommandClick += barManager1_CommandClick;

            barDockArea1.BarManager = barManager1;
            barDockArea1.Dock = DockStyle.Left;
            barDockArea1.Location = new Point(0, 50);
            barDockArea1.Name = "barDockArea1";
            barDockArea1.Size = new Size(0, 419);
            barDockArea1.TabIndex = 0;
            barDockArea1.TabStop = false;

            barDockArea2.BarManager = barManager1;
            barDockArea2.Dock = DockStyle.Top;
            barDockArea2.Location = new Point(0, 0);
            barDockArea2.Name = "barDockArea2";
            barDockArea2.Size = new Size(653, 0);
            barDockArea2.TabIndex = 1;
            barDockArea2.TabStop = false;

            barDockArea3.BarManager = barManager1;
            barDockArea3.Dock = DockStyle.Right;
            barDockArea3.Location = new Point(653, 50);
            barDockArea3.Name = "barDockArea3";
            barDockArea3.Size = new Size(0, 419);
            barDockArea3.TabIndex = 2;
            barDockArea3.TabStop = false;

            barDockArea4.BarManager = barManager1;
            barDockArea4.Dock = DockStyle.Bottom;
            barDockArea4.Location = new Point(0, 469);
            barDockArea4.Name = "barDockArea4";
            barDockArea4.Size = new Size(653, 0);
            barDockArea4.TabIndex = 3;
            barDockArea4.TabStop = false;

            dockRenderer.DockContainerTitleBarActiveBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(SystemColors.Highlight);
            dockRenderer.DockContainerTitleBarActiveForeColor = SystemColors.HighlightText;
            dockManager1.DockRenderer = dockRenderer;
            dockManager1.HostContainerControl = this;
            dockManager1.TabbedMdiContainerTabStripRenderer = documentTabStripRenderer;
            dockManager1.ToolWindowContainerTabStripRenderer = toolWindowTabStripRenderer;

            barDockArea5.BarManager = barManager1;
            barDockArea5.Dock = DockStyle.Left;
            barDockArea5.Location = new Point(0, 52);
            barDockArea5.Name = "barDockArea5";
            barDockArea5.Size = new Size(0, 393);
            barDockArea5.TabIndex = 0;
            barDockArea5.TabStop = false;

            barDockArea6.BarManager = barManager1;
            barDockArea6.Dock = DockStyle.Top;
            barDockArea6.Location = new Point(0, 0);
            barDockArea6.Name = "barDockArea6";
            barDockArea6.Size = new Size(1036, 52);
            barDockArea6.TabIndex = 1;
            barDockArea6.TabStop = false;

            barDockArea7.BarManager = barManager1;
            barDockArea7.Dock = DockStyle.Right;
            barDockArea7.Location = new Point(1036, 52);
            barDockArea7.Name = "barDockArea7";
            barDockArea7.Size = new Size(0, 393);
            barDockArea7.TabIndex = 2;
            barDockArea7.TabStop = false;

            barDockArea8.BarManager = barManager1;
            barDockArea8.Dock = DockStyle.Bottom;
            barDockArea8.Location = new Point(0, 445);
            barDockArea8.Name = "barDockArea8";
            barDockArea8.Size = new Size(1036, 0);
            barDockArea8.TabIndex = 3;
            barDockArea8.TabStop = false;

            statusBar1.Location = new Point(0, 445);
            statusBar1.Name = "statusBar1";
            statusBarLabelPanel1.AutoSize = StatusBarPanelAutoSize.Spring;
            statusBarLabelPanel1.Key = "Status.Text";
            statusBarLabelPanel1.Text = "Ready";
            statusBarLabelPanel1.Width = 933;
            statusBarLabelPanel2.AutoSize = StatusBarPanelAutoSize.Contents;
            statusBarLabelPanel2.Image = (Image)resources.GetObject("statusBarLabelPanel2.Image");
            statusBarLabelPanel2.Key = "Status.Library";
            statusBarLabelPanel2.ToolTipText = "Connection Library";
            statusBarLabelPanel2.Width = 26;
            statusBarLabelPanel3.HorizontalAlignment = HorizontalAlignment.Center;
            statusBarLabelPanel3.Key = "Status.TextSensitivity";
            statusBarLabelPanel3.Text = "S";
            statusBarLabelPanel3.Width = 30;
            statusBarLabelPanel4.AutoSize = StatusBarPanelAutoSize.Contents;
            statusBarLabelPanel4.Image = (Image)resources.GetObject("statusBarLabelPanel4.Image");
            statusBarLabelPanel4.Key = "Status.SyncMode";
            statusBarLabelPanel4.ToolTipText = "Sync Mode";
            statusBarLabelPanel4.Width = 26;
            statusBar1.Panels.AddRange(new UIBar.StatusBarPanel[] { statusBarLabelPanel1, statusBarLabelPanel2, statusBarLabelPanel3, statusBarLabelPanel4 });
            statusBar1.Renderer = statusBarRenderer;
            statusBar1.Size = new Size(1036, 24);
            statusBar1.TabIndex = 4;
            statusBar1.TabStop = false;
            statusBar1.Text = "statusBar1";

            autoHideTabStripPanel1.AllowDrop = true;
            autoHideTabStripPanel1.Dock = DockStyle.Left;
            autoHideTabStripPanel1.DockManager = dockManager1;
            autoHideTabStripPanel1.Location = new Point(0, 52);
            autoHideTabStripPanel1.Name = "autoHideTabStripPanel1";
            autoHideTabStripPanel1.Size = new Size(0, 393);
            autoHideTabStripPanel1.TabIndex = 5;

            autoHideContainer1.AutoHideTabStripPanel = autoHideTabStripPanel1;
            autoHideContainer1.DockManager = dockManager1;
            autoHideContainer1.Location = new Point(0, 0);
            autoHideContainer1.Name = "autoHideContainer1";
            autoHideContainer1.Size = new Size(0, 0);
            autoHideContainer1.TabIndex = 6;

            autoHideTabStripPanel2.AllowDrop = true;
            autoHideTabStripPanel2.Dock = DockStyle.Top;
            autoHideTabStripPanel2.DockManager = dockManager1;
            autoHideTabStripPanel2.Location = new Point(0, 52);
            autoHideTabStripPanel2.Name = "autoHideTabStripPanel2";
            autoHideTabStripPanel2.Size = new Size(1036, 0);
            autoHideTabStripPanel2.TabIndex = 7;

            autoHideContainer2.AutoHideTabStripPanel = autoHideTabStripPanel2;
            autoHideContainer2.DockManager = dockManager1;
            autoHideContainer2.Location = new Point(0, 0);
            autoHideContainer2.Name = "autoHideContainer2";
            autoHideContainer2.Size = new Size(0, 0);
            autoHideContainer2.TabIndex = 8;

            autoHideTabStripPanel3.AllowDrop = true;
            autoHideTabStripPanel3.Dock = DockStyle.Right;
            autoHideTabStripPanel3.DockManager = dockManager1;
            autoHideTabStripPanel3.Location = new Point(1036, 52);
            autoHideTabStripPanel3.Name = "autoHideTabStripPanel3";
            autoHideTabStripPanel3.Size = new Size(0, 393);
            autoHideTabStripPanel3.TabIndex = 9;

            autoHideContainer3.AutoHideTabStripPanel = autoHideTabStripPanel3;
            autoHideContainer3.DockManager = dockManager1;
            autoHideContainer3.Location = new Point(0, 0);
            autoHideContainer3.Name = "autoHideContainer3";
            autoHideContainer3.Size = new Size(0, 0);
            autoHideContainer3.TabIndex = 10;

            autoHideTabStripPanel4.AllowDrop = true;
            autoHideTabStripPanel4.Dock = DockStyle.Bottom;
            autoHideTabStripPanel4.DockManager = dockManager1;
            autoHideTabStripPanel4.Location = new Point(0, 445);
            autoHideTabStripPanel4.Name = "autoHideTabStripPanel4";
            autoHideTabStripPanel4.Size = new Size(1036, 0);
            autoHideTabStripPanel4.TabIndex = 11;

            autoHideContainer4.AutoHideTabStripPanel = autoHideTabStripPanel4;
            autoHideContainer4.DockManager = dockManager1;
            autoHideContainer4.Location = new Point(0, 0);
            autoHideContainer4.Name = "autoHideContainer4";
            autoHideContainer4.Size = new Size(0, 0);
            autoHideContainer4.TabIndex = 12;

            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1036, 469);
            Controls.Add(autoHideContainer3);
            Controls.Add(autoHideContainer4);
            Controls.Add(autoHideTabStripPanel2);
            Controls.Add(autoHideTabStripPanel4);
            Controls.Add(autoHideTabStripPanel3);
            Controls.Add(autoHideTabStripPanel1);
            Controls.Add(autoHideContainer1);
            Controls.Add(autoHideContainer2);
            Controls.Add(barDockArea7);
            Controls.Add(barDockArea5);
            Controls.Add(barDockArea8);
            Controls.Add(barDockArea6);
            Controls.Add(statusBar1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "FMain";
            Text = "Data Synchronisation Studio";
            FormClosing += FMain_FormClosing;
            ((ISupportInitialize)barManager1).EndInit();
            ((ISupportInitialize)dockManager1).EndInit();
            ResumeLayout(false);
        }
    }
}
