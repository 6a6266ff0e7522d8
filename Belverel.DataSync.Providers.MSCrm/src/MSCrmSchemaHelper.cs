/*
 * Reads entity and attribute metadata from a CRM metadata web service and turns it into name
 * lists, DataTable schemas and option lookups. Each public method builds its own MetadataService
 * with the same URL pattern, organisation token, credentials and pre-authentication. It runs one
 * request and disposes the service, so no connection or state is shared between calls.
 * GetDefaultDataSchema builds on GetEntitySchema and orders the attribute names with SortByName.
 * The shorter GetOptionSetValues overload fetches the statecode options first and passes them to
 * the full overload, which sends its request through GetOptionSetValuesRequest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using Belverel.DataSync.Providers.MSCrm.CrmMetaDataService;

namespace Belverel.DataSync.Providers.MSCrm
{
    /// <summary>
    /// Has only static methods; the nested comparer is its only instance type.
    /// </summary>
    class MSCrmSchemaHelper
    {        
        /// <summary>
        /// Returns the logical name of each entity the service reports, in response order.
        /// serverName is used as a URL prefix followed by a slash, so it should hold the scheme and
        /// host without a trailing slash.
        /// </summary>
        public static List<string> GetEntites(ICredentials credentials, string serverName, string organisationName)
        {
            var entities = new List<string>();
            var tokenHeader = new CrmAuthenticationToken()
            {
                OrganizationName = organisationName,
                AuthenticationType = 0
            };
            
            // EntitiesOnly asks for entity-level metadata without attributes, which is enough to
            // read logical names.
            var request = new RetrieveAllEntitiesRequest
            {
                MetadataItems = MetadataItems.EntitiesOnly
            };

            using (var service = new MetadataService())
            {
                service.Url = string.Format("{0}/MSCRMServices/2007/MetadataService.asmx", serverName);
                service.CrmAuthenticationTokenValue = tokenHeader;
                service.Credentials = credentials;
                // PreAuthenticate sends the credentials with the request instead of waiting for an
                // authentication challenge.
                service.PreAuthenticate = true;

                var response = (RetrieveAllEntitiesResponse)service.Execute(request);                
                // The metadata array is cast element by element, so an item that is not
                // EntityMetadata throws InvalidCastException.
                entities.AddRange(response.CrmMetadata.ToList().Cast<EntityMetadata>().Select(e => e.LogicalName));
            }

            return entities;
        }

        /// <summary>
        /// Builds an empty DataTable whose columns mirror the readable attributes of one entity,
        /// wraps it in a DataSchema, and reports the entity's primary key name through entityId.
        /// </summary>
        public static DataSchema GetDefaultDataSchema(ICredentials credentials, string serverName, string organisationName, 
                                            string entityName, out string entityId)
        {            
            var entityAttributes = GetEntitySchema(credentials, serverName, organisationName, entityName, out entityId);
            // The comparer puts the primary key column first and sorts the rest by current
            // culture.
            var comparer = new SortByName(entityId);
            var dataTable = new DataTable();

            foreach (var fieldName in entityAttributes.Keys.OrderBy(s => s, comparer))
            {
                // Attributes that lack the metadata read below, or are not readable, get no column
                // at all.
                if (entityAttributes[fieldName] == null)
                    continue;

                if (entityAttributes[fieldName].ValidForRead == null || entityAttributes[fieldName].RequiredLevel == null || entityAttributes[fieldName].AttributeType == null)
                    continue;

                if (entityAttributes[fieldName].ValidForRead.Value == false)
                    continue;

                // Starts as string, so any attribute matched by neither the class checks nor the
                // type-name checks becomes a string column.
                var fieldType = typeof(string);
                var attributeType = entityAttributes[fieldName].GetType();
                var crmTypeName = entityAttributes[fieldName].AttributeType.Value.ToString();
                var isNullable = false;

                // A column allows nulls only when the required level is "None" or "Recommended".
                // Any other level makes it non-nullable.
                if (entityAttributes[fieldName].RequiredLevel.Value.ToString().Equals("None", StringComparison.OrdinalIgnoreCase) ||
                    entityAttributes[fieldName].RequiredLevel.Value.ToString().Equals("Recommended", StringComparison.OrdinalIgnoreCase))
                {
                    isNullable = true;
                }

                // The class checks compare the exact runtime type, so a derived metadata class
                // does not match here and falls through to the name checks on AttributeType.
                if (attributeType == typeof(BooleanAttributeMetadata))
                {
                    fieldType = typeof (Boolean);
                }
                else if (attributeType == typeof(FloatAttributeMetadata))
                {
                    fieldType = typeof (Single);
                }
                else if (attributeType == typeof(DateTimeAttributeMetadata))
                {
                    fieldType = typeof (DateTime);
                }
                else if (attributeType == typeof(IntegerAttributeMetadata))
                {
                    fieldType = typeof (Int32);
                }
                else if (attributeType == typeof(DecimalAttributeMetadata))
                {
                    fieldType = typeof (Decimal);
                }
                else if (attributeType == typeof(MoneyAttributeMetadata))
                {
                    fieldType = typeof (Decimal);
                }
                else if (attributeType == typeof(StringAttributeMetadata))
                {
                    fieldType = typeof (String);
                }
                else if (attributeType == typeof(MemoAttributeMetadata))
                {
                    fieldType = typeof (String);
                }
                else if (attributeType == typeof(StatusAttributeMetadata))
                {
                    fieldType = typeof (Int32);
                }                
                else if (crmTypeName.Equals("PrimaryKey", StringComparison.OrdinalIgnoreCase))
                {
                    fieldType = typeof(Guid);
                }
                else if (crmTypeName.Equals("Lookup", StringComparison.OrdinalIgnoreCase))
                {
                    fieldType = typeof(Guid);
                }
                else if ( crmTypeName.Equals("PickList", StringComparison.OrdinalIgnoreCase))
                {
                    fieldType = typeof(Int32);
                }
                else if (crmTypeName.Equals("Owner", StringComparison.OrdinalIgnoreCase))
                {
                    fieldType = typeof (Guid);
                }
                else if (crmTypeName.Equals("Customer", StringComparison.OrdinalIgnoreCase))
                {
                    fieldType = typeof (Guid);
                }                

                // Unique is set only on the primary key column. For example, with entityId
                // accountid, the accountid column is Unique and comes first in the table.
                var column = new DataColumn(fieldName, fieldType)
                {
                    Unique = fieldName.Equals(entityId),
                    AllowDBNull = isNullable
                };
                dataTable.Columns.Add(column);
            }

            return new DataSchema(dataTable);
        }

        /// <summary>
        /// Sends one request that includes attributes and maps each attribute's logical name to its
        /// metadata. Dictionary.Add throws ArgumentException if two attributes share a logical
        /// name. primaryKey is assigned only after Execute returns, and an exception from the call
        /// propagates to the caller.
        /// </summary>
        public static Dictionary<String, AttributeMetadata> GetEntitySchema(ICredentials credentials, string serverName, 
                                                        string organisationName, string entityName, out string primaryKey)
        {            
            var entityAttributes = new Dictionary<string, AttributeMetadata>();
            var tokenHeader = new CrmAuthenticationToken()
            {
                OrganizationName = organisationName,
                AuthenticationType = 0
            };

            var request = new RetrieveEntityRequest
            {
                RetrieveAsIfPublished = false,
                LogicalName = entityName,
                EntityItems = EntityItems.EntityOnly | EntityItems.IncludeAttributes
            };

            using (var service = new MetadataService())
            {
                service.Url = string.Format("{0}/MSCRMServices/2007/MetadataService.asmx", serverName);
                service.CrmAuthenticationTokenValue = tokenHeader;
                service.Credentials = credentials;
                service.PreAuthenticate = true;
                var response = (RetrieveEntityResponse)service.Execute(request);

                var entityMetaData = response.EntityMetadata;

                foreach (var attribute in entityMetaData.Attributes)
                {
                    entityAttributes.Add(attribute.LogicalName, attribute); 
                    
                }

                primaryKey = entityMetaData.PrimaryKey;
            }

            return entityAttributes;

        }

        /// <summary>
        /// Makes two service calls. It first fetches the entity's statecode options, passing null
        /// because that call needs no state labels. It then supplies them as stateCodeList so that
        /// status options can be labelled by their state.
        /// </summary>
        public static Dictionary<int, string> GetOptionSetValues(ICredentials credentials, string serverName, 
                                        string organisationName, string entityName, string attributeName)
        {
            return GetOptionSetValues(credentials, serverName, organisationName, entityName, attributeName, 
                    GetOptionSetValues(credentials, serverName, organisationName, entityName, "statecode", null));
        }

        public static Dictionary<int, string> GetOptionSetValues(ICredentials credentials, string serverName, 
                                    string organisationName, string entityName, string attributeName, 
                                    Dictionary<int, string> stateCodeList)
        {
            // Maps option value to label. The metadata class in the response picks the branch, and
            // an attribute of any other class returns an empty dictionary.
            var attributes = new Dictionary<int, string>();            
            var response = GetOptionSetValuesRequest(credentials, serverName, organisationName, entityName, attributeName);
            
            var optionSetMetadata = response.AttributeMetadata as PicklistAttributeMetadata;

            if (optionSetMetadata != null)
            {
                foreach (var option in optionSetMetadata.Options)
                {
                    // Uses each option's user-localized label; Add throws if two options share a
                    // value.
                    attributes.Add(option.Value.Value, option.Label.UserLocLabel.Label);
                }
                return attributes;
            }

            var stateMetadata = response.AttributeMetadata as StateAttributeMetadata;

            if (stateMetadata != null)
            {
                foreach (var option in stateMetadata.Options)
                {                    
                    attributes.Add(option.Value.Value, option.Label.UserLocLabel.Label);
                }
                return attributes;
            }

            var statusMetadata = response.AttributeMetadata as StatusAttributeMetadata;

            if (statusMetadata != null)
            {
                foreach (var option in statusMetadata.Options)
                {                    
                    // A status option is keyed by its own value but labelled with its state's
                    // label from stateCodeList. For example, with stateCodeList {0: Active, 1:
                    // Inactive}, a status option of value 2 in state 1 maps 2 to Inactive. An
                    // option whose state is missing from the list is skipped, and a null list
                    // gives an empty result.
                    if (stateCodeList != null && stateCodeList.ContainsKey(option.State.Value))
                    {
                        attributes.Add(option.Value.Value, stateCodeList[option.State.Value]);
                    }
                }
                return attributes;
            }            

            return attributes;
        }

        /// <summary>
        /// Fetches the metadata of one attribute of one entity; the callers decide which metadata
        /// class to read from the response.
        /// </summary>
        public static RetrieveAttributeResponse GetOptionSetValuesRequest(ICredentials credentials, string serverName, string organisationName, string entityName, string attributeName)
        { 
            var tokenHeader = new CrmAuthenticationToken()
            {
                OrganizationName = organisationName,
                AuthenticationType = 0
            };
            var request = new RetrieveAttributeRequest
                              {
                                  EntityLogicalName = entityName,
                                  LogicalName = attributeName,
                                  RetrieveAsIfPublished = false
                              };

            using (var service = new MetadataService())
            {
                service.Url = string.Format("{0}/MSCRMServices/2007/MetadataService.asmx", serverName);
                service.CrmAuthenticationTokenValue = tokenHeader;
                service.Credentials = credentials;
                service.PreAuthenticate = true;
                // The service is disposed as the return leaves the using block.
                return (RetrieveAttributeResponse)service.Execute(request);
            }
        }

        /// <summary>
        /// Orders strings so the primary key sorts before every other name, then compares the rest
        /// by current culture.
        /// </summary>
        private class SortByName : IComparer<string>
        {
            private string PrimaryKey { get; set; }

            public SortByName(string primaryKey)
            {
                PrimaryKey = primaryKey;
            }

            /// <summary>
            /// Trace with primary key accountid: Compare(name, accountid) returns 1, so accountid
            /// precedes name. Two non-key names such as address1 and name fall back to culture
            /// order, giving accountid, address1, name. Equals is ordinal and case-sensitive, so
            /// AccountId would not be treated as the key.
            /// </summary>
            public int Compare(string x, string y)
            {
                if (x.Equals(PrimaryKey) && y.Equals(PrimaryKey)) return 0;
                if (x.Equals(PrimaryKey)) return -1;
                if (y.Equals(PrimaryKey)) return 1;
                return String.Compare(x, y, StringComparison.CurrentCulture);
            }
        }

    }
}
