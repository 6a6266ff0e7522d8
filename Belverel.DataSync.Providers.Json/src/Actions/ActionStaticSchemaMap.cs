/*
 * Builds a fixed DataSchema from the Column elements of its XML. Process then installs it as the
 * context's schema map before continuing. Each attribute accepts several spellings, and a missing
 * or unparseable value falls back to a default.
 */
using System;
using System.Collections.Generic;
using Belverel.DataSync;

namespace Belverel.DataSync.Providers.Json.Actions
{   
    class ActionStaticSchemaMap : ActionBase
    {
        public DataSchema SchemaMap { get; set; }

        public ActionStaticSchemaMap(string xml)
            : base(null)
        {
            SchemaMap = new DataSchema();

            ReadXml(xml, reader =>
            {
                if (reader.Name == "Column")
                {
                    // Items are added in the order their Column elements appear.
                    List<DataSchemaItem> list = SchemaMap.Map;

                    // With no unique or key attribute, uniqueness is the negation of not-unique,
                    // whose default is true, so unique defaults to false. With no allow-null
                    // attribute, it is the negation of not-null, whose default is false, so null
                    // is allowed by default. Length is -1 when missing or not an integer.
                    DataSchemaItem item = new DataSchemaItem(reader.GetAnyAttribute("name"),
                                                             reader.GetAnyAttribute("display-name", "name"),
                                                             GetType(reader.GetAnyAttribute("data-type", "dataType", "type")),
                                                             GetBoolValue(reader.GetAnyAttribute("unique", "key"), !GetBoolValue(reader.GetAnyAttribute("not-unique", "notunique"), true)),
                                                             false,
                                                             GetBoolValue(reader.GetAnyAttribute("allow-null", "allownull"), !GetBoolValue(reader.GetAnyAttribute("not-null", "notnull"), false)),
                                                             GetIntValue(reader.GetAnyAttribute("length"), -1));

                    item.ReadOnly = GetBoolValue(reader.GetAnyAttribute("read-only", "readonly"), false);

                    list.Add(item);
                }

                return false;
            });
        }

        public override void Process(JsonDataContext context, Action next)
        {
            // The same DataSchema instance is assigned on every call.
            context.SchemaMap = SchemaMap;

            base.Process(context, next);
        }

        /// <summary>
        /// bool.TryParse takes only "true" or "false" in any case, so "yes", "1" or null give the
        /// default.
        /// </summary>
        private bool GetBoolValue(string value, bool defaultValue)
        {
            if (bool.TryParse(value, out bool result))
                return result;

            return defaultValue;
        }

        private int GetIntValue(string value, int defaultValue)
        {
            if (int.TryParse(value, out int result))
                return result;

            return defaultValue;
        }

        private Type GetType(string type)
        {
            return DataTypeConverter.GetType(type);
        }
    }
}
