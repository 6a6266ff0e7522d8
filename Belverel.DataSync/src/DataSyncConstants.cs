/*
 * Holds named constants and the location of the settings file.
 */
namespace Belverel.DataSync
{
    using System.IO;

    public sealed class DataSyncConstants
    {
        public const string REGISTRY_PATH = "DATASYNCREGISTRYPATH";
        /// <summary>
        /// Recomputed on each read from DataSyncRegistry.ApplicationDataPath, so it follows any
        /// change to that path.
        /// </summary>
        public static string SETTINGS_PATH =>
            Path.Combine(DataSyncRegistry.ApplicationDataPath, "DataSync.Settings.json");

        public const string SCHEMACACHE_PATH = "DATASYNCSCHEMACACHEPATH";
        public const string CONNECTOR_PATH = "DATASYNCCONNECTORPATH";
    }
}
