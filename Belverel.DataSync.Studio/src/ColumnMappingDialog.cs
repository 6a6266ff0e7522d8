/*
 * Modal dialog that collects a connection key, a name, a key column and a match column. The data
 * constructor fills the connection list from a filtered registry and both column lists from the
 * schema's display names, then picks defaults. It then wires change handlers so that OK stays
 * enabled only while a name is entered and a connection is chosen. Callers read the choices
 * through the Get methods once the dialog has closed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Belverel.DataSync;

internal sealed class ColumnMappingDialog : Form
{
    private IContainer components;
    private Button okButton;
    private Button cancelButton;
    private ComboBox connectionComboBox;
    private Label connectionLabel;
    private TextBox nameTextBox;
    private Label nameLabel;
    private ComboBox keyColumnComboBox;
    private Label keyColumnLabel;
    private ComboBox matchColumnComboBox;
    private Label matchColumnLabel;
    private Label descriptionLabel;

    public ColumnMappingDialog()
    {
        this.InitializeComponent();
        this.InitializeUI();
    }

    public ColumnMappingDialog(System.Collections.Generic.IEnumerable<ConnectionRegistryItem> connections, DataSchema schema)
    {
        this.InitializeComponent();
        this.InitializeUI();
        this.connectionComboBox.Items.Clear();
        // Only connections whose DataType equals one of two looked-up strings are offered. The
        // first is selected when any exist, so the user never starts with an empty choice.
        foreach (ConnectionRegistryItem connection in from item in connections
                                                      where item.DataType == StringLookup.o(-85460040) || item.DataType == StringLookup.o(-85482540)
                                                      select item)
        {
            this.connectionComboBox.Items.Add(connection.Key);
        }
        if (this.connectionComboBox.Items.Count > 0)
        {
            this.connectionComboBox.SelectedIndex = 0;
        }
        this.keyColumnComboBox.Items.Clear();
        // A fixed entry goes in before the sorted names, so SelectedIndex 0 picks that entry as
        // the default. For example, columns B and A give the order fixed, A, B.
        this.keyColumnComboBox.Items.Add(StringLookup.o(-85483401));
        foreach (DataSchemaItem keyItem in from item in schema.Map
                                           orderby item.ColumnDisplayNameA
                                           select item)
        {
            this.keyColumnComboBox.Items.Add(keyItem.ColumnDisplayNameA);
        }
        this.keyColumnComboBox.SelectedIndex = 0;
        // A column whose name matches the looked-up string, ignoring case, replaces the default.
        // Setting Text on this DropDownList combo selects the item with that text.
        foreach (DataSchemaItem keyCandidate in schema.Map)
        {
            if (keyCandidate.ColumnDisplayNameA.Equals(StringLookup.o(-85460902), StringComparison.OrdinalIgnoreCase))
            {
                this.keyColumnComboBox.Text = keyCandidate.ColumnDisplayNameA;
                break;
            }
        }
        this.matchColumnComboBox.Items.Clear();
        this.matchColumnComboBox.Items.Add(StringLookup.o(-85483401));
        foreach (DataSchemaItem matchItem in from item in schema.Map
                                             orderby item.ColumnDisplayNameA
                                             select item)
        {
            this.matchColumnComboBox.Items.Add(matchItem.ColumnDisplayNameA);
        }
        this.matchColumnComboBox.SelectedIndex = 0;
        // Only the first unique column is applied. The named-column check below runs afterwards,
        // so its match wins when both exist.
        foreach (DataSchemaItem uniqueColumn in schema.GetUniqueColumns())
        {
            this.matchColumnComboBox.Text = uniqueColumn.ColumnDisplayNameA;
            break;
        }
        foreach (DataSchemaItem matchCandidate in schema.Map)
        {
            if (matchCandidate.ColumnDisplayNameA.Equals(StringLookup.o(-85460953), StringComparison.OrdinalIgnoreCase))
            {
                this.matchColumnComboBox.Text = matchCandidate.ColumnDisplayNameA;
                break;
            }
        }
        // Handlers are attached only after the lists are filled, so setting SelectedIndex above
        // triggers no validation. The explicit call then sets the starting OK state.
        this.nameTextBox.TextChanged += new EventHandler(this.NameTextBox_TextChanged);
        this.connectionComboBox.SelectedIndexChanged += new EventHandler(this.ConnectionComboBox_SelectedIndexChanged);
        this.ValidateSettings();
    }

    /// <summary>
    /// The Get methods return each control's current Text. For the column combos this can be the
    /// fixed first entry.
    /// </summary>
    public string GetSelectedConnection()
    {
        return this.connectionComboBox.Text;
    }

    public string GetEnteredName()
    {
        return this.nameTextBox.Text;
    }

    public string GetKeyColumn()
    {
        return this.keyColumnComboBox.Text;
    }

    public string GetMatchColumn()
    {
        return this.matchColumnComboBox.Text;
    }

    [DebuggerStepThrough]
    private void InitializeUI()
    {
        FormStyler.o(this);
        FormStyler.r(this);
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
        // The OK button has no DialogResult of its own, unlike Cancel, so the result is set here
        // before closing.
        base.DialogResult = DialogResult.OK;
        base.Close();
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
        base.DialogResult = DialogResult.Cancel;
        base.Close();
    }

    private void ValidateSettings()
    {
        // With an empty filtered connection list, SelectedIndex stays at -1, and OK remains
        // disabled whatever name is typed.
        if (!string.IsNullOrEmpty(this.nameTextBox.Text) && this.connectionComboBox.SelectedIndex > -1)
        {
            this.okButton.Enabled = true;
            return;
        }
        this.okButton.Enabled = false;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds and places the controls and wires only the OK and Cancel clicks. With the
    /// parameterless constructor the lists stay empty and OK keeps its default enabled state.
    /// </summary>
    private void InitializeComponent()
    {
        this.okButton = new Button();
        this.cancelButton = new Button();
        this.connectionComboBox = new ComboBox();
        this.connectionLabel = new Label();
        this.nameTextBox = new TextBox();
        this.nameLabel = new Label();
        this.keyColumnComboBox = new ComboBox();
        this.keyColumnLabel = new Label();
        this.matchColumnComboBox = new ComboBox();
        this.matchColumnLabel = new Label();
        this.descriptionLabel = new Label();
        base.SuspendLayout();
        this.okButton.Location = new Point(282, 238);
        this.okButton.Name = StringLookup.o(-85479081);
        this.okButton.Size = new Size(75, 23);
        this.okButton.TabIndex = 5;
        this.okButton.Text = StringLookup.o(-85479132);
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new EventHandler(this.OkButton_Click);
        this.cancelButton.DialogResult = DialogResult.Cancel;
        this.cancelButton.Location = new Point(374, 238);
        this.cancelButton.Name = StringLookup.o(-85479908);
        this.cancelButton.Size = new Size(75, 23);
        this.cancelButton.TabIndex = 6;
        this.cancelButton.Text = StringLookup.o(-85479703);
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
        this.connectionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        this.connectionComboBox.FormattingEnabled = true;
        this.connectionComboBox.Location = new Point(161, 66);
        this.connectionComboBox.Name = StringLookup.o(-85483449);
        this.connectionComboBox.Size = new Size(288, 21);
        this.connectionComboBox.TabIndex = 39;
        this.connectionLabel.AutoSize = true;
        this.connectionLabel.Location = new Point(27, 69);
        this.connectionLabel.Name = StringLookup.o(-85483475);
        this.connectionLabel.Size = new Size(94, 13);
        this.connectionLabel.TabIndex = 40;
        this.connectionLabel.Text = StringLookup.o(-85483461);
        this.nameTextBox.Location = new Point(161, 107);
        this.nameTextBox.Name = StringLookup.o(-85483517);
        this.nameTextBox.Size = new Size(288, 20);
        this.nameTextBox.TabIndex = 41;
        this.nameLabel.AutoSize = true;
        this.nameLabel.Location = new Point(27, 110);
        this.nameLabel.Name = StringLookup.o(-85483281);
        this.nameLabel.Size = new Size(68, 13);
        this.nameLabel.TabIndex = 42;
        this.nameLabel.Text = StringLookup.o(-85483275);
        this.keyColumnComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        this.keyColumnComboBox.FormattingEnabled = true;
        this.keyColumnComboBox.Location = new Point(161, 155);
        this.keyColumnComboBox.Name = StringLookup.o(-85483321);
        this.keyColumnComboBox.Size = new Size(288, 21);
        this.keyColumnComboBox.TabIndex = 44;
        this.keyColumnLabel.AutoSize = true;
        this.keyColumnLabel.Location = new Point(27, 158);
        this.keyColumnLabel.Name = StringLookup.o(-85471431);
        this.keyColumnLabel.Size = new Size(107, 13);
        this.keyColumnLabel.TabIndex = 45;
        this.keyColumnLabel.Text = StringLookup.o(-85483348);
        this.matchColumnComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        this.matchColumnComboBox.FormattingEnabled = true;
        this.matchColumnComboBox.Location = new Point(161, 192);
        this.matchColumnComboBox.Name = StringLookup.o(-85483344);
        this.matchColumnComboBox.Size = new Size(288, 21);
        this.matchColumnComboBox.TabIndex = 46;
        this.matchColumnLabel.AutoSize = true;
        this.matchColumnLabel.Location = new Point(27, 195);
        this.matchColumnLabel.Name = StringLookup.o(-85472152);
        this.matchColumnLabel.Size = new Size(91, 13);
        this.matchColumnLabel.TabIndex = 47;
        this.matchColumnLabel.Text = StringLookup.o(-85483389);
        this.descriptionLabel.AutoSize = true;
        this.descriptionLabel.Location = new Point(27, 25);
        this.descriptionLabel.Name = StringLookup.o(-85471349);
        this.descriptionLabel.Size = new Size(283, 13);
        this.descriptionLabel.TabIndex = 48;
        this.descriptionLabel.Text = StringLookup.o(-85483159);
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(482, 284);
        base.Controls.Add(this.descriptionLabel);
        base.Controls.Add(this.matchColumnComboBox);
        base.Controls.Add(this.matchColumnLabel);
        base.Controls.Add(this.keyColumnComboBox);
        base.Controls.Add(this.keyColumnLabel);
        base.Controls.Add(this.nameTextBox);
        base.Controls.Add(this.nameLabel);
        base.Controls.Add(this.connectionComboBox);
        base.Controls.Add(this.connectionLabel);
        base.Controls.Add(this.okButton);
        base.Controls.Add(this.cancelButton);
        base.FormBorderStyle = FormBorderStyle.FixedDialog;
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = StringLookup.o(-85483220);
        base.ShowInTaskbar = false;
        base.StartPosition = FormStartPosition.CenterParent;
        this.Text = StringLookup.o(-85483212);
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    /// <summary>
    /// Runs on every keystroke so that OK follows the name field.
    /// </summary>
    private void NameTextBox_TextChanged(object sender, EventArgs e)
    {
        this.ValidateSettings();
    }

    private void ConnectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.ValidateSettings();
    }
}
