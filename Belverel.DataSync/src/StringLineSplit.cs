/*
 * A list of the lines in a string, filled once by the constructor. ReadLine ends a line at \r, \n
 * or \r\n and never returns the terminator, and only the exact option RemoveEmptyEntries skips
 * empty lines, so "a\r\n\r\nb\n" gives a, b, while None gives a, empty, b.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Belverel.DataSync
{
    public class StringLineSplit : List<string>
    {
        /// <summary>
        /// The static Split overloads drop empty lines unless options are passed.
        /// </summary>
        public static StringLineSplit Split(string data)
        {
            return new StringLineSplit(data, StringSplitOptions.RemoveEmptyEntries);
        }

        public static StringLineSplit Split(string data, StringSplitOptions options)
        {
            return new StringLineSplit(data, options);
        }

        public static StringLineSplit Split(string data, Encoding encoding)
        {
            return new StringLineSplit(data, encoding, StringSplitOptions.RemoveEmptyEntries);
        }

        public static StringLineSplit Split(string data, Encoding encoding, StringSplitOptions options)
        {
            return new StringLineSplit(data, encoding, options);
        }

        public StringLineSplit(string data, Encoding encoding, StringSplitOptions options)
        {
            // Encodes the text and reads it back with the same encoding, so characters the
            // encoding cannot hold are replaced by its fallback, for example '?' with ASCII.
            using (var sr = new StreamReader(new MemoryStream(encoding.GetBytes(data)), encoding))
            {
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    if (options == StringSplitOptions.RemoveEmptyEntries && string.IsNullOrEmpty(line))
                    {
                        // Do NOT add empty items
                        continue;
                    }

                    Add(line);
                }
            }
        }

        public StringLineSplit(string data, StringSplitOptions options)
        {
            using (var sr = new StringReader(data))
            {
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    // Lines of spaces are not empty and are kept.
                    if (options == StringSplitOptions.RemoveEmptyEntries && string.IsNullOrEmpty(line))
                    {
                        // Do NOT add empty items
                        continue;
                    }

                    Add(line);
                }
            }
        }
    }
}
