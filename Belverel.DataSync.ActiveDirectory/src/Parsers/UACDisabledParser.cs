/*
 * Binds the userAccountControl bit parser to the fixed bit value 2.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    internal class UACDisabledParser : UACCustomParser
    {
        public UACDisabledParser() : base(2)
        {

        }
    }
}
