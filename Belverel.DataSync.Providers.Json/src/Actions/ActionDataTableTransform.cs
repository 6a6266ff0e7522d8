/*
 * Turns JSON taken from the context's element stack into rows of the context's data store. The
 * constructor reads three things from XML: the target path, per-column mappings keyed by target
 * column name, and optional identifier columns. Process takes the top element and picks the token
 * at ElementPath, or the element itself. It adds one row per array item, or one row for a single
 * token, and a callback resolves each column's value. It then puts the element back on the stack
 * and passes on to the base implementation.
 */
using Newtonsoft.Json.Linq;
using Belverel.DataSync;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Belverel.DataSync.Providers.Json.Actions
{
    internal class ActionDataTableTransform : ActionBase
    {
        /// <summary>
        /// JSON path, relative to the top element, that selects the array or single token that
        /// becomes rows; when empty, the element itself is used.
        /// </summary>
        public string ElementPath { get; set; }

        /// <summary>
        /// Keyed by the target column name from the "to" attribute, ignoring case; a second
        /// ColumnMap with the same target replaces the first.
        /// </summary>
        public IDictionary<string, ElementMapItem> ElementMap { get; } = new Dictionary<string, ElementMapItem>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Order matters: the types handed to the store and the identifier values built for each
        /// row follow this same order.
        /// </summary>
        public IList<IdentifierColumn> IdentifierColumns { get; } = new List<IdentifierColumn>();

        public class IdentifierColumn
        {
            public Type DataType { get; set; }

            public string ParentPath { get; set; }

            public string Path { get; set; }
        }

        /// <summary>
        /// Source of one column. In the row callback a non-empty Value wins, then Expression (only
        /// when identifier columns are set), then Path against the row token, then ParentPath
        /// against the top element; otherwise the column name is read as a property of the row
        /// token.
        /// </summary>
        public class ElementMapItem
        {
            public string ParentPath { get; set; }

            public string Path { get; set; }

            public string Value { get; set; }

            public string Expression { get; set; }
        }

        public ActionDataTableTransform(string xml) : base(null)
        {
            ReadXml(xml, reader =>
            {
                if (reader.Name == "DataTableTransform")
                {
                    ElementPath = reader.GetAnyAttribute("path");
                }

                if (reader.Name == "ColumnMap")
                {
                    // Each ColumnMap element adds or overwrites the mapping for its target column;
                    // "parent-path" and "parent" are read as alternative attribute names.
                    ElementMap[reader.GetAnyAttribute("to")] = new ElementMapItem
                    {
                        ParentPath = reader.GetAnyAttribute("parent-path", "parent"),
                        Path = reader.GetAnyAttribute("path"),
                        Value = reader.GetAnyAttribute("value"),
                        Expression = reader.GetAnyAttribute("expression")
                    };
                }

                if (reader.Name == "IdentifierColumn")
                {
                    // Identifier columns are appended in document order, each with a type resolved
                    // from its data-type or type attribute.
                    IdentifierColumns.Add(
                        new IdentifierColumn
                        {
                            DataType = DataTypeConverter.GetType(reader.GetAnyAttribute("data-type","type")),
                            ParentPath = reader.GetAnyAttribute("parent-path","parent"),
                            Path = reader.GetAnyAttribute("path"),
                        });
                }

                return false;
            });
        }

        public override void Process(JsonDataContext context, Action next)
        {
            // The element is popped so it can be read here, and the finally block pushes it back,
            // so the stack is left as it was found even when adding a row throws.
            var topElement = context.Elements.Count > 0 ? context.Elements.Pop() : null;

            try
            {
                if (topElement != null)
                {
                    var tableInfo = new DataTableStoreCallbackInfo
                    {
                        Store = context.Store,
                        Mapping = new DataSchemaMapping(context.SourceReader.SchemaMap, context.SourceReader.Side),
                        IncludedColumns = context.SourceReader.SchemaMap.GetIncludedColumns()
                    };

                    if (IdentifierColumns.Count > 0)
                    {
                        // Registers one identifier column per entry, passing their types in list
                        // order.
                        tableInfo.Store.AddIdentifierColumn(IdentifierColumns.Select(p => p.DataType).ToArray());

                        var results = string.IsNullOrEmpty(ElementPath) ? topElement : topElement.SelectToken(ElementPath);

                        // An array gives one row per item, and any other non-null token gives a
                        // single row; a path that matches nothing adds no rows.
                        if (results is JArray jArrayResults)
                        {
                            foreach (var itemJson in jArrayResults)
                            {
                                // Identifier values are computed for each item and converted to
                                // each column's type, in the same order as the types registered
                                // above.
                                object[] values = IdentifierColumns.Select(p => DataSchemaTypeConverter.ConvertTo(GetIdentiferColumnValue(p, topElement, itemJson), p.DataType)).ToArray();

                                tableInfo.Store.Rows.AddWithIdentifier(tableInfo, (o, columnName) =>
                                {
                                    // Resolves a column for this item. For example, with
                                    // Expression "^(\d+)-" and Path "code", an item whose code is
                                    // "42-A" yields "42". A code with no match yields null instead
                                    // of falling back to other sources.
                                    if (ElementMap.TryGetValue(columnName, out var mapping))
                                    {
                                        if (!string.IsNullOrEmpty(mapping.Value))
                                            return mapping.Value;
                                        if (!string.IsNullOrEmpty(mapping.Expression))
                                        {
                                            if (!string.IsNullOrEmpty(mapping.Path))
                                            {
                                                return MatchValue(mapping.Expression, itemJson.SelectToken(mapping.Path)?.ToObject<string>());
                                            }
                                            else if (!string.IsNullOrEmpty(mapping.ParentPath))
                                            {
                                                return MatchValue(mapping.Expression, topElement.SelectToken(mapping.ParentPath)?.ToObject<string>());
                                            }
                                            else
                                            {
                                                return MatchValue(mapping.Expression, itemJson[columnName]?.ToObject<string>());
                                            }
                                        }
                                        // Reached only when the mapping has no Value and no
                                        // Expression; a mapping with none of Value, Expression,
                                        // Path or ParentPath falls through to the property lookup
                                        // below.
                                        if (!string.IsNullOrEmpty(mapping.Path))
                                            return itemJson.SelectToken(mapping.Path)?.ToObject<object>();
                                        else if (!string.IsNullOrEmpty(mapping.ParentPath))
                                            return topElement.SelectToken(mapping.ParentPath)?.ToObject<object>();
                                    }

                                    // An unmapped column takes the item's property of the same
                                    // name, or null when that property is absent.
                                    return itemJson[columnName]?.ToObject<object>();
                                }, values);
                            }
                        }
                        else if (results != null)
                        {
                            // For a single token, identifier values and columns are resolved
                            // exactly as for an array item, with the token itself in place of the
                            // item.
                            var values = IdentifierColumns.Select(p => DataSchemaTypeConverter.ConvertTo(GetIdentiferColumnValue(p, topElement, results), p.DataType)).ToArray();

                            tableInfo.Store.Rows.AddWithIdentifier(tableInfo, (o, columnName) =>
                            {
                                if (ElementMap.TryGetValue(columnName, out var mapping))
                                {
                                    if (!string.IsNullOrEmpty(mapping.Value))
                                        return mapping.Value;
                                    if (!string.IsNullOrEmpty(mapping.Expression))
                                    {
                                        if (!string.IsNullOrEmpty(mapping.Path))
                                        {
                                            return MatchValue(mapping.Expression, results.SelectToken(mapping.Path)?.ToObject<string>());
                                        }
                                        else if (!string.IsNullOrEmpty(mapping.ParentPath))
                                        {
                                            return MatchValue(mapping.Expression, topElement.SelectToken(mapping.ParentPath)?.ToObject<string>());
                                        }
                                        else
                                        {
                                            return MatchValue(mapping.Expression, results[columnName]?.ToObject<string>());
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(mapping.Path))
                                        return results.SelectToken(mapping.Path)?.ToObject<object>();
                                    else if (!string.IsNullOrEmpty(mapping.ParentPath))
                                        return topElement.SelectToken(mapping.ParentPath)?.ToObject<object>();
                                }

                                return results[columnName]?.ToObject<object>();
                            }, values);
                        }
                    }
                    else
                    {
                        // Without identifier columns, rows are added plainly and a mapping's
                        // Expression is never consulted.
                        var results = string.IsNullOrEmpty(ElementPath) ? topElement : topElement.SelectToken(ElementPath);

                        if (results is JArray jArrayResults)
                        {
                            foreach (var itemJson in jArrayResults)
                            {
                                tableInfo.Store.Rows.Add(tableInfo, (o, columnName) =>
                                {
                                    if (ElementMap.TryGetValue(columnName, out var mapping))
                                    {
                                        if (!string.IsNullOrEmpty(mapping.Value))
                                            return mapping.Value;

                                        if (!string.IsNullOrEmpty(mapping.Path))
                                            return itemJson.SelectToken(mapping.Path)?.ToObject<object>();
                                        else if (!string.IsNullOrEmpty(mapping.ParentPath))
                                            return topElement.SelectToken(mapping.ParentPath)?.ToObject<object>();
                                    }

                                    return itemJson[columnName]?.ToObject<object>();
                                });
                            }
                        }
                        else if (results != null)
                        {
                            tableInfo.Store.Rows.Add(tableInfo, (o, columnName) =>
                            {
                                if (ElementMap.TryGetValue(columnName, out var mapping))
                                {
                                    if (!string.IsNullOrEmpty(mapping.Value))
                                        return mapping.Value;

                                    if (!string.IsNullOrEmpty(mapping.Path))
                                        return results.SelectToken(mapping.Path)?.ToObject<object>();
                                    else if (!string.IsNullOrEmpty(mapping.ParentPath))
                                        return topElement.SelectToken(mapping.ParentPath)?.ToObject<object>();
                                }

                                return results[columnName]?.ToObject<object>();
                            });
                        }
                    }
                }
            }
            finally
            {
                if (topElement != null)
                    context.Elements.Push(topElement);
            }

            // Passes the same continuation on to the base implementation once the rows are added
            // and the element is back on the stack.
            base.Process(context, next);
        }

        /// <summary>
        /// Path is read relative to the row token and takes precedence over ParentPath, which is
        /// read relative to the top element; with neither set the value is null, and that null is
        /// then converted to the column's type.
        /// </summary>
        private static object GetIdentiferColumnValue(IdentifierColumn column, JToken parent, JToken itemJson)
        {
            if (!string.IsNullOrEmpty(column.Path))
                return itemJson.SelectToken(column.Path)?.ToObject<object>();
            if (!string.IsNullOrEmpty(column.ParentPath))
                return parent.SelectToken(column.ParentPath)?.ToObject<object>();
            return null;
        }

        /// <summary>
        /// Returns the text of the first capture group of the first match; for example, expression
        /// "id=(\d+)" on "user id=42" gives "42". A null value or no match gives null.
        /// </summary>
        internal static object MatchValue(string expression, string value)
        {
            if (value != null)
            {
                var match = Regex.Match(value, expression);
                if (match.Success)
                    return match.Result("$1");
            }
            return null;
        }        
    }
}
