/*
 * Editor panel for an EnvironmentVariableStepHandler's variable name and throw-if-null flag. It
 * loads them into a text box and check box on construction and writes them back in SaveChanges.
 */
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

/// <summary>
/// Editor for the Environment Variable Step
/// </summary>
internal sealed class EnvironmentVariableStepControl : StepHandlerControl
{
	private System.ComponentModel.IContainer components;
	private Label lblHeader;
	private Label lblVariable;
	private TextBox tbxVariable;
	private CheckBox chkThrowError;

	public EnvironmentVariableStepControl()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Controls are filled after InitializeComponent creates them.
	/// </summary>
	public EnvironmentVariableStepControl(EnvironmentVariableStepHandler handler)
	{
		InitializeComponent();

		this.Dock = System.Windows.Forms.DockStyle.Fill;
		tbxVariable.Text = handler.VariableName;
		chkThrowError.Checked = handler.ThrowErrorIfNull;
	}

	/// <summary>
	/// Handlers of any other type are left untouched; the name is stored exactly as typed,
	/// including an empty string.
	/// </summary>
	public override void SaveChanges(IStepHandler stepActionHander)
	{
		if (stepActionHander is EnvironmentVariableStepHandler handler)
		{
			handler.VariableName = tbxVariable.Text;
			handler.ThrowErrorIfNull = chkThrowError.Checked;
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
		this.lblHeader = new Label();
		this.lblVariable = new Label();
		this.tbxVariable = new TextBox();
		this.chkThrowError = new CheckBox();
		this.SuspendLayout();
		// 
		// lblHeader
		// 
		this.lblHeader.AutoSize = true;
		this.lblHeader.Font = new Font(ResourceStrings.GetString(-1051503237), 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
		this.lblHeader.Location = new Point(13, 11);
		this.lblHeader.Name = ResourceStrings.GetString(-1051499098);
		this.lblHeader.Size = new Size(184, 20);
		this.lblHeader.TabIndex = 51;
		this.lblHeader.Text = ResourceStrings.GetString(-1051503644);
		// 
		// lblVariable
		// 
		this.lblVariable.AutoSize = true;
		this.lblVariable.Location = new Point(14, 45);
		this.lblVariable.Name = ResourceStrings.GetString(-1051499093);
		this.lblVariable.Size = new Size(79, 13);
		this.lblVariable.TabIndex = 50;
		this.lblVariable.Text = ResourceStrings.GetString(-1051501563);
		this.lblVariable.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// tbxVariable
		// 
		this.tbxVariable.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.tbxVariable.Location = new Point(17, 61);
		this.tbxVariable.Name = ResourceStrings.GetString(-1051502737);
		this.tbxVariable.Size = new Size(257, 20);
		this.tbxVariable.TabIndex = 49;
		// 
		// chkThrowError
		// 
		this.chkThrowError.AutoSize = true;
		this.chkThrowError.Location = new Point(17, 100);
		this.chkThrowError.Name = ResourceStrings.GetString(-1051502830);
		this.chkThrowError.Size = new Size(128, 17);
		this.chkThrowError.TabIndex = 52;
		this.chkThrowError.Text = ResourceStrings.GetString(-1051502789);
		this.chkThrowError.UseVisualStyleBackColor = true;
		// 
		// EnvironmentVariableStepControl
		// 
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.chkThrowError);
		this.Controls.Add(this.lblHeader);
		this.Controls.Add(this.lblVariable);
		this.Controls.Add(this.tbxVariable);
		this.Name = ResourceStrings.GetString(-1051501528);
		this.Size = new Size(287, 139);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
