/*
 * Hosts the desktop window that edits and runs a solution: an ordered list of steps plus named
 * settings, shown on three tabs for steps, settings and log. Menu, toolbar and status-bar clicks
 * each carry a string tag, and ExecuteTask matches it against resource strings: it handles stop,
 * the two block moves and a full run itself, and hands every other tag to ActionRegistry. The
 * window passes itself as IUIContext to each action it creates. Those actions read Solution, Step
 * and SelectedSteps and call back into AddStep, DeleteStep, OpenSolution and the other public
 * members. The steps ListView must stay index-aligned with Solution.Steps, because selection
 * indices are used directly as step indices. Many public updaters can be called from other
 * threads, so they re-enter themselves through Invoke before touching controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Factories;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

/// <summary>
/// Desktop UI Runner
/// </summary>
[LicenseProvider(typeof(AppContext))]
internal sealed class MainWindow : Form, IUIContext
{
    /// <summary>
    /// Static lock object guarding every read and write of _stop, so a stop request set on one
    /// thread is seen by code polling Stop on another.
    /// </summary>
    private static readonly object _stopLock = new object();

    /// <summary>
    /// Set from the silent flag of the file-opening constructor; ExecuteComplete closes the window
    /// when it is true, ending an unattended run.
    /// </summary>
    private readonly bool _autoRun;
    private readonly IDataSourceSecurityService _securityService = SecurityServiceFactory.GetService();
    private DetailsListControl SolutionSettingsControl;
    private LogViewerControl ApplicationLogViewer;
    private ListViewPropertyControl EventTaskManager;
    private MainMenuController MenuControl;
    private ToolbarPresenter ToolbarControl;
    private StatusBarManager StatusControl;
    /// <summary>
    /// Backing field for Dirty; assign through the property instead so the title stays in step.
    /// </summary>
    private bool _dirty;
    private bool _stop;
    /// <summary>
    /// True while a run is in progress; the three tab menu setters and SetRun use it to keep
    /// toolbar buttons Nine and Ten in opposite states.
    /// </summary>
    private bool _running;
    /// <summary>
    /// Set while DoDragDrop is active, so MouseMove does not start a second drag during the first.
    /// </summary>
    private bool _dragging;
    private Solution _solution = new Solution();
    private ImageList _projectImages;
    private ToolStripProfessionalRenderer _renderer = new StatusStripRenderer();
    /// <summary>
    /// Time of the last left press. DateTime.MinValue means no press is tracked, which makes the
    /// elapsed time in Runner_MouseMove far above 1500 ms, so no drag can begin.
    /// </summary>
    private DateTime _start = DateTime.MinValue;
    /// <summary>
    /// Point of the last left press, the origin for the 4-pixel drag threshold.
    /// </summary>
    private Point _loc;

    private IContainer components;
    private MenuStrip menuStrip;
    private ToolStrip toolStrip;
    private StatusStrip statusStrip;
    private TabControl tabControl;
    private TabPage stepsTabPage;
    private TabPage settingsTabPage;
    private TabPage logTabPage;

    /// <summary>
    /// Interactive start: builds the controls, then restores the saved window state and size.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        SetApplicationFormSettings();
        LoadUIApplicationSettings();
    }

    /// <summary>
    /// Command-line start. In silent mode the window opens minimized with only the saved size. Each
    /// file is opened on its own: one that fails shows an error dialog and the loop goes on to the
    /// next. The form is shown before any file is opened, so the window exists while the files
    /// load.
    /// </summary>
    public MainWindow(string[] files, bool silent, string registryPath)
    {
        InitializeComponent();
        SetApplicationFormSettings();
        _autoRun = silent;

        if (silent)
        {
            try
            {
                StartPosition = FormStartPosition.WindowsDefaultBounds;
                WindowState = FormWindowState.Minimized;
                Size = AppEnvironment.Current().GetMailSettings().GetWindowSize();
            }
            catch (SystemException)
            {
                // ignore exceptions
            }
        }
        else
        {
            LoadUIApplicationSettings();
        }

        Show();

        if (files.Length > 0)
        {
            var ap = new OpenFilesAction();
            foreach (var filename in files)
            {
                try
                {
                    ap.OpenFile(this, filename, registryPath);
                }
                catch (Exception ex)
                {
                    using (var ed = new ErrorDetailsForm(new ExceptionWrapper<Exception>(ex)))
                    {
                        ed.ShowDialog();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The steps ListView inside EventTaskManager. Its item order mirrors Solution.Steps.
    /// </summary>
    private ListView ApplicationLevelSettingsList => EventTaskManager.GetListView();

    public IDataSourceSecurityService SecurityService => _securityService;

    public Solution Solution => _solution;

    /// <summary>
    /// First selected step, or null when nothing is selected. The list index is used directly on
    /// Solution.Steps, which holds only while UpdateProjectView or the paired list and step moves
    /// keep both in the same order.
    /// </summary>
    public IStepHandler Step
    {
        get
        {
            if (ApplicationLevelSettingsList.SelectedIndices.Count <= 0)
                return null;

            return Solution.Steps[ApplicationLevelSettingsList.SelectedIndices[0]];
        }
    }

    /// <summary>
    /// Index of the first selected step, or -1 when nothing is selected.
    /// </summary>
    public int StepIndex
    {
        get
        {
            if (ApplicationLevelSettingsList.SelectedIndices.Count <= 0)
                return -1;

            return ApplicationLevelSettingsList.SelectedIndices[0];
        }
    }

    public bool Dirty
    {
        get => _dirty;
        // Every change rewrites the window title, so the unsaved marker appears or disappears at
        // once.
        set
        {
            _dirty = value;
            UpdateTitle();
        }
    }

    public bool Stop
    {
        get
        {
            lock (_stopLock)
            {
                return _stop;
            }
        }
        set
        {
            lock (_stopLock)
            {
                _stop = value;
            }
        }
    }

    public Control MainForm => this;

    /// <summary>
    /// Builds a new list from all selected indices in collection order, mapping each to
    /// Solution.Steps by position; an empty selection gives an empty list.
    /// </summary>
    public ICollection<IStepHandler> SelectedSteps
    {
        get
        {
            ICollection<IStepHandler> steps = new List<IStepHandler>();
            foreach (int index in ApplicationLevelSettingsList.SelectedIndices)
            {
                steps.Add(Solution.Steps[index]);
            }

            return steps;
        }
    }

    public IApplicationSettings ApplicationSettings => AppEnvironment.Current().GetMailSettings();

    /// <summary>
    /// Wires event handlers and builds the menu, toolbar, status bar, tab contents and the step
    /// image list. Everything is scaled by DeviceDpi / 96, so 144 DPI gives 1.5 and 96 DPI gives
    /// 1.0. Image list order matters: the context menus pick images by position (0, 1, 4, 5 and 6),
    /// and step items cast ImageIndex values to int.
    /// </summary>
    private void SetApplicationFormSettings()
    {
        FormHelper.ApplyMenuFontToForm(this);
        Icon = FormHelper.GetFormIcon();
        Shown += MainWindow_Shown;
        FormClosing += DataSyncUI_Closing;
        KeyDown += DataSyncUI_KeyDown;
        // KeyPreview lets the form see F1 before any focused child control handles it.
        KeyPreview = true;

        var scale = DeviceDpi / 96f;
        Font = SystemInformation.GetMenuFontForDpi(DeviceDpi);

        _projectImages = ImageListFactory.CreateImageList(new[]
        {
            ResourceStrings.GetString(-1051497046),
            ResourceStrings.GetString(-1051496997),
            ResourceStrings.GetString(-1051494076),
            ResourceStrings.GetString(-1051497015),
            ResourceStrings.GetString(-1051494041),
            ResourceStrings.GetString(-1051497020),
            ResourceStrings.GetString(-1051496979)
        }, scale);

        menuStrip.Renderer = _renderer;
        toolStrip.Renderer = _renderer;
        statusStrip.Renderer = _renderer;

        MenuControl = new MainMenuController(menuStrip);
        MenuControl.RebuildMenu(scale);
        MenuControl.AddClickedHandler(MenuControl_Clicked);

        var metrics = new ToolbarPresenter.ToolbarMetrics();
        metrics.SetLeftPadding(8);
        ToolbarControl = new ToolbarPresenter(toolStrip, metrics);
        ToolbarControl.Rebuild(scale);
        ToolbarControl.AddButtonClicked(ToolbarControl_Clicked);

        StatusControl = new StatusBarManager(statusStrip);
        StatusControl.BuildStatusItems(scale);
        StatusControl.AddLabelClickHandler(StatusControl_Clicked);

        ApplicationLogViewer = new LogViewerControl { Dock = DockStyle.Fill };

        SolutionSettingsControl = new DetailsListControl { Dock = DockStyle.Fill };
        SolutionSettingsControl.GetListView().DoubleClick += SettingsList_DoubleClick;
        SolutionSettingsControl.GetListView().MouseUp += Runner_MouseUp;

        EventTaskManager = new ListViewPropertyControl { Dock = DockStyle.Fill };

        // The steps list accepts drops of files and of dragged steps. Its insertion mark is moved
        // by Runner_DragOver.
        ApplicationLevelSettingsList.AllowDrop = true;
        ApplicationLevelSettingsList.InsertionMark.Color = Color.Blue;
        ApplicationLevelSettingsList.InsertionMark.AppearsAfterItem = true;
        ApplicationLevelSettingsList.ItemSelectionChanged += ApplicationLevelSettingsList_SelectedIndexChanged;
        ApplicationLevelSettingsList.SmallImageList = _projectImages;
        ApplicationLevelSettingsList.PreviewKeyDown += ApplicationLevelSettingsList_PreviewKeyDown;
        ApplicationLevelSettingsList.DoubleClick += EditDatasyncStep;
        // The steps list uses Runner_MouseUp1 for its context menu. Runner_MouseUp, which resets
        // the drag origin, is wired only to the settings list above.
        ApplicationLevelSettingsList.MouseUp += Runner_MouseUp1;
        ApplicationLevelSettingsList.DragOver += Runner_DragOver;
        ApplicationLevelSettingsList.DragDrop += Runner_DragDrop;
        ApplicationLevelSettingsList.MouseMove += Runner_MouseMove;
        ApplicationLevelSettingsList.MouseDown += Runner_MouseDown;

        DpiScaler.ScaleColumnWidths(ApplicationLevelSettingsList, scale);
        DpiScaler.ScaleColumnWidths(SolutionSettingsControl.GetListView(), scale);
        DpiScaler.ScaleColumnWidths(ApplicationLogViewer.GetListView(), scale);

        tabControl.Font = Font;
        tabControl.SelectedIndexChanged += TabControl_SelectedIndexChanged;

        stepsTabPage.Controls.Add(EventTaskManager);
        settingsTabPage.Controls.Add(SolutionSettingsControl);
        logTabPage.Controls.Add(ApplicationLogViewer);

        UpdateTitle();
        UpdateProjectView();
        UpdateSettingView();
        // Called once by hand so that the menu and toolbar match the tab selected at start,
        // because SelectedIndexChanged does not fire for the initial tab.
        TabControl_SelectedIndexChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Maps the tab position to a set of enabled menus and buttons: 0 is steps, 1 is settings and 2
    /// is log. Any other index leaves the state unchanged.
    /// </summary>
    private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
    {
        switch (tabControl.SelectedIndex)
        {
            case 0:
                SetProjectViewMenus();
                break;
            case 1:
                SetSettingsViewMenus();
                break;
            case 2:
                SetLogViewMenus();
                break;
        }
    }

    /// <summary>
    /// The three click handlers below forward the clicked item's tag to ExecuteTask. They are async
    /// void because event handlers cannot return a Task.
    /// </summary>
    private async void MenuControl_Clicked(object sender, MainMenuController.MenuItemClickedEventArgs e)
    {
        await ExecuteTask(e.GetTag());
    }

    private async void ToolbarControl_Clicked(object sender, ToolbarPresenter.ToolbarClickEventArgs e)
    {
        await ExecuteTask(e.GetTag());
    }

    private async void StatusControl_Clicked(object sender, StatusBarManager.StatusLabelClickedArgs e)
    {
        await ExecuteTask(e.GetTag());
    }

    /// <summary>
    /// Converts each non-null element of a drop payload array to a string and skips nulls. A null
    /// array gives an empty list, not an exception.
    /// </summary>
    private static IList<string> GetFileList(Array droppedItems)
    {
        var fileList = new List<string>();

        if (droppedItems != null)
            for (var i = 0; i < droppedItems.Length; i++)
            {
                string value = droppedItems.GetValue(i)?.ToString();
                if (value != null)
                {
                    fileList.Add(value);
                }
            }

        return fileList;
    }

    /// <summary>
    /// Steps tab: View menu and all step buttons on except Five. Run and stop buttons follow
    /// _running.
    /// </summary>
    private void SetProjectViewMenus()
    {
        MenuControl.GetViewMenuItem().Enabled = true;
        MenuControl.GetToolsMenuItem().Enabled = false;

        ToolbarControl.GetButtonOne().Enabled = true;
        ToolbarControl.GetButtonTwo().Enabled = true;
        ToolbarControl.GetButtonThree().Enabled = true;
        ToolbarControl.GetButtonFive().Enabled = false;
        ToolbarControl.GetButtonFour().Enabled = true;
        ToolbarControl.GetButtonSix().Enabled = true;
        ToolbarControl.GetButtonSeven().Enabled = true;
        ToolbarControl.GetButtonEight().Enabled = true;
        ToolbarControl.GetButtonEleven().Enabled = true;
        ToolbarControl.GetButtonTen().Enabled = _running;
        ToolbarControl.GetButtonNine().Enabled = !_running;
    }

    /// <summary>
    /// Settings tab: Tools menu and button Five on, step-editing buttons Four, Six, Seven and Eight
    /// off.
    /// </summary>
    private void SetSettingsViewMenus()
    {
        MenuControl.GetViewMenuItem().Enabled = false;
        MenuControl.GetToolsMenuItem().Enabled = true;

        ToolbarControl.GetButtonOne().Enabled = true;
        ToolbarControl.GetButtonTwo().Enabled = true;
        ToolbarControl.GetButtonThree().Enabled = true;
        ToolbarControl.GetButtonFive().Enabled = true;
        ToolbarControl.GetButtonFour().Enabled = false;
        ToolbarControl.GetButtonSix().Enabled = false;
        ToolbarControl.GetButtonSeven().Enabled = false;
        ToolbarControl.GetButtonEight().Enabled = false;
        ToolbarControl.GetButtonEleven().Enabled = true;
        ToolbarControl.GetButtonTen().Enabled = _running;
        ToolbarControl.GetButtonNine().Enabled = !_running;
    }

    /// <summary>
    /// Log tab: both menus and all step and setting buttons off, leaving the common buttons and run
    /// and stop.
    /// </summary>
    private void SetLogViewMenus()
    {
        MenuControl.GetViewMenuItem().Enabled = false;
        MenuControl.GetToolsMenuItem().Enabled = false;

        ToolbarControl.GetButtonOne().Enabled = true;
        ToolbarControl.GetButtonTwo().Enabled = true;
        ToolbarControl.GetButtonThree().Enabled = true;
        ToolbarControl.GetButtonFive().Enabled = false;
        ToolbarControl.GetButtonFour().Enabled = false;
        ToolbarControl.GetButtonSix().Enabled = false;
        ToolbarControl.GetButtonSeven().Enabled = false;
        ToolbarControl.GetButtonEight().Enabled = false;
        ToolbarControl.GetButtonEleven().Enabled = true;
        ToolbarControl.GetButtonTen().Enabled = _running;
        ToolbarControl.GetButtonNine().Enabled = !_running;
    }

    /// <summary>
    /// Restores the saved window state and size. A SystemException from the settings store is
    /// swallowed, so the form keeps its designer defaults.
    /// </summary>
    private void LoadUIApplicationSettings()
    {
        try
        {
            StartPosition = FormStartPosition.WindowsDefaultLocation;
            WindowState = AppEnvironment.Current().GetMailSettings().GetWindowState();
            Size = AppEnvironment.Current().GetMailSettings().GetWindowSize();
        }
        catch (SystemException)
        {
            // ignore exceptions
        }
    }

    /// <summary>
    /// Brings the window to the foreground once it first appears.
    /// </summary>
    private void MainWindow_Shown(object sender, EventArgs e)
    {
        Activate();
    }

    /// <summary>
    /// Runs a registered action first, and any nonzero result cancels the close. On zero, the
    /// window state is always saved, but size and location only when the state is Normal, so
    /// minimized or maximized bounds are never stored. Save failures of type SystemException are
    /// ignored and the window still closes.
    /// </summary>
    private void DataSyncUI_Closing(object sender, FormClosingEventArgs e)
    {
        if (ActionRegistry.GetAction(ResourceStrings.GetString(-1051494484)).Execute(this) == 0)
        {
            try
            {
                AppEnvironment.Current().GetMailSettings().SetWindowState(WindowState);
                if (WindowState == FormWindowState.Normal)
                {
                    AppEnvironment.Current().GetMailSettings().SetWindowSize(Size);
                    AppEnvironment.Current().GetMailSettings().SetWindowLocation(Location);
                }

                AppEnvironment.Current().GetMailSettings().Save();
            }
            catch (SystemException)
            {
                // ignore exceptions
            }
        }
        else
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Delete pressed in the steps list runs a registered action by its resource key, with the
    /// window as context.
    /// </summary>
    private void ApplicationLevelSettingsList_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
        if (e.KeyCode == Keys.Delete)
        {
            ActionRegistry.GetAction(ResourceStrings.GetString(-1051494742), null).Execute(this);
        }
    }

    private void DataSyncUI_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.F1)
        {
            new OpenHelpAction().Execute(this);
        }
    }

    /// <summary>
    /// Fires for both select and deselect. The bounds check guards against item indices that no
    /// longer match Solution.Steps. The property grid shows the step's PropertyView rather than the
    /// step itself.
    /// </summary>
    private void ApplicationLevelSettingsList_SelectedIndexChanged(object sender, ListViewItemSelectionChangedEventArgs e)
    {
        if (e.ItemIndex > -1 && e.ItemIndex < Solution.Steps.Count)
        {
            IStepHandler step = Solution.Steps[e.ItemIndex];
            EventTaskManager.GetPropertyGrid().SelectedObject = step.PropertyView;
        }
    }

    /// <summary>
    /// A file drop hands every dropped path to AddFilesAction and refreshes the list only when it
    /// returns 0. A step drop moves the step to the index of the item under the cursor, or to
    /// Items.Count (the end) when the cursor is over empty space. Either step move marks the
    /// solution dirty. _dragging is cleared in all cases.
    /// </summary>
    private void Runner_DragDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            var srcFileList = GetFileList((Array)e.Data.GetData(DataFormats.FileDrop));
            var argsDialog = new AddFilesAction(srcFileList);

            if (argsDialog.Execute(this) == 0)
            {
                UpdateProjectView();
            }
        }
        else
        {
            // The as-cast yields null for any payload that is neither a file list nor a
            // DragPayload of steps, and such a drop is ignored.
            var dataSyncStp = e.Data.GetData(typeof(DragPayload<IStepHandler>)) as DragPayload<IStepHandler>;

            if (dataSyncStp != null)
            {
                var pos = ApplicationLevelSettingsList.PointToClient(new Point(e.X, e.Y));
                var item = ApplicationLevelSettingsList.GetItemAt(pos.X, pos.Y);
                if (item != null)
                {
                    Solution.MoveStep(dataSyncStp.GetValue(), item.Index);
                    UpdateProjectView();
                    Dirty = true;
                }
                else
                {
                    Solution.MoveStep(dataSyncStp.GetValue(), ApplicationLevelSettingsList.Items.Count);
                    UpdateProjectView();
                    Dirty = true;
                }
            }
        }

        _dragging = false;
    }

    /// <summary>
    /// Starts from None, so a drop is only allowed when one of the two branches sets an effect. A
    /// file drop is accepted as Copy if any path has the extension held in the resource string,
    /// compared case-insensitively.
    /// </summary>
    private void Runner_DragOver(object sender, DragEventArgs e)
    {
        e.Effect = DragDropEffects.None;
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            foreach (var file in GetFileList((Array)e.Data.GetData(DataFormats.FileDrop)))
            {
                if (string.Equals(Path.GetExtension(file), ResourceStrings.GetString(-1051495312), StringComparison.OrdinalIgnoreCase))
                    e.Effect = DragDropEffects.Copy;
            }
        }
        else if (e.Data.GetDataPresent(typeof(DragPayload<IStepHandler>)))
        {
            e.Effect = DragDropEffects.Move;
            var pos = ApplicationLevelSettingsList.PointToClient(new Point(e.X, e.Y));
            var item = ApplicationLevelSettingsList.GetItemAt(pos.X, pos.Y);
            // Over an item, the mark sits before that item, matching the index MoveStep uses in
            // DragDrop. Over empty space it sits after the last item; for an empty list the index
            // becomes -1, which shows no mark.
            if (item != null)
            {
                ApplicationLevelSettingsList.InsertionMark.AppearsAfterItem = false;
                ApplicationLevelSettingsList.InsertionMark.Index = item.Index;
            }
            else
            {
                ApplicationLevelSettingsList.InsertionMark.AppearsAfterItem = true;
                ApplicationLevelSettingsList.InsertionMark.Index = ApplicationLevelSettingsList.Items.Count - 1;
            }
        }
    }

    private void Runner_MouseDown(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            _start = DateTime.Now;
            _loc = new Point(e.X, e.Y);
        }
    }

    /// <summary>
    /// A drag starts only within 1500 ms of the left press and only after the pointer moves more
    /// than 4 pixels on either axis. For example, a press at (10,10) followed by a move to (15,11)
    /// gives xDiff 5, which starts a drag; a move to (13,12) does not. The item under the pointer
    /// must carry an IStepHandler tag.
    /// </summary>
    private void Runner_MouseMove(object sender, MouseEventArgs e)
    {
        if (DateTime.Now.Subtract(_start) > TimeSpan.FromMilliseconds(1500))
        {
            return;
        }

        if (e.Button == MouseButtons.Left && !_dragging)
        {
            var xDiff = Math.Abs(_loc.X - e.X);
            var yDiff = Math.Abs(_loc.Y - e.Y);

            if (xDiff > 4 || yDiff > 4)
            {
                var item = ApplicationLevelSettingsList.HitTest(e.X, e.Y).Item;
                if (item != null)
                {
                    if (item.Tag is IStepHandler dataSyncStp)
                    {
                        _dragging = true;
                        // DoDragDrop blocks until the drop completes or is cancelled, so _dragging
                        // is reset right after it returns.
                        ApplicationLevelSettingsList.DoDragDrop(new DragPayload<IStepHandler>(dataSyncStp), DragDropEffects.Move);
                        _dragging = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles the settings list. A left release clears the drag timing and origin. A right release
    /// with a selected setting opens a menu to edit it or delete it. The setting is found by the
    /// first Name equal to the item text.
    /// </summary>
    private void Runner_MouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            _start = DateTime.MinValue;
            _loc = new Point();
        }

        if (e.Button == MouseButtons.Right)
        {
            var listView = SolutionSettingsControl.GetListView();
            var item = listView.SelectedItems.Count > 0 ? listView.SelectedItems[0] : null;
            if (item != null)
            {
                var key = Solution.Settings.FirstOrDefault(x => x.Name == item.Text);
                if (key != null)
                {
                    var contextMenuStrip = new ContextMenuStrip() { Font = SystemInformation.GetMenuFontForDpi(DeviceDpi) };

                    contextMenuStrip.Items.Add(new ToolStripMenuItem(ResourceStrings.GetString(-1051496932), null, (s1, e1) =>
                    {
                        if (new EditSettingAction(key).Execute(this) == 0)
                        {
                            // Only the value column is rewritten, so an edited setting does not
                            // trigger a full rebuild.
                            item.SubItems[1].Text = key.Value;
                        }
                    }));

                    contextMenuStrip.Items.Add(new ToolStripMenuItem(ResourceStrings.GetString(-1051497146), _projectImages.Images[6], (s1, e1) =>
                    {
                        if (MessageBox.Show(this, string.Concat(ResourceStrings.GetString(-1051497157), key.Name, ResourceStrings.GetString(-1051497129)), ResourceStrings.GetString(-1051497146), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // A delete asks for confirmation, then rebuilds the whole settings
                            // view, which is re-sorted by name.
                            Solution.Settings.Remove(key);
                            Dirty = true;
                            UpdateSettingView();
                        }
                    }));

                    if (contextMenuStrip.Items.Count > 0)
                        contextMenuStrip.Show(listView, new Point(e.X, e.Y));
                }
            }
        }
    }

    /// <summary>
    /// Double-click edits the selected setting in place, using the same first-match-by-name lookup
    /// and column update as the context menu.
    /// </summary>
    private void SettingsList_DoubleClick(object sender, EventArgs e)
    {
        var listView = SolutionSettingsControl.GetListView();
        var item = listView.SelectedItems.Count > 0 ? listView.SelectedItems[0] : null;
        if (item != null)
        {
            var key = Solution.Settings.FirstOrDefault(x => x.Name == item.Text);
            if (key != null && new EditSettingAction(key).Execute(this) == 0)
            {
                item.SubItems[1].Text = key.Value;
            }
        }
    }

    /// <summary>
    /// Steps-list context menu, shown only when a step is selected. With more than one step
    /// selected, the open or edit entry and the step-options entry are left out, and a resource
    /// suffix is appended to the delete and run labels. With one step, descript is null and
    /// concatenation leaves the label unchanged. The error details entry appears only for a failed
    /// result, and the run entry only when the step is not Disabled. Separators are added only
    /// after existing items.
    /// </summary>
    private void Runner_MouseUp1(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right && Step != null)
        {
            var guiRun = SelectedSteps.Count > 1;
            var descript = guiRun ? ResourceStrings.GetString(-1051496959) : null;

            var contextMenuStrip = new ContextMenuStrip() { Font = SystemInformation.GetMenuFontForDpi(DeviceDpi) };

            if (!guiRun)
            {
                contextMenuStrip.Items.Add(Step.IsDataSyncHandler
                        ? new ToolStripMenuItem(ResourceStrings.GetString(-1051496903), _projectImages.Images[5], OpenDataSyncStep)
                        : new ToolStripMenuItem(ResourceStrings.GetString(-1051496924), _projectImages.Images[0], EditEventTask));
            }

            if (contextMenuStrip.Items.Count > 0)
                contextMenuStrip.Items.Add(new ToolStripSeparator());

            var runCondition = new ToolStripMenuItem
            {
                Text = ResourceStrings.GetString(-1051493750)
            };

            var conditionMenu = runCondition.DropDownItems;

            conditionMenu.AddRange(new ToolStripItem[]
            {
                new ToolStripMenuItem(ResourceStrings.GetString(-1051496894), null, Menu_ConditionAlways),

                new ToolStripMenuItem(ResourceStrings.GetString(-1051496836), null, Menu_ConditionIfSuccess),

                new ToolStripMenuItem(ResourceStrings.GetString(-1051496854), null, Menu_ConditionIfSuccessDataChanges),

                new ToolStripMenuItem(ResourceStrings.GetString(-1051496811), null, Menu_ConditionIfFailure),

                new ToolStripMenuItem(ResourceStrings.GetString(-1051496829), null, Menu_Disabled)
            });

            contextMenuStrip.Items.Add(runCondition);

            if (!guiRun)
                contextMenuStrip.Items.Add(new ToolStripMenuItem(ResourceStrings.GetString(-1051500121), null, EditStep));

            contextMenuStrip.Items.Add(new ToolStripMenuItem(ResourceStrings.GetString(-1051496784) + descript, _projectImages.Images[6], DeleteSelectedSteps));

            if (Step.Result != null && Step.Result.Type == StepTaskResult.Failure)
            {
                if (contextMenuStrip.Items.Count > 0) contextMenuStrip.Items.Add(new ToolStripSeparator());
                contextMenuStrip.Items.Add(new ToolStripMenuItem(ResourceStrings.GetString(-1051496798), _projectImages.Images[4], OpenExceptionStep));
            }
            if (Step.RunCondition != RunCondition.Disabled)
            {
                if (contextMenuStrip.Items.Count > 0) contextMenuStrip.Items.Add(new ToolStripSeparator());
                contextMenuStrip.Items.Add(new ToolStripMenuItem(ResourceStrings.GetString(-1051496755) + descript, _projectImages.Images[1], RunOnlyStep));
            }

            if (contextMenuStrip.Items.Count > 0)
                contextMenuStrip.Show(ApplicationLevelSettingsList, new Point(e.X, e.Y));
        }
    }

    /// <summary>
    /// Double-click dispatch: data-sync steps go to RunDataSyncAction, and all other steps open
    /// their step dialog.
    /// </summary>
    private void EditDatasyncStep(object sender, EventArgs e)
    {
        if (Step != null)
        {
            if (!Step.IsDataSyncHandler)
            {
                var handler = new ShowStepDialogAction();
                handler.Execute(this);
            }
            else
            {
                var handler = new RunDataSyncAction();
                handler.Execute(this);
            }
        }
    }

    #region Toolbar Events

    private void OpenDataSyncStep(object sender, EventArgs e)
    {
        new RunDataSyncAction().Execute(this);
    }

    private void EditEventTask(object sender, EventArgs e)
    {
        new ShowStepDialogAction().Execute(this);
    }

    /// <summary>
    /// The five handlers below apply one RunCondition through SetRunConditionAction, which reads
    /// the selection from this window. The Always entry maps to RunCondition.Any.
    /// </summary>
    private void Menu_ConditionAlways(object sender, EventArgs e)
    {
        var command = new SetRunConditionAction(RunCondition.Any);
        command.Execute(this);
    }

    private void Menu_ConditionIfSuccess(object sender, EventArgs e)
    {
        var command = new SetRunConditionAction(RunCondition.Success);
        command.Execute(this);
    }

    private void Menu_ConditionIfSuccessDataChanges(object sender, EventArgs e)
    {
        var command = new SetRunConditionAction(RunCondition.SuccessDataChanges);
        command.Execute(this);
    }

    private void Menu_ConditionIfFailure(object sender, EventArgs e)
    {
        var command = new SetRunConditionAction(RunCondition.Failure);
        command.Execute(this);
    }

    private void Menu_Disabled(object sender, EventArgs e)
    {
        var command = new SetRunConditionAction(RunCondition.Disabled);
        command.Execute(this);
    }

    private void EditStep(object sender, EventArgs e)
    {
        var cmd = new EditStepAction();
        cmd.Execute(this);
    }

    private void DeleteSelectedSteps(object sender, EventArgs e)
    {
        var cmd = new DeleteStepAction();
        cmd.Execute(this);
    }

    /// <summary>
    /// Offered only when Step.Result is a failure, so Step and Step.Result are non-null when the
    /// menu item is clicked. The result's exception text becomes the dialog title.
    /// </summary>
    private void OpenExceptionStep(object sender, EventArgs e)
    {
        using (var dialog = new ErrorDetailsForm(new LogItem
        {
            Message = Step.Result.Message,
            Trace = Step.Result.Trace,
            Title = Step.Result.Exception,
            StepName = Step.Name
        }))
        {
            dialog.ShowDialog(this);
        }
    }

    /// <summary>
    /// Runs through RunController. Its GetError task is awaited only when Execute returns 0.
    /// </summary>
    private async void RunOnlyStep(object sender, EventArgs e)
    {
        var cmd = new RunController();
        if (cmd.Execute(this) == 0)
        {
            await cmd.GetError();
        }
    }

    #endregion Toolbar Events

    /// <summary>
    /// Both handlers are attached to every step added or loaded. They cast the sender back to the
    /// step and refresh its list row.
    /// </summary>
    private void DataSync_ActionStatusChanged(object sender, EventArgs e)
    {
        UpdateStepStatus(sender as IStepHandler);
    }

    private void DataSync_ActionChanged(object sender, EventArgs e)
    {
        UpdateStep(sender as IStepHandler);
    }

    /// <summary>
    /// Compares the tag against four resource strings in turn; any tag that matches none goes to
    /// ActionRegistry. Stop only sets the flag and does not wait for the run to end.
    /// </summary>
    private async Task ExecuteTask(string cmd)
    {
        if (cmd == ResourceStrings.GetString(-1051497107))
        {
            Stop = true;
        }
        else if (cmd == ResourceStrings.GetString(-1051497058))
        {
            var listView = ApplicationLevelSettingsList;
            if (Solution.Steps.Count > 0 && listView.SelectedIndices.Count > 0)
            {
                // The first block moves the contiguous run of selected rows that starts at the top
                // of the selection one place toward the end. It takes the row just after the block
                // and reinserts it at the block's start. For example, steps A B C D E with B and C
                // selected give range (1,2); D is removed from index 3 and inserted at 1, giving A
                // D B C E. The same remove and insert is applied to Solution.Steps and to the
                // ListView items so they stay aligned. Nothing happens when the block already ends
                // at the last row.
                var selectedRange = GetContiguousTopRange(listView.SelectedIndices);
                if (selectedRange.Item2 < Solution.Steps.Count - 1)
                {
                    var stp = Solution.Steps[selectedRange.Item2 + 1];
                    Solution.Steps.RemoveAt(selectedRange.Item2 + 1);
                    Solution.Steps.Insert(selectedRange.Item1, stp);

                    var listItem = listView.Items[selectedRange.Item2 + 1];
                    listView.Items.RemoveAt(selectedRange.Item2 + 1);
                    listView.Items.Insert(selectedRange.Item1, listItem);

                    RenumberItems(listView);
                    Dirty = true;
                }
            }
        }
        else if (cmd == ResourceStrings.GetString(-1051497081))
        {
            var listView = ApplicationLevelSettingsList;
            if (Solution.Steps.Count > 0 && listView.SelectedIndices.Count > 0)
            {
                // The mirror move: the contiguous run at the bottom of the selection moves one
                // place toward the start. The row just before it is removed and reinserted at the
                // block's old last index. For example, A B C D E with C and D selected give range
                // (2,3); B is removed from index 1 and inserted at 3, giving A C D B E. Nothing
                // happens when the block starts at row 0.
                var selectedRange2 = GetContiguousBottomRange(listView.SelectedIndices);
                if (selectedRange2.Item1 > 0)
                {
                    var stp = Solution.Steps[selectedRange2.Item1 - 1];
                    Solution.Steps.RemoveAt(selectedRange2.Item1 - 1);
                    Solution.Steps.Insert(selectedRange2.Item2, stp);

                    var listItem = listView.Items[selectedRange2.Item1 - 1];
                    listView.Items.RemoveAt(selectedRange2.Item1 - 1);
                    listView.Items.Insert(selectedRange2.Item2, listItem);

                    RenumberItems(listView);
                    Dirty = true;
                }
            }
        }
        else if (cmd == ResourceStrings.GetString(-1051494470))
        {
            // A full run through RunHost. Its GetError task is awaited only when Execute returns
            // 0.
            var host = new RunHost();
            if (host.Execute(this) == 0)
            {
                await host.GetError();
            }
        }
        else
        {
            ActionRegistry.GetAction(cmd, null).Execute(this);
        }
    }

    /// <summary>
    /// Chooses one of three titles. With no solution file name it shows only the product title.
    /// With a file name it uses one of two format strings, picked by Dirty, each filled with the
    /// product title and the file name without its folder.
    /// </summary>
    private void UpdateTitle()
    {
        if (!string.IsNullOrEmpty(Solution.SolutionFileName))
        {
            if (Dirty)
            {
                Text = string.Format(ResourceStrings.GetString(-1051496706), GetApplicationTitle(), Path.GetFileName(Solution.SolutionFileName));
                return;
            }

            Text = string.Format(ResourceStrings.GetString(-1051496735), GetApplicationTitle(), Path.GetFileName(Solution.SolutionFileName));
            return;
        }

        Text = GetApplicationTitle();
    }

    /// <summary>
    /// Product name, product code and system architecture, joined with separators from resources.
    /// </summary>
    private string GetApplicationTitle()
    {
        return AppContext.Current().GetProductName() + ResourceStrings.GetString(-1051493996) + AppEnvironment.Current().GetProductCode() + ResourceStrings.GetString(-1051499108) + SystemArchitecture.GetSystemArchitecture() + ResourceStrings.GetString(-1051499113);
    }

    /// <summary>
    /// Adds a project file as a new step. The current directory is set to the file's folder only
    /// when it becomes the first step, so later relative paths resolve from there. Every step after
    /// the first is set to run on Success; the first keeps the factory's condition. This method
    /// does not rebuild the list view.
    /// </summary>
    public void OpenProject(string fileName)
    {
        if (Solution.Steps.Count == 0)
        {
            var directory = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(directory))
            {
                Environment.CurrentDirectory = directory;
            }
        }

        DataSyncStepHandler project = ProjectFactory.GetProject(_solution, fileName, ApplicationSettings, SecurityService);
        if (Solution.Steps.Count > 0)
        {
            project.RunCondition = RunCondition.Success;
        }

        project.Changed += DataSync_ActionChanged;
        project.StatusChanged += DataSync_ActionStatusChanged;
        Solution.AddStep(project);
        Dirty = true;
    }

    /// <summary>
    /// Replaces the whole solution, optionally merging a second file into it, then clears Dirty and
    /// subscribes to every loaded step's change events. The current directory follows the solution
    /// file's folder whenever that folder is non-empty.
    /// </summary>
    public void OpenSolution(string fileName, string mergeFileName)
    {
        var directory = Path.GetDirectoryName(fileName);
        if (!string.IsNullOrEmpty(directory))
        {
            Environment.CurrentDirectory = directory;
        }

        _solution = SolutionFactory.GetSolution(fileName, ApplicationSettings, SecurityService);
        if (!string.IsNullOrEmpty(mergeFileName))
        {
            SolutionFactory.MergeSolution(_solution, mergeFileName);
        }

        UpdateTitle();
        Dirty = false;
        Progress(0, 0);
        UpdateRegistryPathLabel();

        foreach (IStepHandler step in Solution.Steps)
        {
            step.Changed += DataSync_ActionChanged;
            step.StatusChanged += DataSync_ActionStatusChanged;
        }
    }

    /// <summary>
    /// Records the saved path and clears Dirty, so the title loses its unsaved form.
    /// </summary>
    public void SolutionSaved(string fileName)
    {
        Dirty = false;
        Solution.SolutionFileName = fileName;
        UpdateTitle();
    }

    /// <summary>
    /// Clears the property grid before replacing the solution, so the grid no longer shows a step
    /// from the discarded solution.
    /// </summary>
    public void SolutionNew()
    {
        EventTaskManager.GetPropertyGrid().SelectedObject = null;
        _solution = new Solution();
        Dirty = false;
        Progress(0, 0);
        UpdateTitle();
        UpdateProjectView();
    }

    /// <summary>
    /// Rebuilds every row from Solution.Steps in order, which is what keeps list indices equal to
    /// step indices. It also clears each step's Result and resets its image by type, so any earlier
    /// run results vanish from the list. Rows are numbered from 1.
    /// </summary>
    public void UpdateProjectView()
    {
        ApplicationLevelSettingsList.Items.Clear();
        var index = 0;
        foreach (IStepHandler step in Solution.Steps)
        {
            step.Result = null;
            step.Image = step.IsDataSyncHandler ? ImageIndex.DataSyncStep : ImageIndex.EventStep;

            var item = new ListViewItem(string.Format(ResourceStrings.GetString(-1051496687), ++index, step.Name))
            {
                ImageIndex = (int)step.Image,
                Tag = step
            };
            item.SubItems.Add(step.RunCondition.ToString());
            ApplicationLevelSettingsList.Items.Add(item);
        }

        SetStatusMessage(string.Format(ResourceStrings.GetString(-1051496689), Solution.Steps.Count));
        UpdateRegistryPathLabel();
    }

    /// <summary>
    /// Called from other threads as well. Invoke re-enters the method on the UI thread and waits,
    /// and the same pattern is used by the updaters below. Settings are listed sorted by name.
    /// </summary>
    public void UpdateSettingView()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(UpdateSettingView));
            return;
        }

        SolutionSettingsControl.GetListView().Items.Clear();
        foreach (UserSetting setting in Solution.Settings.OrderBy(x => x.Name))
        {
            var item = new ListViewItem(setting.Name);
            item.SubItems.Add(setting.Value);
            SolutionSettingsControl.GetListView().Items.Add(item);
        }
    }

    /// <summary>
    /// Finds the row whose Tag is this exact step object. It renumbers the row from its current
    /// position, refreshes the run condition and the property grid, and marks the solution dirty. A
    /// step with no row is ignored.
    /// </summary>
    public void UpdateStep(IStepHandler step)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<IStepHandler>(UpdateStep), step);
            return;
        }

        foreach (ListViewItem item in ApplicationLevelSettingsList.Items)
        {
            if (item.Tag == step)
            {
                var index = ApplicationLevelSettingsList.Items.IndexOf(item);
                Dirty = true;
                item.Text = string.Format(ResourceStrings.GetString(-1051496687), index + 1, step.Name);
                item.SubItems[1].Text = step.RunCondition.ToString();
                EventTaskManager.GetPropertyGrid().Refresh();
                return;
            }
        }
    }

    /// <summary>
    /// Rebuilds the row's sub-items. Clearing SubItems also drops the first column, so the text is
    /// saved and restored. Without a result only the run condition is shown. Otherwise it adds the
    /// result type, the formatted duration, then the source, target, add, update and delete counts.
    /// The status bar then shows the running message for a running step, or the step count.
    /// </summary>
    public void UpdateStepStatus(IStepHandler step)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<IStepHandler>(UpdateStepStatus), step);
            return;
        }

        foreach (ListViewItem item in ApplicationLevelSettingsList.Items)
        {
            if (item.Tag == step)
            {
                item.ImageIndex = (int)step.Image;
                var text = item.Text;
                item.SubItems.Clear();
                item.Text = text;
                item.SubItems.Add(step.RunCondition.ToString());

                if (step.Result == null)
                    break;

                item.SubItems.Add(step.Result.Type.ToString());
                item.SubItems.Add(string.Format(ResourceStrings.GetString(-1051496642), step.Result.Duration, step.Result.Duration, step.Result.Duration, step.Result.Duration));
                item.SubItems.Add(step.Result.SourceRowCount.ToString());
                item.SubItems.Add(step.Result.TargetRowCount.ToString());
                item.SubItems.Add(step.Result.AddCount.ToString());
                item.SubItems.Add(step.Result.UpdateCount.ToString());
                item.SubItems.Add(step.Result.DeleteCount.ToString());
                break;
            }
        }

        // Null-conditional access: a step with no result falls through to the step-count message.
        if (step.Result?.Type == StepTaskResult.Running)
        {
            SetStatusMessage(step.Name + ResourceStrings.GetString(-1051496621));
            return;
        }

        SetStatusMessage(string.Format(ResourceStrings.GetString(-1051496689), Solution.Steps.Count));
    }

    /// <summary>
    /// Stores the path in a process-level environment variable, so it is visible only to this
    /// process and anything it starts, then refreshes the label.
    /// </summary>
    public void UpdateRegistryPath(string path)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<string>(UpdateRegistryPath), path);
            return;
        }

        Environment.SetEnvironmentVariable(ResourceStrings.GetString(-1051495433), path, EnvironmentVariableTarget.Process);
        UpdateRegistryPathLabel();
    }

    /// <summary>
    /// Removes each step in turn, so the list is rebuilt once per removed step.
    /// </summary>
    public void DeleteStep(ICollection<IStepHandler> steps)
    {
        foreach (IStepHandler step in steps)
        {
            DeleteStep(step);
        }
    }

    /// <summary>
    /// Matches by reference and returns right after removing, which keeps the foreach from
    /// continuing over a modified collection. A step that is not found changes nothing, including
    /// Dirty.
    /// </summary>
    public void DeleteStep(IStepHandler step)
    {
        foreach (IStepHandler current in Solution.Steps)
        {
            if (current == step)
            {
                Solution.Steps.Remove(current);
                UpdateProjectView();
                Dirty = true;
                return;
            }
        }
    }

    /// <summary>
    /// Like OpenProject, any step added after the first defaults to running on Success. Change
    /// events are hooked before the step enters the solution.
    /// </summary>
    public void AddStep(IStepHandler step)
    {
        if (Solution.Steps.Count > 0)
        {
            step.RunCondition = RunCondition.Success;
        }

        step.Changed += DataSync_ActionChanged;
        step.StatusChanged += DataSync_ActionStatusChanged;
        Solution.AddStep(step);
        Dirty = true;
        UpdateProjectView();
    }

    /// <summary>
    /// Same as AddStep, but inserts at the given position, which Solution.AddStep receives
    /// unchecked.
    /// </summary>
    public void AddStep(IStepHandler step, int index)
    {
        if (Solution.Steps.Count > 0)
        {
            step.RunCondition = RunCondition.Success;
        }

        step.Changed += DataSync_ActionChanged;
        step.StatusChanged += DataSync_ActionStatusChanged;
        Solution.AddStep(step, index);
        Dirty = true;
        UpdateProjectView();
    }

    /// <summary>
    /// A positive step index prefixes the message with the step number, in the same format as list
    /// rows; zero or a negative index logs the message as is.
    /// </summary>
    public void LogEvent(LogSeverity severity, int stepIndex, string message, DateTime time, string source, string details)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<LogSeverity, int, string, DateTime, string, string>(LogEvent), severity, stepIndex, message, time, source, details);
            return;
        }

        ApplicationLogViewer.AddLogEntry(severity, stepIndex > 0 ? string.Format(ResourceStrings.GetString(-1051496687), stepIndex, message) : message, time, source, details);
    }

    /// <summary>
    /// Also rebuilds the steps view, which clears every step's Result along with the log.
    /// </summary>
    public void LogClear()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(LogClear));
            return;
        }

        ApplicationLogViewer.Clear();
        UpdateProjectView();
    }

    public void Progress(double value, double maximum)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<double, double>(Progress), value, maximum);
        }
    }

    /// <summary>
    /// The flag means run is allowed, so _running is its inverse. The status strip gets a new
    /// renderer built with the running state, and the run and stop buttons are toggled opposite
    /// each other.
    /// </summary>
    public void SetRun(bool enabled)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<bool>(SetRun), enabled);
            return;
        }

        _running = !enabled;
        statusStrip.Renderer = new StatusStripRenderer(_running);
        ToolbarControl.GetButtonNine().Enabled = enabled;
        ToolbarControl.GetButtonTen().Enabled = !enabled;
    }

    public void ExecuteStep(IStepHandler step)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<IStepHandler>(ExecuteStep), step);
            return;
        }

        SetStatusMessage(step.Name + ResourceStrings.GetString(-1051496621));
    }

    /// <summary>
    /// A zero duration leaves the time text empty. Success and SuccessDataChanges both count as
    /// success and set exit code 0; any other result sets 1. In silent mode the window then closes,
    /// which still goes through DataSyncUI_Closing.
    /// </summary>
    public void ExecuteComplete(RunCondition result, TimeSpan duration)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<RunCondition, TimeSpan>(ExecuteComplete), result, duration);
            return;
        }

        var time = duration.Ticks > 0 ? string.Format(ResourceStrings.GetString(-1051496637), duration) : string.Empty;
        var success = result == RunCondition.Success || result == RunCondition.SuccessDataChanges;

        SetStatusTime(time);
        SetStatusMessage(success
            ? ResourceStrings.GetString(-1051496572) + time + ResourceStrings.GetString(-1051496537)
            : ResourceStrings.GetString(-1051496604) + time);

        RunState.ExitCode = success ? 0 : 1;

        if (_autoRun)
        {
            Close();
        }
    }

    public void UpdateTime(TimeSpan duration)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<TimeSpan>(UpdateTime), duration);
            return;
        }

        var time = duration.Ticks > 0 ? string.Format(ResourceStrings.GetString(-1051496637), duration) : string.Empty;
        SetStatusTime(time);
    }

    public void SetStatusMessage(string message)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<string>(SetStatusMessage), message);
            return;
        }

        StatusControl.GetMessageLabel().Text = message;
    }

    public void SetStatusTime(string time)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<string>(SetStatusTime), time);
            return;
        }

        StatusControl.GetCenterLabel().Text = time;
    }

    /// <summary>
    /// Shows ProductInfo.ConnectionRegistryPath in the right status label. Unlike the other
    /// updaters it does not marshal through Invoke.
    /// </summary>
    public void UpdateRegistryPathLabel()
    {
        StatusControl.GetRightLabel().Text = ProductInfo.ConnectionRegistryPath;
    }

    void IUIContext.Close()
    {
        Close();
    }

    /// <summary>
    /// Walks the selected indices in collection order, keeping the first and each one that directly
    /// follows the last kept value, and returns its (min, max). For example, [2,3,4,7] gives (2,4).
    /// An empty selection would make Min throw, so callers check the count first.
    /// </summary>
    internal static Tuple<int, int> GetContiguousTopRange(ListView.SelectedIndexCollection selected)
    {
        var range = new List<int>();
        for (var i = 0; i < selected.Count; i++)
        {
            if (i == 0 || selected[i] == range[range.Count - 1] + 1)
            {
                range.Add(selected[i]);
            }
        }

        return new Tuple<int, int>(range.Min(), range.Max());
    }

    /// <summary>
    /// Walks from the last selected index backward, keeping the first and each one that is exactly
    /// one below the last kept value, and returns its (min, max). For example, [1,2,5,6] gives
    /// (5,6). Like the top range, it needs at least one selected index.
    /// </summary>
    internal static Tuple<int, int> GetContiguousBottomRange(ListView.SelectedIndexCollection selected)
    {
        var range = new List<int>();
        var last = 0;
        for (var i = selected.Count - 1; i >= 0; i--)
        {
            if (range.Count == 0 || selected[i] == last - 1)
            {
                last = selected[i];
                range.Add(last);
            }
        }

        return new Tuple<int, int>(range.Min(), range.Max());
    }

    /// <summary>
    /// Rewrites each row's text with its 1-based position and the step name. Rows without a step
    /// tag are left as they are.
    /// </summary>
    internal static void RenumberItems(ListView listView)
    {
        for (var i = 0; i < listView.Items.Count; i++)
        {
            var item = listView.Items[i];
            if (item.Tag is IStepHandler step)
            {
                item.Text = string.Format(ResourceStrings.GetString(-1051496687), i + 1, step.Name);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// The strips are added after the tab control, so WinForms docks them first and the tab control
    /// fills the space left between them.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(MainWindow));
        menuStrip = new MenuStrip();
        toolStrip = new ToolStrip();
        statusStrip = new StatusStrip();
        tabControl = new TabControl();
        stepsTabPage = new TabPage();
        settingsTabPage = new TabPage();
        logTabPage = new TabPage();
        tabControl.SuspendLayout();
        SuspendLayout();

        menuStrip.Location = new Point(0, 0);
        menuStrip.Name = ResourceStrings.GetString(-1051496481);
        menuStrip.Size = new Size(637, 24);
        menuStrip.TabIndex = 0;
        menuStrip.Text = ResourceStrings.GetString(-1051496481);

        toolStrip.Location = new Point(0, 24);
        toolStrip.Name = ResourceStrings.GetString(-1051496498);
        toolStrip.Size = new Size(637, 25);
        toolStrip.TabIndex = 1;
        toolStrip.Text = ResourceStrings.GetString(-1051496498);

        statusStrip.Location = new Point(0, 509);
        statusStrip.Name = ResourceStrings.GetString(-1051496463);
        statusStrip.Size = new Size(637, 22);
        statusStrip.TabIndex = 2;
        statusStrip.Text = ResourceStrings.GetString(-1051496463);

        tabControl.Controls.Add(stepsTabPage);
        tabControl.Controls.Add(settingsTabPage);
        tabControl.Controls.Add(logTabPage);
        tabControl.Dock = DockStyle.Fill;
        tabControl.HotTrack = true;
        tabControl.Location = new Point(0, 49);
        tabControl.Name = ResourceStrings.GetString(-1051496478);
        tabControl.SelectedIndex = 0;
        tabControl.Size = new Size(637, 460);
        tabControl.TabIndex = 3;

        stepsTabPage.Location = new Point(4, 22);
        stepsTabPage.Name = ResourceStrings.GetString(-1051498476);
        stepsTabPage.Padding = new Padding(3);
        stepsTabPage.Size = new Size(629, 434);
        stepsTabPage.TabIndex = 0;
        stepsTabPage.Text = ResourceStrings.GetString(-1051496184);
        stepsTabPage.UseVisualStyleBackColor = true;

        settingsTabPage.Location = new Point(4, 22);
        settingsTabPage.Name = ResourceStrings.GetString(-1051498491);
        settingsTabPage.Padding = new Padding(3);
        settingsTabPage.Size = new Size(629, 434);
        settingsTabPage.TabIndex = 1;
        settingsTabPage.Text = ResourceStrings.GetString(-1051498441);
        settingsTabPage.UseVisualStyleBackColor = true;

        logTabPage.Location = new Point(4, 22);
        logTabPage.Name = ResourceStrings.GetString(-1051498460);
        logTabPage.Padding = new Padding(3);
        logTabPage.Size = new Size(629, 434);
        logTabPage.TabIndex = 2;
        logTabPage.Text = ResourceStrings.GetString(-1051498413);
        logTabPage.UseVisualStyleBackColor = true;

        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(637, 531);
        Controls.Add(tabControl);
        Controls.Add(statusStrip);
        Controls.Add(toolStrip);
        Controls.Add(menuStrip);
        Icon = (Icon)resources.GetObject(ResourceStrings.GetString(-1051498631));
        MainMenuStrip = menuStrip;
        Name = ResourceStrings.GetString(-1051498419);
        StartPosition = FormStartPosition.WindowsDefaultBounds;
        Text = ResourceStrings.GetString(-1051498375);
        tabControl.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Wrapper used as drag data, so step drags can be told apart from file drops by type in
    /// DragOver and DragDrop.
    /// </summary>
    private sealed class DragPayload<T>
    {
        private readonly T _value;

        public DragPayload(T value)
        {
            _value = value;
        }

        public T GetValue()
        {
            return _value;
        }
    }
}
