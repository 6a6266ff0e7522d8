/*
 * Counts how many of a column's sample values could be read as each candidate type, so that
 * GetSchemaType can pick the narrowest type that fits every counted value and fall back to string
 * otherwise. Strings are test-parsed with the invariant culture against each candidate on its own,
 * so one string can raise several counters at once. DateTime and TimeSpan values are counted by
 * their kind. Feed every sampled cell through AddValue before calling GetSchemaType.
 */
using System;
using System.Globalization;

namespace Belverel.DataSync.Providers.OpenXML
{
    class SchemaColumnInfo
    {
        public int TotalValues { get; set; }
        public int TotalInt { get; set; }
        public int TotalLong { get; set; }
        public int TotalDecimal { get; set; }
        public int TotalGuid { get; set; }
        public int TotalBool { get; set; }
        public int TotalDateTime { get; set; }
        public int TotalDate { get; set; }
        public int TotalTimeSpan { get; set; }

        public void AddValue(object value, bool isDateTimeStyle)
        {
            // Nulls, blank strings and values of any other type return without raising
            // TotalValues, so they never block a type match.
            if (value == null) return;

            if (value is string)
            {
                var val = (string)value;
                if (string.IsNullOrWhiteSpace(val)) return;

                TotalValues++;
                int i = 0;
                long l = 0L;
                decimal d = 0m;
                Guid g = Guid.Empty;
                bool b = false;

                if (Int32.TryParse(val, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture, out i)) TotalInt++;
                if (Int64.TryParse(val, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture, out l)) TotalLong++;
                if (decimal.TryParse(val, ConversionNumberStyles.Float, CultureInfo.InvariantCulture, out d)) TotalDecimal++;
                if (Guid.TryParse(val, out g)) TotalGuid++;
                if (bool.TryParse(val, out b)) TotalBool++;
            }
            else if (value is DateTime)
            {
                var val = (DateTime)value;
                TotalValues++;

                // ToOADate counts days from the OLE Automation base day, so a value below 1.0 lies
                // on that day or earlier; for example, 0.25 is 06:00 with no real date part. Such
                // a value also counts as Date or DateTime below, but GetSchemaType checks TimeSpan
                // first.
                if (val.ToOADate() < 1.00d)
                {
                    TotalTimeSpan++;
                }

                // A midnight value counts as both Date and DateTime. An all-midnight column
                // therefore yields Date, and one non-midnight value drops the result to DateTime.
                if (val.TimeOfDay.Equals(TimeSpan.Zero))
                {
                    TotalDate++;
                    TotalDateTime++;
                }
                else
                {
                    TotalDateTime++;
                }
            }
            else if (value is TimeSpan)
            {
                TotalValues++;
                TotalTimeSpan++;
            }
        }

        public Type GetSchemaType()
        {
            // The first counter equal to TotalValues wins, so order matters. For example, "7" and
            // "5000000000" give TotalInt 1, TotalLong 2 and TotalDecimal 2, so the result is long.
            // A mix of strings and DateTimes matches nothing and becomes string.
            if (TotalValues > 0)
            {
                if (TotalTimeSpan == TotalValues) return typeof(TimeSpan);
                if (TotalDate == TotalValues) return typeof(Date);
                if (TotalDateTime == TotalValues) return typeof(DateTime);
                if (TotalBool == TotalValues) return typeof(bool);
                if (TotalInt == TotalValues) return typeof(int);
                if (TotalLong == TotalValues) return typeof(long);
                if (TotalDecimal == TotalValues) return typeof(decimal);
                if (TotalGuid == TotalValues) return typeof(Guid);
            }

            return typeof(string);
        }

    }
}
