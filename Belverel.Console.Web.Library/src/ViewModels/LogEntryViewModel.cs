using System;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// Read-only view of a log entry, with its times in the configured zone.
    /// </summary>
    public class LogEntryViewModel
    {
        private readonly TimeZoneManager _TimeZoneManager;
        private readonly LogEntry _LogEntry;

        public LogEntryViewModel(TimeZoneManager timeZoneManager, LogEntry logEntry)
        {
            _TimeZoneManager = timeZoneManager;
            _LogEntry = logEntry;
        }

        public long ID => _LogEntry.ID;

        public long? InstanceID => _LogEntry.InstanceID;

        public int? ProjectID => _LogEntry.ProjectID;

        public string ProjectName => _LogEntry.ProjectName;

        public int? StepID => _LogEntry.StepID;

        public string StepName => _LogEntry.StepName;

        public string Category => _LogEntry.Category;

        public DateTime? StartTime => _TimeZoneManager.ToLocal(_LogEntry.StartTime);

        public DateTime? EndTime => _TimeZoneManager.ToLocal(_LogEntry.EndTime);

        public LogSeverity Severity => _LogEntry.Severity;

        public string Message => _LogEntry.Message;

        public string Trace => _LogEntry.Trace;
    }
}
