/*
 * Builds a catalogue of data-source provider types, grouped by the group name each provider
 * declares. ProviderList is filled from a cache entry, and IndexProviders produces that entry when
 * the cache has none. IndexProviders gathers folders in a fixed order: the Studio's own directory,
 * then an optional debug directory, then each subfolder of the connector path. It loads every DLL
 * whose name is not on the skip list and reflects over its exported types. A type is recorded only
 * if it is concrete, implements IDataSourceReader, lacks ProviderIgnore and carries ProviderInfo.
 * A failure to load one file is logged, and scanning moves on to the next file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Belverel.DataSync.Providers;


namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// One discovered provider as shown in the Studio; IndexProviders sets TypeName, Name,
    /// Description and Deprecated.
    /// </summary>
    class ProviderInfo
    {
        public string TypeName { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsRegistry { get; set; }

        public bool Deprecated { get; set; }
    }

    class ProviderRepository
    {
        /// <summary>
        /// File names that are never loaded while indexing, compared without regard to case; only
        /// the file name is matched, so a renamed copy is still loaded.
        /// </summary>
        private static HashSet<string> _dllsToSkipLoading = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // BelverelDataSync Core Assemblies
            "AWSSDK.Core.dll",
            "AWSSDK.S3.dll",
            "AWSSDK.SimpleDB.dll",
            "DocumentFormat.OpenXml.dll",
            "Microsoft.Azure.KeyVault.Core.dll",
            "Microsoft.Crm.Sdk.Proxy.dll",
            "Microsoft.Data.Edm.dll",
            "Microsoft.Data.OData.dll",
            "Microsoft.Data.Services.Client.dll",
            "Microsoft.IdentityModel.dll",
            "Microsoft.OData.Edm.dll",
            "Microsoft.SharePoint.Client.dll",
            "Microsoft.SharePoint.Client.Runtime.dll",
            "Microsoft.Spatial.dll",
            "Microsoft.Web.Administration.dll",
            "Microsoft.WindowsAzure.Configuration.dll",
            "Microsoft.WindowsAzure.Storage.dll",
            "Microsoft.Xrm.Sdk.dll",
            "Newtonsoft.Json.dll",
            "Belverel.DataSync.dll",
            "System.Data.SQLite.dll",
            "System.Data.SqlServerCe.dll",
            "System.Spatial.dll",
            "WinSCPnet.dll",

            // DataSync Studio
            "ActiproSoftware.Bars.WinForms.dll",
            "ActiproSoftware.Docking.WinForms.dll",
            "ActiproSoftware.Navigation.WinForms.dll",
            "ActiproSoftware.Shared.WinForms.dll",
            "ActiproSoftware.SyntaxEditor.Addons.DotNet.WinForms.dll",
            "ActiproSoftware.SyntaxEditor.WinForms.dll",
            "Microsoft.CodeAnalysis.CSharp.dll",
            "Microsoft.CodeAnalysis.dll",

            // MongoDB
            "DnsClient.dll",
            "MongoDB.Bson.dll",
            "MongoDB.Driver.Core.dll",
            "MongoDB.Driver.dll",
            "MongoDB.Libmongocrypt.dll",
            "SharpCompress.dll",
            "System.Buffers.dll",
            "System.Runtime.CompilerServices.Unsafe.dll",
            "System.ValueTuple.dll"
        };

        /// <summary>
        /// Keys are group names compared case-insensitively; each list keeps providers in the order
        /// their types were found, following folder and file order.
        /// </summary>
        public static Dictionary<string, List<ProviderInfo>> ProviderList = Cache.GetCacheItem("DSProviderList", () => IndexProviders(), DateTime.MaxValue);

        private static Dictionary<string, List<ProviderInfo>> IndexProviders()
        {
            // Case-insensitive, so groups "SQL" and "sql" share one list.
            var groups = new Dictionary<string, List<ProviderInfo>>(StringComparer.OrdinalIgnoreCase);
            // Keyed on the assembly's full name, so the same assembly found in two folders is
            // indexed only once; the folder earliest in providerPaths wins.
            var skipDuplicates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var providerPaths = new List<string>();

            providerPaths.Add(Path.GetDirectoryName(typeof(ProviderRepository).Assembly.Location));

            var debugDirectory = CommandLineParser.GetCommandLineValue(Environment.GetCommandLineArgs(), "debug", "d", Environment.CurrentDirectory, null);

            if (debugDirectory != null)
            {
                var assemblyDirectory = Path.GetDirectoryName(typeof(ProviderRepository).Assembly.Location);

                // Stops the Studio directory being scanned twice when the debug switch points at
                // it; the comparison is plain text, so any repeat that slips through is still
                // caught by skipDuplicates.
                if (!debugDirectory.Equals(assemblyDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    providerPaths.Add(debugDirectory);
                }
            }

            if (Directory.Exists(ProductInfo.ConnectorPath))
            {
                // Only the immediate subfolders of the connector path are scanned, not the
                // connector root itself.
                foreach (var path in new DirectoryInfo(ProductInfo.ConnectorPath).GetDirectories())
                {
                    providerPaths.Add(path.FullName);
                }
            }

            foreach (var path in providerPaths)
            {
                // Searches the top level only; DLLs in nested folders are not found.
                var files = Directory.GetFiles(path, "*.dll").ToList();

                foreach (var file in files)
                {
                    var name = Path.GetFileName(file);

                    // Skip the DLL for now, These cause issues.
                    if (_dllsToSkipLoading.Contains(name))
                        continue;

                    try
                    {
                        var assembly = AssemblyResolver.LoadAssembly(file);

                        // A file the resolver declines to load is skipped without logging.
                        if (assembly == null)
                            continue;

                        if (skipDuplicates.Contains(assembly.FullName))
                            continue;

                        skipDuplicates.Add(assembly.FullName);

                        foreach (var type in assembly.GetExportedTypes())
                        {
                            // GetInterface matches by simple name, so any interface called
                            // IDataSourceReader qualifies whatever its namespace; attributes are
                            // read with inherit false, so ProviderIgnore on a base class does not
                            // hide a subclass.
                            if (type.IsAbstract || type.GetInterface("IDataSourceReader") == null || type.GetCustomAttributes(typeof(ProviderIgnoreAttribute), false).Any())
                                continue;

                            var info = type.GetCustomAttributes(typeof(ProviderInfoAttribute), false).FirstOrDefault() as ProviderInfoAttribute;

                            if (info == null)
                                continue;

                            // Providers with no declared group are filed under "Other".
                            var pGroup = info.Group ?? "Other";

                            if (!groups.ContainsKey(pGroup))
                                groups.Add(pGroup, new List<ProviderInfo>());

                            // TypeName is assembly-qualified ("Namespace.Type, AssemblyName,
                            // Version=…"), the form Type.GetType can resolve later.
                            groups[pGroup].Add(new ProviderInfo()
                            {
                                TypeName = type.FullName + ", " + type.Assembly.FullName,
                                Name = info.Name,
                                Description = info.Description,
                                Deprecated = info.Deprecated
                            });
                        }
                    }
                    catch (ReflectionTypeLoadException re)
                    {
                        // Each loader exception is appended on its own indented line, so the log
                        // shows the outer message followed by one "   --" line per type that
                        // failed.
                        var message = re.Message;

                        foreach (var exp in re.LoaderExceptions)
                        {
                            message += string.Format("{0}   --{1}", Environment.NewLine, exp.Message);
                        }

                        Program.LogApplicationMessage("Error Loading Assembly '" + name + "'\r\n\r\n - " + message);
                    }
                    catch (BadImageFormatException x)
                    {
                        // Typically raised for native or otherwise non-.NET DLLs in a scanned
                        // folder; the whole exception is logged rather than just its message.
                        Program.LogApplicationException(x);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged with the file name, and the loop continues
                        // with the next file.
                        Program.LogApplicationMessage("Error Loading Assembly '" + name + "'\r\n\r\n - " + ex.Message);
                    }
                }
            }

            // Empty when no qualifying provider was found.
            return groups;
        }
    }
}
