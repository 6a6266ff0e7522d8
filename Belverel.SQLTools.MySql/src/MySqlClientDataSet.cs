/*
 * Loads query results into an editable DataSet over MySqlConnector and writes single-row edits
 * back to one table with generated INSERT, UPDATE and DELETE statements. DoFill reads SqlText
 * through a data adapter and decides whether editing stays allowed. The three write methods each
 * open their own connection from Database, bind values to positional ? placeholders in the order
 * the placeholders appear, and throw when no row is affected. After an insert or update,
 * DoGetRowCurrentValues reloads the row by its unique columns before AcceptChanges, so the row's
 * Original version holds the reloaded values that later WHERE clauses compare against.
 */
using System;
using System.Data;
using Belverel.SQLTools.Common;
using MySqlConnector;
using System.ComponentModel;
using System.Data.Common;
using System.Text;

namespace Belverel.SQLTools.MySql
{
    public class MySqlClientDataSet : DynamicDataSet
    {
        /// <summary>
        /// Both constructors set PREFIX and POSTFIX to the backtick, the identifier quote MySQL
        /// uses.
        /// </summary>
        public MySqlClientDataSet()
        {
            POSTFIX = "`";
            PREFIX = "`";
        }

        public MySqlClientDataSet(SqlDatabase database) : base(database)
        {
            POSTFIX = "`";
            PREFIX = "`";
        }

