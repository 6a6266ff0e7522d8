/*
 * Runs the SQL database sync wizard and turns its result into files on disk: one XML project file
 * per selected table, plus a run file that lists those projects as steps. After both the wizard
 * and the save dialog are confirmed, the source database's tables are read through OLE DB. Each
 * selected name is matched against them, and GenerateDataSyncProjectFile writes a project for each
 * match, using GetDefaultDataSchema to build the column map. GenerateDataSyncRunFile then writes
 * the run file from the collected paths, and that file is opened in the application. Cancelling
 * either dialog returns Failure and writes nothing.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DatabaseSchema.SqlSchemaNavigator;
using Belverel.DataSync.Metadata;
using Belverel.DataSync.Run.Wizards.SyncSQLDatabaseWizard;

namespace Belverel.DataSync.Run.Actions
{
    class ActionToolsSyncSQLDatabaseWizard : UIAction
    {
        /// <summary>
        /// Success is returned only after both dialogs are confirmed and every file is written.
        /// Exceptions from reading the schema or writing files are not caught here.
        /// </summary>
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (var wizard = new SyncSQLDatabaseWizard())
            {
                if (wizard.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // SharedData holds the controller the wizard pages filled in. The cast throws
                    // if it holds any other type.
                    var sync = (SyncSQLDatabaseController)wizard.SharedData;

                    using (var runSaveFileDialog = new SaveFileDialog())
                    {
                        runSaveFileDialog.Filter = "Data Sync Run Files (*.dsrun)|*.dsrun";
                        // CheckPathExists keeps the user from naming a folder that does not exist,
                        // which matters because the project files are written into that same
                        // folder.
                        runSaveFileDialog.CheckPathExists = true;
                        runSaveFileDialog.Title = "Save Project";

                        if (runSaveFileDialog.ShowDialog(state.MainForm) == DialogResult.OK)
                        {
                            // The project files are placed in the same directory as the run file
                            // the user chose.
                            var runPath = Path.GetDirectoryName(runSaveFileDialog.FileName);

                            var sqlSchema = new SqlSchema(new SqlSchemaOleDbProvider(sync.Source_GetConnectionString(), null));
                            // The database's table list is read once and searched for every
                            // selected table.
                            var database = sqlSchema.GetDatabase(sync.Source_DatabaseName);

                            var projectFiles = new List<string>();

                            // The order of steps in the run file follows sync.Tables. A selected
                            // name with no matching table produces no project and no step, and no
                            // message.
                            foreach (var table in sync.Tables)
                            {
                                foreach (var sqlTable in database.Tables)
                                {
                                    // Builds the bracketed form, e.g. schema dbo and table Orders
                                    // give "[dbo].[Orders]". A selected entry must Equals exactly
                                    // this string to match.
                                    var tableName = string.Format("[{0}].[{1}]", sqlTable.Schema, sqlTable.Name);
                                    if (table.Equals(tableName))
                                    {
                                        // The file name uses the schema and the table name, so two
                                        // schemas that share a table name write to separate paths.
                                        var projectPath = Path.Combine(runPath, sqlTable.Schema + "." + sqlTable.Name + ".dsprj");
                                        // Both connection strings are built with the chosen
                                        // database names and are written as attribute values into
                                        // the project file.
                                        GenerateDataSyncProjectFile(projectPath,
                                            sync.Source_GetConnectionString(sync.Source_DatabaseName),
                                            sync.Destination_GetConnectionString(sync.Destination_DatabaseName),
                                            sqlTable);
                                        projectFiles.Add(projectPath);
                                        // Stops at the first match, so each selected entry yields
                                        // at most one project file.
                                        break;
                                    }
                                }
                            }

                            // The run file is written last, so every project path it lists has
                            // already been created.
                            GenerateDataSyncRunFile(runSaveFileDialog.FileName, projectFiles);

                            // Opens the run file just written and refreshes the project view, so
                            // the new steps are shown.
                            state.OpenSolution(runSaveFileDialog.FileName);
                            state.UpdateProjectView();

                            return UIActionResult.Success;
                        }
                    }
                }
            }

            return UIActionResult.Failure;
        }

        /// <summary>
        /// Writes a Project root with one Steps list holding a Step per project path, in list
        /// order. Each Step's text is the full project path. An empty list gives an empty Steps
        /// element.
        /// </summary>
        private void GenerateDataSyncRunFile(string fileName, List<string> projectFiles)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            XmlTextWriter xmlProjectWriter = null;

            try
            {
                xmlProjectWriter = new XmlTextWriter(fileName, new UTF8Encoding());
                xmlProjectWriter.Formatting = Formatting.Indented;

                xmlProjectWriter.WriteStartDocument();
                xmlProjectWriter.WriteStartElement("Project");

                xmlProjectWriter.WriteStartElement("Steps");

                foreach (var projectFile in projectFiles)
                {
                    xmlProjectWriter.WriteStartElement("Step");

                    xmlProjectWriter.WriteAttributeString("Type", "Belverel.DataSync.Run.Handlers.DataSyncStepHandler, Belverel.DataSync.Run");
                    // Step name is the project file name without ".dsprj", which is the schema
                    // and table name.
                    xmlProjectWriter.WriteAttributeString("Name", Path.GetFileNameWithoutExtension(projectFile));
                    // Every step gets the same RunCondition value.
                    xmlProjectWriter.WriteAttributeString("RunCondition", RunCondition.Success.ToString());

                    xmlProjectWriter.WriteString(projectFile);

                    xmlProjectWriter.WriteEndElement();
                }

                // Closes Steps, then the next call closes Project, matching the two start
                // elements.
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteEndElement();
                xmlProjectWriter.WriteEndDocument();
            }
            catch
            {
                throw;
            }
            finally
            {
                // Closing in finally releases the file handle even when a write throws, though a
                // partly written file is then left on disk.
                if (xmlProjectWriter != null) xmlProjectWriter.Close();
            }
        }

        /// <summary>
        /// Writes a project for a single table with fixed settings. It contains a source
        /// DataSource, a destination DataSource with the same parameters except the connection
        /// string, and a DataSourceMap with one Map per column of the source table. Any existing
        /// file at the path is replaced.
        /// </summary>
        private void GenerateDataSyncProjectFile(string fileName, string sourceConnectionString, string destinationConnectionString, SqlTable table)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            XmlTextWriter xmlProjectWriter = null;

            try
            {
                xmlProjectWriter = new XmlTextWriter(fileName, new UTF8Encoding());
                xmlProjectWriter.Formatting = Formatting.Indented;
                
                xmlProjectWriter.WriteStartDocument();
                xmlProjectWriter.WriteStartElement("Project");

                xmlProjectWriter.WriteAttributeString("Name", table.Name);
                xmlProjectWriter.WriteAttributeString("Version", GetType().Assembly.GetName().Version.ToString(3));
                xmlProjectWriter.WriteAttributeString("SyncOption", "SyncAtoB");
                xmlProjectWriter.WriteAttributeString("SyncFailOnError", "True");
                xmlProjectWriter.WriteAttributeString("IgnoreCase", "False");
                xmlProjectWriter.WriteAttributeString("IgnoreWhiteSpace", "False");
                xmlProjectWriter.WriteAttributeString("IgnoreInvalidXmlChars", "False");


                // Source
                xmlProjectWriter.WriteStartElement("DataSource");

                xmlProjectWriter.WriteAttributeString("Direction", "Source");
                xmlProjectWriter.WriteAttributeString("Type", "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers");
                xmlProjectWriter.WriteAttributeString("EnableAdd", "True");
                xmlProjectWriter.WriteAttributeString("EnableUpdate", "True");
                xmlProjectWriter.WriteAttributeString("EnableDelete", "True");

                xmlProjectWriter.WriteStartElement("Initialization");

                xmlProjectWriter.WriteStartElement("Parameter");
                xmlProjectWriter.WriteAttributeString("Name", "ConnectionString");
                xmlProjectWriter.WriteAttributeString("Value", sourceConnectionString);
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteStartElement("Parameter");
                xmlProjectWriter.WriteAttributeString("Name", "SourceTable");
                // Both data sources name the same qualified table, so the destination database is
                // expected to hold a table with the same name.
                xmlProjectWriter.WriteAttributeString("Value", table.ToQualifiedName());
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteStartElement("Parameter");
                xmlProjectWriter.WriteAttributeString("Name", "Command");
                xmlProjectWriter.WriteAttributeString("Value", "");
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteStartElement("Parameter");
                xmlProjectWriter.WriteAttributeString("Name", "CommandOrderBy");
                xmlProjectWriter.WriteAttributeString("Value", "");
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteStartElement("Parameter");
                xmlProjectWriter.WriteAttributeString("Name", "CommandTimeout");
                xmlProjectWriter.WriteAttributeString("Value", "90");
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteEndElement();


                // Destination
                xmlProjectWriter.WriteStartElement("DataSource");

                // Direction is the only attribute here that differs from the source block.
                xmlProjectWriter.WriteAttributeString("Direction", "Destination");
                xmlProjectWriter.WriteAttributeString("Type", "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers");
                xmlProjectWriter.WriteAttributeString("EnableAdd", "True");
                xmlProjectWriter.WriteAttributeString("EnableUpdate", "True");
                xmlProjectWriter.WriteAttributeString("EnableDelete", "True");

                xmlProjectWriter.WriteStartElement("Initialization");

                xmlProjectWriter.WriteStartElement("Parameter");
                xmlProjectWriter.WriteAttributeString("Name", "ConnectionString");
                xmlProjectWriter.WriteAttributeString("Value", destinationConnectionString);
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteStartElement("Parameter");
                xmlProjectWriter.WriteAttributeString("Name", "SourceTable");
                // The destination also uses the source table's qualified name.
                xmlProjectWriter.WriteAttributeString("Value", table.ToQualifiedName());
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteStartElement("Parameter");
                xmlProjectWriter.WriteAttributeString("Name", "Command");
                xmlProjectWriter.WriteAttributeString("Value", "");
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteStartElement("Parameter");
                xmlProjectWriter.WriteAttributeString("Name", "CommandOrderBy");
                xmlProjectWriter.WriteAttributeString("Value", "");
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteStartElement("Parameter");
                xmlProjectWriter.WriteAttributeString("Name", "CommandTimeout");
                xmlProjectWriter.WriteAttributeString("Value", "90");
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteEndElement();


                xmlProjectWriter.WriteStartElement("DataSourceMap");

                // The column map is read only from the source table, and a new connection is
                // opened for each project written.
                var ds = GetDefaultDataSchema(sourceConnectionString, table.ToQualifiedName());

                foreach (var item in ds.Map)
                {
                    xmlProjectWriter.WriteStartElement("Map");

                    xmlProjectWriter.WriteAttributeString("ColumnDisplayNameA", item.ColumnDisplayNameA);
                    xmlProjectWriter.WriteAttributeString("ColumnDisplayNameB", item.ColumnDisplayNameB);
                    // Boolean properties format as "True" or "False", the same spelling as the
                    // literal flags on Project.
                    xmlProjectWriter.WriteAttributeString("AllowNull", item.AllowNull.ToString());
                    xmlProjectWriter.WriteAttributeString("DataType", item.DataType.ToString());
                    xmlProjectWriter.WriteAttributeString("Ignore", item.Ignore.ToString());
                    xmlProjectWriter.WriteAttributeString("Unique", item.Unique.ToString());
                    xmlProjectWriter.WriteAttributeString("ColumnNameA", item.ColumnNameA);
                    xmlProjectWriter.WriteAttributeString("ColumnNameB", item.ColumnNameB);
                    xmlProjectWriter.WriteAttributeString("ColumnName", item.ColumnName);
                    xmlProjectWriter.WriteAttributeString("Length", item.Length.ToString());
                    xmlProjectWriter.WriteAttributeString("ReadOnly", item.ReadOnly.ToString());
                    xmlProjectWriter.WriteAttributeString("Dynamic", item.Dynamic.ToString());

                    xmlProjectWriter.WriteEndElement();
                }

                // Closes DataSourceMap, then the next call closes Project.
                xmlProjectWriter.WriteEndElement();

                xmlProjectWriter.WriteEndElement();
                xmlProjectWriter.WriteEndDocument();
            }
            catch
            {
                throw;
            }
            finally
            {
                // As in the run file writer, the file is closed even when writing fails.
                if (xmlProjectWriter != null) xmlProjectWriter.Close();
            }
        }

        /// <summary>
        /// Gets column metadata for a table without reading its rows. FillSchema opens the
        /// connection itself when it is closed and closes it again afterwards. The table name is
        /// pasted into the SQL text as it is, so it must already be a complete table reference,
        /// such as a bracketed schema-qualified name.
        /// </summary>
        public DataSchema GetDefaultDataSchema(string connectionString, string tableName)
        {
            string cmd = string.Format("SELECT * FROM {0}", tableName);

            using (var conn = new System.Data.OleDb.OleDbConnection(connectionString))
            {
                var schema = new System.Data.DataTable();

                using (var sqlCommand = new System.Data.OleDb.OleDbCommand(cmd.ToString(), conn))
                {
                    sqlCommand.CommandType = System.Data.CommandType.Text;

                    using (var sqlAdapter = new System.Data.OleDb.OleDbDataAdapter(sqlCommand))
                    {
                        // SchemaType.Source keeps the column names and types as the database
                        // reports them, with no table mappings applied.
                        sqlAdapter.FillSchema(schema, System.Data.SchemaType.Source);

                        // The returned DataSchema is built from the column definitions in the
                        // filled table, which holds no data rows.
                        return new DataSchema(schema);
                    }
                }
            }
        }
    }
}
