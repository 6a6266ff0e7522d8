#region Using Directives

using System;
using System.Data;
using System.Data.OleDb;

using Belverel.SQLTools.Common;

#endregion

namespace Belverel.SQLTools.MsAccess
{
    /// <summary>
    /// An Access database file seen as a server holding one database. The schema is read through
    /// the OLE DB schema rowsets of the ACE provider.
    /// </summary>
    public class MsAccessServer : SqlServer
    {
        public override SqlDatabaseCollection Databases
        {
            get
            {
                if (_databases == null)
                {
                    _databases = new SqlDatabaseCollection();
                    _databases.Add(new MsAccessDatabase(Connection, 0, Connection.ServerName));
                }
                return _databases;
            }
            set { _databases = value; }
        }

        public override SqlObjectCollection Logins
        {
            get { return _logins ?? (_logins = new SqlObjectCollection()); }
            set { _logins = value; }
        }

        public override SqlObjectCollection Logs
        {
            get { return _logs ?? (_logs = new SqlObjectCollection()); }
            set { _logs = value; }
        }

        public MsAccessServer(SqlServerConnection connection) : base(connection)
        {
        }

        public override bool Supports(ClientSupports supports)
        {
            switch (supports)
            {
                case ClientSupports.Databases:
                case ClientSupports.UserTables:
                case ClientSupports.SystemTables:
                case ClientSupports.Tables:
                case ClientSupports.TableColumns:
                case ClientSupports.TableIndexes:
                case ClientSupports.Views:
                case ClientSupports.UserViews:
                case ClientSupports.TableNew:
                case ClientSupports.TableOpen:
                case ClientSupports.TableOpen10:
                case ClientSupports.TableOpen100:
                case ClientSupports.TableOpen1000:
                case ClientSupports.TableDesign:
                case ClientSupports.TableDesignIndexes:
                case ClientSupports.TableDrop:
                case ClientSupports.ViewOpen:
                case ClientSupports.ViewScript:
                case ClientSupports.ViewDrop:
                case ClientSupports.DatabaseScript:
                case ClientSupports.DatabaseDifference:
                case ClientSupports.CompareData:
                case ClientSupports.ImportDataSet:
                case ClientSupports.NewQuery:
                case ClientSupports.Indexes:
                case ClientSupports.FetchData:
                    return true;
            }
            return false;
        }

        public override void Refresh()
        {
            _databases = null;
            base.Refresh();
        }

