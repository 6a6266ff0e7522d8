/*
 * Runs a SQL script file against one database through NAnt. ExecuteTask checks the licence, looks
 * up the database, reads the whole file into one string and hands it to the database's ExecuteSql
 * with OnMessage as the callback. OnMessage counts severity-2 messages in errorCount. ExecuteTask
 * resets that count before the run and checks it afterwards, failing the build if any errors were
 * seen. Every failure becomes a BuildException.
 */
using System;
using System.IO;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;
using NAnt.Core;
using NAnt.Core.Attributes;

namespace Belverel.SQLTools.Tasks
{
    /// <summary>
    /// Execute an SQL Script on a Database Server.
    /// </summary>
    /// <example>
    ///   <para>Execute an SQL Script on a Database Server.</para>
    ///   <code>
    ///     <![CDATA[
    /// <sqlexecute 
    ///   srcServer="SQLBox1\SQLEXPRESS"
    ///   srcDatabaseName="AdventureWorks"
    ///   fileName="Script1.sql"
    /// />
    /// ]]>
    ///   </code>
    /// </example>
    [TaskName("sqlexecute")]
    public class SqlExecuteTask : Task {

        /// <summary>
        /// Passed straight to ExecuteSql; stays 0 when the attribute is omitted.
        /// </summary>
        private int _commandTimeout;
        private string _srcServer;
        private string _srcServerUsername;
        private string _srcServerPassword;
        private string _srcServerNetworkLibrary = "DBNMPNTW";
        private string _srcDatabaseName;
        private string _srcSelectQuery;     
        private string _fileName;

        /// <summary>
        /// Shared between ExecuteTask and the OnMessage callback.
        /// </summary>
        private int errorCount;

        /// <summary>
        /// Execute Time Out
        /// </summary>
        [TaskAttribute("commandTimeout", Required = false)]
        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set { _commandTimeout = value; }
        }

        /// <summary>
        /// SQL File Name
        /// </summary>
        [TaskAttribute("fileName", Required = true)]
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// Source Server Network Library - Defaults to Named Pipes.
        /// </summary>
        [TaskAttribute("srcServerNetworkLibrary", Required = false)]
        public string SrcServerNetworkLibrary
        {
            get { return _srcServerNetworkLibrary; }
            set { _srcServerNetworkLibrary = value; }
        }

        /// <summary>
        /// SQL Query to select data from the data source.
        /// </summary>
        [TaskAttribute("srcSelectQuery", Required = false)]
        public string SrcSelectQuery
        {
            get { return _srcSelectQuery; }
            set { _srcSelectQuery = value; }
        }

        /// <summary>
        /// Source Database Name
        /// </summary>
        [TaskAttribute("srcDatabaseName", Required = true)]
        public string SrcDatabaseName
        {
            get { return _srcDatabaseName; }
            set { _srcDatabaseName = value; }
        }

        /// <summary>
        /// Source Server Password
        /// </summary>
        [TaskAttribute("srcServerPassword", Required = false)]
        public string SrcServerPassword
        {
            get { return _srcServerPassword; }
            set { _srcServerPassword = value; }
        }

        /// <summary>
        /// Source Server Username
        /// </summary>
        [TaskAttribute("srcServerUsername", Required = false)]
        public string SrcServerUsername
        {
            get { return _srcServerUsername; }
            set { _srcServerUsername = value; }
        }

        /// <summary>
        /// Source Server Name
        /// </summary>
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
                Global.Instance.ValidateLicense();

                var srcConnection = GetSrcConnection();

                // Fails here with a clear message instead of on a null reference when the database
                // name is not found on the server.
                var sdb = srcConnection.GetServer().Databases[SrcDatabaseName];

                if (sdb == null)
                {
                    throw new Exception(string.Format("Cannot Connect to Database [{0}]", SrcDatabaseName));
                }

                // FileShare.ReadWrite lets the script be read while another process still has it
                // open for writing.
                using (var fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        // Reset just before execution so that counts from an earlier run of this
                        // task object do not carry over.
                        errorCount = 0;
                        // The whole file is passed as one string. Errors reported through
                        // OnMessage are counted and turned into a build failure after this call
                        // returns.
                        sdb.ExecuteSql(this.CommandTimeout, streamReader.ReadToEnd(), null, OnMessage);
                    }
                }

                if (errorCount > 0)
                {
                    // In this format, {2} is the file name, {0} the server and {1} the database.
                    throw new Exception(string.Format("Execute of Script {2} Server={0}, Database={1} completed with Errors.", SrcServer, SrcDatabaseName, Path.GetFileName(FileName)));
                }

                Log(Level.Info, "Execute of Script [{2}] Server={0}, Database={1} completed successfully.", SrcServer, SrcDatabaseName, Path.GetFileName(FileName));
            }
            catch (Exception ex)
            {
                throw new BuildException(ex.Message, Location);
            }
        }

        /// <summary>
        /// Callback for server messages. Severity 2 is treated as an error, logged and counted; any
        /// other message is logged as verbose only when it has non-blank text. Example: ("", 0)
        /// logs nothing, while ("x", 2) logs an error and raises errorCount from 0 to 1.
        /// </summary>
        public void OnMessage(string messageText, int severity)
        {
            if (severity == 2)
            {
                errorCount++;
                Log(Level.Error, messageText);
                return;
            }

            if (messageText.Trim().Length > 0)
            {
                Log(Level.Verbose, messageText);
            }
        }

        /// <summary>
        /// Uses the default connection type unless a username is given, which switches to login
        /// authentication with the given password. The server is reached later through GetServer.
        /// </summary>
        private SqlServerConnection GetSrcConnection()
        {
            var sqlConnectionServer = new MsSqlServerConnection
            {
                ConnectionPooling = true,
                ConnectionType = SqlServerConnection.SqlServerConnectionType.Default,
                ServerName = SrcServer,
                NetworkLibrary = SrcServerNetworkLibrary
            };

            if (!String.IsNullOrEmpty(SrcServerUsername))
            {
                sqlConnectionServer.ConnectionType = SqlServerConnection.SqlServerConnectionType.Login;
                sqlConnectionServer.UserName = SrcServerUsername;
                sqlConnectionServer.Password = SrcServerPassword;
            }

            return sqlConnectionServer;
        }
    }
}
