/*
 * Reads Azure Table Storage entities into DataTableStore rows and discovers a column schema by
 * sampling stored entities. It saves and restores its settings as ProviderParameter lists. It also
 * hosts a property-grid configuration UI and lists tables and blob containers for the connection
 * library view. Initialize or the property grid fills AccountName, AccessKey and TableName.
 * GetDefaultDataSchema adds any newly seen properties to Columns. The GetDataTable overloads then
 * query with the mapped column names and add each entity keyed by PartitionKey and RowKey. Every
 * service call builds a fresh client through GetStorageAccount, passing AccessKey through
 * SecurityService.DecyptValue first.
 */
using Azure;
using Azure.Data.Tables;
using Azure.Data.Tables.Models;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Belverel.DataSync.Core;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Azure.TypeEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Azure
{
    [ProviderInfo(Name = "Windows Azure Table Storage", Description = "Synchronise with Azure Table Storage", Group = "Azure")]
    [DataTransformAssemblyReference(AssemblyReference = "Azure.Storage.Common.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "Azure.Data.Tables.dll")]
    public class AzureTableDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceRegistryView, IDataSourceLookup
    {
        /// <summary>
        /// Created lazily on the first DisplayConfigurationUI call and reused afterwards, so one
        /// reader keeps one configuration control.
        /// </summary>
        private ConnectionInterface _connectionIf;

        /// <summary>
        /// The Azure Account Name
        /// </summary>
        [Category("Connection")]
        [Description("The Azure Account Name")]
        public string AccountName { get; set; }

        /// <summary>
        /// The Azure Access Key
        /// </summary>
        internal string AccessKey { get; set; }

        /// <summary>
        /// The Azure Table to Connect
        /// </summary>
        [Category("Table")]
        [Description("The Azure Table to Connect")]
        [TypeConverter(typeof(Azure.TypeConverters.AzureTableTypeConverter))]
        public string TableName { get; set; }

        /// <summary>
        /// The Azure Table filter to apply
        /// </summary>
        [Category("Table")]
        [Description("The Azure Table filter to apply")]
        public string TableFilter { get; set; }

        /// <summary>
        /// List of available columns  on source table.
        /// </summary>
        [Description("List of Columns in Datasource")]
        [Category("Table")]
        [Editor(typeof(AzureColumnPropertyEditor), typeof(UITypeEditor))]
        public List<AzureColumnProperty> Columns { get; set; }

        /// <summary>
        /// The number of entities to return per request in Incremental mode.
        /// </summary>
        [Category("Connection.Reader"), Description("The number of entities to return per request in Incremental mode.")]
        public int RequestLimit { get; set; }

        /// <summary>
        /// The number of entities to add/update per request.
        /// </summary>
        [Category("Connection.Writer"), Description("The number of entities to add/update per request.")]
        public int UpdateBatchSize { get; set; }

        /// <summary>
        /// The Default Partition Key to use when not available, the default is 0.
        /// </summary>
        [Category("Table"), Description("The Default Partition Key to use when not available.")]
        public string DefaultPartitionKey { get; set; }

        /// <summary>
        /// These defaults hold until Initialize finds a matching parameter. RequestLimit and
        /// UpdateBatchSize keep them when the saved text does not parse as an int, and
        /// DefaultPartitionKey starts as the string "0".
        /// </summary>
        public AzureTableDataSourceReader()
        {
            EnableDelete = false;
            Columns = new List<AzureColumnProperty>();
            SupportsIncrementalReconciliation = true;
            RequestLimit = 10;
            UpdateBatchSize = 50;
            DefaultPartitionKey = 0.ToString();
        }

        /// <summary>
        /// Reads every entity that matches TableFilter, in the order the service pages them back,
        /// into dt.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // The two string identifier parts match the PartitionKey and RowKey passed to
            // AddWithIdentifier below.
            dt.AddIdentifierColumn(typeof(string), typeof(string));

            DataSchemaMapping mapper = new DataSchemaMapping(SchemaMap, Side);
            List<DataSchemaItem> includedColumns = SchemaMap.GetIncludedColumns();

            var client = GetStorageAccount().GetTableClient(TableName);
            // A missing table is created rather than raising an error, so reading a new table name
            // yields an empty result.
            client.CreateIfNotExists();

            // A null or empty TableFilter puts no filter on the query, so every entity in the
            // table is returned.
            string filter = TableFilter;

            // The select list uses the Azure property names, so only the included columns are
            // fetched. The Pageable requests further pages lazily while the loop enumerates it.
            Pageable<TableEntity> queryResults = client.Query<TableEntity>(filter: filter, select: includedColumns.Select(p => mapper.MapColumnToDestination(p)).ToList());

            foreach (var item in queryResults)
            {
                DataTableStoreRow row = dt.NewRow();

                // Set Columns
                foreach (var column in includedColumns)
                {
                    // Maps the schema column to its Azure property name. The three system
                    // properties are read from TableEntity's typed members, and anything else goes
                    // through the entity's dictionary.
                    string destination = mapper.MapColumnToDestination(column);

                   switch(destination)
                    {
                        case "PartitionKey":
                            row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(item.PartitionKey, column.DataType);
                            break;
                        case "RowKey":
                            row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(item.RowKey, column.DataType);
                            break;
                        case "Timestamp":
                            row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(item.Timestamp, column.DataType);
                            break;
                        default:
                            // Entities in one table may have different properties, so a property
                            // missing on this entity leaves the cell unset instead of failing.
                            if (item.TryGetValue(destination, out object value))
                            {
                                row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(value, column.DataType);
                            }
                            break;
                    }
                }

                // ABORT stops reading at once and returns the rows added so far.
                if (dt.Rows.AddWithIdentifier(row, item.PartitionKey, item.RowKey) == DataTableStore.ABORT)
                {
                    return dt; // Aborted
                }
            }

            return dt;
        }

        /// <summary>
        /// Fetches only the entities whose key column matches one of the key values. Composite key
        /// sets fall back to the base implementation, and an empty value list returns dt without
        /// even adding the identifier column.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            if (keyset.IsCompositeKeySet)
            {
                return base.GetDataTable(dt, keyset);
            }

            if (keyset.KeyValues.Any())
            {
                dt.AddIdentifierColumn(typeof(string), typeof(string));

                DataSchemaMapping mapper = new DataSchemaMapping(SchemaMap, Side);
                List<DataSchemaItem> includedColumns = SchemaMap.GetIncludedColumns();

                // The key column's Azure name decides below whether values are quoted.
                string destinationKeyColumn = mapper.MapColumnToDestination(keyset.KeyColumn);

                var service = GetStorageAccount();
                var client = service.GetTableClient(TableName);

                // Key values are split by ChunkList using RequestLimit, and each resulting list
                // becomes one OR-joined query. The lists run in parallel, so rows from different
                // lists can be added to dt in any order.
                System.Threading.Tasks.Parallel.ForEach(keyset.KeyValues.ChunkList(RequestLimit), (IList<object> valueset, ParallelLoopState state) =>
                {
                    // Builds one OR clause per value. For RowKey with values "a" and "b'c" this
                    // gives "(RowKey eq 'a') or (RowKey eq 'b''c')". The quote is doubled for an
                    // OData string literal.
                    string filter = string.Empty;

                    bool addLogicalOperator = false;
                    foreach (object value in valueset)
                    {
                        if (addLogicalOperator)
                            filter += " or ";

                        // Strings and any RowKey value are quoted because RowKey is a string
                        // property. Other values, such as 5 on an Age column, are written bare as
                        // "(Age eq 5)".
                        if (value is string || destinationKeyColumn == "RowKey")
                        {
                            filter += string.Format("({0} eq '{1}')", mapper.MapColumnToDestination(keyset.KeyColumn), value.ToString().Replace("'", "''"));
                        }
                        else
                        {
                            filter += string.Format("({0} eq {1})", mapper.MapColumnToDestination(keyset.KeyColumn), value);
                        }

                        addLogicalOperator = true;
                    }

                    // Same projection as the full read; only the included columns' Azure names are
                    // requested.
                    Pageable<TableEntity> queryResults = client.Query<TableEntity>(filter: filter, select: includedColumns.Select(p => mapper.MapColumnToDestination(p)).ToList());

                    foreach (TableEntity item in queryResults)
                    {
                        DataTableStoreRow row = dt.NewRow();
                        foreach (DataSchemaItem column in includedColumns)
                        {
                            string destination = mapper.MapColumnToDestination(column);

                            switch (destination)
                            {
                                case "PartitionKey":
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(item.PartitionKey, column.DataType);
                                    break;
                                case "RowKey":
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(item.RowKey, column.DataType);
                                    break;
                                case "Timestamp":
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(item.Timestamp, column.DataType);
                                    break;
                                default:
                                    // A property absent on this entity leaves the cell unset, as
                                    // in the full read.
                                    if (item.TryGetValue(destination, out object value))
                                    {
                                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(value, column.DataType);
                                    }
                                    break;
                            }
                        }

                        // On ABORT, Break stops the loop from starting later iterations, while
                        // iterations already running finish their own chunk. return ends only this
                        // chunk.
                        if (dt.Rows.AddWithIdentifier(row, item.PartitionKey, item.RowKey) == DataTableStore.ABORT)
                        {
                            state.Break();
                            return;
                        }
                    }
                });
            }

            return dt;
        }

        /// <summary>
        /// Builds a schema from the three system columns followed by every entry in Columns, first
        /// sampling the table to add properties not yet listed. Columns is never cleared here, so
        /// configured or earlier discovered columns stay and repeated calls only append.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            DataSchema schemaMap = new DataSchema();

            schemaMap.Map.Add(new DataSchemaItem("PartitionKey", typeof(string), true, false, false, -1));
            schemaMap.Map.Add(new DataSchemaItem("RowKey", typeof(string), true, false, false, -1));
            // Timestamp is set by the service, so the column is marked read-only.
            schemaMap.Map.Add(new DataSchemaItem("Timestamp", typeof(DateTime), false, false, false, -1) { ReadOnly = true });

            var client = GetStorageAccount().GetTableClient(TableName);
            // As in GetDataTable, a missing table is created, so discovery on a new table yields
            // only the three system columns.
            client.CreateIfNotExists();

            var queryResults = client.Query<TableEntity>();

            // The counter is decremented before the test, so it reaches 0 on the 100th entity and
            // breaks before reading it. At most 99 entities are examined.
            int maxSchemaDiscovery = 100;
            foreach (var item in queryResults)
            {
                if (--maxSchemaDiscovery <= 0)
                {
                    break;
                }

                // Sorting by key makes columns found on the same entity get appended in
                // alphabetical order.
                foreach (KeyValuePair<string, object> pair in item.OrderBy(i => i.Key))
                {
                    // System properties are already in the schema, and the etag metadata is not a
                    // data column.
                    if ((pair.Key != "PartitionKey") && (pair.Key != "RowKey") && (pair.Key != "Timestamp") && (pair.Key != "odata.etag"))
                    {
                        // The name match is case-sensitive and only an unseen name is added, so
                        // the type of the first entity carrying a property decides that column's
                        // DataType.
                        if (Columns.Find((AzureColumnProperty m) => m.Name.Equals(pair.Key)) == null)
                        {
                            Columns.Add(new AzureColumnProperty()
                            {
                                Name = pair.Key,
                                DataType = GetEntityPropertyDataType(item[pair.Key]).FullName
                            });
                        }
                    }
                }
            }

            foreach (AzureColumnProperty col in Columns)
            {
                // DataType holds a full type name such as "System.Int32", which Type.GetType
                // resolves back to the runtime type.
                schemaMap.Map.Add(new DataSchemaItem(col.Name, Type.GetType(col.DataType), false, false, true, -1));
            }

            return schemaMap;
        }

        public override IDataSourceWriter GetWriter()
        {
            // Only SchemaMap is passed to the writer here.
            return new AzureTableDataSourceWriter
            {
                SchemaMap = SchemaMap
            };
        }

        /// <summary>
        /// Saves settings as named parameters, each with its config key. AccessKey goes through
        /// EncryptValue, and the integers use the invariant culture so Initialize can parse them
        /// back.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("AccountName", AccountName, GetConfigKey("AccountName")),
                new ProviderParameter("AccessKey", SecurityService.EncryptValue(AccessKey), GetConfigKey("AccessKey")),
                new ProviderParameter("TableName", TableName, GetConfigKey("TableName")),
                new ProviderParameter("TableFilter", TableFilter, GetConfigKey("TableFilter"))
            };

            parameters.Add(new ProviderParameter("RequestLimit", RequestLimit.ToString(CultureInfo.InvariantCulture), GetConfigKey("RequestLimit")));
            parameters.Add(new ProviderParameter("UpdateBatchSize", UpdateBatchSize.ToString(CultureInfo.InvariantCulture), GetConfigKey("UpdateBatchSize")));
            parameters.Add(new ProviderParameter("DefaultPartitionKey", DefaultPartitionKey, GetConfigKey("DefaultPartitionKey")));

            // One "Column" parameter per column in "Name;DataType" form, for example
            // "Age;System.Int32", which FromConfigValue splits back apart.
            parameters.AddRange(Columns.Select(c => new ProviderParameter("Column", $"{c.Name};{c.DataType}")));

            return parameters;
        }

        /// <summary>
        /// Restores settings from the list written by GetInitializationParameters. Parameters with
        /// other names are ignored, apart from registering their config key.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            base.Initialize(parameters);

            // Columns is reset before the loop, so calling Initialize twice does not duplicate the
            // restored columns.
            Columns = new List<AzureColumnProperty>();

            foreach (ProviderParameter p in parameters)
            {
                // Every parameter's config key is registered, even one skipped below.
                AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "RegistryKey":
                        RegistryKey = p.Value;
                        break;
                    case "AccountName":
                        AccountName = p.Value;
                        break;
                    case "AccessKey":
                        AccessKey = p.Value;
                        break;
                    case "TableName":
                        TableName = p.Value;
                        break;
                    case "TableFilter":
                        TableFilter = p.Value;
                        break;
                    case "Column":
                        {
                            // An empty column value moves on to the next parameter without adding
                            // a column.
                            if (string.IsNullOrEmpty(p.Value))
                                continue;

                            Columns.Add(AzureColumnProperty.FromConfigValue(p.Value));
                        }
                        break;

                    case "RequestLimit":
                        {
                            // Text that does not parse leaves the previous value, which is 10 on a
                            // fresh reader.
                            if (int.TryParse(p.Value, out int i))
                            {
                                RequestLimit = i;
                            }
                        }
                        break;

                    case "UpdateBatchSize":
                        {
                            // Text that does not parse leaves the previous value, which is 50 on a
                            // fresh reader.
                            if (int.TryParse(p.Value, out int i))
                            {
                                UpdateBatchSize = i;
                            }
                        }
                        break;
                    case "DefaultPartitionKey":
                        DefaultPartitionKey = p.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Hosts the property grid inside the control behind the given window handle. The grid
        /// edits this reader directly through AzureTableConnectionProperties, and Dock Fill makes
        /// the control fill its parent.
        /// </summary>
        public void DisplayConfigurationUI(nint parent)
        {
            Control parentControl = Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new AzureTableConnectionProperties(this);
            }

            _connectionIf.Font = parentControl.Font;
            _connectionIf.Size = new System.Drawing.Size(parentControl.Width, parentControl.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            parentControl.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// A missing account, key or table name returns false with no message. Otherwise it checks
        /// the connection by running schema discovery, which can create the table and append
        /// columns to Columns. Any exception is shown in a message box and also yields false.
        /// </summary>
        public bool Validate()
        {
            try
            {
                if (string.IsNullOrEmpty(AccountName))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(AccessKey))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(TableName))
                {
                    return false;
                }

                GetDefaultDataSchema(); // Forces a discovery of the tables columns

                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Azure Table Storage", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }

            return false;
        }

        // Registry Members
        public IDataSourceReader GetReader() => this;

        /// <summary>
        /// Key Name of the Item in the Connection Library
        /// </summary>
        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey { get; set; }

        /// <summary>
        /// Only AccountName and AccessKey come from the library entry. If no entry exists for
        /// RegistryKey, nothing changes.
        /// </summary>
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            ConnectionRegistryItem connection = provider.Get(RegistryKey);
            if (connection != null)
            {
                foreach (ProviderParameter p in connection.Parameters)
                {
                    switch (p.Name)
                    {
                        case "AccountName":
                            AccountName = p.Value;
                            break;

                        case "AccessKey":
                            AccessKey = p.Value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Without a library key the grid edits this reader directly. With one, the wrapper view is
        /// returned, which shows AccountName read-only and hides AccessKey.
        /// </summary>
        public object GetRegistryInterface()
        {
            if (string.IsNullOrEmpty(RegistryKey))
            {
                return this;
            }

            return new AzureTableDataSourceReaderWithRegistry(this);
        }

        /// <summary>
        /// Holds exactly the two values InitializeFromRegistry reads back, with the key encrypted.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("AccountName", AccountName),
                new ProviderParameter("AccessKey", SecurityService.EncryptValue(AccessKey))
            };
        }

        /// <summary>
        /// Builds a separate reader for the lookup. Its account and key come from the lookup's
        /// config or fall back to this reader's values. The table defaults to the lookup's name,
        /// and the filter comes only from the config.
        /// </summary>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            AzureTableDataSourceReader reader = new AzureTableDataSourceReader();

            reader.AccountName = source.Config.ContainsKey("AccountName") ? source.Config["AccountName"] : AccountName;
            reader.AccessKey = source.Config.ContainsKey("AccessKey") ? source.Config["AccessKey"] : AccessKey;
            reader.TableFilter = source.Config.ContainsKey("TableFilter") ? source.Config["TableFilter"] : null;
            reader.TableName = source.Config.ContainsKey("TableName") ? source.Config["TableName"] : source.Name;
            reader.Initialize(SecurityService);

            // Discovery contacts the service and can create the table, as in GetDefaultDataSchema.
            DataSchema discoveredSchema = reader.GetDefaultDataSchema();

            reader.SchemaMap = new DataSchema();

            // Keeps only the requested columns, matched case-insensitively. The outer loop runs
            // over the discovered schema, so the kept columns follow discovery order rather than
            // the order of columns.
            foreach (DataSchemaItem item in discoveredSchema.Map)
            {
                foreach (string column in columns)
                {
                    if (item.ColumnName.Equals(column, StringComparison.OrdinalIgnoreCase))
                    {
                        reader.SchemaMap.Map.Add(item.Copy());
                    }
                }
            }

            return reader.GetDataTable();
        }


        /// <summary>
        /// Reduces a sampled property value to one of a small set of column types. Single, Double
        /// and Decimal become double, Byte, Int16 and Int32 become int, and DateTimeOffset becomes
        /// DateTime. Null and any other type become string, so an empty value in the first sampled
        /// entity fixes that column as a string.
        /// </summary>
        private Type GetEntityPropertyDataType(object value)
        {
            if (value == null)
            {
                return typeof(string);
            }

            switch (value.GetType().FullName)
            {
                case "System.Byte[]":
                    return typeof(byte[]);

                case "System.Boolean":
                    return typeof(bool);

                case "System.DateTimeOffset":
                case "System.DateTime":
                    return typeof(DateTime);

                case "System.Single":
                case "System.Double":
                case "System.Decimal":
                    return typeof(double);

                case "System.Guid":
                    return typeof(Guid);

                case "System.Byte":
                case "System.Int16":
                case "System.Int32":
                    return typeof(int);

                case "System.Int64":
                    return typeof(long);

                default:
                    return typeof(string);
            }
        }

        public IEnumerable<string> GetTables(string accountName, string accessKey)
        {
            return GetTables(SecurityService, accountName, accessKey);
        }

        /// <summary>
        /// The key is decrypted before building the shared-key credential. Enumerating Query pages
        /// through every table in the account before the list is returned.
        /// </summary>
        public static IEnumerable<string> GetTables(IDataSourceSecurityService securityService, string accountName, string accessKey)
        {
            List<string> result = new List<string>();

            var service = new TableServiceClient(
                AzureStorageEndpoint.Table(accountName),
                new TableSharedKeyCredential(accountName, securityService.DecyptValue(accessKey)));

            foreach (TableItem item in service.Query())
            {
                result.Add(item.Name);
            }

            return result;
        }

        public IEnumerable<string> GetContainers(string accountName, string accessKey)
        {
            return GetContainers(SecurityService, accountName, accessKey);
        }

        /// <summary>
        /// Lists the account's blob container names in the same way, for the Blobs folder of the
        /// library view.
        /// </summary>
        public static IEnumerable<string> GetContainers(IDataSourceSecurityService securityService, string accountName, string accessKey)
        {
            List<string> result = new List<string>();

            var client = new BlobServiceClient(
                AzureStorageEndpoint.Blob(accountName),
                new StorageSharedKeyCredential(accountName, securityService.DecyptValue(accessKey)));

            foreach (BlobContainerItem item in client.GetBlobContainers())
            {
                result.Add(item.Name);
            }

            return result;
        }

        /// <summary>
        /// Design mode is always allowed. Otherwise at least one "Azure" claim is needed.
        /// </summary>
        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            if (request.Mode == LicenseValidatorRequestMode.Design)
            {
                return new LicenseValidatorResponse(true);
            }

            if (request.GetClaims("Azure").Count > 0)
                return new LicenseValidatorResponse(true);

            return new LicenseValidatorResponse(false, "Azure", "A Azure Runtime License is required.");
        }

        /// <summary>
        /// A new client is built and the key decrypted on every call; nothing is cached between
        /// reads.
        /// </summary>
        public TableServiceClient GetStorageAccount()
        {
            return new TableServiceClient(
                AzureStorageEndpoint.Table(AccountName),
                new TableSharedKeyCredential(AccountName, SecurityService.DecyptValue(AccessKey)));
        }

        public RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return new RegistryConnectionInfo()
            {
                GroupName = "Azure Connections",
                ConnectionGroupImage = RegistryImageEnum.AzureCloudService,
                ConnectionImage = RegistryImageEnum.AzureCloudService
            };
        }

        /// <summary>
        /// Builds a Tables folder and a Blobs folder. Both lists are fetched from the service while
        /// the view is built, so an unreachable account fails here. Blob items open
        /// AzureBlobDataSourceReader through its ContainerName parameter.
        /// </summary>
        public RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            var table = new RegistryFolder()
            {
                FolderName = "Tables",
                Image = RegistryImageEnum.Sheet,
                Completed = true,
                FolderObjectType = new RegistryFolderType()
                {
                    Preview = true,
                    ParameterName = "TableName",
                    DataType = InstanceHelper.GetTypeNameString(typeof(AzureTableDataSourceReader)),
                    Image = RegistryImageEnum.AzureCloudServiceTable
                }
            };

            table.AddFolderItems(GetTables(AccountName, AccessKey));

            var blob = new RegistryFolder()
            {
                FolderName = "Blobs",
                Image = RegistryImageEnum.Sheet,
                Completed = true,
                FolderObjectType = new RegistryFolderType()
                {
                    Preview = true,
                    ParameterName = "ContainerName",
                    DataType = InstanceHelper.GetTypeNameString(typeof(AzureBlobDataSourceReader)),
                    Image = RegistryImageEnum.AzureCloudServiceBlob
                }
            };

            blob.AddFolderItems(GetContainers(AccountName, AccessKey));

            return new RegistryViewContainer(null, table, blob);
        }

        /// <summary>
        /// This source has no separate configuration interface for the library view.
        /// </summary>
        public object GetRegistryViewConfigurationInterface()
        {
            return null;
        }
    }
}
