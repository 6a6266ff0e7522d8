using System;
using System.Data;
using System.Text;
using NAnt.Core;
using NAnt.Core.Attributes;

using System.Data.OleDb;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;
using System.IO;

namespace Belverel.SQLTools.Tasks
{
    /// <summary>
    /// Restore a SQL Server Database
    /// </summary> 
    [TaskName("sqlrestoredatabase")]
    public class SqlRestoreDatabaseTask : Task
    {

        #region Private Variables

        /// <summary>
        /// Private Variable to store the value of ReplaceExisting parameter
        /// </summary>
        private bool _replaceExisting = true;

        /// <summary>
        /// Private Variable to store the value of CommandTimeOut parameter
        /// </summary>
        private int _commandTimeout = default(int);

        #region Private Variables -> Source

        /// <summary>
        /// Private Variable to store the value of SrcServer parameter
        /// </summary>
        private string _srcServer = default(string);

        /// <summary>
        /// Private Variable to store the value of SrcServerUsername parameter
        /// </summary>
        private string _srcServerUsername =  default(string);

        /// <summary>
        /// Private Variable to store the value of SrcServerPassword parameter
        /// </summary>
        private string _srcServerPassword = default(string);

        /// <summary>
        /// Private Variable to store the value of SrcServerNetworkLibrary parameter
        /// </summary>
        private string _srcServerNetworkLibrary = "DBNMPNTW";

        /// <summary>
        /// Private Variable to store the value of SrcDatabaseName parameter
        /// </summary>
        private string _srcDatabaseName = default(string);

        /// <summary>
        /// Private Variable to store the value of FileName parameter
        /// </summary>
        private string _fileName = default(string);

        #endregion

        #endregion

        #region Public Task Attributes

        /// <summary>
        /// Whether to overwrite any exisiting objects
        /// </summary>
        /// <value>Whether to overwrite any exisiting objects</value>
        /// <remarks>
        /// <para>Whether to overwrite any exisiting objects.</para>
        /// <para>Default is <c>true</c>.</para>
        /// </remarks>
        /// <example>
        ///   <para>Do not overwrite any exisiting objects.</para>
        ///   <code><![CDATA[
        /// <sqlrestoredatabase replaceExisting="false" />]]>
        /// </code>
        /// </example>
        [TaskAttribute("replaceExisting", Required = false)]
        public bool ReplaceExisting
        {
            get { return _replaceExisting; }
            set { _replaceExisting = value; }
        }

        /// <summary>
        /// CommandTimeOut
        /// </summary>
        /// <value>Indicates the CommandTimeOut value</value>
        /// <remarks>
        /// <para>Indicates the CommandTimeOut value</para>
        /// </remarks>
        /// <example>
        /// <para>Indicates the CommandTimeOut value</para>
        /// <code>commandTimeout=0</code>
        /// </example>
        [TaskAttribute("commandTimeout", Required = false)]
        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set { _commandTimeout = value; }
        }

        /// <summary>
        /// Device File Name
        /// </summary>
        /// <value>File name of the backup file to restore from</value>
        /// <remarks>
        /// <para>File name of the backup file to restore from.</para>
        /// </remarks>
        /// <example>
        /// <para>File name of the backup file to restore from.</para>
        /// <code>fileName="DNASampleUpdate"</code>
        /// </example>
        [TaskAttribute("fileName", Required = true)]
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        #endregion

        #region Public Task Attributes Source

        /// <summary>
        /// SrcServerNetworkLibrary
        /// </summary>
        /// <value>Source Server Network Library</value>
        /// <remarks>
        /// <para>Source Server Network Library</para>
        /// </remarks>
        /// <example>
        /// <para>Source Server Network Library</para>
        /// <code>srcServerNetworkLibrary="DBNMPNTW"</code>
        /// </example>
        [TaskAttribute("srcServerNetworkLibrary", Required=false)]
        public string SrcServerNetworkLibrary
        {
            get { return _srcServerNetworkLibrary; }
            set { _srcServerNetworkLibrary = value; }
        }

