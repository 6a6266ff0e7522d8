/*
 * Loads a packaged solution into the running system: a zip is unpacked into temporary storage, its
 * root folder is located, and its contents are parsed into dashboard, group, trigger, setting,
 * connection and project definitions. For each kind, only the names the caller lists are written.
 * Each one either updates the stored record with the same name, compared ignoring case, or adds a
 * new one. All reads and writes go through the data, settings and security services held by the
 * shared container. The import time and user given at construction are stamped on the audit fields
 * of what is written, and projects go last because they resolve dashboard and trigger links by
 * name against what is stored at that point.
 */
namespace Belverel.Console.Web.Library
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using Belverel.Console.Library;
    using Belverel.Console.Library.Configuration;
    using Belverel.Console.Library.Entities;
    using Belverel.Console.Library.Interfaces;

    public class SolutionFileImporter
    {
        /// <summary>
        /// Source of every service used here: DataService for dashboards, groups, triggers,
        /// registry connections, projects and steps; SettingsDataService and SettingsService for
        /// settings; SecurityService for setting values.
        /// </summary>
        private readonly IServiceContainer Container;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionFileImporter"/> class.
        /// </summary>
        /// <param name="containerService">The container service.</param>
        /// <param name="importDateTime">The import date time.</param>
        /// <param name="importUserName">Name of the import user.</param>
        public SolutionFileImporter(IServiceContainer containerService, DateTime importDateTime, string importUserName)
        {
            this.Container = containerService;
            this.ImportDateTime = importDateTime;
            this.ImportUsername = importUserName;
        }

        /// <summary>
        /// Written to the Created and Updated fields of triggers, connections, projects and steps;
        /// it is fixed per instance, so every record written by one importer carries the same time.
        /// </summary>
        private DateTime ImportDateTime;
        /// <summary>
        /// Written to the CreatedBy and UpdatedBy fields and passed with each project trigger link.
        /// </summary>
        private string ImportUsername;

        /// <summary>
        /// Imports the specified zip file.
        /// </summary>
        /// <param name="zipFile">The zip file.</param>
        /// <param name="dashboardname">The dashboard name.</param>
        /// <param name="groupname">The group name.</param>
        /// <param name="projectname">The project name.</param>
        /// <param name="triggername">The trigger name.</param>
        /// <param name="settingname">The setting name.</param>
        /// <param name="connectionname">The connection name.</param>
        public void Import(byte[] zipFile, string[] dashboardname, string[] groupname, string[] projectname, string[] triggername, string[] settingname, string[] connectionname)
        {
            // Each temp path gets an eight-digit hex name from the hash code of a fresh GUID, so
            // the folder and the zip file get separate names under the system temp directory.
            var importingDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().GetHashCode().ToString("X8"));
            var importingZip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().GetHashCode().ToString("X8") + ".zip");

            try
            {
                // Extract zip
                File.WriteAllBytes(importingZip, zipFile);
                Directory.CreateDirectory(importingDirectory);

                // The bytes are written to disk first because ZipFile.OpenRead takes a path, not a
                // byte array; the archive is then unpacked in full into the new folder.
                using (var zip = ZipFile.OpenRead(importingZip))
                {
                    zip.ExtractToDirectory(importingDirectory);
                }

                // Parsing starts at the folder FindRootFolder returns, so a zip that wraps
                // everything in one top-level folder parses the same as one that does not; the
                // parser also receives the WebServicesMaxSizeIndividualResult setting read as an
                // int.
                var parser = SolutionFileParser.Parse(FindRootFolder(importingDirectory), this.Container.SettingsService.GetSetting<int>(SettingKey.WebServicesMaxSizeIndividualResult));

                // Nothing is written to the store until parsing has finished; this overload then
                // hands the parsed definitions to the one that writes them.
                this.Import(parser, dashboardname, groupname, projectname, triggername, settingname, connectionname);
            }
            finally
            {
                // Both temporary paths are removed whether the import succeeds or throws, and the
                // folder is removed recursively with everything extracted into it.
                File.Delete(importingZip);
                Directory.Delete(importingDirectory, true);
            }
        }

        /// <summary>
        /// Imports the specified items.
        /// </summary>
        /// <param name="parser">The parser.</param>
        /// <param name="dashboardname">The dashboard name.</param>
        /// <param name="groupname">The group name.</param>
        /// <param name="projectname">The project name.</param>
        /// <param name="triggername">The trigger name.</param>
        /// <param name="settingname">The setting name.</param>
        /// <param name="connectionname">The connection name.</param>
        public void Import(SolutionFileParser parser, string[] dashboardname, string[] groupname, string[] projectname, string[] triggername, string[] settingname, string[] connectionname)
        {
            // Import Dashboards then Groups then Triggers then Projects so we can set depenendencies.

            this.ImportDashboards(parser.Dashboards, dashboardname);

            // Groups are written before projects, which carry their group name as a plain string.
            this.ImportGroups(parser.Groups, groupname);

            this.ImportTriggers(parser.Triggers, triggername);

            this.ImportSettings(parser.Settings, settingname);

            this.ImportConnections(parser.Connections, connectionname);

            // Settings and connections are also written before projects; ImportProjects reads the
            // dashboard and trigger lists afresh, so records added just above can be linked by
            // name.
            this.ImportProjects(parser.Projects, projectname);
        }

        /// <summary>
        /// Gets the affected project list.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <returns>IEnumerable&lt;Project&gt;.</returns>
        public IEnumerable<Project> GetAffectedProjectList(IEnumerable<SolutionProjectDefinition> items)
        {
            // Read-only: collects the stored projects that share a name, ignoring case, with an
            // incoming definition, in the order of the definitions, so a caller can see which
            // projects an import would overwrite; null or empty input returns an empty list
            // without reading the store.
            var exisiting = new List<Project>();

            if (items != null && items.Any())
            {
                // Keys ignore case, so a definition named "Daily" matches a stored "DAILY";
                // ToDictionary throws ArgumentException if two stored projects differ only in
                // case.
                var allProjects = this.Container.DataService.ProjectGetList().ToDictionary(k => k.Name, StringComparer.OrdinalIgnoreCase);

                foreach (var item in items)
                {
                    // Definitions with no stored match are left out, and a definition that appears
                    // twice adds the same project twice.
                    if (allProjects.TryGetValue(item.Name, out var existingProject))
                    {
                        exisiting.Add(existingProject);
                    }
                }
            }
            return exisiting;
        }

        /// <summary>
        /// Imports the projects.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="names">The names.</param>
        private void ImportProjects(IEnumerable<SolutionProjectDefinition> items, string[] names)
        {
            // A null or empty names array means no projects are imported, as in the other Import
            // methods; each listed name picks one definition from the file, and names not found
            // there are skipped.
            if (names != null && names.Any())
            {
                // Stored triggers keyed by name, used in the trigger loop below to turn each
                // definition's trigger names into trigger IDs.
                var projects = this.Container.DataService.TriggerGetList().ToDictionary(k => k.Name, StringComparer.OrdinalIgnoreCase);

                // Read here rather than earlier so that dashboards added by ImportDashboards in
                // the same run are found.
                var dashboards = this.Container.DataService.DashboardListGet().ToDictionary(k => k.Name, StringComparer.OrdinalIgnoreCase);

                var existingProjects = this.Container.DataService.ProjectGetList().ToDictionary(k => k.Name, StringComparer.OrdinalIgnoreCase);

                foreach (var name in names)
                {
                    // SingleOrDefault throws InvalidOperationException if the file holds two
                    // projects whose names match this one ignoring case.
                    var item = items.Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

                    if (item != null)
                    {
                        // A stored project with the same name, ignoring case, is updated in place;
                        // otherwise a new one is added, and both paths then reach the trigger
                        // loop.
                        if (existingProjects.TryGetValue(name, out Project existingItem))
                        {
                            // The list entry is replaced by a fresh ProjectGet by ID before fields
                            // are copied onto it and saved.
                            existingItem = this.Container.DataService.ProjectGet(existingItem.ID);
                            existingItem.Index = item.Index;
                            existingItem.Group = item.Group;
                            // The dashboard link is cleared first and set again only if the
                            // definition names a stored dashboard, so an empty or unknown
                            // dashboard name leaves the project with no dashboard.
                            existingItem.Dashboard = null;
                            // Name is copied from the file, so the stored name takes the file's
                            // casing.
                            existingItem.Name = item.Name;
                            existingItem.Content1 = item.Description;
                            existingItem.StartMode = item.StartMode;
                            existingItem.Enabled = item.Enabled;
                            existingItem.Updated = this.ImportDateTime;
                            existingItem.UpdatedBy = this.ImportUsername;

                            if (!string.IsNullOrEmpty(item.Dashboard) && dashboards.TryGetValue(item.Dashboard, out Dashboard dashboard))
                            {
                                existingItem.Dashboard = dashboard.ID;
                            }

                            this.Container.DataService.ProjectUpdateMetaData(existingItem);

                            // Steps are synced only after the project metadata is saved, keyed by
                            // the stored project ID.
                            this.ImportSteps(item.Steps, existingItem.ID);
                        }
                        else
                        {
                            // A new project takes the import time and user for both its Created
                            // and Updated pairs.
                            var newProject = new Project
                            {
                                Index = item.Index,
                                Group = item.Group,
                                Dashboard = null,
                                Name = item.Name,
                                Content1 = item.Description,
                                StartMode = item.StartMode,
                                Enabled = item.Enabled,
                                Created = this.ImportDateTime,
                                CreatedBy = this.ImportUsername,
                                Updated = this.ImportDateTime,
                                UpdatedBy = this.ImportUsername,
                            };

                            if (!string.IsNullOrEmpty(item.Dashboard) && dashboards.TryGetValue(item.Dashboard, out Dashboard dashboard))
                            {
                                newProject.Dashboard = dashboard.ID;
                            }

                            this.Container.DataService.ProjectAdd(newProject);

                            // We can't set the Index like this in the add project above.
                            newProject.Index = item.Index;
                            this.Container.DataService.ProjectUpdateMetaData(newProject);

                            // Steps are synced against newProject.ID after the project has been
                            // added and its metadata saved.
                            this.ImportSteps(item.Steps, newProject.ID);

                            // Pointing existingItem at the new project lets the trigger loop below
                            // work the same way for both branches.
                            existingItem = newProject;
                        }

                        // Update Triggers
                        foreach (var tname in item.Triggers)
                        {
                            // Trigger names that are not stored are skipped; each one found is
                            // linked with ProjectTriggerAdd and stamped with the import user and
                            // time. Links are only added here, never removed.
                            if (projects.TryGetValue(tname, out Trigger t))
                            {
                                this.Container.DataService.ProjectTriggerAdd(existingItem.ID, t.ID, this.ImportUsername, this.ImportDateTime);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports the steps.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="id">The id.</param>
        private void ImportSteps(IEnumerable<SolutionProjectStepDefinition> items, int id)
        {
            this.Container.DataService.ProjectGet(id);

            // Stored steps of project id; each is either updated from a matching definition or
            // deleted at the end.
            var existingSteps = this.Container.DataService.StepGetList(id);

            // Tracks which stored steps are still unmatched; keys are exact names, and
            // ToDictionary throws ArgumentException if two stored steps share one.
            var existingStepsDict = existingSteps.ToDictionary(k => k.Name);

            foreach (var item in items)
            {
                // Matching ignores case, and the stored step keeps its ID and its own name casing,
                // which is not overwritten below; SingleOrDefault throws if two stored steps
                // match.
                var existingItem = existingSteps.Where(p => p.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

                if (existingItem != null)
                {
                    // The stored name is the dictionary key. Example: stored steps A and B, file
                    // steps A and C: A is updated, C is added, and B is deleted after the loop.
                    existingStepsDict.Remove(existingItem.Name);

                    // Re-read by ID so the full stored step is updated rather than the list entry.
                    existingItem = this.Container.DataService.StepGet(existingItem.ID);
                    existingItem.ProjectID = id;
                    existingItem.Index = item.Index;
                    existingItem.Content1 = item.Description;
                    existingItem.Type = item.Type;
                    existingItem.RunCondition = item.RunCondition;
                    existingItem.DependencyName = item.DependencyName;
                    existingItem.RetryCount = item.RetryCount;
                    existingItem.SaveQueueFailure = item.SaveQueueFailure;
                    existingItem.Enabled = item.Enabled;
                    existingItem.ConfigurationData = item.ConfigurationData;
                    existingItem.Updated = this.ImportDateTime;
                    existingItem.UpdatedBy = this.ImportUsername;

                    this.Container.DataService.StepUpdateMetaData(existingItem);
                }
                else
                {
                    // A new step takes its name from the file and both audit pairs from the
                    // import.
                    var newStep = new ProjectStep
                    {
                        ProjectID = id,
                        Name = item.Name,
                        Index = item.Index,
                        Content1 = item.Description,
                        Type = item.Type,
                        RunCondition = item.RunCondition,
                        DependencyName = item.DependencyName,
                        RetryCount = item.RetryCount,
                        SaveQueueFailure = item.SaveQueueFailure,
                        Enabled = item.Enabled,
                        ConfigurationData = item.ConfigurationData,
                        Created = this.ImportDateTime,
                        CreatedBy = this.ImportUsername,
                        Updated = this.ImportDateTime,
                        UpdatedBy = this.ImportUsername
                    };

                    this.Container.DataService.StepAdd(newStep);

                    // We can't set the Index like this in the add project above.
                    newStep.Index = item.Index;
                    this.Container.DataService.StepUpdateMetaData(newStep);
                }
            }

            // We need to delete any steps which are still in Steps Dict because they must no longer exist in the import file.
            foreach (var stepId in existingStepsDict.Select(p => p.Value.ID).ToArray())
            {
                // The IDs were copied to an array first; each step is fetched again and deleted
                // only if StepGet still returns it.
                var existingStep = this.Container.DataService.StepGet(stepId);

                if (existingStep != null)
                {
                    this.Container.DataService.StepDelete(existingStep);
                }
            }
        }

        /// <summary>
        /// Imports the dashboards.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="names">The names.</param>
        private void ImportDashboards(IEnumerable<SolutionDashboardDefinition> items, string[] names)
        {
            if (names != null && names.Any())
            {
                // Dashboards are matched by name ignoring case; an update changes only Description
                // and DefaultView, so the stored name and its casing stay.
                var existingDashdoards = this.Container.DataService.DashboardListGet().ToDictionary(k => k.Name, StringComparer.OrdinalIgnoreCase);

                foreach (var name in names)
                {
                    var item = items.Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

                    if (item != null)
                    {
                        if (existingDashdoards.TryGetValue(name, out Dashboard existingItem))
                        {
                            existingItem.Description = item.Description;
                            existingItem.DefaultView = item.DefaultView;

                            this.Container.DataService.DashboardUpdate(existingItem);
                        }
                        else
                        {
                            // New dashboards get no audit fields, unlike triggers, connections,
                            // projects and steps.
                            this.Container.DataService.DashboardAdd(new Dashboard
                            {
                                Name = item.Name,
                                Description = item.Description,
                                DefaultView = item.DefaultView
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports the Groups.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="names">The names.</param>
        private void ImportGroups(IEnumerable<SolutionGroupDefinition> items, string[] names)
        {
            if (names != null && names.Any())
            {
                // Groups are matched by name ignoring case, and only Description changes on
                // update.
                var existingGroups = this.Container.DataService.ProjectGroupsListGet().ToDictionary(k => k.Name, StringComparer.OrdinalIgnoreCase);

                foreach (var name in names)
                {
                    var item = items.Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

                    if (item != null)
                    {
                        if (existingGroups.TryGetValue(name, out ProjectGroup existingItem))
                        {
                            existingItem.Description = item.Description;

                            this.Container.DataService.ProjectGroupsUpdate(existingItem);
                        }
                        else
                        {
                            this.Container.DataService.ProjectGroupsAdd(new ProjectGroup
                            {
                                Name = item.Name,
                                Description = item.Description
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports the triggers.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="names">The names.</param>
        private void ImportTriggers(IEnumerable<SolutionTriggerDefinition> items, string[] names)
        {
            if (names != null && names.Any())
            {
                // Stored triggers are read once before the loop, so a name listed twice in names
                // and not yet stored is added twice.
                var existingTriggers = this.Container.DataService.TriggerGetList().ToDictionary(k => k.Name, StringComparer.OrdinalIgnoreCase);

                foreach (var name in names)
                {
                    var item = items.Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

                    if (item != null)
                    {
                        if (existingTriggers.TryGetValue(name, out Trigger existingItem))
                        {
                            existingItem.Content1 = item.Description;
                            existingItem.Type = item.DataType;
                            existingItem.DependencyName = item.DependencyName;
                            // The file's Enabled flag maps onto TriggerStatus: true gives Enabled,
                            // false gives Disabled, and any other stored status is overwritten.
                            existingItem.Status = item.Enabled ? TriggerStatus.Enabled : TriggerStatus.Disabled;
                            // ConfigurationXml from the file is stored as ConfigurationData.
                            existingItem.ConfigurationData = item.ConfigurationXml;
                            existingItem.Updated = this.ImportDateTime;
                            existingItem.UpdatedBy = this.ImportUsername;

                            this.Container.DataService.TriggerUpdateMetaData(existingItem);
                        }
                        else
                        {
                            this.Container.DataService.TriggerAdd(new Trigger
                            {
                                Name = item.Name,
                                Content1 = item.Description,
                                Type = item.DataType,
                                DependencyName = item.DependencyName,
                                Status = item.Enabled ? TriggerStatus.Enabled : TriggerStatus.Disabled,
                                ConfigurationData = item.ConfigurationXml,
                                Created = this.ImportDateTime,
                                CreatedBy = this.ImportUsername,
                                Updated = this.ImportDateTime,
                                UpdatedBy = this.ImportUsername
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports the settings.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="names">The names.</param>
        private void ImportSettings(IEnumerable<SolutionSettingDefinition> items, string[] names)
        {
            if (names != null && names.Any())
            {
                // Settings come from SettingsDataService rather than DataService and are looked up
                // below with TryGetValue using the name as listed.
                var existingSettings = this.Container.SettingsDataService.SettingsGet();

                foreach (var name in names)
                {
                    var item = items.Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

                    if (item != null)
                    {
                        // Types other than the two cases below store the file value unchanged.
                        string value = item.Value;

                        // We need to encrypt values marked as encrypted and also clean up safe passwords on connections.
                        switch (item.Type)
                        {
                            case SettingType.Connection:
                                // For Connection settings, the stored value is the
                                // SafeConnectionString of a SecureSqlConnectionString built from
                                // the security service and the file value.
                                value = new SecureSqlConnectionString(this.Container.SecurityService, value).SafeConnectionString;
                                break;
                            case SettingType.EncryptString:
                                // For EncryptString, GetEncryptedString is applied to the file
                                // value first, and its result is passed to EncryptString.
                                value = this.Container.SecurityService.EncryptString(this.Container.SecurityService.GetEncryptedString(value));
                                break;

                            default:
                                break;
                        }

                        if (existingSettings.TryGetValue(name, out Setting existingItem))
                        {
                            // Both branches save through SettingsSave; an update keeps the stored
                            // name and replaces the type, description and value.
                            existingItem.Type = item.Type;
                            existingItem.Description = item.Description;
                            existingItem.Value = value;

                            this.Container.SettingsDataService.SettingsSave(existingItem);
                        }
                        else
                        {
                            this.Container.SettingsDataService.SettingsSave(new Setting
                            {
                                Name = item.Name,
                                Type = item.Type,
                                Description = item.Description,
                                Value = value
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports the Connections.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="names">The names.</param>
        private void ImportConnections(IEnumerable<SolutionConnectionDefinition> items, string[] names)
        {
            if (names != null && names.Any())
            {
                // Connections are registry items, matched by name ignoring case.
                var existingConnections = this.Container.DataService.RegistryListGet().ToDictionary(k => k.Name, StringComparer.OrdinalIgnoreCase);

                foreach (var name in names)
                {
                    var item = items.Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

                    if (item != null)
                    {
                        if (existingConnections.TryGetValue(name, out RegistryItem existingItem))
                        {
                            // An update replaces DataType, Configuration and the Updated pair,
                            // keeping the stored Name and Description, while a new item takes its
                            // Description from the file.
                            existingItem.DataType = item.DataType;
                            existingItem.Configuration = item.ConfigurationXml;
                            existingItem.Updated = this.ImportDateTime;
                            existingItem.UpdatedBy = this.ImportUsername;

                            this.Container.DataService.RegistryUpdate(existingItem);
                        }
                        else
                        {
                            this.Container.DataService.RegistryAdd(new RegistryItem
                            {
                                Name = item.Name,
                                Description = item.Description,
                                DataType = item.DataType,
                                Configuration = item.ConfigurationXml,
                                Created = this.ImportDateTime,
                                CreatedBy = this.ImportUsername,
                                Updated = this.ImportDateTime,
                                UpdatedBy = this.ImportUsername
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks down from the extraction folder to the folder the parser should start at. It stops
        /// at the first folder that holds any files, has more than one subfolder, or has a
        /// subfolder named exactly "projects" (case-sensitive). Otherwise it enters the only
        /// subfolder. Example: a zip holding only export/projects/... unpacks to a folder with one
        /// subfolder, export, and no files, so it recurses into export, finds projects there, and
        /// returns export's path.
        /// </summary>
        private static string FindRootFolder(string path)
        {
            var d = new DirectoryInfo(path);
            var dirs = d.GetDirectories();

            // Found files, assume a single layer zip
            if (d.GetFiles().Length > 0)
            {
                return path;
            }

            // Found multiple root folders, return the root.
            if (dirs.Length > 1)
            {
                return path;
            }

            // Found known root folder.
            if (dirs.Any(p => p.Name == "projects"))
            {
                return path;
            }

            // Decend all folders to find root.
            foreach (var s in d.GetDirectories())
            {
                // Reached only when there is exactly one subfolder, so the loop returns on its
                // first pass.
                return FindRootFolder(s.FullName);
            }

            // A folder with no files and no subfolders ends the search at itself.
            return path;
        }
    }
}
