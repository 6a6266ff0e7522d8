/*
 * Builds a configured synchronisation project from an XML project definition, taken from a file or
 * URI, a string or a loaded XmlDocument. The many Open overloads fill in defaults and meet in one
 * XmlDocument overload. That overload reads the /Project attributes and loads any listed
 * assemblies. It creates and initialises the source, destination and lookup readers, collects
 * calculated columns and project properties, and builds the column map by reflection. GetProject
 * or GetProjectReverse then assembles the result; the reverse form swaps the two sides and the
 * column names of each map item. A nested factory chooses the security service from key files that
 * match the registry URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belverel.DataSync.Interfaces;
using System.Xml;
using Belverel.DataSync;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using Belverel.DataSync.ConnectionRegistry;
using Belverel.DataSync.Providers;
using Belverel.DataSync.TokenStore;
using System.Globalization;

namespace Belverel.DataSync
{
    public class SynchronisationProject
    {
        #region | Public Properties |

        /// <summary>
        ///     Synchronisation Option - FullSync, DeltaSync, DestinationToSource, SourceToDestination 
        /// </summary>
        SynchronisationOption _syncOption;
        /// <summary>
        /// Stays at the enum's default value unless Open finds a non-empty SyncOption attribute,
        /// which GetProject parses case-insensitively.
        /// </summary>
        public SynchronisationOption SyncOption
        {
            get { return _syncOption; }
            set { _syncOption = value; }
        }

        /// <summary>
        ///     Execution mode - Default, Preview ...
        /// </summary>
        SynchronisationProjectExecutionMode _executionMode;
        /// <summary>
        /// Stays at the enum's default value unless the project XML has a non-empty ExecutionMode
        /// attribute.
        /// </summary>
        public SynchronisationProjectExecutionMode ExecutionMode
        {
            get { return _executionMode; }
            set { _executionMode = value; }
        }

        /// <summary>
        ///     Synchronisation should fail on error?
        /// </summary>
        bool _syncFailOnError = true;
        /// <summary>
        /// True after construction. Open also keeps it true when the SyncFailOnError attribute is
        /// missing or is not "true" or "false".
        /// </summary>
        public bool SyncFailOnError
        {
            get { return _syncFailOnError; }
            set { _syncFailOnError = value; }
        }

        /// <summary>
        ///     FileName of the project file
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        ///     Project Version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        ///     Project Name
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        ///     Ignore Whitespace in comparisons
        /// </summary>
        bool _ignoreWhiteSpace = true;
        /// <summary>
        /// True by default. It is copied to the project only and is not passed to the DataSchema
        /// built as Map.
        /// </summary>
        public bool IgnoreWhiteSpace
        {
            get { return _ignoreWhiteSpace; }
            set { _ignoreWhiteSpace = value; }
        }

        /// <summary>
        ///     Ignore Case in comparisons
        /// </summary>
        bool _ignoreCase = true;
        /// <summary>
        /// True by default. Open also copies it into Map.IgnoreCase, so the map and the project
        /// agree after loading.
        /// </summary>
        public bool IgnoreCase
        {
            get { return _ignoreCase; }
            set { _ignoreCase = value; }
        }
        /// <summary>
        ///     Ignore Invlalid Xml Chars
        /// </summary>
        public bool IgnoreInvalidXmlChars { get; set; }

        /// <summary>
        ///     Turn off SSL check during project execution
        /// </summary>
        bool _overrideSSLCheck;
        public bool OverrideSSLCheck
        {
            get { return _overrideSSLCheck; }
            set { _overrideSSLCheck = value; }
        }

        /// <summary>
        ///     Treat Empty Strings and Nulls are equal
        /// </summary>
        bool _EmptyStringAndNullAreEqual;
        /// <summary>
        /// Open also copies it into Map.EmptyStringAndNullAreEqual.
        /// </summary>
        public bool EmptyStringAndNullAreEqual
        {
            get { return _EmptyStringAndNullAreEqual; }
            set { _EmptyStringAndNullAreEqual = value; }
        }

        /// <summary>
        ///     Duplicate Key Mode
        /// </summary>
        DuplicateKeyMode _DuplicateKeyMode;
        /// <summary>
        /// Open defaults this to DuplicateKeyMode.ThrowException when the attribute is missing or
        /// does not parse. The same value is copied into Map.DuplicateKeyMode.
        /// </summary>
        public DuplicateKeyMode DuplicateKeyMode
        {
            get { return _DuplicateKeyMode; }
            set { _DuplicateKeyMode = value; }
        }

        /// <summary>
        /// After a reverse open (direction not 0), this holds the reader that was declared with
        /// Direction='Destination' in the XML.
        /// </summary>
        public IDataSourceReader SourceData { get; set; }

        /// <summary>
        /// After a reverse open, this holds the reader that was declared with Direction='Source'.
        /// </summary>
        public IDataSourceReader DestData { get; set; }

        /// <summary>
        /// Inner text of the source DataSource's Transform element. It stays null when that element
        /// is missing or blank, and a reverse open does not swap it.
        /// </summary>
        public string SourceTransform { get; set; }

        /// <summary>
        /// Holds one DataSchemaItem per /Project/DataSourceMap/Map element, in document order. It
        /// is null when the document has no /Project root.
        /// </summary>
        public DataSchema Map { get; set; }

        /// <summary>
        /// Set only inside this class, from a non-blank /Project/AutomationSource element;
        /// otherwise it is null.
        /// </summary>
        public string AutomationSource { get; private set; }

        /// <summary>
        /// Each lookup gets its own reader, built from the DataSource element nested in a Lookup
        /// under the source DataSource.
        /// </summary>
        public ICollection<DataLookup> Lookups { get; set; }

        public ICollection<DataCalculatedColumn> CalculatedColumns { get; set; }

        /// <summary>
        /// SetProjectProperty and GetProjectProperty search this collection, so it must be non-null
        /// before they are called. Projects built by Open always have a list here.
        /// </summary>
        public ICollection<ProjectProperty> Properties { get; set; }
        
        /// <summary>
        /// Paths or file names from /Project/Assembiles/Assembly, kept in document order. Open has
        /// already loaded each one before any reader is created.
        /// </summary>
        public ICollection<string> Assembiles { get; set; }

        /// <summary>
        /// The same instance that was handed to every reader's Initialize during Open.
        /// </summary>
        public IValueStoreService ValueStoreService { get; set; }
        #endregion

        #region | Constructor |
        public SynchronisationProject()
        {
            // Auto-properties already start false. Open later overwrites this from the
            // IgnoreInvalidXmlChars attribute, or leaves it false when that attribute does not
            // parse.
            IgnoreInvalidXmlChars = false;
        }
        #endregion

        #region | Open |
        /// <summary>
        ///     Open the Specified XML Project
        /// </summary>
        /// <param name="fileName">Name of the project file</param>
        /// <returns>A SynchronisationProject Object</returns>
        public static SynchronisationProject Open(String fileName)
        {
            // Opens the file in forward direction (0) with a connection registry rooted at the
            // project file's directory.
            return Open(fileName, 0);
        }

        public static SynchronisationProject Open(String fileName, IDataSourceRegistryProvider provider)
        {
            // Uses the supplied registry provider with direction 0.
            return Open(fileName, 0, provider);
        }

        public static SynchronisationProject Open(String fileName, int direction)
        {
            // The connection registry is looked up in the directory that contains the project
            // file.
            IDataSourceRegistryProvider provider = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(fileName)));
            return Open(fileName, direction, provider);
        }

        /// <summary>
        /// Loads the project from a file path or URI through XmlUrlResolver, then passes the
        /// document on with a new ValueStoreService. The XmlDocument overload reached next adds a
        /// FileTokenStoreService and leaves the security service to the factory.
        /// </summary>
        public static SynchronisationProject Open(String fileName, int direction, IDataSourceRegistryProvider provider)
        {
            var document = new XmlDocument
            {
                XmlResolver = null
            };

            var resolver = new XmlUrlResolver
            {
                Credentials = WebCredentials.Credentials
            };

            // With a null base URI, a relative file name is resolved against the current
            // directory, while an absolute path or URL is used as it is.
            var documentUri = resolver.ResolveUri(null, fileName);
            var readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Parse,
                XmlResolver = null
            };

            // Both the stream and the reader are disposed before parsing continues, so the project
            // holds no open handle to the file.
            using (var stream = (Stream)resolver.GetEntity(documentUri, null, typeof(Stream)))
            using (var reader = XmlReader.Create(stream, readerSettings, documentUri.AbsoluteUri))
            {
                // The document's own XmlResolver stays null; all fetching is done by the resolver
                // created above.
                document.Load(reader);
            }

            // Goes to the five-argument XmlDocument overload, which creates the
            // FileTokenStoreService.
            return Open(document, fileName, direction, provider, new ValueStoreService(null));
        }

        public static SynchronisationProject Open(String projectXml, String fileName)
        {
            // The fileName is used only for its directory and is passed on as ProjectFileName. The
            // XML itself comes from projectXml.
            IDataSourceRegistryProvider provider = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(fileName)));
            // This chain passes a null token store; the final Open then replaces it with a new
            // FileTokenStoreService.
            return Open(projectXml, fileName, 0, provider, new ValueStoreService(null));
        }

        public static SynchronisationProject Open(String projectXml, String fileName, IDataSourceRegistryProvider provider)
        {
            // Forward direction with a fresh value store; token store and security service are
            // left to the defaults in the final Open.
            return Open(projectXml, fileName, 0, provider, new ValueStoreService(null));
        }

        public static SynchronisationProject Open(String projectXml, String fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService)
        {
            return Open(projectXml, fileName, 0, provider, valueStoreService);
        }

        public static SynchronisationProject Open(String projectXml, String fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService)
        {
            // A null tokenStoreService is allowed here; the final Open replaces it.
            return Open(projectXml, fileName, 0, provider, valueStoreService, tokenStoreService);
        }

        public static SynchronisationProject Open(String projectXml, String fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService, IDataSourceSecurityService securityService)
        {
            // Passing a security service here skips the key-file lookup done by
            // SynchronisationProjectSecurityServiceFactory.
            return Open(projectXml, fileName, 0, provider, valueStoreService, tokenStoreService, securityService);
        }

        public static SynchronisationProject Open(String projectXml, string fileName, int direction, IDataSourceRegistryProvider provider)
        {
            // Adds a fresh ValueStoreService, then goes down the chain to the seven-argument
            // string overload.
            return Open(projectXml, fileName, direction, provider, new ValueStoreService(null));
        }

        public static SynchronisationProject Open(String projectXml, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService)
        {
            // Passes a null token store on purpose; the XmlDocument Open fills it in.
            return Open(projectXml, fileName, direction, provider, valueStoreService, null);
        }

        public static SynchronisationProject Open(String projectXml, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService)
        {
            // A null security service makes the final Open pick one from key files.
            return Open(projectXml, fileName, direction, provider, valueStoreService, tokenStoreService, null);
        }

        public static SynchronisationProject Open(String projectXml, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService, IDataSourceSecurityService securityService)
        {
            var document = new XmlDocument
            {
                XmlResolver = null
            };

            // LoadXml throws XmlException on malformed text, so nothing is built for a bad string.
            document.LoadXml(projectXml);

            // This is where every string-based overload ends before the shared XmlDocument parser
            // runs.
            return Open(document, fileName, direction, provider, valueStoreService, tokenStoreService, securityService);
        }

        /// <summary>
        ///     Open a DataSync Project from a XmlDocument 
        /// </summary>
        /// <param name="theProject">The XmlDocument</param>
        /// <returns>A SynchronisationProject Object</returns>
        public static SynchronisationProject Open(XmlDocument theProject, string fileName)
        {
            // Uses a registry in the project file's directory, forward direction and a new value
            // store.
            IDataSourceRegistryProvider provider = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(fileName)));
            return Open(theProject, fileName, 0, provider, new ValueStoreService(null));
        }

        /// <summary>
        ///     Open a DataSync Project from a XmlDocument 
        /// </summary>
        /// <param name="theProject">The XmlDocument</param>
        /// <returns>A SynchronisationProject Object</returns>
        public static SynchronisationProject Open(XmlDocument theProject, string fileName, IDataSourceRegistryProvider provider)
        {
            // Forward direction with a new value store; the token store is added further down the
            // chain.
            return Open(theProject, fileName, 0, provider, new ValueStoreService(null));
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService)
        {
            // Forward direction; the five-argument overload supplies a FileTokenStoreService.
            return Open(theProject, fileName, 0, provider, valueStoreService);
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService)
        {
            // Forward direction; a null tokenStoreService is replaced in the final Open.
            return Open(theProject, fileName, 0, provider, valueStoreService, tokenStoreService);
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService, IDataSourceSecurityService securityService)
        {
            // Forward direction with every service supplied by the caller.
            return Open(theProject, fileName, 0, provider, valueStoreService, tokenStoreService, securityService);
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService)
        {
            // This is the only overload that creates the FileTokenStoreService itself instead of
            // passing null on.
            return Open(theProject, fileName, direction, provider, valueStoreService, new FileTokenStoreService());
        }

        public static SynchronisationProject Open(XmlDocument theProject, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService)
        {
            // The null security service is resolved from the registry URL in the final Open.
            return Open(theProject, fileName, direction, provider, valueStoreService, tokenStoreService, null);
        }
        /// <summary>
        /// Shared parser. Each setting starts at a local default and is overwritten only when its
        /// attribute or element is present and valid. Readers are created in this order: source,
        /// destination, then lookups. Direction 0 returns the layout as written; any other value
        /// returns it reversed.
        /// </summary>
        public static SynchronisationProject Open(XmlDocument theProject, string fileName, int direction, IDataSourceRegistryProvider provider, IValueStoreService valueStoreService, ITokenStoreService tokenStoreService, IDataSourceSecurityService securityService)
        {   
            // These defaults are used when the /Project root is missing. In that case GetProject
            // returns a project with no readers and a null Map.
            string projectName = String.Empty;
            string projectVersion = String.Empty;
            string projectSyncOption = String.Empty;
            string projectExecutionMode = String.Empty;
            bool projectSyncFailOnError = true;
            bool ignoreCase = true;
            bool ignoreWhiteSpace = true;
            bool ignoreInvlaidXmlChars = false;
            bool emptyStringAndNullAreEqual = false;
            DuplicateKeyMode duplicateKeyMode = DuplicateKeyMode.ThrowException;
            IDataSourceReader projectSource = null;
            IDataSourceReader projectDest = null;
            DataSchema projectMap = null;
            string sourceTransform = null;
            bool overrideSSLCheck = false;
            List<DataLookup> lookups = new List<DataLookup>();
            List<DataCalculatedColumn> calculatedColumns = new List<DataCalculatedColumn>();
            // variable for loaded properties from the dsproj
            List<ProjectProperty> properties = new List<ProjectProperty>();
            List<string> assemblies = new List<string>();
            string automationSource = null;

            // A null argument is replaced by a default here, so every later reader initialisation
            // gets a non-null registry, value store and token store.
            var providerToUse = provider ?? new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(fileName)));
            provider = providerToUse;

            var valueStoreToUse = valueStoreService ?? new ValueStoreService(null);
            valueStoreService = valueStoreToUse;

            var tokenStoreToUse = tokenStoreService ?? new FileTokenStoreService();
            tokenStoreService = tokenStoreToUse;
            
            // Only a null security service is resolved here, from the registry's navigate URL. See
            // GetService for the key-file search order.
            securityService = securityService ?? SynchronisationProjectSecurityServiceFactory.GetService(provider.RegistryNavigateUrl);

            XmlNode project = theProject.SelectSingleNode("/Project");
            if (project != null)
            {
                // Get Project Node Attributes
                projectName = GetAttributeValue(project, "Name");
                projectVersion = GetAttributeValue(project, "Version");
                projectSyncOption = GetAttributeValue(project, "SyncOption");
                projectExecutionMode = GetAttributeValue(project, "ExecutionMode");

                bool tempValue;
                // For example, SyncFailOnError="False" sets it to false (TryParse ignores case),
                // while "no" or a missing attribute leaves it true.
                if (bool.TryParse(GetAttributeValue(project, "SyncFailOnError"), out tempValue))
                {
                    projectSyncFailOnError = tempValue;
                }

                if (bool.TryParse(GetAttributeValue(project, "IgnoreCase"), out tempValue))
                {
                    ignoreCase = tempValue;
                }

                if (bool.TryParse(GetAttributeValue(project, "IgnoreWhiteSpace"), out tempValue))
                {
                    ignoreWhiteSpace = tempValue;
                }

                if (bool.TryParse(GetAttributeValue(project, "IgnoreInvalidXmlChars"), out tempValue))
                {
                    ignoreInvlaidXmlChars = tempValue;
                }

                // Only Config this if explicitly set
                if (bool.TryParse(GetAttributeValue(project, "OverrideSSLCheck"), out tempValue))
                {
                    overrideSSLCheck = tempValue;
                }

                if (bool.TryParse(GetAttributeValue(project, "EmptyStringAndNullAreEqual"), out tempValue))
                {
                    emptyStringAndNullAreEqual = tempValue;
                }

                DuplicateKeyMode duplicateKeyModeTemp;
                // The name is matched case-sensitively here. An unknown name keeps ThrowException.
                if (Enum.TryParse(GetAttributeValue(project, "DuplicateKeyMode"), out duplicateKeyModeTemp))
                {
                    duplicateKeyMode = duplicateKeyModeTemp;
                }

                assemblies = new List<string>();
                XmlNodeList assemblyList = theProject.SelectNodes("/Project/Assembiles/Assembly");
                if (assemblyList != null)
                {
                    foreach (XmlNode assemblyNode in assemblyList)
                    {
                        assemblies.Add(assemblyNode.InnerText);
                    }
                }

                // Each assembly is looked for in three places, in turn: the path as written,
                // relative to the current directory when relative; the folder of the assembly that
                // defines ProductInfo; and the runtime directory. If none exists, loading stops
                // with FileNotFoundException before any reader is built.
                foreach (string asembly in assemblies)
                {
                    if (File.Exists(asembly))
                    {
                        AssemblyResolver.LoadAssembly(asembly);
                    }
                    else
                    {
                        string _path = RuntimeEnvironment.GetRuntimeDirectory();
                        // ProductInfo's assembly location is used as the application folder, so
                        // plug-in assemblies can sit beside the library.
                        string startUpPath = Path.GetDirectoryName(typeof(ProductInfo).Assembly.Location);

                        if (File.Exists(Path.Combine(startUpPath, asembly)))
                        {
                            AssemblyResolver.LoadAssembly(Path.Combine(startUpPath, asembly));
                        }
                        else if (File.Exists(Path.Combine(_path, asembly)))
                        {
                            AssemblyResolver.LoadAssembly(Path.Combine(_path, asembly));
                        }
                        else
                        {
                            throw new FileNotFoundException(String.Format("Cannot Load Assembly {0}", asembly), asembly);
                        }
                    }
                }

                // Synchronisation Properties.
                properties = new List<ProjectProperty>();
                // Properties are read before any reader is created because each reader receives
                // this list during initialisation. Duplicate names are kept as separate entries.
                XmlNodeList propertiesList = theProject.SelectNodes("/Project/Properties/Property");
                if (propertiesList != null)
                {
                    foreach (XmlNode propertyNode in propertiesList)
                    {
                        // A missing Name or Value attribute gives an empty string, not null.
                        var name = GetAttributeValue(propertyNode, "Name");

                        string value = GetAttributeValue(propertyNode, "Value");

                        properties.Add(new ProjectProperty()
                                    {
                                        Name = name,
                                        Value = value
                                    });
                    }
                }

                // Automation Source
                XmlNode automationSourceNode = theProject.SelectSingleNode("/Project/AutomationSource");
                if (automationSourceNode != null && !String.IsNullOrWhiteSpace(automationSourceNode.InnerText))
                {
                    automationSource = automationSourceNode.InnerText;
                }

                // Set Certificate Mode for Web Requests
                CertificateValidation.SetCertificateMode(overrideSSLCheck);

                // Get Source Provider Info
                string providerType = String.Empty;
                // These three locals are reused for the source, the destination and each lookup in
                // turn.
                XmlNodeList parameters = null;
                XmlNode initializationXml = null;

                // Create the Source Object.
                var sourceDataSourceNode = theProject.SelectSingleNode("/Project/DataSource[@Direction='Source']");
                if (sourceDataSourceNode != null)
                {
                    providerType = GetAttributeValue(sourceDataSourceNode, "Type");
                    parameters = theProject.SelectNodes("/Project/DataSource[@Direction='Source']/Initialization/Parameter");
                    initializationXml = theProject.SelectSingleNode("/Project/DataSource[@Direction='Source']/InitializationData");
                    XmlNode transformNode = theProject.SelectSingleNode("/Project/DataSource[@Direction='Source']/Transform");
                    if (transformNode != null && !String.IsNullOrWhiteSpace(transformNode.InnerText))
                    {
                        sourceTransform = transformNode.InnerText;
                    }
                    // The source reader gets the same registry, security, token store, value store
                    // and property list as every other reader created by this method.
                    projectSource = GetInstanceOf(providerType, parameters, initializationXml, fileName, provider, securityService, tokenStoreService, valueStoreService, properties);
                    // Sets the EnableAdd, EnableUpdate and EnableDelete flags, and a
                    // FilterExpression attribute if there is one, on the new reader.
                    UpdateSynchronisationProperties(projectSource, sourceDataSourceNode);

                    XmlNode filterExpression = theProject.SelectSingleNode("/Project/DataSource[@Direction='Source']/FilterExpression");
                    // A non-blank FilterExpression child element runs after
                    // UpdateSynchronisationProperties, so it overrides a FilterExpression
                    // attribute on the same DataSource.
                    if (filterExpression != null && !string.IsNullOrWhiteSpace(filterExpression.InnerText))
                    {
                        projectSource.FilterExpression = filterExpression.InnerText;   
                    }

                    // Side records which XML block the reader came from. It stays so even after a
                    // reverse open.
                    projectSource.Side = DataSchemaSide.Source;
                }

                // Create the Destination Object.
                var destinationDataSourceNode = theProject.SelectSingleNode("/Project/DataSource[@Direction='Destination']");
                if (destinationDataSourceNode != null)
                {
                    providerType = GetAttributeValue(destinationDataSourceNode, "Type");
                    parameters = theProject.SelectNodes("/Project/DataSource[@Direction='Destination']/Initialization/Parameter");
                    initializationXml = theProject.SelectSingleNode("/Project/DataSource[@Direction='Destination']/InitializationData");

                    // Same setup as the source, except that no Transform is read for the
                    // destination.
                    projectDest = GetInstanceOf(providerType, parameters, initializationXml, fileName, provider, securityService, tokenStoreService, valueStoreService, properties);
                    UpdateSynchronisationProperties(projectDest, destinationDataSourceNode);

                    XmlNode filterExpression = theProject.SelectSingleNode("/Project/DataSource[@Direction='Destination']/FilterExpression");
                    // As with the source, a child FilterExpression element overrides the attribute
                    // form.
                    if (filterExpression != null &&  !string.IsNullOrWhiteSpace(filterExpression.InnerText))
                    {
                        projectDest.FilterExpression = filterExpression.InnerText;

                    }
                    projectDest.Side = DataSchemaSide.Destination;
                }
                
                // Load Lookups
                XmlNodeList lookupNode = theProject.SelectNodes("/Project/DataSource[@Direction='Source']/Lookups/Lookup");
                if (lookupNode != null)
                {
                    foreach (XmlNode lookup in lookupNode)
                    {
                        // One DataLookup is made per Lookup element. Its reader is built only when
                        // a nested DataSource element exists.
                        DataLookup dataLookup = new DataLookup();

                        var dataLookupDataSourceNode = lookup.SelectSingleNode("DataSource");
                        if (dataLookupDataSourceNode != null)
                        {
                            providerType = GetAttributeValue(dataLookupDataSourceNode, "Type");
                            parameters = dataLookupDataSourceNode.SelectNodes("Initialization/Parameter");
                            initializationXml = dataLookupDataSourceNode.SelectSingleNode("InitializationData");
                            dataLookup.DataSource = GetInstanceOf(providerType, parameters, initializationXml, fileName, provider, securityService, tokenStoreService, valueStoreService, properties);
                        }

                        dataLookup.Name = GetAttributeValue(lookup, "Name");
                        dataLookup.FromColumn = GetAttributeValue(lookup, "FromColumn");
                        dataLookup.FromColumnDisplayName = GetAttributeValue(lookup, "FromColumnDisplayName");
                        dataLookup.ToColumn = GetAttributeValue(lookup, "ToColumn");
                        dataLookup.ToColumnDisplayName = GetAttributeValue(lookup, "ToColumnDisplayName");
                        // An empty DataType attribute is passed to DataTypeConverter as an empty
                        // string.
                        dataLookup.DataType = DataTypeConverter.GetType(GetAttributeValue(lookup, "DataType"));

                        // The lookup's columns come from its reader's default schema, not from the
                        // XML. Each schema item becomes one DataLookupColumn named after the
                        // lookup.
                        var schema = dataLookup.DataSource.GetDefaultDataSchema();
                        foreach (DataSchemaItem scheamItem in schema.Map)
                        {
                            dataLookup.Columns.Add(new DataLookupColumn(
                                            dataLookup.Name,
                                            scheamItem.ColumnName,
                                            scheamItem.ColumnDisplayNameA,
                                            scheamItem.Unique,
                                            scheamItem.AllowNull,
                                            scheamItem.Length) {DataType = scheamItem.DataType, AllowNull = scheamItem.AllowNull});
                        }

                        lookups.Add(dataLookup);
                    }
                }

                // Load Calculated Columns
                XmlNodeList calculatedColumnNodes = theProject.SelectNodes("/Project/DataSource[@Direction='Source']/CalculatedColumns/CalculatedColumn");
                if (calculatedColumnNodes != null)
                {
                    foreach (XmlNode calculatedColumnNode in calculatedColumnNodes)
                    {
                        calculatedColumns.Add(new DataCalculatedColumn()
                        {
                            Name = GetAttributeValue(calculatedColumnNode, "Name"),
                            DataType = GetAttributeValue(calculatedColumnNode, "DataType"),
                            Expression = calculatedColumnNode.InnerText
                        });
                    }
                }

                // Map
                projectMap = new DataSchema();
                projectMap.EmptyStringAndNullAreEqual = emptyStringAndNullAreEqual;
                projectMap.DuplicateKeyMode = duplicateKeyMode;
                projectMap.IgnoreCase = ignoreCase;

                // Each public instance property of DataSchemaItem is filled from the XML attribute
                // with the same name. Adding a property to DataSchemaItem therefore adds an
                // attribute that this loop reads.
                var mapItemProperties = typeof(DataSchemaItem).GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (XmlNode dataSourceMap in theProject.SelectNodes("/Project/DataSourceMap/Map"))
                {
                    DataSchemaItem mapItem = new DataSchemaItem();

                    foreach (var mapItemProperty in mapItemProperties)
                    {
                        string value = GetAttributeValue(dataSourceMap, mapItemProperty.Name);

                        // The conversion is chosen from the property type's full name. For
                        // example, a missing attribute on an Int32 property gives -1, and on a
                        // Guid property gives Guid.Empty.
                        switch (mapItemProperty.PropertyType.FullName)
                        {
                            case "System.Type":
                                mapItemProperty.SetValue(mapItem, DataTypeConverter.GetType(value), null);
                                break;
                            case "System.Int32":
                                // Int32 values are parsed with the invariant culture. A
                                // non-numeric value throws FormatException and stops the open.
                                if (String.IsNullOrEmpty(value))
                                {
                                    value = "-1";
                                }

                                mapItemProperty.SetValue(mapItem, Convert.ToInt32(value, CultureInfo.InvariantCulture), null);
                                break;
                            case "System.Boolean":
                                if (String.IsNullOrEmpty(value))
                                {
                                    // A missing TriggerUpdate attribute becomes true; any other
                                    // missing Boolean becomes false.
                                    value = mapItemProperty.Name.Equals("TriggerUpdate") ? "true" : "false"; // Default this property to true for new projects wihtout it specified
                                }

                                mapItemProperty.SetValue(mapItem, Convert.ToBoolean(value, CultureInfo.InvariantCulture), null);
                                break;
                            case "System.Guid":
                                if (String.IsNullOrEmpty(value))
                                {
                                    value = Guid.Empty.ToString();
                                }
                                // Text that is not a valid Guid makes the Guid constructor throw
                                // FormatException.
                                mapItemProperty.SetValue(mapItem, new Guid(value), null);

                                break;
                            case "Belverel.DataSync.DataSchemaCompareMode":
                                DataSchemaCompareMode compareModeTemp;
                                // Matching ignores case. If parsing fails, continue moves on to
                                // the next property and leaves this one at its default value.
                                if (!Enum.TryParse(value, true, out compareModeTemp))
                                {
                                    continue;
                                }

                                mapItemProperty.SetValue(mapItem, compareModeTemp, null);
                                break;
                            default:
                                // Any type not handled above receives the raw attribute text,
                                // which is an empty string when the attribute is missing.
                                mapItemProperty.SetValue(mapItem, value, null);
                                break;
                        }
                    }

                    // Map items keep the order of the Map elements in the document.
                    projectMap.Map.Add(mapItem);
                }
            }

            // Only exactly 0 means forward; every other value, including negative ones, gives the
            // reversed project.
            if (direction == 0)
            {
                return GetProject(fileName, projectName, projectVersion, ignoreCase, ignoreWhiteSpace, ignoreInvlaidXmlChars, projectSyncOption, projectExecutionMode, projectSyncFailOnError, overrideSSLCheck, emptyStringAndNullAreEqual, duplicateKeyMode, projectSource, projectDest, projectMap, sourceTransform, calculatedColumns, lookups, automationSource, properties, assemblies, valueStoreService);
            }

            return GetProjectReverse(fileName, projectName, projectVersion, ignoreCase, ignoreWhiteSpace, ignoreInvlaidXmlChars, projectSyncOption, projectExecutionMode, projectSyncFailOnError, overrideSSLCheck, emptyStringAndNullAreEqual, duplicateKeyMode, projectSource, projectDest, projectMap, sourceTransform, calculatedColumns, lookups, automationSource, properties, assemblies, valueStoreService);
        }
        #endregion

        #region | Project Factory |
        /// <summary>
        /// Copies the parsed values into a new project as they are. SyncOption and ExecutionMode
        /// are parsed last because Enum.Parse can throw.
        /// </summary>
        private static SynchronisationProject GetProject(string fileName, string projectName, string projectVersion, bool ignoreCase, bool ignoreWhiteSpace, bool ignoreInvlaidXmlChars, string projectSyncOption, string projectExecutionMode, bool projectSyncFailOnError, bool overrideSSLCheck, bool emptyStringAndNullAreEqual, DuplicateKeyMode duplicateKeyMode, IDataSourceReader projectSource, IDataSourceReader projectDest, DataSchema projectMap, string sourcetransform, List<DataCalculatedColumn> calculatedColumns, List<DataLookup> lookups, string automationSource, List<ProjectProperty> properties, List<string> assemblies, IValueStoreService valueStoreService)
        {
            SynchronisationProject project = new SynchronisationProject()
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

            if (!String.IsNullOrEmpty(projectSyncOption))
            {
                // Matching ignores case, but an unknown name throws ArgumentException instead of
                // keeping the default.
                project.SyncOption = (SynchronisationOption)Enum.Parse(typeof(SynchronisationOption), projectSyncOption, true);
            }

            if (!String.IsNullOrEmpty(projectExecutionMode))
            {
                // Same as SyncOption: a non-empty value that names no member throws.
                project.ExecutionMode = (SynchronisationProjectExecutionMode)Enum.Parse(typeof(SynchronisationProjectExecutionMode), projectExecutionMode, true);
            }

            return project;
        }

        /// <summary>
        /// Builds the same project as GetProject, but with the readers swapped and the A and B
        /// column names and display names swapped in every map item. Lookups, calculated columns
        /// and SourceTransform are kept as they are.
        /// </summary>
        private static SynchronisationProject GetProjectReverse(string fileName, string projectName, string projectVersion, bool ignoreCase, bool ignoreWhiteSpace, bool ignoreInvlaidXmlChars, string projectSyncOption, string projectExecutionMode, bool projectSyncFailOnError, bool overrideSSLCheck, bool emptyStringAndNullAreEqual, DuplicateKeyMode duplicateKeyMode, IDataSourceReader projectSource, IDataSourceReader projectDest, DataSchema projectMap, string sourceTransform, List<DataCalculatedColumn> calculatedColumns, List<DataLookup> lookups, string automationSource, List<ProjectProperty> properties, List<string> assemblies, IValueStoreService valueStoreService)
        {
            SynchronisationProject project = new SynchronisationProject();

            project.FileName = fileName;
            project.ProjectName = projectName;
            project.Version = projectVersion;
            project.IgnoreCase = ignoreCase;
            project.IgnoreWhiteSpace = ignoreWhiteSpace;
            project.IgnoreInvalidXmlChars = ignoreInvlaidXmlChars;
            project.SyncFailOnError = projectSyncFailOnError;
            project.OverrideSSLCheck = overrideSSLCheck;
            project.EmptyStringAndNullAreEqual = emptyStringAndNullAreEqual;
            project.DuplicateKeyMode = duplicateKeyMode;
            project.SourceTransform = sourceTransform;
            project.CalculatedColumns = calculatedColumns;
            project.Lookups = lookups;
            project.AutomationSource = automationSource;
            project.Properties = properties;
            project.Assembiles = assemblies;
            project.ValueStoreService = valueStoreService;

            // The reader built from the Destination block becomes the source, and the other way
            // round.
            project.SourceData = projectDest;
            project.DestData = projectSource;
            project.Map = projectMap;

            if (!String.IsNullOrEmpty(projectSyncOption))
            {
                project.SyncOption = (SynchronisationOption)Enum.Parse(typeof(SynchronisationOption), projectSyncOption, true);
            }

            if (!String.IsNullOrEmpty(projectExecutionMode))
            {
                project.ExecutionMode = (SynchronisationProjectExecutionMode)Enum.Parse(typeof(SynchronisationProjectExecutionMode), projectExecutionMode, true);
            }

            // Swap the Map Direction.
            foreach (DataSchemaItem item in project.Map.Map)
            {
                // For example, an item with ColumnNameA="CustomerId" and ColumnNameB="Id" leaves
                // this loop with A="Id" and B="CustomerId".
                string _tempName = item.ColumnNameA;
                item.ColumnNameA = item.ColumnNameB;
                item.ColumnNameB = _tempName;

                string _tempDisplayName = item.ColumnDisplayNameA;
                item.ColumnDisplayNameA = item.ColumnDisplayNameB;
                item.ColumnDisplayNameB = _tempDisplayName;
            }

            return project;
        }
        #endregion

        #region | Helpers |
        /// <summary>
        /// Creates a reader from its assembly-qualified type name and gives it every service before
        /// returning it. The InitializationData XML is applied last, after the parameters and any
        /// registry setup.
        /// </summary>
        private static IDataSourceReader GetInstanceOf(string typeName, XmlNodeList parameters, XmlNode initializationXml, String projectFileName, IDataSourceRegistryProvider provider, IDataSourceSecurityService securityService, ITokenStoreService tokenStoreService, IValueStoreService valueStoreService, List<ProjectProperty> projectProperties)
        {
            // Get an Instance of the Provider.
            IDataSourceReader provider_instance = null;

            try
            {
                // Type.GetType with throwOnError true throws when the type cannot be found. A
                // failure of either caught kind leaves provider_instance null for the second
                // attempt below.
                provider_instance = (IDataSourceReader)Activator.CreateInstance(Type.GetType(typeName, true));
            }
            catch (FileLoadException)
            {
                // The Main Type Containing Assembly has not been loaded..
            }
            catch (TypeLoadException)
            {
                // The Main Type Containing Assembly has not been loaded..
            }

            if (provider_instance == null)
            {
                // The second attempt has no handler, so any exception it throws reaches the caller
                // of Open.
                provider_instance = (IDataSourceReader)Activator.CreateInstance(Type.GetType(typeName, true));
            }

            // Initialize Token Store
            provider_instance.Initialize(tokenStoreService);

            // Initialize Security
            provider_instance.Initialize(securityService);

            // Initialize Parameters
            provider_instance.Initialize(valueStoreService);

            // Initialize project properties
            provider_instance.Initialize(projectProperties);

            // Initialize the Provider.
            provider_instance.Initialize(GetParameterList(parameters, projectFileName));

            // Only readers that also implement IDataSourceRegistry get their connection settings
            // from the registry.
            if (provider_instance is IDataSourceRegistry && provider != null)
            {
                ((IDataSourceRegistry)provider_instance).InitializeFromRegistry(provider);
            }

            // Initialize from ProjectXml
            if (!String.IsNullOrEmpty(initializationXml != null ? initializationXml.InnerXml : null))
            {
                provider_instance.InitializeXml(initializationXml.InnerXml);
            }

            return provider_instance;
        }

        /// <summary>
        /// Only an attribute that parses as a boolean changes the matching Enable flag; a missing
        /// or invalid one leaves the reader's current value. A blank FilterExpression attribute is
        /// ignored.
        /// </summary>
        private static void UpdateSynchronisationProperties(IDataSourceReader writer, XmlNode node)
        {
            string enableAdd = GetAttributeValue(node, "EnableAdd");
            string enableUpdate = GetAttributeValue(node, "EnableUpdate");
            string enableDelete = GetAttributeValue(node, "EnableDelete");
            string filterExpression = GetAttributeValue(node, "FilterExpression");

            bool bHelper;
            if (Boolean.TryParse(enableAdd, out bHelper))
            {
                writer.EnableAdd = bHelper;
            }

            if (Boolean.TryParse(enableUpdate, out bHelper))
            {
                writer.EnableUpdate = bHelper;
            }

            if (Boolean.TryParse(enableDelete, out bHelper))
            {
                writer.EnableDelete = bHelper;
            }

            if (!String.IsNullOrWhiteSpace(filterExpression))
            {
                writer.FilterExpression = filterExpression;
            }
        }

        /// <summary>
        /// Returns an empty string, never null, for a missing attribute. Every caller's default
        /// logic depends on that.
        /// </summary>
        private static string GetAttributeValue(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
            {
                return String.Empty;
            }

            return attribute.Value;
        }

        /// <summary>
        /// Builds the parameter list for the reader. The first entry is always ProjectFileName with
        /// the project's file name, and each Parameter element follows in document order with its
        /// Name, Value and ConfigKey.
        /// </summary>
        private static List<ProviderParameter> GetParameterList(XmlNodeList parameterList, String projectFileName)
        {
            List<ProviderParameter> parameters = new List<ProviderParameter>();
            parameters.Add(new ProviderParameter("ProjectFileName", projectFileName));

            foreach (XmlNode node in parameterList)
            {
                parameters.Add(new ProviderParameter(GetAttributeValue(node, "Name"), GetAttributeValue(node, "Value"), GetAttributeValue(node, "ConfigKey")));
            }

            return parameters;
        }
        #endregion

        #region | Project Properties |
        /// <summary>
        /// Names are matched without regard to case. Only the first match is updated; a name that
        /// is not found is added at the end.
        /// </summary>
        public void SetProjectProperty(string name, string value)
        {
            foreach (ProjectProperty propterty in this.Properties)
            {
                if (propterty.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    propterty.Value = value;
                    return;
                }
            }

            this.Properties.Add(new ProjectProperty() { Name = name, Value = value });
        }

        /// <summary>
        /// Returns the value of the first name that matches without regard to case, or null when
        /// none does. A property stored with an empty value still returns the empty string.
        /// </summary>
        public string GetProjectProperty(string name)
        {
            foreach (ProjectProperty propterty in this.Properties)
            {
                if (propterty.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return propterty.Value;
                }
            }

            return null;
        }
        #endregion

        #region | Security Modes |
        /// <summary>
        /// This class get the password options for datasync
        /// </summary>
        private class SynchronisationProjectSecurityServiceFactory
        {
            /// <summary>
            /// This function can be used too get the Service from the url.
            /// </summary>
            public static IDataSourceSecurityService GetService(string url)
            {
                // The search order is: a key file named after the URL's authority in
                // EncryptionKeysFolder, then the same file name under WEBJOBS_DATA_PATH, then the
                // shared key file, and finally DefaultSecurityService with no key.
                if (!string.IsNullOrEmpty(url))
                {
                    // The Uri constructor throws UriFormatException when a non-empty URL is not
                    // absolute.
                    var uri = new Uri(url);
                    // The key file name comes from the URL's authority (host and any port) through
                    // FileCache.UrlToFilePath, plus a .key extension.
                    var keyFileName = string.Format("{0}.key", FileCache.UrlToFilePath(uri.Authority));

                    var urlKeyFileName = Path.Combine(ProductInfo.EncryptionKeysFolder, keyFileName);

                    if (File.Exists(urlKeyFileName))
                    {
                        return GetAesService(urlKeyFileName);
                    }
                    // This environment variable is checked only after the key folder has no
                    // matching file.
                    var azureDataPath = Environment.GetEnvironmentVariable("WEBJOBS_DATA_PATH");
                    if (!string.IsNullOrEmpty(azureDataPath))
                    {
                        urlKeyFileName = Path.Combine(azureDataPath, keyFileName);
                        if (File.Exists(urlKeyFileName))
                        {
                            return GetAesService(urlKeyFileName);
                        }
                    }
                }

                // Also reached when the registry has no navigate URL, so the shared key file
                // applies when there is no URL-specific key.
                if (File.Exists(PreferredKeyFileName))
                {
                    return GetAesService(PreferredKeyFileName);
                }

                return new DefaultSecurityService();
            }

            /// <summary>
            /// Reads the root Key element: its inner text is the shared secret and its optional
            /// thumbprint attribute is passed on, null when missing. Both go into an AES password
            /// for the returned security service.
            /// </summary>
            private static IDataSourceSecurityService GetAesService(string keyFileName)
            {
                XmlDocument keyFile = new XmlDocument();

                // The key file is loaded with no XML resolver, so no external resources are
                // fetched while parsing it.
                keyFile.XmlResolver = null;
                keyFile.Load(keyFileName);

                var key = keyFile.SelectSingleNode("Key");
                var thumbprint = key.Attributes["thumbprint"]?.Value;
                var sharedSecret = key.InnerText;

                return new DefaultSecurityService(new AesDataSyncPassword(thumbprint, sharedSecret));
            }

            private static string PreferredKeyFileName
            {
                get
                {
                    // The shared key file lives in the common application directory under a fixed
                    // name.
                    return Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.key");
                }
            }

        }

        #endregion
    }
}
