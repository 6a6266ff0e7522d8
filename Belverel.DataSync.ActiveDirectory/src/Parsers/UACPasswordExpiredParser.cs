/*
 * Binds the userAccountControl bit parser to the fixed bit value 8388608.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    internal class UACPasswordExpiredParser : UACCustomParser
    {
        public UACPasswordExpiredParser() : base(8388608)
        {
        }
    }
}
