/*
 * Fills a DynamicDataSet from SQL Server using SqlText and writes single-row edits back with
 * generated, parameterized INSERT, UPDATE and DELETE statements. Fill also reads the source schema
 * and moves each auto-increment seed past the loaded maximum. A schema failure or more than one
 * result table sets _readOnly. Insert and update send the current values of columns_edit. Update
 * and delete match the row through CompareColumns on original values. After insert or update,
 * DoGetRowCurrentValues re-reads the row by UniqueColumns before AcceptChanges. DateTime values
 * are sent as invariant text with milliseconds.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class SqlClientDataSet : DynamicDataSet
    {
        public SqlClientDataSet()
        {
        }

        public SqlClientDataSet(SqlDatabase database) : base(database)
        {

        }

        protected override void DoFill(System.Data.IDbConnection connection)
        {
            // The query runs on the connection the caller passes in, which is not opened or
            // disposed here, using this set's CommandTimeout.
            using (SqlCommand sql_select = new SqlCommand(SqlText, (SqlConnection)connection))
            {
                sql_select.CommandTimeout = CommandTimeout;
                using (SqlDataAdapter da = new SqlDataAdapter(sql_select))
                {
                    // Fill the table in the dataset
                    if (da.Fill(this) > 0)
                    {
                        // Schema and seed work happens only when Fill loaded at least one row. An
                        // empty result skips it and leaves _readOnly untouched by this step.
                        try
                        {
                            da.FillSchema(this, SchemaType.Source);

                            // Get the Autoincrement SEEDs & Step
                            foreach (DataTable dt in Tables)
                                foreach (DataColumn c in dt.Columns)
                                    if (c.AutoIncrement)
                                    {
                                        
                                        // Example: loaded ids up to 41 with step 1 give seed 42,
                                        // so new rows don't collide with loaded ids. If a table
                                        // holds no values, MAX yields DBNull, the Int64 conversion
                                        // throws, and the catch below takes over.
                                        long max = Convert.ToInt64(dt.Compute(String.Format("MAX({0})", c.ColumnName), String.Empty));
                                        c.AutoIncrementSeed = max + c.AutoIncrementStep;
                                    }

                        }
                        catch
                        {
                            // Any failure while loading the schema or seeding turns the set
                            // read-only instead of failing the fill.
                            _readOnly = true;
                        }
                    }
                    // Several result tables also make the set read-only, because the edit
                    // statements are built against the single Table.
                    if (Tables.Count > 1)
                        _readOnly = true;
                }
            }
        }

        
        protected override void DoInsertRow(System.Data.DataRow Row)
        {
            StringBuilder sb = new StringBuilder();
            // The target is the Owner-qualified table name from GetTableQualifiedName below.
            sb.AppendFormat("INSERT INTO {0} (", GetTableQualifiedName(Table.TableName));

            for (int i = 0; i < columns_edit.Count; i++)
            {
                sb.AppendFormat("{0}", EscapeObject((string)columns_edit[i]));
                if (i < columns_edit.Count - 1)
                    sb.Append(", ");
            }

            sb.Append(") VALUES (");

            for (int i = 0; i < columns_edit.Count; i++)
            {
                // Only the index argument {1} is used, so the placeholders are @p1, @p2, ... in
                // column order. The column name passed as {0} does not appear in the output.
                sb.AppendFormat("@p{1}", EscapeObject((string)columns_edit[i]), i + 1);
                if (i < columns_edit.Count - 1)
                    sb.Append(", ");
            }

            sb.Append(")");

            using (SqlConnection cn = (SqlConnection)Database.Connection.GetConnection(Database.Name))
            {

                using (SqlCommand cmd = new SqlCommand(sb.ToString(), cn))
                {

                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = _commandTimeout;

                    for (int i = 0; i < columns_edit.Count; i++)
                    {
                        // Parameter i+1 takes column i's current value, matching the placeholder
                        // order. Columns a and b give INSERT INTO t (a, b) VALUES (@p1, @p2) with
                        // @p1 = a and @p2 = b.
                        Object val = Row[(string)columns_edit[i], DataRowVersion.Current];
                        // A DateTime is sent as invariant "yyyy-MM-dd HH:mm:ss.fff" text instead
                        // of a typed value, so culture settings don't change the format.
                        if (val is DateTime)
                            cmd.Parameters.AddWithValue(String.Format("@p{0}", i + 1),
                                Convert.ToDateTime(val).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                        else
                            cmd.Parameters.AddWithValue(String.Format("@p{0}", i + 1), val);
                    }

                    // With zero affected rows this throws before AcceptChanges, so the row keeps
                    // its pending insert state.
                    if (cmd.ExecuteNonQuery() == 0)
                        throw new System.Exception("No rows updated!");

                    // Re-reading the stored row copies server-side values into the row before it
                    // is accepted.
                    DoGetRowCurrentValues(Row);

                    Row.AcceptChanges();
                }
            }
        }

        protected override void DoDeleteRow(System.Data.DataRow Row)
        {
            StringBuilder sb = new StringBuilder();
            // Deletes are matched on all CompareColumns with their original values, and no row
            // limit is added.
            sb.AppendFormat("DELETE FROM {0} ", GetTableQualifiedName(Table.TableName));
            // This must use ONLY the key columns unique index if available!
            sb.Append(" WHERE ");
            // The WHERE clause matches on original values. For nullable columns, NULL matches
            // only when the original value is NULL too.
            for (int i = 0; i < CompareColumns.Count; i++)
            {
                DataColumn c = (DataColumn)CompareColumns[i];
                // Columns a (nullable) and b give WHERE (a = @p1 OR (a IS NULL AND @p1 IS NULL))
                // AND (b = @p2).
                if (c.AllowDBNull)
                    sb.AppendFormat("({0} = @p{1} OR ({0} IS NULL AND @p{1} IS NULL))", EscapeObject(c.ColumnName), i + 1);
                else
                    sb.AppendFormat("({0} = @p{1})", EscapeObject(c.ColumnName), i + 1);

                if (i < CompareColumns.Count - 1)
                    sb.Append(" AND ");
            }

            using (SqlConnection cn = (SqlConnection)Database.Connection.GetConnection(Database.Name))
            {

                using (SqlCommand cmd = new SqlCommand(sb.ToString(), cn))
                {

                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = _commandTimeout;

                    for (int i = 0; i < CompareColumns.Count; i++)
                    {

                        DataColumn f = (DataColumn)CompareColumns[i];
                        // Original values are used because the match must hit what was loaded, and
                        // a deleted row only exposes its original version.
                        Object val = Row[f.ColumnName, DataRowVersion.Original];
                        if (val is DateTime)
                            cmd.Parameters.AddWithValue(String.Format("@p{0}", i + 1),
                                Convert.ToDateTime(val).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                        else
                            cmd.Parameters.AddWithValue(String.Format("@p{0}", i + 1),
                                Row[f.ColumnName, DataRowVersion.Original]);
                    }

                    // Zero affected rows throws, leaving the row marked deleted but not removed.
                    if (cmd.ExecuteNonQuery() == 0)
                        throw new System.Exception("No rows updated!");

                    // AcceptChanges on a deleted row removes it from the table.
                    Row.AcceptChanges();
                }
            }
        }

        protected override void DoUpdateRow(System.Data.DataRow Row)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("UPDATE {0} ", GetTableQualifiedName(Table.TableName));
            sb.Append("SET ");

            for (int i = 0; i < columns_edit.Count; i++)
            {
                // The SET list takes @p1 up to @pN, where N is columns_edit.Count.
                sb.AppendFormat("{0} = @p{1}", EscapeObject((string)columns_edit[i]), i + 1);
                if (i < columns_edit.Count - 1)
                    sb.Append(", ");
            }

            sb.Append(" WHERE ");
            for (int i = 0; i < CompareColumns.Count; i++)
            {
                DataColumn c = (DataColumn)CompareColumns[i];
                if (c.AllowDBNull)
                    sb.AppendFormat("({0} = @p{1} OR ({0} IS NULL AND @p{1} IS NULL))", EscapeObject(c.ColumnName), i + columns_edit.Count + 1);
                else
                    sb.AppendFormat("({0} = @p{1})", EscapeObject(c.ColumnName), i + columns_edit.Count + 1);

                if (i < CompareColumns.Count - 1)
                    sb.Append(" AND ");
            }

            using (SqlConnection cn = (SqlConnection)Database.Connection.GetConnection(Database.Name))
            {

                using (SqlCommand cmd = new SqlCommand(sb.ToString(), cn))
                {

                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = _commandTimeout;

                    for (int i = 0; i < columns_edit.Count; i++)
                    {
                        Object val = Row[(string)columns_edit[i], DataRowVersion.Current];
                        if (val is DateTime)
                            cmd.Parameters.AddWithValue(String.Format("@p{0}", i + 1),
                                Convert.ToDateTime(val).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                        else
                            cmd.Parameters.AddWithValue(String.Format("@p{0}", i + 1), val);
                    }

                    // Original values are bound at the same offset as their WHERE placeholders,
                    // after all current values for SET.
                    for (int i = 0; i < CompareColumns.Count; i++)
                    {

                        DataColumn f = (DataColumn)CompareColumns[i];
                        Object val = Row[f.ColumnName, DataRowVersion.Original];
                        if (val is DateTime)
                            cmd.Parameters.AddWithValue(String.Format("@p{0}", i + columns_edit.Count + 1),
                                Convert.ToDateTime(val).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                        else
                            cmd.Parameters.AddWithValue(String.Format("@p{0}", i + columns_edit.Count + 1),
                                Row[f.ColumnName, DataRowVersion.Original]);
                    }

                    // As for insert and delete, no affected row means the row was changed or
                    // removed meanwhile, so the edit is not accepted.
                    if (cmd.ExecuteNonQuery() == 0)
                        throw new System.Exception("No rows updated!");

                    // The row is re-read before acceptance so it holds what the server stored.
                    DoGetRowCurrentValues(Row);

                    Row.AcceptChanges();
                }
            }
        }

        protected override void DoGetRowCurrentValues(System.Data.DataRow Row)
        {
            // Without unique columns there is no reliable way to find the row again, so the local
            // values stand.
            if (!HasUniqueColumns)
                return;

            // We don't want the data loaded event fired when we load new values into the data row.
            dataLoading = true;

            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT ");

                for (int i = 0; i < Table.Columns.Count; i++)
                {
                    sb.AppendFormat("{0}", EscapeObject(Table.Columns[i].ColumnName));
                    if (i < Table.Columns.Count - 1)
                        sb.Append(", ");
                }

                sb.AppendFormat(" FROM {0} WHERE ", GetTableQualifiedName(Table.TableName));

                // The lookup uses plain equality on the unique columns, with no NULL handling as
                // in the edit statements.
                for (int i = 0; i < UniqueColumns.Count; i++)
                {
                    DataColumn f = (DataColumn)UniqueColumns[i];
                    sb.AppendFormat("{0} = @p{1}", EscapeObject(f.ColumnName), i + 1);
                    if (i < UniqueColumns.Count - 1)
                        sb.Append(" AND ");
                }

                using (SqlConnection cn = (SqlConnection)Database.Connection.GetConnection(Database.Name))
                {

                    using (SqlCommand cmd = new SqlCommand(sb.ToString(), cn))
                    {

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = _commandTimeout;

                        for (int i = 0; i < UniqueColumns.Count; i++)
                        {
                            DataColumn f = (DataColumn)UniqueColumns[i];
                            // Current values are used, so an update that changed a key column
                            // still finds the row under its new key.
                            cmd.Parameters.AddWithValue(String.Format("@p{0}", i + 1),
                                Row[f.ColumnName, DataRowVersion.Current]);
                        }

                        // SingleRow reads at most the first match. No match leaves the row
                        // unchanged.
                        using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (dr.HasRows)
                            {
                                dr.Read();

                                // Read-only columns are skipped because assigning to them on a
                                // DataRow throws.
                                foreach (DataColumn i in Table.Columns)
                                    if (!i.ReadOnly)
                                        Row[i.ColumnName] = dr[i.ColumnName];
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
                // The flag is reset even on failure. The empty catch means a failed re-read keeps
                // the local values, and the caller still goes on to AcceptChanges.
                dataLoading = false;
            }
        }

        private string GetTableQualifiedName(string tableName)
        {
            // An empty or null Owner gives just the escaped table name. Owner o and table T give
            // EscapeObject(o) + "." + EscapeObject(T).
            if (Owner != null && Owner.Length > 0)
                return String.Format("{0}.{1}", EscapeObject(Owner), EscapeObject(tableName));
            else
                return String.Format("{0}", EscapeObject(tableName));
        }
    }
}
