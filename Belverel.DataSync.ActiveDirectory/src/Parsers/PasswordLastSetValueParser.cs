/*
 * Maps a timestamp attribute between DateTime values and Windows file-time counts held as longs;
 * it is marked valid for updates only.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;
using System;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    internal class PasswordLastSetValueParser : IActiveDirectoryValueParser
    {
        public bool IsValidForCreate { get; }
        public bool IsValidForUpdate { get; } = true;

        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            // Null becomes a boxed int zero. A DateTime is converted through ToFileTimeUtc, and
            // anything else goes through the schema converter to long.
            if (value == null)
                return 0;

            if (value is DateTime)
                return ((DateTime)value).ToFileTimeUtc();

            return DataSchemaTypeConverter.ConvertTo<long>(value);
        }

        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            if (value == null)
                return null;

            if (value is long)
            {
                var i = (long)value;
                // Only positive longs up to this bound become a UTC DateTime. Zero, negative
                // values, larger values and input that is not a long all give null.
                if (i > 0 && i <= 2650467743999999999L)
                    return DateTime.FromFileTimeUtc((long)value);
            }

            return null;
        }
    }
}
