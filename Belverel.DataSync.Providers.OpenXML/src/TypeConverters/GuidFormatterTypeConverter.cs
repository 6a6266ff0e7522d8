/*
 * Offers the Guid format specifiers as fixed, exclusive property-grid choices.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.OpenXML.TypeConverters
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
            // These are the standard Guid.ToString specifiers: N is 32 bare digits, D adds
            // hyphens, B wraps the hyphenated form in braces, and P wraps it in parentheses.
            return new StandardValuesCollection(new List<string>() { "N", "D", "B", "P" });
        }
    }   
}
