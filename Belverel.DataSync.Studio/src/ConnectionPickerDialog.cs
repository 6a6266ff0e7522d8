/*
 * A modal Windows Forms dialog for choosing a registered connection, a string column from a
 * schema, a mode (Source or Target), a key and a value. The data constructor fills the lists and
 * wires the handlers. Choosing a connection copies that connection's FileName parameter into the
 * value box. Every text change decides again whether OK is enabled. Callers read the choices
 * through the getters once the dialog has closed with OK or Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Providers;

internal sealed class ConnectionPickerDialog : Form
{
    private IContainer components;
    private Label descriptionLabel;
    /// <summary>
    /// The field names do not match the captions: fileName is shown as "Key:" and configFile as
    /// "Value:".
    /// </summary>
    private ComboBox columnName;
    private Label columnNameLabel;
    private TextBox fileName;
    private ComboBox connections;
    private Label connectionsLabel;
    private Button createSchemaButton;
    private Button cancelButton;
    private ComboBox dataDirection;
    private Label configFileLabel;
    private TextBox configFile;
    private Label dataDirectionLabel;
    private Label fileNameLabel;

    /// <summary>
    /// Only builds and styles the controls. No placeholders are added and no handlers are wired
    /// here, so OK keeps its designer state.
    /// </summary>
    public ConnectionPickerDialog()
    {
        InitializeComponent();
        ApplyFormStyle();
    }

    /// <summary>
    /// registeredConnections is captured by the selection handler and read again on each change,
    /// while schema is read only here.
    /// </summary>
    public ConnectionPickerDialog(IEnumerable<ConnectionRegistryItem> registeredConnections, DataSchema schema)
    {
        InitializeComponent();
        ApplyFormStyle();

        connections.Items.Clear();
        connections.Items.Add("(Select Connection)");
        foreach (ConnectionRegistryItem conn in registeredConnections)
        {   
            // Only entries whose provider type is exactly one of these two full names are offered;
            // the match is case-sensitive and any other provider is left out.
            if (conn.DataType == "Belverel.DataSync.Providers.Ado.AdoDotNetProvider" || conn.DataType == "Belverel.DataSync.Providers.Json.JsonProvider")
                connections.Items.Add(conn.Key);
        }

        // Index 0 is the placeholder entry, so the dialog always opens with no connection
        // selected.
        if (connections.Items.Count > 0) connections.SelectedIndex = 0;

        columnName.Items.Clear();
        columnName.Items.Add("(Select Connection)");

        // Only string-typed schema columns are listed; with none, only the placeholder remains and
        // nothing is preselected.
        foreach (DataSchemaItem item in schema.Map.Where( x => x.DataType == typeof(string) ))
        {
            columnName.Items.Add(item.ColumnDisplayNameA);
        }

        // Index 1 is the first real column, chosen only if one exists.
        if (columnName.Items.Count > 1) columnName.SelectedIndex = 1;

        // The designer fills this list with Source and Target, so the mode starts as Source.
        if (dataDirection.Items.Count > 0) dataDirection.SelectedIndex = 0;

        fileName.TextChanged += new EventHandler(this.FormDataChanged);
        configFile.TextChanged += new EventHandler(this.FormDataChanged);
        // The lambda keeps the registry sequence, so it is enumerated again on every selection
        // change.
        connections.SelectedIndexChanged += (sender, e) => OnConnectionChanged(registeredConnections);
        // Runs once so OK starts disabled until both key and value hold text.
        FormDataChanged(null, null);
    }

    public string GetConnectionName()
    {
        // Index 0 is the placeholder and -1 means no selection; both give null.
        if (connections.SelectedIndex <= 0) return null;
        return connections.Text;
    }

    public string GetValue()
    {
        // Returns the raw value text, which may be empty if OK was never enabled.
        return configFile.Text;
    }

    public string GetMode()
    {
        // Gives "Source" or "Target", or an empty string when nothing is selected, as with the
        // parameterless constructor.
        return dataDirection.Text;
    }

    public string GetKey()
    {
        return fileName.Text;
    }

    public string GetColumnName()
    {
        // Follows the same placeholder rule as GetConnectionName.
        if (columnName.SelectedIndex <= 0) return null;
        return columnName.Text;
    }

    [DebuggerStepThrough]
    private void ApplyFormStyle()
    {
        FormStyler.ApplyDialogStyle(this);
        FormStyler.ApplyTheme(this);
    }

    private void createSchemaButton_Click(object sender, EventArgs e)
    {
        // ShowDialog hands this result back to the caller, which decides whether to read the
        // getters.
        DialogResult = DialogResult.OK;
        Close();
    }

    private void cancelButton_Click(object sender, EventArgs e)
    {
        // The designer also sets this result on the button itself.
        DialogResult = DialogResult.Cancel;
        Close();
    }

    private void FormDataChanged(object sender, EventArgs e)
    {
        // Only key and value are checked; the connection and column may still be unselected when
        // OK is enabled.
        if (!string.IsNullOrEmpty(fileName.Text) && !string.IsNullOrEmpty(configFile.Text))
        {
            createSchemaButton.Enabled = true;
            return;
        }

        createSchemaButton.Enabled = false;
    }

    /// <summary>
    /// Starts each time from the first registry item, so with duplicate keys differing only in
    /// case, the earliest one supplies the value.
    /// </summary>
    private void OnConnectionChanged(IEnumerable<ConnectionRegistryItem> registeredConnections)
    {
        foreach (ConnectionRegistryItem conn in registeredConnections)
        {
            // The first entry whose key matches the shown text, ignoring case, wins; with no
            // match, the value field keeps its text.
            if (!conn.Key.Equals(connections.Text, StringComparison.OrdinalIgnoreCase)) continue;

            foreach (ProviderParameter parameter in conn.Parameters)
            {
                // Only the first parameter named FileName, in any case, fills the value field.
                if (parameter.Name.Equals("FileName", StringComparison.OrdinalIgnoreCase))
                {
                    configFile.Text = parameter.Value;
                    break;
                }
            }
            break;
        }

        // Assigning configFile.Text already raises TextChanged when the text differs. This call
        // covers the cases where no text changed.
        FormDataChanged(null, null);
    }

    /// <summary>
    /// Disposes the designer container if there is one, then lets the base form release its
    /// controls.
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
    /// Designer layout. Tab order runs connection, value, mode, key, column, then OK and Cancel,
    /// which differs from the order the fields are declared in.
    /// </summary>
    private void InitializeComponent()
    {
        this.descriptionLabel = new Label();
        this.columnName = new ComboBox();
        this.columnNameLabel = new Label();
        this.fileName = new TextBox();
        this.connections = new ComboBox();
        this.connectionsLabel = new Label();
        this.createSchemaButton = new Button();
        this.cancelButton = new Button();
        this.dataDirection = new ComboBox();
        this.configFileLabel = new Label();
        this.configFile = new TextBox();
        this.dataDirectionLabel = new Label();
        this.fileNameLabel = new Label();
        this.SuspendLayout();
        // 
        // descriptionLabel
        // 
        this.descriptionLabel.AutoSize = true;
        this.descriptionLabel.Location = new Point(23, 22);
        this.descriptionLabel.Name = "descriptionLabel";
        this.descriptionLabel.Size = new Size(297, 13);
        this.descriptionLabel.TabIndex = 59;
        this.descriptionLabel.Text = "Select the connection and column to use.";
        // 
        // columnName
        // 
        this.columnName.DropDownStyle = ComboBoxStyle.DropDownList;
        this.columnName.FormattingEnabled = true;
        this.columnName.Location = new Point(170, 221);
        this.columnName.Name = "columnName";
        this.columnName.Size = new Size(288, 21);
        this.columnName.TabIndex = 4;
        // 
        // columnNameLabel
        // 
        this.columnNameLabel.AutoSize = true;
        this.columnNameLabel.Location = new Point(24, 224);
        this.columnNameLabel.Name = "columnNameLabel";
        this.columnNameLabel.Size = new Size(68, 13);
        this.columnNameLabel.TabIndex = 56;
        this.columnNameLabel.Text = "Column:";
        // 
        // fileName
        // 
        this.fileName.Location = new Point(170, 183);
        this.fileName.Name = "fileName";
        this.fileName.Size = new Size(288, 20);
        this.fileName.TabIndex = 3;
        // 
        // connections
        // 
        this.connections.DropDownStyle = ComboBoxStyle.DropDownList;
        this.connections.FormattingEnabled = true;
        this.connections.Location = new Point(170, 63);
        this.connections.Name = "connections";
        this.connections.Size = new Size(288, 21);
        this.connections.TabIndex = 0;
        // 
        // connectionsLabel
        // 
        this.connectionsLabel.AutoSize = true;
        this.connectionsLabel.Location = new Point(23, 66);
        this.connectionsLabel.Name = "connectionsLabel";
        this.connectionsLabel.Size = new Size(119, 13);
        this.connectionsLabel.TabIndex = 52;
        this.connectionsLabel.Text = "Connection:";
        // 
        // createSchemaButton
        // 
        this.createSchemaButton.Location = new Point(291, 270);
        this.createSchemaButton.Name = "createSchemaButton";
        this.createSchemaButton.Size = new Size(75, 23);
        this.createSchemaButton.TabIndex = 5;
        this.createSchemaButton.Text = "OK";
        this.createSchemaButton.UseVisualStyleBackColor = true;
        this.createSchemaButton.Click += new EventHandler(this.createSchemaButton_Click);
        // 
        // cancelButton
        // 
        this.cancelButton.DialogResult = DialogResult.Cancel;
        this.cancelButton.Location = new Point(383, 270);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new Size(75, 23);
        this.cancelButton.TabIndex = 6;
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
        // 
        // dataDirection
        // 
        this.dataDirection.DropDownStyle = ComboBoxStyle.DropDownList;
        this.dataDirection.FormattingEnabled = true;
        this.dataDirection.Items.AddRange(new object[] {
        "Source",
        "Target"});
        this.dataDirection.Location = new Point(170, 145);
        this.dataDirection.Name = "dataDirection";
        this.dataDirection.Size = new Size(288, 21);
        this.dataDirection.TabIndex = 2;
        // 
        // configFileLabel
        // 
        this.configFileLabel.AutoSize = true;
        this.configFileLabel.Location = new Point(23, 102);
        this.configFileLabel.Name = "configFileLabel";
        this.configFileLabel.Size = new Size(83, 13);
        this.configFileLabel.TabIndex = 61;
        this.configFileLabel.Text = "Value:";
        // 
        // configFile
        // 
        this.configFile.Location = new Point(170, 99);
        this.configFile.Name = "configFile";
        this.configFile.Size = new Size(288, 20);
        this.configFile.TabIndex = 1;
        // 
        // dataDirectionLabel
        // 
        this.dataDirectionLabel.AutoSize = true;
        this.dataDirectionLabel.Location = new Point(24, 154);
        this.dataDirectionLabel.Name = "dataDirectionLabel";
        this.dataDirectionLabel.Size = new Size(53, 13);
        this.dataDirectionLabel.TabIndex = 63;
        this.dataDirectionLabel.Text = "Mode:";
        // 
        // fileNameLabel
        // 
        this.fileNameLabel.AutoSize = true;
        this.fileNameLabel.Location = new Point(24, 186);
        this.fileNameLabel.Name = "fileNameLabel";
        this.fileNameLabel.Size = new Size(57, 13);
        this.fileNameLabel.TabIndex = 54;
        this.fileNameLabel.Text = "Key:";
        // 
        // ConnectionPickerDialog
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(483, 308);
        this.Controls.Add(this.configFile);
        this.Controls.Add(this.dataDirectionLabel);
        this.Controls.Add(this.configFileLabel);
        this.Controls.Add(this.dataDirection);
        this.Controls.Add(this.descriptionLabel);
        this.Controls.Add(this.columnName);
        this.Controls.Add(this.columnNameLabel);
        this.Controls.Add(this.fileNameLabel);
        this.Controls.Add(this.fileName);
        this.Controls.Add(this.connections);
        this.Controls.Add(this.connectionsLabel);
        this.Controls.Add(this.createSchemaButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ConnectionPickerDialog";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Select Connection";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
