/*
 * Runs a data sync project file as a console step. Execute resolves the project path from tokens
 * and the configured root, then loads the project XML. It overwrites each Property value that has
 * a matching non-empty console setting, decrypting connection strings and encrypted settings, and
 * adds Auto_ run properties and the step's app settings. It then opens the edited XML as a
 * SynchronisationProject and runs a SynchronisationOperation, passing the handler itself as the
 * log and status sink. Engine or status messages logged at Error severity raise ErrorCount, which
 * decides whether the step result is an error. The two TransformMessage methods convert step data
 * to and from a Command XML string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Belverel.Console.Library;
using DataSchemaTypeConverter = Belverel.Console.Library.DataSchemaTypeConverter;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using ConnectionRegistryItem = Belverel.DataSync.ConnectionRegistryItem;
using LogSeverity = Belverel.Console.Library.Entities.LogSeverity;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Choices for ChangeSetMode; Execute compares against "Yes" and "Default" ignoring case, so
    /// "No" simply never enables change-set saving.
    /// </summary>
    public class DataSyncFileChangeSetConfigurationListItems : DesignerListCollection
    {
        public DataSyncFileChangeSetConfigurationListItems(IDataService dataService)
        {
            Add(new DesignerListItem() { Value = "Default", Text = "Default" });
            Add(new DesignerListItem() { Value = "Yes", Text = "Yes" });
            Add(new DesignerListItem() { Value = "No", Text = "No" });
        }
    }

    [Designer(DisplayName = "Data Sync Project File", Description = "Starts a Data Sync Project from a File.")]
    public class DataSyncFileStepHandler : StepHandler<DataSyncFileStepHandlerData>, IDataSynchronizationStatus, IDataSourceLog, IDataSourceRegistryProvider, IValueStoreService
    {
        /// <summary>
        /// Raised by both LogEvent methods whenever a message arrives at Error severity, and read
        /// once after the operation finishes to choose between an error and a success result.
        /// </summary>
        public int ErrorCount { get; set; }

        public override bool HtmlEncodeTokens => true;

        public override StepExecuteResult Execute(DataSyncFileStepHandlerData data)
        {
            Settings.Update(true);

            // Tokens are expanded before the root is joined on, so a token can supply a relative
            // name or a full path.
            data.ProjectFileName = Tokeniser.Expand(data.ProjectFileName, Tokens);

            var appHome = Settings.GetSetting<string>(SettingKey.DataSyncProjectRoot);

            // Path.Combine returns the second part unchanged when it is already rooted, so an
            // absolute project path ignores the root; e.g. root "D:\Sync" and name "Orders" gives
            // "D:\Sync\Orders", which the next check turns into "D:\Sync\Orders.dsprj".
            data.ProjectFileName = string.IsNullOrEmpty(appHome) ? data.ProjectFileName : System.IO.Path.Combine(Tokeniser.Expand(appHome, Tokens), data.ProjectFileName);

            // The check ignores case, so "Orders.DSPRJ" is kept as is and not given a second
            // extension.
            if (!data.ProjectFileName.EndsWith(".dsprj", StringComparison.OrdinalIgnoreCase))
            {
                data.ProjectFileName += ".dsprj";
            }

            // A missing file ends the step with an error result rather than an exception.
            if (!System.IO.File.Exists(data.ProjectFileName))
            {
                return StepExecuteResult.ErrorResult($"DataSync Project '{data.ProjectFileName}' file not Found.");
            }

            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, "DataSyncFileStepHandler.Execute", $"Opening DataSync Project '{data.ProjectFileName}'");

            // With XmlResolver set to null the document loads without resolving external DTDs or
            // entities.
            var projectDoc = new XmlDocument() { XmlResolver = null };
            projectDoc.Load(data.ProjectFileName);

            // Despite its name, this holds the root Project element.
            var name = projectDoc.SelectSingleNode("/Project");

            if (name != null)
            {
                // The project is renamed to the step name, overwriting any Name already in the
                // file.
                AppendAttribute(name, "Name", StepName);
            }

            var props = projectDoc.SelectSingleNode("/Project/Properties");

            // A project without Properties gets an empty element so the Auto_ and app-setting
            // properties below have somewhere to go; it is reselected so props points at the new
            // node.
            if (props == null)
            {
                var propertiesNode = name.OwnerDocument.CreateElement("Properties");

                name.AppendChild(propertiesNode);

                props = projectDoc.SelectSingleNode("/Project/Properties");
            }

            if (props != null)
            {
                // Only Property children are used; each one's Name attribute is looked up as a
                // console setting of the same name.
                foreach (XmlNode node in props.ChildNodes)
                {
                    if (node.Name == "Property")
                    {
                        var setting = Settings.GetSettingObject(node.Attributes["Name"].InnerText);

                        // A setting that is absent or empty leaves the value written in the
                        // project file in place.
                        if (setting != null && !string.IsNullOrEmpty(setting.Value))
                        {
                            if (setting.Type == SettingType.SqlConnection)
                            {
                                // Convert Encrypted Connection Strings back to Plain Text.
                                node.Attributes["Value"].InnerText = new SecureSqlConnectionString(SecurityService, setting.Value).GetConnectionString();
                            }
                            else if (setting.Type == SettingType.Encrypted || setting.Type == SettingType.Password)
                            {
                                // Decrypt Settings for Project Execution passwords in plain Text.
                                node.Attributes["Value"].InnerText = SecurityService.GetEncryptedString(setting.Value);
                            }
                            else
                            {
                                node.Attributes["Value"].InnerText = setting.Value;
                            }
                        }
                    }
                }

                // Runs with no last success or trigger time pass a fixed fallback date; both
                // values are formatted with the invariant culture as "yyyy-MM-dd HH:mm:ss".
                var lastdt = LastSuccessfulRun.HasValue ? LastSuccessfulRun.Value : DateTime.Parse("1970-01-01");
                var triggerDt = TriggerTime.HasValue ? TriggerTime.Value : DateTime.Parse("1970-01-01");

                // AppendProperty replaces a same-named property, so these Auto_ values win over
                // anything in the file or from the settings loop above.
                AppendProperty(props, "Auto_LastSuccessfulRun", lastdt.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                AppendProperty(props, "Auto_TriggerTime", triggerDt.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));

                AppendProperty(props, "Auto_InstanceID", InstanceID.ToString(System.Globalization.CultureInfo.InvariantCulture));
                AppendProperty(props, "Auto_ProjectID", ProjectID.ToString(System.Globalization.CultureInfo.InvariantCulture));
                AppendProperty(props, "Auto_ProjectName", ProjectName);
                AppendProperty(props, "Auto_StepID", StepID.ToString(System.Globalization.CultureInfo.InvariantCulture));
                AppendProperty(props, "Auto_StepName", StepName);
                AppendProperty(props, "Auto_Execute", "True");
                // An XML context is not passed as a property; Auto_Context is then given null, and
                // any other non-empty or empty context goes through as it stands.
                AppendProperty(props, "Auto_Context", ContextIsXmlDocument(Context) ? null : Context);

                // App settings are applied last, so one named like an Auto_ or file property
                // overrides it; only the value is token-expanded, not the name.
                foreach (var a in data.AppSettings)
                {
                    AppendProperty(props, a.Name, Tokeniser.Expand(a.Value, Tokens));
                }
            }

            // The handler serves as both log and status sink, so engine messages reach LogService
            // and can raise ErrorCount.
            var operation = new SynchronisationOperation
            {
                Log = this,
                SyncStaus = this,
                SolutionPath = Settings.GetSetting<string>(SettingKey.DataSyncSolutionRoot),
                SolutionName = StepID.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Key = $"T{StepID}", // Temp Key Value 
            };

            // && binds tighter than ||, so change sets are saved when the mode is "Yes", or when
            // it is "Default" and the EnableDataCompareChangeSetShare setting is true.
            if (data.ChangeSetMode.Equals("Yes", StringComparison.OrdinalIgnoreCase)
                || data.ChangeSetMode.Equals("Default", StringComparison.OrdinalIgnoreCase) && Settings.GetSetting(SettingKey.EnableDataCompareChangeSetShare, false))
            {
                operation.DataCompareChangeSetResults = (s) =>
                {
                    WriteChangeSet(s);
                };
            }

            // The project is opened from the edited in-memory XML, so the overrides take effect
            // while the file on disk stays unchanged.
            var project = SynchronisationProject.Open(projectDoc.OuterXml, $"{StepName}.dsprj", this, this);

            // A project missing either its source or its destination logs a warning and counts as
            // success without running the operation.
            if (project.SourceData == null || project.DestData == null)
            {
                LogEvent(LogSeverity.Warning,"Empty DataSync Project");

                return StepExecuteResult.Success;
            }

            // Any exception becomes an error result that carries the row counts reached so far,
            // with the wrapped message and exception XML as trace.
            try
            {
                operation.Execute(project);
            }
            catch (Exception ex)
            {
                var e = new ExceptionWrapper<Exception>(ex);

                return new StepExecuteResult
                {
                    Type = StepExecuteResultType.Error,
                    SourceRowCount = operation.OperationResult.SourceRowCount,
                    TargetRowCount = operation.OperationResult.TargetRowCount,
                    AddCount = operation.OperationResult.AddCount,
                    UpdateCount = operation.OperationResult.UpdateCount,
                    DeleteCount = operation.OperationResult.DeleteCount,
                    Message = e.Message,
                    Trace = e.ExceptionXml
                };
            }

            // A run that returns normally is still an error if any Error-severity message was
            // logged; e.g. three logged errors give an error result whose Trace is "3".
            var result = new StepExecuteResult
            {
                Type = ErrorCount > 0 ? StepExecuteResultType.Error : StepExecuteResultType.Success,
                SourceRowCount = operation.OperationResult.SourceRowCount,
                TargetRowCount = operation.OperationResult.TargetRowCount,
                AddCount = operation.OperationResult.AddCount,
                UpdateCount = operation.OperationResult.UpdateCount,
                DeleteCount = operation.OperationResult.DeleteCount
            };

            if (result.Type == StepExecuteResultType.Error)
            {
                result.Message = "Synchronisation failed with errors.";
                result.Trace = ErrorCount.ToString();
            }

            return result;
        }

        /// <summary>
        /// Compresses the serialized change set into a new temp file and hands the path to
        /// ChangeSetService; the using blocks close the GZip and file streams first, so the saved
        /// file is complete.
        /// </summary>
        private void WriteChangeSet(DataCompareChangeSetOuvviXmlSerializer s)
        {
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, "DataSyncFileStepHandler.Execute", "Saving ChangeSet");

            var path = Utility.GetTempFileName();

            using (var fs = new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate))
            using (var zs = new System.IO.Compression.GZipStream(fs, System.IO.Compression.CompressionMode.Compress))
            {
                s.WriteXml(zs);
            }

            ChangeSetService.ChangeSetSave(InstanceID, ProjectID, StepID, path);
        }

        /// <summary>
        /// Produces an indented Command element whose attributes are ProjectFileName (with quotes
        /// stripped) and ChangeSetMode, plus an AppSettings element holding one AppSetting per
        /// entry with a non-empty Name.
        /// </summary>
        public override string TransformMessage(DataSyncFileStepHandlerData message)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                var xmlWriter = new XmlTextWriter(ms, new System.Text.UTF8Encoding());

                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartElement("Command");
                xmlWriter.WriteAttributeString("ProjectFileName", StringHelper.StripQuotes(message.ProjectFileName));
                xmlWriter.WriteAttributeString("ChangeSetMode", message.ChangeSetMode);

                xmlWriter.WriteStartElement("AppSettings");

                foreach (var item in message.AppSettings)
                {
                    if (!string.IsNullOrEmpty(item.Name))
                    {
                        xmlWriter.WriteStartElement("AppSetting");
                        xmlWriter.WriteAttributeString("Name", item.Name);
                        xmlWriter.WriteAttributeString("Value", item.Value);
                        xmlWriter.WriteEndElement();
                    }
                }

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                // The writer buffers, so it is flushed before the stream is rewound and read back
                // as UTF-8 text.
                xmlWriter.Flush();

                ms.Seek(0, System.IO.SeekOrigin.Begin);

                using (var sr = new System.IO.StreamReader(ms, new System.Text.UTF8Encoding()))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Reads the Command XML back; a null or empty message returns a new default data object
        /// untouched.
        /// </summary>
        public override DataSyncFileStepHandlerData TransformMessage(string message)
        {
            var data = new DataSyncFileStepHandlerData();

            if (!string.IsNullOrEmpty(message))
            {
                // Cleared so that the result holds only the app settings found in the message.
                data.AppSettings.Clear();

                using (var xmlStringReader = new System.IO.StringReader(message))
                {
                    var xmlReader = new XmlTextReader(xmlStringReader);

                    // Elements are matched by name ignoring case wherever they sit in the tree,
                    // not only under their expected parents.
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            if (xmlReader.Name.Equals("Command", StringComparison.OrdinalIgnoreCase))
                            {
                                data.ProjectFileName = xmlReader.GetAttributeVal<string>("ProjectFileName");
                                // A message without ChangeSetMode reads as "Default".
                                data.ChangeSetMode = xmlReader.GetAttributeVal<string>("ChangeSetMode", "Default");
                            }

                            if (xmlReader.Name.Equals("AppSetting", StringComparison.OrdinalIgnoreCase))
                            {
                                data.AppSettings.Add(new DataSyncFileAppSetting
                                {
                                    Name = xmlReader.GetAttributeVal<string>("Name"),
                                    Value = xmlReader.GetAttributeVal<string>("Value")
                                });
                            }
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Updates the value of the first direct Property child whose Name matches exactly, case
        /// included; otherwise appends a new Property with Name and Value attributes.
        /// </summary>
        private void AppendProperty(XmlNode propertiesNode, string name, string value)
        {
            var n = propertiesNode.SelectNodes("Property").Cast<XmlNode>().FirstOrDefault(p => p.Attributes?["Name"]?.Value == name);
            
            if (n != null)
            {
                n.Attributes["Value"].InnerText = value;
                return;
            }

            var newNode = propertiesNode.OwnerDocument.CreateElement("Property");

            var nameAttribute = propertiesNode.OwnerDocument.CreateAttribute("Name");
            nameAttribute.Value = name;

            var valueAtribute = propertiesNode.OwnerDocument.CreateAttribute("Value");
            valueAtribute.Value = value;

            newNode.Attributes.Append(nameAttribute);
            newNode.Attributes.Append(valueAtribute);

            propertiesNode.AppendChild(newNode);
        }

        /// <summary>
        /// Creates the attribute when it is absent, then sets its value, so an existing attribute
        /// is overwritten.
        /// </summary>
        private void AppendAttribute(XmlNode node, string name, string value)
        {
            if (node.Attributes[name] == null)
            {
                node.Attributes.Append(node.OwnerDocument.CreateAttribute(name));
            }
            node.Attributes[name].Value = value;
        }

        /// <summary>
        /// Error entries increase ErrorCount before being written to the step log; Message logs at
        /// Information and LogMessage at Error.
        /// </summary>
        private void LogEvent(LogSeverity severity, string message)
        {
            if (severity == LogSeverity.Error)
            {
                ErrorCount++;
            }

            LogService.LogEvent(InstanceID, ProjectID, StepID, severity, "DataSyncFileStepHandler.Execute", message);
        }

        /// <summary>
        /// Returns true only for a non-empty string that loads as an XML document; only
        /// XmlException counts as "not XML", so other exceptions still propagate.
        /// </summary>
        private static bool ContextIsXmlDocument(string context)
        {
            if (string.IsNullOrEmpty(context))
            {
                return false;
            }

            try
            {
                var doc = new XmlDocument() { XmlResolver = null };

                doc.LoadXml(context);

                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        #region IDataSynchronizationStatus

        public bool FailOnError { get; set; }

        /// <summary>
        /// Always reports true and ignores assignments, so the engine is never told to stop.
        /// </summary>
        public bool ContinueProcessing { get => true; set { } }

        /// <summary>
        /// Progress updates are accepted and discarded.
        /// </summary>
        public void Progress(int max, int value)
        {
        }

        public void Message(string message)
        {
            LogEvent(LogSeverity.Information, message);
        }
        #endregion

        #region IDataSourceLog

        /// <summary>
        /// Every message from the data source log counts as an error and raises ErrorCount.
        /// </summary>
        public void LogMessage(string message)
        {
            LogEvent(LogSeverity.Error, message);
        }

        #endregion

        #region IDataSourceRegistryProvider

        /// <summary>
        /// Returns a new empty dictionary on each read, so entries added to it are not kept.
        /// </summary>
        public IDictionary<string, ConnectionRegistryItem> Items => new Dictionary<string,ConnectionRegistryItem>();

        public string RegistryPath => null;

        /// <summary>
        /// Both this and ServiceUrl return Settings.OuvviServiceUrl.
        /// </summary>
        public string RegistryNavigateUrl => Settings.OuvviServiceUrl;

        public string Title => null;

        public string ServiceUrl => Settings.OuvviServiceUrl;

        #endregion IDataSourceRegistryProvider

        /// <summary>
        /// An empty key returns null; a found library item is converted to the DataSync registry
        /// type by serializing it to XML and parsing that back; an unknown key throws
        /// ArgumentException.
        /// </summary>
        public ConnectionRegistryItem Get(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;

            var item = ConnectionLibrary.ConnectionRegistryItemGet(key);

            if (item != null)
            {
                return ConnectionRegistryItem.FromXmlString(ConnectionRegistryProvider.ToXmlString(item));
            }

            throw new ArgumentException(string.Format("Connection Library Item '{0}' not found in Library.", key));
        }

        /// <summary>
        /// The key is stored as both Name and Key, with the item serialized to XML as the
        /// configuration.
        /// </summary>
        public void Update(string key, ConnectionRegistryItem item)
        {
            var config = new RegistryItem
            {
                Name = key,
                Key = key,
                Description = item.Description,
                DataType = item.DataType,
                Configuration = ConnectionRegistryItem.ToXmlString(item)
            };

            DataService.RegistryUpdate(config);
        }

        /// <summary>
        /// Like Update, but it uses the item's own Key and adds a new registry entry instead of
        /// updating one.
        /// </summary>
        public void Save(ConnectionRegistryItem item)
        {
            var config = new RegistryItem
            {
                Name = item.Key,
                Key = item.Key,
                Description = item.Description,
                DataType = item.DataType,
                Configuration = ConnectionRegistryItem.ToXmlString(item)
            };

            DataService.RegistryAdd(config);
        }

        public void Delete(ConnectionRegistryItem item)
        {
            DataService.RegistryDelete(item.Key);
        }

        /// <summary>
        /// Retrieve an Item from ValueStore 
        /// May Parse a .NET Value Type or a Encrypted Setting with which ever service is appropriate 
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="key">Key</param>
        /// <returns>The Value</returns>
        public T GetValue<T>(string key)
        {
            // The raw setting string goes through SecurityService.GetEncryptedString before
            // conversion, so encrypted and plain settings are read by the same path.
            return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting<string>(key)));
        }

        /// <summary>
        /// Retrieve an Item from ValueStore 
        /// May Parse a .NET Value Type or a Encrypted Setting with which ever service is appropriate 
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="key">Key</param>
        /// <param name="defaultValue">Default Value if not found</param>
        /// <returns>The Value or the Default if not found</returns>
        public T GetValue<T>(string key, T defaultValue)
        {
            // The default is turned into a string and given to the settings lookup as its
            // fallback, so it goes through the same decryption and conversion as a stored value.
            return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting<string>(key, defaultValue.ToString())));
        }

        /// <summary>
        /// Retrieve an Item from ValueStore 
        /// May Parse a .NET Value Type or a Encrypted Setting with which ever service is appropriate 
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="id">Id</param>
        /// <param name="key">Key</param>
        /// <returns>The Value</returns>
        public T GetValue<T>(string id, string key)
        {
            return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting<string>(key)));
        }

        /// <summary>
        /// Retrieve an Item from ValueStore 
        /// May Parse a .NET Value Type or a Encrypted Setting with which ever service is appropriate 
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="id">Id</param>
        /// <param name="key">Key</param>
        /// <returns>The Value</returns>
        public T GetValue<T>(Guid id, string key)
        {
            return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting<string>(key)));
        }

        /// <summary>
        /// Retrieve an Item from ValueStore 
        /// May Parse a .NET Value Type or a Encrypted Setting with which ever service is appropriate 
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="key">Key</param>
        /// <param name="defaultValue">Default Value if not found</param>
        /// <returns>The Value or the Default if not found</returns>
        public T GetValue<T>(string id, string key, T defaultValue)
        {
            return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting<string>(key, defaultValue.ToString())));
        }

        /// <summary>
        /// Retrieve an Item from ValueStore 
        /// May Parse a .NET Value Type or a Encrypted Setting with which ever service is appropriate 
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="key">Key</param>
        /// <param name="defaultValue">Default Value if not found</param>
        /// <returns>The Value or the Default if not found</returns>
        public T GetValue<T>(Guid id, string key, T defaultValue)
        {
            return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting<string>(key, defaultValue.ToString())));
        }

        /// <summary>
        /// Set an Item in the ValueStore to be stored with the Project
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="key">Key</param>
        /// <param name="value">Value to Store</param>
        /// <remarks>Sensitive settings encrypted</remarks>
        public void SetValue<T>(string key, T value)
        {
            // Values are stored as their ToString text; a null value is stored as null.
            Settings.SetSetting(key, value?.ToString());
        }

        /// <summary>
        /// Set an Item in the ValueStore to be stored with the Project
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="id">Id</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value to Store</param>
        /// <remarks>Sensitive settings encrypted</remarks>
        public void SetValue<T>(string id, string key, T value)
        {
            Settings.SetSetting(key, value?.ToString());
        }

        /// <summary>
        /// Set an Item in the ValueStore to be stored with the Project
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="key">Key</param>
        /// <param name="value">Value to Store</param>
        /// <remarks>Sensitive settings encrypted</remarks>
        public void SetValue<T>(Guid id, string key, T value)
        {
            Settings.SetSetting(key, value?.ToString());
        }

        /// <summary>
        /// Remove a Key from the Store
        /// </summary>
        /// <param name="key">Key</param>
        /// <remarks>Not Supported</remarks>
        public void DeleteValue(string key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Remove a Key from the Store
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="key">Key</param>
        /// <remarks>Not Supported</remarks>
        public void DeleteValue(string id, string key)
        {
            throw new NotSupportedException();
        }        
        
        /// <summary>
        /// Remove a Key from the Store
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="key">Key</param>
        /// <remarks>Not Supported</remarks>
        public void DeleteValue(Guid id, string key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Engine log entries raise ErrorCount on Error, and their severity is mapped onto the
        /// console enum by member name through Enum.Parse, so each DataSync severity name must also
        /// exist in the console enum or parsing throws.
        /// </summary>
        public void LogEvent(DataSync.LogSeverity severity, string source, string message, string stacktrace, string context)
        {
            if (severity == DataSync.LogSeverity.Error)
            {
                ErrorCount++;
            }

            LogService.LogEvent(InstanceID, ProjectID, StepID, (Belverel.Console.Library.Entities.LogSeverity)Enum.Parse(typeof(Belverel.Console.Library.Entities.LogSeverity), severity.ToString()),
                source, message, stacktrace);
        }
    }
}
