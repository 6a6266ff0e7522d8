/*
 * Shows the outcome of a compile, with the generated source in an editor on the top pane and
 * messages in a rich text box below. Each constructor that takes a result styles the form and
 * passes a data transform result, project automation result or compile exception to
 * ShowCompileResult. That method replaces the source, resets the message box, appends text
 * messages and then marks each error with a squiggle in the editor. Error positions are resolved
 * against the editor's current snapshot, so the source must be set before errors are added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Belverel.DataSync;
using Belverel.DataSync.Engine;

internal sealed class LogViewerForm : Form
{
    /// <summary>
    /// Win32 vertical scroll message and its scroll-to-bottom code, used so the message box follows
    /// newly appended text.
    /// </summary>
    private const int WM_VSCROLL = 277;
    private const int SB_BOTTOM = 7;

    private IContainer components;
    private SplitContainer splitContainer;
    private CodeEditor codeEditor;
    private RichTextBox messagesTextBox;

    [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
    private static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Builds the controls only, without the styling, scaling or icon the other constructors apply.
    /// </summary>
    public LogViewerForm()
    {
        InitializeComponent();
    }

    public LogViewerForm(DataTransformCompileResult result)
    {
        InitializeComponent();
        FormStyler.ApplyStyle(this);
        FormStyler.ApplyScaling(this);
        Icon = FormStyler.GetAppIcon();
        ShowResult(result);
    }

    public LogViewerForm(ProjectAutomationCompileResult result)
    {
        InitializeComponent();
        FormStyler.ApplyStyle(this);
        FormStyler.ApplyScaling(this);
        Icon = FormStyler.GetAppIcon();
        ShowResult(result);
    }

    public LogViewerForm(CompileException exception)
    {
        InitializeComponent();
        FormStyler.ApplyStyle(this);
        FormStyler.ApplyScaling(this);
        Icon = FormStyler.GetAppIcon();
        ShowResult(exception);
    }

    public void ShowResult(DataTransformCompileResult result)
    {
        ShowCompileResult(result.SourceCode, result.Messages, result.Errors);
    }

    public void ShowResult(ProjectAutomationCompileResult result)
    {
        ShowCompileResult(result.SourceCode, result.Messages, result.Errors);
    }

    public void ShowResult(CompileException exception)
    {
        ShowCompileResult(exception.SourceCode, exception.Messages, exception.Errors);
    }

    /// <summary>
    /// SetText must come first so the snapshot used to place squiggles holds the new source. Null
    /// or empty lists are skipped by both AppendMessages overloads.
    /// </summary>
    public void ShowCompileResult(string sourceCode, List<string> messages, List<CompileExceptionErrorItem> errors)
    {
        codeEditor.GetEditor().Document.SetText(sourceCode);
        ResetMessages();
        AppendMessages(messages);
        AppendMessages(errors);
    }

    public void AppendMessages(List<string> messages)
    {
        if (messages == null || messages.Count == 0)
        {
            return;
        }

        foreach (string message in messages)
        {
            // A line containing a looked-up marker string is drawn in red; every other line uses
            // the box's normal text colour.
            AppendColoredText(messagesTextBox, message + Environment.NewLine, message.Contains(StringLookup.Get(-85481042)) ? Color.Red : messagesTextBox.ForeColor);
        }
    }

    public void AppendMessages(List<CompileExceptionErrorItem> errors)
    {
        if (errors == null || errors.Count == 0)
        {
            return;
        }

        SyntaxEditor editor = codeEditor.GetEditor();
        ParseErrorTagger tagger;
        // When the document holds no ParseErrorTagger in its properties, the errors are silently
        // not shown.
        if (editor.Document.Properties.TryGetValue(typeof(ParseErrorTagger), out tagger))
        {
            using (tagger.CreateBatch())
            {
                // Earlier squiggles are removed, so each call shows only the errors passed in.
                tagger.Clear();
                ITextSnapshot snapshot = editor.ActiveView.CurrentSnapshot;
                foreach (CompileExceptionErrorItem error in errors)
                {
                    TextPosition position = new TextPosition(error.LineNo, error.ColumnNo, false);
                    int offset = snapshot.PositionToOffset(position);
                    // The squiggle covers the whole word around the error's offset, not a single
                    // character.
                    TextSnapshotRange snapshotRange = new TextSnapshotRange(snapshot, snapshot.GetWordTextRange(offset));
                    // Tracked as a version range so the squiggle follows later edits and is
                    // dropped once its text shrinks to zero length.
                    ITextVersionRange versionRange = snapshotRange.ToVersionRange(TextRangeTrackingModes.DeleteWhenZeroLength);
                    SquiggleTag tag = new SquiggleTag
                    {
                        ClassificationType = ClassificationTypes.CompilerError,
                        ContentProvider = new PlainTextContentProvider(error.ErrorText)
                    };
                    tagger.Add(new TagVersionRange<ISquiggleTag>(versionRange, tag));
                }
            }
        }
    }

    private void ResetMessages()
    {
        // The message box restarts with a single looked-up header line.
        messagesTextBox.Text = StringLookup.Get(-85481028) + Environment.NewLine;
    }

    private static void AppendColoredText(RichTextBox box, string text, Color color)
    {
        // The caret moves to the end with an empty selection so SelectionColor applies to the
        // appended text. The colour is then restored so later text is not coloured.
        box.SelectionStart = box.TextLength;
        box.SelectionLength = 0;
        box.SelectionColor = color;
        box.AppendText(text);
        box.SelectionColor = box.ForeColor;
        ScrollToBottom(box);
    }

    private static void ScrollToBottom(RichTextBox box)
    {
        SendMessage(box.Handle, WM_VSCROLL, new IntPtr(SB_BOTTOM), IntPtr.Zero);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(LogViewerForm));
        splitContainer = new SplitContainer();
        codeEditor = new CodeEditor();
        messagesTextBox = new RichTextBox();
        ((ISupportInitialize)splitContainer).BeginInit();
        splitContainer.Panel1.SuspendLayout();
        splitContainer.Panel2.SuspendLayout();
        splitContainer.SuspendLayout();
        SuspendLayout();
        //
        // splitContainer
        //
        splitContainer.Dock = DockStyle.Fill;
        splitContainer.Location = new Point(0, 0);
        splitContainer.Name = StringLookup.Get(-85474065);
        splitContainer.Orientation = Orientation.Horizontal;
        splitContainer.Panel1.Controls.Add(codeEditor);
        splitContainer.Panel2.Controls.Add(messagesTextBox);
        splitContainer.Size = new Size(891, 447);
        splitContainer.SplitterDistance = 297;
        splitContainer.TabIndex = 0;
        //
        // codeEditor
        //
        codeEditor.Dock = DockStyle.Fill;
        codeEditor.Location = new Point(0, 0);
        codeEditor.Name = StringLookup.Get(-85481058);
        codeEditor.Size = new Size(891, 297);
        codeEditor.TabIndex = 1;
        //
        // messagesTextBox
        //
        messagesTextBox.BorderStyle = BorderStyle.None;
        messagesTextBox.Dock = DockStyle.Fill;
        messagesTextBox.Font = new Font(StringLookup.Get(-85472545), 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
        messagesTextBox.Location = new Point(0, 0);
        messagesTextBox.Name = StringLookup.Get(-85475432);
        messagesTextBox.ScrollBars = RichTextBoxScrollBars.ForcedVertical;
        messagesTextBox.ShowSelectionMargin = true;
        messagesTextBox.Size = new Size(891, 146);
        messagesTextBox.TabIndex = 0;
        messagesTextBox.Text = string.Empty;
        //
        // LogViewerForm
        //
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(891, 447);
        Controls.Add(splitContainer);
        Icon = (Icon)resources.GetObject(StringLookup.Get(-85481884));
        Name = StringLookup.Get(-85481865);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = StringLookup.Get(-85481917);
        splitContainer.Panel1.ResumeLayout(false);
        splitContainer.Panel2.ResumeLayout(false);
        ((ISupportInitialize)splitContainer).EndInit();
        splitContainer.ResumeLayout(false);
        ResumeLayout(false);
    }
}
