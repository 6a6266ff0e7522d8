/*
 * Finds where the sync software is installed and reads the product versions of its library and
 * agent executable. It wraps Windows service queries so that platforms without a service control
 * manager report every service as not installed and stopped. It decides whether a tenant's agent
 * is running by trying to take a machine-wide named mutex whose name is hashed from the tenant's
 * web settings. Validate combines the installed check and the running check for one tenant.
 */
using Belverel.OuvviOnline.Installer.Configuration;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace Belverel.OuvviOnline.Installer
{
    class Helper
    {
        public static EnvironmentConfiguration GetEnvironmentConfiguration()
        {
            var config = new EnvironmentConfiguration()
            {
                DataSyncPath = Environment.GetEnvironmentVariable("DATASYNCINSTALLPATH") ?? Path.GetDirectoryName(typeof(Helper).Assembly.Location),
                DataSyncCachePath = Environment.GetEnvironmentVariable("DATASYNCCACHEPATH")
            };

            // The version fields and the agent path are filled in only when this directory exists;
            // otherwise they keep their defaults.
            if (System.IO.Directory.Exists(config.DataSyncPath))
            {
                var dllPath = Path.Combine(config.DataSyncPath, "Belverel.DataSync.dll");

                if (File.Exists(dllPath))
                {
                    config.DataSyncVersion = FileVersionInfo.GetVersionInfo(dllPath).ProductVersion;
                }

                // The path is set even when the executable is missing, so the File.Exists check
                // below decides whether a version is read.
                config.OuvviOnlineAgentPath = Path.Combine(config.DataSyncPath, "OuvviOnlineAgent", "Belverel.Console.Service.exe");

                if (File.Exists(config.OuvviOnlineAgentPath))
                {
                    config.OuvviOnlineAgentVersion = FileVersionInfo.GetVersionInfo(config.OuvviOnlineAgentPath).ProductVersion;
                }
            }

            return config;
        }

        public static TenantValidationResult Validate(TenantConfiguration config)
        {
            // IsValid is always true here; only the two service flags depend on the machine.
            return new TenantValidationResult()
            {
                ServiceInstalled = QueryServiceInstalled(config.ServiceName),
                ServiceRunning = IsRunning(config),
                IsValid = true
            };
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

        public static ServiceControllerStatus QueryService(String name)
        {
            // Looking the name up case-insensitively in the list first avoids asking for an
            // unknown service; an unknown name reports Stopped.
            if (GetServices().Any(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                using (var sc = new ServiceController(name))
                {
                    return sc.Status;
                }
            }

            return ServiceControllerStatus.Stopped;
        }

        public static void StartService(String name)
        {
            if (GetServices().Any(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                using (var sc = new ServiceController(name))
                {
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        sc.Start();
                        // WaitForStatus throws a timeout exception if the service is not Running
                        // within 10 seconds.
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    }
                }
            }
        }

        public static bool QueryServiceInstalled(String name)
        {
            return GetServices().Any(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public static void StopService(String name)
        {
            if (GetServices().Any(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                using (var sc = new ServiceController(name))
                {
                    if (sc.Status != ServiceControllerStatus.Stopped)
                    {
                        sc.Stop();
                        // Stopping gets 30 seconds before WaitForStatus throws.
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
            }
        }

        public static bool IsRunning(TenantConfiguration configuration)
        {
            // The name is built from a fixed key, the sanitized URL, the agent and the dependency,
            // joined by "|". Only a holder that used the same four values is detected.
            var hash = GetMD5HashValue("830E7B6A-1771-488E-ABC2-86A2BCDEB2B4" + "|" + UrlToFilePath(configuration.WebConfiguration.Url) + "|" + configuration.WebConfiguration.Agent + "|" + configuration.WebConfiguration.Dependency);
            // The "Global\" prefix makes the mutex visible across all sessions on the machine, not
            // just the current one.
            var mutexName = "Global\\" + hash;
            bool gotMutex;

            try
            {
                using (var mutexReader = new Mutex(true, mutexName, out gotMutex))
                {
                    // Owning the mutex at once means no other process had it, so the agent is not
                    // running. It is released here: Mono keeps an owned named mutex after Dispose,
                    // so the next check would take the agent as running.
                    if (gotMutex)
                    {
                        mutexReader.ReleaseMutex();
                        return false;
                    }
                }
            }
            catch { }

            // Any exception while creating or opening the mutex also ends here, so the agent is
            // reported as running.
            return true;
        }

        static String GetValue(String value)
        {
            // Null and empty input both give null; any other value is returned with surrounding
            // whitespace removed.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return value.Trim();
        }

        private static String GetMD5HashValue(String value)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The 16-byte MD5 digest becomes a 24-character Base64 string.
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }

        private static String UrlToFilePath(String value)
        {
            var allowed_characters = "abcdefghijklmnopqrstuvwxyz_-01234567890";

            if (value.StartsWith("https")) return UrlToFilePath(value.Substring(5));

            if (value.StartsWith("http")) return UrlToFilePath(value.Substring(4));

            var safe_name = String.Empty;

            // Because the lookup ignores case, uppercase letters are kept as they are rather than
            // lowered. Every other character becomes '-'.
            foreach (char c in value) safe_name += (allowed_characters.IndexOf(c.ToString(), StringComparison.OrdinalIgnoreCase) != -1) ? c.ToString() : "-";

            while (safe_name.StartsWith("-")) safe_name = safe_name.Substring(1);

            while (safe_name.EndsWith("-")) safe_name = safe_name.Substring(0, safe_name.Length - 1);

            return safe_name;
        }
    }

    /// <summary>
    /// Holds the outcome of Helper.Validate for one tenant.
    /// </summary>
    class TenantValidationResult
    {
        public String Version { get; set; }
        public Boolean IsValid { get; set; }
        public Boolean ServiceInstalled { get; set; }
        public Boolean ServiceRunning { get; set; }
    }
}
