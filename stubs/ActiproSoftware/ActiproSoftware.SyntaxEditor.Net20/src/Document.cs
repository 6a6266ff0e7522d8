// Stand-in for the document model of the commercial ActiproSoftware SyntaxEditor 4 (ActiproSoftware.SyntaxEditor.Net20.dll),
// which no package registry serves. The Document holds the text of a SyntaxEditor (the editor's RichTextBox is its store),
// loads/saves files with the chosen line terminator, finds words and substrings, and keeps the language, outlining and
// parsing settings the programs set. There is no lexer: a token is classed only as code, string or comment by a scan
// of the text for quotes and comment delimiters of the document's language.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace ActiproSoftware.SyntaxEditor
{
    public enum LineTerminator
    {
        WindowsCarriageReturnLineFeed,
        CarriageReturnNewline = WindowsCarriageReturnLineFeed,
        Newline,
        CarriageReturn,
    }

    /// <summary>Line ending written by Document.SaveFile: the platform's own (Native), Windows or Unix.</summary>
    public enum LineEndStyle
    {
        Native,
        Windows,
        Unix,
    }

    public enum SyntaxLanguageFileFormat
    {
        Xml = 0,
    }

    public enum OutliningMode
    {
        None,
        Manual,
        Automatic,
    }

    public class DocumentOutlining
    {
        public OutliningMode Mode { get; set; } = OutliningMode.None;
    }

    public delegate void SyntaxLanguageEventHandler(object sender, SyntaxLanguageEventArgs e);

    public class SyntaxLanguageEventArgs : EventArgs
    {
        public SyntaxLanguageEventArgs(SyntaxLanguage language) { Language = language; }
        public SyntaxLanguage Language { get; }
    }

    public delegate void DocumentModificationEventHandler(object sender, DocumentModificationEventArgs e);

    public class DocumentModificationEventArgs : EventArgs
    {
        public DocumentModificationEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    /// <summary>One line of a document.</summary>
    public class DocumentLine
    {
        internal DocumentLine(int index, int startOffset, string text)
        {
            Index = index; StartOffset = startOffset; Text = text;
        }

        public int Index { get; }
        public int StartOffset { get; }
        public int EndOffset => StartOffset + Text.Length;
        public int Length => Text.Length;
        public string Text { get; }
    }

    public class DocumentLineCollection : IEnumerable<DocumentLine>
    {
        private readonly Document document;
        internal DocumentLineCollection(Document document) { this.document = document; }

        private List<DocumentLine> Build()
        {
            var list = new List<DocumentLine>();
            string text = document.Text;
            int start = 0, index = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    list.Add(new DocumentLine(index++, start, text.Substring(start, i - start)));
                    start = i + 1;
                }
            }
            list.Add(new DocumentLine(index, start, text.Substring(start)));
            return list;
        }

        public int Count => Build().Count;
        public DocumentLine this[int index] => Build()[index];

        public int IndexOf(int offset)
        {
            var text = document.Text;
            int line = 0;
            for (int i = 0; i < Math.Min(offset, text.Length); i++)
                if (text[i] == '\n') line++;
            return line;
        }

        public IEnumerator<DocumentLine> GetEnumerator() => Build().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The text of a SyntaxEditor. Lines are separated by '\n' inside the document.</summary>
    public class Document
    {
        private SyntaxEditor editor;
        private SyntaxLanguage language;
        private string detachedText = string.Empty;

        public Document()
        {
            Lines = new DocumentLineCollection(this);
            SpanIndicatorLayers.Changed += (s, e) => editor?.OnIndicatorsChanged();
        }

        /// <summary>Binds the document to an editor: the editor's text box shows (and from now on holds) its text.</summary>
        internal void Attach(SyntaxEditor owner)
        {
            editor = owner;
            owner.SetText(detachedText);
            owner.OnLanguageChanged();
        }

        /// <summary>Unbinds the document from its editor, keeping the text it had there.</summary>
        internal void Detach()
        {
            if (editor == null) return;
            detachedText = editor.TextBox.Text;
            editor = null;
        }

        public event SyntaxLanguageEventHandler SyntaxLanguageLoading;
        public event SyntaxLanguageEventHandler SyntaxLanguageLoaded;
        public event DocumentModificationEventHandler TextChanged;

        public DocumentLineCollection Lines { get; }
        public DocumentOutlining Outlining { get; } = new DocumentOutlining();
        public SpanIndicatorLayerCollection SpanIndicatorLayers { get; } = new SpanIndicatorLayerCollection();
        public bool SemanticParsingEnabled { get; set; } = true;
        public bool LexicalParsingEnabled { get; set; } = true;
        public bool AutoCaseCorrectEnabled { get; set; }
        public bool LineModificationMarkingEnabled { get; set; }
        public bool Modified { get; set; }
        public string Filename { get; set; }
        public object LanguageData { get; set; }

        public bool ReadOnly
        {
            get { return editor != null ? editor.TextBox.ReadOnly : false; }
            set { if (editor != null) editor.TextBox.ReadOnly = value; }
        }

        public SyntaxLanguage Language
        {
            get { return language ?? (language = PlainTextSyntaxLanguage.Instance); }
            set
            {
                var lang = value ?? PlainTextSyntaxLanguage.Instance;
                SyntaxLanguageLoading?.Invoke(this, new SyntaxLanguageEventArgs(lang));
                language = lang;
                SyntaxLanguageLoaded?.Invoke(this, new SyntaxLanguageEventArgs(lang));
                editor?.OnLanguageChanged();
            }
        }

        /// <summary>The whole text; line breaks read back as "\n" and are written as given.</summary>
        public string Text
        {
            get { return editor != null ? editor.TextBox.Text : detachedText; }
            set
            {
                var text = Normalize(value);
                if (editor != null) editor.SetText(text); else detachedText = text;
                Modified = false;
                OnTextChanged();
            }
        }

        public int Length => Text.Length;

        internal void OnTextChanged() => TextChanged?.Invoke(this, new DocumentModificationEventArgs(this));

        internal static string Normalize(string s) => (s ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');

        /// <summary>Adds text at the end and scrolls to it.</summary>
        public void AppendText(string text)
        {
            text = Normalize(text);
            if (editor != null) editor.AppendText(text); else detachedText += text;
            Modified = true;
            OnTextChanged();
        }

        public void InsertText(int offset, string text)
        {
            var t = Text;
            offset = Math.Max(0, Math.Min(offset, t.Length));
            ReplaceText(offset, 0, text);
        }

        public void ReplaceText(int offset, int length, string text)
        {
            text = Normalize(text);
            if (editor != null) editor.ReplaceRange(offset, length, text);
            else detachedText = detachedText.Remove(offset, length).Insert(offset, text);
            Modified = true;
            OnTextChanged();
        }

        public string GetSubstring(int offset, int length)
        {
            var t = Text;
            if (offset < 0) { length += offset; offset = 0; }
            if (offset >= t.Length || length <= 0) return string.Empty;
            return t.Substring(offset, Math.Min(length, t.Length - offset));
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        /// <summary>The word (letters, digits, '_') that contains the character at offset, or "" if none.</summary>
        public string GetWordText(int offset)
        {
            var t = Text;
            if (offset < 0 || offset >= t.Length || !IsWordChar(t[offset])) return string.Empty;
            int start = offset, end = offset;
            while (start > 0 && IsWordChar(t[start - 1])) start--;
            while (end < t.Length && IsWordChar(t[end])) end++;
            return t.Substring(start, end - start);
        }

        public TextStream GetTextStream(int offset) => new TextStream(this, offset);

        public void LoadFile(string path)
        {
            Text = File.ReadAllText(path);
            Filename = path;
            Modified = false;
        }

        public void LoadFile(string path, Encoding encoding)
        {
            Text = File.ReadAllText(path, encoding);
            Filename = path;
            Modified = false;
        }

        public void LoadFile(Stream stream, Encoding encoding)
        {
            using (var r = new StreamReader(stream, encoding))
                Text = r.ReadToEnd();
            Modified = false;
        }

        public void SaveFile(string path, LineTerminator lineTerminator) => SaveFile(path, new UTF8Encoding(false), lineTerminator);

        public void SaveFile(string path, Encoding encoding, LineTerminator lineTerminator)
        {
            File.WriteAllText(path, GetText(lineTerminator), encoding);
            Filename = path;
            Modified = false;
        }

        public void SaveFile(Stream stream, Encoding encoding, LineTerminator lineTerminator)
        {
            var w = new StreamWriter(stream, encoding);
            w.Write(GetText(lineTerminator));
            w.Flush();
            Modified = false;
        }

        public void SaveFile(string path, LineEndStyle lineEndStyle)
        {
            string nl = lineEndStyle == LineEndStyle.Windows ? "\r\n" : lineEndStyle == LineEndStyle.Unix ? "\n" : Environment.NewLine;
            File.WriteAllText(path, Text.Replace("\n", nl), new UTF8Encoding(false));
            Filename = path;
            Modified = false;
        }

        public string GetText(LineTerminator lineTerminator)
        {
            string nl = lineTerminator == LineTerminator.Newline ? "\n" : lineTerminator == LineTerminator.CarriageReturn ? "\r" : "\r\n";
            return Text.Replace("\n", nl);
        }

        /// <summary>Loads a dynamic language definition (Actipro XML) and makes it the document's language.</summary>
        public void LoadLanguageFromXml(Stream stream, int encryptionKey)
        {
            Language = DynamicSyntaxLanguageLoader.Load(stream);
        }

        public void LoadLanguageFromXml(Stream stream, SyntaxLanguageFileFormat format) => LoadLanguageFromXml(stream, 0);

        public void LoadLanguageFromXml(string path, int encryptionKey)
        {
            using (var s = File.OpenRead(path)) LoadLanguageFromXml(s, encryptionKey);
        }
    }

    /// <summary>A position in a document and the token found there.</summary>
    public class TextStream
    {
        private readonly Document document;

        internal TextStream(Document document, int offset)
        {
            this.document = document;
            Offset = offset;
        }

        public int Offset { get; set; }

        /// <summary>The token at the offset, classed as code, string or comment.</summary>
        public Token Token => Token.At(document, Offset);
    }

    public class LexicalState
    {
        internal LexicalState(string key, string defaultTokenKey) { Key = key; DefaultTokenKey = defaultTokenKey; }
        public string Key { get; }
        public string DefaultTokenKey { get; }
    }

    public class Token
    {
        internal static readonly LexicalState DefaultState = new LexicalState("DefaultState", "DefaultToken");
        internal static readonly LexicalState StringState = new LexicalState("StringState", "StringDefaultToken");
        internal static readonly LexicalState CommentState = new LexicalState("CommentState", "CommentDefaultToken");

        private Token(SyntaxLanguage language, LexicalState state, int start, int end)
        {
            Language = language; DeclaringLexicalState = state; StartOffset = start; EndOffset = end;
        }

        public SyntaxLanguage Language { get; }
        public LexicalState DeclaringLexicalState { get; }
        public LexicalState LexicalState => DeclaringLexicalState;
        public int StartOffset { get; }
        public int EndOffset { get; }
        public string Key => DeclaringLexicalState.DefaultTokenKey;

        /// <summary>Scans from the start of the text to see whether offset lies in a string literal or a comment.</summary>
        internal static Token At(Document document, int offset)
        {
            var lang = document.Language;
            string t = document.Text;
            string line = lang.LineCommentDelimiter;
            string blockOpen = lang.BlockCommentStart, blockClose = lang.BlockCommentEnd;
            var quotes = lang.StringDelimiters;
            int i = 0;
            offset = Math.Max(0, Math.Min(offset, t.Length));
            while (i < offset)
            {
                char c = t[i];
                if (!string.IsNullOrEmpty(line) && string.CompareOrdinal(t, i, line, 0, line.Length) == 0)
                {
                    int end = t.IndexOf('\n', i);
                    if (end < 0) end = t.Length;
                    if (offset <= end) return new Token(lang, CommentState, i, end);
                    i = end;
                    continue;
                }
                if (!string.IsNullOrEmpty(blockOpen) && string.CompareOrdinal(t, i, blockOpen, 0, blockOpen.Length) == 0)
                {
                    int end = t.IndexOf(blockClose, i + blockOpen.Length, StringComparison.Ordinal);
                    end = end < 0 ? t.Length : end + blockClose.Length;
                    if (offset < end) return new Token(lang, CommentState, i, end);
                    i = end;
                    continue;
                }
                if (quotes.IndexOf(c) >= 0)
                {
                    int end = t.IndexOf(c, i + 1);
                    end = end < 0 ? t.Length : end + 1;
                    if (offset < end) return new Token(lang, StringState, i, end);
                    i = end;
                    continue;
                }
                i++;
            }
            return new Token(lang, DefaultState, offset, offset);
        }
    }

    /// <summary>How a span of text is marked: a fore/back colour pair.</summary>
    public class HighlightingStyle
    {
        public HighlightingStyle(string key, string name, Color foreColor, Color backColor)
        {
            Key = key; Name = name; ForeColor = foreColor; BackColor = backColor;
        }

        public string Key { get; }
        public string Name { get; }
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
    }

    public abstract class SpanIndicator
    {
        protected SpanIndicator(string name) { Name = name; }
        public string Name { get; }
        public object Tag { get; set; }
        public int StartOffset { get; internal set; }
        public int Length { get; internal set; }
        internal abstract HighlightingStyle Style { get; }
    }

    /// <summary>Marks a span with a highlighting style (the editor colours that text).</summary>
    public class HighlightingStyleSpanIndicator : SpanIndicator
    {
        public HighlightingStyleSpanIndicator(string name, HighlightingStyle highlightingStyle) : base(name)
        {
            HighlightingStyle = highlightingStyle;
        }

        public HighlightingStyle HighlightingStyle { get; }
        internal override HighlightingStyle Style => HighlightingStyle;
    }

    /// <summary>A named layer of span indicators; the owning editor repaints its marks when it changes.</summary>
    public class SpanIndicatorLayer : IEnumerable<SpanIndicator>
    {
        private readonly List<SpanIndicator> items = new List<SpanIndicator>();

        public SpanIndicatorLayer(string key, int displayPriority)
        {
            Key = key; DisplayPriority = displayPriority;
        }

        public string Key { get; }
        public int DisplayPriority { get; }
        public int Count => items.Count;
        public SpanIndicator this[int index] => items[index];

        internal event EventHandler Changed;

        public void Add(SpanIndicator indicator, int startOffset, int length)
        {
            indicator.StartOffset = startOffset;
            indicator.Length = length;
            items.Add(indicator);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Remove(SpanIndicator indicator)
        {
            if (items.Remove(indicator)) Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            items.Clear();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerator<SpanIndicator> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class SpanIndicatorLayerCollection : IEnumerable<SpanIndicatorLayer>
    {
        private readonly List<SpanIndicatorLayer> items = new List<SpanIndicatorLayer>();

        internal event EventHandler Changed;

        public int Count => items.Count;
        public SpanIndicatorLayer this[int index] => items[index];

        public SpanIndicatorLayer this[string key]
        {
            get
            {
                foreach (var l in items) if (l.Key == key) return l;
                return null;
            }
        }

        public void Add(SpanIndicatorLayer layer)
        {
            if (items.Contains(layer)) return;
            items.Add(layer);
            layer.Changed += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Remove(SpanIndicatorLayer layer)
        {
            if (items.Remove(layer)) Changed?.Invoke(this, EventArgs.Empty);
        }

        public bool Contains(SpanIndicatorLayer layer) => items.Contains(layer);

        public IEnumerator<SpanIndicatorLayer> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
