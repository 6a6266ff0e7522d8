/*
 * Reports whether a primary group number has all the bits of 515 set, while values going to the
 * directory pass through unchanged.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;
using System;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    internal class PrimaryGroupComputerParser : IActiveDirectoryValueParser
    {
        public bool IsValidForCreate { get; } = true;
        public bool IsValidForUpdate { get; } = true;

        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            return value;
        }

        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            // For example, 515 gives true and 513 gives false because 513 & 515 is 513. Null
            // converts to 0 and so gives false.
            return ((Convert.ToInt32(value) & 515) == 515);
        }
    }
}
