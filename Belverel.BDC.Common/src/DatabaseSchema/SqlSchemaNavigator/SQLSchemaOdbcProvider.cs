/*
 * Reads database metadata through ODBC for the schema navigator: it lists the provider's metadata
 * collections, builds the data type list, and turns the Columns and Indexes collections into
 * SqlColumn objects for a table or view. The constructor fills ProviderCollection first, and the
 * loading methods consult ProviderSupports before asking for any collection. Each public call
 * opens and disposes its own connection, so none is kept between calls. When the driver's
 * GetSchema throws one of three exception types, the collection is read through
 * OdbcInformationSchema instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.Common;
using System.Globalization;
using MSODBC = System.Data.Odbc;

namespace DatabaseSchema.SqlSchemaNavigator
{
    public class SqlSchemaOdbcProvider : SqlSchemaProvider, ISqlSchemaProvider
    {
        /// <summary>
        /// Opens a connection during construction, so an unreachable database or a bad connection
        /// string fails here rather than on first use.
        /// </summary>
        public SqlSchemaOdbcProvider(string connectionString, string schema)
        {
            ConnectionString = connectionString;
            Schema = schema;
            LoadProviderCollections();
        }

        private void LoadProviderCollections()
        {
            ProviderCollection = new List<string>();

            using (OdbcConnection Connection = new OdbcConnection(ConnectionString))
            {
                Connection.Open();
                DataTable schemaTable = GetSchema(Connection, "MetaDataCollections", null);
                foreach (DataRow row in schemaTable.Rows)
                {
                    // Only the first column of each MetaDataCollections row, the collection name,
                    // is kept.
                    ProviderCollection.Add(row[0].ToString());
                }
            }
        }

        public override DataTable GetSchema(string collectionName, string[] restriction)
        {
            // The returned DataTable is disconnected, so it stays usable after the connection is
            // disposed.
            using (OdbcConnection Connection = new OdbcConnection(ConnectionString))
            {
                Connection.Open();
                return GetSchema(Connection, collectionName, restriction);
            }
        }

        /// <summary>
        /// Mono's OdbcConnection.GetSchema throws (its ODBC metadata is missing); the collections
        /// are then read from INFORMATION_SCHEMA.
        /// </summary>
        private static DataTable GetSchema(OdbcConnection connection, string collectionName, string[] restriction)
        {
            try
            {
                // A null restriction selects the one-argument overload, so callers can fetch an
                // unfiltered collection.
                return restriction == null ? connection.GetSchema(collectionName) : connection.GetSchema(collectionName, restriction);
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is NotImplementedException || ex is NotSupportedException)
            {
                // Only these three exception types trigger the fallback; any other failure, such
                // as a lost connection, propagates to the caller.
                return OdbcInformationSchema.GetSchema(connection, collectionName, restriction);
            }
        }

        public override string GetDatabaseName()
        {
            using (MSODBC.OdbcConnection connection = new MSODBC.OdbcConnection(ConnectionString))
            {
                connection.Open();
                // Falls back to the literal name "Database" when the driver reports a null or
                // empty database name.
                if (!String.IsNullOrEmpty(connection.Database))
                {
                    return connection.Database;
                }
            }

            return "Database";
        }

        /// <summary>
        /// Builds a fresh provider, which opens a connection and reloads the collection list for
        /// the new settings.
        /// </summary>
        public override ISqlSchemaProvider Copy(string connectionString, string schema)
        {
            return new SqlSchemaOdbcProvider(connectionString, schema);
        }

        protected override void LoadDataTypes()
        {
            if( _dataTypes == null )
            {
                _dataTypes = new List<SqlDataType>();

                // Entry 0 is a catch-all UNKNOWN type mapped to System.String, present even when
                // the driver reports no DataTypes collection.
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
                        // Rows without a ProviderDbType are skipped because both the id and the
                        // name are derived from it.
                        if (row["ProviderDbType"] != DBNull.Value)
                        {
                            dataType = new SqlDataType();
                            dataType.Id = Convert.ToInt32(row["ProviderDbType"], CultureInfo.InvariantCulture);
                            dataType.BaseName = row["TypeName"].ToString();
                            // The number is cast to OdbcType for its name; a value with no
                            // matching enum member prints as the number itself.
                            dataType.Name = ((OdbcType)Convert.ToInt32(row["ProviderDbType"], CultureInfo.InvariantCulture)).ToString();
                            // Type.GetType returns null when the name cannot be resolved, which
                            // leaves ClrType null for that entry.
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
                // Restrictions are catalog, schema, table and index name; a null leaves that
                // position unfiltered, so all indexes of the table come back.
                indexColumns = GetSchema("Indexes", new[] {null, table.Schema, table.Name, null });
            }
            
            if (ProviderSupports("Columns"))
            {
                DataTable columns = GetSchema("Columns", new[] {null, table.Schema, table.Name });
                SqlColumnHelper columnHelper = new SqlColumnHelper(columns.Columns);

                // Sorting the view by ordinal position makes the list follow the table's column
                // order rather than the order the driver returned.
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

                    // Precision and Scale are read only when the helper gives a column name for
                    // them and the cell is not DBNull; otherwise the nullable property stays null.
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
                            // Only rows from unique indexes count, and a column is flagged
                            // PrimaryKey if it appears in any of them, so a column covered only by
                            // a unique index is flagged too. For example, a unique index row
                            // naming Id marks column Id.
                            if (!ToBoolean(indexRow["NON_UNIQUE"].ToString()))
                            {
                                if (indexRow[columnHelper.ColumnName].ToString() == column.Name)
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
        /// Same column mapping as for tables but without the index lookup, so view columns keep
        /// PrimaryKey false.
        /// </summary>
        public override List<SqlColumn> LoadColumns(SqlView view)
        {
            List<SqlColumn> _list = new List<SqlColumn>();
            if (ProviderSupports("Columns"))
            {
                DataTable columns = GetSchema("Columns", new[] { null, view.Schema, view.Name });
                SqlColumnHelper columnHelper = new SqlColumnHelper(columns.Columns);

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
        
        public override DataTable GetSchemaDataTable(string sqlCmd)
        {
            DataTable schemaTable = new DataTable();
            using (OdbcConnection conn = new OdbcConnection(ConnectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                using (OdbcDataAdapter adapter = new OdbcDataAdapter(sqlCmd, conn))
                {
                    // FillSchema with SchemaType.Source fills only the column definitions of the
                    // command's result, with no data rows.
                    adapter.FillSchema(schemaTable, SchemaType.Source);

                }
            }
            return schemaTable;
        }


    }
}
