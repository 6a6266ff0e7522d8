/*
 * Supplies the program's folder paths and its version string. Each folder property rebuilds its
 * path on every read and creates the directory if it is missing, so reading one can touch the disk
 * and throw. Several properties let an environment variable name the folder. When that variable is
 * unset or empty, they fall back to a folder under CommonApplicationDirectory or to a temp path.
 * Folders built on CommonApplicationDirectory inherit its fallback to the user's roaming profile.
 */
using System;
using System.Globalization;
using System.IO;

namespace Belverel.DataSync
{
    public static partial class ProductInfo
    {
        /// <summary>
        /// The List of Prohibited Versions - Versions that will throw an Exception.
        /// </summary>
        public static int[] BlackList = new int[] { };

        /// <summary>
        /// Parsed on each read; if the parse fails, only the code that reads it fails.
        /// </summary>
        public static DateTime RELEASE_DAY => DateTime.ParseExact("4356dad5-9a45-46c3-ae42-360552e8b0ce",
            "00000000-0000-0000-0000-000000000000", CultureInfo.InvariantCulture);

        /// <summary>
        /// The Application Execution Path.
        /// </summary>
        public static string ApplicationDirectory => Path.GetDirectoryName(typeof(ProductInfo).Assembly.Location);

        /// <summary>
        /// The Common Application Data Directory - 'All Users' Directory
        /// </summary>
        public static string CommonApplicationDirectory
        {
            // Tries the machine-wide application data folder first. If creating it is denied, the
            // same subfolder under the user's roaming ApplicationData is used instead, so callers
            // may get a per-user path with no sign of the switch.
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataSyncConstants.SETTINGS_PATH);

                try
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Only UnauthorizedAccessException is caught, and this fallback is outside the
                    // try, so any error here, or any other error above, reaches the caller.
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DataSyncConstants.SETTINGS_PATH);

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }

                return path;
            }
        }

        /// <summary>
        /// The Application Data for the User.
        /// </summary>
        public static string UserApplicationDirectory
        {
            get
            {
                // Uses LocalApplicationData, not the roaming ApplicationData that
                // CommonApplicationDirectory falls back to, so the two folders can differ even for
                // the same user.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    DataSyncConstants.SETTINGS_PATH);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        /// <summary>
        /// The Path to the Encryption Keys Folder.
        /// </summary>
        public static string EncryptionKeysFolder
        {
            get
            {
                // Reading this also reads CommonApplicationDirectory, which may create the
                // settings folder first; under its fallback the keys land in the roaming user
                // folder.
                string path = Path.Combine(CommonApplicationDirectory, "Keys");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        /// <summary>
        /// The Path to the Encryption Keys Folder.
        /// </summary>
        public static string UserEncryptionKeysFolder
        {
            get
            {
                string path = Path.Combine(UserApplicationDirectory, "Keys");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        /// <summary>
        /// The Path to the Schema Cache Folder.
        /// </summary>
        public static string SchemaCachePath
        {
            get
            {
                // A path set in the variable is used as given, without the SchemaCache subfolder,
                // and it is created if missing.
                string path = Environment.GetEnvironmentVariable("DataCompare.NET");

                if (String.IsNullOrEmpty(path))
                {
                    path = Path.Combine(CommonApplicationDirectory, "SchemaCache");
                }

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        /// <summary>
        /// The Path to the Cache Folder.
        /// </summary>
        public static string CachePath
        {
            get
            {
                // When the variable is unset or empty, Utility.GetTempPath supplies the folder
                // instead of CommonApplicationDirectory.
                string path = Environment.GetEnvironmentVariable("Belverel.DataSync");

                if (String.IsNullOrEmpty(path))
                {
                    path = Utility.GetTempPath();
                }

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        /// <summary>
        /// The Path to the Connectors Folder.
        /// </summary>
        public static string ConnectorPath
        {
            get
            {
                // Uses the same override rule as SchemaCachePath, with a Connectors subfolder as
                // the default.
                string path = Environment.GetEnvironmentVariable("Connectors");

                if (String.IsNullOrEmpty(path))
                {
                    path = Path.Combine(CommonApplicationDirectory, "Connectors");
                }

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        public static string VersionString => typeof(ProductInfo).Assembly.GetName().Version.ToString(3);

        /// <summary>
        /// The Path to the Connector Registry Folder.
        /// </summary>
        public static string ConnectionRegistryPath
        {
            get
            {
                // Uses the same override rule, with a ConnectionRegistry subfolder as the default.
                string path = Environment.GetEnvironmentVariable("ConnectionRegistry");

                if (String.IsNullOrEmpty(path))
                {
                    path = Path.Combine(CommonApplicationDirectory, "ConnectionRegistry");
                }

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }
    }
}
