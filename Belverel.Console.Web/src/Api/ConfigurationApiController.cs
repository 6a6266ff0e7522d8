/*
 * Builds a zip archive of the console's configuration and streams it straight into the HTTP
 * response as a download. Index loads triggers, projects, connection registry entries, dashboards,
 * project groups and a filtered set of settings from the container's services, and writes each one
 * as an XML or raw-text entry. AddTrigger and AddProject each serialize one entity into its own
 * folder, AddProjectConfiguration writes a datasync.config that points at the connections folder,
 * and AddProjectTemplate adds an empty project template. Every helper adds entries to the single
 * ZipFile that Index owns, and that archive is saved once at the end, so all entries must be added
 * before the save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Xml;
using Ionic.Zip;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Extensions;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web.Api
{
    /// <summary>
    /// The action segment defaults to Index, and id and context may be left out, so a request to
    /// api/configuration alone reaches the export.
    /// </summary>
    [Route("api/configuration/{action=Index}/{id?}/{context?}")]
    [AdminAuthorize]
    public class ConfigurationApiController : Controller
    {
        /// <summary>
        /// Supplies the data and settings services that every export step reads from; it is
        /// assigned once in the constructor.
        /// </summary>
        private readonly IServiceContainer Container;

        public ConfigurationApiController(IServiceContainer container)
        {
            Container = container;
        }

        // GET: Configuration
        public ActionResult Index(string id)
        {
            // Clearing the content and headers first means the response carries only the archive
            // bytes and the attachment header, which makes the browser save the body as
            // configuration.zip.
            Response.ClearContent();
            Response.ClearHeaders();

            Response.ContentType = "application/zip";
            Response.Headers["Content-Disposition"] = "attachment; filename=\"configuration.zip\"";

            //Cache the dashboards (key = id)
            var dashboards = Container.DataService.DashboardListGet().ToDictionary(k => k.ID);

            // With Zip64Option.AsNecessary, DotNetZip uses Zip64 extensions only when the
            // archive's size or entry count goes past the classic zip limits.
            using (var zip = new ZipFile()
            {
                UseZip64WhenSaving = Zip64Option.AsNecessary
            })
            {
                // The list call returns summaries, so each trigger is fetched again by ID to get
                // its full record, including ConfigurationData. A null result is skipped rather
                // than written.
                foreach (var t in Container.DataService.TriggerGetList())
                {
                    var trigger = Container.DataService.TriggerGet(t.ID);

                    if (trigger != null)
                    {
                        AddTrigger(zip, trigger);
                    }
                }

                foreach (var p in Container.DataService.ProjectGetList())
                {
                    var project = Container.DataService.ProjectGet(p.ID);

                    if (project != null)
                    {
                        // The dashboard lookup is passed in so that project.xml can name its
                        // dashboard instead of storing the numeric ID.
                        AddProject(zip, project, dashboards);
                    }
                }

                foreach (var connection in Container.DataService.RegistryListGet())
                {
                    var connectionObject = Container.DataService.RegistryGet(connection.Name);
                    if (connectionObject != null)
                    {
                        // Each registry entry becomes connections/<Key>.dsconn, with its
                        // Configuration string as the entry's text content.
                        zip.AddEntry(connectionObject.Key + ".dsconn", "connections", connectionObject.Configuration);
                    }
                }

                // A UTF8Encoding built with the default constructor has no byte-order mark, so the
                // XML entries written with it begin directly with the declaration.
                var utf8 = new UTF8Encoding();

                //Export Dashboards
                using (var memoryStream = new MemoryStream())
                {
                    // The dashboards, groups and settings sections all use the same pattern: the
                    // XML is written into a MemoryStream, the writer is flushed, and the stream's
                    // bytes become one entry at the archive root.
                    var writer = new XmlTextWriter(memoryStream, utf8)
                    {
                        Formatting = Formatting.Indented
                    };

                    writer.WriteStartDocument();
                    writer.WriteStartElement("Dashboards");
                    writer.WriteAttributeString("version", "5.0");

                    //Dashboards
                    foreach (var dashboard in Container.DataService.DashboardListGet())
                    {
                        writer.WriteStartElement("Dashboard");
                        writer.WriteAttributeString("Name", dashboard.Name);
                        writer.WriteAttributeString("Description", dashboard.Description);
                        // DefaultView is exported through ToString, so the value in the file is
                        // its text form.
                        writer.WriteAttributeString("DefaultView", dashboard.DefaultView.ToString());
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    // The writer buffers its output, so without this flush the byte array taken
                    // below could miss the end of the document.
                    writer.Flush();

                    memoryStream.Seek(0, SeekOrigin.Begin);

                    // A null directory places the entry at the root of the archive.
                    zip.AddEntry("dashboards.xml", null, memoryStream.ToArray());
                }

                //Export Project Groups
                using (var memoryStream = new MemoryStream())
                {
                    var writer = new XmlTextWriter(memoryStream, utf8)
                    {
                        Formatting = Formatting.Indented
                    };

                    writer.WriteStartDocument();
                    writer.WriteStartElement("Groups");
                    writer.WriteAttributeString("version", "5.0");

                    foreach (var dashboard in Container.DataService.ProjectGroupsListGet())
                    {
                        writer.WriteStartElement("Group");
                        writer.WriteAttributeString("Name", dashboard.Name);
                        writer.WriteAttributeString("Description", dashboard.Description);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();

                    memoryStream.Seek(0, SeekOrigin.Begin);

                    zip.AddEntry("groups.xml", null, memoryStream.ToArray());
                }

                //Export settings
                using (var memoryStream = new MemoryStream())
                {
                    var writer = new XmlTextWriter(memoryStream, utf8)
                    {
                        Formatting = Formatting.Indented
                    };

                    writer.WriteStartDocument();
                    writer.WriteStartElement("Settings");
                    writer.WriteAttributeString("version", "5.0");

                    // Only settings of type Public, Exportable, EncryptedExportable or ReadOnly
                    // are exported, and settings of any other type stay out of the archive. Each
                    // value is written as element text, which the writer escapes.
                    foreach (var setting in Container.SettingsService.GetSettings().Where(s => s.Type == SettingType.Public || s.Type == SettingType.Exportable || s.Type == SettingType.EncryptedExportable || s.Type == SettingType.ReadOnly))
                    {
                        writer.WriteStartElement("Setting");
                        writer.WriteAttributeString("Name", setting.Name);
                        writer.WriteAttributeString("Description", setting.Description);
                        writer.WriteAttributeString("Type", setting.Type.ToString());
                        writer.WriteString(setting.Value);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();

                    memoryStream.Seek(0, SeekOrigin.Begin);

                    zip.AddEntry("settings.xml", null, memoryStream.ToArray());
                }

                //Save Project Config file
                AddProjectConfiguration(zip, null, "connections");

                //Save Template file
                AddProjectTemplate(zip);

                // The whole archive is written to the response stream here, inside the using
                // block, while the ZipFile is still alive.
                zip.Save(Response.OutputStream);
            }
            // The body has already been written directly to the response, so no view or content
            // result is returned.
            return new EmptyResult();
        }

        /// <summary>
        /// Add a Project to the Zip File, Project Steps are included.
        /// </summary>
        /// <param name="zip">The Archive file</param>
        /// <param name="project">The Project</param>
        /// <param name="dashboards">A Lookup of Dashboard ID to Dashboard</param>
        private void AddProject(ZipFile zip, Project project, IDictionary<int, Dashboard> dashboards)
        {
            var utf8 = new UTF8Encoding();

            using (var memoryStream = new MemoryStream())
            {
                var writer = new XmlTextWriter(memoryStream, utf8)
                {
                    Formatting = Formatting.Indented
                };

                writer.WriteStartDocument();
                writer.WriteStartElement("Project");
                writer.WriteAttributeString("version", "5.0");

                // Every project field is written as a child element rather than an attribute, in
                // the same style as the step fields below.
                writer.WriteElementString("Index", project.Index.ToString());
                writer.WriteElementString("Name", project.Name);
                writer.WriteElementString("Content1", project.Content1);
                writer.WriteElementString("Group", project.Group);
                // If the project has no dashboard, or its ID is missing from the lookup, a null
                // value is passed and the writer emits an empty Dashboard element. For example,
                // Dashboard = 7 with lookup entry 7 named Ops gives <Dashboard>Ops</Dashboard>.
                writer.WriteElementString("Dashboard", project.Dashboard != null && dashboards.ContainsKey(project.Dashboard.Value) ? dashboards[project.Dashboard.Value].Name : null);

                writer.WriteElementString("StartMode", project.StartMode.ToString());
                writer.WriteElementString("Enabled", project.Enabled.ToString());

                //Steps
                writer.WriteStartElement("Steps");

                // Steps are loaded per project and written in the order the data service returns
                // them.
                foreach (var s in Container.DataService.StepGetList(project.ID))
                {
                    writer.WriteStartElement("Step");

                    writer.WriteElementString("Index", s.Index.ToString());
                    writer.WriteElementString("Name", s.Name);
                    writer.WriteElementString("Content1", s.Content1);
                    writer.WriteElementString("Type", s.Type);
                    writer.WriteElementString("RunCondition", s.RunCondition.ToString());
                    writer.WriteElementString("DependencyName", s.DependencyName);
                    writer.WriteElementString("RetryCount", s.RetryCount.ToString());
                    writer.WriteElementString("SaveQueueFailure", s.SaveQueueFailure.ToString());
                    writer.WriteElementString("Enabled", s.Enabled.ToString());

                    //Change ProjectID To ProjectName for ProjectSteps
                    if (s.Type == "Belverel.Console.Handlers.ProjectStepHandler, Belverel.Console.Handlers")
                    {
                        // A project-step handler refers to another project by its numeric
                        // ProjectID, and this block swaps that ID for the project's name. If the
                        // attribute is missing, the data becomes null. If it parses, the data
                        // becomes the target's name, or null when no project has that ID. If it
                        // does not parse, the data is left as it was. For example, a root element
                        // with ProjectID="12", where project 12 is named Nightly, becomes Nightly.
                        using (var reader = new StringReader(s.ConfigurationData))
                        using (var xmlReader = new XmlTextReader(reader))
                        {
                            var xml = new XmlDocument();
                            // Only the root element of the configuration is read, and its ProjectID
                            // attribute is looked up on that node.
                            xmlReader.MoveToContent();
                            var node = xml.ReadNode(xmlReader);

                            var projectid = node.Attributes["ProjectID"];

                            if (projectid != null)
                            {
                                if (int.TryParse(projectid.Value, out var id))
                                {
                                    var executingProject = Container.DataService.ProjectGet(id);

                                    s.ConfigurationData = executingProject?.Name;
                                }
                            }
                            else
                            {
                                s.ConfigurationData = null;
                            }
                        }
                    }

                    // This element is closed for all step types, whichever of the branches below
                    // fills it.
                    writer.WriteStartElement("ConfigurationData");

                    //Add an external .dsprj file.
                    if (s.Type == "Belverel.Console.Handlers.DataSyncStepHandler, Belverel.Console.Handlers")
                    {
                        // For DataSync steps, the element holds only the file name, and the
                        // configuration itself goes to projects\<ProjectName>\<StepName>.dsprj.
                        // DotNetZip rejects a second entry with the same path, so two steps with
                        // the same name in one project would collide here.
                        writer.WriteString($"{s.Name}.dsprj");

                        zip.AddEntry($"{s.Name}.dsprj", "projects\\" + project.Name, s.ConfigurationData);
                    }
                    else
                    {
                        try
                        {
                            // For any other step type, valid XML configuration is embedded as
                            // child nodes, and empty configuration leaves the element empty.
                            if (!string.IsNullOrEmpty(s.ConfigurationData))
                            {
                                var doc = new XmlDocument();
                                doc.LoadXml(s.ConfigurationData);
                                doc.WriteContentTo(writer);
                            }
                        }
                        catch (XmlException)
                        {
                            // LoadXml throws before anything is written, so this escaped text is
                            // the element's only content when the configuration is not well-formed
                            // XML.
                            writer.WriteString(s.ConfigurationData);
                        }
                    }

                    // The first call closes ConfigurationData and the second closes Step.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                //End Steps

                //Project Triggers
                writer.WriteStartElement("Triggers");

                // Triggers linked to the project are recorded only by name; their full definitions
                // are exported separately under triggers.
                foreach (var trigger in Container.DataService.TriggersGetListByProject(project.ID))
                {
                    writer.WriteElementString("Trigger", trigger.Name);
                }

                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                memoryStream.Seek(0, SeekOrigin.Begin);

                // Each project gets its own folder named after the project, and project.xml sits
                // beside any .dsprj files added above.
                zip.AddEntry("project.xml", "projects\\" + project.Name, memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Writes a datasync.config whose ConnectionLibraryPath element holds librarypath, placed
        /// in directory path. Index passes a null path, which puts it at the root, and
        /// "connections", the folder where the .dsconn entries go.
        /// </summary>
        private void AddProjectConfiguration(ZipFile zip, string path, string librarypath)
        {
            var utf8 = new UTF8Encoding();

            using (var memoryStream = new MemoryStream())
            {
                var writer = new XmlTextWriter(memoryStream, utf8)
                {
                    Formatting = Formatting.Indented
                };

                writer.WriteStartDocument();
                writer.WriteStartElement("Configuration");

                writer.WriteElementString("ConnectionLibraryPath", librarypath);

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                memoryStream.Seek(0, SeekOrigin.Begin);

                zip.AddEntry("datasync.config", path, memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Add a Trigger to the Zip File.
        /// </summary>
        /// <param name="zip">The Archive file</param>
        /// <param name="trigger">The Trigger</param>
        private void AddTrigger(ZipFile zip, Trigger trigger)
        {
            var utf8 = new UTF8Encoding();

            using (var memoryStream = new MemoryStream())
            {
                var writer = new XmlTextWriter(memoryStream, utf8)
                {
                    Formatting = Formatting.Indented
                };

                writer.WriteStartDocument();
                writer.WriteStartElement("Trigger");
                writer.WriteAttributeString("version", "5.0");

                writer.WriteElementString("Name", trigger.Name);
                writer.WriteElementString("Content1", trigger.Content1);
                writer.WriteElementString("Type", trigger.Type);
                writer.WriteElementString("DependencyName", trigger.DependencyName);

                // Only TriggerStatus.Enabled gives True; any other status is exported as False.
                writer.WriteElementString("Enabled", (trigger.Status == TriggerStatus.Enabled).ToString());

                writer.WriteStartElement("ConfigurationData");

                // The same fallback as for steps applies: well-formed XML is embedded as nodes,
                // and anything else is written as escaped text.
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

                memoryStream.Seek(0, SeekOrigin.Begin);

                // Each trigger is stored as triggers/<Name>.xml, so the entry path depends on the
                // trigger's name.
                zip.AddEntry(trigger.Name + ".xml", "triggers", memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Add the Project Template File.
        /// </summary>
        /// <param name="zip">The Archive file</param>
        private void AddProjectTemplate(ZipFile zip)
        {
            var builder = new StringBuilder();

            // AppendFormat is used only to add a line break after the opening tag. Name and
            // Version are left empty, and the other attributes carry fixed defaults.
            builder.AppendFormat(@"<Project Name="""" Version="""" SyncOption=""SyncAtoB"" SyncFailOnError=""True"" IgnoreCase=""True"" IgnoreWhiteSpace=""True"" IgnoreInvalidXmlChars=""False"" OverrideSSLCheck=""True"" EmptyStringAndNullAreEqual=""False"">{0}", Environment.NewLine);

            builder.AppendLine(@"<Properties />");

            builder.AppendLine(@"</Project>");

            // The template is added at the archive root as text, next to datasync.config.
            zip.AddEntry("datasync-template.dsprj", null, builder.ToString());
        }
    }
}
