/*
 * A modal dialog that edits a setting's key and display text and lets the user tick entries in six
 * checked lists, laid out as two groups of three columns. The eight-list constructor keeps its
 * first six lists as item sources, binds one to each box, and pre-ticks the middle column of each
 * group from its last two lists. On OK, each box's ticked entries go into the seventh to twelfth
 * slots, which the caller reads back through the matching getters after ShowDialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

internal sealed class SelectionDialog : Form
{
    /// <summary>
    /// The first six slots feed the boxes: first to primary left, second to alternative left, third
    /// to primary middle, fourth to alternative middle, fifth to primary right, sixth to
    /// alternative right.
    /// </summary>
    private List<string> _sqlSettings;
    private List<string> _sqlUpdateSettings;
    private List<string> _sqlInsertSettings;
    private List<string> _sqlDestroySettings;
    private List<string> _oleDbSettings;
    private List<string> _oleDbUpdateSettings;
    /// <summary>
    /// Slots seven to twelve receive ticked entries on OK in that same box order; the constructor's
    /// last two arguments are used only for pre-ticking and are not stored here.
    /// </summary>
    private List<string> _oleDbInsertSettings;
    private List<string> _oleDbDestroySettings;
    private List<string> _altSqlDestroySettings;
    private List<string> _altSqlUpdateSettings;
    private List<string> _altSqlInsertSettings;
    private List<string> _altSqlSettings;

    private IContainer components;
    private GroupBox grpPrimary;
    private Label lblPrimaryClear;
    private Label lblPrimaryCreate;
    private Label lblPrimarySelect;
    private CheckedListBox lstPrimaryRight;
    private CheckedListBox lstPrimaryMiddle;
    private CheckedListBox lstPrimaryLeft;
    private GroupBox grpAlternative;
    private Label lblAltClear;
    private Label lblAltCreate;
    private Label lblAltSelect;
    private CheckedListBox lstAltRight;
    private CheckedListBox lstAltMiddle;
    private CheckedListBox lstAltLeft;
    private Button btnOk;
    private Button btnCancel;
    private Label lblName;
    private Label lblDescription;
    private TextBox txtName;
    private TextBox txtDescription;

    public SelectionDialog()
    {
        InitializeComponent();
        // ApplyLocalizedText must come after InitializeComponent, because the controls it writes
        // to are null until then.
        ApplyLocalizedText();
        FormStyler.Localize(this);
        FormStyler.ApplyTheme(this);
    }

    public SelectionDialog(List<string> sqlSettings, List<string> sqlUpdateSettings, List<string> sqlInsertSettings, List<string> sqlDestroySettings,
        List<string> oleDbSettings, List<string> oleDbUpdateSettings, List<string> oleDbInsertSettings, List<string> oleDbDestroySettings)
    {
        InitializeComponent();
        ApplyLocalizedText();
        FormStyler.Localize(this);
        FormStyler.ApplyTheme(this);

        // The setters keep the caller's list references, and a null list makes BindList throw from
        // Cast.
        SetFirstItems(sqlSettings);
        SetSecondItems(sqlUpdateSettings);
        SetThirdItems(sqlInsertSettings);
        SetFourthItems(sqlDestroySettings);
        SetFifthItems(oleDbSettings);
        SetSixthItems(oleDbUpdateSettings);

        BindList(lstPrimaryLeft, GetFirstItems());
        BindList(lstAltLeft, GetSecondItems());
        BindList(lstPrimaryMiddle, GetThirdItems());
        BindList(lstAltMiddle, GetFourthItems());
        BindList(lstPrimaryRight, GetFifthItems());
        BindList(lstAltRight, GetSixthItems());

        // Only the middle column of each group is pre-ticked; values with no matching entry are
        // ignored.
        CheckItems(lstPrimaryMiddle, oleDbInsertSettings);
        CheckItems(lstAltMiddle, oleDbDestroySettings);
    }

    public string NameText
    {
        get { return txtName.Text; }
        set { txtName.Text = value; }
    }

    public string DescriptionText
    {
        get { return txtDescription.Text; }
        set { txtDescription.Text = value; }
    }

    /// <summary>
    /// Getters return the stored list itself, not a copy.
    /// </summary>
    public List<string> GetFirstItems()
    {
        return _sqlSettings;
    }

    public void SetFirstItems(List<string> value)
    {
        _sqlSettings = value;
    }

    public List<string> GetSecondItems()
    {
        return _sqlUpdateSettings;
    }

    public void SetSecondItems(List<string> value)
    {
        _sqlUpdateSettings = value;
    }

    public List<string> GetThirdItems()
    {
        return _sqlInsertSettings;
    }

    public void SetThirdItems(List<string> value)
    {
        _sqlInsertSettings = value;
    }

    public List<string> GetFourthItems()
    {
        return _sqlDestroySettings;
    }

    public void SetFourthItems(List<string> value)
    {
        _sqlDestroySettings = value;
    }

    public List<string> GetFifthItems()
    {
        return _oleDbSettings;
    }

    public void SetFifthItems(List<string> value)
    {
        _oleDbSettings = value;
    }

    public List<string> GetSixthItems()
    {
        return _oleDbUpdateSettings;
    }

    public void SetSixthItems(List<string> value)
    {
        _oleDbUpdateSettings = value;
    }

    public List<string> GetSeventhItems()
    {
        return _oleDbInsertSettings;
    }

    public void SetSeventhItems(List<string> value)
    {
        _oleDbInsertSettings = value;
    }

    public List<string> GetEighthItems()
    {
        return _oleDbDestroySettings;
    }

    public void SetEighthItems(List<string> value)
    {
        _oleDbDestroySettings = value;
    }

    public List<string> GetNinthItems()
    {
        return _altSqlDestroySettings;
    }

    public void SetNinthItems(List<string> value)
    {
        _altSqlDestroySettings = value;
    }

    public List<string> GetTenthItems()
    {
        return _altSqlUpdateSettings;
    }

    public void SetTenthItems(List<string> value)
    {
        _altSqlUpdateSettings = value;
    }

    public List<string> GetEleventhItems()
    {
        return _altSqlInsertSettings;
    }

    public void SetEleventhItems(List<string> value)
    {
        _altSqlInsertSettings = value;
    }

    public List<string> GetTwelfthItems()
    {
        return _altSqlSettings;
    }

    public void SetTwelfthItems(List<string> value)
    {
        _altSqlSettings = value;
    }

    public void ApplyLocalizedText()
    {
        Text = UiStrings.LoadString60();
        this.lblName.Text = UiStrings.LoadString58();
        this.lblDescription.Text = UiStrings.LoadString57();
        this.grpPrimary.Text = UiStrings.LoadString54();
        this.grpAlternative.Text = UiStrings.LoadString53();
        this.lblPrimarySelect.Text = UiStrings.LoadString56();
        this.lblPrimaryCreate.Text = UiStrings.LoadString59();
        this.lblPrimaryClear.Text = UiStrings.LoadString55();
        this.lblAltSelect.Text = UiStrings.LoadString56();
        this.lblAltCreate.Text = UiStrings.LoadString59();
        this.lblAltClear.Text = UiStrings.LoadString55();
        this.btnOk.Text = UiStrings.LoadString72();
        this.btnCancel.Text = UiStrings.LoadString02();
    }

    /// <summary>
    /// Clearing first makes a second bind replace the entries rather than append to them.
    /// </summary>
    private void BindList(CheckedListBox list, IEnumerable<string> values)
    {
        list.Items.Clear();
        list.Items.AddRange(values.Cast<object>().ToArray());
    }

    /// <summary>
    /// For each value, the scan stops at the first entry with equal text (ordinal comparison), so
    /// entries [a, b, a] with values [a, c] tick only index 0. Indices are collected first and
    /// ticked after the loops. An empty value list ticks nothing.
    /// </summary>
    private void CheckItems(CheckedListBox list, IEnumerable<string> values)
    {
        var indexList = new List<int>();

        foreach (var setting in values)
        {
            for (int i = 0; i < list.Items.Count; i++)
            {
                if ((string)list.Items[i] == setting)
                {
                    indexList.Add(i);
                    break;
                }
            }
        }

        foreach (var index in indexList)
        {
            list.SetItemChecked(index, true);
        }
    }

    /// <summary>
    /// Returns a new list in box order, empty when nothing is ticked.
    /// </summary>
    private List<string> GetCheckedItems(CheckedListBox list)
    {
        return list.CheckedItems.Cast<object>().Select(setting => setting.ToString()).ToList();
    }

    private void Cancel_Click(object sender, EventArgs e)
    {
        // Cancelling leaves every slot as it was.
        DialogResult = DialogResult.Cancel;
        Close();
    }

    private void Ok_Click(object sender, EventArgs e)
    {
        // Each call replaces a slot with a fresh list, even an empty one, so earlier contents of
        // slots seven to twelve are lost.
        SetSeventhItems(GetCheckedItems(lstPrimaryLeft));
        SetEighthItems(GetCheckedItems(lstAltLeft));
        SetNinthItems(GetCheckedItems(lstPrimaryMiddle));
        SetTenthItems(GetCheckedItems(lstAltMiddle));
        SetEleventhItems(GetCheckedItems(lstPrimaryRight));
        SetTwelfthItems(GetCheckedItems(lstAltRight));

        DialogResult = DialogResult.OK;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Both groups use identical control positions so their columns line up, and OK and Cancel are
    /// wired to their handlers here; the captions set here are replaced by ApplyLocalizedText.
    /// </summary>
    private void InitializeComponent()
    {
        this.grpPrimary = new GroupBox();
        this.lblPrimaryClear = new Label();
        this.lblPrimaryCreate = new Label();
        this.lblPrimarySelect = new Label();
        this.lstPrimaryRight = new CheckedListBox();
        this.lstPrimaryMiddle = new CheckedListBox();
        this.lstPrimaryLeft = new CheckedListBox();
        this.grpAlternative = new GroupBox();
        this.lblAltClear = new Label();
        this.lblAltCreate = new Label();
        this.lblAltSelect = new Label();
        this.lstAltRight = new CheckedListBox();
        this.lstAltMiddle = new CheckedListBox();
        this.lstAltLeft = new CheckedListBox();
        this.btnOk = new Button();
        this.btnCancel = new Button();
        this.lblName = new Label();
        this.lblDescription = new Label();
        this.txtName = new TextBox();
        this.txtDescription = new TextBox();
        this.grpPrimary.SuspendLayout();
        this.grpAlternative.SuspendLayout();
        this.SuspendLayout();

        this.grpPrimary.Controls.Add(this.lblPrimaryClear);
        this.grpPrimary.Controls.Add(this.lblPrimaryCreate);
        this.grpPrimary.Controls.Add(this.lblPrimarySelect);
        this.grpPrimary.Controls.Add(this.lstPrimaryRight);
        this.grpPrimary.Controls.Add(this.lstPrimaryMiddle);
        this.grpPrimary.Controls.Add(this.lstPrimaryLeft);
        this.grpPrimary.Location = new System.Drawing.Point(12, 114);
        this.grpPrimary.Name = "grpSqlConnection";
        this.grpPrimary.Size = new System.Drawing.Size(638, 185);
        this.grpPrimary.TabIndex = 6;
        this.grpPrimary.TabStop = false;
        this.grpPrimary.Text = "Sql Connection";

        this.lblPrimaryClear.AutoSize = true;
        this.lblPrimaryClear.Location = new System.Drawing.Point(438, 28);
        this.lblPrimaryClear.Name = "lblDirClear";
        this.lblPrimaryClear.Size = new System.Drawing.Size(87, 13);
        this.lblPrimaryClear.TabIndex = 10;
        this.lblPrimaryClear.Text = "Clear";

        this.lblPrimaryCreate.AutoSize = true;
        this.lblPrimaryCreate.Location = new System.Drawing.Point(226, 28);
        this.lblPrimaryCreate.Name = "lblDirCreateNew";
        this.lblPrimaryCreate.Size = new System.Drawing.Size(101, 13);
        this.lblPrimaryCreate.TabIndex = 9;
        this.lblPrimaryCreate.Text = "Create New Setting";

        this.lblPrimarySelect.AutoSize = true;
        this.lblPrimarySelect.Location = new System.Drawing.Point(15, 28);
        this.lblPrimarySelect.Name = "lblDirSelectSetting";
        this.lblPrimarySelect.Size = new System.Drawing.Size(101, 13);
        this.lblPrimarySelect.TabIndex = 8;
        this.lblPrimarySelect.Text = "Select Setting";

        this.lstPrimaryRight.FormattingEnabled = true;
        this.lstPrimaryRight.Location = new System.Drawing.Point(441, 58);
        this.lstPrimaryRight.Name = "lstOleDbDestroySettings";
        this.lstPrimaryRight.Size = new System.Drawing.Size(179, 109);
        this.lstPrimaryRight.TabIndex = 2;

        this.lstPrimaryMiddle.FormattingEnabled = true;
        this.lstPrimaryMiddle.Location = new System.Drawing.Point(229, 58);
        this.lstPrimaryMiddle.Name = "lstOleDbInsertSettings";
        this.lstPrimaryMiddle.Size = new System.Drawing.Size(179, 109);
        this.lstPrimaryMiddle.TabIndex = 1;

        this.lstPrimaryLeft.FormattingEnabled = true;
        this.lstPrimaryLeft.Location = new System.Drawing.Point(15, 58);
        this.lstPrimaryLeft.Name = "lstOleDbUpdateSettings";
        this.lstPrimaryLeft.Size = new System.Drawing.Size(179, 109);
        this.lstPrimaryLeft.TabIndex = 0;

        this.grpAlternative.Controls.Add(this.lblAltClear);
        this.grpAlternative.Controls.Add(this.lblAltCreate);
        this.grpAlternative.Controls.Add(this.lblAltSelect);
        this.grpAlternative.Controls.Add(this.lstAltRight);
        this.grpAlternative.Controls.Add(this.lstAltMiddle);
        this.grpAlternative.Controls.Add(this.lstAltLeft);
        this.grpAlternative.Location = new System.Drawing.Point(12, 315);
        this.grpAlternative.Name = "grpAltSql";
        this.grpAlternative.Size = new System.Drawing.Size(638, 185);
        this.grpAlternative.TabIndex = 7;
        this.grpAlternative.TabStop = false;
        this.grpAlternative.Text = "Alternative Sql Database";

        this.lblAltClear.AutoSize = true;
        this.lblAltClear.Location = new System.Drawing.Point(438, 28);
        this.lblAltClear.Name = "lblDirClear";
        this.lblAltClear.Size = new System.Drawing.Size(87, 13);
        this.lblAltClear.TabIndex = 10;
        this.lblAltClear.Text = "Clear";

        this.lblAltCreate.AutoSize = true;
        this.lblAltCreate.Location = new System.Drawing.Point(226, 28);
        this.lblAltCreate.Name = "lblDirCreateNew";
        this.lblAltCreate.Size = new System.Drawing.Size(101, 13);
        this.lblAltCreate.TabIndex = 9;
        this.lblAltCreate.Text = "Create New Setting";

        this.lblAltSelect.AutoSize = true;
        this.lblAltSelect.Location = new System.Drawing.Point(15, 28);
        this.lblAltSelect.Name = "lblDirSelectSetting";
        this.lblAltSelect.Size = new System.Drawing.Size(101, 13);
        this.lblAltSelect.TabIndex = 8;
        this.lblAltSelect.Text = "Select Setting";

        this.lstAltRight.FormattingEnabled = true;
        this.lstAltRight.Location = new System.Drawing.Point(441, 56);
        this.lstAltRight.Name = "lstOleDbDestroySettings";
        this.lstAltRight.Size = new System.Drawing.Size(179, 109);
        this.lstAltRight.TabIndex = 2;

        this.lstAltMiddle.FormattingEnabled = true;
        this.lstAltMiddle.Location = new System.Drawing.Point(229, 56);
        this.lstAltMiddle.Name = "lstOleDbInsertSettings";
        this.lstAltMiddle.Size = new System.Drawing.Size(179, 109);
        this.lstAltMiddle.TabIndex = 1;

        this.lstAltLeft.FormattingEnabled = true;
        this.lstAltLeft.Location = new System.Drawing.Point(15, 56);
        this.lstAltLeft.Name = "lstOleDbUpdateSettings";
        this.lstAltLeft.Size = new System.Drawing.Size(179, 109);
        this.lstAltLeft.TabIndex = 0;

        this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        this.btnOk.Location = new System.Drawing.Point(493, 518);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new System.Drawing.Size(75, 23);
        this.btnOk.TabIndex = 2;
        this.btnOk.Text = "OK";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += Ok_Click;

        this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        this.btnCancel.Location = new System.Drawing.Point(574, 518);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 3;
        this.btnCancel.Text = "Cancel";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.Click += Cancel_Click;

        this.lblName.AutoSize = true;
        this.lblName.Location = new System.Drawing.Point(12, 16);
        this.lblName.Name = "lblName";
        this.lblName.Size = new System.Drawing.Size(61, 13);
        this.lblName.TabIndex = 10;
        this.lblName.Text = "Setting Key";

        this.lblDescription.AutoSize = true;
        this.lblDescription.Location = new System.Drawing.Point(12, 46);
        this.lblDescription.Name = "lblLName";
        this.lblDescription.Size = new System.Drawing.Size(88, 13);
        this.lblDescription.TabIndex = 11;
        this.lblDescription.Text = "Setting Display";

        this.txtName.Location = new System.Drawing.Point(122, 13);
        this.txtName.Name = "txtName";
        this.txtName.Size = new System.Drawing.Size(527, 20);
        this.txtName.TabIndex = 0;

        this.txtDescription.Location = new System.Drawing.Point(122, 43);
        this.txtDescription.Multiline = true;
        this.txtDescription.Name = "txtLName";
        this.txtDescription.Size = new System.Drawing.Size(527, 48);
        this.txtDescription.TabIndex = 1;

        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(664, 553);
        this.Controls.Add(this.txtDescription);
        this.Controls.Add(this.txtName);
        this.Controls.Add(this.lblDescription);
        this.Controls.Add(this.lblName);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.grpAlternative);
        this.Controls.Add(this.grpPrimary);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Name = "EditSqlServerSista2k8R2Setting";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "SQL Server Settings";
        this.grpPrimary.ResumeLayout(false);
        this.grpPrimary.PerformLayout();
        this.grpAlternative.ResumeLayout(false);
        this.grpAlternative.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
