using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
internal sealed partial class TraceStepControl
{
	#region Private Fields

	private IContainer components;
	private System.Windows.Forms.ComboBox severityComboBox;
	private System.Windows.Forms.Label severityLabel;
	private Label titleLabel;
	private System.Windows.Forms.Label traceLabel;
	private System.Windows.Forms.Label categoryLabel;
	private TextBox traceTextBox;
	private TextBox categoryTextBox;
	private Label messageLabel;
	private TextBox messageTextBox;

	#endregion

	#region Component Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
	    severityComboBox = new ComboBox();
	    severityLabel = new Label();
	    titleLabel = new Label();
	    traceLabel = new Label();
	    categoryLabel = new Label();
	    traceTextBox = new TextBox();
	    categoryTextBox = new TextBox();
	    messageLabel = new Label();
	    messageTextBox = new TextBox();
	    SuspendLayout();
	    // 
	    // severityComboBox
	    // 
	    severityComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
	    severityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
	    severityComboBox.FormattingEnabled = true;
	    severityComboBox.Items.AddRange(new object[]
	    {
		ResourceStrings.GetString(-1051507989),
		ResourceStrings.GetString(-1051507939),
		ResourceStrings.GetString(-1051507957)
	    });
	    severityComboBox.Location = new Point(17, 58);
	    severityComboBox.Name = ResourceStrings.GetString(-1051507961);
	    severityComboBox.Size = new Size(257, 21);
	    severityComboBox.TabIndex = 0;
	    // 
	    // severityLabel
	    // 
	    severityLabel.AutoSize = true;
	    severityLabel.Location = new Point(14, 42);
	    severityLabel.Name = ResourceStrings.GetString(-1051499611);
	    severityLabel.Size = new Size(48, 13);
	    severityLabel.TabIndex = 61;
	    severityLabel.Text = ResourceStrings.GetString(-1051507928);
	    severityLabel.TextAlign = ContentAlignment.MiddleLeft;
	    // 
	    // titleLabel
	    // 
	    titleLabel.AutoSize = true;
	    titleLabel.Font = new Font(ResourceStrings.GetString(-1051503237), 11.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
	    titleLabel.Location = new Point(13, 11);
	    titleLabel.Name = ResourceStrings.GetString(-1051499098);
	    titleLabel.Size = new Size(75, 20);
	    titleLabel.TabIndex = 60;
	    titleLabel.Text = ResourceStrings.GetString(-1051507880);
	    // 
	    // traceLabel
	    // 
	    traceLabel.AutoSize = true;
	    traceLabel.Location = new Point(14, 187);
	    traceLabel.Name = ResourceStrings.GetString(-1051498947);
	    traceLabel.Size = new Size(38, 13);
	    traceLabel.TabIndex = 59;
	    traceLabel.Text = ResourceStrings.GetString(-1051507896);
	    traceLabel.TextAlign = ContentAlignment.MiddleLeft;
	    // 
	    // categoryLabel
	    // 
	    categoryLabel.AutoSize = true;
	    categoryLabel.Location = new Point(14, 88);
	    categoryLabel.Name = "label2";
	    categoryLabel.Size = new Size(52, 13);
	    categoryLabel.TabIndex = 58;
	    categoryLabel.Text = ResourceStrings.GetString(-1051507897);
	    categoryLabel.TextAlign = ContentAlignment.MiddleLeft;
	    // 
	    // traceTextBox
	    // 
	    traceTextBox.AcceptsReturn = true;
	    traceTextBox.AcceptsTab = true;
	    traceTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
	    traceTextBox.Location = new Point(17, 203);
	    traceTextBox.Multiline = true;
	    traceTextBox.Name = ResourceStrings.GetString(-1051507849);
	    traceTextBox.Size = new Size(257, 100);
	    traceTextBox.TabIndex = 3;
	    // 
	    // categoryTextBox
	    // 
	    categoryTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
	    categoryTextBox.Location = new Point(17, 104);
	    categoryTextBox.Name = ResourceStrings.GetString(-1051507865);
	    categoryTextBox.Size = new Size(257, 20);
	    categoryTextBox.TabIndex = 1;
	    // 
	    // messageLabel
	    // 
	    messageLabel.AutoSize = true;
	    messageLabel.Location = new Point(14, 137);
	    messageLabel.Name = ResourceStrings.GetString(-1051498871);
	    messageLabel.Size = new Size(53, 13);
	    messageLabel.TabIndex = 63;
	    messageLabel.Text = ResourceStrings.GetString(-1051507832);
	    messageLabel.TextAlign = ContentAlignment.MiddleLeft;
	    // 
	    // messageTextBox
	    // 
	    messageTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
	    messageTextBox.Location = new Point(17, 153);
	    messageTextBox.Name = ResourceStrings.GetString(-1051493805);
	    messageTextBox.Size = new Size(257, 20);
	    messageTextBox.TabIndex = 2;
	    // 
	    // TraceStepControl
	    // 
	    AutoScaleDimensions = new SizeF(6F, 13F);
	    AutoScaleMode = AutoScaleMode.Font;
	    Controls.Add(messageLabel);
	    Controls.Add(messageTextBox);
	    Controls.Add(severityComboBox);
	    Controls.Add(severityLabel);
	    Controls.Add(titleLabel);
	    Controls.Add(traceLabel);
	    Controls.Add(categoryLabel);
	    Controls.Add(traceTextBox);
	    Controls.Add(categoryTextBox);
	    Name = ResourceStrings.GetString(-1051507783);
	    Size = new Size(287, 321);
	    ResumeLayout(false);
	    PerformLayout();
	}

	#endregion
}
