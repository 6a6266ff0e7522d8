/*
 * Writes a SQL script file that applies the differences between a source and a destination SQL
 * Server database, as an NAnt task. ExecuteTask builds the list of allowed object types from
 * srcObjects, opens both databases, runs DatabaseDifference.Compare and writes its change scripts
 * to FileName, keeping only differences whose type is in that list. When tables are allowed,
 * foreign keys on changed tables are dropped first and recreated at the end, and those on dropped
 * tables are only dropped. The create scripts of the source user types come before the changes.
 * SetupValidObjects must run before IncludeTableChanges, which reads the list it fills.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using NAnt.Core;
using NAnt.Core.Attributes;

using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Tasks
{
  [TaskName("sqlscriptdatabasedifference")]
  public class SqlScriptDatabaseDifferenceTask : NAnt.Core.Task
  {

    private string _dstServerNetworkLibrary = "DBNMPNTW";
    private string _srcServerNetworkLibrary = "DBNMPNTW";
    private string _dstServer;
    private string _dstServerUsername;
    private string _dstServerPassword;
    private string _dstDatabaseName;
    private string _srcServer;
    private string _srcServerUsername;
    private string _srcServerPassword;
    private string _srcDatabaseName;
    private string _srcObjects;
    private string _fileName;
    /// <summary>
    /// Holds SqlObjectType member names as strings; SetupValidObjects fills it and the filters turn
    /// each entry back into the enum with Enum.Parse.
    /// </summary>
    private List<string> validObjects;

    [TaskAttribute("dstServerNetworkLibrary", Required = false)]
    public string DstServerNetworkLibrary
    {
      get { return _dstServerNetworkLibrary; }
      set { _dstServerNetworkLibrary = value; }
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

    [TaskAttribute("fileName", Required = true)]
    public string FileName
    {
      get { return _fileName; }
      set { _fileName = value; }
    }

    [TaskAttribute("srcServerNetworkLibrary", Required = false)]
    public string SrcServerNetworkLibrary
    {
      get { return _srcServerNetworkLibrary; }
      set { _srcServerNetworkLibrary = value; }
    }

    [TaskAttribute("srcObjects", Required = true)]
    public string SrcObjects
    {
      get { return _srcObjects; }
      set { _srcObjects = value; }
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

    private void SetupValidObjects()
    {
      validObjects = new List<string>();

      // Only the exact string "*" selects all five types; " *" falls through to the split, matches
      // no token and leaves the list empty, so no change scripts are written.
      if (SrcObjects == "*")
      {
        validObjects.AddRange(new string[] {
          "UserTable",
          "UserView",
          "UserFunction",
          "UserStoredProcedure",
          "Synonym"
        });
      }
      else
      {
        // Tokens are trimmed and compared in upper case, e.g. "tables, Views" gives UserTable and
        // UserView; unknown tokens are skipped, and a repeated token is added twice.
        foreach (String s in SrcObjects.Split(','))
        {
          switch (s.ToUpper().Trim())
          {
            case "TABLES":
              validObjects.Add("UserTable");
              break;
            case "VIEWS":
              validObjects.Add("UserView");
              break;
            case "FUNCTIONS":
              validObjects.Add("UserFunction");
              break;
            case "PROCEDURES":
              validObjects.Add("UserStoredProcedure");
              break;
            case "SYNONYMS":
              validObjects.Add("Synonym");
              break;
          }
        }
      }
    }

    protected override void ExecuteTask()
    {
      try
      {
        Global.Instance.ValidateLicense();

        // This must come before IncludeTableChanges and the filter loop, both of which read
        // validObjects.
        SetupValidObjects();

        SqlServerConnection srcConnection = GetSrcConnection();
        if (srcConnection == null)
        {
          throw new Exception(string.Format("Cannot Connect to Server [{0}]", SrcServer));
        }

        SqlServerConnection dstConnection = GetDstConnection();
        if (dstConnection == null)
        {
          throw new Exception(string.Format("Cannot Connect to Server [{0}]", DstServer));
        }

        if (dstConnection != null && srcConnection != null)
        {
          SqlDatabase srcDatabase = srcConnection.GetServer().Databases[SrcDatabaseName];
          if (srcDatabase == null)
          {
            throw new Exception(string.Format("Cannot Connect to Database [{0}]", SrcDatabaseName));
          }

          SqlDatabase dstDatabase = dstConnection.GetServer().Databases[DstDatabaseName];
          if (dstDatabase == null)
          {
            throw new Exception(string.Format("Cannot Connect to Database [{0}]", DstDatabaseName));
          }

          if (srcDatabase != null && dstDatabase != null)
          {
            // Any earlier script at this path is deleted, so each run starts from an empty file.
            if (File.Exists(FileName))
            {
              File.Delete(FileName);
            }

            using (StreamWriter ws = File.CreateText(FileName))
            {
              DatabaseDifference diffEngine = new DatabaseDifference();

              diffEngine.Compare(srcDatabase, dstDatabase, null);

              // Create scripts for the dropped foreign keys are held back here so they can be
              // written after every change script, once the tables they refer to have been
              // rebuilt.
              StringBuilder createConstraints = new StringBuilder();

              if (IncludeTableChanges())
              {
                //-- Drop all constraints associated with the tables we want to update; This is required so we can drop the tables, and recreate them.
                foreach (SqlTable sqlTable in TableChanges(diffEngine))
                {
                  foreach (SqlTable childTable in dstDatabase.UserTables)
                  {
                    foreach (SqlForeignKey sqlConstraint in childTable.Relationships)
                    {
                      // A constraint matches only when both table name and owner agree, so a table
                      // with the same name under another owner is left alone; every destination
                      // table is scanned for each changed table.
                      if (sqlConstraint.ForeignKeyTable == sqlTable.Name && sqlConstraint.ForeignKeyTableOwner == sqlTable.Owner)
                      {
                        ws.Write(sqlConstraint.ScriptDrop());
                        createConstraints.Append(sqlConstraint.ScriptCreate());
                      }
                    }
                  }
                }

                //-- Drop all constraints associated with the tables we fropping here; This is required so we can drop the tables.
                foreach (SqlTable sqlTable in TableDrops(diffEngine))
                {
                  foreach (SqlTable childTable in dstDatabase.UserTables)
                  {
                    foreach (SqlForeignKey sqlConstraint in childTable.Relationships)
                    {
                      if (sqlConstraint.ForeignKeyTable == sqlTable.Name && sqlConstraint.ForeignKeyTableOwner == sqlTable.Owner)
                      {
                        // Unlike the block above, no create script is kept, because the table
                        // these constraints refer to is being dropped.
                        ws.Write(sqlConstraint.ScriptDrop());
                      }
                    }
                  }
                }
              }

              //-- Create any missing types that are used by the objects that we will script.
              foreach (SqlType type in srcDatabase.UserTypes)
              {
                // A create script is written for every source user type, whatever srcObjects
                // selects.
                ws.Write(type.ScriptCreate());
              }

              // Script order follows DifferencesOrdered, so the order of the file comes from the
              // difference engine.
              foreach (DatabaseDifference.DatabaseDifferenceObject diff in diffEngine.DifferencesOrdered)
              {
                // Only include valid objects;
                foreach (string objectType in validObjects)
                {
                  // Enum.Parse ignores case, so "UserView" maps to UserView; the break means a
                  // difference is written once even when its type appears twice in the list.
                  if (diff.TheObject.Type == (SqlObject.SqlObjectType)Enum.Parse(typeof(SqlObject.SqlObjectType), objectType, true))
                  {
                    ws.Write(diff.GetChangeScript());
                    break;
                  }
                }
              }

              if (IncludeTableChanges())
              {
                // Written last, after every change script.
                ws.Write(createConstraints.ToString());
              }

              Log(Level.Info, "Script of Database Differences Server={0}, Database={1} to [{2}] completed successfully.",
                  SrcServer, SrcDatabaseName, Path.GetFileName(FileName));
            }

          }
        }
      }
      catch (Exception ex)
      {
        // Any failure becomes a BuildException with the task's Location, and only the message is
        // kept.
        throw new NAnt.Core.BuildException(ex.Message, Location);
      }
    }

    private SqlServerConnection GetSrcConnection()
    {
      MsSqlServerConnection serverConnection = new MsSqlServerConnection();
      serverConnection.ConnectionPooling = true;
      serverConnection.ConnectionType = SqlServerConnection.SqlServerConnectionType.Default;

      serverConnection.ServerName = SrcServer;
      serverConnection.NetworkLibrary = SrcServerNetworkLibrary;

      if (!String.IsNullOrEmpty(SrcServerUsername))
      {
        serverConnection.ConnectionType = SqlServerConnection.SqlServerConnectionType.UserName;
        serverConnection.UserName = SrcServerUsername;
        serverConnection.Password = SrcServerPassword;
      }

      return serverConnection;
    }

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
    /// Collects table differences marked DIFF, where both UserTable and UserTablesInDirectory
    /// count, and returns each entry's TheOriginalObject rather than TheObject.
    /// </summary>
    private SqlObjectCollection TableChanges(DatabaseDifference diffEngine)
    {
      SqlObjectCollection tables = new SqlObjectCollection();
      foreach (DatabaseDifference.DatabaseDifferenceObject d in diffEngine.Differences.Values)
      {
        switch (d.TheObject.Type)
        {
          case SqlObject.SqlObjectType.UserTable:
          case SqlObject.SqlObjectType.UserTablesInDirectory:
            if (d.TheDifference == DatabaseDifference.DIFFERENCE.DIFF)
            {
              tables.Add(d.TheOriginalObject);
            }
            break;
        }
      }
      return tables;
    }

    /// <summary>
    /// Collects table differences marked MISSING_A, where both table types count, and returns each
    /// entry's TheObject.
    /// </summary>
    private SqlObjectCollection TableDrops(DatabaseDifference diffEngine)
    {
      SqlObjectCollection tables = new SqlObjectCollection();
      foreach (DatabaseDifference.DatabaseDifferenceObject d in diffEngine.Differences.Values)
      {
        switch (d.TheObject.Type)
        {
          case SqlObject.SqlObjectType.UserTable:
          case SqlObject.SqlObjectType.UserTablesInDirectory:
            if (d.TheDifference == DatabaseDifference.DIFFERENCE.MISSING_A)
            {
              tables.Add(d.TheObject);
            }
            break;
        }
      }
      return tables;
    }

    /// <summary>
    /// Returns true when any entry parses to UserTable, which only "*" or a TABLES token produces;
    /// an empty list gives false.
    /// </summary>
    private bool IncludeTableChanges()
    {
      foreach (string objectType in validObjects)
      {
        if (SqlObject.SqlObjectType.UserTable == (SqlObject.SqlObjectType)Enum.Parse(typeof(SqlObject.SqlObjectType), objectType, true))
          return true;
      }
      return false;
    }
  }
}
