using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.DataSync.Providers.SqlCe
{
    /// <summary>
    /// Schema provider for a SQL Server Compact file; the file is treated as one database named
    /// "Database", with square-bracket quoting and "?" parameter markers.
    /// </summary>
    public class SqlCeSchemaDbProvider : SqlSchemaProvider
    {
        public SqlCeSchemaDbProvider(string connectionString, string schema)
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

            using (var conn = new SqlCeConnection(ConnectionString))
            {
                conn.Open();
                foreach (DataRow dr in conn.GetSchema().Rows)
                {
                    // Column 0 of each row from the parameterless GetSchema call holds the
                    // collection name.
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
            using (var cn = new SqlCeConnection(ConnectionString))
            {
                cn.Open();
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
                    // SchemaType.Source describes the columns the query returns without loading
                    // any rows; the caller receives an empty table carrying only column metadata.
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
            if (_dataTypes == null)
            {
                _dataTypes = new List<SqlDataType>
                {
                    new SqlDataType { Id = 0, BaseName = "UNKNOWN", Name = "UNKNOWN", ClrType = typeof(string), VariableLength = false }
                };

                if (ProviderSupports("DataTypes"))
                {
                    foreach (DataRow row in GetSchema("DataTypes").Rows)
                    {
                        if (row["ProviderDbType"] == DBNull.Value)
                            continue;

                        var dataType = new SqlDataType
                        {
                            Id = Convert.ToInt32(row["ProviderDbType"], CultureInfo.InvariantCulture),
                            BaseName = row["TypeName"].ToString(),
                            Name = row["TypeName"].ToString(),
                            ClrType = Type.GetType(row["DataType"].ToString()),
                            VariableLength = row["IsFixedLength"] != DBNull.Value && !Convert.ToBoolean(row["IsFixedLength"], CultureInfo.InvariantCulture)
                        };

                        if (row.Table.Columns.Contains("ColumnSize") && row["ColumnSize"] != DBNull.Value)
                        {
                            dataType.Length = Convert.ToInt64(row["ColumnSize"], CultureInfo.InvariantCulture);
                        }

                        _dataTypes.Add(dataType);
                    }
                }
            }
        }

        public override List<SqlColumn> LoadColumns(SqlTable table)
        {
            return LoadColumns(table.Schema, table.Name);
        }

        public override List<SqlColumn> LoadColumns(SqlView view)
        {
            return LoadColumns(view.Schema, view.Name);
        }

        /// <summary>
        /// Columns in ordinal order from the Columns collection, with key, nullability, size, precision and scale.
        /// </summary>
        private List<SqlColumn> LoadColumns(string schema, string name)
        {
            var list = new List<SqlColumn>();

            if (!ProviderSupports("Columns"))
                return list;

            DataTable columns = GetSchema("Columns", new[] { null, schema, name });
            string nameColumn = FindColumn(columns, "COLUMN_NAME");
            string nullableColumn = FindColumn(columns, "IS_NULLABLE", "NULLABLE");
            string typeColumn = FindColumn(columns, "DATA_TYPE", "TYPE_NAME");
            string keyColumn = FindColumn(columns, "PRIMARY_KEY");
            string sizeColumn = FindColumn(columns, "CHARACTER_MAXIMUM_LENGTH", "COLUMN_SIZE");
            string precisionColumn = FindColumn(columns, "NUMERIC_PRECISION");
            string scaleColumn = FindColumn(columns, "NUMERIC_SCALE");
            columns.DefaultView.Sort = String.Format("{0} ASC", FindColumn(columns, "ORDINAL_POSITION"));

            foreach (DataRowView row in columns.DefaultView)
            {
                var column = new SqlColumn
                {
                    Name = row[nameColumn].ToString(),
                    AllowNull = nullableColumn != null && ToBoolean(row[nullableColumn].ToString()),
                    DataType = GetSqlDataType(row[typeColumn])
                };

                if (keyColumn != null && row[keyColumn] != DBNull.Value)
                    column.PrimaryKey = ToBoolean(row[keyColumn].ToString());

                if (sizeColumn != null && row[sizeColumn] != DBNull.Value)
                    column.DataTypeLength = Convert.ToInt64(row[sizeColumn], CultureInfo.InvariantCulture);

                if (precisionColumn != null && row[precisionColumn] != DBNull.Value)
                    column.Precision = Convert.ToInt32(row[precisionColumn], CultureInfo.InvariantCulture);

                if (scaleColumn != null && row[scaleColumn] != DBNull.Value)
                    column.Scale = Convert.ToInt32(row[scaleColumn], CultureInfo.InvariantCulture);

                list.Add(column);
            }

            return list;
        }

        /// <summary>
        /// The first of the given column names the collection holds, or null.
        /// </summary>
        private static string FindColumn(DataTable table, params string[] names)
        {
            foreach (var n in names)
            {
                if (table.Columns.Contains(n))
                    return table.Columns[n].ColumnName;
            }
            return null;
        }

        public override string GetDatabaseName()
        {
            return "Database";
        }

        /// <summary>
        /// A new instance reloads the collection list from the given connection.
        /// </summary>
        public override ISqlSchemaProvider Copy(string connectionString, string schema)
        {
            return new SqlCeSchemaDbProvider(connectionString, schema);
        }
    }
}
