/*
 * Reads the rows returned by a SOQL query against Salesforce into a DataTableStore, following
 * nextRecordsUrl pages until none remain or the row store answers ABORT. The column schema is
 * taken from the JSON token types of the first record that the same query returns. Connection
 * settings and tokens come in through Initialize (provider parameters) or InitializeFromRegistry
 * (a connection library entry), and are written back out with secrets passed through EncryptValue.
 * GetConnection gets a token from the shared OAuth operation before each client is built. The
 * reader also answers that operation's callbacks: it supplies the configuration, builds the
 * authorise URL, takes in token responses with the instance URL and API version, and saves
 * refreshed tokens to the registry entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.UI;
using Belverel.DataSync.Providers.UI.OAuth;
using Belverel.DataSync.Providers.UI.TypeEditors;

#pragma warning disable 1591

namespace Belverel.DataSync.Providers.Salesforce
{
    /// <summary>
    /// Query-driven reader over the Salesforce REST client; GetWriter hands back a
    /// NullWriterDataSourceProvider that shares this SchemaMap, and GetLookupTable delegates to
    /// SalesforceDataSourceReader with the same credentials.
    /// </summary>
    [ProviderInfo(Name = "Salesforce SOQL Query", Group = "Salesforce", Description = "Connector for Salesforce.")]
    [ProviderIgnore]
    [DataTransformAssemblyReference(AssemblyReference = "Newtonsoft.Json.dll")]
    public class SalesforceQueryDataSourceReader : DataReaderProviderBase, IDataSourceLookup, IDataSourceRegistry, OAuth.IOAuthConfigurationService, OAuth.IOAuthWebConnection
    {
        /// <summary>
        /// Hidden from the property grid; GetOAuthConfiguration passes this through DecyptValue
        /// before it is used as the client ID.
        /// </summary>
        [Browsable(false)]
        public string ConsumerKey { get; set; }
        [Browsable(false)]
        public string ConsumerSecret { get; set; }
        /// <summary>
        /// Read through DecyptValue in GetOAuthConfiguration, and overwritten from the OAuth
        /// configuration by UpdateOAuthConfiguration.
        /// </summary>
        [Browsable(false)]
        public string AccessToken { get; set; }
        [Browsable(false)]
        public string RefreshToken { get; set; }
        [Category("Connection"), Description("Salesforce Instance Url")]
        public string InstanceUrl { get; set; }
        [Category("Connection"), Description("Connect to Sandbox Login URL.")] 
        public bool IsSandboxUser { get; set; }
        /// <summary>
        /// The whole value is sent as the SOQL statement by GetDataTable and GetDefaultDataSchema;
        /// when it is null or empty, GetDefaultDataSchema makes no call and returns an empty
        /// schema.
        /// </summary>
        [Category("SOQL"), Description("The SOQL WHERE condition to append to the SELECT Query.")]
        public string Query { get; set; }
        /// <summary>
        /// Copied from the connection after every query, and set in
        /// UpdateOAuthConfigurationFromResponse to the url of the last entry in the version list.
        /// </summary>
        [Category("API"), ReadOnly(true), Description("Salesforce API Version that DataSync is connected to.")]
        public string ApiVersion { get; set; }
        
        [Category("API"), ReadOnly(true), Description("API call limit information from Salesforce.")]
        public string ApiInfo { get; set; }

        [Description("Enable HTTP Request Tracing"), Category("Debug")]
        public bool TraceEnabled { get; set; }

        /// <summary>
        /// Starts at a fixed past value so a new reader carries no usable expiry; it is written out
        /// in round-trip "o" format and Initialize stores parsed values as UTC.
        /// </summary>
        public DateTime TokenExpires { get; set; } = new DateTime(1970, 1, 1);

        /// <summary>
        /// Utc runs DateTime column values through ToUniversalTime and Local through ToLocalTime;
        /// any other kind, such as Unspecified, leaves the raw JSON value unconverted.
        /// </summary>
        [Category("Connection"), Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling { get; set; } = DateTimeKind.Local;

        /// <summary>
        /// Shared by GetConnection and every OAuth callback, so token refreshes and authorisations
        /// all go through one operation bound to this reader.
        /// </summary>
        readonly OAuth.OAuthAuthoriseOperation _oauthOperation;

        public SalesforceQueryDataSourceReader()
        {
            // This reader is passed both as the configuration service and as the web connection,
            // so the operation calls back into GetOAuthConfiguration, ShowDialog and
            // UpdateOAuthConfiguration below.
            _oauthOperation = new OAuth.OAuthAuthoriseOperation(this, this);
            Query = "SELECT Id, Name FROM Account";
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // The string identifier column holds each record's Id, which is passed as the
            // identifier to AddWithIdentifier.
            dt.AddIdentifierColumn(typeof(string));

            var map = new DataSchemaMapping(SchemaMap, Side);
            var columns = SchemaMap.GetIncludedColumns();
            // One connection serves the first query and every continuation page, and its ApiInfo
            // and ApiVersion are read once all pages are done.
            var connection = GetConnection();
            var sf = new SalesforceClient(connection);

            // Query from Salesforce
            var result = sf.Query(Query);

            var aborted = false;
            // Each record is added through a callback that AddWithIdentifier calls with a schema
            // item and column name, so only the columns in SchemaMap's included list are read from
            // the JSON.
            foreach (var itemRow in result["records"])
            {
                // When AddWithIdentifier returns ABORT, the rest of the first batch is skipped,
                // and the paging loop below does not run.
                if (dt.Rows.AddWithIdentifier(map, columns, (item, columnName) =>
                {
                    // A column that is missing from the record gives null through the
                    // null-conditional, and the row gets null for that column.
                    var value = itemRow[columnName]?.ToObject<object>();

                    // Only non-null values in columns whose schema type is DateTime are converted;
                    // other types are returned exactly as ToObject produced them.
                    if (value != null && item.DataType == typeof(DateTime))
                    {
                        if (DateTimeHandling == DateTimeKind.Utc)
                        {
                            // For example, with a local zone of UTC+2 a value that converts to
                            // 10:00 local becomes 08:00 UTC.
                            value = DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToUniversalTime();
                        }
                        else if (DateTimeHandling == DateTimeKind.Local) 
                        {
                            value = DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToLocalTime();
                        }
                    }
                    return value; 
                }, DataSchemaTypeConverter.ConvertTo<string>(itemRow["Id"])) == DataTableStore.ABORT)
                {
                    aborted = true;
                    break;
                }
            }
            
            // A missing or null nextRecordsUrl leaves next null, so a single-page result skips the
            // paging loop.
            var next = result["nextRecordsUrl"]?.ToObject<string>();

            while (!aborted && !string.IsNullOrEmpty(next))
            {
                // QueryContinuation is given the next-records URL returned by the previous page,
                // and each reply carries its own records and next URL.
                result = sf.QueryContinuation(next);

                // Same per-record conversion as the first page, so a change to date handling must
                // be made in both callbacks.
                foreach (var itemRow in result["records"])
                {
                    if (dt.Rows.AddWithIdentifier(map, columns, (item, columnName) => {
                        var value = itemRow[columnName]?.ToObject<object>();

                        if (value != null && item.DataType == typeof(DateTime))
                        {
                            if (DateTimeHandling == DateTimeKind.Utc)
                            {
                                value = DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToUniversalTime();
                            }
                            else if (DateTimeHandling == DateTimeKind.Local)
                            {
                                value = DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToLocalTime();
                            }
                        }

                        // On an ABORT result the flag set below also stops the outer while loop,
                        // so no later batches are fetched.
                        return value;
                    }, DataSchemaTypeConverter.ConvertTo<string>(itemRow["Id"])) == DataTableStore.ABORT)
                    {
                        aborted = true;
                        break;
                    }
                }

                // Reading the URL from the newest page moves the loop forward; it ends when a page
                // has no nextRecordsUrl.
                next = result["nextRecordsUrl"]?.ToObject<string>();
            }

            // Refreshed only after all pages finish; an exception from any page leaves the
            // previous values in place.
            ApiInfo = connection.ApiInfo;
            ApiVersion = connection.ApiVersion;

            return dt;
        }

        /// <summary>
        /// Infers columns from the first record of the live query, so running it costs one
        /// Salesforce query call.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            var columns = new List<DataSchemaItem>();

            if (!string.IsNullOrEmpty(Query))
            {
                var connection = GetConnection();
                var sf = new SalesforceClient(connection);

                // Query from Salesforce
                var result = sf.Query(Query);

                // Only the first record is inspected; when the query returns no records the schema
                // comes back empty.
                var info = result["records"]?.FirstOrDefault();

                if (info != null)
                {
                    foreach (var item in info)
                    {
                        if (item is JProperty property)
                        {
                            // The attributes property of a record is skipped, so it never becomes
                            // a column.
                            if (property.Name.Equals("attributes", StringComparison.OrdinalIgnoreCase))
                                continue;

                            // String is the fallback for String, Null and any token type not
                            // listed; for example, a numeric field that is null in the first
                            // record becomes a string column.
                            Type type = typeof(string);

                            switch (property.Value?.Type)
                            {
                                case JTokenType.Array:
                                    type = typeof(JArray);
                                    break;
                                case JTokenType.Object:
                                // Nested objects become JToken columns, so relationship fields in
                                // a query keep their JSON shape instead of being flattened.
                                case JTokenType.Property:
                                    type = typeof(JToken);
                                    break;
                                case JTokenType.Integer:
                                    type = typeof(int);
                                    break;
                                case JTokenType.Float:
                                    type = typeof(double);
                                    break;
                                case JTokenType.Boolean:
                                    type = typeof(bool);
                                    break;
                                case JTokenType.Date:
                                    type = typeof(DateTime);
                                    break;
                                case JTokenType.Guid:
                                    type = typeof(Guid);
                                    break;
                                case JTokenType.TimeSpan:
                                    type = typeof(TimeSpan);
                                    break;
                                case JTokenType.Bytes:
                                    type = typeof(byte[]);
                                    break;
                            }

                            columns.Add(new DataSchemaItem(property.Name, type, false, false, true, -1));
                        }
                    }
                }

                // Set only when a query ran; an empty Query leaves both values unchanged.
                ApiInfo = connection.ApiInfo;
                ApiVersion = connection.ApiVersion;
            }

            var schema = new DataSchema();
            schema.Map.AddRange(columns);
            return schema;
        }

        /// <summary>
        /// Secrets and tokens are stored encrypted, and GetOAuthConfiguration decrypts them again.
        /// IsSandboxUser is in this list, and Initialize reads it.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            // Query and DateTimeHandling appear here but not in
            // GetRegistryInitializationParameters, so they stay with this provider's settings
            // while the connection fields can also live in the library entry.
            return new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("InstanceUrl", InstanceUrl),
                new ProviderParameter("ApiVersion", ApiVersion),
                new ProviderParameter("ConsumerKey", SecurityService.EncryptValue(ConsumerKey), GetConfigKey("ConsumerKey")), 
                new ProviderParameter("ConsumerSecret", SecurityService.EncryptValue(ConsumerSecret), GetConfigKey("ConsumerSecret")),
                new ProviderParameter("AccessToken", SecurityService.EncryptValue(AccessToken)),
                new ProviderParameter("RefreshToken", SecurityService.EncryptValue(RefreshToken)),
                new ProviderParameter("TokenExpires", TokenExpires.ToString("o")),
                new ProviderParameter("IsSandboxUser", IsSandboxUser.ToString(CultureInfo.InvariantCulture), GetConfigKey("IsSandboxUser")),
                new ProviderParameter("Query", Query, GetConfigKey("Query")),
                new ProviderParameter("DateTimeHandling", DateTimeHandling.ToString(), GetConfigKey("DateTimeHandling"))
            };
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach(ProviderParameter p in parameters)
            {
                // AddConfigKey runs for every parameter, including names the switch ignores,
                // before any value is applied.
                AddConfigKey(p.Name, p.ConfigKey);

                // Values are assigned as stored, so the secret fields keep their encrypted form
                // until GetOAuthConfiguration decrypts them.
                switch (p.Name)
                {
                    case nameof(RegistryKey):
                        RegistryKey = p.Value;
                        break;
                    case "InstanceUrl":
                        InstanceUrl = p.Value;
                        break;
                    case "ApiVersion":
                        ApiVersion = p.Value;
                        break;
                    case "ConsumerKey":
                        ConsumerKey = p.Value;
                        break;
                    case "ConsumerSecret":
                        ConsumerSecret = p.Value;
                        break;
                    case "AccessToken":
                        AccessToken = p.Value;
                        break;
                    case "RefreshToken":
                        RefreshToken = p.Value;
                        break;
                    case "TokenExpires":
                        // A value that fails to parse leaves the earlier TokenExpires in place
                        // instead of resetting it.
                        if (DateTime.TryParse(p.Value, out var expires))
                        {
                            TokenExpires = expires.ToUniversalTime();
                        }
                        break;
                    case "IsSandboxUser":
                        if (bool.TryParse(p.Value, out var sandBoxUser))
                        {
                            IsSandboxUser = sandBoxUser;
                        }
                        break;
                    case "Query":
                        Query = p.Value;
                        break;
                    case "DateTimeHandling":
                        // Parsed with case ignored, so "utc" and "Utc" both work; a name that is
                        // not a DateTimeKind member makes Enum.Parse throw.
                        DateTimeHandling = (DateTimeKind)Enum.Parse(typeof(DateTimeKind), p.Value, true);
                        break;
                }
            }
        }

        public override IDataSourceWriter GetWriter()
        {
            return new NullWriterDataSourceProvider()
            {
                SchemaMap = SchemaMap
            };
        }

        /// <summary>
        /// Configure mode always passes so the provider can be set up without a licence; any other
        /// mode needs at least one Salesforce claim.
        /// </summary>
        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            if(request.Mode == LicenseValidatorRequestMode.Configure)
                return new LicenseValidatorResponse(true);

            if(request.GetClaims("Salesforce").Count > 0)
                return new LicenseValidatorResponse(true);

            return new LicenseValidatorResponse(false, "Salesforce", "A Salesforce Runtime License is required.");
        }

        /// <summary>
        /// Builds a SalesforceDataSourceReader that reads one object by name, copying this reader's
        /// credentials and token state.
        /// </summary>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            var reader = new SalesforceDataSourceReader
            {
                ConsumerKey = ConsumerKey,
                ConsumerSecret = ConsumerSecret,
                InstanceUrl = InstanceUrl,
                AccessToken = AccessToken, 
                RefreshToken = RefreshToken,
                TokenExpires = TokenExpires,
                IsSandboxUser = IsSandboxUser,
                ApiVersion = ApiVersion,
                DateTimeHandling = source.Config.ContainsKey("DateTimeHandling") ? (DateTimeKind)Enum.Parse(typeof(DateTimeKind), source.Config["DateTimeHandling"]) : DateTimeHandling,
                ObjectName = source.Config.ContainsKey("ObjectName") ? source.Config["ObjectName"] : source.Name
            };

            reader.Initialize(SecurityService);

            // The inner reader's default schema is fetched first and then filtered to the
            // requested columns.
            var ls = reader.GetDefaultDataSchema();
            reader.SchemaMap = new DataSchema();

            // Matching ignores case and keeps the schema's order; for example, columns "name" and
            // "Id" against a schema of Id, Name, Phone give a map of Id then Name, and a column
            // named twice is added twice.
            foreach (var item in ls.Map)
            {
                foreach (var column in columns)
                {
                    if (item.ColumnName.Equals(column, StringComparison.OrdinalIgnoreCase))
                    {
                        reader.SchemaMap.Map.Add(item.Copy());
                    }
                }
            }

            // The inner reader fetches rows for only the filtered columns.
            return reader.GetDataTable();
        }

        public SalesforceClientConnection GetConnection()
        {
            // AuthorizeOrRefreshToken runs on every call, so each GetDataTable or
            // GetDefaultDataSchema may authorise or refresh before the client is built.
            return new SalesforceClientConnection(_oauthOperation.AuthorizeOrRefreshToken(), ApiVersion, TraceEnabled);
        }

        #region IDialogConfigureDataSource

        // #7 - Registry Key
        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey { get; set; }

        /// <summary>
        /// Kept by InitializeFromRegistry so UpdateOAuthConfiguration can write refreshed tokens
        /// back to the same entry.
        /// </summary>
        IDataSourceRegistryProvider _registryProvider;

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            // Stored before the lookup, so even when the key has no entry, later token updates are
            // sent to this provider.
            _registryProvider = provider;

            var item = provider.Get(RegistryKey);

            // An unknown key returns early and leaves every current value in place.
            if (item == null)
                return;

            foreach (var p in item.Parameters)
            {
                // Only connection fields are taken from the entry; Query and DateTimeHandling keep
                // this reader's own values.
                switch (p.Name)
                {
                    case "InstanceUrl":
                        InstanceUrl = p.Value;
                        break;
                    case "ApiVersion":
                        ApiVersion = p.Value;
                        break;
                    case "ConsumerKey":
                        ConsumerKey = p.Value;
                        break;
                    case "ConsumerSecret":
                        ConsumerSecret = p.Value;
                        break;
                    case "AccessToken":
                        AccessToken = p.Value;
                        break;
                    case "RefreshToken":
                        RefreshToken = p.Value;
                        break;
                    case "TokenExpires":
                        if (DateTime.TryParse(p.Value, out var expires))
                        {
                            TokenExpires = expires.ToUniversalTime();
                        }
                        break;
                    case "IsSandboxUser":
                        if (bool.TryParse(p.Value, out bool sandBoxUser))
                        {
                            IsSandboxUser = sandBoxUser;
                        }
                        break;
                }
            }
        }

        #endregion

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("InstanceUrl", InstanceUrl),
                new ProviderParameter("ApiVersion", ApiVersion),
                new ProviderParameter("ConsumerKey", SecurityService.EncryptValue(ConsumerKey), GetConfigKey("ConsumerKey")),
                new ProviderParameter("ConsumerSecret", SecurityService.EncryptValue(ConsumerSecret), GetConfigKey("ConsumerSecret")),
                new ProviderParameter("AccessToken", SecurityService.EncryptValue(AccessToken)),
                new ProviderParameter("RefreshToken", SecurityService.EncryptValue(RefreshToken)),
                new ProviderParameter("TokenExpires", TokenExpires.ToString("o")),
                new ProviderParameter("IsSandboxUser", IsSandboxUser.ToString(CultureInfo.InvariantCulture), GetConfigKey("IsSandboxUser"))
            };
        }

        public object GetRegistryInterface()
        {
            // With no registry key the reader itself is shown; with one, the wrapper view is
            // returned.
            return string.IsNullOrEmpty(RegistryKey) ? (object)this : new SalesforceQueryDataSourceReaderWithRegistry(this);
        }

        /// <summary>
        /// Holds the open dialog only while ShowDialog runs, so CloseMe and CancelMe can reach it
        /// from the OAuth operation.
        /// </summary>
        OAuthWebConnection _dialog;

        public void BeginOAuthAuthorize(OAuth.IOAuthWebConnection connection)
        {
            // Starts an interactive authorisation through the shared operation.
            _oauthOperation.Authorize();
        }


        public OAuth.OAuthConfiguration GetOAuthConfiguration()
        {
            // The sandbox flag switches both the authorise and token endpoints from the login host
            // to the test host.
            return new OAuth.OAuthConfiguration()
            {
                AuthoriseUrl = IsSandboxUser ? "https://test.salesforce.com/services/oauth2/authorize" : "https://login.salesforce.com/services/oauth2/authorize",
                TokenUrl = IsSandboxUser ? "https://test.salesforce.com/services/oauth2/token" : "https://login.salesforce.com/services/oauth2/token",
                ClientID = SecurityService.DecyptValue(ConsumerKey),
                ClientSecret = SecurityService.DecyptValue(ConsumerSecret),
                RedirectPort = 50563,
                AccessToken = SecurityService.DecyptValue(AccessToken),
                RefreshToken = SecurityService.DecyptValue(RefreshToken),
                TokenExpires = TokenExpires,
                ServiceUrl = InstanceUrl,
                EnableTrace = TraceEnabled,
                PKCE = new OAuth.OAuthConfigurationPKCE()
            };
        }

        public string GetOAuthAuthoriseUrl(OAuth.OAuthConfiguration configuration, string redirectUrl)
        {
            // Client ID and redirect URL are escaped before being placed in the query string, and
            // prompt=consent asks for the consent screen on each authorisation.
            return $"{configuration.AuthoriseUrl}?client_id={Utility.EscapeUriString(configuration.ClientID)}&response_type=code&prompt=consent&redirect_uri={Utility.EscapeUriString(redirectUrl)}";
        }

        public IDictionary<string, string> GetOAuthTokenParameters(OAuth.OAuthConfiguration configuration, string code, string redirectUrl)
        {
            return _oauthOperation.GetDefaultAuthorizationCodeFlowTokenParameters(configuration, code, redirectUrl);
        }

        public IDictionary<string, string> GetOAuthRefreshTokenParameters(OAuth.OAuthConfiguration configuration)
        {
            return _oauthOperation.GetDefaultRefreshTokenFlowTokenParameters(configuration);
        }

        /// <summary>
        /// Called with a token endpoint response; the default update runs first so the new access
        /// token is in the configuration before the API discovery request uses it.
        /// </summary>
        public void UpdateOAuthConfigurationFromResponse(OAuth.OAuthConfiguration configuration, IDictionary<string, object> response)
        {
            // Default Update
            _oauthOperation.UpdateDefaultTokenResponse(configuration, response);

            //Instance Url
            configuration.ServiceUrl = DataSchemaTypeConverter.ConvertTo<string>(response["instance_url"]);

            //Discover API
            var request = new HttpWebRequestHelper();
            request.SetAuthorizationHeader(configuration.AccessToken);

            var versions = request.GetRequestAsJson($"{configuration.ServiceUrl}{"/services/data"}");
            // The last element of the returned version array becomes ApiVersion; an empty array
            // would make Last throw.
            ApiVersion = versions.Last()["url"].ToObject<string>();
        }

        /// <summary>
        /// Copies the token state and service URL onto the reader, then writes the connection
        /// fields to the registry entry held from InitializeFromRegistry.
        /// </summary>
        public void UpdateOAuthConfiguration(OAuth.OAuthConfiguration configuration)
        {
            AccessToken = configuration.AccessToken;
            RefreshToken = configuration.RefreshToken;
            TokenExpires = configuration.TokenExpires;
            InstanceUrl = configuration.ServiceUrl;

            // Update Registry
            UpdateRegistry(_registryProvider, RegistryKey, GetRegistryInitializationParameters());
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK; _dialog is cleared after disposal so
        /// later CloseMe and CancelMe calls do nothing.
        /// </summary>
        public bool ShowDialog(string url)
        {
            var res = false;
            using (_dialog = new OAuthWebConnection(url))
            {
                res = _dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
            }
            _dialog = null;
            return res;
        }

        /// <summary>
        /// Does nothing when no dialog is open.
        /// </summary>
        public void CloseMe()
        {
            _dialog?.CloseMe();
        }

        public void CancelMe()
        {
            _dialog?.CancelMe();
        }
    }

    /// <summary>
    /// Property-grid view used when a registry key is set; every property reads and writes the
    /// wrapped reader, and this view marks InstanceUrl and IsSandboxUser read-only and gives Query
    /// a multi-line editor.
    /// </summary>
    public class SalesforceQueryDataSourceReaderWithRegistry : DataReaderRegistryView<SalesforceQueryDataSourceReader>
    {
        // #7 - Registry Key
        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey
        {
            get => _reader.RegistryKey;
            set => _reader.RegistryKey = value;
        }

        [Category("Connection"), Description("Salesforce Instance Url"), ReadOnly(true)]
        public string InstanceUrl
        {
            get => _reader.InstanceUrl;
            set => _reader.InstanceUrl = value;
        }

        [Browsable(false)]
        public string ConsumerKey
        {
            get => _reader.ConsumerKey;
            set => _reader.ConsumerKey = value;
        }

        [Browsable(false)]
        public string ConsumerSecret
        {
            get => _reader.ConsumerSecret;
            set => _reader.ConsumerSecret = value;
        }

        [Category("Connection"), ReadOnly(true), Description("Connect to Sandbox Login URL.")] 
        public bool IsSandboxUser
        {
            get => _reader.IsSandboxUser;
            set => _reader.IsSandboxUser = value;
        }

        [Category("SOQL"), Description("The SOQL WHERE condition to append to the SELECT Query."), Editor(typeof(MultiLineEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Query
        {
            get => _reader.Query;
            set => _reader.Query = value;
        }

        [Category("API"), ReadOnly(true), Description("Salesforce API Version that DataSync is connected to.")]
        public string ApiVersion
        {
            get => _reader.ApiVersion;
            set => _reader.ApiVersion = value;
        }

        [Category("API"), ReadOnly(true), Description("API call limit information from Salesforce.")]
        public string ApiInfo
        {
            get => _reader.ApiInfo;
            set => _reader.ApiInfo = value;
        }

        [Description("Enable HTTP Request Tracing"), Category("Debug")]
        public bool TraceEnabled
        {
            get => _reader.TraceEnabled;
            set => _reader.TraceEnabled = value;
        }

        [Category("Connection"), Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling
        {
            get => _reader.DateTimeHandling;
            set => _reader.DateTimeHandling = value;
        }

        public SalesforceQueryDataSourceReaderWithRegistry(SalesforceQueryDataSourceReader reader) : base(reader)
        {
        }
    }

    /// <summary>
    /// Orders schema items with the primary key column first and the rest by column name in
    /// current-culture order.
    /// </summary>
    internal class SortByName : IComparer<DataSchemaItem>
    {
        private string PrimaryKey { get; }

        public SortByName(string primaryKey)
        {
            PrimaryKey = primaryKey;
        }

        /// <summary>
        /// For example, with key "Id" the names Name, Id, Amount sort as Id, Amount, Name; the key
        /// match is ordinal and case-sensitive, so "id" is not treated as the key.
        /// </summary>
        public int Compare(DataSchemaItem x, DataSchemaItem y)
        {
            if (PrimaryKey.Equals(x?.ColumnName)) 
            {
                if (PrimaryKey.Equals(y?.ColumnName)) 
                {
                    return 0;
                }
            }

            if (PrimaryKey.Equals(x?.ColumnName)) 
            {
                return -1;
            }

            if (PrimaryKey.Equals(y?.ColumnName))
            {
                return 1;
            }

            // A null item or null column name compares as null, which string.Compare sorts before
            // any non-null name.
            return string.Compare(x?.ColumnName, y?.ColumnName, StringComparison.CurrentCulture);
        }
    }
}
