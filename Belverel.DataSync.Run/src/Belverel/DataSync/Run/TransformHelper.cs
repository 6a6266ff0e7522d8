/*
 * Copies a step handler's configuration to and from a single configuration element whose attribute
 * names are the handler's property names. Only public, writable instance properties carrying
 * HandlerPropertyAttribute take part, and the same set is used in both directions.
 * DataSchemaTypeConverter turns values into strings and back into each property's type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Handlers;

namespace Belverel.DataSync.Run
{
    public static partial class TransformHelper
    {
        static IEnumerable<PropertyInfo> GetHandlerProperties(Type objectType)
        {
            foreach (var property in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanWrite && property.GetCustomAttributes(typeof(HandlerPropertyAttribute), true).Length > 0)
                {
                    yield return property;
                }
            }
        }

        public static string ToXmlString(IStepHandler value)
        {
            var objectType = value.GetType();

            // new UTF8Encoding() writes no byte order mark, so the text read back starts directly
            // with the element.
            var encoding = new UTF8Encoding();

            var properties = GetHandlerProperties(objectType).ToArray();

            if (properties.Length == 0)
            {
                // A handler with no such properties yields null rather than an empty element.
                return null;
            }

            using (var memoryStream = new MemoryStream())
            {
                using (var xmlWriter = new XmlTextWriter(memoryStream, encoding))
                {
                    xmlWriter.WriteStartElement("configuration");

                    foreach (var property in properties)
                    {
                        var v = objectType.InvokeMember(property.Name, BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, value, null);
                        // Null values are left out, so reading the XML back keeps whatever the
                        // instance already holds for those properties.
                        if (v != null)
                        {
                            xmlWriter.WriteAttributeString(property.Name, DataSchemaTypeConverter.ConvertTo<string>(v));
                        }
                    }

                    xmlWriter.WriteEndElement();

                    xmlWriter.Flush();

                    // The stream is rewound after the flush so the reader starts at the first
                    // byte. No XML declaration is written, because WriteStartDocument is never
                    // called.
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    using (var sr = new StreamReader(memoryStream, encoding))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        public static T FromXmlString<T>(string message, T instance) where T : IStepHandler
        {
            var objectType = instance.GetType();
            var handlerProperties = GetHandlerProperties(objectType).ToArray();

            if (!string.IsNullOrEmpty(message))
            {
                using (var sr = new StringReader(message))
                {
                    using (var xmlReader = new XmlTextReader(sr) { XmlResolver = null })
                    {
                        while (xmlReader.Read())
                        {
                            // Only the first element named configuration, ignoring case, is read,
                            // and the break below stops after its attributes.
                            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals("configuration", StringComparison.OrdinalIgnoreCase))
                            {
                                while (xmlReader.MoveToNextAttribute())
                                {
                                    foreach (var prop in handlerProperties)
                                    {
                                        // Attribute names must match property names exactly, case
                                        // included. Attributes with no matching property are
                                        // skipped, and properties with no attribute keep their
                                        // current values.
                                        if (prop.Name.Equals(xmlReader.Name))
                                        {
                                            // Percent-escapes are decoded before conversion, so an
                                            // attribute value of "a%20b" sets "a b".
                                            var value = Uri.UnescapeDataString(xmlReader.Value);

                                            objectType.InvokeMember(prop.Name, BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance, null, instance, new[] { DataSchemaTypeConverter.ConvertTo(value, prop.PropertyType) });

                                            break;
                                        }
                                    }
                                }

                                break;
                            }
                        }
                    }
                }
            }

            // Returns the same instance it was given, changed in place, and a null or empty
            // message leaves it untouched.
            return instance;
        }
    }
}
