/*
 * Describes one report column as a name plus a data type, both editable in a property grid.
 */
using System;
using System.ComponentModel;
using Belverel.DataSync.Providers.Email.TypeConverters;

namespace Belverel.DataSync.Providers.Email.EmailReport
{
    public class EmailReportColumn
    {
        [Description("Name of the Column")]
        [Category("Property")]
        public string Name { get; set; }

        /// <summary>
        /// Defaults to "System.String", so a new column is text until another type is picked from
        /// the converter's list.
        /// </summary>
        [Description("Data Type of the Column")]
        [Category("Property"), TypeConverter(typeof(DataTypeListConverter))]
        public string DataType { get; set; } = typeof(string).FullName;
    }
}
