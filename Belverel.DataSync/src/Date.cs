/*
 * Represents a calendar day by wrapping a DateTime whose time of day is always midnight. Both
 * constructors produce midnight values, and arithmetic, parsing and binary round-trips rebuild
 * through the DateTime constructor, which drops any time the result picks up. Comparison, equality
 * and hashing delegate to the wrapped value, so two instances match exactly when they name the
 * same day. Formatting defaults to date-only patterns, and Json.NET serializes the type through
 * the converter named on it.
 */
using System;
using Newtonsoft.Json;
using Belverel.DataSync.JsonConverters;

namespace Belverel.DataSync
{
    /// <summary>
    /// Struct to represent date-only field
    /// </summary>
    [JsonConverter(typeof(DateJsonConverter))]
    public struct Date : IComparable, IFormattable, System.Runtime.Serialization.ISerializable, IComparable<Date>, IEquatable<Date>
    {
        /// <summary>
        /// A default-initialized instance holds DateTime.MinValue, so default(Date) equals
        /// MinValue.
        /// </summary>
        DateTime _value;

        /// <summary>
        /// Builds midnight of the given day directly; an out-of-range year, month or day throws as
        /// DateTime's constructor does.
        /// </summary>
        public Date(int year, int month, int day)
        {
            _value = new System.DateTime(year, month, day);
        }

        /// <summary>
        /// Keeps only the date part, so the time is discarded rather than rounded: 23:59 still
        /// yields that same day. The input's Kind carries over, but equality ignores it.
        /// </summary>
        public Date(DateTime dateTime)
        {
            _value = dateTime.Date;
        }

        /// <summary>
        /// MaxValue is the last representable day at midnight, so it is earlier than
        /// DateTime.MaxValue by nearly a full day.
        /// </summary>
        public static readonly Date MaxValue = new Date(System.DateTime.MaxValue);
        public static readonly Date MinValue = new Date(System.DateTime.MinValue);

        /// <summary>
        /// Both operands sit at midnight, so the difference is always a whole number of days;
        /// consecutive days give exactly one day.
        /// </summary>
        public static TimeSpan operator -(Date d1, Date d2) { return d1._value - d2._value; }

        /// <summary>
        /// The result is truncated to its day: midnight minus 1 hour lands at 23:00 the day before
        /// and becomes that day.
        /// </summary>
        public static Date operator -(Date d, System.TimeSpan t) { return new Date(d._value - t); }

        public static bool operator !=(Date d1, Date d2) { return d1._value != d2._value; }

        /// <summary>
        /// Only whole days the span reaches count: plus 36 hours gives noon of the next day,
        /// truncated to that day, while plus 23 hours stays on the same day.
        /// </summary>
        public static Date operator +(Date d, System.TimeSpan t) { return new Date(d._value + t); }

        public static bool operator <(Date d1, Date d2) { return d1._value < d2._value; }

        public static bool operator <=(Date d1, Date d2) { return d1._value <= d2._value; }

        public static bool operator ==(Date d1, Date d2) { return d1._value == d2._value; }

        public static bool operator >(Date d1, Date d2) { return d1._value > d2._value; }

        public static bool operator >=(Date d1, Date d2) { return d1._value >= d2._value; }

        public static implicit operator System.DateTime(Date d) { return d._value; }

        /// <summary>
        /// Explicit because the time of day is dropped; the implicit conversion above loses nothing
        /// and yields the midnight value.
        /// </summary>
        public static explicit operator Date(System.DateTime d) { return new Date(d.Date); }

        public int Day
        {
            get { return _value.Day; }
        }

        public System.DayOfWeek DayOfWeek
        {
            get { return _value.DayOfWeek; }
        }

        public int DayOfYear
        {
            get { return _value.DayOfYear; }
        }

        public int Month
        {
            get { return _value.Month; }
        }

        public static Date Today
        {
            get { return new Date(System.DateTime.Today); }
        }

        public int Year
        {
            get { return _value.Year; }
        }

        public Date AddDays(System.Int32 value) { return new Date(_value.AddDays(value)); }

        /// <summary>
        /// As with DateTime, the day is clamped to the target month's length: the 31st plus one
        /// month into a 30-day month gives the 30th.
        /// </summary>
        public Date AddMonths(System.Int32 value) { return new Date(_value.AddMonths(value)); }

        public Date AddYears(System.Int32 value) { return new Date(_value.AddYears(value)); }

        public static int Compare(Date d1, Date d2)
        {
            return d1.CompareTo(d2);
        }

        public System.Int32 CompareTo(Date value)
        {
            return _value.CompareTo(value._value);
        }

        /// <summary>
        /// A boxed Date compares by day; anything else goes to DateTime.CompareTo(object), so a
        /// boxed DateTime is compared against the midnight value, null yields 1, and other types
        /// throw ArgumentException.
        /// </summary>
        public System.Int32 CompareTo(System.Object value)
        {
            if (value is Date)
            {
                return CompareTo((Date)value);
            }

            return _value.CompareTo(value);
        }

        public static System.Int32 DaysInMonth(System.Int32 year, System.Int32 month)
        {
            return System.DateTime.DaysInMonth(year, month);
        }

