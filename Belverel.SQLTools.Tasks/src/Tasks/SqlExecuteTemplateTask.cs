/*
 * NAnt task that renders a compiled template against a SQL Server database into an output file.
 * ExecuteTask checks the license, builds a connection from the task attributes, and finds the
 * named database and any named table, stored procedure or view. It then compiles the template file
 * and lets the resulting template object write through a StreamWriter. Any exception along the way
 * becomes a BuildException carrying the task's location, so the build reports the failure at this
 * task.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using NAnt.Core;
using NAnt.Core.Attributes;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Common.TemplateEngine;
using Belverel.SQLTools.Compiler;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Tasks
{
    /// <summary>
    /// Registers the task under the build-file element name sqlexecutetemplate; each TaskAttribute
    /// below maps a build-file attribute to a property.
    /// </summary>
    [TaskName("sqlexecutetemplate")]
    public class SqlExecuteTemplateTask : Task
    {
        private string _srcServer;
        /// <summary>
        /// Used when the build file gives no srcServerNetworkLibrary.
        /// </summary>
        private string _srcServerNetworkLibrary = "DBNMPNTW";
        private string _srcServerUsername;
        private string _srcServerPassword;
        private string _srcDatabaseName;
        private string _fileName;
        private string _templateFileName;
        
        /// <summary>
        /// Optional names of the objects handed to the template; any left unset reaches it as null.
        /// </summary>
        private string _srcTable;
        private string _srcProcedure;
        private string _srcView;

        [TaskAttribute("srcView", Required = false)]
        public string SrcView
        {
            get { return _srcView; }
            set { _srcView = value; }
        }

        [TaskAttribute("srcProcedure", Required = false)]
        public string SrcProcedure
        {
            get { return _srcProcedure; }
            set { _srcProcedure = value; }
        }

        [TaskAttribute("srcTable", Required = false)]
        public string SrcTable
        {
            get { return _srcTable; }
            set { _srcTable = value; }
        }

        /// <summary>
        /// Path of the template source, which GetTemplate compiles on every run.
        /// </summary>
        [TaskAttribute("templateFileName",Required = true)]
        public string TemplateFileName
        {
            get { return _templateFileName; }
            set { _templateFileName = value; }
        }

        /// <summary>
        /// Output path; an existing file there is deleted and written again.
        /// </summary>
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

        [TaskAttribute("srcDatabaseName", Required = true)]
        public string SrcDatabaseName
        {
            get { return _srcDatabaseName; }
            set { _srcDatabaseName = value; }
        }

        /// <summary>
        /// Only read when srcServerUsername is set.
        /// </summary>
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
                Global.Instance.ValidateLicense();

                SqlServerConnection c = GetSrcConnection();

                if (c == null)
                {
                    throw new Exception(String.Format("Cannot Connect to Server [{0}]", SrcServer));
                }

                if (c != null)
                {
                    // Databases is looked up by name; a null result means the name was not found
                    // and ends the task.
                    SqlDatabase d = c.GetServer().Databases[SrcDatabaseName];

                    if (d == null)
                    {
                        throw new Exception(String.Format("Cannot Connect to Database [{0}]", SrcDatabaseName));
                    }

                    if (d != null)
                    {
                        SqlTable table = null;
                        SqlStoredProcedure proc = null;
                        SqlView view = null;

                        // Each lookup runs only when its attribute was given; the as cast leaves
                        // null when the found object is not of the expected type.
                        if(SrcTable != null)
                            table = d.UserTables[SrcTable] as SqlTable;

                        if(SrcProcedure != null)
                            proc = d.Objects[SqlObject.SqlObjectType.StoredProcedure][SrcProcedure] as SqlStoredProcedure;

                        if (SrcView != null)
                            view = d.Objects[SqlObject.SqlObjectType.View][SrcView] as SqlView;

                        // The output file is created before the template is compiled, so a
                        // template that fails to load still leaves an empty file behind.
                        if (File.Exists(FileName))
                            File.Delete(FileName);

                        using (StreamWriter sw = File.CreateText(FileName))
                        {
                            StreamWriterTemplateBase t = GetTemplate();

                            if (t != null)
                            {
                                // The template receives the database and the three optional
                                // objects, any of which may be null.
                                t.RenderTemplate(sw, d, table, view, proc);
                                Log(Level.Info, "Execute of Template [{0}] completed successfully.", Path.GetFileName(TemplateFileName));
                            }
                            else
                            {
                                throw new Exception("Could not Load Template");
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Only the message is carried over, together with the task's location in the build
                // file.
                throw new BuildException(ex.Message, Location);
            }
        }

        /// <summary>
        /// Turns the template file into class source, compiles it into an assembly and creates an
        /// instance from it. Returns null when compiling gives no assembly, no instance is created,
        /// or the instance is not a StreamWriterTemplateBase; ExecuteTask reports that case as a
        /// load failure.
        /// </summary>
        private StreamWriterTemplateBase GetTemplate()
        {
            CodeCompiler compiler = new CodeCompiler();
            string source = compiler.GenerateClass(TemplateFileName);

            StringBuilder builder = new StringBuilder();
            Assembly a = compiler.CompileClass(source, builder);

            if (a != null)
            {
                object o = compiler.CreateInstance(a);

                if (o != null)
                {
                    return o as StreamWriterTemplateBase;
                }
            }

            return null;
        }

        private SqlServerConnection GetSrcConnection()
        {
            MsSqlServerConnection m = new MsSqlServerConnection();
            
            // Starts as a pooled connection using integrated login.
            m.ConnectionPooling = true;
            m.ConnectionType = SqlServerConnection.SqlServerConnectionType.Integrated;
            m.ServerName = SrcServer;
            m.NetworkLibrary = SrcServerNetworkLibrary;

            // A non-empty username switches to standard login with the given password, which is
            // null when srcServerPassword was not given.
            if (!String.IsNullOrEmpty(SrcServerUsername))
            {
                m.ConnectionType = SqlServerConnection.SqlServerConnectionType.Standard;
                m.UserName = SrcServerUsername;
                m.Password = SrcServerPassword;
            }

            return m;
        }
    }
}