        /// <summary>
        /// Source Database Name
        /// </summary>
        /// <value>Name of SQL Server Database to Restore</value>
        /// <remarks>
        /// <para>Name of SQL Server Database to Restore</para>
        /// </remarks>
        /// <example>
        /// <para>Name of SQL Server Database to Restore</para>
        /// <code>srcDatabaseName="DNASample"</code>
        /// </example>
        [TaskAttribute("srcDatabaseName", Required = true)]
        public string SrcDatabaseName
        {
            get { return _srcDatabaseName; }
            set { _srcDatabaseName = value; }
        }

        /// <summary>
        /// SrcServerPassword
        /// </summary>
        /// <value>Source Server's SQL Server Login Password</value>
        /// <remarks>
        /// <para>Source Server's SQL Server Login Password, if logging into the server with Username and Password</para>
        /// </remarks>
        /// <example>
        /// <para>Source Server's SQL Server Login Password</para>
        /// <code>srcServerPassword="#(srcServerPasswordValue)"</code>
        /// </example>
        [TaskAttribute("srcServerPassword", Required = false)]
        public string SrcServerPassword
        {
            get { return _srcServerPassword; }
            set { _srcServerPassword = value; }
        }

        /// <summary>
        /// SrcServerUsername
        /// </summary>
        /// <value>Source Server SQL Server Login Username</value>
        /// <remarks>
        /// <para>Source Server SQL Server Login Username, if logging into the server with Username and Password</para>
        /// </remarks>
        /// <example>
        /// <para>Source Server SQL Server Login Username</para>
        /// <code>srcServerUsername="#(srcServerUsernameValue)"</code>
        /// </example>
        [TaskAttribute("srcServerUsername", Required = false)]
        public string SrcServerUsername
        {
            get { return _srcServerUsername; }
            set { _srcServerUsername = value; }
        }

        /// <summary>
        /// SrcServer
        /// </summary>
        /// <value>Name Of SQL Server to Restore From</value>
        /// <remarks>
        /// <para>Name Of SQL Server to Restore From</para>
        /// </remarks>
        /// <example>
        /// <para>Name Of SQL Server to Restore From</para>
        /// <code>srcServer="MyServer"</code>
        /// </example>
        [TaskAttribute("srcServer", Required = true)]
        public string SrcServer
        {
            get { return _srcServer; }
            set { _srcServer = value; }
        }

        #endregion

