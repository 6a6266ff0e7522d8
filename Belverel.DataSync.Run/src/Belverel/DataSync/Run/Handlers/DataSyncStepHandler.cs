/*
 * Runs a data synchronisation project as a pipeline step, and also acts as the log, status sink
 * and key/value store that the synchronisation run reports back to. Execute resolves the project
 * file against the solution folder and rewrites its Configuration/Parameters with user settings
 * and run metadata. It then opens the project from that edited XML and runs a
 * SynchronisationOperation whose Log and SyncStaus are this handler. Each error-severity event
 * passing through LogEvent increments ErrorCount, which Execute resets before the run and reads
 * afterwards to choose between Success and Failure. PropertyView loads the project file separately
 * to fill the descriptive properties.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.UI;
using Belverel.DataSync.Run.UI.Controls;

namespace Belverel.DataSync.Run.Handlers
{
    public class DataSyncStepHandler : Handler, IDataSynchronizationStatus, IDataSourceLog, IValueStoreService
    {
        public DataSyncStepHandler()
        {
        }

        /// <summary>
        /// Counts Error-severity events seen by LogEvent in the current run; Execute zeroes it
        /// before the operation starts and turns any non-zero count into a Failure result.
        /// </summary>
        public int ErrorCount { get; private set; }

        public bool ContinueProcessing
        {
            // Reads come straight from the execution context, so a stop requested on the run is
            // visible to whatever polls this status.
            get => ExecutionContext.ContinueProcessing;

            /* ReSharper disable ValueParameterNotUsed */
            set
            {
            }
            /* ReSharper restore ValueParameterNotUsed */
        }

        /// <summary>
        /// Copied from the project's SyncFailOnError at the start of each run, after the check that
        /// both sides are configured.
        /// </summary>
        public bool FailOnError { get; set; }

        public override bool IsDataSyncHandler => true;

        public string Version { get; set; }

        public bool IgnoreCase { get; set; }

        /// <summary>
        /// SyncOption, Version, IgnoreCase and both data sources with their provider names are
        /// filled only by LoadDataSyncProjectInfo, which runs when PropertyView is read; Execute
        /// opens its own project and leaves them as they were.
        /// </summary>
        public SynchronisationOption SyncOption { get; set; }
        public IDataSourceReader DataSourceA { get; private set; }
        public string DataSourceAType { get; private set; }
        public IDataSourceReader DataSourceB { get; private set; }
        public string DataSourceBType { get; private set; }

        public override ProjectPropertyView PropertyView
        {
            get
            {
                // The project file is reloaded on every read, so the view shows the file's current
                // contents.
                LoadDataSyncProjectInfo(ConfigurationData);
                return new DataSyncProjectPropertyView(this);
            }
        }

        public string ServiceUrl => throw new NotSupportedException();

        /// <summary>
        /// When a file with the same name exists directly in the solution folder, only the bare
        /// file name is stored, and Execute and LoadDataSyncProjectInfo later resolve it against
        /// that folder. For example, with solution path C:\Sol and data D:\Old\proj.xml, an
        /// existing C:\Sol\proj.xml means "proj.xml" is stored. Otherwise the value is stored as
        /// given.
        /// </summary>
        public override void PutConfig(Solution solution, string data)
        {
            if (!string.IsNullOrEmpty(data) && !string.IsNullOrEmpty(solution.SolutionPath))
            {
                var fileName = Path.GetFileName(data);

                if (File.Exists(Path.Combine(solution.SolutionPath, fileName)))
                {
                    base.PutConfig(solution, fileName);
                    return;
                }
            }
            base.PutConfig(solution, data);
        }

        private void LoadDataSyncProjectInfo(string fileName)
        {
            // A bare file name that doesn't exist relative to the working directory is resolved
            // against the solution folder; a path with a directory part is used as given, and so
            // is any name when there is no execution context.
            if (!File.Exists(fileName) && string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
            {
                if (ExecutionContext != null)
                {
                    fileName = Path.Combine(ExecutionContext.Solution.SolutionPath, fileName);
                }
            }

            var project = SynchronisationProject.Open(fileName);

            SyncOption = project.SyncOption;
            Version = project.Version;

            IgnoreCase = project.IgnoreCase;

            DataSourceA = project.SourceData;
            DataSourceB = project.DestData;

            DataSourceAType = GetDataSourceProviderName(DataSourceA);
            DataSourceBType = GetDataSourceProviderName(DataSourceB);
        }

        /// <summary>
        /// Uses the Name of a ProviderInfoAttribute declared directly on the reader's runtime type
        /// when there is exactly one; with none or several it falls back to the type's simple name.
        /// A null reader yields null.
        /// </summary>
        private string GetDataSourceProviderName(IDataSourceReader datasource)
        {
            if (datasource == null)
            {
                return null;
            }

            var customAttributes = (ProviderInfoAttribute[])datasource.GetType().GetCustomAttributes(typeof(ProviderInfoAttribute), false);

            if (customAttributes != null && customAttributes.Length == 1)
            {
                return customAttributes[0].Name;
            }

            return datasource.GetType().Name;
        }


        public override StepExecuteResult Execute()
        {
            ExecutionContext.LogEvent(LogSeverity.Information, "Synchronisation", $"Executing Data Synchronisation: {ConfigurationData}", null);


            var configFile = ConfigurationData;
            // Same bare-name resolution as LoadDataSyncProjectInfo, also skipped when the solution
            // path is empty; the not-found message below shows the configured name, not the
            // combined path.
            if (!string.IsNullOrEmpty(configFile) && !File.Exists(configFile) && string.IsNullOrEmpty(Path.GetDirectoryName(configFile)) && !string.IsNullOrEmpty(ExecutionContext.Solution.SolutionPath))
            {
                configFile = Path.Combine(ExecutionContext.Solution.SolutionPath, configFile);
            }

            if (!File.Exists(configFile))
            {
                return StepExecuteResult.ErrorResult("Synchronisation", $"File: {ConfigurationData} Not Found.", null);
            }

            var userSettings = ExecutionContext.UserSettings;
            // A null XmlResolver keeps Load from fetching external DTDs or entities.
            var projectXML = new XmlDocument {XmlResolver = null};

            projectXML.Load(configFile);

            var configurationRootNode = projectXML.SelectSingleNode("//Configuration");
            var parametersNode = projectXML.SelectSingleNode("//Configuration/Parameters");

            // Guarantees a Parameters element for the run metadata below; this requires a
            // Configuration element somewhere in the file.
            if (parametersNode == null)
            {
                XmlNode parametersElement = configurationRootNode.OwnerDocument.CreateElement("Parameters");
                configurationRootNode.AppendChild(parametersElement);
                parametersNode = projectXML.SelectSingleNode("//Configuration/Parameters");
            }

            if (parametersNode != null)
            {
                // Each Parameter whose name matches a user setting gets a new value: encrypted
                // settings are decrypted, connection-string settings are rebuilt through
                // SecureSqlConnectionString, and anything else is token-expanded. Parameters
                // without a matching setting keep the file's value. Every Parameter needs both a
                // name and a value attribute.
                foreach (XmlNode node in parametersNode.ChildNodes)
                {
                    if (node.Name == "Parameter")
                    {
                        var name = node.Attributes["name"].InnerText;
                        if (userSettings.TryGetValue(name, out var userSetting))
                        {
                            if (userSetting.Type == UserSettingType.UserEncrypted)
                            {
                                node.Attributes["value"].InnerText = ExecutionContext.SecurityService.DecyptValue(userSetting.Value);
                            }
                            else if(userSetting.Type == UserSettingType.UserConnectionString)
                            {
                                node.Attributes["value"].InnerText = new SecureSqlConnectionString(ExecutionContext.SecurityService, userSetting.Value).GetConnectionString();
                            }
                            else
                            {
                                node.Attributes["value"].InnerText = ExecutionContext.Tokeniser.Expand(userSetting.Value);
                            }
                        }
                    }
                }

                // Written after the user overrides, and AppendProperty overwrites an existing
                // parameter of the same name, so these names always carry the values computed
                // here. Dates use the current culture, while the step index and the flag use the
                // invariant one.
                AppendProperty(parametersNode, "DATASYNC_STEP_LAST_RUN", LastSuccessfulRun.ToString(CultureInfo.CurrentCulture));
                AppendProperty(parametersNode, "DATASYNC_STEP_CURRENT_RUN", ExecutionContext.StartTime.ToString(CultureInfo.CurrentCulture));
                AppendProperty(parametersNode, "DATASYNC_STEP_INSTANCE_ID", ExecutionContext.InstanceID);
                AppendProperty(parametersNode, "DATASYNC_STEP_CURRENT_STEP", ExecutionContext.CurrentStepIndex.ToString(CultureInfo.InvariantCulture));
                AppendProperty(parametersNode, "DATASYNC_STEP_CURRENT_STEP_NAME", ExecutionContext.CurrentStep.Name);
                AppendProperty(parametersNode, "DATASYNC_STEP_LAST_RUN_SUCCESS", true.ToString(CultureInfo.InvariantCulture));
                AppendProperty(parametersNode, "DATASYNC_STEP_CONTEXT", ExecutionContext.Context);
            }

            // The project is built from the edited in-memory XML, so the overrides never reach the
            // file on disk; the handler itself is passed as the last argument.
            var project = SynchronisationProject.Open(projectXML.OuterXml, configFile, null, this);

            // A project missing either side only logs a warning and the step still counts as a
            // success.
            if (project.SourceData == null || project.DestData == null)
            {
                ExecutionContext.LogEvent(LogSeverity.Warning, "Synchronisation", "You must specify settings for A and B before this operation can start.", null);
                return StepExecuteResult.Success;
            }

            // Zeroed here so errors from an earlier run of the same handler instance don't count
            // towards this one.
            ErrorCount = 0;
            FailOnError = project.SyncFailOnError;

            var operation = new SynchronisationOperation
            {
                SolutionPath = ExecutionContext.Solution.SolutionPath,
                SolutionName = ExecutionContext.Solution.SolutionName,
                Key = Key,
                Log = this,
                SyncStaus = this
            };

            try
            {
                // Log and SyncStaus both point at this handler, so error callbacks made through
                // them during the run raise ErrorCount via LogEvent.
                operation.Execute(project);

                // The outcome depends only on the error count, and row counts are reported either
                // way. E.g. 2 errors with 100 rows added gives Failure, AddCount 100 and Trace
                // "2".
                var result = new StepExecuteResult
                {
                    Type = ErrorCount > 0 ? StepTaskResult.Failure : StepTaskResult.Success,
                    SourceRowCount = operation.OperationResult.SourceRowCount,
                    TargetRowCount = operation.OperationResult.TargetRowCount,
                    AddCount = operation.OperationResult.AddCount,
                    UpdateCount = operation.OperationResult.UpdateCount,
                    DeleteCount = operation.OperationResult.DeleteCount
                };

                if (result.Type == StepTaskResult.Failure)
                {
                    result.Message = "Errors occurred during the data synchronisation. See logs for more information";
                    result.Trace = ErrorCount.ToString();
                }

                return result;
            }
            catch (Exception ex)
            {
                // An exception from the operation becomes an error result instead of propagating,
                // and no row counts are reported.
                return StepExecuteResult.ErrorResult(ex);
            }
        }

        /// <summary>
        /// Only Error severity raises ErrorCount. An empty source is replaced by the current step's
        /// name, and the context argument is not passed on.
        /// </summary>
        public void LogEvent(LogSeverity severity, string source, string message, string stacktrace, string context)
        {
            if (severity == LogSeverity.Error)
            {
                ErrorCount++;
            }

            if (string.IsNullOrEmpty(source))
            {
                ExecutionContext.LogEvent(severity, ExecutionContext.CurrentStep.Name, message, stacktrace);
            }
            else
            {
                ExecutionContext.LogEvent(severity, source, message, stacktrace);
            }
        }

        void IDataSynchronizationStatus.LogMessage(string message)
        {
            // Status messages are logged at Error severity, so each call raises ErrorCount and
            // makes the run end as a Failure.
            LogEvent(LogSeverity.Error, ExecutionContext.CurrentStep.Name, message, null, null);
        }

        void IDataSynchronizationStatus.Message(string message)
        {
            LogEvent(LogSeverity.Information, ExecutionContext.CurrentStep.Name, message, null, null);
        }

        void IDataSynchronizationStatus.Progress(int max, int value)
        {
        }

        /// <summary>
        /// Looks up a direct child Parameter by name with XPath. If one is found, only its value
        /// attribute is updated; otherwise a new Parameter with name and value attributes is
        /// appended. The name sits inside double quotes in the query, so it must not contain one.
        /// </summary>
        private void AppendProperty(XmlNode propertiesNode, string name, string value)
        {
            var existingParameter = propertiesNode.SelectSingleNode(string.Format(@"Parameter[@name=""{0}""]", name));

            if (existingParameter != null)
            {
                existingParameter.Attributes["value"].InnerText = value;
                return;
            }

            var param = propertiesNode.OwnerDocument.CreateElement("Parameter");
            var nameAttribute = propertiesNode.OwnerDocument.CreateAttribute("name");
            nameAttribute.Value = name;
            var valueAttribute = propertiesNode.OwnerDocument.CreateAttribute("value");
            valueAttribute.Value = value;

            param.Attributes.Append(nameAttribute);
            param.Attributes.Append(valueAttribute);

            propertiesNode.AppendChild(param);
        }

        private void AppendAttribute(XmlNode node, string name, string value)
        {
            if (node.Attributes[name] == null)
            {
                node.Attributes.Append(node.OwnerDocument.CreateAttribute(name));
            }
            node.Attributes[name].Value = value;
        }

        /// <summary>
        /// Resolves a user setting the same way Execute fills parameters (decrypt, rebuild the
        /// connection string, or take it raw), then converts the text to T with
        /// DataSchemaTypeConverter. A missing key yields default(T). Unlike Execute, plain values
        /// are not token-expanded.
        /// </summary>
        public T GetValue<T>(string key)
        {
            if (ExecutionContext.UserSettings.TryGetValue(key, out var userSetting))
            {
                if (userSetting.Type == UserSettingType.UserEncrypted)
                {
                    return DataSchemaTypeConverter.ConvertTo<T>(ExecutionContext.SecurityService.DecyptValue(userSetting.Value));
                }
                else if (userSetting.Type == UserSettingType.UserConnectionString)
                {
                    return DataSchemaTypeConverter.ConvertTo<T>(new SecureSqlConnectionString(ExecutionContext.SecurityService, userSetting.Value).GetConnectionString());
                }

                return DataSchemaTypeConverter.ConvertTo<T>(userSetting.Value);
            }

            return default;
        }

        /// <summary>
        /// Only a missing key returns defaultValue; a setting that is found is converted even when
        /// its value is empty.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            if (ExecutionContext.UserSettings.TryGetValue(key, out var userSetting))
            {
                if (userSetting.Type == UserSettingType.UserEncrypted)
                {
                    return DataSchemaTypeConverter.ConvertTo<T>(ExecutionContext.SecurityService.DecyptValue(userSetting.Value));
                }
                else if (userSetting.Type == UserSettingType.UserConnectionString)
                {
                    return DataSchemaTypeConverter.ConvertTo<T>(new SecureSqlConnectionString(ExecutionContext.SecurityService, userSetting.Value).GetConnectionString());
                }

                return DataSchemaTypeConverter.ConvertTo<T>(userSetting.Value);
            }

            return defaultValue;
        }

        /// <summary>
        /// Stores the value's text both as a user setting and as a tokeniser token, so later
        /// GetValue calls and token expansion in later steps see it; a null value is stored as
        /// null.
        /// </summary>
        public void SetValue<T>(string key, T value)
        {
            ExecutionContext.UserSettings[key] = new UserSetting { Name = key, Value = value?.ToString() };
            ExecutionContext.Tokeniser.AddToken(key, value?.ToString());
        }

        public void DeleteValue(string key)
        {
            throw new NotSupportedException();
        }
    }
}
