/*
 * Adapts the shared SqlSchemaProvider base to an EffiProz database by reading schema through
 * ADO.NET GetSchema collections and data adapter metadata. The constructor stores the connection
 * string and schema, then connects once to list the available metadata collections, so a
 * connection that cannot be opened fails during construction. Each query method opens its own
 * connection inside a using block, so no connection is held between calls. Data types and columns
 * are read through SchemaCollectionLoader, and the provider exposes a single database named
 * "Database".
 */
using System.Collections.Generic;
using System.Data;
using System.Data.EffiProz;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.DataSync.Providers.EffiProz
{
    public class EffiProzSchemaDbProvider : SqlSchemaProvider
    {
        #region Constructor

        public EffiProzSchemaDbProvider(string connectionString, string schema)
        {
            ConnectionString = connectionString;
            Schema = schema;

            // Runs last because it reads ConnectionString, which must already be set.
            LoadProviderCollections();
        }

        #endregion

        #region Public Methods

        private void LoadProviderCollections()
        {
            ProviderCollection = new List<string>();

            using (var conn = new EfzConnection(ConnectionString))
            {
                conn.Open();

                // With no arguments, GetSchema returns the MetaDataCollections table, and its
                // first column holds each collection's name.
                DataTable tables = conn.GetSchema();

                foreach (DataRow dr in tables.Rows)
                {
                    ProviderCollection.Add(dr[0].ToString());
                }
            }
        }

        public override void LoadDatabaseConfig()
        {
            ParameterMarker = "@";
            StartQuoteChar = "\"";
            EndQuoteChar = "\"";

            _init = true;
        }

        public override DataTable GetSchema(string collectionName, string[] restriction)
        {
            using (var conn = new EfzConnection(ConnectionString))
            {
                conn.Open();
                // The returned DataTable is already filled, so disposing the connection on return
                // does not affect it.
                return conn.GetSchema(collectionName, restriction);
            }
        }

        public override List<SqlDatabase> LoadDatabases()
        {
            // A single entry, whose name matches what GetDatabaseName returns.
            return new List<SqlDatabase> { new SqlDatabase("Database", this) };
        }

        public override DataTable GetSchemaDataTable(string sqlCmd)
        {
            var destinationSchema = new DataTable();
            
            using (var conn = new EfzConnection(ConnectionString))
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                
                using (var ad = new EfzDataAdapter(sqlCmd, conn))
                {
                    // SchemaType.Source fills only the column definitions of the query result and
                    // loads no rows, so destinationSchema describes the shape of what sqlCmd
                    // returns.
                    ad.FillSchema(destinationSchema, SchemaType.Source);
                }
            }

            return destinationSchema;
        }
        #endregion

        /// <summary>
        /// Types come from the DataTypes collection, after an UNKNOWN entry (id 0) that unmatched ids fall back to.
        /// </summary>
        protected override void LoadDataTypes()
        {
            SchemaCollectionLoader.LoadDataTypes(this, ref _dataTypes);
        }

        public override List<SqlColumn> LoadColumns(SqlTable table)
        {
            return SchemaCollectionLoader.LoadColumns(this, ToBoolean, table.Schema, table.Name);
        }

        public override List<SqlColumn> LoadColumns(SqlView view)
        {
            return SchemaCollectionLoader.LoadColumns(this, ToBoolean, view.Schema, view.Name);
        }

        #region ISchemaProvider Implementation

        public override string GetDatabaseName()
        {
            return "Database";
        }

        public override ISqlSchemaProvider Copy(string connectionString, string schema)
        {
            // Builds a fresh provider, which connects again to list the collections.
            return new EffiProzSchemaDbProvider(connectionString, schema);
        }

        #endregion
    }
}
