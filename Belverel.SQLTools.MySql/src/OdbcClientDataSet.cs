/*
 * Loads query results into a DataSet through ODBC and writes single-row inserts, updates and
 * deletes back to MySQL, quoting identifiers with backticks. DoFill fills the tables and then
 * tries to read the source schema. If that fails, or the query returned more than one table, the
 * set is marked read-only. Each write builds SQL with positional ? markers from columns_edit and
 * CompareColumns, runs it on a connection obtained for that statement, re-reads the row through
 * DoGetRowCurrentValues and accepts the changes. Parameters must be added in the same order as
 * their markers, because OdbcCommand binds by position and ignores the @p names.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Text;

using Belverel.SQLTools;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MySql
{
    public class OdbcClientDataSet : DynamicDataSet
    {
        /// <summary>
        /// PREFIX and POSTFIX are both the backtick, MySQL's identifier quote.
        /// </summary>
        public OdbcClientDataSet() { POSTFIX = "`"; PREFIX = "`";}

        public OdbcClientDataSet(SqlDatabase database) : base(database) { POSTFIX = "`"; PREFIX = "`";}

        protected override void DoFill(IDbConnection connection)
        {
            using (OdbcCommand command = new OdbcCommand(SqlText, (OdbcConnection)connection))
            {
                command.CommandTimeout = CommandTimeout;

                using (OdbcDataAdapter a = new OdbcDataAdapter(command))
                {
                    //Populate the schema, specialised MySql Odbc drivers struggle with this.
                    if (a.Fill(this) > 0)
                    {
                        try
                        {
                            // SchemaType.Source brings in the source table's key and
                            // auto-increment settings, which Fill alone does not apply.
                            a.FillSchema(this, SchemaType.Source);

                            foreach (DataTable tab in Tables)
                            {
                                foreach (DataColumn col in tab.Columns)
                                {
                                    if ((col.AutoIncrement))
                                    {
                                        // The seed is moved past the largest loaded value so that
                                        // new rows get no clashing keys. For example, MAX(id) = 41
                                        // with a step of 1 gives a seed of 42. If Compute returns
                                        // DBNull, Convert.ToInt64 throws and the catch below
                                        // applies.
                                        Int64 nextValue = Convert.ToInt64(tab.Compute(String.Format("MAX({0})", col.ColumnName), string.Empty));
                                        col.AutoIncrementSeed = (nextValue + col.AutoIncrementStep);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // Any failure while reading the schema or reseeding leaves the set
                            // readable but not editable.
                            _readOnly = true;
                        }
                    }

                    // Several result tables cannot be written back through the single Table, so
                    // the set becomes read-only.
                    if (Tables.Count > 1)
                        _readOnly = true;
                }
            }
        }

        protected override void DoInsertRow(DataRow Row)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("INSERT INTO {0} (", EscapeObject(Table.TableName));
            // The column list follows columns_edit order. The VALUES markers and the parameters
            // below must use the same order.
            for (int i = 0; i < columns_edit.Count; i++)
            {
                sql.AppendFormat("{0}", EscapeObject((string)columns_edit[i]));
                if (i < columns_edit.Count - 1)
                    sql.Append(", ");
            }
            sql.Append(") VALUES (");
            for (int i = 0; i < columns_edit.Count; i++)
            {
                sql.AppendFormat("?", EscapeObject((string)columns_edit[i]), i + 1);
                if (i < columns_edit.Count - 1)
                    sql.Append(", ");
            }
            sql.Append(")");

            // The using block disposes the connection after each statement, so no connection is
            // kept between edits.
            using (var conn = (OdbcConnection)Database.Connection.GetConnection(Database.Name))
            {
                using (OdbcCommand command = new OdbcCommand(sql.ToString(), conn))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = _commandTimeout;

                    int i;
                    // The names @p1, @p2 and so on are labels only. Position i matches the i-th ?
                    // marker.
                    for (i = 0; i < columns_edit.Count; i++)
                        command.Parameters.AddWithValue(String.Format("@p{0}", i + 1), Row[(string)columns_edit[i], DataRowVersion.Current]);

                    int rowsaffected = command.ExecuteNonQuery();

                    // Throwing here skips AcceptChanges, so the row keeps its Added state.
                    if (rowsaffected == 0)
                        throw new Exception("No rows updated!");
                }
            }

            // Reloads the row from the server so that generated values such as an auto-increment
            // key appear locally. This does nothing if there are no unique columns.
            DoGetRowCurrentValues(Row);

            Row.AcceptChanges();
        }

        protected override void DoDeleteRow(DataRow Row)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("DELETE FROM {0} ", EscapeObject(Table.TableName));
            sql.Append(" WHERE ");

            // The row is matched on every compare column. For example, a non-null id and a
            // nullable name give "WHERE (`id` = ?) AND (`name` <=> ?)".
            for (int i = 0; i < CompareColumns.Count; i++)
            {
                DataColumn col = (DataColumn)CompareColumns[i];

                // A nullable column uses the null-safe comparison, because "= NULL" is
                // never true in SQL.
                if (col.AllowDBNull)
                {
                    sql.AppendFormat("({0} <=> ?)", EscapeObject(col.ColumnName), i + 1);
                }
                else
                {
                    sql.AppendFormat("({0} = ?)", EscapeObject(col.ColumnName), i + 1);
                }

                if (i < CompareColumns.Count - 1)
                    sql.Append(" AND ");
            }

            using (var conn = (OdbcConnection)Database.Connection.GetConnection(Database.Name))
            {
                using (OdbcCommand command = new OdbcCommand(sql.ToString(), conn))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = _commandTimeout;

                    int i;
                    DataColumn col;

                    for (i = 0; i < CompareColumns.Count; i++)
                    {
                        col = (DataColumn)CompareColumns[i];
                        // Original values are used because a deleted row's Current version cannot
                        // be read, and the match must be against what was loaded.
                        command.Parameters.AddWithValue(String.Format("@p{0}", i + 1), GetColumnValue(Row[col.ColumnName, DataRowVersion.Original]));
                    }

                    int rowsaffected = command.ExecuteNonQuery();

                    if (rowsaffected == 0)
                        throw new Exception("No rows updated!");

                    // AcceptChanges on a deleted row removes it from the table.
                    Row.AcceptChanges();
                }
            }
        }

        protected override void DoUpdateRow(DataRow Row)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("UPDATE {0} ", EscapeObject(Table.TableName));
            sql.Append("SET ");

            // SET markers take parameters 1 to columns_edit.Count. The WHERE markers continue
            // after them.
            for (int i = 0; i < columns_edit.Count; i++)
            {
                sql.AppendFormat("{0} = ?", EscapeObject((string)columns_edit[i]), i + 1);

                if (i < columns_edit.Count - 1)
                    sql.Append(", ");
            }

            sql.Append(" WHERE ");

            // With 2 edited columns and 1 compare column, the SET part uses @p1 and @p2 and the
            // WHERE part uses @p3.
            for (int i = 0; i < CompareColumns.Count; i++)
            {
                DataColumn col = (DataColumn)CompareColumns[i];

                if (col.AllowDBNull)
                {
                    sql.AppendFormat("({0} <=> ?)", EscapeObject(col.ColumnName), (i + columns_edit.Count) + 1);
                }
                else
                {
                    sql.AppendFormat("({0} = ?)", EscapeObject(col.ColumnName), (i + columns_edit.Count) + 1);
                }

                if (i < CompareColumns.Count - 1)
                    sql.Append(" AND ");
            }

            using (var conn = (OdbcConnection)Database.Connection.GetConnection(Database.Name))
            {
                using (OdbcCommand command = new OdbcCommand(sql.ToString(), conn))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = _commandTimeout;

                    for (int i = 0; i < columns_edit.Count; i++)
                    {
                        // SET values come from the Current version, passed through GetColumnValue.
                        command.Parameters.AddWithValue(String.Format("@p{0}", i + 1), GetColumnValue(Row[(string)columns_edit[i], DataRowVersion.Current]));
                    }

                    for (int i = 0; i < CompareColumns.Count; i++)
                    {
                        DataColumn col = (DataColumn)CompareColumns[i];
                        // WHERE values come from the Original version, so the update matches the
                        // row as it was loaded.
                        command.Parameters.AddWithValue(String.Format("@p{0}", (i + columns_edit.Count) + 1), GetColumnValue(Row[col.ColumnName, DataRowVersion.Original]));
                    }

                    // The affected count is not checked here, unlike insert and delete, so an
                    // update that matches no row raises nothing.
                    command.ExecuteNonQuery();
                }
            }

            DoGetRowCurrentValues(Row);

            Row.AcceptChanges();
        }

        /// <summary>
        /// Converts a decimal to double before it is bound. For example, 12.50m becomes 12.5. Every
        /// other type, DBNull included, is returned unchanged.
        /// </summary>
        protected object GetColumnValue(object value)
        {
            if (value.GetType() == typeof(decimal))
                return Convert.ToDouble(value);

            return value;
        }

        protected override void DoGetRowCurrentValues(DataRow Row)
        {
            // Without unique columns the row cannot be found again, so the local values stay as
            // they are.
            if (!HasUniqueColumns)
                return;

            // dataLoading stays raised for the whole reload, and the finally block clears it even
            // if the reload fails.
            dataLoading = true;

            // Any error during the reload is swallowed, and the row keeps its local values.
            try
            {
                StringBuilder sql = new StringBuilder();
                sql.Append("SELECT ");

                for (int i = 0; i < Table.Columns.Count; i++)
                {
                    sql.AppendFormat("{0}", EscapeObject(Table.Columns[i].ColumnName));
                    if (i < Table.Columns.Count - 1)
                        sql.Append(", ");
                }

                sql.AppendFormat(" FROM {0} WHERE ", EscapeObject(Table.TableName));

                // Unique columns are matched with plain =, so a row whose unique value is null is
                // not found and nothing is copied.
                for (int i = 0; i < UniqueColumns.Count; i++)
                {
                    DataColumn col = (DataColumn)UniqueColumns[i];
                    sql.AppendFormat("{0} = ?", EscapeObject(col.ColumnName), i + 1);
                    if (i < UniqueColumns.Count - 1)
                        sql.Append(" AND ");
                }

                using (var conn = (OdbcConnection)Database.Connection.GetConnection(Database.Name))
                {
                    using (OdbcCommand command = new OdbcCommand(sql.ToString(), conn))
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandTimeout = _commandTimeout;

                        for (int i = 0; i < UniqueColumns.Count; i++)
                        {
                            DataColumn col = (DataColumn)UniqueColumns[i];
                            // The Current values are used, since the row has just been written
                            // with them.
                            command.Parameters.AddWithValue(String.Format("@p{0}", i + 1), Row[col.ColumnName, DataRowVersion.Current]);
                        }

                        // SingleRow reads only the first match. If there is no match, HasRows is
                        // false and the row is left untouched.
                        using (OdbcDataReader r = command.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (r.HasRows)
                            {
                                r.Read();
                                foreach (DataColumn col in Table.Columns)
                                {
                                    // Read-only columns are skipped, because assigning them on a
                                    // row that is already in a table throws.
                                    if (!col.ReadOnly)
                                    {
                                        Row[col.ColumnName] = r[col.ColumnName];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                dataLoading = false;
            }
        }

    }
}
