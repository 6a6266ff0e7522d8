/*
 * Turns delimited text into structured pieces. StringSplit cuts one string on separator characters
 * and keeps up to twenty trimmed parts in fixed properties, StringLineSplit breaks text into a
 * list of lines, and StringLineStringSplit does both, holding one StringSplit per line. Lines come
 * either straight from a StringReader or, in the encoding overloads, from the text encoded to
 * bytes and decoded again by a StreamReader. Empty lines are skipped only when the options equal
 * RemoveEmptyEntries, and the same options value is passed on to each per-line split. The
 * extension class offers shortcuts to these types plus date and primitive conversions of a string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;

namespace Belverel.DataSync
{
    /// <summary>
    /// Shortcuts that forward a string to the split types' constructors or to a conversion, adding
    /// defaults where a parameter is left out.
    /// </summary>
    public static class StringExtensionMethods
    {
        public static StringSplit ToSplit(this string value, char[] splitChar, StringSplitOptions options) { return new StringSplit(value, splitChar, options);  }
        public static StringSplit ToSplit(this string value, char splitChar, StringSplitOptions options) { return new StringSplit(value, splitChar, options); }
        /// <summary>
        /// With no options given, the StringSplit constructor uses StringSplitOptions.None, so
        /// empty parts between adjacent separators are kept.
        /// </summary>
        public static StringSplit ToSplit(this string value, char splitChar) { return new StringSplit(value, splitChar);  }
        /// <summary>
        /// The separator defaults to a comma, so "a,b" gives Value1 "a" and Value2 "b".
        /// </summary>
        public static StringSplit ToSplit(this string value) { return new StringSplit(value);  }

        /// <summary>
        /// Unlike ToSplit, the line overloads without options default to RemoveEmptyEntries, so
        /// blank lines are dropped.
        /// </summary>
        public static StringLineSplit ToLineSplit(this string value) { return new StringLineSplit(value, StringSplitOptions.RemoveEmptyEntries); }
        public static StringLineSplit ToLineSplit(this string value, StringSplitOptions options) { return new StringLineSplit(value, options); }
        public static StringLineSplit ToLineSplit(this string value, System.Text.Encoding encoding) { return new StringLineSplit(value, encoding, StringSplitOptions.RemoveEmptyEntries); }
        public static StringLineSplit ToLineSplit(this string value, System.Text.Encoding encoding, StringSplitOptions options) { return new StringLineSplit(value, encoding, options); }

        /// <summary>
        /// RemoveEmptyEntries is used both to skip empty lines and to split each line, so empty
        /// fields are dropped too.
        /// </summary>
        public static StringLineStringSplit ToLineSplitStringSplit(this string data, char splitChar) { return new StringLineStringSplit(data, new[] { splitChar }, StringSplitOptions.RemoveEmptyEntries); }
        public static StringLineStringSplit ToLineSplitStringSplit(this string data, char[] splitChar, StringSplitOptions options) { return new StringLineStringSplit(data, splitChar, options); }

        /// <summary>
        /// Parsing follows CurrentUICulture rather than CurrentCulture, so the day and month order
        /// comes from the UI language; text that does not parse throws FormatException.
        /// </summary>
        public static DateTime ToDateTime(this string value) { return DateTime.Parse(value, CultureInfo.CurrentUICulture); }
        /// <summary>
        /// ParseExact needs the text to match the format exactly, otherwise it throws
        /// FormatException.
        /// </summary>
        public static DateTime ToDateTime(this string value, string format) { return DateTime.ParseExact(value, format, CultureInfo.CurrentUICulture); }

        /// <summary>
        /// Each boolean, numeric and Guid conversion delegates to DataSchemaTypeConverter.ConvertTo
        /// with the matching type, so its parsing and failure rules come from there.
        /// </summary>
        public static bool ToBoolean(this string value) { return DataSchemaTypeConverter.ConvertTo<bool>(value); }
        public static byte ToByte(this string value) { return DataSchemaTypeConverter.ConvertTo<byte>(value); }
        public static short ToInt16(this string value) { return DataSchemaTypeConverter.ConvertTo<Int16>(value); }
        public static int ToInt32(this string value) { return DataSchemaTypeConverter.ConvertTo<Int32>(value); }
        public static long ToInt64(this string value) { return DataSchemaTypeConverter.ConvertTo<Int64>(value); }
        public static float ToSingle(this string value) { return DataSchemaTypeConverter.ConvertTo<float>(value); }
        public static double ToDouble(this string value) { return DataSchemaTypeConverter.ConvertTo<double>(value); }
        public static decimal ToDecimal(this string value) { return DataSchemaTypeConverter.ConvertTo<decimal>(value); }
        public static Guid ToGuid(this string value) { return DataSchemaTypeConverter.ConvertTo<Guid>(value); }
    }

    /// <summary>
    /// Being a List&lt;string&gt;, the result can be indexed, counted and edited like any list; the
    /// constructors fill it in reading order.
    /// </summary>
    public class StringLineSplit : List<string>
    {
        public StringLineSplit(string data, System.Text.Encoding encoding, StringSplitOptions options)
        {
            // The text is encoded with the given encoding and read back through a StreamReader.
            // That reader decodes with the same encoding unless a byte-order mark says otherwise. Null
            // data or a null encoding throws before any line is read.
            using (var sr = new StreamReader(new MemoryStream(encoding.GetBytes(data)), encoding))
            {
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    // Only the exact value RemoveEmptyEntries skips lines, and only lines of
                    // length zero; a line of spaces is kept.
                    if (options == StringSplitOptions.RemoveEmptyEntries)
                    {
                        if (string.IsNullOrEmpty(line))
                        {
                            continue;
                        }
                    }

                    Add(line);
                }
            }
        }

        /// <summary>
        /// StringReader ends a line at "\n", "\r" or "\r\n" and adds no empty line after a final
        /// newline, so "a\r\n\r\nb\n" yields "a", "", "b" with None and "a", "b" with
        /// RemoveEmptyEntries.
        /// </summary>
        public StringLineSplit(string data, StringSplitOptions options)
        {
            // Null data makes the StringReader constructor throw ArgumentNullException before any
            // line is read.
            using (var sr = new StringReader(data))
            {
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    if (options == StringSplitOptions.RemoveEmptyEntries)
                    {
                        if (string.IsNullOrEmpty(line))
                        {
                            continue;
                        }
                    }

                    Add(line);
                }
            }
        }


        /// <summary>
        /// The static forms mirror the constructors and keep the same RemoveEmptyEntries default
        /// when options are omitted.
        /// </summary>
        public static StringLineSplit Split(string data)
        {
            return new StringLineSplit(data, StringSplitOptions.RemoveEmptyEntries);
        }

        public static StringLineSplit Split(string data, StringSplitOptions options)
        {
            return new StringLineSplit(data, options);
        }

        public static StringLineSplit Split(string data, System.Text.Encoding encoding)
        {
            return new StringLineSplit(data, encoding, StringSplitOptions.RemoveEmptyEntries);
        }

        public static StringLineSplit Split(string data, System.Text.Encoding encoding, StringSplitOptions options)
        {
            return new StringLineSplit(data, encoding, options);
        }
    }

    /// <summary>
    /// Holds one StringSplit per kept line, so a field is reached as this[line].Value1 and so on.
    /// </summary>
    public class StringLineStringSplit : List<StringSplit>
    {
        public StringLineStringSplit(string data, char[] splitChar, System.Text.Encoding encoding, StringSplitOptions options)
        {
            // Uses the same encode-and-decode round trip as the StringLineSplit encoding
            // constructor, so characters the chosen encoding cannot represent may not come back
            // unchanged.
            using (var sr = new StreamReader(new MemoryStream(encoding.GetBytes(data)), encoding))
            {
                string line = string.Empty;

                while ((line = sr.ReadLine()) != null)
                {
                    // The empty-line test uses IsNullOrEmpty, but StringSplit ignores
                    // whitespace-only input, so a line of only spaces still adds an entry with
                    // Count 0 and HasValues false.
                    if (options == StringSplitOptions.RemoveEmptyEntries)
                    {
                        if (string.IsNullOrEmpty(line))
                        {
                            continue;
                        }
                    }

                    // The same options reach the per-line split, so with None a line "a,,b" keeps
                    // an empty Value2.
                    Add(new StringSplit(line, splitChar, options));
                }
            }
        }

        public StringLineStringSplit(string data, char[] splitChar, StringSplitOptions options)
        {
            using (var sr = new StringReader(data))
            {
                string line = string.Empty;

                while ((line = sr.ReadLine()) != null)
                {
                    if (options == StringSplitOptions.RemoveEmptyEntries)
                    {
                        if (string.IsNullOrEmpty(line))
                        {
                            continue;
                        }
                    }

                    Add(new StringSplit(line, splitChar, options));
                }
            }
        }

        /// <summary>
        /// The single-character overloads default to RemoveEmptyEntries, unlike StringSplit's own
        /// single-character constructor, which uses None.
        /// </summary>
        public static StringLineStringSplit Split(string data, char splitChar)
        {
            return new StringLineStringSplit(data, new[] { splitChar }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static StringLineStringSplit Split(string data, char[] splitChar, StringSplitOptions options)
        {
            return new StringLineStringSplit(data, splitChar, options);
        }

        public static StringLineStringSplit Split(string data, char splitChar, System.Text.Encoding encoding)
        {
            return new StringLineStringSplit(data, new[] { splitChar }, encoding, StringSplitOptions.RemoveEmptyEntries);
        }

        public static StringLineStringSplit Split(string data, char[] splitChar, System.Text.Encoding encoding, StringSplitOptions options)
        {
            return new StringLineStringSplit(data, splitChar, encoding, options);
        }

    }

    /// <summary>
    /// Holds up to twenty trimmed parts of one split string in Value1 to Value20; parts not present
    /// stay null.
    /// </summary>
    public class StringSplit
    {
        /// <summary>
        /// The one-argument form splits on commas with StringSplitOptions.None.
        /// </summary>
        public StringSplit(string value) : this(value, ',') { }
        public StringSplit(string value, char splitChar) : this(value, new[] { splitChar }, System.StringSplitOptions.None) { }
        public StringSplit(string value, char splitChar, System.StringSplitOptions options) : this(value, new[] { splitChar }, options) { }
        /// <summary>
        /// Null, empty or whitespace-only input leaves Count at 0 and every Value property null.
        /// </summary>
        public StringSplit(string value, char[] splitChar, System.StringSplitOptions options)
        {
            // IF VALUE IS NULL OR WHITESPACE DONT RUN
            if (!string.IsNullOrWhiteSpace(value))
            {
                // SPLIT STRING
                var splitValues = value.Split(splitChar, options);

                // ASSIGN SPLIT VALUES TO PROPERTIES
                for (int i = 0; i < splitValues.Length; i++)
                {
                    // The index picks the property: part 0 goes to Value1 and part 19 to Value20,
                    // while later parts match no case and are not stored.
                    switch (i)
                    {
                        case 0:
                            // Trimming runs after the split, so with RemoveEmptyEntries "a, ,b"
                            // still gives three parts and Value2 becomes an empty string.
                            Value1 = splitValues[i].Trim();
                            break;
                        case 1:
                            Value2 = splitValues[i].Trim();
                            break;
                        case 2:
                            Value3 = splitValues[i].Trim();
                            break;
                        case 3:
                            Value4 = splitValues[i].Trim();
                            break;
                        case 4:
                            Value5 = splitValues[i].Trim();
                            break;
                        case 5:
                            Value6 = splitValues[i].Trim();
                            break;
                        case 6:
                            Value7 = splitValues[i].Trim();
                            break;
                        case 7:
                            Value8 = splitValues[i].Trim();
                            break;
                        case 8:
                            Value9 = splitValues[i].Trim();
                            break;
                        case 9:
                            Value10 = splitValues[i].Trim();
                            break;
                        case 10:
                            Value11 = splitValues[i].Trim();
                            break;
                        case 11:
                            Value12 = splitValues[i].Trim();
                            break;
                        case 12:
                            Value13 = splitValues[i].Trim();
                            break;
                        case 13:
                            Value14 = splitValues[i].Trim();
                            break;
                        case 14:
                            Value15 = splitValues[i].Trim();
                            break;
                        case 15:
                            Value16 = splitValues[i].Trim();
                            break;
                        case 16:
                            Value17 = splitValues[i].Trim();
                            break;
                        case 17:
                            Value18 = splitValues[i].Trim();
                            break;
                        case 18:
                            Value19 = splitValues[i].Trim();
                            break;
                        case 19:
                            Value20 = splitValues[i].Trim();
                            break;
                    }

                    // Count grows for every part, including any past the twentieth, so a 25-part
                    // string has Count 25 while only twenty values are held.
                    Count++;
                }
            }
        }

        /// <summary>
        /// False when the input was null or whitespace, or when the split produced no parts, as
        /// with ",," under RemoveEmptyEntries.
        /// </summary>
        public bool HasValues
        {
            get { return Count > 0; }
        }

        /// <summary>
        /// Counts the parts the split produced, not the non-empty values: "," with None gives Count
        /// 2 with Value1 and Value2 both empty.
        /// </summary>
        public int Count { get; private set; }

        public string Value1 { get; private set; }
        public string Value2 { get; private set; }
        public string Value3 { get; private set; }
        public string Value4 { get; private set; }
        public string Value5 { get; private set; }
        public string Value6 { get; private set; }
        public string Value7 { get; private set; }
        public string Value8 { get; private set; }
        public string Value9 { get; private set; }
        public string Value10 { get; private set; }
        public string Value11 { get; private set; }
        public string Value12 { get; private set; }
        public string Value13 { get; private set; }
        public string Value14 { get; private set; }
        public string Value15 { get; private set; }
        public string Value16 { get; private set; }
        public string Value17 { get; private set; }
        public string Value18 { get; private set; }
        public string Value19 { get; private set; }
        public string Value20 { get; private set; }


        /// <summary>
        /// The static shortcuts call the matching constructor and add nothing else.
        /// </summary>
        public static StringSplit Split(string value, char[] splitChar, StringSplitOptions options)
        {
            return new StringSplit(value, splitChar, options);
        }

        public static StringSplit Split(string value, char splitChar, StringSplitOptions options)
        {
            return new StringSplit(value, splitChar, options);
        }

        public static StringSplit Split(string value, char splitChar)
        {
            return new StringSplit(value, splitChar);
        }

        /// <summary>
        /// Splits on commas with StringSplitOptions.None, the defaults of the one-argument
        /// constructor.
        /// </summary>
        public static StringSplit Split(string value)
        {
            return new StringSplit(value);
        }
    }
}
