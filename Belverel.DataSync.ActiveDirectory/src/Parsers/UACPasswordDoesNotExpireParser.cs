/*
 * Binds the userAccountControl bit parser to the fixed bit value 65536.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    internal class UACPasswordDoesNotExpireParser : UACCustomParser
    {
        public UACPasswordDoesNotExpireParser() : base(65536)
        {
        }
    }
}
