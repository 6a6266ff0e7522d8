/*
 * Passes a value through as a string in both directions. Both the create and update flags stay
 * false, because these get-only properties have no initializer.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    internal class SetPasswordValueParser : IActiveDirectoryValueParser
    {
        public bool IsValidForCreate { get; }
        public bool IsValidForUpdate { get; }

        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            return DataSchemaTypeConverter.ConvertTo<string>(value);
        }

        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            return DataSchemaTypeConverter.ConvertTo<string>(value);
        }
    }
}
