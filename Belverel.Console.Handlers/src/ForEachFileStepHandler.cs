/*
 * Runs another project once per file matched by a path pattern, spreading the work over repeated
 * executions of one step. On the first pass, with State empty, Execute collects, sorts and caps
 * the file list, then requeues with that list serialized by FileListToXml. Each later pass reads
 * the list back with XmlToFileList and waits on SynchroniseThreads. It then starts the project for
 * the first file and requeues with the remainder, until an empty list ends the step with Success.
 * TransformMessage builds the step data from a Command element's attributes.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Belverel.Console.Handlers
{
    [Designer(DisplayName = "For Each File", Description = "Runs an Ouvvi project For each file in a directory.")]
    public class ForEachFileStepHandler : StepHandler<ForEachFileStepData>
    {
        public override StepExecuteResult Execute(ForEachFileStepData data)
        {
            var bRecursive = BooleanHelper.GetBoolValue(data.Recursive);
            // MaxFiles falls back to 100 when it is absent or not an integer; "25" caps the list
            // at 25 files.
            int fileLimit = 100;
            if (int.TryParse(data.MaxFiles, out int fl))
            {
                fileLimit = fl;
            }

            // The target project is looked up by name on every pass, so a project renamed or
            // removed between passes ends the loop with an error.
            var project = DataService.ProjectGet(data.ProjectName);

            if (project == null)
            {
                return StepExecuteResult.ErrorResult("Cannot Find Project", data.ProjectName);
            }

            // Refuses to launch the project that owns this step.
            if (project.ID == ProjectID)
            {
                return StepExecuteResult.ErrorResult("Cannot Execute Self", ProjectID.ToString());
            }

            //If first running then collect files
            if (string.IsNullOrWhiteSpace(State))
            {
                var files = new List<string>();

                GetFileList(data.Path, bRecursive, files);

                if (files.Any())
                {
                    //Sort them
                    switch (data.SortOrder)
                    {
                        case "NAME":
                            files = files.OrderBy(p => Path.GetFileName(p)).Take(fileLimit).ToList();
                            break;
                        case "NAME_DESC":
                            files = files.OrderByDescending(p => Path.GetFileName(p)).Take(fileLimit).ToList();
                            break;
                        case "CREATED":
                            files = files.OrderBy(p => new FileInfo(p).CreationTimeUtc).Take(fileLimit).ToList();
                            break;
                        case "CREATED_DESC":
                            files = files.OrderByDescending(p => new FileInfo(p).CreationTimeUtc).Take(fileLimit).ToList();
                            break;
                        default:
                            files = files.Take(fileLimit).ToList();
                            break;
                    }

                    LogInformationMessage("ForEachFile", string.Format("Files Found:{0}", files.Count));
                    return StepExecuteResult.ReQueueResult(FileListToXml(files));
                }
                else
                {
                    // No matching files ends the step at once, without requeuing.
                    return StepExecuteResult.Success;
                }
            }
            else
            {
                //Process them
                var files = XmlToFileList(State);

                var retval = ControllerService.SynchroniseThreads(InstanceID, ProjectID, BranchName);

                // While synchronisation reports ReQueue, the same State is returned unchanged, so
                // no file is consumed until it reports Success; any other result type falls
                // through to the final Success.
                if (retval.Type == StepExecuteResultType.ReQueue)
                {
                    return StepExecuteResult.ReQueueResult(State);
                }
                else if (retval.Type == StepExecuteResultType.Error)
                {
                    return StepExecuteResult.ErrorResult(retval.Message, retval.Trace);
                }
                else if (retval.Type == StepExecuteResultType.Success)
                {
                    if (files.Any())
                    {
                        // Only the head of the list is handled per pass: three files take three
                        // passes that each start the project, then one more pass that finds an
                        // empty list and returns Success.
                        var fileName = files.First();

                        // A file that has vanished since collection is skipped and the rest of
                        // the list is carried to the next pass.
                        if (File.Exists(fileName))
                        {
                            string contextValue = fileName;

                            switch (data.Context)
                            {
                                // The prefix removed is the directory part of data.Path. With Path
                                // "C:\In\*.csv" and file "C:\In\Sub\a.csv", "C:\In" is 5
                                // characters, which leaves "\Sub\a.csv"; the leading backslash is
                                // then dropped to give "Sub\a.csv".
                                case "RELATIVEPATH":
                                    contextValue = fileName.Substring(Path.GetDirectoryName(data.Path).Length);

                                    if (contextValue.StartsWith("\\"))
                                    {
                                        contextValue = contextValue.Substring(1);
                                    }

                                    break;
                                // FILENAME passes just the name, e.g. "a.csv"; any other Context
                                // passes the full path.
                                case "FILENAME":
                                    contextValue = Path.GetFileName(fileName);
                                    break;
                                default:
                                    break;
                            }

                            LogInformationMessage("ForEachFile", contextValue);

                            // The child runs under a branch built from this branch and the project
                            // ID, e.g. BranchName "Main" and project 7 give "Main/B7".
                            ControllerService.StartProject(project, contextValue, InstanceID, string.Format("{0}/B{1}", BranchName, project.ID));

                            return StepExecuteResult.ReQueueResult(FileListToXml(files.Skip(1)));
                        }

                        return StepExecuteResult.ReQueueResult(FileListToXml(files.Skip(1)));
                    }
                }
            }

            return StepExecuteResult.Success;
        }

        /// <summary>
        /// Splits path into a directory and a file pattern, e.g. "C:\In\*.csv" gives "C:\In" and
        /// "*.csv"; a path ending in a separator has no file name and falls back to "*.*". Matches
        /// are appended to the caller's list.
        /// </summary>
        private void GetFileList(string path, bool recursive, List<string> fileList)
        {
            var fileName = Path.GetFileName(path);

            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "*.*";
            }

            var di = new DirectoryInfo(Path.GetDirectoryName(path));

            var files = di.GetFiles(fileName);

            if (files.Length > 0)
            {
                foreach (var file in files)
                {
                    fileList.Add(file.FullName);
                }
            }

            if (recursive)
            {
                var subDirs = di.GetDirectories();

                foreach (var dir in subDirs)
                {
                    // The pattern is rejoined to each subdirectory's full path, and the next call
                    // splits it off again.
                    GetFileList(Path.Combine(dir.FullName, fileName), recursive, fileList);
                }
            }
        }

        /// <summary>
        /// Writes a Files element holding one File element per path, with no XML declaration.
        /// Indented formatting puts whitespace between the File elements, and XmlToFileList relies
        /// on it.
        /// </summary>
        private string FileListToXml(IEnumerable<string> list)
        {
            using (var objStream = new MemoryStream())
            using (var objXmlTextWriter = new XmlTextWriter(objStream, Encoding.UTF8) { Formatting = Formatting.Indented })
            {
                objXmlTextWriter.WriteStartElement("Files");

                foreach (var item in list)
                {
                    objXmlTextWriter.WriteElementString("File", item);
                }

                objXmlTextWriter.WriteEndElement();

                // Flush moves the writer's buffered output into the stream before it is rewound;
                // without it the string read back could be incomplete.
                objXmlTextWriter.Flush();
                objStream.Seek(0, SeekOrigin.Begin);

                using (var objReader = new StreamReader(objStream, Encoding.UTF8))
                {
                    return objReader.ReadToEnd();
                }
            }
        }

        private IList<string> XmlToFileList(string value)
        {
            var retval = new List<string>();

            using (var strReader = new StringReader(value))
            using (var objXmlReader = new XmlTextReader(strReader) { XmlResolver = null })
            {
                while (objXmlReader.Read())
                {
                    if (objXmlReader.NodeType == XmlNodeType.Element && objXmlReader.Name.Equals("File", StringComparison.OrdinalIgnoreCase))
                    {
                        // ReadElementContentAsString leaves the reader on the node after the end
                        // tag, which the loop's Read then steps over. The indentation whitespace
                        // is that node, so the next File element is not skipped.
                        retval.Add(objXmlReader.ReadElementContentAsString());
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// An empty or null message yields default data. With several Command elements, the last
        /// one's attributes win.
        /// </summary>
        public override ForEachFileStepData TransformMessage(string message)
        {
            var retval = new ForEachFileStepData();

            if (!String.IsNullOrEmpty(message))
            {
                using (var strReader = new StringReader(message))
                using (var objXmlReader = new System.Xml.XmlTextReader(strReader) { XmlResolver = null })
                {
                    while (objXmlReader.Read())
                    {
                        if (objXmlReader.NodeType == System.Xml.XmlNodeType.Element
                            && objXmlReader.Name.Equals("Command", StringComparison.OrdinalIgnoreCase))
                        {
                            retval.Path = XmlHelper.GetAttributeVal<string>(objXmlReader, "Path");
                            retval.Recursive = XmlHelper.GetAttributeVal<string>(objXmlReader, "Recursive");
                            retval.ProjectName = XmlHelper.GetAttributeVal<string>(objXmlReader, "ProjectName", null);
                            retval.Context = XmlHelper.GetAttributeVal<string>(objXmlReader, "Context");
                            retval.SortOrder = XmlHelper.GetAttributeVal<string>(objXmlReader, "SortOrder");
                            retval.MaxFiles = XmlHelper.GetAttributeVal<string>(objXmlReader, "MaxFiles");

                            // A ProjectID that matches a project replaces ProjectName with that
                            // project's current name; an unknown ID keeps the ProjectName
                            // attribute.
                            var projectID = XmlHelper.GetAttributeVal<string>(objXmlReader, "ProjectID");
                            if (!string.IsNullOrEmpty(projectID))
                            {
                                Project project = DataService.ProjectGet(Convert.ToInt32(projectID));
                                if (project != null)
                                {
                                    retval.ProjectName = project.Name;
                                }
                            }
                        }
                    }
                }
            }

            return retval;
        }
    }
}
