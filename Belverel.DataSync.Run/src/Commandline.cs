/*
 * Lazily splits text, read line by line, into arguments; the reader is disposed only when
 * enumeration finishes or the enumerator is disposed. Spaces separate arguments, each line end
 * closes the pending one, and single or double quotes group text that includes spaces.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

public abstract class CommandLine {
    internal static IEnumerable<string> ReadArguments(TextReader reader) {
        using (reader) {
            var current = new StringBuilder();
            string line;
            while ((line = reader.ReadLine()) != null) {
                int length = line.Length;
                for (int i = 0; i < length; i++) {
                    char c = line[i];
                    // The quote characters are dropped and the text between them joins the current
                    // argument, so a"b c" yields ab c. An unclosed quote runs to the end of the
                    // line.
                    if (c == '"' || c == '\'') {
                        char quote = c;
                        i++;
                        while (i < length) {
                            c = line[i];
                            if (c == quote)
                                break;
                            current.Append(c);
                            i++;
                        }
                    } else if (c == ' ') {
                        // Repeated spaces and an empty pair of quotes produce no argument.
                        if (current.Length > 0) {
                            yield return current.ToString();
                            current.Length = 0;
                        }
                    } else {
                        current.Append(c);
                    }
                }

                if (current.Length > 0) {
                    yield return current.ToString();
                    current.Length = 0;
                }
            }
        }
    }
}
