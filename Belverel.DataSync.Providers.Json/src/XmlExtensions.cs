/*
 * Adds two helpers: one reads the first non-empty attribute among several names, the other
 * re-indents an XML string.
 */
#region

using System.Text;
using System.Xml;
using System.IO;

#endregion

namespace Belverel.DataSync.Providers.Json
{
    internal static class XmlExtensions
    {
        /// <summary>
        /// Names are tried in the order given, and missing or empty attributes are skipped. Returns
        /// null when none has a value.
        /// </summary>
        public static string GetAnyAttribute(this XmlReader node, params string[] names)
        {
            foreach (var name in names)
            {
                var value = node.GetAttribute(name);
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
            return null;
        }

        public static string FormatXmlDocument(this string xml, Encoding encoding)
        {
            var doc = new XmlDocument();
            // LoadXml throws on malformed input.
            doc.LoadXml(xml);
            return FormatXmlDocument(doc.DocumentElement, encoding);
        }

        /// <summary>
        /// Only the given element is written, so an XML declaration or comments outside the root do
        /// not appear in the result.
        /// </summary>
        private static string FormatXmlDocument(XmlElement element, Encoding encoding)
        {
            using (var ms = new MemoryStream())
            using (var writer = new XmlTextWriter(ms, encoding))
            {
                writer.Formatting = Formatting.Indented;
                element.WriteTo(writer);
                writer.Flush();
                // The stream position sits at the end after writing, so it is rewound before
                // decoding with the same encoding.
                ms.Seek(0, SeekOrigin.Begin);
                using (var reader = new StreamReader(ms, encoding))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
