/*
 * Offers each encoding that Encoding.GetEncodings reports as the allowed values of a string
 * property, each shown as its code page followed by a name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Csv.TypeConverters
{
    class EncodingTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Returning true makes the list exclusive, so only a listed entry can be picked.
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var list = new List<string>();

            foreach (var encoding in Encoding.GetEncodings())
            {
                list.Add(GetEncodingString(encoding));
            }

            return new StandardValuesCollection(list);
        }

        public static string GetEncodingString(Encoding encoding)
        {
            // The code page is left-aligned in eight characters before the name, so 65001 gives
            // "65001   utf-8"; this overload uses WebName and the EncodingInfo one uses
            // DisplayName, so the two can give different text for the same code page.
            return string.Format("{0,-8}{1}", encoding.CodePage, encoding.WebName.Trim());
        }

        public static string GetEncodingString(EncodingInfo encoding)
        {
            return string.Format("{0,-8}{1}", encoding.CodePage, encoding.DisplayName.Trim());
        }


    }
}
