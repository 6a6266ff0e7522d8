/*
 * Collection editor for group-by columns that gives each new item the edited object as its Reader,
 * so the item's column drop-down can query that object.
 */
using System;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.Analysis.TypeEditors
{
    internal class GroupByPropertyEditor : CollectionEditor2
    {
        public GroupByPropertyEditor(Type type)
            : base(type)
        {
        }

        protected override object CreateInstance(Type itemType)
        {
            return new GroupByColumnProperty() { Reader = this.Context.Instance };
        }

        /// <summary>
        /// Lists each item by its column name in the collection editor.
        /// </summary>
        protected override string GetDisplayText(object value)
        {
            var item = value as GroupByColumnProperty;
            if (item != null)
            {
                return item.ColumnName;
            }
            return base.GetDisplayText(value);
        }
    }
}
