/*
 * Writes synchronization changes to a database table through ADO.NET. Execute copies provider
 * settings from an AdoDataSourceReader, opens one connection and runs inserts, then updates, then
 * deletes over it. Each write method wraps items in DataCompareItemInvariant, runs one
 * parameterised command per item with Sync set, and groups rows into transactions of
 * TransactionSize rows when that is above zero. Executed items wait in a pending list until their
 * batch commits, and only then is their sync status cleared. A failure rolls back the open batch,
 * logs the pending keys and hands the error to HandleError, with Automation hooks called before,
 * after and on error for each item.
 */
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Belverel.DataSync.Providers.Ado
{
    /// <summary>
    /// The write methods depend on Execute having set ProviderFactory, Mapping, Connection and
    /// TransactionSize first, so they are meant to run from inside Execute.
    /// </summary>
    public class AdoDataSourceWriter : DataWriterProviderBase, IDataSourceWriter
    {
        /// <summary>
        /// Taken from the reader in Execute; it creates the connection, commands and parameters.
        /// </summary>
        private AdoDbProviderFactory ProviderFactory { get; set; }

        private string ParameterMarker { get; set; } = "?";

        /// <summary>
        /// Wrapped around each column name in generated SQL; replaced by the reader's value in
        /// Execute.
        /// </summary>
        private string StartQuoteChar { get; set; } = "\"";

        private string EndQuoteChar { get; set; } = "\"";

        /// <summary>
        /// Applied to every command; DbCommand.CommandTimeout counts seconds.
        /// </summary>
        private int CommandTimeout { get; set; } = 90;

        public string TableName { get; set; }

        public DbConnection Connection { get; set; }

        /// <summary>
        /// Shared by all three write methods; each begins its own and sets it to null after a
        /// failure.
        /// </summary>
        public DbTransaction Transaction { get; set; }

        /// <summary>
        /// Built in Execute from SchemaMap and DataCompare; turns source columns into destination
        /// column names.
        /// </summary>
        private DataSchemaMapping Mapping;

        /// <summary>
        /// Rows per commit. Zero means no explicit transaction, so each command stands alone and
        /// its sync status is cleared right after it runs.
        /// </summary>
        private int TransactionSize;

        public AdoDataSourceWriter(string tableName)
        {
            TableName = tableName;
        }

        /// <summary>
        /// Inserts each item with Sync set, using one INSERT text built once for the whole list,
        /// since the included columns are the same for every row.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items?.Count > 0)
            {
                var processedCount = 0;
                var sqlCommand = GetInsertSqlCommandText();
                var pending = new List<DataCompareItemInvariant>();

                // With TransactionSize at zero, Transaction stays null and commands run outside
                // any transaction.
                Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;

                try
                {
                    // Items are wrapped one at a time as the loop reaches them, and the wrapper is
                    // what the hooks, pending list and errors receive.
                    foreach (var item in items.Select(p => new DataCompareItemInvariant(p)))
                    {
                        // Returning here still runs the outer finally, which commits the open
                        // batch and clears pending sync status. The current item gets no progress
                        // report.
                        if (!status.ContinueProcessing)
                            return;

                        try
                        {
                            Automation?.BeforeAddItem(this, item, null);

                            // Items with Sync false run no command but still count toward progress
                            // and the batch boundary.
                            if (item.Sync)
                            {
                                var parameterIndex = 0;

                                using (var cmd = ProviderFactory.CreateCommand(sqlCommand, Connection, Transaction))
                                {
                                    cmd.CommandTimeout = CommandTimeout;

                                    // Parameters must be added in the same order
                                    // GetInsertSqlCommandText listed the columns, since p1, p2 and
                                    // so on are matched to the VALUES list by position. Values
                                    // come from the source row's before values.
                                    foreach (var dct in SchemaMap.GetIncludedColumns())
                                    {
                                        parameterIndex += 1;
                                        cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(parameterIndex), AdoDbTypeConverter.ToDbType(dct.DataType), GetValue(dct.DataType, item.SourceRow[dct.ColumnName].BeforeColumnValue)));
                                    }

                                    cmd.ExecuteNonQuery();

                                    // The item waits here until its transaction commits, so a
                                    // rollback leaves its sync status untouched.
                                    pending.Add(item);

                                    // The batch commits after every TransactionSize-th item
                                    // counted by processedCount, which also counts items skipped for Sync being
                                    // false or failing. With a size of 100, the commit fires after
                                    // the 100th item in the list, even if fewer rows were written.
                                    if (TransactionSize > 0 && ((processedCount + 1) % TransactionSize) == 0)
                                    {
                                        // The test uses processedCount + 1 because the count only
                                        // rises in the finally below. With a size of 3, the third
                                        // item has processedCount 2, and (2 + 1) % 3 is 0, so the
                                        // batch commits here.
                                        Transaction?.Commit();
                                        ClearPendingSyncStatus(pending);
                                        Transaction?.Dispose();
                                        Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;
                                    }

                                    Automation?.AfterAddItem(this, item, null);

                                    // Without a transaction the command is already committed, so
                                    // the pending item is cleared straight away.
                                    if (Transaction == null)
                                        ClearPendingSyncStatus(pending);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rollback and dispose when a command fails.
                            try
                            {
                                // A failure rolls back every uncommitted row in the current batch,
                                // including rows already reported through AfterAddItem; their sync
                                // status is only cleared once committed. Transaction is then left
                                // null, so later items in this call run without a transaction and
                                // are committed one by one.
                                Transaction?.Rollback();
                            }
                            catch (DbException)
                            {
                            }
                            finally
                            {
                                Transaction?.Dispose();
                                Transaction = null;
                            }

                            // Pending holds only items of the current uncommitted batch, so these
                            // are the rows the rollback undid.
                            foreach (var p in pending)
                                status.LogMessage(string.Format("[{0}] {1}", p.Key, "Rolled back with the failed batch"));

                            pending.Clear();

                            Automation?.ErrorItem(this, item, null, ex);

                            // Runs after the rollback and logging, so when HandleError rethrows,
                            // the batch is already cleaned up. The outer finally then finds
                            // Transaction null and commits nothing.
                            HandleError(status, ex, item);
                        }
                        finally
                        {
                            // Runs for every item that entered the try, whether written, skipped
                            // or failed, so progress reaches items.Count on a full pass.
                            status.Progress(items.Count, ++processedCount);
                        }
                    }
                }
                finally
                {
                    // Commits the last, partly filled batch and clears its items. Return, normal
                    // end and a rethrown error all pass through here.
                    Transaction?.Commit();
                    ClearPendingSyncStatus(pending);
                    Transaction?.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a new UPDATE text for every item, because the SET list comes from that item's own
        /// columns. Batching, rollback and progress work as in AddItems.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items?.Count > 0)
            {
                var processedCount = 0;
                var pending = new List<DataCompareItemInvariant>();

                Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;

                try
                {
                    foreach (var item in items.Select(p => new DataCompareItemInvariant(p)))
                    {
                        if (!status.ContinueProcessing)
                            return;

                        try
                        {
                            Automation?.BeforeUpdateItem(this, item, null);

                            if (item.Sync)
                            {
                                using (var cmd = ProviderFactory.CreateCommand())
                                {
                                    // Keys are destination column names, so the SET clause can use
                                    // them as they stand.
                                    var dict = ToUpdateColumnItemDictionary(item, Mapping);
                                    var sb = new StringBuilder();
                                    var parameterIndex = 0;
                                    var separatorNeeded = false;

                                    // TableName goes in as given, while column names below are
                                    // wrapped in the quote characters.
                                    sb.AppendFormat("UPDATE {0} SET ", TableName);

                                    foreach (var key in dict.Keys)
                                    {
                                        var fItem = dict[key];

                                        // Key columns stay out of SET and appear only in the WHERE
                                        // clause.
                                        if (fItem.IsKey)
                                            continue;

                                        parameterIndex += 1;

                                        if (separatorNeeded) sb.Append(", ");

                                        sb.AppendFormat("{0}{1}{2} = {3}", StartQuoteChar, key, EndQuoteChar, string.Format(ParameterMarker, SqlParameterName(parameterIndex)));

                                        // SET values are the after values of the item's row.
                                        cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(parameterIndex), AdoDbTypeConverter.ToDbType(fItem.ColumnDataType), GetValue(fItem.ColumnDataType, fItem.AfterColumnValue)));

                                        separatorNeeded = true;
                                    }

                                    var sourceRow = item.SourceRow;

                                    sb.Append(" WHERE ");

                                    var sc = false;

                                    // Key columns come from the source row and bind their before
                                    // values, so the row is found by the key it had before the
                                    // change.
                                    foreach (var sItem in sourceRow.Where(p => p.IsKey))
                                    {
                                        // parameterIndex carries on from the SET loop, so WHERE parameters keep
                                        // counting upward. With three SET columns, the first key
                                        // becomes p4.
                                        parameterIndex += 1;

                                        if (sc) sb.Append(" AND ");

                                        sb.AppendFormat("{0}{1}{2} = {3}", StartQuoteChar, Mapping.MapColumnToDestination(sItem), EndQuoteChar, string.Format(ParameterMarker, SqlParameterName(parameterIndex)));

                                        cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(parameterIndex), AdoDbTypeConverter.ToDbType(sItem.ColumnDataType), GetValue(sItem.ColumnDataType, sItem.BeforeColumnValue)));

                                        sc = true;
                                    }

                                    // This command is created empty, so connection, transaction,
                                    // text and timeout are all set here, after the parameters.
                                    cmd.Connection = Connection;
                                    cmd.Transaction = Transaction;
                                    cmd.CommandText = sb.ToString();
                                    cmd.CommandType = CommandType.Text;
                                    cmd.CommandTimeout = CommandTimeout;

                                    cmd.ExecuteNonQuery();

                                    pending.Add(item);

                                    if (TransactionSize > 0 && ((processedCount + 1) % TransactionSize) == 0)
                                    {
                                        Transaction?.Commit();
                                        ClearPendingSyncStatus(pending);
                                        Transaction?.Dispose();
                                        Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;
                                    }

                                    // Runs after a boundary commit, so the hook sees the item
                                    // already committed when it closed a batch.
                                    Automation?.AfterUpdateItem(this, item, null);

                                    if (Transaction == null)
                                        ClearPendingSyncStatus(pending);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rollback and dispose when a command fails.
                            try
                            {
                                Transaction?.Rollback();
                            }
                            catch (DbException)
                            {
                            }
                            finally
                            {
                                Transaction?.Dispose();
                                Transaction = null;
                            }

                            foreach (var p in pending)
                                status.LogMessage(string.Format("[{0}] {1}", p.Key, "Rolled back with the failed batch"));

                            pending.Clear();

                            Automation?.ErrorItem(this, item, null, ex);

                            HandleError(status, ex, item);
                        }
                        finally
                        {
                            status.Progress(items.Count, ++processedCount);
                        }
                    }
                }
                finally
                {
                    Transaction?.Commit();
                    ClearPendingSyncStatus(pending);
                    Transaction?.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes each item with Sync set, matching rows on the schema's unique columns. Batching,
        /// rollback and progress work as in AddItems.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items?.Count > 0)
            {
                var processedCount = 0;
                var sqlCommand = GetDeleteSqlCommandText();
                var pending = new List<DataCompareItemInvariant>();

                Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;

                try
                {
                    foreach (var item in items.Select(p => new DataCompareItemInvariant(p)))
                    {
                        if (!status.ContinueProcessing)
                            return;

                        try
                        {
                            Automation?.BeforeDeleteItem(this, item, null);

                            if (item.Sync)
                            {
                                using (var cmd = ProviderFactory.CreateCommand(sqlCommand, Connection, Transaction))
                                {
                                    cmd.CommandTimeout = CommandTimeout;
                                    var parameterIndex = 0;

                                    // Same column order as GetDeleteSqlCommandText, so p1, p2 and
                                    // so on line up with the WHERE terms. Values are the source
                                    // row's before values.
                                    foreach (var dct in SchemaMap.GetUniqueColumns())
                                    {
                                        parameterIndex += 1;
                                        cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(parameterIndex), AdoDbTypeConverter.ToDbType(dct.DataType), GetValue(dct.DataType, item.SourceRow[dct.ColumnName].BeforeColumnValue)));
                                    }

                                    cmd.ExecuteNonQuery();

                                    pending.Add(item);

                                    if (TransactionSize > 0 && ((processedCount + 1) % TransactionSize) == 0)
                                    {
                                        Transaction?.Commit();
                                        ClearPendingSyncStatus(pending);
                                        Transaction?.Dispose();
                                        Transaction = TransactionSize > 0 ? Connection.BeginTransaction() : null;
                                    }

                                    Automation?.AfterDeleteItem(this, item, null);

                                    if (Transaction == null)
                                        ClearPendingSyncStatus(pending);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rollback and dispose when a command fails.
                            try
                            {
                                Transaction?.Rollback();
                            }
                            catch (DbException)
                            {
                            }
                            finally
                            {
                                Transaction?.Dispose();
                                Transaction = null;
                            }

                            foreach (var p in pending)
                                status.LogMessage(string.Format("[{0}] {1}", p.Key, "Rolled back with the failed batch"));

                            pending.Clear();

                            Automation?.ErrorItem(this, item, null, ex);

                            HandleError(status, ex, item);
                        }
                        finally
                        {
                            status.Progress(items.Count, ++processedCount);
                        }
                    }
                }
                finally
                {
                    Transaction?.Commit();
                    ClearPendingSyncStatus(pending);
                    Transaction?.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds one INSERT with a column list and a VALUES list of matching length. With included
        /// columns A and B and marker "?", it gives INSERT INTO T ("A", "B") VALUES (?, ?).
        /// </summary>
        private string GetInsertSqlCommandText()
        {
            var sb = new StringBuilder();
            var mappedColumns = SchemaMap.GetIncludedColumns();

            sb.AppendFormat("INSERT INTO {0} (", TableName);

            var separatorNeeded = false;
            var parameterIndex = 0;

            // Column names are mapped to the destination; the VALUES loop walks the same sequence
            // so positions match.
            foreach (var dct in mappedColumns)
            {
                if (separatorNeeded)
                    sb.Append(", ");

                sb.AppendFormat("{0}{1}{2}", StartQuoteChar, Mapping.MapColumnToDestination(dct), EndQuoteChar);

                separatorNeeded = true;
            }

            sb.Append(") VALUES (");

            separatorNeeded = false;

            foreach (var dct in mappedColumns)
            {
                parameterIndex++;

                if (separatorNeeded)
                    sb.Append(", ");

                // The marker is used as the format string itself, so any {0} in it becomes the
                // parameter name.
                sb.AppendFormat(ParameterMarker, SqlParameterName(parameterIndex));

                separatorNeeded = true;
            }

            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Builds a DELETE whose WHERE clause ANDs one equality per unique column. Two unique
        /// columns X and Y with marker "?" give DELETE FROM T WHERE "X" = ? AND "Y" = ?.
        /// </summary>
        private string GetDeleteSqlCommandText()
        {
            var separatorNeeded = false;
            var parameterIndex = 0;

            var sb = new StringBuilder();

            sb.AppendFormat("DELETE FROM {0} WHERE ", TableName);

            foreach (var dct in SchemaMap.GetUniqueColumns())
            {
                parameterIndex++;

                if (separatorNeeded)
                    sb.Append(" AND ");

                sb.AppendFormat("{0}{1}{2} = {3}", StartQuoteChar, Mapping.MapColumnToDestination(dct), EndQuoteChar, string.Format(ParameterMarker, SqlParameterName(parameterIndex)));

                separatorNeeded = true;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Takes all connection and SQL settings from the reader, then runs the three phases on one
        /// connection that is disposed when they end. A phase runs only if its list is not null and
        /// processing has not been stopped.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            var adoReader = reader as AdoDataSourceReader;

            // Only reader is checked for null, while adoReader is what gets used. A reader of a different
            // type makes adoReader null.
            if (reader != null)
            {
                ProviderFactory = adoReader.GetProviderFactory(adoReader.ProviderName);
                StartQuoteChar = adoReader.StartQuoteChar;
                EndQuoteChar = adoReader.EndQuoteChar;
                CommandTimeout = adoReader.CommandTimeout;
                ParameterMarker = adoReader.ParameterMarker;
                // The reader's Transaction value is used as the batch size.
                TransactionSize = adoReader.Transaction;

                // Built before any SQL text, since the insert, update and delete builders all map
                // column names through it.
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                using (Connection = ProviderFactory.GetConnection(adoReader.ConnectionString.GetConnectionString()))
                {
                    // The connection is opened only when the factory did not return it open.
                    if (Connection.State != ConnectionState.Open)
                        Connection.Open();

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
        /// When FailOnError is off, the error is logged as "[key] message" and the caller moves on
        /// to the next item. When it is on, nothing is logged and the exception is thrown again,
        /// ending the write method.
        /// </summary>
        private static void HandleError(IDataSynchronizationStatus status, Exception e, DataCompareItemInvariant item)
        {
            if (!status.FailOnError)
                status.LogMessage(string.Format("[{0}] {1}", item.Key, e.Message));

            if (status.FailOnError)
                throw e;
        }

        /// <summary>
        /// Converts each committed item back to a DataCompareItem for ClearSyncStatus, then empties
        /// the list so no item is cleared twice.
        /// </summary>
        private void ClearPendingSyncStatus(List<DataCompareItemInvariant> pending)
        {
            foreach (var p in pending)
                ClearSyncStatus(p.ToDataCompareItem());

            pending.Clear();
        }

        /// <summary>
        /// One-based names, so index 1 gives "p1".
        /// </summary>
        private static string SqlParameterName(int index)
        {
            return string.Format("p{0}", index);
        }

        /// <summary>
        /// Turns a value into something a DbParameter can hold. Null becomes DBNull.Value, and
        /// anything not matched below passes through unchanged.
        /// </summary>
        private static object GetValue(Type type, object value)
        {
            if (value == null)
                return DBNull.Value;

            // Rebuilding from parts drops fractions of a second while keeping the Kind:
            // 10:15:30.789 becomes 10:15:30.
            if (type == typeof(DateTime))
            {
                var dateTime = DataSchemaTypeConverter.ConvertTo<System.DateTime>(value);
                return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Kind);
            }

            // Only the clock time of the offset value is kept, and DateTimeOffset.DateTime has
            // Kind Unspecified, so the offset is dropped. Fractions of a second are cut as above.
            if (type == typeof(DateTimeOffset))
            {
                var dateTime = DataSchemaTypeConverter.ConvertTo<DateTimeOffset>(value).DateTime;
                return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Kind);
            }

            // The value is sent as text formatted with the "o" format string.
            if (type == typeof(Date))
            {
                return DataSchemaTypeConverter.ConvertTo<Date>(value).ToString("o");
            }

            if (DataTypeConverter.IsJsonOrXmlType(type))
            {
                return DataSchemaTypeConverter.ConvertTo<string>(value);
            }

            // These array types are sent as their string form from the converter.
            if (type == typeof(int[]) || type == typeof(long[]) || type == typeof(string[]))
            {
                return DataSchemaTypeConverter.ConvertTo<string>(value); // Unsupported type convert to a string
            }

            // Return the object
            return value;
        }

        /// <summary>
        /// Maps each column of the item's row that has a destination to its destination name.
        /// Unmapped columns are left out of the update.
        /// </summary>
        private static Dictionary<string, DataCompareColumnItem> ToUpdateColumnItemDictionary(DataCompareItemInvariant item, DataSchemaMapping mapping)
        {
            // Keys ignore case, so two columns whose destination names differ only in case share
            // one entry, and the later one in the row wins.
            var dict = new Dictionary<string, DataCompareColumnItem>(StringComparer.OrdinalIgnoreCase);

            foreach (var col in item.Row)
            {
                if (mapping.ColumnMapsToDestination(col))
                {
                    var key = mapping.MapColumnToDestination(col);
                    dict[key] = col;
                }
            }

            return dict;
        }
    }
}
