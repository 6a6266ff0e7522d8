/*
 * Renders an exception and its chain of inner exceptions as indented XML text. FormatException
 * creates one in-memory writer and hands it to InternalFormatException, which writes an Exception
 * element per exception and nests each inner exception inside its parent. Each public property is
 * routed by its runtime value: collections go to GetObject, web responses to GetWebResponse, XML
 * nodes to GetXmlNode, and other values either become text or are walked recursively by
 * GetObjectProperties. IsObjectType is the shared test that decides between printing a value with
 * ToString and walking its properties. All helpers write into that single open writer.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace Belverel.Console.Library
{
    class ExceptionToXml
    {
        /// <summary>
        /// The writer is flushed and the stream rewound to position 0 before reading. Without both
        /// steps the reader would start at the end of the buffered output and return an empty
        /// string.
        /// </summary>
        public static string FormatException(Exception e)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The parameterless UTF8Encoding emits no byte-order mark, and WriteStartDocument
                // is never called, so no XML declaration is written. The result therefore begins
                // directly with the Exception element.
                using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding()) { Formatting = Formatting.Indented })
                {
                    InternalFormatException(e, writer);
                    writer.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                    using (var streamReader = new StreamReader(stream))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// The At attribute falls back to "Unknown" when TargetSite is null, as it is for an
        /// exception that was never thrown.
        /// </summary>
        private static void InternalFormatException(Exception e, XmlWriter writer)
        {
            var t = e.GetType();

            writer.WriteStartElement("Exception");

            writer.WriteAttributeString("Type", t.Namespace + "." + t.Name);
            writer.WriteAttributeString("At", e.TargetSite?.ToString() ?? "Unknown");

            // FlattenHierarchy only affects static members. Combined with Instance, this returns
            // the public instance properties of the type and its base classes, such as Message and
            // Source inherited from Exception.
            var pi = t.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);

            foreach (var prop in pi)
            {
                // These four are left out of the loop. StackTrace and InnerException are written
                // after it, TargetSite already feeds the At attribute, and Data is not written
                // anywhere.
                if (prop.Name == "StackTrace") continue;
                if (prop.Name == "TargetSite") continue;
                if (prop.Name == "InnerException") continue;
                if (prop.Name == "Data") continue;

                var value = prop.GetValue(e);

                // A null property produces no element, so an absent element can mean null.
                if (value == null)
                    continue;
                
                // Collection properties become a Collection element that does not carry the
                // property name, so two collection properties can only be told apart by their Type
                // attribute.
                if (value is ICollection properties)
                {
                    GetObject(properties, writer);
                    continue;
                }

                if (value is WebResponse webResponse)
                {
                    GetWebResponse(prop.Name, webResponse, writer);

                    continue;
                }

                if (value is XmlNode node)
                {
                    GetXmlNode(prop.Name, node, writer);

                    continue;
                }

                // Scalar-like values are written as an element named after the property. For
                // example, an int property Code of 42 becomes a Code element with the text 42.
                if (!IsObjectType(value.GetType()))
                    writer.WriteElementString(prop.Name, $"{value}");
                else
                    GetObjectProperties(prop.Name, value, writer);
            }

            // StackTrace is written even when it is null; passing null content yields an empty
            // StackTrace element.
            writer.WriteElementString("StackTrace", e.StackTrace);

            // Inner exceptions recurse with no depth limit, and the chain ends at the first null
            // InnerException.
            if (e.InnerException != null)
            {
                writer.WriteStartElement("InnerException");
                InternalFormatException(e.InnerException, writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The node's own markup is copied verbatim by WriteTo inside an element named after the
        /// property. A null node writes nothing.
        /// </summary>
        public static void GetXmlNode(string name, XmlNode node, XmlWriter writer)
        {
            if (node == null)
                return;

            writer.WriteStartElement(name);
            node.WriteTo(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// GetObjectProperties opens and closes the property element first. The body is then added
        /// as a sibling WebResponse element after it, not inside it, and an empty or unreadable
        /// body writes nothing.
        /// </summary>
        public static void GetWebResponse(string name, WebResponse response, XmlWriter writer)
        {
            if (response == null)
                return;

            GetObjectProperties(name, response, writer);

            var str = GetStream(response.GetResponseStream());

            if (!string.IsNullOrEmpty(str))
                writer.WriteElementString("WebResponse", str);
        }

        /// <summary>
        /// Returns null for a missing or unreadable stream. Otherwise it reads from the current
        /// position to the end as UTF-8, unless a byte-order mark says otherwise. Disposing the
        /// reader also disposes the stream, so it cannot be read again afterwards.
        /// </summary>
        public static string GetStream(Stream s)
        {
            if (s == null)
                return null;

            if (!s.CanRead)
                return null;

            using (var streamReader = new StreamReader(s))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Null and empty collections write nothing, so no empty Collection element appears. Items
        /// are named after their runtime type's short name; for example, a list holding "a" and 5
        /// gives a String element with text a and an Int32 element with text 5. Null items are
        /// skipped.
        /// </summary>
        public static void GetObject(ICollection value, XmlWriter writer)
        {
            if (value == null)
                return;

            if (value.Count == 0)
                return;

            var t = value.GetType();

            writer.WriteStartElement("Collection");
            writer.WriteAttributeString("Type", t.FullName);

            foreach (var o in value)
            {
                if (o == null)
                    continue;

                var ot = o.GetType();

                if (IsObjectType(ot))
                    GetObjectProperties(ot.Name, o, writer);
                else
                    writer.WriteElementString(ot.Name, $"{o}");
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// depth starts at 0 and stops the walk once it exceeds 10. Objects at depths 0 through 10
        /// are written, while an object reached at depth 11 produces no element at all, not even an
        /// empty one.
        /// </summary>
        public static void GetObjectProperties(string name, object value, XmlWriter writer, int depth = 0)
        {
            if (depth > 10)
                return;

            if (value == null)
                return;

            var t = value.GetType();

            writer.WriteStartElement(name);

            writer.WriteAttributeString("Type", t.Namespace + "." + t.Name);

            // Scalar-like values still get their own element with a Type attribute, holding the
            // ToString text. For example, a TimeSpan of 90 seconds gives the text 00:01:30.
            if (!IsObjectType(t))
            {
                writer.WriteString(value.ToString());
                writer.WriteEndElement();
                return;
            }

            var properties = t.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

            foreach (var p in properties)
            {
                // Any exception thrown while reading or writing one property is swallowed, and the
                // loop moves on to the next property. Indexers such as Item throw when GetValue is
                // called without index arguments, so they are skipped this way.
                try
                {
                    var propertyValue = p.GetValue(value);

                    if (propertyValue == null)
                        continue;

                    var propertyType = propertyValue.GetType();

                    // The specific collection types are tested before the general ICollection
                    // branch. WebHeaderCollection is itself a NameValueCollection, and all of
                    // these are ICollections, so testing them later would turn them into plain
                    // Collection elements.
                    if (propertyValue is WebHeaderCollection headers)
                    {
                        writer.WriteStartElement(p.Name);

                        foreach (var k in headers.AllKeys)
                        {
                            writer.WriteStartElement("Header");
                            writer.WriteAttributeString("Name", k);
                            // A header sent more than once comes back from Get as a single
                            // comma-separated value.
                            writer.WriteAttributeString("Value", headers.Get(k)?.ToString());
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();

                        continue;
                    }

                    if (propertyValue is CookieCollection cookies)
                    {
                        writer.WriteStartElement(p.Name);

                        foreach (var c in cookies)
                        {
                            if (!(c is Cookie cookie)) continue;

                            writer.WriteStartElement("Cookie");
                            writer.WriteAttributeString("Name", cookie.Name);
                            writer.WriteAttributeString("Value", cookie.Value);
                            // Expires uses the round-trip "O" format. A cookie without an expiry
                            // reports DateTime.MinValue.
                            writer.WriteAttributeString("Expires", cookie.Expires.ToString("O"));
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();

                        continue;
                    }


                    if (propertyValue is NameValueCollection nvc)
                    {
                        writer.WriteStartElement(p.Name);

                        foreach (var k in nvc.AllKeys)
                        {
                            writer.WriteStartElement("Item");
                            writer.WriteAttributeString("Key", k);
                            writer.WriteString(nvc.Get(k)?.ToString());
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();

                        continue;
                    }

                    // This matches any sequence of string-to-object pairs, such as a Dictionary of
                    // string to object. Values are written with ToString rather than walked, and a
                    // null value gives an empty Item.
                    if (propertyValue is IEnumerable<KeyValuePair<string, object>> dict)
                    {
                        writer.WriteStartElement(p.Name);

                        foreach (var obj in dict)
                        {
                            writer.WriteStartElement("Item");
                            writer.WriteAttributeString("Key", obj.Key);
                            writer.WriteString(obj.Value?.ToString());
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();

                        continue;
                    }

                    // Any other collection becomes a Collection element tagged with the
                    // collection's full type name instead of the property name. Null items are
                    // skipped.
                    if (propertyValue is ICollection collection)
                    {
                        writer.WriteStartElement("Collection");
                        writer.WriteAttributeString("Type", propertyType.FullName);

                        foreach (var o in collection)
                        {
                            if (o == null)
                                continue;

                            var ot = o.GetType();

                            if (IsObjectType(propertyType))
                                GetObjectProperties(ot.Name, o, writer, depth + 1);
                            else
                                writer.WriteElementString(ot.Name, $"{o}");
                        }

                        writer.WriteEndElement();
                        continue;
                    }

                    // Each nested property is walked one level deeper than its parent object.
                    if (IsObjectType(propertyValue.GetType()))
                        GetObjectProperties(p.Name, propertyValue, writer, depth + 1);
                    else
                        writer.WriteElementString(p.Name, $"{propertyValue}");

                }
                catch (Exception)
                {

                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns false for types written as ToString text and true for types whose properties are
        /// walked. The listed types match only exactly. Any JToken subclass, any enum and
        /// System.RuntimeType also count as text, and every other type is walked.
        /// </summary>
        private static bool IsObjectType(Type type)
        {
            if (type == typeof(string))
                return false;
            if (type == typeof(Int32))
                return false;
            if (type == typeof(Int64))
                return false;
            if (type == typeof(float))
                return false;
            if (type == typeof(Guid))
                return false;
            if (type == typeof(Byte))
                return false;
            if (type == typeof(Byte[]))
                return false;
            if (type == typeof(Int16))
                return false;
            if (type == typeof(bool))
                return false;
            if (type == typeof(uint))
                return false;
            if (type == typeof(ulong))
                return false;
            if (type == typeof(UInt16))
                return false;
            if (type == typeof(char))
                return false;
            if (type == typeof(DateTime))
                return false;
            if (type == typeof(DateTimeOffset))
                return false;
            if (type == typeof(double))
                return false;
            if (type == typeof(decimal))
                return false;
            if (type == typeof(IntPtr))
                return false;
            if (type == typeof(TimeSpan))
                return false;
            if (type == typeof(Uri))
                return false;
            if (type == typeof(Version))
                return false;
            if (type == typeof(System.Data.DataTable))
                return false;
            if (type == typeof(XmlQualifiedName))
                return false;
            if (typeof(JToken).IsAssignableFrom(type))
                return false;
            // RuntimeType is matched by its name because it is not public and cannot be named with
            // typeof. Type values are therefore printed as their type name.
            if (type.FullName == "System.RuntimeType")
                return false;
            if (type.IsEnum)
                return false;

            return true;
        }
    }
}
