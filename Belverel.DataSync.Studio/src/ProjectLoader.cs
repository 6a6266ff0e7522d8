/*
 * Reads a project XML file into the loader's state: settings, connection registry, referenced
 * assemblies, properties, the A and B data source providers, calculated columns and the schema
 * map. Callback state is reset first, then the providers are built synchronously and an optional
 * automation script is started. Finally, the A and B schemas are fetched through asynchronous
 * delegate calls whose results go to ReaderCallbacks. Failures travel the same path, reported per
 * side while a provider is built or for both sides at once from the outer catch.
 * InitializeRegistry applies a shared connection registry entry to a provider that supports one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using Belverel.DataSync;
using Belverel.DataSync.ConnectionRegistry;
using Belverel.DataSync.Interfaces;

internal sealed partial class ProjectLoader
{
    /// <summary>
    /// The path is stored before parsing, so it is set even when the load then fails.
    /// </summary>
    public void LoadProject(string filePath)
    {
        ProjectFilePath = filePath;

        // These three resets run before the file is read, so they happen even if loading throws.
        ReaderCallbacks.ResetSchemaA(this);
        ReaderCallbacks.ResetSchemaB(this);
        ReaderCallbacks.ResetProject(this);

        try
        {
            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.Load(filePath);

            // Only a root element named Project is read. When it is missing, all settings and
            // providers are skipped and execution goes straight to the automation and schema-load
            // steps.
            XmlNode project = xmlDoc.SelectSingleNode("Project");

            XmlNodeList schemaMapList = null;

            if (project != null)
            {
                ProjectDescription = GetValue(project, "Description");
                LastEditedBy = GetValue(project, "UserName");
                Category = GetValue(project, "Category");
                ProjectType = GetValue(project, "ProjectType");

                // Enum and boolean settings are assigned only when parsing succeeds, so a missing
                // or misspelled value keeps the current value instead of throwing.
                if (Enum.TryParse(GetValue(project, "LicenseEdition"), out ProjectLoadMode edition))
                {
                    LicenseEdition = edition;
                }

                // For Worker projects with a registry URL, a browser dialog is shown modally over
                // MainForm before loading continues. A URL whose path starts with the connection
                // registry service path opens at scheme, host and port only. Any other URL opens
                // at that root combined with the joined path segments.
                if (!String.IsNullOrEmpty(RegistryNavigateUrl) && ProjectType.Equals("Worker", StringComparison.OrdinalIgnoreCase))
                {
                    using (BrowserForm nf = new BrowserForm())
                    {
                        Uri registryUri = new Uri(RegistryNavigateUrl);

                        if (registryUri.PathAndQuery.StartsWith("/WorkerServices/ConnectionRegistry.asmx", StringComparison.OrdinalIgnoreCase))
                        {
                            nf.GetWebBrowser().Navigate(registryUri.GetLeftPart(UriPartial.Authority));
                        }
                        else
                        {
                            string registerNavigateUrl = Utility.CombineWebPath(registryUri.GetLeftPart(UriPartial.Authority), JoinSegments(registryUri.Segments));

                            nf.GetWebBrowser().Navigate(registerNavigateUrl);
                        }

                        nf.ShowDialog(MainForm);
                    }
                }

                // If no Ouvvi Registry Key is set, initialize a local Project Registry.
                if (String.IsNullOrEmpty(OuvviRegistryKey))
                {
                    // The workspace search starts in the project's folder. When a workspace is
                    // found the registry comes from that solution; otherwise it comes from the
                    // project's own folder on disk.
                    string solutionPath = FindProjectWorkspace(Path.GetDirectoryName(filePath));

                    if (solutionPath != null)
                    {                        
                        ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryOuvviSolutionProvider(solutionPath));                      
                    }
                    else
                    {                       
                        ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(filePath)));                 
                    }

                    Trace.TraceInformation("Initialized Registry: {0}", ConnectionRegistry.RegistryNavigateUrl);
                }
                else
                {
                    Trace.TraceInformation("Initialized Registry: {0}", OuvviRegistryKey);
                    ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryOuvviProvider(OuvviRegistryKey));
                }

                // The value store is keyed by the ProjectId read from the file and is created only
                // when that value is non-empty. ProjectId itself is then set from the registry's
                // navigate URL.
                string projectId = GetValue(project, "ProjectId");
                if (!String.IsNullOrEmpty(projectId))
                {
                    // Project Value Store
                    ValueStoreService = new ValueStoreService(projectId);
                }

                ProjectId = RegistrySettings.RegisterKey(ConnectionRegistry.RegistryNavigateUrl);

                ProjectName = GetValue(project, "Name");
                RelativeDataPath = GetValue(project, "RelativeDataPath");
                EncryptPassword = GetValue(project, "EncryptPassword");
                ClientTimeZone = GetValue(project, "ClientTimeZone");

                // Query and Schema Map Settings
                if (Boolean.TryParse(GetValue(project, "ExcelHeaderRowIsLabelRow"), out bool excelHeaderRowIsLabelRow))
                {
                    ExcelHeaderRowIsLabelRow = excelHeaderRowIsLabelRow;
                }

                if (Boolean.TryParse(GetValue(project, "CacheSchemaA"), out bool cacheSchemaA))
                {
                    CacheSchemaA = cacheSchemaA;
                }

                if (Boolean.TryParse(GetValue(project, "CacheSchemaB"), out bool cacheSchemaB))
                {
                    CacheSchemaB = cacheSchemaB;
                }

                if (Boolean.TryParse(GetValue(project, "CacheSchemaMap"), out bool cacheSchemaMap))
                {
                    CacheSchemaMap = cacheSchemaMap;
                }

                if (Boolean.TryParse(GetValue(project, "ClearSchemaCache"), out bool clearSchemaCache))
                {
                    ClearSchemaCache = clearSchemaCache;
                }

                if (Boolean.TryParse(GetValue(project, "IncludeRelationships"), out bool includeRelationships))
                {
                    IncludeRelationships = includeRelationships;
                }

                if (Enum.TryParse(GetValue(project, "DuplicateKeyMode"), out DuplicateKeyMode duplicateKeyMode))
                {
                    DuplicateKeyMode = duplicateKeyMode;
                }

                // The reference list is rebuilt from each Reference element's text, in document
                // order.
                ProjectReferences = new List<String>();
                XmlNodeList projectReferences = xmlDoc.SelectNodes("/Project/ProjectReferences/Reference");
                if (projectReferences != null)
                {                                      
                    foreach (XmlNode projectReference in projectReferences)
                    {
                        Trace.TraceInformation("Adding Reference: {0}", projectReference.InnerText);
                        ProjectReferences.Add(projectReference.InnerText);
                    }
                }

                // Each reference is tried as given (an absolute path, or one relative to the
                // current directory), then beside the assembly containing ProductInfo, then in the
                // runtime directory, and the first existing file is loaded. For example, 'Lib.dll'
                // that is absent from the current directory and the application folder but present
                // in the runtime directory is loaded from there. A reference found nowhere throws
                // FileNotFoundException, which ends the load in the outer catch.
                foreach (string referencePath in ProjectReferences)
                {
                    if (File.Exists(referencePath))
                    {
                        AssemblyResolver.LoadAssembly(referencePath);
                        continue;
                    }

                    var runtimeDirectory = RuntimeEnvironment.GetRuntimeDirectory();

                    var dsDirectory = Path.GetDirectoryName(typeof(ProductInfo).Assembly.Location);

                    if (File.Exists(Path.Combine(dsDirectory, referencePath)))
                    {
                        AssemblyResolver.LoadAssembly(Path.Combine(dsDirectory, referencePath));
                        continue;
                    }

                    if (File.Exists(Path.Combine(runtimeDirectory, referencePath)))
                    {
                        AssemblyResolver.LoadAssembly(Path.Combine(runtimeDirectory, referencePath));
                        continue;
                    }

                    throw new FileNotFoundException($"Could not load file or assembly '{referencePath}' or one of its dependencies. The system cannot find the file specified.", referencePath);
                }

                // Properties keep file order and duplicates are kept here. Duplicates only matter
                // later, when the properties are copied into the automation dictionary.
                ProjectProperties = new List<ProjectProperty>();

                XmlNodeList properties = xmlDoc.SelectNodes("/Project/Properties/Property");

                if (properties != null)
                {
                    foreach (XmlNode property in properties)
                    {
                        ProjectProperties.Add(new ProjectProperty
                        {
                            Name = GetValue(property, "Name"),
                            Value = GetValue(property, "Value")
                        });
                    }
                }

                XmlNode serverSettings = xmlDoc.SelectSingleNode("/Project/ServerSettings");
                // Server settings are taken only when the element's text is non-blank, so an empty
                // element leaves ServerProperties unchanged.
                if ((serverSettings != null) && (!String.IsNullOrWhiteSpace(serverSettings.InnerText)))
                    ServerProperties = serverSettings.InnerText;

                // The certificate mode is applied before either provider is created below.
                CertificateValidation.SetCertificateMode(CertificateValidationMode);

                // This variable is shared by both blocks: it holds side A's schema map first and
                // is then reassigned for side B.
                XmlNode schemaMap = null;
                {
                    XmlNode dataSourceA = xmlDoc.SelectSingleNode("/Project/DataSources/DataSourceA");
                    if (dataSourceA != null)
                    {
                        string workerUrl = GetValue(dataSourceA, "SelectedWorker");

                        XmlNodeList providerSettings = xmlDoc.SelectNodes("/Project/DataSources/DataSourceA/Provider/Setting");
                        
                        schemaMap = xmlDoc.SelectSingleNode("/Project/DataSources/DataSourceA/SchemaMap");
                        // The schema filter sits directly under Project, but it is read only
                        // inside this block, that is, only when a DataSourceA element exists.
                        XmlNode schemaFilter = xmlDoc.SelectSingleNode("/Project/SchemaFilter");

                        if (schemaFilter != null && !String.IsNullOrWhiteSpace(schemaFilter.InnerText))
                        {
                            SchemaFilterA = schemaFilter.InnerText;
                        }

                        try
                        {
                            // Setup runs in this order: create the provider, mark it as side A,
                            // apply the registry, load the stored schema map XML, then the query
                            // and filter. Side is set before InitializeRegistry because that
                            // method's error trace reports the side.
                            SourceA = InitializeProvider(workerUrl, providerSettings, filePath, QueryHostedUrls());
                            SourceA.Side = DataSchemaSide.A;

                            InitializeRegistry(SourceA, filePath);

                            if ((schemaMap != null) && (!String.IsNullOrEmpty(schemaMap.InnerXml)))
                            {
                                SourceA.InitializeXml(schemaMap.InnerXml);
                            }
                           
                            InitializeQuery(SourceA, dataSourceA);

                            XmlNode sourceQuery = xmlDoc.SelectSingleNode("/Project/DataSources/DataSourceA/Query/SourceQuery");

                            if (sourceQuery != null && !String.IsNullOrWhiteSpace(sourceQuery.InnerText))
                            {
                                SourceA.FilterExpression = sourceQuery.InnerText;
                            }
                        }
                        catch (Exception exception)
                        {
                            // Any failure marks side A as failed and is reported through the
                            // schema callback at once. The flag later skips both the asynchronous
                            // fetch for A and the empty-schema callback, so this error is reported
                            // only once.
                            ExceptionOnSchemaALoad = true;
                            ReaderCallbacks.GetSchemaApmCallback(this, SourceA, null, exception);                                               
                        }
                    }
                }

                {
                    XmlNode dataSourceB = xmlDoc.SelectSingleNode("/Project/DataSources/DataSourceB");
                    if (dataSourceB != null)
                    {
                        string workerUrl = GetValue(dataSourceB, "SelectedWorker");

                        XmlNodeList providerSettings = xmlDoc.SelectNodes("/Project/DataSources/DataSourceB/Provider/Setting");
                        // Side B follows the same steps as A, except that no source query or
                        // schema filter is read.
                        schemaMap = xmlDoc.SelectSingleNode("/Project/DataSources/DataSourceB/SchemaMap");
                        try
                        {
                            TargetB = InitializeProvider(workerUrl, providerSettings, filePath, QueryHostedUrls());
                            TargetB.Side = DataSchemaSide.B;

                            InitializeRegistry(TargetB, filePath);

                            if ((schemaMap != null) && (!String.IsNullOrEmpty(schemaMap.InnerXml)))
                            {
                                TargetB.InitializeXml(schemaMap.InnerXml);
                            }

                            InitializeQuery(TargetB, dataSourceB);
                        }
                        catch (Exception exception)
                        {
                            // As for A, this flag suppresses B's later fetch and its empty-schema
                            // callback.
                            ExceptionOnSchemaBLoad = true;
                            ReaderCallbacks.GetSchemaBpmCallback(this, TargetB, null, exception);                          
                        }
                    }
                }

                // Calculated Columns and Schema Map
                {
                    CalculatedColumns = new List<DataCalculatedColumn>();

                    // Calculated columns are read from under DataSourceB. Each element's text
                    // becomes the expression, and Name and DataType come from GetValue.
                    XmlNodeList customColumns = xmlDoc.SelectNodes("/Project/DataSources/DataSourceB/CalculatedColumn");
                    if (customColumns != null)
                    {
                        foreach (XmlNode customColumn in customColumns)
                        {
                            CalculatedColumns.Add(new DataCalculatedColumn
                            {
                                Name = GetValue(customColumn, "Name"),
                                DataType = GetValue(customColumn, "DataType"),
                                Expression = customColumn.InnerText
                            });
                        }
                    }

                    DataLookups = new List<DataLookup>();

                    // The list is declared outside this block so the side A schema fetch can
                    // receive it. It stays null when the Project element is missing.
                    schemaMapList = xmlDoc.SelectNodes("/Project/SchemaMap/Schema");

                    SchemaMap = new DataSchema();

                    {
                        Type schemaType = typeof(DataSchemaItem);
                        // Every public instance property of DataSchemaItem is filled from each
                        // Item element by calling GetValue with the property name, then converting
                        // the text by property type.
                        PropertyInfo[] propertyInfos = schemaType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                        XmlNodeList schemaItems = xmlDoc.SelectNodes("/Project/SchemaMap/Schema/Item");
                        if (schemaItems != null)
                        {
                            foreach (XmlNode schemaItem in schemaItems)
                            {
                                DataSchemaItem item = new DataSchemaItem();

                                foreach (PropertyInfo prop in propertyInfos)
                                {
                                    string value = GetValue(schemaItem, prop.Name);
                                    // The switch is on the property's full type name. Any type not
                                    // listed receives the raw string, so a non-string property
                                    // there makes SetValue throw, and the outer catch reports it.
                                    switch (prop.PropertyType.FullName)
                                    {
                                        case "System.Type":
                                            prop.SetValue(item, DataTypeConverter.GetType(value), null);
                                            break;
                                        case "System.Int32":
                                            // An empty integer value becomes 10, so an int
                                            // property with no value in an Item is set to 10, not
                                            // 0.
                                            if (String.IsNullOrEmpty(value))
                                            {
                                                value = "10";
                                            }
                                            prop.SetValue(item, Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture), null);
                                            break;
                                        case "System.Boolean":
                                            if (String.IsNullOrEmpty(value))
                                            {
                                                // A missing boolean defaults to false, except
                                                // IsNullable, which defaults to true.
                                                value = prop.Name.Equals("IsNullable") ? Boolean.TrueString : Boolean.FalseString;
                                            }
                                            prop.SetValue(item, Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture), null);
                                            break;
                                        case "System.Guid":
                                            if (String.IsNullOrEmpty(value))
                                            {
                                                // A missing Guid becomes Guid.Empty. A non-empty
                                                // value that is not a valid Guid makes the
                                                // constructor throw FormatException, which the outer
                                                // handler catches.
                                                Guid id = Guid.Empty;
                                                value = id.ToString();
                                            }

                                            prop.SetValue(item, new Guid(value), null);
                                            break;
                                        case "Belverel.DataSync.DataSchemaCompareMode":
                                            // This continue moves on to the next property, leaving
                                            // the compare mode at its default. Text that fails
                                            // case-insensitive parsing is likewise left at the
                                            // default.
                                            if (String.IsNullOrEmpty(value))
                                                continue;

                                            if (Enum.TryParse(value, true, out DataSchemaCompareMode mode))
                                            {
                                                prop.SetValue(item, mode, null);
                                            }

                                            break;
                                        default:
                                            prop.SetValue(item, value, null);
                                            break;
                                    }
                                }

                                SchemaMap.Map.Add(item);
                            }
                        }
                    }
                }
            }

            // When a script file is configured, the automation is instantiated and started after
            // both providers exist and before any schema is fetched. A CompileException is
            // swallowed, so the project still loads without the automation.
            if (!String.IsNullOrEmpty(ProjectScriptFile))
            {
                try
                {
                    ProjectAutomationBase automation = ProjectAutomationGenerator.AutomationInstance(SourceA, TargetB, ProjectScriptFile);
                    if (automation != null)
                    {
                        automation.IsInteractive = true;
                        automation.Trace = (ITraceWriter)new ProjectTraceWriter();
                        automation.ValueStoreService = ValueStoreService;
                        // Properties are copied into a case-insensitive dictionary. Two project
                        // properties whose names differ only by case make Add throw
                        // ArgumentException, which escapes the CompileException handler and
                        // reaches the outer catch.
                        automation.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        automation.ProjectName = ProjectName;
                        // The script receives SchemaMap.Copy() rather than the loader's own
                        // SchemaMap instance.
                        automation.SchemaMap = SchemaMap.Copy();
                        

                        foreach (ProjectProperty property in ProjectProperties)
                        {
                            automation.Properties.Add(property.Name, property.Value);
                        }

                        automation.SetDataSourceA(SourceA);
                        automation.SetDataSourceB(TargetB);

                        Trace.TraceInformation("Project Automation Trigger OnProjectInit...");

                        automation.Start();
                    }
                }
                catch (CompileException)
                {
                }
            }

            // GetSchema is wrapped in a delegate so BeginInvoke can run it asynchronously. Each
            // call passes the side's provider, its XML node, the schema list (side A only) and the
            // result callback, with QueryAndMap or SchemaBLoaded as the completion callback.
            Action<IDataSourceReader, XmlNode, XmlNodeList, Action<ProjectLoader, IDataSourceReader, DataSchema, Exception>> getSchemaApm = GetSchema;

            if (SourceA != null && ExceptionOnSchemaALoad == false)
            {
                getSchemaApm.BeginInvoke(SourceA, xmlDoc.SelectSingleNode("/Project/DataSources/DataSourceA"), schemaMapList, ReaderCallbacks.GetSchemaApmCallback, QueryAndMap, null);
            }
            else
            {
                // With no provider A, or after an earlier failure, the completion steps run
                // synchronously instead. An empty schema is reported only if no error was already
                // reported, and then QueryAndMap(null) and RefreshState() run.
                if (ExceptionOnSchemaALoad == false)
                {
                    ReaderCallbacks.GetSchemaApmCallback(this, SourceA, new DataSchema(), null);
                }

                QueryAndMap(null);
                RefreshState();
            }


            Action<IDataSourceReader, XmlNode, XmlNodeList, Action<ProjectLoader, IDataSourceReader, DataSchema, Exception>> getSchemaBpm = GetSchema;

            // Side B mirrors side A but calls SchemaBLoaded on completion. Both fetches can be in
            // flight at the same time, so their completion order is not fixed.
            if (TargetB != null && ExceptionOnSchemaBLoad == false)
            {
                getSchemaBpm.BeginInvoke(TargetB, xmlDoc.SelectSingleNode("/Project/DataSources/DataSourceB"), null, ReaderCallbacks.GetSchemaBpmCallback, SchemaBLoaded, null);
            }
            else
            {
                if (ExceptionOnSchemaBLoad == false)
                {
                    ReaderCallbacks.GetSchemaBpmCallback(this, TargetB, new DataSchema(), null);
                }

                SchemaBLoaded(null);
                RefreshState();
            }
        }
        catch (FileNotFoundException ex)
        {
            // A FileNotFoundException, such as one from an unresolved reference, is handled
            // exactly like any other exception. The error is sent to both sides' schema callbacks,
            // and then both Completed handlers run.
            ReaderCallbacks.GetSchemaApmCallback(this, SourceA, null, ex);
            ReaderCallbacks.GetSchemaBpmCallback(this, TargetB, null, ex);
            ReaderCallbacks.SchemaALoad_Completed(this);
            ReaderCallbacks.SchemaBLoad_Completed(this);
        }
        catch (Exception ex)
        {
            ReaderCallbacks.GetSchemaApmCallback(this, SourceA, null, ex);
            ReaderCallbacks.GetSchemaBpmCallback(this, TargetB, null, ex);
            ReaderCallbacks.SchemaALoad_Completed(this);
            ReaderCallbacks.SchemaBLoad_Completed(this);
        }
    }

    /// <summary>
    /// Applies the shared connection registry to a provider that implements IDataSourceRegistry. A
    /// null provider, or one without registry support, is left untouched.
    /// </summary>
    private void InitializeRegistry(IDataSourceReader dataSource, string projectFilePath)
    {
        if (dataSource != null)
        {
            IDataSourceRegistry registryValue = dataSource as IDataSourceRegistry;
            if (registryValue != null)
            {
                // A registry key that is not in the loaded registry is only traced, with its side
                // and key. The provider is then left as InitializeProvider built it, without
                // registry initialization.
                if (!String.IsNullOrEmpty(registryValue.RegistryKey) && !ConnectionRegistry.Items.ContainsKey(registryValue.RegistryKey))
                {
                    Trace.TraceError("Schema Load Failed. Build-In Connection Registry Cannot Consume Ouvvi Connection Registry Items. Data Source Side {0} Key {1}",
                        dataSource.Side == DataSchemaSide.A ? "A" : "B", registryValue.RegistryKey);
                    return;
                }

                registryValue.InitializeFromRegistry(ConnectionRegistry);
            }
        }
    }
}
