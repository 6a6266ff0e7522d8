/*
 * Serializable log record. Instance, project, step and times are nullable, so an entry can leave
 * them unset, while severity and message are always present as fields.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class LogEntry
    {
        public long ID { get; set; }

        public long? InstanceID { get; set; }

        public int? ProjectID { get; set; }

        public string ProjectName { get; set; }

        public int? StepID { get; set; }

        public string StepName { get; set; }

        public string Category { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public LogSeverity Severity { get; set; }

        public string Message { get; set; }

        public string Trace { get; set; }
    }
}
