/*
 * Describes one mapped column as a name, an XPath expression and a data type, and builds it from a
 * semicolon-separated config string. The string constructor parses through FromConfigValue and
 * copies the three values across.
 */
using System;

namespace Belverel.DataSync.Providers.Rss
{
	public class XmlColumnProperty
	{
		[System.ComponentModel.Description("Name of the Column")]
		[System.ComponentModel.Category("Property")]
		public string Name { get; set; }

		[System.ComponentModel.Description("XPath expression to the Xml node.")]
		[System.ComponentModel.Category("Property")]
		public string XPathExpression { get; set; }

		[System.ComponentModel.Description("Data Type of the Xml Element")]
		[System.ComponentModel.TypeConverter(typeof (DataTypeListConverter))]
		[System.ComponentModel.Category("Property")]
		public string DataType { get; set; }

		public XmlColumnProperty() { }

		public XmlColumnProperty(string value) {
			var property = FromConfigValue(value);

			Name = property.Name;
			XPathExpression = property.XPathExpression;
			DataType = property.DataType;
		}

		public static XmlColumnProperty FromConfigValue(string value) {
			var property = new XmlColumnProperty();
			// Parts are assigned by position, so "Title;/rss/channel/title" sets Name and
			// XPathExpression and leaves DataType null; parts past the third are ignored.
			var res = value.Split(';');

			for (int i = 0; i < res.Length; i++) {
				switch (i) {
					case 0 :
						property.Name = res[0];
						break;
					case 1 :
						property.XPathExpression = res[1];
						break;
					case 2 :
						property.DataType = res[2];
						break;
				}
			}

			return property;
		}
	}
}
