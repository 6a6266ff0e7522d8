using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Mono.Data.Sqlite;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.DataSync.Providers.SQLite
{
    /// <summary>
    /// Schema provider for an SQLite database file; the file is treated as one database named
    /// "Database", with square-bracket quoting and "?" parameter markers.
    /// </summary>
    public class SqlSchemaSQLiteProvider : SqlSchemaProvider
    {
        public SqlSchemaSQLiteProvider(string connectionString, string schema)
        {
            ConnectionString = connectionString;
            Schema = schema;

            // The constructor opens the file to list its schema collections, so a bad connection
            // string fails here rather than on first use.
            LoadProviderCollections();
        }

        private void LoadProviderCollections()
        {
            ProviderCollection = new List<string>();

            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                foreach (DataRow dr in conn.GetSchema().Rows)
                {
                    ProviderCollection.Add(dr[0].ToString());
                }
            }
        }

        public override void LoadDatabaseConfig()
        {
            ParameterMarker = "?";
            StartQuoteChar = "[";
            EndQuoteChar = "]";
            _init = true;
        }

        public override DataTable GetSchema(string collectionName, string[] restriction)
        {
            using (var cn = new SqliteConnection(ConnectionString))
            {
                cn.Open();
                return cn.GetSchema(collectionName, restriction);
            }
        }

        public override List<SqlDatabase> LoadDatabases()
        {
            // An SQLite file holds a single database
            return new List<SqlDatabase> { new SqlDatabase("Database", this) };
        }

        public override DataTable GetSchemaDataTable(string sqlCmd)
        {
            var metaData = new DataTable();

            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();

                using (var da = new SqliteDataAdapter(sqlCmd, conn))
                {
                    da.FillSchema(metaData, SchemaType.Source);
                }
            }
            return metaData;
        }

        public override string GetDatabaseName()
        {
            return "Database";
        }

        /// <summary>
        /// The type names SQLite reports, after an UNKNOWN entry at position 0 that unmatched ids
        /// fall back to.
        /// </summary>
        protected override void LoadDataTypes()
        {
            if (_dataTypes == null)
            {
                _dataTypes = new List<SqlDataType>();

                var objectType = new SqlDataType();
                objectType.Id = 0;
                objectType.BaseName = "UNKNOWN";
                objectType.Name = "UNKNOWN";
                objectType.ClrType = typeof(string);
                objectType.VariableLength = false;
                _dataTypes.Add(objectType);

                if (ProviderSupports("DataTypes"))
                {
                    foreach (DataRow row in GetSchema("DataTypes").Rows)
                    {
                        var dataType = new SqlDataType();
                        dataType.Id = row["ProviderDbType"] != DBNull.Value ? Convert.ToInt32(row["ProviderDbType"], CultureInfo.InvariantCulture) : 0;
                        dataType.BaseName = row["TypeName"].ToString();
                        dataType.Name = row["TypeName"].ToString();
                        dataType.ClrType = Type.GetType(row["DataType"].ToString());
                        dataType.VariableLength = row["IsFixedLength"] != DBNull.Value && !Convert.ToBoolean(row["IsFixedLength"], CultureInfo.InvariantCulture);
                        _dataTypes.Add(dataType);
                    }
                }
            }
        }

        public override List<SqlColumn> LoadColumns(SqlTable table)
        {
            return LoadColumns(table.Name);
        }

        public override List<SqlColumn> LoadColumns(SqlView view)
        {
            return LoadColumns(view.Name);
        }

        /// <summary>
        /// Columns in table order from the "Columns" collection, whose restrictions are catalog,
        /// schema (unused by SQLite) and then table name.
        /// </summary>
        private List<SqlColumn> LoadColumns(string tableName)
        {
            var list = new List<SqlColumn>();

            if (ProviderSupports("Columns"))
            {
                var columns = GetSchema("Columns", new[] { null, null, tableName });

                columns.DefaultView.Sort = "ORDINAL_POSITION ASC";

                foreach (DataRowView row in columns.DefaultView)
                {
                    var column = new SqlColumn();
                    column.Name = row["COLUMN_NAME"].ToString();
                    column.AllowNull = ToBoolean(row["IS_NULLABLE"].ToString());
                    column.DataType = GetSqlDataType(row["DATA_TYPE"]);

                    if (row["CHARACTER_MAXIMUM_LENGTH"] != DBNull.Value)
                        column.DataTypeLength = Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"], CultureInfo.InvariantCulture);

                    if (row["PRIMARY_KEY"] != DBNull.Value)
                        column.PrimaryKey = Convert.ToBoolean(row["PRIMARY_KEY"], CultureInfo.InvariantCulture);

                    list.Add(column);
                }
            }

            return list;
        }

        public override ISqlSchemaProvider Copy(string connectionString, string schema)
        {
            return new SqlSchemaSQLiteProvider(connectionString, schema);
        }
    }
}
