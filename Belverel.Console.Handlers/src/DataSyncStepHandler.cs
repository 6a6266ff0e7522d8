using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
using Belverel.DataSync.Providers;
using LogSeverity = Belverel.DataSync.LogSeverity;
using ProviderParameter = Belverel.DataSync.Providers.ProviderParameter;
using ConnectionRegistryItem = Belverel.DataSync.ConnectionRegistryItem;

namespace Belverel.Console.Handlers
{
    /// <summary>                    
    /// Data Synchronisation Studio Handler                    
    /// </summary>                    
    [Designer(DisplayName = "Data Sync Project", Description="Starts a Data Synchronisation Studio project.")]
    public class DataSyncStepHandler : StepHandler<DataSyncStepData>, IDataSynchronizationStatus, IDataSourceLog, IDataSourceRegistryProvider, IValueStoreService, IDataSourceSecurityService
    {
        /// <summary>
        /// Gets or sets the error count.
        /// </summary>
        /// <value>
        /// The error count.
        /// </value>
        public int ErrorCount { get; set; }

        /// <summary>
        /// Gets a value indicating whether tokens are HTML encoded.
        /// </summary>
        public override bool HtmlEncodeTokens
        {
            get { return true; }
        }

        /// <summary>
        /// Executes the specified step data.
        /// </summary>
        /// <param name="data">The step data.</param>
        /// <returns></returns>
        /// <exception cref="System.ApplicationException">Error extracting DataSync Project from Message body.</exception>
        public override StepExecuteResult Execute(DataSyncStepData data)
        {
            // Used when the project node has no SyncOption attribute. BtoA and AandB are rejected
            // further down, so only AtoB reaches the engine.
            var syncAtoB = "SyncAtoB";
            
			// Always Refresh Settings
			Settings.Update(true);

			// Get the .dsprj project from the step message.
            var dsProject = ExtractDSProjectFromStep(data.Project);

	        var doc = new XmlDocument();
            doc.LoadXml(dsProject);

	        var projectNode = doc.SelectSingleNode("/Project");
	        if (projectNode != null)
	        {
				AppendAttribute(projectNode, "Name", StepName);
				// The project Name is always overwritten with the step name, so the engine sees
				// the step name whatever the stored XML says.
				syncAtoB = XmlHelper.GetAttributeVal(projectNode, "SyncOption", syncAtoB);
		    }

	        // Insert Settings property nodes
			var propertiesNode = doc.SelectSingleNode("/Project/Properties");
	        if (propertiesNode == null)
	        {
				// Creates an empty Properties element so the Auto_ properties below always have a
				// parent.
				var node = projectNode.OwnerDocument.CreateElement("Properties");
				projectNode.AppendChild(node);

				// Now re-select
				propertiesNode = doc.SelectSingleNode("/Project/Properties");
			}

	        if (propertiesNode != null)
	        {
		        foreach (XmlNode node in propertiesNode.ChildNodes)
		        {
			        if (node.Name == "Property")
			        {
				        // Each Property element must carry a Name attribute. Properties with no
				        // stored setting, or with an empty setting value, keep the value already
				        // in the project XML.
				        var setting = Settings.GetSettingObject(node.Attributes["Name"].InnerText);

				        if (setting != null && !string.IsNullOrEmpty(setting.Value))
				        {
					        // Encrypt or Decrypt Strings as required.
					        if (setting.Type == SettingType.SqlConnectionString)
					        {
						        // Connection strings go through SecureSqlConnectionString before
						        // they are written into the project.
						        node.Attributes["Value"].InnerText = new SecureSqlConnectionString(SecurityService, setting.Value).GetConnectionString();
					        }
					        else if (setting.Type == SettingType.EncryptedString || setting.Type == SettingType.EncryptedText)
					        {
						        // Encrypted settings are written as returned by
						        // GetEncryptedString, not as the raw stored value.
						        node.Attributes["Value"].InnerText = SecurityService.GetEncryptedString(setting.Value);
					        }
					        else
					        {
						        node.Attributes["Value"].InnerText = setting.Value;
					        }
						}
					}
			    }

				// Add Auto_ Parameters
				var lastSuccessfulRun = LastSuccessfulRun.HasValue ? LastSuccessfulRun.Value : DateTime.Parse("1970-01-01");
				// When there is no previous run or no trigger time, 1970-01-01 is used so the
				// property always holds a parseable date.
				var triggerTime = TriggerTime.HasValue ? TriggerTime.Value : DateTime.Parse("1970-01-01");

				// Dates are written as "yyyy-MM-dd HH:mm:ss", for example 2021-03-04 05:06:07,
				// with no time zone.
				AppendProperty(propertiesNode, "Auto_LastSuccessfulRun", lastSuccessfulRun.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
				AppendProperty(propertiesNode, "Auto_TriggerTime", triggerTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
				// Ids are written with the invariant culture so project expressions parse the same
				// on every server.
				AppendProperty(propertiesNode, "Auto_InstanceID", InstanceID.ToString(System.Globalization.CultureInfo.InvariantCulture));
				AppendProperty(propertiesNode, "Auto_ProjectID", ProjectID.ToString(System.Globalization.CultureInfo.InvariantCulture));
				AppendProperty(propertiesNode, "Auto_ProjectName", ProjectName);
				AppendProperty(propertiesNode, "Auto_StepID", StepID.ToString(System.Globalization.CultureInfo.InvariantCulture));				
				AppendProperty(propertiesNode, "Auto_StepName", StepName);
				AppendProperty(propertiesNode, "Auto_Execute", "True");
				// An XML context gets a null value here. That context is passed through
				// InitializationData further down instead.
				AppendProperty(propertiesNode, "Auto_Context", ContextIsXmlDocument(Context) ? null : Context);
			}

			// Core REST to REST Token Transfer Communication Method
	        var dsSourceNode = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']");
			if (dsSourceNode != null)
	        {
				var attribute = dsSourceNode.Attributes["Type"];
		        // The Type attribute must match this assembly-qualified name exactly. Any other
		        // source provider skips the context injection.
		        if (attribute != null && attribute.Value == "Belverel.DataSync.Providers.Ouvvi.OuvviQueueDataSourceReader, Belverel.DataSync.Providers.Ouvvi")
		        {
			        var initializationData = dsSourceNode.SelectSingleNode("InitializationData");
			        var contextData = Context ?? string.Empty;

			        // JSON context is turned into XML because InnerXml below only accepts XML.
			        // DeserializeXmlNode needs a JSON object that converts to a single root.
			        if (!string.IsNullOrEmpty(contextData) && !ContextIsXmlDocument(contextData))
			        {
				        XmlDocument xmlDoc;
				        try
				        {
					        xmlDoc = JsonConvert.DeserializeXmlNode(contextData);
				        }
				        catch (JsonSerializationException)
				        {
					        // JSON with no single root is wrapped in a root element.
					        xmlDoc = JsonConvert.DeserializeXmlNode(contextData, "Root");
				        }
					    if (xmlDoc != null)
					    {
						    // If the conversion returns null, the raw JSON text is left in
						    // contextData.
						    contextData = xmlDoc.OuterXml;
					    }
			        }

			        if (initializationData != null)
			        {
				        // Setting InnerXml replaces any existing initialisation content instead of
				        // appending to it.
				        initializationData.InnerXml = contextData;
					}
					else
					{
						// The new element is created from the same document so it can be appended
						// to the source node.
						var node = propertiesNode.OwnerDocument.CreateElement("InitializationData");
						node.InnerXml = contextData;
						dsSourceNode.AppendChild(node);
					}
				}
			}

			// SyncPath Read Project Folder.
			var solutionFilePath = Settings.GetSetting<string>(SettingKey.StudioProjectSolutionStorePath);

	        // These checks run after the XML has been prepared but before the operation is built,
	        // so an unsupported mode never starts a sync.
	        if (syncAtoB.Equals("SyncBtoA", StringComparison.OrdinalIgnoreCase))
	        {
				throw new NotSupportedException("SyncMode BtoA is no longer Supported. Please update your project to Synchronise from A to B.");
			}

			if (syncAtoB.Equals("SyncAandB", StringComparison.OrdinalIgnoreCase))
	        {
				throw new NotSupportedException("SyncMode AandB is no longer Supported.");
	        }

			// SolutionName and Key come from the step id, so each step keeps its own solution and
			// key.
			var dsSync = new SynchronisationOperation
							 {
								 Log = this,
								 SyncStaus = this,
								 SolutionPath = solutionFilePath,
								 SolutionName = StepID.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                 Key = $"T{StepID}"
							 };

			// Save the ChangeSet as a file and attach it to the Step
			if (data.ChangeSetMode.Equals("Yes", StringComparison.OrdinalIgnoreCase) || (data.ChangeSetMode.Equals("Default", StringComparison.OrdinalIgnoreCase) && Settings.GetSetting(SettingKey.AlwaysCreateDeltaChangeSets, false)))
			{
                // The callback is only set when ChangeSetMode is "Yes", or when it is "Default"
                // and the global AlwaysCreateDeltaChangeSets setting is on. Otherwise no change
                // set file is written.
                dsSync.DataCompareChangeSetResults = new Action<DataCompareChangeSetOuvviXmlSerializer>((DataCompareChangeSetOuvviXmlSerializer s) => 
                {
					// New Non-MessageID Based ChangeSet Serialization
					WriteChangeSet(s);
				});
			}

            LogService.LogEvent(InstanceID, ProjectID, StepID, Belverel.Console.Library.Entities.LogSeverity.Debug, "DataSyncStepHandler.Execute", "Opening DataSync Project");

            // The project is opened from the modified document, so the merged settings, Auto_
            // properties and context are included.
            var dsProj = SynchronisationProject.Open(doc.OuterXml, StepName + ".dsprj", this, this);
			
			// If the Source Or Dest DataSource is null then the xml is corrupted
			// we will assume its an empty project or that state is stored in the step settings
			// in this case we should run in 'noop'.
			if (dsProj.SourceData == null || dsProj.DestData == null)
			{
				LogEvent(Belverel.Console.Library.Entities.LogSeverity.Info, "Empty DataSync Project");
				// A project with a missing side is treated as a no-op and reported as success.
				return StepExecuteResult.Success;
			}

			try
			{
				dsSync.Execute(dsProj);
			}
			catch (Exception ex)
			{			
				var err = new ExceptionWrapper<Exception>(ex);				
				// The counts still show whatever work was done before the exception. This includes
				// rows already written.
				return new StepExecuteResult
						   {
							   Type = StepExecuteResultType.Failed,
							   SourceRowCount = dsSync.OperationResult.SourceRowCount,
							   TargetRowCount = dsSync.OperationResult.TargetRowCount,
							   AddCount = dsSync.OperationResult.AddCount,
							   UpdateCount = dsSync.OperationResult.UpdateCount,
							   DeleteCount = dsSync.OperationResult.DeleteCount,
							   Message = err.Message,
							   Trace = err.ExceptionXml
						   };				
			}			
	
			var msg = new StepExecuteResult
						  {
							  Type = ErrorCount > 0 ? StepExecuteResultType.Failed : StepExecuteResultType.Success,
							  SourceRowCount = dsSync.OperationResult.SourceRowCount,
					          TargetRowCount = dsSync.OperationResult.TargetRowCount,
					          AddCount       = dsSync.OperationResult.AddCount,
					          UpdateCount    = dsSync.OperationResult.UpdateCount,
					          DeleteCount    = dsSync.OperationResult.DeleteCount
						  };

			if (msg.Type == StepExecuteResultType.Failed)
			{
				msg.Message = "Synchronisation failed with errors.";
				// On this path Trace holds only the error count as text, for example "3", not a
				// stack trace.
				msg.Trace = ErrorCount.ToString();		
			}
			
			return msg;
		}

		/// <summary>
		/// Extracts the DSProject from the xml.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		/// <exception cref="System.ApplicationException">Error extracting DataSync Project from Message body.</exception>
		private string ExtractDSProjectFromStep(string value)
		{
			var doc = new XmlDocument();
			doc.LoadXml(value);
            
			// "//Project" matches the first Project element at any depth, so the stored message
			// may wrap the project in other elements.
			var project = doc.SelectSingleNode("//Project");
			if (project != null)
			{
				return project.OuterXml;
			}

			// Raised when the stored message holds no Project element. Invalid XML fails earlier,
			// in LoadXml, with an XmlException.
			throw new ApplicationException("Error extracting DataSync Project from Message body.");
		}

		/// <summary>
		/// Writes the ChangeSet in a new serializer
		/// </summary>
		/// <param name="s">The s.</param>
		private void WriteChangeSet(DataCompareChangeSetOuvviXmlSerializer s)
		{
            LogService.LogEvent(InstanceID, ProjectID, StepID, Belverel.Console.Library.Entities.LogSeverity.Debug, "DataSyncStepHandler.Execute", "Saving ChangeSet");

			// Get a new Temp File
			var file = Utility.GetTempFileName();

			// Gzip the changeset to save space            
			using (var fileStream = new FileStream(file, FileMode.OpenOrCreate))
            using (var gzipStream = new GZipStream(fileStream, CompressionMode.Compress))
            {
                // The gzip stream is disposed before the file stream. This writes the gzip footer,
                // so the file is complete before it is saved below.
                s.WriteXml(gzipStream);
            }

            // Save the ChangeSet to the Step
            ChangeSetService.ChangeSetSave(InstanceID, ProjectID, StepID, file);
		}

		/// <summary>
		/// Transforms the data into XML data for storage by the plugin.
		/// </summary>
		/// <param name="message">Instance of a Plugin Message Type.</param>
		/// <returns></returns>
		public override string TransformMessage(DataSyncStepData message)
		{
			// An empty or whitespace-only project is replaced with the default project named after
			// the handler.
			var sourceXml = string.IsNullOrWhiteSpace(message.Project) ? GetDefaultProjectXml(Name) : message.Project;

			// Update the XML with the changed registry key and initialisation parameters
			try
			{
				var doc = new XmlDocument();
				doc.LoadXml(sourceXml);

				var project = doc.SelectSingleNode("/Project");
				if (project != null)
				{
					var changeSetAtt = project.Attributes["ChangeSetMode"];
					if (changeSetAtt != null)
					{
						// ChangeSetMode from the step settings always overrides the value stored
						// in the project XML.
						changeSetAtt.InnerText = message.ChangeSetMode;
					}
					else
					{
						var newattr = project.OwnerDocument.CreateAttribute("ChangeSetMode");
						newattr.Value = message.ChangeSetMode;
						project.Attributes.Append(newattr);
					}
				}
				
				var sourceNode = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Initialization");
				if (sourceNode != null)
				{
					// Work out if we need to update or insert the new parameter key
					var param = sourceNode.SelectSingleNode("Parameter[@Name='RegistryKey']");
					if (param != null)
					{
						// On a new upload, an empty key keeps the key already in the XML. In every
						// other case the message value replaces it, even when that value is empty.
						if (!message.IsNewUpload || !string.IsNullOrEmpty(message.DataSourceA.RegistryKey))
						{
							param.Attributes["Value"].Value = message.DataSourceA.RegistryKey;
						}
					}
					else
					{
						// If the Initialization element has no RegistryKey parameter, one is added
						// with the message value, which may be empty.
						param = doc.CreateElement("Parameter");
						var nameAttribute = doc.CreateAttribute("Name");
						nameAttribute.Value = "RegistryKey";
						var valueAttribute = doc.CreateAttribute("Value");
						valueAttribute.Value = message.DataSourceA.RegistryKey;
						param.Attributes.Append(nameAttribute);
						param.Attributes.Append(valueAttribute);
						sourceNode.AppendChild(param);
					}
				}

				var destNode = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization");
				if (destNode != null)
				{
					var param = destNode.SelectSingleNode("Parameter[@Name='RegistryKey']");
					if (param != null)
					{
						if (!message.IsNewUpload || !string.IsNullOrEmpty(message.DataSourceB.RegistryKey))
						{
							param.Attributes["Value"].Value = message.DataSourceB.RegistryKey;
						}
					}
					else
					{
						param = doc.CreateElement("Parameter");
						var nameAttribute = doc.CreateAttribute("Name");
						nameAttribute.Value = "RegistryKey";
						var valueAttribute = doc.CreateAttribute("Value");
						valueAttribute.Value = message.DataSourceB.RegistryKey;
						param.Attributes.Append(nameAttribute);
						param.Attributes.Append(valueAttribute);
						destNode.AppendChild(param);
					}
				}

				// Only lookups on the source side are updated. A lookup name with no matching
				// Lookup element is ignored.
				if (message.LookupColumns != null)
				{
					foreach (var item in message.LookupColumns)
					{
						var lookupNode =doc.SelectSingleNode($"/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='{item.Name}']");
						if (lookupNode != null)
						{
							var param = lookupNode.SelectSingleNode("DataSource/Initialization/Parameter[@Name='RegistryKey']");
							if (param != null)
							{
								if (!message.IsNewUpload || !string.IsNullOrEmpty(item.RegistryKey))
								{
									param.Attributes["Value"].Value = item.RegistryKey;
								}
							}
							else
							{
								param = doc.CreateElement("Parameter");
								var nameAttribute = doc.CreateAttribute("Name");
								nameAttribute.Value = "RegistryKey";
								var valueAttribute = doc.CreateAttribute("Value");
								valueAttribute.Value = item.RegistryKey;
								param.Attributes.Append(nameAttribute);
								param.Attributes.Append(valueAttribute);
								lookupNode.SelectSingleNode("DataSource/Initialization").AppendChild(param);
							}
						}
					}
				}

				// The document is returned formatted and UTF-8 encoded. An XmlException anywhere
				// above returns the input unchanged.
				return XmlHelper.FormatXmlDocument(doc.DocumentElement, new UTF8Encoding());
			}
			catch (XmlException)
			{
				return sourceXml;
			}
		}

		/// <summary>
		/// Transforms the data from the plugin message data to the message body object.
		/// </summary>
		/// <param name="message">Instance of a Plugin Message Type.</param>
		/// <returns></returns>
		public override DataSyncStepData TransformMessage(string message)
		{
			try
			{
				var result = new DataSyncStepData
				{
					               Project = message
				             };

				// Parse for our Columns and the Datasource can be the Registry Key
				// So we can Store that instead of all the connection string information 
				using (var stringReader = new StringReader(message))
				{
					// The reader moves forward only, and element names are compared without regard
					// to case.
					var reader = new XmlTextReader(stringReader);
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (reader.Name.Equals("Project", StringComparison.OrdinalIgnoreCase))
							{
								// The defaults here apply when an attribute is missing. They match
								// the attributes of GetDefaultProjectXml.
								result.ChangeSetMode = XmlHelper.GetAttributeVal(reader, "ChangeSetMode", "Default");
								result.SyncOption = XmlHelper.GetAttributeVal(reader, "SyncOption", "SyncAtoB");
								result.SyncFailOnError = XmlHelper.GetAttributeVal(reader, "SyncFailOnError", true);
								result.ProjectVersion = XmlHelper.GetAttributeVal(reader, "Version", "3.0");
								result.IgnoreCase = XmlHelper.GetAttributeVal(reader, "IgnoreCase", true);
								result.IgnoreWhiteSpace = XmlHelper.GetAttributeVal(reader, "IgnoreWhiteSpace", true);
								result.IgnoreInvalidXmlChars = XmlHelper.GetAttributeVal(reader, "IgnoreInvalidXmlChars", false);
								result.OverrideSSLCheck = XmlHelper.GetAttributeVal(reader, "OverrideSSLCheck", false);
								result.EmptyStringAndNullAreEqual = XmlHelper.GetAttributeVal(
									reader,
									"EmptyStringAndNullAreEqual",
									false);
								result.DuplicateKeyMode = XmlHelper.GetAttributeVal(reader, "DuplicateKeyMode", "IncludeFirst");
							}

							if (reader.Name.Equals("Map", StringComparison.OrdinalIgnoreCase))
							{
								result.SchemaMap.Add(
									new DataSchemaItem
										{
											ColumnNameA = XmlHelper.GetAttributeVal<string>(reader, "ColumnNameA"),
											ColumnNameB = XmlHelper.GetAttributeVal<string>(reader, "ColumnNameB"),
											ColumnDisplayNameA = XmlHelper.GetAttributeVal<string>(reader, "ColumnDisplayNameA"),
											ColumnDisplayNameB = XmlHelper.GetAttributeVal<string>(reader, "ColumnDisplayNameB"),
											DataType = GetDataSyncType(XmlHelper.GetAttributeVal<string>(reader, "DataType")),
											AllowNull = XmlHelper.GetAttributeVal<bool>(reader, "AllowNull"),
											Unique = XmlHelper.GetAttributeVal<bool>(reader, "Unique"),
											Dynamic = XmlHelper.GetAttributeVal<bool>(reader, "Dynamic"),
											Lookup = XmlHelper.GetAttributeVal<bool>(reader, "Lookup"),
											LookupName = XmlHelper.GetAttributeVal<string>(reader, "LookupName"),
										});
							}

							if (reader.Name.Equals("AutomationSource", StringComparison.OrdinalIgnoreCase))
							{
								// ReadElementContentAsString moves the reader past this element,
								// so the checks below look at the node that follows.
								result.AutomationSource = reader.ReadElementContentAsString();
							}

							if (reader.Name.Equals("DataSource", StringComparison.OrdinalIgnoreCase))
							{								
								if (XmlHelper.GetAttributeVal<string>(reader, "Direction") == "Source")
								{
									// ReadOuterXml reads the whole DataSource subtree, so nested
									// elements are parsed by ReadDataSource and not by this loop.
									ReadDataSource(reader.ReadOuterXml(), result, result.DataSourceA);
								}
								else if (XmlHelper.GetAttributeVal<string>(reader, "Direction") == "Destination")
								{
									ReadDataSource(reader.ReadOuterXml(), result, result.DataSourceB);
								}
							}
						}
					}
				}

				// The merge runs after the whole document is read, because registry keys are only
				// known once every DataSource and Lookup has been parsed.
				MergeConnectionLibrary(ConnectionLibrary, result.DataSourceA);
				MergeConnectionLibrary(ConnectionLibrary, result.DataSourceB);
				foreach (var item in result.LookupColumns)
				{
					MergeConnectionLibrary(ConnectionLibrary, item);					
				}

				return result;
			}
			catch (XmlException)
			{
				// Invalid XML still returns the raw text, so the project itself is kept.
				return new DataSyncStepData {Project = message};
			}
			catch (ArgumentException)
			{
				// An ArgumentException discards the message and returns a default project named
				// after the handler.
				return new DataSyncStepData { Project = GetDefaultProjectXml(Name) };	
			}
		}

