/*
 * Holds one prefix-to-Uri pair that the reader registers for XPath evaluation, and builds it from
 * the Prefix;Uri form written into saved parameters.
 */
using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Ouvvi
{
    public class XmlNamespaceProperty
    {
        [Description("Namespace Prefix")]
        [Category("Property")]
        public string Prefix { get; set; }

        [Description("Namespace Uri")]
        [Category("Property")]
        public string Uri { get; set; }

        public XmlNamespaceProperty()
        {
        }

        public XmlNamespaceProperty(string value)
        {
            var mapped = FromConfigValue(value);

            this.Prefix = mapped.Prefix;
            this.Uri = mapped.Uri;
        }

        public static XmlNamespaceProperty FromConfigValue(string value)
        {
            var result = new XmlNamespaceProperty();

            // Anything after a second ';' is dropped, so a Uri must not contain ';'; a value with
            // no ';' leaves Uri null.
            var p = value.Split(';');

            for (int i = 0; i < p.Length; i++)
                switch (i)
                {
                    case 0: result.Prefix = p[0]; break;
                    case 1: result.Uri = p[1]; break;
                }

            return result;
        }
    }
}
