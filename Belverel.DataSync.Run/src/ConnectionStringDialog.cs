/*
 * Modal form hosting a connection-string editor with OK and Cancel buttons; the caller shows it
 * and then reads GetConnectionString. The builder constructor loads the builder into the editor
 * only after the layout has been built and styled.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
// ReSharper disable StringLiteralTypo

internal sealed class ConnectionStringDialog : Form
{
    private System.ComponentModel.IContainer _components;
    private Panel _panel;
    private Button btnOK;
    private Button btnCancel;
    private ConnectionStringEditor _connectionStringEditor;

    public ConnectionStringDialog()
    {
        InitializeComponent();
        SetConnectionString(null);
    }

    public ConnectionStringDialog(DbConnectionStringBuilder builder)
    {
        InitializeComponent();
        SetConnectionString(builder);
        // Must follow InitializeComponent, which creates the editor and resets its text to empty.
        _connectionStringEditor.LoadConnectionString(builder);
    }

    public string GetConnectionString()
    {
        // Reads the editor's current text, whatever the dialog result was.
        return _connectionStringEditor.GetConnectionText();
    }

    public void SetConnectionString(DbConnectionStringBuilder builder)
    {
        FormHelper.ConfigureDialogStyle(this);
        FormHelper.ApplyMenuFontToForm(this);
    }

    private void ButtonOK_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.OK;
        Close();
    }

    private void ButtonCancel_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && _components != null)
        {
            _components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        _panel = new Panel();
        _connectionStringEditor = new ConnectionStringEditor();
        btnOK = new Button();
        btnCancel = new Button();
        _panel.SuspendLayout();
        SuspendLayout();
        // 
        // _panel
        // 
        _panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        _panel.Controls.Add(_connectionStringEditor);
        _panel.Location = new Point(0, 0);
        _panel.Name = ResourceStrings.GetString(-1051500245);
        _panel.Size = new Size(376, 406);
        _panel.TabIndex = 7;
        // 
        // _connectionStringEditor
        // 
        _connectionStringEditor.SetConnectionText(string.Empty);
        _connectionStringEditor.Dock = DockStyle.Fill;
        _connectionStringEditor.Location = new Point(0, 0);
        _connectionStringEditor.Name = ResourceStrings.GetString(-1051500820);
        _connectionStringEditor.Size = new Size(376, 406);
        _connectionStringEditor.TabIndex = 0;
        // 
        // btnOK
        // 
        btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOK.Location = new Point(183, 427);
        btnOK.Name = ResourceStrings.GetString(-1051498876);
        btnOK.Size = new Size(75, 23);
        btnOK.TabIndex = 0;
        btnOK.Text = ResourceStrings.GetString(-1051498827);
        btnOK.UseVisualStyleBackColor = true;
        btnOK.Click += ButtonOK_Click;
        // 
        // btnCancel
        // 
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(274, 427);
        btnCancel.Name = ResourceStrings.GetString(-1051500277);
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 1;
        btnCancel.Text = ResourceStrings.GetString(-1051500228);
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += ButtonCancel_Click;
        // 
        // ConnectionStringDialog
        // 
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(376, 462);
        Controls.Add(_panel);
        Controls.Add(btnOK);
        Controls.Add(btnCancel);
        Name = ResourceStrings.GetString(-1051500790);
        StartPosition = FormStartPosition.CenterParent;
        Text = ResourceStrings.GetString(-1051500710);
        _panel.ResumeLayout(false);
        ResumeLayout(false);
    }
}
