/*
 * Supplies the WinForms pieces used to edit steps and show failures. SaveSolutionControl is a
 * title-only panel whose SaveChanges does nothing. CmdStepEditorControl copies a CmdStepHandler's
 * program, arguments, working folder and hidden-window flag into its fields when it is built, and
 * writes them back only when the host calls SaveChanges. ErrorDetailsForm shows either a wrapped
 * exception or a log item, loading an embedded XML language definition into a syntax editor, and
 * can save the editor text to a file. PlaceholderControl is a banner page that moves its wizard to
 * the next page when the user goes forward.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using Belverel.DataSync;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

/// <summary>
/// SaveSolutionControl
/// </summary>
internal sealed class SaveSolutionControl : StepHandlerControl
{
    private IContainer components;
    private Label labelTitle;

    // <summary>
    // Initializes a new instance of the <see cref="T:SaveSolutionControl"/> class.
    // </summary>
    public SaveSolutionControl()
    {
        InitializeComponent();
    }

    // <summary>
    // Initializes a new instance of the <see cref="T:SaveSolutionControl"/> class.
    // </summary>
    // <param name="stepHandler">The step handler.</param>
    public SaveSolutionControl(SaveSolutionStepHandler stepHandler)
    {
        InitializeComponent();
        
        // Fills the host panel; the parameterless constructor skips this and keeps the designer
        // size of 287 by 69.
        Dock = DockStyle.Fill;           
    }

    // <summary>
    // Saves any changes made by the StepHandlerControl.
    // </summary>
    public override void SaveChanges(IStepHandler stepHandler)
    {
    }

    /// <summary>
    /// The container is released only when disposing is true, meaning it was called from Dispose
    /// and not from a finalizer; base.Dispose then releases the child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Layout is suspended while the label is configured and resumed afterwards, so the layout pass
    /// runs once with the final sizes.
    /// </summary>
    private void InitializeComponent()
    {
        this.labelTitle = new Label();
        this.SuspendLayout();
        // 
        // labelTitle
        // 
        this.labelTitle.AutoSize = true;
        this.labelTitle.Font = new Font(ResourceStrings.GetString(-1051503237), 11.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.labelTitle.Location = new Point(19, 20);
        this.labelTitle.Name = ResourceStrings.GetString(-1051499098);
        this.labelTitle.Size = new Size(183, 20);
        this.labelTitle.TabIndex = 35;
        this.labelTitle.Text = ResourceStrings.GetString(-1051508314);
        // 
        // SaveSolutionControl
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.labelTitle);
        this.Name = ResourceStrings.GetString(-1051508282);
        this.Size = new Size(287, 69);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}

/// <summary>
/// ErrorDetailsForm
/// </summary>
public sealed class ErrorDetailsForm : Form
{
    private IContainer components;
    private Button button1;
    private Label labelException;
    private TextBox textBoxMessage;
    private Label labelMethod;
    private TextBox textBoxMethod;
    private ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor syntaxEditorException;
    private Label labelDetails;
    private Button button2;

    // <summary>
    // Initializes a new instance of the <see cref="T:ErrorDetailsForm"/> class.
    // </summary>
    public ErrorDetailsForm()
    {
        InitializeComponent();
    }

    // <summary>
    // Initializes a new instance of the <see cref="T:ErrorDetailsForm"/> class.
    // </summary>
    // <param name="exception">The exception.</param>
    public ErrorDetailsForm(ExceptionWrapper<System.Exception> exception)
        : this()
    {
        // Chains to this() so the controls exist before LoadException writes into them.
        LoadException(exception);
    }

    // <summary>
    // Initializes a new instance of the <see cref="T:ErrorDetailsForm"/> class.
    // </summary>
    // <param name="item">The item.</param>
    public ErrorDetailsForm(LogItem item)
        : this()
    {
        LoadException(item);
    }

    // <summary>
    // Loads the exception.
    // </summary>
    // <param name="exception">The exception.</param>
    private void LoadException(ExceptionWrapper<System.Exception> exception)
    {
        // Styling is applied before the null check, so a form given a null wrapper still looks
        // like the other dialogs but keeps its designer texts.
        FormHelper.ConfigureDialogStyle(this);

        FormHelper.ApplyMenuFontToForm(this);

        if (exception != null)
        {
            Text = exception.Title;
            labelException.Text = exception.Title;
            textBoxMessage.Text = exception.Message;
            textBoxMethod.Text = exception.Method;

            SyntaxLanguageDefinitionSerializer serializer = new SyntaxLanguageDefinitionSerializer();

            // The definition is read from the assembly's embedded resources again on every load;
            // it gives the editor XML colouring for the exception text.
            System.IO.Stream xmlDefStream = this.GetType().Assembly.GetManifestResourceStream("Belverel.DataSync.Run.Content.whatever.Format.Xml.xml");

            syntaxEditorException.Document.Language = serializer.LoadFromStream(xmlDefStream);
            // The exception's XML form goes into the editor, while the plain message and method
            // fill the read-only boxes above it.
            syntaxEditorException.Text = exception.ExceptionXml;
        }
    }

    // <summary>
    // Loads the exception.
    // </summary>
    // <param name="item">The item.</param>
    private void LoadException(LogItem item)
    {
        FormHelper.ConfigureDialogStyle(this);

        FormHelper.ApplyMenuFontToForm(this);

        if (item != null)
        {
            Text = item.Title;
            labelException.Text = item.Title;
            textBoxMessage.Text = item.Message;
            // A log item has no method, so its step name goes into the method box and its trace
            // into the editor.
            textBoxMethod.Text = item.StepName;

            SyntaxLanguageDefinitionSerializer serializer = new SyntaxLanguageDefinitionSerializer();

            System.IO.Stream xmlDefStream = this.GetType().Assembly.GetManifestResourceStream("Belverel.DataSync.Run.Content.whatever.Format.Xml.xml");

            syntaxEditorException.Document.Language = serializer.LoadFromStream(xmlDefStream);
            syntaxEditorException.Text = item.Trace;
        }
    }

    // <summary>
    // Buttons the 1 click.
    // </summary>
    // <param name="sender">The sender.</param>
    // <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void button1_Click(object sender, EventArgs e)
    {
        // DialogResult is set before Close so that the ShowDialog caller receives OK.
        DialogResult = DialogResult.OK;
        Close();
    }

    // <summary>
    // Buttons the 2 click.
    // </summary>
    // <param name="sender">The sender.</param>
    // <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void button2_Click(object sender, EventArgs e)
    {
        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
        {
            saveFileDialog.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
            // Suggested name is the shown title, then " @ ", then the local time as
            // yyyy-MM-dd_HH.mm.ss, then ".txt". The title comes from the label, so it is whatever
            // LoadException put there.
            saveFileDialog.FileName = labelException.Text + " @ " + System.DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss") + ".txt";
            saveFileDialog.CheckPathExists = true;
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // Only the editor document is written, with CR+LF line endings; the message and
                // method boxes are not part of the file.
                syntaxEditorException.Document.SaveFile(saveFileDialog.FileName, ActiproSoftware.Text.LineTerminator.CarriageReturnNewline);
            }
        }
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
        this.button1 = new Button();
        this.labelException = new Label();
        this.textBoxMessage = new TextBox();
        this.labelMethod = new Label();
        this.textBoxMethod = new TextBox();
        this.syntaxEditorException = new ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor();
        this.labelDetails = new Label();
        this.button2 = new Button();
        this.SuspendLayout();
        // 
        // button1
        // 
        this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.button1.Location = new Point(662, 371);
        this.button1.Name = ResourceStrings.GetString(-1051498876);
        this.button1.Size = new Size(75, 23);
        this.button1.TabIndex = 3;
        this.button1.Text = ResourceStrings.GetString(-1051498588);
        this.button1.UseVisualStyleBackColor = true;
        this.button1.Click += new EventHandler(this.button1_Click);
        // 
        // labelException
        // 
        this.labelException.AutoSize = true;
        this.labelException.ForeColor = Color.Red;
        this.labelException.Location = new Point(19, 15);
        this.labelException.Name = ResourceStrings.GetString(-1051498544);
        this.labelException.Size = new Size(133, 13);
        this.labelException.TabIndex = 6;
        this.labelException.Text = ResourceStrings.GetString(-1051498553);
        // 
        // textBoxMessage
        // 
        this.textBoxMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.textBoxMessage.Location = new Point(22, 43);
        this.textBoxMessage.Name = ResourceStrings.GetString(-1051498521);
        this.textBoxMessage.ReadOnly = true;
        this.textBoxMessage.Size = new Size(715, 20);
        this.textBoxMessage.TabIndex = 7;
        // 
        // labelMethod
        // 
        this.labelMethod.AutoSize = true;
        this.labelMethod.Location = new Point(19, 88);
        this.labelMethod.Name = ResourceStrings.GetString(-1051500533);
        this.labelMethod.Size = new Size(100, 13);
        this.labelMethod.TabIndex = 8;
        this.labelMethod.Text = ResourceStrings.GetString(-1051500489);
        // 
        // textBoxMethod
        // 
        this.textBoxMethod.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.textBoxMethod.Location = new Point(147, 85);
        this.textBoxMethod.Name = ResourceStrings.GetString(-1051500463);
        this.textBoxMethod.ReadOnly = true;
        this.textBoxMethod.Size = new Size(590, 20);
        this.textBoxMethod.TabIndex = 9;
        // 
        // syntaxEditorException
        // 
        this.syntaxEditorException.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.syntaxEditorException.Font = new Font(ResourceStrings.GetString(-1051493854), 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.syntaxEditorException.Location = new Point(22, 154);
        this.syntaxEditorException.Name = ResourceStrings.GetString(-1051500480);
        this.syntaxEditorException.Size = new Size(715, 196);
        this.syntaxEditorException.TabIndex = 10;
        // 
        // labelDetails
        // 
        this.labelDetails.AutoSize = true;
        this.labelDetails.Location = new Point(19, 125);
        this.labelDetails.Name = ResourceStrings.GetString(-1051500425);
        this.labelDetails.Size = new Size(67, 13);
        this.labelDetails.TabIndex = 11;
        this.labelDetails.Text = ResourceStrings.GetString(-1051500387);
        // 
        // button2
        // 
        this.button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.button2.Location = new Point(534, 371);
        this.button2.Name = ResourceStrings.GetString(-1051500416);
        this.button2.Size = new Size(107, 23);
        this.button2.TabIndex = 12;
        this.button2.Text = ResourceStrings.GetString(-1051500376);
        this.button2.UseVisualStyleBackColor = true;
        this.button2.Click += new EventHandler(this.button2_Click);
        // 
        // ErrorDetailsForm
        // 
        this.AcceptButton = this.button1;
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(759, 419);
        this.Controls.Add(this.button2);
        this.Controls.Add(this.labelDetails);
        this.Controls.Add(this.syntaxEditorException);
        this.Controls.Add(this.textBoxMethod);
        this.Controls.Add(this.labelMethod);
        this.Controls.Add(this.textBoxMessage);
        this.Controls.Add(this.labelException);
        this.Controls.Add(this.button1);
        this.Name = ResourceStrings.GetString(-1051500324);
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = ResourceStrings.GetString(-1051500296);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}

/// <summary>
/// CmdStepEditorControl
/// </summary>
internal sealed class CmdStepEditorControl : StepHandlerControl
{
    private IContainer components;
    private Label labelTitle;
    private Label labelWorkingDir;
    private Label labelParameters;
    private TextBox textWorkingDir;
    private TextBox textParameters;
    private Label labelMethod;
    private TextBox textMethod;
    private CheckBox checkHiddenWindow;
    private Button buttonMethodBrowse;
    private Button buttonWorkingDirBrowse;
    private Button buttonTeamsDts;
    private Button buttonLinkedServerLoad;

    // <summary>
    // Initializes a new instance of the <see cref="T:CmdStepEditorControl"/> class.
    // </summary>
    public CmdStepEditorControl()
    {
        InitializeComponent();
    }

    // <summary>
    // Initializes a new instance of the <see cref="T:CmdStepEditorControl"/> class.
    // </summary>
    // <param name="handler">The handler.</param>
    public CmdStepEditorControl(CmdStepHandler handler)
    {
        InitializeComponent();
        
        // The handler is not kept; the host must pass a step to SaveChanges later for these edits
        // to take effect.
        textMethod.Text = handler.Program;
        textParameters.Text = handler.Arguments;
        textWorkingDir.Text = handler.WorkDir;
        checkHiddenWindow.Checked = handler.HiddenWindow;
        Dock = DockStyle.Fill;
    }

    // <summary>
    // Saves any changes made by the StepHandlerControl.
    // </summary>
    // <param name="step">The step.</param>
    public override void SaveChanges(IStepHandler step)
    {
        // Pick up the changes and apply them to the step.
        if (step is CmdStepHandler)
        {
            // Only reached after the type check above; any other handler type is left unchanged
            // and no error is raised.
            CmdStepHandler handler = (CmdStepHandler)step;
            handler.Program = textMethod.Text;
            handler.Arguments = textParameters.Text;
            handler.WorkDir = textWorkingDir.Text;
            handler.HiddenWindow = checkHiddenWindow.Checked;
        }
    }

    // <summary>
    // Buttons the method browse click.
    // </summary>
    // <param name="sender">The sender.</param>
    // <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void buttonMethodBrowse_Click(object sender, EventArgs e)
    {
        using (OpenFileDialog openFileDialog = new OpenFileDialog())
        {
            openFileDialog.Filter = "Executables (*.exe)|*.exe|Batch Files (*.bat,*.cmd)|*.bat;*.cmd|All Files (*.*)|*.*";
            // Stops a path to a file that does not exist from being accepted; the three filter
            // entries default to executables.
            openFileDialog.CheckFileExists = true;

            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                textMethod.Text = openFileDialog.FileName;
            }
        }
    }

    // <summary>
    // Buttons the working dir browse click.
    // </summary>
    // <param name="sender">The sender.</param>
    // <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void buttonWorkingDirBrowse_Click(object sender, EventArgs e)
    {
        using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
        {
            // Browsing starts from the folder already typed, so repeated browsing continues from
            // the last choice.
            folderBrowserDialog.SelectedPath = textWorkingDir.Text;
            folderBrowserDialog.ShowNewFolderButton = true;
            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                textWorkingDir.Text = folderBrowserDialog.SelectedPath;
            }
        }
    }

    // <summary>
    // Buttons the teams dts load click.
    // </summary>
    // <param name="sender">The sender.</param>
    // <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void buttonTeamsDts_Click(object sender, EventArgs e)
    {
        // Presets overwrite the program and the whole argument line without asking; /C makes cmd
        // run the command and then exit. The working folder and hidden-window flag are left as
        // they were.
        textMethod.Text = "cmd";
        textParameters.Text = @"/C dtlauncher.exe /F ""runer.dtexec"" /CONN ""Dynamics CRM and CRM Sync Entity Data"";""servername=server;orgname=orgname;authtype=AD;username=domain\username;password=secret"" /CONN ""MSOLAZURGGDSTORE"";""Data Source=localhost\SQLEXPRESS;Initial Catalog=DATASTORE;Integrated Security=SSPI;"" /REPORTING EWP";
    }

    // <summary>
    // Buttons the linked server load click.
    // </summary>
    // <param name="sender">The sender.</param>
    // <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void buttonLinkedServerLoad_Click(object sender, EventArgs e)
    {
        // Same overwrite as the other preset, with a different package file and a single
        // connection.
        textMethod.Text = "cmd";
        textParameters.Text = @"/C dtlauncher.exe /F ""runworkflow_RemoteExec.dtsx"" /CONN ""LinkedServer"";""server=server;orgname=orgname;authtype=AD;username=domain\username;password=secret"" /REPORTING EWP";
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
        this.labelTitle = new Label();
        this.labelWorkingDir = new Label();
        this.labelParameters = new Label();
        this.textWorkingDir = new TextBox();
        this.textParameters = new TextBox();
        this.labelMethod = new Label();
        this.textMethod = new TextBox();
        this.checkHiddenWindow = new CheckBox();
        this.buttonMethodBrowse = new Button();
        this.buttonWorkingDirBrowse = new Button();
        this.buttonLinkedServerLoad = new Button();
        this.buttonTeamsDts = new Button();
        this.SuspendLayout();
        // 
        // labelTitle
        // 
        this.labelTitle.AutoSize = true;
        this.labelTitle.Font = new Font(ResourceStrings.GetString(-1051503237), 11.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.labelTitle.Location = new Point(13, 11);
        this.labelTitle.Name = ResourceStrings.GetString(-1051499098);
        this.labelTitle.Size = new Size(172, 20);
        this.labelTitle.TabIndex = 9;
        this.labelTitle.Text = ResourceStrings.GetString(-1051503261);
        // 
        // labelWorkingDir
        // 
        this.labelWorkingDir.AutoSize = true;
        this.labelWorkingDir.Location = new Point(14, 179);
        this.labelWorkingDir.Name = ResourceStrings.GetString(-1051498947);
        this.labelWorkingDir.Size = new Size(95, 13);
        this.labelWorkingDir.TabIndex = 5;
        this.labelWorkingDir.Text = ResourceStrings.GetString(-1051503218);
        this.labelWorkingDir.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // labelParameters
        // 
        this.labelParameters.AutoSize = true;
        this.labelParameters.Location = new Point(14, 136);
        this.labelParameters.Name = ResourceStrings.GetString(-1051499093);
        this.labelParameters.Size = new Size(102, 13);
        this.labelParameters.TabIndex = 3;
        this.labelParameters.Text = ResourceStrings.GetString(-1051503191);
        this.labelParameters.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // textWorkingDir
        // 
        this.textWorkingDir.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.textWorkingDir.Location = new Point(17, 195);
        this.textWorkingDir.Name = ResourceStrings.GetString(-1051503152);
        this.textWorkingDir.Size = new Size(215, 20);
        this.textWorkingDir.TabIndex = 6;
        // 
        // textParameters
        // 
        this.textParameters.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.textParameters.Location = new Point(17, 152);
        this.textParameters.Name = ResourceStrings.GetString(-1051503166);
        this.textParameters.Size = new Size(257, 20);
        this.textParameters.TabIndex = 4;
        // 
        // labelMethod
        // 
        this.labelMethod.AutoSize = true;
        this.labelMethod.Location = new Point(14, 92);
        this.labelMethod.Name = ResourceStrings.GetString(-1051498871);
        this.labelMethod.Size = new Size(49, 13);
        this.labelMethod.TabIndex = 0;
        this.labelMethod.Text = ResourceStrings.GetString(-1051503114);
        this.labelMethod.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // textMethod
        // 
        this.textMethod.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.textMethod.Location = new Point(17, 108);
        this.textMethod.Name = ResourceStrings.GetString(-1051503129);
        this.textMethod.Size = new Size(215, 20);
        this.textMethod.TabIndex = 1;
        // 
        // checkHiddenWindow
        // 
        this.checkHiddenWindow.AutoSize = true;
        this.checkHiddenWindow.Location = new Point(17, 230);
        this.checkHiddenWindow.Name = ResourceStrings.GetString(-1051503095);
        this.checkHiddenWindow.Size = new Size(102, 17);
        this.checkHiddenWindow.TabIndex = 8;
        this.checkHiddenWindow.Text = ResourceStrings.GetString(-1051503055);
        this.checkHiddenWindow.UseVisualStyleBackColor = true;
        // 
        // buttonMethodBrowse
        // 
        this.buttonMethodBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.buttonMethodBrowse.Location = new Point(238, 107);
        this.buttonMethodBrowse.Name = ResourceStrings.GetString(-1051499907);
        this.buttonMethodBrowse.Size = new Size(36, 20);
        this.buttonMethodBrowse.TabIndex = 2;
        this.buttonMethodBrowse.Text = ResourceStrings.GetString(-1051503067);
        this.buttonMethodBrowse.UseVisualStyleBackColor = true;
        this.buttonMethodBrowse.Click += new EventHandler(this.buttonMethodBrowse_Click);
        // 
        // buttonWorkingDirBrowse
        // 
        this.buttonWorkingDirBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.buttonWorkingDirBrowse.Location = new Point(238, 194);
        this.buttonWorkingDirBrowse.Name = ResourceStrings.GetString(-1051503009);
        this.buttonWorkingDirBrowse.Size = new Size(36, 20);
        this.buttonWorkingDirBrowse.TabIndex = 7;
        this.buttonWorkingDirBrowse.Text = ResourceStrings.GetString(-1051503067);
        this.buttonWorkingDirBrowse.UseVisualStyleBackColor = true;
        this.buttonWorkingDirBrowse.Click += new EventHandler(this.buttonWorkingDirBrowse_Click);
        // 
        // buttonLinkedServerLoad
        // 
        this.buttonLinkedServerLoad.Image = ImageResources.GetBitmapTwo();
        this.buttonLinkedServerLoad.Location = new Point(58, 45);
        this.buttonLinkedServerLoad.Name = ResourceStrings.GetString(-1051503034);
        this.buttonLinkedServerLoad.Size = new Size(35, 29);
        this.buttonLinkedServerLoad.TabIndex = 11;
        this.buttonLinkedServerLoad.TabStop = false;
        this.buttonLinkedServerLoad.UseVisualStyleBackColor = true;
        this.buttonLinkedServerLoad.Click += new EventHandler(this.buttonLinkedServerLoad_Click);
        // 
        // buttonTeamsDts
        // 
        this.buttonTeamsDts.Image = ImageResources.GetBitmapThree();
        this.buttonTeamsDts.Location = new Point(17, 45);
        this.buttonTeamsDts.Name = ResourceStrings.GetString(-1051502998);
        this.buttonTeamsDts.Size = new Size(35, 29);
        this.buttonTeamsDts.TabIndex = 10;
        this.buttonTeamsDts.TabStop = false;
        this.buttonTeamsDts.UseVisualStyleBackColor = true;
        this.buttonTeamsDts.Click += new EventHandler(this.buttonTeamsDts_Click);
        // 
        // CmdStepEditorControl
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.buttonLinkedServerLoad);
        this.Controls.Add(this.buttonTeamsDts);
        this.Controls.Add(this.buttonWorkingDirBrowse);
        this.Controls.Add(this.buttonMethodBrowse);
        this.Controls.Add(this.checkHiddenWindow);
        this.Controls.Add(this.labelTitle);
        this.Controls.Add(this.labelWorkingDir);
        this.Controls.Add(this.labelParameters);
        this.Controls.Add(this.textWorkingDir);
        this.Controls.Add(this.textParameters);
        this.Controls.Add(this.labelMethod);
        this.Controls.Add(this.textMethod);
        this.Name = ResourceStrings.GetString(-1051502957);
        this.Size = new Size(287, 269);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}

/// <summary>
/// PlaceholderControl
/// </summary>
public sealed class PlaceholderControl : BannerPanel
{
    private IContainer components;

    // <summary>
    // Initializes a new instance of the <see cref="T:PlaceholderControl"/> class.
    // </summary>
    public PlaceholderControl()
    {
        InitializeComponent();
    }

    // <summary>
    // Moves on to the next page unless in design mode.
    // </summary>
    public override void OnBeforeNext(CancelEventArgs e)
    {
        // Base handling runs first; the page change is skipped in the designer, where DesignMode
        // is true, so the form can be edited without navigating.
        base.OnBeforeNext(e);
        if (!this.DesignMode)
        {
            ShowPage(PageNavigation.Next);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Only members inherited from BannerPanel are set: the description comes from the resources,
    /// and the notice and footer labels are hidden.
    /// </summary>
    private void InitializeComponent()
    {
        this.SuspendLayout();
        this.DescriptionLabel.Text = ResourceStrings.GetString(-1051510371);
        this.NoticeLabel.Visible = false;
        this.FooterLabel.Visible = false;
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Name = ResourceStrings.GetString(-1051510355);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
