/*
 * Converts between Base64 text and raw bytes or UTF-8 strings through System.Convert; GetString
 * decodes Base64 to bytes and then reads them as UTF-8, and GetBase64String(string) does the
 * reverse.
 */
#region

using System.Diagnostics;
using System.Text;

#endregion

namespace Belverel.Console.Library.Helpers
{
    /// <summary>
    /// Base 64 Helper
    /// </summary>
    [DebuggerStepThrough]
    public static class Base64Helper
    {
        public static byte[] GetBytes(string base64)
        {
            // Throws FormatException when the input is not valid Base64.
            return System.Convert.FromBase64String(base64);
        }

        public static string GetString(string base64)
        {
            return new UTF8Encoding().GetString(GetBytes(base64));
        }

        public static string GetBase64String(string text)
        {
            return System.Convert.ToBase64String(new UTF8Encoding().GetBytes(text));
        }

        public static string GetBase64String(byte[] data)
        {
            return System.Convert.ToBase64String(data);
        }
    }
}
