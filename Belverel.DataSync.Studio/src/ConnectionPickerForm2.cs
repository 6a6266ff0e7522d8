/*
 * Presents an import dialog in which the user names and describes a new connection, picks an
 * existing registry connection, and chooses one of three fixed ADO client options. LoadConnections
 * fills the connection list with the keys of items whose DataType is an accepted type name. It
 * also wires a selection handler that presets the client option from the chosen item. After the
 * dialog closes with OK, callers read the results through the four getters, each returning the
 * current text of one control. The parameterless constructor leaves both lists empty until
 * LoadConnections is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Belverel.DataSync;
using Belverel.DataSync.Providers;

/// <summary>
/// Connection Import Dialog
/// </summary>
public sealed class ConnectionPickerForm2 : Form
{
    private IContainer components;
    private Button okButton;
    private Button cancelButton;
    private ComboBox connectionComboBox;
    private Label connectionLabel;
    private TextBox keyTextBox;
    private Label keyLabel;
    private ComboBox providerComboBox;
    private Label providerLabel;
    private Label instructionsLabel;
    private TextBox descriptionTextBox;
    private Label descriptionLabel;

    /// <summary>
    /// Create a Connection Import Dialog
    /// </summary>
    public ConnectionPickerForm2()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Create a Connection Import Dialog based on the available connections.
    /// </summary>
    /// <param name="items">The registry items.</param>
    public ConnectionPickerForm2(IEnumerable<ConnectionRegistryItem> items)
    {
        InitializeComponent();
        this.LoadConnections(items);
    }

    /// <summary>
    /// Gets the New Connection Key
    /// </summary>
    /// <returns></returns>
    public string GetName()
    {
        return this.keyTextBox.Text;
    }

    /// <summary>
    /// Gets the New Connection Description
    /// </summary>
    /// <returns></returns>
    public string GetDescription()
    {
        return this.descriptionTextBox.Text;
    }

    /// <summary>
    /// Gets the Selected Connection to Import
    /// </summary>
    /// <returns></returns>
    public string GetConnectionKey()
    {
        // Returns the selected key as displayed, or an empty string when nothing is selected; the
        // selection handler uses this to find the chosen item.
        return connectionComboBox.Text;
    }
    
    /// <summary>
    /// Get the Selected Version
    /// </summary>
    /// <returns></returns>
    public string GetProviderType()
    {
        return this.providerComboBox.Text;
    }

    /// <summary>
    /// Update the Registry Items
    /// </summary>
    /// <param name="items">The registry items.</param>
    public void LoadConnections(IEnumerable<ConnectionRegistryItem> items)
    {
        string dtt;

        // Both styler calls run on every load, before the lists are rebuilt.
        FormStyler.o(this);
        FormStyler.r(this);
        
        // Clearing first makes a repeated call replace the entries rather than append to them.
        this.connectionComboBox.Items.Clear();
        this.providerComboBox.Items.Clear();

        //populate the dropdown.
        foreach (var item in items)
        {
            dtt = item.DataType;
            // Items with a null DataType are skipped. For the others, the switch breaks through to
            // the Add for accepted names and continues past it for every other name; the match is
            // exact and case-sensitive, assembly part included.
            if (dtt != null)
            {
                switch (dtt)
                {
                    case "Belverel.DataSync.Providers.Ado.AdoProvider, Belverel.DataSync.Providers.Ado":
                    case "Belverel.DataSync.Providers.Ado.AdoProvider, Belverel.DataSync.Providers.Ado.NetCore":
                    case "Belverel.DataSync.Providers.Excel.ExcelFileProvider, Belverel.DataSync.Providers":
                    case "Belverel.DataSync.Providers.Flat.FlatFileProvider, Belverel.DataSync.Providers":
                    case "Belverel.DataSync.Providers.ActiveDirectory.ActiveDirectoryProvider, Belverel.DataSync.Providers":
                    case "Belverel.DataSync.Providers.ODataV4.ODataV4Provider, Belverel.DataSync.Providers":
                    case "Belverel.DataSync.Providers.Json.JsonFileProvider, Belverel.DataSync.Providers":
                        break;
                    default:
                        continue;
                }
                connectionComboBox.Items.Add(item.Key);
            }
        }

        // These texts must equal the strings the handler assigns below, because setting Text on a
        // drop-down-list combo selects the item whose text matches.
        this.providerComboBox.Items.AddRange(new object[] { "Ado Provider (Microsoft.Data.SqlClient 3.1.3)", "Ado Provider (Microsoft.Data.SqlClient 2.1.3)", "Ado Provider (System.Data.SqlClient 4.8.6)" });
        // The handler keeps a reference to items and enumerates it again on each selection, taking
        // the first item whose Key equals the selected text.
        connectionComboBox.SelectedIndexChanged += new EventHandler((sender, e) =>
        {
            var selected = items.FirstOrDefault(candidate => candidate.Key == GetConnectionKey());
            if (selected != null)
            {
                // Excel and OData items match no case here, so the current client choice is left
                // as it was.
                switch (selected.DataType)
                {
                    case "Belverel.DataSync.Providers.Flat.FlatFileProvider, Belverel.DataSync.Providers":
                    case "Belverel.DataSync.Providers.Json.JsonFileProvider, Belverel.DataSync.Providers":
                        this.providerComboBox.Text = "Ado Provider (Microsoft.Data.SqlClient 3.1.3)";
                        break;
                    case "Belverel.DataSync.Providers.Ado.AdoProvider, Belverel.DataSync.Providers.Ado":
                    case "Belverel.DataSync.Providers.Ado.AdoProvider, Belverel.DataSync.Providers.Ado.NetCore":
                    case "Belverel.DataSync.Providers.ActiveDirectory.ActiveDirectoryProvider, Belverel.DataSync.Providers":
                        // For example, ProviderName "SqlClient-v2" selects 2.1.3 and
                        // "System.Data.SqlClient" selects 4.8.6; a missing parameter gives null,
                        // which falls to the default, 3.1.3.
                        string providerName = selected.Parameters.FirstOrDefault(parameter => parameter.Name == "ProviderName")?.Value;
                        switch (providerName)
                        {
                            case "Microsoft.Data.SqlClient-v2":
                            case "SqlClient-v2":
                                this.providerComboBox.Text = "Ado Provider (Microsoft.Data.SqlClient 2.1.3)";
                                break;
                            case "SqlClient":
                            case "System.Data.SqlClient":
                                this.providerComboBox.Text = "Ado Provider (System.Data.SqlClient 4.8.6)";
                                break;
                            default:
                                this.providerComboBox.Text = "Ado Provider (Microsoft.Data.SqlClient 3.1.3)";
                                break;
                        }
                        break;
                }
            }
        });
    }

    void OnOkClick(object sender, EventArgs e)
    {
        // okButton has no DialogResult of its own, so setting it here is what makes ShowDialog
        // return OK.
        this.DialogResult = DialogResult.OK;
        Close();
    }

    void OnCancelClick(object sender, EventArgs e)
    {
        // Esc reaches this handler through CancelButton, which also ends with Cancel.
        this.DialogResult = DialogResult.Cancel;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if ((components != null))
            {
                components.Dispose();
            }
        }

        base.Dispose(disposing);
    }


    private void InitializeComponent()
    {
        okButton= new Button();
        cancelButton = new Button();
        connectionComboBox = new ComboBox();
        connectionLabel = new Label();
        keyTextBox = new TextBox();
        keyLabel = new Label();
        providerComboBox = new ComboBox();
        providerLabel = new Label();
        instructionsLabel = new Label();
        descriptionTextBox = new TextBox();
        descriptionLabel = new Label();
        this.SuspendLayout();
        //
        // button1
        //
        okButton.Location = new Point(282, 204);
        okButton.Name = "button1";
        okButton.Size = new Size(75, 23);
        okButton.TabIndex = 9;
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += new EventHandler(this.OnOkClick);
        //
        // button2
        //
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(374, 204);
        cancelButton.Name = "button2";
        cancelButton.Size = new Size(75, 23);
        cancelButton.TabIndex = 10;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += new EventHandler(this.OnCancelClick);

        //
        // Registry Data Dropdown
        //
        connectionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        connectionComboBox.FormattingEnabled = true;
        connectionComboBox.Location = new Point(161, 137);
        connectionComboBox.Name = "comboBox1";
        connectionComboBox.Size = new Size(288, 21);
        connectionComboBox.TabIndex = 6;
        //
        // label3
        //
        this.connectionLabel.AutoSize = true;
        this.connectionLabel.Location = new Point(27, 140);
        this.connectionLabel.Name = "label3";
        this.connectionLabel.Size = new Size(113, 13);
        this.connectionLabel.TabIndex = 5;
        this.connectionLabel.Text = "Connection to Import:";
        //
        // textBox1
        //
        this.keyTextBox.Location = new Point(161, 63);
        this.keyTextBox.Name = "textBox1";
        this.keyTextBox.Size = new Size(288, 20);
        this.keyTextBox.TabIndex = 2;
        //
        // label1
        this.keyLabel.AutoSize = true;
        this.keyLabel.Location = new Point(27, 66);
        this.keyLabel.Name = "label1";
        this.keyLabel.Size = new Size(80, 13);
        this.keyLabel.TabIndex = 1;
        this.keyLabel.Text = "New Connection Key:";
        //
        // Providers
        //
        this.providerComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        this.providerComboBox.FormattingEnabled = true;
        this.providerComboBox.Location = new Point(161, 164);
        this.providerComboBox.Name = "Providers";
        this.providerComboBox.Size = new Size(288, 21);
        this.providerComboBox.TabIndex = 8;
        // 
        // label5
        // 
        this.providerLabel.AutoSize = true;
        this.providerLabel.Location = new Point(27, 167);
        this.providerLabel.Name = "label5";
        this.providerLabel.Size = new Size(83, 13);
        this.providerLabel.TabIndex = 7;
        this.providerLabel.Text = "Connection Type:";
        //
        // label4
        //
        this.instructionsLabel.AutoSize = true;
        this.instructionsLabel.Location = new Point(27, 25);
        this.instructionsLabel.Name = "label4";
        this.instructionsLabel.Size = new Size(248, 13);
        this.instructionsLabel.TabIndex = 0;
        this.instructionsLabel.Text = "Select a Connection from the before import your connection.";
        // 
        // textBox2
        // 
        this.descriptionTextBox.Location = new Point(161, 89);
        this.descriptionTextBox.Name = "textBox2";
        this.descriptionTextBox.Size = new Size(288, 20);
        this.descriptionTextBox.TabIndex = 4;
        //
        // label2
        this.descriptionLabel.AutoSize = true;
        this.descriptionLabel.Location = new Point(27, 92);
        this.descriptionLabel.Name = "label2";
        this.descriptionLabel.Size = new Size(68, 13);
        this.descriptionLabel.TabIndex = 3;
        this.descriptionLabel.Text = "Description:";
        //
        // ImportFromConnectionDialog
        //
        this.AcceptButton = okButton;
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = cancelButton;
        this.ClientSize = new Size(482, 249);
        this.Controls.Add(this.descriptionTextBox);
        this.Controls.Add(this.descriptionLabel);
        this.Controls.Add(this.instructionsLabel);
        this.Controls.Add(this.providerComboBox);
        this.Controls.Add(this.providerLabel);
        this.Controls.Add(this.keyTextBox);
        this.Controls.Add(this.keyLabel);
        this.Controls.Add(connectionComboBox);
        this.Controls.Add(this.connectionLabel);
        this.Controls.Add(okButton);
        this.Controls.Add(cancelButton);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ImportFromConnectionDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Import From Connection";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
