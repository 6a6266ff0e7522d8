/*
 * Serves SQL Server Compact schema metadata by opening a new connection for each request and
 * reading either its schema collections or the result shape of a query. The constructor stores the
 * connection string and schema, then immediately connects to record the name of each metadata
 * collection. Column and data type loading are handed to a shared loader along with this provider.
 * The provider reports one database with a fixed name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.DataSync.Providers.SqlCe
{
    public class SqlCeSchemaDbProvider : SqlSchemaProvider
    {
        public SqlCeSchemaDbProvider(string connectionString, string schema)
        {
            ConnectionString = connectionString;
            Schema = schema;

            // This runs inside the constructor, so the database must be reachable when the
            // provider is created; a failure to open is thrown from the constructor.
            LoadProviderCollections();
        }

        private void LoadProviderCollections()
        {
            ProviderCollection = new List<string>();

            using (var conn = new SqlCeConnection(ConnectionString))
            {
                conn.Open();
                // Parameterless GetSchema returns the metadata collections list, whose first
                // column holds each collection name.
                foreach (DataRow dr in conn.GetSchema().Rows)
                {
                    ProviderCollection.Add(dr[0].ToString());
                }
            }          
        }

        public override void LoadDatabaseConfig()
        {
            // Parameters are positional "?" markers and identifiers are bracket-quoted, e.g.
            // [Orders].
            ParameterMarker = "?";
            StartQuoteChar = "[";
            EndQuoteChar = "]";
            _init = true;
        }

        public override DataTable GetSchema(string collectionName, string[] restriction)
        {
            using (var cn = new SqlCeConnection(ConnectionString))
            {
                cn.Open();
                // The table is filled before the using block disposes the connection, so the
                // returned DataTable stays usable.
                return cn.GetSchema(collectionName, restriction);
            }
        }

        public override List<SqlDatabase> LoadDatabases()
        {
            //SQL CE Only has a Single Database
            return new List<SqlDatabase> { new SqlDatabase("Database", this) };
        }

        public override DataTable GetSchemaDataTable(string sqlCmd)
        {
            DataTable metaData = new DataTable();

            using (var conn = new SqlCeConnection(ConnectionString))
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (var da = new SqlCeDataAdapter(sqlCmd, conn))
                {
                    // With SchemaType.Source this reads only the column structure of the query's
                    // result, not its rows.
                    da.FillSchema(metaData, SchemaType.Source);
                }
            }
            return metaData;
        }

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

        public override string GetDatabaseName()
        {
            // Matches the name given to the single database in LoadDatabases.
            return "Database";
        }

        public override ISqlSchemaProvider Copy(string connectionString, string schema)
        {
            // Building a new provider opens another connection to reload the collection names.
            return new SqlCeSchemaDbProvider(connectionString, schema);
        }
    }
}
