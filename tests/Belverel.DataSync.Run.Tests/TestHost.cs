using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Tests
{
    /// <summary>
    /// The main window's side of IUIContext without a window: holds the solution and records
    /// what the program's actions and its run report back.
    /// </summary>
    class TestHost : IUIContext, IApplicationSettings
    {
        public readonly List<string> Log = new List<string>();
        public readonly ManualResetEventSlim Completed = new ManualResetEventSlim();
        public RunCondition? Outcome;

        // The test host names its config file by a relative path and a run changes the current directory
        // (as the program does), so the registered ADO.NET providers are read once before any run.
        static TestHost()
        {
            System.Data.Common.DbProviderFactories.GetFactoryClasses();
        }

        public TestHost(Solution solution = null)
        {
            Solution = solution ?? new Solution();
        }

        public bool Dirty { get; set; }
        public Control MainForm => null;
        public Solution Solution { get; private set; }
        public IStepHandler Step => null;
        public int StepIndex => -1;
        public ICollection<IStepHandler> SelectedSteps { get; set; } = new List<IStepHandler>();
        public IApplicationSettings ApplicationSettings => this;
        public IDataSourceSecurityService SecurityService { get; } = new DefaultSecurityService();
        public bool Stop { get; set; }

        public string SMTPServer { get; set; } = "127.0.0.1";
        public string SMTPUsername { get; set; }
        public string SMTPPassword { get; set; }
        public bool SMTPUseSSL { get; set; }
        public int SMTPPort { get; set; } = 25;

        public void Close() { }
        public void OpenProject(string fileName)
        {
            AddStep(Factories.ProjectFactory.GetProject(Solution, fileName, this, SecurityService));
        }
        public void OpenSolution(string fileName, string configuration)
        {
            Solution = Factories.SolutionFactory.GetSolution(fileName, this, SecurityService);
        }
        public void UpdateProjectView() { }
        public void UpdateSettingView() { }
        public void UpdateStep(IStepHandler step) { }
        public void UpdateStepStatus(IStepHandler step) { }
        public void DeleteStep(IStepHandler steps) { Solution.Steps.Remove(steps); Dirty = true; }
        public void DeleteStep(ICollection<IStepHandler> steps) { foreach (var s in steps) DeleteStep(s); }
        public void AddStep(IStepHandler step)
        {
            if (Solution.Steps.Count > 0) step.RunCondition = RunCondition.Success;
            Solution.AddStep(step);
            Dirty = true;
        }
        public void AddStep(IStepHandler step, int index) { Solution.AddStep(step, index); Dirty = true; }
        public void SolutionSaved(string fileName) { Dirty = false; Solution.SolutionFileName = fileName; }
        public void SolutionNew() { Solution = new Solution(); Dirty = false; }
        public void LogEvent(LogSeverity severity, int index, string title, DateTime time, string message, string trace)
        {
            lock (Log) Log.Add(string.Format("{0}|{1}|{2}|{3}", severity, index, title, message));
        }
        public void LogClear() { lock (Log) Log.Clear(); }
        public void Progress(double total, double current) { }
        public void ExecuteStep(IStepHandler step) { }
        public void ExecuteComplete(RunCondition condition, TimeSpan elapsed) { Outcome = condition; Completed.Set(); }
        public void UpdateTime(TimeSpan elapsed) { }
        public void SetRun(bool value) { }
        public void UpdateRegistryPath(string path) { }

        /// <summary>
        /// Project.Run through the program's ActionFactory; waits for the run to finish.
        /// </summary>
        public RunCondition Run(int timeoutSeconds = 60)
        {
            Completed.Reset();
            ActionFactory.GetAction("Project.Run").ExecuteAppAction(this);
            if (!Completed.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                throw new TimeoutException("run did not complete");
            return Outcome.Value;
        }
    }
}
