/*
 * Reads directory objects through System.DirectoryServices into DataTableStore rows, one row per
 * search result, with the entry's ADsPath as the row identifier. A full read uses LDAPFilter,
 * while the keyset read builds OR filters from the key values in batches. Each column's value
 * comes from the converter named by its attribute, and the converter gets a ParserContext holding
 * the entry's flattened properties and this reader. Every read first empties a per-read cache of
 * extra directory entries that GetDirectoryCacheEntry fills. Settings round-trip through
 * GetInitializationParameters and Initialize, and connection fields also go to and from the
 * connection library.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Belverel.DataSync.ActiveDirectory.Interfaces;
using Belverel.DataSync.ActiveDirectory.TypeEditors;
using CredentialsTypeEditor = Belverel.DataSync.ActiveDirectory.TypeEditors.CredentialsTypeEditor;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Core;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Providers.UI.TypeEditors;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.ActiveDirectory
{
    /// <summary>
    /// Provides reading, connection-library storage, a setup UI and lookup tables through the
    /// interfaces listed. GetReader returns this same instance, and GetRegistryInterface returns
    /// either this instance or a wrapper around it.
    /// </summary>
    [ProviderInfo(Name = "Active Directory V2 - Users/Contacts/Groups/Computers", Description = "Active Directory Users, Contacts, Groups and Computers", Group = "ActiveDirectory")]
    [DataTransformAssemblyReference(AssemblyReference = "System.DirectoryServices.dll")]
    public class ActiveDirectoryDataSourceReader : DataReaderProviderBase, IActiveDirectoryValueParserReader, IDataSourceRegistry, IDataSourceRegistryView, IDataSourceSetup, IDataSourceLookup
    {
        #region Settings

        /// <summary>
        /// When Username is empty, GetDirectoryEntry binds without explicit credentials and
        /// Password is ignored.
        /// </summary>
        [Category("Connection")]
        [Editor(typeof(CredentialsTypeEditor), typeof(UITypeEditor))]
        public string Username { get; set; }

        /// <summary>
        /// Holds the value that GetDirectoryEntry passes through SecurityService.DecyptValue before
        /// binding, so it must be in the form that service expects.
        /// </summary>
        [Browsable(false)]
        public string Password { get; set; }

        /// <summary>
        /// The Url used to connect to your Active Directory.
        /// </summary>
        [Category("Connection")]
        [Description("The Url used to connect to your Active Directory.")]
        [ProviderCacheSetting(Name = "ActiveDirectoryDatasourceReader.LDAPPath")]
        public string LDAPPath { get; set; }

        /// <summary>
        /// The Root Url used to connect to your Active Directory.
        /// </summary>
        [Category("Connection")]
        [Description("The Root Url used to connect to your Active Directory.")]
        public string LDAPRootPath => ActiveDirectoryHelper.GetRootLdapPath(LDAPPath);

        /// <summary>
        /// The Filter Expression used when returning objects from your Active Directory.
        /// </summary>
        [Category("Settings")]
        [Description("The Filter Expression used when returning objects from your Active Directory.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string LDAPFilter { get; set; }

        /// <summary>
        /// When true, every bind made by GetDirectoryEntry adds Secure and Encryption
        /// authentication flags, with or without a Username.
        /// </summary>
        [Category("Connection")]
        [Description("Connect with SSL/TLS.")]
        public bool UseSecureSocketsLayer { get; set; }

        /// <summary>
        /// The Page Size Limit used when returning objects from your Active Directory.
        /// </summary>
        [Category("Settings")]
        [Description("The Page Size Limit used when returning objects from your Active Directory.")]
        public int PageSize { get; set; } = 1000;

        /// <summary>
        /// The Attributes to return from the Active Directory.
        /// </summary>
        [Category("Settings")]
        [Description("The Attributes to return from the Active Directory.")]
        public DefaultAttributeInfo Attributes { get; set; }

        /// <summary>
        /// The Active Directory Schema Type to Create when adding new items.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("The Active Directory Schema Type to Create when adding new items.")]
        public string SchemaClassName { get; set; }

        /// <summary>
        /// If user account is created and a password is set then set the flag in Active Directory to require the user to change their password at next logon.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("If user account is created and a password is set then set the flag in Active Directory to require the user to change their password at next logon.")]
        public bool OnCreateChangePasswordNextLogon { get; set; } = true;

        #endregion

        /// <summary>
        /// Per-read cache of directory entries looked up by GetDirectoryCacheEntry, keyed
        /// case-insensitively by the relative key passed in. Each read replaces it through
        /// ResetDirectoryCache.
        /// </summary>
        private IDictionary<string, IReadOnlyDictionary<string, object>> _DirectoryCache = new Dictionary<string, IReadOnlyDictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Created on the first DisplayConfigurationUI call and reused afterwards. Validate reads
        /// its property grid, so DisplayConfigurationUI must have run before Validate.
        /// </summary>
        ConnectionInterface _connectionIf;

        #region Constructors

        /// <summary>
        /// Starts with EmptyUserAttributeInfo and copies its default filter and schema class, so
        /// the attribute set, filter and class name agree until Initialize or Validate replaces
        /// them.
        /// </summary>
        public ActiveDirectoryDataSourceReader()
        {
            // Makes the keyset overload of GetDataTable available for incremental reads.
            SupportsIncrementalReconciliation = true;
            Attributes = new EmptyUserAttributeInfo();
            LDAPFilter = Attributes.DefaultFilter;
            SchemaClassName = Attributes.SchemaClassName;
            // A bare scheme with no server. Validate rejects an empty path and normalizes this one
            // through ActiveDirectoryHelper.GetLdapPath.
            LDAPPath = "LDAP://";
        }

        #endregion

        /// <summary>
        /// Runs one paged search of LDAPFilter under LDAPPath and adds a row per result, loading
        /// only the configured attributes.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // The identifier column holds the string form of each result's ADsPath, passed as the
            // last argument to AddWithIdentifier.
            dt.AddIdentifierColumn(typeof(string));
            // Clearing the cache here means that parsers calling GetDirectoryCacheEntry during
            // this read get fresh entries, not ones fetched by an earlier read.
            ResetDirectoryCache();

            var schema = new DataSchemaMapping(SchemaMap, Side);

            IList<DataSchemaItem> included_columns = SchemaMap.GetIncludedColumns();
            // One converter dictionary serves the whole read and is indexed by each attribute's
            // ValueConverter.
            ConverterDictionary converters = new ConverterDictionary();

            // Maps each included column name to its attribute. ToDictionary throws if two
            // attributes share a DisplayName, and the lookup inside the row callback throws if a
            // mapped column has no attribute with that DisplayName.
            var attribute_schema = Attributes.ToDictionary(k => k.DisplayName);

            try
            {
                using (var root = GetDirectoryEntry(LDAPPath))
                {
                    using (var searcher = new DirectorySearcher(root)
                    {
                        Filter = LDAPFilter,
                        PageSize = PageSize
                    })
                    {
                        // Distinct is needed because several display columns can read the same
                        // directory attribute, and the searcher should request each attribute name
                        // once.
                        searcher.PropertiesToLoad.Clear();
                        searcher.PropertiesToLoad.AddRange(Attributes.Select(p => p.AttributeName).Distinct().ToArray());

                        using (var searchResults = searcher.FindAll())
                        {
                            foreach (SearchResult searchResult in searchResults)
                            {
                                // Flattens the result so that single values become scalars and
                                // multi-valued attributes become object arrays; see
                                // SearchResultToDictionary for the exact rules.
                                var properties = SearchResultToDictionary(searchResult);
                                // The context lets a converter see every loaded property of the
                                // same entry and call back into this reader, for example to
                                // resolve a referenced entry through GetDirectoryCacheEntry.
                                var context = new ParserContext { Properties = properties, Reader = this };

                                // The callback runs once per included column and returns that
                                // column's value.
                                var result = dt.Rows.AddWithIdentifier(schema, included_columns, (item, columnName) =>
                                {
                                    var attr = attribute_schema[columnName];
                                    var parser = converters[attr.ValueConverter];

                                    // When the entry lacks the attribute, the converter still runs
                                    // with null, so it decides the empty value for the column.
                                    if (properties.TryGetValue(attr.AttributeName, out var value))
                                    {                                       
                                        return parser.ParseValue(context, value);
                                    }

                                    return parser.ParseValue(context, null);
                                }, DataSchemaTypeConverter.ConvertTo<string>(searchResult.Path));

                                // On ABORT the loop stops, and the using blocks dispose the result
                                // collection, searcher and root entry on the way out.
                                if (result == DataTableStore.ABORT) break;
                            }
                        }
                    }
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                // Both catch blocks log the directory error details and then rethrow, so the
                // caller still sees the failure.
                System.Diagnostics.Trace.TraceError(string.Format("GetDataTable {0}, ({1}){2}", nameof(DirectoryServicesCOMException), ex.ExtendedError, ex.ExtendedErrorMessage));
                throw;
            }
            catch (COMException ex)
            {
                System.Diagnostics.Trace.TraceError(string.Format("GetDataTable {0}, ({1}){2}", nameof(COMException), ex.ErrorCode, ex.Message));
                throw;
            }

            return dt;
        }

        /// <summary>
        /// Reads only the rows whose key column matches one of the given key values, searching the
        /// directory in small OR batches instead of running LDAPFilter.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            // When we have a CompositeKey pass the processing onto the base method. 
            if (keyset.IsCompositeKeySet)
                return base.GetDataTable(dt, keyset);

            dt.AddIdentifierColumn(typeof(string));
            ResetDirectoryCache();

            var schema = new DataSchemaMapping(SchemaMap, Side);

            IList<DataSchemaItem> included_columns = SchemaMap.GetIncludedColumns();
            ConverterDictionary converters = new ConverterDictionary();

            var attribute_schema = Attributes.ToDictionary(k => k.DisplayName);

            // This differs here as `distinct` will not work on something like `distinguishedName` as `cn` of the `otherNames`
            // looks like `CN=<foo> group` and does not match athe DistinctName of the record. In this case just seperate out the 
            // Attribute name from the search schema; ex: `cn`
            var keyAttributeName = schema.MapColumnToDestination(keyset.KeyColumn);
            // Turns the mapped destination column name into the real directory attribute name.
            // This throws if no attribute has that DisplayName.
            var keyAttribute = attribute_schema[keyAttributeName].AttributeName;

            using (var root = GetDirectoryEntry(LDAPPath))
            {
                // Each batch of up to 10 keys becomes one search. For example, 25 keys give three
                // searches of 10, 10 and 5 keys. Only the key filter is used, so LDAPFilter does
                // not restrict these results.
                foreach (var batchOfKeys in keyset.KeyValues.ToList().ChunkList(10)) {
                    var keyFilter = string.Empty;

                    for (var i = 0; i < batchOfKeys.Count; i++)
                    {
                        // Null keys add no term to the filter.
                        if (batchOfKeys[i] != null)
                        {
                            // Builds one equality term per key. With keyAttribute cn and keys a
                            // and b, the result is (cn=a)(cn=b), with each key passed through
                            // ActiveDirectoryHelper.EscapeLdapFilter before it is inserted.
                            keyFilter += "(" + keyAttribute + "=" + ActiveDirectoryHelper.EscapeLdapFilter(batchOfKeys[i]) + ")";
                        }  
                    }

                    // Continuing the example, this gives (|(cn=a)(cn=b)).
                    keyFilter = "(|" + keyFilter + ")"; // Combine the key filter with an OR |

                    // The try sits inside the batch loop so that the failing batch's filter can be
                    // written to the log.
                    try
                    {
                        using (var searcher = new DirectorySearcher(root)
                        {
                            Filter = keyFilter,
                            PageSize = PageSize
                        })
                        {
                            searcher.PropertiesToLoad.Clear();
                            searcher.PropertiesToLoad.AddRange(Attributes.Select(p => p.AttributeName).Distinct().ToArray());

                            using (var searchResults = searcher.FindAll())
                            {
                                foreach (SearchResult searchResult in searchResults)
                                {
                                    var properties = SearchResultToDictionary(searchResult);
                                    var context = new ParserContext { Properties = properties, Reader = this };

                                    var result = dt.Rows.AddWithIdentifier(schema, included_columns, (item, columnName) =>
                                    {
                                        var attr = attribute_schema[columnName];
                                        var parser = converters[attr.ValueConverter];

                                        if (properties.TryGetValue(attr.AttributeName, out var value))
                                        {
                                            return parser.ParseValue(context, value);
                                        }

                                        return parser.ParseValue(context, null);
                                    }, DataSchemaTypeConverter.ConvertTo<string>(searchResult.Path));

                                    // ABORT stops the read entirely. No further batches are
                                    // searched, and the using blocks still dispose the search.
                                    if (result == DataTableStore.ABORT) return dt;
                                }
                            }
                        }
                    }
                    catch (DirectoryServicesCOMException ex)
                    {
                        // Logs the failing batch's filter with the error details, then rethrows.
                        System.Diagnostics.Trace.TraceError(string.Format("GetDataTableIncremental:{0} {1}, ({2}){3}", keyFilter, nameof(DirectoryServicesCOMException), ex.ExtendedError, ex.ExtendedErrorMessage));
                        throw;
                    }
                    catch (COMException ex)
                    {
                        System.Diagnostics.Trace.TraceError(string.Format("GetDataTableIncremental:{0} {1}, ({2}){3}", keyFilter, nameof(COMException), ex.ErrorCode, ex.Message));
                        throw;
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Query the Schema of the Active Directory.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            // Collects attributeSchema entries keyed case-insensitively by lDAPDisplayName, and is
            // later used only to fill in length limits.
            var schema = new Dictionary<string, IReadOnlyDictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

            // The rootDSE entry at the server root reports where the schema partition lives.
            var path = ActiveDirectoryHelper.CombineLdapPath(LDAPRootPath, "rootDSE");

            try
            {
                using (var root = GetDirectoryEntry(path))
                {
                    var dirEntry = DirectoryEntryToDictionary(root);

                    // If rootDSE has no schemaNamingContext, the dictionary stays empty and no
                    // lengths are filled in, but the DataSchema is still built.
                    if (dirEntry.TryGetValue("schemaNamingContext", out var snc))
                    {
                        path = ActiveDirectoryHelper.CombineLdapPath(LDAPRootPath, (string)snc);

                        using (var schemaRoot = GetDirectoryEntry(path))
                        {
                            // The filter keeps only schema entries that define both rangeLower and
                            // rangeUpper, the two values used below.
                            using (var searcher = new DirectorySearcher(schemaRoot)
                            {
                                Filter = "(&(rangeLower=*)(rangeUpper=*))",
                                PageSize = PageSize
                            })
                            {
                                searcher.PropertiesToLoad.Clear();
                                searcher.PropertiesToLoad.AddRange(new[] { "lDAPDisplayName", "rangeLower", "rangeUpper" });

                                using (var searchResults = searcher.FindAll())
                                {
                                    foreach (SearchResult searchResult in searchResults)
                                    {
                                        var item = SearchResultToDictionary(searchResult);
                                        // A later entry with the same display name replaces the
                                        // earlier one.
                                        schema[(string)item["lDAPDisplayName"]] = item;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                // Unlike the read paths, schema errors are logged and swallowed, so a schema is
                // still returned from the configured attributes with whatever lengths they already
                // had.
                System.Diagnostics.Trace.TraceError(string.Format("GetDefaultDataSchema.GetSchema:{0} {1}, ({2}){3}", path, nameof(DirectoryServicesCOMException), ex.ExtendedError, ex.ExtendedErrorMessage));
            }
            catch (COMException ex)
            {
                System.Diagnostics.Trace.TraceError(string.Format("GetDefaultDataSchema.GetSchema:{0} {1}, ({2}){3}", path, nameof(COMException), ex.ErrorCode, ex.Message));
            }

            // Fills only the lengths that are not yet set (zero or less), so configured limits
            // win. For example, a MaxLength of 0 with rangeUpper 64 becomes 64. This changes the
            // AttributeInfo objects in Attributes itself.
            foreach (var attr in Attributes)
            {
                if (schema.TryGetValue(attr.AttributeName, out var value))
                {
                    if (attr.MinLength <= 0 && value.TryGetValue("rangeLower", out var rl))
                    {
                        attr.MinLength = DataSchemaTypeConverter.ConvertTo<int>(rl);
                    }

                    if (attr.MaxLength <= 0 && value.TryGetValue("rangeUpper", out var ru))
                    {
                        attr.MaxLength = DataSchemaTypeConverter.ConvertTo<int>(ru);
                    }                    
                }
            }

            var dataSchema = new DataSchema();

            foreach (var attr in Attributes)
            {
                // objectGUID, matched case-insensitively, is the only attribute passed as a key.
                // Every other attribute gets isKey false and the inverse, true, as the fifth
                // argument.
                var isKey = string.Equals(attr.AttributeName, "objectGUID", StringComparison.OrdinalIgnoreCase);

                // Type.GetType returns null when the DataType string cannot be resolved to a type.
                dataSchema.Map.Add(new DataSchemaItem(attr.DisplayName, Type.GetType(attr.DataType), isKey, false, !isKey, attr.MaxLength));
            }

            return dataSchema;
        }

        /// <summary>
        /// This is the counterpart of Initialize, so each parameter name here must match a case
        /// label there.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>();

            parameters.Add(new ProviderParameter("RegistryKey", RegistryKey));
            parameters.Add(new ProviderParameter("LDAPPath", LDAPPath, GetConfigKey("LDAPPath")));
            parameters.Add(new ProviderParameter("LDAPFilter", LDAPFilter, GetConfigKey("LDAPFilter")));
            parameters.Add(new ProviderParameter("PageSize", PageSize.ToString(), GetConfigKey("PageSize")));
            parameters.Add(new ProviderParameter("LDAPUsername", Username, GetConfigKey("LDAPUsername")));
            // The password is passed through EncryptValue before it is persisted.
            parameters.Add(new ProviderParameter("LDAPPassword", SecurityService.EncryptValue(Password), GetConfigKey("LDAPPassword")));
            parameters.Add(new ProviderParameter("UseSecureSocketsLayer", UseSecureSocketsLayer.ToString(), GetConfigKey("UseSecureSocketsLayer")));
            parameters.Add(new ProviderParameter("SchemaClassName", SchemaClassName, GetConfigKey("SchemaClassName")));
            parameters.Add(new ProviderParameter("OnCreateChangePasswordNextLogon", OnCreateChangePasswordNextLogon.ToString(), GetConfigKey("OnCreateChangePasswordNextLogon")));

            // Each attribute becomes its own Attribute parameter, which Initialize reads back
            // through AttributeInfo.FromConfigValue.
            foreach (var prop in Attributes)
            {
                parameters.Add(new ProviderParameter("Attribute", prop.ToConfigValue()));
            }

            return parameters;
        }

        /// <summary>
        /// Parameter order matters. InitialCollection overwrites LDAPFilter and SchemaClassName, so
        /// a filter or class name listed before it is lost, while one listed after it wins.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            List<AttributeInfo> attributes = new List<AttributeInfo>();

            foreach (var param in parameters)
            {
                // Records the config key for every parameter, including names that no case below
                // handles.
                AddConfigKey(param.Name, param.ConfigKey);

                switch (param.Name)
                {
                    case "RegistryKey":
                        RegistryKey = param.Value;
                        break;
                    case "LDAPPath":
                        LDAPPath = param.Value;
                        break;
                    case "PageSize":
                        // A PageSize that does not parse leaves the current value in place, which
                        // is 1000 on a fresh reader.
                        if (int.TryParse(param.Value, out var pagesize)) PageSize = pagesize;
                        break;
                    case "LDAPFilter":
                        LDAPFilter = param.Value;
                        break;
                    case "LDAPUsername":
                        Username = param.Value;
                        break;
                    case "LDAPPassword":
                        Password = param.Value;
                        break;
                    case "UseSecureSocketsLayer":
                        // The boolean flags follow the same rule, so a value that does not parse
                        // keeps the current setting.
                        if (bool.TryParse(param.Value, out var useschannel)) UseSecureSocketsLayer = useschannel;
                        break;
                    case "OnCreateChangePasswordNextLogon":
                        if (bool.TryParse(param.Value, out var changepasswordlogon)) OnCreateChangePasswordNextLogon = changepasswordlogon;
                        break;
                    case "SchemaClassName":
                        SchemaClassName = param.Value;
                        break;
                    case "Attribute":
                        // Empty Attribute values are skipped, not turned into attributes.
                        if (string.IsNullOrEmpty(param.Value)) break;
                        attributes.Add(AttributeInfo.FromConfigValue(param.Value));
                        break;
                    case "InitialCollection":
                        // Builds a default attribute set from the collection name, such as one of
                        // the folder values offered by GetRegistryViewContainer.
                        Attributes = DefaultAttributeInfo.GetDefaultAttributes(param.Value);
                        LDAPFilter = Attributes.DefaultFilter;
                        SchemaClassName = Attributes.SchemaClassName;
                        break;
                }
            }

            // Saved attributes replace the current set only when at least one was read. Otherwise
            // the constructor's set or the InitialCollection set stays in place.
            if (attributes.Any())
            {
                // Clears and refills the existing collection rather than replacing it, so its
                // DefaultFilter and SchemaClassName are kept.
                Attributes.Clear();
                Attributes.AddRange(attributes);                
            }
        }

        public override IDataSourceWriter GetWriter()
        {
            // The new writer gets this reader's SchemaMap.
            return new ActiveDirectoryDataSourceWriter {SchemaMap = SchemaMap};
        }

        #region IDataSourceSetup

        public void DisplayConfigurationUI(IntPtr parent)
        {
            // Resolves the native parent handle to its WinForms control, which hosts the settings
            // panel.
            var _Parent = Control.FromHandle(parent);

            // Built only once, so repeated calls show the same grid bound to this reader.
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();    
                // The property grid edits a ConnectionProperties object built around this reader.
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            // Copies the parent's font and size, then docks to fill so the panel tracks later
            // resizes of the parent.
            _connectionIf.Font = _Parent.Font;
            _connectionIf.Size = new System.Drawing.Size(_Parent.Width, _Parent.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            _Parent.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            try
            {
                // Reads the UI choices, which Validate uses below only when the reader has no
                // attributes yet.
                var Connection = _connectionIf.PropertyGrid.SelectedObject as ConnectionProperties;

                if (string.IsNullOrEmpty(LDAPPath))
                    throw new ArgumentException("You must specify a valid LDAPPath.");

                // Stores the normalized form of the path that the user entered.
                LDAPPath = ActiveDirectoryHelper.GetLdapPath(LDAPPath);

                if (Attributes.Count == 0)  // Only if we didn't import from a registry item.
                {
                    // Uses the collection chosen in the UI and keeps the filter and schema class
                    // consistent with it.
                    Attributes = DefaultAttributeInfo.GetDefaultAttributes(Connection.DefaultAttributes);
                    LDAPFilter = Attributes.DefaultFilter;
                    SchemaClassName = Attributes.SchemaClassName;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including the empty-path check above, is shown to the user as a
                // message and turns into a false result.
                MessageBox.Show(ex.Message, "ActiveDirectoryDatasourceReader", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return false;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }

        #endregion

        /// <summary>
        /// Evaluation requests always pass. Other modes need at least one ActiveDirectory claim.
        /// </summary>
        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            if (request.Mode == LicenseValidatorRequestMode.Evaluation)
                return new LicenseValidatorResponse(true);

            var claims = request.GetClaims("ActiveDirectory");

            if (claims.Count <= 0)
                return new LicenseValidatorResponse(false, "Active Directory", "An Active Directory Runtime License is required.");

            return new LicenseValidatorResponse(true);
        }

        #region Implementation of IDataSourceRegistry

        #region Properties

        /// <summary>
        /// When empty, GetRegistryInterface returns the reader itself. When set, it names the
        /// connection-library entry that InitializeFromRegistry loads.
        /// </summary>
        [Category("Connection.Library")]
        [DisplayName("Key")]
        [Description("Key Name of the Item in the Connection Library")]
        public string RegistryKey { get; set; }

        #endregion

        /// <summary>
        /// Copies only the four connection fields from the stored entry. Filter, attributes and
        /// page size are left as they are, and an unknown key changes nothing.
        /// </summary>
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            var connection = provider.Get(RegistryKey);

            if (connection != null)
            {
                foreach (var p in connection.Parameters)
                {
                    switch (p.Name)
                    {
                        case "LDAPPath":
                            LDAPPath = p.Value;
                            break;
                        case "LDAPUsername":
                            Username = p.Value;
                            break;
                        case "LDAPPassword":
                            // Taken as stored, which is the encrypted form written by
                            // GetRegistryInitializationParameters.
                            Password = p.Value;
                            break;
                        case "UseSecureSocketsLayer":
                            if (bool.TryParse(p.Value, out var dssl)) UseSecureSocketsLayer = dssl;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the same four connection fields that InitializeFromRegistry reads, with the
        /// password encrypted.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            var parameters = new List<ProviderParameter>
            {
                new ProviderParameter("LDAPPath", LDAPPath),
                new ProviderParameter("LDAPUsername", Username),
                new ProviderParameter("LDAPPassword", SecurityService.EncryptValue(Password)),
                new ProviderParameter("UseSecureSocketsLayer", UseSecureSocketsLayer.ToString()),
            };

            return parameters;
        }

        public object GetRegistryInterface()
        {
            // The cast to object is needed so that both branches of the conditional share a type.
            return string.IsNullOrEmpty(RegistryKey) ? (object)this : new ActiveDirectoryDataSourceReaderWithRegistry(this);
        }

        #endregion

        #region IDataSourceLookup

        /// <summary>
        /// Builds a separate reader whose settings come from source.Config where present and from
        /// this reader otherwise, then reads only the requested columns.
        /// </summary>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            // LDAPPath precedence is Config LDAPPath first, then source.Name if it is non-empty,
            // then this reader's path.
            var lookup = new ActiveDirectoryDataSourceReader
            {
                Username = source.Config.ContainsKey("Username") ? source.Config["Username"] : Username,
                Password = source.Config.ContainsKey("Password") ? source.Config["Password"] : Password,
                UseSecureSocketsLayer = source.Config.ContainsKey("UseSecureSocketsLayer") ? DataSchemaTypeConverter.ConvertTo<bool>(source.Config["UseSecureSocketsLayer"]) : UseSecureSocketsLayer,
                PageSize = source.Config.ContainsKey("PageSize") ? DataSchemaTypeConverter.ConvertTo<int>(source.Config["PageSize"]) : PageSize,
                LDAPPath = source.Config.ContainsKey("LDAPPath") ? source.Config["LDAPPath"] : (string.IsNullOrEmpty(source.Name) ? LDAPPath : source.Name),
                LDAPFilter = source.Config.ContainsKey("LDAPFilter") ? source.Config["LDAPFilter"] : LDAPFilter,
                Attributes = Attributes
            };

            // Gives the lookup reader this reader's SecurityService, which GetDirectoryEntry uses
            // to decrypt Password.
            lookup.Initialize(SecurityService);

            var lookupSchema = lookup.GetDefaultDataSchema();

            // The lookup map keeps only schema items whose name matches a requested column,
            // ignoring case. A requested name with no matching attribute adds nothing, and a name
            // requested twice adds its item twice.
            lookup.SchemaMap = new DataSchema();

            foreach (var npd in lookupSchema.Map)
            {
                foreach (var col in columns)
                {
                    if (npd.ColumnName.Equals(col, StringComparison.OrdinalIgnoreCase))
                    {
                        lookup.SchemaMap.Map.Add(npd.Copy());
                    }
                }
            }

            return lookup.GetDataTable();
        }

        #endregion

        #region Implementation of Internal

        /// <summary>
        /// Chooses one of four binds from UseSecureSocketsLayer and whether Username is set. The
        /// caller owns the returned entry, and every caller here disposes it with using.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (UseSecureSocketsLayer)
                {
                    if (!string.IsNullOrEmpty(Username))
                    {
                        return new DirectoryEntry(path, Username, SecurityService.DecyptValue(Password), AuthenticationTypes.Secure | AuthenticationTypes.Encryption);
                    }

                    // With the secure flags set but no Username, the bind passes null credentials.
                    return new DirectoryEntry(path, null, null, AuthenticationTypes.Secure | AuthenticationTypes.Encryption);
                }

                if (!string.IsNullOrEmpty(Username))
                {
                    return new DirectoryEntry(path, Username, SecurityService.DecyptValue(Password));
                }

                return new DirectoryEntry(path);
            }

            // Both null and empty paths raise ArgumentNullException.
            throw new ArgumentNullException(nameof(path));
        }

        public void ResetDirectoryCache()
        {
            // Replaces the dictionary instead of clearing it, with the same case-insensitive
            // comparer.
            _DirectoryCache = new Dictionary<string, IReadOnlyDictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null for an empty key. Otherwise it returns the cached entry or binds to the key
        /// combined with LDAPRootPath and caches the flattened result. Failed lookups are logged,
        /// rethrown and not cached, so a later call tries again.
        /// </summary>
        public IReadOnlyDictionary<string, object> GetDirectoryCacheEntry(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            if (_DirectoryCache.TryGetValue(key, out var cacheEntry))
            {
                return cacheEntry;
            }

            var path = ActiveDirectoryHelper.CombineLdapPath(LDAPRootPath, key);

            try
            {
                using (var entry = GetDirectoryEntry(path))
                {
                    var distGroupValue = DirectoryEntryToDictionary(entry);

                    _DirectoryCache[key] = distGroupValue;

                    return distGroupValue;
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                System.Diagnostics.Trace.TraceError(string.Format("GetDirectoryCacheEntry:{0} {1}, ({2}){3}", path, nameof(DirectoryServicesCOMException), ex.ExtendedError, ex.ExtendedErrorMessage));
                throw;
            }
            catch (COMException ex)
            {
                System.Diagnostics.Trace.TraceError(string.Format("GetDirectoryCacheEntry:{0} {1}, ({2}){3}", path, nameof(COMException), ex.ErrorCode, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Flattens an entry's properties. No values gives null, one value gives that value with
        /// strings trimmed, and several values give an untrimmed object array.
        /// </summary>
        internal IReadOnlyDictionary<string, object> DirectoryEntryToDictionary(DirectoryEntry result)
        {
            var propertyValue = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (string key in result.Properties.PropertyNames)
            {
                var fieldValues = result.Properties[key];

                if (fieldValues == null || fieldValues.Count == 0)
                {
                    propertyValue[key] = null;
                }
                else if (fieldValues.Count == 1)
                {
                    var item = fieldValues[0];

                    // A single value that is a COM object is skipped, so its key is missing from
                    // the result instead of being null.
                    if (!Marshal.IsComObject(item))
                        propertyValue[key] = IfStringTrimString(item);
                }
                else
                {
                    var vals = new object[fieldValues.Count];

                    fieldValues.CopyTo(vals, 0);

                    propertyValue[key] = vals;
                }
            }

            return propertyValue;
        }

        /// <summary>
        /// Applies the same flattening rules as DirectoryEntryToDictionary to a search result, so
        /// converters see one format from both sources.
        /// </summary>
        internal IReadOnlyDictionary<string, object> SearchResultToDictionary(SearchResult result)
        {
            var propertyValue = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (string key in result.Properties.PropertyNames)
            {
                var fieldValues = result.Properties[key];

                if (fieldValues == null || fieldValues.Count == 0)
                {
                    propertyValue[key] = null;
                }
                else if (fieldValues.Count == 1)
                {
                    var item = fieldValues[0];

                    // As above, single COM values leave their key out entirely.
                    if (!Marshal.IsComObject(item))
                        propertyValue[key] = IfStringTrimString(item);
                }
                else
                {
                    var vals = new object[fieldValues.Count];

                    fieldValues.CopyTo(vals, 0);

                    propertyValue[key] = vals;
                }
            }

            return propertyValue;
        }

        /// <summary>
        /// For example, "  x " becomes "x", "   " becomes null, and non-string values come back
        /// unchanged.
        /// </summary>
        private object IfStringTrimString(object value)
        {
            // If the Value is a String trim it, if the trim result is '' then return null.

            if (value is string sValue)
            {
                var val = sValue.Trim();

                return val.Length > 0 ? val : null;
            }

            return value;
        }

        // Registry Tree

        public virtual RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            // Describes how connections from this provider are grouped and drawn in the connection
            // library tree.
            return new RegistryConnectionInfo()
            {
                GroupName = "Active Directory Connections",
                ConnectionGroupImage = RegistryImageEnum.Ldap,
                ConnectionImage = RegistryImageEnum.Ldap,
            };
        }

        /// <summary>
        /// The root folder offers four collections, each passed to Initialize as InitialCollection.
        /// The Membership folder opens a group-member reader instead.
        /// </summary>
        public virtual RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            var rootFolder = new RegistryFolderType()
            {
                DataType = InstanceHelper.GetTypeNameString(typeof(ActiveDirectoryDataSourceReader)),
                Image = RegistryImageEnum.Package,
                Preview = true,
                ParameterName = "InitialCollection"
            };

            rootFolder.AddFolderItem("Users", "Users");
            rootFolder.AddFolderItem("Contacts", "Contacts");
            rootFolder.AddFolderItem("Computers", "Computers");
            rootFolder.AddFolderItem("Groups", "Groups");

            var memberFolder = new RegistryFolder
            {
                FolderName = "Membership",
                Image = RegistryImageEnum.Folder,
                Completed = true,
                FolderObjectType = new RegistryFolderType()
                {
                    Preview = true,
                    ParameterName = "InitialCollection",
                    DataType = InstanceHelper.GetTypeNameString(typeof(ActiveDirectoryGroupMemberDataSourceReader)),
                    Image = RegistryImageEnum.Package
                }
            };

            // An empty collection value is passed for the group-member item.
            memberFolder.AddFolderItem("", "Group Members");

            return new RegistryViewContainer(rootFolder, new[] { memberFolder });
        }

        public object GetRegistryViewConfigurationInterface()
        {
            // No separate configuration interface is offered for the registry view.
            return null;
        }

        #endregion
    }
}
