/*
 * Breaks text into successive lines, taking each line's width from a sequence and asking FindBreak
 * where each line ends.
 */
using System.Collections.Generic;

internal static partial class TextWrapper {
    internal static IEnumerable<string> Wrap(string text, IEnumerable<int> widths) {
        // Null or empty text yields exactly one empty line.
        if (string.IsNullOrEmpty(text)) {
            yield return string.Empty;
            yield break;
        }

        using (IEnumerator<int> widthEnumerator = widths.GetEnumerator()) {
            bool? state = null;
            int width = NextWidth(widthEnumerator, int.MaxValue, ref state);
            int start = 0;
            int end;
            do {
                end = FindBreak(start, width, text);
                char last = text[end - 1];
                // A whitespace character at the break is left out of this line and skipped when
                // the next line starts.
                if (char.IsWhiteSpace(last))
                    end--;

                // When the break falls before the end of the text on a character that IsBreakChar
                // rejects, one more character moves to the next line, leaving room for the marker.
                bool addMarker = end != text.Length && !IsBreakChar(last);
                string marker = string.Empty;
                if (addMarker) {
                    end--;
                    marker = "";
                }

                yield return string.Concat(text.Substring(start, end - start), marker);

                start = end;
                if (char.IsWhiteSpace(last))
                    start++;

                // The loop ends once a line reaches the end of the text.
                width = NextWidth(widthEnumerator, width, ref state);
            } while (end < text.Length);
        }
    }
}
