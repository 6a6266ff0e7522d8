/*
 * Declares the host that a run reports to. It exposes the stop flag, context, steps, solution,
 * tokeniser, settings, user settings and security service, and takes callbacks for run state,
 * progress, the step being executed, completion with elapsed time, and indexed log events.
 */
using System;
using System.Collections.Generic;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

public interface IRunHost
{
    bool Stop { get; set; }
    string Context { get; }
    IList<IStepHandler> Steps { get; }
    Solution Solution { get; }
    ITokeniser Tokeniser { get; }
    IApplicationSettings ApplicationSettings { get; }
    IDictionary<string, UserSetting> UserSettings { get; }
    IDataSourceSecurityService SecurityService { get; }

    void SetRun(bool value);
    void Progress(int total, int current);
    void ExecuteStep(IStepHandler step);
    void ExecuteComplete(RunCondition condition, TimeSpan elapsed);
    void LogEvent(LogSeverity severity, int index, string title, DateTime time, string message, string trace);
}
