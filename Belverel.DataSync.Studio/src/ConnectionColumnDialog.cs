/*
 * A modal dialog for adding a lookup: the user picks a connection, types a name and chooses a key
 * column from a schema map. The data constructor fills both lists and preselects a column, then
 * wires the change handlers so that OK is enabled only while a name is entered and a connection is
 * selected. After the dialog closes with OK, callers read the three choices through the getter
 * methods.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync;

internal sealed class ConnectionColumnDialog : Form
{
    private IContainer components;

    private Button buttonOK;

    private Button buttonCancel;

    private ComboBox cboConnectionName;

    private Label label1;

    private TextBox txtLookupName;

    private Label label2;

    private ComboBox cboLookupColumn;

    private Label label3;

    private Label lbTitle;

    /// <summary>
    /// Builds the controls only: the lists stay empty, InitForm is not called and OK keeps its
    /// default enabled state.
    /// </summary>
    public ConnectionColumnDialog()
    {
        InitializeComponent();
    }

    public ConnectionColumnDialog(System.Collections.Generic.IEnumerable<ConnectionRegistryItem> connections, DataSchema schema)
    {
        InitializeComponent();
        InitForm();
        cboConnectionName.Items.Clear();
        // Only connections whose DataType is exactly one of the two type-name strings are offered,
        // listed by Key.
        foreach (ConnectionRegistryItem sourceConnection in connections)
        {
            if (sourceConnection.DataType == "System.Data.DataTable" || sourceConnection.DataType == "System.Data.DataView")
            {
                cboConnectionName.Items.Add(sourceConnection.Key);
            }
        }
        if (cboConnectionName.Items.Count > 0)
        {
            cboConnectionName.SelectedIndex = 0;
        }
        cboLookupColumn.Items.Clear();
        // "[none]" sits at index 0, ahead of the map columns sorted by ColumnDisplayNameA, so the
        // default selection below has a fallback.
        cboLookupColumn.Items.Add("[none]");
        foreach (DataSchemaItem mapItem in (System.Collections.Generic.IEnumerable<DataSchemaItem>)System.Linq.Enumerable.OrderBy((System.Collections.Generic.IEnumerable<DataSchemaItem>)schema.Map, (System.Func<DataSchemaItem, string>)((DataSchemaItem m) => m.ColumnDisplayNameA)))
        {
            cboLookupColumn.Items.Add(mapItem.ColumnDisplayNameA);
        }
        cboLookupColumn.SelectedIndex = 0;
        // Only the first unique column is used. A later "ID" match overrides it, so for columns
        // "Code" (unique) and "Id", "Id" ends up chosen.
        foreach (DataSchemaItem item in schema.GetUniqueColumns())
        {
            cboLookupColumn.Text = item.ColumnDisplayNameA;
            break;
        }
        foreach (DataSchemaItem mapItem2 in schema.Map)
        {
            if (mapItem2.ColumnDisplayNameA.Equals("ID", StringComparison.OrdinalIgnoreCase))
            {
                cboLookupColumn.Text = mapItem2.ColumnDisplayNameA;
                break;
            }
        }
        // The handlers are attached after the lists are filled, so the explicit CheckCompleted
        // call below sets the initial OK state.
        txtLookupName.TextChanged += txtLookupName_TextChanged;
        cboConnectionName.SelectedIndexChanged += cboConnectionName_SelectedIndexChanged;
        CheckCompleted();
    }

    public string GetSelectedConnectionKey()
    {
        return cboConnectionName.Text;
    }

    public string GetEnteredName()
    {
        return txtLookupName.Text;
    }

    public string GetSelectedColumn()
    {
        // This can return "[none]" when no key column was chosen.
        return cboLookupColumn.Text;
    }

    [System.Diagnostics.DebuggerStepThrough]
    private void InitForm()
    {
        FormStyler.o(this);
        FormStyler.r(this);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.buttonOK = new System.Windows.Forms.Button();
        this.buttonCancel = new System.Windows.Forms.Button();
        this.cboConnectionName = new System.Windows.Forms.ComboBox();
        this.label1 = new System.Windows.Forms.Label();
        this.txtLookupName = new System.Windows.Forms.TextBox();
        this.label2 = new System.Windows.Forms.Label();
        this.cboLookupColumn = new System.Windows.Forms.ComboBox();
        this.label3 = new System.Windows.Forms.Label();
        this.lbTitle = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // buttonOK
        // 
        this.buttonOK.Location = new System.Drawing.Point(282, 199);
        this.buttonOK.Name = "buttonOK";
        this.buttonOK.Size = new System.Drawing.Size(75, 23);
        this.buttonOK.TabIndex = 5;
        this.buttonOK.Text = "&OK";
        this.buttonOK.UseVisualStyleBackColor = true;
        this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
        // 
        // buttonCancel
        // 
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(374, 199);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new System.Drawing.Size(75, 23);
        this.buttonCancel.TabIndex = 6;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
        // 
        // cboConnectionName
        // 
        this.cboConnectionName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cboConnectionName.FormattingEnabled = true;
        this.cboConnectionName.Location = new System.Drawing.Point(161, 66);
        this.cboConnectionName.Name = "cboConnectionName";
        this.cboConnectionName.Size = new System.Drawing.Size(288, 21);
        this.cboConnectionName.TabIndex = 39;
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(27, 69);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(105, 13);
        this.label1.TabIndex = 40;
        this.label1.Text = "Lookup Connection:";
        // 
        // txtLookupName
        // 
        this.txtLookupName.Location = new System.Drawing.Point(161, 107);
        this.txtLookupName.Name = "txtLookupName";
        this.txtLookupName.Size = new System.Drawing.Size(288, 20);
        this.txtLookupName.TabIndex = 41;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(27, 110);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(77, 13);
        this.label2.TabIndex = 42;
        this.label2.Text = "Lookup Name:";
        // 
        // cboMapColumn
        // 
        this.cboLookupColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cboLookupColumn.FormattingEnabled = true;
        this.cboLookupColumn.Location = new System.Drawing.Point(161, 147);
        this.cboLookupColumn.Name = "cboMapColumn";
        this.cboLookupColumn.Size = new System.Drawing.Size(288, 21);
        this.cboLookupColumn.TabIndex = 46;
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point(27, 150);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(91, 13);
        this.label3.TabIndex = 47;
        this.label3.Text = "Lookup Source Key";
        // 
        // lbTitle
        // 
        this.lbTitle.AutoSize = true;
        this.lbTitle.Location = new System.Drawing.Point(27, 25);
        this.lbTitle.Name = "lbTitle";
        this.lbTitle.Size = new System.Drawing.Size(352, 13);
        this.lbTitle.TabIndex = 48;
        this.lbTitle.Text = "Add a New Lookup Connection by select the connection below";
        // 
        // TableMapLookupAddDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(482, 247);
        this.Controls.Add(this.lbTitle);
        this.Controls.Add(this.cboLookupColumn);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.txtLookupName);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.cboConnectionName);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.buttonOK);
        this.Controls.Add(this.buttonCancel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "TableMapLookupAddDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "New Table Map/Lookup";
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    private void buttonOK_Click(object sender, EventArgs e)
    {
        base.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.Close();
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
        base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.Close();
    }

    private void CheckCompleted()
    {
        // Both conditions must hold: an empty name or no selected connection (index -1, e.g. an
        // empty list) disables OK.
        if (!string.IsNullOrEmpty(this.txtLookupName.Text) && this.cboConnectionName.SelectedIndex > -1)
        {
            this.buttonOK.Enabled = true;
        }
        else
        {
            this.buttonOK.Enabled = false;
        }
    }

    private void txtLookupName_TextChanged(object sender, EventArgs e)
    {
        this.CheckCompleted();
    }

    private void cboConnectionName_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.CheckCompleted();
    }
}
