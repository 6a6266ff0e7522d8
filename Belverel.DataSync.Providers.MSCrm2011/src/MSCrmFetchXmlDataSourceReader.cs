/*
 * Reads records from Dynamics 365 by running a FetchXML query, or the FetchXML stored under a
 * named personal or system view, page by page, and turns each returned attribute into a plain
 * value for the mapped columns of a DataTableStore. GetDefaultDataSchema derives column names and
 * types from the query's attribute elements and entity metadata. GetDataTable rebuilds the same
 * column-name-to-entity map so it can find each column again in the results. Connection and
 * credential settings live on the shared Configuration object. GetInitializationParameters and
 * GetRegistryInitializationParameters serialize them, and Initialize and InitializeFromRegistry
 * read them back. Lookups are delegated to option-set or entity readers that share the same
 * Configuration, and UpdateSourceRow pushes changes back through the same proxy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.ServiceModel.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.MSCrm2011.Interfaces;
using Belverel.DataSync.Providers.MSCrm2011.UI;
using Belverel.DataSync.Providers.UI.TypeEditors;
using Date = Belverel.DataSync.Date;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// A read-only source: the constructor turns off add, update and delete, and GetWriter hands
    /// back a null writer. The same class also serves as its own setup UI, connection-library entry
    /// and lookup provider through the interfaces it implements.
    /// </summary>
    [ProviderInfo(Name= "Microsoft Dynamics 365 - FetchXml", Description = "Returns FetchXML response from Microsoft Dynamics 365 (CE) On-Premise and Online" , SortKey = 1390, Group = "CRM")]
    [DataTransformAssemblyReference(AssemblyReference = "Microsoft.Crm.Sdk.Proxy.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "Microsoft.Xrm.Sdk.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "System.Runtime.Serialization.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "Belverel.DataSync.OAuth2.dll")]
    public class MSCrmFetchXmlDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceLookup, IDataSourceLookupIncremental, IUIConnection, IRegistryConnectionUpdate
    {
        /// <summary>
        /// Created on the first call to DisplayConfigurationUI and reused afterwards, so each later
        /// call re-hosts the same editor control instead of building a new one.
        /// </summary>
        private ConnectionUIFetchXml _connectionIf;
        /// <summary>
        /// Set only by InitializeFromRegistry and read by UpdateRegistry, so it stays null until
        /// InitializeFromRegistry has run.
        /// </summary>
        private IDataSourceRegistryProvider _registryProvider;

        [Category("Authentication")]
        [Description("The credentials to use to connect to Dynamics 365")]
        public string Username
        {
            // Stored only on Configuration, so assigning a different Configuration object changes
            // what this property returns.
            get { return Configuration.Username; }
            set { Configuration.Username = value; }
        }

        [Category("Authentication")]
        [Description("The Oauth ClientId used to connect to Dynamics 365")]
        [ReadOnly(true)]
        public string ClientId
        {
            // Shown read-only in the property grid; the value arrives through Initialize or
            // InitializeFromRegistry under the OAuth_ClientId name.
            get { return Configuration.ClientId; }
            set { Configuration.ClientId = value; }
        }

        [Category("Connection")]
        [Description("URL to the Dynamics 365 Organisation SOAP/WCF Service")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.OrganisationServiceUrl")]
        public string OrganisationServiceUrl
        {
            // Backed by Configuration, the same object that the Connection property passes to
            // GetConnection.
            get { return Configuration.OrganisationServiceUrl; }
            set { Configuration.OrganisationServiceUrl = value; }
        }

        [Category("Connection")]
        [Description("Dynamics 365 Authentication Provider Scheme to use")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.CrmAuthenticationProvider")]
        public MsCrmAuthProvider CrmAuthenticationProvider
        {
            // Maps to Configuration.EndpointType, and that value decides which credential block
            // the two parameter builders emit.
            get { return Configuration.EndpointType;  }
            set { Configuration.EndpointType = value; }
        }

        /// <summary>
        /// Written as the count attribute on every FetchXML page request. The constructor sets it
        /// to 5000, and Initialize replaces it only when the stored text parses as an int.
        /// </summary>
        [Category("Connection")]
        [Description("Number of records to return in each request max 5000.")]
        public int PageSize { get; set; }
        
        /// <summary>
        /// Serialized as HttpRequestTimeout and restored by Initialize only when the text parses as
        /// a TimeSpan; the default is 180 seconds.
        /// </summary>
        [Category("Connection")]
        [Description("Dynamics Service HTTP Request Timeout")]
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Must parse as XML with a root element named fetch, because GetDataTable adds its paging
        /// attributes to that element. A resolved SavedQuery overwrites this property on the
        /// instance.
        /// </summary>
        [Category("Connection")]
        [Description("FetchXML Query.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string FetchXml { get; set; }

        /// <summary>
        /// Looked up by exact name, first among userquery records and then among savedquery
        /// records. When a match is found, its fetchxml replaces FetchXml; when none is found,
        /// FetchXml is left as configured.
        /// </summary>
        [Category("Connection")]
        [Description("Name of a Saved Query. Overrides the FetchXML option.")]      
        public string SavedQuery { get; set; }

        /// <summary>
        /// DateTime Handling
        /// </summary>
        [Category("Connection")]
        [Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling { get; set; }

        /// <summary>
        /// Each read calls Configuration.GetConnection again. GetDataTable reads it once for the
        /// proxy and once more for every distinct entity whose schema it fetches.
        /// </summary>
        [Browsable(false)]
        public MsCrmConnection Connection
        {
            get 
            {
                return Configuration.GetConnection(SecurityService, this);
            }
        }

        /// <summary>
        /// Handed by reference to the readers that GetLookupTable builds, so those readers and this
        /// instance work on one settings object.
        /// </summary>
        [Browsable(false)]
        public Configuration Configuration { get; set; } = new Configuration();

        /// <summary>
        /// Sets the defaults that Initialize may later replace: 5000 records per page, UTC date
        /// normalization and a 180 second timeout.
        /// </summary>
        public MSCrmFetchXmlDataSourceReader()
        {
            EnableAdd = false;
            EnableUpdate = false;
            EnableDelete = false;
            PageSize = 5000;
            DateTimeHandling = DateTimeKind.Utc;
            Timeout = TimeSpan.FromSeconds(180);
        }

        /// <summary>
        /// Loads the query, fetches metadata for every entity the query reads from, and maps each
        /// result column to its owning entity. It then requests pages until the server reports no
        /// more records or the table store signals an abort, adding one row per returned record.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // Maps each included column back to its source name, which is the name
            // GetDefaultDataSchema produced: an attribute alias, an "entityalias.attribute" pair,
            // or a bare attribute name.
            var schemaMapping = new DataSchemaMapping(SchemaMap, Side);
            var uniqueColumns = SchemaMap.GetUniqueColumns();

            // One proxy serves every request made here: the saved-query lookup, all pages and the
            // option-set label fetches.
            MsCrmProxy service = Connection.GetProxy();

            // The saved query is resolved again on every read, so renaming or editing the view in
            // the server changes what the next read returns.
            if(!string.IsNullOrWhiteSpace(SavedQuery))
            {
                // A personal view (userquery) with the same name is preferred over a system view
                // (savedquery).
                var fetchXml = GetFetchXmlForSavedQuery(service, "userquery", SavedQuery);
                if (string.IsNullOrWhiteSpace(fetchXml))
                {
                    fetchXml = GetFetchXmlForSavedQuery(service, "savedquery", SavedQuery);
                }
                if(!string.IsNullOrWhiteSpace(fetchXml))
                {
                    FetchXml = fetchXml;
                }
            }

            // Holds option labels, keyed by the value attribute name as it appears in results,
            // then by option number. It is filled only when a column whose name ends in "name"
            // holds an OptionSetValue.
            var optionCache = new Dictionary<string, Dictionary<int, string>>();
            // Maps entity logical name to its attribute metadata, with entity names matched
            // case-insensitively.
            var entityCache = new Dictionary<string, Dictionary<string, AttributeMetadata>>(StringComparer.OrdinalIgnoreCase);
            // Maps each result column name to the logical name of the entity element it came from.
            // The rows loop uses it to choose the metadata dictionary for that column.
            var attributePrefix = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var doc = new XmlDocument();
            // An empty or malformed FetchXml fails here, before any page is requested.
            doc.LoadXml(FetchXml);

            // First pass: "//attribute" matches attribute elements at any depth, so the parent may
            // be the root entity or a link-entity. Metadata is fetched once for each distinct
            // entity name found.
            foreach (XmlNode node in doc.SelectNodes("//attribute"))
            {
                var entityName = node.ParentNode.Attributes["name"].Value;
                if (!entityCache.ContainsKey(entityName))
                {
                    string primaryKey;
                    // Only the attribute dictionary is kept; the primary key name returned
                    // alongside it is not used here.
                    entityCache.Add(entityName, MSCrmSchemaHelper.GetEntitySchema(Connection, entityName, out primaryKey));
                }
            }

            // Second pass: builds the same column names GetDefaultDataSchema creates. For example,
            // <link-entity name="account" alias="acc"><attribute name="name"/></link-entity> maps
            // both "acc.name" and "name" to account. Because the indexer assigns, the last
            // attribute element that produces a given key wins.
            foreach (XmlNode node in doc.SelectNodes("//attribute"))
            {
                var entityAlias = GetAttributeValue(node.ParentNode, "alias");
                var attributeAlias = GetAttributeValue(node, "alias");
                var entityName = GetAttributeValue(node.ParentNode, "name");
                var attributeName = GetAttributeValue(node, "name");

                if (!string.IsNullOrEmpty(entityAlias))
                {
                    // Registers the aliased "alias.attribute" form, which matches the default
                    // schema's column name when the attribute itself has no alias.
                    attributePrefix[$"{entityAlias}.{attributeName}"] = entityName;
                }

                // An attribute alias is the column name the default schema uses when one is
                // present, so it is registered in place of the bare attribute name.
                if (!string.IsNullOrEmpty(attributeAlias))
                {
                    attributePrefix[attributeAlias] = entityName;
                }
                else
                {
                    attributePrefix[attributeName] = entityName;
                }               
            }
           
            // FetchXML page numbers start at 1, and this counter advances once per page.
            int counter = 1;
            // The first page is sent with an empty paging cookie; each later page reuses the
            // cookie the previous response returned.
            var cookie = string.Empty;
            var moreRecords = true;

            while (moreRecords)
            {
                // Each page starts from a fresh parse of the unmodified query. Appending an
                // attribute whose name already exists on the element replaces it, so any page,
                // count or paging-cookie attributes written in FetchXml itself are overridden by
                // these values.
                doc = new XmlDocument();
                doc.LoadXml(FetchXml);
                // Selects the document's root element only when it is named fetch; the later
                // Append calls depend on that element being found.
                var fetch = doc.SelectSingleNode("fetch");
                var fetchPage = doc.CreateAttribute("page");
                fetchPage.Value = counter.ToString();
                var fetchCount = doc.CreateAttribute("count");
                fetchCount.Value = PageSize.ToString();
                var fetchCookie = doc.CreateAttribute("paging-cookie");
                fetchCookie.Value = cookie;
                fetch.Attributes.Append(fetchCookie);
                fetch.Attributes.Append(fetchPage);
                fetch.Attributes.Append(fetchCount);
                            
                // Every request in this class, including this one, goes through MsCrmRetry's
                // incremental retry helpers.
                var result = MsCrmRetry.RetrieveMultipleWithIncrementalRetry(service, new FetchExpression(fetch.OuterXml));
                // The cookie and the more-records flag are captured before the rows are processed,
                // so an abort further down can still set moreRecords to false after this
                // assignment.
                cookie = result.PagingCookie;
                moreRecords = result.MoreRecords;

                foreach (var entity in result.Entities)
                {
                    // One table row per returned record. Columns that are not included, or not
                    // present on the record, keep whatever NewRow gives them.
                    var row = dt.NewRow();

                    foreach (var schemaItem in SchemaMap.GetIncludedColumns())
                    {
                        var sourceName = schemaMapping.MapColumnToDestination(schemaItem);
                        // The source name is split at '.', and the second part becomes the
                        // attribute name when present. For "acc.statuscodename", the prefix is
                        // "acc" and the attribute is "statuscodename"; for "fullname", the
                        // attribute is "fullname" itself.
                        var nameParts = StringSplit.Split(sourceName, '.');
                        // Every included column's source name must be one of the keys built from
                        // the query; a column name not produced there makes this indexer throw.
                        var entityName = attributePrefix[sourceName];
                        var attributeName = string.IsNullOrEmpty(nameParts.Value2) ? nameParts.Value1 : nameParts.Value2;

                        try
                        {
                            // A column is read when entity metadata knows the attribute or when
                            // the record carries an attribute of exactly that name.
                            if (entityCache[entityName].ContainsKey(attributeName) || entity.Attributes.ContainsKey(attributeName))
                            {
                                // For a derived attribute such as a lookup's or option set's name
                                // column, AttributeMetadata.AttributeOf names the attribute that
                                // holds the actual value. For ordinary attributes it is null.
                                var valueAttributeName = entityCache[entityName].ContainsKey(attributeName) ? entityCache[entityName][attributeName].AttributeOf : attributeName;
                                
                                // Update the value attribute name if the name is prefixed with an entity.
                                if (!string.IsNullOrEmpty(nameParts.Value1) && !string.IsNullOrEmpty(nameParts.Value2)) // We Have two Values.
                                {                                    
                                    // Link-entity values come back keyed as "alias.attribute". For
                                    // "acc.primarycontactidname", whose AttributeOf is
                                    // "primarycontactid", the lookup key becomes
                                    // "acc.primarycontactid". When AttributeOf is null, the second
                                    // name part is used unchanged.
                                    valueAttributeName = $"{nameParts.Value1}.{valueAttributeName ?? nameParts.Value2}";
                                }
                                else if (string.IsNullOrEmpty(valueAttributeName))
                                {
                                    // With no prefix and no AttributeOf, the metadata's own
                                    // logical name is used as the key to read.
                                    valueAttributeName = entityCache[entityName][attributeName].LogicalName;
                                }
                                
                                // Attributes missing from the returned record are skipped, leaving
                                // the cell at its NewRow default.
                                if (entity.Attributes.ContainsKey(valueAttributeName))
                                {                                
                                    object value = entity.Attributes[valueAttributeName];

                                    // Values from link-entities arrive wrapped in AliasedValue;
                                    // unwrapping here lets the type checks below treat them like
                                    // direct attributes.
                                    if (value is AliasedValue)
                                        value = ((AliasedValue)value).Value;

                                    if (value is OptionSetValue)
                                    {
                                        // A column ending in "name" wants the option's label. For
                                        // "statuscodename", the value sits under "statuscode": an
                                        // OptionSetValue of 1 becomes the label for 1 when the
                                        // fetched options contain it, and otherwise stays the
                                        // integer 1.
                                        if (attributeName.EndsWith("name", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // The cache key includes any alias prefix, so
                                            // "acc.statuscode" and "statuscode" each fetch their
                                            // options once. The fetch itself uses the metadata
                                            // entry for attributeName, so that attribute must
                                            // exist in the entity's metadata.
                                            if (!optionCache.ContainsKey(valueAttributeName))
                                                optionCache.Add(valueAttributeName, MSCrmSchemaHelper.GetOptionSetValues(service, entityName, entityCache[entityName][attributeName].AttributeOf));

                                            value = optionCache[valueAttributeName].ContainsKey(((OptionSetValue)value).Value) ? optionCache[valueAttributeName][((OptionSetValue)value).Value] : ((OptionSetValue)value).Value;
                                        }
                                        else
                                        {
                                            value = ((OptionSetValue)value).Value;
                                        }
                                    } 
                                    else if (value is EntityReference)
                                    {
                                        // For lookups, a name column yields the display name of
                                        // the referenced record, unless the schema column is typed
                                        // as Guid, in which case it yields the record id.
                                        if (attributeName.EndsWith("name", StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (schemaItem.DataType == typeof (Guid))
                                                value = ((EntityReference)value).Id;
                                            else
                                                value = ((EntityReference)value).Name;
                                        }
                                        else if (attributeName.EndsWith("code", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Columns ending in "code" or "type" yield the
                                            // referenced entity's logical name, or the id when the
                                            // schema column is a Guid.
                                            if (schemaItem.DataType == typeof (Guid))
                                                value = ((EntityReference)value).Id;
                                            else
                                                value = ((EntityReference)value).LogicalName; 
                                        }
                                        else if (attributeName.EndsWith("type", StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (schemaItem.DataType == typeof (Guid))
                                                value = ((EntityReference)value).Id;
                                            else
                                                value = ((EntityReference)value).LogicalName;
                                        }
                                        else
                                        {
                                            // Any other lookup column yields the referenced
                                            // record's id.
                                            value = ((EntityReference)value).Id;
                                        }
                                    }
                                    else if (value is EntityCollection)
                                    {
                                        // Party lists are flattened to "logicalname|id" strings,
                                        // one per party that has a non-null partyid reference. An
                                        // empty result becomes null rather than an empty array.
                                        var entities = new List<string>();
                                        if (value != null)
                                        {
                                            foreach (var child in ((EntityCollection) value).Entities)
                                            {
                                                if (child.Attributes != null &&
                                                    child.Attributes.ContainsKey("partyid"))
                                                {
                                                    var partyReference = (EntityReference) child.Attributes["partyid"];

                                                    if (partyReference != null)
                                                        entities.Add($"{partyReference.LogicalName}|{partyReference.Id}");
                                                }
                                            }
                                        }
                                        value = entities.Count == 0 ? null : entities.ToArray();
                                    }
                                    else if (value is Money)
                                    {
                                        // Currency values are reduced to their decimal amount.
                                        value = ((Money) value).Value;
                                    }
                                    else if (value is DateTime)
                                    {
                                        // Always normalize a date to UTC or Local
                                        if (DateTimeHandling == DateTimeKind.Utc)
                                            value = ((DateTime) value).ToUniversalTime();
                                        else if (DateTimeHandling == DateTimeKind.Local)
                                            value = ((DateTime) value).ToLocalTime();
                                    }
                                    else if (value is BooleanManagedProperty)
                                    {
                                        // Managed boolean properties are reduced to their plain
                                        // bool value.
                                        value = ((BooleanManagedProperty)value).Value;
                                    }
                                    else if (value is OptionSetValueCollection && value != null)
                                    {
                                        // Multi-select option sets become an int array of the
                                        // selected values, or null when none are selected.
                                        var vals = new List<int>();
                                        foreach (var opt in (OptionSetValueCollection)value)
                                        {
                                            vals.Add(opt.Value);
                                        }
                                        value = vals.Count == 0 ? null : vals.ToArray();
                                    }

                                    // The unwrapped value is converted to the schema column's
                                    // type. A FormatException from this conversion is caught
                                    // below.
                                    row[schemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(value, schemaItem.DataType);
                                }
                            }                            
                        }
                        catch (FormatException ex)
                        {
                            // Rewraps the conversion failure with the column and the expected
                            // type. The raw value shown is read from the record under
                            // attributeName, not under the resolved value key.
                            throw new ArgumentException($"Input string was not in a correct format. Couldn't convert value <{entity.Attributes[attributeName]}> in [{attributeName}] Column.  Expected type is {schemaItem.DataType}.", ex);
                        }
                    }

                    // When the store answers ABORT, the break leaves this page's record loop and
                    // the cleared flag stops further page requests.
                    if (dt.Rows.AddWithIdentifier(row) == DataTableStore.ABORT)
                    {
                        moreRecords = false;
                        break;
                    }
                }
                counter++;
            }

            // Returns the same store that was passed in, now filled with the added rows.
            return dt;
        }

        /// <summary>
        /// Builds one column per attribute element of the query, taking type, nullability and
        /// length from each entity's default schema. The result is cached through SetSchemaCache
        /// before it is returned.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            if (!string.IsNullOrWhiteSpace(SavedQuery))
            {
                // Same view resolution as in GetDataTable, but through the overload that opens its
                // own proxy from Connection.
                var fetchXml = GetFetchXmlForSavedQuery("userquery", SavedQuery);
                if (string.IsNullOrWhiteSpace(fetchXml))
                {
                    fetchXml = GetFetchXmlForSavedQuery("savedquery", SavedQuery);
                }
                if (!string.IsNullOrWhiteSpace(fetchXml))
                {
                    FetchXml = fetchXml;
                }
            }

            var schema = new DataSchema();

            // With no FetchXml and no resolvable view, an empty schema is still cached and
            // returned.
            if (!string.IsNullOrEmpty(FetchXml))
            {
                // Maps entity name, case-insensitively, to that entity's default schema items
                // keyed by column name. Each entity is loaded once, however many attribute
                // elements refer to it.
                var _entityCache = new Dictionary<string, Dictionary<string, DataSchemaItem>>(StringComparer.OrdinalIgnoreCase);

                var doc = new XmlDocument();
                doc.LoadXml(FetchXml);

                foreach (XmlNode node in doc.SelectNodes("//attribute"))
                {
                    var entityAlias = GetAttributeValue(node.ParentNode, "alias");
                    var attributeAlias = GetAttributeValue(node, "alias");
                    var attributeName = GetAttributeValue(node, "name");
                    var entityName = GetAttributeValue(node.ParentNode, "name");
                    
                    if (!_entityCache.ContainsKey(entityName))
                    {
                        string keyName;
                        // The key name returned alongside the entity's default schema is not used
                        // here.
                        _entityCache.Add(entityName, MSCrmSchemaHelper.GetDefaultDataSchema(Connection, entityName, out keyName).Map.ToDictionary(k => k.ColumnName));
                    }

                    // Attribute elements without a name, or whose parent has no name, produce no
                    // column.
                    if (!string.IsNullOrEmpty(entityName) && !string.IsNullOrEmpty(attributeName))
                    {
                        // Create the Original Column Name From Entity + attribute name
                        var originalColumnName = attributeName;
                        
                        // For example, <link-entity name="account" alias="acc"><attribute
                        // name="name"/></link-entity> gives "acc.name"; adding alias="accname" to
                        // the attribute gives "accname" instead.
                        if (!string.IsNullOrEmpty(entityAlias))
                        {
                            originalColumnName = $"{entityAlias}.{attributeName}"; // Create the Source Column as the Alias Entity Name
                        }

                        // Update the Source Column to use the attribute alias if provided.
                        if (!string.IsNullOrEmpty(attributeAlias)) 
                        {
                            // An attribute alias replaces the whole name, including any entity
                            // prefix. GetDataTable's column-to-entity map uses the same rule.
                            originalColumnName = attributeAlias;
                        }
                        
                        DataSchemaItem schemaItem;

                        // This will fail on unsupported attribute types like PartyList or CRM Autonumber.
                        if (_entityCache[entityName].TryGetValue(attributeName, out schemaItem))
                        {
                            // A column keeps the metadata's Unique flag only when its entity
                            // element has no alias. Type, null handling and length are copied from
                            // the entity's default schema item.
                            schema.Map.Add(new DataSchemaItem(originalColumnName, schemaItem.DataType, schemaItem.Unique && string.IsNullOrEmpty(entityAlias), false, schemaItem.AllowNull, schemaItem.Length)); 
                        }
                        else
                        {
                            // Attributes that are absent from the entity's default schema are
                            // reported through a trace warning and do not appear as columns.
                            System.Diagnostics.Trace.TraceWarning("Invalid schema column: " + attributeName);    
                        }
                    }
                }
            }
            
            SetSchemaCache(schema);
            
            return schema;
        }

        /// <summary>
        /// Serializes every setting needed to rebuild this reader. Query-level settings carry their
        /// config keys, and the credential block emitted depends on the endpoint type.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>();
            parameters.Add(new ProviderParameter("RegistryKey", RegistryKey));
            parameters.AddRange(new[]
            {
                new ProviderParameter("OrganisationServiceUrl", OrganisationServiceUrl),
                new ProviderParameter("CrmAuthenticationProvider", CrmAuthenticationProvider.ToString()),
                new ProviderParameter("FetchXml", FetchXml, GetConfigKey("FetchXml")),
                new ProviderParameter("SavedQuery", SavedQuery, GetConfigKey("SavedQuery")),
                new ProviderParameter("HttpRequestTimeout", Timeout.ToString(), GetConfigKey("HttpRequestTimeout")),
                new ProviderParameter("PageSize", PageSize.ToString(), GetConfigKey("PageSize")),
                new ProviderParameter("DateTimeHandling", DateTimeHandling.ToString(), GetConfigKey("DateTimeHandling"))
            });

            // An endpoint type stored as 0 gets the same username, password and domain block as
            // Federated. Secrets in every block go through SecurityService.EncryptValue before
            // being emitted.
            if (Configuration.EndpointType == MsCrmAuthProvider.Federated || (int)Configuration.EndpointType == 0 /* Keep for Backwards Compatibility */)
            {
                parameters.AddRange(new[]
                {
                    new ProviderParameter("Username", Configuration.Username),
                    new ProviderParameter("Password", SecurityService.EncryptValue(Configuration.Password)),
                    new ProviderParameter("Domain", Configuration.Domain)
                });
            }
            // The full OAuth set covers URLs, client credentials, grant settings and the current
            // tokens. The expiry is written in the "o" round-trip format, which Initialize parses
            // back and converts to UTC.
            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2)
            {
                parameters.AddRange(new[]
                {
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
            // This OAuth variant persists only the client id, the two tokens and their expiry.
            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2Belverel)
            {
                parameters.AddRange(new[]
                {
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),
                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o")),
                });
            }
            
            return parameters;
        }

        /// <summary>
        /// Applies each stored parameter by name, and silently ignores names it does not know.
        /// Values are assigned as stored; nothing here passes them back through SecurityService.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                // The config key is recorded for every parameter, including ones the switch below
                // does not handle.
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
                        // The parse ignores case, but text that names no member of the enum throws
                        // instead of keeping the current value.
                        CrmAuthenticationProvider = (MsCrmAuthProvider)Enum.Parse(typeof(MsCrmAuthProvider), parameter.Value, true);
                        break;
                    case "FetchXml":
                        FetchXml = parameter.Value;
                        break;
                    case "SavedQuery":
                        SavedQuery = parameter.Value;
                        break;
                    case "PageSize":
                        int n;
                        // Text that does not parse as an int leaves PageSize unchanged; the value
                        // is not checked against a range.
                        if (int.TryParse(parameter.Value, out n))
                            PageSize = n;
                        break;
                    case "DateTimeHandling":
                        DateTimeHandling = (DateTimeKind)Enum.Parse(typeof(DateTimeKind), parameter.Value, true);
                        break;
                    case "HttpRequestTimeout":
                        TimeSpan t;
                        if(TimeSpan.TryParse(parameter.Value, out t))
                            Timeout = t;
                        break;

                    /* Connection Settings */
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
                        DateTime dateTime;
                        // Unparsable expiry text leaves the previous value unchanged; a parsed
                        // value is stored as UTC.
                        if (DateTime.TryParse(parameter.Value, out dateTime))
                        {
                            Configuration.Expires = dateTime.ToUniversalTime();
                        }
                        break;
                }
            }
        }

        public override IDataSourceWriter GetWriter()
        {
            // The null writer shares this reader's SchemaMap, which fits with add, update and
            // delete being disabled in the constructor.
            return new NullWriterDataSourceProvider{ SchemaMap = SchemaMap };
        }

        /// <summary>
        /// Convenience overload that opens a proxy from Connection for the single lookup request.
        /// </summary>
        public string GetFetchXmlForSavedQuery(string entity, string name)
        {
            var service = Connection.GetProxy();
            return GetFetchXmlForSavedQuery(service, entity, name);
        }

        /// <summary>
        /// Queries the given view entity, userquery or savedquery, for a record whose name equals
        /// the given name. It returns that record's fetchxml, or null when no record matches.
        /// </summary>
        public string GetFetchXmlForSavedQuery(MsCrmProxy service, string entity, string name)
        {
            var doc = new XmlDocument();
            var fetch = doc.CreateElement("fetch");

            var entityElement = doc.CreateElement("entity");
            // Each += reparses the element's inner XML, so the element ends up holding both
            // attribute children.
            entityElement.InnerXml += "<attribute name=\"name\" />";
            entityElement.InnerXml += "<attribute name=\"fetchxml\" />";

            var entityAtribute = doc.CreateAttribute("name"); 
            entityAtribute.Value = entity;

            var fetchMapping = doc.CreateAttribute("mapping");
            fetchMapping.Value = "logical";

            var fetchPage = doc.CreateAttribute("page");
            fetchPage.Value = "1";

            var fetchCount = doc.CreateAttribute("count");
            // With a count of 1, at most one view comes back; if several views share the name, the
            // one returned is the first the server lists.
            fetchCount.Value = "1";

            fetch.Attributes.Append(fetchMapping);
            fetch.Attributes.Append(fetchPage);
            fetch.Attributes.Append(fetchCount);

            entityElement.Attributes.Append(entityAtribute);
            fetch.AppendChild(entityElement);

            // The name is escaped as XML text, so a name like "A & B" becomes "A &amp; B" and
            // cannot break the value attribute.
            entityElement.InnerXml += string.Format("<filter type=\"and\"><condition attribute=\"name\" operator=\"eq\" value=\"{0}\" /></filter>", System.Security.SecurityElement.Escape(name));

            var result = MsCrmRetry.RetrieveMultipleWithIncrementalRetry(service, new FetchExpression(fetch.OuterXml));
            foreach (var row in result.Entities)
            {
                // Returns from the first record; the "as" cast yields null when the fetchxml value
                // is not a string.
                return row.Attributes["fetchxml"] as string;
            }

            // Callers treat null, like whitespace, as not found and move on to the next view type
            // or keep the configured FetchXml.
            return null;
        }

        public void DisplayConfigurationUI(IntPtr parent)
        {
            // Resolves the parent window handle to its Windows Forms control and docks the editor
            // over its full area.
            var ctrl = Control.FromHandle(parent);
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionUIFetchXml(this);
            }
            _connectionIf.Font = ctrl.Font;
            _connectionIf.Size = new System.Drawing.Size(ctrl.Width, ctrl.Height);
            _connectionIf.Location = new System.Drawing.Point(0,0);
            _connectionIf.Dock = DockStyle.Fill;
            ctrl.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Checks only that a service URL is set and that there is either a query or a view name;
        /// the FetchXml itself is not parsed here.
        /// </summary>
        public bool Validate()
        {
            if (string.IsNullOrEmpty(OrganisationServiceUrl))
                return false;

            if (string.IsNullOrEmpty(FetchXml) && string.IsNullOrEmpty(SavedQuery))
                return false;

            return true;
        }

        public IDataSourceReader GetReader()
        {
            // The instance acts as its own reader, so settings made through the setup UI are the
            // ones used for reading.
            return this;
        }

        /// <summary>
        /// Stores the Registry Key Name
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        /// <summary>
        /// Loads the connection and credential settings stored under RegistryKey. Query settings
        /// such as FetchXml, SavedQuery and PageSize are not touched. When the provider returns
        /// nothing for the key, no setting changes, but the provider is still kept for
        /// UpdateRegistry.
        /// </summary>
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            _registryProvider = provider;
            var options = provider.Get(RegistryKey);
            if (options != null)
            {
                foreach (var parameter in options.Parameters)
                {
                    switch (parameter.Name)
                    {
                        case "OrganisationServiceUrl":
                            OrganisationServiceUrl = parameter.Value;
                            break;
                        case "CrmAuthenticationProvider":
                            // Case-insensitive parse; an unrecognized provider name throws.
                            CrmAuthenticationProvider = (MsCrmAuthProvider)Enum.Parse(typeof(MsCrmAuthProvider), parameter.Value, true);
                            break;
                        
                        /* Connection Settings */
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
                            DateTime dateTime;
                            // Unparsable expiry text leaves the current value; parsed values are
                            // converted to UTC.
                            if (DateTime.TryParse(parameter.Value, out dateTime))
                            {
                                Configuration.Expires = dateTime.ToUniversalTime();
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same credential blocks as GetInitializationParameters, but without the query
        /// settings, the registry key or config keys. UpdateRegistry writes this list back to the
        /// connection library.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            var parameters = new List<ProviderParameter>();

            parameters.AddRange(new[]
            {
                new ProviderParameter("OrganisationServiceUrl", OrganisationServiceUrl),
                new ProviderParameter("CrmAuthenticationProvider", CrmAuthenticationProvider.ToString())
            });

            // Stored value 0 is handled like Federated here as well, so both serializers emit the
            // same credential block.
            if (Configuration.EndpointType == MsCrmAuthProvider.Federated || (int)Configuration.EndpointType == 0 /* Keep for Backwards Compatibility */)
            {
                parameters.AddRange(new[]
                {
                    new ProviderParameter("Username", Configuration.Username),
                    new ProviderParameter("Password", SecurityService.EncryptValue(Configuration.Password)),
                    new ProviderParameter("Domain", Configuration.Domain)
                });
            }
            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2)
            {
                parameters.AddRange(new[]
                {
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
            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2Belverel)
            {
                parameters.AddRange(new[]
                {
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),
                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o")),
                });
            }

            return parameters;
        }

        public object GetRegistryInterface()
        {
            // Without a key this reader is used directly; with a key it is wrapped so the settings
            // come from the connection library entry.
            if (string.IsNullOrEmpty(RegistryKey))
                return this;

            return new MSCrmFetchXmlDataSourceReaderWithRegistry(this);
        }
        
        /// <summary>
        /// Returns the rows of a lookup source, limited to the requested columns. A source name
        /// containing '|' is read as "entity|optionsetname" through an option-set reader; any other
        /// name is read as an entity through an entity reader. For "account|industrycode", Entity
        /// is "account" and List is "industrycode", unless the source's Config supplies either
        /// value.
        /// </summary>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            // If we include the Entity keyName then we are referring to an entity list.
            if (!string.IsNullOrEmpty(source.Name) && source.Name.Contains("|"))
            {
                var values = source.Name.Split('|');

                var lookupDs = new MSCrmOptionSetDataSourceReader()
                {
                    Configuration = Configuration,
                    OrganisationServiceUrl = source.Config.ContainsKey("OrganisationServiceUrl") ? source.Config["OrganisationServiceUrl"] : OrganisationServiceUrl,
                    Entity = source.Config.ContainsKey("Entity") ? source.Config["Entity"] : values[0],
                    List = source.Config.ContainsKey("List") ? source.Config["List"] : values[1]
                };

                // The child reader receives this instance's TokenStoreService and SecurityService
                // before any schema or data call is made on it.
                lookupDs.Initialize(TokenStoreService);
                lookupDs.Initialize(SecurityService);

                var defaultSchema = lookupDs.GetDefaultDataSchema();

                // Reduce the Schema to the Columns in the Lookup.
                lookupDs.SchemaMap = new DataSchema();
                // Keeps the default schema's order and matches requested column names
                // case-insensitively; requested names that match no schema item are dropped.
                foreach (var schemaItem in defaultSchema.Map)
                {
                    foreach (var column in columns)
                    {
                        if (schemaItem.ColumnName.Equals(column, StringComparison.OrdinalIgnoreCase))
                        {
                            lookupDs.SchemaMap.Map.Add(schemaItem.Copy());
                        }
                    }
                }

                // Return the Result
                return lookupDs.GetDataTable();
            }

            // Default to a Normal Reader with FetchXML.
            var entityLookupDs = new MSCrmDataSourceReader
            {
                Configuration = Configuration,
                OrganisationServiceUrl = source.Config.ContainsKey("OrganisationServiceUrl") ? source.Config["OrganisationServiceUrl"] : OrganisationServiceUrl,
                DateTimeHandling = source.Config.ContainsKey("DateTimeHandling") ? (DateTimeKind)Enum.Parse(typeof (DateTimeKind), source.Config["DateTimeHandling"]) : DateTimeHandling,
                FetchXmlFilterExpression = source.Config.ContainsKey("FetchXmlFilterExpression") ? source.Config["FetchXmlFilterExpression"] : null,
                Entity = source.Config.ContainsKey("Entity") ? source.Config["Entity"] : source.Name,
            };

            // Same service hand-off as for the option-set reader, before the child's schema is
            // read.
            entityLookupDs.Initialize(TokenStoreService);
            entityLookupDs.Initialize(SecurityService);

            var entityDefaultSchema = entityLookupDs.GetDefaultDataSchema();

            // Reduce the Schema to the Columns in the Lookup.
            entityLookupDs.SchemaMap = new DataSchema();
            // The entity reader's schema is narrowed in the same way, so the returned table holds
            // only the requested columns.
            foreach (var schemaItem in entityDefaultSchema.Map)
            {
                foreach (var column in columns)
                {
                    if (schemaItem.ColumnName.Equals(column, StringComparison.OrdinalIgnoreCase))
                    {
                        entityLookupDs.SchemaMap.Map.Add(schemaItem.Copy());
                    }
                }
            }
            
            // Return the Result
            return entityLookupDs.GetDataTable();
        }

        /// <summary>
        /// Finds the first record of the source entity where every condition matches, with a null
        /// value meaning "is null", and returns one column of it converted to a plain value. It
        /// returns null when no record matches or the record lacks the column.
        /// </summary>
        public object GetLookupValue(DataLookupSource source, string column, IDictionary<string, object> conditions)
        {
            var entityName = source.Config.ContainsKey("Entity") ? source.Config["Entity"] : source.Name;
            
            // Use the Value Passed in via the Configuration or fallback to the Source.
            var dateTimeHandling = source.Config.ContainsKey("DateTimeHandling") ? (DateTimeKind)Enum.Parse(typeof(DateTimeKind), source.Config["DateTimeHandling"]) : DateTimeHandling;
            
            var service = Connection.GetProxy();

            // Create the FetchXML Query
            var fetchBuilder = new StringBuilder();
            // A count of 1 limits the result to a single record, and every condition below is
            // joined with "and". With no conditions the filter is empty and the first record of
            // the entity is returned.
            fetchBuilder.AppendLine("<fetch mapping=\"logical\" count=\"1\">");
            fetchBuilder.AppendLine($"<entity name=\"{entityName}\">");
            fetchBuilder.AppendLine("<filter type=\"and\">");

            foreach (var pair in conditions)
            {
                if (pair.Value == null)
                {
                    // A null condition value becomes a "null" operator with no value attribute.
                    fetchBuilder.AppendFormat("<condition attribute=\"{0}\" operator=\"null\" />", pair.Key);
                }
                else if (pair.Value.GetType() == typeof (DateTime))
                {
                    // Date and time values are written in the sortable "s" pattern,
                    // yyyy-MM-ddTHH:mm:ss, without an offset.
                    fetchBuilder.AppendFormat("<condition attribute=\"{0}\" operator=\"eq\" value=\"{1}\" />", pair.Key, ((DateTime)pair.Value).ToString("s"));
                }
                else if (pair.Value.GetType() == typeof (DateTimeOffset))
                {
                    fetchBuilder.AppendFormat("<condition attribute=\"{0}\" operator=\"eq\" value=\"{1}\" />", pair.Key, ((DateTimeOffset)pair.Value).ToString("s"));
                }
                else if (pair.Value.GetType() == typeof (Date))
                {
                    fetchBuilder.AppendFormat("<condition attribute=\"{0}\" operator=\"eq\" value=\"{1}\" />", pair.Key, ((Date)pair.Value).ToString("s"));
                }
                else
                {
                    // Other values use their ToString text, escaped so quotes and ampersands stay
                    // inside the attribute.
                    fetchBuilder.AppendFormat("<condition attribute=\"{0}\" operator=\"eq\" value=\"{1}\" />", pair.Key, System.Security.SecurityElement.Escape(pair.Value.ToString()));
                }   
            }
        
            fetchBuilder.AppendLine("</filter>");
            fetchBuilder.AppendLine("</entity>");
            fetchBuilder.AppendLine("</fetch>");

            var result = MsCrmRetry.RetrieveMultipleWithIncrementalRetry(service, new FetchExpression(fetchBuilder.ToString()));
            foreach (var row in result.Entities)
            {
                // Attributes missing from the returned record, such as empty columns, end the
                // loop, and the method returns null.
                if (!row.Attributes.ContainsKey(column))
                    break;

                object objectValue = row.Attributes[column];

                // Unlike GetDataTable, no option label lookup is made here, even for columns
                // ending in "name".
                if (objectValue is OptionSetValue)
                {
                    // Option Set Values return the raw int.
                    return ((OptionSetValue)objectValue).Value;
                }
                if (objectValue is EntityReference)
                {
                    // Unlike GetDataTable, a name column yields the referenced entity's logical
                    // name here, and Guid typing is not considered.
                    if (column.EndsWith("name", StringComparison.OrdinalIgnoreCase))
                        return ((EntityReference)objectValue).LogicalName;

                    if (column.EndsWith("code", StringComparison.OrdinalIgnoreCase))
                        return ((EntityReference)objectValue).LogicalName;

                    if (column.EndsWith("type", StringComparison.OrdinalIgnoreCase))
                        return ((EntityReference)objectValue).LogicalName;

                    return ((EntityReference)objectValue).Id;
                }
                // Party lists are flattened as in GetDataTable. Here, members without a partyid
                // but with an addressused value also become "addressused|value" entries.
                if (objectValue is EntityCollection)
                {
                    var entities = new List<string>();
                    
                    if (objectValue != null)
                    {
                        foreach (var child in ((EntityCollection)objectValue).Entities)
                        {
                            if (child.Attributes != null && child.Attributes.ContainsKey("partyid"))
                            {
                                var partyReference = (EntityReference)child.Attributes["partyid"];

                                if (partyReference != null)
                                    entities.Add($"{partyReference.LogicalName}|{partyReference.Id}");
                            }
                            else if (child.Attributes != null && child.Attributes.ContainsKey("addressused"))
                            {
                                entities.Add($"addressused|{child.Attributes["addressused"]}");
                            }
                        }
                    }

                    return entities.Count == 0 ? null : entities.ToArray();
                }
                if (objectValue is Money)
                {
                    return ((Money)objectValue).Value;
                }
                
                // If we normalize to utc then always convert.
                if (objectValue is DateTime)
                {
                    // When dateTimeHandling is Unspecified, neither branch returns, and the
                    // DateTime reaches the final return unchanged.
                    if(dateTimeHandling == DateTimeKind.Utc)
                        return ((DateTime)objectValue).ToUniversalTime();

                    if(dateTimeHandling == DateTimeKind.Local)
                        return ((DateTime)objectValue).ToLocalTime();
                }

                if (objectValue is BooleanManagedProperty)
                {
                    return ((BooleanManagedProperty)objectValue).Value;
                }

                // Any other value, such as a string, number or Guid, is returned exactly as the
                // SDK supplied it.
                return objectValue;
            }
            
            // Reached when no record matched the conditions.
            return null;
        }

        /// <summary>
        /// Returns null when the node lacks the attribute, instead of throwing the way reading
        /// .Value through the indexer would.
        /// </summary>
        private static string GetAttributeValue(XmlNode node, string name)
        {
            var attribute = node.Attributes[name];
            if (attribute != null)
                return attribute.Value;
            return null;
        }
        
        /// <summary>
        /// Always allowed in design mode; at runtime, a DynamicsCRM claim is required.
        /// </summary>
        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            if(request.Mode == LicenseValidatorRequestMode.DesignMode) // Always License in Design Mode
                return new LicenseValidatorResponse(true);

             /* Requires DynamicsCRM Claim */
            if (request.GetClaims("DynamicsCRM").Any())
                return new LicenseValidatorResponse(true);

            return new LicenseValidatorResponse(false, "Dynamics 365", "A Dynamics 365 Runtime License is required.");
        }

        public OrganizationResponse ExecuteOrganizationRequest(OrganizationRequest request)
        {
            // Each call builds its proxy from Connection and sends the request through the retry
            // helper.
            return MsCrmRetry.ExecuteQueryWithIncrementalRetry(Connection.GetProxy(), request);
        }

        /// <summary>
        /// Update a Dataverse Column on the Source Row.
        /// </summary>
        /// <param name="properties">Dictionary of Dataverse Columns/Values to be Updated, e.g. firstname to String or Ticks for DateTime.</param>
        /// <param name="entity">Entity Name e.g. Contact.</param>
        /// <param name="id">GUID of the Contact to Update.</param>
        /// <exception cref="ArgumentNullException">Parameter is Empty</exception>
        /// <exception cref="ArgumentException">Collection is Empty</exception>
        public void UpdateSourceRow(Dictionary<string, object> properties, string entity, Guid id)
        {
            if (properties == null) throw new ArgumentNullException("properties");   // check for empty values
            if (!properties.Any()) throw new ArgumentException("properties");   // check for empty values
            
            // Values are added as they are given, so each must already be a type the SDK accepts
            // for its column.
            var attributeCollection = new Microsoft.Xrm.Sdk.AttributeCollection();
            foreach (var properterName in properties.Keys)
            {
                attributeCollection.Add(properterName, properties[properterName]);
            }
            UpdateSourceRow(attributeCollection, entity, id);
        }

        /// <summary>
        /// Update a Dataverse Column on the Source Row.
        /// </summary>
        /// <param name="properties">Collection of Dataverse Columns/Values to be Updated, e.g. firstname to String or Ticks for DateTime.</param>
        /// <param name="entity">Entity Name e.g. Contact.</param>
        /// <param name="id">GUID of the Contact to Update.</param>
        public void UpdateSourceRow(Microsoft.Xrm.Sdk.AttributeCollection properties, string entity, Guid id)
        {
            // A null or empty collection sends no request; the dictionary overload throws for
            // those cases instead.
            if (properties != null && properties.Any())
            {
                // The update touches only the attributes supplied in the collection on the record
                // with the given id.
                var updateRequest = new UpdateRequest
                {
                    Target = new Entity
                    {
                        LogicalName = entity,
                        Id = id,
                        Attributes = properties
                    }
                };
                ExecuteOrganizationRequest(updateRequest);
            }
        }

        public void UpdateRegistry()
        {
            // Writes the current connection settings back under RegistryKey, using the provider
            // saved by InitializeFromRegistry; before that call, the provider passed is null.
            UpdateRegistry(_registryProvider, RegistryKey, GetRegistryInitializationParameters());
        }
    }
}
