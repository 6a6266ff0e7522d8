/*
 * Writes a database's schema to a SQL script file through NAnt. ExecuteTask turns srcObjects into
 * a list of object-type names and looks up the database. It then compares the database with null
 * through DatabaseDifference. It writes every user type's create script, followed by the change
 * script of each ordered difference whose object type is in that list. The output file is
 * recreated on each run, and any failure becomes a BuildException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;
using NAnt.Core;
using NAnt.Core.Attributes;

namespace Belverel.SQLTools.Tasks
{
    /// <summary>
    /// Scripts an Existing Database to an SQL Script file.  Can be used to create a Difference Diagram between two Databases
    /// </summary>
    /// <example>
    ///   <para>Scripts an Existing Database to an SQL Script file.</para>
    ///   <code>
    ///     <![CDATA[
    /// <sqlscriptdatabase 
    ///   srcServer="SQLBox1\SQLEXPRESS"
    ///   srcDatabaseName="AdventureWorks"
    ///   fileName="Script1.sql"
    /// />
    ///    ]]>
    ///   </code>
    /// </example>
    [TaskName("sqlscriptdatabase")]
    public class SqlScriptDatabaseTask : Task {

        /// <summary>
        /// "*" selects every object kind; any other value is read as a comma-separated list of kind
        /// names.
        /// </summary>
        private string _srcObjects = "*";
        private string _srcServer;
        private string _srcServerUsername;
        private string _srcServerPassword;
        private string _srcServerNetworkLibrary = "DBNMPNTW";
        private string _srcDatabaseName;
        private string _fileName;

        /// <summary>
        /// Names of SqlObject.SqlObjectType members to script; filled by SetupValidObjects before
        /// ExecuteTask uses them.
        /// </summary>
        private List<String> validObjects;

        /// <summary>
        /// Script File Name - The path and file name to save the script to.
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
        /// Script Database Objects - either * to script all Objects, or a comma seperated list.
        /// Choose from Tables, Views, Functions, Procedures, Synonyms, * (Everything).
        /// </summary>
        [TaskAttribute("srcObjects", Required = false)]
        public string SrcObjects
        {
            get { return _srcObjects; }
            set { _srcObjects = value; }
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

        /// <summary>
        /// Only the exact string "*" means everything. List entries are trimmed and compared
        /// case-insensitively, and unknown entries, including a "*" inside a list, are ignored.
        /// Example: " tables,Views,foo" gives UserTable and UserView.
        /// </summary>
        private void SetupValidObjects()
        {
            validObjects = new List<string>();

            if (SrcObjects == "*")
            {
                // These strings must match SqlObjectType member names, since ExecuteTask parses
                // them with Enum.Parse.
                validObjects.AddRange(new[] { "UserTable",  "UserView",  "UserFunction",  "UserStoredProcedure",  "Synonym" });

                return;
            }

            foreach (var s in SrcObjects.Split(','))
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

        protected override void ExecuteTask()
        {
            try
            {

                Global.Instance.ValidateLicense();

                // Must run before the loop below reads validObjects.
                SetupValidObjects();

                var srcConnection = GetSrcConnection();

                if(srcConnection == null)
                {
                    throw new Exception(String.Format("Cannot Connect to Server [{0}]", SrcServer));
                }

                if (srcConnection != null)
                {
                    // A database name that is not found yields null and the exception below.
                    var sdb = srcConnection.GetServer().Databases[SrcDatabaseName];

                    if (sdb == null)
                    {
                        throw new Exception(string.Format("Cannot Connect to Database [{0}]", SrcDatabaseName));
                    }

                    if (sdb != null)
                    {
                        // Removed first so that the file holds only this run's output.
                        if (File.Exists(FileName))
                            File.Delete(FileName);

                        using (var sw = File.CreateText(FileName))
                        {
                            var diff = new DatabaseDifference();
                            // Compared with null; DifferencesOrdered then supplies the objects and
                            // scripts written below, in its order.
                            diff.Compare(sdb, null);

                            // User types are written first and regardless of srcObjects, so they
                            // come before every object written after them.
                            foreach (SqlType t in sdb.UserTypes)
                            {
                                sw.Write(t.ScriptCreate());
                            }

                            foreach (var d in diff.DifferencesOrdered)
                            {
                                // The break stops at the first matching kind, so a kind listed
                                // twice still writes each object once. Enum.Parse with ignoreCase
                                // converts the name on every check.
                                foreach (var s in validObjects)
                                {
                                    if (d.TheObject.Type == (SqlObject.SqlObjectType)Enum.Parse(typeof(SqlObject.SqlObjectType), s, true))
                                    {
                                        sw.Write(d.GetChangeScript());
                                        break;
                                    }
                                }
                            }
                        }

                        Log(Level.Info, "Script of Database Server={0}, Database={1} to {2} completed successfully.", SrcServer, SrcDatabaseName, Path.GetFileName(FileName));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BuildException(ex.Message, Location);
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
