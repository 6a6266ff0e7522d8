using System;
using System.IO;

namespace Belverel.DataSync
{
    /// <summary>
    /// Where the product keeps its settings, relative to the application data folders unless
    /// DATASYNCREGISTRYPATH (<see cref="DataSyncConstants.REGISTRY_PATH"/>) names another folder.
    /// </summary>
    public static class DataSyncRegistry
    {
        public static string ApplicationDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(DataSyncConstants.REGISTRY_PATH);
                return string.IsNullOrEmpty(path) ? Path.Combine("Belverel", "DataSync") : path;
            }
        }
    }
}
