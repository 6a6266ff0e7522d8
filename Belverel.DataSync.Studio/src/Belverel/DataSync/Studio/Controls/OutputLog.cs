/*
 * A read-only text log in a syntax editor, where lines are appended as plain traces or as warnings
 * and errors coloured through one span indicator layer. Warnings and errors store their start
 * offset before appending, so that only the new text is coloured. Clear resets the text and the
 * colouring together.
 */
#region

using System;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;

#endregion

namespace Belverel.DataSync.Studio.Controls
{
    internal partial class OutputLog : UserControl
    {
        /// <summary>
        /// One layer holds every warning and error highlight, so clearing it removes all colouring
        /// at once.
        /// </summary>
        private SpanIndicatorLayer errorLayer = new SpanIndicatorLayer("Error", 0);
        private int styleIndex = 0;

        public OutputLog()
        {
            InitializeComponent();
            syntaxEditor1.Document.SpanIndicatorLayers.Add(errorLayer);
        }

        public void Clear()
        {
            errorLayer.Clear();
            syntaxEditor1.Document.Text = null;
        }

        public void AppendTrace(string trace)
        {
            if (trace != null)
            {
                // A newline is added only when it is missing, so each call ends on its own line.
                syntaxEditor1.Document.AppendText(trace.EndsWith(Environment.NewLine) ? trace : trace + Environment.NewLine);
            }
        }

        public void AppendWarning(string trace)
        {
            if (trace != null)
            {
                // The document length before appending is the new text's start offset. Example:
                // length 10 with a 3-character trace gives the span 10..13, which leaves out the
                // newline added after it.
                int start = syntaxEditor1.Document.Length;
                syntaxEditor1.Document.AppendText(trace.EndsWith(Environment.NewLine) ? trace : trace + Environment.NewLine);
                errorLayer.Add(GetWarningStyle(), start, trace.Length);
            }
        }
        public void AppendError(string trace)
        {
            if (trace != null)
            {
                int start = syntaxEditor1.Document.Length;
                syntaxEditor1.Document.AppendText(trace.EndsWith(Environment.NewLine) ? trace : trace + Environment.NewLine);
                errorLayer.Add(GetErrorStyle(), start, trace.Length);
            }
        }

        /// <summary>
        /// Each call builds a new indicator and style with keys made unique by styleIndex, which
        /// goes up by two per call. Example: index 0 yields indicator "Warning-Style.0" and style
        /// "Warning-Style.1", and the next call starts at 2.
        /// </summary>
        private HighlightingStyleSpanIndicator GetWarningStyle()
        {
            return new HighlightingStyleSpanIndicator(
                string.Format("Warning-Style.{0}", styleIndex++),
                new HighlightingStyle(string.Format("Warning-Style.{0}", styleIndex++), "Warning-Style", Color.DarkOrange, Color.Transparent));
        }

        private HighlightingStyleSpanIndicator GetErrorStyle()
        {
            return new HighlightingStyleSpanIndicator(
                string.Format("Error-Style.{0}", styleIndex++),
                new HighlightingStyle(string.Format("Error-Style.{0}", styleIndex++), "Error-Style", Color.Red, Color.Transparent));
        }
    }
}
