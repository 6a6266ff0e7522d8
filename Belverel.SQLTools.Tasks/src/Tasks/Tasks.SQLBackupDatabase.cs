using System;
using System.Data;
using NAnt.Core;
using NAnt.Core.Attributes;

using System.Data.OleDb;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Tasks
{
    /// <summary>
    /// Backup a SQL Server Database
    /// </summary> 
    [TaskName("sqlbackupdatabase")]
    public class SqlBackupDatabaseTask : Task
    {

        #region Private Variables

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
        private string _srcServerUsername = default(string);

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
        /// Private Variable to store the value of SrcBackupOption parameter
        /// </summary>
        private BackupOption _srcBackupOption = BackupOption.FULL_BACKUP;

        /// <summary>
        /// Private Variable to store the value of SrcBackupSetOption parameter
        /// </summary>
        private BackupSetOption _srcBackupSetOption = BackupSetOption.APPEND;

        /// <summary>
        /// Private Variable to store the value of FileName parameter
        /// </summary>
        private string _fileName = default(string);

        /// <summary>
        /// Private Variable to store the value of BackupName parameter
        /// </summary>
        private string _backupName = String.Empty;

        /// <summary>
        /// Private Variable to store the value of BackupDescription parameter
        /// </summary>
        private string _backupDescription = String.Empty;

        #endregion

        #endregion

        #region Public Task Attributes

        /// <summary>
        /// Backup Description
        /// </summary>
        /// <value>A description for the backup</value>
        /// <remarks>
        /// <para>A description for the backup.</para>
        /// </remarks>
        [TaskAttribute("backupDescription", Required = false)]
        public string BackupDescription
        {
            get { return _backupDescription; }
            set { _backupDescription = value; }
        }

        /// <summary>
        /// Backup Name
        /// </summary>
        /// <value>The Name of the backup</value>
        /// <remarks>
        /// <para>The Name of the backup.</para>
        /// </remarks>
        [TaskAttribute("backupName", Required = true)]
        public string BackupName
        {
            get { return _backupName; }
            set { _backupName = value; }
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
        /// <value>Logical file name of the file to backup to</value>
        /// <remarks>
        /// <para>Logical file name of the file to backup to.</para>
        /// </remarks>
        /// <example>
        /// <para>Logical file name of the file to backup to.</para>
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
        /// Source Backup Set Option
        /// </summary>
        /// <value>Source Backup Set Option</value>
        /// <remarks>
        /// <para>Source Backup Set Option</para>
        /// </remarks>
        /// <example>
        /// <para>Source Backup Set Option</para>
        /// <code>backupSetOption="OVERWRITE"</code>
        /// </example>
        [TaskAttribute("backupSetOption", Required = false)]
        public BackupSetOption SrcBackupSetOption
        {
            get { return _srcBackupSetOption; }
            set { _srcBackupSetOption = value; }
        }


        /// <summary>
        /// Source Backup Option
        /// </summary>
        /// <value>Source Backup Option</value>
        /// <remarks>
        /// <para>Source Backup Option</para>
        /// </remarks>
        /// <example>
        /// <para>Source Backup Option</para>
        /// <code>backupOption="FULL_BACKUP"</code>
        /// </example>
        [TaskAttribute("backupOption", Required = false)]
        public BackupOption SrcBackupOption
        {
            get { return _srcBackupOption; }
            set { _srcBackupOption = value; }
        }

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
        [TaskAttribute("srcServerNetworkLibrary", Required = false)]
        public string SrcServerNetworkLibrary
        {
            get { return _srcServerNetworkLibrary; }
            set { _srcServerNetworkLibrary = value; }
        }

        /// <summary>
        /// Source Database Name
        /// </summary>
        /// <value>Name of SQL Server Database to Backup</value>
        /// <remarks>
        /// <para>Name of SQL Server Database to Backup</para>
        /// </remarks>
        /// <example>
        /// <para>Name of SQL Server Database to Backup</para>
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
        /// <value>Name Of SQL Server to Backup From</value>
        /// <remarks>
        /// <para>Name Of SQL Server to Backup From</para>
        /// </remarks>
        /// <example>
        /// <para>Name Of SQL Server to Backup From</para>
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

                try
                {
                    SqlServerConnection srcConn = GetSrcConnection();
                    using (OleDbConnection cn = (OleDbConnection)srcConn.GetConnection())
                    {
                        const string dumpDevicePrefix = "D";
                        // The device name is "D", eight hex digits of a fresh GUID's hash code,
                        // then "_1". A hash of 0x1A2B3C4D gives "D1A2B3C4D_1", so each run gets
                        // its own device name.
                        string dumpDevice = dumpDevicePrefix + Guid.NewGuid().GetHashCode().ToString("X8") + "_" + "1";
                        // True means this task creates the dump device and must drop it in the
                        // finally block. It becomes false when a device already points at the
                        // file, so a device that already existed is never dropped.
                        bool bRemoveDumpDevice = true;
                        try
                        {
                            // A failed lookup is swallowed, and the task then goes on to add its
                            // own device for the file.
                            try
                            {
                                // find existing dump device
                                using (OleDbCommand findDeviceCommand = new System.Data.OleDb.OleDbCommand(String.Format("SELECT name FROM sysdevices WHERE phyname = N'{0}'", EscapeString(FileName)), cn))
                                {
                                    findDeviceCommand.CommandType = CommandType.Text;
                                    // ExecuteScalar returns null when no device has this physical
                                    // name, and the generated name is kept.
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
                            // A failure to add the device is ignored here; if no device exists,
                            // the BACKUP statement below fails and reports the error.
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
                            // backup command
                            string bckupSql = String.Format("BACKUP DATABASE [{0}] TO [{1}]", EscapeIdentifier(SrcDatabaseName), EscapeIdentifier(dumpDevice));
                            // Backup Option - DIFFERENTIAL
                            bool bWritten = false; bool bFirst = true;
                            // bFirst emits " WITH " once, before the first option, and bWritten
                            // puts a comma before every later one. DIFFERENTIAL with the name
                            // Nightly gives "... WITH DIFFERENTIAL , Name = N'Nightly' ".
                            if (SrcBackupOption == BackupOption.DIFFERENTIAL)
                            {
                                if (bFirst) { bckupSql += " WITH "; bFirst = false; }
                                if (bWritten) bckupSql += ", ";
                                bckupSql += "DIFFERENTIAL ";
                                bWritten = true;
                            }
                            // Backup Name
                            if (BackupName != null && BackupName.Length > 0)
                            {
                                // A null or empty backup name adds no NAME option.
                                if (bFirst) { bckupSql += " WITH "; bFirst = false; }
                                if (bWritten) bckupSql += ", ";
                                bckupSql += String.Format("Name = N'{0}' ", EscapeString(BackupName));
                                bWritten = true;
                            }
                            // Backup Description
                            if (BackupDescription != null && BackupDescription.Length > 0)
                            {
                                // A null or empty description adds no DESCRIPTION option.
                                if (bFirst) { bckupSql += " WITH "; bFirst = false; }
                                if (bWritten) bckupSql += ", ";
                                bckupSql += String.Format("DESCRIPTION = N'{0}' ", EscapeString(BackupDescription));
                                bWritten = true;
                            }

                            // Backup Media Option
                            if (SrcBackupSetOption == BackupSetOption.OVERWRITE)
                            {
                                // FORMAT writes a new media header, so the backup sets already in
                                // the file are overwritten. APPEND adds no option, which leaves
                                // SQL Server appending to the file.
                                if (bFirst) { bckupSql += " WITH "; bFirst = false; }
                                if (bWritten) bckupSql += ", ";
                                bckupSql += "FORMAT ";
                                bWritten = true;
                            }
                            // backup database
                            using (OleDbCommand cmdBckup = new System.Data.OleDb.OleDbCommand(bckupSql, cn))
                            {
                                // A timeout of 0, the default, lets the backup run with no time
                                // limit.
                                cmdBckup.CommandTimeout = CommandTimeout;
                                cmdBckup.CommandType = CommandType.Text;
                                cmdBckup.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            // This runs after a failed backup too, but only removes a device this
                            // task added.
                            if (bRemoveDumpDevice == true)
                            {
                                // remove dump device
                                try
                                {
                                    // A NULL second argument drops only the device definition and
                                    // leaves the backup file on disk.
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
                        // The connection is closed here before the using block disposes it.
                        cn.Close();
                    }
                }
                catch (Exception aex)
                {
                    throw aex;
                }
                
                // This is reached only when the backup raised no exception.
                this.Log(Level.Info, "Backup of Server={0}, Database={1} completed successfully.",
                    SrcServer, SrcDatabaseName);
            }
            catch (Exception ex)
            {
                // Every failure, including a license failure, becomes a BuildException at the
                // task's location that carries only the original message.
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
            // With pooling on, a closed connection goes back to the pool instead of ending.
            srcConn.ConnectionPooling = true;
            srcConn.ConnectionType = SqlServerConnection.SqlServerConnectionType.Standard;
            srcConn.ServerName = this.SrcServer;
            srcConn.NetworkLibrary = SrcServerNetworkLibrary;

            // A non-empty username switches to SQL login with the given password. Otherwise the
            // Standard type is kept and the password is not used.
            if (!String.IsNullOrEmpty(this.SrcServerUsername))
            {
                srcConn.ConnectionType = SqlServerConnection.SqlServerConnectionType.DatabaseServer;
                srcConn.UserName = this.SrcServerUsername;
                srcConn.Password = this.SrcServerPassword;
            }

            return (SqlServerConnection)srcConn;
        }

        /// <summary>
        /// Escape a value for use inside a quoted SQL string literal
        /// </summary>
        private static string EscapeString(string value)
        {
            // Single quotes are doubled so the value stays inside an N'...' literal; O'Brien
            // becomes O''Brien. Null passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Escape a value for use inside a bracketed SQL identifier
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            // Closing brackets are doubled so the value stays inside [...]; a]b becomes a]]b. Null
            // passes through as null.
            return value == null ? null : value.Replace("]", "]]");
        }

        #endregion

        #region Public Enum Types

        /// <summary>
        /// SqlBackupDatabaseTask BackupOption Values
        /// </summary>
        public enum BackupOption
        {
            /// <summary>
            /// FULL BACKUP
            /// </summary>
            FULL_BACKUP = 0,
            /// <summary>
            /// DIFFERENTIAL
            /// </summary>
            DIFFERENTIAL = 1
        }

        /// <summary>
        /// SqlBackupDatabaseTask BackupSetOption Values
        /// </summary>
        public enum BackupSetOption
        {
            /// <summary>
            /// APPEND
            /// </summary>
            APPEND = 0,
            /// <summary>
            /// OVERWRITE
            /// </summary>
            OVERWRITE = 1
        }
        #endregion
    }
}
