/*
 * Reads the rows of a Dynamics 365 many-to-many relationship's intersect entity into a
 * DataTableStore and carries the settings needed to connect and query. Connection and credential
 * values live in the shared Configuration object, and relationship settings live on the reader
 * itself. GetDataTable resolves the relationship to its intersect entity and pages through it with
 * FetchXML. Each returned attribute is flattened to a plain value and converted to the mapped
 * column type. Settings round-trip through GetInitializationParameters and Initialize, or, for
 * connection values only, through a connection library entry via InitializeFromRegistry,
 * GetRegistryInitializationParameters and UpdateRegistry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Microsoft.Xrm.Sdk;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// Registers the reader in the CRM provider group and lists the SDK and OAuth assemblies that
    /// must travel with any transform using it; it acts as reader, setup UI host, registry-backed
    /// connection and lookup source at once.
    /// </summary>
    [ProviderInfo(Name = "Microsoft Dynamics 365 - N:N", Description = "Manage Many to Many (N:N) Relationships", SortKey = 1390, Group = "CRM")]
    [DataTransformAssemblyReference(AssemblyReference = "Microsoft.Crm.Sdk.Proxy.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "Microsoft.Xrm.Sdk.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "System.Runtime.Serialization.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "Belverel.DataSync.OAuth2.dll")]
    public class MSCrmManyToManyDataSourceReader : DataReaderProviderBase,
        Belverel.DataSync.Interfaces.IDataSourceSetup, 
        Belverel.DataSync.Interfaces.IDataSourceRegistry, 
        Belverel.DataSync.Interfaces.IDataSourceLookup,
        Providers.MSCrm2011.Interfaces.IUIConnection,
        Providers.MSCrm2011.Interfaces.IRegistryConnectionUpdate
    {
        /// <summary>
        /// Configuration control created on the first DisplayConfigurationUI call and reused by
        /// later calls.
        /// </summary>
        Providers.MSCrm2011.UI.ConnectionUIManyToMany _connectionIf; 
        /// <summary>
        /// Set by InitializeFromRegistry; UpdateRegistry writes back through this provider, so it
        /// needs that earlier call.
        /// </summary>
        Belverel.DataSync.Interfaces.IDataSourceRegistryProvider _registryProvider;
        /// <summary>
        /// Explicit id column name, filled by the EntityID setter or by GetDefaultDataSchema
        /// through its out argument; when empty, EntityID derives a name from Relationship.
        /// </summary>
        string _entityId;

        [Category("Authentication")]
        [Description("The credentials to use to connect to Dynamics 365")]
        public string Username 
        {
            // Stored in Configuration, so any reader given the same Configuration instance, such
            // as the lookup reader in GetLookupTable, sees the change.
            get => Configuration.Username; 
            set => Configuration.Username = value;
        }

        [Category("Authentication")]
        [Description("The Oauth ClientId used to connect to Dynamics 365")]
        [ReadOnly(true)]
        public string ClientId 
        {
            // Shown read-only in the property grid but still settable in code, and Initialize and
            // InitializeFromRegistry both write it through Configuration.ClientId.
            get => Configuration.ClientId; 
            set => Configuration.ClientId = value;
        }

        [Category("Connection")]
        [Description("URL to the Dynamics 365 Organisation SOAP/WCF Service")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.OrganisationServiceUrl")]
        public string OrganisationServiceUrl 
        { 
            // Cached under the shared setting name, and read by Validate, which rejects an empty
            // value.
            get => Configuration.OrganisationServiceUrl; 
            set => Configuration.OrganisationServiceUrl = value; 
        }
        
        [Category("Connection")]
        [Description("Dynamics 365 Authentication Provider Scheme to use")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.CrmAuthenticationProvider")]
        public MsCrmAuthProvider CrmAuthenticationProvider 
        { 
            // Maps onto Configuration.EndpointType, which decides which credential parameters
            // GetInitializationParameters and GetRegistryInitializationParameters emit.
            get => Configuration.EndpointType; 
            set => Configuration.EndpointType = value;
        }
        
        /// <summary>
        /// Schema name of the N:N relationship; GetDataTable and GetDefaultDataSchema resolve it to
        /// its intersect entity, and EntityID falls back to a name built from it.
        /// </summary>
        [Category("Connection")]
        [Description("Relationship Name.")]
        [TypeConverter(typeof(Providers.MSCrm2011.TypeConverters.EntityManyToManyTypeConverter))]
		[ProviderCacheSetting(Name = "MSCrmDataSourceManyToManyReader2011.Relationship")]
        public string Relationship { get; set; }

        /// <summary>
        /// Defaults to Referencing and is saved and restored as text; an unparsable saved value
        /// leaves the current role in place.
        /// </summary>
        [Category("Connection")]
        [Description("Relationship Role Type.")]
        public MsCrmRelationshipRole RelationshipRole { get; set; }

        /// <summary>
        /// Sent as the FetchXML count attribute for every page, so it is the number of records each
        /// request returns.
        /// </summary>
        [Category("Connection")]
        [Description("Number of records to return in each request max 5000.")]
        public int PageSize { get; set; }

        /// <summary>
        /// Saved as HttpRequestTimeout in TimeSpan text form and read back with TimeSpan.TryParse,
        /// which keeps the current value if the text does not parse.
        /// </summary>
        [Category("Connection")]
        [Description("Dynamics Service HTTP Request Timeout")]
        public TimeSpan Timeout { get; set; }

        [Category("Connection")]
        [Description("Relationship ID Column Name")]
        [ReadOnly(true)]
        public string EntityID 
        { 
            // Returns the stored name when one is set, otherwise the lower-cased Relationship plus
            // "id", so "Account_Contact" gives "account_contactid"; the fallback needs
            // Relationship to be set.
            get
            {
                if (string.IsNullOrEmpty(_entityId))
                    return $"{Relationship.ToLowerInvariant()}id";
                else
                    return _entityId;
            }
            set
            {
                _entityId = value;
            }
        }

        [Category("Connection")]
        [Description("Filter Expression to Apply to FetchXML expression.")]
        [Editor(typeof(Providers.UI.TypeEditors.MultiLineEditor), typeof(UITypeEditor))]
        public string FetchXmlFilterExpression { get; set; }

        [Category("Connection")]
        [Description("Number of updates to send to server in each request.")]
        public int UpdateBatchSize { get; set; }

        /// <summary>
        /// Built from Configuration on every access rather than held in a field, so each use goes
        /// through Configuration.GetConnection with the current settings and SecurityService.
        /// </summary>
        [Browsable(false)]
        public MsCrmConnection Connection => Configuration.GetConnection(SecurityService, this);

        [Category("Connection")]
        [Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling { get; set; }
     
        [Browsable(false)]
        public Configuration Configuration { get; set; } = new Configuration();

        public MSCrmManyToManyDataSourceReader()
        {
            // Defaults: one update per batch, UTC dates, 5000-record pages, Referencing role and a
            // 180-second timeout.
            UpdateBatchSize = 1;
            DateTimeHandling = DateTimeKind.Utc;
            PageSize = 5000;
            RelationshipRole = MsCrmRelationshipRole.Referencing;
            Timeout = TimeSpan.FromSeconds(180);
        }

        /// <summary>
        /// Reads the relationship records page by page into the data table.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // The row identifier is a Guid taken from the EntityID attribute of each record when
            // the row is added.
            dt.AddIdentifierColumn(typeof(Guid));

            var map = new DataSchemaMapping(SchemaMap, Side);
            var _uniqueColumns = SchemaMap.GetUniqueColumns();
            var service = Connection.GetProxy();

            var crmService = service;

            // Resolves the relationship name to its details; only the intersect entity name is
            // used, both for the schema lookup and as the FetchXML entity name.
            var rel = MSCrmSchemaHelper.GetRelationshipDetail(service, Relationship);
            // Attribute metadata of the intersect entity keyed by attribute name; it decides which
            // mapped columns are queried and how each returned value is read.
            var entitySchema = MSCrmSchemaHelper.GetEntitySchema(Connection, rel.IntersectEntityName, out var entityName);
            // Option set labels per attribute, filled lazily and kept for the whole call so each
            // attribute's labels are fetched at most once across all pages.
            var _attributeOptionSetCache = new Dictionary<string, Dictionary<int, string>>();

            // Paging state: the first request asks for page 1 with an empty paging cookie, and
            // later requests send the cookie and MoreRecords flag from the previous result.
            var pageNumber = 1;
            var pagingCookie = string.Empty;
            var moreRecords = true;

            while (moreRecords)
            {
                // The FetchXML document is rebuilt from scratch for every page, so only the page
                // number and cookie change between requests.
                var fetchXml = new System.Xml.XmlDocument();
                var fetchElement = fetchXml.CreateElement("fetch");
                var entityElement = fetchXml.CreateElement("entity");

                //Always Add the Id
                entityElement.InnerXml += $"<attribute name=\"{EntityID}\" />";
                
                // Attribute names already added, so two mapped columns that share one root
                // attribute request it only once.
                var attributeHashSet = new HashSet<string>();

                // Add the attributes required 
                foreach (var mapping in SchemaMap.Map)
                {
                    // Finds the source column mapped to this schema column; unmapped columns are
                    // skipped.
                    var mappedAttribute = GetMappedSourceColumn(mapping.ColumnName);

                    if (string.IsNullOrEmpty(mappedAttribute))
                        continue;

                    // The id attribute was already added above, and the comparison is
                    // case-sensitive.
                    if (mappedAttribute.Equals(EntityID))
                        continue;
                    
                    // Mapped names the intersect entity does not define are left out of the query,
                    // and their cells stay unset when rows are read.
                    if (!entitySchema.ContainsKey(mappedAttribute))
                        continue;

                    // A derived attribute names the attribute it belongs to, and that root is what
                    // the query requests; ordinary attributes fall back to their own logical name.
                    var attributeRoot = entitySchema[mappedAttribute].AttributeOf;

                    if (string.IsNullOrEmpty(attributeRoot))
                        attributeRoot = entitySchema[mappedAttribute].LogicalName;

                    if (string.IsNullOrEmpty(attributeRoot))
                        continue;

                    // Only attributes whose read flag is present and true are queried; a missing
                    // flag counts as not readable.
                    if (!entitySchema[attributeRoot].IsValidForRead.HasValue)
                        continue;

                    if (!entitySchema[attributeRoot].IsValidForRead.Value)
                        continue;

                    if (attributeHashSet.Contains(attributeRoot))
                        continue;

                    // Attributes are added by appending raw XML to the entity element's InnerXml,
                    // one element per distinct root.
                    entityElement.InnerXml += $"<attribute name=\"{attributeRoot}\" />";
                    attributeHashSet.Add(attributeRoot);
                }

                // Create the rest of the FetchXml Query 
                var nameAttribute = fetchXml.CreateAttribute("name");
                // The query targets the intersect entity rather than either side of the
                // relationship.
                nameAttribute.Value = rel.IntersectEntityName;

                var mappingAttribute = fetchXml.CreateAttribute("mapping");
                mappingAttribute.Value = "logical";

                var pageNumberAttribute = fetchXml.CreateAttribute("page");
                pageNumberAttribute.Value = pageNumber.ToString();

                var countAttribute = fetchXml.CreateAttribute("count");
                countAttribute.Value = PageSize.ToString();

                var pagingCookieAttribute = fetchXml.CreateAttribute("paging-cookie");
                pagingCookieAttribute.Value = pagingCookie;

                // Attributes go onto the fetch element in the order mapping, paging-cookie, page,
                // count; on the first page the paging-cookie attribute is present but empty.
                fetchElement.Attributes.Append(mappingAttribute);
                fetchElement.Attributes.Append(pagingCookieAttribute);
                fetchElement.Attributes.Append(pageNumberAttribute);
                fetchElement.Attributes.Append(countAttribute);

                entityElement.Attributes.Append(nameAttribute);

                fetchElement.AppendChild(entityElement);

                // The filter text is appended as raw XML inside the entity element after the
                // attribute list, so it must be a well-formed fragment such as a filter element.
                if (!string.IsNullOrEmpty(FetchXmlFilterExpression))
                    entityElement.InnerXml += FetchXmlFilterExpression;

                // Sends the query through MsCrmRetry.RetrieveMultipleWithIncrementalRetry with the
                // FetchXML text of the fetch element.
                var result = MsCrmRetry.RetrieveMultipleWithIncrementalRetry(crmService, new Microsoft.Xrm.Sdk.Query.FetchExpression(fetchElement.OuterXml));

                // The cookie and flag from this response drive the next loop pass; the loop ends
                // after the page that reports no more records.
                pagingCookie = result.PagingCookie;
                moreRecords = result.MoreRecords;

                foreach (Entity item in result.Entities)
                {
                    var newrow = dt.NewRow();

                    // Each included schema column is filled from the record in turn, and the raw
                    // SDK value is flattened to a plain value before conversion.
                    foreach (DataSchemaItem mapping in SchemaMap.GetIncludedColumns())
                    {
                        // Gives the CRM attribute name for this column, which is then looked up in
                        // the entity metadata.
                        var mappedColumn = map.MapColumnToDestination(mapping);

                        try
                        {
                            if (!entitySchema.ContainsKey(mappedColumn))
                                continue;

                            // Resolves the root attribute for a derived column, so for example a
                            // name column reads the value stored under its root attribute.
                            var attributeRoot = MSCrmSchemaTransformer.AttributeOf(entitySchema[mappedColumn]);

                            if (string.IsNullOrEmpty(attributeRoot))
                                attributeRoot = entitySchema[mappedColumn].LogicalName;

                            // If the record has no value for the root attribute, the cell is left
                            // untouched.
                            if (item.Attributes.ContainsKey(attributeRoot))
                            {
                                object entityAttribute = item.Attributes[attributeRoot];

                                // Option set values give the numeric value, except for columns
                                // ending in "name", which get the cached label; with labels {2:
                                // "Active"}, value 2 gives "Active" and an unlisted 7 gives 7.
                                if (entityAttribute is OptionSetValue)
                                {
                                    if (mappedColumn.EndsWith("name", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!_attributeOptionSetCache.ContainsKey(attributeRoot))
                                            _attributeOptionSetCache.Add(attributeRoot, MSCrmSchemaHelper.GetOptionSetValues(service, Relationship, attributeRoot));

                                        if (_attributeOptionSetCache[attributeRoot].ContainsKey(((OptionSetValue)entityAttribute).Value))
                                            entityAttribute = _attributeOptionSetCache[attributeRoot][((OptionSetValue)entityAttribute).Value];
                                        else
                                            entityAttribute = ((OptionSetValue)entityAttribute).Value;
                                    }
                                    else
                                        entityAttribute = ((OptionSetValue)entityAttribute).Value;
                                }
                                else if (entityAttribute is EntityReference)
                                {
                                    // If we want the name and or Code or Type
                                    if (mappedColumn.EndsWith("name", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (mapping.DataType == typeof(Guid))
                                            entityAttribute = ((EntityReference)entityAttribute).Id;
                                        else
                                            entityAttribute = ((EntityReference)entityAttribute).Name;
                                    }
                                    else if (mappedColumn.EndsWith("code", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (mapping.DataType == typeof(Guid))
                                            entityAttribute = ((EntityReference)entityAttribute).Id;
                                        else
                                            entityAttribute = ((EntityReference)entityAttribute).LogicalName;
                                    }
                                    else if (mappedColumn.EndsWith("type", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (mapping.DataType == typeof(Guid))
                                            entityAttribute = ((EntityReference)entityAttribute).Id;
                                        else
                                            entityAttribute = ((EntityReference)entityAttribute).LogicalName;
                                    }
                                    else
                                        entityAttribute = ((EntityReference)entityAttribute).Id;
                                }
                                else if (entityAttribute is EntityCollection)
                                {
                                    // Party lists are flattened to strings: each member with
                                    // partyid gives "logicalname|id", and a member with only
                                    // addressused gives "addressused|value".
                                    List<string> aggregatedValues = new List<string>();

                                    if (entityAttribute != null)
                                    {
                                        foreach (Entity addItem in ((EntityCollection)entityAttribute).Entities)
                                        {
                                            if (addItem.Attributes != null && addItem.Attributes.ContainsKey("partyid"))
                                            {
                                                var entityReference = (EntityReference)addItem.Attributes["partyid"];
                                                if (entityReference != null)
                                                    aggregatedValues.Add($"{entityReference.LogicalName}|{entityReference.Id}");
                                            }
                                            else if (addItem.Attributes != null && addItem.Attributes.ContainsKey("addressused"))
                                            {
                                                aggregatedValues.Add($"addressused|{addItem.Attributes["addressused"]}");
                                            }
                                        }
                                    }

                                    // An empty result becomes null rather than an empty array, so
                                    // two parties give a two-element string array and none gives
                                    // null.
                                    entityAttribute = aggregatedValues.Count == 0 ? null : aggregatedValues.ToArray();
                                }
                                else if (entityAttribute is Money)
                                {
                                    // Money is reduced to its decimal amount.
                                    entityAttribute = ((Money)entityAttribute).Value;
                                }
                                else if (entityAttribute is DateTime)
                                {
                                    // Dates are converted to UTC or local time according to
                                    // DateTimeHandling; Unspecified leaves the value as returned.
                                    if (DateTimeHandling == DateTimeKind.Utc)
                                        entityAttribute = ((DateTime)entityAttribute).ToUniversalTime();
                                    else if (DateTimeHandling == DateTimeKind.Local)
                                        entityAttribute = ((DateTime)entityAttribute).ToLocalTime();
                                }
                                else if (entityAttribute is BooleanManagedProperty)
                                {
                                    entityAttribute = ((BooleanManagedProperty)entityAttribute).Value;
                                }

                                // Every flattened value, null included, passes through
                                // DataSchemaTypeConverter.ConvertTo with the column's declared
                                // type.
                                newrow[mapping.ColumnName] = DataSchemaTypeConverter.ConvertTo(entityAttribute, mapping.DataType);
                            }
                        }
                        catch (FormatException e)
                        {
                            // A failed conversion is rethrown as ArgumentException naming the
                            // column and expected type, with the original exception as inner
                            // exception.
                            throw new ArgumentException($"Input string was not in a correct format. Couldn't convert value <{item.Attributes[mappedColumn]}> in [{mappedColumn}] Column.  Expected type is {mapping.DataType}.", e);
                        }
                    }

                    // Adds the row keyed by the record's id; if the store answers ABORT, reading
                    // stops at once and the rows added so far are returned.
                    if (dt.Rows.AddWithIdentifier(newrow, DataSchemaTypeConverter.ConvertTo<Guid>(item.Attributes[EntityID])) == DataTableStore.ABORT)
                    {
                        moreRecords = false;
                        return dt;
                    }
                }
                // Page numbers advance together with the paging cookie, so page N+1 is requested
                // with the cookie returned for page N.
                pageNumber++;
            }
            return dt;
        }

        /// <summary>
        /// Get assigns the default schema to use
        /// </summary>
        /// <returns></returns>
        public override DataSchema GetDefaultDataSchema()
        {
            // Resolves the relationship to its intersect entity and builds the schema from that
            // entity's metadata.
            var service = Connection.GetProxy();
            var schema = MSCrmSchemaHelper.GetRelationshipDetail(service, Relationship);
            // The out argument overwrites _entityId, so after this call EntityID reports the
            // intersect entity's id column rather than the name built from Relationship.
            var result = MSCrmSchemaHelper.GetDefaultDataSchema(Connection, schema.IntersectEntityName, out _entityId);
            // Caches the schema for later use before returning it.
            SetSchemaCache(result);
            return result;
        }

        /// <summary>
        /// This Method returns the parameters that describe the current configuration. 
        /// </summary>
        /// <returns></returns>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            // Connection values are saved without a config key, while relationship and query
            // settings carry one from GetConfigKey; Initialize reads all of them back.
            List<ProviderParameter> result = new List<ProviderParameter>();

            result.Add(new ProviderParameter("RegistryKey", RegistryKey));
            result.AddRange(new ProviderParameter[] {
                new ProviderParameter("OrganisationServiceUrl", OrganisationServiceUrl),
                new ProviderParameter("CrmAuthenticationProvider", CrmAuthenticationProvider.ToString()),
                new ProviderParameter("Relationship", Relationship, GetConfigKey("Relationship")),
                new ProviderParameter("RelationshipRole", RelationshipRole.ToString(), GetConfigKey("RelationshipRole")),
                new ProviderParameter("EntityID", EntityID, GetConfigKey("EntityID")),
                new ProviderParameter("FetchXmlFilterExpression", FetchXmlFilterExpression, GetConfigKey("FetchXmlFilterExpression")),
                new ProviderParameter("HttpRequestTimeout", Timeout.ToString(), GetConfigKey("HttpRequestTimeout")),
                new ProviderParameter("PageSize", PageSize.ToString(), GetConfigKey("PageSize")),
                new ProviderParameter("UpdateBatchSize", UpdateBatchSize.ToString(), GetConfigKey("UpdateBatchSize")),
                new ProviderParameter("DateTimeHandling", DateTimeHandling.ToString(), GetConfigKey("DateTimeHandling"))
            });

            // Credentials are emitted only for the active endpoint type, and secrets such as the
            // password, client secret and tokens pass through SecurityService.EncryptValue.
            if ((Configuration.EndpointType == MsCrmAuthProvider.Federated || Configuration.EndpointType == MsCrmAuthProvider.Windows))
            {
                result.AddRange(new ProviderParameter[] {
                    new ProviderParameter("Username", Configuration.Username),
                    new ProviderParameter("Password", SecurityService.EncryptValue(Configuration.Password)),
                    new ProviderParameter("Domain", Configuration.Domain),
                });
            }

            // OAuth2 saves the full client setup plus tokens, and the expiry uses the round-trip
            // "o" format so Initialize can parse it back.
            if ((Configuration.EndpointType == MsCrmAuthProvider.Oauth2))
            {
                result.AddRange(new ProviderParameter[] {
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
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o")),
                });
            }

            // The Oauth2Belverel type saves only the client id, both tokens and the expiry.
            if ((Configuration.EndpointType == MsCrmAuthProvider.Oauth2Belverel))
            {
                result.AddRange(new ProviderParameter[] {
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),
                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o")),
                });
            }

            // Endpoint types other than these three add no credential parameters.
            return result;
        }

        /// <summary>
        /// This method initialises the class from a set of parameter values as a result of calling the
        /// GetInitializationParameters() method.
        /// </summary>
        /// <param name="parameters"></param>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var p in parameters)
            {
                // Each parameter's config key is recorded before its value is applied, whatever
                // its name.
                AddConfigKey(p.Name, p.ConfigKey);

                // Unknown names are ignored, and values are assigned exactly as stored, including
                // the encrypted secret fields.
                switch (p.Name)
                {
                    case "RegistryKey":
                        RegistryKey = p.Value;
                        break;
                    case "OrganisationServiceUrl":
                        OrganisationServiceUrl = p.Value;
                        break;
                    case "CrmAuthenticationProvider":
                        // Enum.Parse ignores case but throws for an unknown value, unlike
                        // RelationshipRole and the numeric settings, which keep their current
                        // value when the text does not parse.
                        CrmAuthenticationProvider = (MsCrmAuthProvider)Enum.Parse(typeof(MsCrmAuthProvider), p.Value, true);
                        break;
                    case "Relationship":
                        Relationship = p.Value;
                        break;
                    case "RelationshipRole":
                        if (Enum.TryParse(p.Value, out MsCrmRelationshipRole roleType))
                            RelationshipRole = roleType;
                        break;
                    case "EntityID":
                        EntityID = p.Value;
                        break;
                    case "FetchXmlFilterExpression":
                        FetchXmlFilterExpression = p.Value;
                        break;
                    case "PageSize":
                        if (int.TryParse(p.Value, out int pageSize))
                            PageSize = pageSize;
                        break;
                    case "UpdateBatchSize":
                        if (int.TryParse(p.Value, out int updateBatchSize))
                            UpdateBatchSize = updateBatchSize;
                        break;
                    case "DateTimeHandling":
                        // Also parsed with Enum.Parse, so an invalid value throws here.
                        DateTimeHandling = (DateTimeKind)Enum.Parse(typeof(System.DateTimeKind), p.Value, true);
                        break;
                    case "HttpRequestTimeout":
                        if (TimeSpan.TryParse(p.Value, out TimeSpan timeout))
                            Timeout = timeout;
                        break;
                    case "Username":
                        Configuration.Username = p.Value;
                        break;
                    case "Domain":
                        Configuration.Domain = p.Value;
                        break;
                    case "Password":
                        Configuration.Password = p.Value;
                        break;
                    case "OAuth_AuthoriseUrl":
                        Configuration.AuthoriseUrl = p.Value;
                        break;
                    case "OAuth_TokenUrl":
                        Configuration.TokenUrl = p.Value;
                        break;
                    case "OAuth_ClientId":
                        Configuration.ClientId = p.Value;
                        break;
                    case "OAuth_ClientSecret":
                        Configuration.ClientSecret = p.Value;
                        break;
                    case "OAuth_CertificateThumbprint":
                        Configuration.CertificateThumbprint = p.Value;
                        break;
                    case "OAuth_GrantType":
                        Configuration.GrantType = p.Value;
                        break;
                    case "OAuth_Prompt":
                        Configuration.Prompt = p.Value;
                        break;
                    case "OAuth_Scope":
                        Configuration.Scope = p.Value;
                        break;
                    case "OAuth_AccessToken":
                        Configuration.AccessToken = p.Value;
                        break;
                    case "OAuth_RefreshToken":
                        Configuration.RefreshToken = p.Value;
                        break;
                    case "OAuth_TokenExpires":
                        // An expiry such as one written with "o" and an offset parses to local
                        // time and is converted back to UTC; text that does not parse leaves
                        // Expires unchanged.
                        if (DateTime.TryParse(p.Value, out DateTime expires))
                        {
                            Configuration.Expires = expires.ToUniversalTime();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// This method returns a new instance of the writer provider.
        /// </summary>
        /// <returns>DataSourceProviderBase derived Instance of the Writer Provider</returns>
        public override Belverel.DataSync.Interfaces.IDataSourceWriter GetWriter()
        {
            // The writer is given this reader's SchemaMap in its object initializer.
            return new MSCrmManyToManyDataSourceWriter()
            {
                SchemaMap = SchemaMap
            };
        }

        /// <summary>
        /// This method handles displaying the configuration UI, the Provider Interface loads and manages this provider inside the window you pass.
        /// </summary>
        /// <param name="parent"></param>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            // Finds the WinForms control behind the given handle and hosts the configuration
            // control inside it.
            var c = Control.FromHandle(parent);

            // The control is created once and reused, so repeated calls re-add the same instance
            // with the parent's current font and size.
            if (_connectionIf == null)
                _connectionIf = new Providers.MSCrm2011.UI.ConnectionUIManyToMany(this);
            
            _connectionIf.Font = c.Font;
            _connectionIf.Size = new System.Drawing.Size(c.Width, c.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            // Docking to fill keeps the control sized with its parent after it is added.
            _connectionIf.Dock = DockStyle.Fill;
            c.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// This method handles Validation of the provider, it should return false if the provider isn't able to be used in 
        /// its current configuration state.
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            //Validate Config
            if (string.IsNullOrEmpty(OrganisationServiceUrl))
                return false;

            // Only checks that the URL and relationship are set; no connection is attempted here.
            if (string.IsNullOrEmpty(Relationship))
                return false;

            return true;
        }

        /// <summary>
        /// If this provider instance supports GetReader Methods return it here, otherwise return null;
        /// </summary>
        /// <returns></returns>
        public Belverel.DataSync.Interfaces.IDataSourceReader GetReader()
        {
            // The reader serves as its own IDataSourceReader.
            return this;
        }

        /// <summary>
        /// Names the connection library entry; InitializeFromRegistry loads it and
        /// GetRegistryInterface checks whether it is empty.
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        /// <summary>
        /// If we get the chance to initialize based on a registry item. 
        /// </summary>
        /// <param name="provider"></param>
        public void InitializeFromRegistry(Belverel.DataSync.Interfaces.IDataSourceRegistryProvider provider)
        {
            // Keeps the provider so a later UpdateRegistry can write back to the same store.
            _registryProvider = provider;

            var item = provider.Get(RegistryKey);

            // When no entry exists for the key, the current settings stay unchanged.
            if (item != null)
            {
                // Only connection and credential values are taken from the entry; relationship and
                // query settings come from Initialize alone, and no config keys are recorded here.
                foreach (var p in item.Parameters)
                {
                    switch (p.Name)
                    {
                        case "OrganisationServiceUrl":
                            OrganisationServiceUrl = p.Value;
                            break;
                        case "CrmAuthenticationProvider":
                            CrmAuthenticationProvider = (MsCrmAuthProvider)Enum.Parse(typeof(MsCrmAuthProvider), p.Value, true);
                            break;
                        case "Username":
                            Configuration.Username = p.Value;
                            break;
                        case "Domain":
                            Configuration.Domain = p.Value;
                            break;
                        case "Password":
                            Configuration.Password = p.Value;
                            break;
                                
                        case "OAuth_AuthoriseUrl":
                            Configuration.AuthoriseUrl = p.Value;
                            break;
                        case "OAuth_TokenUrl":
                            Configuration.TokenUrl = p.Value;
                            break;
                        case "OAuth_ClientId":
                            Configuration.ClientId = p.Value;
                            break;
                        case "OAuth_ClientSecret":
                            Configuration.ClientSecret = p.Value;
                            break;
                        case "OAuth_CertificateThumbprint":
                            Configuration.CertificateThumbprint = p.Value;
                            break;
                        case "OAuth_GrantType":
                            Configuration.GrantType = p.Value;
                            break;
                        case "OAuth_Prompt":
                            Configuration.Prompt = p.Value;
                            break;
                        case "OAuth_Scope":
                            Configuration.Scope = p.Value;
                            break;
                        case "OAuth_AccessToken":
                            Configuration.AccessToken = p.Value;
                            break;
                        case "OAuth_RefreshToken":
                            Configuration.RefreshToken = p.Value;
                            break;
                        case "OAuth_TokenExpires":
                            if (DateTime.TryParse(p.Value, out DateTime expires))
                            {
                                Configuration.Expires = expires.ToUniversalTime();
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// This Method returns the connection parameters stored in the connection library. 
        /// </summary>
        /// <returns></returns>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            // Same connection and credential set as GetInitializationParameters, but without
            // RegistryKey, relationship or query settings, and without config keys.
            List<ProviderParameter> result = new List<ProviderParameter>();
            result.AddRange(new ProviderParameter[] {
                new ProviderParameter("OrganisationServiceUrl", OrganisationServiceUrl),
                new ProviderParameter("CrmAuthenticationProvider", CrmAuthenticationProvider.ToString()),
            });

            if ((Configuration.EndpointType == MsCrmAuthProvider.Federated || Configuration.EndpointType == MsCrmAuthProvider.Windows))
            {
                result.AddRange(new ProviderParameter[] {
                    new ProviderParameter("Username", Configuration.Username),
                    new ProviderParameter("Password", SecurityService.EncryptValue(Configuration.Password)),
                    new ProviderParameter("Domain", Configuration.Domain),
                });
            }

            if ((Configuration.EndpointType == MsCrmAuthProvider.Oauth2))
            {
                result.AddRange(new ProviderParameter[] {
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
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o")),
                });
            }

            if ((Configuration.EndpointType == MsCrmAuthProvider.Oauth2Belverel))
            {
                result.AddRange(new ProviderParameter[] {
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),
                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o")),
                });
            }

            return result;
        }

        public object GetRegistryInterface()
        {
            //If we have not loaded in a registry source key just return us.
            if (string.IsNullOrEmpty(RegistryKey))
                return this;

            // With a library key, a wrapper around this reader is returned instead of the reader
            // itself.
            return new MSCrmManyToManyDataSourceReaderWithRegistry(this);
        }

        /// <summary>
        /// This Method Handles calls the data store provider to lookup data to display to the user.
        /// </summary>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            // Reads lookup data through a single-entity MSCrmDataSourceReader that shares this
            // reader's Configuration object, so the same credentials and tokens are used.
            var proxy = new MSCrmDataSourceReader()
            {
                Configuration = Configuration,
                OrganisationServiceUrl = source.Config.ContainsKey("OrganisationServiceUrl") ? source.Config["OrganisationServiceUrl"] : OrganisationServiceUrl,
                DateTimeHandling = source.Config.ContainsKey("DateTimeHandling") ? ((DateTimeKind)Enum.Parse(typeof(DateTimeKind), source.Config["DateTimeHandling"])) : DateTimeKind.Utc,
                FetchXmlFilterExpression = source.Config.ContainsKey("FetchXmlFilterExpression") ? source.Config["FetchXmlFilterExpression"] : null,
                Entity = source.Config.ContainsKey("Entity") ? source.Config["Entity"] : source.Name,
            };
            // The proxy needs both the token store and the security service before its schema or
            // data can be read.
            proxy.Initialize(TokenStoreService);
            proxy.Initialize(SecurityService);

            // The full default schema is fetched, then cut down to the requested columns, matched
            // case-insensitively, by adding copies of the matching items.
            var udf = proxy.GetDefaultDataSchema();
            proxy.SchemaMap = new DataSchema();

            foreach (var cols in udf.Map)
            {
                foreach (var c in columns)
                {
                    if (cols.ColumnName.Equals(c, StringComparison.OrdinalIgnoreCase))
                        proxy.SchemaMap.Map.Add(cols.Copy());
                }
            }

            // The lookup table holds only the requested columns of the proxy's entity.
            return proxy.GetDataTable();
        }

        /// <summary>
        /// Updates this object's settings in the registry.
        /// </summary>
        public void UpdateRegistry()
        {
            // Writes the current connection parameters to the entry named by RegistryKey through
            // the provider saved by InitializeFromRegistry.
            UpdateRegistry(_registryProvider, RegistryKey, GetRegistryInitializationParameters()); 
        }
        
        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            // Endpoint checks always pass; other modes need at least one claim named
            // "DynamicsCRM", otherwise a Dynamics 365 runtime license message is returned.
            if (request.Mode == LicenseValidatorRequestMode.Endpoint)
                return new LicenseValidatorResponse(true);
            
            return request.GetClaims("DynamicsCRM").Count > 0 ?  new LicenseValidatorResponse(true) : new LicenseValidatorResponse(false, "Dynamics 365", "A Dynamics 365 Runtime License is required.");
        }
    }
}
