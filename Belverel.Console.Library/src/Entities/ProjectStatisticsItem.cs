/*
 * Per-run statistic for a project, giving the duration and the number of rows affected.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    public class ProjectStatisticsItem
    {
        public long ID { get; set; }

        public int ProjectID { get; set; }

        public TimeSpan Duration { get; set; }

        public int RowsAffected { get; set; }
    }
}
