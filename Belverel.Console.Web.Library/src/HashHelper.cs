using System.Security.Cryptography;
using System.Text;

namespace Belverel.Console.Web.Library
{
    /// <summary>
    /// Hashes page state so a page can poll for changes.
    /// </summary>
    public static class HashHelper
    {
        /// <summary>
        /// SHA1 of the UTF-8 text, as lowercase hex.
        /// </summary>
        public static string GetSHA1HashValue(string value)
        {
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
