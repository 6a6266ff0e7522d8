/*
 * Locates and loads assemblies by simple name from resources embedded in this assembly under the
 * "Belverel.DataSync.Resources." prefix, from direct subfolders of the connector path, and from
 * application folders. Each successful load is kept in a shared dictionary, so a later request for
 * the same simple name returns the same Assembly without touching disk or resources again.
 * ResolveAssembly and LoadAssembly look in the dictionary first without the lock, then look again
 * inside it before loading. GetAssembly hands back raw embedded bytes without caching, and
 * LoadAssembiles loads every embedded .dll up front. Failures of the SystemException family come
 * back as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Belverel.DataSync
{
    public static class AssemblyResolver
    {
        /// <summary>
        /// Serializes the load paths of ResolveAssembly and LoadAssembly. LoadAssembiles writes to
        /// the dictionary without taking it.
        /// </summary>
        private static readonly object lockObject = new object();
        private static readonly Dictionary<string, Assembly> _cache = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Scans every manifest resource name on each call. Returns the name with its stored
        /// casing, so it can be passed to GetManifestResourceStream, or null when nothing matches.
        /// </summary>
        public static string ResourceName(string name)
        {
            foreach (string res in typeof(AssemblyResolver).Assembly.GetManifestResourceNames())
            {
                if (res.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return res;
            }

            return null;
        }

        /// <summary>
        /// Search order is cache, embedded resource, the first connector subfolder holding
        /// "&lt;name&gt;.dll", then the application directory. Returns null for an empty name or
        /// when nothing is found. The name is parsed before the try, so text that AssemblyName
        /// rejects throws to the caller.
        /// </summary>
        public static Assembly ResolveAssembly(string name)
        {
            if (String.IsNullOrEmpty(name))
                return null;

            AssemblyName aname = new AssemblyName(name);
            string n = aname.Name;

            // An unlocked read returns an already loaded assembly without waiting on the lock.
            if (_cache.ContainsKey(n))
                return _cache[n];

            lock (lockObject)
            {
                try
                {
                    // Double checked locking
                    if (_cache.ContainsKey(n))
                        return _cache[n];

                    // Assemblies can also be embedded directly into the EXE, so build up the complete name and attempt to find it
                    string resName = ResourceName(String.Format("Belverel.DataSync.Resources.{0}.dll", n));

                    // For the name "Foo.Bar" the lookup is
                    // "Belverel.DataSync.Resources.Foo.Bar.dll", matched case-insensitively.
                    if (!String.IsNullOrEmpty(resName))
                    {
                        using (Stream stream = typeof(AssemblyResolver).Assembly.GetManifestResourceStream(resName))
                        {
                            if (stream != null)
                            {
                                // we have the assembly
                                _cache[n] = Assembly.Load(Read(stream));
                                // An assembly loaded from bytes has no file location. The cached
                                // entry is the same object every later caller receives.
                                return _cache[n];
                            }
                        }
                    }

                    // Only the immediate subdirectories are searched, in the order GetDirectories
                    // returns them, and the first match wins. The connector root itself and deeper
                    // levels are not checked.
                    if (Directory.Exists(DataSync.ProductInfo.ConnectorPath))
                    {
                        foreach (var path in new DirectoryInfo(DataSync.ProductInfo.ConnectorPath).GetDirectories())
                        {
                            string localResource = Path.Combine(path.FullName, n + ".dll");

                            if (File.Exists(localResource))
                            {
                                _cache[n] = Assembly.LoadFrom(localResource);
                                return _cache[n];
                            }
                        }
                    }

                    // Do we have an installed assembly?
                    string localFile = Path.Combine(DataSync.ProductInfo.ApplicationDirectory, n + ".dll");
                    // The application directory is tried last, so an embedded or connector copy
                    // with the same name takes precedence.
                    if (File.Exists(localFile))
                    {
                        _cache[n] = Assembly.LoadFrom(localFile);
                        return _cache[n];
                    }
                }
                catch (SystemException)
                {
                    // not found?
                }
            }

            return null;
        }

        /// <summary>
        /// Looks only in embedded resources and returns a fresh byte array each time, without
        /// loading or caching. A null or unparsable name fails inside the try and so yields null.
        /// </summary>
        public static byte[] GetAssembly(string name)
        {
            try
            {
                AssemblyName aname = new AssemblyName(name);
                string n = aname.Name;

                // Assemblies can also be embedded directly into the EXE, so build up the complete name and attempt to find it
                string resName = ResourceName(String.Format("Belverel.DataSync.Resources.{0}.dll", n));

                if (!String.IsNullOrEmpty(resName))
                {
                    using (Stream stream = typeof(AssemblyResolver).Assembly.GetManifestResourceStream(resName))
                    {
                        if (stream != null)
                            return Read(stream);
                    }
                }
            }
            catch (SystemException)
            {
                // not found?
            }

            return null;
        }

        /// <summary>
        /// The cache key comes from the file name, so "C:\x\Foo.Bar.dll" becomes "Foo.Bar". The
        /// order differs from ResolveAssembly: a copy beside this assembly's own location, then the
        /// given path, then the embedded resource.
        /// </summary>
        public static Assembly LoadAssembly(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
                return null;

            AssemblyName aname = new AssemblyName(Path.GetFileNameWithoutExtension(fileName));
            string n = aname.Name;

            if (_cache.ContainsKey(n))
                return _cache[n];

            lock (lockObject)
            {
                try
                {
                    // Double checked locking
                    if (_cache.ContainsKey(n))
                        return _cache[n];

                    // Do we have an installed file?
                    string localFile = Path.Combine(Path.GetDirectoryName(typeof(AssemblyResolver).Assembly.Location), n + ".dll");
                    if (File.Exists(localFile))
                    {
                        // A same-named file next to this assembly wins over the exact path the
                        // caller passed.
                        _cache[n] = Assembly.LoadFrom(localFile);
                    }
                    else if (File.Exists(fileName))
                    {
                        _cache[n] = Assembly.LoadFrom(fileName);
                    }
                    else
                    {
                        // Assemblies can also be embedded directly into the EXE, so build up the complete name and attempt to find it
                        string resName = ResourceName(String.Format("Belverel.DataSync.Resources.{0}.dll", n));

                        if (!String.IsNullOrEmpty(resName))
                        {
                            using (Stream stream = typeof(AssemblyResolver).Assembly.GetManifestResourceStream(resName))
                            {
                                if (stream != null)
                                    _cache[n] = Assembly.Load(Read(stream));
                            }
                        }
                    }

                    // Whichever branch above stored an entry, it is returned here. If none did,
                    // the method falls through to null.
                    if (_cache.ContainsKey(n))
                        return _cache[n];
                }
                catch (SystemException)
                {
                    // not found?
                }
            }

            return null;
        }

        /// <summary>
        /// Lists every embedded .dll resource with the prefix stripped, so
        /// "Belverel.DataSync.Resources.Foo.dll" gives "Foo.dll". Replace removes the prefix
        /// wherever it occurs, and the ".dll" suffix is kept.
        /// </summary>
        public static List<string> GetAssemblyNames()
        {
            List<String> res = new List<String>();

            foreach (string r in typeof(AssemblyResolver).Assembly.GetManifestResourceNames())
            {
                if (r != null && r.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    res.Add(r.Replace("Belverel.DataSync.Resources.", String.Empty));
                }
            }

            return res;
        }

        /// <summary>
        /// Loads every embedded resource ending in ".dll", whatever its prefix. Each is keyed by
        /// the loaded assembly's own simple name rather than its resource name, replacing any entry
        /// already cached. Calling it twice loads the bytes again.
        /// </summary>
        public static void LoadAssembiles()
        {
            foreach (string r in typeof(AssemblyResolver).Assembly.GetManifestResourceNames())
            {
                if (r != null && r.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    using (Stream stream = typeof(AssemblyResolver).Assembly.GetManifestResourceStream(r))
                    {
                        if (stream != null)
                        {
                            var a = Assembly.Load(Read(stream));
                            _cache[a.GetName().Name] = a;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Allocates a buffer of the stream's full Length and fills it with a single Read call. The
        /// stream must report its length.
        /// </summary>
        private static byte[] Read(Stream stream)
        {
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }
    }
}
