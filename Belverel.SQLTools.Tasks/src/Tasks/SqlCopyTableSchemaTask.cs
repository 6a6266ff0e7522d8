/*
 * Copies the column layout and primary key of one SQL Server table into a database that may be on
 * another server, as an NAnt task. ExecuteTask finds the source table through a connection built
 * from the src attributes. CreateTable then finds the destination database and, only when the
 * destination table is missing, runs a script that ScriptTable builds from the source table's
 * metadata through an OLE DB connection. Indexes other than the primary key, foreign keys and row
 * data are not part of that script. Any failure reaches NAnt as a BuildException that keeps only
 * the original message.
 */
using System;
using System.Text;

using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;

using NAnt.Core;
using NAnt.Core.Attributes;

using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Tasks
{
  [TaskName("sqlcopytableschema")]
  public class SqlCopyTableSchemaTask : NAnt.Core.Task
  {

    /// <summary>
    /// Network library handed to the connection when the dstServerNetworkLibrary attribute is not
    /// set; the source side has the same default on the next line.
    /// </summary>
    private string _dstServerNetworkLibrary = "DBNMPNTW";
    private string _srcServerNetworkLibrary = "DBNMPNTW";

    private string _dstServer;
    private string _dstServerUsername;
    private string _dstServerPassword;
    private string _dstDatabaseName;
    /// <summary>
    /// Optional table attribute; it is split into schema and name by Helper.GetTableName before any
    /// lookup.
    /// </summary>
    private string _dstTable;

    private string _srcServer;
    private string _srcServerUsername;
    private string _srcServerPassword;
    private string _srcDatabaseName;
    private string _srcTable;

    [TaskAttribute("dstServerNetworkLibrary", Required = false)]
    public string DstServerNetworkLibrary
    {
      get { return _dstServerNetworkLibrary; }
      set { _dstServerNetworkLibrary = value; }
    }

    [TaskAttribute("dstTable", Required = false)]
    public string DstTable
    {
      get { return _dstTable; }
      set { _dstTable = value; }
    }

    [TaskAttribute("dstDatabaseName", Required = true)]
    public string DstDatabaseName
    {
      get { return _dstDatabaseName; }
      set { _dstDatabaseName = value; }
    }

    [TaskAttribute("dstServerPassword", Required = false)]
    public string DstServerPassword
    {
      get { return _dstServerPassword; }
      set { _dstServerPassword = value; }
    }

    [TaskAttribute("dstServerUsername", Required = false)]
    public string DstServerUsername
    {
      get { return _dstServerUsername; }
      set { _dstServerUsername = value; }
    }

    [TaskAttribute("dstServer", Required = true)]
    public string DstServer
    {
      get { return _dstServer; }
      set { _dstServer = value; }
    }

    [TaskAttribute("srcServerNetworkLibrary", Required = false)]
    public string SrcServerNetworkLibrary
    {
      get { return _srcServerNetworkLibrary; }
      set { _srcServerNetworkLibrary = value; }
    }

    [TaskAttribute("srcTable", Required = false)]
    public string SrcTable
    {
      get { return _srcTable; }
      set { _srcTable = value; }
    }

    [TaskAttribute("srcDatabaseName", Required = true)]
    public string SrcDatabaseName
    {
      get { return _srcDatabaseName; }
      set { _srcDatabaseName = value; }
    }

    [TaskAttribute("srcServerPassword", Required = false)]
    public string SrcServerPassword
    {
      get { return _srcServerPassword; }
      set { _srcServerPassword = value; }
    }

    [TaskAttribute("srcServerUsername", Required = false)]
    public string SrcServerUsername
    {
      get { return _srcServerUsername; }
      set { _srcServerUsername = value; }
    }

    [TaskAttribute("srcServer", Required = true)]
    public string SrcServer
    {
      get { return _srcServer; }
      set { _srcServer = value; }
    }

    protected override void ExecuteTask()
    {
      try
      {
        // The licence check runs before any connection is opened; if it throws, the catch below
        // turns it into a build failure.
        Global.Instance.ValidateLicense();

        string schema, name;
        Helper.GetTableName(out schema, out name, SrcTable);

        SqlServerConnection srcConnection = GetSrcConnection();
        // Databases is indexed by name and gives null for an unknown database, which is reported
        // here instead of failing later on a null reference.
        SqlDatabase srcDatabase = srcConnection.GetServer().Databases[SrcDatabaseName];
        if (srcDatabase == null)
        {
          throw new Exception(String.Format("Cannot Connect to Database [{0}]", SrcDatabaseName)) ;
        }

        // UserTables is indexed by schema and name and gives null when the table is absent.
        SqlTable srcSqlTable = (SqlTable)srcDatabase.UserTables[schema, name];
        if (srcSqlTable == null)
        {
          throw new Exception(String.Format("Cannot Find Table [{0}].[{1}]", schema, name));
        }

        CreateTable(srcSqlTable);

        // This is logged once CreateTable returns, whether a new table was created or an existing
        // destination table was left alone; DstTable is printed as given.
        Log(Level.Info, "Table Schema {0} copied to {1} successfully.", srcSqlTable.GetQualifiedName(srcSqlTable.Name), DstTable);

        return;
      }
      catch (Exception ex)
      {
        // Every failure, including the licence check, becomes a BuildException with the task's
        // Location, but only the message is kept.
        throw new NAnt.Core.BuildException(ex.Message, Location);
      }
    }

    private void CreateTable(SqlTable srcTable)
    {
      
      string schema, name;
      Helper.GetTableName(out schema, out name, DstTable);

      SqlServerConnection dstConnection = GetDstConnection();
      SqlDatabase dstDatabase = dstConnection.GetServer().Databases[DstDatabaseName];
      if (dstDatabase == null)
      {
        throw new Exception(String.Format("Cannot Connect to Database [{0}]", DstDatabaseName));
      }

      // This lookup decides whether anything happens: an existing destination table is not dropped
      // or altered, so its schema stays as it was.
      SqlTable dstSqlTable = (SqlTable)dstDatabase.UserTables[schema, name];

      if (dstSqlTable == null)
      {
        // The cast throws InvalidCastException if GetConnection returns another connection type;
        // the using block disposes the connection once the script has run.
        using (OleDbConnection databaseConnection = (OleDbConnection)dstConnection.GetConnection(DstDatabaseName))
        {
            // No transaction is passed, so the command runs outside any explicit transaction.
            CreateTable(databaseConnection, null, dstDatabase, srcTable, schema, name);
        }

        // The database is refreshed before UserTables is read again so the new table can be found;
        // the success line is logged only if it then appears.
        dstDatabase.Refresh();
        dstSqlTable = (SqlTable)dstDatabase.UserTables[schema, name];

        if (dstSqlTable != null)
        {
          Log(Level.Info, "Table [{0}].[{1}] Created Successfully.", schema, name);
        }
      }

    }

    private SqlServerConnection GetSrcConnection()
    {
      MsSqlServerConnection serverConnection = new MsSqlServerConnection();
      serverConnection.ConnectionPooling = true;
      serverConnection.ConnectionType = SqlServerConnection.SqlServerConnectionType.Default;

      serverConnection.ServerName = SrcServer;
      serverConnection.NetworkLibrary = SrcServerNetworkLibrary;

      // A null or empty username keeps the Default connection type; otherwise UserName type is
      // used with the password exactly as given, even if it is null.
      if (!String.IsNullOrEmpty(SrcServerUsername))
      {
        serverConnection.ConnectionType = SqlServerConnection.SqlServerConnectionType.UserName;
        serverConnection.UserName = SrcServerUsername;
        serverConnection.Password = SrcServerPassword;
      }

      return serverConnection;
    }

    /// <summary>
    /// Mirrors GetSrcConnection but reads the dst attributes.
    /// </summary>
    private SqlServerConnection GetDstConnection()
    {
      MsSqlServerConnection serverConnection = new MsSqlServerConnection();
      serverConnection.ConnectionPooling = true;
      serverConnection.ConnectionType = SqlServerConnection.SqlServerConnectionType.Default;

      serverConnection.ServerName = DstServer;
      serverConnection.NetworkLibrary = DstServerNetworkLibrary;

      if (!String.IsNullOrEmpty(DstServerUsername))
      {
        serverConnection.ConnectionType = SqlServerConnection.SqlServerConnectionType.UserName;
        serverConnection.UserName = DstServerUsername;
        serverConnection.Password = DstServerPassword;
      }

      return serverConnection;
    }

    /// <summary>
    /// The whole generated script, which holds several statements with no batch separators, goes to
    /// the server as one text command.
    /// </summary>
    private void CreateTable(IDbConnection connection, IDbTransaction transaction, SqlDatabase d, SqlTable t, string schema, string name)
    {
      using (IDbCommand command = connection.CreateCommand())
      {
        command.Transaction = transaction;
        command.CommandType = CommandType.Text;
        command.CommandText = ScriptTable(d, t, schema, name);
        command.ExecuteNonQuery();
      }
    }

    private static string QuoteIdentifier(string value)
    {
      // Doubles closing brackets so a value can sit inside [...], e.g. "a]b" becomes "a]]b"; null
      // is passed through unchanged.
      return value == null ? value : value.Replace("]", "]]");
    }

    private string ScriptTable(SqlDatabase database, SqlTable table, string schema, string name)
    {

      StringBuilder sql = new StringBuilder();

      // E.g. schema "dbo" and name "Orders" give "[dbo].[Orders]".
      string tableName = String.Format("[{0}].[{1}]", QuoteIdentifier(schema), QuoteIdentifier(name));

      bool primaryKey = false;
      string primaryKeyName = String.Empty;
      
      foreach (SqlIndex index in table.Indexes)
      {
          if (index.PrimaryKey)
          {
              primaryKey = true;
              // The name gets a fresh random suffix on each run, e.g. table "Orders" with hash 255
              // gives "PK_Orders_000000FF", and a negative hash such as -1 gives
              // "PK_Orders_FFFFFFFF".
              primaryKeyName = String.Format("PK_{0}_{1:X8}", name, Guid.NewGuid().GetHashCode());
              break;
          }
      }

      // Single quotes are doubled because the name sits inside an N'...' literal, e.g.
      // [dbo].[O'Brien] becomes [dbo].[O''Brien].
      sql.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)\r\n", tableName.Replace("'", "''"));
      sql.AppendFormat("DROP TABLE {0}\r\n", tableName);
      sql.AppendFormat("CREATE TABLE {0} (\r\n", tableName);

      for (int i = 0; i < table.Columns.Count; i++)
      {
        SqlColumn column = (SqlColumn)table.Columns[i];
        // The type is looked up in the source table's own database by the column's type name, not
        // in the destination database.
        SqlType type = (SqlType)table.Database.Types[column.DataTypeName];

        // Three shapes are written: a variable type gets its length, e.g. "varchar(50)"; a
        // precision/scale type gets both, e.g. "decimal(18, 2)"; any other type is written bare,
        // e.g. "int".
        if (type.Variable)
        {
          sql.AppendFormat("\t[{0}] {1}({2})", column.Name, type.Name, column.Length);
		} 
		else if (type.IsPrecisionScale) 
		{
          sql.AppendFormat("\t[{0}] {1}({2}, {3})", column.Name, type.Name, column.Precision, column.Scale);
        }
        else
        {
          sql.AppendFormat("\t[{0}] {1}", column.Name, type.Name);
        }

        if (column.Identity)
        {
          sql.AppendFormat(" IDENTITY({0}, {1})", column.Seed, column.Increment);
        }

        // The stored default text is inserted as is, wrapped in an extra pair of parentheses.
        if (column.Default != null && column.Default.Default != null)
        {
          sql.AppendFormat(" DEFAULT({0})", column.Default.Default);
        }

        if (column.IsGuidColumn)
        {
          sql.Append(" ROWGUIDCOL");
        }

        if (column.Nullable)
        {
          sql.Append(" NULL");
        }
        else
        {
          sql.Append(" NOT NULL");
        }

        // Every column except the last gets a trailing comma, so the column list stays valid for
        // any column count.
        if (i < table.Columns.Count - 1)
        {
          sql.Append(",");
        }

        sql.Append("\r\n");
      }

      sql.Append(")\r\n");

      if (primaryKey)
      {
        // The key is always created CLUSTERED, named with the generated name from above, and its
        // columns are the ones whose PrimaryKey flag is set.
        sql.AppendFormat("ALTER TABLE {0} ADD CONSTRAINT [{1}] PRIMARY KEY CLUSTERED (", tableName, QuoteIdentifier(primaryKeyName));
        bool doComma = false;
        foreach (SqlColumn column in table.Columns)
        {
          if (column.PrimaryKey)
          {
            if (doComma)
            {
              sql.Append(", ");
            }
            // Key columns are written quoted and in table column order, which may differ from
            // the source key order.
            sql.AppendFormat("[{0}]", QuoteIdentifier(column.Name));
            doComma = true;
          }
        }
        sql.Append(")\r\n");
      }

      return sql.ToString();

    }
  }
}
