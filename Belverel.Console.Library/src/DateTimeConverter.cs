using System;
using Newtonsoft.Json;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Keeps a date the reader already parsed, reads any other JSON value through its string form and
    /// writes dates as round-trip "o" text, so a
    /// written value reads back as the same instant.
    /// </summary>
    internal class DateTimeConverter : Newtonsoft.Json.Converters.DateTimeConverterBase
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives null, and text DateTime.Parse cannot read throws a
            // FormatException.
            if (reader.Value is DateTime parsed) { return parsed; }
            return reader.Value != null ? DateTime.Parse(reader.Value.ToString()) : null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value != null) { writer.WriteValue(((DateTime)value).ToString("o")); } else { writer.WriteNull(); }
        }
    }
}
