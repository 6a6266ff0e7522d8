/*
 * Imports tables from an XML file with an inline schema into a database chosen on a SQL Server,
 * MySQL or Access server. ImportDatasetFromFile reads the dataset and asks the user, table by
 * table, for the target database, the table name and the options. It creates the table from the
 * column schema when it is absent, or can empty it when it exists. It then runs a SELECT on the
 * target with OnData as the result handler. OnData builds a positional INSERT from the result's
 * columns and hands it to one of three provider-specific loops that insert every row of the file's
 * table. The fields _sqlDatabase, _currentDataTable, Append and Identity carry the per-table setup
 * into those callbacks, so they must be set before the SELECT runs.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.IO;
using System.Data;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.CommandLine;
using Belverel.SQLTools.MsSql;
using Belverel.SQLTools.MySql;
using Belverel.SQLTools.MsAccess;
using Belverel.SQLTools.Controls;
using System.Data.Odbc;
using Belverel.SQLTools;
using ActiproSoftware.SyntaxEditor;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Keeps state across calls: the results window opened for messages is created once and reused
    /// by later imports on the same instance.
    /// </summary>
    public class ImportDataset
    {
        /// <summary>
        /// The file's table whose rows are inserted. It is set just before the SELECT so that
        /// OnData and the Update methods can read it, and it is cleared once every table has been
        /// handled.
        /// </summary>
        DataTable _currentDataTable;
        /// <summary>
        /// The target database picked in the dialog for the current table. OnData tests its type to
        /// choose the insert path, and the Update methods take their connection and name from it.
        /// </summary>
        SqlDatabase _sqlDatabase;
        /// <summary>
        /// Created on the first message while ShowResults is on, then reused for every later
        /// message; it is never cleared in this class.
        /// </summary>
        ResultsWindow _resultsWindow;
        /// <summary>
        /// ShowResults decides whether SendMessage shows anything. Append comes from the dialog for
        /// each table. Identity is cleared for each table and becomes true while a CREATE TABLE
        /// script with an auto-increment column is built.
        /// </summary>
        bool ShowResults = false;
        /// <summary>
        /// When true, auto-increment columns are left out of every INSERT so the target generates
        /// their values. When false, they are copied from the file.
        /// </summary>
        bool Append = false;
        bool Identity = false;

        public ImportDataset()
        {
        }

        /// <summary>
        /// Import Dataset from File Handler
        /// </summary>
        public void ImportDatasetFromFile(string fileName, SqlServer sqlServer, string databaseName)
        {
            // One builder is reused for every table's CREATE script; its length is reset to zero
            // before each table is built.
            StringBuilder sbCreateScript = new StringBuilder();

            // The provider is decided once from the server type. Anything that is not MySQL takes
            // bracket-quoted names, and Access differs only in how an existing table is emptied.
            bool MySql = (sqlServer is MySqlServer);
            bool Access = (sqlServer is MsAccessServer);

            FMain frmMain = Global.MainForm as FMain;

            if (frmMain != null)
            {
                // The wait cursor is put back to the default in the finally block, even when an
                // exception leaves the method.
                frmMain.Cursor = Cursors.WaitCursor;
            }

            try
            {
                // A missing file does nothing at all: no dialog and no error, and the cursor is
                // still reset.
                if (File.Exists(fileName))
                {
                    using (FExportProgress frmProgress = new FExportProgress())
                    {
                        frmProgress.Cursor = Cursors.WaitCursor;
                        frmProgress.SetTitle("Importing");
                        // Progress starts at zero and is moved to steps 1 to 4 as the work
                        // finishes: file read, table prepared, data loaded, schema refreshed.
                        // Steps 2 to 4 repeat for each table that is imported.
                        frmProgress.UpdateProgress(0, 4, 0);

                        DataSet dsData = new DataSet();
                        // ReadSchema takes column types, MaxLength, AutoIncrement settings and
                        // primary keys from the schema inside the file. These drive the CREATE
                        // script below.
                        dsData.ReadXml(fileName, XmlReadMode.ReadSchema);

                        frmProgress.UpdateProgress(1);

                        for (int i = 0; i < dsData.Tables.Count; i++)
                        {
                            DataTable dataTable = dsData.Tables[i];

                            using (FImportDataset frmImportDataset = new FImportDataset())
                            {
                                // The list is rebuilt for each table. The entry equal to
                                // databaseName is preselected by an exact, case-sensitive
                                // comparison; if none matches, nothing is preselected.
                                frmImportDataset.Databases.Items.Clear();

                                for (int x = 0; x < sqlServer.Databases.Count; x++)
                                {
                                    frmImportDataset.Databases.Items.Add(sqlServer.Databases[x].Name);
                                    if (sqlServer.Databases[x].Name == databaseName)
                                    {
                                        frmImportDataset.Databases.SelectedIndex = x;
                                    }
                                }

                                // The dialog starts with the table name from the file. Cancelling
                                // skips this table and moves on to the next one.
                                frmImportDataset.TableName = dataTable.TableName;

                                //Display Dialog
                                if (frmImportDataset.ShowDialog(frmMain) == DialogResult.OK)
                                {
                                    this.ShowResults = frmImportDataset.ShowResults;
                                    this.Append = frmImportDataset.Append;
                                    // Identity is reset for each table and only the CREATE branch
                                    // below can set it. For an existing table it therefore stays
                                    // false, and UpdateDataSqlServer does not switch
                                    // IDENTITY_INSERT.
                                    this.Identity = false;

                                    frmProgress.Cursor = Cursors.WaitCursor;

                                    // Everything run for this table afterwards goes to the
                                    // database named in the dialog.
                                    this._sqlDatabase = sqlServer.Databases[frmImportDataset.DatabaseName];

                                    // Renaming the DataTable makes every later script, and the
                                    // INSERT built in OnData, use the dialog's name instead of the
                                    // name in the file.
                                    dataTable.TableName = frmImportDataset.TableName;

                                    if (frmMain != null)
                                    {
                                        frmMain.Refresh();
                                    }

                                    frmProgress.Refresh();

                                    // Serves as a "not first" flag: it is false until one item has
                                    // been written, then a separator goes before each later item.
                                    // It is reset before each list is built.
                                    bool FirstColumn = false;

                                    // A null lookup in the database's object list means the table
                                    // is absent and gets created; otherwise the table is reused as
                                    // it stands.
                                    if (_sqlDatabase.Objects[frmImportDataset.TableName] == null)
                                    {
                                        sbCreateScript.Length = 0;

                                        //Build Table
                                        if (MySql)
                                        {
                                            // Names are escaped by doubling the closing quote
                                            // character, so a table named a`b becomes `a``b` here
                                            // and a]b becomes [a]]b] in the bracket form.
                                            sbCreateScript.AppendFormat("CREATE TABLE `{0}` (\n", EscapeMySqlName(dataTable.TableName));
                                        }
                                        else
                                        {
                                            sbCreateScript.AppendFormat("CREATE TABLE [{0}] (\n", EscapeMsSqlName(dataTable.TableName));
                                        }

                                        //Columns

                                        foreach (DataColumn col in dsData.Tables[i].Columns)
                                        {
                                            if (FirstColumn)
                                            {
                                                sbCreateScript.Append(", \n");
                                            }

                                            if (MySql)
                                            {
                                                sbCreateScript.AppendFormat("\t`{0}` ", EscapeMySqlName(col.ColumnName));
                                            }
                                            else
                                            {
                                                sbCreateScript.AppendFormat("\t[{0}] ", EscapeMsSqlName(col.ColumnName));
                                            }

                                            // Columns are mapped by their lowercased CLR type
                                            // name. For example, Int32 gives "int32", which maps
                                            // to int. A String with MaxLength 50 gives
                                            // nvarchar(50) on SQL Server and varchar(50) on MySQL.
                                            // MaxLength -1 (no limit) or anything above 255 gives
                                            // ntext or longtext. Types not listed fall to the
                                            // default case, which writes the lowercased CLR name
                                            // itself, so TimeSpan becomes timespan.
                                            switch (col.DataType.Name.ToLower())
                                            {
                                                case "byte[]":
                                                case "byte []":
                                                    if (MySql)
                                                    {
                                                        sbCreateScript.Append("longblob");
                                                    }
                                                    else
                                                    {
                                                        sbCreateScript.Append("image");
                                                    }
                                                    break;
                                                case "byte":
                                                case "int8":
                                                    sbCreateScript.Append("tinyint");
                                                    break;
                                                case "int16":
                                                    sbCreateScript.Append("smallint");
                                                    break;
                                                case "boolean":
                                                case "bool":
                                                    if (MySql)
                                                    {
                                                        sbCreateScript.Append("tinyint");
                                                    }
                                                    else
                                                    {
                                                        sbCreateScript.Append("bit");
                                                    }
                                                    break;
                                                case "datetime":
                                                    sbCreateScript.Append("datetime");
                                                    break;
                                                case "int64":
                                                    sbCreateScript.Append("bigint");
                                                    break;
                                                case "int32":
                                                case "int":
                                                    sbCreateScript.Append("int");
                                                    break;
                                                // SQL Server gets a fixed decimal(28, 8), while
                                                // MySQL gets double; on the MySQL insert path
                                                // GetColumnValue also turns decimal values into
                                                // doubles.
                                                case "decimal":
                                                    if (MySql)
                                                    {
                                                        sbCreateScript.Append("double");
                                                    }
                                                    else
                                                    {
                                                        sbCreateScript.Append("decimal(28, 8)");
                                                    }
                                                    break;
                                                case "double":
                                                    if (MySql)
                                                    {
                                                        sbCreateScript.Append("double");
                                                    }
                                                    else
                                                    {
                                                        sbCreateScript.Append("float");
                                                    }
                                                    break;
                                                case "single":
                                                    sbCreateScript.Append("real");
                                                    break;
                                                // On MySQL a Guid column becomes a varchar(50), and
                                                // the MySQL insert loop writes Guid values as braced
                                                // text.
                                                case "guid":
                                                    if (MySql)
                                                    {
                                                        sbCreateScript.Append("varchar(50)");
                                                    }
                                                    else
                                                    {
                                                        sbCreateScript.Append("uniqueidentifier");
                                                    }
                                                    break;
                                                case "char":
                                                case "string":
                                                    if (MySql)
                                                    {
                                                        if (col.MaxLength == -1 || col.MaxLength > 255)
                                                        {
                                                            sbCreateScript.Append("longtext");
                                                        }
                                                        else
                                                        {
                                                            sbCreateScript.AppendFormat("{0}({1})", "varchar", col.MaxLength);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (col.MaxLength == -1 || col.MaxLength > 255)
                                                        {
                                                            sbCreateScript.Append("ntext");
                                                        }
                                                        else
                                                        {
                                                            sbCreateScript.AppendFormat("{0}({1})", "nvarchar", col.MaxLength);
                                                        }
                                                    }
                                                    break;
                                                default:
                                                    sbCreateScript.Append(col.DataType.Name.ToLower());
                                                    break;
                                            }

                                            // For MySQL the auto-increment column is declared
                                            // PRIMARY KEY inline. For SQL Server it becomes
                                            // IDENTITY with the column's seed and step, so seed 1
                                            // and step 1 give IDENTITY(1, 1). Setting Identity
                                            // lets UpdateDataSqlServer switch on IDENTITY_INSERT
                                            // when the file's key values are copied.
                                            if (col.AutoIncrement)
                                            {
                                                this.Identity = true;
                                                if (MySql)
                                                {
                                                    sbCreateScript.Append(" PRIMARY KEY AUTO_INCREMENT");
                                                }
                                                else
                                                {
                                                    sbCreateScript.AppendFormat(" IDENTITY({0}, {1})", col.AutoIncrementSeed, col.AutoIncrementStep);
                                                }
                                            }

                                            // NULL is written only for a column that allows nulls
                                            // and is neither part of the primary key nor
                                            // auto-increment. Key columns have to be NOT NULL
                                            // before the primary key statement below can add them.
                                            if (col.AllowDBNull && !IsPrimaryKey(dataTable, col) && !col.AutoIncrement)
                                            {
                                                sbCreateScript.Append(" NULL");
                                            }
                                            else
                                            {
                                                sbCreateScript.Append(" NOT NULL");
                                            }

                                            FirstColumn = true;
                                        }
                                        // Closes the column list and ends the statement with a GO
                                        // line; the primary key statement ends the same way.
                                        sbCreateScript.Append("\n)\n");
                                        sbCreateScript.Append("GO\n\n");
                                        if (dataTable.PrimaryKey.Length > 0)
                                        {
                                            // The MySQL statement is skipped when any column is
                                            // auto-increment, because that column was already
                                            // declared PRIMARY KEY inline and a table can have
                                            // only one primary key. The else-if keeps MySQL out of
                                            // the SQL Server branch.
                                            if (MySql && !HasAutoIncrement(dataTable))
                                            {
                                                sbCreateScript.AppendFormat("ALTER TABLE `{0}` ADD PRIMARY KEY (", EscapeMySqlName(dataTable.TableName));

                                                FirstColumn = false;

                                                foreach (DataColumn col in dataTable.PrimaryKey)
                                                {
                                                    if (FirstColumn)
                                                    {
                                                        sbCreateScript.Append(", ");
                                                    }
                                                    sbCreateScript.AppendFormat("`{0}`", EscapeMySqlName(col.ColumnName));
                                                    FirstColumn = true;
                                                }

                                                sbCreateScript.Append(")\nGO\n");
                                            }
                                            else if (!MySql)
                                            {
                                                // For a table Orders keyed on Id this produces ALTER
                                                // TABLE [Orders] ADD CONSTRAINT [PK_Orders] PRIMARY
                                                // KEY CLUSTERED ([Id]).
                                                sbCreateScript.AppendFormat("ALTER TABLE [{0}] ADD CONSTRAINT [PK_{1}] PRIMARY KEY CLUSTERED (", EscapeMsSqlName(dataTable.TableName), EscapeMsSqlName(dataTable.TableName));

                                                FirstColumn = false;

                                                foreach (DataColumn col in dataTable.PrimaryKey)
                                                {
                                                    if (FirstColumn)
                                                    {
                                                        sbCreateScript.Append(", ");
                                                    }
                                                    sbCreateScript.AppendFormat("[{0}]", EscapeMsSqlName(col.ColumnName));
                                                    FirstColumn = true;
                                                }

                                                sbCreateScript.Append(")\nGO\n");
                                            }
                                        }

                                        // The whole script is sent in one call with no result
                                        // handler; server messages go to SendMessage.
                                        _sqlDatabase.ExecuteSql(Global.ApplicationSettings.QueryTimeout, sbCreateScript.ToString(), null, new SqlDatabase.OnMessageEventHandler(SendMessage));
                                    }
                                    else
                                    {
                                        // The existing table keeps its structure. The Truncate
                                        // option empties it first; Access gets DELETE * FROM
                                        // because it has no TRUNCATE TABLE.
                                        SendMessage("Table Already Exists...Skipping Create Table", 1);
                                        if (frmImportDataset.Truncate)
                                        {
                                            if (MySql)
                                            {
                                                _sqlDatabase.ExecuteSql(Global.ApplicationSettings.QueryTimeout, string.Format("TRUNCATE TABLE `{0}`", EscapeMySqlName(dataTable.TableName)), null, new SqlDatabase.OnMessageEventHandler(SendMessage));
                                            }
                                            else if (Access)
                                            {
                                                _sqlDatabase.ExecuteSql(Global.ApplicationSettings.QueryTimeout, string.Format("DELETE * FROM [{0}]", EscapeMsSqlName(dataTable.TableName)), null, new SqlDatabase.OnMessageEventHandler(SendMessage));
                                            }
                                            else
                                            {
                                                _sqlDatabase.ExecuteSql(Global.ApplicationSettings.QueryTimeout, string.Format("TRUNCATE TABLE [{0}]", EscapeMsSqlName(dataTable.TableName)), null, new SqlDatabase.OnMessageEventHandler(SendMessage));
                                            }
                                        }
                                    }

                                    frmProgress.UpdateProgress(2);

                                    // Must be set before the SELECT runs, because OnData reads it
                                    // to know which rows to insert and into which table.
                                    _currentDataTable = dataTable;

                                    StringBuilder sbSelect = new StringBuilder();

                                    // The SELECT names the file table's columns on the target
                                    // table. OnData takes the column list and the auto-increment
                                    // flags from the result, while the rows it inserts come from
                                    // the file.
                                    sbSelect.Append("SELECT ");

                                    if (MySql)
                                    {
                                        FirstColumn = false;

                                        foreach (DataColumn col in dataTable.Columns)
                                        {
                                            if (FirstColumn)
                                            {
                                                sbSelect.Append(", ");
                                            }
                                            sbSelect.AppendFormat("`{0}`", EscapeMySqlName(col.ColumnName));
                                            FirstColumn = true;
                                        }

                                        sbSelect.AppendFormat(" FROM `{0}`", EscapeMySqlName(dataTable.TableName));

                                        //Load Data
                                        _sqlDatabase.ExecuteSql(Global.ApplicationSettings.QueryTimeout, sbSelect.ToString(), new SqlDatabase.OnDataResultEventHandler(OnData), new SqlDatabase.OnMessageEventHandler(SendMessage));
                                    }
                                    else
                                    {
                                        FirstColumn = false;

                                        foreach (DataColumn col in dataTable.Columns)
                                        {
                                            if (FirstColumn)
                                            {
                                                sbSelect.Append(", ");
                                            }
                                            sbSelect.AppendFormat("[{0}]", EscapeMsSqlName(col.ColumnName));
                                            FirstColumn = true;
                                        }

                                        sbSelect.AppendFormat(" FROM [{0}]", EscapeMsSqlName(dataTable.TableName));

                                        //Load Data
                                        _sqlDatabase.ExecuteSql(Global.ApplicationSettings.QueryTimeout, sbSelect.ToString(), new SqlDatabase.OnDataResultEventHandler(OnData), new SqlDatabase.OnMessageEventHandler(SendMessage));
                                    }

                                    frmProgress.UpdateProgress(3);

                                    if (frmMain != null)
                                    {
                                        // Asks the main window to refresh its schema view once
                                        // this table has been loaded.
                                        frmMain.MenuActionHandler(MenuActionCommand.RefreshSchema);
                                    }

                                    frmProgress.UpdateProgress(4);

                                }
                            }
                        }
                    }

                }

                // Cleared only after every table has been handled normally; an exception leaves
                // both fields set.
                this._sqlDatabase = null;
                this._currentDataTable = null;
            }
            catch
            {
                // The exception is rethrown unchanged; the finally block still resets the cursor.
                throw;
            }
            finally
            {
                if (frmMain != null)
                {
                    frmMain.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Result handler for the SELECT. It builds an INSERT with one positional ? per kept
        /// column, then dispatches by database type. If the database is none of the three checked
        /// types, nothing is inserted. For example, with columns Id (auto-increment), Name and Age
        /// and Append on, the text is INSERT INTO [T] ([Name], [Age]) VALUES( ?, ?).
        /// </summary>
        private void OnData(string name, DataTable t, bool bReadonly)
        {
            bool MySql = (_sqlDatabase is MySqlDatabase);

            // Nothing happens when there is no current file table or the result has no table.
            if (_currentDataTable != null && t != null)
            {
                StringBuilder sbInsertQuery = new StringBuilder();
                
                if (MySql)
                {
                    sbInsertQuery.AppendFormat("INSERT INTO `{0}` (", EscapeMySqlName(_currentDataTable.TableName));
                }
                else
                {
                    sbInsertQuery.AppendFormat("INSERT INTO [{0}] (", EscapeMsSqlName(_currentDataTable.TableName));
                }

                bool notFirt = false;

                foreach (DataColumn col in t.Columns)
                {
                    // This filter must match the one in the VALUES loops and in the parameter
                    // loops; otherwise the count of ? markers and the count of parameters would
                    // differ.
                    if(!Append || !col.AutoIncrement)
                    {
                        if (notFirt)
                        {
                            sbInsertQuery.Append(", ");
                        }

                        if (MySql)
                        {
                            sbInsertQuery.AppendFormat("`{0}`", EscapeMySqlName(col.ColumnName));
                        }
                        else
                        {
                            sbInsertQuery.AppendFormat("[{0}]", EscapeMsSqlName(col.ColumnName));
                        }

                        notFirt = true;
                    }
                }
                
                sbInsertQuery.Append(") VALUES( ");

                // The three branches write the same placeholder text. The format string has no
                // {0}, so only ? is written and i is only counted; the branches differ in which
                // insert method they call.
                if (_sqlDatabase is MsSqlDatabase)
                {
                    notFirt = false;
                    int i = 0;

                    foreach (DataColumn col in t.Columns)
                    {
                        if (!Append || !col.AutoIncrement)
                        {
                            if (notFirt)
                            {
                                sbInsertQuery.Append(", ");
                            }
                            sbInsertQuery.AppendFormat("?", i);
                            notFirt = true;
                        }

                        i++;
                    }

                    sbInsertQuery.Append(")");

                    UpdateDataSqlServer(sbInsertQuery.ToString(), t);
                }
                else if (_sqlDatabase is MsAccessDatabase)
                {
                    notFirt = false;
                    int i = 0;

                    foreach (DataColumn col in t.Columns)
                    {
                        if (!Append || !col.AutoIncrement)
                        {
                            if (notFirt)
                            {
                                sbInsertQuery.Append(", ");
                            }
                            sbInsertQuery.AppendFormat("?", i);
                            notFirt = true;
                        }

                        i++;
                    }

                    sbInsertQuery.Append(")");

                    UpdateDataOleDbServer(sbInsertQuery.ToString(), t);
                }
                else if (_sqlDatabase is MySqlDatabase)
                {
                    notFirt = false;
                    int i = 0;

                    foreach (DataColumn col in t.Columns)
                    {
                        if (!Append || !col.AutoIncrement)
                        {
                            if (notFirt)
                            {
                                sbInsertQuery.Append(", ");
                            }
                            sbInsertQuery.AppendFormat("?", i);
                            notFirt = true;
                        }

                        i++;
                    }

                    sbInsertQuery.Append(")");

                    UpdateDataOdbcServer(sbInsertQuery.ToString(), t);
                }
            }
        }

        /// <summary>
        /// Handle Saving of Sql Data SqlServers
        /// </summary>

        private void UpdateDataSqlServer(string insertCommandText, DataTable t)
        {
            // Inserts every row of _currentDataTable over one OleDb connection, reusing one
            // command. If the table was created with an identity column in this run and Append is
            // off, IDENTITY_INSERT is switched on first so that the file's key values are kept.
            // The finally block switches it off again on the same connection, whether the inserts
            // succeed or fail.
            try
            {
                using (OleDbConnection conn = (OleDbConnection)_sqlDatabase.Connection.GetConnection(_sqlDatabase.Name))
                {
                    if (this.Identity && !Append)
                    {
                        using (OleDbCommand getIndex = new OleDbCommand(string.Format("SET IDENTITY_INSERT [{0}] ON", EscapeMsSqlName(_currentDataTable.TableName)), conn))
                        {
                            getIndex.CommandType = CommandType.Text;
                            getIndex.ExecuteNonQuery();
                        }
                    }

                    try
                    {
                        using (OleDbCommand cmd = new OleDbCommand(insertCommandText, conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            int i;

                            i = 0;
                            foreach (DataColumn col in t.Columns)
                            {
                                if (!this.Append || !col.AutoIncrement)
                                {
                                    // Parameters are added in column order and named @p plus the
                                    // index over all columns, so skipped columns leave gaps (@p1
                                    // and @p2 in the OnData example). OleDb binds ? markers by
                                    // position, so the order of addition is what pairs a value
                                    // with its marker.
                                    cmd.Parameters.AddWithValue(string.Format("@p{0}", i), null);
                                }

                                i++;
                            }

                            // Each file row has its values copied by column name into the
                            // parameters, and one ExecuteNonQuery runs per row. When a row fails
                            // the loop stops, and rows already inserted stay in the table.
                            foreach (DataRow r in _currentDataTable.Rows)
                            {
                                i = 0;
                                foreach (DataColumn col in t.Columns)
                                {
                                    if (!Append || !col.AutoIncrement)
                                    {
                                        cmd.Parameters[string.Format("@p{0}", i)].Value = r[col.ColumnName];
                                    }

                                    i++;
                                }

                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error text goes to the results window before the exception is passed
                        // on.
                        SendMessage(ex.Message, 2);

                        throw;
                    }
                    finally
                    {
                        if (Identity && !Append)
                        {
                            using (OleDbCommand offIndex = new OleDbCommand(string.Format("SET IDENTITY_INSERT [{0}] OFF", EscapeMsSqlName(_currentDataTable.TableName)), conn))
                            {
                                offIndex.CommandType = CommandType.Text;
                                offIndex.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Handle Saving of Sql Data and Microsoft Access Databases
        /// </summary>


        private void UpdateDataOleDbServer(string insertCommandText, DataTable t)
        {
            // Access path: the same parameter scheme and row loop as the SQL Server method,
            // without the IDENTITY_INSERT step.
            try
            {
                using (OleDbConnection conn = (OleDbConnection)_sqlDatabase.Connection.GetConnection(_sqlDatabase.Name))
                {
                    using (OleDbCommand cmd = new OleDbCommand(insertCommandText, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        int i;

                        i = 0;
                        foreach (DataColumn col in t.Columns)
                        {
                            if (!Append || !col.AutoIncrement)
                            {
                                cmd.Parameters.AddWithValue(string.Format("@p{0}", i), null);
                            }

                            i++;
                        }

                        foreach (DataRow r in _currentDataTable.Rows)
                        {
                            i = 0;
                            foreach (DataColumn col in t.Columns)
                            {
                                if (!Append || !col.AutoIncrement)
                                {
                                    // DateTime values are sent as invariant-culture text in the
                                    // form yyyy-MM-dd HH:mm:ss; all other values are passed
                                    // through as they are. The type test reads the row by position
                                    // i, while the value is read by column name.
                                    if (r[i] is DateTime)
                                    {
                                        if (r[i] != System.DBNull.Value)
                                        {
                                            cmd.Parameters[string.Format("@p{0}", i)].Value = ((DateTime)r[col.ColumnName]).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            cmd.Parameters[string.Format("@p{0}", i)].Value = System.DBNull.Value;
                                        }
                                    }

                                    else
                                    {
                                        cmd.Parameters[string.Format("@p{0}", i)].Value = r[col.ColumnName];
                                    }
                                }

                                i++;
                            }

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SendMessage(ex.Message, 2);

                throw;
            }
        }

        /// <summary>
        /// Handle Saving of Odbc Data (i.e. MySql)
        /// </summary>

        private void UpdateDataOdbcServer(string insertCommandText, DataTable t)
        {
            try
            {
                // The MySQL provider's own connection (MySqlConnector) takes the same positional "?"
                // parameters as ODBC, so the command is made through the common interfaces.
                using (IDbConnection conn = (IDbConnection)_sqlDatabase.Connection.GetConnection(_sqlDatabase.Name))
                {
                    // The command and its parameters are created through the common data
                    // interfaces. Parameters are made blank with the same @pN names, and their
                    // values are filled in for each row.
                    using (IDbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = insertCommandText;
                        cmd.CommandType = CommandType.Text;
                        int i;

                        i = 0;
                        foreach (DataColumn col in t.Columns)
                        {
                            if (!Append || !col.AutoIncrement)
                            {

                                IDbDataParameter parameter = cmd.CreateParameter();
                                parameter.ParameterName = string.Format("@p{0}", i);
                                cmd.Parameters.Add(parameter);
                            }

                            i++;
                        }

                        foreach (DataRow r in _currentDataTable.Rows)
                        {
                            i = 0;
                            foreach (DataColumn col in t.Columns)
                            {
                                if (!Append || !col.AutoIncrement)
                                {
                                    // Guid values are written as text in the braced "B" form.
                                    // Every other value goes through GetColumnValue, which turns
                                    // decimals into doubles.
                                    if (r[i] is Guid)
                                    {
                                        if (r[i] != System.DBNull.Value)
                                        {
                                            ((IDbDataParameter)cmd.Parameters[string.Format("@p{0}", i)]).Value = ((Guid)r[col.ColumnName]).ToString("B");
                                        }
                                        else
                                        {
                                            ((IDbDataParameter)cmd.Parameters[string.Format("@p{0}", i)]).Value = System.DBNull.Value;
                                        }
                                    }
                                    else
                                        ((IDbDataParameter)cmd.Parameters[string.Format("@p{0}", i)]).Value = GetColumnValue(r[col.ColumnName]);
                                }

                                i++;
                            }

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SendMessage(ex.Message, 2);

                throw;
            }
        }

        /// <summary>
        /// Return provider specific value type for data types that the provider doesn't support
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected object GetColumnValue(object value)
        {
            // Only decimals are converted, to double: 12.5m becomes 12.5, and digits beyond double
            // precision are rounded. Every other value, DBNull included, is returned unchanged.
            if (value.GetType() == typeof(decimal))
            {
                return Convert.ToDouble(value);
            }

            return value;
        }

        private void SendMessage(string message, int severity)
        {
            // With ShowResults off, every message is dropped.
            if (ShowResults)
            {
                // The window is created on the first message and cleared once at creation; later
                // messages are appended. If no main window or no results window is available, the
                // message is dropped and creation is tried again on the next one.
                if (_resultsWindow == null)
                {
                    FMain frmMain = Global.MainForm as FMain;
                    if (frmMain != null)
                    {
                        _resultsWindow = frmMain.AppAction.WindowManager.GetNewResultsWindow(new UIState(frmMain), "Import Results");
                        if (_resultsWindow != null)
                        {
                            _resultsWindow.ClearMessages();
                        }
                    }

                }

                if (_resultsWindow != null)
                {
                    _resultsWindow.AppendToMessages(message, severity);
                }
            }
        }

        private bool HasAutoIncrement(DataTable dt)
        {
            // Returns true as soon as any column is auto-increment; this decides whether MySQL
            // gets a separate primary key statement.
            foreach (DataColumn dc in dt.Columns)
            {
                if (dc.AutoIncrement)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Iterate over Table Primary Key
        /// And Determine if its a Primary Key
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        private bool IsPrimaryKey(DataTable dt, DataColumn c)
        {
            // Compares the column against the table's PrimaryKey array by reference; a table
            // without a key always gives false.
            foreach (DataColumn col in dt.PrimaryKey)
            {
                if (col == c)
                {
                    return true;
                }
            }

            return false;
        }

        private static string EscapeMsSqlName(string name)
        {
            // Doubles each closing bracket so the name stays inside [ ]; "a]b" becomes "a]]b".
            // Null is returned as it is.
            return name == null ? name : name.Replace("]", "]]");
        }

        private static string EscapeMySqlName(string name)
        {
            // Doubles each backtick so the name stays inside backtick quotes; "a`b" becomes
            // "a``b". Null is returned as it is.
            return name == null ? name : name.Replace("`", "``");
        }
    }
}
