/*
 * Shows a wrapped exception's title, message, method and XML in a modal dialog, with the XML
 * highlighted by a language definition read from an embedded resource. Save writes the editor text
 * to a chosen file. The parameterless constructor skips both styling and content.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Studio;

internal sealed class ExceptionDetailsForm : Form
{
    private IContainer components = null;
    private Button okButton;
    private Label label1;
    private TextBox textBox1;
    private Label label2;
    private TextBox textBox2;
    private ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor syntaxEditor;
    private Label label3;
    private Button btnSave;

    public ExceptionDetailsForm()
    {
        InitializeComponent();
    }

    public ExceptionDetailsForm(ExceptionWrapper<Exception> exception)
    {
        InitializeComponent();
        FormStyler.o(this);
        FormStyler.r(this);

        // With a null wrapper the designer texts remain and no language is loaded.
        if (exception != null)
        {
            this.Text = exception.Title;
            label1.Text = exception.Title;
            textBox1.Text = exception.Message;
            textBox2.Text = exception.Method;
            ActiproSoftware.Text.Implementation.SyntaxLanguageDefinitionSerializer syntaxLanguageDefinitionSerializer1 = new ActiproSoftware.Text.Implementation.SyntaxLanguageDefinitionSerializer();
            syntaxEditor.Document.Language = syntaxLanguageDefinitionSerializer1.LoadFromStream(this.GetType().Assembly.GetManifestResourceStream("Belverel.DataSync.Studio.Resources.Xml.xml"));
            syntaxEditor.Document.SetText(exception.ExceptionXml);
        }
    }

    private void okButton_Click(object sender, EventArgs e)
    {
        // The OK button is also the AcceptButton, so Enter reaches this handler too.
        DialogResult = DialogResult.OK;
        this.Close();
    }

    private void btnSave_OnClick(object sender, EventArgs e)
    {
        // The suggested name is the title, an underscore, the local time as yyyyMMdd_hhmmss with a
        // 12-hour hour, and .xml; the chosen folder must exist.
        using (SaveFileDialog sf = new SaveFileDialog { Filter = RS.FileFilterXml,
                FileName = label1.Text + "_" + DateTime.Now.ToString("yyyyMMdd_hhmmss") + ".xml",
                CheckPathExists = true
        })
        {
            if (sf.ShowDialog(this) == DialogResult.OK)
            {
                // Lines are written with CRLF endings.
                syntaxEditor.Document.SaveFile(sf.FileName, ActiproSoftware.Text.LineTerminator.CarriageReturnNewline);
            }
        }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.okButton = new Button();
        this.label1 = new Label();
        this.textBox1 = new TextBox();
        this.label2 = new Label();
        this.textBox2 = new TextBox();
        this.syntaxEditor = new ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor();
        this.label3 = new Label();
        this.btnSave = new Button();
        this.SuspendLayout();
        // 
        // okButton
        // 
        this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.okButton.Location = new Point(662, 371);
        this.okButton.Name = StringLookup.o(-85479081);
        this.okButton.Size = new Size(75, 23);
        this.okButton.TabIndex = 3;
        this.okButton.Text = StringLookup.o(-85480377);
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new EventHandler(this.okButton_Click);
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.ForeColor = Color.Red;
        this.label1.Location = new Point(19, 15);
        this.label1.Name = StringLookup.o(-85480357);
        this.label1.Size = new Size(133, 13);
        this.label1.TabIndex = 6;
        this.label1.Text = StringLookup.o(-85480410);
        // 
        // textBox1
        // 
        this.textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.textBox1.Location = new Point(22, 43);
        this.textBox1.Name = StringLookup.o(-85480442);
        this.textBox1.ReadOnly = true;
        this.textBox1.Size = new Size(715, 20);
        this.textBox1.TabIndex = 7;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new Point(19, 88);
        this.label2.Name = StringLookup.o(-85480430);
        this.label2.Size = new Size(100, 13);
        this.label2.TabIndex = 8;
        this.label2.Text = StringLookup.o(-85480202);
        // 
        // textBox2
        // 
        this.textBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.textBox2.Location = new Point(147, 85);
        this.textBox2.Name = StringLookup.o(-85480232);
        this.textBox2.ReadOnly = true;
        this.textBox2.Size = new Size(590, 20);
        this.textBox2.TabIndex = 9;
        // 
        // syntaxEditor
        // 
        this.syntaxEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.syntaxEditor.Font = new Font(StringLookup.o(-85472545), 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.syntaxEditor.Location = new Point(22, 154);
        this.syntaxEditor.Name = StringLookup.o(-85480277);
        this.syntaxEditor.Size = new Size(715, 196);
        this.syntaxEditor.TabIndex = 10;
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new Point(19, 125);
        this.label3.Name = StringLookup.o(-85480266);
        this.label3.Size = new Size(67, 13);
        this.label3.TabIndex = 11;
        this.label3.Text = StringLookup.o(-85480292);
        // 
        // btnSave
        // 
        this.btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnSave.Location = new Point(534, 371);
        this.btnSave.Name = StringLookup.o(-85480085);
        this.btnSave.Size = new Size(107, 23);
        this.btnSave.TabIndex = 12;
        this.btnSave.Text = StringLookup.o(-85480077);
        this.btnSave.UseVisualStyleBackColor = true;
        this.btnSave.Click += new EventHandler(this.btnSave_OnClick);
        // 
        // ExceptionDetailsForm
        // 
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(759, 419);
        this.Controls.Add(this.btnSave);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.syntaxEditor);
        this.Controls.Add(this.textBox2);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.textBox1);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.okButton);
        this.Name = StringLookup.o(-85480097);
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = StringLookup.o(-85480157);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
