/*
 * Builds a UsageReport that links configuration settings, connection-library keys, triggers,
 * groups and projects to the places that use them. GetUsageReport first fills the All* collections
 * with what is defined: settings of four types, library registry keys, and trigger and group
 * names. It then scans the ConfigurationData text of every trigger, and then every step, with the
 * three regular expressions to record which settings and connection keys each one references.
 * Project-to-trigger links and project group assignments come last, from joined queries.
 */
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Belverel.Console.Library.Services
{
    public class UsageReportService
    {
        /// <summary>
        /// Supplies the connection for every DynamicModels query. It also feeds the database-backed
        /// connection library when no library path is configured.
        /// </summary>
        private readonly IConnectionStringService ConnectionStringService;
        private readonly IConnectionLibraryAdminService ConnectionLibraryService;
        private readonly ISettings Settings;

        /// <summary>
        /// Throws ArgumentNullException for a null connection string service or settings.
        /// logService is passed on without a check and is used only by the database-backed library.
        /// </summary>
        public UsageReportService(IConnectionStringService connectionStringService, ISettings settings, ILogService logService)
        {
            ConnectionStringService = connectionStringService ?? throw new ArgumentNullException(nameof(connectionStringService));
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            ////Build the Connection library map.
            var libraryPath = Settings.IsConfigured ? Settings.GetSetting<string>(SettingKey.ConnectionLibraryPath) : null;
            // A configured ConnectionLibraryPath selects the file-based library. If settings are
            // not configured or the path is null, the database-backed library is used. The cast
            // gives both branches of the conditional a common type.
            ConnectionLibraryService = (libraryPath != null) ?
                (IConnectionLibraryAdminService)new ConnectionLibraryFileAdminService(libraryPath) :
                new ConnectionLibraryAdminService(ConnectionStringService, logService);
        }
        /// <summary>
        /// Matches double-brace setting references that contain no braces or line breaks and
        /// captures the name. For example, "Server={{DbServer}};" yields DbServer.
        /// </summary>
        private static readonly Regex TOKEN_REGEX = new Regex(@"{{([^{{}}\r\n]+)}}", RegexOptions.Compiled);
        /// <summary>
        /// Captures the value of a Name="RegistryKey" Value="..." attribute pair, allowing any
        /// whitespace between the two. Only step configurations are scanned with it.
        /// </summary>
        private static readonly Regex CONNECTION_TOKEN_REGEX = new Regex(@"Name=""RegistryKey""\s+Value=""([^""]+)""", RegexOptions.Compiled);
        /// <summary>
        /// Captures the value of a RegistryKey="..." attribute. It does not match the
        /// Name="RegistryKey" form, because there the key name is followed by a quote rather than
        /// by =".
        /// </summary>
        private static readonly Regex TRIGGER_CONNECTION_TOKEN_REGEX = new Regex(@"RegistryKey=""([^""]+)""", RegexOptions.Compiled);

        /// <summary>
        /// The order of the steps matters. The step scan marks a connection missing only when it is
        /// not yet in AllConnections, so keys already added from the library list or by the trigger
        /// scan are never reported missing.
        /// </summary>
        public UsageReport GetUsageReport()
        {
            var instance = new UsageReport();

            ////Track all settings we have available.
            foreach (var setting in Settings.GetSettings())
            {
                // Only the four listed setting types count as defined here. A configuration that
                // references a setting of another type still adds its name to AllSettings further
                // down.
                switch (setting.Type)
                {
                    case SettingType.Constant:
                    case SettingType.Ini:
                    case SettingType.Environment:
                    case SettingType.Script:
                        instance.AllSettings.Add(setting.Name);
                        break;
                    default:
                        continue;
                }
            }

            ////Track all the connections we have available.
            foreach (var registryItem in ConnectionLibraryService.RegistryListGet())
            {
                instance.AllConnections.Add(registryItem.Key);
            }

            ////Track all the triggers and groups we have available.
            foreach (var item in DynamicModels.TriggersModel(ConnectionStringService).All("", "", 0, "ID,Name"))
            {
                instance.AllTriggers.Add((string)item["Name"]);
            }
            foreach (var item in DynamicModels.GroupModel(ConnectionStringService).All("", "", 0, "ID,Name"))
            {
                instance.AllGroups.Add((string)item["Name"]);
            }

            ////Iterate over each trigger, get the name and configuration and find all the tokens within it.
            foreach (var item in DynamicModels.TriggersModel(ConnectionStringService).All("", "", 0, "ID,Name,ConfigurationData"))
            {
                var triggerModel = new UsageTriggerItem()
                {
                    ID = (int)item["ID"],
                    Name = (string)item["Name"]
                };
                // A setting repeated within one configuration is recorded once, because the ID
                // check skips a trigger that is already in that setting's list.
                foreach (var token in MatchSetting((string)item["ConfigurationData"]))
                {
                    ////If we have a match on a Setting Name, track it.
                    if (instance.Settings.TryGetValue(token, out var setting))
                    {
                        if (!setting.Triggers.Any(p => p.ID == triggerModel.ID))
                        {
                            setting.Triggers.Add(triggerModel);
                        }
                    }
                    else
                    {
                        setting = new UsageItem();
                        setting.Triggers.Add(triggerModel);
                        instance.Settings[token] = setting;
                    }
                    // Referenced but undefined setting names are also added, so AllSettings ends
                    // up holding both defined and referenced names.
                    if (!instance.AllSettings.Contains(token))
                    {
                        instance.AllSettings.Add(token);
                    }
                }
                // Triggers are scanned only for the RegistryKey="..." form. A key first found here
                // joins AllConnections but is not marked missing.
                foreach (var token in MatchCommandRegistryKey((string)item["ConfigurationData"]))
                {
                    ////If we have a match on a Connection, track it.
                    if (instance.Connections.TryGetValue(token, out var source))
                    {
                        if (!source.Triggers.Any(p => p.ID == triggerModel.ID))
                        {
                            source.Triggers.Add(triggerModel);
                        }
                    }
                    else
                    {
                        source = new UsageItem();
                        source.Triggers.Add(triggerModel);
                        instance.Connections[token] = source;
                    }
                    if (!instance.AllConnections.Contains(token))
                    {
                        instance.AllConnections.Add(token);
                    }
                }
            }

            ////Iterate over each step, get the name and configuration and find all the tokens within it.
            foreach (var item in DynamicModels.Any(ConnectionStringService).Query("SELECT Steps.ID,Steps.ProjectID,Steps.Name,Steps.ConfigurationData,Projects.Name AS ProjectName FROM Steps INNER JOIN Projects ON Projects.ID = Steps.ProjectID"))
            {
                // Rows come from an inner join, so a step whose ProjectID has no Projects row is
                // not scanned.
                var stepModel = new UsageStepItem()
                {
                    ID = (int)item["ID"],
                    ProjectID = (int)item["ProjectID"],
                    Name = (string)item["Name"],
                    ProjectName = (string)item["ProjectName"]
                };
                foreach (var token in MatchSetting((string)item["ConfigurationData"]))
                {
                    ////If we have a match on a Setting Name, track it.
                    if (instance.Settings.TryGetValue(token, out var setting))
                    {
                        if (!setting.Steps.Any(p => p.ID == stepModel.ID))
                        {
                            setting.Steps.Add(stepModel);
                        }
                    }
                    else
                    {
                        setting = new UsageItem();
                        setting.Steps.Add(stepModel);
                        instance.Settings[token] = setting;
                    }
                    if (!instance.AllSettings.Contains(token))
                    {
                        instance.AllSettings.Add(token);
                    }
                }

                // Steps are scanned with both connection patterns. A key found in both forms is
                // kept once per step by the ID check.
                foreach (var token in MatchRegistryKey((string)item["ConfigurationData"]).Concat(MatchCommandRegistryKey((string)item["ConfigurationData"])))
                {
                    ////If we have a match on a Connection, track it.
                    if (instance.Connections.TryGetValue(token, out var source))
                    {
                        if (!source.Steps.Any(p => p.ID == stepModel.ID))
                        {
                            source.Steps.Add(stepModel);
                        }
                    }
                    else
                    {
                        source = new UsageItem();
                        source.Steps.Add(stepModel);
                        instance.Connections[token] = source;
                    }
                    if (!instance.AllConnections.Contains(token))
                    {
                        //Mark as a missing (not defined in the library) connection.
                        instance.AllConnections.Add(token);
                        instance.MissingConnections.Add(token);
                    }
                }
            }

            ////Iterate over each trigger link project.
            foreach (var item in DynamicModels.Any(ConnectionStringService).Query("SELECT ProjectTriggers.ID,ProjectTriggers.ProjectID,Projects.Name AS ProjectName,Triggers.Name AS TriggerName FROM ProjectTriggers INNER JOIN Projects ON ProjectTriggers.ProjectID = Projects.ID INNER JOIN Triggers ON ProjectTriggers.TriggerID = Triggers.ID"))
            {
                // Each link row adds its project under the trigger's name. Nothing checks for
                // duplicates, so a project linked twice to one trigger is listed twice.
                var stepModel = new UsageProjectItem()
                {
                    ID = (int)item["ProjectID"],
                    Name = (string)item["ProjectName"]
                };
                var triggerName = (string)item["TriggerName"];
                if (instance.Triggers.TryGetValue(triggerName, out var list))
                {
                    list.Add(stepModel);
                }
                else
                {
                    instance.Triggers.Add(triggerName, new List<UsageProjectItem>(new[] { stepModel }));
                }
            }

            ////Iterate over each project using a group.
            foreach (var item in DynamicModels.Any(ConnectionStringService).Query("SELECT Projects.ID, Projects.Name, Projects.[Group] FROM Projects LEFT JOIN [Groups] ON Groups.Name = Projects.[Group] WHERE Projects.[Group] IS NOT NULL"))
            {
                // The LEFT JOIN keeps projects whose group name has no Groups row, and those names
                // are added to AllGroups as well.
                var stepModel = new UsageProjectItem()
                {
                    ID = (int)item["ID"],
                    Name = (string)item["Name"]
                };
                var groupName = (string)item["Group"];
                if (instance.Groups.TryGetValue(groupName, out var list))
                {
                    list.Add(stepModel);
                }
                else
                {
                    instance.Groups.Add(groupName, new List<UsageProjectItem>(new[] { stepModel }));
                }
                if (!instance.AllGroups.Contains(groupName))
                {
                    instance.AllGroups.Add(groupName);
                }
            }

            return instance;
        }

        /// <summary>
        /// Returns every double-brace name in the text in order of appearance, duplicates included.
        /// Null or empty input gives an empty list.
        /// </summary>
        private IList<string> MatchSetting(string value)
        {
            var tokenList = new List<string>();
            if (!string.IsNullOrEmpty(value))
            {
                foreach (Match m in TOKEN_REGEX.Matches(value))
                {
                    var token = m.Result("$1");

                    if (!string.IsNullOrEmpty(token))
                    {
                        tokenList.Add(token);
                    }
                }
            }

            return tokenList;
        }
        /// <summary>
        /// Returns the Value of each Name="RegistryKey" pair, in order. Null or empty input gives
        /// an empty list.
        /// </summary>
        private IList<string> MatchRegistryKey(string value)
        {
            var tokenList = new List<string>();
            if (!string.IsNullOrEmpty(value))
            {
                foreach (Match m in CONNECTION_TOKEN_REGEX.Matches(value))
                {
                    var token = m.Result("$1");

                    if (!string.IsNullOrEmpty(token))
                    {
                        tokenList.Add(token);
                    }
                }
            }

            return tokenList;
        }
        /// <summary>
        /// Works like MatchRegistryKey but for the RegistryKey="..." attribute form. It is used for
        /// both triggers and steps.
        /// </summary>
        private IList<string> MatchCommandRegistryKey(string value)
        {
            var tokenList = new List<string>();
            if (!string.IsNullOrEmpty(value))
            {
                foreach (Match m in TRIGGER_CONNECTION_TOKEN_REGEX.Matches(value))
                {
                    var token = m.Result("$1");

                    if (!string.IsNullOrEmpty(token))
                    {
                        tokenList.Add(token);
                    }
                }
            }

            return tokenList;
        }
    }
}
