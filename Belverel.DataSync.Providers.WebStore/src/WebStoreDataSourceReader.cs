/*
 * Reads rows from a named list on a remote HTTP JSON API and can create, truncate and update those
 * lists, acting as a sync provider with property-grid setup, connection-library entries, lookups
 * and blob downloads. GetDefaultDataSchema fetches the list's columns and also fills in the key
 * column, blob templates and any unset batch sizes from the server, so GetDataTable and GetWriter
 * see those values only after it has run. Every request goes through the shared helper field,
 * which SetCredentials prepares for the chosen AuthenticationType right before each call. Settings
 * round-trip through Initialize and GetInitializationParameters, and the connection-only subset
 * through InitializeFromRegistry and GetRegistryInitializationParameters. OAuth token refreshes
 * come back through UpdateOAuthConfiguration, which stores them encrypted and writes them to the
 * registry entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.OAuth;
using Belverel.DataSync.Providers.UI.TypeEditors;
using Belverel.DataSync.Providers.WebStore.TypeConverters;
using Belverel.DataSync.Providers.WebStore.TypeEditors;
using CredentialsTypeEditor = Belverel.DataSync.Providers.WebStore.TypeEditors.CredentialsTypeEditor;

namespace Belverel.DataSync.Providers.WebStore
{
    [ProviderInfo(Name = "Belverel Ouvvi App", Description = "Read/Write items from Belverel Ouvvi App API", Group = "Belverel", SortKey = 1500)]
    public class WebStoreDataSourceReader : DataReaderOAuth2ProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceLookup, IOAuthWebConnection, IDataSourceRegistryView
    {
        /// <summary>
        /// Created on the first DisplayConfigurationUI call and reused afterwards, so later calls
        /// show the same property grid and the same ConnectionProperties wrapper.
        /// </summary>
        private ConnectionInterface _connectionIf;
        /// <summary>
        /// Set only while ShowDialog is blocking, so CloseMe and CancelMe can reach the open
        /// window; outside that it is null and those calls do nothing.
        /// </summary>
        private Belverel.DataSync.Providers.UI.OAuth.OAuthWebConnection _dialog;

        /// <summary>
        /// Assigned only in InitializeFromRegistry; UpdateOAuthConfiguration passes it on to
        /// UpdateRegistry.
        /// </summary>
        IDataSourceRegistryProvider _registryProvider;

        [Category("Authentication")]
        [Description("The username used to connect to Belverel WorkStream.")]
        [Editor(typeof(CredentialsTypeEditor), typeof(UITypeEditor))]
        public string Username { get; set; }

        /// <summary>
        /// Read through SecurityService.DecyptValue wherever it serves as a credential or client
        /// secret, and passed through SecurityService.EncryptValue when written out as a parameter.
        /// </summary>
        [Browsable(false)]
        public string Password { get; set; }

        /// <summary>
        /// Held in the form produced by SecurityService.EncryptValue in UpdateOAuthConfiguration,
        /// and decrypted only in GetOAuthConfiguration.
        /// </summary>
        [Browsable(false)]
        public string AccessToken { get; set; }

        [Browsable(false)]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Selects the branch in SetCredentials: Default and Oauth have their own branches, and any
        /// other value gets a Basic header.
        /// </summary>
        [Category("Authentication")]
        [Description("The type of Authentication to use.")]
        public WebStoreAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Base address for every call: requests append /list/..., blob paths are combined onto it,
        /// and GetOAuthConfiguration keeps only its scheme and server.
        /// </summary>
        [Description("Belverel Web API Service URL")]
        [Category("Connection")]
        [ProviderCacheSetting(Name = "WebStoreDataSourceReader.Url")]
        public string Url { get; set; }

        /// <summary>
        /// Inserted as a path segment into the request URLs exactly as given.
        /// </summary>
        [Description("Belverel List Name")]
        [Category("Connection")]
        [TypeConverter(typeof(ListTypeConverter))]
        public string ListName { get; set; }

        /// <summary>
        /// When false, GetDefaultDataSchema drops every column the server flags as System.
        /// </summary>
        [Description("Include System Columns in Schema")]
        [Category("Options")]
        public bool IncludeSystem { get; set; }

        /// <summary>
        /// Page size for the paged read and chunk size for the keyed read; 0 means not set, and
        /// GetDefaultDataSchema then replaces it with the server's value or 1000.
        /// </summary>
        [Description("Maximum items in a Batch")]
        [Category("Settings")]
        public int ReadBatchSize { get; set; }

        /// <summary>
        /// 0 means not set and is replaced with the server's value or 50; GetWriter uses the batch
        /// writer only when this is above 1.
        /// </summary>
        [Description("Maximum items in a Batch")]
        [Category("Settings")]
        public int UpdateBatchSize { get; set; }

        /// <summary>
        /// Utc converts read DateTime values to universal time; any other value, Local or
        /// Unspecified, converts them to local time.
        /// </summary>
        [Category("Settings")]
        [Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling { get; set; }

        /// <summary>
        /// URL-encoded into the filter query parameter of the paged read; the keyed read does not
        /// send it.
        /// </summary>
        [Description("Filter Returned Items")]
        [Category("Settings")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Filter { get; set; }

        /// <summary>
        /// URL-encoded into the orderby query parameter of the paged read; the keyed read does not
        /// send it.
        /// </summary>
        [Description("Order Returned Items")]
        [Category("Settings")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Sort { get; set; }

        /// <summary>
        /// Always requested first and used to read each row's identifier; GetDefaultDataSchema
        /// overwrites it with the server's value when that is non-empty.
        /// </summary>
        [Description("List primary Key field for Updates")]
        [Category("Connection")]
        [ReadOnly(true)]
        public string UpdateKeyColumn { get; set; }

        /// <summary>
        /// A CLR type full name resolved with Type.GetType to convert identifiers; the default is
        /// System.Int32.
        /// </summary>
        [Description("List primary Key field data type")]
        [Category("Connection")]
        [ReadOnly(true)]
        public string UpdateKeyColumnDataType { get; set; }

        /// <summary>
        /// Template of {ColumnName} tokens; when set, GetFileName expands it and GetFilePath
        /// returns an empty path.
        /// </summary>
        [Description("Returns the Filename for the Blob content")]
        [Category("Connection")]
        [ReadOnly(true)]
        public string BlobNameColumnFormat { get; set; }

        /// <summary>
        /// Template of {ColumnName} tokens, relative to Url, that GetBlobData expands into the
        /// download address.
        /// </summary>
        [Description("Returns the URL to obtain the Blob data")]
        [Category("Connection")]
        [ReadOnly(true)]
        public string BlobUrlFormat { get; set; }

        [Description("Enable HTTP Request Tracing")]
        [Category("Debug")]
        public bool TraceEnabled { 
            // The flag lives on the shared helper, not on this object.
            get { return helper.TraceEnabled; } 
            set { helper.TraceEnabled = value; }
        }

        /// <summary>
        /// Shared by all calls on this instance; credentials are applied again before each use so
        /// that a token refreshed in between is picked up.
        /// </summary>
        HttpWebRequestHelper helper = new HttpWebRequestHelper();

        /// <summary>
        /// Starts at 1970-01-01, an instant long past; it is written with the round-trip "o" format
        /// and parsed back as UTC.
        /// </summary>
        [Browsable(false)]
        public DateTime TokenExpires { get;  set; } = new DateTime(1970, 1, 1);

        /// <summary>
        /// Initializes a new instance of the <see cref="WebStoreDataSourceReader"/> class.
        /// </summary>
        public WebStoreDataSourceReader()
        {
            SupportsIncrementalReconciliation = true;

            // Zero marks the batch sizes as not yet set, so GetDefaultDataSchema can fill them
            // from the server.
            UpdateBatchSize = 0;
            ReadBatchSize = 0;
            DateTimeHandling = DateTimeKind.Utc;
            // Fallback key column and type, used until the server schema or the parameters supply
            // others.
            UpdateKeyColumn = "WS_ID";
            UpdateKeyColumnDataType = typeof(int).FullName;
        }

        /// <summary>
        /// Gets the data table.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <returns></returns>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // Ensures Table Structure
            dt.AddIdentifierColumn(Type.GetType(UpdateKeyColumnDataType));
            // Set Credentials
            SetCredentials(helper);
            // Maps each source-side column name to its list column name for this side of the sync.
            var schema_map = new DataSchemaMapping(SchemaMap, this.Side);

            var columns = SchemaMap.GetIncludedColumns();

            // The server returns the next page number with each page and 0 after the last one; for
            // example, nextpage values 2, 3 and 0 make three requests.
            var page = 1;
            var readSize = ReadBatchSize;

            // Becomes true only when the table store answers ABORT.
            var fetch = false;

            // BUGFIX: In Case of duplicate Alias Columns being returned, only add them once.
            var processed_columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var list_columns = new System.Text.StringBuilder();
            // The key column always comes first, so every row carries its identifier even if the
            // key is not mapped.
            list_columns.AppendFormat("{0}", HttpUtility.UrlEncode(UpdateKeyColumn));

            foreach (var item in columns)
            {
                var columnName = schema_map.MapColumnToDestination(item);

                // Skipped because it is already the first entry.
                if (columnName.Equals(UpdateKeyColumn, StringComparison.OrdinalIgnoreCase))
                    continue;

                // The set ignores case, so mapped names "Title" and "title" are requested only
                // once.
                if (processed_columns.Contains(columnName))
                    continue;

                processed_columns.Add(columnName);

                list_columns.AppendFormat(",{0}", HttpUtility.UrlEncode(columnName));
            }

            // BUGFIX: In a Projection scenario, more than 10 Columns being requested can upset the 
            //         SQL Server Parser, So just request all columns instead.
            if (columns.Count > 10)
            {
                // The test counts included columns before duplicates are removed: 11 included
                // columns send "*" even if only 9 distinct names remain.
                list_columns = new StringBuilder("*");
            }

            do
            {
                // Column names were encoded one by one above, so the joined list goes in as it is;
                // "*" is sent unencoded.
                var result = helper.GetRequestAsJson($"{Url}/list/{ListName}?limit={readSize}&page={page}&filter={HttpUtility.UrlEncode(Filter)}&orderby={HttpUtility.UrlEncode(Sort)}&columns={list_columns.ToString()}");

                // Read before the rows are processed so the loop condition can use it.
                page = result["nextpage"].ToObject<int>();

                foreach (var item_row in result["data"])
                {
                    // AddWithIdentifier calls the lambda for each mapped column and takes the
                    // converted identifier; an ABORT result ends the whole read.
                    if (dt.Rows.AddWithIdentifier(schema_map, columns, (item, columnName) =>
                    {
                        // A property missing from the row becomes a null value.
                        if (item_row[columnName] == null) 
                            return null;

                        // DateTime columns are converted and then shifted per DateTimeHandling; if
                        // the conversion yields null, the code falls through to the raw value
                        // below.
                        if (item.DataType == typeof(DateTime))
                        {
                            var dateValue = DataSchemaTypeConverter.ConvertTo<DateTime?>(item_row[columnName].ToObject<object>());

                            if (dateValue.HasValue)
                            {
                                return DateTimeHandling == DateTimeKind.Utc ? dateValue.Value.ToUniversalTime() : dateValue.Value.ToLocalTime();
                            }
                        }

                        // Other types are returned as the plain object Json.NET gives; a missing
                        // key property converts default(int), 0, to the key type.
                        return item_row[columnName].ToObject<object>();
                    }, DataSchemaTypeConverter.ConvertTo(item_row[UpdateKeyColumn] != null ? item_row[UpdateKeyColumn].ToObject<object>() : default(int), Type.GetType(UpdateKeyColumnDataType))) == DataTableStore.ABORT)
                    {
                        // Returning here stops the paging at once, and the current page's
                        // remaining rows are not added.
                        fetch = true;
                        return dt;
                    }
                }
            } while (!fetch && page > 0);

            return dt;
        }

        /// <summary>
        /// Gets the data table.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="keyset">The keyset.</param>
        /// <returns></returns>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            // Composite keys go to the base implementation; only single-column keysets use the /in
            // endpoint below.
            if (keyset.IsCompositeKeySet)
                return base.GetDataTable(dt, keyset);

            // Ensures Table Structure
            dt.AddIdentifierColumn(Type.GetType(UpdateKeyColumnDataType));
            // Set Credentials
            SetCredentials(helper);
            // Same mapping, de-duplication and column list as the paged read above.
            var schema_map = new DataSchemaMapping(SchemaMap, this.Side);

            // BUGFIX: In Case of duplicate Alias Columns being returned, only add them once.
            var processed_columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var includedColumns = SchemaMap.GetIncludedColumns();

            var list_columns = new System.Text.StringBuilder();
            list_columns.AppendFormat("{0}", HttpUtility.UrlEncode(UpdateKeyColumn));

            foreach (var item in includedColumns)
            {
                var columnName = schema_map.MapColumnToDestination(item);

                if (columnName.Equals(UpdateKeyColumn, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (processed_columns.Contains(columnName))
                    continue;

                processed_columns.Add(columnName);

                list_columns.AppendFormat(",{0}", columnName);
            }

            // BUGFIX: In a Projection scenario, more than 10 Columns being requested can upset the 
            //         SQL Server Parser, So just request all columns instead.
            if (includedColumns.Count > 10)
            {
                // As in the paged read, more than 10 included columns, counted before duplicates
                // are removed, switch the request to "*".
                list_columns = new StringBuilder("*");
            }

            // The keyset names a source-side column, so it is mapped so the server filters on the
            // list's own column.
            var selectKeyColumn = schema_map.MapColumnToDestination(keyset.KeyColumn);

            // Keys are split into groups of ReadBatchSize: 2,500 keys with a size of 1000 make
            // three POSTs of 1000, 1000 and 500 keys.
            foreach (var chunk in LinqHelper.ChunkList(keyset.KeyValues, ReadBatchSize))
            {
                // Serialized as the JSON body: the key values, the column to match on and the
                // column list.
                var post = new
                {
                    list = new List<object>(chunk),
                    column = selectKeyColumn,
                    columns = list_columns.ToString()
                };

                var result = helper.PostRequestAsJson(post, $"{Url}/list/{ListName}/in");

                foreach (var item_row in result["data"])
                {
                    if (dt.Rows.AddWithIdentifier(schema_map, includedColumns, (item, columnName) =>
                    {
                        if (item_row[columnName] == null)
                            return null;

                        if (item.DataType == typeof(DateTime))
                        {
                            var dateValue = DataSchemaTypeConverter.ConvertTo<DateTime?>(item_row[columnName].ToObject<object>());

                            if (dateValue.HasValue)
                            {
                                return DateTimeHandling == DateTimeKind.Utc ? dateValue.Value.ToUniversalTime() : dateValue.Value.ToLocalTime();
                            }
                        }

                        return item_row[columnName].ToObject<object>();
                    }, DataSchemaTypeConverter.ConvertTo(item_row[UpdateKeyColumn] != null ? item_row[UpdateKeyColumn].ToObject<object>() : default(int), Type.GetType(UpdateKeyColumnDataType))) == DataTableStore.ABORT)
                    {
                        // ABORT also skips every remaining chunk.
                        return dt;
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Gets the default map.
        /// </summary>
        /// <returns></returns>
        public override DataSchema GetDefaultMap()
        {
            // Builds a mapping from the full schema, GetDefaultDataSchema(true), leaving out the
            // six WS_ system columns by exact, case-sensitive display name.
            var dataSchema = new DataSchema();

            var defaultDataSchema = GetDefaultDataSchema(true);

            foreach (var column in defaultDataSchema.Map)
            {
                var colName = column.ColumnDisplayNameA;

                if (colName != "WS_ID"
                    && colName != "WS_UID"
                    && colName != "WS_Created"
                    && colName != "WS_Updated"
                    && colName != "WS_Modified"
                    && colName != "WS_Partition"
                    )
                {
                    dataSchema.Map.Add(column);
                }
            }

            return dataSchema;
        }

        /// <summary>
        /// Gets the default data schema.
        /// </summary>
        /// <returns></returns>
        public override DataSchema GetDefaultDataSchema()
        {
            // Also sets the instance's key, blob and batch settings, so calling it changes state
            // beyond the returned schema.
            SetCredentials(helper);

            var list = helper.GetRequestAsJson($"{Url}/list/{ListName}/schema");

            var schema = new DataSchema();

            foreach (var item in list["Columns"])
            {
                // Name serves as both column names; DataType is a CLR type name resolved by
                // Type.GetType, and Unique, AllowNull, MaxLength and ReadOnly come straight from
                // the response.
                var colDef = new DataSchemaItem(item["Name"].ToObject<string>(), item["Name"].ToObject<string>(), Type.GetType(item["DataType"].ToObject<string>()), item["Unique"].ToObject<bool>(), false, item["AllowNull"].ToObject<bool>(), item["MaxLength"].ToObject<int>())
                {
                    ReadOnly = item["ReadOnly"].ToObject<bool>()
                };

                if (IncludeSystem)
                {
                    schema.Map.Add(colDef);
                }
                else
                {
                    // Without IncludeSystem, only columns whose System flag is not true are kept.
                    if (item["System"].ToObject<bool>() != true)
                        schema.Map.Add(colDef);
                }
            }

            // Server values win when non-empty; otherwise the current setting stays.
            UpdateKeyColumn = IfEmpty(list["UpdateKeyColumn"].ToObject<string>(), UpdateKeyColumn);
            UpdateKeyColumnDataType = IfEmpty(list["UpdateKeyColumnDataType"].ToObject<string>(), UpdateKeyColumnDataType);
            BlobNameColumnFormat = IfEmpty(list["BlobNameColumnFormat"].ToObject<string>(), BlobNameColumnFormat);
            BlobUrlFormat = IfEmpty(list["BlobUrlFormat"].ToObject<string>(), BlobUrlFormat);

            /*
             * Default Configuration and Schema Settings
             */

            if (list["Configuration"] != null)
            {
                var config = list["Configuration"];

                // Only unset sizes are filled, so configured values win. For example, with
                // Configuration {ReadBatchSize: 500} and both sizes 0, ReadBatchSize becomes 500
                // and UpdateBatchSize becomes 50, because the missing key yields null.
                if (UpdateBatchSize == 0)
                    UpdateBatchSize = config["UpdateBatchSize"]?.ToObject<int>() ?? 50;

                if (ReadBatchSize == 0)
                    ReadBatchSize = config["ReadBatchSize"]?.ToObject<int>() ?? 1000;
            }
            else
            {
                if (UpdateBatchSize == 0)
                    UpdateBatchSize = 50;

                if (ReadBatchSize == 0)
                    ReadBatchSize = 1000;
            }

            return schema;
        }

        /// <summary>
        /// Gets the schema tables.
        /// </summary>
        /// <returns></returns>
        public List<string> GetSchemaTables()
        {
            // The /list response is enumerated as an array, and each element's ToString is taken
            // as one list name.
            var list = new List<string>();

            // Set Credentials
            SetCredentials(helper);

            // Call WebStore to get the items
            foreach (var item in helper.GetRequestAsJson($"{Url}/list"))
                list.Add(item.ToString());

            return list;
        }

        /// <summary>
        /// Configures the helper it is given, which is the shared field or, from
        /// GetWebRequestHelper, a copy.
        /// </summary>
        internal void SetCredentials(HttpWebRequestHelper helper)
        {
            if (AuthenticationType == WebStoreAuthenticationType.Default)
            {
                // Default with no username uses default credentials plus
                // WebCredentials.Credentials; with a username it builds a NetworkCredential from
                // the decrypted password.
                if (string.IsNullOrEmpty(Username))
                {
                    helper.UseDefaultCredentials = true;
                    helper.Credentials = WebCredentials.Credentials;
                }
                else
                {
                    helper.Credentials = new System.Net.NetworkCredential(Username, SecurityService.DecyptValue(Password));
                }
            }
            else if (AuthenticationType == WebStoreAuthenticationType.Oauth)
            {
                // Passes this object, which implements IOAuthWebConnection through ShowDialog,
                // CloseMe and CancelMe below.
                BeginOAuthAuthorize(this);

                // Check and Refresh Token Automatically
                var configuration = OAuthOperation.AuthorizeOrRefreshToken();

                // The access token from the returned configuration becomes the request's
                // authorization header.
                helper.SetAuthorizationHeader(configuration.AccessToken);
            }
            else
            {
                // BasicAuth gets a Basic header built from Username and the decrypted Password.
                helper.SetBasicAuthHeader(Username, SecurityService.DecyptValue(Password));
            }
        }

        /// <summary>
        /// Initializes DataReader using the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var item in parameters)
            {
                // Recording each config key lets GetInitializationParameters emit it again through
                // GetConfigKey.
                AddConfigKey(item.Name, item.ConfigKey);

                // Unknown names are ignored, and settings missing from the list keep their current
                // values.
                switch (item.Name)
                {
                    case "RegistryKey":
                        RegistryKey = item.Value;
                        break;
                    case "Url":
                        Url = item.Value;
                        break;
                    case "ListName":
                        ListName = item.Value;
                        break;
                    case "UpdateKeyColumn":
                        // Empty values keep the current default instead of clearing it.
                        UpdateKeyColumn = IfEmpty(item.Value, UpdateKeyColumn);
                        break;
                    case "UpdateKeyColumnDataType":
                        UpdateKeyColumnDataType = IfEmpty(item.Value, UpdateKeyColumnDataType);
                        break;
                    case "BlobNameColumnFormat":
                        BlobNameColumnFormat = IfEmpty(item.Value, BlobNameColumnFormat);
                        break;
                    case "BlobUrlFormat":
                        BlobUrlFormat = IfEmpty(item.Value, BlobUrlFormat);
                        break;
                    case "AuthenticationType":
                        // Case-insensitive parse; an unrecognised value leaves the current type.
                        if (Enum.TryParse<WebStoreAuthenticationType>(item.Value, true, out var r1))
                            AuthenticationType = r1;
                        break;
                    case "Username":
                        Username = item.Value;
                        break;
                    case "Password":
                        Password = item.Value;
                        break;
                    case "AccessToken":
                        AccessToken = item.Value;
                        break;
                    case "RefreshToken":
                        RefreshToken = item.Value;
                        break;
                    case "TokenExpires":
                        // Parsed by the current culture and stored as UTC to match the "o" output.
                        if (DateTime.TryParse(item.Value, out var r2))
                            TokenExpires = r2.ToUniversalTime();
                        break;
                    case "UpdateBatchSize":
                        if (int.TryParse(item.Value, out var r3))
                            UpdateBatchSize = r3;
                        break;
                    case "ReadBatchSize":
                        if (int.TryParse(item.Value, out var r4))
                            ReadBatchSize = r4;
                        break;
                    case "IncludeSystem":
                        if (bool.TryParse(item.Value, out var r5))
                            IncludeSystem = r5;
                        break;
                    case "DateTimeHandling":
                        // Unlike the other enum and number cases, this uses Enum.Parse, which
                        // throws on an unrecognised value.
                        DateTimeHandling = (DateTimeKind)Enum.Parse(typeof(DateTimeKind), item.Value, true);
                        break;
                    case "Filter":
                        Filter = item.Value;
                        break;
                    case "Sort":
                        Sort = item.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the initialization parameters.
        /// </summary>
        /// <returns></returns>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            // Mirrors Initialize: numbers and booleans use the invariant culture, secrets go
            // through EncryptValue, and the token entries carry no config key.
            return new List<ProviderParameter>()
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("Url", Url, GetConfigKey("Url")),
                new ProviderParameter("ListName", ListName, GetConfigKey("ListName")),
                new ProviderParameter("UpdateKeyColumn", UpdateKeyColumn, GetConfigKey("UpdateKeyColumn")),
                new ProviderParameter("UpdateKeyColumnDataType", UpdateKeyColumnDataType, GetConfigKey("UpdateKeyColumnDataType")),
                new ProviderParameter("BlobNameColumnFormat", BlobNameColumnFormat, GetConfigKey("BlobNameColumnFormat")),
                new ProviderParameter("BlobUrlFormat", BlobUrlFormat, GetConfigKey("BlobUrlFormat")),
                new ProviderParameter("IncludeSystem", IncludeSystem.ToString(CultureInfo.InvariantCulture), GetConfigKey("IncludeSystem")),
                new ProviderParameter("Filter", Filter, GetConfigKey("Filter")),
                new ProviderParameter("Sort", Sort, GetConfigKey("Sort")),
                new ProviderParameter("AuthenticationType", AuthenticationType.ToString(), GetConfigKey("AuthenticationType")),
                new ProviderParameter("Username", Username, GetConfigKey("Username")),
                new ProviderParameter("Password", SecurityService.EncryptValue(Password), GetConfigKey("Password")),
                new ProviderParameter("AccessToken", SecurityService.EncryptValue(AccessToken)),
                new ProviderParameter("RefreshToken", SecurityService.EncryptValue(RefreshToken)),
                new ProviderParameter("TokenExpires", TokenExpires.ToString("o")),
                new ProviderParameter("UpdateBatchSize", UpdateBatchSize.ToString(CultureInfo.InvariantCulture), GetConfigKey("UpdateBatchSize")),
                new ProviderParameter("ReadBatchSize", ReadBatchSize.ToString(CultureInfo.InvariantCulture), GetConfigKey("ReadBatchSize")),
                new ProviderParameter("DateTimeHandling", DateTimeHandling.ToString(), GetConfigKey("DateTimeHandling")),
            };
        }

        /// <summary>
        /// Gets the writer.
        /// </summary>
        /// <returns></returns>
        public override IDataSourceWriter GetWriter()
        {
            // BUGFIX: Allow a Connection to stop Batch updates and use row by row automation to instead to support legacy WebStores
            if (UpdateBatchSize > 1)
                return new WebStoreDataSourceWriter() { SchemaMap = SchemaMap };

            // An UpdateBatchSize of 0 or 1 picks the row-by-row writer; 50, for example, picks the
            // batch writer.
            return new WebStoreAutomationDataSourceWriter() { SchemaMap = SchemaMap };
        }

        /// <summary>
        /// Gets the lookup table.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="columns">The columns.</param>
        /// <returns></returns>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            // A separate reader configured from the lookup source, falling back to this one's
            // settings. ListName defaults to the source name, Filter and Sort default to empty,
            // IncludeSystem defaults to true, and UpdateBatchSize stays 0.
            var webHelper = new WebStoreDataSourceReader()
            {
                Url = source.Config.ContainsKey("Url") ? source.Config["Url"] : Url,
                ListName = source.Config.ContainsKey("ListName") ? source.Config["ListName"] : source.Name,
                UpdateKeyColumn = source.Config.ContainsKey("UpdateKeyColumn") ? source.Config["UpdateKeyColumn"] : UpdateKeyColumn,
                Filter = source.Config.ContainsKey("Filter") ? source.Config["Filter"] : string.Empty,
                Sort = source.Config.ContainsKey("Sort") ? source.Config["Sort"] : string.Empty,
                IncludeSystem = !source.Config.ContainsKey("IncludeSystem") || DataSchemaTypeConverter.ConvertTo<bool>(source.Config["IncludeSystem"]),
                ReadBatchSize = source.Config.ContainsKey("ReadBatchSize") ? DataSchemaTypeConverter.ConvertTo<int>(source.Config["ReadBatchSize"]) : ReadBatchSize,
                DateTimeHandling = source.Config.ContainsKey("DateTimeHandling") ? (DateTimeKind)Enum.Parse(typeof(DateTimeKind), source.Config["DateTimeHandling"], true) : DateTimeHandling,
                AuthenticationType = source.Config.ContainsKey("AuthenticationType") ? (WebStoreAuthenticationType)Enum.Parse(typeof(WebStoreAuthenticationType), source.Config["AuthenticationType"], true) : AuthenticationType,
                Username = source.Config.ContainsKey("Username") ? source.Config["Username"] : Username,
                Password = source.Config.ContainsKey("Password") ? source.Config["Password"] : Password,
            };

            // The services are passed on so the new reader can decrypt credentials and handle
            // tokens.
            webHelper.Initialize(this.TokenStoreService);
            webHelper.Initialize(this.SecurityService);

            // Besides the columns, this fills the new reader's key column and batch sizes.
            var defaultSchema = webHelper.GetDefaultDataSchema();
            webHelper.SchemaMap = new DataSchema();

            // Keeps only requested columns by exact, case-sensitive display name, in schema order,
            // adding a copy for each match.
            foreach (var item in defaultSchema.Map)
            {
                foreach (var col in columns)
                {
                    if (item.ColumnDisplayNameA.Equals(col))
                    {
                        webHelper.SchemaMap.Map.Add(item.Copy());
                    }
                }
            }

            return webHelper.GetDataTable();
        }

        public void DisplayConfigurationUI(IntPtr parent)
        {
            // The handle is resolved to its WinForms control, and the connection editor is docked
            // inside it to fill it.
            var original = System.Windows.Forms.Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = original.Font;
            _connectionIf.Size = new System.Drawing.Size(original.Width, original.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            // Added on every call; the same control instance is reused each time.
            original.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            try
            {
                // URL and list name are checked before any network call is made.
                if (string.IsNullOrEmpty(Url))
                    throw new ArgumentException("You must specify a valid WorkStream URL.");

                if (string.IsNullOrEmpty(ListName))
                    throw new ArgumentException("You must specify a valid List Name.");

                // A live schema fetch that proves the connection works; as a side effect it
                // updates the key, blob and batch settings.
                GetDefaultDataSchema();

                return true;
            }
            catch (Exception e)
            {
                // Any failure, from the checks or the request, is shown as its message and ends
                // with false.
                MessageBox.Show(e.Message, "WebStore Reader", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return false;
        }


        public IDataSourceReader GetReader()
        {
            // The reader acts as its own setup object and returns itself.
            return this;
        }

        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            // Kept so UpdateOAuthConfiguration can write refreshed tokens back later.
            _registryProvider = provider;

            // Only connection-level values are read from the entry; list, key and batch settings
            // stay as they are, and a missing entry changes nothing.
            var item = provider.Get(RegistryKey);

            if (item != null)
            {
                foreach (var p in item.Parameters)
                {
                    switch (p.Name)
                    {
                        case "Url":
                            Url = p.Value;
                            break;
                        case "AuthenticationType":
                            if (Enum.TryParse<WebStoreAuthenticationType>(p.Value, true, out var r1))
                                AuthenticationType = r1;
                            break;
                        case "Username":
                            Username = p.Value;
                            break;
                        case "Password":
                            Password = p.Value;
                            break;
                        case "AccessToken":
                            AccessToken = p.Value;
                            break;
                        case "RefreshToken":
                            RefreshToken = p.Value;
                            break;
                        case "TokenExpires":
                            if (DateTime.TryParse(p.Value, out var r2))
                                TokenExpires = r2.ToUniversalTime();
                            break;
                    }
                }
            }
        }

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            // The same connection-only subset that InitializeFromRegistry reads back.
            return new List<ProviderParameter>()
            {
                new ProviderParameter("Url", Url, GetConfigKey("Url")),
                new ProviderParameter("AuthenticationType", AuthenticationType.ToString(), GetConfigKey("AuthenticationType")),
                new ProviderParameter("Username", Username, GetConfigKey("Username")),
                new ProviderParameter("Password", SecurityService.EncryptValue(Password), GetConfigKey("Password")),
                new ProviderParameter("AccessToken", SecurityService.EncryptValue(AccessToken)),
                new ProviderParameter("RefreshToken", SecurityService.EncryptValue(RefreshToken)),
                new ProviderParameter("TokenExpires", TokenExpires.ToString("o"))
            };
        }

        public object GetRegistryInterface()
        {
            // Without a registry key this object serves directly; with one, it is wrapped.
            if (string.IsNullOrEmpty(RegistryKey))
                return this;

            return new WebStoreDataSourceReaderWithRegistry(this);
        }

        public override string GetFileName(DataCompareItem item, int index)
        {
            if (string.IsNullOrEmpty(BlobNameColumnFormat))
                return base.GetFileName(item, index);

            // Tokens come from the source row's after-values, and the converted identifier
            // overrides any row value under the key column's name.
            var tokens = DataCompareItemToDictionary(item);
            tokens[UpdateKeyColumn] = DataSchemaTypeConverter.ConvertTo<string>(item.GetSourceIdentifier<object>());

            // For example, "{Title}.pdf" with Title "Report" gives "Report.pdf".
            return ExpandTokens(BlobNameColumnFormat, tokens);
        }

        public override string GetFilePath(DataCompareItem item, int index)
        {
            if (string.IsNullOrEmpty(BlobNameColumnFormat))
                return base.GetFilePath(item, index);

            // With a name template set, the expanded name alone is the file path, with no folder.
            return string.Empty;
        }

        public override byte[] GetBlobData(DataCompareItem item, int index)
        {
            if (string.IsNullOrEmpty(BlobUrlFormat))
                return base.GetBlobData(item, index);

            var tokens = DataCompareItemToDictionary(item);
            // The template is expanded, split on '/', and each segment escaped before being
            // rejoined, so slashes stay separators: "files/{WS_ID}/{Name}" with id 7 and Name "a
            // b.txt" becomes files/7/a%20b.txt under Url.
            tokens[UpdateKeyColumn] = DataSchemaTypeConverter.ConvertTo<string>(item.GetSourceIdentifier<object>());

            // URL Encode File and Folder name segment(s)
            var format = Utility.CombineWebPath(Url, string.Join("/", ExpandTokens(BlobUrlFormat, tokens).Split('/').Select(segment => Uri.EscapeDataString(segment))));

            try
            {
                // Credentials are applied before the download, then the whole stream is buffered
                // into memory and returned as bytes.
                SetCredentials(helper);

                using (var blobStream = helper.OpenReadStream(format))
                using (var ms = new MemoryStream())
                {
                    blobStream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch (System.Net.WebException webex)
            {
                // Only WebException is wrapped, with the URL and full exception text; other
                // exceptions pass through unchanged.
                throw new ApplicationException($"Error Downloading '{format}', [{webex}]", webex);
            }
        }

        /// <summary>
        /// Creates a cloned HttpWebRequestHelper for external usage.
        /// </summary>
        /// <returns></returns>
        public bool ShowDialog(string url)
        {
            // Opens a modal OAuth window on the given URL and returns true only for an OK result;
            // _dialog refers to it only while it is open.
            bool result;
            using (_dialog = new Belverel.DataSync.Providers.UI.OAuth.OAuthWebConnection(url))
            {
                result = _dialog.ShowDialog() == DialogResult.OK;
            }
            _dialog = null;
            return result;
        }

        public void CloseMe()
        {
            // Forwards to the open dialog, if any.
            _dialog?.CloseMe();
        }

        public void CancelMe()
        {
            // Forwards to the open dialog, if any.
            _dialog?.CancelMe();
        }

        public HttpWebRequestHelper GetWebRequestHelper()
        {
            // Gives callers an authenticated copy, leaving the shared helper's setup untouched.
            var webHelper = helper.Copy();
            SetCredentials(webHelper);
            return webHelper;
        }

        /// <summary>
        /// Creates the list.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="schema">The schema.</param>
        /// <returns></returns>
        public bool CreateList(string name, DataSchema schema)
        {
            SetCredentials(helper);

            // Column names are made SQL-safe with EnsureSQLName, and types are sent as CLR full
            // names.
            var item = new
            {
                name = name,
                item = schema.Map.Select(column => new
                {
                    name = EnsureSQLName(column.ColumnDisplayNameA),
                    type = column.DataType.FullName, /* Type Full Name CLR Type */
                    length = column.Length,
                    allownull = column.AllowNull,
                    unique = column.Unique
                }).ToList()
            };

            // The name goes into the URL path as given; the response's Success flag becomes the
            // result.
            var result = helper.PostRequestAsJson(item, Url + "/list/" + name + "/create");

            var jobj = result.ToObject<WebStoreDefaultListResponse>();

            return jobj.Success;
        }

        /// <summary>
        /// Truncates the list.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public bool TruncateList(string name)
        {
            SetCredentials(helper);

            //This call no longer requires the Schema details (Normally stored in an Offline List table)
            var result = helper.PostRequestAsJson(null, Url + "/list/" + name + "/truncate");

            var jobj = result.ToObject<WebStoreDefaultListResponse>();

            return jobj.Success;
        }

        public bool UpdateSourceRow(string field, object value, object identity)
        {
            var items = new Dictionary<string, object>()
            {
                {  field, value }
            };

            // Wraps the one field in a dictionary for the overload below.
            return UpdateSourceRow(items, identity);
        }

        public bool UpdateSourceRow(Dictionary<string, object> fields, object identity)
        {
            // Writes the identifier into the caller's dictionary under the key column, converted
            // to the key type, so the row can be matched.
            fields[UpdateKeyColumn] = DataSchemaTypeConverter.ConvertTo(identity, Type.GetType(UpdateKeyColumnDataType));

            var post = new
            {
                list = new[]
                {
                    fields
                }
            };

            // PUT of a one-row list; the method returns true whenever this call returns.
            helper.PutRequestAsJson(post, helper.CombinePaths(Url, "list", ListName));

            return true;
        }

        /// <summary>
        /// Ensures the SQL name.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private string EnsureSQLName(string value)
        {
            // Each character that is not an ASCII letter, digit or underscore becomes an
            // underscore, so length is kept: "Order Date (UTC)" gives "Order_Date__UTC_", and an
            // empty input gives an empty result.
            var c_result = string.Empty;

            /*
Column Name Rules:
We simply perform a character map instead of a starting char and remaining chars as the following statement is only true if the column name is not delimited, 
however we do not wish to support that scenario.
             */

            foreach (var item in value.ToCharArray())
            {
                if ("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_".IndexOf(item) < 0)
                {
                    c_result += "_";
                }
                else
                {
                    c_result += item.ToString();
                }
            }

            return c_result;
        }

        /// <summary>
        /// Convert a DataCompareItem into a dictionary of Key Value Pairs for Token Replacement.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private Dictionary<string, string> DataCompareItemToDictionary(DataCompareItem item)
        {
            // Keys ignore case, so a later column with the same name overwrites an earlier one.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var columnItem in item.SourceRow)
            {
                result[columnItem.ColumnName] = DataSchemaTypeConverter.ConvertTo<string>(columnItem.AfterColumnValue);
            }

            return result;
        }

        /// <summary>
        /// Expand Tokens in the Supplied String
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="tokens">The Tokens to replace with.</param>
        /// <returns></returns>
        private string ExpandTokens(string format, Dictionary<string, string> tokens)
        {
            foreach (var item in tokens.Keys)
            {
                // Replace is case-sensitive, so the token must match the stored column name's
                // casing; tokens with no matching key stay in the text, and a null value removes
                // its token.
                format = format.Replace($"{{{item}}}", tokens[item]);
            }

            return format;
        }

        /// <summary>
        /// Return the String if not empty else returns defaultValue.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        private string IfEmpty(string value, string defaultValue)
        {
            // Treats both null and empty as missing.
            if (!string.IsNullOrEmpty(value))
                return value;

            return defaultValue;
        }

        /// <summary>
        /// Gets the OAuth configuration.
        /// </summary>
        /// <returns></returns>
        public override OAuthConfiguration GetOAuthConfiguration()
        {
            var uri = new Uri(Url).GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);

            var tokenUrl = helper.CombinePaths(uri, "oauth", "token");

            // Client-credentials grant: Username serves as the client ID and the decrypted
            // Password as the secret.
            return new OAuthConfiguration()
            {
                TokenUrl = tokenUrl,
                ClientID = Username,
                ClientSecret = SecurityService.DecyptValue(Password),
                GrantType = "client_credentials",
                AccessToken = SecurityService.DecyptValue(AccessToken),
                RefreshToken = SecurityService.DecyptValue(RefreshToken),
                TokenExpires = TokenExpires
            };
        }

        /// <summary>
        /// Updates the OAuth configuration.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public override void UpdateOAuthConfiguration(OAuthConfiguration configuration)
        {
            // Tokens are stored encrypted, then the connection subset is pushed to the registry
            // entry named by RegistryKey.
            AccessToken = SecurityService.EncryptValue(configuration.AccessToken);
            RefreshToken = SecurityService.EncryptValue(configuration.RefreshToken);
            TokenExpires = configuration.TokenExpires;

            DataReaderProviderBase.UpdateRegistry(_registryProvider, RegistryKey, GetRegistryInitializationParameters());
        }

        public RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            // Places these connections in their own group with world icons in the registry view.
            return new RegistryConnectionInfo()
            {
                GroupName = "Ouvvi Connections",
                ConnectionGroupImage = RegistryImageEnum.World,
                ConnectionImage = RegistryImageEnum.World
            };
        }

        public RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            // A folder node whose children come from GetSchemaTables and which carries
            // ParameterName "ListName"; building it makes a live /list request.
            var folderType = new RegistryFolderType()
            {
                DataType = Core.InstanceHelper.GetTypeNameString(GetType()),
                Image = RegistryImageEnum.Folder,
                Preview = true,
                ParameterName = "ListName"
            };


            folderType.AddFolderItems(GetSchemaTables());

            return new RegistryViewContainer(folderType, null);
        }

        public object GetRegistryViewConfigurationInterface()
        {
            // No view configuration interface is provided.
            return null;
        }
    }
}
