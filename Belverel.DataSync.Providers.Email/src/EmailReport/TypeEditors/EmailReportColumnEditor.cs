using Belverel.DataSync.Providers.UI;
using System;

namespace Belverel.DataSync.Providers.Email.EmailReport.TypeEditors
{
    public class EmailReportColumnEditor : CollectionEditor2
    {
        public EmailReportColumnEditor(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// New columns start named "ColumnName" with data type "System.String".
        /// </summary>
        protected override object CreateInstance(Type itemType)
        {
            return new EmailReportColumn()
            {
                Name = "ColumnName",
                DataType = typeof(string).FullName
            };
        }

        /// <summary>
        /// Shows each column by its name in the list.
        /// </summary>
        protected override string GetDisplayText(object value)
        {
            if (value is EmailReportColumn column)
            {
                return column.Name;
            }

            return base.GetDisplayText(value);
        }
    }
}
