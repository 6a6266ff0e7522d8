/*
 * Holds SQL Server connection options, turns them into connection strings, and creates a
 * destination table from a DataSchema. ParseConnectionString fills the server and instance fields
 * from text. Provision then uses those two values as the schema and table names in generated SQL.
 * Provision connects to the configured database and runs a conditional CREATE TABLE. After that,
 * it runs a conditional CREATE UNIQUE INDEX when any included column is unique. SetSchema must be
 * called before Provision, because the statements read the schema's included columns.
 */
using Microsoft.Data.SqlClient;
using Belverel.DataSync;
using System;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Holds the SQL Server connection settings and creates the destination table for a schema.
/// </summary>
internal sealed class SqlConnectionSettings
{
    private string _server;
    private string _instance;
    private string _dataSource;
    private string _database;
    private bool _windowsAuth;
    private string _userId;
    private string _password;
    private DataSchema _schema;
    /// <summary>
    /// Encryption is on and certificate trust is off by default, so connection strings require
    /// encryption unless SetEncrypted(false) is called.
    /// </summary>
    private bool _encrypted = true;
    private bool _trustServerCertificate = false;

    public string GetServer()
    {
        return _server;
    }

    public void SetServer(string value)
    {
        _server = value;
    }

    public string GetInstance()
    {
        return _instance;
    }

    public void SetInstance(string value)
    {
        _instance = value;
    }

    public string GetDataSource()
    {
        return _dataSource;
    }

    public void SetDataSource(string value)
    {
        _dataSource = value;
    }

    public string GetDatabase()
    {
        return _database;
    }

    public void SetDatabase(string value)
    {
        _database = value;
    }

    public bool UseWindowsAuth()
    {
        return _windowsAuth;
    }

    public void SetWindowsAuth(bool value)
    {
        _windowsAuth = value;
    }

    public string GetUserId()
    {
        return _userId;
    }

    public void SetUserId(string value)
    {
        _userId = value;
    }

    public string GetPassword()
    {
        return _password;
    }

    public void SetPassword(string value)
    {
        _password = value;
    }

    public bool IsEncrypted()
    {
        return _encrypted;
    }

    public void SetEncrypted(bool value)
    {
        _encrypted = value;
    }

    public bool TrustsServerCertificate()
    {
        return _trustServerCertificate;
    }

    public void SetTrustServerCertificate(bool value)
    {
        _trustServerCertificate = value;
    }

    public DataSchema GetSchema()
    {
        return this._schema;
    }

    public void SetSchema(DataSchema value)
    {
        this._schema = value;
    }

    /// <summary>
    /// Passes an empty catalog, so the string names no database. Provision calls
    /// BuildConnectionStringFor with the configured database instead.
    /// </summary>
    public string BuildConnectionString()
    {
        return BuildConnectionStringFor(string.Empty);
    }

    public string BuildConnectionStringFor(string catalog)
    {
        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
        {
            DataSource = GetDataSource(),
            InitialCatalog = catalog,
        };

        // True maps to Mandatory and false to Optional, so turning encryption off still lets the
        // client and server agree to encrypt.
        builder.Encrypt = this.IsEncrypted() ? SqlConnectionEncryptOption.Mandatory : SqlConnectionEncryptOption.Optional;
        builder.TrustServerCertificate = this.TrustsServerCertificate();

        // User id and password are written only on the SQL-authentication path. With integrated
        // security they are left out even when set.
        if (UseWindowsAuth())
        {
            builder.IntegratedSecurity = true;
        }
        else
        {
            builder.Authentication = SqlAuthenticationMethod.SqlPassword;
            builder.UserID = GetUserId();
            builder.Password = GetPassword();
        }

        return builder.ToString();
    }

    /// <summary>
    /// Overwrites both _server and _instance, even when the input holds only a bare name.
    /// </summary>
    public void ParseConnectionString(string servername)
    {
        SplitServerName(servername, out _server, out _instance);
    }

    private void SplitServerName(string serverName, out string server, out string instance)
    {
        // Matches database-before-server text, case-insensitively. For example,
        // "Database=Sales;Server=db01" sets server to "db01" and instance to "Sales".
        Match m = Regex.Match(serverName, @"database=([\w*\\*._-]*)(?:;server=|;data source=)([\w*\\*,._-]*)", RegexOptions.IgnoreCase);

        if (m.Success)
        {
            server = m.Result(@"$2");
            instance = m.Result(@"$1");
            return;
        }

        // Matches server-before-database text. For example, "Data Source=db01,1433;Database=Sales"
        // sets server to "db01,1433" (this group allows commas) and instance to "Sales".
        m = Regex.Match(serverName, @"(?:data source=|server=)([\w*\\*,._-]*)(?:;database=)([\w*\\*._-]*)", RegexOptions.IgnoreCase);

        if (m.Success)
        {
            server = m.Result(@"$1");
            instance = m.Result(@"$2");
            return;
        }

        // When neither pattern matches, the whole input becomes the instance and the server falls
        // back to localhost.
        server = @"localhost";
        instance = serverName;
    }

    /// <summary>
    /// The table is created before the index because the index statement refers to that table. Any
    /// DbException from either statement arrives wrapped by RunNonQuery.
    /// </summary>
    public void Provision()
    {
        using (SqlConnection connection = new SqlConnection(BuildConnectionStringFor(GetDatabase())))
        {
            connection.Open();
            RunNonQuery(connection, CreateTableStatement());

            // The index step runs only when at least one included column is marked Unique.
            if (GetSchema().GetIncludedColumns().FindAll(column => column.Unique).Count > 0)
            {
                // @table gets the bracketed, escaped two-part name that OBJECT_ID resolves, and
                // @index gets the index name checked in sys.indexes.
                RunNonQuery(connection, CreateUniqueIndex(), new SqlParameter("@table", "[" + EscapeIdentifier(GetServer()) + "].[" + EscapeIdentifier(GetInstance()) + "]"), new SqlParameter("@index", "AK_" + GetServer() + "_" + GetInstance()));
            }
        }
    }

