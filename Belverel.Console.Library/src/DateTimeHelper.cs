/*
 * Calendar and formatting utilities built on UTC time. They parse dates and time spans with
 * fallbacks, count Monday-based weeks within a month, find the first or last day in a month whose
 * weekday is in a Days mask, map DayOfWeek and month numbers to the Days and Months enums, and
 * render dates as ordinal display text or relative phrases such as "Yesterday" or "3 Days ago".
 */
#region

using System;
using System.Globalization;
using Belverel.Console.Library.Entities;

#endregion

namespace Belverel.Console.Library
{
    public static class DateTimeHelper
    {
        public static DateTime UtcNow => DateTime.UtcNow;

        /// <summary>
        /// The UTC date rather than the local one, which drives the default comparisons in
        /// GetDisplayDateString.
        /// </summary>
        public static DateTime Today => DateTime.UtcNow.Date;

        public static DateTime TryGetDateTime(string dateTime, DateTime defaultValue)
        {
            try
            {
                // Uses the invariant culture, so "03/04/2020" is read month first as March 4; null
                // or unparseable text returns the default.
                return DateTime.Parse(dateTime, CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException)
            {
                return defaultValue;
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        public static TimeSpan TryGetTimeSpan(string timeSpan, TimeSpan defaultValue)
        {
            try
            {
                // Parses with the current culture; null or badly formatted text returns the
                // default, but OverflowException for an out-of-range part such as "25:00:00" is
                // not caught.
                return TimeSpan.Parse(timeSpan);
            }
            catch (ArgumentNullException)
            {
                return defaultValue;
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        public static bool TimeBetween(DateTime t0, DateTime t1, DateTime t2)
        {
            // Both bounds are inclusive, so t0 equal to t1 or t2 counts as between.
            if (t0 >= t1 && t0 <= t2) return true;
            return false;
        }

        public static int WeekOfMonth(DateTime date)
        {
            var month = date.Month;
            var year = date.Year;
            var firstOfMonth = new DateTime(year, month, 1);
            // Weeks start on Monday: a month not starting on a Monday gets a partial week 1, and
            // each Monday up to the date adds one, e.g. if the 1st is a Wednesday, the 1st to 5th
            // are week 1 and Monday the 6th starts week 2.
            var weeks = firstOfMonth.DayOfWeek != DayOfWeek.Monday ? 1 : 0;
            for (; firstOfMonth <= date; firstOfMonth = firstOfMonth.AddDays(1))
                if (firstOfMonth.DayOfWeek == DayOfWeek.Monday)
                    weeks += 1;
            return weeks;
        }

        public static int TotalWeeksInMonth(DateTime date)
        {
            var month = date.Month;
            var year = date.Year;
            var firstOfMonth = new DateTime(year, month, 1);
            var weeks = firstOfMonth.DayOfWeek != DayOfWeek.Monday ? 1 : 0;
            // Counts the same way over the whole month, e.g. a 31-day month starting on a Sunday
            // has Mondays on the 2nd, 9th, 16th, 23rd and 30th, giving 6 weeks.
            for (; firstOfMonth.Month == month; firstOfMonth = firstOfMonth.AddDays(1))
                if (firstOfMonth.DayOfWeek == DayOfWeek.Monday)
                    weeks += 1;

            return weeks;
        }

        public static bool IsFirstWeekOfMonth(DateTime date)
        {
            return WeekOfMonth(date) == 1;
        }

        public static bool IsLastWeekOfMonth(DateTime date)
        {
            // True for every day from the month's final Monday onward, e.g. the 30th and 31st in
            // that month, or for the whole month's first days when no Monday has passed and the
            // month has one week.
            return WeekOfMonth(date) == TotalWeeksInMonth(date);
        }

        public static DateTime GetFirstDayOfMonth(DateTime date, Days days)
        {
            var month = date.Month;
            var year = date.Year;
            // Scans forward from the 1st and returns the first date whose weekday flag is fully
            // set in the days mask; when no weekday in the month matches, it throws
            // ArgumentException.
            for (var firstOfMonth = new DateTime(year, month, 1); firstOfMonth.Month == month; firstOfMonth = firstOfMonth.AddDays(1))
            {
                var dow = ConvertToDays(firstOfMonth.DayOfWeek);
                if ((days & dow) == dow)
                {
                    return firstOfMonth;
                }
            }

            throw new ArgumentException("Invalid Date and Days Value");
        }

        public static DateTime GetLastDayOfMonth(DateTime date, Days days)
        {
            var month = date.Month;
            var year = date.Year;
            // Same mask test scanning backward from the last day, found through DaysInMonth so
            // month lengths and leap years are respected.
            for (var lastOfMonth = new DateTime(year, month, DateTime.DaysInMonth(year, month)); lastOfMonth.Month == month; lastOfMonth = lastOfMonth.AddDays(-1))
            {
                var dow = ConvertToDays(lastOfMonth.DayOfWeek);
                if ((days & dow) == dow)
                {
                    return lastOfMonth;
                }
            }

            throw new ArgumentException("Invalid Date and Days Value");
        }

        public static Days ConvertToDays(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Monday:
                    return Days.Monday;
                case DayOfWeek.Tuesday:
                    return Days.Tuesday;
                case DayOfWeek.Wednesday:
                    return Days.Wednesday;
                case DayOfWeek.Thursday:
                    return Days.Thursday;
                case DayOfWeek.Friday:
                    return Days.Friday;
                case DayOfWeek.Saturday:
                    return Days.Saturday;
                case DayOfWeek.Sunday:
                    return Days.Sunday;
            }

            // Reached only for a DayOfWeek value outside the seven defined days.
            return Days.None;
        }

        public static Months ConvertToMonths(DateTime date)
        {
            return ConvertToMonths(date.Month);
        }

        public static Months ConvertToMonths(int month)
        {
            switch (month)
            {
                case 1:
                    return Months.January;
                case 2:
                    return Months.February;
                case 3:
                    return Months.March;
                case 4:
                    return Months.April;
                case 5:
                    return Months.May;
                case 6:
                    return Months.June;
                case 7:
                    return Months.July;
                case 8:
                    return Months.August;
                case 9:
                    return Months.September;
                case 10:
                    return Months.October;
                case 11:
                    return Months.November;
                case 12:
                    return Months.December;
            }

            // Numbers outside 1 to 12 give None instead of throwing.
            return Months.None;
        }

        public static string GetDisplayTime(DateTime dateTime)
        {
            return GetDisplayTime(dateTime, false);
        }

        public static string GetDisplayTime(DateTime dateTime, bool isHtml)
        {
            // Day and month names come from the current culture but the ordinal suffix is always
            // English, e.g. a Saturday the 2nd in March reads "Saturday 2nd March" followed by the
            // year in an English culture.
            return
                $"{CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(dateTime.DayOfWeek)} {GetSuffix(dateTime.Day, isHtml)} " +
                $"{CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(dateTime.Month)} {dateTime.Year}";
        }

        public static string ISODateString(DateTime? date)
        {
            if (date != null && date.HasValue)
            {
                // The Z is literal text and no time-zone conversion happens, so the result is UTC
                // only if the value passed in already is.
                return string.Format("{0:yyyy-MM-dd HH:mm:ss.fffZ}", date.Value);
            }
            return null;
        }

        private static string GetSuffix(int number, bool isHtml)
        {
            var output = number.ToString();

            // The teens are checked by their last two digits, so 1 gives 1st, 11 gives 11th, 21
            // gives 21st, 22 gives 22nd and 13 gives 13th.
            if (output.EndsWith("1") && !output.EndsWith("11"))
                output += "st";
            else if (output.EndsWith("2") && !output.EndsWith("12"))
                output += "nd";
            else if (output.EndsWith("3") && !output.EndsWith("13"))
                output += "rd";
            else
                output += "th";

            if (isHtml)
            {
                // In HTML mode the two suffix letters are wrapped, so 21 becomes 21<sup>st</sup>.
                output = output.Insert(output.Length - 2, "<sup>");
                output += "</sup>";
            }
            return output;
        }

        public static string GetDisplayDateString(DateTime value)
        {
            return GetDisplayDateString(Today, value);
        }

        public static string GetDisplayDateString(DateTime today, DateTime value)
        {
            // Comparisons use only the date parts, and the time of value appears only in the Today
            // and Yesterday text.
            if (value.Date == today)
            {
                return string.Format("Today {0:HH:mm:ss}", value);
            }
            else if (value.Date == today.AddDays(-1))
            {
                return string.Format("Yesterday {0:HH:mm:ss}", value);
            }
            else
            {
                // Whole days between the two dates; for example, 11 days back gives 11 / 7 ≈ 1.57,
                // rounded to "2 Weeks ago", and 8 days back rounds to "1 Week ago".
                var days = Math.Round(today.Date.Subtract(value.Date).TotalDays);

                if (days < 7)
                {
                    // For past dates this branch covers 2 to 6 days, since 0 and 1 are handled
                    // above.
                    return string.Format("{0} Day{1} ago", days, days > 1 ? "s" : "");
                }
                else if (days < 90)
                {
                    return string.Format("{0} Week{1} ago", Math.Round(days / 7), Math.Round(days / 7) > 1 ? "s" : "");
                }
            }

            // Values 90 or more days back fall through to the full date and time in the current
            // culture.
            return value.ToString(CultureInfo.CurrentCulture);
        }
    }
}
