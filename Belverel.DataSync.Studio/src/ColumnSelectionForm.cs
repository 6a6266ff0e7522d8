/*
 * Dialog that lists each schema column's A-side name in four checked lists (included, editable,
 * read-only, hidden) and offers three combo boxes with the same fourteen role choices. Nothing is
 * stored while the user edits. The OK handler snapshots the checked items and combo texts into
 * private fields through private setter overloads, then closes with OK. Callers read the results
 * afterwards through the public no-argument getters of the same names. Before OK has been clicked,
 * or after Cancel, every getter returns null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Belverel.DataSync;

internal sealed class ColumnSelectionForm : Form
{
	public ColumnSelectionForm()
	{
		this.InitializeComponent();
		this.ApplyFormStyle();
		// Comboboxes use DropDownList, so setting Text picks the matching item. comboBox3 gets no
		// preset, so its Text stays empty until the user chooses.
		this.comboBox1.Text = "Is Editable Column if in Both";
		this.comboBox2.Text = "<None>";
	}

	public ColumnSelectionForm(List<DataSchemaItem> schema)
	{
		this.InitializeComponent();
		this.ApplyFormStyle();
		this.comboBox1.Text = "Is Editable Column if in Both";
		this.comboBox2.Text = "<None>";
		// The same name goes into all four lists in schema order, so a column sits at the same
		// index in each list. A null schema throws here.
		foreach (DataSchemaItem dataSchemaItem in schema)
		{
			this.IncludedListBox.Items.Add(dataSchemaItem.ColumnNameA);
			this.EditableListBox.Items.Add(dataSchemaItem.ColumnNameA);
			this.ReadOnlyListBox.Items.Add(dataSchemaItem.ColumnNameA);
			this.HiddenListBox.Items.Add(dataSchemaItem.ColumnNameA);
		}
	}

	/// <summary>
	/// The overloads that take an argument are private setters, used only by the OK handler. The
	/// public parameterless ones return what OK stored.
	/// </summary>
	public string FirstTypeChoice()
	{
		return this.RowStateColumn;
	}

	private void FirstTypeChoice(string rowStateField)
	{
		this.RowStateColumn = rowStateField;
	}

	public string SecondTypeChoice()
	{
		return this.RowSourcColumn;
	}

	private void SecondTypeChoice(string rowSourceColumn)
	{
		this.RowSourcColumn = rowSourceColumn;
	}

	public string ThirdTypeChoice()
	{
		return this.RowDependanceColumnNme;
	}

	private void ThirdTypeChoice(string rowDependanceColumn)
	{
		this.RowDependanceColumnNme = rowDependanceColumn;
	}

	public List<string> SecondSelectedColumns()
	{
		return this.EditableColumns;
	}

	private void SecondSelectedColumns(List<string> editableMask)
	{
		this.EditableColumns = editableMask;
	}

	public List<string> ThirdSelectedColumns()
	{
		return this.ReadOnlyColumns;
	}

	private void ThirdSelectedColumns(List<string> readOnlyMask)
	{
		this.ReadOnlyColumns = readOnlyMask;
	}

	public List<string> FourthSelectedColumns()
	{
		return this.HiddenColumns;
	}

	private void FourthSelectedColumns(List<string> hiddenMask)
	{
		this.HiddenColumns = hiddenMask;
	}

	public List<string> FirstSelectedColumns()
	{
		return this.IncludedColumns;
	}

	private void FirstSelectedColumns(List<string> includedMask)
	{
		this.IncludedColumns = includedMask;
	}

	[DebuggerStepThrough]
	private void ApplyFormStyle()
	{
		FormStyler.ApplyFont(this);
		FormStyler.ApplyTheme(this);
	}

	private void button1_Click_1(object sender, EventArgs e)
	{
		// Fresh lists on every OK click, so a second click does not add the checked items twice.
		this.SecondSelectedColumns(new List<string>());
		this.ThirdSelectedColumns(new List<string>());
		this.FourthSelectedColumns(new List<string>());
		this.FirstSelectedColumns(new List<string>());
		this.FirstTypeChoice(this.comboBox1.Text);
		this.SecondTypeChoice(this.comboBox2.Text);
		// If the user never opened comboBox3, this stores an empty string rather than "<None>".
		this.ThirdTypeChoice(this.comboBox3.Text);
		// CheckedItems is enumerated in list order, so each result list keeps the schema's column
		// order.
		foreach (string str1 in this.IncludedListBox.CheckedItems)
		{
			this.FirstSelectedColumns().Add(str1);
		}
		foreach (string str2 in this.EditableListBox.CheckedItems)
		{
			this.SecondSelectedColumns().Add(str2);
		}
		foreach (string str3 in this.ReadOnlyListBox.CheckedItems)
		{
			this.ThirdSelectedColumns().Add(str3);
		}
		foreach (string str4 in this.HiddenListBox.CheckedItems)
		{
			this.FourthSelectedColumns().Add(str4);
		}
		// OK is reported only after every field has been filled, so a caller that sees OK can read
		// all seven results.
		this.DialogResult = DialogResult.OK;
		this.Close();
	}

	private void button2_Click(object sender, EventArgs e)
	{
		// button2 already carries DialogResult.Cancel from the designer; the handler sets it again
		// and closes explicitly.
		this.DialogResult = DialogResult.Cancel;
		this.Close();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.IncludedListBox = new CheckedListBox();
		this.label1 = new Label();
		this.EditableListBox = new CheckedListBox();
		this.ReadOnlyListBox = new CheckedListBox();
		this.OkotButton = new Button();
		this.button2 = new Button();
		this.comboBox1 = new ComboBox();
		this.comboBox2 = new ComboBox();
		this.comboBox3 = new ComboBox();
		this.HiddenListBox = new CheckedListBox();
		this.SuspendLayout();
		this.IncludedListBox.CheckOnClick = true;
		this.IncludedListBox.FormattingEnabled = true;
		this.IncludedListBox.Location = new System.Drawing.Point(22, 60);
		this.IncludedListBox.Name = "checkedListBox1";
		this.IncludedListBox.Size = new System.Drawing.Size(173, 229);
		this.IncludedListBox.TabIndex = 0;
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(22, 27);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(51, 13);
		this.label1.TabIndex = 2;
		this.label1.Text = "Included in list";
		this.EditableListBox.CheckOnClick = true;
		this.EditableListBox.FormattingEnabled = true;
		this.EditableListBox.Location = new System.Drawing.Point(228, 60);
		this.EditableListBox.Name = "checkedListBox2";
		this.EditableListBox.Size = new System.Drawing.Size(173, 229);
		this.EditableListBox.TabIndex = 4;
		this.ReadOnlyListBox.CheckOnClick = true;
		this.ReadOnlyListBox.FormattingEnabled = true;
		this.ReadOnlyListBox.Location = new System.Drawing.Point(433, 60);
		this.ReadOnlyListBox.Name = "checkedListBox3";
		this.ReadOnlyListBox.Size = new System.Drawing.Size(173, 229);
		this.ReadOnlyListBox.TabIndex = 6;
		this.OkotButton.Location = new System.Drawing.Point(637, 307);
		this.OkotButton.Name = "button1";
		this.OkotButton.Size = new System.Drawing.Size(75, 23);
		this.OkotButton.TabIndex = 7;
		this.OkotButton.Text = "OK";
		this.OkotButton.UseVisualStyleBackColor = true;
		this.OkotButton.Click += new EventHandler(this.button1_Click_1);
		this.button2.DialogResult = DialogResult.Cancel;
		this.button2.Location = new System.Drawing.Point(729, 307);
		this.button2.Name = "button2";
		this.button2.Size = new System.Drawing.Size(75, 23);
		this.button2.TabIndex = 8;
		this.button2.Text = "Cancel";
		this.button2.UseVisualStyleBackColor = true;
		this.button2.Click += new EventHandler(this.button2_Click);
		this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBox1.FormattingEnabled = true;
		this.comboBox1.Items.AddRange(new object[]
		{
			"<None>",
			"Is Editable Column if in Both",
			"Is Read Only Column if in Both",
			"Is Hidden Column if in Both",
			"Use as State Column",
			"Use as Source Column",
			"Use as Source Dependant",
			"Use as Export Column",
			"Changes Field Visibility if Not Null",
			"Changes Field Visibility if Not True",
			"Changes Field Visibility if True",
			"Changes Field Write Attribute if Not Null",
			"Changes Field Write Attribute if Not True",
			"Changes Field Write Attribute if True"
		});
		this.comboBox1.Location = new System.Drawing.Point(228, 27);
		this.comboBox1.Name = "comboBox1";
		this.comboBox1.Size = new System.Drawing.Size(173, 21);
		this.comboBox1.TabIndex = 9;
		this.comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBox2.FormattingEnabled = true;
		this.comboBox2.Items.AddRange(new object[]
		{
			"<None>",
			"Is Editable Column if in Both",
			"Is Read Only Column if in Both",
			"Is Hidden Column if in Both",
			"Use as State Column",
			"Use as Source Column",
			"Use as Source Dependant",
			"Use as Export Column",
			"Changes Field Visibility if Not Null",
			"Changes Field Visibility if Not True",
			"Changes Field Visibility if True",
			"Changes Field Write Attribute if Not Null",
			"Changes Field Write Attribute if Not True",
			"Changes Field Write Attribute if True"
		});
		this.comboBox2.Location = new System.Drawing.Point(433, 27);
		this.comboBox2.Name = "comboBox2";
		this.comboBox2.Size = new System.Drawing.Size(173, 21);
		this.comboBox2.TabIndex = 10;
		this.comboBox3.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBox3.FormattingEnabled = true;
		this.comboBox3.Items.AddRange(new object[]
		{
			"<None>",
			"Is Editable Column if in Both",
			"Is Read Only Column if in Both",
			"Is Hidden Column if in Both",
			"Use as State Column",
			"Use as Source Column",
			"Use as Source Dependant",
			"Use as Export Column",
			"Changes Field Visibility if Not Null",
			"Changes Field Visibility if Not True",
			"Changes Field Visibility if True",
			"Changes Field Write Attribute if Not Null",
			"Changes Field Write Attribute if Not True",
			"Changes Field Write Attribute if True"
		});
		this.comboBox3.Location = new System.Drawing.Point(631, 27);
		this.comboBox3.Name = "comboBox3";
		this.comboBox3.Size = new System.Drawing.Size(173, 21);
		this.comboBox3.TabIndex = 12;
		this.HiddenListBox.CheckOnClick = true;
		this.HiddenListBox.FormattingEnabled = true;
		this.HiddenListBox.Location = new System.Drawing.Point(631, 60);
		this.HiddenListBox.Name = "checkedListBox4";
		this.HiddenListBox.Size = new System.Drawing.Size(173, 229);
		this.HiddenListBox.TabIndex = 11;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(828, 352);
		this.Controls.Add(this.comboBox3);
		this.Controls.Add(this.HiddenListBox);
		this.Controls.Add(this.comboBox2);
		this.Controls.Add(this.comboBox1);
		this.Controls.Add(this.OkotButton);
		this.Controls.Add(this.button2);
		this.Controls.Add(this.ReadOnlyListBox);
		this.Controls.Add(this.EditableListBox);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.IncludedListBox);
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.Name = "ColumnForm";
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = "Column Management Dialog";
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	/// <summary>
	/// The seven result fields below stay null until the OK handler assigns them.
	/// </summary>
	private string RowStateColumn;

	private string RowSourcColumn;

	private string RowDependanceColumnNme;

	private List<string> EditableColumns;

	private List<string> ReadOnlyColumns;

	private List<string> HiddenColumns;

	private List<string> IncludedColumns;

	private IContainer components;

	private CheckedListBox IncludedListBox;

	private Label label1;

	private CheckedListBox EditableListBox;

	private CheckedListBox ReadOnlyListBox;

	private Button OkotButton;

	private Button button2;

	private ComboBox comboBox1;

	private ComboBox comboBox2;

	private ComboBox comboBox3;

	private CheckedListBox HiddenListBox;
}
