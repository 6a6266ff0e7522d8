/*
 * Turns edits to a query result into parameterized INSERT, UPDATE and DELETE statements run
 * through an ADO.NET provider factory. DoFill loads the query on the caller's connection and, when
 * rows come back, reads the source schema so that keys and auto-increment columns are known. Each
 * write opens its own connection from ConnectionString and builds SQL with names quoted by
 * EscapeObject and parameters named p1, p2 and so on through ParameterMarker. It then accepts the
 * row's changes. A row is found by its unique columns when the schema has any, and otherwise by
 * every comparable column. After inserts and updates, DoGetRowCurrentValues re-reads the row so
 * values set by the server show up.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Data.Common;
using System.Data;
using Belverel.DataSync.Providers.Ado;

namespace Belverel.DataSync.Studio.SqlQueryTool
{
    class GenericClientDataSet : DynamicDataSet
    {
        public AdoDbProviderFactory ProviderFactory { get; private set; }
        public string ConnectionString { get; private set; }

        /// <summary>
        /// The quote characters and parameter marker follow the provider's SQL dialect and replace
        /// the base defaults.
        /// </summary>
        public GenericClientDataSet(AdoDbProviderFactory providerFactory, string connectionString, string startQuoteChar, string endQuoteChar, string parameterMarker)
        {
            ProviderFactory = providerFactory;
            ConnectionString = connectionString;

            base.StartQuoteChar = startQuoteChar;
            base.EndQuoteChar = endQuoteChar;
            base.ParameterMarker = parameterMarker;
        }

        /// <summary>
        /// Fills the set with the command's result. The schema is loaded only when at least one row
        /// came back, and if that step throws, the result becomes read-only. A result with more
        /// than one table is also read-only, because the writers act on the first table alone.
        /// </summary>
        protected override void DoFill(DbConnection connection)
        {
            using (DbCommand command = ProviderFactory.CreateCommand(CommandText, connection))
            {
                command.CommandTimeout = CommandTimeout;
                using (DbDataAdapter da = ProviderFactory.CreateDataAdapter(command))
                {
                    if (da.Fill(this) > 0)
                    {
                        try
                        {
                            // Attempt to load the schema.
                            da.FillSchema(this, SchemaType.Source);

                            // Fix any AutoIncrementSeeds
                            foreach (DataTable t in Tables)
                                foreach (DataColumn c in t.Columns)
                                    if (c.AutoIncrement)
                                    {
                                        // Seeds each auto-increment column past the highest loaded
                                        // value so new local rows don't repeat it: a maximum of 41
                                        // with a step of 1 gives a seed of 42.
                                        long max = Convert.ToInt64(t.Compute(string.Format("MAX({0})", c.ColumnName), string.Empty));
                                        c.AutoIncrementSeed = max + c.AutoIncrementStep;
                                    }

                        }
                        catch
                        {
                            ReadOnly = true;
                        }
                    }

                    if (Tables.Count > 1)
                        ReadOnly = true;
                }
            }
        }

        protected override void DoInsertRow(DataRow Row)
        {
            StringBuilder sql = new StringBuilder();

            sql.AppendFormat("INSERT INTO {0} (", EscapeObject(Owner, Table.TableName));

            for (int i = 0; i < columns_edit.Count; i++)
            {
                sql.AppendFormat("{0}", EscapeObject(columns_edit[i]));
                if (i < (columns_edit.Count - 1))
                    sql.Append(", ");
            }

            sql.Append(") VALUES (");

            for (int i = 0; i < columns_edit.Count; i++)
            {
                sql.AppendFormat(string.Format(ParameterMarker, SqlParameterName(i + 1)));
                if (i < (columns_edit.Count - 1))
                    sql.Append(", ");
            }

            sql.Append(")");

            using (DbConnection con = ProviderFactory.GetConnection(ConnectionString))
            {
                if (con.State != ConnectionState.Open) { con.Open(); }

                using (DbCommand cmd = ProviderFactory.CreateCommand(sql.ToString(), con))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = CommandTimeout;

                    for (int i = 0; i < columns_edit.Count; i++)
                    {
                        cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(i + 1), GetColumnValue(Row[columns_edit[i], DataRowVersion.Current])));
                    }

                    // Logs the statement text; the parameter values are not part of it.
                    Trace.TraceInformation(cmd.CommandText);

                    if (cmd.ExecuteNonQuery() == 0)
                        throw new Exception("No rows updated!");
                }
            }

            DoGetRowCurrentValues(Row);
            Row.AcceptChanges();
        }

        protected override void DoDeleteRow(DataRow Row)
        {
            StringBuilder sql = new StringBuilder();

            sql.AppendFormat("DELETE FROM {0} ", EscapeObject(Owner, Table.TableName));

            sql.Append(" WHERE ");

            if (UniqueColumns.Count > 0)
            {
                for (int i = 0; i < UniqueColumns.Count; i++)
                {
                    DataColumn c = UniqueColumns[i];
                    if (c.AllowDBNull && Row[c.ColumnName, DataRowVersion.Original] is DBNull)
                    {
                        // A NULL key value is matched with IS NULL and takes no parameter.
                        sql.AppendFormat("{0} IS NULL", EscapeObject(c.ColumnName));
                    }
                    else
                    {
                        sql.AppendFormat("{0} = {1}", EscapeObject(c.ColumnName), string.Format(ParameterMarker, SqlParameterName(i + 1)));
                    }

                    if (i < (UniqueColumns.Count - 1))
                        sql.Append(" AND ");
                }
            }
            else
            {
                for (int i = 0; i < CompareColumns.Count; i++)
                {
                    DataColumn c = CompareColumns[i];
                    if (c.AllowDBNull && Row[c.ColumnName, DataRowVersion.Original] is DBNull)
                    {
                        sql.AppendFormat("({0} IS NULL)", EscapeObject(c.ColumnName));
                    }
                    else
                    {
                        sql.AppendFormat("({0} = {1})", EscapeObject(c.ColumnName), string.Format(ParameterMarker, SqlParameterName(i + 1)));
                    }

                    if (i < (CompareColumns.Count - 1))
                        sql.Append(" AND ");
                }
            }

            using (DbConnection con = ProviderFactory.GetConnection(ConnectionString))
            {
                if (con.State != ConnectionState.Open) { con.Open(); }

                using (DbCommand cmd = ProviderFactory.CreateCommand(sql.ToString(), con))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = CommandTimeout;
                    // Parameters are added in the same column order as their markers, which
                    // matters when the marker is a bare "?".
                    if (UniqueColumns.Count > 0)
                    {
                        for (int i = 0; i < UniqueColumns.Count; i++)
                        {
                            DataColumn c = UniqueColumns[i];
                            if (!(Row[c.ColumnName, DataRowVersion.Original] is DBNull))
                                cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(i + 1), GetColumnValue(Row[c.ColumnName, DataRowVersion.Original])));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < CompareColumns.Count; i++)
                        {
                            DataColumn c = CompareColumns[i];
                            if (!(Row[c.ColumnName, DataRowVersion.Original] is DBNull))
                                cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(i + 1), GetColumnValue(Row[c.ColumnName, DataRowVersion.Original])));
                        }
                    }

                    Trace.TraceInformation(cmd.CommandText);

                    if (cmd.ExecuteNonQuery() == 0)
                        throw new Exception("No rows updated!");
                }
            }

            Row.AcceptChanges();
        }

        protected override void DoUpdateRow(DataRow Row)
        {
            StringBuilder sql = new StringBuilder();

            sql.AppendFormat("UPDATE {0} ", EscapeObject(Owner, Table.TableName));
            sql.Append("SET ");

            for (int i = 0; i < columns_edit.Count; i++)
            {
                sql.AppendFormat("{0} = {1}", EscapeObject(columns_edit[i]), string.Format(ParameterMarker, SqlParameterName(i + 1)));
                if (i < (columns_edit.Count - 1))
                    sql.Append(", ");
            }

            sql.Append(" WHERE ");

            if (UniqueColumns.Count > 0)
            {
                for (int i = 0; i < UniqueColumns.Count; i++)
                {
                    DataColumn c = UniqueColumns[i];
                    if (c.AllowDBNull && Row[c.ColumnName, DataRowVersion.Original] is DBNull)
                    {
                        // A NULL key value is matched with IS NULL and takes no parameter.
                        sql.AppendFormat("{0} IS NULL", EscapeObject(c.ColumnName));
                    }
                    else
                    {
                        sql.AppendFormat("{0} = {1}", EscapeObject(c.ColumnName), string.Format(ParameterMarker, SqlParameterName(i + columns_edit.Count + 1)));
                    }
                    if (i < (UniqueColumns.Count - 1))
                        sql.Append(" AND ");
                }
            }
            else
            {
                for (int i = 0; i < CompareColumns.Count; i++)
                {
                    DataColumn c = CompareColumns[i];
                    if (c.AllowDBNull && Row[c.ColumnName, DataRowVersion.Original] is DBNull)
                    {
                        sql.AppendFormat("({0} IS NULL)", EscapeObject(c.ColumnName));
                    }
                    else
                    {
                        sql.AppendFormat("({0} = {1})", EscapeObject(c.ColumnName), string.Format(ParameterMarker, SqlParameterName(i + columns_edit.Count + 1)));
                    }

                    if (i < (CompareColumns.Count - 1))
                        sql.Append(" AND ");
                }
            }

            using (DbConnection con = ProviderFactory.GetConnection(ConnectionString))
            {
                if (con.State != ConnectionState.Open) { con.Open(); }

                using (DbCommand cmd = ProviderFactory.CreateCommand(sql.ToString(), con))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = CommandTimeout;

                    // Parameters are added in marker order, with the SET values first and the
                    // WHERE values after them.
                    for (int i = 0; i < columns_edit.Count; i++)
                    {
                        cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(i + 1), GetColumnValue(Row[columns_edit[i], DataRowVersion.Current])));
                    }

                    if (UniqueColumns.Count > 0)
                    {
                        for (int i = 0; i < UniqueColumns.Count; i++)
                        {
                            DataColumn c = UniqueColumns[i];
                            if (!(Row[c.ColumnName, DataRowVersion.Original] is DBNull))
                                cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(i + columns_edit.Count + 1), GetColumnValue(Row[c.ColumnName, DataRowVersion.Original])));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < CompareColumns.Count; i++)
                        {
                            DataColumn c = CompareColumns[i];
                            if (!(Row[c.ColumnName, DataRowVersion.Original] is DBNull))
                                cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(i + columns_edit.Count + 1), GetColumnValue(Row[c.ColumnName, DataRowVersion.Original])));
                        }
                    }

                    Trace.TraceInformation(cmd.CommandText);

                    cmd.ExecuteNonQuery();
                }
            }

            DoGetRowCurrentValues(Row);
            Row.AcceptChanges();
        }

        /// <summary>
        /// Converts a cell value into what is sent as a parameter. Null becomes DBNull, a
        /// DateTimeOffset becomes its UTC DateTime, a Date becomes its "o" formatted string, and a
        /// DateTime becomes invariant text with milliseconds. JSON or XML types become a string,
        /// and anything else passes through unchanged.
        /// </summary>
        protected object GetColumnValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }

            Type t = value.GetType();
            if (t == typeof(DateTimeOffset))
            {
                return DataSchemaTypeConverter.ConvertTo<DateTimeOffset>(value).UtcDateTime;
            }
            if (t == typeof(Date))
            {
                return DataSchemaTypeConverter.ConvertTo<Date>(value).ToString("o");
            }
            if (t == typeof(DateTime))
            {
                // Drop the 'Z' Kind specifier to make the time publish local to the SQL Server.
                // If the 'Z' specifier is present then it's going to publish the UTC time.
                // Also drop 'Z' from the seconds to ensure SQL doesn't mess up the milliseconds
                return DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
            }
            if (DataTypeConverter.IsJsonOrXmlType(t))
            {
                return DataSchemaTypeConverter.ConvertTo<string>(value);
            }
            return value;
        }

        /// <summary>
        /// Reloads the row from the database, matched by the current values of its unique columns,
        /// so the server's values replace the local ones; without unique columns nothing happens.
        /// dataLoading is set throughout so that writing into the row doesn't trigger another
        /// update. Only the first returned row is read, and read-only columns are left alone. Any
        /// failure ends the refresh silently, and the caller still accepts the row.
        /// </summary>
        protected override void DoGetRowCurrentValues(DataRow Row)
        {
            if (HasUniqueColumns == false)
                return;

            dataLoading = true;

            try
            {
                StringBuilder sql = new StringBuilder();

                sql.Append("SELECT ");

                for (int i = 0; i < Table.Columns.Count; i++)
                {
                    sql.AppendFormat("{0}", EscapeObject(Table.Columns[i].ColumnName));
                    if (i < (Table.Columns.Count - 1))
                        sql.Append(", ");
                }

                sql.AppendFormat(" FROM {0} WHERE ", EscapeObject(Owner, Table.TableName));

                for (int i = 0; i < UniqueColumns.Count; i++)
                {
                    DataColumn c = UniqueColumns[i];
                    sql.AppendFormat("{0} = {1}", EscapeObject(c.ColumnName), string.Format(ParameterMarker, SqlParameterName(i + 1)));
                    if (i < (UniqueColumns.Count - 1))
                        sql.Append(" AND ");
                }

                using (DbConnection con = ProviderFactory.GetConnection(ConnectionString))
                {
                    if (con.State != ConnectionState.Open) { con.Open(); }

                    using (DbCommand cmd = ProviderFactory.CreateCommand(sql.ToString(), con))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = CommandTimeout;

                        for (int i = 0; i < UniqueColumns.Count; i++)
                        {
                            DataColumn c = UniqueColumns[i];
                            cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(SqlParameterName(i + 1), GetColumnValue(Row[c.ColumnName, DataRowVersion.Current])));
                        }

                        using (DbDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (dr.HasRows)
                            {
                                dr.Read();
                                foreach (DataColumn c in Table.Columns)
                                {
                                    if (c.ReadOnly == false)
                                        Row[c.ColumnName] = dr[c.ColumnName];
                                }
                            }
                        }
                    }
                }
            }
            catch { return; }
            finally
            {
                dataLoading = false;
            }
        }

        /// <summary>
        /// Quotes owner and name separately, so dbo and Orders with backticks give `dbo`.`Orders`;
        /// with no owner, only the name is quoted.
        /// </summary>
        protected string EscapeObject(string owner, string name)
        {
            if (!string.IsNullOrEmpty(owner))
                return string.Format("{0}{1}{2}.{3}{4}{5}", StartQuoteChar, owner, EndQuoteChar, StartQuoteChar, name, EndQuoteChar);

            return EscapeObject(name);
        }

        protected override string EscapeObject(string name)
        {
            return string.Format("{0}{1}{2}", StartQuoteChar, name, EndQuoteChar);
        }

        /// <summary>
        /// Index 3 gives "p3"; every caller starts numbering at 1.
        /// </summary>
        static string SqlParameterName(int index)
        {
            return string.Format("p{0}", index);
        }
    }
}
