/*
 * Connects to a SimpleDB domain, discovers its schema by sampling items and loads items into a
 * DataTableStore. It can load every matching item, following NextToken page by page, or only items
 * matching a keyset, querying IN-list chunks in parallel. The SimpleDB item name appears as the
 * column named by SimpleDBNameColumn and is also the row identifier. Settings round-trip through
 * GetInitializationParameters and Initialize as name/value parameters, with the secret held
 * encrypted and decrypted when a client is built. A connection registry entry can supply the
 * credentials and region in place of the saved ones.
 */
namespace Belverel.DataSync.Providers.AmazonS3
{
    using Amazon;
    using Amazon.SimpleDB;
    using Amazon.SimpleDB.Model;
    using Belverel.DataSync.Interfaces;
    using Belverel.DataSync.Providers;
    using Belverel.DataSync.Providers.AmazonS3.TypeEditors;
    using Belverel.DataSync.Providers.AmazonS3.TypeConverters;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using System.Threading.Tasks;

    /// <summary>
    /// Serves as its own reader, since GetReader returns this, and hands writing to
    /// AmazonSimpleDbDataSourceWriter with the same SchemaMap.
    /// </summary>
    [ProviderInfo(Name ="Amazon SimpleDB", Description ="Sync with Amazon SimpleDB.", Group ="Amazon")]
    [DataTransformAssemblyReference(AssemblyReference = "AWSSDK.Core.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "AWSSDK.SimpleDB.dll")]
    public class AmazonSimpleDbDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceLookup
    {
        /// <summary>
        /// The Amazon SimpleDB AccessKeyID
        /// </summary>
        [Category("Credentials")]
        [Description("The Amazon SimpleDB Access Key")]
        public string AccessKeyID { get; set; }

        /// <summary>
        /// The Amazon SimpleDB Secret Key
        /// </summary>
        [Browsable(false)]
        internal string SecretAccessKey { get; set; }

        /// <summary>
        /// The AWS Service Region
        /// </summary>
        [Category("Connection")]
        [Description("The Amazon SimpleDB Region for this Domain")]
        [ProviderCacheSetting(Name = "AmazonS3DataSourceReader.Region")]
        public AmazonS3Region Region { get; set; }

        /// <summary>
        /// The Amazon SimpleDB Domain Name
        /// </summary>
        [Category("Connection")]
        [Description("The Amazon SimpleDB Domain")]
        [TypeConverter(typeof(AmazonSimpleDbDomainTypeConverter))]
        public string Domain { get; set; }

        /// <summary>
        /// Filled by schema discovery and by Initialize from Column parameters. Each DataType is a
        /// type name that GetDefaultDataSchema resolves with Type.GetType.
        /// </summary>
        [DescriptionAttribute("List of Columns in Data source")]
        [CategoryAttribute("Connection")]
        [EditorAttribute(typeof(AmazonSimpleDbColumnPropertyEditor), typeof(UITypeEditor))]
        public List<AmazonSimpleDbColumnProperty> Columns { get; set; }

        /// <summary>
        /// The Name of the Column to use for AmazonSimpleDB itemName()
        /// </summary>
        [Category("Connection")]
        [Description("Name to use for SimpleDB itemName() column")]
        public string SimpleDBNameColumn { get; set; }

        /// <summary>
        /// Specifies how many items to add/update per request.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("The number of entities to add/update per request.")]
        public int UpdateBatchSize { get; set; }

        /// <summary>
        /// Specifies how many items to select per request.
        /// </summary>
        [Category("Connection.Reader")]
        [Description("The number of items to return per request.")]
        public int RequestLimit { get; set; }

        /// <summary>
        /// Specifies the where filter to apply to the select statment.
        /// </summary>
        [Category("Connection.Reader")]
        [Description("SimpleDB SQL WHERE filter to apply to query.")]
        public string WhereFilter { get; set; }

        /// <summary>
        /// Defaults are: deletes off, 10 items per write request, 100 items per select page, item
        /// name exposed as column "ID", and region USWest1.
        /// </summary>
        public AmazonSimpleDbDataSourceReader() : base()
        {
            EnableDelete = false;
            UpdateBatchSize = 10;
            RequestLimit = 100;
            SimpleDBNameColumn = "ID";
            Columns = new List<AmazonSimpleDbColumnProperty>();
            Region = AmazonS3Region.USWest1;
            SupportsIncrementalReconciliation = true;
        }

        /// <summary>
        /// Loads every item matching WhereFilter. Each Select returns at most RequestLimit items
        /// plus a NextToken, and the loop repeats until the token is null or a row add returns
        /// ABORT.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // Item names become row identifiers, so the identifier column is typed string.
            dt.AddIdentifierColumn(typeof(string));

            var mapping = new DataSchemaMapping(SchemaMap, Side);
            var columns = SchemaMap.GetIncludedColumns();

            // One client serves every page and is disposed when reading ends.
            using (var client = GetAmazonSimpleDBClient())
            {
                // Creates Domain if needed, so that the Select below does not target a missing
                // domain. A new, empty domain simply yields no rows.
                client.CreateDomain(new CreateDomainRequest(Domain));

                string nextToken = null;
                do
                {
                    // Lists the backquoted destination names of the included columns. It leaves
                    // out the one equal to SimpleDBNameColumn, because that value comes from the
                    // item name, not an attribute. For example, columns mapped to ID, Name and
                    // Price with SimpleDBNameColumn "ID" give "`Name`, `Price`".
                    var select_columns = String.Join(", ", columns.Where(p => !mapping.MapColumnToDestination(p).Equals(SimpleDBNameColumn)).Select(p => String.Format("`{0}`", mapping.MapColumnToDestination(p))));

                    // WhereFilter is placed verbatim as the WHERE clause. LIMIT sets the page
                    // size, not a total cap, because paging continues through NextToken. For
                    // example, Domain Orders with RequestLimit 100 and no filter gives SELECT
                    // `Name`, `Price` FROM Orders LIMIT 100.
                    var query = String.IsNullOrEmpty(WhereFilter) ?
                        String.Format("SELECT {0} FROM {1} LIMIT {2}", select_columns, Domain, RequestLimit) :
                        String.Format("SELECT {0} FROM {1} WHERE {2} LIMIT {3}", select_columns, Domain, WhereFilter, RequestLimit);

                    // Passing the previous page's token continues the same query, and null on the
                    // first pass starts from the beginning.
                    var response = client.Select(new SelectRequest(query) { NextToken = nextToken });
                    nextToken = response.NextToken;

                    foreach (var item_row in response.Items)
                    {
                        // Supplies each mapped column's value for this item. The
                        // SimpleDBNameColumn, matched ignoring case, returns the item name. Any
                        // other column returns the first attribute with that name, ignoring case,
                        // so for a multi-valued attribute only the first value found is used. An
                        // absent attribute gives null.
                        object FunctionGetColumnValue(DataSchemaItem item, string columnName)
                        {
                            if (columnName.Equals(SimpleDBNameColumn, StringComparison.OrdinalIgnoreCase))
                            {
                                return item_row.Name;
                            }
                            var attribute = item_row.Attributes.Find(p => p.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));
                            if (attribute != null)
                            {
                                return attribute.Value;
                            }
                            return null;
                        }

                        // ABORT stops the whole read: the break leaves this page, and the cleared
                        // token ends the do-while.
                        if (dt.Rows.AddWithIdentifier(mapping, columns, FunctionGetColumnValue, item_row.Name) == DataTableStore.ABORT)
                        {
                            nextToken = null;
                            break;
                        }
                    }

                } while (nextToken != null);
            }

            return dt;
        }

        /// <summary>
        /// Loads only the items whose key column equals one of the keyset's values. An empty keyset
        /// returns dt unchanged, without even adding the identifier column.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            if (keyset.KeyValues.Count > 0)
            {
                dt.AddIdentifierColumn(typeof(string));

                var mapping = new DataSchemaMapping(SchemaMap, Side);
                var columns = SchemaMap.GetIncludedColumns();

                string column_list;
                using (var client = GetAmazonSimpleDBClient())
                {
                    client.CreateDomain(new CreateDomainRequest(Domain));

                    // Builds the same column list as the full read, leaving out the item-name
                    // column.
                    column_list = String.Join(", ", columns.Where(p => !mapping.MapColumnToDestination(p).Equals(SimpleDBNameColumn)).Select(p => String.Format("`{0}`", mapping.MapColumnToDestination(p))));

                    // The chunk size is RequestLimit capped at 10. RequestLimit 100 gives chunks
                    // of up to 10 keys, and RequestLimit 5 gives chunks of up to 5.
                    var chunk_size = RequestLimit;
                    if (chunk_size > 10)
                    {
                        chunk_size = 10;
                    }

                    // When the key maps to SimpleDBNameColumn (ignoring case), it is matched
                    // through itemName(), since the item name is not an attribute. Any other key
                    // is a backquoted attribute name.
                    var keyColumnName = mapping.MapColumnToDestination(keyset.KeyColumn);
                    if (keyColumnName.Equals(SimpleDBNameColumn, StringComparison.OrdinalIgnoreCase))
                    {
                        keyColumnName = "itemName()";
                    }
                    else
                    {
                        keyColumnName = "`" + keyColumnName + "`";
                    }
                    // Chunks are queried concurrently on the one shared client, and every chunk
                    // adds rows to the same dt. The loop state is not used, so an ABORT ends only
                    // the chunk that received it.
                    Parallel.ForEach(keyset.KeyValues.ChunkList(chunk_size), (valueset, state) =>
                {
                    // Converts each key to a string, doubles its single quotes and wraps it in
                    // quotes. For example, keys 7 and O'Neil give '7', 'O''Neil'.
                    var values = String.Join(", ", valueset.Select(p => String.Format("'{0}'", Convert.ToString(p).Replace("'", "''"))));
                    // No LIMIT is added here. The loop below still follows NextToken until every
                    // page of this chunk is read.
                    var query = "SELECT " + column_list + " FROM " + Domain + " WHERE " + keyColumnName + " IN (" + values + ")";

                    string nextToken = null;
                    do
                    {
                        var response = client.Select(new SelectRequest(query) { NextToken = nextToken });
                        nextToken = response.NextToken;

                        foreach (var item_row in response.Items)
                        {
                            object FunctionGetColumnValue(DataSchemaItem item, string columnName)
                            {
                                if (columnName.Equals(SimpleDBNameColumn, StringComparison.OrdinalIgnoreCase))
                                {
                                    return item_row.Name;
                                }
                                var attribute = item_row.Attributes.Find(p => p.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));
                                if (attribute != null)
                                {
                                    return attribute.Value;
                                }
                                return null;
                            }

                            // Clearing the token here ends only this chunk's paging loop; other
                            // chunks keep running.
                            if (dt.Rows.AddWithIdentifier(mapping, columns, FunctionGetColumnValue, item_row.Name) == DataTableStore.ABORT)
                            {
                                nextToken = null;
                                break;
                            }
                        }

                    } while (nextToken != null);
                });
                }
            }

