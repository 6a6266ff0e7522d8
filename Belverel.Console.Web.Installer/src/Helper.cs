/*
 * Inspects the machine for an installed product and its tenants. It reads environment variables
 * and file versions to describe the install source, and checks whether a tenant's folders, IIS
 * site and Windows service exist. It also starts and stops services by name, and rebuilds a
 * tenant's settings from an existing folder by reading IIS, the tenant's Web.config and the
 * service registry keys. All members are static and share no state; ServerManager and
 * ServiceController objects are created per call and disposed. Service lookups go through
 * GetServices, so where it returns an empty list every service counts as absent: query reports
 * Stopped, and start and stop do nothing.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Web.Administration;
using Belverel.Console.Web.Installer.Configuration;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Xml;

namespace Belverel.Console.Web.Installer
{
    internal class Helper
    {
        /// <summary>
        /// Fills an EnvironmentConfiguration from environment variables and from the files found
        /// under the data sync folder. Versions are left unset when their file or folder is
        /// missing, so an absent folder does not make this throw.
        /// </summary>
        public static EnvironmentConfiguration GetEnvironmentConfiguration()
        {
            var environment = new EnvironmentConfiguration();
            // The folder comes from the variable whose name the configuration supplies, falling
            // back to the folder that holds this installer's own assembly.
            environment.DataSyncPath = System.Environment.GetEnvironmentVariable(environment.DataSyncEnvironmentVariable) ?? Path.GetDirectoryName(typeof(Helper).Assembly.Location);
            // There is no fallback here: the cache path stays null when DATASYNCCACHEPATH is not
            // set.
            environment.DataSyncCachePath = System.Environment.GetEnvironmentVariable("DATASYNCCACHEPATH");
            // The drive root of the common data folder, so "C:\ProgramData" gives "C:\" and the
            // default becomes "C:\OuvviTenants" ("/OuvviTenants" where there are no drives).
            environment.DefaultOuvviTenantPath = System.Environment.GetEnvironmentVariable("OUVVITENANTPATH") ?? Path.Combine(Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)), "OuvviTenants");

            if (Directory.Exists(environment.DataSyncPath)) {

                var dataSyncFile = Path.Combine(environment.DataSyncPath, "Belverel.DataSync.Core.dll");

                if (File.Exists(dataSyncFile))
                {
                    environment.DataSyncVersion = FileVersionInfo.GetVersionInfo(dataSyncFile).FileVersion;
                }

                environment.OuvviPath = Path.Combine(environment.DataSyncPath, "Ouvvi");
                // OuvviPath is set even when that folder does not exist; only the version read
                // depends on it. A .NET Framework build looks for the library in Web\bin, any
                // other build directly in Web.
                if (Directory.Exists(environment.OuvviPath))
                {
                    // Make sure to pick up the correct version depending on Net48 or NetCore
                    var ouvviLibraryFile = EnvironmentConfiguration.NET48 ? Path.Combine(environment.OuvviPath, "Web", "bin", "Belverel.Console.Library.dll") : Path.Combine(environment.OuvviPath, "Web", "Belverel.Console.Library.dll");

                    if (File.Exists(ouvviLibraryFile))
                    {
                        environment.OuvviVersion = FileVersionInfo.GetVersionInfo(ouvviLibraryFile).FileVersion;
                    }
                }
            }

            return environment;
        }

        /// <summary>
        /// Reports a tenant as installed, with its version and service state, or returns IsValid
        /// false when its tenant folder, IIS site or expected binary cannot be found. A web install
        /// with an existing web folder is checked through IIS; every other case, including a web
        /// install whose web folder is missing, falls to the service executable check.
        /// </summary>
        public static TenantValidationResult Validate(TenantConfiguration config)
        {
            if(Directory.Exists(config.TenantPath))
            {
                if (!config.IsServiceInstall && Directory.Exists(config.WebPath))
                {
                    using (var manager = new ServerManager())
                    {
                        // Site names are matched ignoring case, and the first match wins.
                        var website = manager.Sites.Where(site => site.Name.Equals(config.WebConfiguration.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                        if (website != null)
                        {
                            // The bin folder is tried first and the web folder root second, so a
                            // tenant laid out either way is recognised. If neither holds the
                            // library, the result is invalid even though the site exists.
                            var dllPath = Path.Combine(config.WebPath, "bin", "Belverel.Console.Library.dll");
                            if (File.Exists(dllPath))
                            {
                                var version = FileVersionInfo.GetVersionInfo(dllPath);
                                // With no service configuration the status counts as Stopped, so
                                // ServiceRunning is false.
                                var status = config.ServiceConfiguration != null ? QueryService(config.ServiceConfiguration.ServiceName) : ServiceControllerStatus.Stopped;
                                return new TenantValidationResult { IsValid = true, Installed = true, ServiceRunning = status == ServiceControllerStatus.Running, Version = version.FileVersion };
                            }

                            dllPath = Path.Combine(config.WebPath, "Belverel.Console.Library.dll");
                            if (File.Exists(dllPath))
                            {
                                var version = FileVersionInfo.GetVersionInfo(dllPath);
                                var status = config.ServiceConfiguration != null ? QueryService(config.ServiceConfiguration.ServiceName) : ServiceControllerStatus.Stopped;
                                return new TenantValidationResult { IsValid = true, Installed = true, ServiceRunning = status == ServiceControllerStatus.Running, Version = version.FileVersion };
                            }
                        }
                    }
                }
                else
                {
                    // Only the presence of the service executable decides validity here; IIS is
                    // not consulted.
                    var exePath = Path.Combine(config.ServicePath, "Belverel.Console.Service.exe");
                    if (File.Exists(exePath))
                    {
                        var version = FileVersionInfo.GetVersionInfo(exePath);
                        var status = config.ServiceConfiguration != null ? QueryService(config.ServiceConfiguration.ServiceName) : ServiceControllerStatus.Stopped;
                        return new TenantValidationResult { IsValid = true, Installed = true, ServiceRunning = status == ServiceControllerStatus.Running, Version = version.FileVersion };
                    }
                }
            }

            return new TenantValidationResult { IsValid = false };            
        }

        /// <summary>
        /// The registered Windows services; none where there is no service control manager to ask
        /// (Mono's GetServices throws NotImplementedException), so every service is taken as not
        /// installed there.
        /// </summary>
        public static ServiceController[] GetServices()
        {
            try
            {
                return ServiceController.GetServices();
            }
            catch (NotImplementedException)
            {
                return new ServiceController[0];
            }
        }

        /// <summary>
        /// Returns the service's current status, or Stopped when no registered service has that
        /// name (compared ignoring case), so to callers a missing service and a stopped one look
        /// the same.
        /// </summary>
        public static ServiceControllerStatus QueryService(string name)
        {
            if (GetServices().Any(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                using (var sc = new ServiceController(name))
                {
                    return sc.Status;
                }
            }
            return ServiceControllerStatus.Stopped;
        }

        /// <summary>
        /// Does nothing when the service is absent or already Running.
        /// </summary>
        public static void StartService(string name)
        {
            if (GetServices().Any(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                using (var sc = new ServiceController(name))
                {
                    if(sc.Status != ServiceControllerStatus.Running)
                    {
                        sc.Start();
                        // WaitForStatus throws System.ServiceProcess.TimeoutException if Running
                        // is not reached within 10 seconds, so a slow start reaches the caller as
                        // an exception.
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the service is absent or already Stopped; the stop wait is 30 seconds,
        /// and it throws a timeout exception in the same way as the start wait.
        /// </summary>
        public static void StopService(string name)
        {
            if (GetServices().Any(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                using (var sc = new ServiceController(name))
                {
                    if (sc.Status != ServiceControllerStatus.Stopped)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a TenantConfiguration from an existing tenant folder, returning null when the
        /// folder or its Web subfolder is missing. Any value that cannot be found keeps whatever
        /// the newly created configuration objects hold.
        /// </summary>
        public static TenantConfiguration ImportTenant(string path)
        {
            if (!Directory.Exists(path))
            {
                return null;
            }

            if(!Directory.Exists(Path.Combine(path, "Web")))
            {
                return null;
            }

            var config = new TenantConfiguration();
            config.WebConfiguration = new WebConfiguration();
            config.DatabaseConfiguration = new DatabaseConfiguration();
            config.ServiceConfiguration = new ServiceConfiguration();

            var fileInfo = new DirectoryInfo(path);

            // For "D:\Tenants\Acme" this gives Name "Acme" and Path "D:\Tenants". The web and
            // service paths read below are taken from config after these two are set.
            config.Name = fileInfo.Name;
            config.Path = fileInfo.Parent.FullName;

            using (var manager = new ServerManager())
            {
                foreach (var website in manager.Sites)
                {
                    foreach (var application in website.Applications)
                    {
                        foreach (var virtualDirectory in application.VirtualDirectories)
                        {
                            // A site belongs to the tenant when any virtual directory of any of
                            // its applications points at the tenant's web folder, with paths
                            // compared ignoring case.
                            if (virtualDirectory.PhysicalPath.Equals(config.WebPath, StringComparison.OrdinalIgnoreCase))
                            {
                                config.WebConfiguration.Name = GetValue(website.Name);
                                // Only the first binding is read for the host header and port; an
                                // empty host becomes null through GetValue.
                                config.WebConfiguration.HostHeader = GetValue(website.Bindings.First().Host);
                                config.WebConfiguration.Port = website.Bindings.First().EndPoint.Port;

                                // Pool names are compared exactly here, unlike the
                                // case-insensitive path match above.
                                var applicationPool = manager.ApplicationPools.FirstOrDefault(ap => ap.Name.Equals(application.ApplicationPoolName));

                                if(applicationPool == null)
                                {
                                    // Without a matching pool the credentials stay unset; this
                                    // break leaves only the virtual directory loop.
                                    break;
                                }

                                // Built-in identities map to their localized account names, with
                                // the fixed string "password" as password. A custom identity keeps
                                // only its user name, and its password is left unset.
                                switch (applicationPool.ProcessModel.IdentityType)
                                {
                                    case ProcessModelIdentityType.NetworkService:
                                        config.WebConfiguration.Username = NTAccountHelper.NetworkServiceAccountName;
                                        config.WebConfiguration.Password = "password";
                                        break;
                                    case ProcessModelIdentityType.LocalService:
                                        config.WebConfiguration.Username = NTAccountHelper.LocalServiceAccountName;
                                        config.WebConfiguration.Password = "password";
                                        break;
                                    case ProcessModelIdentityType.LocalSystem:
                                        config.WebConfiguration.Username = NTAccountHelper.LocalSystemAccountName;
                                        config.WebConfiguration.Password = "password";
                                        break;
                                    default:
                                        config.WebConfiguration.Username = applicationPool.ProcessModel.UserName;
                                        break;
                                }                                
                                // This break, like the one above, leaves only the innermost loop,
                                // so the remaining applications and sites are still scanned.
                                break;
                            }
                        }
                    }
                }
            }

            // Read Message Signature Key From Web Web.Config
            var webConfig = Path.Combine(config.WebPath, "Web.config");

            // Without a Web.config, the signature key and the database settings keep their
            // defaults.
            if (File.Exists(webConfig))
            {
                var document = new XmlDocument();
                document.Load(webConfig);

                // The key is the value attribute of the appSettings entry keyed
                // MessageSignatureKey; a missing attribute yields null.
                var messageSignatureKey = document.SelectSingleNode("/configuration/appSettings/add[@key='MessageSignatureKey']");

                if (messageSignatureKey != null)
                {
                    config.MessageSignatureKey = messageSignatureKey.Attributes["value"]?.Value;
                }

                var connectionString = document.SelectSingleNode("/configuration/connectionStrings/add[@name='DefaultConnection']");
                if (connectionString != null)
                {
                    // SqlConnectionStringBuilder splits the DefaultConnection string into its
                    // parts and throws on a malformed string. A string without a user ID or
                    // password gives empty values for those fields.
                    var csBuilder = new SqlConnectionStringBuilder(connectionString.Attributes["connectionString"]?.Value);

                    config.DatabaseConfiguration.ServerName = csBuilder.DataSource;
                    config.DatabaseConfiguration.DatabaseName = csBuilder.InitialCatalog;
                    config.DatabaseConfiguration.Username = csBuilder.UserID;
                    config.DatabaseConfiguration.Password = csBuilder.Password;
                    config.DatabaseConfiguration.TrustServerCertificate = csBuilder.TrustServerCertificate;
                    config.DatabaseConfiguration.Encrypt = csBuilder.Encrypt;
                }
            }

            // Find Service
            var exePath = Path.Combine(config.ServicePath, "Belverel.Console.Service.exe");

            // Each registered service is matched by the executable path stored in its registry
            // key, not by its name.
            foreach (var service in GetServices())
            {
                var serviceKeyPath = "SYSTEM\\CurrentControlSet\\Services\\" + service.ServiceName;
                var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(serviceKeyPath);

                try
                {
                    // Environment variables in ImagePath are expanded and one leading and one
                    // trailing quote are removed. For example,
                    // "\"%ProgramFiles%\x\Belverel.Console.Service.exe\"" becomes a plain path
                    // that can be compared with exePath.
                    var imagePath = System.Environment.ExpandEnvironmentVariables(key.GetValue("ImagePath").ToString());

                    if (imagePath.StartsWith("\""))
                    {
                        imagePath = imagePath.Substring(1);
                    }

                    if (imagePath.EndsWith("\""))
                    {
                        imagePath = imagePath.Substring(0, imagePath.Length - 1);
                    }

                    if (imagePath.Equals(exePath, StringComparison.OrdinalIgnoreCase))
                    {
                        config.ServiceConfiguration.ServiceName = service.ServiceName;
                        // ObjectName holds the account the service logs on as.
                        config.ServiceConfiguration.Username = key.GetValue("ObjectName").ToString();
                        if (string.Equals(config.ServiceConfiguration.Username, NTAccountHelper.NetworkServiceAccountName, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(config.ServiceConfiguration.Username, NTAccountHelper.LocalServiceAccountName, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(config.ServiceConfiguration.Username, NTAccountHelper.LocalSystemAccountName, StringComparison.OrdinalIgnoreCase))
                        {
                            config.ServiceConfiguration.Password = "password";
                            // The scan stops early only for a built-in account; for any other
                            // account it goes on through the remaining services.
                            break;
                        }
                    }
                }
                finally
                {
                    // Runs whether or not reading the values throws, so each opened key is closed.
                    key.Close();
                }
            }

            return config;
        }

        /// <summary>
        /// Returns null for null or empty input and the trimmed text otherwise; input of only
        /// whitespace gives an empty string.
        /// </summary>
        private static string GetValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return value.Trim();
        }
    }
}
