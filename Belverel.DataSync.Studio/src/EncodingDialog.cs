/*
 * Modal dialog that gathers a delimiter, a text encoding and two checkbox options. The constructor
 * builds the controls and then fills both lists; callers read the getters once the dialog closes.
 * The encoding travels as "codepage : name" text, which ParseEncoding turns back into an Encoding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

/// <summary>
/// Paste Value From Clipboard Dialog
/// </summary>
public sealed class EncodingDialog : Form
{
	private IContainer components = null;
	private Label label1;
	private ComboBox comboBox_Delimiter;
	private Label label2;
	private Button btnOK;
	private Button btnCancel;
	private Label label3;
	private ComboBox comboBoxEncoding;
	private CheckBox chkFirstRowHeader;
	private CheckBox chkUseQuote;

	/// <summary>
	/// Paste Value From Clipboard Dialog
	/// </summary>
	public EncodingDialog()
	{
		InitializeComponent();
		LoadOptions();
	}

	/// <summary>
	/// Gets the value of the field Delimiter
	/// </summary>
	public string GetFormatText()
	{
		return comboBox_Delimiter.Text;
	}

	/// <summary>
	/// Gets the text of the selected encoding
	/// </summary>
	public string GetEncodingName()
	{
		return comboBoxEncoding.Text;
	}

	/// <summary>
	/// Gets the encoding.
	/// </summary>
	/// <value>The encoding.</value>
	public Encoding GetSelectedEncoding()
	{
		return ParseEncoding(GetEncodingName());
	}

	/// <summary>
	/// Gets a value indicating whether [first row is column names].
	/// </summary>
	/// <value><c>true</c> if [first row is column names]; otherwise, <c>false</c>.</value>
	public bool IsFirstOptionChecked()
	{
		return chkFirstRowHeader.Checked;
	}

	/// <summary>
	/// Gets a value indicating whether [use quote character].
	/// </summary>
	/// <value><c>true</c> if [use quote character]; otherwise, <c>false</c>.</value>
	public bool IsSecondOptionChecked()
	{
		return chkUseQuote.Checked;
	}

	/// <summary>
	/// Initializes the dialog
	/// </summary>
	public void LoadOptions()
	{
		FormStyler.LocalizeForm(this);
		FormStyler.LocalizeControls(this);

		// Clearing first keeps repeated LoadOptions calls from listing each delimiter twice; index
		// 0 selects the first entry added.
		comboBox_Delimiter.Items.Clear();
		comboBox_Delimiter.Items.Add(Properties.Resources.Tab);
		comboBox_Delimiter.Items.Add(Properties.Resources.Comma);
		comboBox_Delimiter.Items.Add(Properties.Resources.Semicolon);
		comboBox_Delimiter.Items.Add(Properties.Resources.Space);
		comboBox_Delimiter.Items.Add(Properties.Resources.Pipe);
		comboBox_Delimiter.Items.Add(Properties.Resources.Custom);
		comboBox_Delimiter.Items.Add(Properties.Resources.Other);
		comboBox_Delimiter.SelectedIndex = 0;

		// This drops the designer's placeholder items so that the list holds only entries in the
		// "codepage : name" form that ParseEncoding reads.
		comboBoxEncoding.Items.Clear();

		foreach (EncodingInfo ei in Encoding.GetEncodings())
		{
			comboBoxEncoding.Items.Add(FormatEncodingInfo(ei));
		}

		// Set the system default encoding as default
		comboBoxEncoding.Text = FormatEncoding(Encoding.Default);
	}

	private void OK_Button_Click(object sender, EventArgs e)
	{
		// The caller's ShowDialog returns this value, so it must be set before Close.
		DialogResult = DialogResult.OK;
		Close();
	}

	private void Cancel_Button_Click(object sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
		Close();
	}

	/// <summary>
	/// Encoding Information
	/// </summary>
	public static string FormatEncodingInfo(EncodingInfo ei)
	{
		// The code page must come first, since ParseEncoding reads the leading digits back out of
		// this text.
		return string.Format("{0} : {1}", ei.CodePage, ei.DisplayName.Trim());
	}

	/// <summary>
	/// Encoding Information
	/// </summary>
	public static string FormatEncoding(Encoding ei)
	{
		return string.Format("{0} : {1}", ei.CodePage, ei.EncodingName.Trim());
	}

	/// <summary>
	/// Get Encoding Value
	/// </summary>
	public static Encoding ParseEncoding(string text)
	{
		// The first run of digits followed by a colon is taken as the code page. For example,
		// "65001 : Unicode (UTF-8)" yields 65001, which goes to Encoding.GetEncoding; text with no
		// such match falls back to Encoding.Default.
		Match m = Regex.Match(text, @"(\d+)\s*:\s.*");
		if (m.Success)
		{
			return Encoding.GetEncoding(Convert.ToInt32(m.Result("$1")));
		}

		return Encoding.Default;
	}

	protected override void Dispose(bool disposing)
	{
		// The components container is only non-null if the designer added components.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		label1 = new Label();
		comboBox_Delimiter = new ComboBox();
		label2 = new Label();
		btnOK = new Button();
		btnCancel = new Button();
		label3 = new Label();
		comboBoxEncoding = new ComboBox();
		chkFirstRowHeader = new CheckBox();
		chkUseQuote = new CheckBox();
		SuspendLayout();
		//
		// label1
		//
		label1.AutoSize = true;
		label1.Location = new Point(12, 21);
		label1.Name = "label1";
		label1.Size = new Size(121, 13);
		label1.TabIndex = 0;
		label1.Text = "Clipboard Data Format:";
		//
		// comboBox_Delimiter
		//
		comboBox_Delimiter.FormattingEnabled = true;
		comboBox_Delimiter.Location = new Point(172, 48);
		comboBox_Delimiter.Name = "comboBox_Delimiter";
		comboBox_Delimiter.Size = new Size(218, 21);
		comboBox_Delimiter.TabIndex = 2;
		//
		// label2
		//
		label2.AutoSize = true;
		label2.Location = new Point(25, 51);
		label2.Name = "label2";
		label2.Size = new Size(53, 13);
		label2.TabIndex = 1;
		label2.Text = "Delimiter:";
		//
		// btnOK
		//
		btnOK.Location = new Point(223, 183);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(75, 23);
		btnOK.TabIndex = 7;
		btnOK.Text = "OK";
		btnOK.UseVisualStyleBackColor = true;
		btnOK.Click += new EventHandler(OK_Button_Click);
		//
		// btnCancel
		//
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(315, 183);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 8;
		btnCancel.Text = "Cancel";
		btnCancel.UseVisualStyleBackColor = true;
		btnCancel.Click += new EventHandler(Cancel_Button_Click);
		//
		// label3
		//
		label3.AutoSize = true;
		label3.Location = new Point(26, 87);
		label3.Name = "label3";
		label3.Size = new Size(76, 13);
		label3.TabIndex = 3;
		label3.Text = "Encoding:";
		//
		// comboBoxEncoding
		//
		comboBoxEncoding.DropDownStyle = ComboBoxStyle.DropDownList;
		comboBoxEncoding.FormattingEnabled = true;
		comboBoxEncoding.Items.AddRange(new object[] { "ASCII", "UTF-8" });
		comboBoxEncoding.Location = new Point(172, 84);
		comboBoxEncoding.Name = "comboBoxEncoding";
		comboBoxEncoding.Size = new Size(218, 21);
		comboBoxEncoding.TabIndex = 4;
		//
		// chkFirstRowHeader
		//
		chkFirstRowHeader.AutoSize = true;
		chkFirstRowHeader.Checked = true;
		chkFirstRowHeader.CheckState = CheckState.Checked;
		chkFirstRowHeader.Location = new Point(172, 123);
		chkFirstRowHeader.Name = "chkFirstRowHeader";
		chkFirstRowHeader.Size = new Size(132, 17);
		chkFirstRowHeader.TabIndex = 5;
		chkFirstRowHeader.Text = "First Row is Header";
		chkFirstRowHeader.UseVisualStyleBackColor = true;
		//
		// chkUseQuote
		//
		chkUseQuote.AutoSize = true;
		chkUseQuote.Checked = true;
		chkUseQuote.CheckState = CheckState.Checked;
		chkUseQuote.Location = new Point(172, 146);
		chkUseQuote.Name = "chkUseQuote";
		chkUseQuote.Size = new Size(201, 17);
		chkUseQuote.TabIndex = 6;
		chkUseQuote.Text = "Use Quote Character";
		chkUseQuote.UseVisualStyleBackColor = true;
		//
		// EncodingDialog
		//
		AcceptButton = btnOK;
		AutoScaleDimensions = new SizeF(6F, 13F);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(416, 226);
		Controls.Add(chkUseQuote);
		Controls.Add(chkFirstRowHeader);
		Controls.Add(label3);
		Controls.Add(comboBoxEncoding);
		Controls.Add(label1);
		Controls.Add(comboBox_Delimiter);
		Controls.Add(label2);
		Controls.Add(btnOK);
		Controls.Add(btnCancel);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "EncodingDialog";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "Paste Value";
		ResumeLayout(false);
		PerformLayout();
	}
}
