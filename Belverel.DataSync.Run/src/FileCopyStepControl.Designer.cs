using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
internal sealed partial class FileCopyStepControl
{
	private IContainer components;
	private System.Windows.Forms.Label titleLabel;
	private System.Windows.Forms.Label toFileLabel;
	private TextBox CC_FileNameTo;
	private System.Windows.Forms.Label fromFileLabel;
	private TextBox CC_FileNameFrom;
	private CheckBox CC_Overwrite;
	private CheckBox CC_Recursive;

	#region Component Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
	    titleLabel = new Label();
	    toFileLabel = new Label();
	    CC_FileNameTo = new TextBox();
	    fromFileLabel = new Label();
	    CC_FileNameFrom = new TextBox();
	    CC_Overwrite = new CheckBox();
	    CC_Recursive = new CheckBox();
	    SuspendLayout();
	    // 
	    // titleLabel
	    // 
	    titleLabel.AutoSize = true;
	    titleLabel.Font = new Font(ResourceStrings.GetString(-1051503237), 11.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
	    titleLabel.Location = new Point(15, 15);
	    titleLabel.Name = ResourceStrings.GetString(-1051499098);
	    titleLabel.Size = new Size(88, 20);
	    titleLabel.TabIndex = 57;
	    titleLabel.Text = ResourceStrings.GetString(-1051502459);
	    // 
	    // toFileLabel
	    // 
	    toFileLabel.AutoSize = true;
	    toFileLabel.Location = new Point(16, 89);
	    toFileLabel.Name = "label2";
	    toFileLabel.Size = new Size(143, 13);
	    toFileLabel.TabIndex = 56;
	    toFileLabel.Text = ResourceStrings.GetString(-1051502410);
	    toFileLabel.TextAlign = ContentAlignment.MiddleLeft;
	    // 
	    // CC_FileNameTo
	    // 
	    CC_FileNameTo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
	    CC_FileNameTo.Location = new Point(19, 105);
	    CC_FileNameTo.Name = ResourceStrings.GetString(-1051502390);
	    CC_FileNameTo.Size = new Size(249, 20);
	    CC_FileNameTo.TabIndex = 55;
	    // 
	    // fromFileLabel
	    // 
	    fromFileLabel.AutoSize = true;
	    fromFileLabel.Location = new Point(16, 45);
	    fromFileLabel.Name = ResourceStrings.GetString(-1051498871);
	    fromFileLabel.Size = new Size(153, 13);
	    fromFileLabel.TabIndex = 53;
	    fromFileLabel.Text = ResourceStrings.GetString(-1051502339);
	    fromFileLabel.TextAlign = ContentAlignment.MiddleLeft;
	    // 
	    // CC_FileNameFrom
	    // 
	    CC_FileNameFrom.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
	    CC_FileNameFrom.Location = new Point(19, 61);
	    CC_FileNameFrom.Name = ResourceStrings.GetString(-1051502317);
	    CC_FileNameFrom.Size = new Size(249, 20);
	    CC_FileNameFrom.TabIndex = 54;
	    // 
	    // CC_Overwrite
	    // 
	    CC_Overwrite.AutoSize = true;
	    CC_Overwrite.Location = new Point(19, 141);
	    CC_Overwrite.Name = ResourceStrings.GetString(-1051504573);
	    CC_Overwrite.Size = new Size(90, 17);
	    CC_Overwrite.TabIndex = 58;
	    CC_Overwrite.Text = ResourceStrings.GetString(-1051504522);
	    CC_Overwrite.UseVisualStyleBackColor = true;
	    // 
	    // CC_Recursive
	    // 
	    CC_Recursive.AutoSize = true;
	    CC_Recursive.Location = new Point(19, 164);
	    CC_Recursive.Name = ResourceStrings.GetString(-1051502332);
	    CC_Recursive.Size = new Size(103, 17);
	    CC_Recursive.TabIndex = 59;
	    CC_Recursive.Text = ResourceStrings.GetString(-1051502293);
	    CC_Recursive.UseVisualStyleBackColor = true;
	    // 
	    // FileCopyStepControl
	    // 
	    AutoScaleDimensions = new SizeF(6F, 13F);
	    AutoScaleMode = AutoScaleMode.Font;
	    Controls.Add(CC_Recursive);
	    Controls.Add(CC_Overwrite);
	    Controls.Add(titleLabel);
	    Controls.Add(toFileLabel);
	    Controls.Add(CC_FileNameTo);
	    Controls.Add(fromFileLabel);
	    Controls.Add(CC_FileNameFrom);
	    Name = ResourceStrings.GetString(-1051502255);
	    Size = new Size(287, 196);
	    ResumeLayout(false);
	    PerformLayout();
	}

	#endregion
}
