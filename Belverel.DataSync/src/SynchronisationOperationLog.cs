/*
 * A minimal IDataSourceLog that discards every message and only counts Error-severity entries,
 * which SyncAtoB passes to the automation End hook as TotalErrors.
 */
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{ 
    public class SynchronisationOperationLog : IDataSourceLog
    {
        public int ErrorCount { get; set; }

        public SynchronisationOperationLog()
        {
            
        }

        public void LogEvent(LogSeverity severity, string source, string message, string stacktrace = null, string context = null)
        {
            if (severity == LogSeverity.Error) 
            {
                ErrorCount++;
            }
        }
    }
}
