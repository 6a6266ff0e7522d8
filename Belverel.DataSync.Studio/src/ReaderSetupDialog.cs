/*
 * Hosts a data source reader's own configuration UI inside a panel and returns the reader the user
 * settles on. The constructor that takes a reader titles the form from the reader's registry key
 * and ProviderInfo attribute, then asks the reader for a setup interface. On OK, that interface
 * validates the input and supplies the resulting reader, which GetReader2 then returns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;

public sealed class ReaderSetupDialog : Form {
    private IDataSourceReader reader;
    private IDataSourceSetup setup;
    private IContainer components;
    private Button okButton;
    private Button cancelButton;
    private Panel setupPanel;

    /// <summary>
    /// Leaves reader and setup null, so OK closes the dialog with a null reader.
    /// </summary>
    public ReaderSetupDialog() {
        InitializeComponent();
        ApplyFormStyle();
    }

    public ReaderSetupDialog(IDataSourceReader reader) {
        InitializeComponent();
        ApplyFormStyle();
        LoadReader(reader);
    }

    public IDataSourceReader GetReader2() {
        return reader;
    }

    private void SetReader(IDataSourceReader value) {
        reader = value;
    }

    public IDataSourceSetup GetSetup() {
        return setup;
    }

    private void SetSetup(IDataSourceSetup value) {
        setup = value;
    }

    /// <summary>
    /// Null when the current reader does not implement IDataSourceRegistry.
    /// </summary>
    public IDataSourceRegistry GetRegistry() {
        return GetReader2() as IDataSourceRegistry;
    }

    private void ApplyFormStyle() {
        FormStyler.o(this);
        FormStyler.r(this);
    }

    private void LoadReader(IDataSourceReader value) {
        if (value != null) {
            SetReader(value);
            var providerInfo = global::CollectionHelpers.FirstArrayElementOrDefault(value.GetType().GetCustomAttributes(typeof(ProviderInfoAttribute), false)) as ProviderInfoAttribute;
            if (providerInfo != null) Text = StringLookup.o(-85480340) + GetRegistry().RegistryKey + StringLookup.o(-85500888) + providerInfo.Name;
            SetSetup(GetReader2().GetSetupInterface());
            // Reading Handle creates the panel's window handle if it does not exist yet, so the
            // setup can draw its UI into it. With no setup, the panel stays empty.
            GetSetup()?.DisplayConfigurationUI(setupPanel.Handle);
        }
    }

    private void OnCancelClick(object sender, EventArgs e) {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    private void OnOkClick(object sender, EventArgs e) {
        try {
            Cursor = Cursors.WaitCursor;
            // Without a setup interface, the reader that was passed in is kept unchanged.
            if (GetSetup() != null) {
                // A failed validation leaves the dialog open; the finally block still restores the
                // cursor.
                if (!GetSetup().Validate()) return;
                SetReader(GetSetup().GetReader());
            }

            DialogResult = DialogResult.OK;
            Close();
        }
        finally {
            Cursor = Cursors.Default;
        }
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent() {
        okButton = new Button();
        cancelButton = new Button();
        setupPanel = new Panel();
        SuspendLayout();
        okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        okButton.Location = new Point(365, 426);
        okButton.Name = StringLookup.o(-85479081);
        okButton.Size = new Size(75, 23);
        okButton.TabIndex = 1;
        okButton.Text = StringLookup.o(-85500867);
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OnOkClick;
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(446, 426);
        cancelButton.Name = StringLookup.o(-85479908);
        cancelButton.Size = new Size(75, 23);
        cancelButton.TabIndex = 2;
        cancelButton.Text = StringLookup.o(-85479703);
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += OnCancelClick;
        setupPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        setupPanel.Location = new Point(13, 13);
        setupPanel.Name = StringLookup.o(-85478147);
        setupPanel.Size = new Size(508, 391);
        setupPanel.TabIndex = 0;
        AutoScaleDimensions = new SizeF(6, 13);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(534, 461);
        Controls.Add(setupPanel);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        MinimumSize = new Size(500, 400);
        Name = StringLookup.o(-85500880);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = StringLookup.o(-85500908);
        ResumeLayout(false);
    }
}
