/*
 * Runs the steps selected in the UI context through an ExecutionEngine while acting as that
 * engine's host, passing step, log, progress and completion callbacks back to the context. Execute
 * must be called first: it stores the context, takes a snapshot of the selected steps, loads the
 * runtime user settings, builds the tokeniser, creates the engine and starts a 250 ms timer that
 * pushes elapsed time to the UI. GetError then starts the run and returns its task.
 * ExecuteComplete stops the timer and clears the context, so later calls that go through the
 * context throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Engine;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.Services;

// ReSharper disable StringLiteralTypo

internal sealed class RunController : UiAction, IRunHost
{
    private IUIContext _context;
    private string _contextName;
    private IList<IStepHandler> _steps;
    private ITokeniser _tokeniser;
    private IDictionary<string, UserSetting> _userSettings;
    private ExecutionEngine _runner;
    /// <summary>
    /// A System.Threading.Timer, whose callback runs on a thread-pool thread, so context.UpdateTime
    /// is called off the UI thread.
    /// </summary>
    private Timer RepaintTimer;

    public RunController()
    {
    }

    /// <summary>
    /// Reads and writes the context's flag directly, so it throws once ExecuteComplete has cleared
    /// the context.
    /// </summary>
    public bool Stop
    {
        get
        {
            return _context.Stop;
        }
        set
        {
            _context.Stop = value;
        }
    }

    public string Context
    {
        get
        {
            return _contextName;
        }
    }

    void SetContext(string value)
    {
        _contextName = value;
    }

    public Solution Solution
    {
        get
        {
            return _context.Solution;
        }
    }

    public IList<IStepHandler> Steps
    {
        get
        {
            return _steps;
        }
    }

    void SetSteps(IList<IStepHandler> value)
    {
        _steps = value;
    }

    public ITokeniser Tokeniser
    {
        get
        {
            return _tokeniser;
        }
    }

    void SetTokeniser(ITokeniser value)
    {
        _tokeniser = value;
    }

    public IApplicationSettings ApplicationSettings
    {
        get
        {
            return _context.ApplicationSettings;
        }
    }

    public Belverel.DataSync.Interfaces.IDataSourceSecurityService SecurityService
    {
        get
        {
            return _context.SecurityService;
        }
    }

    public IDictionary<string, UserSetting> UserSettings
    {
        get
        {
            return _userSettings;
        }
    }

    void SetUserSettings(IDictionary<string, UserSetting> value)
    {
        _userSettings = value;
    }

    public override ActionResult Execute(IUIContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));

        // Copies the selection, so changes to the context's selection during the run do not alter
        // this step list.
        SetSteps(new List<IStepHandler>(context.SelectedSteps));
        SetUserSettings(Solution.GetRuntimeUserSettings());
        // Depends on the UserSettings value set on the previous line and on SecurityService, so
        // these three calls must stay in this order.
        SetTokeniser(TokeniserService.GetDefaultTokeniser(Solution, UserSettings.Values.ToList(), SecurityService));

        // The engine is created before the timer because each tick reads _runner.StartTime;
        // TimeSpan.Zero makes the first tick fire immediately.
        _runner = new ExecutionEngine(this);

        // Setup Runner Time UI Update Timer
        RepaintTimer = new Timer(state => context.UpdateTime(DateTime.Now.Subtract(_runner.StartTime)), null, TimeSpan.Zero, TimeSpan.FromMilliseconds(250));

        return ActionResult.Continue;
    }

    /// <summary>
    /// Starts the engine; Execute must have run first, otherwise _runner is null.
    /// </summary>
    public Task GetError()
    {
        return _runner.Execute();
    }

    public void ExecuteStep(IStepHandler step)
    {
        _context.ExecuteStep(step);
    }

    public void ExecuteComplete(RunCondition result, TimeSpan runtime)
    {
        // Stops further ticks before disposing; the null-conditional covers a controller whose
        // Execute never ran.
        RepaintTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        RepaintTimer?.Dispose();

        _context.UpdateSettingView();
        _context.ExecuteComplete(result, runtime);

        // Just fail if we try and use this again somehow.
        _context = null;

        SetTokeniser(null);
    }

    public void LogEvent(Belverel.DataSync.LogSeverity level, int eventId, string source, DateTime timeStamp, string text,
        string exception)
    {
        _context.LogEvent(level, eventId, source, timeStamp, text, exception);
    }

    public void Progress(int maximumItems, int currentItem)
    {
        // The argument order is swapped: this host receives (maximum, current) but the context
        // takes (current, maximum), so Progress(10, 3) calls context.Progress(3, 10).
        _context.Progress(currentItem, maximumItems);
    }

    public void SetRun(bool result)
    {
        _context.SetRun(result);
    }
}
