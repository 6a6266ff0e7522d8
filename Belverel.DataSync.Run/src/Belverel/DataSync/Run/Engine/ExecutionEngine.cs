/*
 * Runs a solution's steps one at a time on a background task. For each step it decides whether to
 * run, skip or abort, using the step's run condition, the failure status built up so far and
 * whether an earlier step reported data changes. Each outcome sets the step's result and image and
 * is logged both to the host and to LogItems. The latest-log file is rewritten before every step
 * and again at the end, then copied to a per-run file. The host receives progress reports,
 * SetRun(false) at start and SetRun(true) with ExecuteComplete in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Engine
{
	/// <summary>
	/// Runs the steps of a solution and records the log.
	/// </summary>
	internal class ExecutionEngine : IExecutionContext, ILogger
	{
		/// <summary>
		/// Reset to Success at the start of each run; a Failure or UserAbort result switches it to
		/// Failure, and that value steers the run conditions of later steps.
		/// </summary>
		public RunCondition RunningStatus { get; private set; } = RunCondition.Success;

		public IList<LogItem> LogItems { get; private set; } = new List<LogItem>();

		/// <summary>
		/// Only a startup default; ExecuteSteps replaces it with the value read from the latest log
		/// file before publishing it as a token.
		/// </summary>
		public DateTime LastSuccessfulRun { get; private set; } = DateTime.Parse(ResourceStrings.GetString(-1051493517));

		public DateTime StartTime { get; private set; } = DateTime.Now;

		public DateTime EndTime { get; private set; } = DateTime.Now;

		/// <summary>
		/// One identifier per engine instance, published as a token at run start so steps can refer
		/// to it.
		/// </summary>
		public string InstanceID { get; } = Guid.NewGuid().ToString(ResourceStrings.GetString(-1051493534));

		/// <summary>
		/// Sets the process-wide current directory to the solution folder so relative paths resolve
		/// there, and creates the log folder if it is absent; the host must already hold a
		/// solution, because Solution is read through it.
		/// </summary>
		public ExecutionEngine(IRunHost control)
		{
			ExecutionEngineControl = control;
			Environment.CurrentDirectory = Solution.SolutionPath;
			Directory.CreateDirectory(Solution.SolutionLogPath);
		}

		public IRunHost ExecutionEngineControl { get; }

		public int CurrentStepIndex { get; private set; }

		public int CurrentStepNumber { get; private set; }

		/// <summary>
		/// Only raises the host's Stop flag; the running step is not interrupted, but ExecuteStep
		/// returns UserAbort for each step that would have run after it.
		/// </summary>
		public void Abort()
		{
			ExecutionEngineControl.Stop = true;
		}

		public bool ContinueProcessing => !ExecutionEngineControl.Stop;

		public bool HasDataChanges { get; private set; }

		/// <summary>
		/// Becomes null once CurrentStepIndex reaches Steps.Count, which is what ends the loop in
		/// ExecuteSteps.
		/// </summary>
		public IStepHandler CurrentStep => CurrentStepIndex < Steps.Count ? Steps[CurrentStepIndex] : null;

		public Solution Solution => ExecutionEngineControl.Solution;

		public IList<IStepHandler> Steps => ExecutionEngineControl.Steps;

		public string Context => ExecutionEngineControl.Context;

		public ITokeniser Tokeniser => ExecutionEngineControl.Tokeniser;

		public IApplicationSettings ApplicationSettings => ExecutionEngineControl.ApplicationSettings;

		public Belverel.DataSync.Interfaces.IDataSourceSecurityService SecurityService => ExecutionEngineControl.SecurityService;

		public IDictionary<string, UserSetting> UserSettings => ExecutionEngineControl.UserSettings;

		/// <summary>
		/// Built from StartTime, so it only names this run's file after ExecuteSteps has set
		/// StartTime.
		/// </summary>
		public string LogFileName => Path.Combine(Solution.SolutionLogPath, string.Format(ResourceStrings.GetString(-1051493478), StartTime));

		/// <summary>
		/// Resets every step's image and result on the calling thread, clears Stop and disables
		/// further runs on the host, then returns the thread-pool task that actually processes the
		/// steps.
		/// </summary>
		public Task Execute()
		{
			foreach (IStepHandler step in Steps)
			{
				step.Image = step.IsDataSyncHandler ? ImageIndex.DataSync : ImageIndex.Cog;
				step.Result = StepExecuteResult.None;
			}

			ExecutionEngineControl.Stop = false;
			ExecutionEngineControl.SetRun(false);

			return Task.Run(() => ExecuteSteps());
		}

		private void ExecuteSteps()
		{
			LogEvent(LogSeverity.Info, null, ResourceStrings.GetString(-1051493448) + Solution.SolutionFileName + ResourceStrings.GetString(-1051493460) + DateTime.Now.ToShortDateString() + ResourceStrings.GetString(-1051493996) + DateTime.Now.ToLongTimeString(), null);

			// Read before StartTime is reset and before any step runs, so the token carries the
			// previous run's success time, not this run's.
			LastSuccessfulRun = LogInstanceSerializer.GetLastSuccessfulRun(Solution.LogLatestFileName);
			Tokeniser.AddToken(ResourceStrings.GetString(-1051493424), InstanceID);
			Tokeniser.AddToken(ResourceStrings.GetString(-1051493437), LastSuccessfulRun.ToString(ResourceStrings.GetString(-1051495231)));

			StartTime = DateTime.Now;
			RunningStatus = RunCondition.Success;
			ExecutionEngineControl.Progress(ExecutionEngineControl.Steps.Count, 0);

			try
			{
				// A value of 0 marks "not inside a step"; LogEvent relies on this to decide which
				// title to report.
				CurrentStepNumber = 0;

				while (CurrentStep != null)
				{
					DateTime stepStart = DateTime.Now;

					CurrentStep.Result = StepExecuteResult.Running;
					CurrentStep.Image = ImageIndex.Run;
					// Incremented before the step executes, so events logged during the step carry
					// a 1-based number; for the third step this is 3 while CurrentStepIndex is 2.
					CurrentStepNumber++;

					// Writing before the step runs keeps the latest-log file current even if the
					// step never returns.
					WriteLogFile(Solution.LogLatestFileName);

					CurrentStep.Result = ExecuteStep(CurrentStep);
					// The duration covers the skip and abort checks in ExecuteStep as well as the
					// step itself.
					CurrentStep.Result.Duration = DateTime.Now.Subtract(stepStart);

					// Failure and UserAbort both mark the whole run as failed; Skipped leaves
					// RunningStatus unchanged; every other result type is shown as OK.
					switch (CurrentStep.Result.Type)
					{
						case StepTaskResult.Failure:
							RunningStatus = RunCondition.Failure;
							CurrentStep.Image = ImageIndex.Fail;
							LogEvent(LogSeverity.Error, CurrentStep.Result.Exception, CurrentStep.Result.Message, CurrentStep.Result.Trace);
							break;
						case StepTaskResult.UserAbort:
							RunningStatus = RunCondition.Failure;
							CurrentStep.Image = ImageIndex.Skip;
							LogEvent(LogSeverity.Warning, CurrentStep.Name, ResourceStrings.GetString(-1051493397) + GetRunningStatus() + ResourceStrings.GetString(-1051495067), null);
							break;
						case StepTaskResult.Skipped:
							CurrentStep.Image = ImageIndex.Skip;
							LogEvent(LogSeverity.Info, CurrentStep.Name, ResourceStrings.GetString(-1051499508) + GetRunningStatus() + ResourceStrings.GetString(-1051495067), null);
							break;
						default:
							CurrentStep.Image = ImageIndex.OK;
							break;
					}

					// Once any step reports changes, the flag stays true for the rest of the run
					// and enables later SuccessDataChanges steps.
					if (CurrentStep.Result.HasDataChanges)
					{
						HasDataChanges = true;
					}

					CurrentStepIndex++;
					ExecutionEngineControl.Progress(ExecutionEngineControl.Steps.Count, CurrentStepIndex);
				}
			}
			finally
			{
				// Cleared before the summary entry is logged, so that entry uses the supplied
				// title rather than the last step's name.
				CurrentStepNumber = 0;

				try
				{
					EndTime = DateTime.Now;

					// Only a fully successful run moves this forward; it is saved in the log file,
					// which the next run reads at start.
					if (RunningStatus == RunCondition.Success)
					{
						LastSuccessfulRun = EndTime;
					}

					LogEvent(LogSeverity.Info, null, string.Format(ResourceStrings.GetString(-1051499485), Solution.SolutionFileName, GetRunningStatus(), EndTime.Subtract(StartTime)), null);

					WriteLogFile(Solution.LogLatestFileName);
					// The latest-log file is overwritten on every run, while the per-run copy
					// named from StartTime is kept; overwrite is allowed if that name already
					// exists.
					File.Copy(Solution.LogLatestFileName, LogFileName, true);
				}
				finally
				{
					// The inner finally re-enables the host and reports completion even when
					// writing or copying the log throws.
					ExecutionEngineControl.SetRun(true);
					ExecutionEngineControl.ExecuteComplete(RunningStatus, EndTime.Subtract(StartTime));
				}
			}
		}

		/// <summary>
		/// The checks run in a fixed order: Disabled steps report Skipped even after an abort, and
		/// Stop is checked before the run condition. Always runs unless stopped; Success needs no
		/// earlier failure; SuccessDataChanges also needs HasDataChanges; Failure runs only after
		/// an earlier failure.
		/// </summary>
		private StepExecuteResult ExecuteStep(IStepHandler step)
		{
			if (step.RunCondition == RunCondition.Disabled)
			{
				return StepExecuteResult.Skipped;
			}

			if (ExecutionEngineControl.Stop)
			{
				return StepExecuteResult.UserAbort;
			}

			bool shouldRun = step.RunCondition == RunCondition.Always
				|| (step.RunCondition == RunCondition.Success && RunningStatus != RunCondition.Failure)
				|| (step.RunCondition == RunCondition.SuccessDataChanges && RunningStatus != RunCondition.Failure && HasDataChanges)
				|| (step.RunCondition == RunCondition.Failure && RunningStatus == RunCondition.Failure);

			if (!shouldRun)
			{
				return StepExecuteResult.Skipped;
			}

			// A throwing host notification or step becomes an error result instead of escaping, so
			// the loop carries on to the remaining steps.
			try
			{
				ExecutionEngineControl.ExecuteStep(step);
				return step.Execute(this);
			}
			catch (Exception ex)
			{
				return StepExecuteResult.ErrorResult(ex);
			}
		}

		/// <summary>
		/// Splits the exception into a title, a message and an XML trace, then logs it like any
		/// other event.
		/// </summary>
		public void LogEvent(LogSeverity severity, Exception e)
		{
			var wrapper = new ExceptionWrapper<Exception>(e);
			LogEvent(severity, wrapper.Title, wrapper.Message, wrapper.ExceptionXml);
		}

		/// <summary>
		/// The host receives the 1-based step number and, while a step is running, that step's
		/// name; the LogItems entry keeps the 0-based index and the caller's title.
		/// </summary>
		public void LogEvent(LogSeverity severity, string title, string message, string trace)
		{
			IRunHost control = ExecutionEngineControl;

			if (control != null)
			{
				// Outside a step, or if CurrentStep is null, the caller's title is used; inside
				// step 2 named "Load", the host sees "Load" whatever title was passed.
				string stepTitle = CurrentStepNumber <= 0 ? title : (CurrentStep?.Name ?? title);
				control.LogEvent(severity, CurrentStepNumber, stepTitle, DateTime.Now, message, trace);
			}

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

		/// <summary>
		/// Whenever Stop is set, this returns a fixed resource string regardless of RunningStatus;
		/// otherwise it returns the enum name.
		/// </summary>
		public string GetRunningStatus()
		{
			if (!ContinueProcessing)
			{
				return ResourceStrings.GetString(-1051499364);
			}

			return RunningStatus.ToString();
		}

		private void WriteLogFile(string logFileName)
		{
			LogInstanceSerializer.WriteLogFile(this, logFileName);
		}
	}
}
