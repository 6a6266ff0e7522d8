/*
 * Fires a trigger at most once a day at a set start time, limited by month, weekday and a
 * week-of-month rule. Pulse expands tokens, drops months outside the mask and times at or past the
 * end time, then checks the Occurrence rule for today. If the rule holds, it returns the start
 * time's file time when that time lies between the previous and current pulse.
 * TimeTriggerOccurrenceTypeListItems lists the Occurrence values the designer offers, and the
 * TransformMessage overloads write and read the XML form.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web;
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
    /// Settings for TimeTrigger. Months and Days are flag masks, and the time strings may hold
    /// tokens that are expanded at pulse time.
    /// </summary>
    public class TimeTriggerData
    {
        [Designer(ControlType = DesignerControlType.Months, Description = "Months", RequiredField = true)]
        public int Months { get; set; }

        [Designer(ControlType = DesignerControlType.MultiLineText, Description = "Interval", RequiredField = true, ListValuesDataSource = typeof(TimeTriggerOccurrenceTypeListItems))]
        public string Occurrence { get; set; }

        [Designer(ControlType = DesignerControlType.Days, Description = "Days", RequiredField = true)]
        public int Days { get; set; }

        [Designer(ControlType = DesignerControlType.LiquidEditor, Description = "Start Time", RequiredField = true)]
        public string StartTime { get; set; }

        [Designer(ControlType = DesignerControlType.LiquidEditor, Description = "Trigger until Time", RequiredField = true)]
        public string EndTime { get; set; }

        public TimeTriggerData()
        {
            // All twelve month flags are set, so a new trigger is not limited by month.
            Months = (int) (Library.Entities.Months.January | Library.Entities.Months.February | Library.Entities.Months.March | Library.Entities.Months.April | Library.Entities.Months.May | Library.Entities.Months.June | Library.Entities.Months.July | Library.Entities.Months.August | Library.Entities.Months.September | Library.Entities.Months.October | Library.Entities.Months.November | Library.Entities.Months.December);
            Occurrence = "Every";
            Days = (int) (Library.Entities.Days.Monday | Library.Entities.Days.Tuesday | Library.Entities.Days.Wednesday | Library.Entities.Days.Thursday | Library.Entities.Days.Friday);
            StartTime = "{{StartOfDay}}";
            EndTime = "{{MaxOfDay}}";
        }
    }

    /// <summary>
    /// Each Value is compared by Pulse, ignoring case, with Occurrence; any value outside this list
    /// makes Pulse return 0.
    /// </summary>
    public class TimeTriggerOccurrenceTypeListItems : DesignerListCollection
    {
        public TimeTriggerOccurrenceTypeListItems(IDataService dataService)
        {
            Add(new DesignerListItem { Value = "Every", Text = "Every Week" });
            Add(new DesignerListItem { Value = "FirstDay", Text = "First Occurrence Of [Day] in Month" });
            Add(new DesignerListItem { Value = "First", Text = "First Week of Month" });
            Add(new DesignerListItem { Value = "Second", Text = "Second Week of Month" });
            Add(new DesignerListItem { Value = "Third", Text = "Third Week of Month" });
            Add(new DesignerListItem { Value = "Fourth", Text = "Fourth Week of Month" });
            Add(new DesignerListItem { Value = "Last", Text = "Last Week of Month" });
            Add(new DesignerListItem { Value = "LastDay", Text = "Last Occurrence Of [Day] in Month" });
        }
    }

    [Designer(DisplayName = "Time Trigger", Description = "Trigger that runs at a specified time.")]
    public class TimeTrigger : TriggerHandler, ITriggerData<TimeTriggerData>
    {
        /// <summary>
        /// Returns 0 unless every check passes. The result is always today plus the start time as a
        /// UTC file time, so at most one time per day can be returned.
        /// </summary>
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tzm = new TimeZoneManager(Settings.GetSetting<string>(SettingKey.GetServerTimezone, "UTC"));

            var tokeniser = new Tokeniser(Settings, SecurityService);

            var r = TransformMessage(Trigger.ConfigurationData);

            r.StartTime = tokeniser.Expand(r.StartTime, Tokens);
            r.EndTime = tokeniser.Expand(r.EndTime, Tokens);
            r.Occurrence = tokeniser.Expand(r.Occurrence, Tokens);

            var currentMonth = DateTimeHelper.ConvertToMonths(tzm.Today);

            // Example: with only the January and July flags set, a pulse in March gives an AND
            // result that differs from the March flag, so it returns 0.
            if ((r.Months & (int)currentMonth) != (int)currentMonth)
            {
                //This month is not included so return;
                return 0;
            }

            // Both times fall back to the current UTC time of day when they cannot be parsed.
            var start = DateTimeHelper.TryGetTimeSpan(r.StartTime, DateTimeHelper.UtcNow.TimeOfDay);
            var end = DateTimeHelper.TryGetTimeSpan(r.EndTime, DateTimeHelper.UtcNow.TimeOfDay);

            // Once the local time reaches the end time, nothing fires for the rest of the day,
            // even if the start time lies in the pulse window.
            if (tzm.Now.TimeOfDay >= end )
            {
                return 0;
            }

            var today = tzm.Today;
            var dayOfWeek = DateTimeHelper.ConvertToDays(tzm.Today.DayOfWeek);

            // Each branch checks today's place in the month first, then the weekday flag, then
            // whether today's start time lies between the local previous and current pulse times.
            if (r.Occurrence.Equals("FirstDay", StringComparison.OrdinalIgnoreCase))
            {
                // FirstDay holds only when GetFirstDayOfMonth for today's weekday returns today
                // itself.
                if (DateTimeHelper.GetFirstDayOfMonth(today, dayOfWeek) == today)
                {
                    if ((r.Days & (int)dayOfWeek) == (int)dayOfWeek)
                    {
                        if (DateTimeHelper.TimeBetween(today.Add(start), tzm.ToLocal(pTrigger), tzm.ToLocal(cTrigger)))
                        {
                            return today.Add(start).ToFileTimeUtc();
                        }
                    }
                }
            }
            else if (r.Occurrence.Equals("First", StringComparison.OrdinalIgnoreCase))
            {
                if (DateTimeHelper.IsFirstWeekOfMonth(today))
                {
                    if ((r.Days & (int)dayOfWeek) == (int)dayOfWeek)
                    {
                        if(DateTimeHelper.TimeBetween(today.Add(start), tzm.ToLocal(pTrigger), tzm.ToLocal(cTrigger)))
                        {
                            return today.Add(start).ToFileTimeUtc();
                        }
                    }

                }
            }
            else if (r.Occurrence.Equals("Second", StringComparison.OrdinalIgnoreCase))
            {
                // Second, Third and Fourth compare WeekOfMonth with 2, 3 and 4, while First and
                // Last use their own helpers.
                if (DateTimeHelper.WeekOfMonth(today) == 2)
                {
                    if ((r.Days & (int)dayOfWeek) == (int)dayOfWeek)
                    {
                        if (DateTimeHelper.TimeBetween(today.Add(start), tzm.ToLocal(pTrigger), tzm.ToLocal(cTrigger)))
                        {
                            return today.Add(start).ToFileTimeUtc();
                        }
                    }
                }
            }
            else if (r.Occurrence.Equals("Third", StringComparison.OrdinalIgnoreCase))
            {
                if (DateTimeHelper.WeekOfMonth(today) == 3)
                {
                    if ((r.Days & (int)dayOfWeek) == (int)dayOfWeek)
                    {
                        if (DateTimeHelper.TimeBetween(today.Add(start), tzm.ToLocal(pTrigger), tzm.ToLocal(cTrigger)))
                        {
                            return today.Add(start).ToFileTimeUtc();
                        }
                    }
                }
            }
            else if (r.Occurrence.Equals("Fourth", StringComparison.OrdinalIgnoreCase))
            {
                if (DateTimeHelper.WeekOfMonth(today) == 4)
                {
                    if ((r.Days & (int)dayOfWeek) == (int)dayOfWeek)
                    {
                        if (DateTimeHelper.TimeBetween(today.Add(start), tzm.ToLocal(pTrigger), tzm.ToLocal(cTrigger)))
                        {
                            return today.Add(start).ToFileTimeUtc();
                        }
                    }
                }

            }
            else if (r.Occurrence.Equals("Last", StringComparison.OrdinalIgnoreCase))
            {
                if (DateTimeHelper.IsLastWeekOfMonth(today))
                {
                    if ((r.Days & (int)dayOfWeek) == (int)dayOfWeek)
                    {
                        if (DateTimeHelper.TimeBetween(today.Add(start), tzm.ToLocal(pTrigger), tzm.ToLocal(cTrigger)))
                        {
                            return today.Add(start).ToFileTimeUtc();
                        }
                    }
                }
            }
            else if (r.Occurrence.Equals("LastDay", StringComparison.OrdinalIgnoreCase))
            {
                if (DateTimeHelper.GetLastDayOfMonth(today, dayOfWeek) == today)
                {
                    if ((r.Days & (int)dayOfWeek) == (int)dayOfWeek)
                    {
                        if(DateTimeHelper.TimeBetween(today.Add(start), tzm.ToLocal(pTrigger), tzm.ToLocal(cTrigger)))
                        {
                            return today.Add(start).ToFileTimeUtc();
                        }
                    }
                }
            }
            else if (r.Occurrence.Equals("Every", StringComparison.OrdinalIgnoreCase))
            {
                // Every has no month-position check. Example: Days set to Tuesday and start 08:00
                // fire on a Tuesday pulse whose window spans 08:00, returning that day's 08:00 as
                // a file time.
                if ((r.Days & (int)dayOfWeek) == (int)dayOfWeek)
                {
                    if(DateTimeHelper.TimeBetween(today.Add(start), tzm.ToLocal(pTrigger), tzm.ToLocal(cTrigger)))
                    {
                        return today.Add(start).ToFileTimeUtc();
                    }
                }
            }

            // Reached when any check fails or when Occurrence matches none of the eight names.
            return 0;
        }

        public string TransformMessage(TimeTriggerData message)
        {
            // Occurrence and the times are HTML-encoded; masks are written as they are.
            return string.Format(CultureInfo.InvariantCulture,
                "<Trigger Months=\"{0}\" Occurrence=\"{1}\" Days=\"{2}\" StartTime=\"{3}\" EndTime=\"{4}\"></Trigger>",
                message.Months,
                HttpUtility.HtmlEncode(message.Occurrence),
                message.Days,
                HttpUtility.HtmlEncode(message.StartTime),
                HttpUtility.HtmlEncode(message.EndTime));
        }

        /// <summary>
        /// An empty or null message gives the constructor defaults. Each attribute read passes its
        /// current default to GetAttributeVal as the fallback, and only Occurrence is HTML-decoded
        /// afterwards.
        /// </summary>
        public TimeTriggerData TransformMessage(string message)
        {
            var r = new TimeTriggerData();

            if (!string.IsNullOrEmpty(message))
            {
                using (var sr = new StringReader(message))
                {
                    XmlReader reader = new XmlTextReader(sr) { XmlResolver = null };
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                        {
                            r.Days = XmlHelper.GetAttributeVal<int>(reader, "Days", r.Days);
                            r.StartTime = XmlHelper.GetAttributeVal<string>(reader, "StartTime", r.StartTime);
                            r.EndTime = XmlHelper.GetAttributeVal<string>(reader, "EndTime", r.EndTime);
                            r.Months = XmlHelper.GetAttributeVal<int>(reader, "Months", r.Months);
                            r.Occurrence = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "Occurrence", r.Occurrence));
                            break;
                        }
                    }
                }
            }

            return r;
        }
    }
}
