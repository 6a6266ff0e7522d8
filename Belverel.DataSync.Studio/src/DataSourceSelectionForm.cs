/*
 * Modal dialog that collects a connection, a key, a name and several descriptive fields, which are
 * read back through its getters after it closes with OK. The constructor that takes registry items
 * fills the connection list with the keys of items of one looked-up data type. It also fills the
 * mode and schema lists, picks defaults and then wires change handlers that all call
 * onCheckMandatry. OK stays disabled until a connection is selected and both key and name are
 * non-empty. The parameterless constructor only builds and styles the layout.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync;

public sealed class DataSourceSelectionForm : Form
{
    #region Designer Code
    private IContainer components;
    private Label label1;
    private ComboBox cmb_Datasource;
    private Label label2;
    private TextBox text_Notes;
    private Label label3;
    private TextBox text_UniqueID;
    private Label label4;
    private ComboBox cmb_Schema;
    private Label label5;
    private TextBox text_Comment;
    private Label label6;
    private ComboBox cmb_Mode;
    private Label label7;
    private TextBox text_Summary;
    private Label label8;
    private TextBox text_Name;
    private Label label9;
    /// <summary>
    /// OK button and the form's AcceptButton; its enabled state is set by onCheckMandatry.
    /// </summary>
    private Button button1;
    /// <summary>
    /// Cancel button and the form's CancelButton, so Escape closes the dialog with
    /// DialogResult.Cancel.
    /// </summary>
    private Button button2;

    /// <summary>
    /// Leaves every list empty and attaches no change handlers, so OK keeps the default enabled
    /// state.
    /// </summary>
    public DataSourceSelectionForm()
    {
        InitializeComponent();
        localizeForm();
    }
    #endregion
    public DataSourceSelectionForm(System.Collections.Generic.IEnumerable<ConnectionRegistryItem> items)
    {
        InitializeComponent();
        localizeForm();
        cmb_Datasource.Items.Clear();
        // Each offered item is shown by its Key, which GetConnectionName later returns as the
        // combo text.
        foreach (var item in items.Where(r => r.DataType == StringLookup.Get(-85461924)))
        {
            cmb_Datasource.Items.Add(item.Key);
        }

        cmb_Mode.Items.AddRange(new object[] {
        StringLookup.Get(-85483633), StringLookup.Get(-85470953), StringLookup.Get(-85483648)});

        cmb_Schema.Items.AddRange(new object[] {
        StringLookup.Get(-85483633), StringLookup.Get(-85483629), StringLookup.Get(-85481644), StringLookup.Get(-85481688), StringLookup.Get(-85484443)});

        //Set Default Combobox options
        cmb_Mode.SelectedIndex = 0;
        cmb_Schema.SelectedIndex = 0;
        // Setting index 0 on an empty list would throw ArgumentOutOfRangeException, so an empty
        // list gets -1 instead, which keeps OK disabled.
        cmb_Datasource.SelectedIndex = (cmb_Datasource.Items.Count > 0) ? 0 : -1;

        // The handlers are attached after the defaults are set, so the call below evaluates the
        // initial state once.
        cmb_Datasource.SelectedIndexChanged += OnComboBoxSelectedValueChanged;
        text_UniqueID.TextChanged += OnTextBoxComboBoxValueChanged;
        text_Name.TextChanged += OnNameTextChanged;

        onCheckMandatry();
    }

    /// <summary>
    /// The combos use DropDownList, so the text is empty when nothing is selected.
    /// </summary>
    public string GetConnectionName()
    {
        return cmb_Datasource.Text;
    }

    public string GetKey()
    {
        return text_UniqueID.Text;
    }

    public string GetName()
    {
        return text_Name.Text;
    }

    public string GetSummary()
    {
        return text_Summary.Text;
    }

    public string GetMode()
    {
        return cmb_Mode.Text;
    }

    public string GetComment()
    {
        return text_Comment.Text;
    }

    public string GetSchema()
    {
        return cmb_Schema.Text;
    }

    public string GetNotes()
    {
        return text_Notes.Text;
    }

    [DebuggerStepThrough]
    private void localizeForm()
    {
        FormStyler.ApplyStyle((Form)this);
        FormStyler.Localize(this);
    }

    private void OnOK(object sender, EventArgs e)
    {
        // The result is set here because button1 carries no DialogResult of its own.
        DialogResult = DialogResult.OK;
        Close();
    }

    private void OnCancel(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    //Enable/disable OK Button based on the connection, the key and the name entered
    private void onCheckMandatry()
    {
        if ((cmb_Datasource.SelectedIndex >= 0) && !string.IsNullOrEmpty(GetKey()) && !string.IsNullOrEmpty(GetName()))
        {
            button1.Enabled = true;
        }
        else
        {
            button1.Enabled = false;
        }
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
        label1 = new Label();
        cmb_Datasource = new ComboBox();
        label2 = new Label();
        text_Notes = new TextBox();
        label3 = new Label();
        text_UniqueID = new TextBox();
        label4 = new Label();
        cmb_Schema = new ComboBox();
        label5 = new Label();
        text_Comment = new TextBox();
        label6 = new Label();
        cmb_Mode = new ComboBox();
        label7 = new Label();
        text_Summary = new TextBox();
        label8 = new Label();
        text_Name = new TextBox();
        label9 = new Label();
        button1 = new Button();
        button2 = new Button();
        SuspendLayout();
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new Point(23, 17);
        label1.Name = StringLookup.Get(-85471349);
        label1.Size = new Size(350, 13);
        label1.TabIndex = 0;
        label1.Text = StringLookup.Get(-85484418);
        // 
        // cmb_Datasource
        // 
        cmb_Datasource.DropDownStyle = ComboBoxStyle.DropDownList;
        cmb_Datasource.FormattingEnabled = true;
        cmb_Datasource.Location = new Point(155, 58);
        cmb_Datasource.Name = StringLookup.Get(-85483449);
        cmb_Datasource.Size = new Size(303, 21);
        cmb_Datasource.TabIndex = 2;
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new Point(50, 61);
        label2.Name = StringLookup.Get(-85483475);
        label2.Size = new Size(92, 13);
        label2.TabIndex = 1;
        label2.Text = StringLookup.Get(-85484496);
        // 
        // text_Notes
        // 
        text_Notes.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        text_Notes.Location = new Point(155, 323);
        text_Notes.Name = StringLookup.Get(-85484520);
        text_Notes.Size = new Size(303, 20);
        text_Notes.TabIndex = 16;
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new Point(33, 326);
        label3.Name = StringLookup.Get(-85484317);
        label3.Size = new Size(109, 13);
        label3.TabIndex = 15;
        label3.Text = StringLookup.Get(-85484298);
        // 
        // text_UniqueID
        // 
        text_UniqueID.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        text_UniqueID.Location = new Point(155, 113);
        text_UniqueID.Name = StringLookup.Get(-85484325);
        text_UniqueID.Size = new Size(303, 20);
        text_UniqueID.TabIndex = 4;
        // 
        // label4
        // 
        label4.AutoSize = true;
        label4.Location = new Point(78, 116);
        label4.Name = StringLookup.Get(-85484377);
        label4.Size = new Size(64, 13);
        label4.TabIndex = 3;
        label4.Text = StringLookup.Get(-85484358);
        // 
        // cmb_Schema
        // 
        cmb_Schema.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        cmb_Schema.DropDownStyle = ComboBoxStyle.DropDownList;
        cmb_Schema.FormattingEnabled = true;
        cmb_Schema.Location = new Point(155, 296);
        cmb_Schema.Name = StringLookup.Get(-85484412);
        cmb_Schema.Size = new Size(303, 21);
        cmb_Schema.TabIndex = 14;
        // 
        // label5
        // 
        label5.AutoSize = true;
        label5.Location = new Point(78, 299);
        label5.Name = StringLookup.Get(-85479182);
        label5.Size = new Size(64, 13);
        label5.TabIndex = 13;
        label5.Text = StringLookup.Get(-85484398);
        // 
        // text_Comment
        // 
        text_Comment.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        text_Comment.Location = new Point(155, 244);
        text_Comment.Multiline = true;
        text_Comment.Name = StringLookup.Get(-85484164);
        text_Comment.Size = new Size(303, 46);
        text_Comment.TabIndex = 12;
        // 
        // label6
        // 
        label6.AutoSize = true;
        label6.Location = new Point(78, 247);
        label6.Name = StringLookup.Get(-85472152);
        label6.Size = new Size(64, 13);
        label6.TabIndex = 11;
        label6.Text = StringLookup.Get(-85484213);
        // 
        // cmb_Mode
        // 
        cmb_Mode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        cmb_Mode.DropDownStyle = ComboBoxStyle.DropDownList;
        cmb_Mode.FormattingEnabled = true;
        cmb_Mode.Location = new Point(155, 217);
        cmb_Mode.Name = StringLookup.Get(-85484204);
        cmb_Mode.Size = new Size(303, 21);
        cmb_Mode.TabIndex = 10;
        // 
        // label7
        // 
        label7.AutoSize = true;
        label7.Location = new Point(73, 220);
        label7.Name = StringLookup.Get(-85471500);
        label7.Size = new Size(69, 13);
        label7.TabIndex = 9;
        label7.Text = StringLookup.Get(-85484250);
        // 
        // text_Summary
        // 
        text_Summary.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        text_Summary.Location = new Point(155, 165);
        text_Summary.Multiline = true;
        text_Summary.Name = StringLookup.Get(-85484237);
        text_Summary.Size = new Size(303, 46);
        text_Summary.TabIndex = 8;
        // 
        // label8
        // 
        label8.AutoSize = true;
        label8.Location = new Point(73, 168);
        label8.Name = StringLookup.Get(-85471431);
        label8.Size = new Size(69, 13);
        label8.TabIndex = 7;
        label8.Text = StringLookup.Get(-85484258);
        // 
        // text_Name
        // 
        text_Name.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        text_Name.Location = new Point(155, 139);
        text_Name.Name = StringLookup.Get(-85484053);
        text_Name.Size = new Size(303, 20);
        text_Name.TabIndex = 6;
        // 
        // label9
        // 
        label9.AutoSize = true;
        label9.Location = new Point(96, 142);
        label9.Name = StringLookup.Get(-85484043);
        label9.Size = new Size(46, 13);
        label9.TabIndex = 5;
        label9.Text = StringLookup.Get(-85484088);
        // 
        // button1
        // 
        button1.Location = new Point(291, 362);
        button1.Name = StringLookup.Get(-85479081);
        button1.Size = new Size(75, 23);
        button1.TabIndex = 17;
        button1.Text = StringLookup.Get(-85479132);
        button1.UseVisualStyleBackColor = true;
        button1.Click += OnOK;
        // 
        // button2
        // 
        button2.DialogResult = DialogResult.Cancel;
        button2.Location = new Point(383, 362);
        button2.Name = StringLookup.Get(-85479908);
        button2.Size = new Size(75, 23);
        button2.TabIndex = 18;
        button2.Text = StringLookup.Get(-85479703);
        button2.UseVisualStyleBackColor = true;
        button2.Click += OnCancel;
        // 
        // DataSourceSelectionForm
        // 
        AcceptButton = button1;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = button2;
        ClientSize = new Size(489, 396);
        Controls.Add(button1);
        Controls.Add(button2);
        Controls.Add(text_Notes);
        Controls.Add(label3);
        Controls.Add(text_UniqueID);
        Controls.Add(label4);
        Controls.Add(cmb_Schema);
        Controls.Add(label5);
        Controls.Add(text_Comment);
        Controls.Add(label6);
        Controls.Add(cmb_Mode);
        Controls.Add(label7);
        Controls.Add(text_Summary);
        Controls.Add(label8);
        Controls.Add(text_Name);
        Controls.Add(label9);
        Controls.Add(label1);
        Controls.Add(cmb_Datasource);
        Controls.Add(label2);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = StringLookup.Get(-85484071);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = StringLookup.Get(-85484125);
        ResumeLayout(false);
        PerformLayout();
    }

    private void OnComboBoxSelectedValueChanged(object sender, EventArgs e)
    {
        onCheckMandatry();
    }

    private void OnTextBoxComboBoxValueChanged(object sender, EventArgs e)
    {
        onCheckMandatry();
    }

    private void OnNameTextChanged(object sender, EventArgs e)
    {
        onCheckMandatry();
    }
}
