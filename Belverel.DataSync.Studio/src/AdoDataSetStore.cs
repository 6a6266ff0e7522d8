/*
 * Loads query results into this store over ADO.NET and writes single-row changes back as
 * hand-built parameterized INSERT, UPDATE and DELETE statements. Statements quote names with the
 * configured prefix and suffix characters and name their bind variables P1, P2 and so on.
 * Parameters are added in the same order as their placeholders. Each write opens its own
 * connection from the provider factory and runs with CommandTimeout. Inserts and updates then call
 * RefreshRow, which re-reads the row when return rows are enabled, before AcceptChanges. Fill
 * flags the store ReadOnly when reading the schema or seeding auto-increment columns throws, or
 * when the query yields more than one table.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Belverel.DataSync;
using Belverel.DataSync.Providers.Ado;

internal sealed class AdoDataSetStore : DataSetStoreBase
{
    private AdoDbProviderFactory _providerFactory;
    private string _connectionString;

    /// <summary>
    /// Stores the factory, the connection string, the identifier delimiters and the bind-variable
    /// format for later SQL building; nothing is opened here, since each statement gets its
    /// connection when it runs.
    /// </summary>
    public AdoDataSetStore(AdoDbProviderFactory connection, string connectionString, string prefixCharacter, string suffixCharacter, string bindVariablePrefix)
    {
        ProviderFactory = connection;
        ConnectionString = connectionString;
        PrefixCharacter = prefixCharacter;
        SuffixCharacter = suffixCharacter;
        BindVariablePrefix = bindVariablePrefix;
    }

    public AdoDbProviderFactory ProviderFactory { get => _providerFactory; private set => _providerFactory = value; }
    public string ConnectionString { get => _connectionString; private set => _connectionString = value; }

    /// <summary>
    /// Runs SelectStatement on a connection supplied by the caller, which is not disposed here, and
    /// fills this store before reading its source schema.
    /// </summary>
    protected override void Fill(DbConnection connection)
    {
        using (DbCommand command = ProviderFactory.CreateCommand(SelectStatement, connection))
        {
            command.CommandTimeout = CommandTimeout();
            using (DbDataAdapter adapter = ProviderFactory.CreateDataAdapter(command))
            {
                // Load the data, then the table schema
                if (adapter.Fill(this) > 0)
                {
                    try
                    {
                        adapter.FillSchema(this, SchemaType.Source);

                        // Identify AutoIncrement Columns and set the seed value past the current maximum
                        foreach (DataTable table in this.Tables)
                        {
                            foreach (DataColumn column in table.Columns)
                            {

                                if (column.AutoIncrement)
                                {
                                    // Example: an auto-increment column whose largest loaded value
                                    // is 41, with step 1, gets seed 42, so new rows start past the
                                    // loaded keys. For a table with no rows, Max yields DBNull,
                                    // Convert.ToInt64 throws, and the catch below flags the store
                                    // ReadOnly.
                                    long next = Convert.ToInt64(table.Compute(string.Format("Max({0})", column.ColumnName), string.Empty));
                                    column.AutoIncrementSeed = next + column.AutoIncrementStep;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any failure while reading the schema or seeding is swallowed and only
                        // sets ReadOnly; the rows already loaded stay in the store.
                        ReadOnly = true;
                    }
                }

                // Results spread over several tables are flagged ReadOnly whether or not the
                // schema step succeeded, and also when no rows came back.
                if (this.Tables.Count > 1)
                {
                    ReadOnly = true;
                }
            }
        }
    }

    protected override void InsertRow(DataRow row)
    {
        StringBuilder sb = new StringBuilder();
        // Produces INSERT INTO table (columns) VALUES (placeholders), with one placeholder per
        // entry in Columns. For example, two columns give placeholders built from P1 and P2, each
        // passed as {0} into the BindVariablePrefix format.
        sb.AppendFormat("INSERT INTO {0} (", BuildQualifiedName(SchemaName, DataTable.TableName));

        for (int i = 0; i < Columns.Count; i++)
        {
            sb.AppendFormat(StringLookup.o(-85473825), QuoteIdentifier(Columns[i]));
            if (i < Columns.Count - 1)
                sb.Append(", ");
        }

        sb.Append(") VALUES (");

        for (int i = 0; i < Columns.Count; i++)
        {
            sb.AppendFormat(string.Format(BindVariablePrefix, GetParameterIndexString(i + 1)));
            if (i < Columns.Count - 1)
                sb.Append(", ");
        }

        sb.Append(')');

        // The connection is opened only if the factory hands it back closed, and it is disposed
        // when the block ends.
        using (DbConnection connection = ProviderFactory.GetConnection(ConnectionString))
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();

            using (var cmd = ProviderFactory.CreateCommand(sb.ToString(), connection))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = CommandTimeout();

                for (int j = 0; j < Columns.Count; j++)
                {
                    // Parameter P(j+1) carries the current value of Columns[j], which matches the
                    // placeholder order built above.
                    cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(GetParameterIndexString(j + 1), ConvertParameterValue(row[Columns[j], DataRowVersion.Current])));
                }

                Trace.TraceInformation(cmd.CommandText);

                // Zero affected rows throws before the refresh and AcceptChanges, so the row keeps
                // its Added state.
                if (cmd.ExecuteNonQuery() == 0)
                    throw new Exception("No rows where updated!");
            }
        }

        // Do Return Rows
        RefreshRow(row);
        // AcceptChanges runs after RefreshRow so that values read back become the row's Original
        // version, which later UpdateRow and DeleteRow calls bind in their WHERE clauses.
        row.AcceptChanges();
    }

    protected override void UpdateRow(DataRow row)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("UPDATE {0}", BuildQualifiedName(SchemaName, DataTable.TableName));
        sb.Append(" SET ");

        // SET binds P1 to Pn from Columns, and WHERE continues from P(n+1). For example, three
        // columns and two key columns give SET P1 to P3 and WHERE P4 and P5.
        for (int i = 0; i < Columns.Count; i++)
        {
            sb.AppendFormat(StringLookup.o(-85502778), QuoteIdentifier(Columns[i]), string.Format(BindVariablePrefix, GetParameterIndexString(i + 1)));
            if (i < Columns.Count - 1)
                sb.Append(", ");
        }

        sb.Append(" WHERE ");

        // With key columns, only those columns identify the row. Without them, every column in
        // AllColumns is compared, so the row is matched on all its original values.
        if (KeyColumns.Count > 0)
        {
            for (int i = 0; i < KeyColumns.Count; i++)
            {
                DataColumn column = KeyColumns[i];
                // Nullable columns use a separate comparison template from non-nullable ones. The
                // no-key branch below uses yet another template for its non-nullable columns.
                if (column.AllowDBNull)
                {
                    sb.AppendFormat(StringLookup.o(-85502745), QuoteIdentifier(column.ColumnName), string.Format(BindVariablePrefix, GetParameterIndexString(i + Columns.Count + 1)));
                }
                else
                {
                    sb.AppendFormat(StringLookup.o(-85502778), QuoteIdentifier(column.ColumnName), string.Format(BindVariablePrefix, GetParameterIndexString(i + Columns.Count + 1)));
                }

                if (i < KeyColumns.Count - 1)
                    sb.Append(" AND ");
            }
        }
        else // No Key Columns
        {
            for (int i = 0; i < AllColumns.Count; i++)
            {
                var column = AllColumns[i];
                if (column.AllowDBNull)
                {
                    sb.AppendFormat(StringLookup.o(-85502745), QuoteIdentifier(column.ColumnName), string.Format(BindVariablePrefix, GetParameterIndexString(i + Columns.Count + 1)));
                }
                else
                {
                    sb.AppendFormat(StringLookup.o(-85502806), QuoteIdentifier(column.ColumnName), string.Format(BindVariablePrefix, GetParameterIndexString(i + Columns.Count + 1)));
                }

                if (i < AllColumns.Count - 1)
                    sb.Append(" AND ");
            }
        }

        using (DbConnection connection = ProviderFactory.GetConnection(ConnectionString))
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();

            using (var cmd = ProviderFactory.CreateCommand(sb.ToString(), connection))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = CommandTimeout();

                for (int i = 0; i < Columns.Count; i++)
                {
                    cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(GetParameterIndexString(i + 1), ConvertParameterValue(row[Columns[i], DataRowVersion.Current])));
                }

                if (KeyColumns.Count > 0)
                {
                    for (int i = 0; i < KeyColumns.Count; i++)
                    {
                        DataColumn column = KeyColumns[i];
                        // WHERE values come from the Original version, so a row whose key was
                        // edited is still found under its old key.
                        cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(GetParameterIndexString(i + Columns.Count + 1), ConvertParameterValue(row[column.ColumnName, DataRowVersion.Original])));
                    }
                }
                else // No Key Columns
                {
                    for (int i = 0; i < AllColumns.Count; i++)
                    {
                        var column = AllColumns[i];
                        cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(GetParameterIndexString(i + Columns.Count + 1), ConvertParameterValue(row[column.ColumnName, DataRowVersion.Original])));
                    }
                }

                Trace.TraceInformation(cmd.CommandText);

                cmd.ExecuteNonQuery();
            }
        }
        RefreshRow(row);
        row.AcceptChanges();
    }

    protected override void DeleteRow(DataRow row)
    {
        StringBuilder sb = new StringBuilder();
        // A DELETE has no SET list, so the WHERE placeholders start at P1. Templates are chosen
        // for key and no-key cases in the same way as in UpdateRow.
        sb.AppendFormat("DELETE FROM {0}", BuildQualifiedName(SchemaName, DataTable.TableName));
        sb.Append(" WHERE ");

        if (KeyColumns.Count > 0)
        {
            for (int i = 0; i < KeyColumns.Count; i++)
            {
                DataColumn column = KeyColumns[i];
                if (column.AllowDBNull)
                {
                    sb.AppendFormat(StringLookup.o(-85502745), QuoteIdentifier(column.ColumnName), string.Format(BindVariablePrefix, GetParameterIndexString(i + 1)));
                }
                else
                {
                    sb.AppendFormat(StringLookup.o(-85502778), QuoteIdentifier(column.ColumnName), string.Format(BindVariablePrefix, GetParameterIndexString(i + 1)));
                }

                if (i < KeyColumns.Count - 1)
                    sb.Append(" AND ");
            }
        }
        else // No Key Columns
        {
            for (int i = 0; i < AllColumns.Count; i++)
            {
                var column = AllColumns[i];
                if (column.AllowDBNull)
                {
                    sb.AppendFormat(StringLookup.o(-85502745), QuoteIdentifier(column.ColumnName), string.Format(BindVariablePrefix, GetParameterIndexString(i + 1)));
                }
                else
                {
                    sb.AppendFormat(StringLookup.o(-85502806), QuoteIdentifier(column.ColumnName), string.Format(BindVariablePrefix, GetParameterIndexString(i + 1)));
                }

                if (i < AllColumns.Count - 1)
                    sb.Append(" AND ");
            }
        }

        using (DbConnection connection = ProviderFactory.GetConnection(ConnectionString))
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();

            using (var cmd = ProviderFactory.CreateCommand(sb.ToString(), connection))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = CommandTimeout();

                if (KeyColumns.Count > 0)
                {
                    for (int j = 0; j < KeyColumns.Count; j++)
                    {
                        DataColumn column = KeyColumns[j];
                        // Original values are bound, which lets a row already marked Deleted still
                        // be read and found under its stored key.
                        cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(GetParameterIndexString(j + 1), ConvertParameterValue(row[column.ColumnName, DataRowVersion.Original])));
                    }
                }
                else // No Key Columns
                {
                    for (int j = 0; j < AllColumns.Count; j++)
                    {
                        DataColumn column = AllColumns[j];
                        cmd.Parameters.Add(ProviderFactory.CreateParameterWithValue(GetParameterIndexString(j + 1), ConvertParameterValue(row[column.ColumnName, DataRowVersion.Original])));
                    }
                }

                Trace.TraceInformation(cmd.CommandText);

                // Zero affected rows throws, and the row stays marked Deleted in the table.
                if (cmd.ExecuteNonQuery() == 0)
                    throw new Exception("No rows where updated!");

                // AcceptChanges on a deleted row removes it from its table; this runs only after
                // the database reported at least one deleted row.
                row.AcceptChanges();
            }
        }
    }

    /// <summary>
    /// Maps a row value to what is bound as a parameter, matching on the exact runtime type.
    /// Unmatched types, DBNull included, pass through unchanged.
    /// </summary>
    protected object ConvertParameterValue(Object value)
    {
        // Handle Nulls
        if (value == null)
        {
            // A null reference becomes DBNull.Value, the null marker that ADO.NET parameters take.
            return DBNull.Value;
        }

        Type t = value.GetType();

        // Handle specific types here.

        if (t == typeof(DateTimeOffset))
        {
            // Send UTC or you get the system Offset Exception!!
            return DataSchemaTypeConverter.ConvertTo<DateTimeOffset>(value).UtcDateTime;
        }
        else if (t == typeof(Date))
        {
            // Uses the invariant culture so the text does not depend on the current thread
            // culture.
            return DataSchemaTypeConverter.ConvertTo<Date>(value).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (t == typeof(DateTime))
        {
            // DateTime is also sent as text, using a format string taken from the lookup.
            return DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToString(StringLookup.o(-85502829));
        }
        else if (DataTypeConverter.IsJsonOrXmlType(t))
        {
            // JSON and XML values are bound in their string form.
            return DataSchemaTypeConverter.ConvertTo<string>(value);
        }

        // Return Data as is, If it has a problem the Database will throw!!
        return value;
    }

    /// <summary>
    /// Re-reads the row by its key columns and copies the fetched values into every writable
    /// column, so values the database set during the insert or update reach the in-memory row.
    /// </summary>
    protected override void RefreshRow(DataRow row)
    {
        if (!EnableReturnRows)
            return;

        // The flag stays raised for the whole refresh and is lowered in finally, including when an
        // error is swallowed below.
        RecieveReturnRowsEvents = true;

        try
        {
            var sb = new StringBuilder(@"SELECT ");

            // Specify the Columns Required
            for (int i = 0; i < DataTable.Columns.Count; i++)
            {
                // Every DataTable column is selected, so reading rd by column name further down
                // finds each of them.
                sb.AppendFormat(StringLookup.o(-85473825), QuoteIdentifier(DataTable.Columns[i].ColumnName));
                if (i < DataTable.Columns.Count - 1)
                    sb.Append(", ");
            }

            sb.AppendFormat(StringLookup.o(-85502607), this.BuildQualifiedName(SchemaName, this.DataTable.TableName));

            for (int i = 0; i < KeyColumns.Count; i++)
            {
                var col = KeyColumns[i];
                sb.AppendFormat(StringLookup.o(-85502778), QuoteIdentifier(col.ColumnName), string.Format(BindVariablePrefix, GetParameterIndexString(i + 1)));
                if (i < KeyColumns.Count - 1)
                    sb.Append(" AND ");
            }

            using (DbConnection connection = ProviderFactory.GetConnection(ConnectionString))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (DbCommand command = ProviderFactory.CreateCommand(sb.ToString(), connection))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = CommandTimeout();

                    for (int i = 0; i < KeyColumns.Count; i++)
                    {
                        var col = KeyColumns[i];
                        // Key values use the Current version because the row was just written with
                        // those values.
                        command.Parameters.Add(ProviderFactory.CreateParameterWithValue(GetParameterIndexString(i + 1), ConvertParameterValue(row[col.ColumnName, DataRowVersion.Current])));
                    }

                    // SingleRow asks for one row only; when nothing matches, the row is left
                    // unchanged.
                    using (DbDataReader rd = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (rd.HasRows)
                        {
                            rd.Read();

                            foreach (DataColumn column in DataTable.Columns)
                            {
                                // Read-only columns are skipped because assigning to them would
                                // throw.
                                if (column.ReadOnly)
                                    continue;

                                row[column.ColumnName] = rd[column.ColumnName];
                            }
                        }
                    }
                }
            }
        }
        catch
        {
            // Any failure, including a connection error, is swallowed. Values already copied stay
            // in the row, and the caller still calls AcceptChanges.
            return;
        }

        finally
        {
            RecieveReturnRowsEvents = false;
        }
    }


    protected string BuildQualifiedName(string schemaName, string tableOrViewName)
    {
        // Without a schema the result is QuoteIdentifier of the table, leading space included.
        // With a schema, both names go into a lookup template together with the prefix and suffix
        // characters.
        if (string.IsNullOrEmpty(schemaName))
        {
            return QuoteIdentifier(tableOrViewName);
        }
        else
        {
            return string.Format(StringLookup.o(-85502626), PrefixCharacter, schemaName, SuffixCharacter, PrefixCharacter, tableOrViewName, SuffixCharacter);
        }
    }

    protected override string QuoteIdentifier(string name)
    {
        // Example: prefix "[", suffix "]" and name Id give " [Id]". Note the leading space in the
        // result.
        return string.Format(@" {0}{1}{2}", PrefixCharacter, name, SuffixCharacter);
    }

    private static string GetParameterIndexString(int index)
    {
        // Example: index 3 gives P3. The same name serves as the placeholder text and as the
        // parameter name, which is how the two line up.
        return string.Format("P{0}", index);
    }
}
