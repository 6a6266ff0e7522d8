/*
 * Splits text into argument-like tokens and wraps a string into pieces. ReadAllLines breaks each
 * line on spaces and keeps quoted runs together. Wrap asks Fit for the end of each piece and
 * NextLength for the next width.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public abstract class ArgumentSplitter
{
    /// <summary>
    /// Yields tokens lazily and disposes the reader once enumeration ends, and tokens never span
    /// lines. For the line a b"c d"e it yields a and bc de.
    /// </summary>
    public static IEnumerable<string> ReadAllLines(TextReader reader)
    {
        using (reader)
        {
            string line;
            StringBuilder lineBuilder = new StringBuilder();

            while ((line = reader.ReadLine()) != null)
            {
                int lineLen = line.Length;
                for (int i = 0; i < lineLen; i++)
                {
                    char ch = line[i];
                    if (ch == '"' || ch == '\'')
                    {
                        char quote = ch;
                        // Quote marks are dropped, an unclosed quote runs to the line end, and
                        // quoted text joins any adjacent unquoted text.
                        for (++i; i < lineLen; ++i)
                        {
                            ch = line[i];
                            if (ch == quote)
                                break;
                            lineBuilder.Append(ch);
                        }
                    }
                    else if (ch == ' ')
                    {
                        // Repeated spaces yield no empty tokens, and tabs do not separate tokens.
                        if (lineBuilder.Length > 0)
                        {
                            yield return lineBuilder.ToString();
                            lineBuilder.Length = 0;
                        }
                    }
                    else
                    {
                        lineBuilder.Append(ch);
                    }
                }
                if (lineBuilder.Length > 0)
                {
                    yield return lineBuilder.ToString();
                    lineBuilder.Length = 0;
                }
            }
        }
    }
}

internal static partial class LineSplitter
{
    internal static IEnumerable<string> Wrap(string str, IEnumerable<int> maxLengths)
    {
        // Null or empty input yields one empty piece.
        if (string.IsNullOrEmpty(str))
        {
            yield return string.Empty;
            yield break;
        }

        using (var enu = maxLengths.GetEnumerator())
        {
            const string Space = " ";
            // Passed by ref to every NextLength call, so its value carries from one piece to the
            // next.
            bool? lengthState = null;
            int curLength = NextLength(enu, Int32.MaxValue, ref lengthState);
            int start = 0, end;

            do
            {
                end = Fit(start, curLength, str);

                var ch = str[end - 1];

                // A trailing whitespace character is cut from the piece and skipped when the next
                // piece starts.
                if (Char.IsWhiteSpace(ch))
                    --end;

                // If the piece ends before the string does and its last character is not a break
                // character, one character is given back and a space appended.
                var appendSpace = end != str.Length && !IsBreakChar(ch);

                string tmp = string.Empty;

                if (appendSpace)
                {
                    --end;
                    tmp = Space;
                }

                yield return str.Substring(start, end - start) + tmp;
                start = end;

                if (Char.IsWhiteSpace(ch))
                    start++;

                curLength = NextLength(enu, curLength, ref lengthState);
            }
            while (end < str.Length);
        }
    }
}
