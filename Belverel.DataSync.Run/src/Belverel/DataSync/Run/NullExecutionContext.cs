/*
 * Serves as an IExecutionContext when no run is in progress. It keeps the solution, application
 * settings and security service it is given, all required to be non-null, and answers every other
 * member with a fixed value. Context and Tokeniser stay null, ContinueProcessing is false, and
 * Abort and LogEvent do nothing.
 */
using System;
using System.Collections.Generic;

using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run
{
    internal class NullExecutionContext : IExecutionContext
    {
        public NullExecutionContext(
            Solution solution,
            IApplicationSettings applicationSettings, 
            IDataSourceSecurityService securityService)
        {
            Solution = solution ?? throw new ArgumentNullException(nameof(solution));
            ApplicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            SecurityService = securityService ?? throw new ArgumentNullException(nameof(securityService));
        }

        public bool Stop { get; set; }

        public string Context { get; private set; }

        public Solution Solution { get; }

        public IList<IStepHandler> Steps => Solution.Steps;

        public ITokeniser Tokeniser { get; private set; }

        public IApplicationSettings ApplicationSettings { get; }

        public IDataSourceSecurityService SecurityService { get; }

        /// <summary>
        /// Fixed at 1 January 1900.
        /// </summary>
        public DateTime LastSuccessfulRun { get; } = DateTime.Parse("1/1/1900");

        public bool ContinueProcessing => false;

        public IStepHandler CurrentStep => null;

        public int CurrentStepIndex => 0;

        public RunCondition RunningStatus => RunCondition.Any;

        /// <summary>
        /// Both times are read fresh from the clock on every access.
        /// </summary>
        public DateTime StartTime => DateTime.Now;

        public DateTime EndTime => DateTime.Now;

        /// <summary>
        /// Each access returns a new empty collection, so anything added to it is lost.
        /// </summary>
        public IList<LogItem> LogItems => new List<LogItem>();

        public IDictionary<string, UserSetting> UserSettings => new Dictionary<string, UserSetting>();

        public string InstanceID => string.Empty;

        public void Abort()
        { }

        public void LogEvent(LogSeverity severity, string title, string message, string trace)
        { }
    }
}
