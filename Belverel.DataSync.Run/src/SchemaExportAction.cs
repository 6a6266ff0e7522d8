/*
 * Exports selected database tables as a new solution. The user first confirms a host dialog whose
 * tag holds SchemaSyncSettings, then picks a solution file; each selected table found in the
 * source database gets its own project XML file in that folder, and a solution XML listing those
 * projects is written last. Execute drives the flow: it calls CreateTransformDocument for each
 * matched table, then CreateSolutionDocument, then asks the UI context to open the new solution
 * and refresh its views. ReadTableSchema reads column metadata from the live source table, so the
 * source must be reachable during the export.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DatabaseSchema.SqlSchemaNavigator;
using Microsoft.Data.SqlClient;
using Belverel.DataSync;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Models;

internal sealed class SchemaExportAction : UiAction
{
    /// <summary>
    /// Returns Handled only when both dialogs are accepted and the files have been written;
    /// cancelling either dialog returns NotHandled, and any exception from reading schemas or
    /// writing files passes to the caller.
    /// </summary>
    public override ActionResult Execute(IUIContext context)
    {
        using (var dialog = new HandlerHostForm())
        {
            if (dialog.ShowDialog(context.MainForm) == DialogResult.OK)
            {
                // The tag is cast directly, so after OK it must hold a SchemaSyncSettings; a tag
                // of any other type makes the cast throw.
                var settings = (SchemaSyncSettings)dialog.GetTag();
                using (var dict = new SaveFileDialog())
                {
                    dict.Filter = ResourceStrings.GetString(-1051493316);
                    dict.CheckPathExists = true;
                    dict.Title = ResourceStrings.GetString(-1051493304);

                    if (dict.ShowDialog(context.MainForm) == DialogResult.OK)
                    {
                        var directory = Path.GetDirectoryName(dict.FileName);

                        // The database model is loaded once, through a SqlClient provider built
                        // from the source connection string, for the database named by
                        // GetSourceDatabase; every selected name is matched against its table
                        // list.
                        SqlDatabase db = new SqlSchema(new SqlSchemaSqlClientProvider(settings.GetSourceConnectionString(), null)).GetDatabase(settings.GetSourceDatabase());
                        var filesToAdd = new List<string>();

                        // The outer loop walks the selection and the inner loop scans every table
                        // for a match, so the cost is selection size times table count. A selected
                        // name with no matching table is skipped without any message.
                        foreach (var item in settings.GetTableNames())
                        {
                            foreach (SqlTable table in db.Tables)
                            {
                                // The comparison key is built from the table's schema and name
                                // with a resource format string, and it must match the form of the
                                // names that GetTableNames returns, because string Equals is an
                                // exact, case-sensitive comparison.
                                var schemaName = string.Format(ResourceStrings.GetString(-1051493148), table.Schema, table.Name);

                                if (item.Equals(schemaName))
                                {
                                    // A project file is named after the schema and the table, so
                                    // two selected tables with the same name in different schemas
                                    // write to separate paths.
                                    var outname = Path.Combine(directory, table.Schema + "." + table.Name + ResourceStrings.GetString(-1051495312));

                                    // The connection strings written into the project are built
                                    // for the chosen source and target databases, separately from
                                    // the connection string used above to read the model.
                                    CreateTransformDocument(outname, settings.BuildSourceConnectionString(settings.GetSourceDatabase()), settings.BuildTargetConnectionString(settings.GetTargetDatabase()), table);

                                    filesToAdd.Add(outname);
                                    // Stopping at the first match means each selected name
                                    // produces at most one project; a name listed twice would
                                    // rewrite the same file and add it to the list twice.
                                    break;
                                }
                            }
                        }

                        // The solution file is written only after every project file exists; with
                        // no matches it is still written, listing no projects.
                        CreateSolutionDocument(dict.FileName, filesToAdd);

                        context.OpenSolution(dict.FileName, null);
                        context.UpdateProjectView();
                        context.UpdateSettingView();

                        return ActionResult.Handled;
                    }
                }

                // Reached when the file dialog is cancelled; no project or solution file has been
                // written at this point.
                return ActionResult.NotHandled;
            }
        }

        return ActionResult.NotHandled;
    }

    /// <summary>
    /// Writes the solution XML: a declaration, the root, one container, and one entry per project
    /// path. Each entry carries a fixed resource-supplied attribute, the file's base name, the text
    /// of RunCondition.Success, and the full path as its element text.
    /// </summary>
    private void CreateSolutionDocument(string fileName, List<string> filesToAdd)
    {
        if (File.Exists(fileName))
        {
            File.Delete(fileName);
        }

        XmlTextWriter writer = null;
        try
        {
            // The parameterless UTF8Encoding writes no byte order mark, so the file starts
            // directly with the XML declaration.
            writer = new XmlTextWriter(fileName, new UTF8Encoding());
            writer.Formatting = Formatting.Indented;

            writer.WriteStartDocument();
            writer.WriteStartElement(ResourceStrings.GetString(-1051495313));

            writer.WriteStartElement(ResourceStrings.GetString(-1051496184));

            foreach (var files in filesToAdd)
            {
                writer.WriteStartElement(ResourceStrings.GetString(-1051496188));

                writer.WriteAttributeString(ResourceStrings.GetString(-1051496104), ResourceStrings.GetString(-1051493098));
                // Only the last extension is removed, so a project named dbo.Orders plus its
                // extension keeps dbo.Orders, including the schema part.
                writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), Path.GetFileNameWithoutExtension(files));
                writer.WriteAttributeString(ResourceStrings.GetString(-1051496050), RunCondition.Success.ToString());
                writer.WriteString(files);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
        catch (SystemException)
        {
            throw;
        }
        finally
        {
            if (writer != null)
            {
                writer.Close();
            }
        }
    }

    /// <summary>
    /// Writes one project file for a table. It holds a root with the table name and tool version;
    /// two sections of the same shape, the first holding the source connection string and the
    /// second the target one; and a column map read from the source table. Both sections use the
    /// same qualified table name, so source and target refer to the table by one schema and name.
    /// </summary>
    private void CreateTransformDocument(string filename, string sourceConnectionString, string targetConnectionString, SqlTable table)
    {
        if (File.Exists(filename))
        {
            File.Delete(filename);
        }

        XmlTextWriter writer = null;
        try
        {
            // No WriteStartDocument call is made here, so unlike the solution file this one has no
            // XML declaration and begins at the root element.
            writer = new XmlTextWriter(filename, new UTF8Encoding());
            writer.Formatting = Formatting.Indented;

            writer.WriteStartElement(ResourceStrings.GetString(-1051495313));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), table.Name);
            writer.WriteAttributeString(ResourceStrings.GetString(-1051493054), GetType().Assembly.GetName().Version.ToString(3));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051493008), ResourceStrings.GetString(-1051493021));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051492976), ResourceStrings.GetString(-1051492986));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051492941), ResourceStrings.GetString(-1051492958));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051492898), ResourceStrings.GetString(-1051492958));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051492921), ResourceStrings.GetString(-1051492958));

            // The first section has the same shape as the second one below, apart from its
            // identifying attribute value and its connection string; edits to one usually need the
            // same change in the other.
            writer.WriteStartElement(ResourceStrings.GetString(-1051492893));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051492846), ResourceStrings.GetString(-1051492862));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051496104), ResourceStrings.GetString(-1051492815));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051492712), ResourceStrings.GetString(-1051492986));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051492728), ResourceStrings.GetString(-1051492986));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051492675), ResourceStrings.GetString(-1051492986));

            // Holds five parameter elements built alike. Their values, in order, are the
            // connection string, the table's qualified name, two empty strings and one fixed
            // resource value.
            writer.WriteStartElement(ResourceStrings.GetString(-1051492690));

            writer.WriteStartElement(ResourceStrings.GetString(-1051492651));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), ResourceStrings.GetString(-1051492667));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051495211), sourceConnectionString);

            writer.WriteEndElement();

            writer.WriteStartElement(ResourceStrings.GetString(-1051492651));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), ResourceStrings.GetString(-1051492630));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051495211), table.ToQualifiedName());

            writer.WriteEndElement();

            writer.WriteStartElement(ResourceStrings.GetString(-1051492651));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), ResourceStrings.GetString(-1051492580));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051495211), string.Empty);

            writer.WriteEndElement();

            writer.WriteStartElement(ResourceStrings.GetString(-1051492651));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), ResourceStrings.GetString(-1051492598));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051495211), string.Empty);

            writer.WriteEndElement();

            writer.WriteStartElement(ResourceStrings.GetString(-1051492651));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), ResourceStrings.GetString(-1051492559));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051495211), ResourceStrings.GetString(-1051492572));

            writer.WriteEndElement();

            // These two calls close the parameter container and then the first section; if the
            // start and end calls stop matching, later content nests in the wrong element.
            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteStartElement(ResourceStrings.GetString(-1051492893));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051492846), ResourceStrings.GetString(-1051492513));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051496104), ResourceStrings.GetString(-1051492815));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051492712), ResourceStrings.GetString(-1051492986));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051492728), ResourceStrings.GetString(-1051492986));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051492675), ResourceStrings.GetString(-1051492986));

            writer.WriteStartElement(ResourceStrings.GetString(-1051492690));

            writer.WriteStartElement(ResourceStrings.GetString(-1051492651));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), ResourceStrings.GetString(-1051492667));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051495211), targetConnectionString);

            writer.WriteEndElement();

            writer.WriteStartElement(ResourceStrings.GetString(-1051492651));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), ResourceStrings.GetString(-1051492630));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051495211), table.ToQualifiedName());

            writer.WriteEndElement();

            writer.WriteStartElement(ResourceStrings.GetString(-1051492651));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), ResourceStrings.GetString(-1051492580));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051495211), string.Empty);

            writer.WriteEndElement();

            writer.WriteStartElement(ResourceStrings.GetString(-1051492651));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), ResourceStrings.GetString(-1051492598));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051495211), string.Empty);

            writer.WriteEndElement();

            writer.WriteStartElement(ResourceStrings.GetString(-1051492651));

            writer.WriteAttributeString(ResourceStrings.GetString(-1051495235), ResourceStrings.GetString(-1051492559));
            writer.WriteAttributeString(ResourceStrings.GetString(-1051495211), ResourceStrings.GetString(-1051492572));

            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteStartElement(ResourceStrings.GetString(-1051492543));

            // Reading the schema opens a live connection to the source; connection or query errors
            // are passed on to the caller, so no solution is written and opened.
            foreach (DataSchemaItem item in ReadTableSchema(sourceConnectionString, table.ToQualifiedName()).Map)
            {
                // Every column gets the same twelve attributes: paired A and B column names and
                // display names, the single ColumnName, and the column's flags, type and length as
                // text.
                writer.WriteStartElement(ResourceStrings.GetString(-1051492491));

                writer.WriteAttributeString(ResourceStrings.GetString(-1051492497), item.ColumnDisplayNameA);
                writer.WriteAttributeString(ResourceStrings.GetString(-1051492458), item.ColumnDisplayNameB);
                writer.WriteAttributeString(ResourceStrings.GetString(-1051492431), item.AllowNull.ToString());
                writer.WriteAttributeString(ResourceStrings.GetString(-1051492447), item.DataType.ToString());
                writer.WriteAttributeString(ResourceStrings.GetString(-1051492386), item.Ignore.ToString());
                writer.WriteAttributeString(ResourceStrings.GetString(-1051492403), item.Unique.ToString());
                writer.WriteAttributeString(ResourceStrings.GetString(-1051492360), item.ColumnNameA);
                writer.WriteAttributeString(ResourceStrings.GetString(-1051492374), item.ColumnNameB);
                writer.WriteAttributeString(ResourceStrings.GetString(-1051494372), item.ColumnName);
                writer.WriteAttributeString(ResourceStrings.GetString(-1051494385), item.Length.ToString());
                writer.WriteAttributeString(ResourceStrings.GetString(-1051494342), item.ReadOnly.ToString());
                writer.WriteAttributeString(ResourceStrings.GetString(-1051494357), item.Dynamic.ToString());

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        catch (SystemException)
        {
            throw;
        }
        finally
        {
            // Close runs whether writing succeeds or throws, so the file is not left open; after a
            // failure the file holds only what was written before it.
            if (writer != null)
                writer.Close();
        }
    }

    /// <summary>
    /// Returns one table's column metadata without reading any rows: FillSchema shapes the
    /// DataTable's columns from the query result, and DataSchema builds its Map from that table.
    /// </summary>
    public DataSchema ReadTableSchema(string connectionString, string tableName)
    {
        // The table name is formatted directly into the query text, so it has to be a complete
        // qualified name, such as the one ToQualifiedName returns.
        string select = string.Format(ResourceStrings.GetString(-1051494311), tableName);

        // The connection is not opened here; the adapter opens it for FillSchema and closes it
        // again, and the using blocks dispose the adapter, command and connection after DataSchema
        // is built.
        using (SqlConnection connection = new SqlConnection(connectionString))
        {
            DataTable dt = new DataTable();

            using (SqlCommand cmd = new SqlCommand(select, connection))
            {
                cmd.CommandType = CommandType.Text;

                using (SqlDataAdapter ad = new SqlDataAdapter(cmd))
                {
                    // SchemaType.Source ignores the adapter's table and column mappings, so
                    // columns keep their database names; FillSchema also sets column properties
                    // such as AllowDBNull, MaxLength, Unique and ReadOnly.
                    ad.FillSchema(dt, SchemaType.Source);

                    return new DataSchema(dt);
                }
            }
        }
    }
}
