using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.Globalization;
using System.Runtime.InteropServices;
using MSOLEDB = System.Data.OleDb;

namespace DatabaseSchema.SqlSchemaNavigator
{
    /// <summary>
    /// Schema provider over System.Data.OleDb, made from the ODBC one of Belverel.BDC.Common for the OLE DB reader. The constructor opens a connection, so an unreachable
    /// data source fails at construction.
    /// </summary>
    public class SqlSchemaOleDbProvider : SqlSchemaProvider, ISqlSchemaProvider
    {
        public SqlSchemaOleDbProvider(string connectionString, string schema)
        {
            ConnectionString = connectionString;
            Schema = schema;
            LoadProviderCollections();
        }

        public SqlSchemaOleDbProvider(string connectionString) : this(connectionString, null)
        {
        }

        private void LoadProviderCollections()
        {
            ProviderCollection = new List<string>();

            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new PlatformNotSupportedException();
            using (OleDbConnection Connection = new OleDbConnection(ConnectionString))
            {
                Connection.Open();
                DataTable schemaTable = GetMetaDataCollections(Connection);
                foreach (DataRow row in schemaTable.Rows)
                {
                    ProviderCollection.Add(row[0].ToString());
                }
            }
        }

        /// <summary>
        /// The provider's MetaDataCollections, read on the connection the constructor opens.
        /// </summary>
        protected virtual DataTable GetMetaDataCollections(OleDbConnection connection)
        {
            return connection.GetSchema();
        }

        /// <summary>
        /// Opens a new connection per call. The returned DataTable outlives the connection.
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restriction)
        {
            using (OleDbConnection Connection = new OleDbConnection(ConnectionString))
            {
                Connection.Open();
                return Connection.GetSchema(collectionName, restriction);
            }
        }

        /// <summary>
        /// Returns "Database" when the driver reports an empty database name.
        /// </summary>
        public override string GetDatabaseName()
        {
            using (MSOLEDB.OleDbConnection connection = new MSOLEDB.OleDbConnection(ConnectionString))
            {
                connection.Open();
                if (!String.IsNullOrEmpty(connection.Database))
                {
                    return connection.Database;
                }
            }

            return "Database";
        }

        public override ISqlSchemaProvider Copy(string connectionString, string schema)
        {
            return new SqlSchemaOleDbProvider(connectionString, schema);
        }

        /// <summary>
        /// Same caching and UNKNOWN fallback entry as the Oracle provider. Unlike it, rows with no
        /// ProviderDbType are skipped and Length is never set.
        /// </summary>
        protected override void LoadDataTypes()
        {
            if( _dataTypes == null )
            {
                _dataTypes = new List<SqlDataType>();

                SqlDataType objectType = new SqlDataType();
                objectType.Id = 0;
                objectType.BaseName = "UNKNOWN";
                objectType.Name = "UNKNOWN";
                objectType.ClrType = Type.GetType("System.String");
                objectType.VariableLength = false;
                _dataTypes.Add(objectType);

                if (ProviderSupports("DataTypes"))
                {
                    DataTable dataTypes = GetSchema("DataTypes");
                    SqlDataType dataType;

                    foreach (DataRow row in dataTypes.Rows)
                    {
                        // Without a ProviderDbType there is no Id or OleDbType name, so the row is
                        // left out.
                        if (row["ProviderDbType"] != DBNull.Value)
                        {
                            dataType = new SqlDataType();
                            dataType.Id = Convert.ToInt32(row["ProviderDbType"], CultureInfo.InvariantCulture);
                            dataType.BaseName = row["TypeName"].ToString();
                            // An OleDbType value with no enum member prints as its number.
                            dataType.Name = ((OleDbType)Convert.ToInt32(row["ProviderDbType"], CultureInfo.InvariantCulture)).ToString();
                            dataType.ClrType = Type.GetType(row["DataType"].ToString());
                            dataType.VariableLength = !Convert.ToBoolean(row["IsFixedLength"], CultureInfo.InvariantCulture);

                            _dataTypes.Add(dataType);
                        }
                    }
                }
            }
        }

