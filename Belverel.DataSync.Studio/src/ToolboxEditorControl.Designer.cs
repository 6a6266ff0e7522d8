using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Studio;
using Belverel.DataSync.Studio.Actions;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Languages.DotNet.Reflection;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor;
using ActiproSoftware.Text.Languages.CSharp.Implementation;
using ActiproSoftware.UI.WinForms.Controls.Docking;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.Primitives;

partial class ToolboxEditorControl
{
    private IUIContext appContext;
    private ToolbarButtons actionManager;
    private CSharpSyntaxLanguage _language;
    private IProjectAssembly _projectAssembly;
    private IContainer components;
    private ToolStrip toolStrip1;
    private TabStrip tabStrip1;
    private TabStripPage tabStripPage1;
    private SyntaxEditor syntaxEditor;
    private NavigableSymbolSelector navigableSymbolSelector1;
    private TabStripPage tabStripPage2;
    private CodeEditor validateControl1;
    private readonly AboutPanel syntaxMargin = new AboutPanel();

    public ToolboxEditorControl()
    {
        this.InitializeComponent();
        this.Init(null);
    }

    internal ToolboxEditorControl(IUIContext form)
    {
        this.InitializeComponent();
        this.Init(form);
    }

    public void SetDocumentText(string text)
    {
        this.syntaxEditor.Document.SetText(text);

        if (String.IsNullOrWhiteSpace(text))
        {
            this.actionManager.CommentButton().Enabled = false;
            this.actionManager.UncommentButton().Enabled = false;
            this.actionManager.IndentButton().Enabled = false;
            this.actionManager.OutdentButton().Enabled = false;
            this.actionManager.FindButton().Enabled = false;
            this.actionManager.GetSettings().Enabled = false;
            this.syntaxMargin.Visible = true;
            this.syntaxMargin.BringToFront();
            return;
        }

        //Language
        this._language = new CSharpSyntaxLanguage();
        this._projectAssembly = this._language.GetService<IProjectAssembly>();
        this._projectAssembly.AssemblyReferences.AddMsCorLib();
        this._language.RegisterService<CSharpCodeSnippetProvider>(new CSharpCodeSnippetProvider{ RootFolder = CodeSnippetFolder.LoadFrom(AppContext.o().F(), "Snippets") });

        var worker = new BackgroundWorker();
        worker.DoWork += bw_DoWorkAdd;
        worker.RunWorkerAsync();

        this.syntaxEditor.Document.FileName = "sourcecode.cs";
        this.syntaxEditor.Document.Language = this._language;

        this.syntaxMargin.Visible = false;
    }

    public string GetDocumentText()
    {
        return this.syntaxEditor.Document.CurrentSnapshot.GetText(ActiproSoftware.Text.LineTerminator.CarriageReturnNewline);
    }


    void bw_DoWorkAdd(object sender, DoWorkEventArgs e)
    {
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if ((!assembly.FullName.StartsWith("ExCSS", StringComparison.OrdinalIgnoreCase)) 
                && (!assembly.FullName.StartsWith("Antlr3.Runtime", StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    this._projectAssembly.AssemblyReferences.Add(assembly);
                }
                catch (System.SystemException)
                {
                    // Eat this
                }
            }

        }

        this._projectAssembly.SourceFiles.QueueCode(this._language, "_CSharpScriptTransform.cs",ProjectAutomationGenerator.GetAutomationBaseClass(SyncSettings.GetInstance().GetSourceReader(), SyncSettings.GetInstance().GetDestinationReader()));
    }

    private void Init(IUIContext uiContext)
    {
        FormStyler.o(this);

        this.appContext = uiContext;
        if (uiContext != null)
            this.tabStrip1.Renderer = (ITabStripRenderer)AppContext.o().amz().o(uiContext.MainForm);
        this.toolStrip1.Renderer = AppContext.o().amz().aox();

        this.actionManager = new ToolbarButtons(toolStrip1);
        this.actionManager.Rebuild(this.DeviceDpi / 96f);

        this.actionManager.AddItemClickedHandler(new EventHandler<ToolStripBuilder2.ItemClickedArgs>(toolBar_Scale));

        this.syntaxMargin.Dock = DockStyle.Fill;
        this.syntaxMargin.AddLinkClickHandler(new EventHandler(this.instructionLabel_Click));

        this.Controls.Add(this.syntaxMargin);
    }

    private void toolBar_Scale(object sender, ToolStripBuilder2.ItemClickedArgs e)
    {
        this.appContext_Scale(e.GetTag());
    }

    public void AddAssemblyReference(Assembly a)
    {
        try
        {
            this._projectAssembly?.AssemblyReferences.Add(a);
        }
        catch (NotSupportedException)
        {
            // already got this
        }
    }

