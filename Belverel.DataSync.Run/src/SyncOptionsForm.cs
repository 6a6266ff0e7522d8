/*
 * A modal dialog that collects a solution file path, a repeat interval in minutes and seven day
 * check boxes. Callers read the choices through the getter methods after the dialog closes. OK is
 * enabled only while the path text names an existing file, and this is rechecked on every text
 * change. Browse fills the path from an open-file dialog, and OK or Cancel set DialogResult before
 * closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

internal sealed class SyncOptionsForm : Form
{
	private IContainer components;
	private TextBox txtSolution;
	private Label lblSolution;
	private Button btnBrowse;
	private CheckBox chkSunday;
	private CheckBox chkSaturday;
	private CheckBox chkFriday;
	private CheckBox chkThursday;
	private CheckBox chkWednesday;
	private CheckBox chkTuesday;
	private CheckBox chkMonday;
	private Label lblDays;
	private ComboBox cboTime;
	private Label lblRunEvery;
	private Label lblSchedule;
	private Button btnOk;
	private Button btnCancel;
	private Label lblMinutes;

	public SyncOptionsForm()
	{
		InitializeComponent();
		InitializeForm();
		// Runs after InitializeComponent so btnOk exists; with the initially empty path, OK starts
		// disabled.
		SetFileExists();
	}

	public string GetFilePath()
	{
		return txtSolution.Text;
	}

	public void SetFilePath(string s)
	{
		txtSolution.Text = s;
	}

	public int GetSelectedInterval()
	{
		// cboTime is filled in the same order as _intervalItems, so the index maps straight back;
		// index 2 gives 10 minutes.
		return _intervalItems[cboTime.SelectedIndex];
	}

	public bool IsOptionOne()
	{
		return chkMonday.Checked;
	}

	public bool IsOptionTwo()
	{
		return chkTuesday.Checked;
	}

	public bool IsOptionThree()
	{
		return chkWednesday.Checked;
	}

	public bool IsOptionFour()
	{
		return chkThursday.Checked;
	}

	public bool IsOptionFive()
	{
		return chkFriday.Checked;
	}

	public bool IsOptionSix()
	{
		return chkSaturday.Checked;
	}

	public bool IsOptionSeven()
	{
		return chkSunday.Checked;
	}

	/// <summary>
	/// Field initializers run before the constructor body, so this array is filled before
	/// InitializeForm reads it.
	/// </summary>
	private readonly int[] _intervalItems = new[] { 1, 5, 10, 15, 30, 60 };

	private void InitializeForm()
	{
		FormHelper.ConfigureDialogStyle(this);
		FormHelper.ApplyMenuFontToForm(this);
		StartPosition = FormStartPosition.CenterParent;
		cboTime.Items.Clear();
		foreach (int i in _intervalItems){
			cboTime.Items.Add(i.ToString());
		}
		// With the six fixed intervals this test passes, and index 4, the value 30, is
		// preselected; DropDownList style then keeps some item always selected.
		if (cboTime.Items.Count >= 0x4){
			cboTime.SelectedIndex = 4;
		}
	}

	private void BtnCancelClick(object sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
		Close();
	}

	private void BtnBrowseClick(object sender, EventArgs e)
	{
		OpenFileDialog backupDialog = new OpenFileDialog();
		try{
			backupDialog.CheckFileExists = true;
			backupDialog.CheckPathExists = true;
			backupDialog.Multiselect = false;
			backupDialog.Filter = ResourceStrings.GetString(-1051500073);
			if (backupDialog.ShowDialog(this) == DialogResult.OK){
				txtSolution.Text = backupDialog.FileName;
			}
		}
		finally{
			backupDialog.Dispose();
		}
	}

	private void BtnOkClick(object sender, EventArgs e)
	{
		DialogResult = DialogResult.OK;
		Close();
	}

	private void TxtSolutionTextChanged(object sender, EventArgs e)
	{
		SetFileExists();
	}

	private void SetFileExists()
	{
		try{
			// Any exception during the check disables OK instead of escaping from the TextChanged
			// handler.
			btnOk.Enabled = !string.IsNullOrEmpty(txtSolution.Text) && File.Exists(txtSolution.Text);
		}
		catch{
			btnOk.Enabled = false;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null){
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.txtSolution = new TextBox();
		this.lblSolution = new Label();
		this.btnBrowse = new Button();
		this.chkSunday = new CheckBox();
		this.chkSaturday = new CheckBox();
		this.chkFriday = new CheckBox();
		this.chkThursday = new CheckBox();
		this.chkWednesday = new CheckBox();
		this.chkTuesday = new CheckBox();
		this.chkMonday = new CheckBox();
		this.lblDays = new Label();
		this.cboTime = new ComboBox();
		this.lblRunEvery = new Label();
		this.lblSchedule = new Label();
		this.btnOk = new Button();
		this.btnCancel = new Button();
		this.lblMinutes = new Label();
		this.SuspendLayout();
		// 
		// txtSolution
		// 
		this.txtSolution.Location = new Point(12, 41);
		this.txtSolution.Name = ResourceStrings.GetString(-1051499971);
		this.txtSolution.Size = new Size(440, 20);
		this.txtSolution.TabIndex = 18;
		this.txtSolution.TextChanged += new EventHandler(this.TxtSolutionTextChanged);
		// 
		// lblSolution
		// 
		this.lblSolution.AutoSize = true;
		this.lblSolution.Location = new Point(12, 17);
		this.lblSolution.Name = ResourceStrings.GetString(-1051498871);
		this.lblSolution.Size = new Size(184, 13);
		this.lblSolution.TabIndex = 20;
		this.lblSolution.Text = ResourceStrings.GetString(-1051499997);
		// 
		// btnBrowse
		// 
		this.btnBrowse.FlatStyle = FlatStyle.System;
		this.btnBrowse.Location = new Point(380, 73);
		this.btnBrowse.Name = ResourceStrings.GetString(-1051499907);
		this.btnBrowse.Size = new Size(75, 23);
		this.btnBrowse.TabIndex = 19;
		this.btnBrowse.Text = ResourceStrings.GetString(-1051499922);
		this.btnBrowse.Click += new EventHandler(this.BtnBrowseClick);
		// 
		// chkSunday
		// 
		this.chkSunday.FlatStyle = FlatStyle.System;
		this.chkSunday.Location = new Point(172, 195);
		this.chkSunday.Name = ResourceStrings.GetString(-1051499875);
		this.chkSunday.Size = new Size(104, 16);
		this.chkSunday.TabIndex = 31;
		this.chkSunday.Text = ResourceStrings.GetString(-1051499889);
		// 
		// chkSaturday
		// 
		this.chkSaturday.FlatStyle = FlatStyle.System;
		this.chkSaturday.Location = new Point(172, 171);
		this.chkSaturday.Name = ResourceStrings.GetString(-1051499846);
		this.chkSaturday.Size = new Size(104, 16);
		this.chkSaturday.TabIndex = 30;
		this.chkSaturday.Text = ResourceStrings.GetString(-1051499858);
		// 
		// chkFriday
		// 
		this.chkFriday.Checked = true;
		this.chkFriday.CheckState = CheckState.Checked;
		this.chkFriday.FlatStyle = FlatStyle.System;
		this.chkFriday.Location = new Point(28, 267);
		this.chkFriday.Name = ResourceStrings.GetString(-1051499809);
		this.chkFriday.Size = new Size(104, 16);
		this.chkFriday.TabIndex = 29;
		this.chkFriday.Text = ResourceStrings.GetString(-1051499839);
		// 
		// chkThursday
		// 
		this.chkThursday.Checked = true;
		this.chkThursday.CheckState = CheckState.Checked;
		this.chkThursday.FlatStyle = FlatStyle.System;
		this.chkThursday.Location = new Point(28, 243);
		this.chkThursday.Name = ResourceStrings.GetString(-1051499780);
		this.chkThursday.Size = new Size(104, 16);
		this.chkThursday.TabIndex = 28;
		this.chkThursday.Text = ResourceStrings.GetString(-1051499808);
		// 
		// chkWednesday
		// 
		this.chkWednesday.Checked = true;
		this.chkWednesday.CheckState = CheckState.Checked;
		this.chkWednesday.FlatStyle = FlatStyle.System;
		this.chkWednesday.Location = new Point(28, 219);
		this.chkWednesday.Name = ResourceStrings.GetString(-1051499759);
		this.chkWednesday.Size = new Size(104, 16);
		this.chkWednesday.TabIndex = 27;
		this.chkWednesday.Text = ResourceStrings.GetString(-1051499772);
		// 
		// chkTuesday
		// 
		this.chkTuesday.Checked = true;
		this.chkTuesday.CheckState = CheckState.Checked;
		this.chkTuesday.FlatStyle = FlatStyle.System;
		this.chkTuesday.Location = new Point(28, 195);
		this.chkTuesday.Name = ResourceStrings.GetString(-1051499724);
		this.chkTuesday.Size = new Size(104, 16);
		this.chkTuesday.TabIndex = 26;
		this.chkTuesday.Text = ResourceStrings.GetString(-1051499687);
		// 
		// chkMonday
		// 
		this.chkMonday.Checked = true;
		this.chkMonday.CheckState = CheckState.Checked;
		this.chkMonday.FlatStyle = FlatStyle.System;
		this.chkMonday.Location = new Point(28, 171);
		this.chkMonday.Name = ResourceStrings.GetString(-1051499689);
		this.chkMonday.Size = new Size(104, 16);
		this.chkMonday.TabIndex = 25;
		this.chkMonday.Text = ResourceStrings.GetString(-1051499655);
		// 
		// lblDays
		// 
		this.lblDays.AutoSize = true;
		this.lblDays.Location = new Point(12, 147);
		this.lblDays.Name = ResourceStrings.GetString(-1051498947);
		this.lblDays.Size = new Size(179, 13);
		this.lblDays.TabIndex = 24;
		this.lblDays.Text = ResourceStrings.GetString(-1051499660);
		// 
		// cboTime
		// 
		this.cboTime.DropDownStyle = ComboBoxStyle.DropDownList;
		this.cboTime.Location = new Point(83, 104);
		this.cboTime.Name = ResourceStrings.GetString(-1051499647);
		this.cboTime.Size = new Size(72, 21);
		this.cboTime.TabIndex = 23;
		// 
		// lblRunEvery
		// 
		this.lblRunEvery.AutoSize = true;
		this.lblRunEvery.Location = new Point(12, 107);
		this.lblRunEvery.Name = ResourceStrings.GetString(-1051499093);
		this.lblRunEvery.Size = new Size(60, 13);
		this.lblRunEvery.TabIndex = 22;
		this.lblRunEvery.Text = ResourceStrings.GetString(-1051499598);
		// 
		// lblSchedule
		// 
		this.lblSchedule.AutoSize = true;
		this.lblSchedule.Location = new Point(12, 78);
		this.lblSchedule.Name = ResourceStrings.GetString(-1051499611);
		this.lblSchedule.Size = new Size(287, 13);
		this.lblSchedule.TabIndex = 21;
		this.lblSchedule.Text = ResourceStrings.GetString(-1051499568);
		// 
		// btnOk
		// 
		this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.btnOk.Location = new Point(299, 270);
		this.btnOk.Name = ResourceStrings.GetString(-1051498876);
		this.btnOk.Size = new Size(75, 23);
		this.btnOk.TabIndex = 33;
		this.btnOk.Text = ResourceStrings.GetString(-1051498827);
		this.btnOk.UseVisualStyleBackColor = true;
		this.btnOk.Click += new EventHandler(this.BtnOkClick);
		// 
		// btnCancel
		// 
		this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.btnCancel.Location = new Point(380, 270);
		this.btnCancel.Name = ResourceStrings.GetString(-1051500277);
		this.btnCancel.Size = new Size(75, 23);
		this.btnCancel.TabIndex = 32;
		this.btnCancel.Text = ResourceStrings.GetString(-1051500228);
		this.btnCancel.UseVisualStyleBackColor = true;
		this.btnCancel.Click += new EventHandler(this.BtnCancelClick);
		// 
		// lblMinutes
		// 
		this.lblMinutes.AutoSize = true;
		this.lblMinutes.Location = new Point(161, 107);
		this.lblMinutes.Name = ResourceStrings.GetString(-1051498982);
		this.lblMinutes.Size = new Size(53, 13);
		this.lblMinutes.TabIndex = 34;
		this.lblMinutes.Text = ResourceStrings.GetString(-1051497449);
		// 
		// SyncOptionsForm
		// 
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new Size(472, 305);
		this.Controls.Add(this.lblMinutes);
		this.Controls.Add(this.btnOk);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.chkSunday);
		this.Controls.Add(this.chkSaturday);
		this.Controls.Add(this.chkFriday);
		this.Controls.Add(this.chkThursday);
		this.Controls.Add(this.chkWednesday);
		this.Controls.Add(this.chkTuesday);
		this.Controls.Add(this.chkMonday);
		this.Controls.Add(this.lblDays);
		this.Controls.Add(this.cboTime);
		this.Controls.Add(this.lblRunEvery);
		this.Controls.Add(this.lblSchedule);
		this.Controls.Add(this.txtSolution);
		this.Controls.Add(this.lblSolution);
		this.Controls.Add(this.btnBrowse);
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.Name = ResourceStrings.GetString(-1051497466);
		this.ShowInTaskbar = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = ResourceStrings.GetString(-1051497437);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
