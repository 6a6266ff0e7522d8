using System;
using System.Collections.Generic;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// A project on a dashboard page: the project, its run graph points, its triggers and the rows
    /// and run time of its latest statistics.
    /// </summary>
    public class DashboardPageProjectViewModel
    {
        private long _lastStatID = -1;

        public ProjectViewModel Project { get; set; }

        /// <summary>
        /// "success:failure" millisecond pairs, comma separated, for the sparkline.
        /// </summary>
        public string SparklineGraphPoints { get; set; }

        public IList<string> Triggers { get; set; }

        public int RowsAffected { get; private set; }

        public TimeSpan LastTime { get; private set; }

        /// <summary>
        /// Keeps the figures of the latest run's statistics.
        /// </summary>
        public void AddStat(ProjectStatisticsItem stat)
        {
            if (stat.ID > _lastStatID)
            {
                _lastStatID = stat.ID;
                RowsAffected = stat.RowsAffected;
                LastTime = stat.Duration;
            }
        }
    }
}
