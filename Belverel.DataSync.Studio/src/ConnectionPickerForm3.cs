/*
 * Runs a modal dialog where the user picks a registered connection or the leading
 * own-connection-string entry, then enters a name and a connection string; after OK the caller
 * reads the three values through the getters. Choosing a registration fills the string box from
 * that registration, and Browse fills it with a file path. OK is enabled only while both the name
 * box and the string box hold text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Studio;

internal sealed class ConnectionPickerForm3 : Form
{
    /// <summary>
    /// Maps registration keys to their items ignoring case, so the combo text leads back to its
    /// item. It stays null with the parameterless constructor, whose combo has no entries to
    /// select.
    /// </summary>
    private IDictionary<string, ConnectionRegistryItem> registrations;
    private IContainer components = null;
    private Label labelDescription;
    private TextBox textBox1;
    private Label labelName;
    private ComboBox ConnectionType;
    private Label labelConnectionType;
    private Button btnOk;
    private Button btnCancel;
    private TextBox textBox2;
    private Label labelConnectionString;
    private Button btnBrowse;

    public ConnectionPickerForm3()
    {
        InitializeComponent();
        ApplyStyle();
    }

    public ConnectionPickerForm3(IEnumerable<ConnectionRegistryItem> availableConnections, DataSchema context)
    {
        InitializeComponent();
        ApplyStyle();

        // Setup the available registrations and the available connection types list
        registrations = availableConnections.Where(x => x.DataType.Equals(StringLookup.o(-85463925))).ToDictionary(x => x.Key, StringComparer.OrdinalIgnoreCase);

        ConnectionType.Items.Clear();
        
        // Index 0 is this entry, and SelectedProviderType treats any index above 0 as a
        // registration key.
        ConnectionType.Items.Add(RS.YourOwnConnectionString);
        
        foreach(var r in registrations.Values)
        {
            ConnectionType.Items.Add(r.Key);
        }
        
        if (ConnectionType.Items.Count > 0)
        {
            // Setting index 0 raises SelectedIndexChanged, which finds no provider and only
            // recomputes OK.
            ConnectionType.SelectedIndex = 0;
        }

        // Only this constructor wires the two text boxes to the OK check.
        textBox1.TextChanged += textBox1_TextChanged;
        textBox2.TextChanged += textBox1_TextChanged;

        ComputeOkButton();
    }

    public string GetSelectedKey()
    {
        // Returns null when the own-connection-string entry is selected.
        return SelectedProviderType();
    }

    public string GetConnectionString()
    {
        return textBox2.Text;
    }

    public string GetConnectionName()
    {
        return textBox1.Text;
    }

    [System.Diagnostics.DebuggerStepThrough]
    private void ApplyStyle()
    {
        FormStyler.o(this);
        FormStyler.r(this);
    }

    private void BtnOk_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.OK;
        Close();
    }

    private void BtnCancel_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }
    
    private void ComputeOkButton()
    {
        if (!string.IsNullOrEmpty(textBox1.Text) && !string.IsNullOrEmpty(textBox2.Text))
        {
            btnOk.Enabled = true;
            return;
        }

        btnOk.Enabled = false;
    }

    private string SelectedProviderType()
    {
        // Index 0 (the own entry) and -1 (nothing selected) both yield null.
        if (ConnectionType.SelectedIndex > 0)
        {
            return ConnectionType.Text;
        }

        return null;
    }

    private void ConnectionType_SelectedIndexChanged(object sender, EventArgs e)
    {
        if ( SelectedProviderType() != null )
        {
            // Get the parameters for this type
            foreach (ProviderParameter p in registrations[SelectedProviderType()].Parameters)
            {
                // The parameter name match is case-sensitive, but the builder's key lookup is not;
                // for example a value of Data Source=C:\data\a.sdf;Password=x leaves C:\data\a.sdf
                // in the box.
                if (p.Name.Equals("ConnectionString"))
                {
                    // Only the Data Source part of a registered connection string is copied; if
                    // that key is absent the connection string box is cleared.
                    System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = p.Value };

                    // Fill out the connection string with the data source
                    object dataSource;
                    builder.TryGetValue("Data Source", out dataSource);
                    textBox2.Text = dataSource as string;
                }
            }
        }

        // Switching back to index 0 keeps whatever text the box already holds.
        ComputeOkButton();
    }

    private void btnBrowse_Click(object sender, EventArgs e)
    {
        using (OpenFileDialog ofd = new OpenFileDialog())
        {
            // A file that does not exist yet may be named, but its folder must exist; setting the
            // box text fires TextChanged, which recomputes OK.
            ofd.CheckFileExists = false;
            ofd.CheckPathExists = true;
            ofd.Multiselect = false;
            ofd.Filter = RS.OleDbPathFilter;

            if (ofd.ShowDialog(this) == DialogResult.OK)
            {
                textBox2.Text = ofd.FileName;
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
        this.labelDescription = new Label();
        this.textBox1 = new TextBox();
        this.labelName = new Label();
        this.ConnectionType = new ComboBox();
        this.labelConnectionType = new Label();
        this.btnOk = new Button();
        this.btnCancel = new Button();
        this.textBox2 = new TextBox();
        this.labelConnectionString = new Label();
        this.btnBrowse = new Button();
        this.SuspendLayout();
        // 
        // labelDescription
        // 
        this.labelDescription.AutoSize = true;
        this.labelDescription.Location = new Point(24, 23);
        this.labelDescription.Name = StringLookup.o(-85471349);
        this.labelDescription.Size = new Size(337, 13);
        this.labelDescription.TabIndex = 59;
        this.labelDescription.Text = StringLookup.o(-85517622);
        // 
        // textBox1
        // 
        this.textBox1.Location = new Point(158, 142);
        this.textBox1.Name = StringLookup.o(-85483517);
        this.textBox1.Size = new Size(288, 20);
        this.textBox1.TabIndex = 53;
        // 
        // labelName
        // 
        this.labelName.AutoSize = true;
        this.labelName.Location = new Point(24, 145);
        this.labelName.Name = StringLookup.o(-85483281);
        this.labelName.Size = new Size(68, 13);
        this.labelName.TabIndex = 54;
        this.labelName.Text = StringLookup.o(-85483275);
        // 
        // ConnectionType
        // 
        this.ConnectionType.DropDownStyle = ComboBoxStyle.DropDownList;
        this.ConnectionType.FormattingEnabled = true;
        this.ConnectionType.Location = new Point(158, 64);
        this.ConnectionType.Name = StringLookup.o(-85483449);
        this.ConnectionType.Size = new Size(288, 21);
        this.ConnectionType.TabIndex = 51;
        this.ConnectionType.SelectedIndexChanged += new EventHandler(this.ConnectionType_SelectedIndexChanged);
        // 
        // labelConnectionType
        // 
        this.labelConnectionType.AutoSize = true;
        this.labelConnectionType.Location = new Point(24, 67);
        this.labelConnectionType.Name = StringLookup.o(-85483475);
        this.labelConnectionType.Size = new Size(99, 13);
        this.labelConnectionType.TabIndex = 52;
        this.labelConnectionType.Text = StringLookup.o(-85517693);
        // 
        // btnOk
        // 
        this.btnOk.Location = new Point(279, 188);
        this.btnOk.Name = StringLookup.o(-85479081);
        this.btnOk.Size = new Size(75, 23);
        this.btnOk.TabIndex = 49;
        this.btnOk.Text = StringLookup.o(-85479132);
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new EventHandler(this.BtnOk_Click);
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(371, 188);
        this.btnCancel.Name = StringLookup.o(-85479908);
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 50;
        this.btnCancel.Text = StringLookup.o(-85479703);
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.Click += new EventHandler(this.BtnCancel_Click);
        // 
        // textBox2
        // 
        this.textBox2.Location = new Point(158, 102);
        this.textBox2.Name = StringLookup.o(-85517462);
        this.textBox2.Size = new Size(253, 20);
        this.textBox2.TabIndex = 60;
        // 
        // labelConnectionString
        // 
        this.labelConnectionString.AutoSize = true;
        this.labelConnectionString.Location = new Point(24, 105);
        this.labelConnectionString.Name = StringLookup.o(-85472152);
        this.labelConnectionString.Size = new Size(104, 13);
        this.labelConnectionString.TabIndex = 61;
        this.labelConnectionString.Text = StringLookup.o(-85517489);
        // 
        // btnBrowse
        // 
        this.btnBrowse.Location = new Point(418, 100);
        this.btnBrowse.Name = StringLookup.o(-85517487);
        this.btnBrowse.Size = new Size(28, 23);
        this.btnBrowse.TabIndex = 62;
        this.btnBrowse.Text = StringLookup.o(-85483550);
        this.btnBrowse.UseVisualStyleBackColor = true;
        this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
        // 
        // ConnectionPickerForm3
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(483, 237);
        this.Controls.Add(this.btnBrowse);
        this.Controls.Add(this.textBox2);
        this.Controls.Add(this.labelConnectionString);
        this.Controls.Add(this.labelDescription);
        this.Controls.Add(this.textBox1);
        this.Controls.Add(this.labelName);
        this.Controls.Add(this.ConnectionType);
        this.Controls.Add(this.labelConnectionType);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.btnCancel);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.Name = StringLookup.o(-85517510);
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = StringLookup.o(-85517538);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Both text boxes share this handler.
    /// </summary>
    void textBox1_TextChanged(object sender, EventArgs e)
    {
        ComputeOkButton();
    }
}
