/*
 * Customises the grid's collection editor for namespaces: each new entry is pre-filled with a
 * fixed prefix and Uri for the user to edit, and the list labels entries by prefix, falling back
 * to the base text for other objects.
 */
using System;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.Ouvvi
{
    public class XmlNamespacePropertyEditor : CollectionEditor2
    {
        public XmlNamespacePropertyEditor(Type type) 
            : base(type)
        {
        }

        protected override object CreateInstance(Type itemType)
        {
            return new XmlNamespaceProperty { Prefix = "xxx", Uri = "urn:schemas.belverel.com" };
        }

        protected override string GetDisplayText(object value)
        {
            var property = value as XmlNamespaceProperty;
            if (property != null)
                return property.Prefix;

            return base.GetDisplayText(value);
        }
    }
}
