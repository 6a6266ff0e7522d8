using System;
using System.Reflection;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Provides initialization methods.
    /// </summary>
    public static class Initialization
    {
        /// <summary>
        /// Provides the service container for storing runtime state
        /// </summary>
        private static IServiceContainer Container;

        /// <summary>
        /// Set while the core resolver type is being looked up on this thread.
        /// </summary>
        [ThreadStatic]
        private static bool LookingUpCoreResolver;

        /// <summary>
        /// Performs the default initialization of the data providers.
        /// </summary>
        /// <param name="container">The initialization service container.</param>
        public static void DefaultInitialization(IServiceContainer container)
        {
            // The container is kept in a static field because the resolve handler reads it later
            // and has no other way to reach it.
            Container = container;
            
            //Hookup assembly resolver
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Resolves missing assemblies, the assembly manager will take priority over all other options.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.ResolveEventArgs"/> instance containing the event data.</param>
        /// <returns>The assembly if it exists.</returns>
        private static Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            // The container-backed resolver is asked first, so the install folder, embedded
            // resources and database come before the core assembly's own resolver.
            var assembly = InternalAssemblyResolver.ResolveAssembly(Container, args.Name);

            if (assembly != null)
                return assembly;

            // Only reached when the internal resolver gives nothing back; this asks the core
            // assembly's resolver, if that type can be loaded.
            assembly = GetSatelliteAssembly(args.Name);

            if (assembly != null)
                return assembly;

            // Returning null lets the runtime raise its normal load failure.
            return null;
        }

        /// <summary>
        /// Updates the assembly with the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public static void UpdateAssembly(Assembly assembly)
        {
            // Replaces the cached entry for this assembly's short name, so later lookups get this
            // instance.
            InternalAssemblyResolver.UpdateAssembly(assembly);
        }

        /// <summary>
        /// Gets the satellite assembly.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private static Assembly GetSatelliteAssembly(string name)
        {
            //Return Explicit Assembly if possible
            if (LookingUpCoreResolver)
                return null;

            Type type;
            LookingUpCoreResolver = true;
            try
            {
                type = Type.GetType("Belverel.DataSync.AssemblyResolver, Belverel.DataSync.Core");
            }
            finally
            {
                LookingUpCoreResolver = false;
            }

            // Type.GetType returns null rather than throwing when the core assembly is absent, so
            // this fallback is simply skipped.
            if (type != null)
            {
                // The call is made by reflection so that this library needs no compile-time
                // reference to the core assembly.
                var resolved = type.InvokeMember("ResolveAssembly",
                    BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static,
                    null,
                    type,
                    new object[] { name }) as Assembly;

                if (resolved != null)
                    return resolved;
            }

            return null;
        }
    }
}
