/*
 * Hosts the C# editor for a data transform, with a command toolbar and a tabbed Source Code and
 * Output view. Each constructor runs InitializeComponent and then SetUp. SetUp hooks the toolbar
 * to ExecuteCommandAction, points the C# language at the shared resolver and starts a background
 * worker that adds the loaded assemblies as references. SetCode switches between a covered,
 * disabled state and an editable one, and clicking the overlay loads default code. Build validates
 * the editor text against the current project, shows the generated source and then raises
 * UpdateDataSource or shows an error dialog. Dispose releases the resolver and prunes its cache.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Actions;

namespace Belverel.DataSync.Studio.Controls
{
    /// <summary>
    /// Editor panel for a transform's C# code: hosts the editor, a toolbar routed by command name,
    /// and an Output tab that shows the generated source after a build.
    /// </summary>
    internal class TransformWindow : UserControl
    {
        /// <summary>
        /// Set only in SetUp. It is read by SetCode for the source schema, by Find for the dialog
        /// owner and by Build for the schemas.
        /// </summary>
        private IUIContext UIState;
        /// <summary>
        /// One resolver is shared by the editor as LanguageData, the background worker that adds
        /// references, SetCode's base-class load and Dispose.
        /// </summary>
        private readonly DotNetProjectResolver dotNetProjectResolver = new DotNetProjectResolver();
        /// <summary>
        /// An overlay added in SetUp and docked to fill the control. SetCode shows or hides it, and
        /// its Enable event loads the default code.
        /// </summary>
        private readonly TransformEnable enableCtrl = new TransformEnable();
        /// <summary>
        /// Passed to the find form when the form is created. Each Find overwrites FindText, and
        /// Dispose releases and nulls this object.
        /// </summary>
        private FindReplaceOptions findReplaceOptions = new FindReplaceOptions();
        /// <summary>
        /// Created on the first Find and kept until Dispose.
        /// </summary>
        private FFindReplaceForm findReplaceForm;

        /// <summary>
        /// Raised only by Build, after validation succeeds.
        /// </summary>
        public event EventHandler UpdateDataSource;
        /// <summary>
        /// Raised by the Preview command.
        /// </summary>
        public event EventHandler PreviewData;

        public void SetCode(string code)
        {
            // The text is replaced before the blank check, so blank input still clears whatever
            // the editor held.
            sourceEditor.Document.Text = code;
            // Blank or whitespace-only code disables every toolbar command and covers the editor
            // with the enable overlay. Non-blank code enables them again and loads the generated
            // base class into the resolver so member lists can see its members.
            if (string.IsNullOrWhiteSpace(code))
            {
                foreach (ActiproSoftware.UIStudio.Bar.BarCommand c in barManager1.Commands)
                    c.Enabled = false;
                enableCtrl.Visible = true;
                enableCtrl.BringToFront();
            }
            else
            {
                // Reads UIState.SourceSchema, so non-blank code needs a state-bearing constructor.
                // The base class text is built from that schema plus the current project's source
                // data, destination data and calculated columns, and it is loaded under the name
                // "DynamicColumnBase.cs".
                if (dotNetProjectResolver != null)
                    dotNetProjectResolver.SourceProjectContent.LoadForCode((ActiproSoftware.SyntaxEditor.Addons.CSharp.CSharpSyntaxLanguage)sourceEditor.Document.Language,
                        "DynamicColumnBase.cs", Engine.DataTransform.GetTransformBaseClass(UIState.SourceSchema, Project.Current.SourceData, Project.Current.DestData, Project.Current.CalculatedColumns));
                foreach (ActiproSoftware.UIStudio.Bar.BarCommand c in barManager1.Commands)
                    c.Enabled = true;
                enableCtrl.Visible = false;
            }
        }

        public string GetCode()
        {
            // Returns null when the editor has no document.
            return sourceEditor.Document?.Text;
        }

        public TransformWindow()
        {
            InitializeComponent();
            SetUp(null);
        }

        internal TransformWindow(IUIContext state)
        {
            InitializeComponent();
            SetUp(state);
        }

        /// <summary>
        /// The state is null when the parameterless constructor is used. Command handlers that read
        /// UIState depend on it being set.
        /// </summary>
        private void SetUp(IUIContext state)
        {
            UIState = state;

            barManager1.Renderer = Global.Instance.ApplicationSettings.GetBarRenderer();
            // The only route from toolbar buttons to ExecuteCommandAction.
            barManager1.CommandClick += barManager1_CommandClick;
            tabStrip1.Renderer = Global.Instance.ApplicationSettings.GetTabStripRenderer();
            // Set before the worker starts adding references. Dispose later prunes this resolver's
            // cache.
            dotNetProjectResolver.CachePath = Global.Instance.CacheFolder;

            // The worker loads assembly references off the UI thread, so member lists may be
            // incomplete for a moment after the control opens.
            backgroundWorker.RunWorkerAsync();

            var csharpLanguage = new ActiproSoftware.SyntaxEditor.Addons.CSharp.CSharpSyntaxLanguage();
            sourceEditor.Document.AutoCaseCorrectEnabled = true;
            // The language is assigned before LanguageData, so the resolver's references and the
            // loaded base class serve this C# language.
            sourceEditor.Document.Language = csharpLanguage;
            sourceEditor.Document.LanguageData = dotNetProjectResolver;
            sourceEditor.Document.SemanticParsingEnabled = true;
            sourceEditor.Document.LexicalParsingEnabled = true;
            sourceEditor.BracketHighlightingVisible = true;
            sourceEditor.Document.Outlining.Mode = OutliningMode.Automatic;
            enableCtrl.Dock = DockStyle.Fill;
            enableCtrl.Enable += enableCtrl_Enable;
            // Added after InitializeComponent's controls. While visible, SetCode brings it to the
            // front over the tab strip.
            Controls.Add(enableCtrl);
        }

        /// <summary>
        /// Adds a single assembly beyond those the worker picks up from the AppDomain.
        /// </summary>
        public void LoadAssemby(System.Reflection.Assembly assembly)
        {
            // A NotSupportedException is ignored, and the assembly is then not added to the
            // editor's references.
            try
            {
                dotNetProjectResolver.AddExternalReference(assembly);
            }
            catch (NotSupportedException)
            {
                // Ignore this..
            }
        }

        /// <summary>
        /// The debugger steps over this method instead of into it.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private void LoadAssembiles()
        {
            // The snippet folder is registered under "C#" before any references are added.
            dotNetProjectResolver.CodeSnippetFolders.Add(new CodeSnippetFolder("C#", Global.Instance.CSharpSnippetsFolder));

            // Only assemblies already loaded when the worker runs are seen here. Any loaded later
            // must be added through LoadAssemby.
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Assemblies whose names start with these prefixes are left out of the references
                // offered to the editor.
                if (!a.FullName.StartsWith("ActiproSoftware", StringComparison.OrdinalIgnoreCase) &&
                    !a.FullName.StartsWith("SeriousBit", StringComparison.OrdinalIgnoreCase) &&
                    !a.FullName.StartsWith("Belverel.DataSync.Studio", StringComparison.OrdinalIgnoreCase))
                {
                    // One assembly that throws NotSupportedException is skipped, and the loop
                    // moves on to the rest.
                    try
                    {
                        dotNetProjectResolver.AddExternalReference(a);
                    }
                    catch (NotSupportedException)
                    {
                        // Ignore this..
                    }
                }
            }
        }

        private void barManager1_CommandClick(object sender, ActiproSoftware.UIStudio.Bar.BarCommandLinkEventArgs e)
        {
            // Each case label in ExecuteCommandAction pairs a category and a name given to a
            // command in InitializeComponent, for example "Edit" and "Find" for "Edit.Find".
            ExecuteCommandAction(e.Command.FullName);
        }

        private void enableCtrl_Enable(object sender, EventArgs e)
        {
            ((Control)sender).Visible = false;
            // SetCode re-enables the commands for the default code. If that resource came
            // back blank, SetCode would disable them again and bring the overlay back.
            SetCode(InternalResourceResolver.GetResourceAsString(Global.Instance.CSharpDefaultCodeFile));
        }

        private void ExecuteCommandAction(string name)
        {
            // A name with no matching case does nothing.
            switch (name)
            {
                case "Edit.Uncomment":
                    // These four edit commands act on the selected view of the split editor.
                    sourceEditor.SelectedView.UncommentLines();
                    break;
                case "Edit.Comment":
                    sourceEditor.SelectedView.CommentLines();
                    break;
                case "Edit.IncreaseIndent":
                    sourceEditor.SelectedView.Indent();
                    break;
                case "Edit.DecreaseIndent":
                    sourceEditor.SelectedView.Outdent();
                    break;
                case "Edit.Find":
                    // The selected text becomes the search text every time, even when nothing is
                    // selected. The form is created once and reused, and its owner is set again on
                    // each call.
                    findReplaceOptions.FindText = sourceEditor.SelectedView.SelectedText;
                    if (findReplaceForm == null)
                        findReplaceForm = new FFindReplaceForm(sourceEditor, findReplaceOptions);
                    findReplaceForm.Owner = UIState.MainForm as Form;
                    if (findReplaceForm.Visible)
                        findReplaceForm.Activate();
                    else
                        findReplaceForm.Show();
                    break;
                case "Compile.Preview":
                    // A CompileException raised by a PreviewData handler is swallowed. Any other
                    // exception still propagates.
                    try
                    {
                        PreviewData?.Invoke(this, EventArgs.Empty);
                    }
                    catch (CompileException)
                    {
                        //Do nothing
                    }
                    break;
                case "Compile.Build":
                    // Runs before validation, so the Output tab is cleared first.
                    ClearOutput();

                    // An empty schema is the fallback when there is no UI state.
                    var sourceSchema = new DataSchema();
                    // Calculated columns and lookups come straight from the current project.
                    var calculatedColumns = Project.Current.CalculatedColumns;
                    var lookups = Project.Current.Lookups;

                    if (UIState != null)
                        sourceSchema = UIState.GetDataSchema(false);

                    // The UI state's source schema becomes SourceSchema, and the freshly read
                    // schema becomes TargetSchema. ReaderA and ReaderB are the project's source
                    // and destination data, and the current editor text is the code that gets
                    // validated.
                    var compileResult = Engine.DataTransform.ValidateTransformCode(new Engine.DataTransform.ValidateTransformCodeOptions { Properties = Project.Current.Properties, SourceSchema = UIState.SourceSchema, TargetSchema = sourceSchema, CalculatedColumns = calculatedColumns, Lookups = lookups, ReaderA = Project.Current.SourceData, ReaderB = Project.Current.DestData, TransformCode = sourceEditor.Document.Text, Trace = new ProjectTraceWriter() });

                    // The generated source is shown whether or not the build is valid, so it can
                    // be inspected next to the errors.
                    transformOutput1.SourceCodeEditor.Document.Text = compileResult.SourceCode;

                    // Subscribers refresh their data only after a valid build. A failed build
                    // shows the error dialog and leaves the data source untouched.
                    if (compileResult.Valid)
                        UpdateDataSource?.Invoke(this, EventArgs.Empty);
                    else
                    {
                        // The error dialog is modal, owned by this control and disposed once it
                        // closes.
                        using (var fd = new FCompileError(compileResult))
                        {
                            fd.ShowDialog(this);
                        }
                    }
                    break;
            }
        }
        public void AppendOutput(string s)
        { }
        public void ClearOutput()
        { }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // An IOException from releasing or pruning the resolver cache is caught so Dispose
                // does not throw. Other exception types are not caught.
                try
                {
                    // The resolver is disposed before its cache is pruned. If disposing throws
                    // IOException, PruneCache is skipped.
                    dotNetProjectResolver.Dispose();
                    dotNetProjectResolver.PruneCache();
                }
                catch (IOException)
                {
                    // We should not trow from dispose.
                }
                
                // Holds barManager1, which was created with this container, so the bar manager is
                // disposed here.
                if (components != null)
                    components.Dispose();

                // Fields are nulled after disposal so a second Dispose call skips them.
                if (findReplaceForm != null)
                {
                    findReplaceForm.Dispose();
                    findReplaceForm = null;
                }

                if (findReplaceOptions != null)
                {
                    findReplaceOptions.Dispose();
                    findReplaceOptions = null;
                }
            }
            // Runs for both values of disposing.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs on the worker thread started in SetUp. Only DoWork is wired, so nothing is called
        /// back on the UI thread when loading ends.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.LoadAssembiles();
        }

        private IContainer components;
        private ActiproSoftware.UIStudio.Bar.BarManager barManager1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea3;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea4;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea2;
        private ActiproSoftware.UIStudio.TabStrip.TabStrip tabStrip1;
        private ActiproSoftware.UIStudio.TabStrip.TabStripPage tabStripPage1;
        private ActiproSoftware.SyntaxEditor.SyntaxEditor sourceEditor;
        private TypeMemberDropDownList typeMemberDropDownList1;
        private ActiproSoftware.UIStudio.TabStrip.TabStripPage tabStripPage2;
        private TransformOutput transformOutput1;
        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// Builds seven commands, and each is linked twice on the single toolbar: once in
        /// CommandLinks and once in DefaultCommandLinks. The toolbar cannot close, drag, float or
        /// dock left, right or bottom. The tab strip holds a "Source Code" page, with a type and
        /// member drop-down above the editor, and an "Output" page with the TransformOutput
        /// control. SetUp relies on these fields, so this method must run first.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ActiproSoftware.UIStudio.Bar.BarButtonCommand compileBuildBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Compile", "Build", "Build", -1);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransformWindow));
            ActiproSoftware.UIStudio.Bar.BarButtonCommand compilePreviewBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Compile", "Preview", "Preview", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand editCommentBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "Comment", "Comment", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand editUncommentBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "Uncomment", "Uncomment", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand editIncreaseIndentBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "IncreaseIndent", "Increase Indent", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand editDecreaseIndentBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "DecreaseIndent", "Decrease Indent", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand editFindBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "Find", "Find && Replace", -1);
            ActiproSoftware.UIStudio.Bar.DockableToolBar mainMenuToolBar = new ActiproSoftware.UIStudio.Bar.DockableToolBar("Main Menu");
            ActiproSoftware.UIStudio.Bar.BarButtonLink compileBuildLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(compileBuildBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink compilePreviewLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(compilePreviewBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink editCommentLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editCommentBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink editUncommentLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editUncommentBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink editDecreaseIndentLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editDecreaseIndentBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink editIncreaseIndentLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editIncreaseIndentBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink editFindLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editFindBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultCompileBuildLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(compileBuildBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultCompilePreviewLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(compilePreviewBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultEditCommentLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editCommentBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultEditUncommentLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editUncommentBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultEditDecreaseIndentLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editDecreaseIndentBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultEditIncreaseIndentLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editIncreaseIndentBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink defaultEditFindLink = new ActiproSoftware.UIStudio.Bar.BarButtonLink(editFindBarButtonCommand);
            ActiproSoftware.SyntaxEditor.Document document1 = new ActiproSoftware.SyntaxEditor.Document();
            this.barManager1 = new ActiproSoftware.UIStudio.Bar.BarManager(this.components);
            this.barDockArea1 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea2 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea3 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea4 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.tabStrip1 = new ActiproSoftware.UIStudio.TabStrip.TabStrip();
            this.tabStripPage1 = new ActiproSoftware.UIStudio.TabStrip.TabStripPage();
            this.sourceEditor = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
            this.typeMemberDropDownList1 = new ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom.TypeMemberDropDownList();
            this.tabStripPage2 = new ActiproSoftware.UIStudio.TabStrip.TabStripPage();
            this.transformOutput1 = new TransformOutput();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabStrip1)).BeginInit();
            this.tabStrip1.SuspendLayout();
            this.tabStripPage1.SuspendLayout();
            this.tabStripPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // compileBuildBarButtonCommand
            // 
            compileBuildBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("compileBuildBarButtonCommand.Image")));
            compileBuildBarButtonCommand.Text = "Build";
            // 
            // compilePreviewBarButtonCommand
            // 
            compilePreviewBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("compilePreviewBarButtonCommand.Image")));
            compilePreviewBarButtonCommand.Text = "Preview";
            // 
            // editCommentBarButtonCommand
            // 
            editCommentBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("editCommentBarButtonCommand.Image")));
            editCommentBarButtonCommand.Text = "Comment";
            // 
            // editUncommentBarButtonCommand
            // 
            editUncommentBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("editUncommentBarButtonCommand.Image")));
            editUncommentBarButtonCommand.Text = "Uncomment";
            // 
            // editIncreaseIndentBarButtonCommand
            // 
            editIncreaseIndentBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("editIncreaseIndentBarButtonCommand.Image")));
            editIncreaseIndentBarButtonCommand.Text = "Increase Indent";
            // 
            // editDecreaseIndentBarButtonCommand
            // 
            editDecreaseIndentBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("editDecreaseIndentBarButtonCommand.Image")));
            editDecreaseIndentBarButtonCommand.Text = "Decrease Indent";
            // 
            // editFindBarButtonCommand
            // 
            editFindBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("editFindBarButtonCommand.Image")));
            editFindBarButtonCommand.Text = "Find && Replace";
            // 
            // barManager1
            // 
            this.barManager1.Commands.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommand[] {
                compileBuildBarButtonCommand,
                compilePreviewBarButtonCommand,
                editCommentBarButtonCommand,
                editUncommentBarButtonCommand,
                editIncreaseIndentBarButtonCommand,
                editDecreaseIndentBarButtonCommand,
                editFindBarButtonCommand});
            this.barManager1.CustomizeEnabled = false;
            mainMenuToolBar.Active = true;
            mainMenuToolBar.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuToolBar.CanDockHostBottom = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuToolBar.CanDockHostLeft = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuToolBar.CanDockHostRight = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuToolBar.CanDrag = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuToolBar.CanFloat = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            compileBuildLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            compilePreviewLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            editCommentLink.BeginAGroup = true;
            editFindLink.BeginAGroup = true;
            editFindLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            mainMenuToolBar.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                compileBuildLink,
                compilePreviewLink,
                editCommentLink,
                editUncommentLink,
                editDecreaseIndentLink,
                editIncreaseIndentLink,
                editFindLink});
            defaultCompileBuildLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            defaultCompilePreviewLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            defaultEditCommentLink.BeginAGroup = true;
            defaultEditFindLink.BeginAGroup = true;
            defaultEditFindLink.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            mainMenuToolBar.DefaultCommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                defaultCompileBuildLink,
                defaultCompilePreviewLink,
                defaultEditCommentLink,
                defaultEditUncommentLink,
                defaultEditDecreaseIndentLink,
                defaultEditIncreaseIndentLink,
                defaultEditFindLink});
            mainMenuToolBar.DockedRow = 0;
            mainMenuToolBar.HasOptionsButton = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuToolBar.RequiresFullRow = true;
            this.barManager1.DockableToolBars.Add(mainMenuToolBar);
            this.barManager1.HostContainerControl = this;
            // 
            // barDockArea1
            // 
            this.barDockArea1.BarManager = this.barManager1;
            this.barDockArea1.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockArea1.Location = new System.Drawing.Point(0, 25);
            this.barDockArea1.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.barDockArea1.Name = "barDockArea1";
            this.barDockArea1.Size = new System.Drawing.Size(0, 1217);
            this.barDockArea1.TabIndex = 1;
            this.barDockArea1.TabStop = false;
            // 
            // barDockArea2
            // 
            this.barDockArea2.BarManager = this.barManager1;
            this.barDockArea2.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockArea2.Location = new System.Drawing.Point(0, 0);
            this.barDockArea2.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.barDockArea2.Name = "barDockArea2";
            this.barDockArea2.Size = new System.Drawing.Size(2029, 25);
            this.barDockArea2.TabIndex = 2;
            this.barDockArea2.TabStop = false;
            // 
            // barDockArea3
            // 
            this.barDockArea3.BarManager = this.barManager1;
            this.barDockArea3.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockArea3.Location = new System.Drawing.Point(2029, 25);
            this.barDockArea3.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.barDockArea3.Name = "barDockArea3";
            this.barDockArea3.Size = new System.Drawing.Size(0, 1217);
            this.barDockArea3.TabIndex = 3;
            this.barDockArea3.TabStop = false;
            // 
            // barDockArea4
            // 
            this.barDockArea4.BarManager = this.barManager1;
            this.barDockArea4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockArea4.Location = new System.Drawing.Point(0, 1242);
            this.barDockArea4.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.barDockArea4.Name = "barDockArea4";
            this.barDockArea4.Size = new System.Drawing.Size(2029, 0);
            this.barDockArea4.TabIndex = 4;
            this.barDockArea4.TabStop = false;
            // 
            // tabStrip1
            // 
            this.tabStrip1.Controls.Add(this.tabStripPage1);
            this.tabStrip1.Controls.Add(this.tabStripPage2);
            this.tabStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabStrip1.Location = new System.Drawing.Point(0, 25);
            this.tabStrip1.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.tabStrip1.Name = "tabStrip1";
            this.tabStrip1.Size = new System.Drawing.Size(2029, 1217);
            this.tabStrip1.TabAlignment = ActiproSoftware.UIStudio.TabStrip.TabStripTabAlignment.Left;
            this.tabStrip1.TabIndex = 7;
            this.tabStrip1.Text = "tabStrip1";
            // 
            // tabStripPage1
            // 
            this.tabStripPage1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.tabStripPage1.Controls.Add(this.sourceEditor);
            this.tabStripPage1.Controls.Add(this.typeMemberDropDownList1);
            this.tabStripPage1.Key = "TabStripPage";
            this.tabStripPage1.Location = new System.Drawing.Point(21, 1);
            this.tabStripPage1.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.tabStripPage1.Name = "tabStripPage1";
            this.tabStripPage1.Size = new System.Drawing.Size(2007, 1215);
            this.tabStripPage1.TabIndex = 0;
            this.tabStripPage1.Text = "Source Code";
            // 
            // sourceEditor
            // 
            this.sourceEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sourceEditor.Document = document1;
            this.sourceEditor.Font = new System.Drawing.Font("Consolas", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sourceEditor.IndicatorMarginVisible = false;
            this.sourceEditor.Location = new System.Drawing.Point(0, 26);
            this.sourceEditor.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.sourceEditor.Name = "sourceEditor";
            this.sourceEditor.Size = new System.Drawing.Size(2007, 1189);
            this.sourceEditor.SplitType = ActiproSoftware.SyntaxEditor.SyntaxEditorSplitType.DualHorizontal;
            this.sourceEditor.TabIndex = 1;
            // 
            // typeMemberDropDownList1
            // 
            this.typeMemberDropDownList1.Dock = System.Windows.Forms.DockStyle.Top;
            this.typeMemberDropDownList1.Location = new System.Drawing.Point(0, 0);
            this.typeMemberDropDownList1.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.typeMemberDropDownList1.Name = "typeMemberDropDownList1";
            this.typeMemberDropDownList1.Size = new System.Drawing.Size(2007, 26);
            this.typeMemberDropDownList1.SyntaxEditor = this.sourceEditor;
            this.typeMemberDropDownList1.TabIndex = 13;
            this.typeMemberDropDownList1.TabStop = false;
            this.typeMemberDropDownList1.Text = "label1";
            // 
            // tabStripPage2
            // 
            this.tabStripPage2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.tabStripPage2.Controls.Add(this.transformOutput1);
            this.tabStripPage2.Key = "TabStripPage";
            this.tabStripPage2.Location = new System.Drawing.Point(21, 1);
            this.tabStripPage2.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.tabStripPage2.Name = "tabStripPage2";
            this.tabStripPage2.Size = new System.Drawing.Size(2007, 1215);
            this.tabStripPage2.TabIndex = 1;
            this.tabStripPage2.Text = "Output";
            // 
            // transformOutput1
            // 
            this.transformOutput1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.transformOutput1.Location = new System.Drawing.Point(0, 0);
            this.transformOutput1.Margin = new System.Windows.Forms.Padding(8, 10, 8, 10);
            this.transformOutput1.Name = "transformOutput1";
            this.transformOutput1.Size = new System.Drawing.Size(2007, 1215);
            this.transformOutput1.TabIndex = 0;
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            // 
            // TransformWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabStrip1);
            this.Controls.Add(this.barDockArea3);
            this.Controls.Add(this.barDockArea1);
            this.Controls.Add(this.barDockArea4);
            this.Controls.Add(this.barDockArea2);
            this.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.Name = "TransformWindow";
            this.Size = new System.Drawing.Size(2029, 1242);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabStrip1)).EndInit();
            this.tabStrip1.ResumeLayout(false);
            this.tabStripPage1.ResumeLayout(false);
            this.tabStripPage2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
