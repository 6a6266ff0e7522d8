/*
 * Holds the CSV reading settings for a file table and converts them to name/value parameters and
 * back. GetInitializationParameters writes every setting as text, with booleans written through
 * ToString, and Initialize reads them back by exact name, so any setting missing from the list
 * keeps its default. The registry pair writes and reads nothing. The static helpers turn the
 * stored separator and encoding text into the char and Encoding it names.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.FileTable.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Csv
{
    /// <summary>
    /// The five settings round-trip through GetInitializationParameters and Initialize under the
    /// "CsvFileOptions." names; renaming one breaks saved configurations.
    /// </summary>
    public class CsvFileOptions : ITableConfiguration
    {
        public CsvFileOptions() { }
        
        [TypeConverter(typeof(TypeConverters.DateTimeFormatTypeConverter))]
        [Description("The date format mask for the input file.")]
        public string DateTimeFormat { get; set; } = "yyyy-MM-dd HH:mm:ss";

        [Description("Enables Quoted String Formatting.")]
        public bool EnableQuotedStrings { get; set; } = true;

        [Description("The first row contains the column names")]
        public bool HeaderRowContainsColumnNames { get; set; } = true;

        /// <summary>
        /// Holds a token such as "{Comma}" rather than the character itself, and GetSeperator maps
        /// it back when a char is needed.
        /// </summary>
        [TypeConverter(typeof(TypeConverters.SeperatorTypeConverter))]
        [Description("The character to use to seperate fields in the input file.")]
        public string CsvSeperator { get; set; } = "{Comma}";

        /// <summary>
        /// The default text is built from Encoding.Default by the converter, and GetTextEncoding
        /// later reads the first run of digits in whatever text is stored here as a code page.
        /// </summary>
        [Description("The Text Encoding Scheme")]
        [TypeConverter(typeof(TypeConverters.EncodingTypeConverter))]
        public string TextEncoding { get; set; } = TypeConverters.EncodingTypeConverter.GetEncodingString(Encoding.Default);

        public List<ProviderParameter> GetInitializationParameters(IDataSourceSecurityService securityService)
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("CsvFileOptions.DateTimeFormat", DateTimeFormat),
                new ProviderParameter("CsvFileOptions.EnableQuotedStrings", EnableQuotedStrings.ToString()),
                new ProviderParameter("CsvFileOptions.HeaderRowContainsColumnNames", HeaderRowContainsColumnNames.ToString()),
                new ProviderParameter("CsvFileOptions.CsvSeperator", CsvSeperator),
                new ProviderParameter("CsvFileOptions.TextEncoding", TextEncoding)
            };
        }

        public void Initialize(List<ProviderParameter> parameters)
        {
            // Every parameter is checked against all five names. A later duplicate overrides an
            // earlier one, and unknown names are skipped.
            foreach (var item in parameters)
            {
                // The text is copied as it is, including an empty string, with no check that it is
                // a valid format.
                if (item.Name == "CsvFileOptions.DateTimeFormat")
                {
                    DateTimeFormat = item.Value;
                }

                // Boolean values that do not parse are ignored, so the current value or the
                // default stays.
                if (item.Name == "CsvFileOptions.EnableQuotedStrings" && bool.TryParse(item.Value, out bool b0))
                {
                    EnableQuotedStrings = b0;
                }

                if (item.Name == "CsvFileOptions.HeaderRowContainsColumnNames" && bool.TryParse(item.Value, out bool b1))
                {
                    HeaderRowContainsColumnNames = b1;
                }

                if (item.Name == "CsvFileOptions.CsvSeperator")
                {
                    CsvSeperator = item.Value;
                }

                if (item.Name == "CsvFileOptions.TextEncoding")
                {
                    TextEncoding = item.Value;
                }
            }
        }

        public void InitializeFromRegistry(List<ProviderParameter> parameters)
        {
            //Not used
        }

        /// <summary>
        /// Returns an empty list, which matches InitializeFromRegistry ignoring its input.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters(IDataSourceSecurityService securityService)
        {
            return new List<ProviderParameter>();
        }

        /// <summary>
        /// Uses the first run of digits in the text as a code page number; text with no digits
        /// falls back to Encoding.Default.
        /// </summary>
        public static Encoding GetTextEncoding(string type)
        {
            // For example, "Code page 65001" matches "65001" and gives
            // Encoding.GetEncoding(65001). A digit run too large for an int makes Convert.ToInt32
            // throw.
            var m = Regex.Match(type, @"\d+");
            if (m.Success)
            {
                return Encoding.GetEncoding(Convert.ToInt32(m.Result("$0")));
            }

            return Encoding.Default;
        }

        /// <summary>
        /// Named tokens such as "{Tab}" are matched ignoring case. Any other text uses its first
        /// character, and empty or null input gives a comma.
        /// </summary>
        public static char GetSeperator(string seperator)
        {
            // For example, "{tab}" matches "{Tab}" ignoring case and gives '\t'. "{Space}" is not
            // a token, so its first character '{' is returned.
            if (seperator != null && SeperatorChars().TryGetValue(seperator, out var value))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    return value[0];
                }

                // Only reached if a token maps to empty text, which none of the listed tokens do.
                return ',';
            }
            if (!string.IsNullOrEmpty(seperator))
            {
                return seperator[0];
            }
            return ',';
        }

        /// <summary>
        /// A new dictionary is built on every call, so a caller can change the returned copy
        /// without affecting later lookups.
        /// </summary>
        public static Dictionary<string, string> SeperatorChars()
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "{Comma}", ","},
                { "{Tab}", "\t"},
                { "{SemiColon}", ";"},
                { "{Colon}", ":"},
                { "{Hash}", "#"},
                { "{Pipe}", "|"},
                { "{Tilde}", "~"}
            };
        }
    }
}
