/*
 * Shows a JSON datasource reader's own settings UI inside a panel, and lets the user close with OK
 * or Test only once the reader validates. The reader-taking constructor stores the reader, styles
 * the form and then gives the panel's window handle to the reader to draw into. Both buttons
 * return DialogResult.OK, but Test also sets the flag read through GetSaveRequested.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Providers.Json;

public sealed class JsonConfigDialog : Form
{
    /// <summary>
    /// True only when closed through Test; it stays false for OK and Cancel.
    /// </summary>
    private bool _testFlag;
    private JsonDatasourceReader _reader;

    private System.ComponentModel.IContainer components;
    private Button btnOk;
    private Button btnCancel;
    private Button btnTest;

    private Panel pnlConfigUi;
    private System.Windows.Forms.Label lblStatus;

    public JsonConfigDialog()
    {
        InitializeComponent();
    }

    public JsonConfigDialog(JsonDatasourceReader reader)
    {
        InitializeComponent();
        SetDatasourceReader(reader);

        FormStyler.ApplyMenuFormatting(this);
        FormStyler.ApplyTheme(this);

        // Reading Handle creates the panel's window if needed, so this must follow
        // InitializeComponent.
        GetDatasourceReader().DisplayConfigurationUI(pnlConfigUi.Handle);
    }

    public bool GetSaveRequested()
    {
        return _testFlag;
    }

    public void SetSaveRequested(bool value)
    {
        _testFlag = value;
    }

    public JsonDatasourceReader GetDatasourceReader()
    {
        return _reader;
    }

    private void SetDatasourceReader(JsonDatasourceReader value)
    {
        _reader = value;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    private void btnOk_Click(object sender, EventArgs e)
    {
        // On failed validation the dialog stays open with no result set.
        if (GetDatasourceReader().Validate())
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }

    private void btnTest_Click(object sender, EventArgs e)
    {
        if (GetDatasourceReader().Validate())
        {
            SetSaveRequested(true);
            DialogResult = DialogResult.OK;
            Close();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
            components.Dispose();

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.btnOk = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        this.btnTest = new System.Windows.Forms.Button();
        this.pnlConfigUi = new System.Windows.Forms.Panel();
        this.lblStatus = new System.Windows.Forms.Label();
        this.SuspendLayout();
        this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnOk.Location = new System.Drawing.Point(351, 342);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new System.Drawing.Size(75, 23);
        this.btnOk.TabIndex = 4;
        this.btnOk.Text = "&OK";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
        this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(441, 342);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 5;
        this.btnCancel.Text = "&Cancel";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        this.btnTest.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnTest.Location = new System.Drawing.Point(117, 342);
        this.btnTest.Name = "btnTest";
        this.btnTest.Size = new System.Drawing.Size(219, 23);
        this.btnTest.TabIndex = 3;
        this.btnTest.Text = "&Test JSON SOURCE";
        this.btnTest.UseVisualStyleBackColor = true;
        this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
        this.pnlConfigUi.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.pnlConfigUi.Location = new System.Drawing.Point(12, 47);
        this.pnlConfigUi.Name = "pnlConfigUi";
        this.pnlConfigUi.Size = new System.Drawing.Size(504, 278);
        this.pnlConfigUi.TabIndex = 6;
        this.lblStatus.AutoSize = true;
        this.lblStatus.Location = new System.Drawing.Point(13, 13);
        this.lblStatus.Name = "lblStatus";
        this.lblStatus.Size = new System.Drawing.Size(274, 13);
        this.lblStatus.TabIndex = 7;
        this.lblStatus.Text = "Configure your Json Datasource and select your options.";
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(528, 377);
        this.Controls.Add(this.lblStatus);
        this.Controls.Add(this.pnlConfigUi);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnTest);
        this.Name = "ConfigureJsonSettings";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Configure Json Source";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
