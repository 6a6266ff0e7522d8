using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Provides Assembly Resolution Functionality
    /// </summary>
    public static class InternalAssemblyResolver
    {
        /// <summary>
        /// Locking object
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// The cache storage
        /// </summary>
        private static readonly Dictionary<string, Assembly> _cache = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Short names already tried once; a name that failed returns null at once instead of
        /// searching again on every resolve event.
        /// </summary>
        private static readonly HashSet<string> _loadedAssembiles = new HashSet<string>();

        /// <summary>
        /// Static constructor
        /// </summary>
        static InternalAssemblyResolver()
        {
            // Seeds the cache with this library itself, so a request for it never starts a search.
            var assembly = Assembly.GetAssembly(typeof(InternalAssemblyResolver));
            _cache[assembly.GetName().Name] = Assembly.GetAssembly(typeof(InternalAssemblyResolver));
        }

        /// <summary>
        /// Resolves an assembly.
        /// </summary>
        /// <param name="container">The service container.</param>
        /// <param name="name">The name.</param>
        /// <returns>An assembly if it exists.</returns>
        public static Assembly ResolveAssembly(IServiceContainer container, string name)
        {
            // A null or empty name has nothing to look up, so it gets null straight away.
            if (string.IsNullOrEmpty(name))
                return null;

            //Only load the short name
            var assemblyName = new AssemblyName(name).Name;

            // Fast path without the lock; each name is checked again under the lock before any
            // loading.
            if (_cache.ContainsKey(assemblyName))
                return _cache[assemblyName];

            if (Monitor.IsEntered(lockObject) && _loadedAssembiles.Contains(assemblyName))
                return null;

            lock (lockObject)
            {
                try
                {
                    // Another thread may have loaded the same name while this one waited for the
                    // lock.
                    if (_cache.ContainsKey(assemblyName))
                        return _cache[assemblyName];

                    // Names are marked as tried before loading starts, so a resolve event raised
                    // by the loading below returns null instead of recursing.
                    if (_loadedAssembiles.Contains(assemblyName))
                        return null;

                    //Record that we've at least attempted to load
                    _loadedAssembiles.Add(assemblyName);

                    //If file exists in install folder load it and proceed
                    var installPath = Path.Combine(container.ConnectionStringService.DataSyncInstallPath, string.Format("{0}.dll", assemblyName));

                    // A DLL in the install folder takes priority over the embedded copy and the
                    // database copy.
                    if (File.Exists(installPath))
                    {
                        _cache[assemblyName] = Assembly.LoadFile(installPath);
                        return _cache[assemblyName];
                    }

                    //Step 1: Try to load the assembly from its embedded resource
                    using (var stream = typeof(InternalAssemblyResolver).Assembly.GetManifestResourceStream(string.Format("Belverel.Console.Library.Resources.{0}.dll", assemblyName)))
                    {
                        // A null stream means no resource with that name is embedded.
                        if (stream != null)
                        {
                            _cache[assemblyName] = Assembly.Load(Read(stream));
                            return _cache[assemblyName];
                        }
                    }

                    //Don't attempt to resolve the sql client via this method.
                    if (assemblyName.StartsWith("Microsoft.Data.SqlClient", StringComparison.OrdinalIgnoreCase))
                        return null;

                    //Step 2: Load Important Assemblies from the Ouvvi Database
                    if (container.SettingsService.IsConfigured)
                    {
                        // The step handler list is read from the database only once, and only
                        // after that read succeeds.
                        if (!loadStepHandlerAssemblies)
                            LoadStepHandlerAssemblies(container);

                        // The name may have been one of the step handler assemblies just loaded.
                        if (_cache.ContainsKey(assemblyName))
                            return _cache[assemblyName];

                        //Attempt to use the explicitly loaded DataSync Core Assembly to resolve the requested assembly.
                        if (_cache.ContainsKey("Belverel.DataSync.Core"))
                        {
                            //Return Explicit Assembly if possible
                            var type = Type.GetType("Belverel.DataSync.AssemblyResolver, Belverel.DataSync.Core");

                            // Assembly-qualified Type.GetType may raise this same event again; the
                            // name is already marked as tried, so that nested call returns null.
                            if (type != null)
                            {
                                var resolved = type.InvokeMember("ResolveAssembly",
                                    BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static,
                                    null,
                                    type,
                                    new object[] { name }) as Assembly;

                                if (resolved != null)
                                {
                                    _cache[assemblyName] = resolved;
                                    return resolved;
                                }
                            }
                        }
                    }

                    // Any name that reached no source above falls through to null.
                    if (_cache.ContainsKey(assemblyName))
                        return _cache[assemblyName];


                }
                catch
                {
                }
            }

            // Errors from any source are swallowed by the empty catch, so a failed load also ends
            // here with null and is never retried.
            return null;
        }

        /// <summary>
        /// Set only when the schema version matches, so a mismatch makes later resolves check the
        /// version again.
        /// </summary>
        private static bool loadStepHandlerAssemblies = false;
        /// <summary>
        /// Loads the step handler assemblies.
        /// </summary>
        /// <param name="container">The service container</param>
        private static void LoadStepHandlerAssemblies(IServiceContainer container)
        {
            //Protect from version mismatch.
            //A special migration step will be required to verify step handler assemblies are up to date.
            if (String.Equals(container.SettingsService.GetSchemaVersion(), SchemaVersion.Version))
            {
                // Step handler files are looked for next to this library, not under the configured
                // install path used for other assemblies.
                var installPath = Path.GetDirectoryName(typeof(Initialization).Assembly.Location);

                var assemblies = container.DataService.StepHandlerAssemblyGetList();

                foreach (var assembly in assemblies)
                {
                    var assemblyInstallPath = Path.Combine(installPath, assembly.FileName);

                    // A file on disk is preferred over the bytes stored in the database.
                    if (File.Exists(assemblyInstallPath))
                    {
                        // The first assembly cached under a name stays; a later row with the same
                        // name is skipped.
                        if (!_cache.ContainsKey(assembly.Name))
                            _cache[assembly.Name] = Assembly.LoadFile(assemblyInstallPath);
                    }
                    else
                    {
                        var raw = container.DataService.StepHandlerAssemblyGetAssembly(assembly.ID);

                        // Missing bytes are skipped without error, and the rest of the list is
                        // still loaded.
                        if (raw != null && !_cache.ContainsKey(assembly.Name))
                        {
                            //Note that when we update the assembly we should unload the stored version.
                            _cache[assembly.Name] = Assembly.Load(raw);
                        }
                    }
                }

                loadStepHandlerAssemblies = true;
            }
        }

        /// <summary>
        /// Updates the cache with the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public static void UpdateAssembly(Assembly assembly)
        {
            // The lock keeps this write apart from the load path above, which also writes the
            // cache under the lock.
            lock (lockObject)
            {
                _cache[assembly.GetName().Name] = assembly;
            }
        }

        /// <summary>
        /// Reads the specified stream into a byte array
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>Byte[].</returns>
        private static byte[] Read(Stream stream)
        {
            // The buffer size comes from stream.Length, so the stream must be able to report its
            // length.
            var byteArray = new Byte[stream.Length];

            // A single Read call; the byte count it returns is not checked.
            stream.Read(byteArray, 0, byteArray.Length);

            return byteArray;
        }
    }
}
