/*
 * Serializes an exception, and each inner exception nested inside it, into an indented UTF-8 XML
 * string by walking its public properties with reflection. AddExceptionToDocument writes one
 * Exception element and routes each property value by kind: collections go to GetObject, web
 * responses to GetWebResponse, XML nodes to GetXmlNode, complex objects to GetObjectProperties,
 * and everything else is written as a text element. IsObject decides whether a value is written as
 * text or walked property by property, and GetObjectProperties stops recursing past depth 10.
 * EscapeInvalidXmlCharacters keeps the stack trace and target site from breaking the output.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Belverel.DataSync
{
    public class ExceptionToXml
    {
        /// <summary>
        /// The output has no XML declaration because WriteStartDocument is never called, and the
        /// parameterless UTF8Encoding writes no byte-order mark, so the string starts directly with
        /// the Exception element. A property getter that throws inside AddExceptionToDocument is
        /// not caught here and ends this call.
        /// </summary>
        public static string FormatException(Exception e)
        {
            using (MemoryStream strm = new MemoryStream())
            {
                using (XmlTextWriter writer = new XmlTextWriter(strm, new UTF8Encoding()) { Formatting = Formatting.Indented })
                {
                    AddExceptionToDocument(e, writer);
                    // The writer buffers its output, so it must be flushed before the stream is
                    // rewound; otherwise the reader would see partial or empty output.
                    writer.Flush();

                    strm.Seek(0, SeekOrigin.Begin);

                    using (StreamReader reader = new StreamReader(strm))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }
        /// <summary>
        /// Recurses once per inner exception, nesting each one as an Exception element inside an
        /// InnerException element, so the depth of the output follows the length of the inner
        /// chain.
        /// </summary>
        private static void AddExceptionToDocument(Exception e, XmlWriter writer)
        {
            var exType = e.GetType();
            writer.WriteStartElement("Exception");
            writer.WriteAttributeString("xsi:type", exType.Namespace + "." + exType.Name);
            // A null or empty target site escapes to null, which the null-coalescing operator
            // turns into None.
            writer.WriteAttributeString("TargetSite", EscapeInvalidXmlCharacters(e.TargetSite?.ToString()) ?? "None");

            foreach (var propertyInfo in exType.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public))
            {
                // TargetSite, StackTrace and InnerException are skipped because they are written
                // separately: as an attribute, after the loop, and as nested elements. A property
                // named ExceptionXml is skipped as well.
                if (propertyInfo.Name == "TargetSite")
                {
                    continue;
                }

                if (propertyInfo.Name == "StackTrace")
                {
                    continue;
                }

                if (propertyInfo.Name == "InnerException")
                {
                    continue;
                }

                if (propertyInfo.Name == "ExceptionXml")
                {
                    continue;
                }
                var propValue = propertyInfo.GetValue(e);

                if (propValue == null)
                {
                    continue;
                }

                // Collections are tested first and are written under a Collection element instead
                // of the property name. For example, an Exception.Data entry id=5 becomes a
                // DictionaryEntry element holding a Key element id and a Value element 5. An empty
                // collection produces nothing.
                var stringCollection = propValue as System.Collections.ICollection;

                if (stringCollection != null)
                {
                    GetObject(stringCollection, writer);
                    continue;
                }

                var webResponse = propValue as WebResponse;

                if (webResponse != null)
                {
                    GetWebResponse(propertyInfo.Name, webResponse, writer);
                    continue;
                }

                var xmlNode = propValue as XmlNode;

                if (xmlNode != null)
                {
                    GetXmlNode(propertyInfo.Name, xmlNode, writer);
                    continue;
                }

                // Non-leaf values have their public properties written under an element named
                // after the property.
                if (IsObject(propValue.GetType()))
                {
                    GetObjectProperties(propertyInfo.Name, propValue, writer);
                    continue;
                }

                // Leaf values are written through their ToString output, formatted with the
                // current culture.
                writer.WriteElementString(propertyInfo.Name, string.Format("{0}", propValue));
            }
            // Written after all other properties, with characters that are illegal in XML escaped.
            writer.WriteElementString("StackTrace", EscapeInvalidXmlCharacters(e.StackTrace));

            if (e.InnerException != null)
            {
                writer.WriteStartElement("InnerException");

                AddExceptionToDocument(e.InnerException, writer);

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }


        /// <summary>
        /// Copies the node's markup into the output, wrapped in an element named after the
        /// property. A null node writes nothing.
        /// </summary>
        public static void GetXmlNode(string name, XmlNode node, XmlWriter writer)
        {
            if (node != null)
            {
                writer.WriteStartElement(name);

                node.WriteTo(writer);

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The response's properties go into the named element. Any readable body then follows as a
        /// separate Body element after that element closes. Reading the body consumes and closes
        /// the response stream, so it cannot be read again afterwards.
        /// </summary>
        public static void GetWebResponse(string name, WebResponse response, XmlWriter writer)
        {
            if (response != null)
            {
                GetObjectProperties(name, response, writer);
                var bodyValue = GetStream(response.GetResponseStream());

                if (!string.IsNullOrEmpty(bodyValue))
                {
                    writer.WriteElementString("Body", bodyValue);
                }
            }
        }

        /// <summary>
        /// Returns null for a null or unreadable stream; otherwise reads the stream to the end as
        /// text and disposes it along with the reader.
        /// </summary>
        public static string GetStream(Stream s)
        {
            if (s == null)
            {
                return null;
            }

            if (s.CanRead)
            {
                using (StreamReader reader = new StreamReader(s))
                {
                    return reader.ReadToEnd();
                }
            }
            return null;
        }

        /// <summary>
        /// Writes nothing for a null or empty collection. Null items are skipped, and leaf items
        /// become elements named after their type's short name, so a list holding "a" and 3 yields
        /// a String element and an Int32 element.
        /// </summary>
        public static void GetObject(System.Collections.ICollection value, XmlWriter writer)
        {
            if (value != null)
            {
                if (value.Count > 0)
                {
                    var it = value.GetType();
                    writer.WriteStartElement("Collection");
                    writer.WriteAttributeString("xsi:type", it.FullName);

                    foreach (object item in value)
                    {
                        if (item != null)
                        {
                            Type t = item.GetType();

                            if (IsObject(t))
                            {
                                GetObjectProperties(t.Name, item, writer);
                            }
                            else
                            {
                                writer.WriteElementString(t.Name, item.ToString());
                            }
                        }
                    }
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Depth counts nested calls, and anything past depth 10 is dropped silently, which allows
        /// at most eleven nested levels. Given a leaf value, the method writes the value as text
        /// inside the named element, along with its type attribute.
        /// </summary>
        public static void GetObjectProperties(string name, object value, XmlWriter writer, int depth = 0)
        {
            if (depth > 10)
            {
                return;
            }
            if (value != null)
            {
                Type bt = value.GetType();

                writer.WriteStartElement(name);
                writer.WriteAttributeString("xsi:type", bt.Namespace + "." + bt.Name);

                if (!IsObject(bt))
                {
                    writer.WriteString(value.ToString());
                }
                else
                {
                    // Each property read is wrapped in its own try, so a getter that throws loses
                    // only that one property.
                    foreach (var propertyInfo in bt.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    {
                        try
                        {
                            var propValue = propertyInfo.GetValue(value);

                            if (propValue != null)
                            {
                                var propValueType = propValue.GetType();

                                // The type tests run from most to least specific.
                                // WebHeaderCollection derives from NameValueCollection, and
                                // WebHeaderCollection, CookieCollection and NameValueCollection
                                // are all also ICollection, so moving the general ICollection test
                                // earlier would swallow these special forms.
                                var whc = propValue as WebHeaderCollection;

                                if (whc != null)
                                {
                                    writer.WriteStartElement(propertyInfo.Name);

                                    foreach (string key in whc.AllKeys)
                                    {
                                        writer.WriteStartElement("Item");
                                        writer.WriteAttributeString("Key", key);
                                        // Each header becomes an Item element carrying Key and
                                        // Value attributes.
                                        writer.WriteAttributeString("Value", whc.Get(key)?.ToString());
                                        writer.WriteEndElement();
                                    }

                                    writer.WriteEndElement();
                                }
                                else
                                {
                                    var cc = propValue as CookieCollection;

                                    if (cc != null)
                                    {
                                        writer.WriteStartElement(propertyInfo.Name);

                                        foreach (Cookie cookie in cc)
                                        {
                                            writer.WriteStartElement("Cookie");
                                            writer.WriteAttributeString("Name", cookie.Name);
                                            writer.WriteAttributeString("Value", cookie.Value);
                                            // Expiry is formatted with the invariant culture to
                                            // minute precision, so the output does not vary with
                                            // the machine's locale.
                                            writer.WriteAttributeString("Expires", cookie.Expires.ToString("yyyy-MM-ddTHH:mmZ", System.Globalization.CultureInfo.InvariantCulture));
                                            writer.WriteEndElement();
                                        }

                                        writer.WriteEndElement();
                                    }
                                    else
                                    {
                                        var nvc = propValue as System.Collections.Specialized.NameValueCollection;

                                        if (nvc != null)
                                        {
                                            writer.WriteStartElement(propertyInfo.Name);

                                            foreach (string key in nvc.AllKeys)
                                            {
                                                writer.WriteStartElement("Item");
                                                writer.WriteAttributeString("Name", key);
                                                writer.WriteString(nvc.Get(key)?.ToString());
                                                writer.WriteEndElement();
                                            }

                                            writer.WriteEndElement();
                                        }
                                        else
                                        {
                                            // Matches sequences such as Dictionary<string,
                                            // object>, writing each pair as an Item element with a
                                            // Name attribute and the value's text as content.
                                            var kvl = propValue as System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>;

                                            if (kvl != null)
                                            {
                                                writer.WriteStartElement(propertyInfo.Name);

                                                foreach (var item in kvl)
                                                {
                                                    writer.WriteStartElement("Item");
                                                    writer.WriteAttributeString("Name", item.Key);
                                                    writer.WriteString(item.Value?.ToString());
                                                    writer.WriteEndElement();
                                                }

                                                writer.WriteEndElement();
                                            }
                                            else
                                            {
                                                var stringCollection = propValue as System.Collections.ICollection;

                                                if (stringCollection != null)
                                                {
                                                    // This branch uses a Type attribute rather than
                                                    // xsi:type, and recursion into the items advances
                                                    // the depth by one.
                                                    writer.WriteStartElement("Collection");
                                                    writer.WriteAttributeString("Type", propValueType.FullName);

                                                    foreach (object item in stringCollection)
                                                    {
                                                        if (item != null)
                                                        {
                                                            Type t = item.GetType();

                                                            if (IsObject(propValueType))
                                                            {
                                                                GetObjectProperties(t.Name, item, writer, depth + 1);
                                                            }
                                                            else
                                                            {
                                                                writer.WriteElementString(t.Name, item.ToString());
                                                            }
                                                        }
                                                    }

                                                    writer.WriteEndElement();
                                                }
                                                else
                                                {
                                                    // Nested objects recurse one level deeper; the depth
                                                    // limit caps this for deep or cyclic graphs.
                                                    if (IsObject(propValue.GetType()))
                                                    {
                                                        GetObjectProperties(propertyInfo.Name, propValue, writer, depth + 1);
                                                    }
                                                    else
                                                    {
                                                        writer.WriteElementString(propertyInfo.Name, string.Format("{0}", propValue));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            //eat it
                        }
                    }
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Returns false for leaf types that are written as plain text: the listed primitives and
        /// common value types, strings, byte arrays, enums, Uri, Version, data tables, qualified
        /// names, JSON tokens and Type objects. Matching is by exact type except for JToken and
        /// enums, so a subclass of any other listed class counts as an object and is walked
        /// property by property.
        /// </summary>
        static bool IsObject(Type t)
        {
            if (t == typeof(string)) return false;
            if (t == typeof(int)) return false;
            if (t == typeof(long)) return false;
            if (t == typeof(float)) return false;
            if (t == typeof(Guid)) return false;
            if (t == typeof(byte)) return false;
            if (t == typeof(byte[])) return false;
            if (t == typeof(short)) return false;
            if (t == typeof(bool)) return false;
            if (t == typeof(uint)) return false;
            if (t == typeof(ulong)) return false;
            if (t == typeof(ushort)) return false;
            if (t == typeof(char)) return false;
            if (t == typeof(DateTime)) return false;
            if (t == typeof(DateTimeOffset)) return false;
            if (t == typeof(double)) return false;
            if (t == typeof(decimal)) return false;
            if (t == typeof(IntPtr)) return false;
            if (t == typeof(TimeSpan)) return false;
            if (t == typeof(Uri)) return false;
            if (t == typeof(Version)) return false;
            if (t == typeof(Belverel.DataSync.DataTableStore)) return false;
            if (t == typeof(System.Data.DataTable)) return false;
            if (t == typeof(System.Xml.XmlQualifiedName)) return false;
            // Any JToken, including subclasses such as JObject and JValue, is written as text.
            if (typeof(Newtonsoft.Json.Linq.JToken).IsAssignableFrom(t)) return false;
            // Type objects are matched by their runtime type name, so they are written as text
            // rather than walked property by property.
            if (t.FullName == "System.RuntimeType") return false;

            if (t.IsEnum)
                return false;

            return true;
        }

        /// <summary>
        /// Returns null for null or empty input, and returns valid text unchanged. Otherwise each
        /// invalid character is replaced by \x followed by at least two uppercase hex digits, so
        /// "a" followed by U+0001 and then "b" becomes a\x01b, while a lone surrogate U+D800
        /// becomes \xD800.
        /// </summary>
        private static string EscapeInvalidXmlCharacters(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    return XmlConvert.VerifyXmlChars(value);
                }
                catch (XmlException)
                {
                    var n = value.Length;
                    var stringBuilder = new StringBuilder(n);
                    for (var i = 0; i < n; i++)
                    {
                        if (XmlConvert.IsXmlChar(value[i]))
                        {
                            stringBuilder.Append(value[i]);
                        }
                        else if (i + 1 < n && XmlConvert.IsXmlSurrogatePair(value[i + 1], value[i]))
                        {
                            stringBuilder.Append(value[i]);
                            stringBuilder.Append(value[i + 1]);
                            i++;
                        }
                        else
                        {
                            stringBuilder.AppendFormat(@"\x{0:X2}", (int)value[i]);
                        }
                    }
                    return stringBuilder.ToString();
                }
            }
            return null;
        }
    }
}
