/*
 * Adapts an IUIContext to IRunHost so an ExecutionEngine can run the solution's steps. Execute
 * stores the context, loads the runtime user settings, builds the tokeniser, creates the engine
 * and starts a timer that reports elapsed time every 250 ms. The engine runs only when GetError is
 * called. ExecuteComplete stops the timer, refreshes the UI and drops the context.
 */
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Engine;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

internal sealed class RunHost : UiAction, IRunHost
{
	private IUIContext ui;

	public string Context { get; private set; }

	public Solution Solution
	{
		get { return ui.Solution; }
	}

	public IList<IStepHandler> Steps
	{
		get { return Solution.Steps; }
	}

	public ITokeniser Tokeniser { get; private set; }

	public IApplicationSettings ApplicationSettings
	{
		get { return ui.ApplicationSettings; }
	}

	public IDataSourceSecurityService SecurityService
	{
		get { return ui.SecurityService; }
	}

	public IDictionary<string, UserSetting> UserSettings { get; private set; }

	public bool Stop
	{
		get { return ui.Stop; }
		set { ui.Stop = value; }
	}

	private System.Threading.Timer _timer = null;

	public override ActionResult Execute(IUIContext ui)
	{
		this.ui = ui ?? throw new ArgumentNullException(ResourceStrings.GetString(-1051493122));

		this.UserSettings = Solution.GetRuntimeUserSettings();
		this.Tokeniser = TokeniserService.GetDefaultTokeniser(Solution, UserSettings.Values.ToList(), SecurityService);

		engine = new ExecutionEngine(this);
		// The callback uses the ui parameter rather than the field, and with a zero due time its
		// first tick fires at once.
		_timer = new System.Threading.Timer((s) => { ui.UpdateTime(DateTime.Now.Subtract(engine.StartTime)); }, null,
						   TimeSpan.Zero, TimeSpan.FromMilliseconds(250));

		return default(ActionResult);
	}

	public Task GetError()
	{
		return engine.Execute();
	}

	private ExecutionEngine engine;

	public void ExecuteStep(IStepHandler stepHandler)
	{
		ui.ExecuteStep(stepHandler);
	}

	public void ExecuteComplete(RunCondition runCondition, TimeSpan executionTime)
	{
		_timer?.Change(-1, -1);
		_timer?.Dispose();

		ui.UpdateSettingView();
		ui.ExecuteComplete(runCondition, executionTime);
		// From here on the ui field is null, so LogEvent, Progress, SetRun and ExecuteStep must
		// not be called again.
		ui = null;
		Tokeniser = null;
	}

	public void LogEvent(Belverel.DataSync.LogSeverity severity, int index, string solutionStepName, DateTime time, string logMessage, string details)
	{
		ui.LogEvent(severity, index, solutionStepName, time, logMessage, details);
	}

	public void Progress(int total, int progress)
	{
		// The UI takes progress before total, which is the reverse of this method's order.
		ui.Progress(progress, total);
	}

	public void SetRun(bool runState)
	{
		ui.SetRun(runState);
	}
}
