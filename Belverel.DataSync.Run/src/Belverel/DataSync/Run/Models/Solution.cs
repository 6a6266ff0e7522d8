/*
 * Holds a data-sync project in memory: an ordered list of step handlers, a list of named user
 * settings, and folder and file paths derived from SolutionFileName. SaveProject hands each step
 * the caller's execution context, then writes the steps and the name-sorted settings as XML to a
 * side file, which it copies over the target. GetRuntimeUserSettings applies command-line
 * properties to copies of the stored settings, so Settings itself is not changed.
 * StepHandlersGetList numbers steps by their position in Steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Services;

namespace Belverel.DataSync.Run.Models
{
    public class Solution
    {
        public Solution()
        {
            Steps = new List<IStepHandler>();
            Settings = new List<UserSetting>();
        }

        public IList<IStepHandler> Steps { get; }

        public IList<UserSetting> Settings { get; }

        public static Version OriginalVersion = new Version(@"0.0.0.1");

        public Version Version { get; set; } = OriginalVersion;

        /// <summary>
        /// Event log source name for CreateEventLog and LogEvent, read from the product name once
        /// when the class is first used.
        /// </summary>
        private static readonly string EVENTLOG_SOURCE = ProductInfo.ProductName;

        /// <summary>
        /// The paths hang off SolutionPath. For SolutionFileName D:\Jobs\Sync.xml this gives
        /// D:\Jobs\Data, the log folder D:\Jobs\Data\Log, the latest-log file D:\Jobs\Data\Sync.txt
        /// and the bare snapshot name Sync_data.bin.
        /// </summary>
        public string SolutionDataPath => Path.Combine(SolutionPath, "Data");

        public string SolutionLogPath => Path.Combine(SolutionDataPath, @"Log");

        public string SolutionPath
        {
            get
            {
                // A bare file name such as Sync.xml, or a null SolutionFileName, has no directory
                // part, so the path falls back to GetCurrentDirectory.
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(SolutionFileName)))
                {
                    return Path.GetDirectoryName(SolutionFileName);
                }

                return GetCurrentDirectory();
            }
        }

        public string SolutionName => Path.GetFileNameWithoutExtension(SolutionFileName);

        public string SolutionFileName { get; set; }
        public string SMTPUsername => AppEnvironment.Current().GetMailSettings().SMTPUsername;
        public string LogLatestFileName => Path.Combine(SolutionDataPath, SolutionName + ".txt");

        public string SnapshotFileName => Path.GetFileNameWithoutExtension(SolutionFileName) + "_data.bin";

        [SuppressMessage("ReSharper", "EmptyGeneralCatchClause", Justification = "App Doesnt have permission ignore.")]
        private static void CreateEventLog()
        {
            try
            {
                if (!EventLog.SourceExists(EVENTLOG_SOURCE))
                {
                    EventLog.CreateEventSource(EVENTLOG_SOURCE, "Application");
                }
            }
            catch (SecurityException) { }
        }

        public void AddStep(IStepHandler p)
        {
            Steps.Add(p);
        }

        public void AddStep(IStepHandler p, int index)
        {
            // Inserts after the step at index, so index 0 places p second and -1 places it first.
            // An index above Count - 1 makes List.Insert throw ArgumentOutOfRangeException.
            Steps.Insert(index + 1, p);
        }

        public void MoveStep(IStepHandler step, int index)
        {
            if (step == null)
            {
                return;
            }

            int origin = Steps.IndexOf(step);

            Steps.Remove(step);

            if (index == 0)
            {
                Steps.Insert(0, step);
                return;
            }

            // Count is read after the removal, and an index beyond it appends the step.
            if (index > Steps.Count)
            {
                Steps.Add(step);
                return;
            }

            // index is a position in the list as it stood before removal, and the step lands just
            // before the item that was there. Removing a step that sat earlier shifts that item
            // down by one, hence index - 1. Example: moving A in [A,B,C,D] to 2 gives [B,A,C,D],
            // and moving D to 1 gives [A,D,B,C].
            if (origin < index)
            {
                Steps.Insert(index - 1, step);
            }
            else
            {
                Steps.Insert(index, step);
            }
        }

        public void SaveProject(IExecutionContext executionContext)
        {
            SaveProject(executionContext, SolutionFileName);
        }

        public void SaveProject(IExecutionContext executionContext, string fileName)
        {
            // Writing goes to a side file first, so a failure part-way leaves the existing project
            // file as it was. The finally block deletes the side file whether or not the copy
            // succeeded.
            var tempFilename = fileName + ".temp";

            try
            {
                using (var xmlWriter = new XmlTextWriter(tempFilename, new UTF8Encoding()))
                {
                    xmlWriter.Formatting = Formatting.Indented;

                    xmlWriter.WriteStartDocument(true);
                    xmlWriter.WriteStartElement("project");
                    xmlWriter.WriteAttributeString("version", ProductInfo.VersionString);

                    {
                        // Save Steps
                        xmlWriter.WriteStartElement("steps");

                        foreach (var handler in Steps)
                        {
                            // This is set before GetConfig below, so each handler produces its
                            // configuration against this context.
                            handler.ExecutionContext = executionContext; // Inject the correct context.

                            xmlWriter.WriteStartElement("step");
                            // The type's full name and its assembly's simple name, joined by a
                            // comma and a space, which is the shape TypeToStr builds.
                            xmlWriter.WriteAttributeString("handler", $"{handler.GetType().FullName}, {handler.GetType().Assembly.GetName().Name}");
                            xmlWriter.WriteAttributeString("key", handler.Key);
                            xmlWriter.WriteAttributeString("name", handler.Name);
                            xmlWriter.WriteAttributeString("runcondition", handler.RunCondition.ToString());

                            // Data-sync handlers' configuration is stored as escaped text. Other
                            // configuration is embedded as child XML nodes when it parses, falls
                            // back to escaped text when it does not, and a blank value leaves the
                            // step element empty.
                            if (handler.IsDataSyncHandler)
                            {
                                xmlWriter.WriteString(handler.GetConfig());
                            }
                            else
                            {
                                var config = handler.GetConfig();

                                if (!string.IsNullOrWhiteSpace(config))
                                {
                                    try
                                    {
                                        // A null XmlResolver means no external DTDs or entities
                                        // are fetched while the configuration is parsed.
                                        var xmlInlineDoc = new XmlDocument() { XmlResolver = null };
                                        xmlInlineDoc.LoadXml(config);
                                        xmlInlineDoc.WriteContentTo(xmlWriter);
                                    }
                                    catch (XmlException ex)
                                    {
                                        Debug.Write(ex);
                                        xmlWriter.WriteString(config);
                                    }
                                }
                            }

                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                    }

                    {
                        // Save Settings
                        xmlWriter.WriteStartElement("settings");
                        // Sorting by name writes settings in the same order whatever order the
                        // list holds them in.
                        foreach (var setting in Settings.OrderBy(o => o.Name))
                        {
                            xmlWriter.WriteStartElement("setting");
                            xmlWriter.WriteAttributeString("name", setting.Name);
                            xmlWriter.WriteAttributeString("type", setting.Type.ToString());
                            xmlWriter.WriteAttributeString("value", setting.Value);
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndDocument();

                    xmlWriter.Flush();
                }

                // Any exception from the copy still reaches the caller, after the finally block
                // has deleted the side file.
                File.Copy(tempFilename, fileName, true);
            }
            finally
            {
                if (File.Exists(tempFilename))
                {
                    File.Delete(tempFilename);
                }
            }
        }

        public void LogEvent(LogSeverity severity, int stepIndex, string message)
        {
            try
            {
                // stepIndex is used as the event ID. SystemException covers failures such as an
                // unregistered source or missing rights, and these are dropped so they do not
                // interrupt the caller.
                EventLog.WriteEntry(EVENTLOG_SOURCE, message, TransformEntryType(severity), stepIndex);
            }
            catch (SystemException)
            {
            }
        }

        private static EventLogEntryType TransformEntryType(LogSeverity severity)
        {
            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (severity)
            {
                case LogSeverity.Information:
                    return EventLogEntryType.Information;
                case LogSeverity.Warning:
                    return EventLogEntryType.Warning;
                case LogSeverity.Error:
                    return EventLogEntryType.Error;
            }

            // Any severity outside the three handled cases is logged as Error.
            return EventLogEntryType.Error;
        }

        public IEnumerable<HandlerInfo> StepHandlersGetList()
        {
            // Entries are produced lazily, so they reflect Steps at the time of enumeration, and
            // StepIndex counts from 0 in list order.
            int stepIndex = 0;
            foreach (var step in Steps)
            {
                // Parent is set only for steps reporting IsParentHandler, and the as cast leaves
                // it null if such a step does not implement IStepParentHandler.
                yield return new HandlerInfo
                {
                    StepIndex = stepIndex++,
                    Handler = step,
                    Parent = step.IsParentHandler ? step as IStepParentHandler : null
                };
            }
        }

        public IDictionary<string, UserSetting> GetRuntimeUserSettings()
        {
            // We need a copy of the settings so we can update them with any command line switches
            var runtimeUserSettings = Settings.ToDictionary(o => o.Name, o => new UserSetting() { Name = o.Name, Type = o.Type, Value = o.Value }, StringComparer.OrdinalIgnoreCase);
            // Command-line properties override by name, ignoring case. A stored Server and a
            // switch named server update the copy's Value and keep its Type, while an unknown name
            // adds a setting with the default Type. Two stored names that differ only by case make
            // ToDictionary throw ArgumentException.
            foreach (var commandLineSetting in CommandLineOptions.Parse(Environment.GetCommandLineArgs()).GetProperties())
            {
                if (runtimeUserSettings.TryGetValue(commandLineSetting.Key, out _))
                {
                    runtimeUserSettings[commandLineSetting.Key].Value = commandLineSetting.Value;
                }
                else
                {
                    runtimeUserSettings[commandLineSetting.Key] = new UserSetting() { Name = commandLineSetting.Key, Value = commandLineSetting.Value };
                }
            }

            return runtimeUserSettings;
        }

        private static string TypeToStr(Type t)
        {
            return $@"{t.FullName}, {t.Assembly.GetName().Name}";
        }

        private static string GetCurrentDirectory()
        {
            // When the process runs from the executable's own folder, the user's Personal folder
            // is used instead. The comparison is ordinal and case-sensitive, so the same folder
            // spelled with different letter case counts as different.
            if (string.Equals(Environment.CurrentDirectory, Path.GetDirectoryName(typeof(Solution).Assembly.Location)))
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return Environment.CurrentDirectory;
        }
    }
}
