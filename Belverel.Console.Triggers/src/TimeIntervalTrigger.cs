/*
 * Fires a trigger at regular time slots within a daily window on selected weekdays. Pulse expands
 * tokens in the stored settings and builds the slot times from start to end in steps of the
 * interval. It then returns the first slot whose time today lies between the previous and current
 * pulse times in the server time zone. The TransformMessage overloads write and read the XML form
 * of TimeIntervalTriggerData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
    /// <summary>
    /// Designer-edited settings. The times and interval are token strings that are parsed only when
    /// the trigger pulses.
    /// </summary>
    public class TimeIntervalTriggerData
    {
        /// <summary>
        /// Bit mask of Days flags; the constructor default selects Monday to Friday.
        /// </summary>
        [Designer(ControlType = DesignerControlType.Days, Description = "Days", RequiredField = true)]
        public int Days { get; set; }

        [Designer(ControlType = DesignerControlType.LiquidEditor, Description = "Start Time", RequiredField = true)]
        public string StartTime { get; set; }

        [Designer(ControlType = DesignerControlType.LiquidEditor, Description = "End Time", RequiredField = true)]
        public string EndTime { get; set; }

        [Designer(ControlType = DesignerControlType.LiquidEditor, Description = "Interval", RequiredField = true)]
        public string Interval { get; set; }

        public TimeIntervalTriggerData()
        {
            Days = (int) (Library.Entities.Days.Monday | Library.Entities.Days.Tuesday | Library.Entities.Days.Wednesday | Library.Entities.Days.Thursday | Library.Entities.Days.Friday);
            StartTime = "{{StartOfDay}}";
            EndTime = "{{EndOfDay}}";
            Interval = "00:30:00";
        }
    }

    [Designer(DisplayName = "Time Interval Trigger", Description = "Trigger that runs at a specified time interval.")]
    public class TimeIntervalTrigger : TriggerHandler, ITriggerData<TimeIntervalTriggerData>
    {
        /// <summary>
        /// Returns 0 when today is not in the Days mask or no slot lies in the pulse window;
        /// otherwise returns the UTC file time of the matched slot. The server time zone setting
        /// defaults to "UTC".
        /// </summary>
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tzm = new TimeZoneManager(Settings.GetSetting<string>(SettingKey.GetServerTimezone, "UTC"));

            var tokeniser = new Tokeniser(Settings, SecurityService);

            var r = TransformMessage(Trigger.ConfigurationData);

            r.StartTime = tokeniser.Expand(r.StartTime, Tokens);
            r.EndTime = tokeniser.Expand(r.EndTime, Tokens);
            r.Interval = tokeniser.Expand(r.Interval, Tokens);

            var start = DateTimeHelper.TryGetTimeSpan(r.StartTime, TimeSpan.Zero);
            var end = DateTimeHelper.TryGetTimeSpan(r.EndTime, DateTimeHelper.UtcNow.TimeOfDay);
            // The second argument is the fallback: midnight for the start, the current UTC time of
            // day for the end and 30 minutes for the interval.
            var interval = DateTimeHelper.TryGetTimeSpan(r.Interval, new TimeSpan(0, 30, 0));

            var today = tzm.Today;
            var dayOfWeek = DateTimeHelper.ConvertToDays(tzm.Today.DayOfWeek);

            // Today counts only if its weekday flag is set in the mask, e.g. a Wednesday against
            // the default weekday mask.
            if ((r.Days & (int)dayOfWeek) == (int)dayOfWeek)
            {
                // Calculate enumerations
                List<TimeSpan> list = new List<TimeSpan>();
                TimeSpan selectedTime = start;
                // The do-while always adds the start at least once, even when it is after the end.
                // Example: start 09:00, end 10:00, interval 00:30 gives 09:00, 09:30 and 10:00. A
                // zero or negative interval stops after the start, so the loop cannot run forever.
                do
                {
                    if (selectedTime >= start)
                        list.Add(selectedTime);

                    selectedTime = selectedTime.Add(interval);
                }
                while (selectedTime <= end && interval > TimeSpan.Zero);

                //Check Times
                foreach (var s in list)
                {
                    // Slots are checked in ascending order, so when several lie in the window only
                    // the earliest is returned.
                    if (DateTimeHelper.TimeBetween(today.Add(s), tzm.ToLocal(pTrigger), tzm.ToLocal(cTrigger)))
                    {
                        return today.Add(s).ToFileTimeUtc();
                    }
                }
            }

            return 0;
        }

        public string TransformMessage(TimeIntervalTriggerData message)
        {
            // String values are escaped for use in XML attributes.
            return string.Format(CultureInfo.InvariantCulture,
                "<Trigger Days=\"{0}\" StartTime=\"{1}\" EndTime=\"{2}\" Interval=\"{3}\"></Trigger>",
                message.Days,
                SecurityElement.Escape(message.StartTime),
                SecurityElement.Escape(message.EndTime),
                SecurityElement.Escape(message.Interval));
        }

        /// <summary>
        /// An empty or null message gives the constructor defaults. Otherwise the first element
        /// named Trigger, in any letter case, supplies all four values and parsing stops.
        /// </summary>
        public TimeIntervalTriggerData TransformMessage(string message)
        {
            var r = new TimeIntervalTriggerData();

            if (!string.IsNullOrEmpty(message))
            {
                using (var sr = new StringReader(message))
                {
                    XmlReader reader = new XmlTextReader(sr) { XmlResolver = null };
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                        {
                            r.Days = XmlHelper.GetAttributeVal<int>(reader, "Days");
                            r.StartTime = XmlHelper.GetAttributeVal<string>(reader, "StartTime");
                            r.EndTime = XmlHelper.GetAttributeVal<string>(reader, "EndTime");
                            r.Interval = XmlHelper.GetAttributeVal<string>(reader, "Interval");
                            break;
                        }
                    }
                }
            }

            return r;
        }
    }
}
