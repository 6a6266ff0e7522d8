/*
 * Applies single DataRow changes to a SQL destination table by building parameterised INSERT,
 * UPDATE and DELETE text and running it on a new provider connection for each row. SelectedFields
 * supplies the columns that are written. PrimaryKeys identifies the row, or SelectedColumns when
 * the table has no keys. Placeholders are numbered from 1 through ParamLocalName and shaped by the
 * GetSafeParamName format, and values are bound in the same order. After each statement runs, the
 * row's changes are accepted; insert and update also call OnInsertLast first.
 */
using System;
using System.Text;
using System.Data;
using System.Diagnostics;

using Belverel.DataSync.Engine;

internal sealed class SqlTableWriter : TableWriterBase
{
    /// <summary>
    /// Build the Insert SQL Statement and mark the row as Inserted
    /// </summary>
    /// <param name="r">The DataRow to Insert</param>
    protected override void Insert(DataRow r)
    {
        StringBuilder strSql = new StringBuilder();

        // The table name is schema-qualified and quoted by GetQuotedTableName.
        strSql.AppendFormat("INSERT INTO {0} (", this.GetQuotedTableName(SchemaName, SchemaTable.TableName));

        // Writes the quoted column list, with a comma after every column except the last, so
        // fields A, B, C give three quoted names joined by two commas.
        for (var col = 0; col < SelectedFields.Count; col++)
        {
            // Column Definition, Quoted field name
            strSql.AppendFormat("{0}", GetQuotedColumname(SelectedFields[col]));

            // Separator
            if (col < SelectedFields.Count - 1)
            {
                strSql.Append(",");
            }
        }

        strSql.Append(") VALUES (");

        // Placeholders run from 1 to the field count and match the parameter names bound below;
        // GetSafeParamName supplies a format with {0} for that name.
        for (var col = 0; col < SelectedFields.Count; col++)
        {
            // Column Value
            strSql.AppendFormat(string.Format(GetSafeParamName(), ParamLocalName(col + 1)));

            // Separator
            if (col < SelectedFields.Count - 1)
            {
                strSql.Append(",");
            }
        }

        // Finish off the SQL Statement.
        strSql.Append(')');

        // Each row gets its own connection, which is opened only if the provider returned it
        // closed.
        using (var conn = this.GetDbProvider().CreateConnection(ConnectionString))
        {
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            using (var cmd = this.GetDbProvider().CreateCommand(strSql.ToString(), conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = CommandTimeout;

                for (var col = 0; col < SelectedFields.Count; col++)
                {
                    // Inserted values come from the row's Current version, which holds its edited
                    // values.
                    cmd.Parameters.Add(this.GetDbProvider().CreateParameter(ParamLocalName(col + 1), this.GetSafeValue(r[SelectedFields[col], DataRowVersion.Current])));
                }

                Trace.TraceInformation(cmd.CommandText);

                // Zero affected rows raises an exception before OnInsertLast and AcceptChanges, so
                // the row keeps its pending state.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw new Exception(Resources.SDS_EX_NO_INSERT);
                }
            }
        }

        OnInsertLast(r);

        r.AcceptChanges();
    }

