/*
 * Wraps one StepStatistic record for display and forwards its IDs, names, result and counts
 * unchanged. StartTime, EndTime and Expires go through the TimeZoneManager to local time. Duration
 * works on the stored values instead, so both ends of each subtraction are in the same zone. For a
 * step with no end time, Duration measures against the manager's current UTC time.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using System;
using System.Globalization;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class StepStatisticViewModel
    {
        private readonly TimeZoneManager _TimeZoneManager;
        private readonly StepStatistic _StepStatistic;

        public StepStatisticViewModel(TimeZoneManager timeZoneManager, StepStatistic stepStatistic)
        {
            _TimeZoneManager = timeZoneManager;
            _StepStatistic = stepStatistic;
        }

        public long ID
        {
            get { return _StepStatistic.ID; }
        }

        public int ProjectID
        {
            get { return _StepStatistic.ProjectID; }
        }

        public string ProjectName
        {
            get { return _StepStatistic.ProjectName; }
        }

        public long InstanceID
        {
            get { return _StepStatistic.InstanceID; }
        }

        public int StepID
        {
            get { return _StepStatistic.StepID; }
        }

        public string StepName
        {
            get { return _StepStatistic.StepName; }
        }

        public DateTime? StartTime
        {
            get { return _TimeZoneManager.ToLocal(_StepStatistic.StartTime); }
        }

        public DateTime? EndTime
        {
            get { return _TimeZoneManager.ToLocal(_StepStatistic.EndTime); }
        }

        public DateTime? Expires
        {
            get { return _TimeZoneManager.ToLocal(_StepStatistic.Expires); }
        }

        public StepStatus Result
        {
            get { return _StepStatistic.Result; }
        }

        public int SourceCount
        {
            get { return _StepStatistic.SourceCount; }
        }

        public int TargetCount
        {
            get { return _StepStatistic.TargetCount; }
        }

        public int TotalAddCount
        {
            get { return _StepStatistic.TotalAddCount; }
        }

        public int TotalUpdateCount
        {
            get { return _StepStatistic.TotalUpdateCount; }
        }

        public int TotalDeleteCount
        {
            get { return _StepStatistic.TotalDeleteCount; }
        }

        public string Duration
        {
            get
            {
                // For a finished run this is the time between the stored start and end. For
                // example, a start of 10:00:00.000 and an end of 10:01:05.250 give +00:01:05.250.
                // The format prints two-digit hours, minutes and seconds plus three-digit
                // milliseconds.
                if (_StepStatistic.StartTime != null && _StepStatistic.EndTime != null)
                {
                    var timespan = _StepStatistic.EndTime.Value.Subtract(_StepStatistic.StartTime.Value);

                    return string.Format(CultureInfo.InvariantCulture, "+{0:D2}:{1:D2}:{2:D2}.{3:D3}", timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
                }

                // Reached when either stored time is missing. With a start present the step counts
                // as still running, and elapsed time is measured up to the manager's UtcNow in the
                // same format.
                if (StartTime != null)
                {
                    var timespan = _TimeZoneManager.UtcNow.Subtract(_StepStatistic.StartTime.Value);

                    return string.Format(CultureInfo.InvariantCulture, "+{0:D2}:{1:D2}:{2:D2}.{3:D3}", timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
                }

                // Without a start there is nothing to measure, so null is returned and views show
                // no duration.
                return null;
            }
        }
    }
}
