/*
 * Gives a running step read-only access to the run's state: the current step and its index, all
 * steps, the solution, timing, log items, tokeniser, user settings, application settings and
 * security service. Abort and LogEvent are its only methods, and every property has a getter only.
 */
using System;
using System.Collections.Generic;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Interfaces
{
	public interface IExecutionContext
    {
        void Abort();

        bool ContinueProcessing { get; }
        IStepHandler CurrentStep { get; }
        int CurrentStepIndex { get; }
        RunCondition RunningStatus { get; }
	    void LogEvent(LogSeverity severity, string title, string message, string trace);
        Solution Solution { get; }
        IList<IStepHandler> Steps { get; }
        DateTime LastSuccessfulRun { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        IList<LogItem> LogItems { get; }
        ITokeniser Tokeniser { get; }
        IDictionary<string, UserSetting> UserSettings { get; }

        IApplicationSettings ApplicationSettings { get; }
        IDataSourceSecurityService SecurityService { get; }
        string InstanceID { get; }
        string Context { get; }
    }
}
