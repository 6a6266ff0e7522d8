using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Studio.Interfaces;

/// <summary>
/// Dialog that writes the checked compare results to the target (FCopyData). The copy loop
/// itself is RunProject in SynchronisationForm.cs; this half holds the plan, the window and the
/// IDataSynchronizationStatus members the target writer reports to.
/// </summary>
internal sealed partial class FCopyData
{
    private sealed class CopyPlan
    {
        public DataCompare DataCompare;
        public ProjectAutomationBase Automation;
        public bool WriteAdded;
        public bool WriteChanged;
        public bool DeleteChanged;
    }

    private readonly CopyPlan _currentPlan;
    private int _totalErrors;
    private readonly TextBox textLog;
    private readonly ProgressBar progressBar;
    private readonly Button buttonSync;
    private readonly Button buttonClose;
    private Thread worker;

    public FCopyData(ISyncChanges changes)
    {
        // Missing rows (only in the source) are added, changed rows updated and Added rows (only
        // in the target) deleted, each when its node is checked in the results.
        _currentPlan = new CopyPlan
        {
            DataCompare = changes.DataCompare,
            Automation = changes.Automation,
            WriteAdded = changes.SyncMissing,
            WriteChanged = changes.SyncChanged,
            DeleteChanged = changes.SyncAdded
        };

        Text = "Synchronise";
        ClientSize = new Size(640, 420);
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        ShowInTaskbar = false;

        textLog = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Location = new Point(12, 12), Size = new Size(616, 330), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
        progressBar = new ProgressBar { Location = new Point(12, 350), Size = new Size(616, 18), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
        buttonSync = new Button { Text = "Synchronise", Location = new Point(440, 380), Size = new Size(90, 28), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
        buttonClose = new Button { Text = "Close", Location = new Point(538, 380), Size = new Size(90, 28), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
        buttonSync.Click += (s, e) => StartSync();
        buttonClose.Click += (s, e) =>
        {
            if (worker != null && worker.IsAlive)
            {
                ContinueProcessing = false;
                return;
            }
            DialogResult = _totalErrors == 0 && synchronised ? DialogResult.OK : DialogResult.Cancel;
            Close();
        };
        Controls.AddRange(new Control[] { textLog, progressBar, buttonSync, buttonClose });

        ContinueProcessing = true;
        FailOnError = Belverel.DataSync.Studio.Project.Current.SyncFailOnError;

        LogMessageInternal($"Ready: {CountSync(_currentPlan.DataCompare.Missing, _currentPlan.WriteAdded)} to add, {CountSync(_currentPlan.DataCompare.Changed, _currentPlan.WriteChanged)} to update, {CountSync(_currentPlan.DataCompare.Added, _currentPlan.DeleteChanged)} to delete.");
    }

    private bool synchronised;

    private static int CountSync(System.Collections.Generic.IList<DataCompareItem> items, bool enabled)
    {
        if (!enabled || items == null)
            return 0;
        int n = 0;
        foreach (var i in items)
            if (i.Sync) n++;
        return n;
    }

    /// <summary>
    /// True when the writer reported no error.
    /// </summary>
    private bool AutomationSynchronizationSuccessful => _totalErrors == 0;

    public bool ContinueProcessing { get; set; }

    public bool FailOnError { get; set; }

    private void StartSync()
    {
        buttonSync.Enabled = false;
        _totalErrors = 0;
        ContinueProcessing = true;
        worker = new Thread(RunProject) { IsBackground = true, Name = "FCopyData" };
        worker.Start();
    }

    public void Progress(int max, int value)
    {
        Ui(() =>
        {
            progressBar.Maximum = Math.Max(max, 1);
            progressBar.Value = Math.Max(0, Math.Min(value, progressBar.Maximum));
        });
    }

    private void LogMessageInternal(string message)
    {
        Ui(() => textLog.AppendText(message + Environment.NewLine));
    }

    private void Enable(bool enable)
    {
        Ui(() => buttonClose.Text = enable ? "Close" : "Stop");
    }

    private void CompleteResults()
    {
        synchronised = true;
        Ui(() =>
        {
            buttonClose.Text = "Close";
            LogMessageInternal(_totalErrors == 0 ? "Synchronisation complete." : $"Synchronisation complete with {_totalErrors} error(s).");
        });
    }

    private void Ui(Action action)
    {
        if (IsDisposed)
            return;
        if (InvokeRequired)
            BeginInvoke(action);
        else
            action();
    }
}
