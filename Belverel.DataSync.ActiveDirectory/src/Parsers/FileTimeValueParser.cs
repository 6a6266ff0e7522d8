using Belverel.DataSync.ActiveDirectory.Interfaces;
using System;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary>
    /// A directory file time (100-nanosecond ticks since 1601-01-01 UTC) to and from a UTC DateTime.
    /// </summary>
    internal class FileTimeValueParser : IActiveDirectoryValueParser
    {
        public bool IsValidForCreate { get; protected set; } = true;
        public bool IsValidForUpdate { get; protected set; } = true;

        public virtual object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            if (value == null)
                return 0L;

            if (value is DateTime)
                return ((DateTime)value).ToFileTimeUtc();

            return DataSchemaTypeConverter.ConvertTo<long>(value);
        }

        public virtual object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            if (value == null)
                return null;

            var i = DataSchemaTypeConverter.ConvertTo<long>(value);
            if (i > 0 && i <= 2650467743999999999L)
                return DateTime.FromFileTimeUtc(i);

            return null;
        }
    }

    /// <summary>
    /// A file time the directory maintains itself (lastLogon, badPasswordTime): read only.
    /// </summary>
    internal class ReadOnlyFileTimeValueParser : FileTimeValueParser
    {
        public ReadOnlyFileTimeValueParser()
        {
            IsValidForCreate = false;
            IsValidForUpdate = false;
        }
    }

    /// <summary>
    /// accountExpires: 0 and 0x7FFFFFFFFFFFFFFF mean never, read as null; null is written as 0.
    /// </summary>
    internal class AccountExpiresValueParser : FileTimeValueParser
    {
        public override object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            if (value == null)
                return null;

            var i = DataSchemaTypeConverter.ConvertTo<long>(value);
            if (i == 0 || i == long.MaxValue)
                return null;

            return base.ParseValue(context, value);
        }
    }
}
