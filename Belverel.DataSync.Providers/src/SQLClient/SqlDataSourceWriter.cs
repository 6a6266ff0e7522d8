/*
 * Applies a compare run's added, changed and deleted rows to a SQL Server table. The public
 * Execute takes its settings from a SqlDataSourceReader, builds a column mapping, opens one
 * connection and calls AddItems, UpdateItems and DeleteItems in that order. Each of these hands a
 * per-row lambda to Process, which gives it a fresh command bound to the shared connection and
 * current transaction. Connection, transaction, mapping and settings are instance state set by
 * Execute, so the item methods rely on Execute having run first. The bulk subclass replaces only
 * the add path, loading all synchronised added rows in one SqlBulkCopy call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.SQLClient
{
    /// <summary>
    /// Writes rows into a SQL Server table with parameterised INSERT, UPDATE and DELETE commands,
    /// committing every Transaction rows when the reader sets a transaction size. A BlobColumn on
    /// the reader receives the source's blob data.
    /// </summary>
    public class SqlDataSourceWriter : DataWriterProviderBase, IDataSourceWriter
    {
        public string TableName { get; set; }

        /// <summary>
        /// Opened and disposed by Execute; every command and the bulk copy share it.
        /// </summary>
        protected SqlConnection Connection { get; set; }

        protected SqlTransaction CurrentTransaction { get; set; }

        /// <summary>
        /// Rebuilt on each Execute from SchemaMap and DataCompare; turns source columns into
        /// destination names.
        /// </summary>
        protected DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// The reader's writer settings, taken when Execute starts.
        /// </summary>
        protected string BlobColumn { get; set; }

        /// <summary>
        /// Rows per committed transaction; zero or less runs each command with no transaction.
        /// </summary>
        protected int Transaction { get; set; }

        /// <summary>
        /// Seconds allowed for each command and for the bulk copy.
        /// </summary>
        protected int CommandTimeout { get; set; }

        /// <summary>
        /// Read only by the bulk subclass, as SqlBulkCopy.BatchSize.
        /// </summary>
        protected int SqlBulkCopyBatchSize { get; set; }

        /// <summary>
        /// Blob data comes from the compare's source object; the cast throws InvalidCastException
        /// if DataCompare is not a DataCompareBase.
        /// </summary>
        protected IDataSourceReader SourceReader => ((DataCompareBase)DataCompare).SourceObject;

        public SqlDataSourceWriter(string tableName)
        {
            TableName = tableName;
        }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            Process(items, status, (item, cmd) =>
            {
                // Sync is read after BeforeAddItem, so any change that hook makes to it decides
                // whether the row is written; returning false tells Process not to clear the row's
                // sync status.
                Automation?.BeforeAddItem(this, item, null);
                if (!item.Sync) return false;

                var columns = new StringBuilder();
                var markers = new StringBuilder();
                var n = 0;

                // Names are bracketed and values bound as numbered parameters, with null sent as
                // DBNull; columns Name and Age give "INSERT INTO T ([Name], [Age]) VALUES (@p1,
                // @p2)".
                foreach (var value in AddItemToDictionary(Mapping, item))
                {
                    if (n > 0) { columns.Append(", "); markers.Append(", "); }
                    n++;
                    columns.AppendFormat("[{0}]", value.Key);
                    markers.AppendFormat("@p{0}", n);
                    cmd.Parameters.AddWithValue("@p" + n, value.Value ?? DBNull.Value);
                }

                // The blob becomes the last parameter, typed VarBinary with size -1 (max); missing
                // blob data is stored as DBNull.
                if (!string.IsNullOrWhiteSpace(BlobColumn))
                {
                    n++;
                    columns.AppendFormat(", [{0}]", BlobColumn);
                    markers.AppendFormat(", @p{0}", n);
                    cmd.Parameters.Add("@p" + n, SqlDbType.VarBinary, -1).Value = (object)SourceReader.GetBlobData(item.ToDataCompareItem(), 0) ?? DBNull.Value;
                }

                cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", TableName, columns, markers);
                cmd.ExecuteNonQuery();
                Automation?.AfterAddItem(this, item, null);
                return true;
            });
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            Process(items, status, (item, cmd) =>
            {
                Automation?.BeforeUpdateItem(this, item, null);
                if (!item.Sync) return false;

                var sb = new StringBuilder();
                var n = 0;
                // SET clauses share the numbering that the key WHERE clause continues.
                sb.AppendFormat("UPDATE {0} SET ", TableName);

                foreach (var value in UpdateItemToDictionary(Mapping, item))
                {
                    if (n > 0) sb.Append(", ");
                    n++;
                    sb.AppendFormat("[{0}] = @p{1}", value.Key, n);
                    cmd.Parameters.AddWithValue("@p" + n, value.Value ?? DBNull.Value);
                }

                if (!string.IsNullOrWhiteSpace(BlobColumn))
                {
                    if (n > 0) sb.Append(", ");
                    n++;
                    sb.AppendFormat("[{0}] = @p{1}", BlobColumn, n);
                    cmd.Parameters.Add("@p" + n, SqlDbType.VarBinary, -1).Value = (object)SourceReader.GetBlobData(item.ToDataCompareItem(), 0) ?? DBNull.Value;
                }

                // n is passed by ref so key parameters follow on: two columns plus a blob use @p1
                // to @p3, and the first key is @p4.
                AppendKeyWhere(sb, cmd, item, ref n);
                cmd.CommandText = sb.ToString();
                cmd.ExecuteNonQuery();
                Automation?.AfterUpdateItem(this, item, null);
                return true;
            });
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            Process(items, status, (item, cmd) =>
            {
                Automation?.BeforeDeleteItem(this, item, null);
                if (!item.Sync) return false;

                var sb = new StringBuilder();
                var n = 0;
                // Only key parameters are bound here, starting at @p1.
                sb.AppendFormat("DELETE FROM {0}", TableName);
                AppendKeyWhere(sb, cmd, item, ref n);
                cmd.CommandText = sb.ToString();
                cmd.ExecuteNonQuery();
                Automation?.AfterDeleteItem(this, item, null);
                return true;
            });
        }

        /// <summary>
        /// Runs one command per item, commits every Transaction rows, and logs or throws row
        /// errors as FailOnError says.
        /// </summary>
        protected void Process(List<DataCompareItem> items, IDataSynchronizationStatus status, Func<DataCompareItemInvariant, SqlCommand, bool> execute)
        {
            // A null or empty list returns before any transaction is opened.
            if (items == null || items.Count == 0) return;

            var done = 0;
            // One transaction spans up to Transaction rows; it is replaced after each commit
            // below.
            CurrentTransaction = Transaction > 0 ? Connection.BeginTransaction() : null;

            try
            {
                foreach (var item in items.Select(p => new DataCompareItemInvariant(p)))
                {
                    // Stopping returns at once, and the outer finally still commits the rows
                    // already run.
                    if (!status.ContinueProcessing) return;

                    try
                    {
                        using (var cmd = new SqlCommand { Connection = Connection, Transaction = CurrentTransaction, CommandType = CommandType.Text, CommandTimeout = CommandTimeout })
                        {
                            // Sync status is cleared only when the lambda reports the row was
                            // written, not when it skipped it.
                            if (execute(item, cmd))
                            {
                                ClearSyncStatus(item.ToDataCompareItem());
                            }
                        }

                        // done counts earlier items, skipped and failed ones included; with
                        // Transaction = 100 the commit fires after the 100th, 200th and so on. A
                        // throwing item jumps to catch and misses this check.
                        if (CurrentTransaction != null && ((done + 1) % Transaction) == 0)
                        {
                            CurrentTransaction.Commit();
                            CurrentTransaction.Dispose();
                            CurrentTransaction = Connection.BeginTransaction();
                        }
                    }
                    catch (Exception e)
                    {
                        // With FailOnError off the error is logged with the item key and the loop
                        // moves on; with it on the exception is rethrown, and the outer finally
                        // commits the open transaction before it leaves.
                        if (!status.FailOnError)
                            status.LogMessage(string.Format("[{0}] {1}", item.Key, e.Message));

                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        // Incremented in finally so progress counts every item, whether written,
                        // skipped or failed.
                        status.Progress(items.Count, ++done);
                    }
                }
            }
            finally
            {
                // Commits the remainder: 250 items with Transaction = 100 commit twice in the loop
                // and the last 50 here.
                CurrentTransaction?.Commit();
                CurrentTransaction?.Dispose();
                CurrentTransaction = null;
            }
        }

        /// <summary>
        /// The row is found by the before-values of its key columns.
        /// </summary>
        protected void AppendKeyWhere(StringBuilder sb, SqlCommand cmd, DataCompareItemInvariant item, ref int n)
        {
            sb.Append(" WHERE ");
            var first = true;

            // Only IsKey columns of the source row are matched, joined with AND and named through
            // the mapping.
            foreach (var key in item.SourceRow.Where(p => p.IsKey))
            {
                if (!first) sb.Append(" AND ");
                n++;
                sb.AppendFormat("[{0}] = @p{1}", Mapping.MapColumnToDestination(key), n);
                cmd.Parameters.AddWithValue("@p" + n, key.BeforeColumnValue ?? DBNull.Value);
                first = false;
            }
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // Any reader that is not a SqlDataSourceReader leaves the target untouched.
            var r = reader as SqlDataSourceReader;

            if (r == null)
            {
                return;
            }

            // The factory defers creating the connection until the protected Execute opens it.
            Execute(r.BlobColumn, r.Transaction, r.CommandTimeout, r.SqlBulkCopyBatchSize, () => new SqlConnection(r.ConnectionString.GetConnectionString()), addItems, updateItems, deleteItems, status);
        }

        /// <summary>
        /// Takes the reader's writer settings, opens the connection and applies the added, changed and deleted rows.
        /// </summary>
        protected void Execute(string blobColumn, int transaction, int commandTimeout, int sqlBulkCopyBatchSize, Func<SqlConnection> newConnection, List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSynchronizationStatus status)
        {
            BlobColumn = blobColumn;
            Transaction = transaction;
            CommandTimeout = commandTimeout;
            SqlBulkCopyBatchSize = sqlBulkCopyBatchSize;

            Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

            // The Connection property is assigned here and disposed when the block ends.
            using (Connection = newConnection())
            {
                Connection.Open();

                // Adds run before updates and deletes; each list is skipped when null or when
                // processing has been stopped.
                if (addItems != null && status.ContinueProcessing)
                    AddItems(addItems, status);

                if (updateItems != null && status.ContinueProcessing)
                    UpdateItems(updateItems, status);

                if (deleteItems != null && status.ContinueProcessing)
                    DeleteItems(deleteItems, status);
            }
        }
    }

    /// <summary>
    /// The SQL Server writer with added rows loaded through SqlBulkCopy in batches of the reader's
    /// SqlBulkCopyBatchSize; updates and deletes go row by row.
    /// </summary>
    public class SqlDataSourceBulkWriter : SqlDataSourceWriter
    {
        public SqlDataSourceBulkWriter(string tableName) : base(tableName)
        {
        }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0) return;

            var rows = new List<DataCompareItem>();
            var values = new List<Dictionary<string, object>>();

            // Each item gets the BeforeAddItem hook and its Sync is read afterwards; rows keeps
            // the original items of those kept, for clearing their status after the copy.
            foreach (var item in items)
            {
                var xItem = new DataCompareItemInvariant(item);
                Automation?.BeforeAddItem(this, xItem, null);
                if (!xItem.Sync) continue;

                values.Add(AddItemToDictionary(Mapping, xItem));
                rows.Add(item);
            }

            using (var table = new DataTable())
            {
                // Table columns are the union of all rows' keys, compared case-insensitively; a
                // column absent from a row stays DBNull there.
                foreach (var name in values.SelectMany(v => v.Keys).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    // The type comes from the first schema map entry whose destination name
                    // matches, else object.
                    var column = SchemaMap.Map.FirstOrDefault(m => string.Equals(Mapping.MapColumnToDestination(m), name, StringComparison.OrdinalIgnoreCase));
                    table.Columns.Add(name, column?.DataType ?? typeof(object));
                }

                foreach (var value in values)
                {
                    var row = table.NewRow();
                    foreach (var v in value)
                    {
                        row[v.Key] = v.Value ?? DBNull.Value;
                    }
                    table.Rows.Add(row);
                }

                // No transaction is passed, so the copy runs outside Transaction batching; the
                // timeout matches the row commands.
                using (var bulk = new SqlBulkCopy(Connection) { DestinationTableName = TableName, BatchSize = SqlBulkCopyBatchSize, BulkCopyTimeout = CommandTimeout })
                {
                    foreach (DataColumn column in table.Columns)
                    {
                        // Mapping by name lets the table's column order differ from the
                        // destination table.
                        bulk.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                    }

                    bulk.WriteToServer(table);
                }

                // Reached only if WriteToServer returns; an exception from it is not logged here
                // and leaves every row's status uncleared, and progress is reported once as
                // complete.
                ClearSyncStatus(rows);
                status.Progress(items.Count, items.Count);
            }
        }
    }
}
