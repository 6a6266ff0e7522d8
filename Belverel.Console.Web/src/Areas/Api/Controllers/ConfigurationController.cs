/*
 * Builds a zip export of the console's stored configuration and streams it straight into the HTTP
 * response as the attachment configuration.zip. Index opens one ZipArchive over the response
 * stream and fills it in a fixed order: one XML file per trigger, a folder per project, one
 * .dsconn file per connection, then dashboards, groups and settings lists, a datasync.config and a
 * blank .dsprj template. Each XML document is built in a MemoryStream with the shared UTF-8
 * encoding. Every entry's bytes pass through AddZipEntry, which writes one archive entry per call.
 * Project export turns dashboard and project-step IDs into names, so the archive refers to other
 * items by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web.Areas.Api.Controllers
{
    /// <summary>
    /// Admin-only controller; the archive it returns carries the raw connection definitions and the
    /// exported setting values.
    /// </summary>
    [AdminAuthorize]
    public class ConfigurationController : Controller
    {
        /// <summary>
        /// Supplies DataService and SettingsService, the only sources of the exported data.
        /// </summary>
        private readonly IServiceContainer Container;
        /// <summary>
        /// Used both by every XmlTextWriter and for turning strings into entry bytes, so all text
        /// entries in the archive are UTF-8.
        /// </summary>
        private Encoding Encoding = Encoding.UTF8;

        public ConfigurationController(IServiceContainer container)
        {
            this.Container = container;
        }

        public ActionResult Index(string id)
        {
            // Headers and buffered content are cleared before the zip type and attachment
            // disposition are set, because the archive bytes go straight into
            // Response.OutputStream rather than through an action result.
            Response.ClearContent();
            Response.ClearHeaders();
            Response.ContentType = "application/zip";
            Response.Headers["Content-Disposition"] = "attachment; filename=\"configuration.zip\"";

            // Dictionary of Dashlets to Lookup Dashboards
            var dashboards = Container.DataService.DashboardListGet().ToDictionary(k => k.ID);

            // Disposing the archive at the end of this block writes the zip's central directory.
            // With leaveOpen false, the archive also disposes the wrapper it writes to.
            using (var wrapper = new PositionWrapperStream(Response.OutputStream))
            using (var zip = new ZipArchive(wrapper, ZipArchiveMode.Create, false))
            {
                // Triggers
                foreach (var item in Container.DataService.TriggerGetList())
                {
                    // The list call only supplies IDs; the full trigger is loaded separately, and
                    // a null result is skipped, so no entry is written for it.
                    var trigger = Container.DataService.TriggerGet(item.ID);
                    if (trigger != null)
                    {
                        AddTrigger(zip, trigger);
                    }
                }

                // Projects
                foreach (var item in Container.DataService.ProjectGetList())
                {
                    // As with triggers, each project is reloaded by ID and skipped when null. The
                    // dashboard map is passed so AddProject can write a dashboard name instead of
                    // its ID.
                    var project = Container.DataService.ProjectGet(item.ID);
                    if (project != null)
                    {
                        AddProject(zip, project, dashboards);
                    }
                }

                // Connections
                foreach (var item in Container.DataService.RegistryListGet())
                {
                    // Each connection's raw Configuration string becomes connections\<Key>.dsconn;
                    // that folder name matches the ConnectionLibraryPath written into
                    // datasync.config further down.
                    var registry = Container.DataService.RegistryGet(item.Name);
                    if (registry != null)
                    {
                        AddZipEntry(zip, registry.Key + ".dsconn", "connections", Encoding.GetBytes(registry.Configuration));
                    }
                }

                using (var stream = new MemoryStream())
                {
                    // Dashboards are listed again here rather than taken from the dictionary
                    // above. Each becomes an empty Dashboard element carrying Name, Description
                    // and DefaultView as attributes, under a root marked version 5.0.
                    var writer = new XmlTextWriter(stream, Encoding) { Formatting = Formatting.Indented };
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Dashboards");
                    writer.WriteAttributeString("version", "5.0");
                    foreach (var item in Container.DataService.DashboardListGet())
                    {
                        writer.WriteStartElement("Dashboard");
                        writer.WriteAttributeString("Name", item.Name);
                        writer.WriteAttributeString("Description", item.Description);
                        writer.WriteAttributeString("DefaultView", item.DefaultView.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();

                    stream.Seek(0, SeekOrigin.Begin);

                    // A null path places the file at the archive root, as with groups.xml and
                    // settings.xml.
                    AddZipEntry(zip, "dashboards.xml", null, stream.ToArray());
                }


                using (var stream = new MemoryStream())
                {
                    // Project groups are exported by name and description only, as attributes of a
                    // Group element.
                    var writer = new XmlTextWriter(stream, Encoding) { Formatting = Formatting.Indented };
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Groups");
                    writer.WriteAttributeString("version", "5.0");
                    foreach (var item in this.Container.DataService.ProjectGroupsListGet())
                    {
                        writer.WriteStartElement("Group");
                        writer.WriteAttributeString("Name", item.Name);
                        writer.WriteAttributeString("Description", item.Description);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();

                    stream.Seek(0, SeekOrigin.Begin);

                    AddZipEntry(zip, "groups.xml", null, stream.ToArray());
                }

                using (var stream = new MemoryStream())
                {
                    var writer = new XmlTextWriter(stream, Encoding) { Formatting = Formatting.Indented };
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Settings");
                    writer.WriteAttributeString("version", "5.0");
                    // Only Folder, String, Text and Boolean settings are exported; a setting of
                    // any other type is left out of settings.xml entirely.
                    foreach (var item in (this.Container.SettingsService.GetSettings().Where(s =>
                        s.Type == SettingType.Folder ||
                        s.Type == SettingType.String ||
                        s.Type == SettingType.Text ||
                        s.Type == SettingType.Boolean)))
                    {
                        {
                            writer.WriteStartElement("Setting");
                            writer.WriteAttributeString("Name", item.Name);
                            writer.WriteAttributeString("Description", item.Description);
                            writer.WriteAttributeString("Type", item.Type.ToString());
                            // The value becomes the element's text, so WriteString escapes
                            // characters such as < and &; a null value leaves the element without
                            // text.
                            writer.WriteString(item.Value);
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();

                    stream.Seek(0, SeekOrigin.Begin);

                    AddZipEntry(zip, "settings.xml", null, stream.ToArray());
                }

                // datasync.config goes to the archive root and points ConnectionLibraryPath at the
                // connections folder, where the .dsconn files above were written.
                AddProjectConfiguration(zip, null, "connections");
                AddProjectTemplate(zip);
            }

            // The response has already been written through Response.OutputStream, so an
            // EmptyResult keeps MVC from adding a body of its own.
            return new EmptyResult();
        }

        /// <summary>
        /// Additional file that serves as an template for Belverel for powershell usecases
        /// </summary>
        /// <param name="zip"></param>
        private void AddProjectTemplate(ZipArchive zip)
        {
            // Builds a fixed .dsprj skeleton whose Name and Version attributes are empty. The
            // first line ends with an explicit Environment.NewLine through AppendFormat, and the
            // next two lines end through AppendLine.
            StringBuilder sb = new StringBuilder();
            // https://stackoverflow.com/questions/62682029/stringbuilder-appendline-adds-an-additional-newline-character-in-combination-wit
            sb.AppendFormat($"<Project Name=\"\" Version=\"\" SyncOption=\"SyncAtoB\" SyncFailOnError=\"True\" IgnoreCase=\"True\" IgnoreWhiteSpace=\"True\" IgnoreInvalidXmlChars=\"False\" OverrideSSLCheck=\"True\" EmptyStringAndNullAreEqual=\"False\">{Environment.NewLine}");
            sb.AppendLine(@"<Properties />");
            sb.AppendLine(@"</Project>");

            // Stored as datasync-template.dsprj at the archive root; GetBytes adds no byte-order
            // mark.
            AddZipEntry(zip, "datasync-template.dsprj", null, Encoding.GetBytes(sb.ToString()));
        }

        /// <summary>
        /// Add a Project to the zip file
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="project"></param>
        private void AddProject(ZipArchive zip, Project project, Dictionary<int, Dashboard> dashboards)
        {
            // Writes one project.xml into projects\<Name>. Project fields are child elements
            // rather than attributes, followed by a Steps element holding each step and a Triggers
            // element listing the names of the project's triggers. Data-sync steps also add
            // sibling .dsprj entries in the same folder.
            using (var stream = new MemoryStream())
            {
                var writer = new XmlTextWriter(stream, Encoding) { Formatting = Formatting.Indented };
                writer.WriteStartDocument();
                writer.WriteStartElement("Project");
                writer.WriteAttributeString("version", "5.0");
                writer.WriteElementString("Index", project.Index.ToString());
                writer.WriteElementString("Name", project.Name);
                writer.WriteElementString("Content1", project.Content1);
                writer.WriteElementString("Group", project.Group);
                // Writes the dashboard's name, not its ID. When the project has no dashboard, or
                // its ID is missing from the map, the value is null and the element is written
                // empty.
                writer.WriteElementString("Dashboard", project.Dashboard == null || !dashboards.ContainsKey(project.Dashboard.Value) ? null : dashboards[project.Dashboard.Value].Name);
                writer.WriteElementString("StartMode", project.StartMode.ToString());
                writer.WriteElementString("Enabled", project.Enabled.ToString());
                writer.WriteStartElement("Steps");
                foreach (var item in Container.DataService.StepGetList(project.ID))
                {
                    writer.WriteStartElement("Step");
                    writer.WriteElementString("Index", item.Index.ToString());
                    writer.WriteElementString("Name", item.Name);
                    writer.WriteElementString("Content1", item.Content1);
                    writer.WriteElementString("Type", item.Type);
                    writer.WriteElementString("RunCondition", item.RunCondition.ToString());
                    writer.WriteElementString("DependencyName", item.DependencyName);
                    writer.WriteElementString("RetryCount", item.RetryCount.ToString());
                    writer.WriteElementString("SaveQueueFailure", item.SaveQueueFailure.ToString());
                    writer.WriteElementString("Enabled", item.Enabled.ToString());

                    // For a project step, the stored XML points at another project by its numeric
                    // ProjectID. That value is swapped for the target project's name, so the
                    // exported step names its target. This changes item in memory before the
                    // ConfigurationData element below is written.
                    if (item.Type == "Belverel.Console.Handlers.ProjectStepHandler, Belverel.Console.Handlers")
                    {
                        // With XmlResolver set to null, external resources referenced by the step
                        // XML are not fetched while reading.
                        using (var s = new StringReader(item.ConfigurationData))
                        using (var r = new XmlTextReader(s) { XmlResolver = null })
                        {
                            // Only the root element of the step XML is read, and only its ProjectID
                            // attribute.
                            r.MoveToContent();
                            var attr = new XmlDocument().ReadNode(r).Attributes["ProjectID"];
                            if (attr != null)
                            {
                                // A ProjectID that isn't an integer leaves ConfigurationData
                                // unchanged. One that parses but finds no project sets it to null,
                                // as does a root without ProjectID in the else branch. Example:
                                // ProjectID="12", where project 12 is named Load, becomes the text
                                // Load.
                                if (int.TryParse(attr.Value, out int projectId))
                                {
                                    var targetProject = this.Container.DataService.ProjectGet(projectId);
                                    item.ConfigurationData = targetProject?.Name;
                                }
                            }
                            else
                            {
                                item.ConfigurationData = null;
                            }
                        }
                    }

                    writer.WriteStartElement("ConfigurationData");

                    // For data-sync steps the element holds only a file name. The raw
                    // configuration is stored as projects\<project>\<step>.dsprj next to
                    // project.xml, so the step's name decides that entry's path.
                    if (item.Type == "Belverel.Console.Handlers.DataSyncStepHandler, Belverel.Console.Handlers")
                    {
                        writer.WriteString($"{item.Name}.dsprj");
                        AddZipEntry(zip, $"{item.Name}.dsprj", $@"projects\{project.Name}", Encoding.GetBytes(item.ConfigurationData));
                    }
                    else
                    {
                        try
                        {
                            // Configuration that parses as XML is embedded as real child nodes;
                            // null or empty configuration leaves the element empty.
                            if (!string.IsNullOrEmpty(item.ConfigurationData))
                            {
                                var doc = new XmlDocument();
                                doc.LoadXml(item.ConfigurationData);
                                doc.WriteContentTo(writer);
                            }
                        }
                        catch (XmlException)
                        {
                            // LoadXml parses the whole string before anything is written, so no
                            // partial output comes before this fallback, which stores the text
                            // escaped. A project step's target name, being plain text, ends up in
                            // the file this way.
                            writer.WriteString(item.ConfigurationData);
                        }
                    }
                    writer.WriteEndElement();


                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // Only trigger names are recorded here; the triggers themselves are exported as
                // separate files under triggers.
                writer.WriteStartElement("Triggers");
                foreach (var item in Container.DataService.TriggersGetListByProject(project.ID))
                {
                    writer.WriteElementString("Trigger", item.Name);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                stream.Seek(0, SeekOrigin.Begin);

                // project.xml lands in projects\<Name>, so project names decide folder names in
                // the archive.
                AddZipEntry(zip, "project.xml", $@"projects\{project.Name}", stream.ToArray());
            }
        }

        /// <summary>
        /// Add the datasync.config file
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="path"></param>
        private void AddProjectConfiguration(ZipArchive zip, string path, string librarypath)
        {
            using (var stream = new MemoryStream())
            {
                // Only librarypath is written into the file; path only selects the folder, and
                // null means the archive root.
                var writer = new XmlTextWriter(stream, Encoding) { Formatting = Formatting.Indented };
                writer.WriteStartDocument();
                writer.WriteStartElement("Configuration");
                writer.WriteElementString("ConnectionLibraryPath", librarypath);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                AddZipEntry(zip, "datasync.config", path, stream.ToArray());
            }
        }

        /// <summary>
        /// Add a Trigger to the Zip file
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="trigger"></param>
        private void AddTrigger(ZipArchive zip, Trigger trigger)
        {
            using (var stream = new MemoryStream())
            {
                // Trigger files go to triggers\<Name>.xml.
                var writer = new XmlTextWriter(stream, Encoding) { Formatting = Formatting.Indented };
                writer.WriteStartDocument();
                writer.WriteStartElement("Trigger");
                writer.WriteAttributeString("version", "5.0");
                writer.WriteElementString("Name", trigger.Name);
                writer.WriteElementString("Content1", trigger.Content1);
                writer.WriteElementString("Type", trigger.Type);
                writer.WriteElementString("DependencyName", trigger.DependencyName);
                // Enabled is derived from Status and is written True only when the status is
                // TriggerStatus.Enabled.
                writer.WriteElementString("Enabled", (trigger.Status == TriggerStatus.Enabled).ToString());
                writer.WriteStartElement("ConfigurationData");
                // This is the same handling as step configuration: well-formed XML is embedded as
                // nodes, anything else is written as escaped text, and null or empty leaves the
                // element empty.
                try
                {
                    if (!string.IsNullOrEmpty(trigger.ConfigurationData))
                    {
                        var doc = new XmlDocument();
                        doc.LoadXml(trigger.ConfigurationData);
                        doc.WriteContentTo(writer);
                    }
                }
                catch (XmlException)
                {
                    writer.WriteString(trigger.ConfigurationData);
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                stream.Seek(0, SeekOrigin.Begin);

                AddZipEntry(zip, $"{trigger.Name}.xml", "triggers", stream.ToArray());
            }
        }

        /// <summary>
        /// Add a Data to the Zip.
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="fileName"></param>
        /// <param name="path"></param>
        /// <param name="data"></param>
        private void AddZipEntry(ZipArchive zip, string fileName, string path, byte[] data)
        {
            var filename = fileName;

            // A null or empty path leaves the name as given. Otherwise Path.Combine joins the two
            // with the platform separator; on Windows, path "triggers" and "T1.xml" give
            // "triggers\T1.xml". A path starting with a backslash would give a leading one, which
            // is removed so the entry name is not rooted.
            if (!string.IsNullOrEmpty(path))
            {
                filename = Path.Combine(path, filename);
                if (filename.StartsWith("\\")) filename = filename.Substring(1);
            }

            // CreateEntry opens the entry for writing, and disposing the BinaryWriter closes the
            // entry stream. That has to happen before the next CreateEntry, because an archive in
            // Create mode allows only one open entry at a time. Write(byte[]) copies the bytes as
            // they are, with no length prefix.
            using (var zipStream = new BinaryWriter(zip.CreateEntry(filename).Open()))
            {
                zipStream.Write(data);
            }
        }
    }
}
