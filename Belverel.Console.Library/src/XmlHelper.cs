using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Typed reads of XML attributes (from a reader positioned on an element, or from a node) and indented
    /// output of a document.
    /// </summary>
    public static class XmlHelper
    {
        public static string GetAttributeVal(this XmlReader reader, string name)
        {
            return reader.GetAttribute(name);
        }

        public static T GetAttributeVal<T>(this XmlReader reader, string name)
        {
            return GetAttributeVal(reader, name, default(T));
        }

        /// <summary>
        /// A missing attribute gives defaultValue; "true"/"false" and numbers are read in the invariant culture.
        /// </summary>
        public static T GetAttributeVal<T>(this XmlReader reader, string name, T defaultValue)
        {
            return ConvertValue(reader.GetAttribute(name), defaultValue);
        }

        public static string GetAttributeVal(this XmlNode node, string name)
        {
            return node?.Attributes?[name]?.Value;
        }

        public static T GetAttributeVal<T>(this XmlNode node, string name)
        {
            return GetAttributeVal(node, name, default(T));
        }

        public static T GetAttributeVal<T>(this XmlNode node, string name, T defaultValue)
        {
            return ConvertValue(node?.Attributes?[name]?.Value, defaultValue);
        }

        private static T ConvertValue<T>(string value, T defaultValue)
        {
            if (value == null)
                return defaultValue;

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

            if (type == typeof(string))
                return (T)(object)value;

            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;

            if (type == typeof(bool))
                return (T)(object)BooleanHelper.GetBoolValue(value);

            if (type == typeof(Guid))
                return (T)(object)new Guid(value);

            if (type.IsEnum)
                return (T)Enum.Parse(type, value, true);

            if (type == typeof(DateTime))
                return (T)(object)DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the text and writes it indented; text that is not XML throws XmlException.
        /// </summary>
        public static string FormatXmlDocument(string xml, Encoding encoding)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            return FormatXmlDocument(doc.DocumentElement, encoding);
        }

        /// <summary>
        /// Writes the node and its content indented in the given encoding.
        /// </summary>
        public static string FormatXmlDocument(XmlNode node, Encoding encoding)
        {
            using (var ms = new MemoryStream())
            {
                var writer = new XmlTextWriter(ms, encoding) { Formatting = Formatting.Indented };
                node.WriteTo(writer);
                writer.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                using (var sr = new StreamReader(ms, encoding))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
