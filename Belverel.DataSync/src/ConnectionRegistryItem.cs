/*
 * Describes one registered data source (a key, a description, provider type names and a list of
 * name/value parameters) and converts it to and from a small XML document. The root dataSource
 * element carries key, description, type and an optional baseType attribute. Each parameter is a
 * child element whose value sits either in a value attribute or, when it is itself XML, in the
 * element's content. ToXmlString writes that layout and pretty-prints it, and FromXml reads it
 * back with a forward-only reader, turning malformed XML into ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync
{
    [Serializable]
    public class ConnectionRegistryItem
    {
        public ConnectionRegistryItem()
        {
            Parameters = new List<ProviderParameter>();
        }

        public String Key { get; set; }

        public String Description { get; set; }

        public String DataType { get; set; }

        public String BaseType { get; set; }

        public List<ProviderParameter> Parameters { get; set; }

        /// <summary>
        /// Type names are stored as "FullName, AssemblyName". The base type is recorded only when
        /// IsValid accepts it, and the parameters come from the provider itself. A null provider
        /// gives null.
        /// </summary>
        public static ConnectionRegistryItem FromDataProvider(String key, String description, IDataSourceRegistry provider)
        {
            if (provider == null)
                return null;

            return new ConnectionRegistryItem
            {
                Key = key,
                Description = description,
                DataType = String.Format("{0}, {1}", provider.GetType().FullName, provider.GetType().Assembly.GetName().Name),
                BaseType = IsValid(provider.GetType().BaseType) ? String.Format("{0}, {1}", provider.GetType().BaseType.FullName, provider.GetType().BaseType.Assembly.GetName().Name) : null,
                Parameters = provider.GetRegistryInitializationParameters()
            };
        }

        /// <summary>
        /// Rejects a missing base type and the two shared provider base classes, so baseType is
        /// written only for a more specific parent class.
        /// </summary>
        private static bool IsValid(Type type)
        {
            if (type == null)
                return false;

            if ( type == typeof(DataReaderProviderBase) )
                return false;

            if ( type == typeof(DataReadOnlyReaderProviderBase) )
                return false;

            return true;
        }

        /// <summary>
        /// Returns null for an empty name or a missing file instead of throwing.
        /// </summary>
        public static ConnectionRegistryItem FromXmlFile(String fileName)
        {
            if (String.IsNullOrEmpty(fileName))
                return null;

            if (!File.Exists(fileName))
                return null;

            using (StreamReader reader = new StreamReader(fileName, new UTF8Encoding()))
            {
                return FromXml(reader);
            } 
        }

        public static ConnectionRegistryItem FromXmlString(String xml)
        {
            if (String.IsNullOrEmpty(xml))
                return null;

            return FromXml(new StringReader(xml));
        }

        public static ConnectionRegistryItem FromXml(TextReader source)
        {
            ConnectionRegistryItem item = new ConnectionRegistryItem();

            XmlReader reader = null;

            try
            {
                // With XmlResolver set to null, external resources referenced by the document are
                // not fetched.
                reader = new XmlTextReader(source) { XmlResolver = null };

                bool skipRead = false;

                // ReadInnerXml already moves the reader past the parameter's end tag onto the next
                // node. skipRead stops the loop from calling Read again and skipping that node.
                while (skipRead || reader.Read())
                {
                    skipRead = false;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            // Other element names are ignored, and any absent attribute leaves its
                            // property null.
                            case "dataSource":
                                {
                                    item.Key = reader.GetAttribute("key");
                                    item.Description = reader.GetAttribute("description");
                                    item.DataType = reader.GetAttribute("type");
                                    item.BaseType = reader.GetAttribute("baseType");
                                }
                                break;

                            case "parameter":
                                {
                                    // A self-closing parameter keeps its value in the value
                                    // attribute. Otherwise the element's trimmed content is the
                                    // value, matching how ToXmlString writes XML values raw.
                                    if (reader.IsEmptyElement)
                                    {
                                        item.Parameters.Add(new ProviderParameter(reader.GetAttribute("name"), reader.GetAttribute("value")));
                                    }
                                    else
                                    {
                                        item.Parameters.Add(new ProviderParameter(reader.GetAttribute("name"),
                                            reader.ReadInnerXml().Trim()));
                                        skipRead = true;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (XmlException)
            {
                // The directory scan in the Ouvvi solution provider catches this ArgumentException
                // to skip unreadable files.
                throw new ArgumentException(Resources.InvalidRegistryFile);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return item;
        }

        public static String ToXmlString(ConnectionRegistryItem item)
        {
            using (var mem = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(mem, new UTF8Encoding());

                writer.Formatting = Formatting.Indented;

                writer.WriteStartElement("dataSource");
                writer.WriteAttributeString("key", item.Key);
                writer.WriteAttributeString("description", item.Description);
                writer.WriteAttributeString("type", item.DataType);

                if ( !String.IsNullOrEmpty(item.BaseType))
                    writer.WriteAttributeString("baseType", item.BaseType);

                foreach (ProviderParameter parameter in item.Parameters)
                {
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("name", parameter.Name);
                 
                    // Values that pass IsXml become element content, so they round-trip as nested
                    // XML. Every other value goes into an attribute and is escaped by the writer.
                    if (IsXml(parameter.Value))
                    {
                        writer.WriteRaw(parameter.Value);
                    }
                    else
                    {
                        writer.WriteAttributeString("value", parameter.Value);
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                // Flushing pushes buffered output into the stream before it is rewound and read
                // back.
                writer.Flush();
                mem.Position = mem.Seek(0, SeekOrigin.Begin);

                // The raw output is parsed again and rewritten, so the stored text gets two-space
                // indentation and no XML declaration.
                using (StreamReader sr = new StreamReader(mem, Encoding.UTF8))
                    return PrettyPrintXml(sr.ReadToEnd());
            }
        }

        /// <summary>
        /// A value counts as XML only if it is longer than 50 characters, starts with '&lt;', ends
        /// with '&gt;' and loads as a whole document. For example, "&lt;a/&gt;" is too short and is
        /// written as an attribute value.
        /// </summary>
        static bool IsXml(String rawXml)
        {
            if (string.IsNullOrEmpty(rawXml))
                return false;

            if (rawXml.Length <= 50)
                return false;

            if (!rawXml.StartsWith("<") || !rawXml.EndsWith(">"))
                return false;

            try
            {
                new XmlDocument { XmlResolver = null }.LoadXml(rawXml);

                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        static String PrettyPrintXml(String rawXml)
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(rawXml);
            return PrettyPrintXml(doc);
        }

        /// <summary>
        /// WriteEndDocumentOnClose closes any open elements when the writer is disposed, and that
        /// disposal must happen before the StringWriter is read.
        /// </summary>
        static String PrettyPrintXml(XmlDocument doc)
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Indent = true,
                IndentChars = "  ",
                NewLineChars = Environment.NewLine,
                NewLineHandling = NewLineHandling.Replace,
                Encoding = Encoding.UTF8,
                WriteEndDocumentOnClose = true,
            };

            StringWriter strWriter = new StringWriter();

            using (XmlWriter writer = XmlWriter.Create(strWriter, settings))
            {
                doc.Save(writer);
            }

            return strWriter.ToString();
        }
    }
}
