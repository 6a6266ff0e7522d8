using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.OleDb
{
    /// <summary>
    /// Writes rows into a table through an OLE DB provider, one parameterised INSERT, UPDATE or DELETE
    /// per row. Quoting and the parameter marker come from the reader.
    /// </summary>
    public class OleDbDataSourceWriter : DbDataSourceWriterBase
    {
        public OleDbDataSourceWriter(string tableName) : base(tableName)
        {
        }

        protected override void AddWithValue(DbCommand cmd, string parameterName, object value)
        {
            ((OleDbCommand)cmd).Parameters.AddWithValue(parameterName, value);
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            if (!(reader is OleDbDataSourceReader r))
            {
                return;
            }

            StartQuoteChar = r.StartQuoteChar;
            EndQuoteChar = r.EndQuoteChar;
            ParameterMarker = r.ParameterMarker;
            CommandTimeout = r.CommandTimeout;

            Execute(() => new OleDbConnection(r.ConnectionString.GetConnectionString()), addItems, updateItems, deleteItems, status);
        }
    }
}