    /// <summary>
    /// Build and run the Delete statement for the Datarow row.
    /// </summary>
    /// <param name="r">The DataRow to Delete</param>
    protected override void Delete(DataRow r)
    {
        var strSql = new StringBuilder();

        // Open the Delete Statement
        strSql.AppendFormat("DELETE FROM {0}", this.GetQuotedTableName(SchemaName, SchemaTable.TableName));
        strSql.Append(" WHERE ");

        // Rows are matched by primary key when one exists, otherwise by every selected column.
        if (PrimaryKeys.Count > 0)
        {
            // Add the Primary Key Fields
            for (var col = 0; col < PrimaryKeys.Count; col++)
            {
                var pkCol = PrimaryKeys[col];

                if (pkCol.AllowDBNull)
                {
                    // Nullable columns use "(col = p OR (col IS NULL AND p IS NULL))" because in
                    // SQL col = NULL never matches, so this form lets two nulls count as equal.
                    strSql.AppendFormat("({0} = {1} OR ({0} IS NULL AND {1} IS NULL))", GetQuotedColumname(pkCol.ColumnName), string.Format(GetSafeParamName(), ParamLocalName(col + 1)));
                }
                else
                {
                    strSql.AppendFormat("{0} = {1}", GetQuotedColumname(pkCol.ColumnName), string.Format(GetSafeParamName(), ParamLocalName(col + 1)));
                }

                if (col < PrimaryKeys.Count - 1)
                {
                    strSql.Append(" AND ");
                }
            }
        }
        else
        {
            // Add the Selected Fields
            for (var col = 0; col < SelectedColumns.Count; col++)
            {
                var colMap = SelectedColumns[col];

                if (colMap.AllowDBNull)
                {
                    strSql.AppendFormat("({0} = {1} OR ({0} IS NULL AND {1} IS NULL))", GetQuotedColumname(colMap.ColumnName), string.Format(GetSafeParamName(), ParamLocalName(col + 1)));
                }
                else
                {
                    strSql.AppendFormat("{0} = {1}", GetQuotedColumname(colMap.ColumnName), string.Format(GetSafeParamName(), ParamLocalName(col + 1)));
                }

                if (col < SelectedColumns.Count - 1)
                {
                    strSql.Append(" AND ");
                }
            }
        }

        using (var conn = this.GetDbProvider().CreateConnection(ConnectionString))
        {
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            using (var cmd = this.GetDbProvider().CreateCommand(strSql.ToString(), conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = CommandTimeout;

                if (PrimaryKeys.Count > 0)
                {
                    // Add the Primary Keys As Parameters
                    for (var col = 0; col < PrimaryKeys.Count; col++)
                    {
                        // Deleted rows are read through the Original version, since a deleted
                        // DataRow's Current values cannot be accessed.
                        var colMap = PrimaryKeys[col];

                        // Add The Parameters
                        cmd.Parameters.Add(this.GetDbProvider().CreateParameter(ParamLocalName(col + 1), this.GetSafeValue(r[colMap.ColumnName, DataRowVersion.Original])));
                    }
                }
                else
                {
                    // Add the Selected Col Parameters
                    for (var col = 0; col < SelectedColumns.Count; col++)
                    {
                        var colMap = SelectedColumns[col];

                        // Add The Parameters
                        cmd.Parameters.Add(this.GetDbProvider().CreateParameter(ParamLocalName(col + 1), this.GetSafeValue(r[colMap.ColumnName, DataRowVersion.Original])));
                    }
                }

                Trace.TraceInformation(cmd.CommandText);

                // As with insert, zero affected rows throws, and AcceptChanges is skipped.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw new Exception(Resources.SDS_EX_NO_INSERT);
                }
            }
        }

        // Accepting changes on a deleted row removes it from its DataTable.
        r.AcceptChanges();
    }

