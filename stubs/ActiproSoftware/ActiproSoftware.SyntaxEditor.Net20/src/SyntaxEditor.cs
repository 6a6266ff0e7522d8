// Stand-in for the SyntaxEditor control of the commercial ActiproSoftware SyntaxEditor 4 (ActiproSoftware.SyntaxEditor.Net20.dll),
// which no package registry serves. It is a real multi-line text editor built on a RichTextBox: document text,
// selection and caret, clipboard, comment/uncomment/indent/outdent of the selected lines, find and replace, a line
// number margin, coloured span indicators, an IntelliPrompt member list (a pop-up list that inserts the chosen item),
// printing, and the KeyTyping / PasteDragDrop events the programs handle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ActiproSoftware.WinUICore;

namespace ActiproSoftware.SyntaxEditor
{
    public enum SyntaxEditorSplitType
    {
        None,
        DualHorizontal,
        DualVertical,
        Four,
    }

    public delegate void KeyTypingEventHandler(object sender, KeyTypingEventArgs e);

    public class KeyTypingEventArgs : CancelEventArgs
    {
        public KeyTypingEventArgs(char keyChar, Keys keyData) { KeyChar = keyChar; KeyData = keyData; }
        public char KeyChar { get; }
        public Keys KeyData { get; }
    }

    public delegate void KeyTypedEventHandler(object sender, KeyTypedEventArgs e);

    public class KeyTypedEventArgs : EventArgs
    {
        public KeyTypedEventArgs(char keyChar) { KeyChar = keyChar; }
        public char KeyChar { get; }
    }

    public enum PasteDragDropSource
    {
        PasteComplete,
        DragDrop,
    }

    public delegate void PasteDragDropEventHandler(object sender, PasteDragDropEventArgs e);

    /// <summary>Raised before a paste or drop: a handler may set Text from the DataObject.</summary>
    public class PasteDragDropEventArgs : EventArgs
    {
        public PasteDragDropEventArgs(IDataObject dataObject, PasteDragDropSource source, string text)
        {
            DataObject = dataObject; Source = source; Text = text;
        }

        public IDataObject DataObject { get; }
        public PasteDragDropSource Source { get; }
        public string Text { get; set; }
    }

    /// <summary>Colours and font of the editor.</summary>
    public class SyntaxEditorRenderer : UIRendererBase
    {
        public Color TextAreaBackColor { get; set; } = SystemColors.Window;
        public Color LineNumberMarginForeColor { get; set; } = Color.Teal;
        public Color LineNumberMarginBackColor { get; set; } = SystemColors.Control;
    }

    public class VisualStudio2005SyntaxEditorRenderer : SyntaxEditorRenderer
    {
        public VisualStudio2005SyntaxEditorRenderer() { }
    }

    public class Caret
    {
        private readonly SyntaxEditor editor;
        internal Caret(SyntaxEditor editor) { this.editor = editor; }

        /// <summary>Offset of the caret in Document.Text.</summary>
        public int Offset
        {
            get { return editor.TextBox.SelectionStart + editor.TextBox.SelectionLength; }
            set { editor.TextBox.Select(Math.Max(0, Math.Min(value, editor.TextBox.TextLength)), 0); editor.TextBox.ScrollToCaret(); }
        }

        public int LineIndex => editor.TextBox.GetLineFromCharIndex(Offset);
    }

    public class Selection
    {
        private readonly SyntaxEditor editor;
        internal Selection(SyntaxEditor editor) { this.editor = editor; }

        public int StartOffset => editor.TextBox.SelectionStart;
        public int EndOffset => editor.TextBox.SelectionStart + editor.TextBox.SelectionLength;
        public int FirstOffset => StartOffset;
        public int LastOffset => EndOffset;
        public int Length => editor.TextBox.SelectionLength;

        public void SelectAll() => editor.TextBox.SelectAll();
        public void SelectRange(int offset, int length) => editor.TextBox.Select(offset, length);
        public void Collapse() => editor.TextBox.Select(EndOffset, 0);
    }

