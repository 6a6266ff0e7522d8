using System.Collections.Generic;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.SQLClient;

namespace Belverel.DataSync.Providers.SqlAzure
{
    /// <summary>
    /// The SQL Server writer (025) on an Azure SQL connection that carries the reader's Entra ID access token.
    /// </summary>
    public class SqlAzureDataSourceWriter : SqlDataSourceWriter
    {
        public SqlAzureDataSourceWriter(string tableName) : base(tableName)
        {
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            if (reader is SqlAzureDataSourceReader r)
            {
                Execute(r.BlobColumn, r.Transaction, r.CommandTimeout, r.SqlBulkCopyBatchSize, r.GetSqlConnection, addItems, updateItems, deleteItems, status);
            }
        }
    }

    /// <summary>
    /// The SQL Server bulk writer (025) on an Azure SQL connection that carries the reader's Entra ID access token.
    /// </summary>
    public class SqlAzureDataSourceBulkWriter : SqlDataSourceBulkWriter
    {
        public SqlAzureDataSourceBulkWriter(string tableName) : base(tableName)
        {
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            if (reader is SqlAzureDataSourceReader r)
            {
                Execute(r.BlobColumn, r.Transaction, r.CommandTimeout, r.SqlBulkCopyBatchSize, r.GetSqlConnection, addItems, updateItems, deleteItems, status);
            }
        }
    }
}
