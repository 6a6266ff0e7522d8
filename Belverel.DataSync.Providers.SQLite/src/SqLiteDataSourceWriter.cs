/*
 * Writes the inserts, updates and deletes found by a data compare into one SQLite table. Execute
 * opens a connection from the SqliteDataSourceReader's connection string. It reads the batch size,
 * timeout and optional blob column from that reader, then runs AddItems, UpdateItems and
 * DeleteItems in that order while the status lets processing continue. Each item becomes one
 * parameterized command: column names are translated by Mapping, values by GetValue, and parameter
 * types by SqLiteTypeConverter. Connection, Transaction, Mapping, TRANSACTION_SIZE and
 * _tableBlobColumn are shared instance state that the three methods rely on Execute to set up
 * first.
 */
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Engine;
// Mono.Data.Sqlite (Mono's GAC, over the system libsqlite3) is this fork of System.Data.SQLite under its own names.
using SQLiteConnection = Mono.Data.Sqlite.SqliteConnection;
using SQLiteTransaction = Mono.Data.Sqlite.SqliteTransaction;
using SQLiteCommand = Mono.Data.Sqlite.SqliteCommand;
using SQLiteParameter = Mono.Data.Sqlite.SqliteParameter;
using System;
using System.Collections.Generic;
using System.Text;
using Belverel.DataSync;

namespace Belverel.DataSync.Providers.SQLite
{
    public class SqLiteDataSourceWriter : DataWriterProviderBase, IDataSourceWriter
    {
        /// <summary>
        /// Copied from the reader in Execute and applied to every command this writer runs.
        /// </summary>
        private int CommandTimeout { get; set; }

        /// <summary>
        /// Inserted as-is into the INSERT, UPDATE and DELETE text, while column names are wrapped
        /// in square brackets.
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Created and opened in Execute, then closed and disposed in Execute's finally block.
        /// </summary>
        public SQLiteConnection Connection { get; set; }

        /// <summary>
        /// The open batch transaction, or null when TRANSACTION_SIZE is 0 or less, in which case
        /// commands run with no explicit transaction.
        /// </summary>
        public SQLiteTransaction Transaction { get; set; }

        /// <summary>
        /// Destination column that receives blob bytes from the source; while null or blank, no
        /// extra column or parameter is added to any command.
        /// </summary>
        private string _tableBlobColumn = null;

        /// <summary>
        /// Blob bytes come from the compare's source object, not from the reader passed to Execute.
        /// </summary>
        private IDataSourceReader SourceReader { get { return DataCompare.SourceObject; } }

        /// <summary>
        /// Number of items per committed batch; 0, the default, turns batching off. With 100, a
        /// commit happens after items 100, 200 and so on, and the last partial batch is committed
        /// in each method's finally block.
        /// </summary>
        private int TRANSACTION_SIZE = 0;

        /// <summary>
        /// Translates a source schema column to its destination column name; built in Execute
        /// before any phase runs.
        /// </summary>
        private DataSchemaMapping Mapping;

        public SqLiteDataSourceWriter(string tableName)
        {
            TableName = tableName;
        }

        /// <summary>
        /// Builds the INSERT text with one positional ? per column, plus one for the blob column if
        /// set. For columns A and B, blob column Data and appendIdentitySelect true, it yields
        /// "INSERT INTO T ([A], [B], [Data]) VALUES (?, ?, ?) ;SELECT last_insert_rowid()", using
        /// the mapped names. AddItems must add its parameters in the same order.
        /// </summary>
        private string GetInsertCommandText(List<DataSchemaItem> columns, bool appendIdentitySelect)
        {
            StringBuilder commandText = new StringBuilder();

            commandText.AppendFormat("INSERT INTO {0} ", TableName);

            // Tracks whether a separator is needed before the next entry, so the first column gets
            // no leading comma.
            var includeCommand = false;

            commandText.Append("(");
            foreach (DataSchemaItem item in columns)
            {
                if (includeCommand)
                    commandText.Append(", ");

                commandText.AppendFormat("[{0}]", Mapping.MapColumnToDestination(item));
                includeCommand = true;
            }

            // The blob column goes last in the column list, so its placeholder is also the last
            // one.
            if (!string.IsNullOrWhiteSpace(_tableBlobColumn))
            {
                if (includeCommand)
                    commandText.Append(", ");

                commandText.AppendFormat("[{0}]", _tableBlobColumn);
            }

            commandText.Append(") VALUES (");

            // Reset so the VALUES list uses the same separator logic as the column list.
            includeCommand = false;
            foreach (DataSchemaItem item in columns)
            {
                if (includeCommand)
                    commandText.Append(", ");

                commandText.Append("?");
                includeCommand = true;
            }

            if (!string.IsNullOrWhiteSpace(_tableBlobColumn))
            {
                if (includeCommand)
                    commandText.Append(", ");

                commandText.Append("?");
            }

            commandText.Append(")");

            // Return the identity of the inserted row
            if (appendIdentitySelect)
                commandText.Append(" ;SELECT last_insert_rowid()");

            return commandText.ToString();
        }