    private void instructionLabel_Click(object sender, EventArgs e)
    {
        ((Control)sender).Visible = false;
        this.actionManager.CommentButton().Enabled = true;
        this.actionManager.UncommentButton().Enabled = true;
        this.actionManager.IndentButton().Enabled = true;
        this.actionManager.OutdentButton().Enabled = true;
        this.actionManager.FindButton().Enabled = true;
        this.actionManager.GetSettings().Enabled = true;
        this.SetDocumentText(ResourceResolver.GetResourceAsString(AppContext.o().q()));
    }

    private void appContext_Scale(string actionName)
    {
        this.Cursor = Cursors.WaitCursor;
        try
        {
            if (actionName == Constants.AutomationEditorCommentAll)
            {
                this.syntaxEditor.ActiveView.TextChangeActions.CommentLines();
            }
            else if(actionName == Constants.AutomationEditorUnCommentAll)
            {
                this.syntaxEditor.ActiveView.TextChangeActions.UncommentLines();
            }
            else if (actionName == Constants.AutomationEditorIndent)
            {
                this.syntaxEditor.ActiveView.TextChangeActions.Indent();
            }
            else if (actionName == Constants.AutomationEditorOutdent)
            {
                this.syntaxEditor.ActiveView.TextChangeActions.Outdent();
            }
            else if (actionName == Constants.AutomationEditorFind)
            {
                var editorView = this.syntaxEditor.ActiveView;

                var searchOverlayPane = editorView.OverlayPanes[nameof(SearchOverlayPane)] as SearchOverlayPane;

                if (searchOverlayPane != null)
                {
                    searchOverlayPane.IsReplaceVisible = false;
                    searchOverlayPane.SearchOptions = editorView.SyntaxEditor.SearchOptions;
                }
                else
                {
                    searchOverlayPane = editorView.OverlayPanes.AddSearch(false) as SearchOverlayPane;
                }

                searchOverlayPane?.Activate();
            }
            else if (actionName == Constants.AutomationEditorValidate)
            {
                ProjectAutomationCompileResult result = ProjectAutomationGenerator.ValidateAutomationCode(SyncSettings.GetInstance().GetSourceReader(), SyncSettings.GetInstance().GetDestinationReader(), this.syntaxEditor.Document.CurrentSnapshot.Text);
                this.validateControl1.o().Document.SetText(result.SourceCode);
                if (!result.Valid)
                {
                    using (var f = new LogViewerForm(result))
                    {
                        f.ShowDialog(this);
                    }
                }
            }
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }
    }

