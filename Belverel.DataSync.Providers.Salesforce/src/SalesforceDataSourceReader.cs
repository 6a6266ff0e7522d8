using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.OAuth;
using Belverel.DataSync.Providers.UI.OAuth;
using Belverel.DataSync.Providers.Salesforce.TypeConverters;
using Newtonsoft.Json.Linq;

namespace Belverel.DataSync.Providers.Salesforce
{
    [ProviderInfo(Name="Salesforce Object",Group="Salesforce",Description="Connector for Salesforce.")]
    [DataTransformAssemblyReference(AssemblyReference= "Newtonsoft.Json.dll")]
    public class SalesforceDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceLookup, IDataSourceRegistry, IDataSourceRegistryView, IOAuthConfigurationService, IOAuthWebConnection
    {
        /// <summary>
        /// Configuration control, created on the first DisplayConfigurationUI call and reused on
        /// later calls.
        /// </summary>
        ConnectionInterface _connectionIf;
        /// <summary>
        /// Set by InitializeFromRegistry and used by UpdateOAuthConfiguration to write refreshed
        /// tokens back to the library entry; stays null if the reader was never initialized from
        /// the registry.
        /// </summary>
        IDataSourceRegistryProvider _registryProvider;
        /// <summary>
        /// Shared OAuth operation; GetConnection, GetObjectNames and the OAuth token callbacks all
        /// go through this one instance.
        /// </summary>
        private readonly OAuthAuthoriseOperation _oauthOperation;
        /// <summary>
        /// The OAuth dialog while ShowDialog is running, held so CloseMe and CancelMe can reach it;
        /// null when no dialog is open.
        /// </summary>
        OAuthWebConnection _dialog;

        [Browsable(false)]
        public string ConsumerKey { get; set; }

        [Browsable(false)]
        public string ConsumerSecret { get; set; }

        [Browsable(false)]
        public string AccessToken { get; set; }

        [Browsable(false)]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Defaults to the start of the Unix epoch, a point already past; saved in round-trip "o"
        /// format and converted to UTC when parsed back.
        /// </summary>
        public DateTime TokenExpires { get; set; } = new DateTime(1970, 1, 1);

        [Browsable(false)]
        public int RedirectPort { get; set; } = 50563;

        [Category("Connection")]
        [Description("Salesforce Instance Url")]
        public string InstanceUrl { get; set; }

        [Category("Connection")]
        [Description("Connect to Sandbox Login URL.")]
        public bool IsSandboxUser { get; set; }

        [TypeConverter(typeof(SalesforceObjectTypeConverter))]
        [Category("Connection")]
        [Description("Salesforce object to connect to.")]
        public string ObjectName { get; set; }

        [Category("Connection")]
        [Description("Number of records to return per Salesforce request in Incremental Mode.")]
        public int ReadBatchSize { get; set; }

