using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Belverel.Console.Web.Installer.Configuration
{
    /// <summary>
    /// Where Data Sync and Ouvvi are installed on this machine; Helper.GetEnvironmentConfiguration
    /// fills it in. Category, Description and ReadOnly govern the PropertyGrid of FProperties.
    /// </summary>
    internal class EnvironmentConfiguration
    {
        /// <summary>
        /// True for the .NET Framework 4.8 build (Ouvvi V6), false for the .NET (V8) build.
        /// </summary>
        public static bool NET48
        {
            get
            {
#if NET48
                return true;
#else
                return false;
#endif
            }
        }

        public static bool IsArmCPU => RuntimeInformation.OSArchitecture == Architecture.Arm || RuntimeInformation.OSArchitecture == Architecture.Arm64;

        [Browsable(false)]
        public string DataSyncEnvironmentVariable => "DATASYNCINSTALLPATH";

        [Category("DataSync")]
        [Description("Path to installed version of Data Synchronisation Studio")]
        [ReadOnly(true)]
        public string DataSyncPath { get; set; }

        [Category("DataSync")]
        [Description("Version number of installed Data Synchronisation Studio")]
        [ReadOnly(true)]
        public string DataSyncVersion { get; set; }

        [Category("DataSync")]
        [Description("Data Synchronisation Studio Cache Path location")]
        public string DataSyncCachePath { get; set; }

        [Category("Ouvvi")]
        [Description("Path to installed version of Ouvvi")]
        [ReadOnly(true)]
        public string OuvviPath { get; set; }

        [Category("Ouvvi")]
        [Description("Version number of installed Ouvvi")]
        [ReadOnly(true)]
        public string OuvviVersion { get; set; }

        [Category("Ouvvi")]
        [Description("Default folder of new Ouvvi Tenants")]
        public string DefaultOuvviTenantPath { get; set; }

        /// <summary>
        /// The Data Sync Studio common data folder, where its licence file is kept.
        /// </summary>
        [Browsable(false)]
        public string CommonApplicationDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Belverel", "DataSyncStudio30");
    }
}
