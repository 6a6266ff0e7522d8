/*
 * Presents one run from project statistics through read-only properties, converting its UTC start
 * and end times to local time with the TimeZoneManager. The start time is a non-nullable DateTime,
 * so Duration and the slot properties always have a value. The slot properties use Math.Floor.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using System;
using System.Globalization;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ProjectStatisticStatViewModel
    {
        private readonly TimeZoneManager _TimeZoneManager;
        private ProjectStatisticStatItem _Model;

        public ProjectStatisticStatViewModel(TimeZoneManager timeZoneManager, ProjectStatisticStatItem projectStat)
        {
            this._TimeZoneManager = timeZoneManager;
            _Model = projectStat;
        }

        public long InstanceID
        {
            get { return _Model.InstanceID; }
        }

        public int ProjectID
        {
            get { return _Model.ProjectID; }
        }

        public LogInstanceResult Result
        {
            get { return _Model.Result; }
        }

        public DateTime StartTime
        {
            get { return _TimeZoneManager.ToLocal(_Model.StartTime); }
        }

        public DateTime? EndTime
        {
            get { return _TimeZoneManager.ToLocal(_Model.EndTime); }
        }

        public string Duration
        {
            get
            {
                // Both values are UTC. Without an end time the run is timed up to the manager's
                // UtcNow. Only hours, minutes and seconds appear: 2 h 3 m 4 s gives "+02:03:04".
                if (_Model.EndTime != null)
                {
                    var ts = _Model.EndTime.Value.Subtract(_Model.StartTime);
                    return String.Format(CultureInfo.InvariantCulture, "+{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
                }
                var elapsed = _TimeZoneManager.UtcNow.Subtract(_Model.StartTime);
                return String.Format(CultureInfo.InvariantCulture, "+{0:D2}:{1:D2}:{2:D2}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds);
            }
        }

        public TimeSpan DurationTimeSpan
        {
            get
            {
                TimeSpan ts = new TimeSpan();

                if (_Model.EndTime != null)
                {
                    ts = _Model.EndTime.Value.Subtract(_Model.StartTime);
                }
                else
                {
                    ts = _TimeZoneManager.UtcNow.Subtract(_Model.StartTime);
                }
                return ts;
            }
        }

        /// <summary>
        /// Floor gives each local half hour its own slot from 0 to 47. A start at 10:40 gives 10.67
        /// × 2 = 21.33, so slot 21, and 23:59 gives 47.
        /// </summary>
        public int ReportSection
        {
            get
            {
                // Time of Day is * 2, so split the hour into 2 segements, up to 48 segments
                return (int)Math.Floor(StartTime.TimeOfDay.TotalHours * 2);
            }
        }

        /// <summary>
        /// Returns the same slot as ReportSection.
        /// </summary>
        public int ReportSegementHeight
        {
            get
            {
                //HourInterval - Time of Day is * 2, so split the hour into 2 segements, up to 48 segments
                return (int)Math.Floor(StartTime.TimeOfDay.TotalHours * 2);
            }
        }
    }
}
