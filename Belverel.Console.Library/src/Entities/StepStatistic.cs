/*
 * Statistics row for one step run within a project instance, with start, end and expiry times and
 * the result.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    public class StepStatistic
    {
        public long ID { get; set; }

        public int ProjectID { get; set; }

        public string ProjectName { get; set; }

        public long InstanceID { get; set; }

        public int StepID { get; set; }

        public string StepName { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public DateTime? Expires { get; set; }

        public StepStatus Result { get; set; }

        /// <summary>
        /// Source and target counts are stored alongside the totals of added, updated and deleted
        /// rows.
        /// </summary>
        public int SourceCount { get; set; }

        public int TargetCount { get; set; }

        public int TotalAddCount { get; set; }

        public int TotalUpdateCount { get; set; }

        public int TotalDeleteCount { get; set; }
    }
}
