/*
 * Supplies the four standard Guid format specifiers as an exclusive dropdown for a string
 * property, the same way the date format converter does.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Excel.TypeConverters
{
    class GuidFormatterTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // These are the single-letter specifiers accepted by Guid.ToString.
            var list = new List<string>
            {
                "N",
                "D",
                "B",
                "P",
            };
            return new StandardValuesCollection(list);
        }
    }
}