        [Category("Connection")]
        [Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling { get; set; } = DateTimeKind.Local;

        [Category("SOQL")]
        [Description("The SOQL WHERE condition to append to the SELECT Query.")]
        public string QueryWhereCommand { get; set; }

        [Category("API")]
        [ReadOnly(true)]
        [Description("Salesforce API Version that DataSync is connected to.")]
        public string ApiVersion { get; set; }

        [Category("API")]
        [ReadOnly(true)]
        [Description("API call limit information from Salesforce.")]
        public string ApiInfo { get; set; }

        [Description("Enable HTTP Request Tracing")]
        [Category("Debug")]
        public bool TraceEnabled { get; set; }

        /// <summary>
        /// Create a new SalesforceDataSourceReader
        /// </summary>
        public SalesforceDataSourceReader()
        {
            // The reader passes itself twice, as both the configuration service and the web
            // connection, so the operation's token flows call back into this reader's OAuth
            // members.
            _oauthOperation = new OAuthAuthoriseOperation(this, this);
            ReadBatchSize = 100;
            ObjectName = "Account";
            // Advertises incremental reconciliation; the keyset GetDataTable overload supplies the
            // key-based reads it relies on.
            SupportsIncrementalReconciliation = true;
        }

        /// <summary>
        /// Get a DataTable of data from the reader
        /// </summary>
        /// <param name="dt">The DataTable definition to populate</param>
        /// <returns>DataTable with inner rows populated</returns>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // Rows are keyed by the Salesforce Id string, which is passed separately to
            // AddWithIdentifier for each record.
            dt.AddIdentifierColumn(typeof(string));
            
            // Maps schema columns to their Salesforce field names for this reader's Side; every
            // field name in the query and every record lookup uses the mapped name.
            var mapping = new DataSchemaMapping(SchemaMap, Side);
            var columns = SchemaMap.GetIncludedColumns();

            var sb = new StringBuilder();

            // Id is always selected first because each row needs it as its identifier, and a
            // mapped column named Id in any case is skipped so it is not selected twice; e.g.
            // columns Name and id give SELECT Id, Name.
            sb.AppendFormat("SELECT {0}", "Id");

            foreach (var column in columns)
            {
                var columnName = mapping.MapColumnToDestination(column);

                if (!columnName.Equals("Id", StringComparison.OrdinalIgnoreCase))
                {
                    sb.AppendFormat(", {0}", columnName);
                }

            }

            // e.g. ObjectName Account and condition IsDeleted = false give SELECT Id, Name FROM
            // Account WHERE IsDeleted = false.
            sb.AppendFormat(" FROM {0}", ObjectName);

            if (!String.IsNullOrEmpty(QueryWhereCommand))
            {
                sb.AppendFormat(" WHERE {0}", QueryWhereCommand);
            }

            var soql = sb.ToString();

            // A new connection is built for each call, and the token is authorized or refreshed at
            // this point.
            var conn = GetConnection();
            var client = new SalesforceClient(conn);

            var data = client.Query(soql);

            var aborted = false;
            // Each record is added through a lambda that reads the field by mapped name and
            // converts it; an ABORT result stops this page, and the flag also keeps the loop below
            // from fetching more pages.
            foreach (var itemRow in data["records"])
            {
                if (dt.Rows.AddWithIdentifier(mapping, columns, (item, columnName) => ConvertToDataType(itemRow[columnName], item), DataSchemaTypeConverter.ConvertTo<string>(itemRow["Id"])) == DataTableStore.ABORT)
                {
                    aborted = true;
                    break;
                }
            }

            {
                // Results come back in pages; on the last page nextRecordsUrl is missing or null,
                // and the null-conditional turns a missing property into null so the loop ends.
                var next = data["nextRecordsUrl"]?.ToObject<string>();

                while (!aborted && !string.IsNullOrEmpty(next))
                {
                    // Each continuation replaces data, so the next nextRecordsUrl is always read
                    // from the newest page.
                    data = client.QueryContinuation(next);

                    foreach (var itemRow in data["records"])
                    {
                        if (dt.Rows.AddWithIdentifier(mapping, columns, (item, columnName) => ConvertToDataType(itemRow[columnName], item), DataSchemaTypeConverter.ConvertTo<string>(itemRow["Id"])) == DataTableStore.ABORT)
                        {
                            aborted = true;
                            break;
                        }
                    }

                    next = data["nextRecordsUrl"]?.ToObject<string>();
                }
            }

            // Copied after all pages, so the values reflect the last response.
            ApiInfo = conn.ApiInfo;
            ApiVersion = conn.ApiVersion;

            return dt;
        }

        /// <summary>
        /// Get a DataTable of data from the reader
        /// </summary>
        /// <param name="dt">The DataTable definition to populate</param>
        /// <param name="keyset">A list of key values to select from the endpoint</param>
        /// <returns>DataTable with inner rows populated</returns>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            // Composite key sets go to the base implementation; only single-column keys are turned
            // into IN queries here.
            if (keyset.IsCompositeKeySet)
                return base.GetDataTable(dt, keyset);

            dt.AddIdentifierColumn(typeof(string));

            var mapping = new DataSchemaMapping(SchemaMap, Side);
            var columns = SchemaMap.GetIncludedColumns();

            var sb = new StringBuilder();

            sb.AppendFormat("SELECT {0}", "Id");

