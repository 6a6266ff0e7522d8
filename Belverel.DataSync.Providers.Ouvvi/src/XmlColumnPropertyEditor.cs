/*
 * Customises the grid's collection editor for column mappings: new entries start with an empty
 * name and the string type, and the list shows each mapping by its name.
 */
using System;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.Ouvvi
{
    public class XmlColumnPropertyEditor : CollectionEditor2
    {
        public XmlColumnPropertyEditor(Type type) 
            : base(type)
        {
        }

        protected override object CreateInstance(Type itemType)
        {
            return new XmlColumnProperty { Name = string.Empty, DataType = typeof(string).FullName };
        }

        protected override string GetDisplayText(object value)
        {
            var property = value as XmlColumnProperty;
            if (property != null)
                return property.Name;

            return base.GetDisplayText(value);

        }
    }
}
