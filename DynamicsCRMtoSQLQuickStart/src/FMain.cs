/*
 * Reads the CRM source settings and the SQL target settings from two child controls and, when
 * Generate is clicked, writes a set of data sync files into a folder chosen in an output dialog.
 * Two connection files are written first. Then each embedded project template has its source and
 * destination parameters filled in and is saved beside them. The saved paths feed a run file that
 * lists them as steps. The RegistryKey values put into the templates are the same "{solution}-CRM"
 * and "{solution}-SQL" strings used as the Key of the connection files, which is what links each
 * project to its connections. If requested, an embedded SQL script is then run against the target
 * database before the user is offered the option to open the run file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace DynamicsCRMtoSQLQuickStart
{
    public partial class FMain : Form
    {
        public FMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires a non-empty server URL and organisation name; authentication type, user name
        /// and password are not checked here.
        /// </summary>
        private bool ValidateSource()
        {
            if (String.IsNullOrEmpty(crmServerControl.CRMServerUrl))
                return false;
            if (String.IsNullOrEmpty(crmServerControl.CRMOrganisationName))
                return false;
            return true;
        }

        /// <summary>
        /// Requires a non-empty server name and database name, the two values the target connection
        /// cannot do without.
        /// </summary>
        private bool ValidateTarget()
        {
            if (String.IsNullOrEmpty(sqlServerControl.SQLServerName))
                return false;
            if (String.IsNullOrEmpty(sqlServerControl.SQLServerDatabaseName))
                return false;
            return true;
        }

        /// <summary>
        /// Both validators must pass before the output dialog is shown; on failure the click simply
        /// returns. Output files are created in a fixed order: connection files, project files, run
        /// file, then the optional database script.
        /// </summary>
        private void ButtonGenerateClick(object sender, EventArgs e)
        {
            if (ValidateSource() && ValidateTarget())
            {
                using (var fo = new FOutput())
                {
                    if (fo.ShowDialog(this) == DialogResult.OK)
                    {
                        // The connection and project files are all written straight into this
                        // folder, so it must exist before the first write.
                        if (!Directory.Exists(fo.OutputPath))
                            Directory.CreateDirectory(fo.OutputPath);

                        Cursor = Cursors.WaitCursor;

                        try
                        {
                            // The key passed here, for example "Sales-SQL" for a solution named
                            // Sales, must match the destination RegistryKey written into every
                            // project below.
                            WriteSQLConnectionFile($"{fo.SolutionName}-SQL", Path.Combine(fo.OutputPath, $"{fo.SolutionName}-SQL.dsconn"), sqlServerControl);
                            WriteCRMConnectionFile($"{fo.SolutionName}-CRM", Path.Combine(fo.OutputPath, $"{fo.SolutionName}-CRM.dsconn"), crmServerControl);

                            var projectFiles = new List<string>();

                            // Embedded resource names carry this namespace prefix. Stripping it
                            // gives the output file name, for example
                            // "DynamicsCRMtoSQLQuickStart.Templates.Accounts.dsprj" becomes
                            // "Accounts.dsprj".
                            var resourcePrefix = "DynamicsCRMtoSQLQuickStart.Templates.";
                            var assembly = Assembly.GetExecutingAssembly();
                            var resources = assembly.GetManifestResourceNames();

                            // Sorting by name fixes the order of projectFiles, and therefore the
                            // order of steps in the run file.
                            foreach (var name in resources.OrderBy(p => p))
                            {
                                if (name.EndsWith("dsprj"))
                                {
                                    var dataSyncProjectFile = new XmlDocument();
                                    dataSyncProjectFile.Load(assembly.GetManifestResourceStream(name));

                                    // Each XPath selects the Value attribute of one named
                                    // Parameter. A template that lacks a parameter keeps its
                                    // original content, because every assignment is guarded by a
                                    // null check.
                                    var sourcePoolKeyNode = dataSyncProjectFile.SelectSingleNode("/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='RegistryKey']/@Value");
                                    if (sourcePoolKeyNode != null) sourcePoolKeyNode.InnerText = $"{fo.SolutionName}-CRM";

                                    var crmServerUrl = dataSyncProjectFile.SelectSingleNode("/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='CrmServerUrl']/@Value");
                                    if (crmServerUrl != null) crmServerUrl.InnerText = crmServerControl.CRMServerUrl;

                                    var crmOrganisation = dataSyncProjectFile.SelectSingleNode("/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='Organisation']/@Value");
                                    if (crmOrganisation != null) crmOrganisation.InnerText = crmServerControl.CRMOrganisationName;

                                    var crmAuthentication = dataSyncProjectFile.SelectSingleNode("/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='CrmAuthenticationProvider']/@Value");
                                    if (crmAuthentication != null) crmAuthentication.InnerText = crmServerControl.CRMAuthenticationProvider;

                                    var username = dataSyncProjectFile.SelectSingleNode("/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='Username']/@Value");
                                    if (username != null) username.InnerText = crmServerControl.CRMUsername;

                                    var domain = dataSyncProjectFile.SelectSingleNode("/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='Domain']/@Value");
                                    // Domain is always written as empty, in the same way as in the
                                    // CRM connection file.
                                    if (domain != null) domain.InnerText = string.Empty;

                                    var password = dataSyncProjectFile.SelectSingleNode("/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='Password']/@Value");
                                    if (password != null) password.InnerText = crmServerControl.CRMPassword;

                                    // Destination parameters mirror the source ones: the SQL
                                    // connection key plus the full connection string from the
                                    // target control.
                                    var destPoolKeyNode = dataSyncProjectFile.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='RegistryKey']/@Value");
                                    if (destPoolKeyNode != null) destPoolKeyNode.InnerText = $"{fo.SolutionName}-SQL";

                                    var destConnectionStringNode = dataSyncProjectFile.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='ConnectionString']/@Value");
                                    if (destConnectionStringNode != null) destConnectionStringNode.InnerText = sqlServerControl.SQLServerConnectonString;

                                    // The same stripped name is used for both the save and the
                                    // list entry, so the run file refers to exactly the files
                                    // written here.
                                    dataSyncProjectFile.Save(Path.Combine(fo.OutputPath, name.Substring(resourcePrefix.Length)));

                                    projectFiles.Add(Path.Combine(fo.OutputPath, name.Substring(resourcePrefix.Length)));
                                }
                            }

                            // The run file is named after the solution and lives in the same
                            // folder as the projects it lists.
                            GenerateDataSyncRunFile(Path.Combine(fo.OutputPath, $"{fo.SolutionName}.dsrun"), projectFiles);

                            if (fo.CreateSQLTables)
                            {
                                using (var sr = new StreamReader(assembly.GetManifestResourceStream($"{resourcePrefix}database.sql")))
                                {
                                    var script = sr.ReadToEnd();

                                    // A line holding only GO, in any case and with optional
                                    // surrounding whitespace, separates batches. For example,
                                    // "CREATE TABLE A(...)\nGO\nCREATE TABLE B(...)" yields two
                                    // commands.
                                    var command_splitter = new Regex(@"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                                    var commands = command_splitter.Split(script + "\n");

                                    // All batches run in order on one open connection. An
                                    // exception from any batch stops the remaining ones and leaves
                                    // the method, with only the cursor reset in the finally block.
                                    using (var cnn = new System.Data.OleDb.OleDbConnection(sqlServerControl.SQLServerConnectonString))
                                    {
                                        cnn.Open();

                                        foreach (var sql in commands)
                                        {
                                            // Splitting leaves empty or whitespace-only pieces,
                                            // such as the text after a final GO, and these are
                                            // skipped.
                                            if (!String.IsNullOrWhiteSpace(sql))
                                            {
                                                using (var cmd = new System.Data.OleDb.OleDbCommand(sql, cnn))
                                                {
                                                    cmd.CommandType = CommandType.Text;
                                                    cmd.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (MessageBox.Show(this, "Data Sync Project files created Successfully.\r\rWould you like to Open the Solution?", "Complete", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                            {
                                try
                                {
                                    // Opening the .dsrun path relies on the shell association for
                                    // that extension. An IOException is ignored so the handler
                                    // ends quietly after the success message.
                                    Process.Start(Path.Combine(fo.OutputPath, fo.SolutionName + ".dsrun"));
                                }
                                catch (IOException)
                                {
                                }
                            }
                        }
                        finally
                        {
                            // Restores the cursor whether generation finished or threw.
                            Cursor = Cursors.Default;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a Connection element whose Key is the name passed in and whose Parameter children
        /// repeat the names used in the project templates' source section.
        /// </summary>
        private void WriteCRMConnectionFile(string name, string fileName, CRMServerControl crmServer)
        {
            // Deleting first means a rerun with the same solution name replaces the earlier file
            // rather than writing over part of it.
            if (File.Exists(fileName)) File.Delete(fileName);

            XmlTextWriter xmlWriter = null;
            try
            {
                // A UTF8Encoding created with its default constructor writes no byte order mark.
                xmlWriter = new XmlTextWriter(fileName, new UTF8Encoding());
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();

                xmlWriter.WriteStartElement("Connection");
                xmlWriter.WriteAttributeString("Key", name);
                xmlWriter.WriteAttributeString("Description", $"CRM Connection for {name}");
                // DataType is an assembly-qualified type name string written as it stands; nothing
                // in this method loads or checks it.
                xmlWriter.WriteAttributeString("DataType", "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011");

                xmlWriter.WriteStartElement("Parameter");
                xmlWriter.WriteAttributeString("Name", "CrmServerUrl");
                xmlWriter.WriteAttributeString("Value", crmServer.CRMServerUrl);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Parameter");
                xmlWriter.WriteAttributeString("Name", "Organisation");
                xmlWriter.WriteAttributeString("Value", crmServer.CRMOrganisationName);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Parameter");
                xmlWriter.WriteAttributeString("Name", "CrmAuthenticationProvider");
                xmlWriter.WriteAttributeString("Value", crmServer.CRMAuthenticationProvider);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Parameter");
                xmlWriter.WriteAttributeString("Name", "Username");
                xmlWriter.WriteAttributeString("Value", crmServer.CRMUsername);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Parameter");
                xmlWriter.WriteAttributeString("Name", "Password");
                xmlWriter.WriteAttributeString("Value", crmServer.CRMPassword);
                xmlWriter.WriteEndElement();

                // Domain is written empty, matching the project templates.
                xmlWriter.WriteStartElement("Parameter");
                xmlWriter.WriteAttributeString("Name", "Domain");
                xmlWriter.WriteAttributeString("Value", string.Empty);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
            finally
            {
                // Closing flushes the indented document to disk; it runs even if a write failed
                // part way.
                if (xmlWriter != null)
                    xmlWriter.Close();
            }
        }

        /// <summary>
        /// Writes a single-parameter Connection element that holds the target connection string,
        /// keyed by the name passed in.
        /// </summary>
        private void WriteSQLConnectionFile(string name, string fileName, SQLServerControl sqlServer)
        {
            if (File.Exists(fileName)) File.Delete(fileName);

            XmlTextWriter xmlWriter = null;

            try
            {
                xmlWriter = new XmlTextWriter(fileName, new UTF8Encoding());
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();

                xmlWriter.WriteStartElement("Connection");
                xmlWriter.WriteAttributeString("Key", name);
                xmlWriter.WriteAttributeString("Description", $"SQL Connection for {name}");
                xmlWriter.WriteAttributeString("DataType", "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers");

                xmlWriter.WriteStartElement("Parameter");
                xmlWriter.WriteAttributeString("Name", "ConnectionString");
                xmlWriter.WriteAttributeString("Value", sqlServer.SQLServerConnectonString);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
            finally
            {
                if (xmlWriter != null)
                    xmlWriter.Close();
            }
        }

        /// <summary>
        /// Builds a run file with one Step per project path, in the order of the list, which is
        /// alphabetical by resource name.
        /// </summary>
        private void GenerateDataSyncRunFile(string fileName, List<string> projectFiles)
        {
            if (File.Exists(fileName)) File.Delete(fileName);

            XmlTextWriter xmlWriter = null;

            try
            {
                xmlWriter = new XmlTextWriter(fileName, new UTF8Encoding());
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();

                xmlWriter.WriteStartElement("Project");
                xmlWriter.WriteStartElement("Steps");

                foreach (var f in projectFiles)
                {
                    // Null entries are skipped, so they produce no Step.
                    if (f != null)
                    {
                        xmlWriter.WriteStartElement("Step");
                        xmlWriter.WriteAttributeString("Type", "Belverel.DataSync.Run.Handlers.DataSyncStepHandler, Belverel.DataSync.Run");
                        // The step name is the file name without its extension, for example
                        // "Accounts" for "…\Accounts.dsprj".
                        xmlWriter.WriteAttributeString("Name", Path.GetFileNameWithoutExtension(f));
                        xmlWriter.WriteAttributeString("RunCondition", "Success");
                        // The key is the hash of a new GUID formatted as eight hex digits; a
                        // negative hash such as -1 becomes "FFFFFFFF".
                        xmlWriter.WriteAttributeString("Key", Guid.NewGuid().GetHashCode().ToString("X8"));
                        // Only the file name is stored, not the full path, which works because the
                        // run file and the projects share one folder.
                        xmlWriter.WriteString(Path.GetFileName(f));
                        xmlWriter.WriteEndElement();
                    }
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
            finally
            {
                if (xmlWriter != null)
                    xmlWriter.Close();
            }
        }
    }
}
