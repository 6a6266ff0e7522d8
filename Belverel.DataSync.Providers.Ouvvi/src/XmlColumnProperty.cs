/*
 * Holds one column mapping, made of a name, an XPath evaluated against an item node and a data
 * type name, and builds it from the semicolon-separated form used in saved parameters.
 */
using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Ouvvi
{
    public class XmlColumnProperty
    {
        [Description("Name of the Column")]
        [Category("Property")]
        public string Name { get; set; }

        [Description("XPath expression to the Xml node.")]
        [Category("Property")]
        public string XPathExpression { get; set; }

        [Description("Data Type of the Xml Element")]
        [TypeConverter(typeof(DataTypeListConverter))]
        [Category("Property")]
        public string DataType { get; set; }

        public XmlColumnProperty()
        {
        }

        /// <summary>
        /// Parses the same Name;XPath;DataType form and copies the three fields onto this instance.
        /// </summary>
        public XmlColumnProperty(string value)
        {
            var mapped = FromConfigValue(value);

            this.Name = mapped.Name;
            this.XPathExpression = mapped.XPathExpression;
            this.DataType = mapped.DataType;
        }

        public static XmlColumnProperty FromConfigValue(string value)
        {
            var result = new XmlColumnProperty();

            // Splits on every ';', so no field may contain one; missing trailing fields stay null
            // and any past the third are ignored, so Id;item/id leaves DataType null.
            var p = value.Split(';');

            for (int i = 0; i < p.Length; i++)
                switch (i)
                {
                    case 0: result.Name = p[0]; break;
                    case 1: result.XPathExpression = p[1]; break;
                    case 2: result.DataType = p[2]; break;
                }

            return result;
        }
    }
}
