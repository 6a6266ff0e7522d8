/*
 * Turns a solution package, either a zip archive or an already unpacked folder, into in-memory
 * lists of settings, dashboards, groups, projects, triggers and connections. The byte-array entry
 * point extracts the archive to a temporary folder and finds the real solution root. It then hands
 * that path to the folder entry point, which calls one private reader per file kind and fills the
 * new instance's lists in a fixed order. Each reader streams its XML with XmlReader and copies
 * values into strings, numbers, flags and enums, so the result keeps nothing tied to the temporary
 * files once they are deleted. A project folder without a project.xml falls back to building a
 * serial project from the .dsprj files it holds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library
{
    /// <summary>
    /// Each Parse call creates a new instance, and the private readers only append to its lists, so
    /// running a reader twice on one instance would add the same entries again.
    /// </summary>
    public class SolutionFileParser
    {
        /// <summary>
        /// Filled from the Setting elements of settings.xml. Every list starts empty rather than
        /// null, so a package that lacks a file or folder still gives the validator collections it
        /// can enumerate.
        /// </summary>
        public IList<SolutionSettingDefinition> Settings { get; set; } = new List<SolutionSettingDefinition>();

        /// <summary>
        /// One entry per Dashboard element in dashboards.xml, built from its attributes only.
        /// </summary>
        public IList<SolutionDashboardDefinition> Dashboards { get; set; } = new List<SolutionDashboardDefinition>();

        /// <summary>
        /// One entry per Group element in groups.xml; only the name and description attributes are
        /// read.
        /// </summary>
        public IList<SolutionGroupDefinition> Groups { get; set; } = new List<SolutionGroupDefinition>();

        /// <summary>
        /// One entry per subfolder of projects, whether it holds a project.xml or only .dsprj
        /// files; a subfolder with neither still adds a project with no steps.
        /// </summary>
        public IList<SolutionProjectDefinition> Projects { get; set; } = new List<SolutionProjectDefinition>();

        /// <summary>
        /// One entry per .xml file lying directly in the triggers folder.
        /// </summary>
        public IList<SolutionTriggerDefinition> Triggers { get; set; } = new List<SolutionTriggerDefinition>();

        /// <summary>
        /// One entry per .dsconn file lying directly in the connections folder, each carrying that
        /// file's full text.
        /// </summary>
        public IList<SolutionConnectionDefinition> Connections { get; set; } = new List<SolutionConnectionDefinition>();

        /// <summary>
        /// Takes the raw bytes of a zip archive. defaultStepRetryCount becomes the RetryCount of
        /// every parsed step that does not set its own.
        /// </summary>
        public static SolutionFileParser Parse(Byte[] zipFile, int defaultStepRetryCount)
        {
            // Both names come from a fresh GUID's hash written as eight hexadecimal digits; one is
            // used as the extraction folder and the other as the archive copy.
            var tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().GetHashCode().ToString("X8"));
            var tempZipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().GetHashCode().ToString("X8") + ".zip");

            try
            {
                // ZipFile.OpenRead works from a path, so the bytes are written to disk first.
                File.WriteAllBytes(tempZipPath, zipFile);

                Directory.CreateDirectory(tempPath);

                // The archive handle is disposed before parsing starts, which releases the file so
                // the finally block can delete it.
                using (var file = ZipFile.OpenRead(tempZipPath))
                {
                    file.ExtractToDirectory(tempPath);
                }

                // Archives often wrap the solution in extra top-level folders, and FindRootFolder
                // walks past them before the folder parser runs.
                return Parse(FindRootFolder(tempPath), defaultStepRetryCount);
            }
            finally
            {
                // Cleanup runs only after Parse has returned its fully built result, so every
                // value it holds has already been read out of the extracted files.
                System.IO.File.Delete(tempZipPath);
                Directory.Delete(tempPath, true);
            }
        }

        /// <summary>
        /// Builds a new result from a solution folder on disk. Each section is optional and stays
        /// empty when its file or folder is missing.
        /// </summary>
        public static SolutionFileParser Parse(String path, int defaultStepRetryCount)
        {
            var result = new SolutionFileParser();

            var solutionFolder = new DirectoryInfo(path); ;

            // Root-level files are read first, then each folder in turn. Lists keep the order in
            // which files are met, and nothing is sorted here apart from the per-project .dsprj
            // ordering.
            result.ParseSettings(solutionFolder.FullName);
            result.ParseDashboards(solutionFolder.FullName);
            result.ParseGroups(solutionFolder.FullName);

            var projectFolder = new DirectoryInfo(Path.Combine(solutionFolder.FullName, "projects"));

            if (projectFolder.Exists)
            {
                // Each immediate subfolder becomes one project; files lying directly in projects
                // are ignored.
                foreach (var directoryInfo in projectFolder.GetDirectories())
                {
                    result.ParseProject(directoryInfo.FullName, defaultStepRetryCount);
                }
            }

            var triggerFolder = new DirectoryInfo(Path.Combine(solutionFolder.FullName, "triggers"));

            if (triggerFolder.Exists)
            {
                // Only .xml files directly inside triggers are read; subfolders are not searched.
                foreach (var file in triggerFolder.GetFiles("*.xml"))
                {
                    result.ParseTrigger(file.FullName);
                }
            }

            var connectionFolder = new DirectoryInfo(Path.Combine(solutionFolder.FullName, "connections"));

            if (connectionFolder.Exists)
            {
                // Connections must carry the .dsconn extension; other files in the folder are
                // skipped.
                foreach (var file in connectionFolder.GetFiles("*.dsconn"))
                {
                    result.ParseConnection(file.FullName);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads settings.xml and turns each Setting element into a definition. The element's
        /// attributes give the name, description and type, and its text content gives the value.
        /// </summary>
        private void ParseSettings(String path)
        {
            var filename = Path.Combine(path, "settings.xml");

            if (File.Exists(filename))
            {
                using (var reader = XmlReader.Create(filename))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Settings" &&
                                reader["version"] != null)
                            {
                                var fileVersion = Convert.ToDouble(reader["version"], CultureInfo.InvariantCulture);
                            }
                            
                            if (reader.Name == "Setting")
                            {
                                var setting = new SolutionSettingDefinition();

                                // Attribute names are lower-cased before matching, so Name and
                                // name both work, while the element names above are matched
                                // case-sensitively.
                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name.ToLowerInvariant())
                                    {
                                        case "name": setting.Name = reader.Value; break;
                                        case "description": setting.Description = reader.Value; break;
                                        // Enum.Parse ignores case here, but it throws for a value
                                        // that is not a SettingType member, which aborts the whole
                                        // parse.
                                        case "type": setting.Type = (SettingType)Enum.Parse(typeof(SettingType), reader.Value, true); break;
                                    }
                                }

                                // After the attribute loop the reader sits on the last attribute.
                                // MoveToContent returns it to the owning Setting element so the
                                // element's content can be read.
                                reader.MoveToContent();

                                // Reading through a subtree leaves the outer loop at the Setting
                                // end tag afterwards. ReadElementContentAsString returns the text,
                                // gives an empty string for an empty element, and throws if the
                                // element has child elements.
                                using (var settingSubtree = reader.ReadSubtree())
                                {
                                    settingSubtree.MoveToContent();
                                    setting.Value = settingSubtree.ReadElementContentAsString();
                                }

                                Settings.Add(setting);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads dashboards.xml. Only the attributes of each Dashboard element are used; any
        /// content inside it is passed over by the outer loop.
        /// </summary>
        private void ParseDashboards(String path)
        {
            var filename = Path.Combine(path, "dashboards.xml");

            if (File.Exists(filename))
            {
                using (var reader = XmlReader.Create(filename))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Dashboards" &&
                                reader["version"] != null)
                            {
                                var fileVersion = Convert.ToDouble(reader["version"], CultureInfo.InvariantCulture);
                            }
                            
                            if (reader.Name == "Dashboard")
                            {
                                var dashboard = new SolutionDashboardDefinition();

                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name.ToLowerInvariant())
                                    {
                                        case "name": dashboard.Name = reader.Value; break;
                                        case "description": dashboard.Description = reader.Value; break;
                                        // defaultview is matched case-insensitively against
                                        // DashboardView, and an unknown value throws.
                                        case "defaultview": dashboard.DefaultView = (DashboardView)Enum.Parse(typeof(DashboardView), reader.Value, true); break;
                                    }
                                }

                                // A Dashboard without a name attribute is still added, with a null
                                // Name that the validator reports.
                                Dashboards.Add(dashboard);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads groups.xml the same way dashboards are read: one definition per Group element,
        /// taken from its name and description attributes.
        /// </summary>
        private void ParseGroups(String path)
        {
            var filename = Path.Combine(path, "groups.xml");

            if (File.Exists(filename))
            {
                using (var reader = XmlReader.Create(filename))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Groups" &&
                                reader["version"] != null)
                            {
                                var fileVersion = Convert.ToDouble(reader["version"], CultureInfo.InvariantCulture);
                            }

                            if (reader.Name == "Group")
                            {
                                var item = new SolutionGroupDefinition();

                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name.ToLowerInvariant())
                                    {
                                        case "name": item.Name = reader.Value; break;
                                        case "description": item.Description = reader.Value; break;
                                    }
                                }

                                Groups.Add(item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses one project subfolder. When project.xml exists, child elements of Project fill a
        /// single definition. Steps and Triggers are read through nested subtrees, so their own
        /// Name, Index, Enabled and Description children never reach the project-level switch.
        /// Without project.xml the folder goes to the .dsprj fallback.
        /// </summary>
        private void ParseProject(String path, int defaultStepRetryCount)
        {
            var filename = Path.Combine(path, "project.xml");

            if (File.Exists(filename))
            {
                // One definition per file: if project.xml held several Project elements, later
                // values would overwrite earlier ones and all their steps would land in this one
                // project.
                var project = new SolutionProjectDefinition();

                using (var reader = XmlReader.Create(filename))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Projects" &&
                                reader["version"] != null)
                            {
                                var fileVersion = Convert.ToDouble(reader["version"], CultureInfo.InvariantCulture);
                            }

                            if (reader.Name == "Project")
                            {
                                using (var subtree = reader.ReadSubtree())
                                {
                                    while (subtree.Read())
                                    {
                                        switch (reader.Name)
                                        {
                                            // ReadElementContentAsInt throws when Index is not a
                                            // whole number, so a malformed index stops the parse.
                                            case "Index": project.Index = subtree.ReadElementContentAsInt(); break;
                                            case "Group": project.Group = subtree.ReadElementContentAsString(); break;
                                            case "Name": project.Name = subtree.ReadElementContentAsString(); break;
                                            case "Description": project.Description = subtree.ReadElementContentAsString(); break;
                                            case "StartMode":
                                                project.StartMode = (ProjectStartMode)Enum.Parse(typeof(ProjectStartMode), subtree.ReadElementContentAsString(), true);
                                                break;
                                            case "Enabled":
                                                {
                                                    // Unlike the step-level Enabled, a value that cannot
                                                    // be parsed is ignored here. 'yes' leaves Enabled as
                                                    // the new definition set it, while 'True' or 'false'
                                                    // are accepted in any case.
                                                    var value = subtree.ReadElementContentAsString();
                                                    if (bool.TryParse(value, out var _result))
                                                    {
                                                        project.Enabled = _result;
                                                    }
                                                    break;
                                                }
                                            case "Dashboard": project.Dashboard = subtree.ReadElementContentAsString(); break;
                                            case "Steps":
                                                // The nested subtree limits the Step search to this
                                                // Steps element and hands control back to the
                                                // project loop at its end tag.
                                                using (var stepaubtree = subtree.ReadSubtree())
                                                {
                                                    while (stepaubtree.Read())
                                                    {
                                                        if (stepaubtree.NodeType == XmlNodeType.Element)
                                                        {
                                                            if (stepaubtree.Name == "Step")
                                                            {
                                                                // Each step starts from the default retry count, so
                                                                // a step without a RetryCount element still has one;
                                                                // an explicit RetryCount element later overwrites
                                                                // it.
                                                                var step = new SolutionProjectStepDefinition
                                                                {
                                                                    RetryCount = defaultStepRetryCount
                                                                };

                                                                using (var stepSubTree = stepaubtree.ReadSubtree())
                                                                {
                                                                    while (stepSubTree.Read())
                                                                    {
                                                                        switch (stepSubTree.Name)
                                                                        {
                                                                            case "Index": step.Index = stepSubTree.ReadElementContentAsInt(); break;
                                                                            case "Name": step.Name = stepSubTree.ReadElementContentAsString(); break;
                                                                            case "Description": step.Description = stepSubTree.ReadElementContentAsString(); break;
                                                                            case "Type": step.Type = stepSubTree.ReadElementContentAsString(); break;
                                                                            case "RunCondition":
                                                                                step.RunCondition = (RunCondition)Enum.Parse(typeof(RunCondition), stepSubTree.ReadElementContentAsString(), true);
                                                                                break;
                                                                            case "ConfigurationData":
                                                                                // ReadInnerXml consumes the whole element and keeps
                                                                                // any markup inside it as text, so nested elements
                                                                                // named Name or Index never reach this switch.
                                                                                // Trimming lets a plain reference such as '
                                                                                // Orders.dsprj ' be recognised by its extension.
                                                                                var localProjectFile = stepSubTree.ReadInnerXml()?.Trim();

                                                                                //This should handle older solution content on 6.1.0 and DataSyncStepHandler where we read strings.
                                                                                if (localProjectFile != null && localProjectFile.EndsWith(".dsprj", StringComparison.OrdinalIgnoreCase))
                                                                                {
                                                                                    // The reference is resolved against the project
                                                                                    // folder: Orders.dsprj in projects/Sales becomes
                                                                                    // projects/Sales/Orders.dsprj, and that file's
                                                                                    // formatted XML replaces the reference. If the file
                                                                                    // is absent, the bare name is kept as the
                                                                                    // configuration.
                                                                                    var localProjectFilePath = Path.Combine(path, localProjectFile);

                                                                                    if (File.Exists(localProjectFilePath))
                                                                                    {
                                                                                        step.ConfigurationData = ReadDataSyncProjectFile(localProjectFilePath);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        step.ConfigurationData = localProjectFile;
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // Any other content, including inline XML, is stored
                                                                                    // as read.
                                                                                    step.ConfigurationData = localProjectFile;
                                                                                }
                                                                                break;
                                                                            case "DependencyName": step.DependencyName = stepSubTree.ReadElementContentAsString(); break;
                                                                            case "RetryCount": step.RetryCount = stepSubTree.ReadElementContentAsInt(); break;
                                                                            case "SaveQueueFailure":
                                                                                // Boolean.Parse accepts True or False in any case
                                                                                // and throws on anything else, as does the Enabled
                                                                                // case below, so here an invalid value stops the
                                                                                // parse instead of being ignored.
                                                                                step.SaveQueueFailure = Boolean.Parse(stepSubTree.ReadElementContentAsString());
                                                                                break;
                                                                            case "Enabled":
                                                                                step.Enabled = Boolean.Parse(stepSubTree.ReadElementContentAsString());
                                                                                break;
                                                                        }
                                                                    }
                                                                }

                                                                // The step is added even when none of its child
                                                                // elements matched, leaving its fields as first set
                                                                // apart from RetryCount.
                                                                project.Steps.Add(step);
                                                            }
                                                        }
                                                    }
                                                }

                                                break;
                                            case "Triggers":
                                                // Trigger entries are kept as plain name strings.
                                                // The validator checks only their presence and
                                                // length, not whether a matching trigger file
                                                // exists.
                                                using (var stepaubtree = subtree.ReadSubtree())
                                                {
                                                    while (stepaubtree.Read())
                                                    {
                                                        if (stepaubtree.NodeType == XmlNodeType.Element)
                                                        {
                                                            if (stepaubtree.Name == "Trigger")
                                                            {
                                                                project.Triggers.Add(stepaubtree.ReadElementContentAsString());
                                                            }
                                                        }
                                                    }
                                                }
                                                break;
                                        } 
                                    }
                                }
                            }
                        }
                    }
                }

                // Added once per file, after the whole document has been read.
                Projects.Add(project);
            }
            else
            {
                // Without project.xml the folder is treated as a set of .dsprj files.
                ParseProjectFromDSProjects(path, defaultStepRetryCount);
            }
            
        }

        /// <summary>
        /// This handles version 6.1.1 style folders of projects.
        /// Each child folder of the projects folder is treated as a project.
        /// Each Folder contains DSPRJ files in the folder.
        /// The DSPRJ files are read in the order "A-Z".
        /// Each dsprj file creates one DataSync step.
        /// </summary>
        private void ParseProjectFromDSProjects(String path, int defaultStepRetryCount)
        {
            var folder = new DirectoryInfo(path);

            var files = folder.GetFiles("*.dsprj");

            // The folder name becomes the project name, the start mode is serial and the project
            // is enabled; no group or dashboard is set.
            var project = new SolutionProjectDefinition
            {
                Name = folder.Name,
                StartMode = ProjectStartMode.Serial,
                Enabled = true
            };

            var stepCount = 0;
            
            // OrderBy uses the default string comparer, which follows the current culture, so the
            // order can differ from a strict ordinal sort for mixed-case or accented names.
            foreach (var file in files.OrderBy(p => p.Name))
            {
                var step = new SolutionProjectStepDefinition
                {
                    Index = ++stepCount,
                    Name = Path.GetFileNameWithoutExtension(file.Name),
                    Type = "Belverel.Console.Handlers.DataSyncStepHandler, Belverel.Console.Handlers",
                    RunCondition = RunCondition.OnSuccess,
                    RetryCount = defaultStepRetryCount,
                    SaveQueueFailure = false,
                    Enabled = true,
                    ConfigurationData = ReadDataSyncProjectFile(file.FullName)
                };
                
                project.Steps.Add(step);
            }
            
            Projects.Add(project);
        }

        /// <summary>
        /// Reads one .dsconn file. The Connection element's Key, Description and DataType
        /// attributes fill the definition, and the whole file text is kept as ConfigurationXml.
        /// </summary>
        private void ParseConnection(String filename)
        {
            if (File.Exists(filename))
            {
                var item = new SolutionConnectionDefinition();

                using (var reader = XmlReader.Create(filename))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Connection")
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                // Attribute names are matched case-sensitively here, unlike in the
                                // settings reader. The Key attribute is stored as the connection's
                                // Name, which the validator later compares with the key read back
                                // from ConfigurationXml.
                                switch (reader.Name)
                                {
                                    case "Key": item.Name = reader.Value; break;
                                    case "Description": item.Description = reader.Value; break;
                                    case "DataType": item.DataType = reader.Value; break;
                                }
                            }
                        }
                    }

                    // The raw text is read after the scan, so the stored XML holds the Connection
                    // element and everything else in the file exactly as it is on disk.
                    item.ConfigurationXml = File.ReadAllText(filename);

                    // A file without a Connection element still adds a definition, with null Name
                    // and DataType.
                    Connections.Add(item);
                }
            }
        }

        /// <summary>
        /// Reads one trigger file. Elements are matched by name wherever they appear in the
        /// document, and Type is stored as DataType.
        /// </summary>
        private void ParseTrigger(String filename)
        {
            if (File.Exists(filename))
            {
                var item = new SolutionTriggerDefinition();

                using (var reader = XmlReader.Create(filename))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "Name": item.Name = reader.ReadElementContentAsString(); break;
                                case "Description": item.Description = reader.ReadElementContentAsString(); break;
                                case "Type": item.DataType = reader.ReadElementContentAsString(); break;
                                case "DependencyName": item.DependencyName = reader.ReadElementContentAsString(); break;
                                // An Enabled value that bool.TryParse rejects leaves Enabled
                                // unchanged rather than failing the parse.
                                case "Enabled": if (bool.TryParse(reader.ReadElementContentAsString(), out var _result))
                                    {
                                        item.Enabled = _result;
                                    }
                                    break;
                                // ReadInnerXml keeps the configuration markup as text and consumes
                                // it, so child elements named Name or Type inside it are not taken
                                // for trigger fields. Unlike step configuration, it is not
                                // trimmed.
                                case "ConfigurationData": item.ConfigurationXml =  reader.ReadInnerXml(); break;
                            }
                        }
                    }
                }

                // A file missing some of these elements is still added, and the validator reports
                // the empty fields.
                Triggers.Add(item);
            }
        }

        /// <summary>
        /// Walks down through wrapper folders. A folder is the root if it holds any file, has more
        /// than one subfolder, or has a projects subfolder; otherwise the search goes into its
        /// single subfolder. For tmp/Package/MySolution/settings.xml, tmp and Package each have one
        /// child and no files, so MySolution is returned.
        /// </summary>
        private static String FindRootFolder(string path)
        {
            var directory = new DirectoryInfo(path);

            var childFolders = directory.GetDirectories();

            if (directory.GetFiles().Length > 0) return path;

            if (childFolders.Length > 1) return path;

            // Checked before descending, so a solution holding only a projects folder is not taken
            // for a wrapper.
            if (childFolders.Any(p => p.Name == "projects")) return path;
            
            // At most one subfolder can remain at this point, so the loop body runs at most once
            // and returns from it.
            foreach (var folder in directory.GetDirectories())
            {
                return FindRootFolder(folder.FullName);
            }

            // Reached only for a folder with no files and no subfolders, which is returned as it
            // is.
            return path;
        }

        /// <summary>
        /// This handles version 6.1.1 style folders of projects.
        /// It reads in the ConfigurationXml from the DSPRJ file.
        /// </summary>
        private static String ReadDataSyncProjectFile(string path)
        {
            // Returns null when the file is missing or has no root element; XmlDocument.Load
            // throws for malformed XML.
            if (File.Exists(path))
            {
                var doc = new System.Xml.XmlDocument();

                doc.Load(path);

                if (doc.DocumentElement != null)
                {
                    // The root element, not the whole document, is passed to
                    // XmlHelper.FormatXmlDocument along with a UTF-8 encoding that writes no byte
                    // order mark. The returned string becomes the step's ConfigurationData.
                    return XmlHelper.FormatXmlDocument(doc.DocumentElement, new UTF8Encoding());
                }
            }

            return null;
        }
    }

}
