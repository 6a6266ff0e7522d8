using System.Collections.Generic;
using Belverel.Console.Library;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// A run's details on the reporting page: the project, the run, recent run statistics and step
    /// statistics, with the sparkline points of recent runs.
    /// </summary>
    public class ProjectStatsViewModel
    {
        public TimeZoneManager TimeZoneManager { get; }

        public ProjectViewModel Project { get; }

        public LogInstanceViewModel Instance { get; }

        public IList<ProjectStatisticStatViewModel> Stats { get; }

        public IList<StepStatisticViewModel> Steps { get; }

        public string SparklineGraphPoints { get; set; }

        public ProjectStatsViewModel(TimeZoneManager timeZoneManager, ProjectViewModel project, LogInstanceViewModel instance, IList<ProjectStatisticStatViewModel> stats, IList<StepStatisticViewModel> steps)
        {
            TimeZoneManager = timeZoneManager;
            Project = project;
            Instance = instance;
            Stats = stats;
            Steps = steps;
        }
    }
}
