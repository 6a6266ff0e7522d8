/*
 * Offers a fixed, exclusive list of .NET custom date and time format strings as property-grid
 * choices.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.OpenXML.TypeConverters
{
    class DateTimeFormatterTypeConverter : StringConverter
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
            // "h" and "tt" give a 12-hour clock with AM/PM, so 14:05 shows as "2:05 PM" in the
            // invariant culture. "H" gives a 24-hour clock, so it shows as "14:05".
            return new StandardValuesCollection(new List<string>() { 
                    "M/d/yyyy", "d-MMM-yy", "d-MMM", "MMM-yy", "h:mm tt", "h:mm:ss tt", "H:mm", "H:mm:ss", "M/d/yyyy H:mm"
                });
        }
    }
}