        public override List<SqlColumn> LoadColumns(SqlTable table)
        {
            List<SqlColumn> _list = new List<SqlColumn>();

            DataTable indexColumns = null;

            if (ProviderSupports("Indexes"))
            {
                // OLE DB index restrictions are catalog, schema, index name, type and then table
                // name.
                indexColumns = GetSchema("Indexes", new[] {null, table.Schema, null, null, table.Name });
            }
            
            if (ProviderSupports("Columns"))
            {
                DataTable columns = GetSchema("Columns", new[] {null, table.Schema, table.Name });
                var columnHelper = new OleDbColumnNames();

                // Sorting by ordinal position keeps columns in table order.
                columns.DefaultView.Sort = String.Format("{0} ASC", columnHelper.OrdinalPosition);

                foreach (DataRowView row in columns.DefaultView)
                {
                    SqlColumn column = new SqlColumn();
                    column.Name = row[columnHelper.ColumnName].ToString();
                    column.AllowNull = ToBoolean(row[columnHelper.IsNullable].ToString());
                    column.DataType = GetSqlDataType(row[columnHelper.DataType]);

                    if (row[columnHelper.ColumnSize] != DBNull.Value)
                    {
                        // The size is read as Int32 and widened into the Int64 length.
                        column.DataTypeLength = Convert.ToInt32(row[columnHelper.ColumnSize], CultureInfo.InvariantCulture);
                    }

                    // Precision and Scale are read only when the helper found such a column and
                    // the value is not DBNull.
                    if (columnHelper.Precision != null && row[columnHelper.Precision] != DBNull.Value)
                    {
                        column.Precision = Convert.ToInt32(row[columnHelper.Precision], CultureInfo.InvariantCulture);
                    }

                    if (columnHelper.Scale != null && row[columnHelper.Scale] != DBNull.Value)
                    {
                        column.Scale = Convert.ToInt32(row[columnHelper.Scale], CultureInfo.InvariantCulture);
                    }

                    if (indexColumns != null)
                    {
                        foreach (DataRow indexRow in indexColumns.Rows)
                        {
                            // Any column in a unique index is flagged as primary key, not only
                            // columns of a primary-key constraint.
                            if (ToBoolean(indexRow["UNIQUE"].ToString()))
                            {
                                if (indexRow["COLUMN_NAME"].ToString() == column.Name)
                                {
                                    column.PrimaryKey = true;
                                    break;
                                }
                            }
                        }
                    }

                    _list.Add(column);
                }
            }

            return _list;
        }

        /// <summary>
        /// Same rules as the table overload, without primary-key detection.
        /// </summary>
        public override List<SqlColumn> LoadColumns(SqlView view)
        {
            List<SqlColumn> _list = new List<SqlColumn>();
            if (ProviderSupports("Columns"))
            {
                DataTable columns = GetSchema("Columns", new[] { null, view.Schema, view.Name });
                var columnHelper = new OleDbColumnNames();

                columns.DefaultView.Sort = String.Format("{0} ASC", columnHelper.OrdinalPosition);

                foreach (DataRowView row in columns.DefaultView)
                {
                    SqlColumn column = new SqlColumn();
                    column.Name = row[columnHelper.ColumnName].ToString();
                    column.AllowNull = ToBoolean(row[columnHelper.IsNullable].ToString());
                    column.DataType = GetSqlDataType(row[columnHelper.DataType]);

                    if (row[columnHelper.ColumnSize] != DBNull.Value)
                    {
                        column.DataTypeLength = Convert.ToInt32(row[columnHelper.ColumnSize], CultureInfo.InvariantCulture);
                    }

                    if (columnHelper.Precision != null && row[columnHelper.Precision] != DBNull.Value)
                    {
                        column.Precision = Convert.ToInt32(row[columnHelper.Precision], CultureInfo.InvariantCulture);
                    }

                    if (columnHelper.Scale != null && row[columnHelper.Scale] != DBNull.Value)
                    {
                        column.Scale = Convert.ToInt32(row[columnHelper.Scale], CultureInfo.InvariantCulture);
                    }

                    _list.Add(column);
                }
            }
            return _list;
        }
        
        /// <summary>
        /// Reads column metadata for the command through FillSchema. No rows are loaded.
        /// </summary>
        public override DataTable GetSchemaDataTable(string sqlCmd)
        {
            DataTable schemaTable = new DataTable();
            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                using (OleDbDataAdapter adapter = new OleDbDataAdapter(sqlCmd, conn))
                {
                    adapter.FillSchema(schemaTable, SchemaType.Source);

                }
            }
            return schemaTable;
        }

        /// <summary>
        /// Column names of the OLE DB "Columns" schema rowset.
        /// </summary>
        private class OleDbColumnNames
        {
            public readonly string ColumnName = "COLUMN_NAME";
            public readonly string OrdinalPosition = "ORDINAL_POSITION";
            public readonly string IsNullable = "IS_NULLABLE";
            public readonly string DataType = "DATA_TYPE";
            public readonly string ColumnSize = "CHARACTER_MAXIMUM_LENGTH";
            public readonly string Precision = "NUMERIC_PRECISION";
            public readonly string Scale = "NUMERIC_SCALE";
        }
    }
}
