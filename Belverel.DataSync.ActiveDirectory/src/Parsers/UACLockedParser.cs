/*
 * Binds the userAccountControl bit parser to the fixed bit value 0x10.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    internal class UACLockedParser : UACCustomParser
    {
        public UACLockedParser() : base(0x10)
        {

        }
    }
}
