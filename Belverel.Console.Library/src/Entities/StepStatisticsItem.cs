/*
 * Aggregated duration statistics for a step: the latest, minimum, average and maximum durations,
 * links for the minimum and maximum runs, and the run and failure counts.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    public class StepStatisticsItem
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string MinDurationLink { get; set; }

        public string MaxDurationLink { get; set; }

        public TimeSpan LatestDuration { get; set; }

        public TimeSpan MinDuration { get; set; }

        public TimeSpan AvgDuration { get; set; }

        public TimeSpan MaxDuration { get; set; }

        public long RunCount { get; set; }

        public long FailureCount { get; set; }
    }
}
