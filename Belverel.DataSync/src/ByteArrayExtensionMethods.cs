/*
 * Turns a byte array into uppercase hex with two digits per byte, e.g. {0x0A, 0xFF} gives "0AFF";
 * an empty array gives "" and null gives null.
 */
using System.Linq;

namespace Belverel.DataSync
{
    public static class ByteArrayExtensionMethods
    {
        public static string ToArrayString(this byte[] value)
        {
            if (value != null)
            {
                return value.Aggregate(string.Empty, (current, t) => current + t.ToString("X2"));
            }

            return null;
        }
    }
}
