/*
 * Loads assemblies that are embedded in this executable as manifest resources named "<host
 * name>.Resources.<simple name>.dll", and caches them case-insensitively by simple name. The cache
 * is checked first without the lock and then again under it, so a name that another thread has
 * just loaded is not loaded twice. Missing resources are not cached, so each miss searches again.
 * An empty name, a missing resource or a SystemException gives null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Belverel.DataSync.Execute
{
    internal class InternalAssemblyResolver
    {
        private static readonly object lockObject = new object();

        private static readonly Dictionary<string, Assembly> _cache = new Dictionary<string, Assembly>(
            StringComparer.OrdinalIgnoreCase);

        public static Assembly ResolveAssembly(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return null;
            }

            string fileName = new AssemblyName(name).Name;

            if (_cache.ContainsKey(fileName))
            {
                return _cache[fileName];
            }

            lock (lockObject)
            {
                try
                {
                    if (_cache.ContainsKey(fileName))
                    {
                        return _cache[fileName];
                    }

                    Assembly hostAssembly = typeof (InternalAssemblyResolver).Assembly;

                    using (
                        Stream resourceStream =
                            hostAssembly.GetManifestResourceStream(
                                String.Format("{0}.Resources.{1}.dll", hostAssembly.GetName().Name, fileName)))
                    {
                        if (resourceStream != null)
                        {
                            // The assembly is loaded from bytes rather than from a file path.
                            _cache[fileName] = Assembly.Load(Read(resourceStream));
                            return _cache[fileName];
                        }
                    }
                }
                catch (SystemException)
                {
                }
            }

            return null;
        }

        private static byte[] Read(Stream stream)
        {
            // The buffer is sized from the stream length and filled with a single Read call.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            return buffer;
        }
    }
}
