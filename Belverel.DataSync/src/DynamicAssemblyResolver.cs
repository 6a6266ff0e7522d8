/*
 * Caches assemblies in a process-wide dictionary keyed by a SHA-1 hash of a list of strings, so a
 * later lookup with the same strings returns the stored assembly. Adding and lookup share one
 * lock, and the string-array lookup hashes first and then delegates to the checksum lookup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Belverel.DataSync
{
    internal partial class DynamicAssemblyResolver
    {
        private static readonly object lockObject = new object();
        /// <summary>
        /// Keys are 28-character Base64 SHA-1 digests, so Checksum never produces an empty key.
        /// </summary>
        private static readonly Dictionary<string, Assembly> _cache = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        public static Assembly ResolveAssembly(string[] values)
        {
            return ResolveAssembly(Checksum(values));
        }

        /// <summary>
        /// Reads the dictionary under the same lock as AddAssembly; returns null for an
        /// empty checksum or a miss.
        /// </summary>
        public static Assembly ResolveAssembly(string checksum)
        {
            if (String.IsNullOrEmpty(checksum))
                return null;

            lock (lockObject)
            {
                if (_cache.ContainsKey(checksum))
                    return _cache[checksum];
            }

            return null;
        }

        public static void AddAssembly(string[] values, Assembly assembly)
        {
            lock (lockObject)
            {
                // A null array makes Checksum throw NullReferenceException, which the catch
                // swallows so nothing is added, whereas the string-array lookup lets it propagate.
                try
                {
                    var checksum = Checksum(values);
                    // Indexer assignment replaces an existing entry rather than throwing on a
                    // duplicate key.
                    _cache[checksum] = assembly;
                }
                catch (SystemException)
                {
                }
            }
        }

        static string Checksum(string[] values)
        {
            var compiledName = string.Empty;

            // Values are joined with no separator, so {"ab","c"} and {"a","bc"} hash to the same
            // key.
            foreach (var value in values)
                compiledName += value;

            using (var sha1 = SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(compiledName)));
            }
        }

    }
}