    /// <summary>
    /// Create and run the Update SQL Statement for the supplied DataRow.
    /// </summary>
    /// <param name="r">The DataRow to be updated in the destination table</param>
    protected override void Update(DataRow r)
    {
        // Build The Update Statement
        StringBuilder strSql = new StringBuilder();

        // Add the Update Statement
        strSql.AppendFormat("UPDATE {0}", this.GetQuotedTableName(SchemaName, SchemaTable.TableName));
        strSql.Append(" SET ");

        // Add the Parameters and Map
        for (int col = 0; col < SelectedFields.Count; col++)
        {
            // SET placeholders use 1 to n and WHERE placeholders continue from n+1; for 3 fields
            // and 2 keys, SET uses 1 to 3 and WHERE uses 4 and 5.
            strSql.AppendFormat("{0} = {1}", GetQuotedColumname(SelectedFields[col]), string.Format(GetSafeParamName(), ParamLocalName(col + 1)));

            if (col < SelectedFields.Count - 1)
            {
                strSql.Append(",");
            }
        }

        // End of Set Line
        strSql.Append(" WHERE ");

        if (PrimaryKeys.Count > 0)
        {
            // Match the Updated Row by Primary Key
            for (int col = 0; col < PrimaryKeys.Count; col++)
            {
                DataColumn pkCol = PrimaryKeys[col];

                if (pkCol.AllowDBNull)
                {
                    // Same null-safe match as in Delete, with numbering offset by the SET field
                    // count.
                    strSql.AppendFormat("({0} = {1} OR ({0} IS NULL AND {1} IS NULL))", GetQuotedColumname(pkCol.ColumnName), string.Format(GetSafeParamName(), ParamLocalName(SelectedFields.Count + col + 1)));
                }
                else
                {
                    strSql.AppendFormat("{0} = {1}", GetQuotedColumname(pkCol.ColumnName), string.Format(GetSafeParamName(), ParamLocalName(SelectedFields.Count + col + 1)));
                }

                if (col < PrimaryKeys.Count - 1)
                {
                    strSql.Append(" AND ");
                }
            }
        }
        else
        {
            // Match the Updated Row by Mapped Columns
            for (int col = 0; col < SelectedColumns.Count; col++)
            {
                DataColumn c = SelectedColumns[col];

                if (c.AllowDBNull)
                {
                    strSql.AppendFormat("({0} = {1} OR ({0} IS NULL AND {1} IS NULL))", GetQuotedColumname(c.ColumnName), string.Format(GetSafeParamName(), ParamLocalName(SelectedFields.Count + col + 1)));
                }
                else
                {
                    strSql.AppendFormat("{0} = {1}", GetQuotedColumname(c.ColumnName), string.Format(GetSafeParamName(), ParamLocalName(SelectedFields.Count + col + 1)));
                }

                if (col < SelectedColumns.Count - 1)
                {
                    strSql.Append(" AND ");
                }
            }
        }

        using (var conn = this.GetDbProvider().CreateConnection(ConnectionString))
        {
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            using (var cmd = this.GetDbProvider().CreateCommand(strSql.ToString(), conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = CommandTimeout;

                // Add the SQL Update Parameters
                for (int col = 0; col < SelectedFields.Count; col++)
                {
                    // Add The Parameters
                    cmd.Parameters.Add(this.GetDbProvider().CreateParameter(ParamLocalName(col + 1), this.GetSafeValue(r[SelectedFields[col], DataRowVersion.Current])));
                }

                // Add the SQL Where Parameters
                if (PrimaryKeys.Count > 0)
                {
                    // Add the Primary Keys As Parameters
                    for (int col = 0; col < PrimaryKeys.Count; col++)
                    {
                        DataColumn pkCol = PrimaryKeys[col];

                        // WHERE values come from the Original version, so a row whose key was
                        // edited is still found under its old key.
                        cmd.Parameters.Add(this.GetDbProvider().CreateParameter(ParamLocalName(SelectedFields.Count + col + 1), this.GetSafeValue(r[pkCol.ColumnName, DataRowVersion.Original])));
                    }
                }
                else
                {
                    // Add the Selected Col Parameters
                    for (int col = 0; col < SelectedColumns.Count; col++)
                    {
                        DataColumn c = SelectedColumns[col];
                        // Uses the same offset numbering as the WHERE text built for
                        // SelectedColumns.
                        cmd.Parameters.Add(this.GetDbProvider().CreateParameter(ParamLocalName(SelectedFields.Count + col + 1), this.GetSafeValue(r[c.ColumnName, DataRowVersion.Original])));
                    }
                }

                Trace.TraceInformation(cmd.CommandText);

                // The affected-row count is not checked here, so the code goes on to OnInsertLast
                // and AcceptChanges even when no row matched.
                cmd.ExecuteNonQuery();
            }
        }

        OnInsertLast(r);

        r.AcceptChanges();
    }
}
