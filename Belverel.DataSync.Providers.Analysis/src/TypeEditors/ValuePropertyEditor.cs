/*
 * Collection editor for value columns that creates Sum items bound to the edited object and labels
 * each one by its Name.
 */
using System;
using System.Linq;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.Analysis.TypeEditors
{
    internal class ValuePropertyEditor : CollectionEditor2
    {
        public ValuePropertyEditor(Type type)
            : base(type)
        {
            
        }

        protected override object CreateInstance(Type itemType)
        {
            // Passing the edited object as Reader lets the new item's ColumnName drop-down list
            // that object's source columns.
            return new ValueColumnProperty() { Function = AggregateFunctionEnum.Sum, Reader = this.Context.Instance };
        }

        protected override string GetDisplayText(object value)
        {
            var item = value as ValueColumnProperty;
            if (item != null)
            {
                return item.Name;
            }
            return base.GetDisplayText(value);
        }
    }
}
