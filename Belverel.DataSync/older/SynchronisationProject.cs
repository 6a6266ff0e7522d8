/*
 * Reads a synchronisation project from XML into a SynchronisationProject that holds the sync
 * flags, the source and destination readers, lookups, calculated columns, the column map and the
 * project properties. The public Open overloads only supply defaults and pass everything to the
 * XmlDocument overload that does the parsing. That overload loads extra assemblies first and then
 * properties, because readers need both. It then builds the readers by reflection, followed by the
 * lookups, calculated columns and map. A direction of zero keeps the file's orientation, and any
 * other value swaps the readers and the A/B column names of each map item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using System.Xml;
using Belverel.DataSync.ConnectionRegistry;
using Belverel.DataSync.TokenStore;

namespace Belverel.DataSync
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds one opened project. Open fills every property from the XML, while the bare constructor
    /// leaves only the backing-field defaults below, with null readers, map and collections.
    /// </summary>
    public class SynchronisationProject
    {
        /// <summary>
        /// Keeps the enum's default value unless the Project element has a non-empty SyncOption
        /// attribute, which GetProject or GetProjectReverse parses case-insensitively.
        /// </summary>
        private SynchronisationOption _syncOption;
        private SynchronisationProjectExecutionMode _executionMode;
        /// <summary>
        /// These three start as true, so a bare project fails on error and compares while ignoring
        /// white space and case. Open overwrites them with the parsed values or with the same
        /// defaults.
        /// </summary>
        private bool _syncFailOnError = true;
        private bool _ignoreWhiteSpace = true;
        private bool _ignoreCase = true;
        /// <summary>
        /// False unless set. Open also passes the parsed value to
        /// CertificateValidation.SetCertificateMode before any reader is instanced.
        /// </summary>
        private bool _overrideSSLCheck;
        private bool _EmptyStringAndNullAreEqual;
        /// <summary>
        /// Open always sets this, falling back to DuplicateKeyMode.IncludeFirst when the attribute
        /// is missing or does not parse. A bare constructor leaves the enum's zero value.
        /// </summary>
        private DuplicateKeyMode _DuplicateKeyMode;

        public SynchronisationProject()
        {
            // Set explicitly to match the default that Open uses when the IgnoreInvalidXmlChars
            // attribute is absent.
            this.IgnoreInvalidXmlChars = false;
        }

        public SynchronisationOption SyncOption
        {
            get { return this._syncOption; }
            set { this._syncOption = value; }
        }

        public SynchronisationProjectExecutionMode ExecutionMode
        {
            get { return this._executionMode; }
            set { this._executionMode = value; }
        }

        public bool SyncFailOnError
        {
            get { return this._syncFailOnError; }
            set { this._syncFailOnError = value; }
        }

        public string FileName { get; set; }

        public string Version { get; set; }

        public string ProjectName { get; set; }

        public bool IgnoreWhiteSpace
        {
            get { return this._ignoreWhiteSpace; }
            set { this._ignoreWhiteSpace = value; }
        }

        public bool IgnoreCase
        {
            get
            {
                return this._ignoreCase;
            }
            set
            {
                this._ignoreCase = value;
            }
        }

        public bool IgnoreInvalidXmlChars { get; set; }
        
        public bool OverrideSSLCheck
        {
            get
            {
                return this._overrideSSLCheck;
            }
            set
            {
                this._overrideSSLCheck = value;
            }
        }

        public bool EmptyStringAndNullAreEqual
        {
            get { return _EmptyStringAndNullAreEqual; }
            set { _EmptyStringAndNullAreEqual = value; }
        }

        public DuplicateKeyMode DuplicateKeyMode
        {
            get
            {
                return this._DuplicateKeyMode;
            }
            set
            {
                this._DuplicateKeyMode = value;
            }
        }

        /// <summary>
        /// With a non-zero direction, GetProjectReverse puts the reader built from the Destination
        /// element here, and the one built from the Source element into DestData.
        /// </summary>
        public IDataSourceReader SourceData { get; set; }

        public IDataSourceReader DestData { get; set; }
        
        /// <summary>
        /// Inner text of the Source element's Transform child, or null when that child is missing
        /// or blank. A reverse open keeps it unchanged instead of moving it with the readers.
        /// </summary>
        public string SourceTransform { get; set; }

        /// <summary>
        /// Null when the XML has no Project root element. Otherwise it is built from the
        /// DataSourceMap/Map elements, with EmptyStringAndNullAreEqual, DuplicateKeyMode and
        /// IgnoreCase copied from the project settings.
        /// </summary>
        public DataSchema Map { get; set; }

        /// <summary>
        /// Can only be set inside this class. It is filled from a non-blank AutomationSource
        /// element and is otherwise null.
        /// </summary>
        public string AutomationSource { get; private set; }

        /// <summary>
        /// Built only from lookups under the Source data source element. A reverse open leaves the
        /// list as it is.
        /// </summary>
        public ICollection<DataLookup> Lookups { get; set; }
        
        public ICollection<DataCalculatedColumn> CalculatedColumns { get; set; }

        public ICollection<ProjectProperty> Properties { get; set; }

        /// <summary>
        /// Assembly paths as written in the Assembiles/Assembly elements. Open loaded each of them,
        /// in this order, before building any reader.
        /// </summary>
        public ICollection<string> Assembiles { get; set; }

        /// <summary>
        /// The same instance that Open passed to every reader it created, including the lookup
        /// readers.
        /// </summary>
        public IValueStoreService ValueStoreService { get; set; }

        public static SynchronisationProject Open(string fileName)
        {
            // Opens in the file's own direction, with the file-system connection registry and the
            // default value, token and security services.
            return Open(fileName, 0);
        }

        public static SynchronisationProject Open(string fileName, IDataSourceRegistryProvider provider)
        {
            return Open(fileName, 0, provider);
        }

        public static SynchronisationProject Open(string fileName, int direction)
        {
            // The connection registry is looked up in the folder that holds the project file.
            Interfaces.IDataSourceRegistryProvider provider = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(fileName)));
            return Open(fileName, direction, provider);
        }

        public static SynchronisationProject Open(string fileName, int direction, IDataSourceRegistryProvider provider)
        {
            // With XmlResolver set to null, the document does not fetch external DTDs or entities
            // while loading.
            XmlDocument theProject = new XmlDocument() { XmlResolver = null };
            theProject.Load(fileName);
            // A fresh ValueStoreService is passed here, and the token and security services are
            // left to the defaults of the main overload.
            return Open(theProject, fileName, direction, provider, new ValueStoreService());
        }

        public static SynchronisationProject Open(string projectXml, string fileName)
        {
            // The XML comes from the string. fileName is used only to locate the registry folder
            // and as the ProjectFileName parameter given to readers.
            Interfaces.IDataSourceRegistryProvider provider = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(fileName)));
            return Open(projectXml, fileName, 0, provider, new ValueStoreService());
        }

        public static SynchronisationProject Open(string projectXml, string fileName, IDataSourceRegistryProvider provider)
        {
            return Open(projectXml, fileName, 0, provider, new ValueStoreService());
        }

        public static SynchronisationProject Open(string projectXml, string fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService)
        {
            return Open(projectXml, fileName, 0, provider, valueStoreService);
        }

        public static SynchronisationProject Open(string projectXml, string fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService)
        {
            return Open(projectXml, fileName, 0, provider, valueStoreService, tokenStoreService);
        }

        public static SynchronisationProject Open(string projectXml, string fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService, IDataSourceSecurityService securityService)
        {
            return Open(projectXml, fileName, 0, provider, valueStoreService, tokenStoreService, securityService);
        }

        public static SynchronisationProject Open(string projectXml, string fileName, int direction, IDataSourceRegistryProvider provider)
        {
            return Open(projectXml, fileName, direction, provider, new ValueStoreService());
        }

        public static SynchronisationProject Open(string projectXml, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService)
        {
            // A null token store is replaced by TokenStoreServiceFactory.GetService inside the
            // main overload, so this matches the five-argument XmlDocument overload.
            return Open(projectXml, fileName, direction, provider, valueStoreService, (ITokenStoreService)null);
        }

        public static SynchronisationProject Open(string projectXml, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService)
        {
            return Open(projectXml, fileName, direction, provider, valueStoreService, tokenStoreService, null);
        }

        public static SynchronisationProject Open(string projectXml, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService, IDataSourceSecurityService securityService)
        {
            // Load the Project File into an XML Doc.
            XmlDocument theProject = new XmlDocument() { XmlResolver = null };
            // LoadXml throws XmlException on malformed text before any setting is read or any
            // assembly is loaded.
            theProject.LoadXml(projectXml);
            return Open(theProject, fileName, direction, provider, valueStoreService, tokenStoreService, securityService);
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName)
        {
            IDataSourceRegistryProvider provider = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(fileName)));
            return Open(theProject, fileName, 0, provider, new ValueStoreService());
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName, IDataSourceRegistryProvider provider)
        {
            return Open(theProject, fileName, 0, provider, new ValueStoreService());
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService)
        {
            return Open(theProject, fileName, 0, provider, valueStoreService);
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService)
        {
            return Open(theProject, fileName, 0, provider, valueStoreService, tokenStoreService);
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService, IDataSourceSecurityService securityService)
        {
            return Open(theProject, fileName, 0, provider, valueStoreService, tokenStoreService, securityService);
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService)
        {
            // Gets the token store from the factory here. The main overload would do the same if
            // it received null.
            return Open(theProject, fileName, direction, provider, valueStoreService, TokenStoreServiceFactory.GetService());
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService)
        {
            return Open(theProject, fileName, direction, provider, valueStoreService, tokenStoreService, null);
        }

        /// <summary>
        /// Does all the parsing; every other overload ends here. Each setting starts from a default
        /// and is replaced only when its attribute parses, so a missing or malformed flag keeps its
        /// default instead of failing. Without a /Project root nothing is read, and a project with
        /// null readers and map and empty lists is still returned.
        /// </summary>
        public static SynchronisationProject Open(XmlDocument theProject, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService, IDataSourceSecurityService securityService)
        {
            // Default the Sync Options.
            string projectName = string.Empty;
            string projectVersion = string.Empty;
            string projectSyncOption = string.Empty;
            string projectExecutionMode = string.Empty;
            // Defaults match the field defaults: fail on error and ignore case and white space are
            // on, and the other flags are off.
            bool projectSyncFailOnError = true;
            bool ignoreCase = true;
            bool ignoreWhiteSpace = true;
            bool ignoreInvlaidXmlChars = false;
            bool overrideSSLCheck = false;
            bool emptyStringAndNullAreEqual = false;
            DuplicateKeyMode duplicateKeyMode = DuplicateKeyMode.IncludeFirst;

            // Setup the Data Source
            IDataSourceReader projectSource = null;
            IDataSourceReader projectDest = null;
            DataSchema projectMap = null;
            string sourcetransform = null;
            List<DataLookup> lookups = new List<DataLookup>();
            List<DataCalculatedColumn> calculatedColumns = new List<DataCalculatedColumn>();
            List<ProjectProperty> properties = new List<ProjectProperty>();
            List<string> assemblies = new List<string>();
            string automationSource =  null;

            // Null services are replaced first so the helpers never receive null. The provider
            // must be settled before the security service, because that service is chosen from
            // provider.RegistryNavigateUrl.
            if (provider == null)
                provider = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(fileName)));

            if (valueStoreService == null)
                valueStoreService = new ValueStoreService();

            if (tokenStoreService == null)
                tokenStoreService = TokenStoreServiceFactory.GetService();

            if (securityService == null)
                securityService = SynchronisationProjectSecurityServiceFactory.GetService(provider.RegistryNavigateUrl);

            // Read the File Values.
            XmlNode projectNode = theProject.SelectSingleNode("/Project");
            if (projectNode != null)
            {

                // GetAttributeValue returns an empty string for a missing attribute, so these
                // values are empty, never null.
                projectName = GetAttributeValue(projectNode, "Name");
                projectVersion = GetAttributeValue(projectNode, "Version");
                // The enum names stay as text here and are parsed when the project is built. An
                // unknown name then throws ArgumentException, after all readers have already been
                // created.
                projectSyncOption = GetAttributeValue(projectNode, "SyncOption");
                projectExecutionMode = GetAttributeValue(projectNode, "ExecutionMode");

                bool result;
                // Boolean.TryParse accepts True or False in any letter case. Any other text,
                // including an empty string, keeps the default; for example SyncFailOnError="yes"
                // leaves it true.
                if (Boolean.TryParse(GetAttributeValue(projectNode, "SyncFailOnError"), out result))
                {
                    projectSyncFailOnError = result;
                }

                if (Boolean.TryParse(GetAttributeValue(projectNode, "IgnoreCase"), out result))
                {
                    ignoreCase = result;
                }

                if (Boolean.TryParse(GetAttributeValue(projectNode, "IgnoreWhiteSpace"), out result))
                {
                    ignoreWhiteSpace = result;
                }

                if (Boolean.TryParse(GetAttributeValue(projectNode, "IgnoreInvalidXmlChars"), out result))
                {
                    ignoreInvlaidXmlChars = result;
                }

                if (Boolean.TryParse(GetAttributeValue(projectNode, "OverrideSSLCheck"), out result))
                {
                    overrideSSLCheck = result;
                }

                if (Boolean.TryParse(GetAttributeValue(projectNode, "EmptyStringAndNullAreEqual"), out result))
                {
                    emptyStringAndNullAreEqual = result;
                }

                DuplicateKeyMode duplicateKeyModeResult;
                // This overload is case-sensitive, unlike the compare-mode parse in the map loop,
                // and it also accepts a numeric string.
                if (Enum.TryParse(GetAttributeValue(projectNode, "DuplicateKeyMode"), out duplicateKeyModeResult))
                {
                    duplicateKeyMode = duplicateKeyModeResult;
                }

                // Load the assemblies to make sure we can resolve everything first.
                // load all additional assemblies
                // Load Our assemblies first so we can resolve them later if needed.
                assemblies = new List<string>();

                // The element name must be spelled Assembiles to be found.
                XmlNodeList additionalAssemblys = theProject.SelectNodes("/Project/Assembiles/Assembly");
                if (additionalAssemblys != null)
                {
                    foreach (XmlNode assemblyNode in additionalAssemblys)
                    {
                        assemblies.Add(assemblyNode.InnerText);
                    }
                }

                // Each entry is tried first as written (absolute, or relative to the working
                // directory), then beside the assembly that defines ProductInfo, then in the
                // runtime directory. The first file found is loaded. If none exists,
                // FileNotFoundException aborts the whole open.
                foreach (string additionalAssembly in assemblies)
                {
                    if (File.Exists(additionalAssembly))
                    {
                        AssemblyResolver.LoadAssembly(additionalAssembly);
                    }
                    else
                    {
                        // Test App Directory
                        string runtimeDir = RuntimeEnvironment.GetRuntimeDirectory();
                        string assemblyDir = Path.GetDirectoryName(typeof(ProductInfo).Assembly.Location);

                        if (File.Exists(Path.Combine(assemblyDir, additionalAssembly)))
                        {
                            AssemblyResolver.LoadAssembly(Path.Combine(assemblyDir, additionalAssembly));
                        }
                        else
                        {
                            if (File.Exists(Path.Combine(runtimeDir, additionalAssembly)))
                            {
                                AssemblyResolver.LoadAssembly(Path.Combine(runtimeDir, additionalAssembly));
                            }
                            else
                            {
                                throw new FileNotFoundException(String.Format("Cannot Load Assembly {0}", additionalAssembly), additionalAssembly);
                            }
                        }
                    }
                }

                // Read Properties
                properties = new List<ProjectProperty>();
                XmlNodeList projectProperties = theProject.SelectNodes("/Project/Properties/Property");

                if (projectProperties != null)
                {
                    foreach (XmlNode projectPropertyNode in projectProperties)
                    {
                        // A Property element without Name or Value gets an empty string for it.
                        // Duplicate names are all kept, and GetProjectProperty later returns the
                        // first one.
                        properties.Add(new ProjectProperty()
                        {
                            Name = GetAttributeValue(projectPropertyNode, "Name"),
                            Value = GetAttributeValue(projectPropertyNode, "Value")

                        });
                    }
                }
                //
                // Look for an AutomationSource.
                //
                XmlNode automationSourceNode = theProject.SelectSingleNode("/Project/AutomationSource");

                // Blank or white-space-only text counts as absent and leaves automationSource
                // null.
                if (automationSourceNode != null && !String.IsNullOrWhiteSpace(automationSourceNode.InnerText))
                {
                    automationSource = automationSourceNode.InnerText;
                }

                //
                // Setup Certificate Validation
                //
                CertificateValidation.SetCertificateMode(overrideSSLCheck);

                //
                // Setup required variables for instancing Source and Target Data Source
                //
                string dataSourceType = string.Empty;
                // These locals are reused for the Source element and then for the Destination
                // element.
                XmlNodeList persistedValues = null;
                XmlNode persistedXmlValue = null;

                // Find the Source Node
                XmlNode dataSourceNode = theProject.SelectSingleNode("/Project/DataSource[@Direction='Source']");
                if (dataSourceNode != null)
                {
                    // Get the Type String
                    dataSourceType = GetAttributeValue(dataSourceNode, "Type");

                    // Read the persisted Parameter Values.
                    persistedValues = theProject.SelectNodes("/Project/DataSource[@Direction='Source']/Initialization/Parameter");
                    
                    // Read the persisted XML Values
                    persistedXmlValue = theProject.SelectSingleNode("/Project/DataSource[@Direction='Source']/InitializationData");
                    XmlNode transformNode = theProject.SelectSingleNode("/Project/DataSource[@Direction='Source']/Transform");
                     // A transform that is only white space is ignored, leaving sourcetransform
                     // null.
                     if (transformNode != null && !String.IsNullOrWhiteSpace(transformNode.InnerText))
                    {
                        sourcetransform = transformNode.InnerText;
                    }

                    // Instance the Data Source
                    projectSource = GetInstanceOf(dataSourceType, persistedValues, persistedXmlValue, fileName, provider, securityService, tokenStoreService, valueStoreService, properties);
                    
                    // Source Specific settings.
                    UpdateSynchronisationProperties(projectSource, dataSourceNode);

                    // Read Expression
                    XmlNode expressionNode = theProject.SelectSingleNode("/Project/DataSource[@Direction='Source']/FilterExpression");
                    if (expressionNode != null && !String.IsNullOrWhiteSpace(expressionNode.InnerText))
                    {
                        projectSource.FilterExpression = expressionNode.InnerText;
                    }
                }

                // Find the Destination Node.
                dataSourceNode = theProject.SelectSingleNode("/Project/DataSource[@Direction='Destination']");
                if (dataSourceNode != null)
                {
                    // Get the Type String
                    dataSourceType = GetAttributeValue(dataSourceNode, "Type");

                    // Read the persisted Parameter Values.				
                    persistedValues = theProject.SelectNodes("/Project/DataSource[@Direction='Destination']/Initialization/Parameter");
                    // Read the persisted XML Values
                    persistedXmlValue = theProject.SelectSingleNode("/Project/DataSource[@Direction='Destination']/InitializationData");

                    // Instance the Data Source
                    projectDest = GetInstanceOf(dataSourceType, persistedValues, persistedXmlValue, fileName, provider, securityService, tokenStoreService, valueStoreService, properties);
                    
                    // Destination Specific Setting
                    UpdateSynchronisationProperties(projectDest, dataSourceNode);
                }

                //
                // Load Source Lookups
                //
                XmlNodeList lookupListNode = theProject.SelectNodes("/Project/DataSource[@Direction='Source']/Lookups/Lookup");
                if (lookupListNode != null)
                    foreach (XmlNode lookupNode in lookupListNode)
                    {
                        DataLookup lookup = new DataLookup();
                        // Read the Data Source Direction = Source Only
                        XmlNode lookupSourceNode = lookupNode.SelectSingleNode("DataSource");
                        if (lookupSourceNode != null)
                        {
                            // Get the Type String
                            dataSourceType = GetAttributeValue(lookupSourceNode, "Type");

                            // Read the persisted Parameter Values.
                            XmlNodeList persistedLookupValues = lookupSourceNode.SelectNodes("Initialization/Parameter");

                            // Read the persisted XML Values
                            XmlNode persistedLookupXmlValue = lookupSourceNode.SelectSingleNode("InitializationData");

                            // Instance the Data Source
                            lookup.DataSource = GetInstanceOf(dataSourceType, persistedLookupValues, persistedLookupXmlValue,
                                                              fileName, provider, securityService, tokenStoreService, valueStoreService, properties);
                        }

                        // Assign the member variables.
                        lookup.Name = GetAttributeValue(lookupNode, "Name");
                        lookup.FromColumn = GetAttributeValue(lookupNode, "FromColumn");
                        lookup.FromColumnDisplayName = GetAttributeValue(lookupNode, "FromColumnDisplayName");
                        lookup.ToColumn = GetAttributeValue(lookupNode, "ToColumn");
                        lookup.ToColumnDisplayName = GetAttributeValue(lookupNode, "ToColumnDisplayName");
                        // The DataType attribute text is turned into a Type by DataTypeConverter.
                        lookup.DataType = DataTypeConverter.GetType(GetAttributeValue(lookupNode, "DataType"));

                        //
                        // Set the Return values
                        //
                        foreach (DataSchemaItem item in lookup.DataSource.GetDefaultDataSchema().Map)
                        {
                            lookup.Columns.Add(new DataLookupColumn(lookup.Name, item.ColumnName, item.ColumnDisplayNameA, item.Unique, item.AllowNull, item.Length) { DataType = item.DataType, AllowNull = item.AllowNull} );
                        }
                        lookups.Add(lookup);
                    }

                // Calculated columns come only from the Source element. DataType is kept as text,
                // and Expression is the element's inner text as written.
                XmlNodeList calculatedColumnsNodeList = theProject.SelectNodes("/Project/DataSource[@Direction='Source']/CalculatedColumns/CalculatedColumn");
                if (calculatedColumnsNodeList != null)
                    foreach (XmlNode calculatedColumnNode in calculatedColumnsNodeList)
                    {
                        calculatedColumns.Add(
                            new DataCalculatedColumn()
                            {
                                Name = GetAttributeValue(calculatedColumnNode, "Name"),
                                DataType = GetAttributeValue(calculatedColumnNode, "DataType"),
                                Expression = calculatedColumnNode.InnerText

                            }
                            );
                    }
                //
                // Map the Map
                //

                projectMap = new DataSchema();
                projectMap.EmptyStringAndNullAreEqual = emptyStringAndNullAreEqual;
                projectMap.DuplicateKeyMode = duplicateKeyMode;
                projectMap.IgnoreCase = ignoreCase;

                // The map is filled by reflection: every public instance property of
                // DataSchemaItem is read from the Map attribute of the same name. A new public
                // property on DataSchemaItem therefore becomes readable from the XML without any
                // change here.
                PropertyInfo[] itemPropertyInfo = typeof(DataSchemaItem).GetProperties(BindingFlags.Public | BindingFlags.Instance);
                XmlNodeList mapNodeList = theProject.SelectNodes("/Project/DataSourceMap/Map");
                if (mapNodeList != null)
                    foreach (XmlNode mapNode in mapNodeList)
                    {
                        DataSchemaItem item = new DataSchemaItem();

                        foreach (PropertyInfo pi in itemPropertyInfo)
                        {
                            string val = GetAttributeValue(mapNode, pi.Name);

                            // The switch uses the property type's full name. Types that match no
                            // case receive the raw attribute string.
                            switch (pi.PropertyType.FullName)
                            {
                                case "System.Type":
                                    pi.SetValue(item, DataTypeConverter.GetType(val), null);
                                    break;
                                case "System.Int32":
                                    // A missing or empty value becomes -1. For example, no Length
                                    // attribute gives Length = -1, while Length="abc" makes
                                    // Convert.ToInt32 throw FormatException.
                                    if (string.IsNullOrEmpty(val))
                                        val = "-1";
                                    pi.SetValue(item, System.Convert.ToInt32(val, CultureInfo.InvariantCulture), null);
                                    break;
                                case "System.Boolean":
                                    if (string.IsNullOrEmpty(val))
                                        val = (pi.Name.Equals("TriggerUpdate")) ? "true" : "false";
                                    // Convert.ToBoolean accepts only true or false text, in any
                                    // letter case, and throws FormatException for anything else,
                                    // such as "1".
                                    pi.SetValue(item, System.Convert.ToBoolean(val, CultureInfo.InvariantCulture), null);
                                    break;
                                case "System.Guid":
                                    if (string.IsNullOrEmpty(val))
                                        val = Guid.Empty.ToString();
                                    // Empty text gives Guid.Empty. Text that is not a valid GUID
                                    // format makes the Guid constructor throw FormatException.
                                    pi.SetValue(item, new Guid(val), null);
                                    break;
                                case "Belverel.DataSync.DataSchemaCompareMode":
                                    DataSchemaCompareMode compareModeValue;
                                    // Parsed case-insensitively. If the text does not parse,
                                    // including when it is empty, the property keeps the value
                                    // DataSchemaItem already had.
                                    if (Enum.TryParse(val, true, out compareModeValue))
                                    {
                                        pi.SetValue(item, compareModeValue, null);
                                    }
                                    break;
                                default:
                                    // Any other property type gets the attribute text, which is an
                                    // empty string when the attribute is absent.
                                    pi.SetValue(item, val, null);
                                    break;
                            }
                        }
                        projectMap.Map.Add(item);
                    }
            }

            // Return the Sync Options.
            if (direction == 0)
            {
                return GetProject(fileName, projectName, projectVersion, ignoreCase, ignoreWhiteSpace, ignoreInvlaidXmlChars,
                          projectSyncOption, projectExecutionMode, projectSyncFailOnError, overrideSSLCheck, emptyStringAndNullAreEqual,
                          duplicateKeyMode, projectSource, projectDest, projectMap, sourcetransform, calculatedColumns, lookups, automationSource, properties, assemblies, valueStoreService);
            }

            return GetProjectReverse(fileName, projectName, projectVersion, ignoreCase, ignoreWhiteSpace, ignoreInvlaidXmlChars,
                          projectSyncOption, projectExecutionMode, projectSyncFailOnError, overrideSSLCheck, emptyStringAndNullAreEqual,
                          duplicateKeyMode, projectSource, projectDest, projectMap, sourcetransform, calculatedColumns, lookups, automationSource, properties, assemblies, valueStoreService);
        }

        /// <summary>
        /// Copies the parsed values onto a new project unchanged, then parses the two enum names.
        /// </summary>
        private static SynchronisationProject GetProject(string fileName,
            string projectName,
            string projectVersion,
            bool ignoreCase,
            bool ignoreWhiteSpace,
            bool ignoreInvlaidXmlChars,
            string projectSyncOption,
            string projectExecutionMode,
            bool projectSyncFailOnError,
        bool overrideSSLCheck,
             bool emptyStringAndNullAreEqual,
             DuplicateKeyMode duplicateKeyMode,
            IDataSourceReader projectSource,
            IDataSourceReader projectDest,
            DataSchema projectMap, 
            string sourcetransform, 
            List<DataCalculatedColumn> calculatedColumns, 
            List<DataLookup> lookups,
            string automationSource, 
            List<ProjectProperty> properties,
            List<string> assemblies,
            IValueStoreService valueStoreService)
        {
            SynchronisationProject syncProject = new SynchronisationProject()
                                                {
                                                    FileName = fileName,
                                                    ProjectName = projectName,
                                                    Version = projectVersion,
                                                    IgnoreCase = ignoreCase,
                                                    IgnoreWhiteSpace = ignoreWhiteSpace,
                                                    IgnoreInvalidXmlChars = ignoreInvlaidXmlChars,
                                                    SyncFailOnError = projectSyncFailOnError,
                                                    OverrideSSLCheck = overrideSSLCheck,
                                                    EmptyStringAndNullAreEqual = emptyStringAndNullAreEqual,
                                                    DuplicateKeyMode = duplicateKeyMode,
                                                    SourceTransform = sourcetransform,
                                                    CalculatedColumns = calculatedColumns,             
                                                    Lookups = lookups,
                                                    AutomationSource = automationSource,
                                                    Properties = properties,
                                                    Assembiles = assemblies,
                                                    SourceData = projectSource,
                                                    DestData = projectDest,
                                                    Map = projectMap,
                                                    ValueStoreService = valueStoreService
                                                };

            // An empty name leaves the enum default. Enum.Parse is called with ignoreCase set to
            // true, so a difference in letter case still matches, while an unknown name throws
            // ArgumentException.
            if (!String.IsNullOrEmpty(projectSyncOption))
                syncProject.SyncOption = (SynchronisationOption)Enum.Parse(typeof(SynchronisationOption),
                                                                         projectSyncOption,
                                                                         true);

            if (!String.IsNullOrEmpty(projectExecutionMode))
                syncProject.ExecutionMode = (SynchronisationProjectExecutionMode)Enum.Parse(typeof(SynchronisationProjectExecutionMode),
                                                                         projectExecutionMode,
                                                                         true);

            return syncProject;
        }

        /// <summary>
        /// Builds the project like GetProject but with the readers swapped and every map item's A
        /// and B column names exchanged, so the map follows the swapped readers. Transform, lookups
        /// and calculated columns are taken over unchanged.
        /// </summary>
        private static SynchronisationProject GetProjectReverse(string fileName,
            string projectName,
            string projectVersion,
            bool ignoreCase,
            bool ignoreWhiteSpace,
            bool ignoreInvlaidXmlChars,
            string projectSyncOption,
            string projectExecutionMode,
            bool projectSyncFailOnError,
            bool overrideSSLCheck,
            bool emptyStringAndNullAreEqual,
            DuplicateKeyMode duplicateKeyMode,
            IDataSourceReader projectSource,
            IDataSourceReader projectDest,
            DataSchema projectMap,
            string sourceTransform,
            List<DataCalculatedColumn> calculatedColumns,
            List<DataLookup> lookups,
            string automationSource,
            List<ProjectProperty> properties,
            List<string> assemblies,
            IValueStoreService valueStoreService)
        {
            SynchronisationProject syncProject = new SynchronisationProject();
            syncProject.FileName = fileName;
            syncProject.ProjectName = projectName;
            syncProject.Version = projectVersion;
            syncProject.IgnoreCase = ignoreCase;
            syncProject.IgnoreWhiteSpace = ignoreWhiteSpace;
            syncProject.IgnoreInvalidXmlChars = ignoreInvlaidXmlChars;
            syncProject.SyncFailOnError = projectSyncFailOnError;
            syncProject.OverrideSSLCheck = overrideSSLCheck;
            syncProject.EmptyStringAndNullAreEqual = emptyStringAndNullAreEqual;
            syncProject.DuplicateKeyMode = duplicateKeyMode;
            syncProject.SourceTransform = sourceTransform;
            syncProject.CalculatedColumns = calculatedColumns;
            syncProject.Lookups = lookups;
            syncProject.AutomationSource = automationSource;
            syncProject.Properties = properties;
            syncProject.Assembiles = assemblies;
            syncProject.ValueStoreService = valueStoreService;

            // The reader built from the Destination element becomes the source, and the reverse.
            syncProject.SourceData = projectDest;
            syncProject.DestData = projectSource;
            syncProject.Map = projectMap;

            if (!String.IsNullOrEmpty(projectSyncOption))
                syncProject.SyncOption = (SynchronisationOption)Enum.Parse(typeof(SynchronisationOption),
                                                                         projectSyncOption,
                                                                         true);

            if (!String.IsNullOrEmpty(projectExecutionMode))
                syncProject.ExecutionMode = (SynchronisationProjectExecutionMode)Enum.Parse(typeof(SynchronisationProjectExecutionMode),
                                                                         projectExecutionMode,
                                                                         true);

            // Only the column names and display names are swapped; keys, compare mode and other
            // item fields stay as they were. For example, an item with A=CustId and B=Id becomes
            // A=Id and B=CustId. Because the DataSchemaItem objects themselves are changed,
            // projectMap and syncProject.Map hold the swapped items.
            foreach (DataSchemaItem item in syncProject.Map.Map)
            {
                string qA = item.ColumnNameA;
                item.ColumnNameA = item.ColumnNameB;
                item.ColumnNameB = qA;

                string qAd = item.ColumnDisplayNameA;
                item.ColumnDisplayNameA = item.ColumnDisplayNameB;
                item.ColumnDisplayNameB = qAd;
            }

            return syncProject;
        }

        /// <summary>
        /// Builds a reader from a type name of the form TypeName,AssemblyName and initialises it
        /// with every shared service. Returns null when the name does not split into exactly two
        /// parts, for example when it also carries a version after another comma.
        /// </summary>
        private static IDataSourceReader GetInstanceOf(string typeName, XmlNodeList parameters, XmlNode initializationXml,
                                                string projectFileName,
                                                IDataSourceRegistryProvider provider,
                                                IDataSourceSecurityService securityService,
                                                ITokenStoreService tokenStoreService,
                                                IValueStoreService valueStoreService,
                                                List<ProjectProperty> projectProperties)
        {
            // For example, "Ns.CsvReader,Ns.Readers" splits into the type name "Ns.CsvReader" at
            // index 0 and the assembly name "Ns.Readers" at index 1.
            string[] typedef = typeName.Split(',');
            if (typedef.Length == 2)
            {
                // Activator.CreateInstance(assemblyName, typeName) returns an ObjectHandle, and
                // Unwrap gives the created object. The cast throws InvalidCastException if that
                // object is not an IDataSourceReader.
                IDataSourceReader instance = (IDataSourceReader)Activator.CreateInstance(typedef[1], typedef[0]).Unwrap();
                if (instance != null)
                {
                    // The Initialize calls run in this order: token store, security, value store,
                    // project properties, then the parameter list with ProjectFileName first. The
                    // registry step and the initialisation XML come after all of them.
                    instance.Initialize(tokenStoreService);
                    instance.Initialize(securityService);
                    instance.Initialize(valueStoreService);
                    instance.Initialize(projectProperties);
                    instance.Initialize(GetParameterList(parameters, projectFileName));

                    // The registry step runs only for readers that also implement
                    // IDataSourceRegistry and only when a provider exists; other readers skip it.
                    IDataSourceRegistry registry = instance as IDataSourceRegistry;

                    if (registry != null && provider != null)
                    {
                        registry.InitializeFromRegistry(provider);
                    }

                    // Empty inner XML is ignored, so an empty InitializationData element has the
                    // same effect as no element.
                    if (initializationXml != null && !string.IsNullOrEmpty(initializationXml.InnerXml))
                    {
                        instance.InitializeXml(initializationXml.InnerXml);
                    }
                    return instance;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Only values that parse are applied. A missing or malformed EnableAdd, EnableUpdate or
        /// EnableDelete leaves whatever the reader already had, and a blank FilterExpression leaves
        /// its filter unchanged.
        /// </summary>
        private static void UpdateSynchronisationProperties(IDataSourceReader reader, XmlNode node)
        {
            string enableAdd = GetAttributeValue(node, "EnableAdd");
            string enableUpdate = GetAttributeValue(node, "EnableUpdate");
            string enableDelete = GetAttributeValue(node, "EnableDelete");
            string filterExpression = GetAttributeValue(node, "FilterExpression");
            bool result;

            if (Boolean.TryParse(enableAdd, out result))
            {
                reader.EnableAdd = result;
            }

            if (Boolean.TryParse(enableUpdate, out result))
            {
                reader.EnableUpdate = result;
            }

            if (Boolean.TryParse(enableDelete, out result))
            {
                reader.EnableDelete = result;
            }
            
            if (!string.IsNullOrWhiteSpace(filterExpression))
            {
                reader.FilterExpression = filterExpression;
            }
        }

        /// <summary>
        /// Returns the attribute's value, or an empty string when the node has no attribute of that
        /// name, so callers never test for null.
        /// </summary>
        private static string GetAttributeValue(XmlNode node,string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            
            if (attribute != null)
            {
                return attribute.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Always starts the list with a ProjectFileName parameter holding the project path,
        /// followed by one entry per Parameter node in document order. For example, two Parameter
        /// nodes produce three entries.
        /// </summary>
        private static List<ProviderParameter> GetParameterList(XmlNodeList parameterList, string projectFileName)
        {
            List<ProviderParameter> parameters = new List<ProviderParameter>();
            parameters.Add(new ProviderParameter("ProjectFileName", projectFileName));
            foreach (XmlNode parameterNode in parameterList)
            {
                // Each entry takes Name, Value and ConfigKey, and any of these that is missing
                // becomes an empty string.
                parameters.Add(new ProviderParameter(GetAttributeValue(parameterNode, "Name"), GetAttributeValue(parameterNode, "Value"), GetAttributeValue(parameterNode, "ConfigKey")));
            }
            return parameters;
        }

        /// <summary>
        /// Updates the first property whose name matches ignoring case, for example "Region"
        /// matches "REGION". Otherwise it appends a new property. Properties must not be null,
        /// which holds for any project returned by Open.
        /// </summary>
        public void SetProjectProperty(string name, string value)
        {
            foreach (ProjectProperty property in this.Properties)
            {
                if (property.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    property.Value = value;
                    return;
                }
            }
            this.Properties.Add(new ProjectProperty() { Name = name, Value = value });
        }
        
        /// <summary>
        /// Returns the value of the first case-insensitive name match, or null when no property
        /// matches. A stored empty value is returned as an empty string.
        /// </summary>
        public string GetProjectProperty(string name)
        {
            foreach (ProjectProperty property in this.Properties)
            {
                if (property.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return property.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Chooses the security service handed to readers. It looks for a key file named after the
        /// registry URL's host, first in the encryption keys folder and then in the folder named by
        /// the WEBJOBS_DATA_PATH environment variable, then falls back to a fixed key file and
        /// finally to a service without a key.
        /// </summary>
        private static class SynchronisationProjectSecurityServiceFactory
        {
            public static IDataSourceSecurityService GetService(string url)
            {
                if (!string.IsNullOrEmpty(url))
                {
                    // The file name is the URL's authority (host plus any port), passed through
                    // FileCache.UrlToFilePath, with ".key" appended. new Uri throws
                    // UriFormatException for a relative or malformed URL.
                    string fileName = $"{FileCache.UrlToFilePath(new Uri(url).Authority)}.key";

                    // Try the local file first.
                    string searchPath = Path.Combine(ProductInfo.EncryptionKeysFolder, fileName);

                    //
                    // Check if the proposed file exists. If not check the Environment Variable.
                    //
                    if (File.Exists(searchPath))
                    {
                        return GetAesService(searchPath);
                    }

                    // This folder is searched only after no key file is found in the encryption
                    // keys folder.
                    string webAppKeyPath = Environment.GetEnvironmentVariable("WEBJOBS_DATA_PATH");

                    if (!string.IsNullOrEmpty(webAppKeyPath))
                    {
                        searchPath = Path.Combine(webAppKeyPath, fileName);

                        if (File.Exists(searchPath))
                        {
                            return GetAesService(searchPath);
                        }
                    }
                }

                //
                // Fall back to the Studio.
                //
                if (File.Exists(PreferredKeyFileName))
                {
                    return GetAesService(PreferredKeyFileName);
                }

                // Used when no key file is found at all. This service is built without a password,
                // unlike the key-file cases.
                return new DefaultSecurityService();
            }

            /// <summary>
            /// Reads a key file whose Key element holds the key text, with an optional thumbprint
            /// attribute, and wraps both in an AesDataSyncPassword for a DefaultSecurityService.
            /// </summary>
            private static IDataSourceSecurityService GetAesService(string keyFileName)
            {
                XmlDocument xmlDocument = new XmlDocument {XmlResolver = null};

                xmlDocument.Load(keyFileName);

                // The relative path "Key" evaluated from the document node matches only a root
                // element named Key.
                XmlNode node = xmlDocument.SelectSingleNode("Key");
                // A missing thumbprint attribute yields null through the null-conditional
                // operator, rather than an exception.
                string thumbPrint = node.Attributes["thumbprint"]?.Value;
                var keyText = node.InnerText;

                return new DefaultSecurityService( new AesDataSyncPassword(thumbPrint, keyText));
            }
            
            /// <summary>
            /// The final key file tried, at a fixed name in the common application directory. It
            /// applies whatever the registry URL is.
            /// </summary>
            private static string PreferredKeyFileName
            {
                get
                {
                    return Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.key");
                }
            }
        }
    }
}