            return dt;
        }

        /// <summary>
        /// Builds the schema from the item-name column first, followed by every entry in Columns.
        /// Before that, Columns is extended with attribute names seen in a sample of at most 100
        /// items, with WhereFilter applied. Entries already present keep their DataType, and
        /// nothing is removed, so repeated calls only add columns.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            var dt = new DataSchema();

            dt.Map.Add(new DataSchemaItem(SimpleDBNameColumn, typeof(string), true, false, false, -1) );

            using (var client = GetAmazonSimpleDBClient())
            {
                // Creates the domain if needed so that the sample Select has a domain to read; an
                // empty domain adds no columns.
                client.CreateDomain(new CreateDomainRequest(Domain));

                var query = "SELECT * FROM " + Domain + " LIMIT 100";
                if (!String.IsNullOrEmpty(WhereFilter))
                {
                    query = "SELECT * FROM " + Domain + " WHERE " + WhereFilter + " LIMIT 100";
                }

                var response = client.Select(new SelectRequest(query));
                foreach (var item in response.Items)
                {
                    // Attributes are taken in name order, so new columns found in one item are
                    // appended alphabetically. The check against existing Columns is an exact,
                    // case-sensitive name match.
                    foreach (var attribute in item.Attributes.OrderBy(i => i.Name))
                    {
                        if (this.Columns.Find(m => m.Name.Equals(attribute.Name)) == null)
                        {
                            // Newly seen attributes are typed as System.String.
                            this.Columns.Add(new AmazonSimpleDbColumnProperty { Name = attribute.Name, DataType = typeof(string).FullName });
                        }
                    }
                }
            }

            foreach (var c in Columns)
            {
                // Type.GetType resolves the stored type name, and a name it cannot resolve gives a
                // null type for that column.
                dt.Map.Add(new DataSchemaItem(c.Name, Type.GetType(c.DataType), false, false, true, -1));
            }

            return dt;
        }

        public override IDataSourceWriter GetWriter()
        {
            // Only SchemaMap is passed to the writer here.
            return new AmazonSimpleDbDataSourceWriter() { SchemaMap = SchemaMap };
        }

        /// <summary>
        /// Produces the parameters that Initialize reads back. The secret is encrypted, and the
        /// numbers use the invariant culture. Each column becomes a separate Column parameter in
        /// the name;type form that FromConfigValue parses.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            var paramlist = new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("AccessKeyID", AccessKeyID, GetConfigKey("AccessKeyID")),
                new ProviderParameter("SecretAccessKey", SecurityService.EncryptValue(SecretAccessKey), GetConfigKey("SecretAccessKey")),
            };

            paramlist.Add(new ProviderParameter("Region", Region.ToString(), GetConfigKey("Region")));
            paramlist.Add(new ProviderParameter("Domain", Domain, GetConfigKey("Domain")));
            paramlist.Add(new ProviderParameter("SimpleDBNameColumn", SimpleDBNameColumn, GetConfigKey("SimpleDBNameColumn")));
            paramlist.Add(new ProviderParameter("WhereFilter", WhereFilter, GetConfigKey("WhereFilter")));
            paramlist.Add(new ProviderParameter("UpdateBatchSize", UpdateBatchSize.ToString(CultureInfo.InvariantCulture), GetConfigKey("UpdateBatchSize")));
            paramlist.Add(new ProviderParameter("RequestLimit", RequestLimit.ToString(CultureInfo.InvariantCulture), GetConfigKey("RequestLimit")));
            paramlist.AddRange(Columns.Select(p => new ProviderParameter("Column", String.Format("{0};{1}",p.Name,p.DataType))));

            return paramlist;
        }

        /// <summary>
        /// Restores settings from those parameters, recording each parameter's config key. Columns
        /// is reset first, so calling Initialize again does not duplicate columns. Unparsable
        /// Region, UpdateBatchSize or RequestLimit values leave the current setting unchanged.
        /// Empty Column values are skipped.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            base.Initialize(parameters);

            Columns = new List<AmazonSimpleDbColumnProperty>();
            foreach (var prop in parameters)
            {
                AddConfigKey(prop.Name, prop.ConfigKey);

                switch (prop.Name)
                {
                    case "RegistryKey":
                        RegistryKey = prop.Value;
                        break;
                    case "AccessKeyID":
                        AccessKeyID = prop.Value;
                        break;
                    case "SecretAccessKey":
                        // Kept as received, which is the encrypted form, and decrypted when a
                        // client is created.
                        SecretAccessKey = prop.Value;
                        break;
                    case "Region":
                        if (Enum.TryParse(prop.Value, true, out AmazonS3Region region))
                        {
                            Region = region;
                        }
                        break;
                    case "Domain":
                        Domain = prop.Value;
                        break;
                    case "SimpleDBNameColumn":
                        SimpleDBNameColumn = prop.Value;
                        break;
                    case "WhereFilter":
                        WhereFilter = prop.Value;
                        break;
                    case "UpdateBatchSize":
                        if (!int.TryParse(prop.Value, out int updateBatchSize))
                            continue;
                        UpdateBatchSize = updateBatchSize;
                        break;
                    case "RequestLimit":
                        if (!int.TryParse(prop.Value, out int requestLimit))
                            continue;
                        RequestLimit = requestLimit;
                        break;
                    case "Column":
                        if (!String.IsNullOrEmpty(prop.Value))
                        {
                            Columns.Add(AmazonSimpleDbColumnProperty.FromConfigValue(prop.Value));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Created on the first display and reused afterwards, so the grid and the wrapper it edits
        /// persist across calls.
        /// </summary>
        private ConnectionInterface _connectionIf;
        /// <summary>
        /// Hosts the configuration control in the window behind parentHandle and fills it. The grid
        /// edits this reader through AmazonSimpleDbConnectionProperties, which exposes the secret
        /// that is hidden on this class.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parentHandle)
        {
            var parent = Control.FromHandle(parentHandle);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new AmazonSimpleDbConnectionProperties(this);
            }

            _connectionIf.Font = parent.Font;
            _connectionIf.Size = new System.Drawing.Size(parent.Width, parent.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            parent.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// A connection counts as valid when Domain is set and schema discovery succeeds. Any
        /// exception is shown in a message box and reported as false. Discovery may also create the
        /// domain and add entries to Columns.
        /// </summary>
        public bool Validate()
        {
            try
            {
                if (String.IsNullOrEmpty(Domain))
                {
                    return false;
                }

                GetDefaultDataSchema();
                return true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Amazon SimpleDB", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return false;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }

        /// <summary>
        /// Gets or sets the ID Key of the item we want to load from the Connection Registry
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        /// <summary>
        /// Takes only the credentials and region from the registry item, so Domain and the other
        /// settings stay as configured. A missing item changes nothing, and an unknown region name
        /// keeps the current Region.
        /// </summary>
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            var item = provider.Get(RegistryKey);
            if (item != null)
            {
                foreach (var parameter in item.Parameters)
                {
                    switch (parameter.Name)
                    {
                        case "AccessKeyID":
                            AccessKeyID = parameter.Value;
                            break;
                        case "SecretAccessKey":
                            SecretAccessKey = parameter.Value;
                            break;
                        case "Region":
                            if (Enum.TryParse(parameter.Value, true, out AmazonS3Region region))
                            {
                                Region = region;
                            }
                            break;
                    }
                }
            }
        }

        public IDataSourceReader ConnectFromRegistry(IDataSourceRegistryProvider provider)
        {
            InitializeFromRegistry(provider);
            return this;
        }

        /// <summary>
        /// Without a RegistryKey this reader is returned; otherwise a registry-aware wrapper around
        /// it is returned.
        /// </summary>
        public object GetRegistryInterface()
        {
            if (String.IsNullOrEmpty(RegistryKey))
            {
                return this;
            }
            return new AmazonSimpleDbDataSourceReaderWithRegistry(this);
        }

        /// <summary>
        /// Returns exactly the three parameters that InitializeFromRegistry reads, with the secret
        /// encrypted.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("AccessKeyID", AccessKeyID),
                new ProviderParameter("SecretAccessKey", SecurityService.EncryptValue(SecretAccessKey)),
                new ProviderParameter("Region", Region.ToString()),
            };
        }

        /// <summary>
        /// Builds a separate reader for the lookup source. Each setting comes from source.Config
        /// when present and otherwise from this reader, except Domain, which falls back to the
        /// source name. An unknown Region name in the config throws. The reader's schema is the
        /// discovered schema cut down to the requested columns, matched ignoring case, so the read
        /// selects only those columns.
        /// </summary>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            var reader = new AmazonSimpleDbDataSourceReader
            {
                AccessKeyID = source.Config.ContainsKey("AccessKeyID") ? source.Config["AccessKeyID"] : AccessKeyID,
                SecretAccessKey = source.Config.ContainsKey("SecretAccessKey") ? source.Config["SecretAccessKey"] : SecretAccessKey,
                Region = source.Config.ContainsKey("Region") ? (AmazonS3Region)Enum.Parse(typeof(AmazonS3Region), source.Config["Region"], true) : Region,
                Domain = source.Config.ContainsKey("Domain") ? source.Config["Domain"] : source.Name,
                SimpleDBNameColumn = source.Config.ContainsKey("SimpleDBNameColumn") ? source.Config["SimpleDBNameColumn"] : SimpleDBNameColumn,
                WhereFilter = source.Config.ContainsKey("WhereFilter") ? source.Config["WhereFilter"] : WhereFilter
            };

            // DataSource Initialize will Initialize the SchemaMap which may be saved with the configuration
            reader.Initialize(SecurityService);

            // Get the Table Schema from the Source so we add all the fields
            var fullSchemaMap = reader.GetDefaultDataSchema();

            reader.SchemaMap = new DataSchema();

            // Form a MinimalSchemaMap based on the Source columns
            foreach (var m in fullSchemaMap.Map)
            {
                foreach (var c in columns)
                {
                    if (m.ColumnName.Equals(c, StringComparison.OrdinalIgnoreCase))
                    {
                        reader.SchemaMap.Map.Add(m.Copy());
                    }
                }
            }

            // Execute the DataReader or the provider will just attempt to read the complete set.
            return reader.GetDataTable();
        }

        /// <summary>
        /// With no AccessKeyID the client is built from the region alone, leaving credentials to
        /// the SDK's default lookup; otherwise the stored secret is decrypted first. The region
        /// goes through AmazonS3DataSourceReader.GetRegion, and callers dispose the client.
        /// </summary>
        public AmazonSimpleDBClient GetAmazonSimpleDBClient()
        {
            if (String.IsNullOrEmpty(AccessKeyID))
            {
                return new AmazonSimpleDBClient(AmazonS3DataSourceReader.GetRegion(Region));
            }
            else
            {
                return new AmazonSimpleDBClient(AccessKeyID, SecurityService.DecyptValue(SecretAccessKey), AmazonS3DataSourceReader.GetRegion(Region));
            }
        }

        public IEnumerable<string> GetDomains()
        {
            // Passes the stored, still encrypted secret; the static overload decrypts it.
            return AmazonSimpleDbDataSourceReader.GetDomains(SecurityService, AccessKeyID, SecretAccessKey, Region);
        }

        /// <summary>
        /// Maps each listed region value to the SDK endpoint of the same name. Any other value
        /// throws ArgumentException.
        /// </summary>
        public static RegionEndpoint GetRegion(AmazonS3Region regionCode)
        {
            switch (regionCode)
            {
                case AmazonS3Region.APNortheast1: return RegionEndpoint.APNortheast1;
                case AmazonS3Region.APNortheast2: return RegionEndpoint.APNortheast2;
                case AmazonS3Region.APNortheast3: return RegionEndpoint.APNortheast3;
                case AmazonS3Region.APSoutheast1: return RegionEndpoint.APSoutheast1;
                case AmazonS3Region.APSoutheast2: return RegionEndpoint.APSoutheast2;
                case AmazonS3Region.CNNorth1: return RegionEndpoint.CNNorth1;
                case AmazonS3Region.CACentral1: return RegionEndpoint.CACentral1;
                case AmazonS3Region.MESouth1: return RegionEndpoint.MESouth1;
                case AmazonS3Region.EUCentral1: return RegionEndpoint.EUCentral1;
                case AmazonS3Region.EUNorth1: return RegionEndpoint.EUNorth1;
                case AmazonS3Region.EUWest1: return RegionEndpoint.EUWest1;
                case AmazonS3Region.EUWest2: return RegionEndpoint.EUWest2;
                case AmazonS3Region.EUWest3: return RegionEndpoint.EUWest3;
                case AmazonS3Region.SAEast1: return RegionEndpoint.SAEast1;
                case AmazonS3Region.USEast1: return RegionEndpoint.USEast1;
                case AmazonS3Region.USEast2: return RegionEndpoint.USEast2;
                case AmazonS3Region.USGovCloudWest1: return RegionEndpoint.USGovCloudWest1;
                case AmazonS3Region.USGovCloudEast1: return RegionEndpoint.USGovCloudEast1;
                case AmazonS3Region.USWest1: return RegionEndpoint.USWest1;
                case AmazonS3Region.USWest2: return RegionEndpoint.USWest2;
                default: throw new ArgumentException(String.Format("Invalid Amazon S3 Region: {0}", regionCode));
            }
        }

        /// <summary>
        /// Parses the region name ignoring case, so "uswest1" gives USWest1. An unknown name throws
        /// from Enum.Parse.
        /// </summary>
        public static IEnumerable<string> GetDomains(IDataSourceSecurityService securityService, string accessKey, string accessSecret, string region)
        {
            return GetDomains(securityService, accessKey, accessSecret, (AmazonS3Region)Enum.Parse(typeof(AmazonS3Region), region, true));
        }

        /// <summary>
        /// Collects domain names from every ListDomains page, following NextToken until it is null.
        /// Credentials are chosen the same way as in GetAmazonSimpleDBClient.
        /// </summary>
        public static IEnumerable<string> GetDomains(IDataSourceSecurityService securityService, string accessKey, string accessSecret, AmazonS3Region region)
        {
            var result = new List<string>();

            using (var client = String.IsNullOrEmpty(accessKey) ?
                   new AmazonSimpleDBClient(GetRegion(region)) :
                   new AmazonSimpleDBClient(accessKey, securityService.DecyptValue(accessSecret), GetRegion(region)))
            {
                string nextToken = null;
                do
                {
                    var response = client.ListDomains(new ListDomainsRequest { NextToken = nextToken });
                    nextToken = response.NextToken;

                    result.AddRange(response.DomainNames);
                } while (nextToken != null);
            }

            return result;
        }

        /// <summary>
        /// Export mode always passes. Any other mode needs at least one "Amazon" claim.
        /// </summary>
        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            if (request.Mode == LicenseValidatorRequestMode.Export)
            {
                return new LicenseValidatorResponse(true);
            }
            var amazonSetup = request.GetClaims("Amazon");
            if (amazonSetup.Count != 0)
            {
                return new LicenseValidatorResponse(true);
            }
            return new LicenseValidatorResponse(false, "Amazon", "A Amazon Runtime License is required.");
        }
    }
}
