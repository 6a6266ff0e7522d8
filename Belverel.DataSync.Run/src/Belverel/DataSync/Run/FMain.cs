/*
 * Implements the main window that lists a solution's steps, runs them and shows their log and
 * progress. Steps live in Solution.Steps, and the list view in projectView is rebuilt from that
 * list so that row n is step n. Toolbar and menu commands, keys and double-clicks mostly go
 * through ActionFactory, which receives this form as the IUIContext. The move, stop and delete
 * handlers work on the list directly. Methods that a running step may call from another thread
 * hand themselves to the UI thread with BeginInvoke before touching controls. When the constructor
 * is asked to execute, the form closes itself once ExecuteComplete reports the run's result.
 */
using Belverel.DataSync.Run.Models;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Belverel.DataSync.Run.Interfaces;
using System.IO;
using System.Drawing;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Controls;
using Belverel.Licensing;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Factories;

namespace Belverel.DataSync.Run
{
    [LicenseProvider(typeof(MyLicenseProvider))]
    public partial class FMain : Form, IUIContext
    {
        private Solution solution = new Solution();
        /// <summary>
        /// Static, so the lock around the Stop flag is shared by every FMain instance in the
        /// process.
        /// </summary>
        private static object sync_object = new object();

        private LogView logView;
        private ProjectView projectView;

        public FMain()
        {
            InitializeComponent();
            Setup();
            SetupLayout();
        }

        /// <summary>
        /// Opens each file in files in order, then optionally runs the solution at once. files and
        /// windowState must not be null, because Length and Equals are called on them.
        /// </summary>
        public FMain(string[] files, bool execute, string windowState)
        {
            InitializeComponent();

            Setup();

            // "minimize" or "min", in any case, starts the window minimized with the saved
            // location and size. Any other value restores the saved window state through
            // SetupLayout instead.
            if (windowState.Equals("minimize", StringComparison.OrdinalIgnoreCase) || windowState.Equals("min", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    this.StartPosition = FormStartPosition.Manual;
                    WindowState = FormWindowState.Minimized;
                    Location = Global.Instance.ApplicationSettings.Location;
                    Size = Global.Instance.ApplicationSettings.Size;
                }
                catch
                {
                    // Invalid Details
                }
            }
            else
            {
                SetupLayout();
            }

            if (files.Length > 0)
            {
                ActionFileOpen file_open = new ActionFileOpen();

                foreach (string f in files)
                {
                    file_open.OpenFile(this, f);
                }
            }

            // Before the run starts, quitOnComplete is set so that ExecuteComplete closes the
            // form. The dirty field is cleared directly, which leaves the title text unchanged.
            if (execute)
            {
                quitOnComplete = true;
                dirty = false;

                ActionProjectRun runAction = new ActionProjectRun();
                runAction.ExecuteAppAction(this);
            }
        }

        private void Setup()
        {
            UIFontHelper.SetFont(this);

            // Form Setup
            barManager1.Renderer = new ActiproSoftware.UIStudio.Bar.Office2003BarRenderer(ActiproSoftware.Drawing.WindowsColorSchemeType.NormalColor);
            this.FormClosing += new FormClosingEventHandler(FMain_FormClosing);
            this.KeyDown += new KeyEventHandler(FMain_KeyDown);
            // KeyPreview lets FMain_KeyDown see F1 before the focused child control handles it.
            this.KeyPreview = true;

            // Bar Handlers
            barManager1.CommandClick += new ActiproSoftware.UIStudio.Bar.BarCommandLinkEventHandler(barManager1_CommandClick);

            logView = new LogView();
            logView.Dock = DockStyle.Fill;

            projectView = new ProjectView();
            projectView.Dock = DockStyle.Fill;
            projectView.ProjectList.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(ProjectList_ItemSelectionChanged);
            // Row icons come from imageList1, whose five images are keyed project, run, info,
            // success and error at positions 0 to 4. Each step's Image value is cast to one of
            // these positions.
            projectView.ProjectList.SmallImageList = imageList1;
            projectView.ProjectList.PreviewKeyDown += new PreviewKeyDownEventHandler(ProjectList_PreviewKeyDown);
            projectView.ProjectList.DoubleClick += new EventHandler(ProjectList_DoubleClick);

            tabLog.Controls.Add(logView);
            tabProjects.Controls.Add(projectView);

            UpdateTitleText();
            UpdateProjectView();
        }

