/*
 * Editor panel for an EmailStepHandler. It loads the sender, recipients, subject, body and HTML
 * flag into input controls when constructed and writes them back in SaveChanges. The parameterless
 * constructor only builds the layout.
 */
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

/// <summary>
/// Editor for the Email Step settings
/// </summary>
internal sealed class EmailStepControl : StepHandlerControl
{
	private System.ComponentModel.IContainer components;
	private Label lblHeader;
	private Label lblSubject;
	private TextBox tbxSubject;
	private Label lblBcc;
	private Label lblCc;
	private Label lblTo;
	private TextBox tbxBCC;
	private TextBox tbxCc;
	private TextBox tbxTo;
	private Label lblFrom;
	private TextBox tbxFrom;
	private Label lblBody;
	private TextBox tbxBody;
	private CheckBox chkIsHTML;

	public EmailStepControl()
	{
		InitializeComponent();
	}

	/// <summary>
	/// The fields are filled only after InitializeComponent, because the controls do not exist
	/// before it runs.
	/// </summary>
	public EmailStepControl(EmailStepHandler handler)
	{
		InitializeComponent();

		tbxTo.Text = handler.To;
		tbxFrom.Text = handler.From;
		tbxCc.Text = handler.Cc;
		tbxBCC.Text = handler.Bcc;
		tbxSubject.Text = handler.Subject;
		tbxBody.Text = handler.Message;
		chkIsHTML.Checked = handler.HtmlBody;

		this.Dock = System.Windows.Forms.DockStyle.Fill;
	}

