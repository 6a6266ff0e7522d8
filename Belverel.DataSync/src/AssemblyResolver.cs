/*
 * Loads assemblies by simple name from three places: resources embedded in this assembly named
 * "Belverel.DataSync.<name>.dll", immediate subfolders of ProductInfo.ConnectorPath, and
 * ProductInfo.ApplicationDirectory. Every assembly loaded this way is kept in one name-keyed
 * dictionary, so repeat requests return the same Assembly. ResolveAssembly and LoadAssembly check
 * that dictionary, take ResolveLock, then check again before loading, so a caller that waited on
 * the lock reuses what the first caller stored. LoadAssembiles fills the dictionary from every
 * embedded .dll up front. GetAssemblyNames and GetAssembly expose the embedded resource names and
 * raw bytes without loading anything. Failures of type SystemException are swallowed and reported
 * as null.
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
        /// Held by ResolveAssembly and LoadAssembly around the second cache check and the load
        /// itself.
        /// </summary>
        static readonly object ResolveLock = new object();

        /// <summary>
        /// Keyed by simple assembly name; the ignore-case comparer makes "Foo" and "foo" the same
        /// entry.
        /// </summary>
        static readonly Dictionary<string, Assembly> Assemblies = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Finds the exact manifest resource spelling for a name compared without case, because
        /// GetManifestResourceStream needs the exact spelling; returns the first match, or null
        /// when nothing matches.
        /// </summary>
        public static string ResourceName(string name)
        {
            foreach (var s in typeof(AssemblyResolver).Assembly.GetManifestResourceNames())
            {
                if (s.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return s;
                }
            }

            return null;
        }       

        /// <summary>
        /// Tries the cache, then the embedded resource, then the first connector subfolder holding
        /// &lt;name&gt;.dll, then the application directory; returns null when every source misses,
        /// or when any SystemException is thrown on the way.
        /// </summary>
        public static Assembly ResolveAssembly(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            var assemblyName = new AssemblyName(name).Name;

            if (Assemblies.ContainsKey(assemblyName))
            {
                return Assemblies[assemblyName];
            }

            lock (ResolveLock)
            {
                try
                {
                    // Checked again because another thread may have stored this name while this
                    // one waited for the lock.
                    if (Assemblies.ContainsKey(assemblyName))
                    {
                        return Assemblies[assemblyName];
                    }

                    // For "Foo" this looks for the resource "Belverel.DataSync.Foo.dll", matched
                    // without case.
                    var assemblyResource = ResourceName(string.Format("Belverel.DataSync.{0}.dll", assemblyName));

                    if (!string.IsNullOrEmpty(assemblyResource))
                    {
                        using (var stream = typeof(AssemblyResolver).Assembly.GetManifestResourceStream(assemblyResource))
                        {
                            if (stream != null)
                            {
                                // Loaded from a byte array, so the resulting Assembly has no file
                                // location.
                                Assemblies[assemblyName] = Assembly.Load(ReadFully(stream));
                                return Assemblies[assemblyName];
                            }
                        }
                    }

                    if (Directory.Exists(ProductInfo.ConnectorPath))
                    {
                        // Only the immediate subfolders are searched, not the connector folder
                        // itself or deeper levels; the first folder in GetDirectories order that
                        // holds the file wins.
                        foreach (var sub in new DirectoryInfo(ProductInfo.ConnectorPath).GetDirectories())
                        {
                            var assemblyFile = Path.Combine(sub.FullName, assemblyName + ".dll");

                            if (File.Exists(assemblyFile))
                            {
                                Assemblies[assemblyName] = Assembly.LoadFrom(assemblyFile);
                                return Assemblies[assemblyName];
                            }
                        }
                    }

                    // Last resort, reached only when no resource or connector subfolder supplied
                    // the assembly.
                    var assemblyFilename = Path.Combine(ProductInfo.ApplicationDirectory, assemblyName + ".dll");

                    if (File.Exists(assemblyFilename))
                    {
                        Assemblies[assemblyName] = Assembly.LoadFrom(assemblyFilename);
                        return Assemblies[assemblyName];
                    }
                }
                catch (SystemException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the raw bytes of the embedded resource for a name, without touching the cache or
        /// the disk. A null or unparsable name throws inside the try and yields null, as does a
        /// missing resource.
        /// </summary>
        public static byte[] GetAssembly(string name)
        {
            try
            {
                var assemblyName = new AssemblyName(name).Name;
                var assemblyResource = ResourceName(string.Format("Belverel.DataSync.{0}.dll", assemblyName));

                if (!string.IsNullOrEmpty(assemblyResource))
                {
                    using (var stream = typeof(AssemblyResolver).Assembly.GetManifestResourceStream(assemblyResource))
                    {
                        if (stream != null)
                        {
                            return ReadFully(stream);
                        }
                    }
                }
            }
            catch (SystemException)
            {
            }

            return null;
        }

        /// <summary>
        /// Uses a different order from ResolveAssembly: a file of that name beside this assembly,
        /// then the given path, then the embedded resource. The key comes from the file name
        /// without its extension, e.g. "plugins/Foo.dll" gives "Foo".
        /// </summary>
        public static Assembly LoadAssembly(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            var assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(fileName)).Name;

            if (Assemblies.ContainsKey(assemblyName))
            {
                return Assemblies[assemblyName];
            }

            lock (ResolveLock)
            {
                try
                {
                    if (Assemblies.ContainsKey(assemblyName))
                    {
                        return Assemblies[assemblyName];
                    }

                    // The folder of this assembly's own Location, so a copy sitting there takes
                    // precedence over the path the caller passed.
                    var assemblyFile = Path.Combine(Path.GetDirectoryName(typeof(AssemblyResolver).Assembly.Location), assemblyName + ".dll");

                    if (File.Exists(assemblyFile))
                    {
                        Assemblies[assemblyName] = Assembly.LoadFrom(assemblyFile);
                    }
                    else if (File.Exists(fileName))
                    {
                        Assemblies[assemblyName] = Assembly.LoadFrom(fileName);
                    }
                    else
                    {
                        var assemblyResource = ResourceName(string.Format("Belverel.DataSync.{0}.dll", assemblyName));

                        if (!string.IsNullOrEmpty(assemblyResource))
                        {
                            using (var stream = typeof(AssemblyResolver).Assembly.GetManifestResourceStream(assemblyResource))
                            {
                                if (stream != null)
                                {
                                    Assemblies[assemblyName] = Assembly.Load(ReadFully(stream));
                                }
                            }
                        }
                    }

                    // The branches above store into the dictionary without returning, so this
                    // lookup is what tells whether any of them succeeded.
                    if (Assemblies.ContainsKey(assemblyName))
                    {
                        return Assemblies[assemblyName];
                    }
                }
                catch (SystemException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Lists embedded .dll resources with the namespace text removed, e.g.
        /// "Belverel.DataSync.Foo.dll" becomes "Foo.dll"; Replace removes every occurrence of that
        /// text, not just a leading one.
        /// </summary>
        public static List<string> GetAssemblyNames()
        {
            var list = new List<string>();

            foreach (var s in typeof(AssemblyResolver).Assembly.GetManifestResourceNames())
            {
                if (s != null && s.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    list.Add(s.Replace("Belverel.DataSync.", string.Empty));
                }
            }

            return list;
        }

        /// <summary>
        /// Loads every embedded .dll and stores it under the name the loaded assembly reports, not
        /// the resource name, replacing any entry already cached under that name.
        /// </summary>
        public static void LoadAssembiles()
        {
            foreach (var s in typeof(AssemblyResolver).Assembly.GetManifestResourceNames())
            {
                if (s != null && s.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    using (var stream = typeof(AssemblyResolver).Assembly.GetManifestResourceStream(s))
                    {
                        if (stream != null)
                        {
                            var assembly = Assembly.Load(ReadFully(stream));
                            Assemblies[assembly.GetName().Name] = assembly;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sizes the buffer from input.Length, so the stream must support Length, which manifest
        /// resource streams do.
        /// </summary>
        private static byte[] ReadFully(Stream input)
        {
            var buffer = new byte[input.Length];
            input.Read(buffer, 0, buffer.Length);
            return buffer;
        }
    }
}
