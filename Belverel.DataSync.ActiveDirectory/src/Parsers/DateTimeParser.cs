using Belverel.DataSync.ActiveDirectory.Interfaces;
using System;
using System.Globalization;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary>
    /// A directory GeneralizedTime value (e.g. "20240131120000.0Z") to and from a UTC DateTime.
    /// </summary>
    internal class DateTimeParser : IActiveDirectoryValueParser
    {
        public bool IsValidForCreate { get; protected set; } = true;
        public bool IsValidForUpdate { get; protected set; } = true;

        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            var date = DataSchemaTypeConverter.ConvertTo<DateTime?>(value);
            if (!date.HasValue)
                return null;

            return date.Value.ToUniversalTime().ToString("yyyyMMddHHmmss.0Z", CultureInfo.InvariantCulture);
        }

        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            if (value == null)
                return null;

            if (value is DateTime)
                return value;

            var text = DataSchemaTypeConverter.ConvertTo<string>(value);
            if (DateTime.TryParseExact(text, new[] { "yyyyMMddHHmmss.0Z", "yyyyMMddHHmmss'Z'", "yyyyMMddHHmmss.fZ" }, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var result))
                return result;

            return DataSchemaTypeConverter.ConvertTo<DateTime?>(value);
        }
    }

    /// <summary>
    /// A date the directory maintains itself (whenCreated, whenChanged): read only.
    /// </summary>
    internal class ReadOnlyDateTimeParser : DateTimeParser
    {
        public ReadOnlyDateTimeParser()
        {
            IsValidForCreate = false;
            IsValidForUpdate = false;
        }
    }
}
