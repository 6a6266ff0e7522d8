namespace Belverel.DataSync.Providers.SqlAzure.TypeConverters
{
    /// <summary>
    /// The SQL provider's pick list of binary column names (025 SQL/BlobTypeConverter.cs, compiled in here).
    /// </summary>
    class BlobTypeConverter : SQL.BlobTypeConverter
    {
    }
}
