/*
 * Reads Active Directory group membership into a DataTableStore, one row per group and member
 * pair, and sets up and checks the reader for the sync engine. GetDataTable searches under
 * LDAPPath with LDAPFilter and turns each result into a case-insensitive property dictionary. It
 * then expands the result's member values, running a memberOf search when they cannot be read as a
 * string array. Settings arrive through Initialize, InitializeFromRegistry or the property grid,
 * and GetDirectoryEntry turns them into connections. A cache of entries keyed by DN, cleared on
 * each read, backs GetDirectoryCacheEntry.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;
using Belverel.DataSync.Engine;
using Belverel.DataSync.ActiveDirectory.TypeEditors;
using CredentialsTypeEditor = Belverel.DataSync.ActiveDirectory.TypeEditors.CredentialsTypeEditor;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Providers.UI.TypeEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Belverel.DataSync.ActiveDirectory
{
    /// <summary>
    /// Active Directory V2 - Group Members
    /// </summary>
    [ProviderInfo(Name = "Active Directory V2 - Group Members", Description = "Active Directory Group Members", Group = "ActiveDirectory")]
    [DataTransformAssemblyReference(AssemblyReference = "System.DirectoryServices.dll")]
    public class ActiveDirectoryGroupMemberDataSourceReader : DataReaderProviderBase, IActiveDirectoryValueParserReader, IDataSourceSetup
    {
        /// <summary>
        /// Account used for every DirectoryEntry opened by GetDirectoryEntry; when empty,
        /// connections are made without explicit credentials.
        /// </summary>
        [Category("Connection")]
        [Editor(typeof(CredentialsTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Username { get; set; }

        /// <summary>
        /// Hidden from the property grid; GetDirectoryEntry passes it through
        /// SecurityService.DecyptValue before use, and both parameter lists hand it to the engine
        /// through SecurityService.EncryptValue.
        /// </summary>
        [Browsable(false)]
        public string Password { get; set; }

        /// <summary>
        /// Base path for the group search in GetDataTable; Validate rewrites it through
        /// ActiveDirectoryHelper.GetLdapPath, and LDAPRootPath is derived from it.
        /// </summary>
        [Category("Connection")]
        [Description("The Url used to connect to your Active Directory.")]
        [ProviderCacheSetting(Name = "ActiveDirectoryDatasourceReader.LDAPPath")]
        public string LDAPPath { get; set; }

        /// <summary>
        /// Search filter applied to the group search; the constructor seeds it from the attribute
        /// set's DefaultFilter.
        /// </summary>
        [Category("Settings")]
        [Description("The Filter Expression used when returning objects from your Active Directory.")]
        [Editor(typeof(MultiLineEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string LDAPFilter { get; set; }

        [Category("Connection")]
        [Description("The Root Url used to connect to your Active Directory.")]
        public string LDAPRootPath
        {
            // Computed on every read from LDAPPath, so it changes whenever LDAPPath does;
            // GetDirectoryCacheEntry and the writer combine it with a DN to build entry paths.
            get { return ActiveDirectoryHelper.GetRootLdapPath(LDAPPath); }
        }
        
        /// <summary>
        /// When true, GetDirectoryEntry adds the Secure and Encryption authentication flags to each
        /// connection.
        /// </summary>
        [Category("Connection")]
        [Description("Connect with SSL/TLS.")]
        public bool UseSecureSocketsLayer { get; set; }

        /// <summary>
        /// Attribute definitions that drive both the schema columns and the properties loaded by
        /// the search; each DisplayName is a column name and each AttributeName an LDAP property.
        /// </summary>
        [Browsable(false)]
        public DefaultAttributeInfo Attributes { get; set; }

        /// <summary>
        /// Case-insensitive cache of directory entries by DN, filled by GetDirectoryCacheEntry and
        /// replaced with an empty one at the start of each GetDataTable call.
        /// </summary>
        IDictionary<string, IReadOnlyDictionary<string, object>> _DirectoryCache = new Dictionary<string, IReadOnlyDictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

        [Category("Settings")]
        [Description("The Page Size Limit used when returning objects from your Active Directory.")]
        public int PageSize { get; set; } = 1000;

        public ActiveDirectoryGroupMemberDataSourceReader()
        {
            // The reader supports adding and removing memberships only, so updates are switched
            // off for the engine.
            EnableUpdate = false;
            // Attributes must be set before the filter default below, because that default is read
            // from it.
            Attributes = new DefaultGroupMemberAttributeInfo();
            
            // Load Defaults
            LDAPFilter = Attributes.DefaultFilter;
            // Placeholder scheme only; Validate and GetDirectoryEntry expect a fuller path to be
            // set before a read.
            LDAPPath = "LDAP://";
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // Two string identifiers per row: the group's search result path and the member DN, in
            // that order, matching the arguments given to AddWithIdentifier below.
            dt.AddIdentifierColumn(typeof(string), typeof(string));

            ResetDirectoryCache();

            var mapping = new DataSchemaMapping(SchemaMap, Side);
            var cols = SchemaMap.GetIncludedColumns();
            var converters = new ConverterDictionary();
            // Keyed by DisplayName with the default comparer, so column names must match exactly,
            // and a duplicate DisplayName makes ToDictionary throw.
            var attribute_schema = Attributes.ToDictionary(k => k.DisplayName);

            try
            {
                using (var root = GetDirectoryEntry(LDAPPath))
                using (var searcher = new DirectorySearcher(root)
                {
                    Filter = LDAPFilter,
                    PageSize = PageSize
                })
                {
                    // Clearing first limits the results to the attributes this reader defines;
                    // Distinct removes attribute names shared by several display columns.
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.AddRange(Attributes.Select(p => p.AttributeName).Distinct().ToArray());

                    using (var AllResults = searcher.FindAll())
                    {
                        foreach (SearchResult sr in AllResults)
                        {
                            var properties = SearchResultToDictionary(sr);
                            var context = new ParserContext
                            {
                                Properties = properties,
                                Reader = this
                            };

                            // A result without a member attribute adds no rows.
                            if (properties.ContainsKey("member"))
                            {
                                IEnumerable<string> members = DataSchemaTypeConverter.ConvertTo<string[]>(properties["member"]);
                                // When the member value cannot be converted to a string array, the
                                // group's DN is used to search for objects whose memberOf names
                                // it; that search is lazy and runs inside the foreach while root
                                // is still open.
                                members = members ?? GetADGroupMembers(root, (string)properties["distinguishedName"]);

                                foreach (var member in members)
                                {
                                    // Each included column is filled by this callback; any column
                                    // other than Member must have a matching DisplayName in
                                    // Attributes, or the dictionary lookup throws.
                                    if (dt.Rows.AddWithIdentifier(mapping, cols, (item, columnName) =>
                                    {
                                        if (columnName == "Member")
                                            return member;

                                        var ADMapping = attribute_schema[columnName];
                                        var parser = converters[ADMapping.ValueConverter];

                                        // This column gets the member's DN rather than a property
                                        // of the group, so its converter works from that DN.
                                        if (columnName == "DS-Member-SAMAccountName")
                                            return parser.ParseValue(context, member);

                                        if (properties.TryGetValue(ADMapping.AttributeName, out object value))
                                        {
                                            return parser.ParseValue(context, value);
                                        }

                                        // Columns whose attribute is missing from the result still
                                        // go through the converter, which receives null.
                                        return parser.ParseValue(context, null);
                                    }, DataSchemaTypeConverter.ConvertTo<string>(sr.Path), member) == DataTableStore.ABORT)
                                    {
                                        // When the store signals ABORT, the rows added so far are
                                        // returned and the remaining results are not read.
                                        return dt;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (DirectoryServicesCOMException e)
            {
                // Directory errors are traced with their extended error code and message and then
                // rethrown unchanged to the caller.
                Trace.TraceError($"GetDataTable {nameof(DirectoryServicesCOMException)}, ({e.ExtendedError}){e.ExtendedErrorMessage}");
                throw;
            }
            catch (COMException e)
            {
                Trace.TraceError($"GetDataTable {nameof(COMException)}, ({e.ErrorCode}){e.Message}");
                throw;
            }

            return dt;
        }

        /// <summary>
        /// Iterator: the search does not run until the caller enumerates it, and results are sorted
        /// by cn ascending, so members come back in name order.
        /// </summary>
        private IEnumerable<string> GetADGroupMembers(DirectoryEntry dirEntry, string path)
        {
            using (var searcher = new DirectorySearcher(dirEntry)
            {
                PageSize = PageSize,
                Filter = $"(&(memberOf={EscapeLdapFilterValue(path)}))",
            })
            {
                searcher.PropertiesToLoad.Add("distinguishedName");
                searcher.PropertyNamesOnly = false;
                searcher.Sort = new SortOption("cn", SortDirection.Ascending);

                var result = searcher.FindAll();

                foreach (SearchResult entry in result)
                {
                    // Entries whose distinguishedName is missing or empty are skipped rather than
                    // yielded as null.
                    if (SearchResultToDictionary(entry).TryGetValue("distinguishedName", out object value) && value != null)
                        yield return DataSchemaTypeConverter.ConvertTo<string>(value);
                }
            }

            yield break;
        }

        /// <summary>
        /// Escapes the characters with special meaning in an LDAP filter value as a backslash and
        /// two hex digits, so a DN can sit inside a memberOf clause; for example "CN=A (IT)"
        /// becomes "CN=A \28IT\29". Null or empty input is returned as is.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }

            return sb.ToString();
        }

        public override DataSchema GetDefaultDataSchema()
        {
            var schema = new DataSchema();

            foreach (var p in Attributes)
            {
                // Only the distinguishedName and member attributes become key columns, giving the
                // group and member pair the engine compares rows on.
                var isKey = string.Equals(p.AttributeName, "distinguishedName", StringComparison.OrdinalIgnoreCase) == true ||
                    string.Equals(p.AttributeName, "member", StringComparison.OrdinalIgnoreCase) == true;

                // A column allows nulls when its attribute's MinLength is 0.
                schema.Map.Add(new DataSchemaItem(p.DisplayName, Type.GetType(p.DataType), isKey, false, p.MinLength == 0, p.MaxLength));
            }

            return schema;
        }

        /// <summary>
        /// Values saved for the engine; the password is stored in its encrypted form, and
        /// Initialize reads the same names back.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("LDAPPath", LDAPPath, GetConfigKey("LDAPPath")),
                new ProviderParameter("LDAPFilter", LDAPFilter, GetConfigKey("LDAPFilter")),
                new ProviderParameter("PageSize", PageSize.ToString(), GetConfigKey("PageSize")),
                new ProviderParameter("LDAPUsername", Username, GetConfigKey("LDAPUsername")),
                new ProviderParameter("LDAPPassword", SecurityService.EncryptValue(Password), GetConfigKey("LDAPPassword")),
                new ProviderParameter("UseSecureSocketsLayer", UseSecureSocketsLayer.ToString(), GetConfigKey("UseSecureSocketsLayer"))
            };
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var param in parameters)
            {
                // The config key is recorded for every parameter, including names the switch below
                // ignores.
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
                        // A value that does not parse leaves the current page size, 1000 by
                        // default, in place.
                        if (int.TryParse(param.Value, out int size))
                            PageSize = size;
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
                        if (bool.TryParse(param.Value, out bool enable))
                            UseSecureSocketsLayer = enable;
                        break;
                }
            }
        }

        public override IDataSourceWriter GetWriter()
        {
            // The writer shares this reader's schema map; its Execute later receives the reader
            // itself to open connections.
            return new ActiveDirectoryGroupMemberDataSourceWriter() { SchemaMap = SchemaMap };
        }

        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            // Design mode always passes; at run time at least one ActiveDirectory claim is
            // required.
            if (request.Mode == LicenseValidatorRequestMode.Design)
            {
                return new LicenseValidatorResponse(true);
            }

            var claims = request.GetClaims("ActiveDirectory");
            return claims.Count > 0
                ? new LicenseValidatorResponse(true)
                : new LicenseValidatorResponse(false, "Active Directory", "An Active Directory Runtime License is required.");
        }


        #region Connection Library Additional Properties
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }
        #endregion

        #region Connection Library Methods

        /// <summary>
        /// Loads only connection settings from the library entry; filter and page size stay as they
        /// are, and an unknown key leaves every setting unchanged.
        /// </summary>
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            var connection = provider.Get(RegistryKey);
            if (connection == null) return;

            foreach (var param in connection.Parameters)
            {
                switch (param.Name)
                {
                    case "LDAPPath":
                        LDAPPath = param.Value;
                        break;

                    case "LDAPUsername":
                        Username = param.Value;
                        break;

                    case "LDAPPassword":
                        Password = param.Value;
                        break;

                    case "UseSecureSocketsLayer":
                        if (bool.TryParse(param.Value, out bool enable))
                            UseSecureSocketsLayer = enable;
                        break;
                }
            }
        }

        /// <summary>
        /// Connection-only subset of GetInitializationParameters, without config keys, for saving
        /// into the connection library.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("LDAPPath", LDAPPath),
                new ProviderParameter("LDAPUsername", Username),
                new ProviderParameter("LDAPPassword", SecurityService.EncryptValue(Password)),
                new ProviderParameter("UseSecureSocketsLayer", UseSecureSocketsLayer.ToString())
            };
        }

        public object GetRegistryInterface()
        {
            // Without a library key the reader itself is shown; with one, a view that shows the
            // library-supplied connection fields as read-only.
            if (string.IsNullOrEmpty(RegistryKey))
            {
                return this;
            }

            return new ActiveDirectoryGroupMemberDataSourceReaderWithRegistry(this);
        }
        #endregion


        #region UI Methods

        /// <summary>
        /// Created on the first call to DisplayConfigurationUI and reused afterwards, so later
        /// calls only resize it and re-add it to the given parent.
        /// </summary>
        private ConnectionInterface _connectionIf;

        /// <summary>
        /// The parent handle must belong to a WinForms control, since its font and size are read
        /// directly.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            var p = Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionPropertiesGroupMember(this);
            }

            _connectionIf.Font = p.Font;
            _connectionIf.Size = new System.Drawing.Size(p.Width, p.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            p.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Normalizes LDAPPath in place; on an empty path or a helper failure the message is shown
        /// in a dialog and false is returned instead of throwing.
        /// </summary>
        public bool Validate()
        {
            try
            {
                if (string.IsNullOrEmpty(LDAPPath))
                    throw new ArgumentException("You must specify a valid LDAPPath.");

                LDAPPath = ActiveDirectoryHelper.GetLdapPath(LDAPPath);

                return true;
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show(exception.Message, "ActiveDirectoryDatasourceReader",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return false;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }

        #endregion

        #region Active Directory Helper
        /// <summary>
        /// Single place where connection settings become a DirectoryEntry; with SSL on, the Secure
        /// and Encryption flags are set whether or not a username is given. A null or empty path
        /// throws ArgumentNullException.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (UseSecureSocketsLayer)
                {
                    return !string.IsNullOrEmpty(Username)
                            ? new DirectoryEntry(path, Username, SecurityService.DecyptValue(Password), AuthenticationTypes.Secure | AuthenticationTypes.Encryption)
                            : new DirectoryEntry(path, null, null, AuthenticationTypes.Secure | AuthenticationTypes.Encryption);
                }
                else
                {
                    return !string.IsNullOrEmpty(Username)
                            ? new DirectoryEntry(path, Username, SecurityService.DecyptValue(Password))
                            : new DirectoryEntry(path);
                }
            }

            throw new ArgumentNullException("path");
        }

        public void ResetDirectoryCache()
        {
            _DirectoryCache = new Dictionary<string, IReadOnlyDictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a DN's properties from the cache or loads them from the directory under
        /// LDAPRootPath; a null or empty key returns null, and a failed load is traced, rethrown
        /// and not cached.
        /// </summary>
        public IReadOnlyDictionary<string, object> GetDirectoryCacheEntry(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            if (_DirectoryCache.TryGetValue(key, out IReadOnlyDictionary<string, object> value))
                return value;

            var path = ActiveDirectoryHelper.CombineLdapPath(LDAPRootPath, key);

            try
            {
                using (var de = GetDirectoryEntry(path))
                {
                    var r = DirectoryEntryToDictionary(de);
                    _DirectoryCache[key] = r;

                    return r;
                }
            }
            catch (DirectoryServicesCOMException e)
            {
                Trace.TraceError($"GetDirectoryCacheEntry:{path} {nameof(DirectoryServicesCOMException)}, ({e.ExtendedError}){e.ExtendedErrorMessage}");
                throw;
            }
            catch (COMException e)
            {
                Trace.TraceError($"GetDirectoryCacheEntry:{path} {nameof(COMException)}, ({e.ErrorCode}){e.Message}");
                throw;
            }
        }
        #endregion

        #region ResultDictionary / LookupValue Helpers

        /// <summary>
        /// Flattens an entry's properties: a property with no values maps to null, a single value
        /// maps to itself with strings trimmed, and several values map to an object array. A single
        /// COM object value is left out of the dictionary.
        /// </summary>
        internal IReadOnlyDictionary<string, object> DirectoryEntryToDictionary(DirectoryEntry result)
        {
            var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in result.Properties.PropertyNames)
            {
                var propertyValueCollection = result.Properties[key];
                if (propertyValueCollection == null || propertyValueCollection.Count == 0)
                    dict[key] = null;
                else
                {
                    if (propertyValueCollection.Count == 1)
                    {
                        var val = propertyValueCollection[0];
                        if (!Marshal.IsComObject(val))
                            dict[key] = IfStringTrimString(val);
                    }
                    else
                    {
                        var values = new object[propertyValueCollection.Count];
                        propertyValueCollection.CopyTo(values, 0);
                        dict[key] = values;
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Same flattening as DirectoryEntryToDictionary, applied to search results, so both paths
        /// give the value parsers the same dictionary shape.
        /// </summary>
        internal IReadOnlyDictionary<string, object> SearchResultToDictionary(SearchResult result)
        {
            var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in result.Properties.PropertyNames)
            {
                var propertyValueCollection = result.Properties[key];
                if (propertyValueCollection == null || propertyValueCollection.Count == 0)
                    dict[key] = null;
                else
                {
                    if (propertyValueCollection.Count == 1)
                    {
                        var val = propertyValueCollection[0];
                        if (!Marshal.IsComObject(val))
                            dict[key] = IfStringTrimString(val);
                    }
                    else
                    {
                        var values = new object[propertyValueCollection.Count];
                        propertyValueCollection.CopyTo(values, 0);
                        dict[key] = values;
                    }
                }
            }

            return dict;
        }

        // Try to Trim a String, if it's an Empty String convert to null if not return as the same object.
        private object IfStringTrimString(object value)
        {
            // Whitespace-only strings become null, so "  " and a missing value look the same to
            // the parsers.
            if (value is string v)
            {
                var trim = v.Trim();
                return trim.Length > 0
                    ? trim
                    : null;
            }
            else
            {
                return value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Property grid view over a reader bound to a connection library entry; each property reads
    /// and writes the wrapped reader, and the password is not shown.
    /// </summary>
    public class ActiveDirectoryGroupMemberDataSourceReaderWithRegistry : DataReaderRegistryView<ActiveDirectoryGroupMemberDataSourceReader>
    {

        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get => _reader.RegistryKey; set => _reader.RegistryKey = value; }

        /// <summary>
        /// Read-only here because the value comes from the connection library through
        /// InitializeFromRegistry.
        /// </summary>
        [Category("Connection")]
        [ReadOnly(true)]
        public string Username { get => _reader.Username; set => _reader.Username = value; }

        [Category("Connection")]
        [Description("The Url used to connect to your Active Directory.")]
        [ReadOnly(true)]
        public string LDAPPath { get => _reader.LDAPPath; set => _reader.LDAPPath = value; }

        [Category("Connection")]
        [Description("The Root Url used to connect to your Active Directory.")]
        public string LDAPRootPath
        {
            // Derived from the wrapped reader's LDAPPath in the same way as the reader's own
            // LDAPRootPath.
            get { return ActiveDirectoryHelper.GetRootLdapPath(LDAPPath); }
        }

        [Category("Settings")]
        [Description("The Filter Expression used when returning objects from your Active Directory.")]
        [Editor(typeof(MultiLineEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string LDAPFilter { get => _reader.LDAPFilter; set => _reader.LDAPFilter = value; }

        [Category("Settings")]
        [Description("The Page Size Limit used when returning objects from your Active Directory.")]
        public int PageSize { get => _reader.PageSize; set => _reader.PageSize = value; }

        [Category("Connection")]
        [Description("Connect with SSL/TLS.")]
        [ReadOnly(true)]
        public bool UseSecureSocketsLayer { get => _reader.UseSecureSocketsLayer; set => _reader.UseSecureSocketsLayer = value; }


        public ActiveDirectoryGroupMemberDataSourceReaderWithRegistry(ActiveDirectoryGroupMemberDataSourceReader reader) : base(reader)
        {

        }
    }
}
