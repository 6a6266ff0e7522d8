/*
 * Process-wide singleton that tells where the application keeps its files and whether it runs as a
 * portable install, and that checks for a license once. The install mode found by UsbInstall
 * steers the other paths. A portable install keeps shared data and settings in a folder beside the
 * assembly, while a normal one uses the per-machine and per-user data folders. The singleton
 * creation and the license load both use double-checked locking on the same lock object.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Belverel.SQLTools.Explorer;

namespace Belverel.SQLTools.Tasks
{
    public sealed class Global
    {
        #region "Singleton Instance of Global Object"

        static Global _instance;

        public static Global Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner one stops two
                // threads that both passed the outer check from each creating an instance.
                if ( _instance == null )
                {
                    lock (_syncObject)
                    {
                        if (_instance == null)
                            _instance = new Global();
                    }
                }

                return _instance;
            }
        }
        #endregion


        public string CurrentDirectory
        {
            get
            {
                return Environment.CurrentDirectory;
            }
        }

        public string ApplicationDirectory
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// Both branches create the folder when it is missing, so callers always get a path that
        /// exists.
        /// </summary>
        public string CommonApplicationDirectory
        {
            get
            {
                if (!UsbInstall)
                {
                    string commonAppPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Belverel", "SQLAdminStudio");

                    if (!Directory.Exists(commonAppPath))
                        Directory.CreateDirectory(commonAppPath);

                    return commonAppPath;
                }
                else
                {
                    return UsbCommonDirectory;
                }
            }
        }

        public string PreferredLicenseFileName
        {
            get
            {
                return Path.Combine(CommonApplicationDirectory, "Belverel.SQLAdmin.lic");
            }
        }

        public string SettingsPath
        {
            get
            {
                string settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belverel", "SQLToolsExplorer");

                // A portable install keeps settings in a Settings folder under its shared data
                // folder rather than in the per-user folder.
                if (UsbInstall)
                    settingsPath = Path.Combine(CommonApplicationDirectory, @"Settings");

                if (!Directory.Exists(settingsPath))
                    Directory.CreateDirectory(settingsPath);

                return settingsPath;
            }
        }

        /// <summary>
        /// A fixed value, the same on every call, that is mixed into the machine hash.
        /// </summary>
        public Guid APP_ID
        {
            get
            {
                return new Guid("{3DFACA2D-125B-4638-A505-967B8D93758B}");
            }
        }

        public bool UsbInstall
        {
            get
            {
                // A portable.txt file next to the assembly turns on portable mode on any drive.
                if (File.Exists(Path.Combine(ApplicationDirectory, "portable.txt")))
                    return true;

                // A network share path has no drive letter and is never a removable device.
                if (ApplicationDirectory.StartsWith(@"\\"))
                    return false;

                // The first two characters, such as "E:", name the drive whose type decides the
                // mode.
                DriveInfo d = new DriveInfo(ApplicationDirectory.Substring(0, 2));

                return d.DriveType == DriveType.Removable;
            }
        }

        public string UsbCommonDirectory
        {
            get
            {
                string UsbPath = Path.Combine(ApplicationDirectory, @"SQL_Admin_Studio_Files");
                
                if (!Directory.Exists(UsbPath))
                    Directory.CreateDirectory(UsbPath);

                return UsbPath;
            }
        }

        /// <summary>
        /// Loads the license once and keeps it in a static field, so later calls return at once.
        /// Any exception from the provider is swallowed, so every failure ends as the exception
        /// below, and a failed load is tried again on the next call.
        /// </summary>
        public void ValidateLicense()
        {
            try
            {
                if (license == null)
                {
                    lock (_syncObject)
                    {
                       if (license == null)
                       {
                           MyLicenseProvider licenseProvider = new MyLicenseProvider();
                           license = licenseProvider.GetLicense(null, null, null, false);
                       }
                    }
                }
            }
            catch
            {
            }

            if (license == null)
            {
                throw new Exception("No Valid User License Found for SQL Admin Studio, Please obtain a License from www.belverel.com");
            }
        }

        private static readonly object _syncObject = new object();
        /// <summary>
        /// Static, so one loaded license serves the whole process.
        /// </summary>
        static License license = null;

    }
}