    /// <summary>
    /// The params array is empty when a caller passes no parameters. A DbException is rethrown as a
    /// ProjectException that carries the SQL text as context and keeps the original as its inner
    /// exception.
    /// </summary>
    private void RunNonQuery(SqlConnection connection, string sql, params SqlParameter[] parameters)
    {
        try
        {
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }
        catch (DbException ex)
        {
            ProjectException error = new ProjectException(ex.Message, ex);
            error.SetContext(sql);
            throw error;
        }
    }

    private string CreateUniqueIndex()
    {
        string uniqueName = Guid.NewGuid().GetHashCode().ToString(@"x8");
        // Set to true once a column is written, so a comma goes before every unique column after
        // the first. For example, unique columns A and B give "[A],[B]".
        bool first = false;
        StringBuilder sb = new StringBuilder();
        // The IF NOT EXISTS guard lets Provision run again without failing once an index with this
        // name exists on the table.
        sb.AppendFormat(@"IF NOT EXISTS(SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(@table) AND name = @index) CREATE UNIQUE INDEX [AK_{0}_{1}] on [{0}].[{1}] (", EscapeName(GetServer()), EscapeName(GetInstance()), uniqueName);
        foreach (var column in GetSchema().GetIncludedColumns())
        {
            if (column.Unique)
            {
                if (first)
                    sb.Append(@",");

                // Column names are escaped for brackets only, because they appear solely as
                // identifiers here.
                sb.AppendFormat(@"[{0}]", EscapeIdentifier(column.ColumnDisplayNameA));
                first = true;
            }
        }

        sb.Append(@")");

        return sb.ToString();
    }

    private string CreateTableStatement()
    {
        StringBuilder sb = new StringBuilder();
        // The server and instance values name the schema and table. EscapeName doubles both ] and
        // ' because each value is placed inside a bracketed identifier and also inside a
        // quoted string literal.
        sb.AppendFormat(@"IF NOT EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_SCHEMA='{0}' AND TABLE_NAME='{1}') CREATE TABLE [{0}].[{1}] (", EscapeName(GetServer()), EscapeName(GetInstance()));
        bool first = false;

        foreach (var column in GetSchema().GetIncludedColumns())
        {
            // Columns with an empty display name are skipped entirely and never set the comma
            // flag.
            if (!string.IsNullOrEmpty(column.ColumnDisplayNameA))
            {
                if (first)
                    sb.Append(@",");

                sb.AppendFormat(@"[{0}]", EscapeIdentifier(column.ColumnDisplayNameA));

                // The SQL type is chosen from the lowercased .NET type name. For example,
                // System.Int16 gives "int16", which maps to SMALLINT.
                string typeName = column.DataType.Name.ToLower();

                switch (typeName)
                {
                    case "datetime":
                        sb.Append(@"datetime");
                        break;
                    case "int":
                        sb.Append(@"int");
                        break;
                    case "long":
                        sb.Append(@" BIGINT");
                        break;
                    case "int16":
                        sb.Append(@" SMALLINT");
                        break;
                    case "boolean":
                        sb.Append(@" BIT");
                        break;
                    case "decimal":
                        sb.Append(@" MONEY");
                        break;
                    case "double":
                        sb.Append(@" FLOAT");
                        break;
                    default:
                        // Further type names are compared against looked-up values. Any type that
                        // matches none of them becomes NVARCHAR.
                        if (typeName == StringLookup.Get(-85469047))
                        {
                            sb.Append(StringLookup.Get(-85517839));
                        }
                        else if (typeName == StringLookup.Get(-85461801))
                        {
                            sb.Append(StringLookup.Get(-85511715));
                        }
                        else if (typeName == StringLookup.Get(-85461848))
                        {
                            sb.Append(StringLookup.Get(-85511725));
                            // Extra text is added after the type when the column is unique or its
                            // ColumnName matches a looked-up name, compared case-insensitively.
                            if (column.Unique || column.ColumnName.Equals(StringLookup.Get(-85517860), StringComparison.OrdinalIgnoreCase))
                                sb.Append(StringLookup.Get(-85517871));
                        }
                        else if (typeName == StringLookup.Get(-85461647))
                        {
                            sb.Append(@"int");
                        }
                        else if (typeName == StringLookup.Get(-85461635))
                        {
                            sb.Append(@" BIGINT");
                        }
                        else if (column.Length > 0 && column.Length < 1000)
                        {
                            sb.AppendFormat(@" NVARCHAR({0})", column.Length);
                        }
                        else
                        {
                            sb.AppendFormat(@" NVARCHAR(MAX)");
                        }
                        break;
                }

                // A unique column is written NOT NULL even when AllowNull is set.
                if (column.AllowNull && !column.Unique)
                    sb.Append(@" NULL");
                else
                    sb.Append(@" NOT NULL");

                first = true;
            }
        }
        sb.Append(@")");

        return sb.ToString();
    }

    /// <summary>
    /// Null passes through unchanged. Otherwise "a]b's" becomes "a]]b''s", which is usable both
    /// inside brackets and inside a quoted literal.
    /// </summary>
    private static string EscapeName(string name)
    {
        return name == null ? null : name.Replace("]", "]]").Replace("'", "''");
    }

    /// <summary>
    /// Doubles only closing brackets. For example, "a]b" written inside brackets becomes "[a]]b]".
    /// </summary>
    private static string EscapeIdentifier(string name)
    {
        return name == null ? null : name.Replace("]", "]]");
    }
}
