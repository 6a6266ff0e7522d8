using Belverel.DataSync.ActiveDirectory.Interfaces;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary>
    /// Passes the value through unchanged in both directions.
    /// </summary>
    internal class DefaultValueParser : IActiveDirectoryValueParser
    {
        public bool IsValidForCreate { get; } = true;
        public bool IsValidForUpdate { get; } = true;

        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            return value;
        }

        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            return value;
        }
    }
}
