using System.Linq;

namespace Belverel.DataSync
{
    public static class ByteArrayExtensionMethods
    {
        /// <summary>
        /// Two uppercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0AFF"; null input returns
        /// null.
        /// </summary>
        public static string ToArrayString(this byte[] value)
        {
            if (value != null)
            {
                // Use the aggregate + func to get a hex string. Could use BitConverter to do it, but this is terser..
                return value.Aggregate(string.Empty, (current, b) => current + b.ToString("X2"));
            }

            return null;
        }
    }
}
