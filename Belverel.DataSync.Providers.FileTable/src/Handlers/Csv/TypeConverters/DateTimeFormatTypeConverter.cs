/*
 * Supplies a fixed list of date and time format patterns as suggested values for a string
 * property; GetStandardValuesExclusive returns false, so a pattern that is not in the list can
 * still be typed in.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Csv.TypeConverters
{
    class DateTimeFormatTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Nine custom DateTime patterns with day-first, month-first and year-first orders,
            // some with a 24-hour time part; the list is rebuilt on each call.
            List<string> formats = new List<string>()
            {
                "dd-MM-yyyy",
                "dd/MM/yyyy",
                "MM-dd-yyyy",
                "MM/dd/yyyy",
                "yyyy-MM-dd HH:mm:ss",
                "yyyy/MM/dd HH:mm:ss",
                "dd-MM-yyyy HH:mm:ss",
                "dd/MM/yyyy HH:mm:ss",
                "yyyy-MM-ddTHH:mm:ss"
            };

            return new StandardValuesCollection(formats);
        }
    }
}
