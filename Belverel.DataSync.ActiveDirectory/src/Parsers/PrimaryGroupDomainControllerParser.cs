/*
 * Reports whether a primary group number has all the bits of 516 or all the bits of 521 set, while
 * values going to the directory pass through unchanged.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;
using System;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    internal class PrimaryGroupDomainControllerParser : IActiveDirectoryValueParser
    {
        public bool IsValidForCreate { get; } = true;
        public bool IsValidForUpdate { get; } = true;

        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            return value;
        }

        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            // 521 passes the second test. 515 fails both tests, since 515 & 516 is 512 and 515 &
            // 521 is 513.
            return ((Convert.ToInt32(value) & 516) == 516) || ((Convert.ToInt32(value) & 521) == 521);
        }
    }
}