        internal static SqlObjectCollection GetSqlObjects(SqlDatabase database)
        {
            SqlObjectCollection sqlObjects = new SqlObjectCollection();
            using (OleDbConnection connection = (OleDbConnection)database.Connection.GetConnection(database.Name))
            {
                DataTable tables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, null });
                foreach (DataRow row in tables.Rows)
                {
                    string name = Convert.ToString(row["TABLE_NAME"]);
                    switch (Convert.ToString(row["TABLE_TYPE"]).ToUpperInvariant())
                    {
                        case "TABLE":
                            sqlObjects.Add(new MsAccessTable(database, -1, string.Empty, name, SqlObject.SqlObjectType.UserTable));
                            break;
                        case "SYSTEM TABLE":
                        case "ACCESS TABLE":
                            if (!database.Connection.HideSystemObjects)
                                sqlObjects.Add(new MsAccessTable(database, -1, string.Empty, name, SqlObject.SqlObjectType.SystemTable));
                            break;
                        case "VIEW":
                            sqlObjects.Add(new MsAccessSqlView(database, -1, string.Empty, name, SqlObject.SqlObjectType.View));
                            break;
                    }
                }
                connection.Close();
            }
            sqlObjects.Sort(new SqlObjectSorter());
            return sqlObjects;
        }

        /// <summary>
        /// Access type names for the OLE DB type numbers the schema rowset reports.
        /// </summary>
        private static string GetTypeName(int oleDbType, int flags)
        {
            switch ((OleDbType)oleDbType)
            {
                case OleDbType.UnsignedTinyInt: return "byte";
                case OleDbType.SmallInt: return "short";
                case OleDbType.Integer: return "long";
                case OleDbType.Single: return "single";
                case OleDbType.Double: return "double";
                case OleDbType.Currency: return "currency";
                case OleDbType.Date: return "datetime";
                case OleDbType.Boolean: return "yesno";
                case OleDbType.Guid: return "guid";
                case OleDbType.Numeric:
                case OleDbType.Decimal: return "decimal";
                case OleDbType.Binary:
                case OleDbType.VarBinary:
                case OleDbType.LongVarBinary: return (flags & 0x80) != 0 ? "longbinary" : "binary";
                case OleDbType.WChar:
                case OleDbType.VarWChar:
                case OleDbType.Char:
                case OleDbType.VarChar:
                    // DBCOLUMNFLAGS_ISLONG marks a memo column.
                    return (flags & 0x80) != 0 ? "memo" : "text";
                case OleDbType.LongVarWChar:
                case OleDbType.LongVarChar: return "memo";
            }
            return "text";
        }

        internal static SqlObjectCollection GetSqlTableColumns(SqlDatabase database, string tableName)
        {
            SqlObjectCollection columns = new SqlObjectCollection();
            using (OleDbConnection connection = (OleDbConnection)database.Connection.GetConnection(database.Name))
            {
                DataTable keys = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[] { null, null, tableName });
                DataTable schema = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tableName, null });
                DataView view = new DataView(schema, string.Empty, "ORDINAL_POSITION", DataViewRowState.CurrentRows);

                foreach (DataRowView row in view)
                {
                    int flags = row["COLUMN_FLAGS"] == DBNull.Value ? 0 : Convert.ToInt32(row["COLUMN_FLAGS"]);
                    string typeName = GetTypeName(Convert.ToInt32(row["DATA_TYPE"]), flags);
                    int length = row["CHARACTER_MAXIMUM_LENGTH"] == DBNull.Value ? 0 : Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]);
                    bool nullable = row["IS_NULLABLE"] != DBNull.Value && Convert.ToBoolean(row["IS_NULLABLE"]);
                    // An AutoNumber is a long that is neither nullable nor updatable (flags 0x5A).
                    bool identity = typeName == "long" && flags == 0x5A;

                    MsAccessColumn column = new MsAccessColumn(database, Convert.ToInt32(row["ORDINAL_POSITION"]), Convert.ToString(row["COLUMN_NAME"]), identity ? "counter" : typeName, nullable ? 1 : 0, length, identity);
                    if (row["NUMERIC_PRECISION"] != DBNull.Value)
                        column.Precision = Convert.ToInt32(row["NUMERIC_PRECISION"]);
                    if (row["NUMERIC_SCALE"] != DBNull.Value)
                        column.Scale = Convert.ToInt32(row["NUMERIC_SCALE"]);
                    if (row["COLUMN_HASDEFAULT"] != DBNull.Value && Convert.ToBoolean(row["COLUMN_HASDEFAULT"]) && row["COLUMN_DEFAULT"] != DBNull.Value)
                        column.Default = new SqlDefault(database, -1, column.Name, Convert.ToString(row["COLUMN_DEFAULT"]));
                    foreach (DataRow key in keys.Rows)
                    {
                        if (String.Compare(Convert.ToString(key["COLUMN_NAME"]), column.Name, true) == 0)
                            column.PrimaryKey = true;
                    }
                    columns.Add(column);
                }
                connection.Close();
            }
            return columns;
        }

        internal static SqlObjectCollection GetSqlTableIndexes(SqlTable table)
        {
            SqlObjectCollection indexes = new SqlObjectCollection();
            using (OleDbConnection connection = (OleDbConnection)table.Database.Connection.GetConnection(table.Database.Name))
            {
                DataTable schema = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Indexes, new object[] { null, null, null, null, table.Name });
                DataView view = new DataView(schema, string.Empty, "INDEX_NAME, ORDINAL_POSITION", DataViewRowState.CurrentRows);

                foreach (DataRowView row in view)
                {
                    string indexName = Convert.ToString(row["INDEX_NAME"]);
                    MsAccessIndex index = (MsAccessIndex)indexes[indexName];
                    if (index == null)
                    {
                        index = new MsAccessIndex(table, null, indexName, string.Empty, string.Empty);
                        index.PrimaryKey = Convert.ToBoolean(row["PRIMARY_KEY"]);
                        index.Unique = Convert.ToBoolean(row["UNIQUE"]);
                        index.Clustered = Convert.ToBoolean(row["CLUSTERED"]);
                        index.KeyType = index.PrimaryKey ? SqlIndex.SqlKeyType.Primary : SqlIndex.SqlKeyType.Index;
                        // Access keeps an index's statistics itself and has no option to stop that.
                        index.AutoComputeStats = true;
                        indexes.Add(index);
                    }
                    SqlKeyColumn keyColumn = new SqlKeyColumn(table.Database, -1, Convert.ToString(row["COLUMN_NAME"]), string.Empty, 0, 0);
                    // COLLATION 2 is DB_COLLATION_DESC.
                    keyColumn.Sort = (row["COLLATION"] != DBNull.Value && Convert.ToInt32(row["COLLATION"]) == 2) ? SqlKeyColumn.SortOrder.Descending : SqlKeyColumn.SortOrder.Ascending;
                    index.KeyColumns.Add(keyColumn);
                }
                connection.Close();
            }
            return indexes;
        }

        internal static SqlObjectCollection GetSqlDatabaseTypes(SqlDatabase database)
        {
            SqlObjectCollection types = new SqlObjectCollection();
            types.Add(new MsAccessType(database, -1, "binary", 510, true, true));
            types.Add(new MsAccessType(database, -1, "byte", 1, false, true));
            types.Add(new MsAccessType(database, -1, "counter", 4, false, false));
            types.Add(new MsAccessType(database, -1, "currency", 8, false, true));
            types.Add(new MsAccessType(database, -1, "datetime", 8, false, true));
            types.Add(new MsAccessType(database, -1, "decimal", 16, false, true));
            types.Add(new MsAccessType(database, -1, "double", 8, false, true));
            types.Add(new MsAccessType(database, -1, "guid", 16, false, true));
            types.Add(new MsAccessType(database, -1, "long", 4, false, true));
            types.Add(new MsAccessType(database, -1, "longbinary", 0, false, true));
            types.Add(new MsAccessType(database, -1, "memo", 0, false, true));
            types.Add(new MsAccessType(database, -1, "short", 2, false, true));
            types.Add(new MsAccessType(database, -1, "single", 4, false, true));
            types.Add(new MsAccessType(database, -1, "text", 255, true, true));
            types.Add(new MsAccessType(database, -1, "yesno", 1, false, false));
            types.Sort(new SqlObjectSorter());
            return types;
        }
    }
}
