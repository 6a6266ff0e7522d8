/*
 * Entry point. It installs an AssemblyResolve handler and then passes the arguments to
 * Application, whose result becomes the process exit code. The handler first looks for an assembly
 * embedded in this executable, then asks the AssemblyResolver type in Belverel.DataSync, which is
 * found by reflection.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Belverel.DataSync.Execute
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // Application is created in Start rather than in Main, so the types it depends on are
            // first needed when Start is compiled, which happens after the handler is registered.
            return Start(args);
        }

        private static int Start(string[] args)
        {
            var console = new Application();
            return console.Execute(args);
        }

        [DebuggerStepThrough]
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly resolvedAssembly;

            // Embedded resources take priority. The satellite lookup runs only when they give
            // null, and a final null lets the runtime's load fail as it normally would.
            resolvedAssembly = GetInternalAssembly(args.Name);

            if (resolvedAssembly != null)
            {
                return resolvedAssembly;
            }

            resolvedAssembly = GetSatelliteAssembly(args.Name);

            if (resolvedAssembly != null)
            {
                return resolvedAssembly;
            }

            return null;
        }

        private static Assembly GetInternalAssembly(string name)
        {
            var assembly = InternalAssemblyResolver.ResolveAssembly(name);
            if (assembly != null)
            {
                return assembly;
            }
            return null;
        }

        private static Assembly GetSatelliteAssembly(string name)
        {
            // Found by reflection so this file needs no compile-time reference to
            // Belverel.DataSync. The lookup gives null when that assembly cannot be loaded.
            var resolver = Type.GetType("Belverel.DataSync.AssemblyResolver, Belverel.DataSync");
            if (resolver != null)
            {
                // Calls the public static ResolveAssembly(string) by name. Any result that is not
                // an Assembly becomes null through the as cast.
                var satelliteAssembly =
                    resolver.InvokeMember("ResolveAssembly",
                                          BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, resolver,
                                          new object[] {name}) as Assembly;

                if (satelliteAssembly != null)
                {
                    return satelliteAssembly;
                }
            }

            return null;
        }
    }
}
