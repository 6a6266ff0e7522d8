/*
 * Draws a white header strip with a bold heading, a description and a 3D rule docked along its
 * bottom. Heading and Description read and write the two labels directly. On load it docks itself
 * to the top and stops taking focus.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class PageHeaderControl : UserControl
{
	private IContainer components = null;
	private Label lbDescription;
	private Label lbHeader;
	private Label lbLine;

	public PageHeaderControl()
	{
		InitializeComponent();
	}

	protected override void OnLoad(System.EventArgs e)
	{
		base.OnLoad(e);
		Dock = DockStyle.Top;
		SetStyle(ControlStyles.Selectable, false);
	}

	[Category("Appearance")]
	public string Heading
	{
		get { return lbHeader.Text; }
		set { lbHeader.Text = value; }
	}

	[Category("Appearance")]
	public string Description
	{
		get { return lbDescription.Text; }
		set { lbDescription.Text = value; }
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
			components?.Dispose();

		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		lbDescription = new Label();
		lbHeader = new Label();
		lbLine = new Label();
		SuspendLayout();

		lbDescription.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		lbDescription.Location = new Point(40, 24);
		lbDescription.Name = ResourceStrings.GetString(-1051509769);
		lbDescription.Size = new Size(408, 32);
		lbDescription.TabIndex = 3;
		lbDescription.Text = ResourceStrings.GetString(-1051509793);

		lbHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		lbHeader.Font = new Font(ResourceStrings.GetString(-1051510295), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		lbHeader.Location = new Point(16, 8);
		lbHeader.Name = ResourceStrings.GetString(-1051515879);
		lbHeader.Size = new Size(432, 16);
		lbHeader.TabIndex = 2;
		lbHeader.Text = ResourceStrings.GetString(-1051505103);

		lbLine.BorderStyle = BorderStyle.Fixed3D;
		lbLine.Dock = DockStyle.Bottom;
		lbLine.Location = new Point(0, 61);
		lbLine.Name = ResourceStrings.GetString(-1051515882);
		lbLine.Size = new Size(456, 3);
		lbLine.TabIndex = 4;

		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		BackColor = SystemColors.Window;
		Controls.Add(lbLine);
		Controls.Add(lbDescription);
		Controls.Add(lbHeader);
		Name = ResourceStrings.GetString(-1051515900);
		Size = new Size(456, 64);
		ResumeLayout(false);
	}
}