        /// <summary>
        /// Fills this DataSet from SqlText over the caller's connection, which must be a
        /// MySqlConnection because it is cast; the command uses CommandTimeout.
        /// </summary>
        protected override void DoFill(IDbConnection connection)
        {
            using (MySqlCommand cmd = new MySqlCommand(SqlText, (MySqlConnection)connection))
            {
                cmd.CommandTimeout = CommandTimeout;
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    // Fill returns the number of rows added, so schema and identity seeds are read
                    // only when the query returned at least one row.
                    if (da.Fill(this) > 0)
                    {
                        try
                        {
                            // FillSchema with SchemaType.Source marks key and auto-increment
                            // columns. Any exception in this block makes the data read-only
                            // instead of failing the load. One such exception is a MAX over a
                            // column holding only NULL, because Convert.ToInt64 cannot convert
                            // DBNull.
                            da.FillSchema(this, SchemaType.Source);
                            foreach (DataTable table in Tables)
                            {
                                foreach (DataColumn column in table.Columns)
                                {
                                    if (column.AutoIncrement)
                                    {
                                        // Seeding past the largest loaded value keeps locally
                                        // added rows from reusing an existing identity: MAX 41
                                        // with step 1 gives seed 42.
                                        var lastIdentityValue = Convert.ToInt64(table.Compute(String.Format("MAX({0})", column.ColumnName), string.Empty));
                                        column.AutoIncrementSeed = lastIdentityValue + column.AutoIncrementStep;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            _readOnly = true;
                        }
                    }
                    // This check runs after schema loading, so a multi-table result is read-only
                    // even when that loading succeeded.
                    if (Tables.Count > 1) // we don't allow editable data on more than one table
                    {
                        _readOnly = true; 
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the row's Current values for the columns in columns_edit into Table. With
        /// columns_edit holding name and age, the text is INSERT INTO t (name, age) VALUES (?, ?),
        /// with names as EscapeObject returns them.
        /// </summary>
        protected override void DoInsertRow(DataRow Row)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("INSERT INTO {0} (", EscapeObject(Table.TableName));
            for (int x = 0; x < columns_edit.Count; x++)
            {
                sb.AppendFormat("{0}", EscapeObject((string)columns_edit[x]));

                if (x < columns_edit.Count - 1)
                {
                    sb.Append(", ");
                }
            }
            sb.Append(") VALUES (");
            for (int x = 0; x < columns_edit.Count; x++)
            {
                sb.Append("?");

                if (x < columns_edit.Count - 1)
                {
                    sb.Append(", ");
                }
            }
            sb.Append(")");

            // The connection comes from Database.Connection for Database.Name and is disposed by
            // this using block, so each write gets and releases its own connection.
            using (MySqlConnection connection = (MySqlConnection)Database.Connection.GetConnection(Database.Name))
            {
                using (MySqlCommand cmd = new MySqlCommand(sb.ToString(), connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = _commandTimeout;
                    for (int x = 0; x < columns_edit.Count; x++)
                    {
                        // Parameters are added in column order, so the first ? receives @p1 and so
                        // on. Reordering this loop against the column list above would bind values
                        // to the wrong columns.
                        cmd.Parameters.AddWithValue(String.Format("@p{0}", x + 1), Row[(string)columns_edit[x], DataRowVersion.Current]);
                    }
                    // Zero affected rows throws, which leaves the row in its added state because
                    // AcceptChanges below is never reached.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        throw new Exception("No rows updated!");
                    }
                }
            }

            // Reloading first copies server-side values into the row, such as generated or
            // defaulted ones; AcceptChanges then makes those values its Original version.
            DoGetRowCurrentValues(Row);
            Row.AcceptChanges();
        }

        /// <summary>
        /// Deletes the table row whose columns all match the DataRow's Original values in every
        /// CompareColumns column, with the conditions joined by AND.
        /// </summary>
        protected override void DoDeleteRow(DataRow Row)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DELETE FROM {0} ", EscapeObject(Table.TableName));
            sb.Append(" WHERE ");
            for (int x = 0; x < CompareColumns.Count; x++)
            {
                DataColumn column = (DataColumn)CompareColumns[x];
                if (column.AllowDBNull)
                {
                    // A plain "= ?" never matches NULL, so nullable columns use the null-safe <=>
                    // operator. This lets rows whose original value was NULL still be found.
                    sb.AppendFormat("({0} <=> ?)", EscapeObject(column.ColumnName));
                }
                else
                {
                    sb.AppendFormat("({0} = ?)", EscapeObject(column.ColumnName));
                }
                if (x < CompareColumns.Count - 1)
                {
                    sb.Append(" AND ");
                }
            }

            using (MySqlConnection connection = (MySqlConnection)Database.Connection.GetConnection(Database.Name))
            {
                using (MySqlCommand cmd = new MySqlCommand(sb.ToString(), connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = _commandTimeout;
                    // Original values identify the row as it was loaded or last accepted, one
                    // value per placeholder in the WHERE clause built above. GetColumnValue passes
                    // decimals as double.
                    for (int x = 0; x < CompareColumns.Count; x++)
                    {
                        DataColumn column = (DataColumn)CompareColumns[x];
                        cmd.Parameters.AddWithValue(String.Format("@p{0}", x + 1), GetColumnValue(Row[column.ColumnName, DataRowVersion.Original]));
                    }
                    // Zero affected rows means no row matched the original values; the exception
                    // is thrown before AcceptChanges runs.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        throw new Exception("No rows updated!");
                    }
                    // On a row in the Deleted state, AcceptChanges removes it from its DataTable.
                    Row.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Updates every columns_edit column to its Current value and finds the row by the Original
        /// values of CompareColumns. The SET placeholders come first and the WHERE placeholders
        /// follow, and parameters are added in that same order.
        /// </summary>
        protected override void DoUpdateRow(DataRow Row)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("UPDATE {0} ", EscapeObject(Table.TableName));

            sb.Append("SET ");
            for (int x = 0; x < columns_edit.Count; x++)
            {
                sb.AppendFormat("{0} = ?", EscapeObject((string)columns_edit[x]));

                if (x < columns_edit.Count - 1)
                {
                    sb.Append(", ");
                }
            }
            sb.Append(" WHERE ");
            for (int x = 0; x < CompareColumns.Count; x++)
            {
                DataColumn column = (DataColumn)CompareColumns[x];
                if (column.AllowDBNull)
                {
                    sb.AppendFormat("({0} <=> ?)", EscapeObject(column.ColumnName));
                }
                else
                {
                    sb.AppendFormat("({0} = ?)", EscapeObject(column.ColumnName));
                }
                if (x < CompareColumns.Count - 1)
                {
                    sb.Append(" AND ");
                }
            }

            using (MySqlConnection connection = (MySqlConnection)Database.Connection.GetConnection(Database.Name))
            {
                using (MySqlCommand cmd = new MySqlCommand(sb.ToString(), connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = _commandTimeout;
                    for (int x = 0; x < columns_edit.Count; x++)
                    {
                        cmd.Parameters.AddWithValue(String.Format("@p{0}", x + 1), GetColumnValue(Row[(string)columns_edit[x], DataRowVersion.Current]));
                    }
                    for (int x = 0; x < CompareColumns.Count; x++)
                    {
                        DataColumn column = (DataColumn)CompareColumns[x];
                        // Numbering continues after the SET parameters. With two edit columns and
                        // three compare columns, @p1 and @p2 fill the SET list and @p3 to @p5 fill
                        // the WHERE clause.
                        cmd.Parameters.AddWithValue(String.Format("@p{0}", x + columns_edit.Count + 1), GetColumnValue(Row[column.ColumnName, DataRowVersion.Original]));
                    }
                    // As for insert and delete, no affected row means the row was changed or
                    // removed meanwhile, so the edit is not accepted.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        throw new Exception("No rows updated!");
                    }
                }
            }
            DoGetRowCurrentValues(Row);
            Row.AcceptChanges();
        }

        /// <summary>
        /// Returns a decimal converted to double and any other value unchanged, so 12.50m is passed
        /// as 12.5 and DBNull.Value passes through. The value must not be null because GetType is
        /// called on it; DataRow indexers return DBNull.Value rather than null for missing data.
        /// </summary>
        protected object GetColumnValue(object value)
        {
            if (value.GetType() == typeof(System.Decimal))
            {
                return Convert.ToDouble(value);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Reloads the row from Table by the Current values of its UniqueColumns and copies every
        /// non-read-only column back into it. Without unique columns it does nothing. Any failure
        /// is swallowed and the row keeps its local values. dataLoading is set only for the
        /// duration and is always reset in finally.
        /// </summary>
        protected override void DoGetRowCurrentValues(DataRow Row)
        {
            if (!HasUniqueColumns)
            {
                return;
            }
            dataLoading = true;
            try
            {
                StringBuilder sbt = new StringBuilder();
                sbt.Append("SELECT ");
                for (int x = 0; x < Table.Columns.Count; x++)
                {
                    sbt.AppendFormat("{0}", EscapeObject(Table.Columns[x].ColumnName));

                    if (x < Table.Columns.Count - 1)
                    {
                        sbt.Append(", ");
                    }
                }
                sbt.AppendFormat(" FROM {0} WHERE ", EscapeObject(Table.TableName));
                for (int x = 0; x < UniqueColumns.Count; x++)
                {
                    DataColumn column = (DataColumn)UniqueColumns[x];
                    // Unique columns use plain = rather than <=>, so a NULL key value matches no
                    // row and the row is left as it is.
                    sbt.AppendFormat("{0} = ?", EscapeObject(column.ColumnName));
                    if (x < UniqueColumns.Count - 1)
                    {
                        sbt.Append(" AND ");
                    }
                }

                using (MySqlConnection connection = (MySqlConnection)Database.Connection.GetConnection(Database.Name))
                {
                    using (MySqlCommand cmd = new MySqlCommand(sbt.ToString(), connection))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = _commandTimeout;
                        for (int x = 0; x < UniqueColumns.Count; x++)
                        {
                            DataColumn column = (DataColumn)UniqueColumns[x];
                            cmd.Parameters.AddWithValue(String.Format("@p{0}", x + 1), Row[column.ColumnName, DataRowVersion.Current]);
                        }

                        // SingleRow reads at most one row; if the key matches none, HasRows is
                        // false and nothing is copied.
                        using (MySqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();
                                foreach (DataColumn column in Table.Columns)
                                {
                                    // Read-only columns are skipped because assigning to them
                                    // would throw.
                                    if (!column.ReadOnly)
                                    {
                                        Row[column.ColumnName] = reader[column.ColumnName];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            finally
            {
                dataLoading = false;
            }
        }
    }
}
