using System.Collections.Generic;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// A project run's page: the run, its project, its log entries, step statistics and child runs.
    /// </summary>
    public class LogAllInstanceViewModel
    {
        public TimeZoneManager TimeZoneManager { get; }

        public LogInstanceViewModel Instance { get; }

        public ProjectViewModel Project { get; }

        public PagedResult<LogEntryViewModel> LogEntries { get; }

        public IEnumerable<StepStatisticViewModel> StepStatistics { get; }

        public IEnumerable<LogInstanceViewModel> ChildInstances { get; }

        /// <summary>
        /// An abort of this run has been requested.
        /// </summary>
        public bool AbortRequested { get; }

        public string BaseUrl { get; set; }

        public int SeverityLevel { get; set; }

        public long? PreviousInstance { get; set; }

        public long? NextInstance { get; set; }

        public LogAllInstanceViewModel(TimeZoneManager timeZoneManager, LogInstanceViewModel instance, ProjectViewModel project, PagedResult<LogEntryViewModel> logEntries,
            IEnumerable<StepStatisticViewModel> stepStatistics, IEnumerable<LogInstanceViewModel> childInstances, bool abortRequested)
        {
            TimeZoneManager = timeZoneManager;
            Instance = instance;
            Project = project;
            LogEntries = logEntries;
            StepStatistics = stepStatistics;
            ChildInstances = childInstances;
            AbortRequested = abortRequested;
        }
    }
}