            foreach (var column in columns)
            {
                var columnName = mapping.MapColumnToDestination(column);

                if (!columnName.Equals("Id", StringComparison.OrdinalIgnoreCase))
                {
                    sb.AppendFormat(", {0}", columnName);
                }

            }

            sb.AppendFormat(" FROM {0}", ObjectName);

            // The key column is filtered by its mapped Salesforce name, as the selected columns
            // are.
            var keyColumn = mapping.MapColumnToDestination(keyset.KeyColumn);

            // Quoting depends on the data type of the first unique schema column: string wraps
            // every key in single quotes, and any other type writes keys bare, e.g. 42.
            var quote = SchemaMap.GetUniqueColumns().First().DataType == typeof(string) ? "'" : String.Empty;

            var conn = GetConnection();
            var client = new SalesforceClient(conn);

            var aborted = false;
            // KeyValues is cast to List<object> and split by ChunkList with ReadBatchSize, and
            // each chunk is sent as its own query.
            foreach (var keys in ((List<object>)keyset.KeyValues).ChunkList(ReadBatchSize))
            {
                // After an ABORT no further chunks are queried.
                if (aborted)
                    break;

                // Each chunk starts from a fresh copy of the shared SELECT ... FROM text, so WHERE
                // clauses don't pile up across chunks.
                var block = new StringBuilder(sb.ToString());
                var keyBlock = new StringBuilder();

                for (var index = 0; index < keys.Count; index++)
                {
                    if (index > 0)
                    {
                        keyBlock.Append(",");
                    }

                    // Keys are comma-separated and escaped before quoting; e.g. string keys a and
                    // O'Neil become 'a','O\'Neil'.
                    keyBlock.AppendFormat("{0}{1}{2}", quote, EscapeSoqlValue(keys[index], quote), quote);
                }

                // With a user condition the result is WHERE condition AND Key IN (...); without
                // one it is just WHERE Key IN (...).
                if (!String.IsNullOrEmpty(QueryWhereCommand))
                {
                    block.AppendFormat(" WHERE {0}", QueryWhereCommand);
                    block.AppendFormat(" AND {0} IN ({1})", keyColumn, keyBlock);
                }
                else
                {
                    block.AppendFormat(" WHERE {0} IN ({1})", keyColumn, keyBlock);
                }

                var soql = block.ToString();

                var data = client.Query(soql);

                foreach (var itemRow in data["records"])
                {
                    if (dt.Rows.AddWithIdentifier(mapping, columns, (item, columnName) => ConvertToDataType(itemRow[columnName], item), DataSchemaTypeConverter.ConvertTo<string>(itemRow["Id"])) == DataTableStore.ABORT)
                    {
                        aborted = true;
                        break;
                    }
                }
            }

            ApiInfo = conn.ApiInfo;
            ApiVersion = conn.ApiVersion;

            return dt;
        }

        /// <summary>
        /// Converts one record field to a CLR value: a missing field (null token) or a JSON null
        /// gives null, and only columns typed DateTime are adjusted for DateTimeHandling.
        /// </summary>
        private object ConvertToDataType(JToken token, DataSchemaItem item)
        {
            var value = token?.ToObject<object>();

            if (value != null && item.DataType == typeof(DateTime))
            {
                if (DateTimeHandling == DateTimeKind.Utc)
                {
                    // ToUniversalTime leaves a Utc value as it is and treats Unspecified as local
                    // time, while ToLocalTime below treats Unspecified as UTC.
                    value = DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToUniversalTime();
                }
                else if (DateTimeHandling == DateTimeKind.Local)
                {
                    value = DataSchemaTypeConverter.ConvertTo<DateTime>(value).ToLocalTime();
                }
            }

            return value;
        }

        /// <summary>
        /// Escapes only when the values are quoted, and null or unquoted values pass through
        /// unchanged. Backslashes are doubled before quotes are escaped, so the backslash added
        /// before a quote is not doubled again; e.g. a\b'c becomes a\\b\'c.
        /// </summary>
        private static object EscapeSoqlValue(object value, string quote)
        {
            if (string.IsNullOrEmpty(quote) || value == null)
                return value;

