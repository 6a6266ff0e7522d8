/*
 * Converts a connection definition between its XML form and a ConnectionRegistryItem. Parsing
 * walks the XML with a forward-only reader, copying the attributes of each Connection element onto
 * the item and adding a ProviderParameter for each Parameter element. ToXmlString writes the same
 * shape back with indented formatting. A null or empty input gives an empty item rather than an
 * error.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Library {
    
    public class ConnectionRegistryProvider {
        /// <summary>
        /// Parse the List of Connection Strings from Node
        /// </summary>
        /// <param name="registryItem"></param>
        /// <returns></returns>
        public static ConnectionRegistryItem GetConnectionRegistryItem(RegistryItem registryItem) {
            // A null registry item passes null through, so it also yields an empty item.
            return GetConnectionRegistryItem(registryItem?.Configuration);
        }

        /// <summary>
        /// Parse the List of Connection Strings from Node
        /// </summary>
        /// <param name="registryItem"></param>
        /// <returns></returns>
        public static ConnectionRegistryItem GetConnectionRegistryItem(string registryItem) {

            var contextItem = new ConnectionRegistryItem();

            if (!string.IsNullOrEmpty(registryItem)) {
                XmlReader reader = null;
                try {
                    // XmlResolver is null, so external resources referenced by the document are
                    // not fetched.
                    reader = new XmlTextReader(new StringReader(registryItem)) { XmlResolver = null };

                    var positioned = false;
                    // ReadInnerXml leaves the reader on the node after the Parameter's end tag, so
                    // positioned skips the next Read, which would otherwise step over an adjacent
                    // Parameter element.
                    while (positioned || reader.Read()) {
                        positioned = false;
                        if (reader.NodeType == XmlNodeType.Element) {
                            switch (reader.Name) {
                                case "Connection":
                                    // If several Connection elements appear, the last one's
                                    // attributes win; attributes that are absent come back null.
                                    contextItem.Key = reader.GetAttribute("Key");
                                    contextItem.Description = reader.GetAttribute("Description");
                                    contextItem.DataType = reader.GetAttribute("DataType");
                                    contextItem.BaseType = reader.GetAttribute("BaseType");
                                    break;
                                case "Parameter":
                                    var param = new ProviderParameter(reader.GetAttribute("Name"), reader.GetAttribute("Value")) {
                                        InnerXml = reader.ReadInnerXml()
                                    };

                                    contextItem.Parameters.Add(param);
                                    positioned = true;
                                    break;
                            }
                        }
                    }
                } catch (XmlException) {
                    // Malformed XML surfaces as ArgumentException carrying the key read so far,
                    // which is null when no Connection element was reached.
                    throw new ArgumentException(String.Format("Error reading Connection Registry Item '{0}'", contextItem.Key));
                } finally {
                    reader?.Close();
                }
            }

            return contextItem;
        }

        /// <summary>
        /// Outputs the given Connection Item as XML String
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string ToXmlString(ConnectionRegistryItem item) {
            using (MemoryStream ms = new MemoryStream()) {
                XmlTextWriter writer = new XmlTextWriter(ms, new UTF8Encoding()) {
                    Formatting = Formatting.Indented
                };

                // No WriteStartDocument call is made, so the output has no XML declaration and
                // starts with the Connection element.
                writer.WriteStartElement("Connection");
                writer.WriteAttributeString("Key", item.Key);
                writer.WriteAttributeString("Description", item.Description);
                writer.WriteAttributeString("DataType", item.DataType);

                // BaseType is written only when set, while Key, Description and DataType are
                // always written.
                if (!String.IsNullOrEmpty(item.BaseType)) {
                    writer.WriteAttributeString("BaseType", item.BaseType);
                }

                foreach (var parm in item.Parameters) {
                    writer.WriteStartElement("Parameter");
                    writer.WriteAttributeString("Name", parm.Name);
                    writer.WriteAttributeString("Value", parm.Value);

                    if (!string.IsNullOrEmpty(parm.InnerXml)) {
                        // InnerXml is written unescaped, so it must already be well-formed markup
                        // for the result to parse back with GetConnectionRegistryItem.
                        writer.WriteRaw(parm.InnerXml);
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                // Flush pushes the buffered output into the MemoryStream before it is rewound and
                // read back as text.
                writer.Flush();

                ms.Position = ms.Seek(0, SeekOrigin.Begin);

                using (StreamReader reader = new StreamReader(ms, new UTF8Encoding())) {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
