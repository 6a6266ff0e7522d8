using System;

namespace Belverel.DataSync.Providers.Azure
{
    /// <summary>
    /// The storage service addresses of an account. The settings AZURE_STORAGE_TABLE_ENDPOINT and
    /// AZURE_STORAGE_BLOB_ENDPOINT (environment; a format with {0} for the account name, e.g.
    /// "http://127.0.0.1:10002/{0}" for a local emulator) replace the public Azure hosts.
    /// </summary>
    internal static class AzureStorageEndpoint
    {
        public static Uri Table(string accountName)
        {
            return new Uri(string.Format(Environment.GetEnvironmentVariable("AZURE_STORAGE_TABLE_ENDPOINT") ?? "https://{0}.table.core.windows.net", accountName));
        }

        public static Uri Blob(string accountName)
        {
            return new Uri(string.Format(Environment.GetEnvironmentVariable("AZURE_STORAGE_BLOB_ENDPOINT") ?? "https://{0}.blob.core.windows.net", accountName));
        }
    }
}
