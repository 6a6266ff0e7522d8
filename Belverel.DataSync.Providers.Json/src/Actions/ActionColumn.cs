/*
 * Reads a Column element's attributes once, when it is built. Each Process call then takes the top
 * JSON element of context.Elements and resolves each attribute against it, either as literal text
 * or as a "$"-prefixed token path. From those values it appends a DataSchemaItem to
 * context.SchemaMap, creating the map on first use. The resolved strings are turned into a type,
 * flags and a length by lenient parsers that fall back to defaults. The element stack is left as
 * it was found, and next runs whether or not a column was added.
 */
using Newtonsoft.Json.Linq;
using Belverel.DataSync;
using System;
using System.Xml.Linq;

namespace Belverel.DataSync.Providers.Json.Actions
{
    /// <summary>
    /// Adds one schema column, read from the current JSON element, to context.SchemaMap.
    /// </summary>
    internal class ActionColumn : ActionBase
    {
        /// <summary>
        /// These hold the raw attribute text, not final values, so one action can yield different
        /// columns for different elements; null means the attribute was absent or empty.
        /// </summary>
        public string Name { get; set; }
        public string DataType { get; set; }
        public string AllowNull { get; set; }
        public string NotNull { get; set; }
        public string Unique { get; set; }
        public string NotUnique { get; set; }
        public string Length { get; set; }
        public string ReadOnly { get; set; }

        /// <summary>
        /// base(null) leaves the pipeline empty, so Process only adds the column and calls next.
        /// </summary>
        public ActionColumn(string xml) : base(null)
        {
            ReadXml(xml, reader =>
            {
                if (reader.Name == "Column")
                {
                    // Name has a single spelling, and when it is missing GetStringValue turns the
                    // null into an empty column name.
                    Name = reader.GetAnyAttribute("name");
                    // Each setting accepts several attribute spellings, and the first non-empty
                    // one wins.
                    DataType = reader.GetAnyAttribute("data-type", "datatype", "type");
                    AllowNull = reader.GetAnyAttribute("allow-null", "allownull");
                    NotNull = reader.GetAnyAttribute("not-null", "notnull");
                    Unique = reader.GetAnyAttribute("unique", "key");
                    NotUnique = reader.GetAnyAttribute("not-unique", "notunique");
                    Length = reader.GetAnyAttribute("length");
                    ReadOnly = reader.GetAnyAttribute("read-only", "readonly");
                }
                // Returning false keeps the reader going, so a nested element also named Column
                // would overwrite the values read so far.
                return false;
            });
        }

        public override void Process(JsonDataContext context, Action next)
        {
            // Creating the map only when absent lets several Column actions add to one shared
            // schema.
            context.SchemaMap = context.SchemaMap ?? new DataSchema();
            // This peeks at the top element. It is pushed back after use, so the stack is left
            // unchanged.
            var element = context.Elements.Count > 0 ? context.Elements.Pop() : null;
            // With an empty stack nothing is added. Example of the flag defaults: unique unset and
            // not-unique="false" make the fallback !false, so the column is unique.
            if (element != null)
            {
                // Defaults when unset: not unique, because NotUnique defaults to true; writable;
                // nullable, because NotNull defaults to false; and length -1.
                context.SchemaMap.Map.Add(new DataSchemaItem(GetStringValue(element, Name), GetType(GetStringValue(element, DataType)), GetBoolValue(GetStringValue(element, Unique), !GetBoolValue(GetStringValue(element, NotUnique), true)), GetBoolValue(GetStringValue(element, ReadOnly), false), GetBoolValue(GetStringValue(element, AllowNull), !GetBoolValue(GetStringValue(element, NotNull), false)), GetIntValue(GetStringValue(element, Length), -1)));
                // Pushing the same element back keeps it in place for later steps and sibling
                // actions that read the top of the stack.
                context.Elements.Push(element);
            }
            // The pipeline is empty, so this only calls next, which continues the caller's
            // pipeline.
            base.Process(context, next);
        }