        private void ReadDataSource(string xml, DataSyncStepData result, DataSyncDataSourceInfo info)
        {
            using (var stringReader = new StringReader(xml))
            {
                var reader = new XmlTextReader(stringReader);

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.Equals("Lookup", StringComparison.OrdinalIgnoreCase))
                        {
                            // ReadOuterXml passes only this Lookup subtree to ReadLookup. Its
                            // parameters are therefore never added to the outer data source.
                            var lookup = ReadLookup(reader.ReadOuterXml());
                            if (lookup != null)
                            {
                                result.LookupColumns.Add(lookup);
                            }
                        }

                        if (reader.Name.Equals("CalculatedColumn", StringComparison.OrdinalIgnoreCase))
                        {
                            result.CalculatedColumns.Add(new DataCalculatedColumn
                            {
                                Name = XmlHelper.GetAttributeVal<string>(reader, "Name"),
                                DataType = XmlHelper.GetAttributeVal<string>(reader, "DataType"),
                                Expression = reader.ReadElementContentAsString(),
                            });
                        }

                        if (reader.Name.Equals("FilterExpression", StringComparison.OrdinalIgnoreCase))
                        {
                            // If the XML holds several FilterExpression elements, the last one
                            // wins.
                            info.FilterExpression = reader.ReadElementContentAsString();
                        }

                        if (reader.Name.Equals("Transform", StringComparison.OrdinalIgnoreCase))
                        {
                            result.TransformCode = reader.ReadElementContentAsString();
                        }

                        if (reader.Name.Equals("InitializationData", StringComparison.OrdinalIgnoreCase))
                        {
                            // InitializationData is stored on the step data, not the data source
                            // info, so a later data source overwrites an earlier one.
                            result.InitializationData = reader.ReadInnerXml();
                        }

                        if (reader.Name.Equals("DataSource", StringComparison.OrdinalIgnoreCase))
                        {
                            info.ProviderType = XmlHelper.GetAttributeVal<string>(reader, "Type");
                            // A missing Enable attribute reads as false.
                            info.EnableAdd = XmlHelper.GetAttributeVal<bool>(reader, "EnableAdd");
                            info.EnableUpdate = XmlHelper.GetAttributeVal<bool>(reader, "EnableUpdate");
                            info.EnableDelete = XmlHelper.GetAttributeVal<bool>(reader, "EnableDelete");
                        }

                        if (reader.Name.Equals("Parameter", StringComparison.OrdinalIgnoreCase))
                        {
                            var parameterName = XmlHelper.GetAttributeVal<string>(reader, "Name");
                            var parameterValue = XmlHelper.GetAttributeVal<string>(reader, "Value");

                            // Parameters with an empty value are dropped. RegistryKey is kept
                            // apart from the other parameters so the connection library can supply
                            // it.
                            if (!string.IsNullOrEmpty(parameterValue))
                            {
                                // Special Case. Always extract RegistryKey as we support the dynamic registry key
                                // via message transfer.
                                if (parameterName == "RegistryKey")
                                {
                                    info.RegistryKey = parameterValue;
                                }
                                else
                                {
                                    info.Parameters.Add(new ProviderParameter(parameterName, parameterValue));
                                }

                            }
                        }
                    }
                }
            }
        }

		private DataSyncLookupInfo ReadLookup(string xml)
		{
			var result = new DataSyncLookupInfo();

			var doc = new XmlDocument();
			doc.LoadXml(xml);

			var parentNode = doc.SelectSingleNode("/Lookup");
			if (parentNode != null)
			{
				var sourceNode = parentNode.SelectSingleNode("DataSource");
				if (sourceNode != null)
				{
					result.ProviderType = XmlHelper.GetAttributeVal<string>(sourceNode, "Type");
				}

				// The lookup keeps its attributes even when it has no DataSource child. In that
				// case ProviderType stays unset.
				result.Name = XmlHelper.GetAttributeVal<string>(parentNode, "Name");
				result.FromColumn = XmlHelper.GetAttributeVal<string>(parentNode, "FromColumn");
				result.FromColumnDisplayName = XmlHelper.GetAttributeVal<string>(parentNode, "FromColumnDisplayName");
				result.ToColumn = XmlHelper.GetAttributeVal<string>(parentNode, "ToColumn");
				result.ToColumnDisplayName = XmlHelper.GetAttributeVal<string>(parentNode, "ToColumnDisplayName");
				result.DataType = GetDataSyncType(XmlHelper.GetAttributeVal<string>(parentNode, "DataType"));

				foreach (XmlNode node in parentNode.SelectNodes("DataSource/Initialization/Parameter"))
				{
					var parameterName = XmlHelper.GetAttributeVal<string>(node, "Name");
					var parameterValue = XmlHelper.GetAttributeVal<string>(node, "Value");

					if (!string.IsNullOrEmpty(parameterValue))
					{
						// Special Case. Always extract RegistryKey as we support the dynamic registry key
						// via message transfer.
						if (parameterName == "RegistryKey")
						{
							result.RegistryKey = parameterValue;
						}
						else
						{
							result.Parameters.Add(new ProviderParameter(parameterName, parameterValue));
						}

					}
				}

				return result;
			}
			
			// Only reached when the fragment's root is not Lookup.
			return null;
		}

		/// <summary>
		/// Appends the property.
		/// </summary>
		/// <param name="propertiesNode">Properties node.</param>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		private void AppendProperty(XmlNode propertiesNode, string name, string value)
		{
			// An existing Property with the same name is updated in place, so repeated runs never
			// add duplicates. The existing node must have a Value attribute.
			var node = propertiesNode.SelectSingleNode($"Property[@Name='{name}']");
			if (node != null)
			{
				// Replace Node
				node.Attributes["Value"].InnerText = value;
				return;
			}

			// Add New Node
			var propNode = propertiesNode.OwnerDocument.CreateElement("Property");
			var nameAttr = propertiesNode.OwnerDocument.CreateAttribute("Name");
			nameAttr.Value = name;
			var valueAttr = propertiesNode.OwnerDocument.CreateAttribute("Value");
			valueAttr.Value = value;
			propNode.Attributes.Append(nameAttr);
			propNode.Attributes.Append(valueAttr);
			// Properties are appended at the end, after any properties already defined in the
			// project.
			propertiesNode.AppendChild(propNode);
		}

		/// <summary>
		/// Appends the attribute.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		private void AppendAttribute(XmlNode node, string name, string value)
		{
			// Adds the attribute before setting it, so an existing attribute is overwritten.
			if (node.Attributes[name] == null)
			{
				node.Attributes.Append(node.OwnerDocument.CreateAttribute(name));
			}

			node.Attributes[name].Value = value;
		}

		#region IDataSynchronizationStatus

        /// <summary>
        /// Gets or sets a value indicating whether [fail on error].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [fail on error]; otherwise, <c>false</c>.
        /// </value>
        public bool FailOnError { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to [continue processing].
		/// </summary>
		/// <value><c>true</c> if [continue processing]; otherwise, <c>false</c>.</value>
		public bool ContinueProcessing
		{
			// The engine polls this value to stop early. Setting it has no effect.
			get { return !IsCancellationRequested(); }
			set { }
		}

		/// <summary>
		/// Updates and progress.
		/// </summary>
		/// <param name="max">The max.</param>
		/// <param name="value">The value.</param>
		public void Progress(int max, int value)
		{
		}

		/// <summary>
		/// Outputs the message.
		/// </summary>
		/// <param name="message">The message.</param>
		public void Message(string message)
		{
			// Engine progress messages are logged at Debug and do not count as errors.
			LogEvent(Belverel.Console.Library.Entities.LogSeverity.Debug, message);
		}

		/// <summary>
		/// Logs the message.
		/// </summary>
		/// <param name="message">The message.</param>
		public void LogMessage(string message)
		{
			// Every LogMessage call is logged as an Error, so each one adds to ErrorCount and
			// fails the step.
			LogEvent(Belverel.Console.Library.Entities.LogSeverity.Error, message);
		}

		/// <summary>
		/// Logs the event.
		/// </summary>
		/// <param name="severity">The severity.</param>
		/// <param name="source">The source.</param>
		/// <param name="message">The message.</param>
		/// <param name="stacktrace">The stacktrace.</param>
		/// <param name="context">The context.</param>
		public void LogEvent(LogSeverity severity, string source, string message, string stacktrace, string context)
		{
			if (severity == LogSeverity.Error)
			{
				ErrorCount++;
			}

			// Severities are mapped by name, so both enums must share member names or Enum.Parse
			// throws.
			LogService.LogEvent(InstanceID, ProjectID, StepID, (Belverel.Console.Library.Entities.LogSeverity)Enum.Parse(typeof(Belverel.Console.Library.Entities.LogSeverity), severity.ToString()), source, message, stacktrace);
		}

		/// <summary>
		/// Logs the event.
		/// </summary>
		/// <param name="severity">The severity.</param>
		/// <param name="message">The message.</param>
		private void LogEvent(Belverel.Console.Library.Entities.LogSeverity severity, string message)
		{
			// Errors logged through this overload also count towards ErrorCount.
			if (severity == Belverel.Console.Library.Entities.LogSeverity.Error)
			{
				ErrorCount++;
			}

			LogService.LogEvent(InstanceID, ProjectID, StepID, severity, "DataSyncStepHandler.Execute", message);
		}

		#endregion

		/// <summary>
		/// Merges the connection library registry resources into the project data.
		/// </summary>
		/// <param name="connectionLibraryService">The connection library service.</param>
		/// <param name="datasource">The datasource.</param>
		private static void MergeConnectionLibrary(IConnectionLibraryService connectionLibraryService, DataSyncDataSourceInfo datasource)
		{
			if (!string.IsNullOrEmpty(datasource.RegistryKey))
			{
				var item = connectionLibraryService.ConnectionRegistryItemGet(datasource.RegistryKey);
				if (item != null)
				{
					// Registry parameters replace same-named ones and are placed first. For
					// example, [A=1, X=2] merged with registry [A=9, B=3] becomes [A=9, B=3, X=2].
					datasource.Parameters.RemoveAll(p => item.Parameters.Any(i => i.Name == p.Name));

					var index = 0;
					foreach (var param in item.Parameters)
					{
						datasource.Parameters.Insert(index++, new ProviderParameter { Name = param.Name, Value = param.Value });
					}
				}
			}
		}

		/// <summary>
		/// Merges the connection library registry resources into the project data.
		/// </summary>
		/// <param name="connectionLibraryService">The connection library service.</param>
		/// <param name="datasource">The datasource.</param>
		private static void MergeConnectionLibrary(IConnectionLibraryService connectionLibraryService, DataSyncLookupInfo datasource)
		{
			if (!string.IsNullOrEmpty(datasource.RegistryKey))
			{
				var item = connectionLibraryService.ConnectionRegistryItemGet(datasource.RegistryKey);
				if (item != null)
				{
					// Same merge as the data source overload, applied to a lookup.
					datasource.Parameters.RemoveAll(p => item.Parameters.Any(i => i.Name == p.Name));

					var index = 0;
					foreach (var param in item.Parameters)
					{
						datasource.Parameters.Insert(index++, new ProviderParameter { Name = param.Name, Value = param.Value });
					}
				}
			}
		}

		public static string GetDefaultProjectXml(string name)
		{
			var sb = new StringBuilder();
			// Version is left empty. The other attributes are the values a new step starts with.
			sb.AppendFormat("<Project Name=\"{0}\" Version=\"\" SyncOption=\"SyncAtoB\" SyncFailOnError=\"True\" IgnoreCase=\"True\" IgnoreWhiteSpace=\"True\" IgnoreInvalidXmlChars=\"False\" OverrideSSLCheck=\"False\" EmptyStringAndNullAreEqual=\"False\">{1}", name, Environment.NewLine);
			sb.AppendLine("<Properties />");
			sb.AppendLine("</Project>");
			return sb.ToString();
		}

		private static Type GetDataSyncType(string typeName)
		{
			switch (typeName)
			{
				// Known types are mapped directly, since Type.GetType cannot resolve a name with
				// no assembly outside the executing and core assemblies.
				case "Belverel.DataSync.Date":
					return typeof(Belverel.DataSync.Date);
				case "System.Xml.Linq.XElement":
					return typeof(XElement);
				case "Newtonsoft.Json.Linq.JArray":
					return typeof(JArray);
				case "Newtonsoft.Json.Linq.JToken":
					return typeof(JToken);
			}

			// Returns null for names it cannot resolve, and the schema item then has no data type.
			return System.Type.GetType(typeName);
		}

		private static bool ContextIsXmlDocument(string context)
		{
			// Null or empty context counts as not XML, so no XML load is tried.
			if (string.IsNullOrEmpty(context))
			{
				return false;
			}

			try
			{
				var doc = new XmlDocument();
				doc.LoadXml(context);
				return true;
			}
			catch (XmlException)
			{
				// Any string that fails to parse, including JSON, counts as not XML.
				return false;
			}
		}

		#region IDataSourceRegistryProvider

		/// <summary>
		/// Gets the items.
		/// </summary>
		/// <value>
		/// The items.
		/// </value>
		public IDictionary<string, ConnectionRegistryItem> Items => new Dictionary<string, ConnectionRegistryItem>();

        /// <summary>
        /// Gets the registry path.
        /// </summary>
        /// <value>
        /// The registry path.
        /// </value>
        public string RegistryPath => null;

        /// <summary>
        /// Gets the registry navigate URL.
        /// </summary>
        /// <value>
        /// The registry navigate URL.
        /// </value>
        public string RegistryNavigateUrl => Settings.OuvviServiceUrl;

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title => null;

        /// <summary>
        /// Gets the service URL.
        /// </summary>
        /// <value>
        /// The service URL.
        /// </value>
        public string ServiceUrl => Settings.OuvviServiceUrl;

        /// <summary>
        /// Gets the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Connection Library Item '{0}' not found in Library.</exception>
        public ConnectionRegistryItem Get(string key)
		{
			// An empty key means no registry item and returns null instead of throwing.
			if (string.IsNullOrEmpty(key))
			{
				return null;
			}

			var item = ConnectionLibrary.ConnectionRegistryItemGet(key);

			if (item != null)
			{
				// The library item is copied through its XML form, so callers receive a separate
				// object.
				return ConnectionRegistryItem.FromXmlString(ConnectionRegistryProvider.ToXmlString(item));
			}
			
			// An unknown non-empty key throws.
			throw new ArgumentException($"Connection Library Item '{key}' not found in Library.");
		}

		/// <summary>
		/// Updates the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="item">The item.</param>
		public void Update(string key, ConnectionRegistryItem item)
		{
			// The key is used as both Name and Key. This differs from Save, which takes both from
			// item.Key.
			var registryItem = new RegistryItem
			{
				Name = key,
				Key = key,
				Description = item.Description,
				DataType = item.DataType,
				Configuration = ConnectionRegistryItem.ToXmlString(item)
			};

			DataService.RegistryUpdate(registryItem);
		}

		/// <summary>
		/// Saves the specified connection to the registry.
		/// </summary>
		/// <param name="item">Instance of a connection to be saved to the registry.</param>
		public void Save(ConnectionRegistryItem item)
		{
			var registryItem = new RegistryItem
			{
				Name = item.Key,
				Key = item.Key,
				Description = item.Description,
				DataType = item.DataType,
				Configuration = ConnectionRegistryItem.ToXmlString(item)
			};

			// Save adds a registry entry, while Update changes one that exists.
			DataService.RegistryAdd(registryItem);
		}

		/// <summary>
		/// Deletes the specified connection from the registry.
		/// </summary>
		/// <param name="item">Instance of a connection to be deleted from the registry.</param>
		public void Delete(ConnectionRegistryItem item)
		{
			DataService.RegistryDelete(item.Key);
		}

		#endregion

		#region IValueStoreService Implementation

		/// <summary>
		/// Gets the specified key.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public T GetValue<T>(string key)
		{
			// The stored setting passes through GetEncryptedString before it is converted to T.
			return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting<string>(key)));
		}

		public T GetValue<T>(string key, T defaultValue)
		{
			// The default is converted with ToString, so defaultValue must not be null.
			return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting(key, defaultValue.ToString())));
		}

		/// <summary>
		/// Gets the specified key.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="id">The id.</param>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public T GetValue<T>(string id, string key)
		{
			// The id is not used. Values are looked up by key alone, as in the single-key
			// overload.
			return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting<string>(key)));
		}

		/// <summary>
		/// Gets the specified key.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="id">The id.</param>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public T GetValue<T>(Guid id, string key)
		{
			return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting<string>(key)));
		}

		public T GetValue<T>(string id, string key, T defaultValue)
		{
			return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting(key, defaultValue.ToString())));
		}

		public T GetValue<T>(Guid id, string key, T defaultValue)
		{
			return DataSchemaTypeConverter.ConvertTo<T>(SecurityService.GetEncryptedString(Settings.GetSetting(key, defaultValue.ToString())));
		}

		public void SetValue<T>(string key, T value)
		{
			// A null value is stored as a null setting.
			Settings.SetSetting(key, value?.ToString());
		}

		public void SetValue<T>(string id, string key, T value)
		{
			Settings.SetSetting(key, value?.ToString());
		}

		public void SetValue<T>(Guid id, string key, T value)
		{
			Settings.SetSetting(key, value?.ToString());
		}

		public void DeleteValue(string key)
		{
			// Deleting values is not supported through this handler.
			throw new NotSupportedException();
		}

		public void DeleteValue(string id, string key)
		{
			throw new NotSupportedException();
		}

		public void DeleteValue(Guid id, string key)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IDataSourceSecurityService Implementation

		/// <summary>
		/// Encrypts the value.
		/// </summary>
		/// <param name="plainText">The plain text.</param>
		/// <returns></returns>
		public string EncryptValue(string plainText)
		{
			// Encryption goes through SecurityServiceForDataSync, not the SecurityService used for
			// settings.
			return SecurityServiceForDataSync.EncryptString(plainText);
		}

		public string DecyptValue(string cipherText)
		{
			return SecurityServiceForDataSync.GetEncryptedString(cipherText);
		}

		#endregion

		/// <summary>
		/// Gets the key.
		/// </summary>
		public string Key { get; }
    }
}
