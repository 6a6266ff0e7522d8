/*
 * Builds an MVC content result typed text/xml, either from supplied XML text or from an object
 * rendered by reflection. An enumerable value becomes a wrapper element named by the name, with
 * one child named name plus "Item" per element. Any other value becomes a single self-closing
 * element whose attributes are its public property values. Constructors without a name use
 * "Message".
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library
{
    public class XmlResult : ContentResult
    {
        public XmlResult()
        {
            ContentType = "text/xml";
        }

        public XmlResult(string xml)
        {
            Content = xml;
            ContentType = "text/xml";
        }

        public XmlResult(StringBuilder xml)
        {
            Content = xml.ToString();
            ContentType = "text/xml";
        }

        public XmlResult(string name, object values)
        {
            Content = ResponseXmlList(name, values);
            ContentType = "text/xml";
        }

        public XmlResult(object values)
        {
            Content = ResponseXmlList(values);
            ContentType = "text/xml";
        }

        private static string ResponseXmlList(object values)
        {
            return ResponseXmlList("Message", values);
        }

        private static string ResponseXmlList(string name, object values)
        {
            // A string is enumerable too, so it yields one child per character. Example: name
            // "Item" with one item { Id = 1 } gives <Item><ItemItem Id="1" /></Item>.
            var list = values as IEnumerable;

            if (list != null)
            {
                var sb = new StringBuilder();
                sb.AppendFormat("<{0}>", HttpUtility.HtmlEncode(name));

                foreach (object obj in list)
                {
                    sb.Append(ResponseXml(name + "Item", obj));
                }

                sb.AppendFormat("</{0}>", HttpUtility.HtmlEncode(name));
                return sb.ToString();
            }

            // A null value reaches here and renders as an element with no attributes, such as
            // <Message />.
            return ResponseXml(name, values);
        }

        private static string ResponseXml(object values)
        {
            return ResponseXml("Message", values);
        }

        private static string ResponseXml(string name, object values)
        {
            NameValueCollection attributes = new NameValueCollection();

            if (values != null)
            {
                foreach (PropertyInfo prop in values.GetType().GetProperties())
                {
                    // A null property value formats as an empty string. The invariant culture
                    // keeps numbers and dates independent of the server locale.
                    attributes.Add(prop.Name, string.Format(CultureInfo.InvariantCulture, "{0}", prop.GetValue(values, null)));
                }
            }

            var sb = new StringBuilder();
            sb.AppendFormat("<{0}", name);

            foreach (string key in attributes.AllKeys)
            {
                // The attribute value is HTML-encoded so quotes and angle brackets cannot break
                // the markup.
                sb.AppendFormat(" {0}=\"{1}\"", key, HttpUtility.HtmlEncode(attributes[key]));
            }

            sb.Append(" />");

            return sb.ToString();
        }
    }
}
