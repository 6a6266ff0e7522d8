/*
 * Writes the inserts, updates and deletes found by a data comparison to an ADO.NET database,
 * grouping rows into multi-statement commands. Execute takes the provider factory, quoting,
 * parameter format, timeout, and batch and transaction sizes from an AdoDataSourceReader. It then
 * opens one connection and runs AddItems, UpdateItems and DeleteItems in that order. Each of those
 * splits its list into chunks of CommandBatchSize, builds one semicolon-separated SQL text per
 * chunk with parameters named p1, p2 and onward, and executes it once. When TransactionSize is
 * above zero, the shared Transaction property is committed and reopened at row-count multiples,
 * and a chunk's sync status is cleared only after its rows are committed. A failing chunk rolls
 * back the open transaction and goes to HandleError, which logs or rethrows depending on the
 * status object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Ado
{
    /// <summary>
    /// Batch Write for ADO.Net Providers
    /// </summary>
    public class AdoDataSourceWriterBatch : DataWriterProviderBase, IDataSourceWriter
    {
        /// <summary>
        /// Table which the Writer will write to
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Connection Reference to Database
        /// </summary>
        public DbConnection Connection { get; set; }

        /// <summary>
        /// Database Parameter Marker i.e. ?
        /// </summary>
        private string ParameterMarker { get; set; } = "?";
        /// <summary>
        /// Identifier quotes wrapped around every column name in the generated SQL; the table name
        /// is written without them. Execute replaces these defaults with the reader's values.
        /// </summary>
        private string StartQuoteChar { get; set; } = "\"";
        private string EndQuoteChar { get; set; } = "\"";
        /// <summary>
        /// Seconds allowed for each command; Execute overwrites the 90 default with the reader's
        /// setting.
        /// </summary>
        private int CommandTimeout { get; set; } = 90;

        /// <summary>
        /// Transaction Reference for any open Database transactions
        /// </summary>
        public DbTransaction Transaction { get; set; }

        /// <summary>
        /// Assigned only in Execute, so AddItems, UpdateItems and DeleteItems depend on Execute
        /// having set it, along with Mapping and both sizes, before they build commands.
        /// </summary>
        private AdoDbProviderFactory ProviderFactory { get; set; }

        /// <summary>
        /// Translates source columns to destination column names for every SQL builder; created in
        /// Execute from SchemaMap and DataCompare.
        /// </summary>
        private DataSchemaMapping Mapping;

        /// <summary>
        /// Rows per chunk, and so per executed command; copied from the reader in Execute.
        /// </summary>
        private int CommandBatchSize;
        /// <summary>
        /// Rows per transaction; zero or less runs every chunk without a transaction. A commit
        /// happens only when the running row count after a chunk is an exact multiple. With a batch
        /// size of 100, a transaction size of 250 and every row synced, commits fall after 500 and
        /// 1000 rows, not after 250.
        /// </summary>
        private int TransactionSize;

        /// <summary>
        /// ADO.Net Batch Writer
        /// </summary>
        /// <param name="tableName"></param>
        public AdoDataSourceWriterBatch(string tableName)
        {
            // Only the table name is set here; all connection and SQL settings arrive when Execute
            // runs.
            TableName = tableName;
        }

        /// <summary>
        /// Add Items to the Datasource
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // For a null list, items?.Count is null and the comparison is false, so the method
            // returns, as it does for an empty list.
            if (!(items?.Count > 0))
                return;

            // Counts synced rows written so far; it drives both the commit check and the progress
            // report.
            var recordID = 0;
            // Count and sync status clears of rows that are written but not yet committed.
            var committedRecordID = 0;
            // Holds one ClearSyncStatus call per chunk written inside the current transaction; the
            // calls run after a commit and are dropped on a rollback.
            var pendingClears = new List<Action>();

            // Begin Transaction
            Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;

            // Columns
            var columns = SchemaMap.GetIncludedColumns();

            // The outer finally commits whatever transaction is still open, so rows already
            // written are kept when the loop ends normally or through the stop check's early
            // return.
            try
            {
                foreach (var compareItemBatch in items.ChunkList(CommandBatchSize))
                {
                    // Checked once per chunk; returning here still passes through the outer
                    // finally, which commits earlier chunks and runs their pending clears.
                    if (!status.ContinueProcessing)
                        return;

                    // Parameter numbering restarts with each chunk because every chunk gets its
                    // own command.
                    var index = 0;

                    var sq = new StringBuilder();

                    // The hooks and HandleError see these DataCompareItemInvariant wrappers, while
                    // ClearSyncStatus is given the original items of the chunk.
                    var includedItems = compareItemBatch.Select(p => new DataCompareItemInvariant(p)).ToList();

                    try
                    {
                        // The command binds to whatever transaction is open now: a fresh one begun
                        // after the previous commit, or null after an earlier failure.
                        using (var cmd = ProviderFactory.CreateCommand(null, Connection, Transaction))
                        {
                            cmd.CommandTimeout = CommandTimeout;

                            foreach (var item in includedItems)
                            {
                                // The hook runs for every item, before the Sync flag is checked.
                                Automation?.BeforeAddItem(this, item, null);

                                if (!item.Sync)
                                    continue;

                                // GetInsertSqlCommandText numbers its placeholders from index + 1
                                // without changing index, and the loop below advances index by the
                                // same column count, so names match. With two columns, the first
                                // row uses p1 and p2, the second p3 and p4.
                                sq.AppendFormat("{0};", GetInsertSqlCommandText(columns, index));

                                foreach (var column in columns)
                                {
                                    index++;
                                    // Parameters are added in the same order as their
                                    // placeholders, which matters for markers such as ? that carry
                                    // no name. Insert values come from the source row's
                                    // BeforeColumnValue, converted by GetValue.
                                    cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(index), dbType: AdoDbTypeConverter.ToDbType(column.DataType), value: GetValue(column.DataType, item.SourceRow[column.ColumnName].BeforeColumnValue)));
                                }

                                recordID++;
                            }

                            // If every item in the chunk was skipped, the command text is empty
                            // and nothing is executed.
                            cmd.CommandText = sq.ToString();
                            if (sq.Length > 0)
                                cmd.ExecuteNonQuery();

                            // Inside a transaction, clearing waits for a commit; the lambda
                            // captures this chunk's original items.
                            if (Transaction != null)
                                pendingClears.Add(() => ClearSyncStatus(compareItemBatch));

                            // Evaluated after every chunk. A chunk that wrote no rows while
                            // recordID sits on a multiple, including zero, also commits and starts
                            // a new transaction.
                            if (TransactionSize > 0 && recordID % TransactionSize == 0)
                            {
                                // Commit the Batch
                                Transaction?.Commit();
                                // A later failing chunk resets recordID to this value.
                                committedRecordID = recordID;
                                pendingClears.ForEach(p => p());
                                pendingClears.Clear();
                                Transaction?.Dispose();

                                // Begin a new transaction
                                Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;
                            }

                            // Process Events after batch is written
                            foreach (var item in includedItems)
                            {
                                // After hooks fire only for synced items, and only once the
                                // chunk's command has executed without throwing.
                                if (item.Sync)
                                    Automation?.AfterAddItem(this, item, null);
                            }

                            // Clearing runs only after the command succeeded, so failed batches
                            // keep their sync status; inside a transaction it waits for the commit.
                            if (Transaction == null)
                                ClearSyncStatus(compareItemBatch);
                        }
                    }
                    catch (Exception e)
                    {
                        // Uncommitted rows are rolled back, so they keep their sync status and
                        // leave the count.
                        if (Transaction != null)
                            recordID = committedRecordID;
                        pendingClears.Clear();

                        try
                        {
                            // A DbException from Rollback is swallowed so that HandleError reports
                            // the original exception rather than the rollback failure.
                            Transaction?.Rollback();
                        }
                        catch (DbException) { /* ignore illegal state exception */ }
                        finally
                        {
                            Transaction?.Dispose();
                            // Transaction stays null afterwards. Later chunks run without one and
                            // clear their status at once, until the next commit point begins a new
                            // transaction.
                            Transaction = null;
                        }
                        // With FailOnError set, this rethrows and leaves through both finally
                        // blocks; otherwise the loop continues with the next chunk.
                        HandleError(status, e, includedItems);
                    }
                    finally
                    {
                        // Reported after every chunk, failed or not, as total items against rows
                        // written; the second figure can fall back after a rollback.
                        status.Progress(items.Count, recordID);
                    }
                }
            }
            finally
            {
                // Ensure final transaction is committed
                Transaction?.Commit();
                // Runs the clears queued since the last commit; if the final Commit throws, they
                // are skipped.
                pendingClears.ForEach(p => p());
                Transaction?.Dispose();
            }
        }

        /// <summary>
        /// Update Items on the Datasource
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (!(items?.Count > 0))
                return;

            var recordID = 0;
            var committedRecordID = 0;
            var pendingClears = new List<Action>();

            // Begin Transaction
            Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;

            try
            {
                foreach (var compareItemBatch in items.ChunkList(CommandBatchSize))
                {
                    if (!status.ContinueProcessing)
                        return;

                    var index = 0;
                    var sq = new StringBuilder();

                    var includedItems = compareItemBatch.Select(p => new DataCompareItemInvariant(p)).ToList();

                    try
                    {
                        using (var cmd = ProviderFactory.CreateCommand(null, Connection, Transaction))
                        {
                            cmd.CommandTimeout = CommandTimeout;

                            foreach (var item in includedItems)
                            {
                                Automation?.BeforeUpdateItem(this, item, null);

                                if (!item.Sync)
                                    continue;

                                // SET values come from these mapped columns' AfterColumnValue,
                                // while the WHERE clause below uses the source row's key columns
                                // and their BeforeColumnValue.
                                var columns = ToUpdateColumnItemDictionary(item, Mapping);

                                var updateSql = new StringBuilder();
                                // The flag is true once a column has been
                                // written and decides whether a separator comes first.
                                var columnWritten = false;

                                updateSql.AppendFormat("UPDATE {0} SET ", TableName);

                                foreach (var key in columns.Keys)
                                {
                                    var dataColumn = columns[key];
                                    // Key columns are left out of the SET list and appear only in
                                    // the WHERE clause.
                                    if (dataColumn.IsKey) 
                                        continue;

                                    // One counter serves SET and WHERE placeholders across all
                                    // rows of the chunk. A row with two SET columns and one key
                                    // uses p1, p2 and p3, and the next row starts at p4.
                                    index++;

                                    if (columnWritten)
                                        updateSql.Append(", ");

                                    // ParameterMarker is a format string. One containing {0}
                                    // embeds the name, so @{0} gives @p3, while ? ignores the
                                    // argument and stays positional.
                                    updateSql.AppendFormat("{0}{1}{2} = {3}", StartQuoteChar, key, EndQuoteChar, string.Format(ParameterMarker, SqlParameterName(index)));

                                    cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(index),
                                        dbType: AdoDbTypeConverter.ToDbType(dataColumn.ColumnDataType), value: 
                                        GetValue(dataColumn.ColumnDataType, dataColumn.AfterColumnValue)));

                                    columnWritten = true;
                                }

                                updateSql.Append(" WHERE ");

                                var keyWritten = false;

                                // Keys come from SourceRow rather than from the mapped dictionary,
                                // and each key name is mapped to its destination column here.
                                foreach (var column in item.SourceRow.Where(p => p.IsKey))
                                {
                                    index++;

                                    if (keyWritten)
                                        updateSql.Append(" AND ");

                                    updateSql.AppendFormat("{0}{1}{2} = {3}", StartQuoteChar, Mapping.MapColumnToDestination(column), EndQuoteChar, string.Format(ParameterMarker, SqlParameterName(index)));

                                    cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(index),
                                        dbType: AdoDbTypeConverter.ToDbType(column.ColumnDataType), value: GetValue(column.ColumnDataType, column.BeforeColumnValue)));

                                    keyWritten = true;
                                }

                                recordID++;

                                sq.AppendFormat("{0};", updateSql);
                            }

                            cmd.Connection = Connection;
                            cmd.Transaction = Transaction;
                            cmd.CommandText = sq.ToString();
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = CommandTimeout;

                            if (sq.Length > 0)
                                cmd.ExecuteNonQuery();

                            if (Transaction != null)
                                pendingClears.Add(() => ClearSyncStatus(compareItemBatch));

                            // Same commit rule as in AddItems: only an exact multiple of
                            // TransactionSize in the running row count commits.
                            if (TransactionSize > 0 && recordID % TransactionSize == 0)
                            {
                                // Commit the Batch
                                Transaction?.Commit();
                                committedRecordID = recordID;
                                pendingClears.ForEach(p => p());
                                pendingClears.Clear();
                                Transaction?.Dispose();

                                // Begin a new transaction
                                Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;
                            }

                            // Process Events after batch is written
                            foreach (var item in includedItems)
                            {
                                if (item.Sync)
                                    Automation?.AfterUpdateItem(this, item, null);
                            }

                            // Runs only after a successful execute; inside a transaction it waits
                            // for the commit.
                            if (Transaction == null)
                                ClearSyncStatus(compareItemBatch);
                        }
                    }
                    catch (Exception e)
                    {
                        if (Transaction != null)
                            recordID = committedRecordID;
                        pendingClears.Clear();

                        try
                        {
                            Transaction?.Rollback();
                        }
                        catch (DbException) { /* ignore illegal state exception */ }
                        finally
                        {
                            Transaction?.Dispose();
                            Transaction = null;
                        }

                        // HandleError logs the keys of every item in the chunk, not only the row
                        // that failed.
                        HandleError(status, e, includedItems);
                    }
                    finally
                    {
                        status.Progress(items.Count, recordID);
                    }
                }
            }
            finally
            {
                // Ensure final transaction is committed
                Transaction?.Commit();
                pendingClears.ForEach(p => p());
                Transaction?.Dispose();
            }
        }

        /// <summary>
        /// Delete Items from the Datasource
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (!(items?.Count > 0))
                return;

            // Deletes keep the same transaction, pending-clear and rollback bookkeeping as
            // AddItems and UpdateItems.
            var recordID = 0;
            var committedRecordID = 0;
            var pendingClears = new List<Action>();

            // Columns
            var columns = SchemaMap.GetUniqueColumns();

            // Begin Transaction
            Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;

            try
            {
                foreach (var compareItemBatch in items.ChunkList(CommandBatchSize))
                {
                    if (!status.ContinueProcessing)
                        return;

                    var index = 0;

                    var sq = new StringBuilder();

                    var includedItems = compareItemBatch.Select(p => new DataCompareItemInvariant(p)).ToList();

                    try
                    {
                        using (var cmd = ProviderFactory.CreateCommand(null, Connection, Transaction))
                        {
                            cmd.CommandTimeout = CommandTimeout;

                            foreach (var item in includedItems)
                            {
                                // Unlike adds and updates, a stop request is also checked per
                                // item. Breaking here still executes the statements built so far
                                // for this chunk; the outer check then returns.
                                if (!status.ContinueProcessing)
                                    break;

                                Automation?.BeforeDeleteItem(this, item, null);

                                if (!item.Sync)
                                    continue;

                                // Each row becomes a DELETE matched on the schema's unique
                                // columns, bound to the source row's BeforeColumnValue for each.
                                sq.AppendFormat("{0};", GetDeleteSqlCommandText(columns, index));

                                foreach (var column in columns)
                                {
                                    index++;
                                    cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(index), dbType: AdoDbTypeConverter.ToDbType(column.DataType), value: GetValue(column.DataType, item.SourceRow[column.ColumnName].BeforeColumnValue)));
                                }

                                recordID++;
                            }

                            cmd.CommandText = sq.ToString();
                            if (sq.Length > 0)
                                cmd.ExecuteNonQuery();

                            if (Transaction != null)
                                pendingClears.Add(() => ClearSyncStatus(compareItemBatch));

                            // Same commit rule as the other two operations.
                            if (TransactionSize > 0 && recordID % TransactionSize == 0)
                            {
                                // Commit the Batch
                                Transaction?.Commit();
                                committedRecordID = recordID;
                                pendingClears.ForEach(p => p());
                                pendingClears.Clear();
                                Transaction?.Dispose();

                                // Begin a new transaction
                                Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;
                            }

                            // Process Events after batch is written
                            foreach (var item in includedItems)
                            {
                                if (item.Sync)
                                    Automation?.AfterDeleteItem(this, item, null);
                            }

                            // Runs only after a successful execute; inside a transaction it waits
                            // for the commit.
                            if (Transaction == null)
                                ClearSyncStatus(compareItemBatch);
                        }
                    }
                    catch (Exception e)
                    {
                        if (Transaction != null)
                            recordID = committedRecordID;
                        pendingClears.Clear();

                        try
                        {
                            Transaction?.Rollback();
                        }
                        catch (DbException) { /* ignore illegal state exception */ }
                        finally
                        {
                            Transaction?.Dispose();
                            Transaction = null;
                        }

                        HandleError(status, e, includedItems);
                    }
                    finally
                    {
                        // Progress counts deleted rows against the full delete list.
                        status.Progress(items.Count, recordID);
                    }
                }
            }
            finally
            {
                // Ensure final transaction is committed
                Transaction?.Commit();
                pendingClears.ForEach(p => p());
                Transaction?.Dispose();
            }
        }

        /// <summary>
        /// Builds an Insert SQL Command String using the Column List provided
        /// </summary>
        private string GetInsertSqlCommandText(IList<DataSchemaItem> columns, int i)
        {
            // Works on a copy of the caller's counter, so the caller must advance its own index by
            // columns.Count to keep names in step.
            var index = i;
            var separatorNeeded = false;

            // Insert SQL
            var sq = new StringBuilder();

            // For destination names A and B, index 4 and marker @{0}, this produces INSERT INTO T
            // ("A", "B") VALUES (@p5, @p6) with the default quotes.
            sq.AppendFormat("INSERT INTO {0} (", TableName);

            foreach (var column in columns)
            {
                if (separatorNeeded)
                    sq.Append(", ");

                sq.AppendFormat("{0}{1}{2}", StartQuoteChar, Mapping.MapColumnToDestination(column), EndQuoteChar);

                separatorNeeded = true;
            }

            sq.Append(") VALUES (");

            // Reset so the VALUES list starts without a leading comma.
            separatorNeeded = false;

            foreach (var column in columns)
            {
                index++;

                if (separatorNeeded)
                    sq.Append(", ");

                sq.AppendFormat(ParameterMarker, SqlParameterName(index));

                separatorNeeded = true;
            }

            sq.Append(")");

            return sq.ToString();
        }

        /// <summary>
        /// Builds a Delete SQL Command String using the Column List provided
        /// </summary>
        private string GetDeleteSqlCommandText(IList<DataSchemaItem> columns, int i)
        {
            // The counter is local here too; DeleteItems advances its own index once per column
            // after calling this.
            var index = i;
            var separatorNeeded = false;

            // Delete SQL
            var sq = new StringBuilder();

            // Each column adds an equality test joined by AND, so a row matches only when every
            // listed column agrees; with no columns the text ends at WHERE.
            sq.AppendFormat("DELETE FROM {0} WHERE ", TableName);

            foreach (var column in columns)
            {
                index++;

                if (separatorNeeded)
                    sq.Append(" AND ");

                sq.AppendFormat("{0}{1}{2} = {3}", StartQuoteChar, Mapping.MapColumnToDestination(column), EndQuoteChar, string.Format(ParameterMarker, SqlParameterName(index)));

                separatorNeeded = true;
            }

            return sq.ToString();
        }

        /// <summary>
        /// Execute method, pass in lists of Add, Update and Delete items.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, 
            List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // A reader of any other type ends the call without writing anything or reporting an
            // error.
            if (!(reader is AdoDataSourceReader adoReader))
                return;

            // Set Up AdoDbProviderFactory
            ProviderFactory = adoReader.GetProviderFactory(adoReader.ProviderName);

            // Get Database specific Start and End Quote Chars
            StartQuoteChar = adoReader.StartQuoteChar;
            EndQuoteChar = adoReader.EndQuoteChar;

            // Get Database specific Command Timeout
            CommandTimeout = adoReader.CommandTimeout;

            // Get Database specific Parameter Format i.e. ?
            ParameterMarker = adoReader.ParameterMarker;

            // Command Batch Size and Transaction Size
            CommandBatchSize = adoReader.CommandBatchSize;
            // The reader's Transaction setting is a row count, used here as TransactionSize.
            TransactionSize = adoReader.Transaction;

            // Built before any writes, because every SQL builder maps column names through it.
            Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

            // Connect to DB
            using (Connection = ProviderFactory.GetConnection(adoReader.ConnectionString.GetConnectionString()))
            {
                // Opened only if the provider returns a connection that is not already open. The
                // using block disposes it after all three operations, including when one throws.
                if (Connection.State != ConnectionState.Open)
                    Connection.Open();

                // Adds run before updates, and updates before deletes. Each step is skipped once
                // the status asks to stop, and each manages its own transactions.
                if (addItems != null && status.ContinueProcessing)
                    AddItems(addItems, status);

                if (updateItems != null && status.ContinueProcessing)
                    UpdateItems(updateItems, status);

                if (deleteItems != null && status.ContinueProcessing)
                    DeleteItems(deleteItems, status);
            }
        }

        /// <summary>
        /// With FailOnError off, writes one log line of the comma-joined keys of every item in the
        /// chunk followed by the message, such as [1,2,3] message. With it on, rethrows the same
        /// exception for the caller.
        /// </summary>
        private static void HandleError(IDataSynchronizationStatus status, Exception e, IEnumerable<DataCompareItemInvariant> items)
        {
            if (!status.FailOnError)
            {
                var key = string.Join(",", items.Select(p => p.Key));

                status.LogMessage($"[{key}] {e.Message}");
            }

            if (status.FailOnError)
                throw e;
        }

        /// <summary>
        /// Yields p1, p2 and onward; the same name feeds both the SQL placeholder and the
        /// DbParameter.
        /// </summary>
        private static string SqlParameterName(int index)
        {
            return $"p{index}";
        }

        private static object GetValue(Type type, object value)
        {
            // Null becomes DBNull.Value, so every null column binds as a database null whatever
            // its type.
            if (value == null)
                return DBNull.Value;

            // Drops everything below a second while keeping Kind: 10:15:30.750 becomes 10:15:30.
            if (type == typeof(DateTime))
            {
                var dateTime = value.ConvertTo<DateTime>();
                return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Kind);
            }

            // The offset is discarded. The clock time of the offset value is kept with Kind
            // Unspecified and truncated to whole seconds like a DateTime.
            if (type == typeof(DateTimeOffset))
            {
                var dateTime = value.ConvertTo<DateTimeOffset>().DateTime;
                return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Kind);
            }

            // Date values are sent as text in the "o" format rather than as date values.
            if (type == typeof(Date))
                return value.ConvertTo<Date>().ToString("o");

            if (type.IsJsonOrXmlType())
                return value.ConvertTo<string>();

            // These arrays are sent as their string conversion, not as array parameters.
            if (type == typeof(int[]) || type == typeof(long[]) || type == typeof(string[]))
                return value.ConvertTo<string>();

            return value;
        }

        /// <summary>
        /// Keys are destination column names compared case-insensitively, so two source columns
        /// mapping to the same name keep only the later one. Columns without a destination mapping
        /// are left out.
        /// </summary>
        private static Dictionary<string, DataCompareColumnItem> ToUpdateColumnItemDictionary(DataCompareItemInvariant item, DataSchemaMapping mapping)
        {
            var result = new Dictionary<string, DataCompareColumnItem>(StringComparer.OrdinalIgnoreCase);

            foreach (var column in item.Row)
            {
                if (mapping.ColumnMapsToDestination(column))
                {
                    var columnName = mapping.MapColumnToDestination(column);
                    result[columnName] = column;
                }
            }

            return result;
        }

    }
}