        private static string GetStringValue(JToken e, string name)
        {
            // A value that starts with "$" is a token path into the element. For example, "$id"
            // selects "id", and a missing token gives null.
            if (name != null && name.StartsWith("$"))
                return e.SelectToken(name.Substring(1))?.ToObject<string>();
            // Text without "$" is used literally, so data-type="Int32" is the same for every
            // element. A null becomes "", which sends the parsers to their defaults and GetType to
            // string.
            return name ?? string.Empty;
        }

        private static bool GetBoolValue(string value, bool defaultValue)
        {
            // bool.TryParse accepts only "true" or "false" in any case, with surrounding
            // whitespace allowed. Values such as "1" or "yes" fall back to the default.
            if (bool.TryParse(value, out bool result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// A non-numeric or empty length, for example "abc", gives the default, which Process sets
        /// to -1.
        /// </summary>
        private static int GetIntValue(string value, int defaultValue)
        {
            if (int.TryParse(value, out int result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Matches by suffix and ignores case, so "System.Int32" gives int. Unknown names give
        /// string. Check order matters when one name ends with another.
        /// </summary>
        private static Type GetType(string dataTypeName)
        {
            // An unset or unresolved data type arrives as null or "" and reaches the final string
            // fallback.
            dataTypeName = dataTypeName ?? string.Empty;
            if (dataTypeName.EndsWith("Byte", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(byte);
            }
            // "System.Byte[]" ends in "[]", so it skips the "Byte" check and is matched here.
            if (dataTypeName.EndsWith("Byte[]", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(byte[]);
            }
            if (dataTypeName.EndsWith("Int16", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(short);
            }
            // "Integer" is tested before "Int", but neither shadows the other, because "Integer"
            // does not end with "Int".
            if (dataTypeName.EndsWith("Integer", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(int);
            }
            if (dataTypeName.EndsWith("Int", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(int);
            }
            if (dataTypeName.EndsWith("Int32", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(int);
            }
            // Array names ending in "[]" never match their element-type checks above, so each one
            // reaches its own case.
            if (dataTypeName.EndsWith("Int32[]", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(int[]);
            }
            if (dataTypeName.EndsWith("Long", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(long);
            }
            if (dataTypeName.EndsWith("Int64", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(long);
            }
            if (dataTypeName.EndsWith("Int64[]", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(long[]);
            }
            if (dataTypeName.EndsWith("String", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(string);
            }
            if (dataTypeName.EndsWith("String[]", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(string[]);
            }
            if (dataTypeName.EndsWith("DateTime", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(DateTime);
            }
            if (dataTypeName.EndsWith("DateTimeOffset", StringComparison.OrdinalIgnoreCase))
            {
                // "DateTimeOffset" does not end with "DateTime", so the earlier check does not
                // capture it.
                return typeof(DateTimeOffset);
            }
            if (dataTypeName.EndsWith("Date", StringComparison.OrdinalIgnoreCase))
            {
                // "Date" maps to the Date type, not DateTime. "DateTime" was already handled
                // because it does not end with "Date".
                return typeof(Date);
            }
            if (dataTypeName.EndsWith("TimeSpan", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(TimeSpan);
            }
            if (dataTypeName.EndsWith("Single", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(float);
            }
            // "Float" gives double here, while "Single" gives float.
            if (dataTypeName.EndsWith("Float", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(double);
            }
            if (dataTypeName.EndsWith("Double", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(double);
            }
            if (dataTypeName.EndsWith("Decimal", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(decimal);
            }
            if (dataTypeName.EndsWith("Boolean", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(bool);
            }
            if (dataTypeName.EndsWith("Guid", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(Guid);
            }
            if (dataTypeName.EndsWith("JArray", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(JArray);
            }
            if (dataTypeName.EndsWith("JToken", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(JToken);
            }
            if (dataTypeName.EndsWith("XElement", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(XElement);
            }
            // Any name with no matching suffix, including an empty one, is typed as string.
            return typeof(string);
        }
    }
}
