/*
 * Lets the user edit a reader's filter expression as C# with completion, and checks it by
 * compiling it together with the project's transform code. The constructor sets up a C# language
 * service and, on a background task, gives its project assembly a reference to the ProductInfo
 * assembly along with generated base class source. Validate and OK both copy the edited filter
 * onto the source or destination reader held by SyncSettings, run DataTransform.Validate, and put
 * the earlier filter back in a finally block. Validate shows the result in a log viewer, while OK
 * closes the dialog only when compilation succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Languages.CSharp.Implementation;
using ActiproSoftware.Text.Languages.DotNet.Reflection;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor;
using ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

public sealed class ValidationDialog : Form {
    private CSharpSyntaxLanguage language;
    private IProjectAssembly projectAssembly;
    private string transformCode;
    private DataSchema dataSchema;
    private DataSchemaSide schemaSide;
    private IContainer components;
    private Button validateButton;
    private Label filterLabel;
    private Button okButton;
    private Button cancelButton;
    private SyntaxEditor editor;

    public ValidationDialog() {
        InitializeComponent();
        ApplyFormStyle();
    }

    public ValidationDialog(DataSchema schema, IDataSourceReader reader, string code) {
        InitializeComponent();
        ApplyFormStyle();
        SetSide(reader.Side);
        language = new CSharpSyntaxLanguage();
        // Replaces the C# completion provider with FilteringCompletionProvider for this editor's
        // language.
        language.RegisterService<CSharpCompletionProvider>(new FilteringCompletionProvider());
        projectAssembly = language.GetService<IProjectAssembly>();
        // A null or empty transform code is replaced by a resource text from ResourceResolver; the
        // result is what both validation paths compile.
        if (string.IsNullOrEmpty(code)) {
            code = ResourceResolver.GetResourceAsString(AppContext.o().m());
        }

        SetTransformCode(code);
        SetSchema(schema);
        // Runs off the UI thread so that queuing source for the language service does not hold up
        // the dialog.
        Task.Run(() => {
            projectAssembly.AssemblyReferences.Add(typeof(ProductInfo).Assembly);
            // For side A, both the generated base class and the transform code are queued. Any
            // other side gets only the target base class built from the destination reader.
            if (reader.Side == DataSchemaSide.A) {
                projectAssembly.SourceFiles.QueueCode(language, StringLookup.o(-85478452),
                    DataTransform.GetTransformBaseClass(schema, SyncSettings.GetInstance().GetSourceReader(), SyncSettings.GetInstance().GetDestinationReader(), SyncSettings.GetInstance().GetCalculatedColumns()));
                projectAssembly.SourceFiles.QueueCode(language, StringLookup.o(-85478625), code);
            }
            else
                projectAssembly.SourceFiles.QueueCode(language, StringLookup.o(-85478452),
                    DataTransform.GetTransformTargetBaseClass(schema, SyncSettings.GetInstance().GetDestinationReader()));
        });
        editor.Document.FileName = StringLookup.o(-85485850);
        editor.Document.Language = language;
        // The header and footer text surround the edited filter in the document, giving the C#
        // parser the code around it without showing that code in the editor.
        editor.Document.SetHeaderAndFooterText(GetHeaderText(), GetFooterText());
        editor.DocumentTextChanged += OnDocumentTextChanged;
        // Starts from the filter currently on the reader passed in, not from the transform code.
        SetCode(reader.FilterExpression);
    }

    public string GetCode() {
        return editor.Text;
    }

    public void SetCode(string value) {
        editor.Text = value;
    }

    public string GetTransformCode() {
        return transformCode;
    }

    public void SetTransformCode(string value) {
        transformCode = value;
    }

    public DataSchema GetSchema() {
        return dataSchema;
    }

    public void SetSchema(DataSchema value) {
        dataSchema = value;
    }

    public DataSchemaSide GetSide() {
        return schemaSide;
    }

    public void SetSide(DataSchemaSide value) {
        schemaSide = value;
    }

    public void ApplyFormStyle() {
        FormStyler.o(this);
        FormStyler.r(this);
    }

    private void OnDocumentTextChanged(object sender, EditorSnapshotChangedEventArgs e) {
        // Opens completion only when a word begins by typing and no completion session is already
        // open, so sessions are not stacked.
        if (e.IsTypedWordStart && !editor.IntelliPrompt.Sessions.Contains(IntelliPromptSessionTypes.Completion))
            editor.ActiveView.IntelliPrompt.RequestCompletionSession();
    }

    private void OnCancelClick(object sender, EventArgs e) {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    /// <summary>
    /// The edited filter sits on the reader only while validation runs; the finally block puts the
    /// previous filter back.
    /// </summary>
    private void OnOkClick(object sender, EventArgs e) {
        string message;
        IDataSourceReader readerA = SyncSettings.GetInstance().GetSourceReader();
        var readerB = SyncSettings.GetInstance().GetDestinationReader();

        string previousFilter;
        DataTransformCompileResult result;
        ICollection<DataLookup> lookups = SyncSettings.GetInstance().GetLookups();

        // Any side other than A is treated as B when the old filter is saved, while the
        // assignments and restores below act only on A or B.
        previousFilter = GetSide() == DataSchemaSide.A ? readerA.FilterExpression : readerB.FilterExpression;

        try {
            // The filter must be on the reader during Validate, because the options pass the
            // readers rather than the filter text.
            if (GetSide() == DataSchemaSide.A)
                readerA.FilterExpression = GetCode();
            else if (GetSide() == DataSchemaSide.B) readerB.FilterExpression = GetCode();

            result = DataTransform.Validate(new DataTransform.ValidateTransformCodeOptions {
                Properties = SyncSettings.GetInstance().GetProjectProperties(), SourceSchema = GetSchema().ToNonLookupDynamicMap(), TargetSchema = GetSchema(),
                CalculatedColumns = SyncSettings.GetInstance().GetCalculatedColumns(), Lookups = lookups, ReaderA = readerA, ReaderB = readerB, TransformCode = GetTransformCode(),
                Trace = new ProjectTraceWriter()
            }, GetSide());

            // On failure, each compiler error text is appended after a separator string. The
            // return leaves the dialog open, and the finally block still restores the filter.
            if (!result.Valid) {
                message = string.Format(StringLookup.o(-85485880));
                message += StringLookup.o(-85480665);
                foreach (var error in result.Errors) message = message + StringLookup.o(-85480650) + error.ErrorText;

                MessageBox.Show(message, StringLookup.o(-85485916), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }
        finally {
            // Runs on success, on failure and on exceptions, so a throwing Validate cannot leave
            // the draft filter on the shared reader.
            if (GetSide() == DataSchemaSide.A)
                readerA.FilterExpression = previousFilter;
            else if (GetSide() == DataSchemaSide.B) readerB.FilterExpression = previousFilter;
        }
    }

    /// <summary>
    /// Builds the hidden text that precedes the filter; GetFooterText supplies the text that
    /// follows it, ending with a newline.
    /// </summary>
    private string GetHeaderText() {
        var builder = new StringBuilder(StringLookup.o(-85479995));
        builder.AppendLine();
        builder.AppendLine(StringLookup.o(-85461439));
        builder.AppendLine(StringLookup.o(-85480011));
        builder.AppendLine(StringLookup.o(-85480063));
        builder.AppendLine(StringLookup.o(-85461439));
        builder.AppendFormat(StringLookup.o(-85485942));
        return builder.ToString();
    }

    private string GetFooterText() {
        return StringLookup.o(-85485769) + Environment.NewLine;
    }

    /// <summary>
    /// Validates in the same way as OK but always shows the result, adds a success line when the
    /// filter is valid, and never closes the dialog.
    /// </summary>
    private void OnValidateClick(object sender, EventArgs e) {
        IDataSourceReader readerA = SyncSettings.GetInstance().GetSourceReader();
        var readerB = SyncSettings.GetInstance().GetDestinationReader();

        DataTransformCompileResult result;
        LogViewerForm viewer;

        string previousFilter;
        ICollection<DataLookup> lookups = SyncSettings.GetInstance().GetLookups();

        previousFilter = GetSide() == DataSchemaSide.A ? readerA.FilterExpression : readerB.FilterExpression;

        try {
            if (GetSide() == DataSchemaSide.A)
                readerA.FilterExpression = GetCode();
            else if (GetSide() == DataSchemaSide.B) readerB.FilterExpression = GetCode();

            result = DataTransform.Validate(new DataTransform.ValidateTransformCodeOptions {
                Properties = SyncSettings.GetInstance().GetProjectProperties(), SourceSchema = GetSchema().ToNonLookupDynamicMap(), TargetSchema = GetSchema(),
                CalculatedColumns = SyncSettings.GetInstance().GetCalculatedColumns(), Lookups = lookups, ReaderA = readerA, ReaderB = readerB, TransformCode = GetTransformCode(),
                Trace = new ProjectTraceWriter()
            }, GetSide());

            // The success line is added to the result's messages so the viewer has an entry to
            // show for a valid filter.
            if (result.Valid) result.Messages.Add(StringLookup.o(-85480511));

            viewer = new LogViewerForm(result) { Text = StringLookup.o(-85480548) };

            try {
                viewer.ShowDialog(this);
            }
            finally {
                // The viewer is disposed after its modal run, since ShowDialog does not dispose
                // the form.
                if (viewer != null) ((IDisposable)viewer).Dispose();
            }
        }
        finally {
            if (GetSide() == DataSchemaSide.A)
                readerA.FilterExpression = previousFilter;
            else if (GetSide() == DataSchemaSide.B) readerB.FilterExpression = previousFilter;
        }
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent() {
        validateButton = new Button();
        filterLabel = new Label();
        okButton = new Button();
        cancelButton = new Button();
        editor = new SyntaxEditor();
        SuspendLayout();
        validateButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        validateButton.Location = new Point(12, 137);
        validateButton.Name = StringLookup.o(-85481227);
        validateButton.Size = new Size(75, 23);
        validateButton.TabIndex = 13;
        validateButton.Text = StringLookup.o(-85472188);
        validateButton.UseVisualStyleBackColor = true;
        validateButton.Click += OnValidateClick;
        filterLabel.AutoSize = true;
        filterLabel.Location = new Point(14, 15);
        filterLabel.Name = StringLookup.o(-85472152);
        filterLabel.Size = new Size(86, 13);
        filterLabel.TabIndex = 16;
        filterLabel.Text = StringLookup.o(-85485813);
        okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        okButton.Location = new Point(277, 137);
        okButton.Name = StringLookup.o(-85479081);
        okButton.Size = new Size(75, 23);
        okButton.TabIndex = 14;
        okButton.Text = StringLookup.o(-85479132);
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OnOkClick;
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(367, 137);
        cancelButton.Name = StringLookup.o(-85479908);
        cancelButton.Size = new Size(75, 23);
        cancelButton.TabIndex = 15;
        cancelButton.Text = StringLookup.o(-85479703);
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += OnCancelClick;
        editor.AllowDrop = true;
        editor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        editor.CanSplitHorizontally = false;
        editor.Font = new Font(StringLookup.o(-85472545), 10f, FontStyle.Regular, GraphicsUnit.Point, 0);
        editor.Location = new Point(12, 47);
        editor.Name = StringLookup.o(-85472596);
        editor.Size = new Size(430, 72);
        editor.TabIndex = 12;
        AutoScaleDimensions = new SizeF(6, 13);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(455, 172);
        Controls.Add(validateButton);
        Controls.Add(filterLabel);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        Controls.Add(editor);
        Margin = new Padding(2);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = StringLookup.o(-85485806);
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = StringLookup.o(-85485574);
        ResumeLayout(false);
        PerformLayout();
    }
}
