/*
 * Wraps a syntax editor whose language definition is loaded from an embedded resource, and passes
 * its text to a settings writer's filter once typing pauses. Every text change restarts a
 * ChangeDebouncer. When 500 ms pass without another change, the debouncer raises its handler,
 * which reads the editor text and hands it to SetFilter. The panel can also load, save, set and
 * read the text, and can reindent it as XML.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System;

internal sealed class ScriptEditorPanel : UserControl {
    private readonly ISettingsWriter settingsWriter;
    private ChangeDebouncer debouncer;
    private readonly IContainer components;
    private SyntaxEditor editor;

    public ScriptEditorPanel() {
        InitializeComponent();
        InitializeEditor();
    }

    /// <summary>
    /// Only this constructor sets the writer; with the parameterless one, a debounced change is not
    /// passed on.
    /// </summary>
    public ScriptEditorPanel(ISettingsWriter writer) {
        settingsWriter = writer;
        InitializeComponent();
        InitializeEditor();
    }

    private void InitializeEditor() {
        debouncer = new ChangeDebouncer();
        debouncer.AddHandler(OnDebouncedChange);
        var serializer = new SyntaxLanguageDefinitionSerializer();
        editor.Document.Language = serializer.LoadFromStream(GetType().Assembly.GetManifestResourceStream(StringLookup.o(-85479461)));
        editor.DocumentTextChanged += OnDocumentTextChanged;
    }

    private void OnDebouncedChange(object sender, EventArgs e) {
        settingsWriter?.SetFilter(GetText());
    }

    private void OnDocumentTextChanged(object sender, EditorSnapshotChangedEventArgs e) {
        debouncer.RestartDebounce(sender, e);
    }

    public void LoadFile2(string path) {
        editor.Document.LoadFile(path);
    }

    public void SaveFile2(string path) {
        // Saves as UTF-8 with CRLF line ends, matching the terminator that GetText uses.
        editor.Document.SaveFile(path, Encoding.UTF8, LineTerminator.CarriageReturnNewline);
    }

    public void SetText2(string text) {
        editor.Document.SetText(text);
    }

    public string GetText() {
        return editor.Document.CurrentSnapshot.GetText(LineTerminator.CarriageReturnNewline);
    }

    public void FormatXml() {
        try {
            // A null resolver stops the document from fetching external DTDs or entities while it
            // parses.
            var document = new XmlDocument { XmlResolver = null };
            // Text that is not well-formed XML throws here; the catch below swallows the exception
            // and the editor text stays as it was.
            document.LoadXml(GetText());
            var settings = new XmlWriterSettings {
                OmitXmlDeclaration = true, Indent = true, IndentChars = StringLookup.o(-85477442),
                NewLineChars = Environment.NewLine, NewLineHandling = NewLineHandling.Replace,
                Encoding = Encoding.UTF8, WriteEndDocumentOnClose = true
            };
            var output = new StringWriter();
            using (var writer = XmlWriter.Create(output, settings)) {
                document.Save(writer);
            }

            SetText2(output.ToString());
        }
        catch (SystemException) {
        }
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent() {
        editor = new SyntaxEditor();
        SuspendLayout();
        editor.AllowDrop = true;
        editor.Dock = DockStyle.Fill;
        editor.IsSelectionMarginVisible = false;
        editor.Location = new Point(0, 0);
        editor.Name = StringLookup.o(-85478721);
        editor.Size = new Size(768, 620);
        editor.TabIndex = 0;
        AutoScaleDimensions = new SizeF(6, 13);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(editor);
        Name = StringLookup.o(-85492104);
        Size = new Size(768, 620);
        ResumeLayout(false);
    }


    /// <summary>
    /// Collapses a burst of RestartDebounce calls into one handler call, made on a thread-pool
    /// timer thread 500 ms after the last call.
    /// </summary>
    public sealed class ChangeDebouncer {
        private readonly Stopwatch stopwatch;
        private readonly System.Threading.Timer timer;
        private EventHandler changed;

        public ChangeDebouncer() {
            stopwatch = new Stopwatch();
            timer = new System.Threading.Timer(OnTimerElapsed, null, -1, -1);
        }

        /// <summary>
        /// Swaps the combined delegate in with compare-and-exchange, retrying whenever another
        /// thread changed the list between the read and the swap.
        /// </summary>
        public void AddHandler(EventHandler handler) {
            var current = changed;
            EventHandler original;
            do {
                original = current;
                var combined = (EventHandler)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange(ref changed, combined, original);
            } while (current != original);
        }

        public void RemoveHandler(EventHandler handler) {
            var current = changed;
            EventHandler original;
            do {
                original = current;
                var remaining = (EventHandler)Delegate.Remove(original, handler);
                current = Interlocked.CompareExchange(ref changed, remaining, original);
            } while (current != original);
        }

        public void RestartDebounce(object sender, EventArgs e) {
            stopwatch.Restart();
            // Cancelling the timer before rescheduling makes the 500 ms count from this call.
            // Changes at 0 ms and 300 ms therefore lead to a single firing at about 800 ms.
            timer.Change(-1, -1);
            timer.Change(500, -1);
        }

        private void OnTimerElapsed(object state) {
            // The stopwatch check drops any callback that lands before 500 ms have passed since
            // the latest restart. Stopping the stopwatch keeps a repeated callback from raising
            // the handler a second time.
            if (stopwatch.IsRunning && stopwatch.ElapsedMilliseconds >= 500L) {
                stopwatch.Stop();
                changed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
