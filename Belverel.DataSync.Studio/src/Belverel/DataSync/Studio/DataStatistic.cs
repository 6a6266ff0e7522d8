using System;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Timings and row counts of one compare run, shown under the compare results.
    /// </summary>
    internal class DataStatistic
    {
        public TimeSpan LoadDataSourceA { get; set; }
        public TimeSpan LoadDataSourceB { get; set; }
        public TimeSpan Compare { get; set; }
        public TimeSpan TotalTime { get; set; }
        public int DataSourceACount { get; set; }
        public int DataSourceBCount { get; set; }
        public int DataSourceADuplicateCount { get; set; }
        public int DataSourceBDuplicateCount { get; set; }
    }
}