        public System.Boolean Equals(Date value)
        {
            return _value.Equals(value._value);
        }

        /// <summary>
        /// Only a boxed Date can be equal; a boxed DateTime holding the same midnight value returns
        /// false here, although CompareTo(object) returns 0 for it.
        /// </summary>
        public override bool Equals(System.Object value)
        {
            if (value is Date == false)
            {
                return false;
            }

            Date other = (Date)value;

            return _value.Equals(other._value);

        }

        public override int GetHashCode() { return _value.GetHashCode(); }

        public static System.Boolean Equals(Date d1, Date d2)
        {
            return d1._value.Equals(d2._value);
        }

        /// <summary>
        /// Binary serialization stores only the tick count of the midnight value under a fixed
        /// entry name.
        /// </summary>
        void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue(string.Intern("mAmcyvv"), this._value.Ticks);
        }

        public static System.Boolean IsLeapYear(System.Int32 year)
        {
            return System.DateTime.IsLeapYear(year);
        }

        public static Date Parse(System.String s)
        {
            return new Date(System.DateTime.Parse(s));
        }

        public static Date Parse(System.String s, System.IFormatProvider provider)
        {
            return new Date(System.DateTime.Parse(s, provider));
        }

        public static Date Parse(System.String s, System.IFormatProvider provider, System.Globalization.DateTimeStyles style)
        {
            return new Date(System.DateTime.Parse(s, provider, style));
        }

        public static Date ParseExact(System.String s, System.String format, System.IFormatProvider provider)
        {
            return new Date(System.DateTime.ParseExact(s, format, provider));
        }

        public static Date ParseExact(System.String s, System.String format, System.IFormatProvider provider, System.Globalization.DateTimeStyles style)
        {
            return new Date(System.DateTime.ParseExact(s, format, provider, style));
        }

        public static Date ParseExact(System.String s, System.String[] formats, System.IFormatProvider provider, System.Globalization.DateTimeStyles style)
        {
            return new Date(System.DateTime.ParseExact(s, formats, provider, style));
        }

        public System.TimeSpan Subtract(Date value)
        {
            return this - value;
        }

        public Date Subtract(System.TimeSpan value)
        {
            return this - value;
        }

        public System.String ToLongString() { return _value.ToLongDateString(); }

        public System.String ToShortString() { return _value.ToShortDateString(); }

        public override System.String ToString()
        {
            return ToShortString();
        }

        public System.String ToString(System.IFormatProvider provider)
        {
            return _value.ToString(string.Intern("d"), provider);
        }

        public System.String ToString(System.String format)
        {
            
            // The "s", "g" and "G" formats would print a time part, so they are replaced by "d",
            // which the recursive call passes straight to the wrapped value. Other formats, such
            // as "t", show midnight, and the two-argument overload makes no such replacement.
            if (format == string.Intern("s") || format == string.Intern("g") || format == string.Intern("G"))
            {
                return ToString(string.Intern("d"));
            }

            return _value.ToString(format);
        }

        public System.String ToString(System.String format, System.IFormatProvider provider)
        {
            return _value.ToString(format, provider);
        }

        /// <summary>
        /// DateTime.TryParse leaves val at MinValue on failure, so a false return comes with result
        /// equal to Date.MinValue; on success the parsed time of day is discarded.
        /// </summary>
        public static bool TryParse(System.String s, out Date result)
        {
            System.DateTime val;

            var retval = System.DateTime.TryParse(s, out val);

            result = new Date(val);

            return retval;

        }

        public static System.Boolean TryParse(System.String s, System.IFormatProvider provider, System.Globalization.DateTimeStyles style, out Date result)
        {
            System.DateTime val;

            var retval = System.DateTime.TryParse(s, provider, style, out val);

            result = new Date(val);

            return retval;
        }

        public static System.Boolean TryParseExact(System.String s, System.String format, System.IFormatProvider provider, System.Globalization.DateTimeStyles style, out Date result)
        {
            System.DateTime val;

            var retval = System.DateTime.TryParseExact(s, format, provider, style, out val);

            result = new Date(val);

            return retval;
        }

        public static System.Boolean TryParseExact(System.String s, System.String[] formats, System.IFormatProvider provider, System.Globalization.DateTimeStyles style, out Date result)
        {
            System.DateTime val;

            var retval = System.DateTime.TryParseExact(s, formats, provider, style, out val);

            result = new Date(val);

            return retval;
        }

        /// <summary>
        /// ToBinary encodes the Kind with the ticks; FromBinary restores both before the value is
        /// truncated to its day.
        /// </summary>
        public System.Int64 ToBinary()
        {
            return _value.ToBinary();
        }

        public static Date FromBinary(System.Int64 dateData)
        {
            return new Date(System.DateTime.FromBinary(dateData));
        }

        public static Date FromDateTime(System.DateTime value)
        {
            return new Date(value.Date);
        }

        /// <summary>
        /// DateTimeOffset.Date takes the date of the offset's own clock time, so the value is not
        /// converted to local time or UTC first.
        /// </summary>
        public static Date FromDateTimeOffset(System.DateTimeOffset value)
        {
            return new Date(value.Date);
        }
    }
}
