/*
 * Packages selected projects into a zip archive that is streamed straight to the HTTP response,
 * together with the triggers, dashboards, groups, connections and settings they depend on. It also
 * runs a two-step import of such an archive. The export POST resolves the chosen project IDs
 * first, then narrows the full dashboard, group and trigger lists to the ones those projects
 * reference. Each writer helper builds one XML document in memory and stores it through
 * AddZipEntry. The import POST parses and validates an upload and returns its raw bytes inside the
 * view model, so ImportComplete gets them back along with the names posted from the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Xml;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Factories;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Controllers
{
    /// <summary>
    /// Every action needs an authorized user. The import actions also carry AdminAuthorize, while
    /// both export actions check admin rights in code unless the NonAdminExport setting allows
    /// everyone.
    /// </summary>
    [UserAuthorize]
    public class SolutionsController : DefaultController
    {
        public SolutionsController(IServiceContainer container) : base(container)
        {
        }

        /// <summary>
        /// Encoding.UTF8 emits a byte order mark, so the XML entries written through this field
        /// start with one. AddProjectConfiguration and AddTrigger use new UTF8Encoding(), which
        /// does not, and Encoding.GetBytes never adds a mark.
        /// </summary>
        Encoding Encoding = Encoding.UTF8;

        /// <summary>
        /// Shows the export selection page, optionally narrowed to one project group.
        /// </summary>
        public ActionResult Export(string group)
        {
            //Site Wide Setting for Non Admin to Export
            var nonAdminExport = Container.SettingsService.GetSetting<bool>(SettingKey.NonAdminExport);
            // The admin check only runs when non-admin export is switched off for the site.
            if (!nonAdminExport)
            {
                HttpContextHelper.AssertAdminPermissionCheck();
            }

            ViewData["MenuItem"] = TabPage.Projects.ToString();

            var executionContext = Container.SettingsService.GetSetting<string>(SettingKey.ExecutionContext);

            // Projects stays a deferred query ordered by Index, so the group filter below is added
            // to it before the view enumerates it.
            var model = new SolutionsViewModel
            {
                Projects = Container.DataService.ProjectGetList().OrderBy(o => o.Index).Select(p => new ProjectViewModel(TimeZoneManager, p, executionContext)),
            };

            if (!string.IsNullOrEmpty(group))
            {
                // The match ignores case, so "sales" selects projects in group "Sales"; a null or
                // empty group leaves every project listed.
                model.Projects = model.Projects.Where(p => group.Equals(p.Group, StringComparison.OrdinalIgnoreCase));
            }

            return View(model);
        }

        /// <summary>
        /// Builds the archive for the posted project IDs. A null projectid still produces an
        /// archive, containing empty dashboards.xml and groups.xml plus the template. The two flags
        /// add the connections folder and settings.xml.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [UserAuthorize]
        public ActionResult Export(int[] projectid, bool IncludeUserSettings, bool IncludeConnections)
        {
            //Site Wide Setting for Non Admin to Export
            var nonAdminExport = Container.SettingsService.GetSetting<bool>(SettingKey.NonAdminExport);
            if (!nonAdminExport)
            {
                HttpContextHelper.AssertAdminPermissionCheck();
            }

            ViewData["MenuItem"] = TabPage.Projects.ToString();

            //Filter based on the input.
            var projects = GetProjects(projectid);
            // Both the dashboard and group lookups load complete lists once, keyed by ID and by
            // name, so the helpers below can resolve each project's reference without another
            // query.
            var dashboards = GetDashboards(projects, Container.DataService.DashboardListGet().ToDictionary(k => k.ID));
            var groups = GetGroups(projects, Container.DataService.ProjectGroupsListGet().ToDictionary(k => k.Name));
            var triggers = GetTriggers(projects, Container.DataService);
            
            // Content and headers are cleared before the zip type and attachment name are set, so
            // nothing written earlier ends up in the download.
            Response.ClearContent();
            Response.ClearHeaders();
            Response.ContentType = "application/zip";
            Response.Headers["Content-Disposition"] = "attachment; filename=\"configuration.zip\"";
            using (var positionstream = new PositionWrapperStream(Response.OutputStream))
            {
                // leaveOpen is false, so disposing the archive also disposes the wrapper around
                // the response stream once every entry is written.
                using (var zip = new ZipArchive(positionstream, ZipArchiveMode.Create, false))
                {
                    // Triggers were deduplicated by ID, so a trigger shared by two exported
                    // projects becomes one file under triggers.
                    foreach (var trigger in triggers.Values)
                    {
                        AddTrigger(zip, trigger);
                    }

                    foreach (var project in projects)
                    {
                        AddProject(zip, project, dashboards);
                    }

                    //Include Connection Registry
                    if (IncludeConnections)
                    {
                        // The list call is followed by a full fetch per name; a name that no
                        // longer resolves is skipped rather than failing the export.
                        foreach (var connection in Container.DataService.RegistryListGet())
                        {
                            var fullconnection = Container.DataService.RegistryGet(connection.Name);
                            if (fullconnection != null)
                            {
                                // Each connection becomes connections/<key>.dsconn. The
                                // datasync.config written after the loop, at the archive root,
                                // points its ConnectionLibraryPath at that folder.
                                AddZipEntry(zip, ToValidFilename(fullconnection.Key + ".dsconn"), "connections", Encoding.GetBytes(fullconnection.Configuration));
                            }
                        }

                        //Manually add default connection file names
                        AddProjectConfiguration(zip, null, "connections");
                    }

                    // Dashboards
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // dashboards.xml lists only the dashboards referenced by the exported
                        // projects. Projects refer to them by Name, not ID.
                        var writer = new XmlTextWriter(ms, Encoding) { Formatting = Formatting.Indented };
                        writer.WriteStartDocument();
                        writer.WriteStartElement("Dashboards");
                        writer.WriteAttributeString("version", "5.0");
                        foreach (var item in dashboards.Values)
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
                        ms.Seek(0, SeekOrigin.Begin);
                        AddZipEntry(zip, "dashboards.xml", null, ms.ToArray());
                    }

                    // Groups
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // groups.xml likewise holds only the groups that exported projects belong
                        // to.
                        var writer = new XmlTextWriter(ms,Encoding) { Formatting = Formatting.Indented };
                        writer.WriteStartDocument();
                        writer.WriteStartElement("Groups");
                        writer.WriteAttributeString("version", "5.0");
                        foreach (var item in groups.Values)
                        {
                            writer.WriteStartElement("Group");
                            writer.WriteAttributeString("Name", item.Name);
                            writer.WriteAttributeString("Description", item.Description);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Flush();
                        ms.Seek(0, SeekOrigin.Begin);
                        AddZipEntry(zip, "groups.xml", null, ms.ToArray());
                    }

                    //User Setting
                    if (IncludeUserSettings)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            var writer = new XmlTextWriter(ms, Encoding) { Formatting = Formatting.Indented };
                            writer.WriteStartDocument();
                            writer.WriteStartElement("Settings");
                            writer.WriteAttributeString("version", "5.0");

                            // Only General, Password, Boolean and Int32 settings are written;
                            // every other setting type is left out of settings.xml.
                            foreach (var setting in Container.SettingsService.GetSettings().Where(s => s.Type == SettingType.General || s.Type == SettingType.Password || s.Type == SettingType.Boolean || s.Type == SettingType.Int32))
                            {
                                writer.WriteStartElement("Setting");
                                writer.WriteAttributeString("Name", setting.Name);
                                writer.WriteAttributeString("Description", setting.Description);
                                writer.WriteAttributeString("Type", setting.Type.ToString());
                                // The value goes in as escaped element text, not as an attribute.
                                writer.WriteString(setting.Value);
                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                            writer.Flush();
                            ms.Seek(0, SeekOrigin.Begin);
                            AddZipEntry(zip, "settings.xml", null, ms.ToArray());
                        }
                    }

                    // The blank project template is added last, whether or not any projects were
                    // selected.
                    AddProjectTemplate(zip);
                }
            }

            // The archive has already been written to the response, so no view is rendered.
            return new EmptyResult();
        }

        /// <summary>
        /// Keeps the posted order and skips IDs the data service cannot find; null input gives an
        /// empty list.
        /// </summary>
        List<Project> GetProjects(int[] ids)
        {
            var projects = new List<Project>();

            if (ids == null)
            {
                return projects;
            }

            foreach (int pid in ids)
            {
                var project = Container.DataService.ProjectGet(pid);
                if (project != null)
                {
                    projects.Add(project);
                }
            }

            return projects;
        }

        /// <summary>
        /// Returns the dashboards the projects point at, keyed by ID. For example, projects with
        /// dashboards 3, 3 and 7 yield two entries, and a dangling ID such as 9 is dropped.
        /// </summary>
        Dictionary<int, Dashboard> GetDashboards(IEnumerable<Project> projects, Dictionary<int, Dashboard> dashboards)
        {
            var items = new Dictionary<int, Dashboard>();
            foreach (var p in projects)
            {
                if (p.Dashboard.HasValue)
                {
                    if (dashboards.ContainsKey(p.Dashboard.Value))
                    {
                        items[p.Dashboard.Value] = dashboards[p.Dashboard.Value];
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Matches each project's Group against group names with the dictionary's default
        /// case-sensitive comparison, so "sales" does not find group "Sales". Projects without a
        /// group are ignored.
        /// </summary>
        Dictionary<string, ProjectGroup> GetGroups(IEnumerable<Project> projects, Dictionary<string, ProjectGroup> groups)
        {
            var items = new Dictionary<string, ProjectGroup>();
            foreach (var p in projects)
            {
                if (!string.IsNullOrEmpty(p.Group))
                {
                    if (groups.ContainsKey(p.Group))
                    {
                        items[p.Group] = groups[p.Group];
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// The per-project list is used only for IDs; TriggerGet loads each full trigger, including
        /// its configuration. The first copy of an ID wins, and later duplicates are skipped.
        /// </summary>
        Dictionary<int, Trigger> GetTriggers(IEnumerable<Project> projects, IDataService dataService)
        {
            var items = new Dictionary<int, Trigger>();
            foreach (var p in projects)
            {
                foreach (var item in dataService.TriggersGetListByProject(p.ID)) //triggers assigned to the project
                {
                    var trigger = dataService.TriggerGet(item.ID);
                    if (trigger != null)
                    {
                        if (!items.ContainsKey(trigger.ID))
                        {
                            items[trigger.ID] = trigger;
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Writes projects/&lt;name&gt;/project.xml holding the project fields, its steps with
        /// their configuration, and the names of its triggers.
        /// </summary>
        void AddProject(ZipArchive zip, Project project, Dictionary<int, Dashboard> dashboards)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                var writer = new XmlTextWriter(ms, Encoding) { Formatting = Formatting.Indented };
                writer.WriteStartDocument();
                writer.WriteStartElement("Project");
                writer.WriteAttributeString("version", "5.0");
                writer.WriteElementString("Index", project.Index.ToString());
                writer.WriteElementString("Name", project.Name);
                writer.WriteElementString("Description", project.Content1);
                writer.WriteElementString("Group", project.Group);
                // The dashboard is stored by name. An empty Dashboard element is written when the
                // project has none or its ID was not among the exported dashboards.
                writer.WriteElementString("Dashboard", project.Dashboard.HasValue && dashboards.ContainsKey(project.Dashboard.Value) ? dashboards[project.Dashboard.Value].Name : null);
                writer.WriteElementString("StartMode", project.StartMode.ToString());
                writer.WriteElementString("Enabled", project.Enabled.ToString());

                // Steps
                writer.WriteStartElement("Steps");
                foreach (var step in Container.DataService.StepGetList(project.ID))
                {
                    writer.WriteStartElement("Step");
                    writer.WriteElementString("Index", step.Index.ToString());
                    writer.WriteElementString("Name", step.Name);
                    writer.WriteElementString("Description", step.Content1);
                    writer.WriteElementString("Type", step.Type);
                    writer.WriteElementString("RunCondition", step.RunCondition.ToString());
                    writer.WriteElementString("DependencyName", step.DependencyName);
                    writer.WriteElementString("RetryCount", step.RetryCount.ToString());
                    writer.WriteElementString("SaveQueueFailure", step.SaveQueueFailure.ToString());
                    writer.WriteElementString("Enabled", step.Enabled.ToString());

                    writer.WriteStartElement("ConfigurationData");
                    // The step's type string is resolved by reflection, and TransformMessage is
                    // invoked on the handler with the configuration object deserialized for that
                    // type. Its string result is what gets exported.
                    var type = Type.GetType(step.Type);
                    StepHandler handler = StepHandlerFactory.GetHandler(Container, step.Type);
                    var data = DesignerHelper.GetDataTypeInstance(type, handler, step.ConfigurationData);
                    string message = type.InvokeMember("TransformMessage", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, handler, new[] { data }, CultureInfo.InvariantCulture) as string;
                    // For this handler type, the element only holds a file name. The transformed
                    // message becomes a separate projects/<project>/<step>.dsprj entry.
                    if (step.Type == "Belverel.Console.Handlers.DataSyncStepHandler, Belverel.Console.Handlers")
                    {
                        writer.WriteString(string.Format("{0}.dsprj", ToValidFilename(step.Name)));
                        AddZipEntry(zip, string.Format("{0}.dsprj", ToValidFilename(step.Name)), "projects\\" + ToValidFilename(project.Name), Encoding.GetBytes(message));
                    }
                    else
                    {
                        try
                        {
                            // Other handlers' messages are embedded as XML nodes. An empty message
                            // leaves the element empty, and LoadXml fails before anything is
                            // written, so the catch can still write the raw stored
                            // ConfigurationData as text.
                            if (!string.IsNullOrEmpty(message))
                            {
                                XmlDocument doc = new XmlDocument();
                                doc.LoadXml(message);
                                doc.WriteContentTo(writer);
                            }
                        }
                        catch (XmlException)
                        {
                            writer.WriteString(step.ConfigurationData);
                        }
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // Triggers
                writer.WriteStartElement("Triggers");
                // Triggers are referenced by name here; their definitions live in the triggers
                // folder.
                foreach (var item in Container.DataService.TriggersGetListByProject(project.ID))
                {
                    writer.WriteElementString("Trigger", item.Name);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                // ToValidFilename makes the project name usable as a folder, for example
                // "Daily/Load" becomes "Daily_Load".
                AddZipEntry(zip, "project.xml", "projects\\" + ToValidFilename(project.Name), ms.ToArray());
            }
        }

        /// <summary>
        /// Writes datasync.config under path, or at the archive root when path is null, naming
        /// librarypath as the connection folder.
        /// </summary>
        void AddProjectConfiguration(ZipArchive zip, string path, string librarypath)
        {
            var encoding = new UTF8Encoding();
            using (MemoryStream ms = new MemoryStream())
            {
                var writer = new XmlTextWriter(ms,encoding) { Formatting = Formatting.Indented }; //Force UTF8 Encoding here
                writer.WriteStartDocument();
                writer.WriteStartElement("Configuration");
                writer.WriteElementString("ConnectionLibraryPath", librarypath);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                AddZipEntry(zip, "datasync.config", path, ms.ToArray());
            }
        }

        /// <summary>
        /// Writes one trigger as triggers/&lt;name&gt;.xml with its configuration embedded as XML
        /// when it parses.
        /// </summary>
        void AddTrigger(ZipArchive zip, Trigger trigger)
        {
            var encoding = new UTF8Encoding();
            using (MemoryStream ms = new MemoryStream())
            {
                var writer = new XmlTextWriter(ms,encoding) { Formatting = Formatting.Indented };  //Force UTF8 Encoding here
                writer.WriteStartDocument();
                writer.WriteStartElement("Trigger");
                writer.WriteAttributeString("version", "5.0");
                writer.WriteElementString("Name", trigger.Name);
                writer.WriteElementString("Description", trigger.Content1);
                writer.WriteElementString("Type", trigger.Type);
                writer.WriteElementString("DependencyName", trigger.DependencyName);
                // Enabled is derived from Status, so any status other than Enabled exports as
                // False.
                writer.WriteElementString("Enabled", (trigger.Status == TriggerStatus.Enabled).ToString());
                writer.WriteStartElement("ConfigurationData");
                try
                {
                    if (!string.IsNullOrEmpty(trigger.ConfigurationData))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(trigger.ConfigurationData);
                        doc.WriteContentTo(writer);
                    }
                }
                catch (XmlException)
                {
                    // Unparseable configuration is kept as escaped text rather than dropped.
                    writer.WriteString(trigger.ConfigurationData);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                // The ".xml" suffix is appended before sanitizing; it contains no invalid
                // characters, so it survives unchanged.
                AddZipEntry(zip, ToValidFilename(trigger.Name+".xml"), "triggers", ms.ToArray());
            }
        }

        /// <summary>
        /// Adds a fixed blank project definition at the archive root as datasync-template.dsprj.
        /// </summary>
        void AddProjectTemplate(ZipArchive zip)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<Project Name=\"\" Version=\"\" SyncOption=\"SyncAtoB\" SyncFailOnError=\"True\" IgnoreCase=\"True\" IgnoreWhiteSpace=\"True\" IgnoreInvalidXmlChars=\"False\" OverrideSSLCheck=\"True\" EmptyStringAndNullAreEqual=\"False\">{0}", Environment.NewLine);
            sb.AppendLine("<Properties />");
            sb.AppendLine("</Project>");
            AddZipEntry(zip, "datasync-template.dsprj", null, Encoding.GetBytes(sb.ToString()));
        }

        /// <summary>
        /// Replaces every character that Path.GetInvalidFileNameChars reports with an underscore,
        /// so "A:B?" becomes "A_B_" on Windows. Null or empty input is returned as it is.
        /// </summary>
        string ToValidFilename(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var invalids = Path.GetInvalidFileNameChars();
                foreach (char invalid in invalids)
                {
                    value = value.Replace(invalid, '_');
                }
            }

            return value;
        }

        /// <summary>
        /// Joins path and fileName with Path.Combine, for example "projects\\Sales" and
        /// "project.xml" give "projects\\Sales\\project.xml", and drops a single leading backslash.
        /// A null or empty path puts the entry at the root.
        /// </summary>
        void AddZipEntry(ZipArchive zip, string fileName, string path, byte[] data)
        {
            var filePath = fileName;
            if (!string.IsNullOrEmpty(path))
            {
                filePath = Path.Combine(path, filePath);
                if (filePath.StartsWith("\\"))
                {
                    filePath = filePath.Substring(1);
                }
            }

            // Disposing the BinaryWriter also disposes the entry stream, which completes the entry
            // before the next one is created.
            using (BinaryWriter writer = new BinaryWriter(zip.CreateEntry(filePath).Open()))
            {
                writer.Write(data);
            }
        }

        /// <summary>
        /// Shows the upload page and warns when existing triggers, dashboards or projects share a
        /// name.
        /// </summary>
        [AdminAuthorize]
        public ActionResult Import()
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();
            var errors = new SolutionsImportPageViewModel();

            var triggersWithDuplicateNames = Container.DataService.TriggerGetList().GroupBy(g => g.Name)
                .Select(s => new { Name = s.Key, Count = s.Count() }).Where(w => w.Count > 1)
                .Select(p => p.Name).ToList();

            // Each check assigns ErrorSummary rather than appending to it. When several checks
            // fail, only the last message shows: projects over dashboards over triggers.
            if (triggersWithDuplicateNames.Any())
           {
                errors.ErrorSummary = $"To Import Projects you must maintain unique trigger names in your Ouvvi system. You have multiple triggers with the same name [{string.Join(", ", triggersWithDuplicateNames)}]. Please ensure all your Ouvvi Triggers have a unique name.";
            }

            var dashboardsWithDuplicateNames = Container.DataService.DashboardListGet().GroupBy(g => g.Name)
                .Select(s => new { Name = s.Key, Count = s.Count() }).Where(w => w.Count > 1)
                .Select(p => p.Name).ToList();

            if (dashboardsWithDuplicateNames.Any())
            {
                errors.ErrorSummary = $"To Import Projects you must maintain unique dashboard names in your Ouvvi system. You have multiple dashboards with the same name [{string.Join(", ", dashboardsWithDuplicateNames)}]. Please ensure all your Ouvvi Dashboards have a unique name.";
            }

            var projectsWithDuplicateNames = Container.DataService.ProjectGetList().GroupBy(g => g.Name)
                .Select(s => new { Name = s.Key, Count = s.Count() }).Where(w => w.Count > 1)
                .Select(p => p.Name).ToList();

            if (projectsWithDuplicateNames.Any())
            {
                errors.ErrorSummary = $"To Import Projects you must maintain unique project names in your Ouvvi system. You have multiple projects with the same name [{string.Join(", ", projectsWithDuplicateNames)}]. Please ensure all your Ouvvi Projects have a unique name.";
            }

            return View(errors);
        }

        /// <summary>
        /// Parses an uploaded archive and shows its contents and validation result for
        /// confirmation; nothing is imported yet.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        public ActionResult Import(HttpPostedFileBase file)
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();

            if (file == null)
            {
                ModelState.AddModelError("File", "File is required");
            }

            if (ModelState.IsValid)
            {
                // Only the file extension is checked. A non-zip upload falls through to an empty
                // model with no error added.
                if (file != null && IsZip(file))
                {
                    // Deserialize the configuration
                    var data = new byte[file.ContentLength];
                    file.InputStream.Read(data, 0, file.ContentLength);
                    // The client import version setting is passed to the parser together with the
                    // raw bytes.
                    var parser = SolutionFileParser.Parse(data, Container.SettingsService.GetSetting<int>(SettingKey.ClientImportVersion));
                    var validator = SolutionFileValidator.Validate(parser);
                    // Data carries the whole upload back to the page, so the confirming post can
                    // submit it to ImportComplete without another upload.
                    var model = new SolutionsImportPageViewModel
                    {
                        Data = data,
                        Settings = parser.Settings,
                        Projects = parser.Projects,
                        Triggers = parser.Triggers,
                        Dashboards = parser.Dashboards,
                        Groups = parser.Groups,
                        Connections = parser.Connections,
                        IsValid = validator.IsValid,
                        ValidationErrors = validator.ValidationErrors
                    };
                    return View(model);
                }
            }

            return View(new SolutionsImportPageViewModel());
        }

        /// <summary>
        /// Performs the import from the round-tripped bytes and the posted name lists, stamped with
        /// the current UTC time and user name, then returns to the projects page.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        public ActionResult ImportComplete(byte[] data, string[] dashboardname, string[] groupname, string[] projectname, string[] triggername, string[] settingname, string[] connectionname)
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();

            var importer = new SolutionFileImporter(Container, TimeZoneManager.UtcNow, HttpContextHelper.UserName);
            importer.Import(data, dashboardname, groupname, projectname, triggername, settingname, connectionname);

            return new RedirectResult(NavigateHelper.ToProjects);
        }

        /// <summary>
        /// Case-insensitive, so "config.ZIP" passes, but the content itself is not inspected.
        /// </summary>
        bool IsZip(HttpPostedFileBase file)
        {
            return Path.GetExtension(file.FileName).Equals(".zip", StringComparison.OrdinalIgnoreCase);
        }
    }
}
