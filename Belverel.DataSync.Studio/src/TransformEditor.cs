/*
 * Hosts an editor for user-written C# data-transform code, a second tab showing generated source,
 * and a toolbar that edits, searches, validates or saves the code. Both constructors call
 * SetContext, which builds the toolbar and adds the help panel. SetTransformCode either shows that
 * panel for blank code or sets up a C# language with snippets. For non-blank code it also starts a
 * background worker that adds assembly references and queues the generated base class. Toolbar
 * clicks pass a tag string to ExecuteAction, which reports success to listeners through the
 * private Validated and TransformSaved events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ActiproSoftware.UI.WinForms.Controls.Docking;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.Primitives;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Languages.CSharp.Implementation;
using ActiproSoftware.Text.Languages.DotNet.Reflection;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Studio.Actions;

internal sealed class TransformEditor : UserControl
{
    /// <summary>
    /// SetContext leaves the tab strip with its default renderer when the context is null.
    /// </summary>
    public TransformEditor()
    {
        InitializeComponent();

        SetContext(null);
    }

    /// <summary>
    /// Used when a UI context exists. The context supplies the main form for the tab renderer and
    /// the source schema read by validation and by the background worker.
    /// </summary>
    internal TransformEditor(IUIContext context)
    {
        InitializeComponent();

        SetContext(context);
    }

    /// <summary>
    /// Panel shown over the editor while there is no code. It is created with the control, and
    /// SetContext adds it to Controls.
    /// </summary>
    private readonly ProgressLinkPanel helpScreen = new ProgressLinkPanel();

    /// <summary>
    /// Validated fires after a successful validation, and TransformSaved fires when the command
    /// tagged like RunButton runs. Outside code subscribes only through the Add and Remove methods.
    /// </summary>
    private event EventHandler Validated;

    public void AddValidated(EventHandler handler)
    {
        Validated += handler;
    }

    public void RemoveValidated(EventHandler handler)
    {
        Validated -= handler;
    }

    private event EventHandler TransformSaved;

    public void AddTransformSaved(EventHandler handler)
    {
        TransformSaved += handler;
    }

    public void RemoveTransformSaved(EventHandler handler)
    {
        TransformSaved -= handler;
    }

    public void SetTransformCode(string newValue)
    {
        // The text is set before the blank check, so blank input still replaces the editor
        // content.
        this.scriptEditor.Document.SetText(newValue);

        if (string.IsNullOrWhiteSpace(newValue))
        {
            // Blank or whitespace-only code disables all seven toolbar buttons and brings the help
            // panel to the front, and no language is configured.
            SetCommandsEnabled(false);

            this.helpScreen.Visible = true;
            this.helpScreen.BringToFront();
            return;
        }

        // Each non-blank call creates a new language and project assembly rather than reusing
        // earlier ones.
        this.syntaxLanguage = new CSharpSyntaxLanguage();
        this.assembly = syntaxLanguage.GetService<IProjectAssembly>();
        this.assembly.AssemblyReferences.AddMsCorLib();

        var provider = new CSharpCodeSnippetProvider();
        // Snippets load from the DataTransform.codesnippets file under the configured snippet
        // path.
        provider.RootFolder = CodeSnippetFolder.LoadFrom(AppContext.Current.CodesnippetPath,  "DataTransform.codesnippets");

        this.syntaxLanguage.RegisterService(provider);

        // Reference loading runs off the UI thread. The worker reads the assembly and language
        // fields, so both must be assigned before RunWorkerAsync, as they are above.
        BackgroundWorker backgroundWorker = new BackgroundWorker();
        backgroundWorker.DoWork += this.backgroundWorker_DoWork;
        backgroundWorker.RunWorkerAsync();

        // The document is named DataTransform.cs, the same name the worker uses when queuing the
        // base class, and the language is attached last.
        this.scriptEditor.Document.SetHeaderAndFooterText("DataTransform", "");
        this.scriptEditor.Document.FileName = "DataTransform.cs";
        this.scriptEditor.Document.Language = syntaxLanguage;

        this.helpScreen.Visible = false;
        SetCommandsEnabled(true);
    }

    private void SetCommandsEnabled(bool enabled)
    {
        this._actionControl.CommentButton.Enabled = enabled;
        this._actionControl.IndentButton.Enabled = enabled;
        this._actionControl.OutdentButton.Enabled = enabled;
        this._actionControl.UncommentButton.Enabled = enabled;
        this._actionControl.SearchButton.Enabled = enabled;
        this._actionControl.GetSettings.Enabled = enabled;
        this._actionControl.RunButton.Enabled = enabled;
    }

    public string GetTransformCode()
    {
        // Returns the text with CRLF line endings, whatever line endings the document uses.
        return this.scriptEditor.Document.CurrentSnapshot.GetText(LineTerminator.CarriageReturnNewline);
    }

    private IUIContext _context;
    /// <summary>
    /// Called once from each constructor. It creates the toolbar builder, hooks its click handler
    /// and the help panel's handler, and adds the help panel to Controls.
    /// </summary>
    private void SetContext(IUIContext context)
    {
        this._context = context;
        this.ActAsControlBox();
        this.toolbar.Renderer = AppContext.Current.Theme.ToolStripRenderer;
        if (context != null)
            this.tabStrip.Renderer = AppContext.Current.Theme.TabStripRenderer(context.MainForm);

        this._actionControl = new EditorToolbar(toolbar);
        // The scale factor is the control's DPI divided by 96, for example 1.5 at 144 DPI.
        this._actionControl.Rebuild(this.DeviceDpi / 96f);
        // Each click carries the clicked button's tag, which ExecuteAction matches.
        this._actionControl.AddItemClickedHandler(new EventHandler<ToolStripBuilder2.ItemClickedArgs>(this.ActionControl_ExecuteAction));

        this.helpScreen.Dock = DockStyle.Fill;
        this.helpScreen.AddClickHandler(new EventHandler(this.helpScreen_DoubleClickExample));

        Controls.Add(helpScreen);
    }

    private void ActionControl_ExecuteAction(object sender, ToolStripBuilder2.ItemClickedArgs e)
    {
        ExecuteAction(e.GetTag());
    }

    /// <summary>
    /// Double-clicking the help screen loads the bundled example, which then goes through
    /// SetTransformCode like any other code; that re-enables the toolbar.
    /// </summary>
    private void helpScreen_DoubleClickExample(object sender, EventArgs e)
    {
        ((Control)sender).Visible = false;

        // The example text is read from the resource named by the app context's DataTransformHelp
        // setting.
        SetTransformCode(ResourceResolver.GetResourceAsString(AppContext.Current.DataTransformHelp));
    }

    private void ExecuteAction(string action)
    {
        // The cursor is reset in finally, so every return path resets it, including the null tag
        // and the early search exit.
        this.Cursor = Cursors.WaitCursor;
        try
        {
            if (action == null)
                return;

            // Each branch compares the tag with the string that EditorToolbar passes as the second
            // argument for one button: uncomment, comment, indent, outdent, search, run and
            // settings, in that order.
            if (action == StringLookup.Get(-85472066))
            {
                this.scriptEditor.ActiveView.TextChangeActions.UncommentLines();
            }
            else if (action == StringLookup.Get(-85472023))
            {
                this.scriptEditor.ActiveView.TextChangeActions.CommentLines();
            }
            else if (action == StringLookup.Get(-85471774))
            {
                this.scriptEditor.ActiveView.TextChangeActions.Indent();
            }
            else if (action == StringLookup.Get(-85471935))
            {
                this.scriptEditor.ActiveView.TextChangeActions.Outdent();
            }
            else if (action == StringLookup.Get(-85471844))
            {
                IEditorView view = this.scriptEditor.ActiveView;
                // An existing search pane is reused, with replace hidden and the editor's current
                // search options copied in; otherwise a new pane is added.
                var searchPane = view.OverlayPanes[StringLookup.Get(-85472730)] as SearchOverlayPane;
                if (searchPane != null)
                {
                    searchPane.IsReplaceVisible = false;
                    searchPane.SearchOptions = view.SyntaxEditor.SearchOptions;
                }
                else
                {
                    searchPane = view.OverlayPanes.AddSearch(false) as SearchOverlayPane;
                }

                // If the added pane is not a SearchOverlayPane, the cast yields null and nothing
                // is activated.
                if (searchPane == null)
                    return;

                searchPane.Activate();
            }
            else if (action == StringLookup.Get(-85478767))
            {
                try
                {
                    // Listeners do the saving. A CompileException thrown by a handler ends the
                    // command here with no further action.
                    TransformSaved?.Invoke(this, EventArgs.Empty);
                }
                catch (CompileException)
                {
                }
            }
            else if (action == StringLookup.Get(-85472168))
            {
                // Validation starts from an empty target schema and uses the context's schema only
                // when a context is set.
                var targetSchema = new DataSchema();
                var lookups = SyncSettings.GetInstance().GetLookups();
                var calculatedColumns = SyncSettings.GetInstance().GetCalculatedColumns();

                if (_context != null)
                {
                    targetSchema = _context.GetDataSchema(false);
                }

                // The options combine the project properties, both readers, lookups, calculated
                // columns and the current editor text. The returned source is shown on the second
                // tab whether or not validation passed.
                var result = DataTransform.ValidateTransformCode(new DataTransform.ValidateTransformCodeOptions
                {
                    Properties = SyncSettings.GetInstance().GetProjectProperties(),
                    SourceSchema = _context.SourceSchema,
                    TargetSchema = targetSchema,
                    CalculatedColumns = calculatedColumns,
                    Lookups = lookups,
                    ReaderA = SyncSettings.GetInstance().GetSourceReader(),
                    ReaderB = SyncSettings.GetInstance().GetDestinationReader(),
                    TransformCode = GetTransformCode(),
                    Trace = new ProjectTraceWriter()
                });

                this.sourceCodeEditor.Editor.Document.SetText(result.SourceCode);

                // On success, listeners are notified and no dialog appears. On failure, the result
                // is shown in a modal log viewer that is disposed after it closes.
                if (result.Valid)
                {
                    Validated?.Invoke(this, EventArgs.Empty);
                    return;
                }

                using (var logViewer = new LogViewerForm(result))
                {
                    logViewer.ShowDialog(this);
                }
            }
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// The project assembly and language are replaced on each non-blank SetTransformCode and read
    /// by the worker, AddReference and Dispose. Both stay null until code is first set.
    /// </summary>
    private IProjectAssembly assembly = null;
    private CSharpSyntaxLanguage syntaxLanguage = null;
    private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        // Adds each loaded assembly except those whose full name starts with "<" or
        // "System.Web.Razor.Generated". A SystemException from one assembly skips it and the loop
        // moves on to the rest.
        foreach (System.Reflection.Assembly assembly1 in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (assembly1.FullName.StartsWith("<", StringComparison.OrdinalIgnoreCase))
                continue;

            if (assembly1.FullName.StartsWith("System.Web.Razor.Generated", StringComparison.OrdinalIgnoreCase))
                continue;

            try
            {
                this.assembly.AssemblyReferences.Add(assembly1);
            }
            catch (System.SystemException)
            {
            }
        }

        // After the references are added, the generated transform base class for the current
        // schema, readers and calculated columns is queued into the project assembly as
        // DataTransform.cs.
        assembly.SourceFiles.QueueCode(syntaxLanguage, "DataTransform.cs", DataTransform.GetTransformBaseClass(
            _context.SourceSchema, 
            SyncSettings.GetInstance().GetSourceReader(), 
            SyncSettings.GetInstance().GetDestinationReader(),
            SyncSettings.GetInstance().GetCalculatedColumns()));
    }

    public void AddReference(System.Reflection.Assembly a)
    {
        try
        {
            // Before any code is set there is no assembly, so the reference is dropped. A
            // NotSupportedException from the add is ignored.
            this.assembly?.AssemblyReferences.Add(a);
        }
        catch (System.NotSupportedException)
        {
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Clears the references of the current project assembly, if there is one, when the
            // control is disposed.
            this.assembly?.AssemblyReferences.Clear();

            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        this.toolbar = new System.Windows.Forms.ToolStrip();
        this.tabStrip = new ActiproSoftware.UI.WinForms.Controls.Docking.TabStrip();
        this.scriptEditorTabStripPage = new ActiproSoftware.UI.WinForms.Controls.Docking.TabStripPage();
        this.scriptEditor = new ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor();
        this.navigableSymbolSelector1 = new ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.NavigableSymbolSelector();
        this.compiledTabStripPage = new ActiproSoftware.UI.WinForms.Controls.Docking.TabStripPage();
        this.sourceCodeEditor = new CodeEditor();
        ((System.ComponentModel.ISupportInitialize)(this.tabStrip)).BeginInit();
        this.tabStrip.SuspendLayout();
        this.scriptEditorTabStripPage.SuspendLayout();
        this.compiledTabStripPage.SuspendLayout();
        this.SuspendLayout();
        // 
        // toolbar
        // 
        this.toolbar.Location = new System.Drawing.Point(0, 0);
        this.toolbar.Name = "toolStrip1";
        this.toolbar.Size = new System.Drawing.Size(753, 25);
        this.toolbar.TabIndex = 15;
        this.toolbar.Text = "toolStrip1";
        // 
        // tabStrip
        // 
        this.tabStrip.Controls.Add(this.scriptEditorTabStripPage);
        this.tabStrip.Controls.Add(this.compiledTabStripPage);
        this.tabStrip.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tabStrip.Location = new System.Drawing.Point(0, 25);
        this.tabStrip.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
        this.tabStrip.Name = "tabStrip1";
        this.tabStrip.Size = new System.Drawing.Size(753, 346);
        this.tabStrip.TabAlignment = ActiproSoftware.UI.WinForms.Controls.Docking.TabStripTabAlignment.Left;
        this.tabStrip.TabIndex = 16;
        this.tabStrip.Text = "tabStrip1";
        // 
        // scriptEditorTabStripPage
        // 
        this.scriptEditorTabStripPage.Anchor = System.Windows.Forms.AnchorStyles.None;
        this.scriptEditorTabStripPage.Controls.Add(this.scriptEditor);
        this.scriptEditorTabStripPage.Controls.Add(this.navigableSymbolSelector1);
        this.scriptEditorTabStripPage.Key = "scriptEditorTabStripPage";
        this.scriptEditorTabStripPage.Location = new System.Drawing.Point(21, 1);
        this.scriptEditorTabStripPage.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
        this.scriptEditorTabStripPage.Name = "scriptEditorTabStripPage";
        this.scriptEditorTabStripPage.Size = new System.Drawing.Size(731, 344);
        this.scriptEditorTabStripPage.TabIndex = 0;
        this.scriptEditorTabStripPage.Text = "Data Transform Script";
        // 
        // scriptEditor
        // 
        this.scriptEditor.AllowDrop = true;
        this.scriptEditor.Dock = System.Windows.Forms.DockStyle.Fill;
        this.scriptEditor.Font = new System.Drawing.Font("Consolas", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.scriptEditor.Location = new System.Drawing.Point(0, 21);
        this.scriptEditor.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
        this.scriptEditor.Name = "scriptEditor";
        this.scriptEditor.Size = new System.Drawing.Size(731, 323);
        this.scriptEditor.TabIndex = 1;
        // 
        // navigableSymbolSelector1
        // 
        this.navigableSymbolSelector1.Dock = System.Windows.Forms.DockStyle.Top;
        this.navigableSymbolSelector1.Location = new System.Drawing.Point(0, 0);
        this.navigableSymbolSelector1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
        this.navigableSymbolSelector1.Name = "navigableSymbolSelector1";
        this.navigableSymbolSelector1.Size = new System.Drawing.Size(731, 21);
        this.navigableSymbolSelector1.SyntaxEditor = this.scriptEditor;
        this.navigableSymbolSelector1.TabIndex = 13;
        this.navigableSymbolSelector1.TabStop = false;
        this.navigableSymbolSelector1.Text = "navigableSymbolSelector1";
        // 
        // compiledTabStripPage
        // 
        this.compiledTabStripPage.Anchor = System.Windows.Forms.AnchorStyles.None;
        this.compiledTabStripPage.Controls.Add(this.sourceCodeEditor);
        this.compiledTabStripPage.Key = "scriptEditorTabStripPage";
        this.compiledTabStripPage.Location = new System.Drawing.Point(21, 1);
        this.compiledTabStripPage.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
        this.compiledTabStripPage.Name = "compiledTabStripPage";
        this.compiledTabStripPage.Size = new System.Drawing.Size(731, 344);
        this.compiledTabStripPage.TabIndex = 1;
        this.compiledTabStripPage.Text = "Compiled Data Transform";
        // 
        // sourceCodeEditor
        // 
        this.sourceCodeEditor.Dock = System.Windows.Forms.DockStyle.Fill;
        this.sourceCodeEditor.Location = new System.Drawing.Point(0, 0);
        this.sourceCodeEditor.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
        this.sourceCodeEditor.Name = "sourceCodeEditor";
        this.sourceCodeEditor.Size = new System.Drawing.Size(731, 344);
        this.sourceCodeEditor.TabIndex = 0;
        // 
        // ScriptControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.tabStrip);
        this.Controls.Add(this.toolbar);
        this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
        this.Name = "ScriptControl";
        this.Size = new System.Drawing.Size(753, 371);
        ((System.ComponentModel.ISupportInitialize)(this.tabStrip)).EndInit();
        this.tabStrip.ResumeLayout(false);
        this.scriptEditorTabStripPage.ResumeLayout(false);
        this.compiledTabStripPage.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion

    private IContainer components;
    private ToolStrip toolbar;
    private TabStrip tabStrip;
    private TabStripPage scriptEditorTabStripPage;
    private TabStripPage compiledTabStripPage;
    private SyntaxEditor scriptEditor;
    private NavigableSymbolSelector navigableSymbolSelector1;
    private CodeEditor sourceCodeEditor;
    private EditorToolbar _actionControl;

    /// <summary>
    /// Builds the editor's toolbar buttons and keeps a reference to each so SetCommandsEnabled can
    /// toggle them.
    /// </summary>
    private sealed class EditorToolbar : ToolStripBuilder2
    {
        public EditorToolbar(ToolStrip toolStrip) : base(toolStrip)
        {
        }

        /// <summary>
        /// The new modifier hides a base member of the same name. This property holds the button
        /// whose tag triggers validation.
        /// </summary>
        public new ToolStripButton GetSettings { get; private set; }

        public ToolStripButton OutdentButton { get; private set; }

        public ToolStripButton IndentButton { get; private set; }

        public ToolStripButton SearchButton { get; private set; }

        public ToolStripButton RunButton { get; private set; }

        public ToolStripButton CommentButton { get; private set; }

        public ToolStripButton UncommentButton { get; private set; }

        /// <summary>
        /// Adds settings and run as image-and-text buttons, then comment/uncomment and
        /// outdent/indent as image buttons, then search, with separators between the groups. The
        /// second string passed for each button matches one branch in ExecuteAction.
        /// </summary>
        public override void OnLayoutApplied(ToolStripLayout layout)
        {
            GetSettings = layout.AddImageTextButton(toolStrip, StringLookup.Get(-85472188), StringLookup.Get(-85472168),
                Image.FromStream(OpenImageStream(StringLookup.Get(-85472220))));

            RunButton = layout.AddImageTextButton(toolStrip, StringLookup.Get(-85476151), StringLookup.Get(-85478767),
                Image.FromStream(OpenImageStream(StringLookup.Get(-85478529))));

            layout.AddSeparator(toolStrip);

            CommentButton = layout.AddImageButton(toolStrip, StringLookup.Get(-85472229), StringLookup.Get(-85472023),
                Image.FromStream(OpenImageStream(StringLookup.Get(-85472006))));

            UncommentButton = layout.AddImageButton(toolStrip, StringLookup.Get(-85472082), StringLookup.Get(-85472066),
                Image.FromStream(OpenImageStream(StringLookup.Get(-85472123))));

            layout.AddSeparator(toolStrip);

            OutdentButton = layout.AddImageButton(toolStrip, StringLookup.Get(-85471877), StringLookup.Get(-85471935),
                Image.FromStream(OpenImageStream(StringLookup.Get(-85471957))));

            IndentButton = layout.AddImageButton(toolStrip, StringLookup.Get(-85471980), StringLookup.Get(-85471774),
                Image.FromStream(OpenImageStream(StringLookup.Get(-85471804))));

            layout.AddSeparator(toolStrip);

            SearchButton = layout.AddImageTextButton(toolStrip, StringLookup.Get(-85471823), StringLookup.Get(-85471844),
                Image.FromStream(OpenImageStream(StringLookup.Get(-85472660))));
        }
    }
}