        /// <summary>
        /// Inserts each item that is still marked for sync after the BeforeAddItem hook. One
        /// command text is built up front and reused for every row. ExecuteScalar returns the rowid
        /// selected after the insert, and it is handed to AfterAddItem, with DBNull turned into
        /// null. Progress is reported after each item. The finally block commits any open
        /// transaction, even on an early return or an exception.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null)
                return;

            int totalCount = items.Count;
            int count = 0;

            try
            {
                // The same column list drives both the command text and the parameters, which
                // keeps placeholders and values aligned.
                var columns = SchemaMap.GetIncludedColumns();
                var commandText = GetInsertCommandText(columns, true);

                // With a batch size of 0 or less, Transaction stays null and each insert stands
                // alone.
                Transaction = TRANSACTION_SIZE > 0 ? Connection.BeginTransaction() : null;

                foreach (DataCompareItem item in items)
                {
                    // Automation hooks receive this wrapper and may clear Sync to skip the item.
                    var invariant = new DataCompareItemInvariant(item);

                    // Counted before the hook, so skipped items still advance both progress and
                    // the batch boundary. With size 10, if item 10 is skipped, no commit happens
                    // until item 20.
                    count++;

                    Automation?.BeforeAddItem(this, invariant, null);

                    if (invariant.Sync)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand())
                        {
                            cmd.CommandText = commandText;

                            int paramCount = 0;
                            foreach (DataSchemaItem column in columns)
                            {
                                paramCount++;
                                // The command text uses unnamed ? placeholders, so the @p names
                                // are labels only and binding follows the order parameters are
                                // added.
                                var param = cmd.Parameters.Add("@p" + paramCount, SqLiteTypeConverter.ToSQLiteType(column.DataType));
                                // The insert takes each source column's BeforeColumnValue. The
                                // column's DataType selects both the DbType and the conversion in
                                // GetValue.
                                param.Value = GetValue(column.DataType, invariant.SourceRow[column.ColumnName].BeforeColumnValue);
                            }

                            if (!string.IsNullOrWhiteSpace(_tableBlobColumn))
                            {
                                paramCount++;

                                var param = cmd.Parameters.Add("@p" + paramCount, System.Data.DbType.Binary);

                                // Blob data for the item is fetched at index 0. A null or empty
                                // array is stored as NULL.
                                byte[] blockData = SourceReader.GetBlobData(item, 0);

                                if (blockData == null || blockData.Length == 0)
                                    param.Value = System.DBNull.Value;
                                else
                                    param.Value = blockData;
                            }

                            try
                            {
                                cmd.Connection = Connection;
                                cmd.Transaction = Transaction;
                                cmd.CommandTimeout = CommandTimeout;

                                // Returns the result of the trailing SELECT last_insert_rowid().
                                var identityReturned = cmd.ExecuteScalar();

                                // Commit current transaction and create a new one
                                if (TRANSACTION_SIZE > 0 && count % TRANSACTION_SIZE == 0)
                                {
                                    // Commits once count reaches a multiple of TRANSACTION_SIZE,
                                    // then starts the next batch right away so the following
                                    // commands still run in a transaction.
                                    if (Transaction != null)
                                        Transaction.Commit();

                                    Transaction = TRANSACTION_SIZE > 0 ? Connection.BeginTransaction() : null;
                                }

                                if (invariant.Sync)
                                {
                                    // Auto sync identity columns back to source
                                    Automation?.AfterAddItem(this, invariant, identityReturned == System.DBNull.Value ? null : identityReturned);
                                }

                                // Used with Queue reader to clear flag
                                ClearSyncStatus(item);
                            }
                            catch (Exception ex)
                            {
                                // The item is reported to the ErrorItem hook first. The message is
                                // then either logged and the loop continues, or the exception is
                                // rethrown, in which case the finally block still commits the open
                                // transaction.
                                Automation?.ErrorItem(this, invariant, null, ex);

                                if (!status.FailOnError)
                                    status.LogMessage(ex.Message);

                                if (status.FailOnError)
                                    throw;
                            }
                        }
                    }

