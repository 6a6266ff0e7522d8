/*
 * Wraps one TimeZoneInfo to move DateTime values between UTC and that zone's wall time, and to
 * report the zone's current time and date. Unspecified-kind values are treated as UTC throughout,
 * and converted zone times are labeled Local kind.
 */
using System;

namespace Belverel.Console.Library
{
    public class TimeZoneManager
    {
        private readonly TimeZoneInfo _timeZoneInfo;

        public TimeSpan BaseUtcOffset => _timeZoneInfo.BaseUtcOffset;

        public TimeZoneManager(TimeZoneInfo zone)
        {
            _timeZoneInfo = zone;
        }

        public TimeZoneManager(string name)
        {
            // An unknown id makes FindSystemTimeZoneById throw.
            _timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(name);
        }

        public DateTime Offset(DateTime value)
        {
            // Subtracts the zone's UTC offset for that value from its clock reading: at +02:00,
            // 14:00 becomes 12:00.
            var offset = _timeZoneInfo.GetUtcOffset(value);

            return value.Subtract(offset);
        }

        public DateTime ToLocal(DateTime value)
        {
            if (value.Kind == DateTimeKind.Unspecified)
                return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(new DateTime(value.Ticks, DateTimeKind.Utc), _timeZoneInfo), DateTimeKind.Local);

            return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(value, _timeZoneInfo), DateTimeKind.Local);
        }

        public DateTime? ToLocal(DateTime? value)
        {
            if (value.HasValue)
            {
                return ToLocal(value.Value);
            }
            return value;
        }

        public DateTime ToUtc(DateTime value)
        {
            if (value.Kind == DateTimeKind.Utc)
                return value;

            if (value.Kind == DateTimeKind.Unspecified)
                return new DateTime(value.Ticks, DateTimeKind.Utc);

            // Values of any other kind go through Offset and are relabeled Utc.
            return DateTime.SpecifyKind(Offset(value), DateTimeKind.Utc);
        }

        public DateTime? ToUtc(DateTime? value)
        {
            if (value.HasValue)
            {
                return ToUtc(value.Value);
            }
            return value;
        }

        public TimeSpan ToUtc(TimeSpan value)
        {
            // Today's date supplies the offset, so whatever daylight saving is in force today
            // applies: at +01:00, 09:30 becomes 08:30.
            var d = DateTime.Today;

            d = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(d.Add(value), DateTimeKind.Unspecified), _timeZoneInfo);

            return d.TimeOfDay;
        }

        public DateTime Today
        {
            get
            {
                DateTime d = DateTime.Now;

                d = TimeZoneInfo.ConvertTimeFromUtc(d.ToUniversalTime(), _timeZoneInfo);

                // Gives the zone's current date but labels it Utc kind.
                return DateTime.SpecifyKind(d.Date, DateTimeKind.Utc);
            }
        }

        public DateTime Now => TimeZoneInfo.ConvertTimeFromUtc(UtcNow, _timeZoneInfo);

        public DateTime UtcNow => DateTime.UtcNow.ToUniversalTime();
    }
}
