/*
 * Decides on each pulse whether a date-and-time schedule is due, and converts its settings to and
 * from one XML Trigger element. Pulse reads the stored configuration through
 * TransformMessage(string) and expands tokens in the start time. It returns 0 unless today's month
 * is in the Months mask and today's day matches Occurrence. It then returns the scheduled moment
 * as a file time only when that moment lies between the previous and current trigger times;
 * otherwise it returns 0.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Belverel.Console.Triggers
{
    [DesignerAttribute(DisplayName = "Date Trigger", Description = "Trigger that runs at a specified time on a specific date.")]
    public class DateTrigger : TriggerHandler, ITriggerData<DateTriggerData>
    {
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            // The zone name comes from the IANA time zone setting, with "UTC" as the default
            // value.
            var tzManager = new TimeZoneManager(Settings.GetSetting(SettingKey.TimeZoneIana, "UTC"));

            var tokeniser = new Tokeniser(Settings, SecurityService);
            var message = TransformMessage(Trigger.ConfigurationData);
            message.StartTime = tokeniser.Expand(message.StartTime, Tokens);

            var currentDate = tzManager.Today;

            var dayOfMonth = DateTimeHelper.ConvertToMonths(currentDate);

            // Months is a bit mask, and today's month flag must be fully set in it, so a mask
            // without that bit returns 0 before any day or time check.
            if ((message.Months & (int)dayOfMonth) != (int)dayOfMonth)
            {
                return 0;
            }

            if (message.Occurrence.Equals("First", StringComparison.OrdinalIgnoreCase))
                message.Occurrence = "1";

            // "Last" becomes the month's length, e.g. 29 for February 2024, so it matches only the
            // final day.
            if (message.Occurrence.Equals("Last", StringComparison.OrdinalIgnoreCase))
                message.Occurrence = DateTime.DaysInMonth(currentDate.Year, currentDate.Month).ToString();

            // Any other Occurrence must be a plain day number; text that is not an integer makes
            // Convert.ToInt32 throw.
            if (currentDate.Day != Convert.ToInt32(message.Occurrence))
            {
                return 0;
            }

            var timeOfDay = DateTimeHelper.TryGetTimeSpan(message.StartTime, DateTimeHelper.UtcNow.TimeOfDay);

            // Both window bounds are moved into the configured zone so they compare with today's
            // local start time.
            if (DateTimeHelper.TimeBetween(currentDate.Add(timeOfDay), tzManager.ToLocal(pTrigger), tzManager.ToLocal(cTrigger)))
            {
                return currentDate.Add(timeOfDay).ToFileTimeUtc();
            }

            return 0;
        }

        public string TransformMessage(DateTriggerData message)
        {
            return string.Format(CultureInfo.InvariantCulture, "<Trigger Months=\"{0}\" Occurrence=\"{1}\" StartTime=\"{2}\"></Trigger>",
                    message.Months,
                    message.Occurrence,
                    System.Security.SecurityElement.Escape(message.StartTime));
        }

        public DateTriggerData TransformMessage(string message)
        {
            var retVal = new DateTriggerData();

            if (!string.IsNullOrEmpty(message))
            {
                using (var sr = new StringReader(message))
                {
                    XmlReader xmlReader = new XmlTextReader(sr) { DtdProcessing = DtdProcessing.Prohibit };
                    while (xmlReader.Read())
                    {
                        // Only the first Trigger element is read, and each attribute is given the
                        // new object's current value as its fallback.
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                        {
                            retVal.StartTime = xmlReader.GetAttributeVal("StartTime", retVal.StartTime);
                            retVal.Months = xmlReader.GetAttributeVal("Months", retVal.Months);
                            retVal.Occurrence = xmlReader.GetAttributeVal("Occurrence", retVal.Occurrence);
                            break;
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
