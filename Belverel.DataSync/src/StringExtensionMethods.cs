/*
 * Extension methods that turn a string into split collections or into typed values. The split
 * methods only pick defaults and build a StringSplit, StringLineSplit or StringLineStringSplit;
 * the numeric, boolean and Guid conversions pass the string to DataSchemaTypeConverter.ConvertTo,
 * while the date conversions call DateTime directly.
 */
using System;
using System.Globalization;

namespace Belverel.DataSync
{
    public static class StringExtensionMethods
    {
        #region Split Extension Methods

        public static StringSplit ToSplit(this string value, char[] splitChar, StringSplitOptions options)
        {
            return new StringSplit(value, splitChar, options);
        }

        public static StringSplit ToSplit(this string value, char splitChar, StringSplitOptions options)
        {
            return new StringSplit(value, splitChar, options);
        }

        public static StringSplit ToSplit(this string value, char splitChar)
        {
            return new StringSplit(value, splitChar);
        }

        public static StringSplit ToSplit(this string value)
        {
            return new StringSplit(value);
        }

        /// <summary>
        /// Line splitting drops empty lines by default, matching StringLineSplit.Split(string);
        /// pass StringSplitOptions.None to keep them.
        /// </summary>
        public static StringLineSplit ToLineSplit(this string value)
        {
            return new StringLineSplit(value, StringSplitOptions.RemoveEmptyEntries);
        }

        public static StringLineSplit ToLineSplit(this string value, StringSplitOptions options)
        {
            return new StringLineSplit(value, options);
        }

        /// <summary>
        /// The encoding round-trips the text through bytes first, so characters it cannot represent
        /// are replaced before splitting; see the StringLineSplit constructor.
        /// </summary>
        public static StringLineSplit ToLineSplit(this string value, System.Text.Encoding encoding)
        {
            return new StringLineSplit(value, encoding, StringSplitOptions.RemoveEmptyEntries);
        }

        public static StringLineSplit ToLineSplit(this string value, System.Text.Encoding encoding, StringSplitOptions options)
        {
            return new StringLineSplit(value, encoding, options);
        }

        /// <summary>
        /// Wraps the single separator in an array and drops empty entries; use the array overload
        /// to choose other options.
        /// </summary>
        public static StringLineStringSplit ToLineSplitStringSplit(this string data, char splitChar)
        {
            return new StringLineStringSplit(data, new char[] { splitChar }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static StringLineStringSplit ToLineSplitStringSplit(this string data, char[] splitChar, StringSplitOptions options)
        {
            return new StringLineStringSplit(data, splitChar, options);
        }

        #endregion

        #region Conversion Extension Methods

        /// <summary>
        /// Parses with the current UI culture rather than the current culture, so the same text can
        /// read as day-first or month-first depending on the UI language; DateTime.Parse throws
        /// FormatException when nothing matches and ArgumentNullException on null.
        /// </summary>
        public static DateTime ToDateTime(this string value)
        {
            return DateTime.Parse(value, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// The text must match the format exactly, with culture-specific names and separators taken
        /// from the current UI culture.
        /// </summary>
        public static DateTime ToDateTime(this string value, string format)
        {
            return DateTime.ParseExact(value, format, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// The remaining conversions all call DataSchemaTypeConverter.ConvertTo with the target
        /// type, so their handling of null, empty or invalid text is whatever that converter does.
        /// </summary>
        public static bool ToBoolean(this string value)
        {
            return DataSchemaTypeConverter.ConvertTo<bool>(value);
        }

        public static byte ToByte(this string value)
        {
            return DataSchemaTypeConverter.ConvertTo<byte>(value);
        }

        public static short ToInt16(this string value)
        {
            return DataSchemaTypeConverter.ConvertTo<short>(value);
        }

        public static int ToInt32(this string value)
        {
            return DataSchemaTypeConverter.ConvertTo<int>(value);
        }

        public static long ToInt64(this string value)
        {
            return DataSchemaTypeConverter.ConvertTo<long>(value);
        }

        public static float ToSingle(this string value)
        {
            return DataSchemaTypeConverter.ConvertTo<float>(value);
        }

        public static double ToDouble(this string value)
        {
            return DataSchemaTypeConverter.ConvertTo<double>(value);
        }

        public static decimal ToDecimal(this string value)
        {
            return DataSchemaTypeConverter.ConvertTo<decimal>(value);
        }

        public static Guid ToGuid(this string value)
        {
            return DataSchemaTypeConverter.ConvertTo<Guid>(value);
        }

        #endregion
    }
}