    private void InitializeComponent()
    {
        this.toolStrip1 = new ToolStrip();
        this.tabStrip1 = new TabStrip();
        this.tabStripPage1 = new TabStripPage();
        this.syntaxEditor = new SyntaxEditor();
        this.navigableSymbolSelector1 = new NavigableSymbolSelector();
        this.tabStripPage2 = new TabStripPage();
        this.validateControl1 = new CodeEditor();
        ((ISupportInitialize)this.tabStrip1).BeginInit();
        this.tabStrip1.SuspendLayout();
        this.tabStripPage1.SuspendLayout();
        this.tabStripPage2.SuspendLayout();
        this.SuspendLayout();
        // 
        // toolStrip1
        // 
        this.toolStrip1.Location = new Point(0, 0);
        this.toolStrip1.Name = "toolStrip1";
        this.toolStrip1.Size = new Size(590, 25);
        this.toolStrip1.TabIndex = 8;
        this.toolStrip1.Text = "toolStrip1";
        // 
        // tabStrip1
        // 
        this.tabStrip1.Controls.Add(this.tabStripPage1);
        this.tabStrip1.Controls.Add(this.tabStripPage2);
        this.tabStrip1.Dock = DockStyle.Fill;
        this.tabStrip1.Location = new Point(0, 25);
        this.tabStrip1.Margin = new Padding(2, 3, 2, 3);
        this.tabStrip1.Name = "tabStrip1";
        this.tabStrip1.Size = new Size(590, 419);
        this.tabStrip1.TabAlignment = TabStripTabAlignment.Left;
        this.tabStrip1.TabIndex = 9;
        this.tabStrip1.Text = "tabStrip1";
        // 
        // tabStripPage1
        // 
        this.tabStripPage1.Anchor = AnchorStyles.None;
        this.tabStripPage1.Controls.Add(this.syntaxEditor);
        this.tabStripPage1.Controls.Add(this.navigableSymbolSelector1);
        this.tabStripPage1.Key = "TabStripPage";
        this.tabStripPage1.Location = new Point(21, 1);
        this.tabStripPage1.Margin = new Padding(2, 3, 2, 3);
        this.tabStripPage1.Name = "tabStripPage1";
        this.tabStripPage1.Size = new Size(568, 417);
        this.tabStripPage1.TabIndex = 0;
        this.tabStripPage1.Text = "Code";
        // 
        // syntaxEditor
        // 
        this.syntaxEditor.AllowDrop = true;
        this.syntaxEditor.Dock = DockStyle.Fill;
        this.syntaxEditor.Font = new Font("Consolas", 10f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.syntaxEditor.Location = new Point(0, 21);
        this.syntaxEditor.Margin = new Padding(2, 3, 2, 3);
        this.syntaxEditor.Name = "syntaxEditor";
        this.syntaxEditor.Size = new Size(568, 396);
        this.syntaxEditor.TabIndex = 1;
        // 
        // navigableSymbolSelector1
        // 
        this.navigableSymbolSelector1.Dock = DockStyle.Top;
        this.navigableSymbolSelector1.Location = new Point(0, 0);
        this.navigableSymbolSelector1.Margin = new Padding(2, 3, 2, 3);
        this.navigableSymbolSelector1.Name = "navigableSymbolSelector1";
        this.navigableSymbolSelector1.Size = new Size(568, 21);
        this.navigableSymbolSelector1.SyntaxEditor = this.syntaxEditor;
        this.navigableSymbolSelector1.TabIndex = 13;
        this.navigableSymbolSelector1.TabStop = false;
        this.navigableSymbolSelector1.Text = "navigableSymbolSelector";
        // 
        // tabStripPage2
        // 
        this.tabStripPage2.Anchor = AnchorStyles.None;
        this.tabStripPage2.Controls.Add(this.validateControl1);
        this.tabStripPage2.Key = "TabStripPage";
        this.tabStripPage2.Location = new Point(21, 1);
        this.tabStripPage2.Margin = new Padding(2, 3, 2, 3);
        this.tabStripPage2.Name = "tabStripPage2";
        this.tabStripPage2.Size = new Size(568, 417);
        this.tabStripPage2.TabIndex = 1;
        this.tabStripPage2.Text = "Generated Code";
        // 
        // validateControl1
        // 
        this.validateControl1.Dock = DockStyle.Fill;
        this.validateControl1.Location = new Point(0, 0);
        this.validateControl1.Margin = new Padding(4, 5, 4, 5);
        this.validateControl1.Name = "validateControl1";
        this.validateControl1.Size = new Size(568, 417);
        this.validateControl1.TabIndex = 0;
        // 
        // ToolboxEditorControl
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.tabStrip1);
        this.Controls.Add(this.toolStrip1);
        this.Margin = new Padding(2, 3, 2, 3);
        this.Name = "ToolboxEditorControl";
        this.Size = new Size(590, 444);
        ((ISupportInitialize)this.tabStrip1).EndInit();
        this.tabStrip1.ResumeLayout(false);
        this.tabStripPage1.ResumeLayout(false);
        this.tabStripPage2.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private sealed class ToolbarButtons : ToolStripBuilder2
    {
        private ToolStripButton validateButton;
        private ToolStripButton outdentButton;
        private ToolStripButton indentButton;
        private ToolStripButton findButton;
        private ToolStripButton commentButton;
        private ToolStripButton uncommentButton;

        public ToolbarButtons(ToolStrip toolStrip) : base(toolStrip)
        {
        }

        public new ToolStripButton GetSettings()
        {
            return this.validateButton;
        }

        public ToolStripButton OutdentButton()
        {
            return this.outdentButton;
        }

        public ToolStripButton IndentButton()
        {
            return this.indentButton;
        }

        public ToolStripButton FindButton()
        {
            return this.findButton;
        }

        public ToolStripButton CommentButton()
        {
            return this.commentButton;
        }

        public ToolStripButton UncommentButton()
        {
            return this.uncommentButton;
        }

        public override void OnLayoutApplied(ToolStripBuilder2.ToolStripLayout layout)
        {
            this.validateButton = layout.AddImageTextButton(this.toolStrip, "Validate", Constants.AutomationEditorValidate, Image.FromStream(this.OpenImageStream("validate.png")));
            layout.AddSeparator(this.toolStrip);
            this.commentButton = layout.AddImageButton(this.toolStrip, "Comment", Constants.AutomationEditorCommentAll, Image.FromStream(this.OpenImageStream("comment.png")));
            this.uncommentButton = layout.AddImageButton(this.toolStrip, "Uncomment", Constants.AutomationEditorUnCommentAll, Image.FromStream(this.OpenImageStream("uncomment.png")));
            layout.AddSeparator(this.toolStrip);
            this.outdentButton = layout.AddImageButton(this.toolStrip, "Outdent", Constants.AutomationEditorOutdent, Image.FromStream(this.OpenImageStream("outdent.png")));
            this.indentButton = layout.AddImageButton(this.toolStrip, "Indent", Constants.AutomationEditorIndent, Image.FromStream(this.OpenImageStream("indent.png")));
            layout.AddSeparator(this.toolStrip);
            this.findButton = layout.AddImageTextButton(this.toolStrip, "Find", Constants.AutomationEditorFind, Image.FromStream(this.OpenImageStream("find.png")));
        }
    }
}
