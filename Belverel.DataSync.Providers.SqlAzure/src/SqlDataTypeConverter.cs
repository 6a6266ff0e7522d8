namespace Belverel.DataSync.Providers.SqlAzure
{
    /// <summary>
    /// The SQL provider's value conversion with text trimming (025 SQL/SqlDataTypeConverter.cs, compiled in here).
    /// </summary>
    internal class SqlDataTypeConverter : SQL.SqlDataTypeConverter
    {
    }
}
