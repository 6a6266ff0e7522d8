/*
 * Offers a fixed dropdown of date and time format strings for a string property shown in a
 * property editor; as the list is exclusive, only these entries can be picked.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Excel.TypeConverters
{
    class DateTimeFormatterTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returning true restricts the editor to the listed values instead of also accepting typed
        /// text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var list = new List<string>
            {
                "M/d/yyyy",
                "d-MMM-yy",
                "d-MMM",
                "MMM-yy",
                "h:mm tt",
                "h:mm:ss tt",
                "H:mm",
                "H:mm:ss",
                "M/d/yyyy H:mm"
            };
            return new StandardValuesCollection(list);
        }
    }
}
