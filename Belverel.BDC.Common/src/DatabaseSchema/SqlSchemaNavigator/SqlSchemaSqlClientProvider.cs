/*
 * SQL Server implementation of the schema provider; every call that touches the server opens a
 * fresh SqlConnection from the stored connection string and disposes it afterward. The constructor
 * connects at once to record which schema collections the server exposes, and every later
 * ProviderSupports check depends on that list. Quote characters and the parameter marker are fixed
 * SQL Server values rather than read from the server. The class also lists each accessible
 * non-system database with its own copied provider, builds the data type list with an UNKNOWN
 * entry first, and loads columns for tables and views, marking primary keys only for tables.
 */
using System; 
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;


namespace DatabaseSchema.SqlSchemaNavigator
{
    public class SqlSchemaSqlClientProvider : SqlSchemaProvider, ISqlSchemaProvider
    {
        #region Constructors

        public SqlSchemaSqlClientProvider(string connectionString, string schema)
        {
            this.ConnectionString = connectionString;
            this.Schema = schema;

            // Runs inside the constructor, so creating a provider needs a reachable server, and a
            // bad connection string throws here.
            this.LoadProviderCollections();
        }

        #endregion

        #region Utility methods

        private void LoadProviderCollections()
        {
            // Get the list of all the collections that the connection supports, regardless of whether the provider author exposed them.
            this.ProviderCollection = new List<string>();

            using (SqlConnection c = new SqlConnection(this.ConnectionString))
            {
                c.Open();

                // GetSchema with no arguments returns the metadata collections table, whose first
                // column holds each collection name that ProviderSupports later searches.
                DataTable dt = c.GetSchema();
                foreach (DataRow o in dt.Rows)
                {
                    this.ProviderCollection.Add(o[0].ToString());
                }
            }
        }

        public override DataTable GetSchema(string collectionName, string[] restriction)
        {
            using (SqlConnection c = new SqlConnection(this.ConnectionString))
            {
                c.Open();
                // The DataTable holds its rows in memory, so it stays usable after the connection
                // is disposed.
                return c.GetSchema(collectionName, restriction);
            }
        }

        #endregion



        public override string GetDatabaseName()
        {
            using (SqlConnection c = new SqlConnection(this.ConnectionString))
            {
                c.Open();

                // An empty Database name becomes "Database", the same fallback the base
                // LoadDatabases uses.
                if (!string.IsNullOrEmpty(c.Database))
                {
                    return c.Database;
                }
                else
                {
                    return "Database";
                }
            }
        }

        public override ISqlSchemaProvider Copy(string connectionString, string schema)
        {
            // Each copy runs the constructor again, so it reconnects and reloads its collection
            // list; its data types and config are built again on demand.
            return new SqlSchemaSqlClientProvider(connectionString, schema);
        }

        /// <summary>
        /// Loads the database config.
        /// </summary>
        public override void LoadDatabaseConfig()
        {
            // SqlServer default
            this.ParameterMarker = "@{0}";
            this.StartQuoteChar = "[";
            this.EndQuoteChar = "]";

            // No server round trip; setting _init after the setters stops the property getters
            // from calling this again. The marker "@{0}" is a format string, so formatting it with
            // "id" gives "@id".
            _init = true;
        }

