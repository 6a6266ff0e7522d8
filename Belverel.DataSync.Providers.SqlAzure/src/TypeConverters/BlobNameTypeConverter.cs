namespace Belverel.DataSync.Providers.SqlAzure.TypeConverters
{
    /// <summary>
    /// The SQL provider's pick list of string column names (025 SQLClient/BlobNameTypeConverter.cs, compiled in here).
    /// </summary>
    class BlobNameTypeConverter : SQLClient.BlobNameTypeConverter
    {
    }
}
