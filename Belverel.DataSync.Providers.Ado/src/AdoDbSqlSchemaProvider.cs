using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.DataSync.Providers.Ado
{
    /// <summary>
    /// ADO.NET implementation of the SQL Schema Provider
    /// </summary>
    public class AdoDbSqlSchemaProvider : SqlSchemaProvider
    {
        /// <summary>
        /// ADO.NET Provider Factory
        /// </summary>
        private readonly AdoDbProviderFactory _providerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdoDbSqlSchemaProvider" /> class.
        /// </summary>
        public AdoDbSqlSchemaProvider(string providerName, string connectionString, string schema)
        {
            _providerFactory = new AdoDbProviderFactory(providerName);

            ConnectionString = connectionString;
            Schema = schema;
            
            // Runs in the constructor, so building an instance opens a connection; a DbException
            // here is only traced and leaves ProviderCollection empty rather than failing
            // construction.
            LoadProviderCollections();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdoDbSqlSchemaProvider"/> class.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="factory">The factory.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="schema">The table name.</param>
        public AdoDbSqlSchemaProvider(string providerName, DbProviderFactory factory, string connectionString, string schema)
        {
            _providerFactory = new AdoDbProviderFactory(providerName, factory);

            ConnectionString = connectionString;
            Schema = schema;
            
            LoadProviderCollections();
        }

        /// <summary>
        /// Loads the Provider Collections from the Connection.
        /// </summary>
        private void LoadProviderCollections()
        {
            ProviderCollection = new List<string>();

            try
            {
                using (var conn = _providerFactory.GetConnection(ConnectionString))
                {
                    conn.Open();

                    var schemaTable = conn.GetSchema();
                    foreach (DataRow schemaRow in schemaTable.Rows)
                    {
                        // Takes the first column of each metadata collection row, so the list
                        // holds collection names; a null cell is stored as null.
                        ProviderCollection.Add(schemaRow[0]?.ToString());
                    }
                }
            }
            catch (DbException ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Load the database settings.
        /// </summary>
        public override void LoadDatabaseConfig()
        {
            var prefix = _providerFactory.QuotePrefix();
            var suffix = _providerFactory.QuoteSuffix();
            var paramMarkerFormat = _providerFactory.ParameterMarkerFormat();

            //When one of the elements of DbProviderFactory is null / empty we need to fall back to the BASE implementation.
            if (string.IsNullOrEmpty(prefix) 
                || string.IsNullOrEmpty(suffix) 
                || string.IsNullOrEmpty(paramMarkerFormat))
            {
                // The base settings are used unless all three values are present, so quote
                // characters from the factory are never mixed with base defaults.
                base.LoadDatabaseConfig();
            }
            else
            {
                StartQuoteChar = prefix;
                EndQuoteChar = suffix;
            }

            // A marker format reported by the factory wins even when the quote characters fell
            // back to the base implementation.
            if (!string.IsNullOrEmpty(paramMarkerFormat))
            {
                ParameterMarker = paramMarkerFormat;
            }
            
            // Set after either path so later calls see the configuration as loaded.
            _init = true;
        }

        /// <summary>
        /// Loads the Databases.
        /// </summary>
        public override List<SqlDatabase> LoadDatabases()
        {
            return new List<SqlDatabase>
            {
                new SqlDatabase(GetDatabaseName(), Copy(ConnectionString, Schema))
            };
        }

        /// <summary>
        /// Copies the SQL Provider to a new instance.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="schema">The table name.</param>
        /// <returns>ISqlSchemaProvider.</returns>
        public override ISqlSchemaProvider Copy(string connectionString, string schema)
        {
            // Reuses the same invariant name and factory instance, so the copy talks to the same
            // driver with a different connection string and schema.
            return new AdoDbSqlSchemaProvider(
                _providerFactory.ProviderInvariantName,
                _providerFactory.Factory,
                connectionString,
                schema
            );
        }

        /// <summary>
        /// Overridden to load the data types for the provider.
        /// </summary>
        protected override void LoadDataTypes()
        {
            // Left empty, so no provider-specific data types are offered.
            _dataTypes = new List<SqlDataType>();
        }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        public override string GetDatabaseName()
        {
            var bldr = _providerFactory.CreateConnectionStringBuilder(ConnectionString);

            // Checks "Database" before "Initial Catalog"; if both are present the first wins, and
            // null is returned when neither key exists or the value is not a string.
            if (bldr.ContainsKey("Database"))
            {
                return bldr["Database"] as string;
            }

            if (bldr.ContainsKey("Initial Catalog"))
            {
                return bldr["Initial Catalog"] as string;
            }

            return null;
        }

        /// <summary>
        /// Get the Schema Data Table
        /// </summary>
        /// <param name="collectionName">Name of the collection.</param>
        /// <param name="restriction">The restriction.</param>
        /// <returns>DataTable.</returns>
        public override DataTable GetSchema(string collectionName, string[] restriction)
        {
            using (var conn = _providerFactory.GetConnection(ConnectionString))
            {
                // A freshly created connection is normally closed, so this opens it before reading
                // metadata; it is disposed on return.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                return conn.GetSchema(collectionName, restriction);
            }
        }
        
        /// <summary>
        /// Load columns for a table. 
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns>List&lt;Column&gt;.</returns>
        public override List<SqlColumn> LoadColumns(SqlTable table)
        {
            return new List<SqlColumn>();
        }

        /// <summary>
        /// Load columns for a table. 
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns>List&lt;Column&gt;.</returns>
        public override List<SqlColumn> LoadColumns(SqlView view)
        {
            return new List<SqlColumn>();
        }

        /// <summary>
        /// Loads the tables.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <returns>List&lt;Table&gt;.</returns>
        public override SqlList<SqlTable> LoadTables(SqlDatabase database)
        {
            try
            {
                // Only InvalidOperationException is absorbed here; any other exception from the
                // base call propagates to the caller.
                var res = base.LoadTables(database);

                // Yes this seems like a wasted check but some providers do not
                // implment GetSchemaTable for Tables and Views.
                // If the first check fails do nothing.
                if (res.Any())
                {
                    // An empty result is treated the same as a failure, because some drivers
                    // return nothing instead of throwing. As in the information_schema fallback the
                    // tables belong to the listed database: the driver's catalog need not name it
                    // (MySQL reports 'def', its database being the schema).
                    foreach (var table in res) table.DatabaseName = database.Name;
                    return res;
                }
            }
            catch (InvalidOperationException) { }
            return LoadTablesFromInformationSchema(database);
        }

        /// <summary>
        /// Escapes a value for use inside a quoted SQL string literal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeLiteral(string value)
        {
            // Doubles single quotes so a name like O'Brien becomes O''Brien inside the literal;
            // null becomes an empty string.
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Loads the tables from information schema.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <returns>List&lt;Table&gt;.</returns>
        private SqlList<SqlTable> LoadTablesFromInformationSchema(SqlDatabase database)
        {
            var res = new SqlList<SqlTable>();
            try
            {
                using (var conn = _providerFactory.GetConnection(ConnectionString))
                {
                    conn.Open();
                    // The database name is matched against either catalog or schema because
                    // servers differ in which column holds it.
                    using(var command = _providerFactory.CreateCommand("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_CATALOG = '" + EscapeLiteral(database.Name) + "' OR TABLE_SCHEMA = '" + EscapeLiteral(database.Name) + "'", conn))
                    {
                        DbDataReader reader = null;
                        try
                        {
                            reader = command.ExecuteReader();
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Schema owner is passed as null since only TABLE_NAME is
                                    // selected.
                                    res.Add(new SqlTable(this, database.Name, null, reader.GetString(0)));
                                }
                            }
                        }
                        finally
                        {
                            // Closed explicitly in finally because the reader is not in a using
                            // block.
                            if (reader != null && !reader.IsClosed)
                            {
                                reader.Close();
                            }
                        }
                    }
                }
            }
            catch (SystemException)
            {

            }
            return res;
        }

        /// <summary>
        /// Loads the views.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <returns>List&lt;View&gt;.</returns>
        public override SqlList<SqlView> LoadViews(SqlDatabase database)
        {
            try
            {
                var res = base.LoadViews(database);

                // Yes this seems like a wasted check but some providers do not
                // implment GetSchemaTable for Tables and Views.
                // If the first check fails do nothing.
                if (res.Any())
                {
                    foreach (var view in res) view.DatabaseName = database.Name;
                    return res;
                }
            }
            catch (InvalidOperationException) {}
            // Same fallback rule as tables: empty or InvalidOperationException from the base call
            // switches to information_schema.VIEWS.
            return LoadViewsFromInformationSchema(database);
        }

        /// <summary>
        /// Loads the views from information schema.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <returns>List&lt;View&gt;.</returns>
        private SqlList<SqlView> LoadViewsFromInformationSchema(SqlDatabase database)
        {
            var res = new SqlList<SqlView>();
            try
            {
                using (var conn = _providerFactory.GetConnection(ConnectionString))
                {
                    conn.Open();
                    // Matches catalog or schema for the same reason as the table query.
                    using (var command = _providerFactory.CreateCommand("SELECT TABLE_NAME FROM information_schema.VIEWS WHERE TABLE_CATALOG = '" + EscapeLiteral(database.Name) + "' OR TABLE_SCHEMA = '" + EscapeLiteral(database.Name) + "'", conn))
                    {
                        DbDataReader reader = null;
                        try
                        {
                            reader = command.ExecuteReader();
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    res.Add(new SqlView(this, database.Name, null, reader.GetString(0)));
                                }
                            }
                        }
                        finally
                        {
                            if (reader != null && !reader.IsClosed)
                            {
                                reader.Close();
                            }
                        }
                    }
                }
            }
            catch (SystemException)
            {

            }
            return res;
        }

        /// <summary>
        /// Gets the Schema DataTable based on a SQL Command.  This is used to get column information.
        /// </summary>
        /// <param name="sqlCmd">The SQL CMD.</param>
        /// <returns>DataTable.</returns>
        public override DataTable GetSchemaDataTable(string sqlCmd)
        {
            var sourceTable = new DataTable();

            using (var conn = _providerFactory.GetConnection(ConnectionString))
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (var adapter = _providerFactory.CreateDataAdapter(sqlCmd, conn))
                {
                    // FillSchema reads column metadata only; SchemaType.Source keeps the source
                    // column names rather than applying table mappings.
                    adapter.FillSchema(sourceTable, SchemaType.Source);
                }
            }

            return sourceTable;
        }
    }
}
