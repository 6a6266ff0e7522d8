using Belverel.DataSync.Providers.UI;
using System;

namespace Belverel.DataSync.Providers.AmazonS3.TypeEditors
{
    public class AmazonSimpleDbColumnPropertyEditor : CollectionEditor2
    {
        public AmazonSimpleDbColumnPropertyEditor(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// New columns start named "ColumnName" with data type "System.String".
        /// </summary>
        protected override object CreateInstance(Type itemType)
        {
            return new AmazonSimpleDbColumnProperty()
            {
                Name = "ColumnName",
                DataType = typeof(string).FullName
            };
        }

        protected override string GetDisplayText(object value)
        {
            if (value is AmazonSimpleDbColumnProperty p)
            {
                return p.Name;
            }

            return base.GetDisplayText(value);
        }
    }
}