    public class EditorView
    {
        private readonly SyntaxEditor editor;

        internal EditorView(SyntaxEditor editor)
        {
            this.editor = editor;
            Selection = new Selection(editor);
            FindReplace = new FindReplace(editor);
        }

        public Selection Selection { get; }
        public FindReplace FindReplace { get; }

        /// <summary>The selected text; setting it replaces the selection.</summary>
        public string SelectedText
        {
            get { return editor.TextBox.SelectedText; }
            set { editor.ReplaceRange(Selection.StartOffset, Selection.Length, Document.Normalize(value)); editor.Document.OnTextChanged(); }
        }

        public DocumentLine CurrentDocumentLine
        {
            get
            {
                var lines = editor.Document.Lines;
                return lines[lines.IndexOf(editor.Caret.Offset)];
            }
        }

        public void CopyToClipboard() => editor.TextBox.Copy();
        public void CutToClipboard() { editor.TextBox.Cut(); editor.Document.OnTextChanged(); }
        public void PasteFromClipboard() => editor.Paste(Clipboard.GetDataObject(), PasteDragDropSource.PasteComplete);
        public void Delete() => SelectedText = string.Empty;
        public void SelectAll() => editor.TextBox.SelectAll();
        public void Undo() { editor.TextBox.Undo(); }
        public void Redo() { editor.TextBox.Redo(); }
        public void InsertText(string text) => SelectedText = text;

        public void CommentLines()
        {
            var lang = editor.Document.Language;
            if (!string.IsNullOrEmpty(lang.LineCommentDelimiter))
                EditLines(l => lang.LineCommentDelimiter + l);
            else if (!string.IsNullOrEmpty(lang.BlockCommentStart))
                EditLines(l => lang.BlockCommentStart + l + lang.BlockCommentEnd);
        }

        public void UncommentLines()
        {
            var lang = editor.Document.Language;
            EditLines(l =>
            {
                int lead = l.Length - l.TrimStart().Length;
                string body = l.Substring(lead);
                if (!string.IsNullOrEmpty(lang.LineCommentDelimiter) && body.StartsWith(lang.LineCommentDelimiter, StringComparison.Ordinal))
                    return l.Substring(0, lead) + body.Substring(lang.LineCommentDelimiter.Length);
                if (!string.IsNullOrEmpty(lang.BlockCommentStart) && body.StartsWith(lang.BlockCommentStart, StringComparison.Ordinal)
                    && body.EndsWith(lang.BlockCommentEnd, StringComparison.Ordinal))
                    return l.Substring(0, lead) + body.Substring(lang.BlockCommentStart.Length, body.Length - lang.BlockCommentStart.Length - lang.BlockCommentEnd.Length);
                return l;
            });
        }

        public void Indent() => EditLines(l => "\t" + l);

        public void Outdent()
        {
            EditLines(l =>
            {
                if (l.StartsWith("\t", StringComparison.Ordinal)) return l.Substring(1);
                int n = 0;
                while (n < 4 && n < l.Length && l[n] == ' ') n++;
                return l.Substring(n);
            });
        }

        /// <summary>Rewrites each line the selection touches and reselects those lines.</summary>
        private void EditLines(Func<string, string> edit)
        {
            var tb = editor.TextBox;
            string text = tb.Text;
            int start = Selection.StartOffset, end = Selection.EndOffset;
            int lineStart = start > 0 ? text.LastIndexOf('\n', start - 1) + 1 : 0;
            int probe = end > start && end > 0 && text[end - 1] == '\n' ? end - 1 : end;
            int lineEnd = text.IndexOf('\n', probe);
            if (lineEnd < 0) lineEnd = text.Length;
            var lines = text.Substring(lineStart, lineEnd - lineStart).Split('\n');
            for (int i = 0; i < lines.Length; i++) lines[i] = edit(lines[i]);
            string replaced = string.Join("\n", lines);
            editor.ReplaceRange(lineStart, lineEnd - lineStart, replaced);
            tb.Select(lineStart, replaced.Length);
            editor.Document.OnTextChanged();
        }
    }

