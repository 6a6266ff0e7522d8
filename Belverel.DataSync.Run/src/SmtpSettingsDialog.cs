/*
 * Fixed-size modal dialog for the SMTP server, port, SSL flag, credentials and a logging flag.
 * Callers fill it through the Set methods, show it and read the Get methods back after OK. Each
 * getter reads the live control state, so it returns whatever the user has typed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

// ReSharper disable StringLiteralTypo

internal sealed class SmtpSettingsDialog : Form
{
    private System.ComponentModel.IContainer _components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbServer;
    private CheckBox cbUseSsl;
    private Label lblSsl;
    private TextBox tbPassword;
    private Label lblPassword;
    private TextBox tbUserName;
    private Label lblUserName;
    private TextBox tbPort;
    private Label lblPort;
    private TextBox tbServer;
    private Label lblServer;
    private CheckBox cbEnableLogging;

    public SmtpSettingsDialog()
    {
        InitializeComponent();
        InitialiseDialog();
    }

    public string GetServer()
    {
        return tbServer.Text;
    }

    public void SetServer(string value)
    {
        tbServer.Text = value;
    }

    public int GetPort()
    {
        // Empty, non-numeric or out-of-int-range text such as "abc" yields 25 instead of an error.
        // No port range is applied, so "70000" is returned unchanged.
        if (int.TryParse(tbPort.Text, out var port))
        {
            return port;
        }

        return 25;
    }

    public void SetPort(int value)
    {
        tbPort.Text = value.ToString();
    }

    public bool GetUseSsl()
    {
        return cbUseSsl.Checked;
    }

    public void SetUseSsl(bool value)
    {
        cbUseSsl.Checked = value;
    }

    public string GetUserName()
    {
        return tbUserName.Text;
    }

    public void SetUserName(string value)
    {
        tbUserName.Text = value;
    }

    public string GetPassword()
    {
        return tbPassword.Text;
    }

    public void SetPassword(string value)
    {
        tbPassword.Text = value;
    }

    public bool GetEnableLogging()
    {
        return cbEnableLogging.Checked;
    }

    public void SetEnableLogging(bool value)
    {
        cbEnableLogging.Checked = value;
    }

    /// <summary>
    /// Called after InitializeComponent, so the menu font is applied to controls that already
    /// exist.
    /// </summary>
    void InitialiseDialog()
    {
        FormHelper.ApplyMenuFontToForm(this);

        // Hides the title-bar buttons, so the user closes the dialog with OK, Cancel or Escape,
        // which CancelButton maps to btnCancel.
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        ControlBox = false;

        StartPosition = FormStartPosition.CenterParent;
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
        btnOK = new Button();
        btnCancel = new Button();
        gbServer = new GroupBox();
        cbUseSsl = new CheckBox();
        lblSsl = new Label();
        tbPassword = new TextBox();
        lblPassword = new Label();
        tbUserName = new TextBox();
        lblUserName = new Label();
        tbPort = new TextBox();
        lblPort = new Label();
        tbServer = new TextBox();
        lblServer = new Label();
        cbEnableLogging = new CheckBox();
        gbServer.SuspendLayout();
        SuspendLayout();
        // 
        // btnOK
        // 
        btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOK.Location = new Point(160, 315);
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
        btnCancel.Location = new Point(253, 315);
        btnCancel.Name = ResourceStrings.GetString(-1051500277);
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 1;
        btnCancel.Text = ResourceStrings.GetString(-1051500228);
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += ButtonCancel_Click;
        // 
        // gbServer
        // 
        gbServer.Controls.Add(cbUseSsl);
        gbServer.Controls.Add(lblSsl);
        gbServer.Controls.Add(tbPassword);
        gbServer.Controls.Add(lblPassword);
        gbServer.Controls.Add(tbUserName);
        gbServer.Controls.Add(lblUserName);
        gbServer.Controls.Add(tbPort);
        gbServer.Controls.Add(lblPort);
        gbServer.Controls.Add(tbServer);
        gbServer.Controls.Add(lblServer);
        gbServer.Location = new Point(12, 12);
        gbServer.Name = ResourceStrings.GetString(-1051498351);
        gbServer.Size = new Size(316, 245);
        gbServer.TabIndex = 9;
        gbServer.TabStop = false;
        gbServer.Text = ResourceStrings.GetString(-1051498367);
        // 
        // cbUseSsl
        // 
        cbUseSsl.AutoSize = true;
        cbUseSsl.Location = new Point(98, 99);
        cbUseSsl.Name = ResourceStrings.GetString(-1051498323);
        cbUseSsl.Size = new Size(68, 17);
        cbUseSsl.TabIndex = 2;
        cbUseSsl.Text = ResourceStrings.GetString(-1051498273);
        cbUseSsl.UseVisualStyleBackColor = true;
        // 
        // lblSsl
        // 
        lblSsl.AutoSize = true;
        lblSsl.Location = new Point(26, 100);
        lblSsl.Name = ResourceStrings.GetString(-1051499611);
        lblSsl.Size = new Size(0, 13);
        lblSsl.TabIndex = 13;
        // 
        // tbPassword
        // 
        tbPassword.Location = new Point(98, 166);
        tbPassword.Name = ResourceStrings.GetString(-1051497336);
        tbPassword.Size = new Size(160, 20);
        tbPassword.TabIndex = 4;
        tbPassword.UseSystemPasswordChar = true;
        // 
        // lblPassword
        // 
        lblPassword.AutoSize = true;
        lblPassword.Location = new Point(26, 170);
        lblPassword.Name = ResourceStrings.GetString(-1051498947);
        lblPassword.Size = new Size(56, 13);
        lblPassword.TabIndex = 11;
        lblPassword.Text = ResourceStrings.GetString(-1051497307);
        // 
        // tbUserName
        // 
        tbUserName.Location = new Point(98, 130);
        tbUserName.Name = ResourceStrings.GetString(-1051498291);
        tbUserName.Size = new Size(160, 20);
        tbUserName.TabIndex = 3;
        // 
        // lblUserName
        // 
        lblUserName.AutoSize = true;
        lblUserName.Location = new Point(26, 134);
        lblUserName.Name = ResourceStrings.GetString(-1051499093);
        lblUserName.Size = new Size(58, 13);
        lblUserName.TabIndex = 9;
        lblUserName.Text = ResourceStrings.GetString(-1051498242);
        // 
        // tbPort
        // 
        tbPort.Location = new Point(98, 65);
        tbPort.Name = ResourceStrings.GetString(-1051498258);
        tbPort.Size = new Size(53, 20);
        tbPort.TabIndex = 1;
        // 
        // lblPort
        // 
        lblPort.AutoSize = true;
        lblPort.Location = new Point(26, 69);
        lblPort.Name = ResourceStrings.GetString(-1051498871);
        lblPort.Size = new Size(63, 13);
        lblPort.TabIndex = 7;
        lblPort.Text = ResourceStrings.GetString(-1051498219);
        // 
        // tbServer
        // 
        tbServer.Location = new Point(98, 28);
        tbServer.Name = ResourceStrings.GetString(-1051498234);
        tbServer.Size = new Size(160, 20);
        tbServer.TabIndex = 0;
        // 
        // lblServer
        // 
        lblServer.AutoSize = true;
        lblServer.Location = new Point(26, 32);
        lblServer.Name = ResourceStrings.GetString(-1051498982);
        lblServer.Size = new Size(41, 13);
        lblServer.TabIndex = 5;
        lblServer.Text = ResourceStrings.GetString(-1051498199);
        // 
        // cbEnableLogging
        // 
        cbEnableLogging.AutoSize = true;
        cbEnableLogging.Location = new Point(21, 274);
        cbEnableLogging.Name = ResourceStrings.GetString(-1051498201);
        cbEnableLogging.Size = new Size(215, 17);
        cbEnableLogging.TabIndex = 10;
        cbEnableLogging.Text = ResourceStrings.GetString(-1051498153);
        cbEnableLogging.UseVisualStyleBackColor = true;
        // 
        // SmtpSettingsDialog
        // 
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(342, 349);
        Controls.Add(cbEnableLogging);
        Controls.Add(gbServer);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Name = ResourceStrings.GetString(-1051498141);
        Text = ResourceStrings.GetString(-1051498096);
        gbServer.ResumeLayout(false);
        gbServer.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
