using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace Belverel.DataSync.Providers.Csv
{
    /// <summary>
    /// Implement a CSV field Seperator Char
    /// </summary>
    internal class SeperatorTypeConverter : StringConverter
    {
        /// <summary>
        /// Get Standard Values Supported
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Get Standard Values Exlusive
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Not exclusive, so the grid also accepts a typed separator that is not in the
            // drop-down list.
            return false;
        }

        /// <summary>
        /// Get Standard Values
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var sValues = new List<string>();

            // The drop-down shows the keys of the shared SeperatorChars map, so its order and
            // contents follow that map.
            foreach (var seperator in GenericSingleton<CSVFileSeperator>.Current.SeperatorChars.Keys)
            {
                sValues.Add(seperator);
            }

            return new StandardValuesCollection(sValues);
        }
    }

    /// <summary>
    /// Implements an Encoding Type Converter
    /// </summary>
    internal class EncodingTypeConverter : StringConverter
    {
        /// <summary>
        /// Get Standard Values Supported
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Get Standard Values Exclusive
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive, so only the listed encodings can be picked; free text is refused.
            return true;
        }

        /// <summary>
        /// Get Standard Values
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var sValues = new List<string>();

            foreach (var encoding in Encoding.GetEncodings())
            {
                // Each entry is the code page left-aligned in eight columns, then the display
                // name, e.g. 1252 becomes "1252    " followed by the name.
                sValues.Add(GetEncodingString(encoding));
            }

            return new StandardValuesCollection(sValues);
        }

        /// <summary>
        /// This overload uses WebName rather than DisplayName, so its text never matches a
        /// drop-down entry for the same code page.
        /// </summary>
        public static string GetEncodingString(Encoding encoding) { return string.Format("{0,-8}{1}", encoding.CodePage, encoding.WebName.Trim()); }

        public static string GetEncodingString(EncodingInfo encoding) { return string.Format("{0,-8}{1}", encoding.CodePage, encoding.DisplayName.Trim()); }
    }
}
