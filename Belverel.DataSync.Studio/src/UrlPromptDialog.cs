/*
 * Asks for a name, a URL and a comment. OK closes the dialog with DialogResult.OK only when the
 * URL, with separator characters trimmed from both ends, parses as an absolute URI. Otherwise the
 * dialog stays open and shows no message. Callers read the values through the getters once it
 * closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class UrlPromptDialog : Form
{
    private IContainer components;
    private Button okButton;
    private Button cancelButton;
    private Label descriptionLabel;
    private TextBox urlTextBox;
    private Label urlLabel;
    private Label nameLabel;
    private TextBox nameTextBox;
    private TextBox commentTextBox;
    private Label commentLabel;

    public UrlPromptDialog()
    {
        InitializeComponent();
        FormStyler.ApplyStyle(this);
        FormStyler.ApplyScaling(this);
    }

    public string GetName()
    {
        return nameTextBox.Text;
    }

    public string GetComment()
    {
        return commentTextBox.Text;
    }

    public string GetNormalizedUrl()
    {
        return TrimSeparators(urlTextBox.Text);
    }

    public void SetUrl(string url)
    {
        urlTextBox.Text = url;
    }

    private void okButton_Click(object sender, EventArgs e)
    {
        Uri uri;
        if (Uri.TryCreate(GetNormalizedUrl(), UriKind.Absolute, out uri))
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }

    private void cancelButton_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    /// <summary>
    /// Recursively removes one character at a time, first from the start and then from the end,
    /// while either end still matches the looked-up marker. For example, a value wrapped in two
    /// markers on each side takes four recursive calls. A null or empty value is returned
    /// unchanged.
    /// </summary>
    private string TrimSeparators(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            if (value.StartsWith(StringLookup.Get(-85468818)))
            {
                return TrimSeparators(value.Substring(1));
            }
            if (value.EndsWith(StringLookup.Get(-85468818)))
            {
                return TrimSeparators(value.Substring(0, value.Length - 1));
            }
        }
        return value;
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
    /// Cancel also sets DialogResult itself, so pressing Escape through CancelButton closes the
    /// dialog with Cancel.
    /// </summary>
    private void InitializeComponent()
    {
        okButton = new Button();
        cancelButton = new Button();
        descriptionLabel = new Label();
        urlTextBox = new TextBox();
        urlLabel = new Label();
        nameLabel = new Label();
        nameTextBox = new TextBox();
        commentTextBox = new TextBox();
        commentLabel = new Label();
        SuspendLayout();
        //
        // okButton
        //
        okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        okButton.Location = new Point(346, 285);
        okButton.Name = StringLookup.Get(-85479081);
        okButton.Size = new Size(75, 23);
        okButton.TabIndex = 7;
        okButton.Text = StringLookup.Get(-85479132);
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += new EventHandler(okButton_Click);
        //
        // cancelButton
        //
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(427, 285);
        cancelButton.Name = StringLookup.Get(-85479908);
        cancelButton.Size = new Size(75, 23);
        cancelButton.TabIndex = 8;
        cancelButton.Text = StringLookup.Get(-85479703);
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += new EventHandler(cancelButton_Click);
        //
        // descriptionLabel
        //
        descriptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        descriptionLabel.Location = new Point(12, 9);
        descriptionLabel.Name = StringLookup.Get(-85487341);
        descriptionLabel.Size = new Size(490, 74);
        descriptionLabel.TabIndex = 0;
        descriptionLabel.Text = StringLookup.Get(-85492155);
        //
        // urlTextBox
        //
        urlTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        urlTextBox.Location = new Point(15, 196);
        urlTextBox.Name = StringLookup.Get(-85486855);
        urlTextBox.Size = new Size(487, 20);
        urlTextBox.TabIndex = 4;
        //
        // urlLabel
        //
        urlLabel.AutoSize = true;
        urlLabel.Location = new Point(12, 178);
        urlLabel.Name = StringLookup.Get(-85471431);
        urlLabel.Size = new Size(97, 13);
        urlLabel.TabIndex = 3;
        urlLabel.Text = StringLookup.Get(-85492063);
        //
        // nameLabel
        //
        nameLabel.AutoSize = true;
        nameLabel.Location = new Point(12, 127);
        nameLabel.Name = StringLookup.Get(-85472152);
        nameLabel.Size = new Size(96, 13);
        nameLabel.TabIndex = 1;
        nameLabel.Text = StringLookup.Get(-85492082);
        //
        // nameTextBox
        //
        nameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        nameTextBox.Location = new Point(15, 144);
        nameTextBox.Name = StringLookup.Get(-85489697);
        nameTextBox.Size = new Size(487, 20);
        nameTextBox.TabIndex = 2;
        //
        // commentTextBox
        //
        commentTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        commentTextBox.Location = new Point(14, 247);
        commentTextBox.Name = StringLookup.Get(-85492073);
        commentTextBox.Size = new Size(487, 20);
        commentTextBox.TabIndex = 6;
        //
        // commentLabel
        //
        commentLabel.AutoSize = true;
        commentLabel.Location = new Point(11, 229);
        commentLabel.Name = StringLookup.Get(-85471500);
        commentLabel.Size = new Size(83, 13);
        commentLabel.TabIndex = 5;
        commentLabel.Text = StringLookup.Get(-85491844);
        //
        // UrlPromptDialog
        //
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(514, 320);
        Controls.Add(commentTextBox);
        Controls.Add(commentLabel);
        Controls.Add(nameTextBox);
        Controls.Add(nameLabel);
        Controls.Add(urlTextBox);
        Controls.Add(urlLabel);
        Controls.Add(descriptionLabel);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        Name = StringLookup.Get(-85491894);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = StringLookup.Get(-85491923);
        ResumeLayout(false);
        PerformLayout();
    }
}
