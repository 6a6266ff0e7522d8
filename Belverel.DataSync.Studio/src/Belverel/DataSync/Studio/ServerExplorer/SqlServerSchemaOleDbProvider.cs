// SQL Server schema reader over OLE DB for the connection library (the Studio names it; no part holds it): 027's ODBC schema provider (SQLSchemaOdbcProvider.cs) over System.Data.OleDb.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.Globalization;


namespace DatabaseSchema.SqlSchemaNavigator
{
    /// <summary>
    /// Schema provider over System.Data.OleDb (025's SqlSchemaOleDbProvider), reading schemas through the wrapper below
    /// and columns and indexes as the ODBC one does. The constructor opens a connection, so an unreachable
    /// data source fails at construction.
    /// </summary>
    public class SqlServerSchemaOleDbProvider : SqlSchemaOleDbProvider
    {
        public SqlServerSchemaOleDbProvider(string connectionString) : this(connectionString, null)
        {
        }

        public SqlServerSchemaOleDbProvider(string connectionString, string schema) : base(connectionString, schema)
        {
        }

        protected override DataTable GetMetaDataCollections(OleDbConnection connection)
        {
            return GetSchema(connection, "MetaDataCollections", null);
        }

        /// <summary>
        /// Opens a new connection per call. The returned DataTable outlives the connection.
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restriction)
        {
            using (OleDbConnection Connection = new OleDbConnection(ConnectionString))
            {
                Connection.Open();
                return GetSchema(Connection, collectionName, restriction);
            }
        }

        /// <summary>
        /// Mono's OleDbConnection.GetSchema throws (its ODBC metadata is missing); the collections
        /// are then read from INFORMATION_SCHEMA.
        /// </summary>
        private static DataTable GetSchema(OleDbConnection connection, string collectionName, string[] restriction)
        {
            try
            {
                return restriction == null ? connection.GetSchema(collectionName) : connection.GetSchema(collectionName, restriction);
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is NotImplementedException || ex is NotSupportedException)
            {
                throw new NotSupportedException($"The OLE DB provider does not return the {collectionName} schema.", ex);
            }
        }

        public override ISqlSchemaProvider Copy(string connectionString, string schema)
        {
            return new SqlServerSchemaOleDbProvider(connectionString, schema);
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
                SqlColumnHelper columnHelper = new SqlColumnHelper(columns.Columns);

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
        /// Same rules as the table overload, without primary-key detection.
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
    }
}
