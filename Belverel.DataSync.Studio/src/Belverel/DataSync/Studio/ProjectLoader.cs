/*
 * Reads a project definition XML file on a background worker and fills in the loader's settings,
 * connection registry, services, the A-side reader (from the Source data source), the B-side
 * reader (from the Destination data source), lookups, calculated columns and schema map. Progress
 * goes out through IProjectLoading callbacks: start and per-side loading notices first, then a
 * loaded notice for each side that carries either a schema or an exception, then map and complete.
 * On the normal path, map and complete are marshalled through Control.Invoke and are gated by the
 * aLoaded, bLoaded and abComplete flags so they fire once. Readers are built by reflection from
 * "type, assembly" names, then fed services, parameters, connection library settings and saved
 * XML. Static helpers verify an XML signature and read child node values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync.ConnectionRegistry;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Studio.Interfaces;
using Belverel.DataSync.TokenStore;
using Belverel.Licensing;

namespace Belverel.DataSync.Studio
{
    class ProjectLoader
    {
        /// <summary>
        /// A fresh Guid is created for each loader instance in the constructor.
        /// </summary>
        public Guid InstanceID { get; private set; }
        public string Source { get; private set; }
        /// <summary>
        /// When this is empty after loading, the registry is found by searching upward for a
        /// datasync.config file instead.
        /// </summary>
        public string ConnectionLibrary { get; private set; }
        public string ClientID { get; private set; }
        /// <summary>
        /// Only the value "Cookies", compared case-insensitively, triggers the sign-in call during
        /// loading.
        /// </summary>
        public string Authentication { get; private set; }

        public string FileName { get; private set; }
        public string ProjectName { get; private set; }
        public string ProjectVersion { get; private set; }
        public string ProjectSyncOption { get; private set; }
        public string ProjectExecutionMode { get; private set; }
        /// <summary>
        /// This and the following flags start from the constructor's defaults. A project attribute
        /// replaces a default only when it parses as a boolean.
        /// </summary>
        public bool ProjectSyncFailOnError { get; private set; }
        public bool ProjectIgnoreCase { get; private set; }
        public bool ProjectIgnoreWhiteSpace { get; private set; }
        public bool ProjectIgnoreInvalidXmlChars { get; private set; }
        public bool ProjectOverrideSSLCheck { get; private set; }
        /// <summary>
        /// The constructor does not set this, so it keeps the enum's default value unless the
        /// ChangeSetMode attribute parses.
        /// </summary>
        public ChangeSetMode ProjectChangeSetMode { get; private set; }
        public bool ProjectEmptyStringAndNullAreEqual { get; private set; }
        public DuplicateKeyMode ProjectDuplicateKeyMode { get; private set; }

        public DataSchema Schema { get; private set; }
        public IDataSourceReader SourceA { get; private set; }
        public IDataSourceReader SourceB { get; private set; }
        /// <summary>
        /// Read only from the Source data source; the Destination side has no transform.
        /// </summary>
        public string SourceTransform { get; private set; }
        public string AutomationSource { get; private set; }
        /// <summary>
        /// Holds each entry's text exactly as written in the project file. The entries are resolved
        /// to files later, in LoadInBackground.
        /// </summary>
        public List<string> Assembiles { get; private set; }
        public List<DataLookup> Lookups { get; private set; }
        /// <summary>
        /// Unlike the other members, this has a public setter. It is replaced with a new list on
        /// each load that reaches the Project element.
        /// </summary>
        public List<DataCalculatedColumn> CalculatedColumns { get; set; }
        public List<ProjectProperty> Properties { get; private set; }
        /// <summary>
        /// Starts as a registry wrapping the null provider. It is replaced once the project file
        /// says where the connection library is.
        /// </summary>
        public IDataSourceRegistryProvider ConnectionRegistry { get; private set; }
        public IValueStoreService ValueStoreService { get; private set; }
        public StdEditionLicense License { get; private set; }
        public IDataSourceSecurityService SecurityService { get; private set; }
        public ITokenStoreService TokenStoreService { get; private set; }
        
        /// <summary>
        /// The control whose thread runs the final map and complete callbacks through Invoke.
        /// </summary>
        private readonly Control CallbackControl;

        /// <summary>
        /// Completion flags for each side. LoadComplete fires the final callbacks only when both
        /// are true and abComplete is still false.
        /// </summary>
        private bool aLoaded;
        private bool bLoaded;
        private bool abComplete;
        /// <summary>
        /// Set when creating or initializing that side's reader throws. That side's loaded callback
        /// has then already been raised with the exception, and the side is skipped later.
        /// </summary>
        private bool aHasLoadError;
        private bool bHasLoadError;

        private readonly IProjectLoading Loader;

        /// <summary>
        /// Sets every default that loading may override. Until Load runs, the services are built
        /// from null or empty configuration.
        /// </summary>
        public ProjectLoader(IProjectLoading loader, Control form)
        {
            InstanceID = Guid.NewGuid();
            aHasLoadError = false;
            bHasLoadError = false;
            Loader = loader;
            CallbackControl = form;
            Source = string.Empty;
            ClientID = string.Empty;
            Authentication = string.Empty;
            ProjectName = string.Empty;
            ProjectVersion = string.Empty;
            ProjectSyncOption = string.Empty;
            ProjectExecutionMode = string.Empty;
            ProjectSyncFailOnError = true;
            ProjectIgnoreCase = true;
            ProjectIgnoreWhiteSpace = true;
            ProjectIgnoreInvalidXmlChars = false;
            ProjectOverrideSSLCheck = false;
            ProjectEmptyStringAndNullAreEqual = false;
            ProjectDuplicateKeyMode = DuplicateKeyMode.ErrorIfLookupHasDuplicateKeys;
            Properties = new List<ProjectProperty>();
            Assembiles = new List<string>();
            ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryNullProvider());
            ValueStoreService = new ValueStoreService(null);
            SecurityService = SecurityServiceFactory.GetService(null);
            TokenStoreService = TokenStoreServiceFactory.GetService();
        }

        /// <summary>
        /// Returns at once. All parsing and every callback before the final map and complete run on
        /// a thread pool thread, not the caller's thread.
        /// </summary>
        public void Load(string fileName)
        {
            using (var backgroundWorker = new BackgroundWorker())
            {
                backgroundWorker.DoWork += Worker_DoWork;
                backgroundWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                // The file name travels to Worker_DoWork as e.Argument.
                backgroundWorker.RunWorkerAsync(fileName);
            }
        }

        /// <summary>
        /// Left empty: completion is reported through LoadComplete rather than through this event.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A non-string argument means nothing is loaded and no callback is raised.
            if (e.Argument is string fileName)
            {
                LoadInBackground(fileName);
            }
        }

        /// <summary>
        /// Static, so one lock is shared by every ProjectLoader instance. It serialises the
        /// completion-flag updates made by the ...Complete methods.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Loads the Project In The Background
        /// </summary>
        /// <param name="fileName">The File Name</param>
        private void LoadInBackground(string fileName)
        {
            // For a null or empty name, FileName keeps its earlier value. The Load call below then
            // works from that value, and any exception it throws reaches the outer handlers.
            if (!string.IsNullOrEmpty(fileName))
            {
                // A bare name such as "sync.xml" has an empty directory part and is rooted at the
                // current directory. A relative path such as "proj\sync.xml" keeps its directory
                // and is used unchanged.
                if (string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
                {
                    this.FileName = Path.Combine(Environment.CurrentDirectory, fileName);
                }
                else
                {
                    this.FileName = fileName;
                }
            }

            // These notices are raised before the file is opened, so listeners hear of the start
            // even when the file then fails to load.
            Loader.ProjectLoadStart(this);
            Loader.ProjectDatasourceALoading(this);
            Loader.ProjectDatasourceBLoading(this);

            try
            {
                XmlNodeList lookupNodeList = null;

                // With no resolver, external resources such as DTDs referenced by the project file
                // are not fetched.
                var xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.Load(FileName);

                // Without a Project root, every step in this block is skipped. Both readers stay
                // null, each side then reports an empty schema, and Schema stays null.
                var node = xmlDoc.SelectSingleNode("/Project");
                if (node != null)
                {
                    ConnectionLibrary = GetAttributeValue(node, "ConnectionLibrary");
                    Source = GetAttributeValue(node, "Source");
                    ClientID = GetAttributeValue(node, "ClientID");
                    Authentication = GetAttributeValue(node, "Authentication");

                    // This is the case-sensitive overload. A missing or unknown name leaves
                    // ProjectChangeSetMode unchanged.
                    if (Enum.TryParse(GetAttributeValue(node, "ChangeSetMode"), out ChangeSetMode changesetmode))
                    {
                        ProjectChangeSetMode = changesetmode;
                    }

                    // Do the SignIn
                    if (!string.IsNullOrEmpty(Source) && Authentication.Equals("Cookies", StringComparison.OrdinalIgnoreCase))
                    {
                        // Sign-in happens only when Source is set and Authentication is "Cookies".
                        // The callback control is passed along to the loader.
                        Loader.DoOuvviSignIn(this, Source, CallbackControl);
                    }

                    Trace.TraceInformation("Process Identity: {0}", Environment.UserDomainName + @"\" + Environment.UserName);

                    // Registry choice: an explicit ConnectionLibrary is used directly. Otherwise a
                    // path from the nearest datasync.config is used, and failing that, a
                    // file-system provider rooted at the project's directory.
                    if (string.IsNullOrEmpty(ConnectionLibrary))
                    {
                        var path = DiscoverDataSyncCofigurationFileAndGetConnectionLibraryPath(Path.GetDirectoryName(FileName));
                        if (path != null)
                        {
                            ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryOuvviSolutionProvider(path));
                        }
                        else
                        {
                            ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(FileName)));
                        }
                        Trace.TraceInformation("Connection Library: {0}", ConnectionRegistry.RegistryNavigateUrl);
                    }
                    else
                    {
                        Trace.TraceInformation("Connection Library: {0}", ConnectionLibrary);
                        ConnectionRegistry = new ConnectionRegistryProvider(new ConnectionRegistryOuvviProvider(ConnectionLibrary));
                    }

                    // When the ValuesStore attribute is empty or missing, the value store built
                    // from null in the constructor stays in place.
                    var valueStoreName = GetAttributeValue(node, "ValuesStore");
                    if (!string.IsNullOrEmpty(valueStoreName))
                    {
                        ValueStoreService = new ValueStoreService(valueStoreName);
                    }

                    // Must follow the registry choice above, because the security service is built
                    // from that registry's navigate URL.
                    SecurityService = SecurityServiceFactory.GetService(ConnectionRegistry.RegistryNavigateUrl);

                    ProjectName = GetAttributeValue(node, "Name");
                    ProjectVersion = GetAttributeValue(node, "Version");
                    ProjectSyncOption = GetAttributeValue(node, "SyncOption");
                    ProjectExecutionMode = GetAttributeValue(node, "ExecutionMode");

                    // bool.TryParse accepts only "true" or "false" in any case. Text such as "yes"
                    // or "1" leaves the constructor default in place; for example, IgnoreCase
                    // stays true.
                    if (bool.TryParse(GetAttributeValue(node, "SyncFailOnError"), out bool boolValue))
                        ProjectSyncFailOnError = boolValue;

                    if (bool.TryParse(GetAttributeValue(node, "IgnoreCase"), out boolValue))
                        ProjectIgnoreCase = boolValue;

                    if (bool.TryParse(GetAttributeValue(node, "IgnoreWhiteSpace"), out boolValue))
                        ProjectIgnoreWhiteSpace = boolValue;

                    if (bool.TryParse(GetAttributeValue(node, "IgnoreInvalidXmlChars"), out boolValue))
                        ProjectIgnoreInvalidXmlChars = boolValue;

                    if (bool.TryParse(GetAttributeValue(node, "OverrideSSLCheck"), out boolValue))
                        ProjectOverrideSSLCheck = boolValue;

                    if (bool.TryParse(GetAttributeValue(node, "EmptyStringAndNullAreEqual"), out boolValue))
                        ProjectEmptyStringAndNullAreEqual = boolValue;

                    // Same rule as the booleans: a missing or unrecognised value keeps
                    // ErrorIfLookupHasDuplicateKeys.
                    if (Enum.TryParse<DuplicateKeyMode>(GetAttributeValue(node, "DuplicateKeyMode"), out DuplicateKeyMode duplicateKeyMode))
                        ProjectDuplicateKeyMode = duplicateKeyMode;

                    Assembiles = new List<string>();
                    // The element path is spelled "Assembiles", so project files must use that
                    // exact spelling.
                    var assembiles = xmlDoc.SelectNodes("/Project/Assembiles/Assembly");
                    if (assembiles != null)
                    {
                        foreach (XmlNode assembly in assembiles)
                        {
                            Trace.TraceInformation("Loading Assembly From: {0}", assembly.InnerText);
                            Assembiles.Add(assembly.InnerText);
                        }
                    }

                    // Each entry is tried in order: as written (absolute, or relative to the
                    // current directory), then beside the assembly containing ProductInfo, then in
                    // the runtime directory. This happens before any reader is created, so reader
                    // types from these assemblies can be found by Activator.
                    foreach (var asb in Assembiles)
                    {
                        if (File.Exists(asb))
                        {
                            AssemblyResolver.LoadAssembly(asb);
                        }
                        else
                        {
                            var netFx = RuntimeEnvironment.GetRuntimeDirectory();
                            var dllPath = Path.GetDirectoryName(typeof(ProductInfo).Assembly.Location);
                            if (File.Exists(Path.Combine(dllPath, asb)))
                            {
                                AssemblyResolver.LoadAssembly(Path.Combine(dllPath, asb));
                            }
                            else if (File.Exists(Path.Combine(netFx, asb)))
                            {
                                AssemblyResolver.LoadAssembly(Path.Combine(netFx, asb));
                            }
                            else
                            {
                                // Caught by the outer FileNotFoundException handler, which reports
                                // the error to both sides and ends the load.
                                throw new FileNotFoundException(string.Format("Cannot Load Assembly {0}", asb), asb);
                            }
                        }
                    }

                    // Every Property element is kept in document order, including repeated names.
                    Properties = new List<ProjectProperty>();
                    var properties = xmlDoc.SelectNodes("/Project/Properties/Property");
                    if (properties != null)
                    {
                        foreach (XmlNode p in properties)
                        {
                            Properties.Add(new ProjectProperty { Name = GetAttributeValue(p, "Name"), Value = GetAttributeValue(p, "Value") });
                        }
                    }

                    // Text that is empty or only whitespace leaves AutomationSource unchanged.
                    var automationSource = xmlDoc.SelectSingleNode("/Project/AutomationSource");
                    if (automationSource != null && !string.IsNullOrWhiteSpace(automationSource.InnerText))
                    {
                        AutomationSource = automationSource.InnerText;
                    }

                    // Applied before either reader is created or initialized below.
                    CertificateValidation.SetCertificateMode(ProjectOverrideSSLCheck);

                    XmlNodeList sourceParamNodes = null;
                    XmlNode sourceInitDataNode = null;
                    string reader_name;
                    // Side A comes from the data source whose Direction is "Source"; its parameter
                    // nodes and init-data node are reused for side B further down.
                    var sourceAParametersNode = xmlDoc.SelectSingleNode("/Project/DataSource[@Direction='Source']");
                    if (sourceAParametersNode != null)
                    {
                        reader_name = GetAttributeValue(sourceAParametersNode, "Type");
                        sourceParamNodes = xmlDoc.SelectNodes("/Project/DataSource[@Direction='Source']/Initialization/Parameter");
                        sourceInitDataNode = xmlDoc.SelectSingleNode("/Project/DataSource[@Direction='Source']/InitializationData");
                        var transformNode = xmlDoc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Transform");
                        if (transformNode != null && !string.IsNullOrWhiteSpace(transformNode.InnerText))
                        {
                            SourceTransform = transformNode.InnerText;
                        }
                        
                        // Any failure while building side A is caught here. The A-loaded callback
                        // is raised at once with the exception, and aHasLoadError makes later
                        // steps skip this side. A type name that GetInstanceOf cannot split yields
                        // null, so the Side assignment throws and lands here.
                        try
                        {                           
                            SourceA = GetInstanceOf(reader_name, sourceParamNodes, FileName, SecurityService, TokenStoreService, ValueStoreService, Properties);
                            // Side must be set before ApplyRegistrySettingsToReader, whose error
                            // trace reads it. LoadDataSource also checks it to decide whether to
                            // build lookups.
                            SourceA.Side = DataSchemaSide.A;
                            // Order matters: parameters are applied inside GetInstanceOf, then
                            // registry settings, then saved XML, then the add, update and delete
                            // flags, then the filter.
                            ApplyRegistrySettingsToReader(SourceA, FileName);
                            if (sourceInitDataNode != null && !string.IsNullOrEmpty(sourceInitDataNode.InnerXml))
                            {
                                SourceA.InitializeXml(sourceInitDataNode.InnerXml);
                            }
                            UpdateSynchronisationProperties(SourceA, sourceAParametersNode);

                            var filterExpressionNode = xmlDoc.SelectSingleNode("/Project/DataSource[@Direction='Source']/FilterExpression");
                            if (filterExpressionNode != null && !string.IsNullOrWhiteSpace(filterExpressionNode.InnerText))
                            {
                                SourceA.FilterExpression = filterExpressionNode.InnerText;
                            }
                        }
                        catch (Exception ex)
                        {
                            aHasLoadError = true;
                            Loader.ProjectDatasourceALoaded(this, SourceA, null, ex);
                        }
                    }

                    // Side B mirrors side A but reads no transform and no filter expression.
                    XmlNode destinationParamsNode = xmlDoc.SelectSingleNode("/Project/DataSource[@Direction='Destination']");
                    if (destinationParamsNode != null)
                    {
                        reader_name = GetAttributeValue(destinationParamsNode, "Type");
                        sourceParamNodes = xmlDoc.SelectNodes("/Project/DataSource[@Direction='Destination']/Initialization/Parameter");
                        sourceInitDataNode = xmlDoc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/InitializationData");

                        try
                        {
                            SourceB = GetInstanceOf(reader_name, sourceParamNodes, FileName, SecurityService, TokenStoreService, ValueStoreService, Properties);
                            SourceB.Side = DataSchemaSide.B;                            
                            ApplyRegistrySettingsToReader(SourceB, FileName);
                            if (sourceInitDataNode != null && !string.IsNullOrEmpty(sourceInitDataNode.InnerXml))
                            {
                                SourceB.InitializeXml(sourceInitDataNode.InnerXml);
                            }
                            UpdateSynchronisationProperties(SourceB, destinationParamsNode);
                        }
                        catch (Exception ex)
                        {
                            bHasLoadError = true;
                            Loader.ProjectDatasourceBLoaded(this, SourceB, null, ex);
                        }
                    }

                    // Calculated columns are read only from the Source data source. Each one takes
                    // its expression from the element's inner text.
                    CalculatedColumns = new List<DataCalculatedColumn>();
                    var calculatedColumnNodes = xmlDoc.SelectNodes("/Project/DataSource[@Direction='Source']/CalculatedColumns/CalculatedColumn");
                    if (calculatedColumnNodes != null)
                    {
                        foreach (XmlNode cc in calculatedColumnNodes)
                        {
                            CalculatedColumns.Add(
                                new DataCalculatedColumn
                                {
                                    Name = GetAttributeValue(cc, "Name"),
                                    DataType = GetAttributeValue(cc, "DataType"),
                                    Expression = cc.InnerText
                                }
                            );
                        }
                    }

                    

                    Lookups = new List<DataLookup>();
                    // Only captured here. The lookups themselves are built later inside
                    // LoadDataSource, and only for side A.
                    lookupNodeList = xmlDoc.SelectNodes("/Project/DataSource[@Direction='Source']/Lookups/Lookup");

                    Schema = new DataSchema();
                    // Every public instance property of DataSchemaItem is filled from the Map
                    // element's attribute of the same name. Missing attributes arrive as empty
                    // strings and get the per-type defaults below.
                    var schemaItemProperties = typeof(DataSchemaItem).GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    var map = xmlDoc.SelectNodes("/Project/DataSourceMap/Map");
                    if (map != null)
                    {
                        foreach (XmlNode m in map)
                        {
                            var item = new DataSchemaItem();
                            foreach (var p in schemaItemProperties)
                            {
                                var val = GetAttributeValue(m, p.Name);
                                // Defaults for missing values: Int32 gets -1, Boolean gets false
                                // except TriggerUpdate which gets true, and Guid gets Guid.Empty.
                                // The compare mode is skipped and keeps the item's own value.
                                // Other types receive the raw string.
                                switch (p.PropertyType.FullName)
                                {
                                    case "System.Type":
                                        p.SetValue(item, DataTypeConverter.GetType(val), null);
                                        break;
                                    case "System.Int32":
                                        if (string.IsNullOrEmpty(val)) val = "-1";
                                        // Non-numeric text makes Convert.ToInt32 throw
                                        // FormatException, which aborts the whole load through the
                                        // outer catch.
                                        p.SetValue(item, Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture), null);
                                        break;
                                    case "System.Boolean":
                                        if (string.IsNullOrEmpty(val)) val = (p.Name.Equals("TriggerUpdate")) ? "true" : "false";
                                        // Convert.ToBoolean accepts "true" or "false" in any case;
                                        // other text throws and aborts the load.
                                        p.SetValue(item, Convert.ToBoolean(val, System.Globalization.CultureInfo.InvariantCulture), null);
                                        break;
                                    case "System.Guid":
                                        if (string.IsNullOrEmpty(val)) val = Guid.Empty.ToString();
                                        p.SetValue(item, new Guid(val), null);
                                        break;
                                    case "Belverel.DataSync.DataSchemaCompareMode":
                                        // The continue moves to the next property. An empty value,
                                        // or one that fails the case-insensitive parse, leaves the
                                        // property untouched.
                                        if (string.IsNullOrEmpty(val) || !Enum.TryParse<DataSchemaCompareMode>(val, true, out DataSchemaCompareMode mode)) continue;
                                        p.SetValue(item, mode, null);
                                        break;
                                    default:
                                        p.SetValue(item, val, null);
                                        break;
                                }
                            }
                            Schema.Map.Add(item);
                        }
                    }
                }

                // Automation runs after both readers exist but before their schemas are loaded. A
                // CompileException is swallowed, and loading carries on without automation.
                if (!string.IsNullOrEmpty(AutomationSource))
                {
                    try
                    {
                        var automation = ProjectAutomationGenerator.AutomationInstance(SourceA, SourceB, AutomationSource);
                        if (automation != null)
                        {
                            automation.IsInteractive = true;
                            automation.Trace = new ProjectTraceWriter();
                            automation.ValueStoreService = ValueStoreService;
                            // The dictionary ignores case, so two project properties whose names
                            // differ only in case make Add throw ArgumentException. The
                            // CompileException handler does not catch that, so the outer handler
                            // reports the load as failed.
                            automation.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            automation.ProjectName = ProjectName;
                            automation.SchemaMap = Schema.Copy();
                            foreach (var p in Properties)
                            {
                                automation.Properties.Add(p.Name, p.Value);
                            }
                            automation.SetDataSourceA(SourceA);
                            automation.SetDataSourceB(SourceB);
                            Trace.TraceInformation("Automation: Start()");
                            automation.Start();

                            // If the automation returns a schema that is not equal to the current
                            // one, that schema becomes Schema. The automation then gets a copy of
                            // it and is bound to both sources again.
                            var updatedColumns = automation.GetDataSchema(Schema);
                            if (updatedColumns != Schema)
                            {
                                Schema = updatedColumns;
                                automation.SchemaMap = updatedColumns.Copy();
                                automation.SetDataSourceA(SourceA);
                                automation.SetDataSourceB(SourceB);
                            }

                        }
                    }
                    catch (CompileException)
                    {
                    }
                }

                // For each side: with a reader and no error, its schema is loaded and reported.
                // With no reader, an empty schema is reported. A side that failed has already been
                // reported in its catch block and is only marked complete here.
                DataSchema datasourceAColumns = null;
                DataSchema datasourceBColumns = null;

                if (SourceA != null && !aHasLoadError)
                {
                    datasourceAColumns = LoadDataSource(SourceA, xmlDoc.SelectSingleNode("/Project/DataSource[@Direction='Source']"), lookupNodeList);
                    // Set directly, without the lock, because this path reaches LoadComplete at
                    // the end of the method rather than through a ...Complete call.
                    aLoaded = true;
                    Loader.ProjectDatasourceALoaded(this, SourceA, datasourceAColumns, null);
                }
                else
                {
                    if (!aHasLoadError) Loader.ProjectDatasourceALoaded(this, SourceA, new DataSchema(), null);

                    LoadDataSourceAComplete(null); // No Need For Async load callback as we don't have one!
                }

                if (SourceB != null && !bHasLoadError)
                {
                    datasourceBColumns = LoadDataSource(SourceB, xmlDoc.SelectSingleNode("/Project/DataSource[@Direction='Destination']"), null);
                    bLoaded = true;
                    Loader.ProjectDatasourceBLoaded(this, SourceB, datasourceBColumns, null);
                }
                else
                {
                    if (!bHasLoadError) Loader.ProjectDatasourceBLoaded(this, SourceB, new DataSchema(), null);

                    LoadDataSourceBComplete(null); // No Need For Async load callback as we don't have one!
                }

                // By now both flags are true. If A loaded but B had no reader,
                // LoadDataSourceBComplete has already fired the final callbacks, and this call
                // sees abComplete and does nothing.
                LoadComplete();
            }
            catch (FileNotFoundException fex)
            {
                Loader.ProjectDatasourceALoaded(this, SourceA, null, fex);
                Loader.ProjectDatasourceBLoaded(this, SourceB, null, fex);
                Loader.ProjectLoadMap(this);
                Loader.ProjectLoadComplete(this);
            }
            catch (Exception ex)
            {
                Loader.ProjectDatasourceALoaded(this, SourceA, null, ex);
                Loader.ProjectDatasourceBLoaded(this, SourceB, null, ex);
                Loader.ProjectLoadMap(this);
                Loader.ProjectLoadComplete(this);
            }
        }

        /// <summary>
        /// Called with null from LoadInBackground. It marks side A complete under the shared lock
        /// and then checks whether both sides are done.
        /// </summary>
        private void LoadDataSourceAComplete(IAsyncResult result)
        {
            lock (_lock)
            {
                aLoaded = true;
                LoadComplete();
            }
        }

        /// <summary>
        /// Same as LoadDataSourceAComplete, for side B.
        /// </summary>
        private void LoadDataSourceBComplete(IAsyncResult result)
        {
            lock (_lock)
            {
                bLoaded = true;
                LoadComplete();
            }
        }

        /// <summary>
        /// Fires once, only when both sides are marked loaded. Control.Invoke runs ProjectLoadMap
        /// and then ProjectLoadComplete on the callback control's thread, blocking the worker until
        /// each returns.
        /// </summary>
        private void LoadComplete()
        {
            if (!abComplete)
            {
                if (aLoaded && bLoaded)
                {
                    abComplete = true;

                    CallbackControl.Invoke(new Action<ProjectLoader>(Loader.ProjectLoadMap), this);
                    CallbackControl.Invoke(new Action<ProjectLoader>(Loader.ProjectLoadComplete), this);
                }
            }
        }

        /// <summary>
        /// Loads a DataSource into the Mapping form
        /// </summary>
        /// <param name="reader">The Datasource</param>
        /// <param name="datasourceParametersNode">The Datasource Parameters</param>
        /// <param name="lookupNodeList">A Lookup Node</param>
        /// <returns>The Data Schema</returns>
        private DataSchema LoadDataSource(IDataSourceReader reader, XmlNode datasourceParametersNode, XmlNodeList lookupNodeList)
        {
            // Columns saved under the data source's Columns/Column nodes take priority. Only when
            // there are none is the reader's default schema used. A null reader returns null, and
            // no lookups are built.
            DataSchema ds = null;

            if ((reader != null))
            {
                if (datasourceParametersNode != null)
                {
                    var savedSchema = new DataSchema();
                    var columns = datasourceParametersNode.SelectNodes("Columns/Column");
                    if (columns != null)
                    {
                        foreach (XmlNode column in columns)
                        {
                            savedSchema.Map.Add(FromXmlColumnNode(column));
                        }
                    }

                    if (savedSchema.Map.Count > 0)
                    {
                        ds = savedSchema;
                    }
                }

                if (ds == null)
                {
                    // The as-cast yields null if the reader's default schema is not a DataSchema.
                    ds = reader.GetDefaultDataSchema() as DataSchema;
                }

                
                // Lookups belong only to side A; side B is also passed a null list.
                if (reader.Side == DataSchemaSide.A && lookupNodeList != null)
                {
                    foreach (XmlNode lookup in lookupNodeList)
                    {
                        var lkup = new DataLookup();

                        var lookupParamsNode = lookup.SelectSingleNode("DataSource");
                        if (lookupParamsNode != null)
                        {
                            var reader_name = GetAttributeValue(lookupParamsNode, "Type");
                            var paramNodes = lookupParamsNode.SelectNodes("Initialization/Parameter");
                            var lookupInitDataNode = lookupParamsNode.SelectSingleNode("InitializationData");

                            // Each lookup reader gets the same services, project properties and
                            // project file name as the main readers, but its Side is never set.
                            lkup.DataSource = GetInstanceOf(reader_name, paramNodes, FileName, SecurityService, TokenStoreService, ValueStoreService, Properties);
                            ApplyRegistrySettingsToReader(lkup.DataSource, FileName);
                            if (lookupInitDataNode != null && !string.IsNullOrEmpty(lookupInitDataNode.InnerXml))
                            {
                                lkup.DataSource.InitializeXml(lookupInitDataNode.InnerXml);
                            }
                        }
                    
                        lkup.Name = GetAttributeValue(lookup, "Name");
                        lkup.FromColumn = GetAttributeValue(lookup, "FromColumn");
                        lkup.FromColumnDisplayName = GetAttributeValue(lookup, "FromColumnDisplayName");
                        lkup.ToColumn = GetAttributeValue(lookup, "ToColumn");
                        lkup.ToColumnDisplayName = GetAttributeValue(lookup, "ToColumnDisplayName");
                        lkup.DataType = DataTypeConverter.GetType(GetAttributeValue(lookup, "DataType"));
                        
                        var lookupds = new DataSchema();
                        var lookupColumns = lookupParamsNode.SelectNodes("Columns/Column");

                        if (lookupColumns != null)
                        {
                            foreach (XmlNode column in lookupColumns)
                            {
                                lookupds.Map.Add(FromXmlColumnNode(column));
                            }
                        }

                        // Saved lookup columns win, otherwise the lookup reader's default schema
                        // supplies them. In both cases the display name comes from
                        // ColumnDisplayNameA.
                        if (lookupds.Map.Count > 0)
                        {
                            foreach (DataSchemaItem m in lookupds.Map)
                            {
                                lkup.Columns.Add(new DataLookupColumn(lkup.Name, m.ColumnName, m.ColumnDisplayNameA, m.Unique, m.AllowNull, m.Length){ DataType = m.DataType, AllowNull = m.AllowNull});
                            }
                        }
                        else
                        {
                            foreach (DataSchemaItem m in lkup.DataSource.GetDefaultDataSchema().Map)
                            {
                                lkup.Columns.Add(new DataLookupColumn(lkup.Name, m.ColumnName, m.ColumnDisplayNameA, m.Unique, m.AllowNull, m.Length){ DataType = m.DataType, AllowNull = m.AllowNull});
                            }
                        }
                        Lookups.Add(lkup);
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Expects exactly one comma: "My.Reader, My.Assembly" becomes
        /// CreateInstance("My.Assembly", "My.Reader"). A name with no comma, or with more, such as
        /// one carrying Version= parts, returns null. The services are applied first and the
        /// parameter list last.
        /// </summary>
        private IDataSourceReader GetInstanceOf(string typeName, XmlNodeList parameters, string projectFileName, IDataSourceSecurityService securityService, ITokenStoreService tokenStoreService, IValueStoreService valueStoreService, List<ProjectProperty> projectProperties)
        {
            var typeNameParts = typeName.Split(',');
            if ((typeNameParts.Length == 2))
            {
                var reader = (IDataSourceReader)Activator.CreateInstance(typeNameParts[1].Trim(), typeNameParts[0].Trim()).Unwrap(); // Mono keeps the space after the comma in the assembly name
                reader.Initialize(tokenStoreService);
                reader.Initialize(securityService);
                reader.Initialize(valueStoreService);
                reader.Initialize(projectProperties);
                reader.Initialize(GetParameterList(parameters, projectFileName));

                return reader;
            }
            return null;
        }

        /// <summary>
        /// Only readers that implement IDataSourceRegistry are touched. A key that is set but
        /// absent from the registry is logged and skipped, leaving the reader with its own
        /// parameters. An empty key still calls InitializeFromRegistry.
        /// </summary>
        private void ApplyRegistrySettingsToReader(IDataSourceReader reader, string projectFileName)
        {
            if (reader != null)
            {
                if (reader is IDataSourceRegistry regitem)
                {
                    if (!string.IsNullOrEmpty(regitem.RegistryKey) && !ConnectionRegistry.Items.ContainsKey(regitem.RegistryKey))
                    {
                        Trace.TraceError("Loading Data Source {0} error [{1}] not found in Connection Library", reader.Side == DataSchemaSide.A ? "(A)" : "(B)", regitem.RegistryKey);
                        return;
                    }

                    regitem.InitializeFromRegistry(ConnectionRegistry);
                }
            }
        }
       
        /// <summary>
        /// A missing attribute returns an empty string, so every caller treats missing and empty
        /// alike.
        /// </summary>
        private string GetAttributeValue(XmlNode node, string name)
        {
            var attribute = node.Attributes[name];
            return attribute != null ? attribute.Value : string.Empty;
        }

        /// <summary>
        /// ProjectFileName always comes first, followed by each Parameter in document order.
        /// Missing Name, Value or ConfigKey attributes become empty strings, and repeated names are
        /// kept.
        /// </summary>
        private List<ProviderParameter> GetParameterList(XmlNodeList parameterList, string projectFileName)
        {
            var retVal = new List<ProviderParameter>();
            retVal.Add(new ProviderParameter("ProjectFileName", projectFileName));

            foreach (XmlNode item in parameterList)
            {
                retVal.Add(new ProviderParameter(GetAttributeValue(item, "Name"), GetAttributeValue(item, "Value"), GetAttributeValue(item, "ConfigKey")));
            }

            return retVal;
        }

        /// <summary>
        /// Each flag changes only when its attribute parses as a boolean; otherwise the reader
        /// keeps whatever value it already had.
        /// </summary>
        private void UpdateSynchronisationProperties(IDataSourceReader reader, XmlNode node)
        {
            var enableAdd = GetAttributeValue(node, "EnableAdd");
            var enableUpdate = GetAttributeValue(node, "EnableUpdate");
            var enableDelete = GetAttributeValue(node, "EnableDelete");

            if (bool.TryParse(enableAdd, out bool value))
            {
                reader.EnableAdd = value;
            }

            if (bool.TryParse(enableUpdate, out value))
            {
                reader.EnableUpdate = value;
            }

            if (bool.TryParse(enableDelete, out value))
            {
                reader.EnableDelete = value;
            }
        }

        /// <summary>
        /// Loads a Map from XML
        /// </summary>
        /// <param name="column">The Col Node</param>
        /// <returns></returns>
        private DataSchemaItem FromXmlColumnNode(XmlNode column)
        {
            var item = new DataSchemaItem();

            foreach (XmlAttribute att in column.Attributes)
            {
                switch (att.Name)
                {
                    case "Name":
                        item.ColumnName = GetAttributeValue(column, att.Name);
                        item.ColumnNameA = GetAttributeValue(column, att.Name);
                        item.ColumnNameB = GetAttributeValue(column, att.Name);
                        break;

                    case "DisplayName":
                        item.ColumnDisplayNameA = GetAttributeValue(column, att.Name);
                        item.ColumnDisplayNameB = GetAttributeValue(column, att.Name);
                        break;

                    case "DataType":
                        item.DataType = DataTypeConverter.GetType(GetAttributeValue(column, att.Name));
                        break;

                    case "AllowNull":
                        item.AllowNull = DataSchemaTypeConverter.ConvertTo<bool>(GetAttributeValue(column, att.Name));
                        break;

                    case "Unique":
                        item.Unique = DataSchemaTypeConverter.ConvertTo<bool>(GetAttributeValue(column, att.Name));
                        break;

                    case "Length":
                        item.Length = DataSchemaTypeConverter.ConvertTo<int>(GetAttributeValue(column, att.Name));
                        break;
                }
            }

            return item;
        }

        /// <summary>
        /// Returns true only when there is no Result element anywhere and exactly one element named
        /// Signature, matched by qualified name, which validates against Key. A null argument
        /// throws only when throwException is set. An exception raised during checking is rethrown
        /// with throwException, and otherwise gives false.
        /// </summary>
        public static bool VerifyXml(XmlDocument Doc, RSA Key, bool throwException)
        {
            // Check arguments.
            if (Doc == null)
            {
                if (throwException)
                {
                    throw new ArgumentException("Doc");
                }

                return false;
            }

            if (Key == null)
            {
                if (throwException)
                {
                    throw new ArgumentException("Key");
                }

                return false;
            }

            // Reject documents that contain a result node.
            try
            {
                if (Doc.SelectSingleNode("//Result") != null)
                {
                    return false;
                }

                // Create a new SignedXml object and pass it
                // the XML document class.
                var signedXml = new SignedXml(Doc);

                // Find the "Signature" node and create a new
                // XmlNodeList object.
                var nodeList = Doc.GetElementsByTagName("Signature");

                // Zero signatures, or two or more, return false without throwing, even when
                // throwException is true.
                if (nodeList.Count <= 0)
                {
                    return false;
                }

                if (nodeList.Count >= 2)
                {
                    return false;
                }

                // Load the signature node.
                signedXml.LoadXml((XmlElement)nodeList[0]);

                // Check the signature and return the result.
                return signedXml.CheckSignature(Key);
            }
            catch
            {
                // The bare throw keeps the original exception and its stack trace.
                if (throwException)
                {
                    throw;
                }

                return false;
            }
        }

        /// <summary>
        /// Reads the inner text of the first node the XPath name selects. A missing node gives null
        /// for string and 0 for int. DateTime uses DateTime.Parse with the current culture, which
        /// throws on null. Any other T is cast from the string.
        /// </summary>
        public static T GetVal<T>(XmlNode node, string name)
        {
            var p = node.SelectSingleNode(name);

            string s = null;
            if (p != null) s = p.InnerText;

            if (typeof(T) == typeof(string)) return (T)(object)s;
            if (typeof(T) == typeof(int)) return (T)(object)Convert.ToInt32(s);
            if (typeof(T) == typeof(DateTime)) return (T)(object)DateTime.Parse(s);

            return (T)(object)s;
        }

        /// <summary>
        /// Returns the first segment that is non-empty and does not end in "/". For example, {"/",
        /// "api/", "items"} gives "items", and no match gives an empty string.
        /// </summary>
        private static string GetFirstSegmentValue(string[] segments)
        {
            foreach (var s in segments)
            {
                if (!string.IsNullOrEmpty(s) && !s.EndsWith("/"))
                {
                    return s;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks the given folder, then each parent up to the root. For example, C:\p\q is
        /// searched, then C:\p, then C:\. The nearest datasync.config wins; if it holds no library
        /// path, the result is null and higher folders are not searched.
        /// </summary>
        private string DiscoverDataSyncCofigurationFileAndGetConnectionLibraryPath(string path)
        {
            var file = Path.Combine(path, "datasync.config");
            if (File.Exists(file))
            {
                return GetConnectionLibraryPathFromConfigFile(file);
            }
            else
            {
                var dir = new DirectoryInfo(path);
                if (dir.Parent != null)
                {
                    return DiscoverDataSyncCofigurationFileAndGetConnectionLibraryPath(dir.Parent.FullName);
                }
                return null;
            }
        }

        /// <summary>
        /// Uses the first ConnectionLibraryPath element, resolved against the config file's own
        /// folder. For example, "..\lib" in C:\p\datasync.config becomes C:\lib, while an absolute
        /// value is used as is. Any IO or XML error gives null.
        /// </summary>
        private string GetConnectionLibraryPathFromConfigFile(string FileName)
        {
            if (File.Exists(FileName))
            {
                XmlReader _Reader = null;
                try
                {
                    _Reader = new XmlTextReader(FileName) { XmlResolver = null };
                    while (_Reader.Read())
                    {
                        if (_Reader.NodeType == XmlNodeType.Element && _Reader.Name == "ConnectionLibraryPath")
                        {
                            // ReadElementString throws XmlException if the element contains child
                            // elements; that is caught below, and the method returns null.
                            return new DirectoryInfo(Path.Combine(Path.GetDirectoryName(FileName), _Reader.ReadElementString())).FullName;
                        }
                    }
                    _Reader.Close();
                }
                catch (IOException) { }
                catch (XmlException) { }
                finally
                {
                    // Runs on every path, including the early return, so the reader is closed
                    // however the method exits.
                    if (_Reader != null)
                    {
                        _Reader.Close();
                    }
                }

            }

            return null;
        }
    }
}
