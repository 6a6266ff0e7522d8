/*
 * Converts Date values for Newtonsoft.Json. Writing emits the value's ToString text through string
 * interpolation, or a JSON null when the value is null. Reading passes the raw token value to
 * DataSchemaTypeConverter.ConvertTo<Date>. CanConvert accepts only an exact typeof(Date) match.
 */
using Newtonsoft.Json;
using System;

namespace Belverel.DataSync.JsonConverters
{
    /// <summary>
    /// Supports the Converting of Belverel.DataSync.Date
    /// </summary>
    internal sealed class DateJsonConverter: JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value != null)
            {
                var s = (Date)value;
                // Interpolation calls the Date's ToString, so the JSON text is whatever format
                // that method produces.
                writer.WriteValue($"{s}");
            }
            else
            {
                writer.WriteNull();
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // existingValue and objectType are ignored; the result depends only on the token
            // value.
            return DataSchemaTypeConverter.ConvertTo<Date>(reader.Value);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Date);
        }
    }
}
