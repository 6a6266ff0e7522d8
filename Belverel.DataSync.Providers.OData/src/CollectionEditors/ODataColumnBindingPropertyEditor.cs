/*
 * Customizes a designer collection editor so that new column bindings start with an empty name and
 * the string type name, and each list entry is shown by its column name.
 */
using Belverel.DataSync.Providers.UI;
using System;
using System.Windows.Forms.Design;

namespace Belverel.DataSync.Providers.OData.CollectionEditors
{
    internal class ODataColumnBindingPropertyEditor : CollectionEditor2
    {
        public ODataColumnBindingPropertyEditor(Type type)
            : base(type)
        {
        }

        protected override object CreateInstance(Type itemType)
        {
            // The dynamic cast makes the constructor overload be chosen at run time from the
            // actual type of the edited instance.
            ODataColumnBinding item = new ODataColumnBinding((dynamic)Context.Instance);
            item.ColumnName = string.Empty;
            item.ColumnDataType = typeof(string).FullName;
            return item;
        }

        protected override string GetDisplayText(object value)
        {
            var item = value as ODataColumnBinding;
            if (item != null)
                return item.ColumnName;

            // Null or non-binding values fall back to the base editor's text.
            return base.GetDisplayText(value);
        }
    }
}
