using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.Services;

namespace Belverel.DataSync.Run.Actions
{
    /// <summary>
    /// Project.Run: runs the steps of the open solution on a worker thread. Each step's
    /// RunCondition is compared with how the run has gone so far; the main window is told about
    /// each step, the log, the progress and the end of the run through IUIContext.
    /// </summary>
    class ActionProjectRun : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (state.Solution.Steps.Count == 0)
            {
                state.ExecuteComplete(RunCondition.Success, TimeSpan.Zero);
                return UIActionResult.Failure;
            }

            var run = new SolutionRun(state);
            var form = state.MainForm;

            // Started from the constructor with -e, the window has no handle yet; the run then
            // starts once it has one, so its callbacks can be marshalled to the window.
            if (form != null && !form.IsHandleCreated)
            {
                EventHandler start = null;
                start = (s, e) => { form.HandleCreated -= start; run.Execute(); };
                form.HandleCreated += start;
            }
            else
            {
                run.Execute();
            }

            return UIActionResult.Success;
        }
    }

    /// <summary>
    /// One run of a solution: the execution context handed to each step.
    /// </summary>
    class SolutionRun : IExecutionContext, ILogger
    {
        private readonly IUIContext _host;
        private readonly IList<IStepHandler> _steps;

        public SolutionRun(IUIContext host)
        {
            _host = host;
            _steps = new List<IStepHandler>(host.Solution.Steps);
            UserSettings = Solution.GetRuntimeUserSettings();
            var settings = new List<UserSetting>(UserSettings.Values);
            Tokeniser = TokeniserService.GetDefaultTokeniser(Solution, settings, SecurityService);
        }

        public RunCondition RunningStatus { get; private set; } = RunCondition.Success;

        public IList<LogItem> LogItems { get; } = new List<LogItem>();

        public DateTime LastSuccessfulRun { get; private set; } = DateTime.MinValue;

        public DateTime StartTime { get; private set; } = DateTime.Now;

        public DateTime EndTime { get; private set; } = DateTime.Now;

        public string InstanceID { get; } = Guid.NewGuid().ToString();

        public int CurrentStepIndex { get; private set; }

        public IStepHandler CurrentStep => CurrentStepIndex < _steps.Count ? _steps[CurrentStepIndex] : null;

        public bool ContinueProcessing => !_host.Stop;

        public bool HasDataChanges { get; private set; }

        public Solution Solution => _host.Solution;

        public IList<IStepHandler> Steps => _steps;

        public ITokeniser Tokeniser { get; }

        public IDictionary<string, UserSetting> UserSettings { get; }

        public IApplicationSettings ApplicationSettings => _host.ApplicationSettings;

        public IDataSourceSecurityService SecurityService => _host.SecurityService;

        public string Context => null;

        public void Abort()
        {
            _host.Stop = true;
        }

        public Task Execute()
        {
            foreach (IStepHandler step in _steps)
            {
                step.Image = step.IsDataSyncHandler ? ImageIndex.DataSyncTask : ImageIndex.None;
                step.Result = StepExecuteResult.None;
            }

            _host.Stop = false;
            _host.SetRun(false);
            _host.LogClear();

            return Task.Run(() => ExecuteSteps());
        }

        /// <summary>
        /// Runs every step in order on the calling thread.
        /// </summary>
        public void ExecuteSteps()
        {
            if (!string.IsNullOrEmpty(Solution.SolutionFileName))
            {
                Environment.CurrentDirectory = Solution.SolutionPath;
                LastSuccessfulRun = LogInstanceSerializer.GetLastSuccessfulRun(Solution.LogLatestFileName);
            }

            StartTime = DateTime.Now;
            RunningStatus = RunCondition.Success;
            _host.Progress(_steps.Count, 0);

            try
            {
                while (CurrentStep != null)
                {
                    DateTime stepStart = DateTime.Now;
                    IStepHandler step = CurrentStep;

                    step.Result = StepExecuteResult.Running;
                    step.Image = ImageIndex.Run;
                    step.Result = ExecuteStep(step);
                    step.Result.Duration = DateTime.Now.Subtract(stepStart);

                    switch (step.Result.Type)
                    {
                        case StepTaskResult.Failure:
                            RunningStatus = RunCondition.Failure;
                            step.Image = ImageIndex.Fail;
                            LogEvent(LogSeverity.Error, step.Result.Exception ?? step.Name, step.Result.Message, step.Result.Trace);
                            break;
                        case StepTaskResult.UserAbort:
                            RunningStatus = RunCondition.Failure;
                            step.Image = ImageIndex.Skip;
                            LogEvent(LogSeverity.Warning, step.Name, "Stopped", null);
                            break;
                        case StepTaskResult.Skipped:
                            step.Image = ImageIndex.Skip;
                            LogEvent(LogSeverity.Information, step.Name, "Skipped", null);
                            break;
                        default:
                            step.Image = ImageIndex.OK;
                            LogEvent(LogSeverity.Information, step.Name, step.Result.Type.ToString(), null);
                            break;
                    }

                    if (step.Result.HasDataChanges)
                    {
                        HasDataChanges = true;
                    }

                    CurrentStepIndex++;
                    _host.Progress(_steps.Count, CurrentStepIndex);
                    _host.UpdateTime(DateTime.Now.Subtract(StartTime));
                }
            }
            finally
            {
                EndTime = DateTime.Now;

                try
                {
                    if (RunningStatus == RunCondition.Success)
                    {
                        LastSuccessfulRun = EndTime;
                    }

                    if (!string.IsNullOrEmpty(Solution.SolutionFileName))
                    {
                        Directory.CreateDirectory(Solution.SolutionDataPath);
                        LogInstanceSerializer.WriteLogFile(this, Solution.LogLatestFileName);
                    }
                }
                finally
                {
                    _host.SetRun(true);
                    _host.ExecuteComplete(RunningStatus, EndTime.Subtract(StartTime));
                }
            }
        }

        private StepExecuteResult ExecuteStep(IStepHandler step)
        {
            if (step.RunCondition == RunCondition.Disabled)
            {
                return StepExecuteResult.Skipped;
            }

            if (_host.Stop)
            {
                return StepExecuteResult.UserAbort;
            }

            bool shouldRun = step.RunCondition == RunCondition.Any
                || (step.RunCondition == RunCondition.Success && RunningStatus != RunCondition.Failure)
                || (step.RunCondition == RunCondition.SuccessDataChanges && RunningStatus != RunCondition.Failure && HasDataChanges)
                || (step.RunCondition == RunCondition.Failure && RunningStatus == RunCondition.Failure);

            if (!shouldRun)
            {
                return StepExecuteResult.Skipped;
            }

            try
            {
                _host.ExecuteStep(step);
                return step.Execute(this);
            }
            catch (Exception ex)
            {
                return StepExecuteResult.ErrorResult(ex);
            }
        }

        public void LogEvent(LogSeverity severity, string title, string message, string trace)
        {
            _host.LogEvent(severity, CurrentStepIndex + 1, title, DateTime.Now, message, trace);

            LogItems.Add(new LogItem
            {
                Severity = severity,
                EventDateTime = DateTime.Now,
                StepIndex = CurrentStepIndex,
                StepName = CurrentStep?.Name,
                Title = title,
                Message = message,
                Trace = trace
            });
        }
    }
}
