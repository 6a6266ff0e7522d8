using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Csv
{
    /// <summary>
    /// Reads a delimited text file one record at a time. With quoted strings on, a field in
    /// double quotes may hold the separator, line breaks and doubled quotes. When a TextReader is
    /// given it is read instead of the file.
    /// </summary>
    class CsvReader : IDisposable
    {
        private readonly TextReader _reader;
        private int _lineNumber;

        public char Seperator { get; set; } = ',';

        public bool EnableQuotedStrings { get; set; } = true;

        public CsvReader(string fileName, Encoding encoding, TextReader reader)
        {
            _reader = reader ?? new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), encoding, true);
        }

        /// <summary>
        /// Returns the fields of the next record, or null at the end of the file.
        /// </summary>
        public string[] GetCSVLine()
        {
            var line = _reader.ReadLine();
            _lineNumber++;

            if (line == null)
            {
                return null;
            }

            var fields = new List<string>();
            var field = new StringBuilder();
            var inQuotes = false;
            var wasQuoted = false;
            var i = 0;

            while (true)
            {
                if (i >= line.Length)
                {
                    if (inQuotes)
                    {
                        // The quoted field goes on over the line break.
                        var next = _reader.ReadLine();
                        _lineNumber++;

                        if (next == null)
                        {
                            throw new CSVReaderException(string.Format("Unterminated quoted field at line {0}.", _lineNumber - 1));
                        }

                        field.Append(Environment.NewLine);
                        line = next;
                        i = 0;
                        continue;
                    }

                    break;
                }

                var c = line[i];

                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            field.Append('"');
                            i += 2;
                            continue;
                        }

                        inQuotes = false;
                        i++;
                        continue;
                    }

                    field.Append(c);
                    i++;
                    continue;
                }

                if (c == Seperator)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    wasQuoted = false;
                    i++;
                    continue;
                }

                if (c == '"' && EnableQuotedStrings && field.Length == 0 && !wasQuoted)
                {
                    inQuotes = true;
                    wasQuoted = true;
                    i++;
                    continue;
                }

                field.Append(c);
                i++;
            }

            fields.Add(field.ToString());

            return fields.ToArray();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