                    // With no status object, progress is not reported and every item is processed.
                    if (status == null)
                        continue;

                    status.Progress(totalCount, count);

                    // Stops the remaining items; the finally block still commits and reports
                    // progress.
                    if (!status.ContinueProcessing)
                        return;
                }
            }
            finally
            {
                // Commits the last partial batch, or everything when the item count never reached
                // a multiple of TRANSACTION_SIZE.
                if (Transaction != null)
                    Transaction.Commit();

                // Reports the final count, which is lower than totalCount when processing stopped
                // early.
                status?.Progress(totalCount, count);
            }
        }

        /// <summary>
        /// Builds a new UPDATE per item. The SET list holds the non-key columns of invariant.Row
        /// with their AfterColumnValue, then the blob column. The WHERE clause holds the key
        /// columns of invariant.SourceRow with their BeforeColumnValue. For key Id=5 and column
        /// Name="x", it produces "UPDATE T SET [Name] = ? WHERE [Id] = ?" with parameters x and 5.
        /// Unlike AddItems, progress is reported before each item.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null)
                return;

            int totalCount = items.Count;
            int count = 0;

            try
            {
                Transaction = TRANSACTION_SIZE > 0 ? Connection.BeginTransaction() : null;

                foreach (DataCompareItem item in items)
                {
                    count++;

                    if (status != null)
                    {
                        status.Progress(totalCount, count);
                        // Returning here skips the current item too, because the check runs before
                        // the item is processed.
                        if (!status.ContinueProcessing)
                            return;
                    }

                    var invariant = new DataCompareItemInvariant(item);

                    Automation?.BeforeUpdateItem(this, invariant, null);

                    if (invariant.Sync)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand())
                        {
                            StringBuilder commandText = new StringBuilder();
                            int paramCount = 0;

                            commandText.AppendFormat("UPDATE {0} SET ", TableName);

                            var includeCommand = false;
                            // Key columns are left out of SET, so the row is matched by its old
                            // key values and never rewrites them.
                            foreach (DataCompareColumnItem column in invariant.Row)
                            {
                                if (column.IsKey)
                                    continue;

                                paramCount += 1;

                                if (includeCommand)
                                    commandText.Append(", ");

                                // The destination name comes from Mapping, and the parameter type
                                // comes from ColumnDataType.
                                commandText.AppendFormat("[{0}] = ?", Mapping.MapColumnToDestination(column));

                                // Do not use the data type as some data from i.e. Dynamics, the return data may be different 
                                var param = new SQLiteParameter("@p" + paramCount, SqLiteTypeConverter.ToSQLiteType(column.ColumnDataType));
                                param.Value = GetValue(column.ColumnDataType, column.AfterColumnValue);
                                cmd.Parameters.Add(param);

                                includeCommand = true;
                            }

                            // The blob assignment comes after the other SET columns and before
                            // WHERE, so its parameter sits between theirs and the key parameters,
                            // matching placeholder order.
                            if (!string.IsNullOrWhiteSpace(_tableBlobColumn))
                            {
                                paramCount += 1;

                                if (includeCommand)
                                    commandText.Append(", ");

                                commandText.AppendFormat("[{0}] = ?", _tableBlobColumn);

                                var param = new SQLiteParameter("@p" + paramCount, System.Data.DbType.Binary);

                                byte[] blockData = SourceReader.GetBlobData(item, 0);

                                if (blockData == null || blockData.Length == 0)
                                    param.Value = System.DBNull.Value;
                                else
                                    param.Value = blockData;

                                cmd.Parameters.Add(param);
                            }

                            commandText.Append(" WHERE ");
                            var hasWhereCommand = false;
                            // Keys are read from SourceRow, not Row, so the WHERE clause uses the
                            // values the destination row had before the change.
                            foreach (DataCompareColumnItem column in invariant.SourceRow)
                            {
                                if (!column.IsKey)
                                    continue;

                                if (hasWhereCommand)
                                    commandText.Append(" AND ");

                                var value = GetValue(column.ColumnDataType, column.BeforeColumnValue);
                                // An equality test with NULL matches nothing in SQL, so a null key
                                // becomes IS NULL. No parameter is added for it, which keeps
                                // paramCount and the placeholders in step.
                                if (value == System.DBNull.Value)
                                {
                                    commandText.AppendFormat("[{0}] IS NULL", Mapping.MapColumnToDestination(column));
                                }
                                else
                                {
                                    paramCount += 1;
                                    commandText.AppendFormat("[{0}] = ?", Mapping.MapColumnToDestination(column));
                                    var param = new SQLiteParameter("@p" + paramCount, SqLiteTypeConverter.ToSQLiteType(column.ColumnDataType));
                                    param.Value = value;
                                    cmd.Parameters.Add(param);
                                }

                                hasWhereCommand = true;
                            }

                            try
                            {
                                cmd.Connection = Connection;
                                cmd.Transaction = Transaction;

                                cmd.CommandText = commandText.ToString();
                                cmd.CommandTimeout = CommandTimeout;
                                // Runs inside the current batch transaction when one is open.
                                cmd.ExecuteNonQuery();

                                // Commit current transaction and create a new one
                                if (TRANSACTION_SIZE > 0 && count % TRANSACTION_SIZE == 0)
                                {
                                    // Uses the same batch rule as AddItems: commit at each
                                    // multiple of TRANSACTION_SIZE, then begin a fresh
                                    // transaction.
                                    if (Transaction != null)
                                        Transaction.Commit();

                                    Transaction = TRANSACTION_SIZE > 0 ? Connection.BeginTransaction() : null;
                                }

                                if (invariant.Sync)
                                    Automation?.AfterUpdateItem(this, invariant, null);

                                // Used with Queue reader to clear flag
                                ClearSyncStatus(item);
                            }
                            catch (Exception ex)
                            {
                                // Applies the same FailOnError choice as AddItems: log and
                                // continue, or rethrow after the ErrorItem hook.
                                Automation?.ErrorItem(this, invariant, null, ex);

                                if (!status.FailOnError)
                                    status.LogMessage(ex.Message);

                                if (status.FailOnError)
                                    throw;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Commits whatever the last partial batch holds, including after an early return
                // or an exception.
                if (Transaction != null)
                    Transaction.Commit();

                status?.Progress(totalCount, count);
            }
        }

        /// <summary>
        /// Deletes each item still marked for sync, matching rows only on the key columns of
        /// SourceRow. For key Id=5 it runs "DELETE FROM T  WHERE [Id] = ?", and a null key becomes
        /// "[Id] IS NULL". Batching, progress before each item and error handling follow
        /// UpdateItems.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null)
                return;

            int totalCount = items.Count;
            int count = 0;

            try
            {
                Transaction = TRANSACTION_SIZE > 0 ? Connection.BeginTransaction() : null;

                foreach (DataCompareItem item in items)
                {
                    count++;

                    if (status != null)
                    {
                        status.Progress(totalCount, count);
                        if (!status.ContinueProcessing)
                            return;
                    }

                    var invariant = new DataCompareItemInvariant(item);

                    Automation?.BeforeDeleteItem(this, invariant, null);

                    if (invariant.Sync)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand())
                        {
                            StringBuilder commandText = new StringBuilder();

                            int paramCount = 0;

                            commandText.AppendFormat("DELETE FROM {0} ", TableName);
                            commandText.Append(" WHERE ");
                            
                            var includeCommand = false;
                            foreach (DataCompareColumnItem column in invariant.SourceRow)
                            {
                                if (!column.IsKey)
                                    continue;

                                if (includeCommand)
                                    commandText.Append(" AND ");

                                // Old key values are used, converted the same way as for inserts
                                // so they compare equal to what was stored.
                                var value = GetValue(column.ColumnDataType, column.BeforeColumnValue);
                                if (value == System.DBNull.Value)
                                {
                                    commandText.AppendFormat("[{0}] IS NULL", Mapping.MapColumnToDestination(column));
                                }
                                else
                                {
                                    paramCount += 1;
                                    commandText.AppendFormat("[{0}] = ?", Mapping.MapColumnToDestination(column));
                                    var param = new SQLiteParameter("@p" + paramCount, SqLiteTypeConverter.ToSQLiteType(column.ColumnDataType));
                                    param.Value = value;
                                    cmd.Parameters.Add(param);
                                }

                                includeCommand = true;
                            }

                            try
                            {
                                cmd.Connection = Connection;
                                cmd.Transaction = Transaction;

                                cmd.CommandText = commandText.ToString();
                                cmd.CommandTimeout = CommandTimeout;
                                // Runs inside the current batch transaction when one is open.
                                cmd.ExecuteNonQuery();

                                // Commit current transaction and create a new one
                                if (TRANSACTION_SIZE > 0 && count % TRANSACTION_SIZE == 0)
                                {
                                    // Batch boundary: commit every TRANSACTION_SIZE counted items
                                    // and begin the next transaction.
                                    if (Transaction != null)
                                        Transaction.Commit();

                                    Transaction = TRANSACTION_SIZE > 0 ? Connection.BeginTransaction() : null;
                                }

                                if (invariant.Sync)
                                    Automation?.AfterDeleteItem(this, invariant, null);

                                // Used with Queue reader to clear flag
                                ClearSyncStatus(item);
                            }
                            catch (Exception ex)
                            {
                                // Applies the same FailOnError choice as the other methods after
                                // the ErrorItem hook.
                                Automation?.ErrorItem(this, invariant, null, ex);

                                if (!status.FailOnError)
                                    status.LogMessage(ex.Message);

                                if (status.FailOnError)
                                    throw;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Commits the final partial batch of deletes.
                if (Transaction != null)
                    Transaction.Commit();

                status?.Progress(totalCount, count);
            }
        }

        /// <summary>
        /// Converts a value before binding it. Null becomes DBNull, DateTimeOffset becomes its UTC
        /// DateTime, Date becomes its "o" round-trip string, and JSON or XML types become strings.
        /// Everything else is returned unchanged. For example, 10:00 at +02:00 is stored as 08:00
        /// UTC. The same conversion is used for SET values and key values, so lookups match stored
        /// data.
        /// </summary>
        static object GetValue(Type type, object value)
        {
            if (value == null)
                return System.DBNull.Value;

                if (type == typeof(DateTimeOffset))
                // SQLite has no notion of TimeZone awareness, we need to treat a all date values as UTC
                return DataSchemaTypeConverter.ConvertTo<DateTimeOffset>(value).UtcDateTime;

            // Ensure we store Date types as ISO8601 format
            if (type == typeof(Date))
                return DataSchemaTypeConverter.ConvertTo<Date>(value).ToString("o");

            // We dont support storing JSON or XML data types in SQLite they all go back into String columns 
            if (DataTypeConverter.IsJsonOrXmlType(type))
                return DataSchemaTypeConverter.ConvertTo<string>(value);

            // All other types are bound as they are, with the DbType from SqLiteTypeConverter.
            return value;
        }

        /// <summary>
        /// Configures the writer from the reader, which is cast to SqliteDataSourceReader for its
        /// ConnectionString, Transaction, CommandTimeout and BlobColumn. It then runs add, update
        /// and delete in that fixed order. A phase is skipped when its list is null or when
        /// ContinueProcessing has already turned false.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            try
            {
                // Open connection
                Connection = new SQLiteConnection((reader as SqliteDataSourceReader).ConnectionString);

                // Opens only when the new connection is not already open.
                if (Connection.State != System.Data.ConnectionState.Open)
                    Connection.Open();

                // Built before any phase, because all three methods translate column names through
                // it.
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                // The reader's Transaction value is the batch size, as an item count.
                TRANSACTION_SIZE = (reader as SqliteDataSourceReader).Transaction;
                CommandTimeout = (reader as SqliteDataSourceReader).CommandTimeout;

                string bc = (reader as SqliteDataSourceReader).BlobColumn;

                // A blank value or "[NotSet]", in any case, leaves _tableBlobColumn unchanged, so
                // no blob column is written.
                if (!string.IsNullOrWhiteSpace(bc))
                    if (!string.Equals("[NotSet]", bc, StringComparison.OrdinalIgnoreCase))
                        _tableBlobColumn = bc;

                // If we have items to Add
                if (addItems != null && status.ContinueProcessing)
                    AddItems(addItems, status);

                // If we have items to Update
                if (updateItems != null && status.ContinueProcessing)
                    UpdateItems(updateItems, status);

                // If we have items to Delete
                if (deleteItems != null && status.ContinueProcessing)
                    DeleteItems(deleteItems, status);
            }
            finally
            {
                // Runs whether the phases finished or threw, so the connection is closed and
                // disposed in both cases.
                if (Connection != null && Connection.State != System.Data.ConnectionState.Closed)
                {
                    Connection.Close();
                    Connection.Dispose();
                }
            }
        }
    }
}
