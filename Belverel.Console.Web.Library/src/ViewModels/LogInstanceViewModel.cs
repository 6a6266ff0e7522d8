/*
 * Wraps a log instance entity for display, reading and writing each property straight through to
 * it. Times are stored in UTC on the entity: the TimeZoneManager converts them to local time on
 * every get and back to UTC on every set. Durations use the raw UTC values, measured against the
 * manager's UtcNow while a run has no end time. The report properties place the local start time
 * into half-hour slots.
 */
using System;
using System.Globalization;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class LogInstanceViewModel
    {
        private readonly LogInstance _LogInstance;
        private readonly TimeZoneManager _TimeZoneManager;

        public long ID
        {
            get { return _LogInstance.ID; }
            set { _LogInstance.ID = value; }
        }

        public long ParentID
        {
            get { return _LogInstance.ParentInstanceID; }
            set { _LogInstance.ParentInstanceID = value; }
        }

        public Int32 ProjectID
        {
            get { return _LogInstance.ProjectID; }
            set { _LogInstance.ProjectID = value; }
        }

        public LogInstanceResult Result
        {
            get { return _LogInstance.Result; }
            set { _LogInstance.Result = value; }
        }

        public DateTime? StartTime
        {
            get { return _TimeZoneManager.ToLocal(_LogInstance.StartTime); }
            set { _LogInstance.StartTime = _TimeZoneManager.ToUtc(value); }
        }

        public DateTime? EndTime
        {
            get { return _TimeZoneManager.ToLocal(_LogInstance.EndTime); }
            set { _LogInstance.EndTime = _TimeZoneManager.ToUtc(value); }
        }

        public DateTime? Expires
        {
            get { return _TimeZoneManager.ToLocal(_LogInstance.Expires); }
            set { _LogInstance.Expires = _TimeZoneManager.ToUtc(value); }
        }

        /// <summary>
        /// These three totals live only on the view model and are never written to the entity.
        /// </summary>
        public int TotalAdded { get; set; }

        public int TotalUpdated { get; set; }

        public int TotalDeleted { get; set; }

        public string Duration
        {
            get
            {
                // Both values are UTC, so offsets cancel out. Only the hours, minutes and seconds
                // components are shown: a run of 1 h 5 m 9 s gives "+01:05:09".
                if (_LogInstance.StartTime != null && _LogInstance.EndTime != null)
                {
                    var ts = _LogInstance.EndTime.Value.Subtract(_LogInstance.StartTime.Value);
                    return String.Format(CultureInfo.InvariantCulture, "+{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
                }
                // A start with no end is timed up to now; with no start the result is null.
                if (_LogInstance.StartTime != null)
                {
                    var ts = _TimeZoneManager.UtcNow.Subtract(_LogInstance.StartTime.Value);
                    return String.Format(CultureInfo.InvariantCulture, "+{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
                }
                return null;
            }
        }

        public TimeSpan DurationTimeSpan
        {
            get
            {
                // Stays zero when there is no start time.
                TimeSpan ts = new TimeSpan();

                if (_LogInstance.StartTime != null && _LogInstance.EndTime != null)
                {
                    ts = _LogInstance.EndTime.Value.Subtract(_LogInstance.StartTime.Value);
                }
                else if (_LogInstance.StartTime != null)
                {
                    ts = _TimeZoneManager.UtcNow.Subtract(_LogInstance.StartTime.Value);
                }
                return ts;
            }
        }

        public int ReportSection
        {
            // Math.Round uses banker's rounding. So 10:15 gives 20.5 and becomes 20, 10:45 gives
            // 21.5 and becomes 22, and starts after 23:45 reach 48, making the range 0 to 48.
            get
            {
                // Value throws InvalidOperationException when the local start time is null.
                var timeLocal = StartTime.Value;

                // Time of Day is * 2, so split the hour into 2 segements, up to 48 segments
                return (int)Math.Round(timeLocal.TimeOfDay.TotalHours * 2);
            }
        }

        public int ReportSegementHeight
        {
            get
            {
                // Gives the same slot as ReportSection and needs a start time in the same way.
                var timeLocal = StartTime.Value;

                //HourInterval - Time of Day is * 2, so split the hour into 2 segements, up to 48 segments
                return (int)Math.Round(timeLocal.TimeOfDay.TotalHours * 2);
            }
        }

        /// <summary>
        /// Every property reads through both stored references, so neither may be null when a
        /// property is used.
        /// </summary>
        public LogInstanceViewModel(TimeZoneManager timeZoneManager, LogInstance logInstance)
        {
            this._TimeZoneManager = timeZoneManager;
            _LogInstance = logInstance;
        }
    }
}
