/*
 * Reads the records of one Dynamics 365 entity into a DataTableStore by building FetchXML
 * requests. A full load pages through the entity with a paging cookie. A keyed load sends one
 * request per chunk of key values, in parallel, each worker using its own cloned proxy.
 * FillDataTable is shared by both loads and turns SDK attribute types into plain column values.
 * The same class also saves and restores its settings as provider parameters, picks a writer, and
 * answers lookups, option-set, state, owner and publish requests. It also builds a browse tree for
 * the connection library. Connection details live in a Configuration object that child readers in
 * GetLookupTable share, so Entity and OrganisationServiceUrl must be set before any query runs.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.MSCrm2011.Interfaces;
using Belverel.DataSync.Providers.MSCrm2011.TypeConverters;
using Belverel.DataSync.Providers.MSCrm2011.UI;
using Belverel.DataSync.Providers.UI.TypeEditors;
using Belverel.DataSync.Providers.UI.Wizard;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// One reader per entity: the properties below are shown in a property grid. Credential and
    /// connection values are forwarded to Configuration, while entity, paging and write options are
    /// held on the reader itself.
    /// </summary>
    [ProviderInfo(Name = "Microsoft Dynamics 365", Description = "Connects to Microsoft Dynamics 365(CE) On-Premise and Online", SortKey = 1400, Group = "CRM")]
    [DataTransformAssemblyReference(AssemblyReference = "Microsoft.Crm.Sdk.Proxy.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "Microsoft.Xrm.Sdk.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "System.Runtime.Serialization.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "Belverel.DataSync.OAuth2.dll")]
    public class MSCrmDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceLookup, IDataSourceLookupIncremental, IUIConnection, IRegistryConnectionUpdate, IDataSourceRegistryView
    {
        /// <summary>
        /// Configuration panel, created on the first DisplayConfigurationUI call and reused by
        /// later calls.
        /// </summary>
        private UI.ConnectionUIEntity _connectionIf;
        /// <summary>
        /// Set by InitializeFromRegistry and read by UpdateRegistry; it stays null if the reader
        /// was never loaded from a registry.
        /// </summary>
        private IDataSourceRegistryProvider _registryProvider;
        /// <summary>
        /// Explicit ID column name; when empty, EntityID derives the name from Entity.
        /// GetDefaultDataSchema also fills it through its out argument.
        /// </summary>
        private string _entityId;

        [Category("Authentication")]
        [Description("The credentials to use to connect to Dynamics 365")]
        public string Username
        {
            // No backing field here: reads and writes go straight to Configuration, so assigning a
            // new Configuration changes this value too.
            get { return Configuration.Username; }
            set { Configuration.Username = value; }
        }

        [Category("Authentication")]
        [Description("The Oauth ClientId used to connect to Dynamics 365")]
        [ReadOnly(true)]
        public string ClientId
        {
            // Read-only in the property grid, but Initialize and InitializeFromRegistry still set
            // it through Configuration.
            get { return Configuration.ClientId; }
            set { Configuration.ClientId = value; }
        }

        [Category("Connection")]
        [Description("URL to the Dynamics 365 Organisation SOAP/WCF Service")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.OrganisationServiceUrl")]
        public string OrganisationServiceUrl
        {
            // Stored in Configuration, which builds the Connection from it; Validate rejects an
            // empty value.
            get { return Configuration.OrganisationServiceUrl; }
            set { Configuration.OrganisationServiceUrl = value; }
        }

        [Category("Connection")]
        [Description("Dynamics 365 Authentication Provider Scheme to use")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.CrmAuthenticationProvider")]
        public MsCrmAuthProvider CrmAuthenticationProvider
        {
            // Maps to Configuration.EndpointType, which decides which credential parameters
            // GetInitializationParameters and GetRegistryInitializationParameters emit.
            get { return Configuration.EndpointType; }
            set { Configuration.EndpointType = value; }
        }

        [Category("Connection")]
        [Description("Dynamics 365 Entity Name")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.Entity")]
        [TypeConverter(typeof(EntityTypeConverter))]
        public string Entity { get; set; }

        [Category("Connection")]
        [Description("Bypass Plugin Execution on Write")]
        public bool BypassPluginExecution { get; set; }

        [Category("Connection")]
        [Description("Number of records to return in each request max 5000.")]
        public int PageSize { get; set; }

        [Category("Connection")]
        [Description("Dynamics Service HTTP Request Timeout")]
        public TimeSpan Timeout
        {
            // Stored in Configuration; Initialize parses it from the HttpRequestTimeout parameter
            // with TimeSpan.TryParse.
            get { return Configuration.Timeout; }
            set { Configuration.Timeout = value; }
        }

        [Category("Connection")]
        [Description("Entity ID Column Name")]
        [ReadOnly(true)]
        public string EntityID
        {
            get
            {
                // An explicit name wins over the derived one.
                if (!string.IsNullOrEmpty(_entityId))
                {
                    return _entityId;
                }
                // Derived name: an Entity of "Account" with no override gives "accountid". A null
                // Entity throws here when no override is set.
                return Entity.ToLowerInvariant() + "id";
            }
            set
            {
                // Assigning null or empty brings back the derived name on the next read.
                _entityId = value;
            }
        }

        [Category("Connection")]
        [Description("Filter Expression to Apply to FetchXML expression.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string FetchXmlFilterExpression { get; set; }

        [Category("Connection")]
        [Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling { get; set; }

        [Category("Connection")]
        [Description("Number of updates to send to server in each request.")]
        public int UpdateBatchSize { get; set; }

        [Browsable(false)]
        public MsCrmConnection Connection
        {
            // Each read calls Configuration.GetConnection with the security service and this
            // reader; every load and request below starts from here.
            get { return Configuration.GetConnection(SecurityService, this); }
        }

        [Category("Connection")]
        [Description("Maximum parallel requests sent to Dynamics 365 Server.")]
        [TypeConverter(typeof(ThreadTypeConverter))]
        public int ThreadCount
        {
            get
            {
                // Used as MaxDegreeOfParallelism for the keyed and composite loads.
                return _threadCount;
            }
            set
            {
                // A value above pOptions.SysMaxThreads is dropped without error and the previous
                // count is kept. Initialize goes through this setter too.
                if (value <= pOptions.SysMaxThreads)
                    _threadCount = value;
            }
        }

        [Category("Connection")]
        [Description("Output the Request Data to the Log.")]
        public bool OnErrorOutputRequestDetails { get; set; }

        /// <summary>
        /// Supplies the SysMaxThreads ceiling that the ThreadCount setter checks against.
        /// </summary>
        private readonly ParallelExecutionOptions pOptions = new ParallelExecutionOptions();
        private int _threadCount;

        [Category("Connection")]
        [Description("Enable Cookies on Write, False=Auto only when Threads > 1 and No. Batches > 10")]
        public bool EnableAffinityCookie { get; set; } = true;

        /// <summary>
        /// Holds the connection and credential state. GetLookupTable hands this same instance to
        /// the readers it creates.
        /// </summary>
        [Browsable(false)] public Configuration Configuration { get; set; } = new Configuration();

        public MSCrmDataSourceReader()
        {
            // Assigned to the field directly, so the SysMaxThreads check in the setter is skipped
            // for the default of 1.
            _threadCount = 1;
            PageSize = 5000;
            DateTimeHandling = DateTimeKind.Utc;
            UpdateBatchSize = 1;
            OnErrorOutputRequestDetails = true;
            // Advertises the keyed GetDataTable overload used for incremental loads.
            SupportsIncrementalReconciliation = true;
            Timeout = TimeSpan.FromSeconds(180);
        }

        /// <summary>
        /// Full load. Each pass builds a new fetch document for the current page and cookie, runs
        /// it with retry, and fills rows. The loop ends when the server reports no more records or
        /// FillDataTable reports an abort.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // The Guid identifier column is added before any row, so AddWithIdentifier in
            // FillDataTable has a column to fill.
            dt.AddIdentifierColumn(typeof(Guid));

            // Mapping and entity metadata are read once and reused on every page. The
            // SchemaColumns lookups below rely on this metadata.
            var info = new MSCrmDataLoadInfo(
                new DataSchemaMapping(SchemaMap, Side),
                MSCrmSchemaHelper.GetEntitySchema(Connection, Entity, out _));

            // A single proxy is enough here, because pages are fetched one after another.
            var proxy = Connection.GetProxy();
            var page = 1;
            // Empty on the first page. Each later page sends the cookie returned by the previous
            // response.
            string pCookie = string.Empty;
            var moreRecords = true;

            while (moreRecords)
            {
                // A new document on every pass, because the page number and cookie attributes
                // change.
                var xmlDoc = new XmlDocument();

                XmlElement fetch = xmlDoc.CreateElement("fetch");
                XmlElement entity = xmlDoc.CreateElement("entity");

                // The ID attribute is always requested first, so FillDataTable can read
                // entity.Attributes[EntityID] for the row identifier.
                entity.InnerXml += "<attribute name=\"" + EntityID + "\" />";

                // Two mapped columns may resolve to the same attribute; this set keeps the
                // attribute from being listed twice.
                var addedColumns = new HashSet<string>();

                foreach (var column in SchemaMap.Map)
                {
                    var mappedColumn = GetMappedSourceColumn(column.ColumnName);

                    // Columns with no source mapping, the ID column (already added), and names
                    // missing from the entity metadata are skipped.
                    if (!string.IsNullOrEmpty(mappedColumn) && !mappedColumn.Equals(EntityID) && info.SchemaColumns.ContainsKey(mappedColumn))
                    {
                        // AttributeOf gives the attribute to fetch for a metadata entry. An empty
                        // result falls back to the entry's own LogicalName, the same rule
                        // FillDataTable uses when it reads values.
                        var columnName = MSCrmSchemaTransformer.AttributeOf(info.SchemaColumns[mappedColumn]);

                        if (string.IsNullOrEmpty(columnName))
                        {
                            columnName = info.SchemaColumns[mappedColumn].LogicalName;
                        }

                        if (!string.IsNullOrEmpty(columnName))
                        {
                            // The resolved name must itself be a key of SchemaColumns. Metadata
                            // with IsValidForRead unset is left out, just like metadata with it
                            // set to false.
                            if (info.SchemaColumns[columnName].IsValidForRead.HasValue)
                            {
                                // Don't include columns that aren't valid to read!
                                if (info.SchemaColumns[columnName].IsValidForRead.Value && !addedColumns.Contains(columnName))
                                {
                                    entity.InnerXml += "<attribute name=\"" + columnName + "\" />";
                                    addedColumns.Add(columnName);
                                }
                            }
                        }
                    }
                }

                XmlAttribute xmlEntityAttribute = xmlDoc.CreateAttribute("name");
                xmlEntityAttribute.Value = Entity;

                XmlAttribute xmlMappingAttribute = xmlDoc.CreateAttribute("mapping");
                xmlMappingAttribute.Value = "logical";

                XmlAttribute xmlPageAttribute = xmlDoc.CreateAttribute("page");
                xmlPageAttribute.Value = page.ToString();

                XmlAttribute xmlCountAttribute = xmlDoc.CreateAttribute("count");
                xmlCountAttribute.Value = PageSize.ToString();

                XmlAttribute xmlPagingCookieAttribute = xmlDoc.CreateAttribute("paging-cookie");
                xmlPagingCookieAttribute.Value = pCookie;

                // Fetch attributes: logical mapping, the paging cookie, the page number and the
                // page size. The entity name goes on the entity element.
                fetch.Attributes.Append(xmlMappingAttribute);
                fetch.Attributes.Append(xmlPagingCookieAttribute);
                fetch.Attributes.Append(xmlPageAttribute);
                fetch.Attributes.Append(xmlCountAttribute);
                entity.Attributes.Append(xmlEntityAttribute);
                fetch.AppendChild(entity);

                // The filter fragment is added after the generated attribute list, so it must be
                // well-formed FetchXML that can sit inside the entity element.
                if (!String.IsNullOrEmpty(FetchXmlFilterExpression))
                {
                    entity.InnerXml += FetchXmlFilterExpression;
                }

                // The request goes through MsCrmRetry rather than a plain proxy call.
                var rx = MsCrmRetry.RetrieveMultipleWithIncrementalRetry(proxy, new FetchExpression(fetch.OuterXml));

                // The cookie and the more-records flag are saved before filling, so the next pass
                // can continue from this page.
                pCookie = rx.PagingCookie;
                moreRecords = rx.MoreRecords;

                // false means AddWithIdentifier returned ABORT; the loop ends at once and the rows
                // already added are returned.
                if (!FillDataTable(info, dt, proxy, rx))
                    break;

                // With PageSize 5000 and 12,000 matching records, pages 1, 2 and 3 are requested,
                // and the third reports no more records.
                page++;
            }

            return dt;
        }

        /// <summary>
        /// Keyed load: only rows whose key is in keyset are fetched, through one "in" condition per
        /// chunk of keys, with chunks run in parallel.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            // Keysets with several key columns need an or-of-and filter, built by
            // GetDataTableComposite.
            if (keyset.IsCompositeKeySet)
            {
                return GetDataTableComposite(dt, keyset);
            }

            dt.AddIdentifierColumn(typeof(Guid));

            // An empty keyset sends no request and returns the table with only the identifier
            // column added.
            if (keyset.KeyValues.Any())
            {
                var info = new MSCrmDataLoadInfo(
                    new DataSchemaMapping(SchemaMap, Side),
                    MSCrmSchemaHelper.GetEntitySchema(Connection, Entity, out _));

                var serviceProxy = Connection.GetProxy();

                // With the default PageSize of 5000 the chunk size becomes 500; a PageSize of 200
                // stays 200.
                var pSize = PageSize;

                if (pSize > 500) // Max Request Size of 1000 in Crm. for IN expressions
                {
                    pSize = 500;
                }

                // Thread-local Parallel.ForEach: localInit gives each worker a proxy, the body
                // reuses and returns it, and localFinally disposes it. The same dt and info are
                // shared by every worker.
                Parallel.ForEach(keyset.KeyValues.ChunkList(pSize), new ParallelOptions() { MaxDegreeOfParallelism = ThreadCount },
                    () => // Each new Parallel
                    {
                        // A clone per worker, so concurrent requests never share the one proxy
                        // from Connection.
                        return serviceProxy.CloneProxy();
                    },
                    (chunk, loopState, index, proxy) =>
                    {
                        // Checked before each chunk using the current row count. Break stops new
                        // chunks from being scheduled, but chunks already running still finish.
                        if (dt.ContinueLoad != null && dt.ContinueLoad(dt.Rows.Count) == false)
                        {
                            loopState.Break();

                            // The proxy is still returned so localFinally disposes it.
                            return proxy;
                        }

                        // ROW KEY Batch Load...
                        var xmlDoc = new XmlDocument();

                        var fetch = xmlDoc.CreateElement("fetch");
                        var entity = xmlDoc.CreateElement("entity");

                        // Same column selection as the full load, rebuilt for each chunk because
                        // each chunk has its own document.
                        entity.InnerXml += "<attribute name=\"" + EntityID + "\" />";

                        var addedColumns = new HashSet<string>();

                        foreach (var column in SchemaMap.Map)
                        {
                            var mappedColumn = GetMappedSourceColumn(column.ColumnName);

                            if (!string.IsNullOrEmpty(mappedColumn) && !mappedColumn.Equals(EntityID) && info.SchemaColumns.ContainsKey(mappedColumn))
                            {
                                var columnName = MSCrmSchemaTransformer.AttributeOf(info.SchemaColumns[mappedColumn]);

                                if (string.IsNullOrEmpty(columnName))
                                {
                                    columnName = info.SchemaColumns[mappedColumn].LogicalName;
                                }

                                if (!string.IsNullOrEmpty(columnName))
                                {
                                    if (info.SchemaColumns[columnName].IsValidForRead.HasValue)
                                    {
                                        // Don't include columns that aren't valid to read!
                                        if (info.SchemaColumns[columnName].IsValidForRead.Value && !addedColumns.Contains(columnName))
                                        {
                                            entity.InnerXml += "<attribute name=\"" + columnName + "\" />";
                                    
                                            addedColumns.Add(columnName);
                                        }
                                    }
                                }
                            }
                        }

                        var xmlEntityAttribute = xmlDoc.CreateAttribute("name");
                        xmlEntityAttribute.Value = Entity;

                        var xmlMappingAttribute = xmlDoc.CreateAttribute("mapping");
                        xmlMappingAttribute.Value = "logical";

                        var xmlPageAttribute = xmlDoc.CreateAttribute("page");
                        // Each chunk is one request for page 1 with up to 1000 records and an
                        // empty cookie; there is no paging loop here.
                        xmlPageAttribute.Value = "1";

                        var xmlCountAttribute = xmlDoc.CreateAttribute("count");
                        xmlCountAttribute.Value = "1000";

                        var xmlPagingCookieAttribute = xmlDoc.CreateAttribute("paging-cookie");
                        xmlPagingCookieAttribute.Value = string.Empty;

                        fetch.Attributes.Append(xmlMappingAttribute);
                        fetch.Attributes.Append(xmlPagingCookieAttribute);
                        fetch.Attributes.Append(xmlPageAttribute);
                        fetch.Attributes.Append(xmlCountAttribute);
                        entity.Attributes.Append(xmlEntityAttribute);

                        fetch.AppendChild(entity);

                        //http://support.microsoft.com/kb/2805543

                        if (String.IsNullOrEmpty(FetchXmlFilterExpression))
                        {
                            // Only taken without a custom filter. The key column is mapped to its
                            // destination attribute name for the condition.
                            var filter = new StringBuilder();

                            var column = info.Mapping.MapColumnToDestination(keyset.KeyColumn);
                            
                            filter.AppendLine("<filter type=\"and\">");
                            filter.AppendFormat("<condition attribute=\"{0}\" operator=\"in\">{1}", column, Environment.NewLine);
                            
                            // Null keys are skipped, and each value is XML-escaped. Keys A and B
                            // give <condition attribute="x" operator="in"> with
                            // <value>A</value><value>B</value>.
                            foreach (var o in chunk)
                            {
                                if (o != null)
                                    filter.AppendFormat("<value>{0}</value>{1}", SecurityElement.Escape(o.ToString()), Environment.NewLine);
                            }
                            
                            filter.AppendLine("</condition>");                                                        
                            filter.AppendLine("</filter>");

                            entity.InnerXml += filter.ToString();
                        }
                        else
                        {
                            // Thrown inside Parallel.ForEach, so the caller receives it wrapped in
                            // an AggregateException.
                            throw new ArgumentException("Cannot use a FetchXmlFilterExpression with Incremental Data Load.");
                        }

                        var entities = MsCrmRetry.RetrieveMultipleWithIncrementalRetry(proxy, new FetchExpression(fetch.OuterXml));

                        // Called from several workers at once on the same dt, so rows are added
                        // concurrently. The abort result is not checked; stopping depends on the
                        // ContinueLoad test at the start of the next chunk.
                        FillDataTable(info, dt, proxy, entities);

                        return proxy;
                    },
                    (proxy) =>
                    {
                        // Runs once per worker after its last chunk and releases the cloned proxy.
                        proxy.Dispose();
                    }
                );
            }

            return dt;
        }

        /// <summary>
        /// Multi-column variant of the keyed load: each key tuple becomes an and-group of equality
        /// conditions, and the groups of a chunk are joined with or.
        /// </summary>
        private DataTableStore GetDataTableComposite(DataTableStore dt, DataTableKeySet keyset)
        {
            // The Guid identifier column is added before any worker runs, the same as in the
            // single-key overload.
            dt.AddIdentifierColumn(typeof(Guid));

            // An empty composite keyset sends no request and returns the table with only the
            // identifier column.
            if (keyset.CompositeKeyValues.Any())
            {
                var info = new MSCrmDataLoadInfo(
                    new DataSchemaMapping(SchemaMap, Side),
                    MSCrmSchemaHelper.GetEntitySchema(Connection, Entity, out _));

                var serviceProxy = Connection.GetProxy();

                var pSize = PageSize;

                // The chunk size is capped at 100 tuples, so the default PageSize of 5000 gives
                // 100 tuples per request.
                if (pSize > 100) // Max Request Size of 1000 in Crm.
                {
                    pSize = 100;
                }

                Parallel.ForEach(keyset.CompositeKeyValues.ChunkList(pSize), new ParallelOptions() { MaxDegreeOfParallelism = ThreadCount },
                    () => // Each new Parallel
                    {
                        // Each worker clones its own proxy from the one from Connection, for the
                        // same reason as in the keyed load.
                        return serviceProxy.CloneProxy();
                    },
                    (chunk, loopState, index, proxy) =>
                    {
                        // Same ContinueLoad check as the keyed load, made before each chunk.
                        if (dt.ContinueLoad != null && dt.ContinueLoad(dt.Rows.Count) == false)
                        {
                            loopState.Break();

                            return proxy;
                        }

                        // ROW KEY Batch Load...
                        var xmlDoc = new XmlDocument();

                        var fetch = xmlDoc.CreateElement("fetch");
                        var entity = xmlDoc.CreateElement("entity");

                        // The column selection is the same as in the keyed load.
                        entity.InnerXml += "<attribute name=\"" + EntityID + "\" />";

                        var addedColumns = new HashSet<string>();

                        foreach (var column in SchemaMap.Map)
                        {
                            var mappedColumn = GetMappedSourceColumn(column.ColumnName);

                            if (!string.IsNullOrEmpty(mappedColumn) && !mappedColumn.Equals(EntityID) && info.SchemaColumns.ContainsKey(mappedColumn))
                            {
                                var columnName = MSCrmSchemaTransformer.AttributeOf(info.SchemaColumns[mappedColumn]);

                                if (string.IsNullOrEmpty(columnName))
                                {
                                    columnName = info.SchemaColumns[mappedColumn].LogicalName;
                                }

                                if (!string.IsNullOrEmpty(columnName))
                                {
                                    if (info.SchemaColumns[columnName].IsValidForRead.HasValue)
                                    {
                                        // Don't include columns that aren't valid to read!
                                        if (info.SchemaColumns[columnName].IsValidForRead.Value && !addedColumns.Contains(columnName))
                                        {
                                            entity.InnerXml += "<attribute name=\"" + columnName + "\" />";
                                            addedColumns.Add(columnName);
                                        }
                                    }
                                }
                            }
                        }

                        var xmlEntityAttribute = xmlDoc.CreateAttribute("name");
                        xmlEntityAttribute.Value = Entity;

                        var xmlMappingAttribute = xmlDoc.CreateAttribute("mapping");
                        xmlMappingAttribute.Value = "logical";

                        var xmlPageAttribute = xmlDoc.CreateAttribute("page");
                        xmlPageAttribute.Value = "1";

                        var xmlCountAttribute = xmlDoc.CreateAttribute("count");
                        // Again one page of up to 1000 records per chunk, with no cookie loop.
                        xmlCountAttribute.Value = "1000";

                        var xmlPagingCookieAttribute = xmlDoc.CreateAttribute("paging-cookie");
                        xmlPagingCookieAttribute.Value = string.Empty;

                        fetch.Attributes.Append(xmlMappingAttribute);
                        fetch.Attributes.Append(xmlPagingCookieAttribute);
                        fetch.Attributes.Append(xmlPageAttribute);
                        fetch.Attributes.Append(xmlCountAttribute);
                        entity.Attributes.Append(xmlEntityAttribute);

                        fetch.AppendChild(entity);

                        //http://support.microsoft.com/kb/2805543

                        if (String.IsNullOrEmpty(FetchXmlFilterExpression))
                        {
                            var filter = new StringBuilder();

                            // The outer or matches any tuple in the chunk.
                            filter.AppendLine("<filter type=\"or\">");

                            foreach (var rows in chunk)
                            {
                                // A null tuple adds no group.
                                if (rows != null)
                                {                                
                                    filter.Append("<filter type=\"and\">");

                                    // Position i in the tuple belongs to CompositeKeyColumns[i],
                                    // so tuple and column order must agree. The tuple ("x", null)
                                    // over columns a, b gives a eq "x" and b null.
                                    for (var i = 0; i < keyset.CompositeKeyColumns.Length; i++)
                                    {
                                        var column = info.Mapping.MapColumnToDestination(keyset.CompositeKeyColumns[i]);
                                        var value = rows[i];

                                        // A null part becomes a null test, because an eq condition
                                        // cannot match a missing value.
                                        if (value == null)
                                        {
                                            filter.Append("<condition attribute=\"" + column + "\" operator=\"null\" />");
                                        }
                                        else if (value.GetType() == typeof(DateTime))
                                        {
                                            // The "s" specifier writes a sortable date-time with
                                            // no offset, the same for DateTime and DateTimeOffset
                                            // values.
                                            filter.Append(string.Format("<condition attribute=\"{0}\" operator=\"eq\" value=\"{1:s}\" />", column, value));
                                        }
                                        else if (value.GetType() == typeof(DateTimeOffset))
                                        {
                                            filter.Append(string.Format("<condition attribute=\"{0}\" operator=\"eq\" value=\"{1:s}\" />", column, value));
                                        }
                                        else if (value.GetType() == typeof(DataSync.Date))
                                        {
                                            // The custom Date type is written through the same "s"
                                            // format string.
                                            filter.Append(string.Format("<condition attribute=\"{0}\" operator=\"eq\" value=\"{1:s}\" />", column, value));
                                        }
                                        else
                                        {
                                            // Other values go through ToString and are XML-escaped
                                            // before being placed in the attribute.
                                            filter.Append("<condition attribute=\"" + column + "\" operator=\"eq\" value=\"" +SecurityElement.Escape(value.ToString()) + "\" />");
                                        }
                                    }

                                    filter.AppendLine("</filter>");
                                }
                            }
                                                     
                            filter.AppendLine("</filter>");

                            entity.InnerXml += filter.ToString();
                        }
                        else
                        {
                            // Raised within the parallel loop, so it reaches the caller as part of
                            // an AggregateException.
                            throw new ArgumentException("Cannot use a FetchXmlFilterExpression with Incremental Data Load.");
                        }

                        var entities = MsCrmRetry.RetrieveMultipleWithIncrementalRetry(proxy, new FetchExpression(fetch.OuterXml));

                        // As in the keyed load, concurrent fills share dt, and the abort result is
                        // not checked.
                        FillDataTable(info, dt, proxy, entities);

                        return proxy;
                    },
                    (proxy) =>
                    {
                        proxy.Dispose();
                    }
                );
            }

            return dt;
        }

        /// <summary>
        /// Turns each returned record into a row. Values are converted by SDK type and by the
        /// suffix of the destination column name, then to the column's DataType. Returns false as
        /// soon as a row add is aborted, otherwise true.
        /// </summary>
        private bool FillDataTable(MSCrmDataLoadInfo info, DataTableStore dt, MsCrmProxy proxy, EntityCollection result)
        {
            foreach (Microsoft.Xrm.Sdk.Entity entity in result.Entities)
            {
                var dtRow = dt.NewRow();

                // Only the included columns are filled. Cells whose attribute is missing from the
                // record are left unset.
                foreach (var column in SchemaMap.GetIncludedColumns())
                {
                    // The destination column name is the key into the entity metadata.
                    var attributeKey = info.Mapping.MapColumnToDestination(column);

                    try
                    {
                        if (info.SchemaColumns.ContainsKey(attributeKey))
                        {
                            // Same attribute resolution as the query builders, so the key read
                            // here matches the attribute that was requested.
                            var key = MSCrmSchemaTransformer.AttributeOf(info.SchemaColumns[attributeKey]);

                            if (string.IsNullOrEmpty(key))
                            {
                                key = info.SchemaColumns[attributeKey].LogicalName;
                            }

                            if (entity.Attributes.ContainsKey(key))
                            {
                                object value = entity.Attributes[key];

                                // Option set handling: for a column ending in "name", an int
                                // column gets the raw value and any other type gets the label. If
                                // the value is not in the list, the raw value is used. For any
                                // other column name, the raw int is used.
                                if (value is OptionSetValue)
                                {
                                    if (attributeKey.EndsWith("name", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (column.DataType == typeof(int))
                                        {
                                            value = ((OptionSetValue)value).Value;
                                        }
                                        else
                                        {
                                            // Labels are fetched from the server once per
                                            // attribute and cached in info.PicklistValues. If two
                                            // workers miss at the same moment, both fetch and the
                                            // later write is kept.
                                            if (!info.PicklistValues.ContainsKey(key))
                                            {
                                                var pList =
                                                    MSCrmSchemaHelper.GetOptionSetValues(proxy, Entity, key);

                                                info.PicklistValues.AddOrUpdate(key, pList,
                                                    (k, v) => (info.PicklistValues[k] = v));
                                            }

                                            // With a cached list {1:"Active"}, a value of 1 in a
                                            // string column "statuscodename" becomes "Active", and
                                            // a value of 7 stays 7.
                                            if (info.PicklistValues[key].ContainsKey(((OptionSetValue)value).Value))
                                            {
                                                value = info.PicklistValues[key][((OptionSetValue)value).Value];
                                            }
                                            else
                                            {
                                                value = ((OptionSetValue)value).Value;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        value = ((OptionSetValue)value).Value;
                                    }
                                }
                                else if (value is EntityReference)
                                {
                                    if (attributeKey.EndsWith("name", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (column.DataType == typeof(Guid))
                                        {
                                            value = ((EntityReference)value).Id;
                                        }
                                        else
                                        {
                                            value = ((EntityReference)value).Name;
                                        }
                                    }
                                    else if (attributeKey.EndsWith("code", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (column.DataType == typeof(Guid))
                                        {
                                            value = ((EntityReference)value).Id;
                                        }
                                        else
                                        {
                                            value = ((EntityReference)value).LogicalName;
                                        }
                                    }
                                    else if (attributeKey.EndsWith("type", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (column.DataType == typeof(Guid))
                                        {
                                            value = ((EntityReference)value).Id;
                                        }
                                        else
                                        {
                                            value = ((EntityReference)value).LogicalName;
                                        }
                                    }
                                    else
                                    {
                                        value = ((EntityReference)value).Id;
                                    }
                                }
                                else if (value is EntityCollection)
                                {
                                    // Party lists become strings of the form "logicalname|id", or
                                    // "addressused|value" for parties with no party reference. No
                                    // entries gives null.
                                    var responses = new List<string>();

                                    foreach (var party in ((EntityCollection)value).Entities)
                                    {
                                        if (party.Attributes != null && party.Attributes.ContainsKey("partyid"))
                                        {
                                            var partyReference = (EntityReference)party.Attributes["partyid"];

                                            if (partyReference != null)
                                            {
                                                responses.Add(string.Format("{0}|{1}", partyReference.LogicalName, partyReference.Id));
                                            }
                                        }
                                        else if (party.Attributes != null && party.Attributes.ContainsKey("addressused"))
                                        {
                                            responses.Add(string.Format("addressused|{0}", party.Attributes["addressused"]));
                                        }
                                    }

                                    value = responses.Count == 0 ? null : responses.ToArray();
                                }
                                else if (value is Money)
                                {
                                    // Money is stored as its decimal Value.
                                    value = ((Money)value).Value;
                                }
                                else if (value is DateTime)
                                {
                                    // Date-only attributes become the Date type and are not
                                    // shifted. Other DateTime values follow DateTimeHandling, and
                                    // Unspecified keeps them unchanged.
                                    if (info.SchemaColumns[attributeKey] is DateTimeAttributeMetadata metadata && metadata.DateTimeBehavior?.Value == "DateOnly")
                                    {
                                        value = DataSchemaTypeConverter.ConvertTo<Date>(value);
                                    }
                                    else
                                    {
                                        if (DateTimeHandling == DateTimeKind.Utc)
                                        {
                                            value = ((DateTime)value).ToUniversalTime();
                                        }
                                        else if (DateTimeHandling == DateTimeKind.Local)
                                        {
                                            value = ((DateTime)value).ToLocalTime();
                                        }
                                    }
                                }
                                else if (value is BooleanManagedProperty)
                                {
                                    // The managed-property wrapper is reduced to its bool Value.
                                    value = ((BooleanManagedProperty)value).Value;
                                }
                                else if (value is OptionSetValueCollection)
                                {
                                    // Multi-select option sets: a "name" column gets an array of
                                    // labels, and any other column gets an int array. An empty
                                    // selection gives null.
                                    if (attributeKey.EndsWith("name", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(key))
                                    {
                                        var pList =
                                                info.PicklistValues.ContainsKey(key) ? info.PicklistValues[key] : null;

                                        if (pList == null)
                                        {
                                            // Labels come from the attribute metadata's OptionSet,
                                            // not from a server call. If the metadata is not
                                            // multi-select, no list is built and each value falls
                                            // back to OptionSetValue.ToString.
                                            var schemaValue = info.SchemaColumns[key] as MultiSelectPicklistAttributeMetadata;

                                            if (schemaValue != null)
                                            {
                                                // Cached by direct assignment, so the list is built
                                                // only once per attribute, the same as for single
                                                // option sets.
                                                info.PicklistValues[key] = MSCrmSchemaHelper.GetOptionSetValues(schemaValue.OptionSet);
                                                pList = info.PicklistValues[key];
                                            }
                                        }

                                        if (value != null)
                                        {
                                            var pValues = new List<string>();

                                            foreach (OptionSetValue o in ((OptionSetValueCollection)value))
                                            {
                                                string v;

                                                if (pList != null && pList.TryGetValue(o.Value, out v))
                                                {
                                                    pValues.Add(v);
                                                }
                                                else
                                                {
                                                    pValues.Add(o.ToString());
                                                }
                                            }
                                            value = pValues.Count == 0 ? null : pValues.ToArray();
                                        }
                                    }
                                    else
                                    {
                                        if (value != null)
                                        {
                                            var pValues = new List<int>();

                                            foreach (OptionSetValue o in (OptionSetValueCollection)value)
                                            {
                                                pValues.Add(o.Value);
                                            }
                                            value = pValues.Count == 0 ? null : pValues.ToArray();
                                        }
                                    }
                                }

                                // Every branch ends here; the converted value is coerced to the
                                // column's DataType before it is stored.
                                dtRow[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(value, column.DataType);
                            }
                        }
                    }
                    catch (FormatException ex)
                    {
                        throw new ArgumentException(
                            string.Format(
                                "Input string was not in a correct format. Couldn't convert value <{0}> in [{1}] Column.  Expected type is {2}.",
                                entity.Attributes[attributeKey], attributeKey, column.DataType), ex);
                    }
                }

                // The row is keyed by the ID attribute, converted to Guid. ABORT ends this result
                // set; in the full load it also ends paging.
                if (dt.Rows.AddWithIdentifier(dtRow, DataSchemaTypeConverter.ConvertTo<Guid>(entity.Attributes[EntityID])) == DataTableStore.ABORT)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Besides building the schema, the out argument overwrites _entityId with the ID column
        /// name found in the metadata. The schema is also cached through SetSchemaCache.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            var schema = MSCrmSchemaHelper.GetDefaultDataSchema(Connection, Entity, out _entityId);

            SetSchemaCache(schema);

            return schema;
        }

        /// <summary>
        /// Narrows the default schema to the columns listed by MSCrmEntityMapHelper for this
        /// Entity, keeping the order of the default schema. An empty map returns the whole default
        /// schema.
        /// </summary>
        public override DataSchema GetDefaultMap()
        {
            var schema = new DataSchema();

            var map = MSCrmEntityMapHelper.GetMap(Entity);

            if (map.Keys.Count == 0)
            {
                return GetDefaultDataSchema(true);
            }

            foreach (var column in GetDefaultDataSchema(true).Map)
            {
                if (map.ContainsKey(column.ColumnName))
                {
                    schema.Map.Add(column);
                }
            }

            return schema;
        }

        /// <summary>
        /// Serializes the reader for Initialize. RegistryKey comes first, then entity and behaviour
        /// settings with their config keys, then credentials that depend on EndpointType. Secrets
        /// go through SecurityService.EncryptValue, and the expiry uses the round-trip "o" format.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>();
            
            parameters.Add(new ProviderParameter("RegistryKey", RegistryKey));

            parameters.AddRange(new[] {
                new ProviderParameter("OrganisationServiceUrl", OrganisationServiceUrl),
                new ProviderParameter("CrmAuthenticationProvider", CrmAuthenticationProvider.ToString()),
                new ProviderParameter("Entity", Entity, GetConfigKey("Entity")),
                new ProviderParameter("EntityID", EntityID, GetConfigKey("EntityID")),
                new ProviderParameter("BypassPluginExecution", BypassPluginExecution.ToString(), GetConfigKey("BypassPluginExecution")),
                new ProviderParameter("EnableAffinityCookie", EnableAffinityCookie.ToString(), GetConfigKey("EnableAffinityCookie")),
                new ProviderParameter("FetchXmlFilterExpression", FetchXmlFilterExpression, GetConfigKey("FetchXmlFilterExpression")),
                new ProviderParameter("HttpRequestTimeout", Timeout.ToString(), GetConfigKey("HttpRequestTimeout")),
                new ProviderParameter("PageSize", PageSize.ToString(), GetConfigKey("PageSize")),
                new ProviderParameter("UpdateBatchSize", UpdateBatchSize.ToString(), GetConfigKey("UpdateBatchSize")),
                new ProviderParameter("ThreadCount", ThreadCount.ToString(), GetConfigKey("ThreadCount")),
                new ProviderParameter("DateTimeHandling", DateTimeHandling.ToString(), GetConfigKey("DateTimeHandling")),
                new ProviderParameter("OnErrorOutputRequestDetails", OnErrorOutputRequestDetails.ToString(), GetConfigKey("OnErrorOutputRequestDetails"))});

            // Username and domain authentication sends username, encrypted password and domain.
            if (Configuration.EndpointType == MsCrmAuthProvider.Federated || Configuration.EndpointType == MsCrmAuthProvider.Windows)
            {
                parameters.AddRange(new[] {
                    new ProviderParameter("Username", Configuration.Username),
                    new ProviderParameter("Password", SecurityService.EncryptValue(Configuration.Password)),
                    new ProviderParameter("Domain", Configuration.Domain)});
            }

            // Full OAuth2 settings; the client secret and both tokens are encrypted.
            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2)
            {
                parameters.AddRange(new[] {
                    new ProviderParameter("OAuth_AuthoriseUrl", Configuration.AuthoriseUrl),
                    new ProviderParameter("OAuth_TokenUrl", Configuration.TokenUrl),
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),
                    new ProviderParameter("OAuth_ClientSecret", SecurityService.EncryptValue(Configuration.ClientSecret)),
                    new ProviderParameter("OAuth_CertificateThumbprint", Configuration.CertificateThumbprint),
                    new ProviderParameter("OAuth_GrantType", Configuration.GrantType),
                    new ProviderParameter("OAuth_Prompt", Configuration.Prompt),
                    new ProviderParameter("OAuth_Scope", Configuration.Scope),
                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o"))});
            }

            // The remaining OAuth2 endpoint type needs only the client id, the tokens and their
            // expiry.
            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2Belverel)
            {
                parameters.AddRange(new[] {
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),
                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o"))});
            }

            return parameters;
        }

        /// <summary>
        /// Reverses GetInitializationParameters. Every parameter's config key is registered first,
        /// then the value is applied by name, and unknown names are ignored. A failed TryParse
        /// keeps the current value, while an invalid enum name makes Enum.Parse throw.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (ProviderParameter parameter in parameters)
            {
                AddConfigKey(parameter.Name, parameter.ConfigKey);

                switch (parameter.Name)
                {
                    case "RegistryKey":
                        RegistryKey = parameter.Value;
                        break;
                    case "OrganisationServiceUrl":
                        OrganisationServiceUrl = parameter.Value;
                        break;
                    case "CrmAuthenticationProvider":
                        // Parsed case-insensitively, so "oauth2" and "Oauth2" give the same value.
                        CrmAuthenticationProvider = (MsCrmAuthProvider)Enum.Parse(typeof(MsCrmAuthProvider), parameter.Value, true);
                        break;
                    case "Entity":
                        Entity = parameter.Value;
                        break;
                    case "EntityID":
                        // Stored as an override, so it keeps priority over the name derived from
                        // Entity whatever order the parameters arrive in.
                        EntityID = parameter.Value;
                        break;
                    case "FetchXmlFilterExpression":
                        FetchXmlFilterExpression = parameter.Value;
                        break;
                    case "PageSize":
                        if (int.TryParse(parameter.Value, out var pSize))
                        {
                            PageSize = pSize;
                        }
                        break;
                    case "UpdateBatchSize":
                        if (int.TryParse(parameter.Value, out var ubSize))
                        {
                            UpdateBatchSize = ubSize;
                        }
                        break;
                    case "ThreadCount":
                        if (int.TryParse(parameter.Value, out var tCount))
                        {
                            // Goes through the setter, so a count above SysMaxThreads is dropped
                            // and the previous value is kept.
                            ThreadCount = tCount;
                        }
                        break;
                    case "DateTimeHandling":
                        DateTimeHandling = (DateTimeKind)Enum.Parse(typeof(DateTimeKind), parameter.Value, true);
                        break;
                    case "HttpRequestTimeout":
                        if (TimeSpan.TryParse(parameter.Value, out var ts))
                        {
                            Timeout = ts;
                        }
                        break;
                    case "OnErrorOutputRequestDetails":
                        if (bool.TryParse(parameter.Value, out var output))
                        {
                            OnErrorOutputRequestDetails = output;
                        }
                        break;
                    case "BypassPluginExecution":
                        if (bool.TryParse(parameter.Value, out var bypass))
                        {
                            BypassPluginExecution = bypass;
                        }
                        break;
                    case "EnableAffinityCookie":
                        if (bool.TryParse(parameter.Value, out var enableAffinityCookie))
                        {
                            EnableAffinityCookie = enableAffinityCookie;
                        }
                        break;
                    case "Username":
                        Configuration.Username = parameter.Value;
                        break;
                    case "Domain":
                        Configuration.Domain = parameter.Value;
                        break;
                    case "Password":
                        // Assigned as received; GetInitializationParameters wrote this value
                        // through EncryptValue.
                        Configuration.Password = parameter.Value;
                        break;
                    case "OAuth_AuthoriseUrl":
                        Configuration.AuthoriseUrl = parameter.Value;
                        break;
                    case "OAuth_TokenUrl":
                        Configuration.TokenUrl = parameter.Value;
                        break;
                    case "OAuth_ClientId":
                        Configuration.ClientId = parameter.Value;
                        break;
                    case "OAuth_ClientSecret":
                        Configuration.ClientSecret = parameter.Value;
                        break;
                    case "OAuth_CertificateThumbprint":
                        Configuration.CertificateThumbprint = parameter.Value;
                        break;
                    case "OAuth_GrantType":
                        Configuration.GrantType = parameter.Value;
                        break;
                    case "OAuth_Prompt":
                        Configuration.Prompt = parameter.Value;
                        break;
                    case "OAuth_Scope":
                        Configuration.Scope = parameter.Value;
                        break;
                    case "OAuth_AccessToken":
                        Configuration.AccessToken = parameter.Value;
                        break;
                    case "OAuth_RefreshToken":
                        Configuration.RefreshToken = parameter.Value;
                        break;
                    case "OAuth_TokenExpires":
                        if (DateTime.TryParse(parameter.Value, out var expires))
                        {
                            // The "o" string carries an offset and TryParse returns local time, so
                            // converting back restores the saved UTC instant.
                            Configuration.Expires = expires.ToUniversalTime();
                        }
                        break;
                }
            }
        }

        public override IDataSourceWriter GetWriter()
        {
            if (Entity.Equals("listmember")) // Special case for Marketing list items...
            {
                return new MSCrmListMemberDataSourceWriter()
                {
                    SchemaMap = SchemaMap
                };
            }

            if (MSCrmSchemaHelper.GetServerVersion(Connection.GetProxy()) > new Version("8.2.2.0"))
            {
                if (UpdateBatchSize > 1)
                {
                    return new MSCrmDataSourceWriterThreaded365()
                    {
                        SchemaMap = SchemaMap
                    };
                }

                return new MSCrmDataSourceWriter365()
                {
                    SchemaMap = SchemaMap
                };
            }
          
            if (UpdateBatchSize > 1)
            {
                return new MSCrmDataSourceWriterThreaded()
                {
                    SchemaMap = SchemaMap
                };
            }
          
            return new MSCrmDataSourceWriter()
            {
                SchemaMap = SchemaMap
            };
        }

        /// <summary>
        /// Hosts the configuration panel inside the Windows Forms control behind the given handle.
        /// The panel is created once, then resized to fill the parent and added to it.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            var parentContorl = Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new UI.ConnectionUIEntity(this);
            }
            _connectionIf.Font = parentContorl.Font;
            _connectionIf.Size = new System.Drawing.Size(parentContorl.Width, parentContorl.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            parentContorl.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Only the service URL and Entity must be non-empty; credentials are not checked here.
        /// </summary>
        public bool Validate()
        {
            if (string.IsNullOrEmpty(OrganisationServiceUrl))
            {
                return false;
            }

            if (string.IsNullOrEmpty(Entity))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The reader acts as its own setup object, so this returns the same instance.
        /// </summary>
        public IDataSourceReader GetReader()
        {
            return this;
        }

        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        /// <summary>
        /// Copies only connection-level settings (URL, authentication and credentials) from the
        /// stored entry named by RegistryKey. Entity and paging settings stay as they are, and an
        /// unknown key changes nothing.
        /// </summary>
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            _registryProvider = provider;

            var provderInfo = provider.Get(RegistryKey);

            if (provderInfo != null)
            {
                foreach (var parameter in provderInfo.Parameters)
                {
                    switch (parameter.Name)
                    {
                        case "OrganisationServiceUrl":
                            OrganisationServiceUrl = parameter.Value;
                            break;
                        case "CrmAuthenticationProvider":
                            CrmAuthenticationProvider = (MsCrmAuthProvider)Enum.Parse(typeof(MsCrmAuthProvider), parameter.Value, true);
                            break;
                        case "Username":
                            Configuration.Username = parameter.Value;
                            break;
                        case "Domain":
                            Configuration.Domain = parameter.Value;
                            break;
                        case "Password":
                            Configuration.Password = parameter.Value;
                            break;
                        case "OAuth_AuthoriseUrl":
                            Configuration.AuthoriseUrl = parameter.Value;
                            break;
                        case "OAuth_TokenUrl":
                            Configuration.TokenUrl = parameter.Value;
                            break;
                        case "OAuth_ClientId":
                            Configuration.ClientId = parameter.Value;
                            break;
                        case "OAuth_ClientSecret":
                            Configuration.ClientSecret = parameter.Value;
                            break;
                        case "OAuth_CertificateThumbprint":
                            Configuration.CertificateThumbprint = parameter.Value;
                            break;
                        case "OAuth_GrantType":
                            Configuration.GrantType = parameter.Value;
                            break;
                        case "OAuth_Prompt":
                            Configuration.Prompt = parameter.Value;
                            break;
                        case "OAuth_Scope":
                            Configuration.Scope = parameter.Value;
                            break;
                        case "OAuth_AccessToken":
                            Configuration.AccessToken = parameter.Value;
                            break;
                        case "OAuth_RefreshToken":
                            Configuration.RefreshToken = parameter.Value;
                            break;
                        case "OAuth_TokenExpires":
                            if (DateTime.TryParse(parameter.Value, out var expires))
                            {
                                Configuration.Expires = expires.ToUniversalTime();
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The connection-level subset of GetInitializationParameters, using the same names that
        /// InitializeFromRegistry reads. Secrets are encrypted in the same way.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            var parameters = new List<ProviderParameter>();

            parameters.AddRange(new[] {
                new ProviderParameter("OrganisationServiceUrl", OrganisationServiceUrl),
                new ProviderParameter("CrmAuthenticationProvider", CrmAuthenticationProvider.ToString())});

            if (Configuration.EndpointType == MsCrmAuthProvider.Federated || Configuration.EndpointType == MsCrmAuthProvider.Windows)
            {
                parameters.AddRange(new[] {
                    new ProviderParameter("Username", Configuration.Username),
                    new ProviderParameter("Password", SecurityService.EncryptValue(Configuration.Password)),
                    new ProviderParameter("Domain", Configuration.Domain)});
            }

            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2)
            {
                parameters.AddRange(new[] {
                    new ProviderParameter("OAuth_AuthoriseUrl", Configuration.AuthoriseUrl),
                    new ProviderParameter("OAuth_TokenUrl", Configuration.TokenUrl),
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),
                    new ProviderParameter("OAuth_ClientSecret", SecurityService.EncryptValue(Configuration.ClientSecret)),
                    new ProviderParameter("OAuth_CertificateThumbprint", Configuration.CertificateThumbprint),
                    new ProviderParameter("OAuth_GrantType", Configuration.GrantType),
                    new ProviderParameter("OAuth_Prompt", Configuration.Prompt),
                    new ProviderParameter("OAuth_Scope", Configuration.Scope),
                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o"))});
            }

            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2Belverel)
            {
                parameters.AddRange(new[] {
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),
                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o"))});
            }

            return parameters;
        }

        /// <summary>
        /// With no RegistryKey the reader is returned itself; with a key it is wrapped in
        /// CrmDataSourceReaderWithRegistry.
        /// </summary>
        public object GetRegistryInterface()
        {
            if (string.IsNullOrEmpty(RegistryKey))
            {
                return this;
            }

            return new CrmDataSourceReaderWithRegistry(this);
        }

        /// <summary>
        /// Builds a throwaway reader for a lookup and loads only the requested columns. A name
        /// containing "|" is read as "entity|list" and served by the option-set reader; any other
        /// name is an entity. Config entries override both parts.
        /// </summary>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            if (!string.IsNullOrEmpty(source.Name) && source.Name.Contains("|"))
            {
                // "contact|mylist" gives Entity "contact" and List "mylist", unless Config
                // supplies Entity or List.
                var values = source.Name.Split('|');

                var reader = new MSCrmOptionSetDataSourceReader
                {
                    Configuration = Configuration,
                    OrganisationServiceUrl = source.Config.ContainsKey("OrganisationServiceUrl") ? source.Config["OrganisationServiceUrl"] : OrganisationServiceUrl,
                    Entity = source.Config.ContainsKey("Entity") ? source.Config["Entity"] : values[0],
                    List = source.Config.ContainsKey("List") ? source.Config["List"] : values[1]
                };

                // The child shares this reader's Configuration and needs both services before it
                // can build a schema.
                reader.Initialize(TokenStoreService);
                reader.Initialize(SecurityService);

                var dSchema = reader.GetDefaultDataSchema();
                reader.SchemaMap = new DataSchema();

                // Columns are matched ignoring case and copied in the default schema's order, not
                // the order of the request.
                foreach (var r in dSchema.Map)
                {
                    foreach (var column in columns)
                    {
                        if (r.ColumnName.Equals(column, StringComparison.OrdinalIgnoreCase))
                        {
                            reader.SchemaMap.Map.Add(r.Copy());
                        }
                    }
                }

                return reader.GetDataTable();
            }

            // Entity lookup reader: FetchXmlFilterExpression comes only from Config, never from
            // this reader. DateTimeHandling from Config goes through Enum.Parse without
            // ignoreCase, so it must match the enum name's case.
            var dr = new MSCrmDataSourceReader
            {
                Configuration = Configuration,
                OrganisationServiceUrl = source.Config.ContainsKey("OrganisationServiceUrl") ? source.Config["OrganisationServiceUrl"] : OrganisationServiceUrl,
                DateTimeHandling = source.Config.ContainsKey("DateTimeHandling") ? (DateTimeKind)Enum.Parse(typeof(DateTimeKind), source.Config["DateTimeHandling"]) : DateTimeHandling,
                FetchXmlFilterExpression = source.Config.ContainsKey("FetchXmlFilterExpression") ? source.Config["FetchXmlFilterExpression"] : null,
                Entity = source.Config.ContainsKey("Entity") ? source.Config["Entity"] : source.Name
            };

            dr.Initialize(TokenStoreService);
            dr.Initialize(SecurityService);

            // The child fills its own ID override from the server metadata before its schema is
            // trimmed.
            var schema = dr.GetDefaultDataSchema();
            dr.SchemaMap = new DataSchema();

            foreach (var r in schema.Map)
            {
                foreach (var column in columns)
                {
                    if (r.ColumnName.Equals(column, StringComparison.OrdinalIgnoreCase))
                    {
                        dr.SchemaMap.Map.Add(r.Copy());
                    }
                }
            }

            // Runs the child's full paged load with the trimmed schema.
            return dr.GetDataTable();
        }

        /// <summary>
        /// Returns one column of the first record matching every condition, or null when nothing
        /// matches. Condition keys are used as raw attribute names, and the conversions differ from
        /// FillDataTable (see below).
        /// </summary>
        public object GetLookupValue(DataLookupSource source, string column, IDictionary<string, object> conditions)
        {
            var entity = source.Config.ContainsKey("Entity") ? source.Config["Entity"] : source.Name;
            var dateTimeHandling = source.Config.ContainsKey("DateTimeHandling") ? (DateTimeKind)Enum.Parse(typeof(DateTimeKind), source.Config["DateTimeHandling"]) : DateTimeHandling;

            var proxy = Connection.GetProxy();

            var fetch = new StringBuilder();

            // count="1" asks for a single record, so at most one entity is examined below.
            fetch.AppendLine("<fetch mapping=\"logical\" count=\"1\">");
            fetch.AppendLine(string.Format("<entity name=\"{0}\">", entity));

            fetch.AppendLine("<filter type=\"and\">");
            foreach (var c in conditions)
            {
                if (c.Value == null)
                {
                    fetch.AppendFormat("<condition attribute=\"{0}\" operator=\"null\" />", c.Key);
                }
                else if (c.Value.GetType() == typeof(DateTime))
                {
                    // DateTime, DateTimeOffset and Date values are written with the "s" format.
                    // Any other value is ToString'ed and XML-escaped.
                    fetch.AppendFormat("<condition attribute=\"{0}\" operator=\"eq\" value=\"{1}\" />", c.Key, ((DateTime)c.Value).ToString("s"));
                }
                else if (c.Value.GetType() == typeof(DateTimeOffset))
                {
                    fetch.AppendFormat("<condition attribute=\"{0}\" operator=\"eq\" value=\"{1}\" />", c.Key, ((DateTimeOffset)c.Value).ToString("s"));
                }
                else if (c.Value.GetType() == typeof(DataSync.Date))
                {
                    fetch.AppendFormat("<condition attribute=\"{0}\" operator=\"eq\" value=\"{1}\" />", c.Key, ((DataSync.Date)c.Value).ToString("s"));
                }
                else
                {
                    fetch.AppendFormat("<condition attribute=\"{0}\" operator=\"eq\" value=\"{1}\" />", c.Key, SecurityElement.Escape(c.Value.ToString()));
                }
            }
            fetch.AppendLine("</filter>");
            fetch.AppendLine("</entity>");
            fetch.AppendLine("</fetch>");

            var result = MsCrmRetry.RetrieveMultipleWithIncrementalRetry(proxy, new FetchExpression(fetch.ToString()));

            foreach (var e in result.Entities)
            {
                // If the column is missing on the record, the loop exits and the method returns
                // null.
                if (!e.Attributes.ContainsKey(column))
                {
                    break;
                }

                var value = e.Attributes[column];

                // Option sets always return the int value here; there is no label lookup as in
                // FillDataTable.
                if (value is OptionSetValue)
                {
                    return ((OptionSetValue)value).Value;
                }
                
                // Unlike FillDataTable, a "name" suffix returns the LogicalName and not the Name,
                // and there is no Guid-column case.
                if (value is EntityReference)
                {
                    if (column.EndsWith("name", StringComparison.OrdinalIgnoreCase))
                    {
                        return ((EntityReference)value).LogicalName;
                    }
                    if (column.EndsWith("code", StringComparison.OrdinalIgnoreCase))
                    {
                        return ((EntityReference)value).LogicalName;
                    }
                    if (column.EndsWith("type", StringComparison.OrdinalIgnoreCase))
                    {
                        return ((EntityReference)value).LogicalName;
                    }
                    return ((EntityReference)value).Id;
                }
                // Party lists use the same "logicalname|id" and "addressused|value" strings as
                // FillDataTable.
                if (value is EntityCollection)
                {
                    var responses = new List<string>();

                    foreach (var r in ((EntityCollection)value).Entities)
                    {
                        if (r.Attributes != null && r.Attributes.ContainsKey("partyid"))
                        {
                            var er = (EntityReference)r.Attributes["partyid"];

                            if (er != null)
                            {
                                responses.Add(string.Format("{0}|{1}", er.LogicalName, er.Id));
                            }
                        }
                        else if (r.Attributes != null && r.Attributes.ContainsKey("addressused"))
                        {
                            responses.Add(string.Format("addressused|{0}", r.Attributes["addressused"]));
                        }
                    }

                    return responses.Count == 0 ? null : responses.ToArray();
                }
                
                if (value is Money)
                {
                    return ((Money)value).Value;
                }
                
                // DateTimeHandling Unspecified falls out of this block, and the value is returned
                // unchanged by the final return. Date-only behaviour is not checked here.
                if (value is DateTime)
                {
                    if (dateTimeHandling == DateTimeKind.Utc)
                    {
                        return ((DateTime)value).ToUniversalTime();
                    }
                    if (dateTimeHandling == DateTimeKind.Local)
                    {
                        return ((DateTime)value).ToLocalTime();
                    }
                }

                if (value is BooleanManagedProperty)
                {
                    return ((BooleanManagedProperty)value).Value;
                }
                
                return value;
            }

            return null;
        }

        public Dictionary<string, int> GetOptionSet(string attributeName)
        {
            return GetOptionSet(Entity, attributeName);
        }

        /// <summary>
        /// Inverts the server's value-to-label list into label to value, with case-insensitive
        /// keys. Labels that differ only in case collapse into one entry.
        /// </summary>
        public Dictionary<string, int> GetOptionSet(string entityName, string attributeName)
        {
            Dictionary<string, int> options = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            var pList = MSCrmSchemaHelper.GetOptionSetValues(Connection.GetProxy(), entityName, attributeName);
            
            foreach (int i in pList.Keys)
            {
                options[pList[i]] = i;
            }

            return options;
        }

        /// <summary>
        /// Publishes all customizations through the retry helper on a fresh proxy.
        /// </summary>
        public void PublishAllCustomisations()
        {
            var request = new PublishAllXmlRequest();
            MsCrmRetry.ExecuteQueryWithIncrementalRetry(Connection.GetProxy(), request);
        }

        /// <summary>
        /// The caller's ParameterXml is passed through unchanged to PublishXmlRequest.
        /// </summary>
        public void PublishXmlRequest(string xml)
        {
            var request = new PublishXmlRequest
            {
                ParameterXml = xml
            };
            MsCrmRetry.ExecuteQueryWithIncrementalRetry(Connection.GetProxy(), request);
        }

        /// <summary>
        /// Sets state and status on the record of the current Entity whose Guid is the item's
        /// target identifier.
        /// </summary>
        public void SetState(Engine.DataCompareItem item, int stateCode, int statusCode)
        {
            var request = new SetStateRequest
            {
                EntityMoniker =
                    new EntityReference(Entity, item.GetTargetIdentifier<Guid>()),
                State = new OptionSetValue(stateCode),
                Status = new OptionSetValue(statusCode)
            };

            MsCrmRetry.ExecuteQueryWithIncrementalRetry(Connection.GetProxy(), request);
        }

        /// <summary>
        /// Assigns the target record to the given owner; type is the owner's logical name and
        /// defaults to "systemuser".
        /// </summary>
        public void SetOwner(Engine.DataCompareItem item, Guid id, string type = "systemuser")
        {
            var request = new AssignRequest
            {
                Assignee = new EntityReference()
                {
                    LogicalName = type,
                    Id = id
                },
                Target = new EntityReference()
                {
                    LogicalName = Entity,
                    Id = item.GetTargetIdentifier<Guid>()
                }
            };

            MsCrmRetry.ExecuteQueryWithIncrementalRetry(Connection.GetProxy(), request);
        }

        public OrganizationResponse ExecuteOrganizationRequest(OrganizationRequest request)
        {
            return MsCrmRetry.ExecuteQueryWithIncrementalRetry(Connection.GetProxy(), request);
        }

        /// <summary>
        /// The as cast gives null if the response is not an ExecuteWorkflowResponse.
        /// </summary>
        public ExecuteWorkflowResponse ExecuteWorkflowRequest(ExecuteWorkflowRequest request)
        {
            return MsCrmRetry.ExecuteQueryWithIncrementalRetry(Connection.GetProxy(), request) as ExecuteWorkflowResponse;
        }

        /// <summary>
        /// Defaults the comparison operator to "ge", so records modified at exactly datetime are
        /// included.
        /// </summary>
        public string GetFetchFilterXmlForModifiedSince(DateTime datetime)
        {
            return GetFetchFilterXmlForModifiedSince(datetime, "ge");
        }

        public string GetFetchFilterXmlForModifiedSince(DateTime datetime, string op)
        {
            // The "K" specifier writes "Z" for a Utc kind, an offset for Local and nothing for
            // Unspecified, so the DateTime's Kind decides how the server reads the value.
            return string.Format("<filter type=\"and\"><condition attribute=\"modifiedon\" operator=\"{0}\" value=\"{1}\" /></filter>", op, datetime.ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Checks its input, then copies the dictionary into an SDK AttributeCollection. A null
        /// dictionary throws ArgumentNullException, and an empty one throws ArgumentException with
        /// the parameter name as message.
        /// </summary>
        public void UpdateSourceRow(Dictionary<string, object> properties, Guid id)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            if (!properties.Any())
            {
                throw new ArgumentException(nameof(properties));
            }

            var values = new Microsoft.Xrm.Sdk.AttributeCollection();

            foreach (var property in properties.Keys)
            {
                values.Add(property, properties[property]);
            }

            UpdateSourceRow(values, id);
        }

        /// <summary>
        /// A null or empty collection returns without sending anything. Otherwise one UpdateRequest
        /// for the current Entity goes through ExecuteOrganizationRequest.
        /// </summary>
        public void UpdateSourceRow(Microsoft.Xrm.Sdk.AttributeCollection properties, Guid id)
        {
            if (properties != null && properties.Any())
            {
                ExecuteOrganizationRequest(new Microsoft.Xrm.Sdk.Messages.UpdateRequest
                {
                    Target = new Entity()
                    {
                        LogicalName = Entity,
                        Id = id,
                        Attributes = properties
                    }
                });
            }
        }

        /// <summary>
        /// Newest modifiedon of any entity: orders descending, takes one record, and returns null
        /// when there is no record or no modifiedon value. filter is placed raw inside the entity
        /// element.
        /// </summary>
        public DateTime? GetEntityLastChanged(string entityName, string filter = "")
        {
            var partial = string.Format("<fetch count=\"1\" mapping=\"logical\"><entity name=\"{0}\"><attribute name=\"modifiedon\"/>{1}<order attribute=\"modifiedon\" descending=\"true\"/></entity></fetch>", 
                entityName, 
                filter);

            var results = MsCrmRetry.RetrieveMultipleWithIncrementalRetry(Connection.GetProxy(), new FetchExpression(partial));

            foreach (Microsoft.Xrm.Sdk.Entity result in results.Entities)
            {
                if (result.Contains("modifiedon"))
                {
                    return DataSchemaTypeConverter.ConvertTo<DateTime>(result["modifiedon"]);
                }
            }

            return null;
        }

        /// <summary>
        /// The following helpers pass the current Connection to MSCrmSchemaHelper.
        /// </summary>
        public List<string> GetEntites()
        {
            return MSCrmSchemaHelper.GetEntites(Connection);
        }

        public List<string> GetManyToManyRelationships()
        {
            return MSCrmSchemaHelper.GetManyToManyRelationships(Connection);
        }

        public List<MSCrmSchemaOptionSetName> GetOptionSets(string entity)
        {
            return MSCrmSchemaHelper.GetOptionSetNames(Connection, entity);
        }

        public List<string> GetOptionSetNames(string entity)
        {
            // The same helper as GetOptionSets, keeping only the Name of each entry.
            return MSCrmSchemaHelper.GetOptionSetNames(Connection, entity).Select(l => l.Name).ToList();
        }

        /// <summary>
        /// Writes the connection-level parameters back under RegistryKey. It relies on the provider
        /// stored by InitializeFromRegistry.
        /// </summary>
        public void UpdateRegistry()
        {
            UpdateRegistry(_registryProvider, RegistryKey, GetRegistryInitializationParameters());
        }

        /// <summary>
        /// Trial mode always passes; otherwise a "DynamicsCRM" claim is required.
        /// </summary>
        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            if (request.Mode == LicenseValidatorRequestMode.Trial)
            {
                return new LicenseValidatorResponse(true);
            }

            if (request.GetClaims("DynamicsCRM").Any())
            {
                return new LicenseValidatorResponse(true);
            }

            return new LicenseValidatorResponse(false, "Dynamics 365", "A Dynamics 365 Runtime License is required.");
        }

        /// <summary>
        /// Group name and images for this provider's entries in the connection library.
        /// </summary>
        public RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return new RegistryConnectionInfo()
            {
                GroupName = "Dynamics 365 Connections", 
                ConnectionGroupImage = RegistryImageEnum.CrmConnect,
                ConnectionImage = RegistryImageEnum.CrmConnect
            };
        }

        /// <summary>
        /// Browse tree. A null parent gives the Fetch XML item plus Entities and Relationships
        /// folders filled from the server. The parent "Entities" gives a Lists folder of the option
        /// sets of entity id. Any other parent gives null.
        /// </summary>
        public RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            if (parent == null)
            {
                var fetchType = new RegistryFolderType
                {
                    DataType = "Belverel.DataSync.Providers.MSCrm2011.MSCrmFetchXmlDataSourceReader, Belverel.DataSync.Providers.MSCrm2011",
                    Image = RegistryImageEnum.SqlServerFilter,
                    Preview = false,
                    ParameterName = "FetchXml",
                };

                // One Fetch XML item with an empty key, backed by MSCrmFetchXmlDataSourceReader.
                fetchType.AddFolderItem(string.Empty, "Fetch XML");

                // Completed is false here, while Relationships and Lists use true.
                var entities = new RegistryFolder()
                {
                    FolderName = "Entities",
                    Image = RegistryImageEnum.Folder,
                    Completed = false,
                    FolderObjectType = new RegistryFolderType
                    {
                        Preview = true,
                        ParameterName = "Entity",
                        DataType = "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011",
                        Image = RegistryImageEnum.CrmEntityRoot
                    }
                };

                var relationships = new RegistryFolder()
                {
                    FolderName = "Relationships",
                    Image = RegistryImageEnum.Folder,
                    Completed = true,
                    FolderObjectType = new RegistryFolderType
                    {
                        Preview = true,
                        ParameterName = "Relationship",
                        DataType = "Belverel.DataSync.Providers.MSCrm2011.MSCrmManyToManyDataSourceReader, Belverel.DataSync.Providers.MSCrm2011",
                        Image = RegistryImageEnum.CrmEntityRoot
                    }
                };

                // Each entity or relationship name is used as both the key and the display text.
                foreach (var e in GetEntites())
                {
                    entities.AddFolderItem(e, e);
                }

                foreach (var r in GetManyToManyRelationships())
                {
                    relationships.AddFolderItem(r, r);
                }

                return new RegistryViewContainer(fetchType, new[]
                     {
                        entities,
                        relationships
                     });
            }

            if (parent == "Entities")
            {
                var optionSets = new RegistryFolder()
                {
                    FolderName = "Lists",
                    Image = RegistryImageEnum.Folder,
                    Completed = true,
                    FolderObjectType = new RegistryFolderType
                    {
                        Preview = true,
                        ParameterName = "List",
                        DataType = "Belverel.DataSync.Providers.MSCrm2011.MSCrmOptionSetDataSourceReader, Belverel.DataSync.Providers.MSCrm2011",
                        Image = RegistryImageEnum.CrmEntityRoot
                    }
                };

                // The entity id is passed as the Entity connection parameter, so option-set
                // readers opened from this folder know their entity.
                optionSets.FolderObjectType.AddConnectionParameter("Entity", id);

                foreach (var o in GetOptionSetNames(id))
                {
                    optionSets.AddFolderItem(o, o);
                }

                return new RegistryViewContainer(null, new[]
                    {
                        optionSets
                    });
            }

            return null;
        }

        /// <summary>
        /// No configuration interface is offered for the browse view, so this returns null.
        /// </summary>
        public object GetRegistryViewConfigurationInterface()
        {
            return null;
        }
    } 
}
