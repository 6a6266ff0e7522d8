/*
 * Hosts a C# editor for automation code inside a toolbar and tab layout, with code completion fed
 * by a resolver that a background worker fills from the assemblies loaded in the AppDomain.
 * SetCode decides between two states: blank code shows the enable overlay and disables the
 * toolbar, while other code makes the editor live and loads a generated base class into the
 * resolver. Toolbar clicks arrive as command names and are routed through one switch. Build
 * validates the text against the current project's source and destination data and puts the
 * generated source in the Output tab. Dispose releases the resolver and its cache, the find dialog
 * and its options.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.CSharp;
using ActiproSoftware.SyntaxEditor.Addons.DotNet;
using ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom;
using ActiproSoftware.UIStudio.Bar;
using Belverel.DataSync.Studio.Actions;
using File = System.IO.File;

namespace Belverel.DataSync.Studio.Controls
{
    internal class AutomationWindow : UserControl
    {
        /// <summary>
        /// Set once in SetUp and read only to give the find dialog its owner.
        /// </summary>
        private IUIContext UIState;

        /// <summary>
        /// Added to Controls after the designer controls, so it starts at the back of the z-order;
        /// that is why SetCode calls BringToFront when it shows the overlay.
        /// </summary>
        readonly AutomationEnable enableCtrl = new AutomationEnable();

        /// <summary>
        /// Used by both the UI thread and the background worker, and it owns the on-disk cache that
        /// Dispose prunes.
        /// </summary>
        private readonly DotNetProjectResolver dotNetProjectResolver = new DotNetProjectResolver();
        /// <summary>
        /// Passed to each find dialog and kept for the control's lifetime, so search settings
        /// outlast a closed dialog.
        /// </summary>
        private FindReplaceOptions findReplaceOptions = new FindReplaceOptions();
        private FFindReplaceForm findReplaceForm;

        /// <summary>
        /// Leaves UIState null.
        /// </summary>
        public AutomationWindow()
        {
            // Must run before SetUp, which reads barManager1, tabStrip1, sourceEditor and
            // backgroundWorker, all created here.
            InitializeComponent();
            SetUp(null);
        }

        internal AutomationWindow(IUIContext state)
        {
            InitializeComponent();
            SetUp(state);
        }

        private void SetUp(IUIContext state)
        {
            UIState = state;

            barManager1.Renderer = Global.Instance.ApplicationSettings.GetBarRenderer();
            // Subscribed here rather than in the designer; every toolbar click goes through
            // ExecuteCommandAction.
            barManager1.CommandClick += barManager1_CommandClick;

            tabStrip1.Renderer = Global.Instance.ApplicationSettings.GetTabStripRenderer();

            // Set before the worker starts so that references added from the worker are cached in
            // this folder.
            dotNetProjectResolver.CachePath = Global.Instance.CacheFolder;

            // The worker runs LoadAssembiles on a thread-pool thread while the editor below is
            // still being configured, so the resolver is filled with references concurrently with
            // SetUp and early edits.
            backgroundWorker.RunWorkerAsync();

            // SetCode later casts Document.Language back to CSharpSyntaxLanguage, so a different
            // language here would make that cast throw.
            var language = new CSharpSyntaxLanguage();
            sourceEditor.Document.AutoCaseCorrectEnabled = true;
            sourceEditor.Document.Language = language;
            // Links parsing and completion in the document to the references and snippets held by
            // the resolver.
            sourceEditor.Document.LanguageData = dotNetProjectResolver;
            sourceEditor.Document.SemanticParsingEnabled = true;
            sourceEditor.Document.LexicalParsingEnabled = true;

            sourceEditor.BracketHighlightingVisible = true;
            sourceEditor.Document.Outlining.Mode = OutliningMode.Automatic;

            enableCtrl.Dock = DockStyle.Fill;
            enableCtrl.Enable += enableCtrl_Enable;
            Controls.Add(enableCtrl);
        }

        /// <summary>
        /// The text is assigned before the check, so blank input still replaces whatever the editor
        /// held.
        /// </summary>
        public void SetCode(String code)
        {
            sourceEditor.Document.Text = code;
            // Null, empty or whitespace-only code counts as automation being off: every toolbar
            // command is disabled and the enable overlay covers the editor until the user turns
            // automation on.
            if (String.IsNullOrWhiteSpace(code)) {
                foreach (BarCommand c in barManager1.Commands) {
                    c.Enabled = false;
                }
                enableCtrl.Visible = true;
                enableCtrl.BringToFront();
            }
            else {
                if (dotNetProjectResolver != null) {
                    // The base class is generated from the current project's source and
                    // destination data, so completion for members inherited from it reflects those
                    // two at the time SetCode runs; it is not reloaded when they change.
                    dotNetProjectResolver.SourceProjectContent.LoadForCode((CSharpSyntaxLanguage)sourceEditor.Document.Language, "AutomationBase.cs", ProjectAutomationGenerator.GetAutomationBaseClass(Project.Current.SourceData, Project.Current.DestData));
                }

                // Re-enables all commands, undoing the blank-code branch whenever real code is
                // set.
                foreach (BarCommand c in barManager1.Commands) {
                    c.Enabled = true;
                }
                enableCtrl.Visible = false;
            }
        }

        public String GetCode()
        {
            // Returns null only when there is no document; an editor that is shown but empty
            // returns its empty text.
            if (sourceEditor.Document != null) {
                return sourceEditor.Document.Text;
            }

            return null;
        }

        /// <summary>
        /// Adds a reference for completion. Assemblies the resolver cannot handle are silently
        /// ignored, as in LoadAssembiles.
        /// </summary>
        public void LoadAssemby(Assembly assembly)
        {
            try {
                dotNetProjectResolver.AddExternalReference(assembly);
            }
            catch (NotSupportedException) {
            }
        }

        /// <summary>
        /// The debugger steps over this method instead of into it.
        /// </summary>
        [DebuggerStepThrough]
        private void LoadAssembiles()
        {
            // Runs on the worker thread, before any assembly is added.
            dotNetProjectResolver.CodeSnippetFolders.Add(new CodeSnippetFolder("C#", Global.Instance.CSharpSnippetsFolder));

            // A snapshot of the assemblies loaded when the worker runs.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {

                // Assemblies whose full name starts with these prefixes are skipped, so completion
                // only offers types from the other assemblies loaded in the current AppDomain at
                // that moment; assemblies loaded later arrive only through LoadAssemby.
                if (assembly.FullName.StartsWith("ActiproSoftware", StringComparison.OrdinalIgnoreCase)) { continue; }
                if (assembly.FullName.StartsWith("SeriousBit", StringComparison.OrdinalIgnoreCase)) { continue; }
                if (assembly.FullName.StartsWith("Belverel.DataSync.Studio", StringComparison.OrdinalIgnoreCase)) { continue; }

                // An assembly the resolver cannot reflect over throws NotSupportedException; it is
                // skipped so one such assembly does not stop the loop.
                try {
                    dotNetProjectResolver.AddExternalReference(assembly);
                }
                catch (NotSupportedException) {
                }
            }
        }

        void barManager1_CommandClick(Object sender, BarCommandLinkEventArgs e)
        {
            // The switch cases match the category and name given to each BarButtonCommand in
            // InitializeComponent, joined by a dot, for example "Edit" and "Find" give
            // "Edit.Find".
            ExecuteCommandAction(e.Command.FullName);
        }

        /// <summary>
        /// Turning automation on hides the overlay and loads the default automation code; SetCode
        /// re-enables every command. If that resource were blank, SetCode would disable the commands
        /// again and show the overlay once more.
        /// </summary>
        private void enableCtrl_Enable(Object sender, EventArgs e)
        {
            ((Control)sender).Visible = false;

            SetCode(InternalResourceResolver.GetResourceAsString(Global.Instance.CSharpDefaultAutomationCodeFile));
        }

        /// <summary>
        /// A name that matches no case does nothing.
        /// </summary>
        private void ExecuteCommandAction(String name)
        {
            switch (name) {
                case "Edit.Uncomment":
                    // The edit commands act on SelectedView, the active pane of the split editor.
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
                    // One find dialog is created lazily and reused, so the search options persist
                    // between openings; Dispose releases it.
                    if (findReplaceForm == null) {
                        findReplaceForm = new FFindReplaceForm(sourceEditor, findReplaceOptions);
                    }

                    // The owner is set again on every Find so the dialog stays above the main
                    // form. This dereferences UIState, so the parameterless constructor, which
                    // leaves it null, cannot reach this branch safely.
                    findReplaceForm.Owner = UIState.MainForm as Form;

                    // Show is called only when the dialog is hidden; a dialog that is already open
                    // is just brought to the front.
                    if (findReplaceForm.Visible) {
                        findReplaceForm.Activate();
                    }
                    else {
                        findReplaceForm.Show();
                    }
                    break;
                case "Compile.Build":
                    // Validates the editor's current text directly, together with the project's
                    // current source and destination data.
                    ProjectAutomationCompileResult result = ProjectAutomationGenerator.ValidateAutomationCode(
                                                                Project.Current.SourceData,
                                                                Project.Current.DestData,
                                                                sourceEditor.Document.Text);

                    // The generated source is shown in the Output tab even when the build fails,
                    // so it can be compared with the errors listed in the dialog.
                    transformOutput1.SourceCodeEditor.Document.Text = result.SourceCode;

                    // A successful build shows no dialog; the only result then is the generated
                    // code in the Output tab.
                    if (!result.Valid) {
                        // The error dialog is modal to this control and is disposed once it
                        // closes.
                        using (var f = new FCompileError(result)) {
                            f.ShowDialog(this);
                        }
                    }
                    
                    break;
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            // Everything in this branch runs only on an explicit Dispose, not from a finalizer.
            if (disposing) {
                // Cache pruning runs after the resolver is disposed. An IOException from either
                // step is swallowed so the rest of the control still gets disposed.
                try {
                    dotNetProjectResolver.Dispose();
                    dotNetProjectResolver.PruneCache();
                }
                catch (IOException) {
                }

                // components holds barManager1, which was constructed with this container, so the
                // toolbar is released here.
                if (components != null) {
                    components.Dispose();
                }
                
                if (findReplaceForm != null) {
                    findReplaceForm.Dispose();
                    // Cleared so that a second Dispose call skips the dialog.
                    findReplaceForm = null;
                }

                if (findReplaceOptions != null) {
                    findReplaceOptions.Dispose();
                    findReplaceOptions = null;
                }
            }
            // Always called, whatever the value of disposing.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs on a thread-pool thread. Any exception other than the NotSupportedException caught
        /// in LoadAssembiles is captured by BackgroundWorker and does not reach the UI thread
        /// directly.
        /// </summary>
        private void backgroundWorker_DoWork(System.Object sender, DoWorkEventArgs e)
        {
            LoadAssembiles();
        }

#region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ActiproSoftware.UIStudio.Bar.BarButtonCommand barButtonCommand9 = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Compile", "Build", "Build", -1);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutomationWindow));
            ActiproSoftware.UIStudio.Bar.BarButtonCommand barButtonCommand10 = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "Comment", "Comment", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand barButtonCommand11 = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "Uncomment", "Uncomment", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand barButtonCommand12 = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "IncreaseIndent", "Increase Indent", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand barButtonCommand14 = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "DecreaseIndent", "Decrease Indent", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand barButtonCommand16 = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Edit", "Find", "Find && Replace", -1);
            ActiproSoftware.UIStudio.Bar.DockableToolBar dockableToolBar3 = new ActiproSoftware.UIStudio.Bar.DockableToolBar("Main Menu");
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink25 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand9);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink26 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand10);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink27 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand11);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink29 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand14);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink31 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand12);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink33 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand16);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink4 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand9);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink5 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand10);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink6 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand11);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink7 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand14);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink8 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand12);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink16 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand16);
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
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.transformOutput1 = new Belverel.DataSync.Studio.Controls.TransformOutput();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabStrip1)).BeginInit();
            this.tabStrip1.SuspendLayout();
            this.tabStripPage1.SuspendLayout();
            this.tabStripPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // barButtonCommand9
            // 
            barButtonCommand9.Image = ((System.Drawing.Image)(resources.GetObject("compileBuildBarButtonCommand.Image")));
            barButtonCommand9.Text = "Build";
            // 
            // barButtonCommand10
            // 
            barButtonCommand10.Image = ((System.Drawing.Image)(resources.GetObject("editCommentBarButtonCommand.Image")));
            barButtonCommand10.Text = "Comment";
            // 
            // barButtonCommand11
            // 
            barButtonCommand11.Image = ((System.Drawing.Image)(resources.GetObject("editUncommentBarButtonCommand.Image")));
            barButtonCommand11.Text = "Uncomment";
            // 
            // barButtonCommand12
            // 
            barButtonCommand12.Image = ((System.Drawing.Image)(resources.GetObject("editIncreaseIndentBarButtonCommand.Image")));
            barButtonCommand12.Text = "Increase Indent";
            // 
            // barButtonCommand14
            // 
            barButtonCommand14.Image = ((System.Drawing.Image)(resources.GetObject("editDecreaseIndentBarButtonCommand.Image")));
            barButtonCommand14.Text = "Decrease Indent";
            // 
            // barButtonCommand16
            // 
            barButtonCommand16.Image = ((System.Drawing.Image)(resources.GetObject("editFindBarButtonCommand.Image")));
            barButtonCommand16.Text = "Find && Replace";
            // 
            // barManager1
            // 
            this.barManager1.Commands.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommand[] {
            barButtonCommand9,
            barButtonCommand10,
            barButtonCommand11,
            barButtonCommand12,
            barButtonCommand14,
            barButtonCommand16});
            this.barManager1.CustomizeEnabled = false;
            // 
            // dockableToolBar3
            // 
            dockableToolBar3.Active = true;
            dockableToolBar3.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            dockableToolBar3.CanDockHostBottom = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            dockableToolBar3.CanDockHostLeft = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            dockableToolBar3.CanDockHostRight = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            dockableToolBar3.CanDrag = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            dockableToolBar3.CanFloat = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            barButtonLink25.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink26.BeginAGroup = true;
            barButtonLink33.BeginAGroup = true;
            barButtonLink33.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            dockableToolBar3.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
            barButtonLink25,
            barButtonLink26,
            barButtonLink27,
            barButtonLink29,
            barButtonLink31,
            barButtonLink33});
            barButtonLink4.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink5.BeginAGroup = true;
            barButtonLink16.BeginAGroup = true;
            barButtonLink16.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            dockableToolBar3.DefaultCommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
            barButtonLink4,
            barButtonLink5,
            barButtonLink6,
            barButtonLink7,
            barButtonLink8,
            barButtonLink16});
            dockableToolBar3.DockedRow = 0;
            dockableToolBar3.HasOptionsButton = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            dockableToolBar3.RequiresFullRow = true;
            this.barManager1.DockableToolBars.Add(dockableToolBar3);
            this.barManager1.HostContainerControl = this;
            // 
            // barDockArea1
            // 
            this.barDockArea1.BarManager = this.barManager1;
            this.barDockArea1.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockArea1.Location = new System.Drawing.Point(0, 25);
            this.barDockArea1.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.barDockArea1.Name = "barDockArea1";
            this.barDockArea1.Size = new System.Drawing.Size(0, 829);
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
            this.barDockArea2.Size = new System.Drawing.Size(1181, 25);
            this.barDockArea2.TabIndex = 2;
            this.barDockArea2.TabStop = false;
            // 
            // barDockArea3
            // 
            this.barDockArea3.BarManager = this.barManager1;
            this.barDockArea3.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockArea3.Location = new System.Drawing.Point(1181, 25);
            this.barDockArea3.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.barDockArea3.Name = "barDockArea3";
            this.barDockArea3.Size = new System.Drawing.Size(0, 829);
            this.barDockArea3.TabIndex = 3;
            this.barDockArea3.TabStop = false;
            // 
            // barDockArea4
            // 
            this.barDockArea4.BarManager = this.barManager1;
            this.barDockArea4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockArea4.Location = new System.Drawing.Point(0, 854);
            this.barDockArea4.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.barDockArea4.Name = "barDockArea4";
            this.barDockArea4.Size = new System.Drawing.Size(1181, 0);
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
            this.tabStrip1.Size = new System.Drawing.Size(1181, 829);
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
            this.tabStripPage1.Size = new System.Drawing.Size(1159, 827);
            this.tabStripPage1.TabIndex = 0;
            this.tabStripPage1.Text = "Source Code";
            // 
            // sourceEditor
            // 
            this.sourceEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sourceEditor.Document = document1;
            this.sourceEditor.Font = new System.Drawing.Font("Consolas", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sourceEditor.IndicatorMarginVisible = false;
            this.sourceEditor.Location = new System.Drawing.Point(0, 37);
            this.sourceEditor.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.sourceEditor.Name = "sourceEditor";
            this.sourceEditor.Size = new System.Drawing.Size(1159, 790);
            this.sourceEditor.SplitType = ActiproSoftware.SyntaxEditor.SyntaxEditorSplitType.DualHorizontal;
            this.sourceEditor.TabIndex = 1;
            // 
            // typeMemberDropDownList1
            // 
            this.typeMemberDropDownList1.Dock = System.Windows.Forms.DockStyle.Top;
            this.typeMemberDropDownList1.Location = new System.Drawing.Point(0, 0);
            this.typeMemberDropDownList1.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.typeMemberDropDownList1.Name = "typeMemberDropDownList1";
            this.typeMemberDropDownList1.Size = new System.Drawing.Size(1159, 37);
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
            this.tabStripPage2.Size = new System.Drawing.Size(1159, 827);
            this.tabStripPage2.TabIndex = 1;
            this.tabStripPage2.Text = "Output";
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            // 
            // transformOutput1
            // 
            this.transformOutput1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.transformOutput1.Location = new System.Drawing.Point(0, 0);
            this.transformOutput1.Margin = new System.Windows.Forms.Padding(8, 10, 8, 10);
            this.transformOutput1.Name = "transformOutput1";
            this.transformOutput1.Size = new System.Drawing.Size(1159, 827);
            this.transformOutput1.TabIndex = 0;
            // 
            // AutomationWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabStrip1);
            this.Controls.Add(this.barDockArea3);
            this.Controls.Add(this.barDockArea1);
            this.Controls.Add(this.barDockArea4);
            this.Controls.Add(this.barDockArea2);
            this.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.Name = "AutomationWindow";
            this.Size = new System.Drawing.Size(1181, 854);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabStrip1)).EndInit();
            this.tabStrip1.ResumeLayout(false);
            this.tabStripPage1.ResumeLayout(false);
            this.tabStripPage2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

#endregion

        /// <summary>
        /// Container created in InitializeComponent; Dispose releases it and the components
        /// registered with it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ActiproSoftware.UIStudio.Bar.BarManager barManager1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea3;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea4;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea2;
        private ActiproSoftware.UIStudio.TabStrip.TabStrip tabStrip1;
        private ActiproSoftware.UIStudio.TabStrip.TabStripPage tabStripPage1;
        /// <summary>
        /// The editor whose Document holds the automation code that SetCode, GetCode and Build read
        /// and write.
        /// </summary>
        private ActiproSoftware.SyntaxEditor.SyntaxEditor sourceEditor;
        private ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom.TypeMemberDropDownList typeMemberDropDownList1;
        private ActiproSoftware.UIStudio.TabStrip.TabStripPage tabStripPage2;
        /// <summary>
        /// Its SourceCodeEditor receives the generated source after each Build.
        /// </summary>
        private TransformOutput transformOutput1;
        /// <summary>
        /// Started once in SetUp; its only handler is backgroundWorker_DoWork.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker;
    }
}
