/*
 * Reads MySQL metadata for an object explorer: schemas, tables and views, routines, columns,
 * indexes and the CREATE text of views and procedures. Each read that touches the server opens a
 * fresh connection from the SqlServerConnection and disposes it when the read ends. Most lists
 * come from information_schema queries that pass the schema and table names as parameters, while
 * SHOW statements embed the name directly. The Databases and Logs properties build their
 * collections on first read and keep them in fields until Refresh clears them, so the next read
 * starts again. Column reading matches each DATA_TYPE against the fixed list from
 * GetSqlDatabaseTypes to get a default length. Database, object and type lists are sorted before
 * they are returned, while columns keep ORDINAL_POSITION order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MySqlConnector;
using Belverel.SQLTools.Common;
using System.Text;

namespace Belverel.SQLTools.MySql
{
    public class MySqlServer : SqlServer
    {
        /// <summary>
        /// Loaded from the server on the first read, but only when base.IsLicensed is true; when it
        /// is false and nothing was set, the getter returns null. A value given to the setter is
        /// returned as it is until Refresh sets the field back to null and the next read queries
        /// again.
        /// </summary>
        public override SqlDatabaseCollection Databases
        {
            get
            {
                if ((base.IsLicensed) && (this._databases == null))
                {
                    this._databases = MySqlServer.GetSqlDatabases(base.Connection);
                }
                return this._databases;
            }
            set
            {
                this._databases = value;
            }
        }

        /// <summary>
        /// When licensed, the first read gives an empty collection; nothing is queried to fill it
        /// here, and Refresh leaves it in place.
        /// </summary>
        public override SqlObjectCollection Logins
        {
            get
            {
                if ((base.IsLicensed) && (this._logins == null))
                {
                    this._logins = new SqlObjectCollection();
                }
                return this._logins;
            }
            set
            {
                this._logins = value;
            }
        }

        /// <summary>
        /// Unlike Databases and Logins, this is created on first read whatever the licence state,
        /// and it starts empty.
        /// </summary>
        public override SqlObjectCollection Logs
        {
            get
            {
                if (this._logs == null)
                {
                    this._logs = new SqlObjectCollection();
                }
                return this._logs;
            }
            set
            {
                this._logs = value;
            }
        }

        // Constructor
        public MySqlServer(SqlServerConnection connection)
            : base(connection)
        {
			// The opening and closing identifier marks are both backticks, MySQL's identifier
			// quote.
			this._escapeOpen = "`";
			this._escapeClosed = "`";
		}

        /// <summary>
        /// Only the features named in the case list return true, and ClientSupports.None is among
        /// them; every other value falls through to false.
        /// </summary>
        public override bool Supports(SqlServer.ClientSupports supports)
        {
            switch (supports)
            {
                case SqlServer.ClientSupports.CreateDatabase:
                case SqlServer.ClientSupports.AttachDatabase:
                case SqlServer.ClientSupports.DetachDatabase:
                case SqlServer.ClientSupports.NewQuery:
                case SqlServer.ClientSupports.RefreshObjectExplorer:
                case SqlServer.ClientSupports.StopObjectExplorerRefresh:
                case SqlServer.ClientSupports.Indexes:
                case SqlServer.ClientSupports.CreateDatabaseDiagram:
                case SqlServer.ClientSupports.FullCreateDatabase:
                case SqlServer.ClientSupports.QueryAnalyzerOutput:
                case SqlServer.ClientSupports.None:
                case SqlServer.ClientSupports.Logins:
                case SqlServer.ClientSupports.BackupDatabase:
                case SqlServer.ClientSupports.RestoreDatabase:
                case SqlServer.ClientSupports.SqlHelp:
                case SqlServer.ClientSupports.FindObjects:
                case SqlServer.ClientSupports.FetchData:
                case SqlServer.ClientSupports.ListAgentJobs:
                case SqlServer.ClientSupports.StartAgentJob:
                case SqlServer.ClientSupports.StopAgentJob:
                case SqlServer.ClientSupports.CreateStringTable:
                case SqlServer.ClientSupports.ShowHideSystemObjects:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Clearing and nulling the cached fields makes the next read of Databases query the server
        /// again and the next read of Logs start from an empty collection. Logins is not touched
        /// here, and the base class refresh runs last.
        /// </summary>
        public override void Refresh()
        {
            if (this._databases != null)
            {
                this._databases.Clear();
                this._databases = null;
            }

            if (this._logs != null)
            {
                this._logs.Clear();
                this._logs = null;
            }

            base.Refresh();
        }

        /// <summary>
        /// Doubles every backtick so the name can sit inside a backtick-quoted identifier; for
        /// example a`b becomes a``b, written as `a``b` in the statement. A null name gives an empty
        /// string.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return (name ?? string.Empty).Replace("`", "``");
        }

        /// <summary>
        /// Reads every schema name from information_schema.SCHEMATA and wraps each in a
        /// MySqlDatabase that shares the given connection settings. An empty result gives an empty
        /// collection, and the list is sorted with SqlDatabaseSorter after the connection is
        /// disposed.
        /// </summary>
        internal static SqlDatabaseCollection GetSqlDatabases(SqlServerConnection connection)
        {
            SqlDatabaseCollection databaseCollection = new SqlDatabaseCollection();
            // GetConnection returns an already open connection; the using disposes it when the
            // read ends, including when a query throws.
            using (MySqlConnection conn = (MySqlConnection)connection.GetConnection("information_schema"))
            {
                MySqlCommand cmd = new MySqlCommand("SELECT SCHEMA_NAME FROM SCHEMATA", conn);
                cmd.CommandType = CommandType.Text;

                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            databaseCollection.Add(new MySqlDatabase(connection, reader.GetString(0)));
                        }
                    }
                    reader.Close();
                }
            }
            databaseCollection.Sort(new SqlDatabaseSorter());
            return databaseCollection;
        }

        /// <summary>
        /// Builds the object list for one schema with two queries on one connection: tables and
        /// views from TABLES, then routines from ROUTINES. Both land in one collection that is
        /// sorted at the end, so the final order comes from SqlObjectSorter, not from query order.
        /// </summary>
        internal static SqlObjectCollection GetSqlObjects(SqlDatabase database)
        {
            SqlObjectCollection sqlObjects = new SqlObjectCollection();
            using (MySqlConnection conn = (MySqlConnection)database.Connection.GetConnection("information_schema"))
            {
                using (MySqlCommand cmd = new MySqlCommand("SELECT TABLE_NAME, TABLE_TYPE FROM TABLES WHERE TABLE_SCHEMA = @schemaName", conn))
                {
                    cmd.CommandType = CommandType.Text;
                    // The schema name travels as a parameter, so it needs no quoting or escaping
                    // here.
                    cmd.Parameters.AddWithValue("@schemaName", database.Name);

                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // TABLE_TYPE is compared in upper case. BASE TABLE, and any type
                                // other than VIEW and SYSTEM VIEW, becomes a MySqlTable.
                                switch (reader.GetString(1).ToUpperInvariant())
                                {
                                    case "VIEW":
                                        sqlObjects.Add(new MySqlView(database,
                                                                            string.Empty,
                                                                            reader.GetString(0),
                                                                            SqlObject.SqlObjectType.View));
                                        break;

                                    case "SYSTEM VIEW":
                                        sqlObjects.Add(new MySqlView(database,
                                                                            string.Empty,
                                                                            reader.GetString(0),
                                                                            SqlObject.SqlObjectType.SystemView));
                                        break;

                                    default:
                                        sqlObjects.Add(new MySqlTable(database,
                                                                            string.Empty,
                                                                            reader.GetString(0),
                                                                            SqlObject.SqlObjectType.Table));
                                        break;
                                }
                            }
                        }
                        reader.Close();
                    }
                }

                // ROUTINES holds both procedures and functions, and every row here becomes a
                // MySqlStoredProcedure because ROUTINE_TYPE is not read.
                using (MySqlCommand cmd = new MySqlCommand("SELECT ROUTINE_NAME FROM ROUTINES WHERE ROUTINE_SCHEMA = @schemaName", conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@schemaName", database.Name);

                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                sqlObjects.Add(new MySqlStoredProcedure(database, -1, string.Empty, reader.GetString(0), SqlObject.SqlObjectType.StoredProcedure));
                            }
                        }
                        reader.Close();
                    }
                }
            }
            sqlObjects.Sort(new SqlObjectSorter());
            return sqlObjects;
        }

        /// <summary>
        /// Returns the CREATE VIEW text for a view, trimmed of leading and trailing whitespace. The
        /// connection opens on the view's own database, so the unqualified name in SHOW CREATE VIEW
        /// resolves there.
        /// </summary>
        public static string GetSqlViewObjectText(SqlDatabase database, SqlView view)
        {
            string sqlCode = string.Empty;
            using (MySqlConnection conn = (MySqlConnection)database.Connection.GetConnection(database.Name))
            {
                // SHOW statements take no parameters, so the name is embedded inside backticks
                // after EscapeIdentifier doubles any backtick in it.
                MySqlCommand cmd = new MySqlCommand("SHOW CREATE VIEW `" + EscapeIdentifier(view.Name) + "`", conn);
                cmd.CommandType = CommandType.Text;

                using (MySqlDataReader likemodules = cmd.ExecuteReader())
                {
                    likemodules.Read();
                    // Column 1 of SHOW CREATE VIEW holds the CREATE statement, as text or as
                    // raw bytes (decoded as UTF-8), depending on the server.
                    object data = likemodules[1];
                    sqlCode = data as string ?? Encoding.UTF8.GetString((byte[])data);
                }

                conn.Close();
            }
            return sqlCode.Trim();
        }


        /// <summary>
        /// Follows the same steps as the view overload but runs SHOW CREATE PROCEDURE. In its
        /// result, index 0 holds the procedure name, index 1 the sql_mode and index 2 the CREATE
        /// PROCEDURE statement.
        /// </summary>
        public static string GetSqlViewObjectText(SqlDatabase database, SqlStoredProcedure procedure)
        {
            string sqlCode = string.Empty;
            using (MySqlConnection conn = (MySqlConnection)database.Connection.GetConnection(database.Name))
            {
                MySqlCommand cmd = new MySqlCommand("SHOW CREATE PROCEDURE `" + EscapeIdentifier(procedure.Name) + "`", conn);
                cmd.CommandType = CommandType.Text;

                using (MySqlDataReader sqlprocedure = cmd.ExecuteReader())
                {
                    sqlprocedure.Read();
                    object data = sqlprocedure[2];
                    sqlCode = data as string ?? Encoding.UTF8.GetString((byte[])data);
                }

                conn.Close();
            }
            return sqlCode.Trim();
        }

        /// <summary>
        /// Reads the columns of one table in ORDINAL_POSITION order and turns each row into a
        /// MySqlColumn with key, identity, nullability, type, size and default. The type list is
        /// built first, with no query, so each DATA_TYPE can be matched to a default length. A
        /// field that is NULL in the row leaves the matching column property at its initial value.
        /// </summary>
        internal static SqlObjectCollection GetSqlTableColumns(SqlDatabase database, string tableName)
        {
            SqlObjectCollection sqlObject = new SqlObjectCollection();
            SqlObjectCollection sqlTypes = MySqlServer.GetSqlDatabaseTypes(database);
            using (MySqlConnection conn = (MySqlConnection)database.Connection.GetConnection("information_schema"))
            {
                using (MySqlCommand cmd = new MySqlCommand(("SELECT COLUMN_NAME, ORDINAL_POSITION, COLUMN_DEFAULT, IS_NULLABLE, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION,NUMERIC_SCALE, EXTRA, COLUMN_KEY FROM COLUMNS WHERE TABLE_SCHEMA = @schemaName AND TABLE_NAME = @tableName ORDER BY ORDINAL_POSITION"), conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@schemaName", database.Name);
                    cmd.Parameters.AddWithValue("@tableName", tableName);
                    try
                    {
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    MySqlColumn column = new MySqlColumn(database);
                                    column.Name = (string)reader["COLUMN_NAME"];
                                    if ((reader["COLUMN_KEY"] != DBNull.Value))
                                    {
                                        // COLUMN_KEY is PRI for primary-key columns, so a
                                        // substring test marks them; values such as UNI or MUL
                                        // leave PrimaryKey false.
                                        column.PrimaryKey = (reader["COLUMN_KEY"].ToString().IndexOf("PRI", StringComparison.OrdinalIgnoreCase) > -1);
                                    }
                                    if ((reader["EXTRA"] != DBNull.Value))
                                    {
                                        // EXTRA can hold several words, so a substring test finds
                                        // auto_increment anywhere in it.
                                        column.Identity = (reader["EXTRA"].ToString().IndexOf("auto_increment", StringComparison.OrdinalIgnoreCase) > -1);
                                    }
                                    if ((reader["IS_NULLABLE"] != DBNull.Value))
                                    {
                                        // Only an explicit NO makes the column non-nullable; YES
                                        // or any other text gives true.
                                        column.Nullable = (!(reader["IS_NULLABLE"].ToString().Equals("NO", StringComparison.OrdinalIgnoreCase)));
                                    }
                                    // A DATA_TYPE missing from the type list gives no SqlType
                                    // here, so the server's type name is used as it is.
                                    SqlType sqlType = (SqlType)sqlTypes[(string)reader["DATA_TYPE"]];
                                    if (sqlType != null)
                                    {
                                        column.DataTypeName = sqlType.Name;
                                        column.Length = sqlType.Length;
                                    }
                                    else
                                    {
                                        column.DataTypeName = (string)reader["DATA_TYPE"];
                                    }
                                    if ((reader["CHARACTER_MAXIMUM_LENGTH"] != DBNull.Value))
                                    {
                                        // A length reported by the server replaces the default
                                        // length taken from the type list. LONGTEXT and LONGBLOB
                                        // report 4294967295, which is held as int.MaxValue.
                                        column.Length = (int)Math.Min(Convert.ToInt64(reader["CHARACTER_MAXIMUM_LENGTH"]), int.MaxValue);
                                    }
                                    // Precision and scale are NULL for non-numeric types, so those
                                    // columns keep their initial values here.
                                    if ((reader["NUMERIC_PRECISION"] != DBNull.Value))
                                    {
                                        column.Precision = Convert.ToInt32(reader["NUMERIC_PRECISION"]);
                                    }
                                    if ((reader["NUMERIC_SCALE"] != DBNull.Value))
                                    {
                                        column.Scale = Convert.ToInt32(reader["NUMERIC_SCALE"]);
                                    }
                                    if ((reader["COLUMN_DEFAULT"] != DBNull.Value))
                                    {
                                        string @default = (string)reader["COLUMN_DEFAULT"];
                                        // Empty defaults and the literal NULL, bare or quoted,
                                        // count as no default, so column.Default stays unset. For
                                        // example, a default reported as NULL or 'NULL' is
                                        // skipped, while 0 is kept.
                                        if (((!(string.IsNullOrEmpty(@default)) && (!(@default.Equals("NULL", StringComparison.OrdinalIgnoreCase)))) && (!(@default.Equals("'NULL'", StringComparison.OrdinalIgnoreCase)))))
                                        {
                                            // Defaults for string and date types are wrapped in
                                            // single quotes. For example, abc becomes 'abc', while
                                            // a numeric 0 stays 0. Servers that report the default
                                            // already quoted ('abc') keep it as it is.
                                            switch (@default.StartsWith("'") ? string.Empty : column.DataTypeName.ToLower())
                                            {
                                                case "character":
                                                case "char":
                                                case "varchar":
                                                case "nchar":
                                                case "text":
                                                case "tinytext":
                                                case "mediumtext":
                                                case "longtext":
                                                case "date":
                                                case "datetime":
                                                // DataTypeName is lower-cased before the switch, so
                                                // these lower-case enum cases match the upper-case
                                                // enum names in the type list.
                                                case "enum('n','y')":
                                                case "enum('','any','x509','specified')":
                                                    column.Default = new SqlDefault(database, -1, column.Name, string.Format("'{0}'", @default));
                                                    break;

                                                default:
                                                    // Other types keep the reported text unquoted, such
                                                    // as 0 or CURRENT_TIMESTAMP.
                                                    column.Default = new SqlDefault(database, -1, column.Name, @default);
                                                    break;
                                            }
                                        }
                                    }
                                    sqlObject.Add(column);
                                }
                            }
                            reader.Close();
                        }
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
            return sqlObject;
        }

        /// <summary>
        /// SHOW INDEX returns one row for each column of each index, so rows are grouped by
        /// Key_name (index 2). The first row for a name creates the MySqlIndex, and later rows add
        /// key columns. For example, a primary key on (a, b) gives two rows and one index PRIMARY
        /// with key columns a and b.
        /// </summary>
        internal static SqlObjectCollection GetSqlTableIndexes(SqlTable table)
        {
            SqlObjectCollection sqlObject = new SqlObjectCollection();
            using (MySqlConnection conn = (MySqlConnection)table.Database.Connection.GetConnection(table.Database.Name))
            {
                using (MySqlCommand cmd = new MySqlCommand(("SHOW INDEX FROM `" + EscapeIdentifier(table.Name) + "`"), conn))
                {
                    cmd.CommandType = CommandType.Text;
                    try
                    {
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    MySqlIndex index = (MySqlIndex)sqlObject[reader.GetString(2)];
                                    if ((index == null))
                                    {
                                        index = new MySqlIndex(table, null, reader.GetString(2), string.Empty, string.Empty);
                                        sqlObject.Add(index);
                                    }
                                    // Non_unique (index 1) is 0 for unique indexes. The value
                                    // repeats on every row of an index, so setting it again on
                                    // each row leaves the same result.
                                    index.Unique = (Convert.ToInt32(reader.GetValue(1)) == 0);
                                    // MySQL names the primary key index PRIMARY, and the name is
                                    // compared in lower case.
                                    index.PrimaryKey = (reader.GetString(2).ToLower() == "primary");
                                    // Column_name (index 4) is looked up within this index so that
                                    // a column already added is not added twice.
                                    MySqlKeyColumn keyColumn = (MySqlKeyColumn)index.KeyColumns[reader.GetString(4)];
                                    if ((keyColumn == null))
                                    {
                                        keyColumn = new MySqlKeyColumn(table.Database, -1, reader.GetString(4), string.Empty, 0, 0);
                                        // Collation (index 5) is A for ascending; any other value,
                                        // including NULL, records Descending.
                                        if ((!reader.IsDBNull(5)) && (reader.GetString(5).CompareTo("A") == 0))
                                        {
                                            keyColumn.Sort = SqlKeyColumn.SortOrder.Ascending;
                                        }
                                        else
                                        {
                                            keyColumn.Sort = SqlKeyColumn.SortOrder.Descending;
                                        }
                                        index.KeyColumns.Add(keyColumn);
                                    }
                                }
                            }
                            // A table that does not exist yet skips the read and returns the empty
                            // collection; any other MySqlException still propagates.
                            reader.Close();
                        }
                    }
                    catch (MySqlException e) when (e.ErrorCode == MySqlErrorCode.NoSuchTable)
                    {
                        // A table not made yet, such as one still in the designer, has no indexes.
                    }
                }
            }
            return sqlObject;
        }

        /// <summary>
        /// Builds the fixed, in-memory list of type names that DATA_TYPE values are matched
        /// against, with no query to the server. The number after each name is the length that
        /// GetSqlTableColumns copies to a column unless the server reports
        /// CHARACTER_MAXIMUM_LENGTH. The list is sorted with SqlObjectSorter before it is returned.
        /// </summary>
        internal static SqlObjectCollection GetSqlDatabaseTypes(SqlDatabase database)
        {
            SqlObjectCollection sqlTypes = new SqlObjectCollection()
            {
                new MySqlType(database, -1, "bigint", 8, false, false),
                new MySqlType(database, -1, "decimal", 8, false, false),
                new MySqlType(database, -1, "double", 8, false, false),
                new MySqlType(database, -1, "float", 4, false, false),
                new MySqlType(database, -1, "int", 4, false, false),
                new MySqlType(database, -1, "mediumint", 3, false, false),
                new MySqlType(database, -1, "numeric", 8, false, false),
                new MySqlType(database, -1, "real", 8, false, false),
                new MySqlType(database, -1, "smallint", 2, false, false),
                new MySqlType(database, -1, "integer", 4, false, false),
                new MySqlType(database, -1, "dec", 8, false, false),
                new MySqlType(database, -1, "smallint", 2, false, false),
                new MySqlType(database, -1, "tinyint", 1, false, false),
                new MySqlType(database, -1, "blob", 8000, false, false),
                new MySqlType(database, -1, "char", 255, true, false),
                new MySqlType(database, -1, "character", 255, true, false),
                new MySqlType(database, -1, "varchar", 255, true, false),
                new MySqlType(database, -1, "longblob", 8000, false, false),
                new MySqlType(database, -1, "longtext", 8000, false, false),
                new MySqlType(database, -1, "mediumblob", 8000, false, false),
                new MySqlType(database, -1, "mediumtext", 8000, false, false),
                new MySqlType(database, -1, "nchar", 255, true, false),
                new MySqlType(database, -1, "text", 8000, false, false),
                new MySqlType(database, -1, "tinyblob", 255, false, false),
                new MySqlType(database, -1, "tinytext", 255, false, false),
                new MySqlType(database, -1, "date", 3, false, false),
                new MySqlType(database, -1, "datetime", 8, false, false),
                new MySqlType(database, -1, "time", 3, false, false),
                new MySqlType(database, -1, "timestamp", 4, false, false),
                new MySqlType(database, -1, "year", 1, false, false),
                new MySqlType(database, -1, "enum('N','Y')", 1, false, false),
                new MySqlType(database, -1, "enum('','ANY','X509','SPECIFIED')", 1, false, false),
                new MySqlType(database, -1, "varbinary", 8000, true, true),
                new MySqlType(database, -1, "binary", 8000, true, true)
            };

            sqlTypes.Sort(new SqlObjectSorter());
            return sqlTypes;
        }
    }
}