        /// <summary>
        /// Loads the databases.
        /// </summary>
        /// <returns></returns>
        public override List<SqlDatabase> LoadDatabases()
        {
            List<SqlDatabase> databases = new List<SqlDatabase>();

            // Get the current database
            string successDb = this.GetDatabaseName();

            using (SqlConnection c = new SqlConnection(this.ConnectionString))
            {
                c.Open();
                // The database list is read from sysdatabases in master; has_dbaccess keeps only
                // the databases the current login can open.
                c.ChangeDatabase("master");

                using (SqlCommand cmd = new SqlCommand("SELECT [name] FROM [sysdatabases] where has_dbaccess([name]) = 1", c))
                {
                    // The reader is closed in finally, so it is released even when Read or
                    // GetString throws.
                    SqlDataReader r = null;
                    try
                    {
                        r = cmd.ExecuteReader();

                        while (r.Read())
                        {
                            string name = r.GetString(0);
                            switch (name.ToLower())
                            {
                                // Don't bother with system DBs
                                case "msdb":
                                case "tempdb":
                                case "model":
                                case "master":
                                    break;
                                default:
                                    // Each user database gets a connection string with Initial
                                    // Catalog replaced or added, e.g. a string pointing at Sales
                                    // is rewritten to point at Inventory, and a copied provider
                                    // built from that string.
                                    OleDbConnectionStringBuilder cs = new OleDbConnectionStringBuilder(this.ConnectionString);
                                    // Write the database name back to the connection string
                                    if (cs.ContainsKey("Initial Catalog"))
                                        cs["Initial Catalog"] = name;
                                    else
                                        cs.Add("Initial Catalog", name);

                                    databases.Add(new SqlDatabase(name, this.Copy(cs.ConnectionString, this.Schema)));
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        if (r != null) r.Close();
                    }
                }
            }

            // Sorts through SqlDatabase.CompareTo, i.e. by database name.
            databases.Sort();

            return databases;
        }



        #region SqlSchemaProvider methods

        protected override void LoadDataTypes()
        {
            if (this._dataTypes == null)
            {
                this._dataTypes = new List<SqlDataType>();

                // Add default Unknown type
                SqlDataType unknown = new SqlDataType();
                // UNKNOWN with id 0 is added first because GetSqlDataType(int) falls back to index
                // 0 for any id it can't find.
                unknown.Id = 0;
                unknown.BaseName = "UNKNOWN";
                unknown.Name = "UNKNOWN";
                unknown.ClrType = Type.GetType("System.String");
                unknown.VariableLength = false;
                unknown.Length = 0;
                this._dataTypes.Add(unknown);

                if (this.ProviderSupports("DataTypes"))
                {
                    DataTable dt = this.GetSchema("DataTypes");

                    foreach (DataRow dr in dt.Rows)
                    {
                        SqlDataType dataType = new SqlDataType();
                        // ProviderDbType holds the SqlDbType value, so casting it gives the enum
                        // name stored in Name, while TypeName is the server's own name stored in
                        // BaseName.
                        dataType.Id = Convert.ToInt32(dr["ProviderDbType"], System.Globalization.CultureInfo.InvariantCulture);

                        // Default
                        dataType.BaseName = dr["TypeName"].ToString();

                        // Explicit
                        dataType.Name = ((SqlDbType)Convert.ToInt32(dr["ProviderDbType"], System.Globalization.CultureInfo.InvariantCulture)).ToString();

                        // Type.GetType returns null when the type name can't be resolved, leaving
                        // ClrType null for that entry.
                        dataType.ClrType = Type.GetType(dr["DataType"].ToString());
                        // VariableLength is the inverse of IsFixedLength; Length keeps its default
                        // when ColumnSize is DBNull.
                        dataType.VariableLength = !Convert.ToBoolean(dr["IsFixedLength"], System.Globalization.CultureInfo.InvariantCulture);

                        if (dr["ColumnSize"] != DBNull.Value)
                        {
                            dataType.Length = Convert.ToInt32(dr["ColumnSize"], System.Globalization.CultureInfo.InvariantCulture);
                        }

                        this._dataTypes.Add(dataType);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the columns.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns></returns>
        public override List<SqlColumn> LoadColumns(SqlTable table)
        {
            List<SqlColumn> columns = new List<SqlColumn>();

            // Get list of primary keys/contraints
            DataTable constraints = new DataTable();
            // Constraint rows are fetched only when the server lists the Indexes collection;
            // otherwise constraints stays empty and no column is marked as a primary key.
            if (this.ProviderSupports("Indexes"))
            {

                using (SqlConnection c = new SqlConnection(this.ConnectionString))
                {
                    // Joins column usage to table constraints for this table's schema and name,
                    // passed as parameters; a null schema or name is sent as an empty string
                    // rather than NULL.
                    using (SqlCommand cmd = new SqlCommand(
                        @"SELECT [INFORMATION_SCHEMA].[CONSTRAINT_COLUMN_USAGE].*, [INFORMATION_SCHEMA].[TABLE_CONSTRAINTS].[CONSTRAINT_TYPE] FROM [INFORMATION_SCHEMA].[CONSTRAINT_COLUMN_USAGE] INNER JOIN [INFORMATION_SCHEMA].[TABLE_CONSTRAINTS] ON [INFORMATION_SCHEMA].[TABLE_CONSTRAINTS].[CONSTRAINT_NAME] = [INFORMATION_SCHEMA].[CONSTRAINT_COLUMN_USAGE].[CONSTRAINT_NAME] WHERE [INFORMATION_SCHEMA].[CONSTRAINT_COLUMN_USAGE].[TABLE_SCHEMA] = @schema AND [INFORMATION_SCHEMA].[CONSTRAINT_COLUMN_USAGE].[TABLE_NAME] = @table ORDER BY [INFORMATION_SCHEMA].[CONSTRAINT_COLUMN_USAGE].[TABLE_NAME]"
                        , c))
                    {
                        cmd.Parameters.AddWithValue("@schema", table.Schema ?? string.Empty);
                        cmd.Parameters.AddWithValue("@table", table.Name ?? string.Empty);

                        using (SqlDataAdapter a = new SqlDataAdapter(cmd))
                        {
                            // The connection is still closed here, and Fill opens and closes it
                            // itself.
                            a.Fill(constraints);
                        }
                    }
                }

            }
            
            if (this.ProviderSupports("Columns"))
            {
                // Get table columns
                DataTable columnData = GetSchema("Columns", new string[] { null, table.Schema, table.Name });
                SqlColumnHelper columnDataColumns = new SqlColumnHelper(columnData.Columns);
                columnData.DefaultView.Sort = string.Format("{0} ASC", columnDataColumns.OrdinalPosition);

                foreach (DataRowView columnRow in columnData.DefaultView)
                {
                    SqlColumn column = new SqlColumn();

                    column.Name = columnRow[columnDataColumns.ColumnName].ToString();
                    // The nullability text from the row goes through ToBoolean, so values such as
                    // "YES" and "NO" become true and false.
                    column.AllowNull = this.ToBoolean(columnRow[columnDataColumns.IsNullable].ToString());
                    // The row's type name is matched by base name, e.g. "nvarchar" maps to the
                    // nvarchar entry; an unmatched name leaves DataType null.
                    column.DataType = this.GetSqlDataType(columnRow[columnDataColumns.DataType]);

                    if (columnRow[columnDataColumns.ColumnSize] != DBNull.Value)
                    {
                        // ColumnSize is converted with ToInt32 and then widened to long.
                        column.DataTypeLength = new long?(Convert.ToInt32(columnRow[columnDataColumns.ColumnSize], System.Globalization.CultureInfo.InvariantCulture));
                    }

                    // Precision and Scale are read only when the helper found such columns and the
                    // row value isn't DBNull; otherwise they stay unset.
                    if ((columnDataColumns.Precision != null) && (columnRow[columnDataColumns.Precision] != DBNull.Value))
                    {
                        column.Precision = new int?(Convert.ToInt32(columnRow[columnDataColumns.Precision], System.Globalization.CultureInfo.InvariantCulture));
                    }

                    if ((columnDataColumns.Scale != null) && (columnRow[columnDataColumns.Scale] != DBNull.Value))
                    {
                        column.Scale = new int?(Convert.ToInt32(columnRow[columnDataColumns.Scale], System.Globalization.CultureInfo.InvariantCulture));
                    }

                    // Find primary keys
                    foreach (DataRow indexRow in constraints.Rows)
                    {
                        // A column is a key when a PRIMARY KEY row in constraints names it; the
                        // constraint row is indexed by the same column name the Columns collection
                        // uses, so both tables must carry that column name. Each column scans all
                        // constraint rows.
                        if (indexRow["CONSTRAINT_TYPE"].ToString().Equals("PRIMARY KEY", StringComparison.OrdinalIgnoreCase) && indexRow[columnDataColumns.ColumnName].ToString() == column.Name)
                        {
                            column.PrimaryKey = true;
                            break;
                        }
                    }

                    columns.Add(column);
                }
            }

            return columns;
        }

        /// <summary>
        /// Same steps as the table version minus the constraint lookup, so view columns never get
        /// PrimaryKey set.
        /// </summary>
        public override List<SqlColumn> LoadColumns(SqlView view)
        {
            List<SqlColumn> columns = new List<SqlColumn>();

            if (this.ProviderSupports("Columns"))
            {
                // Get table columns
                DataTable columnData = GetSchema("Columns", new string[] { null, view.Schema, view.Name });
                SqlColumnHelper columnDataColumns = new SqlColumnHelper(columnData.Columns);
                columnData.DefaultView.Sort = string.Format("{0} ASC", columnDataColumns.OrdinalPosition);

                foreach (DataRowView columnRow in columnData.DefaultView)
                {
                    SqlColumn column = new SqlColumn();

                    column.Name = columnRow[columnDataColumns.ColumnName].ToString();
                    column.AllowNull = this.ToBoolean(columnRow[columnDataColumns.IsNullable].ToString());
                    column.DataType = this.GetSqlDataType(columnRow[columnDataColumns.DataType]);

                    if (columnRow[columnDataColumns.ColumnSize] != DBNull.Value)
                    {
                        column.DataTypeLength = new long?(Convert.ToInt32(columnRow[columnDataColumns.ColumnSize], System.Globalization.CultureInfo.InvariantCulture));
                    }

                    if ((columnDataColumns.Precision != null) && (columnRow[columnDataColumns.Precision] != DBNull.Value))
                    {
                        column.Precision = new int?(Convert.ToInt32(columnRow[columnDataColumns.Precision], System.Globalization.CultureInfo.InvariantCulture));
                    }

                    if ((columnDataColumns.Scale != null) && (columnRow[columnDataColumns.Scale] != DBNull.Value))
                    {
                        column.Scale = new int?(Convert.ToInt32(columnRow[columnDataColumns.Scale], System.Globalization.CultureInfo.InvariantCulture));
                    }

                    columns.Add(column);
                }
            }

            return columns;
        }

        /// <summary>
        /// Gets the schema data table.
        /// </summary>
        /// <param name="sqlCmd">The SQL CMD.</param>
        /// <returns></returns>
        public override DataTable GetSchemaDataTable(string sqlCmd)
        {
            DataTable dataTable = new DataTable();

            using (SqlConnection c = new SqlConnection(this.ConnectionString))
            {
                if (c.State != ConnectionState.Open) c.Open();

                using (SqlDataAdapter da = new SqlDataAdapter(sqlCmd, c))
                {
                    // FillSchema with SchemaType.Source returns the result's column definitions
                    // without any rows; sqlCmd is sent exactly as given.
                    da.FillSchema(dataTable, SchemaType.Source);
                }
            }

            return dataTable;
        }

        public override string GetServerName()
        {
            // Parse Connection String for Server Name
            OleDbConnectionStringBuilder cb = new OleDbConnectionStringBuilder(this.ConnectionString);

            // Parsed locally without connecting; DataSource is the connection string's Data Source
            // value, or an empty string when it has none.
            return cb.DataSource;
        }
        #endregion
    }
}