	/// <summary>
	/// Any handler that is not an EmailStepHandler is ignored. Text is copied as typed, without
	/// validation, so an empty box stores an empty string.
	/// </summary>
	public override void SaveChanges(IStepHandler stepActionHander)
	{
		if (stepActionHander is EmailStepHandler handler)
		{
			handler.To = tbxTo.Text;
			handler.From = tbxFrom.Text;
			handler.Cc = tbxCc.Text;
			handler.Bcc = tbxBCC.Text;
			handler.Subject = tbxSubject.Text;
			handler.Message = tbxBody.Text;
			handler.HtmlBody = chkIsHTML.Checked;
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

	/// <summary>
	/// The body box accepts Return and Tab and is anchored on all sides, so it grows with the panel
	/// while the address fields keep a fixed width.
	/// </summary>
	private void InitializeComponent()
	{
		this.lblHeader = new Label();
		this.lblSubject = new Label();
		this.tbxSubject = new TextBox();
		this.lblBcc = new Label();
		this.lblCc = new Label();
		this.lblTo = new Label();
		this.tbxBCC = new TextBox();
		this.tbxCc = new TextBox();
		this.tbxTo = new TextBox();
		this.lblFrom = new Label();
		this.tbxFrom = new TextBox();
		this.lblBody = new Label();
		this.tbxBody = new TextBox();
		this.chkIsHTML = new CheckBox();
		this.SuspendLayout();
		// 
		// lblHeader
		// 
		this.lblHeader.AutoSize = true;
		this.lblHeader.Font = new Font(ResourceStrings.GetString(-1051503237), 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
		this.lblHeader.Location = new Point(13, 11);
		this.lblHeader.Name = ResourceStrings.GetString(-1051499098);
		this.lblHeader.Size = new Size(174, 20);
		this.lblHeader.TabIndex = 45;
		this.lblHeader.Text = ResourceStrings.GetString(-1051503967);
		// 
		// lblSubject
		// 
		this.lblSubject.AutoSize = true;
		this.lblSubject.Location = new Point(14, 214);
		this.lblSubject.Name = ResourceStrings.GetString(-1051498982);
		this.lblSubject.Size = new Size(74, 13);
		this.lblSubject.TabIndex = 44;
		this.lblSubject.Text = ResourceStrings.GetString(-1051503924);
		this.lblSubject.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// tbxSubject
		// 
		this.tbxSubject.Location = new Point(17, 230);
		this.tbxSubject.Name = ResourceStrings.GetString(-1051503885);
		this.tbxSubject.Size = new Size(257, 20);
		this.tbxSubject.TabIndex = 43;
		// 
		// lblBcc
		// 
		this.lblBcc.AutoSize = true;
		this.lblBcc.Location = new Point(14, 171);
		this.lblBcc.Name = ResourceStrings.GetString(-1051499611);
		this.lblBcc.Size = new Size(54, 13);
		this.lblBcc.TabIndex = 42;
		this.lblBcc.Text = ResourceStrings.GetString(-1051503899);
		this.lblBcc.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// lblCc
		// 
		this.lblCc.AutoSize = true;
		this.lblCc.Location = new Point(14, 128);
		this.lblCc.Name = ResourceStrings.GetString(-1051498947);
		this.lblCc.Size = new Size(51, 13);
		this.lblCc.TabIndex = 41;
		this.lblCc.Text = ResourceStrings.GetString(-1051503851);
		this.lblCc.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// lblTo
		// 
		this.lblTo.AutoSize = true;
		this.lblTo.Location = new Point(14, 85);
		this.lblTo.Name = ResourceStrings.GetString(-1051499093);
		this.lblTo.Size = new Size(51, 13);
		this.lblTo.TabIndex = 40;
		this.lblTo.Text = ResourceStrings.GetString(-1051503867);
		this.lblTo.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// tbxBCC
		// 
		this.tbxBCC.Location = new Point(17, 187);
		this.tbxBCC.Name = ResourceStrings.GetString(-1051503819);
		this.tbxBCC.Size = new Size(257, 20);
		this.tbxBCC.TabIndex = 39;
		// 
		// tbxCc
		// 
		this.tbxCc.Location = new Point(17, 144);
		this.tbxCc.Name = ResourceStrings.GetString(-1051503837);
		this.tbxCc.Size = new Size(257, 20);
		this.tbxCc.TabIndex = 38;
		// 
		// tbxTo
		// 
		this.tbxTo.Location = new Point(17, 101);
		this.tbxTo.Name = ResourceStrings.GetString(-1051503778);
		this.tbxTo.Size = new Size(257, 20);
		this.tbxTo.TabIndex = 37;
		// 
		// lblFrom
		// 
		this.lblFrom.AutoSize = true;
		this.lblFrom.Location = new Point(14, 41);
		this.lblFrom.Name = ResourceStrings.GetString(-1051498871);
		this.lblFrom.Size = new Size(61, 13);
		this.lblFrom.TabIndex = 35;
		this.lblFrom.Text = ResourceStrings.GetString(-1051503795);
		this.lblFrom.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// tbxFrom
		// 
		this.tbxFrom.Location = new Point(17, 57);
		this.tbxFrom.Name = ResourceStrings.GetString(-1051503745);
		this.tbxFrom.Size = new Size(257, 20);
		this.tbxFrom.TabIndex = 36;
		// 
		// lblBody
		// 
		this.lblBody.AutoSize = true;
		this.lblBody.Location = new Point(287, 41);
		this.lblBody.Name = ResourceStrings.GetString(-1051503764);
		this.lblBody.Size = new Size(80, 13);
		this.lblBody.TabIndex = 47;
		this.lblBody.Text = ResourceStrings.GetString(-1051503717);
		this.lblBody.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// tbxBody
		// 
		this.tbxBody.AcceptsReturn = true;
		this.tbxBody.AcceptsTab = true;
		this.tbxBody.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.tbxBody.Location = new Point(290, 57);
		this.tbxBody.Multiline = true;
		this.tbxBody.Name = ResourceStrings.GetString(-1051493805);
		this.tbxBody.Size = new Size(262, 212);
		this.tbxBody.TabIndex = 46;
		// 
		// chkIsHTML
		// 
		this.chkIsHTML.AutoSize = true;
		this.chkIsHTML.Location = new Point(17, 256);
		this.chkIsHTML.Name = ResourceStrings.GetString(-1051503729);
		this.chkIsHTML.Size = new Size(83, 17);
		this.chkIsHTML.TabIndex = 48;
		this.chkIsHTML.Text = ResourceStrings.GetString(-1051503693);
		this.chkIsHTML.UseVisualStyleBackColor = true;
		// 
		// EmailStepControl
		// 
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.chkIsHTML);
		this.Controls.Add(this.lblBody);
		this.Controls.Add(this.tbxBody);
		this.Controls.Add(this.lblHeader);
		this.Controls.Add(this.lblSubject);
		this.Controls.Add(this.tbxSubject);
		this.Controls.Add(this.lblBcc);
		this.Controls.Add(this.lblCc);
		this.Controls.Add(this.lblTo);
		this.Controls.Add(this.tbxBCC);
		this.Controls.Add(this.tbxCc);
		this.Controls.Add(this.tbxTo);
		this.Controls.Add(this.lblFrom);
		this.Controls.Add(this.tbxFrom);
		this.Name = ResourceStrings.GetString(-1051503709);
		this.Size = new Size(565, 289);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