            return value.ToString().Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Get the Default Schema for the Reader
        /// </summary>
        /// <returns>The DataSchema</returns>
        public override DataSchema GetDefaultDataSchema()
        {
            var conn = GetConnection();
            var client = new SalesforceClient(conn);
            // Reads the object's field descriptions; each supplies the name, type and the unique,
            // nillable and updateable flags used below.
            var fields = client.GetFields(ObjectName);

            var map = new List<DataSchemaItem>();

            foreach (var item in fields)
            {
                var name = DataSchemaTypeConverter.ConvertTo<string>(item["name"]);
                var unique = DataSchemaTypeConverter.ConvertTo<bool>(item["unique"]);
                var nillable = DataSchemaTypeConverter.ConvertTo<bool>(item["nillable"]);
                var fieldType = DataSchemaTypeConverter.ConvertTo<string>(item["type"]);
                var updateable = DataSchemaTypeConverter.ConvertTo<bool>(item["updateable"]);

                // DataSync can't currently handle complex address field types.
                if (fieldType.Equals("address", StringComparison.OrdinalIgnoreCase))
                    continue;

                Type dataType;

                // Maps Salesforce field type names to CLR types; id fields are always marked
                // unique whatever their metadata says, and any type name not listed falls back to
                // string.
                switch (fieldType)
                {
                    case "id":
                        dataType = typeof(string);
                        unique = true;
                        break;

                    case "int":
                        dataType = typeof(Int32);
                        break;

                    case "boolean":
                        dataType = typeof(Boolean);
                        break;

                    case "datetime":
                        dataType = typeof(DateTime);
                        break;

                    case "double":
                        dataType = typeof(double);
                        break;

                    case "date":
                        dataType = typeof(Date);
                        break;

                    default:
                        dataType = typeof(string);
                        break;
                }

                // Fields that cannot be updated are marked ReadOnly, and nillable carries over
                // from the field metadata.
                map.Add(new DataSchemaItem(name, dataType, unique, false, nillable)
                {
                    ReadOnly = !updateable,
                });
            }

            var schema = new DataSchema();

            // Sorted with SortByName given "Id" before being added to the schema.
            map.Sort(new SortByName("Id"));
            schema.Map.AddRange(map);

            // Schema loads also refresh the API info and version shown in the property grid.
            ApiInfo = conn.ApiInfo;
            ApiVersion = conn.ApiVersion;

            return schema;
        }

