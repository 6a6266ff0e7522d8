/*
 * Collection editor for Azure column properties. A newly added entry starts named ColumnName with
 * a string data type, and entries are listed by their Name.
 */
using Belverel.DataSync.Providers.UI;
using System;

namespace Belverel.DataSync.Providers.Azure.TypeEditors
{
    public class AzureColumnPropertyEditor : CollectionEditor2
    {
        public AzureColumnPropertyEditor(Type type)
            : base(type)
        {
        }

        protected override object CreateInstance(Type itemType)
        {
            return new AzureColumnProperty()
            {
                Name = "ColumnName",
                DataType = typeof(string).FullName
            };
        }

        protected override string GetDisplayText(object value)
        {
            // Any other object falls back to the base editor's display text.
            if (value is AzureColumnProperty ap)
            {
                return ap.Name;
            }

            return base.GetDisplayText(value);
        }
    }
}
