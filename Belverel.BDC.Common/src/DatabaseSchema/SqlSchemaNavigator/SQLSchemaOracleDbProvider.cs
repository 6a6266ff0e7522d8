/*
 * Reads Oracle metadata through System.Data.OracleClient for the schema navigator: provider
 * collections, data types, table and view columns, and the user tables and views of the configured
 * schema. Like the ODBC provider it fills ProviderCollection in the constructor and opens a new
 * connection for each metadata call. Table and view loading call LoadDatabaseConfig first when
 * _init is not set, then resolve the database name and list the matching objects. Primary keys
 * come from the PrimaryKeys collection joined to IndexColumns, and procedures are not read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;

namespace DatabaseSchema.SqlSchemaNavigator
{
    public class SqlSchemaOracleDbProvider : SqlSchemaProvider, ISqlSchemaProvider
    {
        /// <summary>
        /// Connects during construction, so connection errors surface here rather than on first
        /// use.
        /// </summary>
        public SqlSchemaOracleDbProvider(string connectionString, string schema)
        {
            ConnectionString = connectionString;
            Schema = schema;
            LoadProviderCollections();
        }

        private void LoadProviderCollections()
        {
            ProviderCollection = new List<string>();

            using (OracleConnection Connection = new OracleConnection(ConnectionString))
            {
                Connection.Open();
                // GetSchema with no arguments returns the MetaDataCollections table; the first
                // column of each row is the collection name.
                DataTable schemaTable = Connection.GetSchema();
                foreach (DataRow row in schemaTable.Rows)
                {
                    ProviderCollection.Add(row[0].ToString());
                }
            }
        }

        public override DataTable GetSchema(string collectionName, string[] restriction)
        {
            using (OracleConnection Connection = new OracleConnection(ConnectionString))
            {
                Connection.Open();
                // The restriction array is passed through as given, with no separate path for
                // null.
                return Connection.GetSchema(collectionName, restriction);
            }
        }

        public override string GetDatabaseName()
        {
            using (OracleConnection connection = new OracleConnection(ConnectionString))
            {
                connection.Open();
                if (!String.IsNullOrEmpty(connection.Database))
                {
                    return connection.Database;
                }
            }

            // Returns the literal "Database" when the connection reports a null or empty database
            // name.
            return "Database";
        }

        public override ISqlSchemaProvider Copy(string connectionString, string schema)
        {
            return new SqlSchemaOracleDbProvider(connectionString, schema);
        }

        protected override void LoadDataTypes()
        {
            // Built once per instance; entry 0 is the UNKNOWN catch-all mapped to System.String.
            if (_dataTypes == null)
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
                        dataType = new SqlDataType();
                        dataType.Id = Convert.ToInt32(row["ProviderDbType"], CultureInfo.InvariantCulture);
                        dataType.BaseName = row["TypeName"].ToString();
                        // The ProviderDbType number is cast to OracleType to name the type; a
                        // number outside the enum prints as digits.
                        dataType.Name = ((OracleType)Convert.ToInt32(row["ProviderDbType"], CultureInfo.InvariantCulture)).ToString();
                        dataType.ClrType = Type.GetType(row["DataType"].ToString());
                        dataType.VariableLength = !Convert.ToBoolean(row["IsFixedLength"], CultureInfo.InvariantCulture);
                        // Length is recorded only when the collection reports a ColumnSize;
                        // otherwise it keeps its default.
                        if (row["ColumnSize"] != DBNull.Value)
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
            List<SqlColumn> _list = new List<SqlColumn>();

            DataTable indexColumns = null;
            DataTable primaryKeys;
            SqlColumnHelper indexHelper = null;

            // Primary-key columns are looked up only when both collections are supported;
            // otherwise no column is flagged.
            if (ProviderSupports("IndexColumns") && ProviderSupports("PrimaryKeys"))
            {
                // Restrictions here are owner and table name, with no leading catalog position as
                // in the ODBC provider.
                primaryKeys = GetSchema("PrimaryKeys", new[] { table.Schema, table.Name });
                if (primaryKeys.Rows.Count > 0)
                {
                    // Only the first primary-key row is used: its owner and constraint name select
                    // that constraint's index columns, narrowed further to this schema and table.
                    indexColumns = GetSchema("IndexColumns", new[] { primaryKeys.Rows[0]["OWNER"].ToString(), primaryKeys.Rows[0]["CONSTRAINT_NAME"].ToString(), table.Schema, table.Name });
                    indexHelper = new SqlColumnHelper(indexColumns.Columns);
                }
            }

            if (ProviderSupports("Columns"))
            {
                DataTable columns = GetSchema("Columns", new[] { table.Schema, table.Name });
                SqlColumnHelper columnHelper = new SqlColumnHelper(columns.Columns);

                // No sort is applied, so columns come in the order the provider returned them.
                foreach (DataRowView row in columns.DefaultView)
                {
                    SqlColumn column = new SqlColumn();
                    column.Name = row[columnHelper.ColumnName].ToString();
                    column.AllowNull = ToBoolean(row[columnHelper.IsNullable].ToString());
                    column.DataType = GetSqlDataType(row[columnHelper.DataType]);

                    if (row[columnHelper.ColumnSize] != DBNull.Value)
                    {
                        // Column sizes are read as Int64 into the nullable DataTypeLength;
                        // Precision and Scale are not read here, so they stay null.
                        column.DataTypeLength = Convert.ToInt64(row[columnHelper.ColumnSize], CultureInfo.InvariantCulture);
                    }

                    // A column is flagged when its name matches any row of the key's index
                    // columns; for a key on (ID, CODE) both ID and CODE are flagged.
                    if (indexColumns != null && indexHelper != null)
                    {
                        foreach (DataRow indexRow in indexColumns.Rows)
                        {
                            if (indexRow[columnHelper.ColumnName].ToString() == column.Name)
                            {
                                column.PrimaryKey = true;
                                break;
                            }
                        }
                    }

                    _list.Add(column);
                }
            }

            return _list;
        }

        public override List<SqlColumn> LoadColumns(SqlView view)
        {
            List<SqlColumn> _list = new List<SqlColumn>();
            if (ProviderSupports("Columns"))
            {
                DataTable columns = GetSchema("Columns", new[] { view.Schema, view.Name });
                SqlColumnHelper columnHelper = new SqlColumnHelper(columns.Columns);

                // View columns get only name, nullability and type; length, precision, scale and
                // PrimaryKey keep their defaults.
                foreach (DataRowView row in columns.DefaultView)
                {
                    SqlColumn column = new SqlColumn();
                    column.Name = row[columnHelper.ColumnName].ToString();
                    column.AllowNull = ToBoolean(row[columnHelper.IsNullable].ToString());
                    column.DataType = GetSqlDataType(row[columnHelper.DataType]);

                    _list.Add(column);
                }
            }
            return _list;
        }

        public override SqlList<SqlTable> LoadTables(SqlDatabase database)
        {
            if (!_init)
            {
                LoadDatabaseConfig();
            }
            // GetDatabaseName opens its own connection; the name it returns is given to every
            // table created below.
            string databaseName = GetDatabaseName();

            SqlList<SqlTable> list = new SqlList<SqlTable>();

            if (ProviderSupports("Tables"))
            {
                DataTable tables = GetSchema("Tables", new[] { Schema });
                SqlColumnHelper tableHelper = new SqlColumnHelper(tables.Columns);

                // Sorting the view by table name makes the resulting list alphabetical.
                tables.DefaultView.Sort = String.Format("{0} ASC", tableHelper.TableName);

                foreach (DataRowView row in tables.DefaultView)
                {
                    // Only rows whose type reads USER, in any letter case, are kept; every other
                    // type value is dropped.
                    switch (row[tableHelper.TableType].ToString().ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "USER":
                            list.Add(new SqlTable(this, databaseName, row[tableHelper.Schema].ToString(), row[tableHelper.TableName].ToString()));
                            break;
                    }
                }
            }
            return list;
        }

        public override SqlList<SqlView> LoadViews(SqlDatabase database)
        {
            if (!_init)
            {
                LoadDatabaseConfig();
            }
            string databaseName = GetDatabaseName();

            SqlList<SqlView> list = new SqlList<SqlView>();

            if (ProviderSupports("Views"))
            {
                DataTable views = GetSchema("Views", new[] { Schema });
                SqlColumnHelper viewHelper = new SqlColumnHelper(views.Columns);

                views.DefaultView.Sort = String.Format("{0} ASC", viewHelper.TableName);

                // Every view row is kept, with no type filter, and each SqlView gets the database
                // name read above.
                foreach (DataRowView row in views.DefaultView)
                {
                    list.Add(new SqlView(this, databaseName, row[viewHelper.Schema].ToString(), row[viewHelper.ViewName].ToString()));
                }
            }

            return list;
        }

        public override SqlList<SqlProcedure> LoadProcedures(SqlDatabase database)
        {
            if ( !_init )
            {
                LoadDatabaseConfig();
            }

            // Always returns an empty list, since procedures are not read from Oracle.
            return new SqlList<SqlProcedure>();
        }

        public override DataTable GetSchemaDataTable(string sqlCmd)
        {
            DataTable schemaTable = new DataTable();
            using (OracleConnection conn = new OracleConnection(ConnectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                using (OracleDataAdapter adapter = new OracleDataAdapter(sqlCmd, conn))
                {
                    // Fills only the column definitions of the command's result; the returned
                    // table has no rows.
                    adapter.FillSchema(schemaTable, SchemaType.Source);
                    
                }
            }
            return schemaTable;
        }

    }
}
