/*
 * Customises the collection editor for XmlColumnProperty items: new entries start with an empty
 * name and the string data type, and each item is listed by its Name.
 */
using System;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.Rss
{
	public class XmlColumnPropertyEditor : CollectionEditor2
	{
		public XmlColumnPropertyEditor(Type type) : base(type) { }

		protected override object CreateInstance(Type itemType) {
			return new XmlColumnProperty { Name = string.Empty, DataType = typeof(string).FullName };
		}

		protected override string GetDisplayText(object value) {
			var property = value as XmlColumnProperty;
			return property != null ? property.Name : base.GetDisplayText(value);
		}
	}
}
