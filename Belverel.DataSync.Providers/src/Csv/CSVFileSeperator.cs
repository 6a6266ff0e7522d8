using System;
using System.Collections.Generic;

namespace Belverel.DataSync.Providers.Csv
{
    /// <summary>
    /// Named field separators ("{Comma}", "{Tab}", ...) and their characters. Used through
    /// GenericSingleton&lt;CSVFileSeperator&gt;.Current.
    /// </summary>
    public class CSVFileSeperator : GenericSingleton<CSVFileSeperator>
    {
        public Dictionary<string, string> SeperatorChars { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "{Comma}", "," },
            { "{Tab}", "\t" },
            { "{SemiColon}", ";" },
            { "{Colon}", ":" },
            { "{Hash}", "#" },
            { "{Pipe}", "|" },
            { "{Tilde}", "~" }
        };

        private CSVFileSeperator() { }

        /// <summary>
        /// A named token gives its character; any other text is used as it is, and empty text
        /// gives a comma.
        /// </summary>
        public string Get(string seperator)
        {
            if (string.IsNullOrEmpty(seperator))
            {
                return ",";
            }

            return SeperatorChars.TryGetValue(seperator, out var value) ? value : seperator;
        }
    }
}
