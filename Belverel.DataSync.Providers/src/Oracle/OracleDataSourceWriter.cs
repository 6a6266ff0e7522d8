/*
 * Writes compared rows into one Oracle table. Execute opens a connection from the reader's
 * connection string and builds the column Mapping. It then runs AddItems, UpdateItems and
 * DeleteItems in that order, skipping a phase once status stops processing, and closes the
 * connection at the end. Statement text combines TableName with mapped, double-quoted column names
 * and positional parameters :p1, :p2 and so on, and every command uses the shared Connection and
 * Transaction. Inserts and deletes prepare one command and rebind values per row, while updates
 * build a new command for each row.
 */
using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.Text;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Oracle
{
    public class OracleDataSourceWriter : DataWriterProviderBase, IDataSourceWriter
    {
        /// <summary>
        /// Set by Execute; the command builders map columns through it, so they cannot be used
        /// before Execute has run.
        /// </summary>
        private DataSchemaMapping Mapping;

        /// <summary>
        /// Written into the SQL text as given, without quoting, so it must already be a valid
        /// Oracle table reference.
        /// </summary>
        public string TableName { get; set; }

        public OracleConnection Connection { get; set; }
        /// <summary>
        /// Passed to every command built here; Execute does not assign it, so any transaction must
        /// be set by the caller.
        /// </summary>
        public OracleTransaction Transaction { get; set; }

        public OracleDataSourceWriter(string tableName)
        {
            this.TableName = tableName;
        }

        /// <summary>
        /// Builds the column list and a matching placeholder list. Example: mapped columns Id and
        /// my"col give INSERT INTO T ("Id", "my""col") VALUES (:p1, :p2); doubling embedded quotes
        /// keeps the quoted identifier intact. Placeholder numbers follow column order, and
        /// AddItems relies on the same order when naming its parameters.
        /// </summary>
        private string GetInsertCommandText(List<DataSchemaItem> columns)
        {
            StringBuilder sqlCommand = new StringBuilder();
            int paramCount = 0;

            sqlCommand.AppendFormat("INSERT INTO {0} ", this.TableName);
            bool comma = false;

            sqlCommand.Append("(");

            foreach (DataSchemaItem c in columns)
            {
                if (comma)
                {
                    sqlCommand.Append(", ");
                }

                sqlCommand.AppendFormat("\"{0}\"", Mapping.MapColumnToDestination(c).Replace("\"", "\"\""));
                comma = true;
            }

            sqlCommand.Append(") VALUES (");

            comma = false;
            foreach (DataSchemaItem c in columns)
            {
                paramCount++;
                if (comma)
                {
                    sqlCommand.Append(", ");
                }

                sqlCommand.Append(":p" + paramCount.ToString());
                comma = true;
            }
            sqlCommand.Append(")");

            return sqlCommand.ToString();
        }

        /// <summary>
        /// Only the key columns of this row's SourceRow form the WHERE clause, joined by AND; keys
        /// Id and Region give DELETE FROM T WHERE "Id" =:p1 AND "Region" =:p2.
        /// </summary>
        private string GetDeleteCommandText(DataCompareItem item)
        {
            StringBuilder sqlCommand = new StringBuilder();
            int paramCount = 0;

            sqlCommand.AppendFormat("DELETE FROM {0}", this.TableName);
            sqlCommand.Append(" WHERE ");

            bool and = false;
            foreach (DataCompareColumnItem si in item.SourceRow)
            {
                if (si.IsKey)
                {
                    paramCount++;
                    if (and) sqlCommand.Append(" AND ");
                    sqlCommand.AppendFormat("\"{0}\" =:p" + paramCount.ToString(), Mapping.MapColumnToDestination(si).Replace("\"", "\"\""));
                    and = true;
                }
            }

            return sqlCommand.ToString();
        }

        /// <summary>
        /// Builds a complete command for one row. SET takes every non-key column of item.Row and
        /// numbers it first; WHERE takes the key columns of item.SourceRow and continues the
        /// numbering. Example: key Id with columns Name and Age gives UPDATE T SET "Name" =:p1,
        /// "Age" =:p2 WHERE "Id" =:p3. Parameters are added in the same order as the placeholders.
        /// </summary>
        private OracleCommand GetUpdateCommand(DataCompareItem item)
        {
            StringBuilder sqlCommand = new StringBuilder();
            OracleCommand cmd = new OracleCommand();
            int paramCount = 0;

            sqlCommand.AppendFormat("UPDATE {0} SET ", this.TableName);

            bool and = false;
            foreach (DataCompareColumnItem change in item.Row)
            {
                if (change.IsKey)
                {
                    continue;
                }

                paramCount++;

                if (and)
                    sqlCommand.Append(", ");

                sqlCommand.AppendFormat("\"{0}\" =:p" + paramCount.ToString(), Mapping.MapColumnToDestination(change).Replace("\"", "\"\""));

                OracleParameter param = new OracleParameter(":p" + paramCount.ToString(), OracleTypeConverter.ToOracleType(change.ColumnDataType));

                // The value bound for a SET column is the BeforeColumnValue of the same-named
                // column in SourceRow, with null turned into DBNull; if SourceRow lacks that
                // column, the access throws and the caller's per-row catch handles it.
                var original = item.SourceRow.Find((cci) => { return (cci.ColumnName == change.ColumnName); }).BeforeColumnValue ?? DBNull.Value;

                // A Guid is sent as its 16-byte array, which matches the raw type
                // OracleTypeConverter gives Guid; byte arrays get an explicit Size equal to their
                // length.
                if (original is Guid)
                {
                    byte[] buff = ((Guid)original).ToByteArray();
                    param.Size = buff.Length;
                    param.Value = buff;
                }
                else if ((original.GetType() == typeof(byte[])))
                {
                    param.Size = ((byte[])original).Length;
                    param.Value = original;
                }
                else
                {
                    param.Value =  original;
                }

                cmd.Parameters.Add(param);
                and = true;
            }

            sqlCommand.Append(" WHERE ");

            and = false;
            foreach (DataCompareColumnItem change in item.SourceRow)
            {
                if (!change.IsKey) continue;

                paramCount++;

                if (and) sqlCommand.Append(" AND ");

                sqlCommand.AppendFormat("\"{0}\" =:p" + paramCount.ToString(), Mapping.MapColumnToDestination(change).Replace("\"", "\"\""));

                OracleParameter param = new OracleParameter(":p" + paramCount.ToString(), OracleTypeConverter.ToOracleType(change.ColumnDataType));
                param.Value = item.SourceRow.Find((cci) => { return (cci.ColumnName == change.ColumnName); }).BeforeColumnValue ?? DBNull.Value;
                
                cmd.Parameters.Add(param);

                and = true;
            }

            cmd.Connection = this.Connection;
            cmd.Transaction = this.Transaction;
            cmd.CommandText = sqlCommand.ToString();

            return cmd;
        }

        /// <summary>
        /// Prepares one INSERT from SchemaMap's included columns on the first row and reuses it,
        /// rebinding only the parameter values for each row. Progress is reported and cancellation
        /// checked before each execute. The finally reports the last progress even after a cancel
        /// or a rethrown error.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null)
            {
                return;
            }

            int maxValue = items.Count;
            int progress = 0;

            try
            {
                OracleCommand insertCmd = null;
                Int32 numParams = 0;
                // Fetched once, so the command text, parameter creation and value binding all walk
                // the same column order.
                var columns = SchemaMap.GetIncludedColumns();

                foreach (DataCompareItem item in items)
                {
                    try
                    {
                        if (insertCmd == null)
                        {
                            numParams = 0;

                            insertCmd = new OracleCommand(GetInsertCommandText(columns), this.Connection, this.Transaction);

                            foreach (DataSchemaItem dataInsertColumn in columns)
                            {
                                numParams++;
                                insertCmd.Parameters.Add(":p" + numParams.ToString(), OracleTypeConverter.ToOracleType(dataInsertColumn.DataType));
                            }
                        }

                        numParams = 0;
                        foreach (DataSchemaItem dataInsertColumn in columns)
                        {
                            numParams++;
                            // Parameters are found by the same :pN names GetInsertCommandText
                            // produced, which is why the numbering restarts at zero for each row.
                            OracleParameter curParam = insertCmd.Parameters[":p" + numParams.ToString()];

                            // Each included column's value is looked up by name in the row's
                            // SourceRow, with null turned into DBNull.
                            var original = item.SourceRow.Find((dcci) => { return (dataInsertColumn.ColumnName == dcci.ColumnName); }).BeforeColumnValue ?? DBNull.Value;

                            if (original is Guid)
                            {
                                byte[] buff = ((Guid)original).ToByteArray();
                                curParam.Size = buff.Length;
                                curParam.Value = buff;
                            }
                            else if ((original.GetType() == typeof(byte[])))
                            {
                                curParam.Size = ((byte[])original).Length;
                                curParam.Value = original;
                            }
                            else
                            {
                                curParam.Value = original;
                            }
                        }

                        progress++;
                        if (status != null)
                        {
                            status.Progress(maxValue, progress);
                            // Returning here skips the insert of the current row and leaves the
                            // rest unprocessed, although progress already counts this row.
                            if (!status.ContinueProcessing) return; //Our cancel in action
                        }

                        insertCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        if (!status.FailOnError)
                        {
                            status.LogMessage(ex.Message);
                        }

                        if (status.FailOnError)
                        {
                            throw;
                        }
                    }
                }
            }
            finally
            {
                if (status != null)
                {
                    status.Progress(maxValue, progress);
                }
            }
        }
        /// <summary>
        /// Each row gets its own command from GetUpdateCommand, disposed after it runs, because the
        /// SET and WHERE lists depend on that row's columns.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null)
            {
                return;
            }

            int maxValue = items.Count;
            int progress = 0;

            foreach (DataCompareItem item in items)
            {
                try
                {
                    progress++;
                    if (status != null)
                    {
                        status.Progress(maxValue, progress);
                        if (!status.ContinueProcessing) return; //Our cancel in action
                    }
                   

                    using (OracleCommand cmd = GetUpdateCommand(item))
                    {
                        cmd.ExecuteNonQuery();
                    }

                }
                catch (Exception ex)
                {
                    if (!status.FailOnError)
                    {
                        status.LogMessage(ex.Message);
                    }

                    if (status.FailOnError)
                    {
                        throw;
                    }
                }
                finally
                {
                    if (status != null)
                    {
                        status.Progress(maxValue, progress);
                    }
                }
            }
        }

        /// <summary>
        /// The DELETE command and its parameters are built from the first row's key columns and
        /// reused for every row, so all rows must have the same key columns in the same SourceRow
        /// order; values are rebound by :pN name each time.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null)
            {
                return;
            }

            int maxValue = items.Count;
            int progress = 0;
            OracleCommand cmd = null;

            //Setup our SQL Statement
            foreach (DataCompareItem item in items)
            {
                try
                {
                    int numParams = 0;
                    if (cmd == null)
                    {
                        cmd = new OracleCommand(this.GetDeleteCommandText(item), this.Connection, this.Transaction);

                        numParams = 0;
                        foreach (DataCompareColumnItem change in item.SourceRow)
                        {
                            if (change.IsKey)
                            {
                                numParams++;
                                cmd.Parameters.Add(":p" + numParams.ToString(), OracleTypeConverter.ToOracleType(change.ColumnDataType));
                            }
                        }
                    }

                    numParams = 0;
                    foreach (DataCompareColumnItem change in item.SourceRow)
                    {
                        if (change.IsKey)
                        {
                            numParams++;
                            // Delete keys bind BeforeColumnValue directly, without the
                            // Guid-to-bytes conversion used for inserts and updates.
                            cmd.Parameters[":p" + numParams.ToString()].Value = change.BeforeColumnValue ?? DBNull.Value;
                        }
                    }

                    progress++;
                    if (status != null)
                    {
                        status.Progress(maxValue, progress);
                        if (!status.ContinueProcessing) return; //Our cancel in action
                    }

                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Unlike add and update, this logs the message even when FailOnError is set,
                    // and then rethrows it.
                    if (status != null)
                    {
                        status.LogMessage(ex.Message);
                    }

                    if (status.FailOnError)
                    {
                        throw;
                    }
                }
                finally
                {
                    if (status != null)
                    {
                        status.Progress(maxValue, progress);
                    }
                }
            }
        }

        /// <summary>
        /// Requires reader to be an OracleDataSourceReader, whose connection string is reused for
        /// writing; any other reader type fails the cast. Each call makes a new connection and
        /// replaces any Connection set before.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            try
            {
                this.Connection = new OracleConnection(((OracleDataSourceReader)reader).ConnectionString);

                if (this.Connection.State != System.Data.ConnectionState.Open)
                {
                    this.Connection.Open();
                }

                // Must come before the three phases, since every command builder maps columns
                // through it.
                Mapping = new DataSchemaMapping(this.SchemaMap, this.DataCompare);
                
                // Each phase runs only if its list is non-null and an earlier phase has not
                // cancelled processing.
                if (addItems != null && status.ContinueProcessing)
                {
                    this.AddItems(addItems, status);
                }

                if (updateItems != null && status.ContinueProcessing)
                {
                    this.UpdateItems(updateItems, status);
                }

                if (deleteItems != null && status.ContinueProcessing)
                {
                    this.DeleteItems(deleteItems, status);
                }
            }
            finally
            {
                // Closes and disposes the connection it opened, even when a phase throws.
                if (this.Connection != null && this.Connection.State != System.Data.ConnectionState.Closed)
                {
                    this.Connection.Close();
                    this.Connection.Dispose();
                }
            }
        }
    }
}
