/*
 * Supplies assemblies stored as manifest resources named
 * "Belverel.DataSync.Studio.Resources.<simple name>.dll". Each one is loaded from its bytes on
 * first request and cached by simple name.
 */
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace Belverel.DataSync.Studio
{
    internal class InternalAssemblyResolver
    {
        private static readonly object lockObject = new object();
        /// <summary>
        /// Keys are simple assembly names compared case-insensitively, so requests differing only
        /// in version, culture or letter case share one entry.
        /// </summary>
        private static readonly Dictionary<string, Assembly> _cache = new Dictionary<string, Assembly>(System.StringComparer.OrdinalIgnoreCase);

        public static Assembly ResolveAssembly(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            var n = new AssemblyName(name);

            var assemblyName = n.Name;

            if (_cache.ContainsKey(assemblyName))
            {
                return _cache[assemblyName];
            }

            lock (lockObject)
            {
                try
                {
                    // Checked again under the lock so that two threads missing the cache together
                    // load the assembly only once.
                    if (_cache.ContainsKey(assemblyName))
                    {
                        return _cache[assemblyName];
                    }

                    using (Stream stream = typeof(InternalAssemblyResolver).Assembly.GetManifestResourceStream(string.Format("Belverel.DataSync.Studio.Resources.{0}.dll", assemblyName)))
                    {
                        // Only successful loads are cached; a missing resource leaves no entry, so
                        // the lookup is repeated on the next request.
                        if (stream != null)
                        {
                            _cache[assemblyName] = Assembly.Load(Read(stream));
                            return _cache[assemblyName];
                        }
                    }
                }
                catch (System.SystemException)
                {
                }
            }

            return null;
        }

        private static byte[] Read(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }
    }
}
