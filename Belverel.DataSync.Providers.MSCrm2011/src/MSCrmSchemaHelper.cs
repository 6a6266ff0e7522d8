using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// Reads entity, attribute, option set and relationship metadata from the Organization
    /// Service for the Dynamics readers and writers.
    /// </summary>
    public static class MSCrmSchemaHelper
    {
        /// <summary>
        /// The logical names of all entities.
        /// </summary>
        public static List<string> GetEntites(MsCrmConnection connection)
        {
            var proxy = connection.GetProxy();

            var response = (RetrieveAllEntitiesResponse)proxy.Execute(new RetrieveAllEntitiesRequest { EntityFilters = EntityFilters.Entity, RetrieveAsIfPublished = true });

            return response.EntityMetadata.Select(e => e.LogicalName).OrderBy(e => e).ToList();
        }

        private static EntityMetadata GetEntityMetadata(MsCrmProxy proxy, string entityName, EntityFilters filters)
        {
            var response = (RetrieveEntityResponse)proxy.Execute(new RetrieveEntityRequest { LogicalName = entityName, EntityFilters = filters, RetrieveAsIfPublished = true });

            return response.EntityMetadata;
        }

        /// <summary>
        /// The entity's attributes by logical name (any case), and the name of its id attribute.
        /// </summary>
        public static Dictionary<string, AttributeMetadata> GetEntitySchema(MsCrmConnection connection, string entityName, out string primaryKey)
        {
            var metadata = GetEntityMetadata(connection.GetProxy(), entityName, EntityFilters.Attributes);

            primaryKey = metadata.PrimaryIdAttribute;

            var result = new Dictionary<string, AttributeMetadata>(StringComparer.OrdinalIgnoreCase);
            foreach (var attribute in metadata.Attributes)
            {
                result[attribute.LogicalName] = attribute;
            }

            return result;
        }

        /// <summary>
        /// A column per readable attribute, typed from its attribute type; the id attribute is the
        /// key column.
        /// </summary>
        public static DataSchema GetDefaultDataSchema(MsCrmConnection connection, string entityName, out string primaryKey)
        {
            var attributes = GetEntitySchema(connection, entityName, out primaryKey);

            var schema = new DataSchema();

            foreach (var attribute in attributes.Values.OrderBy(a => a.LogicalName))
            {
                if (attribute.IsValidForRead != true)
                    continue;

                var dataType = GetDataType(attribute);
                if (dataType == null)
                    continue;

                var isKey = attribute.LogicalName.Equals(primaryKey, StringComparison.OrdinalIgnoreCase);
                var length = (attribute as StringAttributeMetadata)?.MaxLength ?? (attribute as MemoAttributeMetadata)?.MaxLength ?? -1;

                schema.Map.Add(new DataSchemaItem(attribute.LogicalName, dataType, isKey, attribute.IsValidForUpdate != true && !isKey, !isKey, length));
            }

            return schema;
        }

        private static Type GetDataType(AttributeMetadata attribute)
        {
            switch (MSCrmSchemaTransformer.AttributeTypeName(attribute))
            {
                case "primarykey":
                case "uniqueidentifier":
                case "lookup":
                case "customer":
                case "owner":
                    return typeof(Guid);
                case "integer":
                case "picklist":
                case "state":
                case "status":
                    return typeof(int);
                case "bigint":
                    return typeof(long);
                case "double":
                    return typeof(double);
                case "decimal":
                case "money":
                    return typeof(decimal);
                case "boolean":
                    return typeof(bool);
                case "datetime":
                    return typeof(DateTime);
                case "string":
                case "memo":
                case "entityname":
                    return typeof(string);
                case "multiselectpicklist":
                case "partylist":
                    return typeof(string[]);
                case "image":
                    return typeof(byte[]);
                default:
                    // A derived name column (e.g. a lookup's or option set's label) is text.
                    return attribute.AttributeOf != null ? typeof(string) : null;
            }
        }

        /// <summary>
        /// The lookup (lookup, customer, owner) attributes of an entity schema.
        /// </summary>
        public static Dictionary<string, AttributeMetadata> GetLookupColumnsFromSchema(Dictionary<string, AttributeMetadata> schema)
        {
            var result = new Dictionary<string, AttributeMetadata>(StringComparer.OrdinalIgnoreCase);

            foreach (var item in schema)
            {
                if (item.Value is LookupAttributeMetadata)
                    result[item.Key] = item.Value;
            }

            return result;
        }

        /// <summary>
        /// A column is related to a lookup column when it holds that lookup's target type: its name
        /// is the lookup's name plus "type" (e.g. customeridtype for customerid).
        /// </summary>
        public static bool IsRelatedToColumn(string columnName, string lookupColumnName)
        {
            return columnName.Equals(lookupColumnName + "type", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsRelatedToColumn(AttributeMetadata attribute, Dictionary<string, AttributeMetadata> lookupColumns)
        {
            return lookupColumns != null && lookupColumns.Keys.Any(k => IsRelatedToColumn(attribute.LogicalName, k));
        }

        private static OptionSetMetadata GetOptionSet(MsCrmProxy proxy, string entityName, string attributeName)
        {
            var response = (RetrieveAttributeResponse)proxy.Execute(new RetrieveAttributeRequest { EntityLogicalName = entityName, LogicalName = attributeName, RetrieveAsIfPublished = true });

            switch (response.AttributeMetadata)
            {
                case EnumAttributeMetadata e:
                    return e.OptionSet;
                case BooleanAttributeMetadata b:
                    return new OptionSetMetadata(new OptionMetadataCollection(new[] { b.OptionSet.FalseOption, b.OptionSet.TrueOption }));
            }

            throw new ArgumentException($"The attribute {entityName}.{attributeName} is not an option set.");
        }

        private static string GetLabel(OptionMetadata option)
        {
            return option.Label?.UserLocalizedLabel?.Label ?? option.Label?.LocalizedLabels.FirstOrDefault()?.Label;
        }

        /// <summary>
        /// The option values of an attribute's option set with their labels.
        /// </summary>
        public static Dictionary<int, string> GetOptionSetValues(MsCrmProxy proxy, string entityName, string attributeName)
        {
            return GetOptionSetValues(GetOptionSet(proxy, entityName, attributeName));
        }

        public static Dictionary<int, string> GetOptionSetValues(OptionSetMetadataBase optionSet)
        {
            var result = new Dictionary<int, string>();

            var options = (optionSet as OptionSetMetadata)?.Options;
            if (options == null && optionSet is BooleanOptionSetMetadata b)
                options = new OptionMetadataCollection(new[] { b.FalseOption, b.TrueOption });

            foreach (var option in options ?? new OptionMetadataCollection())
            {
                if (option.Value.HasValue)
                    result[option.Value.Value] = GetLabel(option);
            }

            return result;
        }

        /// <summary>
        /// Each option of an attribute's option set with its Value and Label; state options also
        /// with InvariantName and DefaultStatus, status options with State.
        /// </summary>
        public static Dictionary<int, Dictionary<string, object>> GetOptionSetValuesAll(MsCrmProxy proxy, string entityName, string attributeName)
        {
            var result = new Dictionary<int, Dictionary<string, object>>();

            foreach (var option in GetOptionSet(proxy, entityName, attributeName).Options)
            {
                if (!option.Value.HasValue)
                    continue;

                var values = new Dictionary<string, object>
                {
                    ["Value"] = option.Value.Value,
                    ["Label"] = GetLabel(option)
                };

                if (option is StateOptionMetadata state)
                {
                    values["InvariantName"] = state.InvariantName;
                    values["DefaultStatus"] = state.DefaultStatus;
                }

                if (option is StatusOptionMetadata status)
                {
                    values["State"] = status.State;
                }

                result[option.Value.Value] = values;
            }

            return result;
        }

        /// <summary>
        /// The entity's option set attributes (picklist, state, status, multi-select), with the
        /// global option set each uses.
        /// </summary>
        public static List<MSCrmSchemaOptionSetName> GetOptionSetNames(MsCrmConnection connection, string entityName)
        {
            var metadata = GetEntityMetadata(connection.GetProxy(), entityName, EntityFilters.Attributes);

            return metadata.Attributes.OfType<EnumAttributeMetadata>()
                .Where(a => a.AttributeOf == null)
                .Select(a => new MSCrmSchemaOptionSetName
                {
                    Name = a.LogicalName,
                    IsGlobal = a.OptionSet?.IsGlobal == true,
                    OptionSetName = a.OptionSet?.IsGlobal == true ? a.OptionSet.Name : null
                })
                .OrderBy(a => a.Name)
                .ToList();
        }

        /// <summary>
        /// The schema names of all N:N relationships.
        /// </summary>
        public static List<string> GetManyToManyRelationships(MsCrmConnection connection)
        {
            var response = (RetrieveAllEntitiesResponse)connection.GetProxy().Execute(new RetrieveAllEntitiesRequest { EntityFilters = EntityFilters.Relationships, RetrieveAsIfPublished = true });

            return response.EntityMetadata
                .SelectMany(e => e.ManyToManyRelationships ?? new ManyToManyRelationshipMetadata[0])
                .Select(r => r.SchemaName)
                .Distinct()
                .OrderBy(r => r)
                .ToList();
        }

        public static ManyToManyRelationshipMetadata GetRelationshipDetail(MsCrmProxy proxy, string relationshipName)
        {
            var response = (RetrieveRelationshipResponse)proxy.Execute(new RetrieveRelationshipRequest { Name = relationshipName, RetrieveAsIfPublished = true });

            return response.RelationshipMetadata as ManyToManyRelationshipMetadata
                ?? throw new ArgumentException($"The relationship {relationshipName} is not an N:N relationship.");
        }

        public static Version GetServerVersion(MsCrmProxy proxy)
        {
            var response = (RetrieveVersionResponse)proxy.Execute(new RetrieveVersionRequest());

            return new Version(response.Version);
        }
    }
}
