/*
 * Turns an OData EDM model into the column schema the data sync uses, and builds the $select and
 * $expand query text for a read. GetColumns and GetNavigationColumns walk an entity type from its
 * root base type down and append DataSchemaItems, with CLR types chosen by ODataTypeToSystemType.
 * GetSelectExpression and GetExpandExpression take those columns and map each one through the
 * DataSchemaMapping. They look up any ODataColumnBinding for the destination name and merge the
 * result with comma lists the user supplied, removing duplicate names without regard to case.
 * Bound source names that start with "$" are kept out of $select and searched for a navigation
 * segment to put in $expand instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.OData.Edm;

namespace Belverel.DataSync.Providers.OData
{
    internal class ODataDataSourceReaderHelper
    {
        /// <summary>
        /// Maps an EDM type name to the CLR type used for a schema column. Names must match
        /// exactly, including case. A name that is not listed falls to the default branch:
        /// "Collection(Edm.Guid)" starts with "Collection(" and becomes JToken, while
        /// "Edm.TimeOfDay" becomes string. typeName must not be null, because the default branch
        /// calls StartsWith on it.
        /// </summary>
        public static Type ODataTypeToSystemType(string typeName)
        {
            switch (typeName)
            {
                case "Edm.String":          return typeof(string);
                // Only string and Int32 collections get typed arrays; every other collection goes
                // through the default branch.
                case "Collection(Edm.String)": return typeof(string[]);
                case "Collection(Edm.Int32)": return typeof(int[]);
                // Edm.Date maps to the Date type from Microsoft.OData.Edm, not to DateTime.
                case "Edm.Date":            return typeof(Date);
                case "Edm.DateTimeOffset": return typeof(DateTimeOffset);
                case "Edm.Byte":            return typeof(byte);
                case "Edm.Int16":           return typeof(short);
                case "Edm.Int32":           return typeof(int);
                case "Edm.Int64":           return typeof(long);
                case "Edm.Boolean":         return typeof(bool);
                case "Edm.Guid":            return typeof(Guid);
                case "Edm.Decimal":         return typeof(decimal);
                case "Edm.Single":          return typeof(float);
                case "Edm.Double":          return typeof(Double);
                case "Edm.Duration":        return typeof(TimeSpan);
                case "Edm.Binary":          return typeof(Byte[]);

                default:
                    return typeName.StartsWith("Collection(") ? typeof(Newtonsoft.Json.Linq.JToken) : typeof(string);
            }
        }
    
        /// <summary>
        /// Returns All Columns includes the inherited ones
        /// </summary>
        public static void GetColumns(IEdmStructuredType e, Dictionary<string, IEdmStructuralProperty> keys, List<DataSchemaItem> columns, bool showNavigationProperties)
        {
            // Recursing before handling this type puts base-type columns ahead of derived ones and
            // fills keys with the base keys first. A derived type's properties can therefore still
            // be flagged as keys that were declared higher up.
            if (e.BaseType != null)
            {
                GetColumns(e.BaseType, keys, columns, showNavigationProperties);
            }

            // Only entity types add columns. A complex type passed in, or reached as a base,
            // contributes nothing, though its own base chain is still walked.
            if (e is IEdmEntityType entityType)
            {
                if (entityType.DeclaredKey != null)
                {
                    foreach (var key in entityType.DeclaredKey)
                    {
                        // Assigning by indexer rather than Add lets the same key name appear at
                        // several levels without throwing. The keys dictionary is shared by the
                        // whole recursion and by the caller.
                        keys[key.Name] = key;
                    }
                }

                // Each level is sorted by name on its own, so the final list is grouped by
                // hierarchy level and is alphabetical within each level.
                foreach (IEdmProperty property in e.DeclaredProperties.OrderBy(o => o.Name))
                {
                    // A property named ETag, in any casing, is left out of the schema.
                    if (!property.Name.Equals("ETag", StringComparison.OrdinalIgnoreCase))
                    {
                        DataSchemaItem item = null;

                        switch (property.PropertyKind)
                        {
                            case EdmPropertyKind.Structural:
                                // The third argument is true when the property's name is in keys,
                                // which by now holds the keys of this type and of every base type.
                                // The CLR type comes from the text of the type definition.
                                item = new DataSchemaItem(property.Name, ODataTypeToSystemType(property.Type.Definition.ToString()), keys.ContainsKey(property.Name), false, property.Type.IsNullable);
                                break;
                            case EdmPropertyKind.Navigation:
                                // Navigation properties become JToken columns only when the caller
                                // asks for them; otherwise item stays null and nothing is added.
                                // Property kinds other than structural and navigation are skipped
                                // the same way.
                                if (showNavigationProperties)
                                {
                                    item = new DataSchemaItem(property.Name, typeof(Newtonsoft.Json.Linq.JToken), false, false, property.Type.IsNullable);
                                }
                                break;
                        }
                      
                        if (item != null)
                        {
                            columns.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Only Navigation Properties
        /// </summary>
        public static void GetNavigationColumns(IEdmStructuredType e, List<DataSchemaItem> columns)
        {
            // Uses the same base-first walk as GetColumns but keeps only navigation properties,
            // with no show flag, so the expand logic sees every navigation property in the
            // hierarchy.
            if (e.BaseType != null)
            {
                GetNavigationColumns(e.BaseType, columns);
            }

            if (e is IEdmEntityType)
            {
                foreach (IEdmProperty property in e.DeclaredProperties.OrderBy(o => o.Name))
                {
                    if (property.PropertyKind == EdmPropertyKind.Navigation)
                    {
                        columns.Add(new DataSchemaItem(property.Name, typeof(Newtonsoft.Json.Linq.JToken), false, false, property.Type.IsNullable));
                    }
                }
            }
        }

        public static string GetSelectExpression(DataSchemaMapping mapping, IEnumerable<DataSchemaItem> columns, IDictionary<string, ODataColumnBinding> bindings, string select)
        {
            // The dictionary is keyed without regard to case, so "Name" and "name" collapse into
            // one entry. Setting an existing key replaces only its value, so the casing seen last
            // is the one emitted.
            var parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      
            // Add Custom Select Fields
            if (!string.IsNullOrEmpty(select))
            {
                // The list is unescaped before splitting, so "Id%2CName" yields Id and Name.
                // Entries are not trimmed: "Id, Name" keeps " Name" as an entry separate from
                // "Name".
                foreach (var s in Uri.UnescapeDataString(select).Split(new[] { ',' }))
                {
                    parts[s] = s;
                }
            }

            // Add Columns
            foreach (var column in columns)
            {
                // Columns with no destination (null) are left out of the select.
                var destinationName = mapping.MapColumnToDestination(column);
                if (destinationName != null)
                {
                    if (bindings.ContainsKey(destinationName))
                    {
                        var columnBinding = bindings[destinationName];
                        var sourceName = columnBinding.ColumnSourceProperty;

                        // A binding without an explicit source property falls back to its column
                        // name.
                        if (string.IsNullOrEmpty(sourceName))
                        {
                            sourceName = columnBinding.ColumnName;
                        }

                        // A "$" path is not a plain property name, so it is not selected;
                        // GetExpandExpression pulls its navigation segment into $expand instead.
                        if (!IsJsonPathExpression(sourceName))
                        {
                            parts[sourceName] = sourceName;
                        }
                    }
                    else
                    {
                        // Unbound columns are selected by their destination name. Example: select
                        // "Id%2CName" plus an unbound column mapped to "name" gives the entries Id
                        // and Name. The second entry's value becomes "name", so the result is
                        // "Id,name".
                        parts[destinationName] = destinationName;
                    }
                }
            }

            return string.Join(",", parts.Values);
        }

        public static string GetExpandExpression(IEdmStructuredType entitySet, DataSchemaMapping mapping, IEnumerable<DataSchemaItem> columns, IDictionary<string, ODataColumnBinding> bindings, string expand)
        {
            var parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      
            // Add Custom Expand Fields
            if (!string.IsNullOrEmpty(expand))
            {
                foreach (var s in Uri.UnescapeDataString(expand).Split(new[] { ',' }))
                {
                    parts[s] = s;
                }
            }

            // With no entity type, only the custom expand list is returned.
            if(entitySet != null)
            {
                // Build list of available Navigation Fields
                var navigationColumns = new List<DataSchemaItem>();
                GetNavigationColumns(entitySet, navigationColumns);
                // Navigation names must be unique without regard to case, because ToDictionary
                // throws on a duplicate key.
                var navigationColumnsDictionary = navigationColumns.ToDictionary(k => k.ColumnName, StringComparer.OrdinalIgnoreCase);

                foreach (var column in columns)
                {
                    var destinationName = mapping.MapColumnToDestination(column);
                    if (destinationName != null)
                    {
                        if (bindings.ContainsKey(destinationName))
                        {
                            var columnBinding = bindings[destinationName];
                            var sourceName = columnBinding.ColumnSourceProperty;

                            if (string.IsNullOrEmpty(sourceName))
                            {
                                sourceName = columnBinding.ColumnName;
                            }

                            // Both plain names and "$" paths are tried. A source of "Orders" is a
                            // single segment and matches directly, and "$['Country'].name" yields
                            // Country.
                            var candidate = GetNavigationCandidateFromJsonPathExpression(navigationColumnsDictionary, sourceName);
                            if (candidate != null)
                            {
                                parts[candidate] = candidate;
                            }
                        }
                        else if (navigationColumnsDictionary.ContainsKey(destinationName))
                        {
                            // An unbound column is expanded only when its destination name is
                            // itself a navigation property; structural columns are not added here.
                            parts[destinationName] = destinationName;
                        }
                    }
                }
            }

            return string.Join(",", parts.Values);
        }

        /// <summary>
        /// Returns the first segment of the expression that names a navigation property, or null.
        /// For "$['Country'].availableFormsOfAddress[0].parameter", splitting gives "$",
        /// "'Country'", ... The quotes of a segment are dropped, so "$['Country']" matches as
        /// "$.Country" does.
        /// </summary>
        public static string GetNavigationCandidateFromJsonPathExpression(IDictionary<string, DataSchemaItem> navigationColumnsDictionary, string expression)
        {
            // $['cpg:ChannelPartnerGroup'].name
            // $.DataAreaId
            // $['Country'].availableFormsOfAddress[0].parameter

            if (!string.IsNullOrEmpty(expression))
            {
                // Splitting leaves empty segments and index digits, which match only if the
                // dictionary holds such names. A prefix such as "cpg:" is not split, so
                // "$['cpg:ChannelPartnerGroup']" needs a key that includes the colon. The first
                // matching segment wins, so a nested navigation later in the path is never
                // returned.
                foreach (var s in expression.Split(new[] { '.', '[', ']' }).Select(o => o.Trim('\'')))
                {
                    if (!s.Equals("$") && navigationColumnsDictionary.ContainsKey(s))
                    {
                        return s;
                    }
                }
            }

            return null;
        }

        public static bool IsJsonPathExpression(string value)
        {
            // Only the first character is checked: "$.Id" and "$['x']" both count, and null or
            // empty counts as not a path.
            return !string.IsNullOrEmpty(value) && value.StartsWith("$");
        }

        /// <summary>
        /// Returns true exactly when value differs from defaultValue.
        /// </summary>
        public static bool IsNotDefaultConfigurationValue(bool value, bool defaultValue)
        {
            if (value == defaultValue)
            {
                return false;
            }
            return true;
        }

        public static bool IsNotDefaultConfigurationValue(string value, string defaultValue)
        {
            // A null or empty value counts as default even when defaultValue is something else, so
            // a cleared setting reads as not configured.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive, so "Abc" differs from a default of
            // "abc". A null defaultValue never equals a non-empty value, which gives true.
            if (value.Equals(defaultValue))
            {
                return false;
            }

            return true;
        }
    }
}
