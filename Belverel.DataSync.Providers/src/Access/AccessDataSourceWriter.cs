using System.Collections.Generic;
using System.Data.OleDb;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.OleDb;

namespace Belverel.DataSync.Providers.Access
{
    /// <summary>
    /// Writes rows into a table of an Access database through OLE DB, one parameterised INSERT,
    /// UPDATE or DELETE per row, with [bracketed] names.
    /// </summary>
    public class AccessDataSourceWriter : OleDbDataSourceWriter
    {
        public AccessDataSourceWriter(string tableName) : base(tableName)
        {
            StartQuoteChar = "[";
            EndQuoteChar = "]";
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            if (!(reader is AccessDataSourceReader r))
            {
                return;
            }

            if (r.CommandTimeout > 0)
            {
                CommandTimeout = r.CommandTimeout;
            }

            Execute(() => new OleDbConnection(r.ConnectionString()), addItems, updateItems, deleteItems, status);
        }
    }
}