        /// <summary>
        /// Main entry point for the task
        /// </summary>
        protected override void ExecuteTask()
        {
            /* Main */
            try
            {
                /* Check Licence */
                Global.Instance.ValidateLicense();

                /* Release connections to db files and dispose of them properly */
                OleDbConnection.ReleaseObjectPool();
                // Pooled connections are released and collected, twice around a half-second pause,
                // so that connections left open from earlier work are let go before the restore
                // runs.
                GC.Collect();
                System.Threading.Thread.Sleep(500);
                GC.Collect();

                try
                {
                    SqlServerConnection srcConn = GetSrcConnection();
                    using (OleDbConnection cn = (OleDbConnection)srcConn.GetConnection())
                    {
                        const string dumpDevicePrefix = "D";
                        // The device is named the same way as in the backup task: "D", eight hex
                        // digits, then "_1".
                        string dumpDevice = dumpDevicePrefix + Guid.NewGuid().GetHashCode().ToString("X8") + "_" + "1";
                        // True means this task added the device and must drop it in finally. An
                        // existing device for the file is reused and left in place.
                        bool bRemoveDumpDevice = true;
                        try
                        {
                            try
                            {
                                // find existing dump device
                                using (OleDbCommand findDeviceCommand = new System.Data.OleDb.OleDbCommand(String.Format("SELECT name FROM sysdevices WHERE phyname = N'{0}'", EscapeString(FileName)), cn))
                                {
                                    findDeviceCommand.CommandType = CommandType.Text;
                                    string strDumpDevice = (string)findDeviceCommand.ExecuteScalar();
                                    if (strDumpDevice != null)
                                    {
                                        dumpDevice = strDumpDevice;
                                        bRemoveDumpDevice = false;
                                    }
                                }

                            }
                            catch
                            {
                            }
                            // A failure to add the device is ignored; the later RESTORE commands
                            // then fail against the missing device.
                            if (bRemoveDumpDevice == true)
                            {
                                try
                                {
                                    using (OleDbCommand addDeviceCommand = new System.Data.OleDb.OleDbCommand(String.Format("sp_addumpdevice 'disk', N'{0}', N'{1}'", EscapeString(dumpDevice), EscapeString(FileName)), cn))
                                    {
                                        addDeviceCommand.CommandType = CommandType.Text;
                                        addDeviceCommand.ExecuteNonQuery();
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // restore last backup set
                            int lastBackupSetNo = GetLastBackupSetNo(cn, dumpDevice);
                            // This is the database name recorded in the last backup set, used
                            // below to rename the physical files.
                            string databaseName = GetDatabaseName(cn, dumpDevice, lastBackupSetNo);
                            // The statement starts with "WITH  ". Each MOVE clause ends in ", ",
                            // REPLACE adds a trailing comma, and FILE=n is always last, so the
                            // option list never ends in a comma.
                            string strRestore = String.Format("RESTORE DATABASE [{0}] FROM {1} WITH  ", EscapeIdentifier(this.SrcDatabaseName), dumpDevice);

                            // Only the files of the last backup set are listed, the same set that
                            // is restored.
                            using (OleDbCommand fileListCommand = new System.Data.OleDb.OleDbCommand(String.Format("RESTORE FILELISTONLY FROM {0} WITH FILE= {1}", dumpDevice, lastBackupSetNo), cn))
                            {
                                fileListCommand.CommandType = CommandType.Text;
                                using (OleDbDataReader fileList = fileListCommand.ExecuteReader())
                                {
                                    if (fileList.HasRows == true)
                                    {
                                        while (fileList.Read() == true)
                                        {
                                            // Column 0 is the logical name and column 1 the
                                            // physical path. The new name swaps the source
                                            // database name for the target name, case-sensitively
                                            // and at every occurrence: Sales_Data.mdf from Sales
                                            // restored as Test becomes Test_Data.mdf.
                                            strRestore += System.String.Format(" MOVE N'{0}' TO N'{1}', ", EscapeString(fileList.GetString(0)), EscapeString(Path.Combine(GetDatabaseDataPath(cn, this.SrcDatabaseName, fileList.GetString(1)), Path.GetFileName(fileList.GetString(1)).Replace(databaseName, SrcDatabaseName))));
                                        }
                                    }
                                    fileList.Close();
                                }
                            }

                            // REPLACE lets the restore overwrite an existing database of the same
                            // name.
                            if (this.ReplaceExisting == true)
                            {
                                strRestore += " REPLACE,";
                            }

                            // The restore always uses the highest backup set position in the file.
                            strRestore += String.Format(" FILE={0}", lastBackupSetNo);

                            // restore database
                            using (OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(strRestore, cn))
                            {
                                // A timeout of 0, the default, lets the restore run with no time
                                // limit.
                                cmd.CommandTimeout = this.CommandTimeout;
                                cmd.CommandType = CommandType.Text;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            // The device is dropped only when this task added it, and a failed
                            // drop is ignored.
                            if (bRemoveDumpDevice == true)
                            {
                                // remove dump device
                                try
                                {
                                    // A NULL second argument keeps the backup file and drops only
                                    // the device definition.
                                    using (OleDbCommand cmdRemoveDumpDevice = new System.Data.OleDb.OleDbCommand(String.Format("sp_dropdevice N'{0}', NULL", EscapeString(dumpDevice)), cn))
                                    {
                                        cmdRemoveDumpDevice.CommandType = CommandType.Text;
                                        cmdRemoveDumpDevice.ExecuteNonQuery();
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        cn.Close();
                    }
                }
                catch (Exception aex)
                {
                    throw aex;
                }
                this.Log(Level.Info, "Restore of Server={0}, Database={1} completed successfully.", SrcServer, SrcDatabaseName);
            }
            catch (Exception ex)
            {
                // Any failure becomes a BuildException at the task's location that carries only
                // the message.
                throw new BuildException(ex.Message, Location);
            }
		}

        #region Private Methods

        /// <summary>
        /// Src SQL Server Connection
        /// </summary>
        private SqlServerConnection GetSrcConnection()
        {

            MsSqlServerConnection srcConn = new MsSqlServerConnection();
            srcConn.ConnectionPooling = true;
            srcConn.ConnectionType = SqlServerConnection.SqlServerConnectionType.Standard;
            srcConn.ServerName = this.SrcServer;
            srcConn.NetworkLibrary = SrcServerNetworkLibrary;

            if (!String.IsNullOrEmpty(this.SrcServerUsername))
            {
                srcConn.ConnectionType = SqlServerConnection.SqlServerConnectionType.DatabaseServer;
                srcConn.UserName = this.SrcServerUsername;
                srcConn.Password = this.SrcServerPassword;
            }

            return (SqlServerConnection)srcConn;
        }

        /// <summary>
        /// This looks in the current connection's sysfiles for a file with the same name and uses
        /// that file's directory. A miss or any error falls back to the sysdatabases lookup.
        /// </summary>
        private string GetDatabaseDataPath(OleDbConnection theDatabase, string databaseName, string fileName)
        {
            string datapath = String.Empty;

            try
            {
                using (OleDbCommand c = new OleDbCommand("SELECT [filename] FROM [sysfiles]", theDatabase))
                {
                    c.CommandType = CommandType.Text;

                    using (OleDbDataReader r = c.ExecuteReader())
                    {
                        if (r.HasRows == true)
                        {
                            while (r.Read() == true)
                            {
                                string databasefile = r.GetString(0).Trim();
                                // Only the file name part is compared, case-insensitively; the
                                // directories may differ.
                                if (String.Compare(Path.GetFileName(databasefile), Path.GetFileName(fileName), true) == 0)
                                {
                                    datapath = Path.GetDirectoryName(databasefile);
                                    break;
                                }
                            }
                        }

                        r.Close();
                    }
                }

                // An empty result means no file matched, so the fallback is used.
                if (datapath != null && datapath.Length > 0)
                {
                    return datapath;
                }
                
            }
            catch
            {

            }

            return GetDatabaseDataPath(theDatabase, databaseName);
        }

        /// <summary>
        /// Get Database Data Path
        /// </summary>
        /// <param name="theDatabase">theDatabase</param>
        /// <param name="databaseName">databaseName</param>
        /// <returns>Database Data Path</returns>
        private string GetDatabaseDataPath(OleDbConnection theDatabase, string databaseName)
        {
            string datapath = string.Empty;
            // A separate connection to master is opened, because sysdatabases is read there.
            SqlServerConnection srcConn = GetSrcConnection();
            using (OleDbConnection cn = (OleDbConnection)srcConn.GetConnection("master"))
            {
                if (cn.State != ConnectionState.Open) cn.Open();
                // Rows come in dbid order and the last row wins. The target database's directory
                // is used when that database exists, and otherwise master's.
                using (OleDbCommand cmd = new OleDbCommand(String.Format("SELECT [filename] FROM [sysdatabases] WHERE [name] IN ('{0}', 'master') ORDER BY [dbid]", EscapeString(databaseName)), cn))
                {
                    cmd.CommandType = CommandType.Text;

                    using (OleDbDataReader r = cmd.ExecuteReader())
                    {
                        if (r.HasRows == true)
                        {
                            while (r.Read() == true)
                            {
                                datapath = Path.GetDirectoryName(r.GetString(0));
                            }
                        }
                        r.Close();
                    }
                }
            }

            // The result is empty when neither database is found.
            return datapath;
        }

        /// <summary>
        /// Get Last Backup Set No
        /// </summary>
        private int GetLastBackupSetNo(OleDbConnection theDatabase, string dumpDevice)
        {
            int lastBackupSetNo = 0;
            using (OleDbCommand cmd = new OleDbCommand(String.Format("RESTORE HEADERONLY FROM {0}", dumpDevice), theDatabase))
            {
                cmd.CommandType = CommandType.Text;
                using (OleDbDataReader r = cmd.ExecuteReader())
                {
                    if (r.HasRows == true)
                    {
                        while (r.Read() == true)
                        {
                            // Column 5 of RESTORE HEADERONLY is the set's position in the file,
                            // and the last row holds the highest one. An empty file leaves 0.
                            lastBackupSetNo = Convert.ToInt32(r.GetValue(5));
                        }
                    }
                    r.Close();
                }
            }

            return lastBackupSetNo;
        }

        /// <summary>
        /// Get Database Name From Restore File
        /// </summary>
        /// <param name="theDatabase">theDatabase</param>
        /// <param name="fileName">fileName</param>
        /// <returns>Database Name</returns>
        public string GetDatabaseName(OleDbConnection theDatabase, string fileName)
        {
            // A temporary device is set up the same way as in ExecuteTask, and it is dropped in
            // finally only when it was created here.
            string dumpDevice = "D" + Guid.NewGuid().GetHashCode().ToString("X8") + "_" + "1";
            bool bRemoveDumpDevice = true;
            try
            {
                try
                {
                    // find existing dump device
                    using (OleDbCommand findDeviceCommand = new System.Data.OleDb.OleDbCommand(String.Format("SELECT name FROM sysdevices WHERE phyname = N'{0}'", EscapeString(fileName)), theDatabase))
                    {
                        findDeviceCommand.CommandType = CommandType.Text;
                        string strDumpDevice = (string)findDeviceCommand.ExecuteScalar();
                        if (strDumpDevice != null)
                        {
                            dumpDevice = strDumpDevice;
                            bRemoveDumpDevice = false;
                        }
                    }
                }
                catch
                {
                }
                if (bRemoveDumpDevice == true)
                {
                    try
                    {
                        using (OleDbCommand addDeviceCommand = new System.Data.OleDb.OleDbCommand(String.Format("sp_addumpdevice 'disk', N'{0}', N'{1}'", EscapeString(dumpDevice), EscapeString(fileName)), theDatabase))
                        {
                            addDeviceCommand.CommandType = CommandType.Text;
                            addDeviceCommand.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                    }
                }

                // read last backup set
                int lastBackupSetNo = GetLastBackupSetNo(theDatabase, dumpDevice);
                // This reads the name recorded in the newest backup set on the device.
                string srcDatabaseName = GetDatabaseName(theDatabase, dumpDevice, lastBackupSetNo);

                return srcDatabaseName;
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The device is dropped only when this method added it, and a failed drop is
                // ignored.
                if (bRemoveDumpDevice == true)
                {
                    // remove dump device
                    try
                    {
                        using (OleDbCommand cmdRemoveDumpDevice = new System.Data.OleDb.OleDbCommand(String.Format("sp_dropdevice N'{0}', NULL", EscapeString(dumpDevice)), theDatabase))
                        {
                            cmdRemoveDumpDevice.CommandType = CommandType.Text;
                            cmdRemoveDumpDevice.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Get Database Name From Restore File with FileNo
        /// </summary>
        /// <param name="theDatabase">theDatabase</param>
        /// <param name="dumpDevice">dumpDevice</param>
        /// <param name="fileNo">fileNo</param>
        /// <returns>Database Name</returns>
        private string GetDatabaseName(OleDbConnection theDatabase, string dumpDevice, int fileNo)
        {
            string srcDatabaseName = String.Empty;
            using (OleDbCommand cmd = new OleDbCommand(String.Format("RESTORE HEADERONLY FROM {0} WITH FILE={1}", dumpDevice, fileNo), theDatabase))
            {
                cmd.CommandType = CommandType.Text;
                using (OleDbDataReader r = cmd.ExecuteReader())
                {
                    if (r.HasRows == true)
                    {
                        while (r.Read() == true)
                        {
                            if (r["DatabaseName"] != DBNull.Value)
                            {
                                // The last non-null DatabaseName wins. With no rows or only nulls
                                // the result is an empty string.
                                srcDatabaseName = (string)r["DatabaseName"];
                            }
                        }
                    }
                    r.Close();
                }
            }
            return srcDatabaseName;
        }

        /// <summary>
        /// Escape a value for use inside a quoted SQL string literal
        /// </summary>
        private static string EscapeString(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Escape a value for use inside a bracketed SQL identifier
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }

        #endregion

    }
}