        /// <summary>
        /// Gets the values for an initalization file to save the state.
        /// </summary>
        /// <returns>A List of ProviderParameter items</returns>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            // Credentials and tokens are saved encrypted, TokenExpires in round-trip format, and
            // numbers and booleans in invariant culture, so Initialize can parse them back; only
            // entries given a GetConfigKey value carry a config key.
            return new List<ProviderParameter>()
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("InstanceUrl", InstanceUrl),
                new ProviderParameter("ApiVersion", ApiVersion),
                new ProviderParameter("ConsumerKey", SecurityService.EncryptValue(ConsumerKey), GetConfigKey("ConsumerKey")),
                new ProviderParameter("ConsumerSecret", SecurityService.EncryptValue(ConsumerSecret), GetConfigKey("ConsumerSecret")),
                new ProviderParameter("AccessToken", SecurityService.EncryptValue(AccessToken)),
                new ProviderParameter("RefreshToken", SecurityService.EncryptValue(RefreshToken)),
                new ProviderParameter("TokenExpires", TokenExpires.ToString("o")),
                new ProviderParameter("RedirectPort", RedirectPort.ToString(CultureInfo.InvariantCulture)),
                new ProviderParameter("IsSandboxUser", IsSandboxUser.ToString(CultureInfo.InvariantCulture), GetConfigKey("IsSandboxUser")),
                new ProviderParameter("ObjectName", ObjectName, GetConfigKey("ObjectName")),
                new ProviderParameter("ReadBatchSize", ReadBatchSize.ToString(CultureInfo.InvariantCulture), GetConfigKey("ReadBatchSize")),
                new ProviderParameter("QueryWhereCommand", QueryWhereCommand, GetConfigKey("QueryWhereCommand")),
                new ProviderParameter("DateTimeHandling", DateTimeHandling.ToString(), GetConfigKey("DateTimeHandling")),
            };
        }

        /// <summary>
        /// Initialize the Reader from properties saved in a configuration file.
        /// </summary>
        /// <param name="parameters">List of ProviderParameter items</param>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            // Each parameter's config key is recorded with AddConfigKey before its value is
            // applied; unknown names are ignored, and values that fail TryParse leave the current
            // setting as it is.
            foreach (var p in parameters)
            {
                AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "RegistryKey":
                        RegistryKey = p.Value;
                        break;

                    case "InstanceUrl":
                        InstanceUrl = p.Value;
                        break;

                    case "ApiVersion":
                        ApiVersion = p.Value;
                        break;

                    case "ConsumerKey":
                        // Stored as saved, that is in the encrypted form written by
                        // GetInitializationParameters; decryption happens in
                        // GetOAuthConfiguration.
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
                        // Reads the round-trip string and normalises the result to UTC.
                        if (DateTime.TryParse(p.Value, out var result))
                            TokenExpires = result.ToUniversalTime();
                        break;

                    case "RedirectPort":
                        if (Int32.TryParse(p.Value, out var redirectPort))
                            RedirectPort = redirectPort;
                        break;

                    case "ObjectName":
                        ObjectName = p.Value;
                        break;

                    case "IsSandboxUser":
                        if (Boolean.TryParse(p.Value, out var isSandboxUser))
                            IsSandboxUser = isSandboxUser;
                        break;

                    case "ReadBatchSize":
                        if (Int32.TryParse(p.Value, out var readBatchSize))
                            ReadBatchSize = readBatchSize;
                        break;

                    case "QueryWhereCommand":
                        QueryWhereCommand = p.Value;
                        break;

                    case "DateTimeHandling":
                        // Matching ignores case, but Enum.Parse is used rather than TryParse, so
                        // an unrecognised name throws instead of being skipped.
                        DateTimeHandling = (DateTimeKind)Enum.Parse(typeof(DateTimeKind), p.Value, true);
                        break;
                }
            }
        }

        /// <summary>
        /// Return the Writer that will work with this reader, if supported.
        /// </summary>
        /// <returns>The IDataSourceWriter</returns>
        public override IDataSourceWriter GetWriter()
        {
            // The writer shares this reader's SchemaMap instance.
            return new SalesforceDataSourceWriter
            {
                SchemaMap = SchemaMap
            };
        }

        /// <summary>
        /// Validate that we are licensed to use this component
        /// </summary>
        /// <param name="request">License Validation Request</param>
        /// <returns>LicenseValidatorResponse</returns>
        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            // Reusing an existing token is accepted without checking claims; otherwise at least
            // one Salesforce claim is needed.
            if (request.Mode == LicenseValidatorRequestMode.ReUseExistingToken)
                return new LicenseValidatorResponse(true);

            if (request.GetClaims("Salesforce").Count > 0)
                return new LicenseValidatorResponse(true);

            return new LicenseValidatorResponse(false, "Salesforce", "A Salesforce Runtime License is required.");
        }

        /// <summary>
        /// Gets a IDatatable from a Lookup Data Source
        /// </summary>
        /// <param name="source">The DataLookupSource</param>
        /// <param name="columns">Columns to load</param>
        /// <returns>DataTableStore</returns>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            // Builds a separate reader with this reader's credentials, tokens and API version,
            // plus per-lookup overrides from source.Config; ObjectName falls back to the lookup
            // source's name. DateTimeHandling is parsed case-sensitively here, unlike in
            // Initialize.
            var reader = new SalesforceDataSourceReader
            {
                ConsumerKey = this.ConsumerKey,
                ConsumerSecret = this.ConsumerSecret,
                InstanceUrl = this.InstanceUrl,
                AccessToken = this.AccessToken,
                RefreshToken = this.RefreshToken,
                TokenExpires = this.TokenExpires,
                IsSandboxUser = this.IsSandboxUser,
                ApiVersion = this.ApiVersion,
                DateTimeHandling = source.Config.ContainsKey("DateTimeHandling") ? (DateTimeKind)Enum.Parse(typeof(DateTimeKind), source.Config["DateTimeHandling"]) : DateTimeHandling,
                ReadBatchSize = source.Config.ContainsKey("ReadBatchSize") ? DataSchemaTypeConverter.ConvertTo<int>(source.Config["ReadBatchSize"]) : ReadBatchSize,
                ObjectName = source.Config.ContainsKey("ObjectName") ? source.Config["ObjectName"] : source.Name,
            };

            // Hands this reader's SecurityService to the new reader before any connection is made,
            // because its OAuth configuration decrypts credentials through it.
            reader.Initialize(SecurityService);

            // Loads the full field list, then keeps only the fields named in columns, compared
            // ignoring case; requested names with no matching field are dropped, and kept fields
            // follow the schema's order, not the order of columns.
            var schema = reader.GetDefaultDataSchema();

            reader.SchemaMap = new DataSchema();

            foreach (var c in schema.Map)
            {
                foreach (var k in columns)
                {
                    if (c.ColumnName.Equals(k, StringComparison.OrdinalIgnoreCase))
                    {
                        reader.SchemaMap.Map.Add(c.Copy());
                    }
                }
            }

            return reader.GetDataTable();
        }

        /// <summary>
        /// Initialize the UI Display using the Handle of the Parent control
        /// </summary>
        /// <param name="parent">Parent Forms Handle</param>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            // The configuration control is docked to fill the control behind the parent handle and
            // takes its font.
            var ctl = Control.FromHandle(parent);

            // A later call adds the same control again rather than a new one, so
            // ConnectionProperties edits stay with one instance.
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface(new ConnectionProperties(this));
            }

            _connectionIf.Font = ctl.Font;
            _connectionIf.Size = new System.Drawing.Size(ctl.Width, ctl.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            ctl.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Validate the Provider in the Configuration UI
        /// </summary>
        /// <returns>True - Validate, False on error</returns>
        public bool Validate()
        {
            // A successful schema load counts as valid; any exception is shown in a message box
            // and false is returned rather than thrown.
            try
            {
                GetDefaultDataSchema();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SalesforceDatasourceReader", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            return false;
        }

        /// <summary>
        /// Get a Reader from the Provider.
        /// </summary>
        /// <returns>The IDataSourceReader</returns>
        public IDataSourceReader GetReader()
        {
            return this;
        }

        /// <summary>
        /// Return a List of all the Queryable Tables
        /// </summary>
        /// <returns>List of string object names</returns>
        public IList<string> GetObjectNames()
        {
            // Builds the connection the same way GetConnection does, so listing objects also
            // authorizes or refreshes the token.
            var conn = new SalesforceClientConnection(_oauthOperation.AuthorizeOrRefreshToken(), ApiVersion, TraceEnabled);
            var client = new SalesforceClient(conn);

            return client.GetObjects();
        }

        public SalesforceClientConnection GetConnection()
        {
            // Each call authorizes or refreshes the token through the shared operation and builds
            // a new connection with the current ApiVersion and trace setting.
            return new SalesforceClientConnection(_oauthOperation.AuthorizeOrRefreshToken(), ApiVersion, TraceEnabled);
        }

        public DateTime? GetObjectLastChanged(string objectName)
        {
            var conn = GetConnection();
            var client = new SalesforceClient(conn);

            // Only the first record is read; its LastChanged value becomes a nullable DateTime,
            // and an empty result or a missing field gives null.
            var results = client.Query(SalesforceQueryBuilderConfiguration.LastChangedQuery(objectName));

            foreach (var item in results["records"])
            {
                return item["LastChanged"]?.ToObject<DateTime?>();
            }

            return null;
        }

        #region IDataSourceRegistry
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            // The provider is stored before the lookup, so UpdateOAuthConfiguration can still
            // write to it even when no entry exists for RegistryKey; a missing entry leaves every
            // setting unchanged.
            _registryProvider = provider;

            var conn = provider.Get(RegistryKey);

            if (conn == null)
                return;

            var args = conn.Parameters;

            // Only connection and token settings are taken from the entry; ObjectName,
            // ReadBatchSize, QueryWhereCommand and DateTimeHandling stay as they are, and no
            // config keys are recorded.
            foreach (var p in args)
            {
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
                        if (DateTime.TryParse(p.Value, out var result))
                            TokenExpires = result.ToUniversalTime();
                        break;

                    case "RedirectPort":
                        if (Int32.TryParse(p.Value, out var redirectPort))
                            RedirectPort = redirectPort;
                        break;

                    case "IsSandboxUser":
                        if (Boolean.TryParse(p.Value, out var isSandboxUser))
                            IsSandboxUser = isSandboxUser;
                        break;
                }
            }
        }

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            // The same connection and token values as GetInitializationParameters, without
            // RegistryKey or the object and query settings, so one library entry can be shared by
            // readers of different objects.
            return new List<ProviderParameter>()
            {
                new ProviderParameter("InstanceUrl", InstanceUrl),
                new ProviderParameter("ApiVersion", ApiVersion),
                new ProviderParameter("ConsumerKey", SecurityService.EncryptValue(ConsumerKey), GetConfigKey("ConsumerKey")),
                new ProviderParameter("ConsumerSecret", SecurityService.EncryptValue(ConsumerSecret), GetConfigKey("ConsumerSecret")),
                new ProviderParameter("AccessToken", SecurityService.EncryptValue(AccessToken)),
                new ProviderParameter("RefreshToken", SecurityService.EncryptValue(RefreshToken)),
                new ProviderParameter("TokenExpires", TokenExpires.ToString("o")),
                new ProviderParameter("RedirectPort", RedirectPort.ToString(CultureInfo.InvariantCulture)),
                new ProviderParameter("IsSandboxUser", IsSandboxUser.ToString(CultureInfo.InvariantCulture), GetConfigKey("IsSandboxUser")),
            };
        }
        #endregion
        #region IDataSourceRegistry + IDataSourceRegistryView
        /// <summary>
        /// Return the Registry Definition.
        /// </summary>
        /// <returns>Object to be returned IDataSourceRegistry</returns>
        public object GetRegistryInterface()
        {
            // Without a library key the reader is its own registry interface; with one it is
            // wrapped in SalesforceDatasourceReaderWithRegistry.
            if (String.IsNullOrEmpty(RegistryKey))
                return this;

            return new SalesforceDatasourceReaderWithRegistry(this);
        }
        #endregion
        #region OAuth IDataSourceSetup

        public void BeginOAuthAuthorize(IOAuthWebConnection connection)
        {
            _oauthOperation.Authorize();
        }

        public OAuthConfiguration GetOAuthConfiguration()
        {
            // Decrypts the stored credentials and tokens for the OAuth flow, picks the sandbox or
            // production endpoints from IsSandboxUser, and supplies a new OAuthConfigurationPKCE.
            return new OAuthConfiguration
            {
                AuthoriseUrl = IsSandboxUser ? "https://test.salesforce.com/services/oauth2/authorize" : "https://login.salesforce.com/services/oauth2/authorize",
                TokenUrl = IsSandboxUser ? "https://test.salesforce.com/services/oauth2/token" : "https://login.salesforce.com/services/oauth2/token",
                ClientID = SecurityService.DecyptValue(ConsumerKey),
                ClientSecret = SecurityService.DecyptValue(ConsumerSecret),
                RedirectPort = RedirectPort,
                AccessToken = SecurityService.DecyptValue(AccessToken),
                RefreshToken = SecurityService.DecyptValue(RefreshToken),
                TokenExpires = TokenExpires,
                ServiceUrl = InstanceUrl,
                EnableTrace = TraceEnabled,
                PKCE = new OAuthConfigurationPKCE()
            };
        }

        public string GetOAuthAuthoriseUrl(OAuthConfiguration configuration, string redirectUrl)
        {
            // The client id and redirect URL are URI-escaped; prompt=consent asks the user to
            // grant consent again on each authorization.
            return configuration.AuthoriseUrl + "?client_id=" + Utility.EscapeUriString(configuration.ClientID) + "&response_type=code&prompt=consent&redirect_uri=" + Utility.EscapeUriString(redirectUrl);
        }

        public IDictionary<string, string> GetOAuthTokenParameters(OAuthConfiguration configuration, string code, string redirectUrl)
        {
            return _oauthOperation.GetDefaultAuthorizationCodeFlowTokenParameters(configuration, code, redirectUrl);
        }

        public IDictionary<string, string> GetOAuthRefreshTokenParameters(OAuthConfiguration configuration)
        {
            return _oauthOperation.GetDefaultRefreshTokenFlowTokenParameters(configuration);
        }

        public void UpdateOAuthConfigurationFromResponse(OAuthConfiguration configuration, IDictionary<string, object> response)
        {
            // After the default token fields are applied, the response's instance_url becomes
            // ServiceUrl, and the version list at /services/data on that instance is read with the
            // new access token; ApiVersion takes the url of the last entry in that list.
            _oauthOperation.UpdateDefaultTokenResponse(configuration, response);
            configuration.ServiceUrl = DataSchemaTypeConverter.ConvertTo<string>(response["instance_url"]);

            var req = new HttpWebRequestHelper();
            req.SetAuthorizationHeader(configuration.AccessToken);

            var versions = req.GetRequestAsJson($"{configuration.ServiceUrl}/services/data");

            ApiVersion = versions.Last()["url"].ToObject<string>();
        }

        public void UpdateOAuthConfiguration(OAuthConfiguration configuration)
        {
            // Receives the decrypted values from the OAuth configuration;
            // GetRegistryInitializationParameters encrypts them again before UpdateRegistry stores
            // them in the library entry.
            AccessToken = configuration.AccessToken;
            RefreshToken = configuration.RefreshToken;
            TokenExpires = configuration.TokenExpires;
            InstanceUrl = configuration.ServiceUrl;

            DataReaderProviderBase.UpdateRegistry(_registryProvider, RegistryKey, GetRegistryInitializationParameters());
        }

        public bool ShowDialog(string url)
        {
            bool result = false;

            // The form is kept in _dialog while it is modal so CloseMe and CancelMe can close it,
            // and cleared once it has been disposed.
            using (var form = _dialog = new OAuthWebConnection(url))
            {
                result = form.ShowDialog() == DialogResult.OK;
            }

            _dialog = null;

            return result;
        }

        public void CloseMe()
        {
            // Does nothing when no dialog is open.
            _dialog?.CloseMe();
        }

        public void CancelMe()
        {
            _dialog?.CancelMe();
        }

        #endregion
        #region OAuth IDataSourceRegistry
        public RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return new RegistryConnectionInfo()
            {
                GroupName = "Salesforce Connections",
                ConnectionGroupImage = RegistryImageEnum.Salesforce,
                ConnectionImage = RegistryImageEnum.Salesforce
            };
        }
        #endregion
        #region OAuth IDataSourceRegistryView
        public RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            // Adds a single SOQL Query entry, opened by the query reader type with its text passed
            // as the Query parameter.
            var queryFolderType = new RegistryFolderType()
            {
                DataType = DataSync.Core.InstanceHelper.GetTypeNameString(typeof(SalesforceQueryDataSourceReader)),
                Image = RegistryImageEnum.Table,
                Preview = false,
                ParameterName = "Query",
            };
            queryFolderType.AddFolderItem("", "SOQL Query");

            // Object entries are opened by this reader type, with the chosen name passed as
            // ObjectName and preview enabled.
            var folderType = new RegistryFolderType()
            {
                Preview = true,
                ParameterName = "ObjectName",
                DataType = DataSync.Core.InstanceHelper.GetTypeNameString(this.GetType()),
                Image = RegistryImageEnum.DataTable
            };

            var folder = new RegistryFolder()
            {
                FolderName = "Objects",
                Image = RegistryImageEnum.Folder,
                Completed = true,
                FolderObjectType = folderType
            };

            // GetObjectNames authorizes and calls Salesforce, so building this view needs a
            // working token.
            folder.AddFolderItems(this.GetObjectNames());

            return new RegistryViewContainer(queryFolderType, folder);
        }

        /// <summary>
        /// Return the multiselect configuration interface for Salesforce
        /// </summary>
        /// <returns>Object to be returned IDataSourceRegistryView</returns>
        public object GetRegistryViewConfigurationInterface()
        {
            // Returns null, so no multiselect configuration interface is offered.
            return null;
        }
        #endregion
    }
}