    public class FindReplaceOptions : IDisposable
    {
        /// <summary>Clears the texts the options hold.</summary>
        public void Dispose()
        {
            FindText = string.Empty;
            ReplaceText = string.Empty;
        }

        public string FindText { get; set; } = string.Empty;
        public string ReplaceText { get; set; } = string.Empty;
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }
        public bool SearchUp { get; set; }
        public bool SearchInSelection { get; set; }
        public bool SearchHiddenText { get; set; } = true;
        public FindReplaceSearchType SearchType { get; set; } = FindReplaceSearchType.Normal;
        public bool ChangeSelection { get; set; } = true;
    }

    public enum FindReplaceSearchType
    {
        Normal,
        RegularExpression,
        Wildcard,
    }

    public class FindReplaceResult
    {
        internal FindReplaceResult(int offset, int length) { StartOffset = offset; Length = length; }
        public int StartOffset { get; }
        public int Length { get; }
        public int EndOffset => StartOffset + Length;
    }

    public class FindReplaceResultSet : IEnumerable<FindReplaceResult>
    {
        private readonly List<FindReplaceResult> items = new List<FindReplaceResult>();
        internal void Add(FindReplaceResult r) => items.Add(r);
        public int Count => items.Count;
        public FindReplaceResult this[int index] => items[index];
        public bool PastDocumentEnd { get; internal set; }
        public IEnumerator<FindReplaceResult> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>Find / replace over the editor text, from the caret, wrapping at the end.</summary>
    public class FindReplace
    {
        private readonly SyntaxEditor editor;
        internal FindReplace(SyntaxEditor editor) { this.editor = editor; }

        private static Regex BuildRegex(FindReplaceOptions o)
        {
            string pattern;
            if (o.SearchType == FindReplaceSearchType.RegularExpression) pattern = o.FindText;
            else if (o.SearchType == FindReplaceSearchType.Wildcard) pattern = Regex.Escape(o.FindText).Replace("\\*", ".*").Replace("\\?", ".");
            else pattern = Regex.Escape(o.FindText);
            if (o.MatchWholeWord) pattern = "\\b" + pattern + "\\b";
            var opts = RegexOptions.Multiline;
            if (!o.MatchCase) opts |= RegexOptions.IgnoreCase;
            if (o.SearchUp) opts |= RegexOptions.RightToLeft;
            return new Regex(pattern, opts);
        }

        /// <summary>Finds the next match after (or before, when searching up) the selection and selects it.</summary>
        public FindReplaceResultSet Find(FindReplaceOptions options)
        {
            var set = new FindReplaceResultSet();
            if (string.IsNullOrEmpty(options.FindText)) return set;
            var tb = editor.TextBox;
            string text = tb.Text;
            var regex = BuildRegex(options);
            Match m;
            if (options.SearchUp)
            {
                m = regex.Match(text, 0, tb.SelectionStart);
                if (!m.Success) { m = regex.Match(text); set.PastDocumentEnd = true; }
            }
            else
            {
                int from = tb.SelectionStart + tb.SelectionLength;
                m = regex.Match(text, Math.Min(from, text.Length));
                if (!m.Success) { m = regex.Match(text); set.PastDocumentEnd = true; }
            }
            if (m.Success)
            {
                set.Add(new FindReplaceResult(m.Index, m.Length));
                if (options.ChangeSelection) { tb.Select(m.Index, m.Length); tb.ScrollToCaret(); }
            }
            return set;
        }

        public FindReplaceResultSet FindAll(FindReplaceOptions options)
        {
            var set = new FindReplaceResultSet();
            if (string.IsNullOrEmpty(options.FindText)) return set;
            foreach (Match m in BuildRegex(options).Matches(editor.TextBox.Text))
                set.Add(new FindReplaceResult(m.Index, m.Length));
            return set;
        }

        /// <summary>Replaces the selection if it is a match, then finds the next match.</summary>
        public FindReplaceResultSet Replace(FindReplaceOptions options)
        {
            var tb = editor.TextBox;
            if (tb.SelectionLength > 0)
            {
                var m = BuildRegex(options).Match(tb.SelectedText);
                if (m.Success && m.Index == 0 && m.Length == tb.SelectionLength)
                    editor.SelectedView.SelectedText = options.ReplaceText ?? string.Empty;
            }
            return Find(options);
        }

        public FindReplaceResultSet ReplaceAll(FindReplaceOptions options)
        {
            var set = new FindReplaceResultSet();
            if (string.IsNullOrEmpty(options.FindText)) return set;
            var regex = BuildRegex(options);
            string text = editor.TextBox.Text;
            string replacement = options.SearchType == FindReplaceSearchType.RegularExpression ? options.ReplaceText : (options.ReplaceText ?? string.Empty).Replace("$", "$$");
            var result = regex.Replace(text, m => { set.Add(new FindReplaceResult(m.Index, m.Length)); return m.Result(replacement); });
            if (set.Count > 0)
            {
                editor.ReplaceRange(0, text.Length, result);
                editor.Document.OnTextChanged();
            }
            return set;
        }
    }

    public class IntelliPromptMemberListItem
    {
        public IntelliPromptMemberListItem(string text, int imageIndex) : this(text, imageIndex, null) { }

        public IntelliPromptMemberListItem(string text, int imageIndex, string description)
        {
            Text = text; ImageIndex = imageIndex; Description = description;
        }

        public IntelliPromptMemberListItem(string text, int imageIndex, string description, string preText, string postText)
            : this(text, imageIndex, description)
        {
            PreText = preText; PostText = postText;
        }

        public string Text { get; set; }
        public int ImageIndex { get; set; }
        public string Description { get; set; }
        public string PreText { get; set; }
        public string PostText { get; set; }
        public object Tag { get; set; }

        public override string ToString() => Text;
    }

    /// <summary>A pop-up completion list under the caret; Enter, Tab or double click inserts the chosen item.</summary>
    public class IntelliPromptMemberList : IEnumerable<IntelliPromptMemberListItem>
    {
        private readonly SyntaxEditor editor;
        private readonly List<IntelliPromptMemberListItem> items = new List<IntelliPromptMemberListItem>();
        private ListBox box;
        private int targetOffset, targetLength;

        internal IntelliPromptMemberList(SyntaxEditor editor) { this.editor = editor; }

        public ImageList ImageList { get; set; }
        public bool RequiresExactMatch { get; set; }
        /// <summary>Matching of typed text to items honours case when true.</summary>
        public bool CaseSensitiveMatch { get; set; }
        /// <summary>The list closes when the form holding the editor is deactivated.</summary>
        public bool HideOnParentFormDeactivate { get; set; } = true;
        public string AllowedCharacters { get; private set; } = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_";
        public bool Sorted { get; set; } = true;
        public int Count => items.Count;
        public IntelliPromptMemberListItem this[int index] => items[index];
        public bool Visible => box != null && box.Visible;

        public void ResetAllowedCharacters() => AllowedCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_";
        public void Add(IntelliPromptMemberListItem item) => items.Add(item);
        public void AddRange(IntelliPromptMemberListItem[] list) => items.AddRange(list);
        public void Clear() => items.Clear();

        /// <summary>Shows the list for a word that starts at the caret.</summary>
        public void Show() => Show(editor.Caret.Offset, 0);

        /// <summary>Shows the list; the chosen item replaces the text at [offset, offset + length).</summary>
        public void Show(int offset, int length)
        {
            if (items.Count == 0) return;
            targetOffset = offset;
            targetLength = length;
            EnsureBox();
            box.BeginUpdate();
            box.Items.Clear();
            var sorted = new List<IntelliPromptMemberListItem>(items);
            if (Sorted) sorted.Sort((a, b) => string.Compare(a.Text, b.Text, StringComparison.OrdinalIgnoreCase));
            foreach (var i in sorted) box.Items.Add(i);
            box.EndUpdate();
            string typed = editor.Document.GetSubstring(offset, length);
            int match = -1;
            for (int i = 0; i < box.Items.Count && typed.Length > 0; i++)
                if (((IntelliPromptMemberListItem)box.Items[i]).Text.StartsWith(typed, CaseSensitiveMatch ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase)) { match = i; break; }
            box.SelectedIndex = match >= 0 ? match : 0;
            var pt = editor.TextBox.GetPositionFromCharIndex(Math.Min(offset, Math.Max(0, editor.TextBox.TextLength - 1)));
            pt.Offset(editor.TextBox.Left, editor.TextBox.Top + editor.TextBox.Font.Height + 2);
            box.Location = pt;
            box.Visible = true;
            box.BringToFront();
        }

        public void Abort()
        {
            if (box != null) box.Visible = false;
            editor.TextBox.Focus();
        }

        private void EnsureBox()
        {
            if (box != null) return;
            box = new ListBox { Width = 220, Height = 140, IntegralHeight = false, Visible = false, Font = editor.TextBox.Font };
            var form = editor.FindForm();
            if (form != null) form.Deactivate += (s, e) => { if (HideOnParentFormDeactivate && Visible) box.Visible = false; };
            box.DoubleClick += (s, e) => Commit();
            box.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Tab) { Commit(); e.Handled = true; }
                else if (e.KeyCode == Keys.Escape) { Abort(); e.Handled = true; }
            };
            editor.Controls.Add(box);
        }

        internal bool HandleEditorKey(Keys key)
        {
            if (!Visible) return false;
            switch (key)
            {
                case Keys.Down: if (box.SelectedIndex < box.Items.Count - 1) box.SelectedIndex++; return true;
                case Keys.Up: if (box.SelectedIndex > 0) box.SelectedIndex--; return true;
                case Keys.Enter:
                case Keys.Tab: Commit(); return true;
                case Keys.Escape: Abort(); return true;
            }
            return false;
        }

        /// <summary>Keeps the list on the word being typed; closes it when typing leaves the word.</summary>
        internal void OnEditorTextTyped(char c)
        {
            if (!Visible) return;
            if (AllowedCharacters.IndexOf(c) < 0) { Abort(); return; }
            targetLength = Math.Max(0, editor.Caret.Offset - targetOffset);
            string typed = editor.Document.GetSubstring(targetOffset, targetLength);
            for (int i = 0; i < box.Items.Count; i++)
                if (((IntelliPromptMemberListItem)box.Items[i]).Text.StartsWith(typed, CaseSensitiveMatch ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase)) { box.SelectedIndex = i; return; }
            if (RequiresExactMatch) Abort();
        }

        private void Commit()
        {
            var item = box.SelectedItem as IntelliPromptMemberListItem;
            box.Visible = false;
            if (item != null)
            {
                string text = (item.PreText ?? string.Empty) + item.Text + (item.PostText ?? string.Empty);
                editor.ReplaceRange(targetOffset, targetLength, text);
                editor.TextBox.Select(targetOffset + text.Length, 0);
                editor.Document.OnTextChanged();
            }
            editor.TextBox.Focus();
        }

        public IEnumerator<IntelliPromptMemberListItem> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class IntelliPrompt
    {
        internal IntelliPrompt(SyntaxEditor editor) { MemberList = new IntelliPromptMemberList(editor); }
        public IntelliPromptMemberList MemberList { get; }
    }

    public class PrintSettings
    {
        public string DocumentTitle { get; set; }
        public PrintDocument PrintDocument { get; } = new PrintDocument();
        public bool LineNumberMarginVisible { get; set; }
    }

    /// <summary>The editor control.</summary>
    public class SyntaxEditor : UserControl
    {
        private readonly RichTextBox textBox;
        private readonly Panel lineNumbers;
        private bool lineNumberMarginVisible;
        private SyntaxEditorRenderer renderer;
        private bool settingText;

        public SyntaxEditor()
        {
            textBox = new EditorTextBox(this)
            {
                Dock = DockStyle.Fill,
                AcceptsTab = true,
                Multiline = true,
                WordWrap = false,
                DetectUrls = false,
                HideSelection = false,
                ScrollBars = RichTextBoxScrollBars.Both,
                BorderStyle = BorderStyle.None,
                Font = new Font(FontFamily.GenericMonospace, 9.75f),
                AllowDrop = true,
            };
            lineNumbers = new Panel { Dock = DockStyle.Left, Width = 40, Visible = false };
            lineNumbers.Paint += LineNumbers_Paint;
            textBox.VScroll += (s, e) => lineNumbers.Invalidate();
            textBox.TextChanged += TextBox_TextChanged;
            textBox.KeyPress += TextBox_KeyPress;
            textBox.DragEnter += (s, e) => e.Effect = DragDropEffects.Copy;
            textBox.DragDrop += TextBox_DragDrop;
            Controls.Add(textBox);
            Controls.Add(lineNumbers);
            BorderStyle = BorderStyle.Fixed3D;
            document = new Document();
            document.Attach(this);
            SelectedView = new EditorView(this);
            Caret = new Caret(this);
            IntelliPrompt = new IntelliPrompt(this);
        }

        public event KeyTypingEventHandler KeyTyping;
        public event KeyTypedEventHandler KeyTyped;
        public event PasteDragDropEventHandler PasteDragDrop;
        public event EventHandler SelectionChanged;
        public event DocumentModificationEventHandler DocumentTextChanged;

        internal RichTextBox TextBox => textBox;

        private Document document;

        /// <summary>The document shown; assigning another document shows its text (the previous one keeps its own).</summary>
        public Document Document
        {
            get { return document; }
            set
            {
                if (value == null || value == document) return;
                document?.Detach();
                document = value;
                value.Attach(this);
            }
        }
        public EditorView SelectedView { get; }
        public Caret Caret { get; }
        public IntelliPrompt IntelliPrompt { get; }
        public PrintSettings PrintSettings { get; } = new PrintSettings();
        public SyntaxEditorSplitType SplitType { get; set; }
        public bool BracketHighlightingVisible { get; set; }
        public bool IndicatorMarginVisible { get; set; } = true;
        public bool UserMarginVisible { get; set; }
        public int UserMarginWidth { get; set; }
        public bool SelectionMarginVisible { get; set; } = true;
        public bool WhitespaceSpacesVisible { get; set; }
        public bool CurrentLineHighlightingVisible { get; set; }
        public bool HideSelection { get { return textBox.HideSelection; } set { textBox.HideSelection = value; } }

        public override string Text
        {
            get { return Document.Text; }
            set { if (Document != null) Document.Text = value; }
        }

        public override Font Font
        {
            get { return base.Font; }
            set { base.Font = value; if (textBox != null) textBox.Font = value; }
        }

        public bool WordWrap
        {
            get { return textBox.WordWrap; }
            set { textBox.WordWrap = value; }
        }

        public bool LineNumberMarginVisible
        {
            get { return lineNumberMarginVisible; }
            set { lineNumberMarginVisible = value; lineNumbers.Visible = value; }
        }

        public SyntaxEditorRenderer Renderer
        {
            get { return renderer ?? (renderer = new VisualStudio2005SyntaxEditorRenderer()); }
            set
            {
                renderer = value;
                if (value != null)
                {
                    textBox.BackColor = value.TextAreaBackColor;
                    lineNumbers.BackColor = value.LineNumberMarginBackColor;
                }
            }
        }

        // ---- text plumbing used by Document / view --------------------------------------------

        internal void SetText(string text)
        {
            settingText = true;
            try { textBox.Text = text; textBox.Select(0, 0); }
            finally { settingText = false; }
            PaintIndicators();
            lineNumbers.Invalidate();
        }

        internal void AppendText(string text)
        {
            settingText = true;
            try
            {
                textBox.Select(textBox.TextLength, 0);
                textBox.SelectedText = text;
                textBox.ScrollToCaret();
            }
            finally { settingText = false; }
            lineNumbers.Invalidate();
        }

        internal void ReplaceRange(int offset, int length, string text)
        {
            settingText = true;
            try
            {
                offset = Math.Max(0, Math.Min(offset, textBox.TextLength));
                length = Math.Max(0, Math.Min(length, textBox.TextLength - offset));
                textBox.Select(offset, length);
                textBox.SelectedText = text;
            }
            finally { settingText = false; }
            lineNumbers.Invalidate();
        }

        internal void OnLanguageChanged() => PaintIndicators();
        internal void OnIndicatorsChanged() => PaintIndicators();

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            lineNumbers.Invalidate();
            if (settingText) return;
            Document.Modified = true;
            Document.OnTextChanged();
            DocumentTextChanged?.Invoke(this, new DocumentModificationEventArgs(Document));
            OnTextChanged(e);
        }

        private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsControl(e.KeyChar) && e.KeyChar != '\r' && e.KeyChar != '\t') return;
            var args = new KeyTypingEventArgs(e.KeyChar, ModifierKeys | (Keys)char.ToUpperInvariant(e.KeyChar));
            KeyTyping?.Invoke(this, args);
            if (args.Cancel) { e.Handled = true; return; }
            BeginInvoke(new Action(() =>
            {
                IntelliPrompt.MemberList.OnEditorTextTyped(e.KeyChar);
                KeyTyped?.Invoke(this, new KeyTypedEventArgs(e.KeyChar));
            }));
        }

        internal bool HandleKey(Keys keyData)
        {
            if (IntelliPrompt.MemberList.HandleEditorKey(keyData & Keys.KeyCode)) return true;
            if (keyData == (Keys.Control | Keys.V) || keyData == (Keys.Shift | Keys.Insert))
            {
                Paste(Clipboard.GetDataObject(), PasteDragDropSource.PasteComplete);
                return true;
            }
            return false;
        }

        internal void Paste(IDataObject data, PasteDragDropSource source)
        {
            if (data == null || textBox.ReadOnly) return;
            string text = data.GetDataPresent(DataFormats.UnicodeText) ? data.GetData(DataFormats.UnicodeText) as string
                : data.GetDataPresent(DataFormats.Text) ? data.GetData(DataFormats.Text) as string : null;
            var args = new PasteDragDropEventArgs(data, source, text);
            PasteDragDrop?.Invoke(this, args);
            if (string.IsNullOrEmpty(args.Text)) return;
            SelectedView.SelectedText = args.Text;
        }

        private void TextBox_DragDrop(object sender, DragEventArgs e)
        {
            var pt = textBox.PointToClient(new Point(e.X, e.Y));
            int offset = textBox.GetCharIndexFromPosition(pt);
            textBox.Select(offset, 0);
            Paste(e.Data, PasteDragDropSource.DragDrop);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            textBox.Focus();
        }

        internal void OnSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>Colours the spans of every span indicator layer.</summary>
        private void PaintIndicators()
        {
            if (textBox.TextLength == 0) return;
            int selStart = textBox.SelectionStart, selLength = textBox.SelectionLength;
            settingText = true;
            try
            {
                textBox.SelectAll();
                textBox.SelectionColor = textBox.ForeColor;
                textBox.SelectionBackColor = textBox.BackColor;
                foreach (var layer in Document.SpanIndicatorLayers)
                {
                    foreach (var ind in layer)
                    {
                        var style = ind.Style;
                        if (style == null || ind.StartOffset >= textBox.TextLength) continue;
                        textBox.Select(ind.StartOffset, Math.Min(ind.Length, textBox.TextLength - ind.StartOffset));
                        if (style.ForeColor != Color.Empty && style.ForeColor != Color.Transparent) textBox.SelectionColor = style.ForeColor;
                        if (style.BackColor != Color.Empty && style.BackColor != Color.Transparent) textBox.SelectionBackColor = style.BackColor;
                    }
                }
                textBox.Select(selStart, selLength);
            }
            finally { settingText = false; }
        }

        private void LineNumbers_Paint(object sender, PaintEventArgs e)
        {
            int first = textBox.GetLineFromCharIndex(textBox.GetCharIndexFromPosition(new Point(1, 1)));
            int lineHeight = textBox.Font.Height;
            var color = Renderer.LineNumberMarginForeColor;
            using (var brush = new SolidBrush(color))
            {
                int lineCount = textBox.Lines.Length;
                for (int i = first, y = 1; i < Math.Max(lineCount, 1) && y < lineNumbers.Height; i++, y += lineHeight)
                {
                    var s = (i + 1).ToString();
                    var size = e.Graphics.MeasureString(s, textBox.Font);
                    e.Graphics.DrawString(s, textBox.Font, brush, lineNumbers.Width - size.Width - 2, y);
                }
            }
        }

        // ---- printing -------------------------------------------------------------------------------

        private int printLine;

        private PrintDocument PreparePrint()
        {
            var doc = PrintSettings.PrintDocument;
            doc.PrintPage -= PrintDocument_PrintPage;
            doc.PrintPage += PrintDocument_PrintPage;
            doc.BeginPrint -= PrintDocument_BeginPrint;
            doc.BeginPrint += PrintDocument_BeginPrint;
            return doc;
        }

        private void PrintDocument_BeginPrint(object sender, PrintEventArgs e) => printLine = 0;

        private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            var lines = Document.Text.Split('\n');
            float y = e.MarginBounds.Top;
            float h = textBox.Font.GetHeight(e.Graphics);
            if (printLine == 0 && !string.IsNullOrEmpty(PrintSettings.DocumentTitle))
            {
                e.Graphics.DrawString(PrintSettings.DocumentTitle, textBox.Font, Brushes.Black, e.MarginBounds.Left, y);
                y += h * 2;
            }
            while (printLine < lines.Length && y + h <= e.MarginBounds.Bottom)
            {
                string prefix = PrintSettings.LineNumberMarginVisible ? (printLine + 1).ToString().PadLeft(5) + "  " : string.Empty;
                e.Graphics.DrawString(prefix + lines[printLine].Replace("\t", "    "), textBox.Font, Brushes.Black, e.MarginBounds.Left, y);
                y += h;
                printLine++;
            }
            e.HasMorePages = printLine < lines.Length;
        }

        public void Print(bool showDialog)
        {
            var doc = PreparePrint();
            if (showDialog)
            {
                using (var dlg = new PrintDialog { Document = doc, UseEXDialog = true })
                    if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;
            }
            doc.Print();
        }

        public void PrintPreview()
        {
            using (var dlg = new PrintPreviewDialog { Document = PreparePrint() })
                dlg.ShowDialog(FindForm());
        }

        /// <summary>The RichTextBox that holds the text; routes command keys to the editor first.</summary>
        private class EditorTextBox : RichTextBox
        {
            private readonly SyntaxEditor owner;
            internal EditorTextBox(SyntaxEditor owner) { this.owner = owner; }

            protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
            {
                if (owner.HandleKey(keyData)) return true;
                return base.ProcessCmdKey(ref msg, keyData);
            }

            protected override void OnSelectionChanged(EventArgs e)
            {
                base.OnSelectionChanged(e);
                owner.OnSelectionChanged();
            }
        }
    }

    /// <summary>Starts and stops the background semantic parser of the languages (the stand-in parses nothing).</summary>
    public static class SemanticParserService
    {
        public static bool IsRunning { get; private set; }
        public static void Start() => IsRunning = true;
        public static void Stop() => IsRunning = false;
    }
}
