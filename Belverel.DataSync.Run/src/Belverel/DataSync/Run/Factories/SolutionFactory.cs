/*
 * Reads solution files and configuration overlays with a forward-only XML reader. GetSolution
 * builds a Solution from a .djsproj: the root element supplies the version, each Step element is
 * turned into a handler through StepFactory and fed its inner XML, and each named Setting becomes
 * a user setting. A missing file yields an empty solution that still carries the full file name.
 * MergeSolution then overlays a configuration file onto that solution, replacing values of
 * settings that share a name and adding new ones, so it must run after GetSolution.
 */
using System;
using System.IO;
using System.Xml;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using System.Linq;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Run.Factories
{
    static class SolutionFactory
    {

        public static Solution GetSolution(string fileName, IApplicationSettings applicationSettings, IDataSourceSecurityService securityService)
        {
            var fileInfo = new FileInfo(fileName);
            // FullName makes the stored file name absolute, e.g. a relative sync.djsproj is
            // resolved against the current directory.
            var solution = new Solution() { SolutionFileName = fileInfo.FullName };
            // One context instance is shared by every step read from this file.
            var executionContext = new NullExecutionContext(solution, applicationSettings, securityService);

            if (File.Exists(fileName))
            {
                using (var reader = new XmlTextReader(fileName) { XmlResolver = null })
                {
                    var advanced = false;
                    // ReadInnerXml already moves the reader to the node after the Step element, so
                    // the advanced flag skips the next Read. Calling Read again would skip that
                    // node, such as a following Step.
                    while (advanced || reader.Read())
                    {
                        advanced = false;
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name.Equals("DataSyncSolution"))
                            {
                                var version = reader.GetAttribute("Version");
                                if (!string.IsNullOrEmpty(version))
                                {
                                    // new Version throws if the attribute is not a valid version
                                    // string such as 1.2.
                                    solution.Version = new Version(version);
                                }
                            }
                            else if (reader.Name.Equals("Step"))
                            {
                                var type = reader.GetAttribute("Type");
                                var name = reader.GetAttribute("Name");
                                var key = reader.GetAttribute("Key");
                                // Matching is case-insensitive, so success and Success both parse.
                                // A missing or unknown RunCondition attribute makes Enum.Parse
                                // throw and aborts the whole load.
                                var runCondition = (RunCondition)Enum.Parse(typeof(RunCondition), reader.GetAttribute("RunCondition"), true);

                                // An unresolvable Type yields null and the step is not added.
                                // Because advanced stays false, the loop then walks into the Step
                                // element's child nodes like any others.
                                var step = StepFactory.GetHander(type);
                                if (step != null)
                                {
                                    step.ExecutionContext = executionContext;
                                    step.RunCondition = runCondition;
                                    step.Name = name;
                                    step.Key = key;
                                    step.PutConfig(solution, reader.ReadInnerXml());
                                    advanced = true;
                                    solution.Steps.Add(step);
                                }
                            }
                            else if (reader.Name.Equals("Setting"))
                            {
                                var userSetting = new UserSetting()
                                {
                                    Name = reader.GetAttribute("Name"),
                                    Value = reader.GetAttribute("Value")
                                };

                                // An unknown or missing Type leaves the setting's default type in
                                // place.
                                if (Enum.TryParse(reader.GetAttribute("Type"), true, out UserSettingType type))
                                {
                                    userSetting.Type = type;
                                }

                                // Settings without a name are dropped. Duplicate names are all
                                // kept, unlike MergeSolution, which folds them into one.
                                if (!string.IsNullOrEmpty(userSetting.Name))
                                {
                                    solution.Settings.Add(userSetting);
                                }
                            }
                        }
                    }

                    reader.Close();
                }
            }

            return solution;
        }

        public static Solution MergeSolution(Solution solution, string fileName)
        {
            // A bare name gets the default extension, e.g. prod becomes prod.djsconfig.
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
            {
                fileName = fileName + ".djsconfig";
            }

            // Only a name with no directory part is retried beside the solution. So
            // prod.djsconfig, if missing from the current directory, is looked up in SolutionPath,
            // while conf/prod.djsconfig is not.
            if (!File.Exists(fileName) && string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
            {
                fileName = Path.Combine(solution.SolutionPath, fileName);
            }

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Solution configuration file was not found.", fileName);
            }

            using (var reader = new XmlTextReader(fileName) { XmlResolver = null })
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.Equals("DataSyncSolution"))
                        {
                            var product = reader.GetAttribute("Product");
                            if (!string.IsNullOrEmpty(product))
                            {
                                // The Product attribute is published as a process-level
                                // environment variable, visible to anything that later reads
                                // DataSyncProductDir in this process.
                                Environment.SetEnvironmentVariable("DataSyncProductDir", product, EnvironmentVariableTarget.Process);
                            }
                        }
                        else if (reader.Name.Equals("Setting"))
                        {
                            var setting = new UserSetting()
                            {
                                Name = reader.GetAttribute("Name"),
                                Value = reader.GetAttribute("Value")
                            };

                            if (Enum.TryParse(reader.GetAttribute("Type"), true, out UserSettingType type))
                            {
                                setting.Type = type;
                            }

                            if (!string.IsNullOrEmpty(setting.Name))
                            {
                                // Names match case-insensitively. An existing setting only takes
                                // the new Value and keeps its own Type, while a new one is
                                // appended with the parsed Type.
                                var existing = solution.Settings.FirstOrDefault(s => String.Equals(s.Name, setting.Name, StringComparison.OrdinalIgnoreCase));
                                if (existing != null)
                                {
                                    existing.Value = setting.Value;
                                }
                                else
                                {
                                    solution.Settings.Add(setting);
                                }
                            }
                        }
                    }
                }

                reader.Close();
            }

            return solution;
        }
    }
}
