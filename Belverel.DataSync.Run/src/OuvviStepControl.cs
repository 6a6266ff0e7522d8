/*
 * Edits the settings of an OuvviStepHandler. The handler-taking constructor copies URL, project,
 * username, password and context into text boxes and docks the control to fill. SaveChanges writes
 * the edited text back to those same five properties. The parameterless constructor leaves every
 * field empty and the control undocked.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

internal sealed class OuvviStepControl : StepHandlerControl
{
	private IContainer components = null;
	private Label lblTitle;
	private Label lblUrl;
	private TextBox tbProject;
	private Label lblProject;
	private TextBox tbURL;
	private GroupBox gbCredentials;
	private Label lblPassword;
	private TextBox tbPassword;
	private Label lblUsername;
	private TextBox tbUsername;
	private Label lblContext;
	private TextBox tbContext;

	public OuvviStepControl()
	{
		InitializeComponent();
	}

	public OuvviStepControl(OuvviStepHandler handler)
	{
		InitializeComponent();

		this.tbURL.Text = handler.OuvviUrl;
		this.tbProject.Text = handler.ProjectName;
		this.tbUsername.Text = handler.Username;
		this.tbPassword.Text = handler.Password;
		this.tbContext.Text = handler.Context;

		Dock = DockStyle.Fill;
	}
	public override void SaveChanges(IStepHandler stepHandler)
	{
		// Any other handler type is ignored without error, leaving it unchanged.
		if (stepHandler is OuvviStepHandler handler)
		{
			handler.OuvviUrl = this.tbURL.Text;
			handler.ProjectName = this.tbProject.Text;
			handler.Username = this.tbUsername.Text;
			handler.Password = this.tbPassword.Text;
			handler.Context = this.tbContext.Text;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
			components?.Dispose();

		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		lblTitle = new Label();
		lblUrl = new Label();
		tbProject = new TextBox();
		lblProject = new Label();
		tbURL = new TextBox();
		gbCredentials = new GroupBox();
		lblPassword = new Label();
		tbPassword = new TextBox();
		lblUsername = new Label();
		tbUsername = new TextBox();
		lblContext = new Label();
		tbContext = new TextBox();
		gbCredentials.SuspendLayout();
		SuspendLayout();

		lblTitle.AutoSize = true;
		lblTitle.Font = new Font(ResourceStrings.GetString(-1051503237), 11.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		lblTitle.Location = new Point(15, 15);
		lblTitle.Name = ResourceStrings.GetString(-1051499098);
		lblTitle.Size = new Size(158, 20);
		lblTitle.TabIndex = 57;
		lblTitle.Text = ResourceStrings.GetString(-1051507454);

		lblUrl.AutoSize = true;
		lblUrl.Location = new Point(16, 44);
		lblUrl.Name = ResourceStrings.GetString(-1051499093);
		lblUrl.Size = new Size(63, 13);
		lblUrl.TabIndex = 56;
		lblUrl.Text = ResourceStrings.GetString(-1051507410);
		lblUrl.TextAlign = ContentAlignment.MiddleLeft;

		tbProject.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		tbProject.Location = new Point(19, 100);
		tbProject.Name = ResourceStrings.GetString(-1051507375);
		tbProject.Size = new Size(249, 20);
		tbProject.TabIndex = 1;

		lblProject.AutoSize = true;
		lblProject.Location = new Point(16, 84);
		lblProject.Name = ResourceStrings.GetString(-1051498871);
		lblProject.Size = new Size(105, 13);
		lblProject.TabIndex = 53;
		lblProject.Text = ResourceStrings.GetString(-1051507388);
		lblProject.TextAlign = ContentAlignment.MiddleLeft;

		tbURL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		tbURL.Location = new Point(19, 60);
		tbURL.Name = ResourceStrings.GetString(-1051507346);
		tbURL.Size = new Size(249, 20);
		tbURL.TabIndex = 0;

		gbCredentials.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		gbCredentials.Controls.Add(lblPassword);
		gbCredentials.Controls.Add(tbPassword);
		gbCredentials.Controls.Add(lblUsername);
		gbCredentials.Controls.Add(tbUsername);
		gbCredentials.Location = new Point(19, 135);
		gbCredentials.Name = ResourceStrings.GetString(-1051498351);
		gbCredentials.Size = new Size(249, 122);
		gbCredentials.TabIndex = 2;
		gbCredentials.TabStop = false;
		gbCredentials.Text = ResourceStrings.GetString(-1051501834);

		lblPassword.AutoSize = true;
		lblPassword.Location = new Point(13, 66);
		lblPassword.Name = ResourceStrings.GetString(-1051498947);
		lblPassword.Size = new Size(56, 13);
		lblPassword.TabIndex = 60;
		lblPassword.Text = ResourceStrings.GetString(-1051497307);
		lblPassword.TextAlign = ContentAlignment.MiddleLeft;

		tbPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		tbPassword.Location = new Point(16, 82);
		tbPassword.Name = ResourceStrings.GetString(-1051497336);
		tbPassword.Size = new Size(208, 20);
		tbPassword.TabIndex = 1;
		tbPassword.UseSystemPasswordChar = true;

		lblUsername.AutoSize = true;
		lblUsername.Location = new Point(13, 22);
		lblUsername.Name = ResourceStrings.GetString(-1051499611);
		lblUsername.Size = new Size(58, 13);
		lblUsername.TabIndex = 57;
		lblUsername.Text = ResourceStrings.GetString(-1051498242);
		lblUsername.TextAlign = ContentAlignment.MiddleLeft;

		tbUsername.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		tbUsername.Location = new Point(16, 38);
		tbUsername.Name = ResourceStrings.GetString(-1051498291);
		tbUsername.Size = new Size(208, 20);
		tbUsername.TabIndex = 0;

		lblContext.AutoSize = true;
		lblContext.Location = new Point(16, 267);
		lblContext.Name = ResourceStrings.GetString(-1051498982);
		lblContext.Size = new Size(76, 13);
		lblContext.TabIndex = 60;
		lblContext.Text = ResourceStrings.GetString(-1051507309);
		lblContext.TextAlign = ContentAlignment.MiddleLeft;

		tbContext.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		tbContext.Location = new Point(19, 283);
		tbContext.Name = ResourceStrings.GetString(-1051507322);
		tbContext.Size = new Size(249, 20);
		tbContext.TabIndex = 3;

		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		Controls.Add(lblContext);
		Controls.Add(tbContext);
		Controls.Add(gbCredentials);
		Controls.Add(lblTitle);
		Controls.Add(lblUrl);
		Controls.Add(tbProject);
		Controls.Add(lblProject);
		Controls.Add(tbURL);
		Name = ResourceStrings.GetString(-1051507288);
		Size = new Size(287, 317);
		gbCredentials.ResumeLayout(false);
		gbCredentials.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}
}