        void ProjectList_DoubleClick(object sender, EventArgs e)
        {
            // Does nothing when no row is selected, so double-clicking empty space opens no
            // project.
            if (Step != null)
            {
                UIAction action = ActionFactory.GetAction("File.OpenProject");
                action.ExecuteAppAction(this);
            }
        }

        private void SetupLayout()
        {
            try
            {
                // Manual start position lets the saved Location take effect. A bad saved value is
                // ignored, and the designer's defaults are kept.
                this.StartPosition = FormStartPosition.Manual;
                WindowState = Global.Instance.ApplicationSettings.FormWindowState;
                Location = Global.Instance.ApplicationSettings.Location;
                Size = Global.Instance.ApplicationSettings.Size;
            }
            catch
            {
                // Invalid Details
            }
        }

        void FMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1 )
            {
                UIAction action = new ActionHelpContents();
                action.ExecuteAppAction(this);
            }
        }

        void ProjectList_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Delete:
                    // The Delete key is caught here in PreviewKeyDown, before the list view
                    // handles it itself, and runs the same Project.Delete action as the toolbar.
                    UIAction action = ActionFactory.GetAction("Project.Delete", null);
                    action.ExecuteAppAction(this);
                    break;
            }
        }

        void ProjectList_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // The event also fires when an item is deselected, so that item's properties are shown
            // too. Rows and steps share positions, so the check only skips indices outside the
            // step list.
            if (e.ItemIndex > -1 && e.ItemIndex < this.Solution.Steps.Count)
            {
                IStepHandler Step = this.Solution.Steps[e.ItemIndex];
                projectView.PropertyGrid.SelectedObject = Step.PropertyView;
            }
        }

        void FMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            UIAction action = ActionFactory.GetAction("File.Close");

            // Closing goes ahead only if the File.Close action returns Success. Any other result
            // cancels the close and leaves the form open.
            if (UIActionResult.Success == action.ExecuteAppAction(this))
            {
                try
                {
                    Global.Instance.ApplicationSettings.FormWindowState = WindowState;

                    // Size and location are saved only in the Normal state, because minimized or
                    // maximized bounds are not the ones to restore on the next start.
                    if (WindowState == FormWindowState.Normal)
                    {
                        Global.Instance.ApplicationSettings.Size = this.Size;
                        Global.Instance.ApplicationSettings.Location = this.Location;
                    }

                    Global.Instance.ApplicationSettings.Save();
                }
                catch
                {
                    // Invalid Details
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        void barManager1_CommandClick(object sender, ActiproSoftware.UIStudio.Bar.BarCommandLinkEventArgs e)
        {
            // FullName joins the category and name given in the designer, so "Project" with "Stop"
            // is matched as "Project.Stop".
            switch (e.Command.FullName)
            {
                case ("Project.Stop"):
                    this.Stop = true;
                    break;

                case ("Project.MoveDown"):
                    ListView lv = projectView.ProjectList;

                    // Only the first selected row moves. With three steps and row 1 selected, the
                    // step goes to position 2. When row 2, the last, is selected, nothing moves.
                    if (this.Solution.Steps.Count > 0 && lv.SelectedIndices.Count > 0)
                    {
                        int index = lv.SelectedIndices[0];

                        if (index < this.Solution.Steps.Count - 1)
                        {
                            IStepHandler step = this.Solution.Steps[index];
                            this.Solution.Steps.RemoveAt(index);
                            this.Solution.Steps.Insert(index + 1, step);
                            UpdateProjectView();
                            // UpdateProjectView rebuilds every row and drops the selection, so the
                            // moved step is selected again at its new position.
                            lv.Items[index + 1].Selected = true;
                        }
                    }
                    break;

                case ("Project.MoveUp"):
                    ListView lv2 = projectView.ProjectList;

                    if (this.Solution.Steps.Count > 0 && lv2.SelectedIndices.Count > 0)
                    {
                        int index = lv2.SelectedIndices[0];

                        if (index > 0)
                        {
                            IStepHandler step = this.Solution.Steps[index];
                            this.Solution.Steps.RemoveAt(index);
                            this.Solution.Steps.Insert(index - 1, step);
                            UpdateProjectView();
                            lv2.Items[index - 1].Selected = true;
                        }
                    }
                    break;

                default:
                    {
                        // Every other command goes to ActionFactory by name. The command's Tag is
                        // passed only when it is a string, and null is passed otherwise.
                        UIAction action = ActionFactory.GetAction(e.Command.FullName, e.Command.Tag as String);
                        action.ExecuteAppAction(this);
                    }
                    break;
            }
        }

        void step_Changed(object sender, EventArgs e)
        {
            UpdateStep(sender as IStepHandler);
        }

        void step_StatusChanged(object sender, EventArgs e)
        {
            UpdateStepStatus(sender as IStepHandler);
        }

        private void UpdateTitleText()
        {
            // For example, with application name "App" and file "C:\data\a.xml", the title is "App
            // [a.xml]" and gains a trailing "*" while there are unsaved changes.
            if (!string.IsNullOrEmpty(Solution.SolutionFileName))
            {
                if (Dirty)
                    Text = string.Format("{0} [{1}]*", Global.Instance.ApplicationName, Path.GetFileName(Solution.SolutionFileName));
                else
                    Text = string.Format("{0} [{1}]",  Global.Instance.ApplicationName, Path.GetFileName(Solution.SolutionFileName));
            }
            else
            {
                Text = Global.Instance.ApplicationName;
            }
        }

        public Solution Solution
        {
            get { return solution; }
        }

        /// <summary>
        /// Returns the step under the first selected row, or null when nothing is selected.
        /// </summary>
        public IStepHandler Step
        {
            get
            {
                if (projectView.ProjectList.SelectedIndices.Count > 0)
                {
                    return this.Solution.Steps[projectView.ProjectList.SelectedIndices[0]];
                }

                return null;
            }
        }

        private bool dirty = false;

        public bool Dirty
        {
            get { return dirty; }
            // Every assignment refreshes the title, so the "*" marker follows the flag.
            set { dirty = value; UpdateTitleText(); }
        }

        private bool stop = false;

        public bool Stop
        {
            // The lock serializes reads and writes of the flag, which the Stop command sets on the
            // UI thread.
            get { lock (sync_object) { return stop; } }
            set { lock (sync_object) { stop = value; } }
        }

        public Control MainForm
        {
            get { return this; }
        }

        /// <summary>
        /// Builds a new list on each call, in the list view's selected-index order. Callers can
        /// therefore remove steps from the solution while they go through it.
        /// </summary>
        public ICollection<IStepHandler> SelectedSteps
        {
            get
            {
                ICollection<IStepHandler> steps = new List<IStepHandler>();
                foreach (int item in projectView.ProjectList.SelectedIndices)
                {
                    steps.Add(this.Solution.Steps[item]);
                }

                return steps;
            }
        }

        public void OpenProject(string fileName)
        {
            DataSyncStepHandler projectHandler = ProjectFactory.GetProject(this.Solution, fileName, ApplicationSettings, SecurityService);

            // Each step added after the first is given RunCondition.Success, and the first keeps
            // whatever the factory set. This method does not rebuild the list view.
            if (this.Solution.Steps.Count > 0)
                projectHandler.RunCondition = RunCondition.Success;

            // Subscribing to Changed and StatusChanged makes later edits and status changes of
            // this step update its row.
            projectHandler.Changed += new EventHandler(step_Changed);
            projectHandler.StatusChanged += new EventHandler(step_StatusChanged);
            this.Solution.AddStep(projectHandler);

            Dirty = true;
        }

        public void OpenSolution(string fileName, string configuration)
        {
            // Replaces the whole solution object. When configuration is not null, it is merged
            // into the loaded solution.
            solution = SolutionFactory.GetSolution(fileName, ApplicationSettings, SecurityService);

            if (configuration != null)
                SolutionFactory.MergeSolution(solution, configuration);

            UpdateTitleText();

            Dirty = false;

            Progress(0, 0);

            // Each loaded step gets the same change and status handlers that AddStep attaches.
            foreach (IStepHandler project in this.Solution.Steps)
            {
                project.Changed += new EventHandler(step_Changed);
                project.StatusChanged += new EventHandler(step_StatusChanged);
            }
        }

        public void SolutionSaved(string fileName)
        {
            // Dirty's setter refreshes the title before the new file name is stored, so the title
            // is refreshed again below.
            Dirty = false;
            this.Solution.SolutionFileName = fileName;

            UpdateTitleText();
        }

        public void SolutionNew()
        {
            // Cleared first so that the grid does not go on showing a step of the discarded
            // solution.
            projectView.PropertyGrid.SelectedObject = null;

            solution = new Solution();


            Dirty = false;
            Progress(0, 0);

            UpdateTitleText();
            UpdateProjectView();
        }

        public void UpdateProjectView()
        {
            projectView.ProjectList.Items.Clear();

            int stepIndex = 0;
            foreach (IStepHandler project in this.Solution.Steps)
            {
                // Row text numbers the steps from 1, for example "1:Copy" and "2:Load". Tag keeps
                // the handler itself, which UpdateStep and UpdateStepStatus match by reference.
                ListViewItem item = new ListViewItem(string.Format("{0}:{1}", ++stepIndex, project.Name));
                item.ImageIndex = (int)project.Image;
                // Sub-items 1 and 2 hold the run condition and the configuration data. UpdateStep
                // writes them back by these positions.
                item.SubItems.Add(project.RunCondition.ToString());
                item.SubItems.Add(project.ConfigurationData);
                item.Tag = project;
                projectView.ProjectList.Items.Add(item);
            }

            // Shows the step count, for example "3 Steps". UpdateTime later replaces this text
            // while a run shows its elapsed time.
            toolStripProjectCountLabel.Text = String.Format("{0} Steps", this.Solution.Steps.Count);
        }

        public void UpdateStep(IStepHandler step)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the update on the UI thread and returns at once, so the row
                // changes after this call has returned.
                this.BeginInvoke(new Action<IStepHandler>(UpdateStep), step);
                return;
            }

            foreach (ListViewItem item in projectView.ProjectList.Items)
            {
                if (item.Tag == step)
                {
                    // Only a step that has a row marks the solution dirty, and the row text is
                    // replaced by the bare step name.
                    Dirty = true;
                    item.ImageIndex = (int)step.Image;
                    item.Text = step.Name;
                    item.SubItems[1].Text = step.RunCondition.ToString();
                    item.SubItems[2].Text = step.ConfigurationData;
                    break;
                }
            }
        }

        public void UpdateStepStatus(IStepHandler step)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action<IStepHandler>(UpdateStepStatus), step);
                return;
            }

            foreach (ListViewItem item in projectView.ProjectList.Items)
            {
                if (item.Tag == step)
                {
                    // Only the icon changes and Dirty is left alone, because a status change is
                    // not an edit of the solution.
                    item.ImageIndex = (int)step.Image;
                    break;
                }
            }
        }

        public void DeleteStep(ICollection<IStepHandler> steps)
        {
            foreach (IStepHandler step in steps)
            {
                // Each removal rebuilds the list view once. The collection passed in must not be
                // Solution.Steps itself.
                DeleteStep(step);
            }
        }

        public void DeleteStep(IStepHandler step)
        {
            foreach (IStepHandler item in Solution.Steps)
            {
                if (item == step)
                {
                    // The loop is left right after the removal, so it never advances over the
                    // changed collection.
                    Solution.Steps.Remove(item);
                    UpdateProjectView();
                    Dirty = true;
                    break;
                }
            }
        }

        public void AddStep(IStepHandler step)
        {
            if (this.Solution.Steps.Count > 0)
                step.RunCondition = RunCondition.Success;

            step.Changed += new EventHandler(step_Changed);
            step.StatusChanged += new EventHandler(step_StatusChanged);
            this.Solution.AddStep(step);
            Dirty = true;
            UpdateProjectView();
        }

        public void LogEvent(LogSeverity severity, int stepIndex, string format, params object[] args)
        {
            // The time is taken and the message formatted on the calling thread. The log therefore
            // records when the event was raised, not when the UI thread handled it.
            LogEvent(severity, stepIndex, DateTime.Now, string.Format(format, args));
        }

        public void LogEvent(LogSeverity severity, int stepIndex, DateTime time, string message)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action<LogSeverity, int, DateTime, string>(LogEvent), severity, stepIndex, time, message);
                return;
            }

            // stepIndex counts from 1. For example, 2 with a second step named "Copy" is shown as
            // "2:Copy". A value of 0 or one past the step count is shown as the bare number.
            if (stepIndex > 0 && stepIndex <= this.Solution.Steps.Count)
            {
                logView.LogEvent(severity, string.Format("{0}:{1}", stepIndex, this.Solution.Steps[stepIndex - 1].Name), time, message);
            }
            else
            {
                logView.LogEvent(severity, stepIndex.ToString(), time, message);
            }

            // Events also go through the solution's own LogEvent when the
            // LogEventsToWindowsApplicationLog setting is on.
            if (Global.Instance.ApplicationSettings.LogEventsToWindowsApplicationLog)
            {
                this.Solution.LogEvent(severity, stepIndex, message);
            }
        }

        public void LogClear()
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action(LogClear));
                return;
            }

            logView.LogClear();
        }

        public void Progress(double total, double current)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action<double,double>(Progress), total, current);
                return;
            }

            // A current value of 0 always resets the bar. Otherwise the percentage is the current
            // value over the total, so a total of 8 with a current value of 2 gives 25.
            if (current == 0)
                toolStripProgressBar1.Value = 0;
            else
                toolStripProgressBar1.Value = (int)((current / total) * 100);
        }

        public void SetRun(bool value)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action<bool>(SetRun), value);
                return;
            }

            // Run and Stop are always set to opposite states, matching the designer, which starts
            // with Stop disabled.
            barManager1.Commands["Project.Run"].Enabled = value;
            barManager1.Commands["Project.Stop"].Enabled = !value;
        }

        private bool quitOnComplete = false;

        public void ExecuteComplete(RunCondition condition, TimeSpan elapsed)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action<RunCondition, TimeSpan>(ExecuteComplete), condition, elapsed);
                return;
            }

            // Success maps to a return value of 0, and any other condition stores its own integer
            // value in Program.Return_Value.
            if (condition == RunCondition.Success)
            {
                Program.Return_Value = 0;
            }
            else
            {
                Program.Return_Value = (int)condition;
            }

            if (quitOnComplete)
            {
                // Close raises FormClosing, so the File.Close action still decides whether the
                // window actually closes.
                Close();
            }
        }

        #region IUIContext Members

        private IDataSourceSecurityService securityService;

        public IApplicationSettings ApplicationSettings
        {
            get { return Global.Instance.ApplicationSettings; }
        }

        public IDataSourceSecurityService SecurityService
        {
            // The service is created on first use and the same instance is returned afterwards.
            get { return securityService ?? (securityService = SecurityServiceFactory.GetService()); }
        }

        public int StepIndex
        {
            // Returns the first selected row's position, which is also the step's position, or -1
            // when nothing is selected.
            get { return projectView.ProjectList.SelectedIndices.Count > 0 ? projectView.ProjectList.SelectedIndices[0] : -1; }
        }

        public void AddStep(IStepHandler step, int index)
        {
            if (this.Solution.Steps.Count > 0)
                step.RunCondition = RunCondition.Success;

            step.Changed += new EventHandler(step_Changed);
            step.StatusChanged += new EventHandler(step_StatusChanged);
            // Same as AddStep(IStepHandler), except that the solution places the step at the given
            // index.
            this.Solution.AddStep(step, index);
            Dirty = true;
            UpdateProjectView();
        }

        public void LogEvent(LogSeverity severity, int stepIndex, string title, DateTime time, string message, string trace)
        {
            // A non-empty title becomes a prefix, so title "Copy" and message "done" are logged as
            // "Copy: done".
            LogEvent(severity, stepIndex, time, string.IsNullOrEmpty(title) ? message : string.Format("{0}: {1}", title, message));
        }

        public void ExecuteStep(IStepHandler step)
        {
            // Starting a step only refreshes its row icon.
            UpdateStepStatus(step);
        }

        public void UpdateTime(TimeSpan elapsed)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action<TimeSpan>(UpdateTime), elapsed);
                return;
            }

            // The hh\:mm\:ss format shows the hours, minutes and seconds of the elapsed time.
            // Three steps at 65 seconds read "3 Steps 00:01:05", and whole days are not shown.
            toolStripProjectCountLabel.Text = String.Format("{0} Steps {1:hh\\:mm\\:ss}", this.Solution.Steps.Count, elapsed);
        }

        public void UpdateSettingView()
        {
            // The solution settings show in the property grid of the selected step.
            projectView.PropertyGrid.Refresh();
        }

        public void UpdateRegistryPath(string path)
        {
            // FMain shows no connection registry path.
        }

        void IUIContext.Close()
        {
            // Goes through Form.Close, so the same FormClosing check applies as when the user
            // closes the window.
            this.Close();
        }

        #endregion
    }
}
