/*
 * Builds a SQL Server connection string from the stored server and login settings, splits a typed
 * table name into owner and name, and creates that table in the chosen database. CreateTable opens
 * one connection and runs the generated CREATE TABLE statement. If any included column is marked
 * Unique, it then adds a clustered primary key over those columns on the same connection. Both
 * statements read the same Datasource column list, so Datasource, TableOwner and TableName must be
 * set before CreateTable runs. A DbException from either statement is rethrown with the failing
 * SQL attached.
 */
using System;
using System.Text;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Belverel.DataSync.Studio.Wizards.CreateSqlTable
{
    class CreateSqlTableController
    {
        private string _tableOwner;
        private string _tableName;

        public string TableOwner
        {
            get { return _tableOwner; }
            set { _tableOwner = value; }
        }

        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public bool WindowsAuth { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool Encrypt { get; set; }
        public bool TrustCertificate { get; set; }

        public DataSchema Datasource { get; set; }

        public string GetConnectionString()
        {
            return GetConnectionString(string.Empty);
        }

        public string GetConnectionString(string database)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = ServerName,
                InitialCatalog = database,
                Encrypt = Encrypt,
                TrustServerCertificate = TrustCertificate
            };

            // Windows auth uses integrated security, so the username and password are left out of
            // the string.
            if (WindowsAuth)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.Authentication = SqlAuthenticationMethod.SqlPassword;
                builder.UserID = Username;
                builder.Password = Password;
            }

            return builder.ToString();
        }

        public void SetTableName(string name)
        {
            // Writes straight into the backing fields through the out parameters, so each call
            // replaces both owner and name.
            GetTableOwnerAndName(name, out _tableOwner, out _tableName);
        }

        /// <summary>
        /// Tries three forms in order. "[sales].[Orders]" matches the bracketed pattern and gives
        /// owner "sales" and name "Orders". "sales.Orders" falls to the dotted pattern. A bare
        /// "Orders" gets owner "dbo".
        /// </summary>
        private void GetTableOwnerAndName(string tableName, out string owner, out string name)
        {
            var matchTableNameAndOwner = Regex.Match(tableName, @"[[](\w+)[]][.][[](\w+)[]]", RegexOptions.IgnoreCase);

            if (matchTableNameAndOwner.Success)
            {
                owner = matchTableNameAndOwner.Result("$1");
                name = matchTableNameAndOwner.Result("$2");
                return;
            }

            // This pattern is unanchored and \w+ stops at the first dot, so "a.b.c" gives owner
            // "a" and name "b.c".
            var matchTableNameOnly = Regex.Match(tableName, @"(\w+)[.](.+)", RegexOptions.IgnoreCase);

            if (matchTableNameOnly.Success)
            {
                owner = matchTableNameOnly.Result("$1");
                name = matchTableNameOnly.Result("$2");
                return;
            }

            owner = "dbo";
            name = tableName;
        }


        /// <summary>
        /// No transaction wraps the two statements, so if the key statement fails, the table from
        /// the first statement stays in the database.
        /// </summary>
        public void CreateTable()
        {
            using (var conn = new SqlConnection(GetConnectionString(DatabaseName)))
            {
                conn.Open();
                ExecuteQuery(conn, CreateTableSQL());

                // The key is only requested when some included column is Unique; with none, the
                // key SQL would have an empty column list.
                if (Datasource.GetIncludedColumns().FindAll(p => p.Unique).Count > 0)
                {
                    ExecuteQuery(conn, CreatePrimaryKeySQL());
                }
            }
        }

        private void ExecuteQuery(SqlConnection connection, string sql)
        {
            try
            {
                using (var command = new SqlCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (DbException ex)
            {
                // Keeps the generated SQL on the new exception, with the original database error
                // as its inner exception.
                throw new CreateTableSqlException(ex.Message, ex) { SqlQuery = sql };
            }
        }

        /// <summary>
        /// Doubles each closing bracket, so a name such as "a]b" becomes "a]]b" and stays inside
        /// the [...] that callers put around it. Null passes through as null.
        /// </summary>
        private static string QuoteIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }

        private string CreatePrimaryKeySQL()
        {
            var primaryKey = new StringBuilder();

            // The constraint name is "PK_" plus eight hex digits from a new Guid's hash code, so
            // it does not derive from the table name and generally differs between calls.
            primaryKey.AppendFormat("ALTER TABLE [{0}].[{1}] ADD CONSTRAINT [PK_{2}] PRIMARY KEY CLUSTERED (", QuoteIdentifier(TableOwner), QuoteIdentifier(TableName), Guid.NewGuid().GetHashCode().ToString("X8"));

            var uniqueAdded = false;

            foreach (var item in Datasource.GetIncludedColumns())
            {
                if (!item.Unique)
                    continue;

                if (uniqueAdded)
                {
                    primaryKey.Append(", ");
                }

                // Uses ColumnDisplayNameA, the same name CreateTableSQL gives the column, so the
                // key refers to the created columns.
                primaryKey.AppendFormat("[{0}] ASC", QuoteIdentifier(item.ColumnDisplayNameA));
                uniqueAdded = true;
            }

            primaryKey.Append(")");

            return primaryKey.ToString();
        }

        private string CreateTableSQL()
        {
            var sb = new StringBuilder();

            sb.AppendFormat("CREATE TABLE [{0}].[{1}] (\r\n", QuoteIdentifier(TableOwner), QuoteIdentifier(TableName));

            // This flag becomes true once a column has been written, and from
            // then on a comma goes before each column.
            var notFirstColumn = false;

            foreach (var item in Datasource.GetIncludedColumns())
            {
                // Columns with a null or empty display name are skipped before the comma flag is
                // set, so they leave no stray comma.
                if (string.IsNullOrEmpty(item.ColumnDisplayNameA))
                    continue;

                if (notFirstColumn)
                {
                    sb.Append(",\r\n");
                }

                sb.AppendFormat("[{0}] ", QuoteIdentifier(item.ColumnDisplayNameA));

                // Matches on the lowercased CLR type Name; for example, Int32 becomes "int32" and
                // maps to int. Any type not listed, such as String, falls to the nvarchar default.
                switch (item.DataType.Name.ToLower())
                {
                    case "byte[]":
                        sb.Append("varbinary(max)");
                        break;
                    case "byte":
                        sb.Append("tinyint");
                        break;
                    case "datetime":
                        sb.Append("datetime");
                        break;
                    case "guid":
                        sb.Append("uniqueidentifier");
                        // A Guid column gets a newid() default when it is Unique or when its
                        // ColumnName is "DSID" in any letter case.
                        if (item.Unique || item.ColumnName.Equals("DSID", StringComparison.OrdinalIgnoreCase))
                            sb.Append(" DEFAULT(newid())");
                        break;
                    case "boolean":
                        sb.Append("bit");
                        break;
                    case "int16":
                        sb.Append("smallint");
                        break;
                    case "int32":
                    case "int":
                        sb.Append("int");
                        break;
                    case "long":
                    case "int64":
                        sb.Append("bigint");
                        break;
                    case "double":
                        sb.Append("float");
                        break;
                    case "decimal":
                        sb.Append("decimal(38, 8)");
                        break;
                    default:
                        // Lengths from 1 to 999 give a sized column, so 50 becomes nvarchar(50).
                        // Zero, negative or 1000 and above give nvarchar(max).
                        if (item.Length > 0 && item.Length < 1000)
                        {
                           sb.AppendFormat("nvarchar({0})", item.Length);
                        }
                        else
                        {
                           sb.AppendFormat("nvarchar(max)");
                        }
                        break;
                }

                // Unique columns are always NOT NULL even when AllowNull is set, because they go
                // into the primary key, and SQL Server rejects nullable key columns.
                if (item.AllowNull && !item.Unique)
                {
                    sb.Append(" NULL");
                }
                else
                {
                    sb.Append(" NOT NULL");
                }

                notFirstColumn = true;
            }

            sb.Append(")\r\n");
            return sb.ToString();
        }
    }
}
