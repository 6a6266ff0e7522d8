/*
 * A WinForms editor panel for a directory-delete step. The constructor that takes a handler copies
 * its Path into the text box, and the Browse button can replace that text with a folder the user
 * picks or creates. SaveChanges writes the text back to the handler. Until SaveChanges runs, the
 * edited path lives only in the text box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

internal sealed class DirectoryDeleteStepControl : StepHandlerControl
{
	private IContainer components;
	private Label lblTitle;
	private Label lblPath;
	private TextBox txtPath;
	private Button btnBrowse;

	public DirectoryDeleteStepControl()
	{
		InitializeComponent();
	}
	/// <summary>
	/// Only this constructor fills the panel and sets Dock; the parameterless one leaves the path
	/// empty and keeps the default docking.
	/// </summary>
	public DirectoryDeleteStepControl(DirectoryDeleteStepHandler stepHandler)
	{
		InitializeComponent();
		Dock = DockStyle.Fill;
		txtPath.Text = stepHandler.Path;
	}

	public override void SaveChanges(IStepHandler stepHandler)
	{
		DirectoryDeleteStepHandler saveStepHandler = stepHandler as DirectoryDeleteStepHandler;

		// A handler of any other type is ignored without error, so nothing is saved for it.
		if (saveStepHandler != null)
		{
			saveStepHandler.Path = txtPath.Text;
		}
	}

	private void BtnBrowseClick(object sender, EventArgs e)
	{
		FolderBrowserDialog folderDialog = new FolderBrowserDialog();
		try
		{
			folderDialog.Description = ResourceStrings.GetString(-1051504185);
			folderDialog.ShowNewFolderButton = true;
			if (!string.IsNullOrEmpty(txtPath.Text))
			{
				// Starting the dialog at the current path lets the user adjust the folder rather
				// than browse from the top.
				folderDialog.SelectedPath = txtPath.Text;
			}
			if (folderDialog.ShowDialog(this) == DialogResult.OK)
			{
				txtPath.Text = folderDialog.SelectedPath;
			}
		}
		finally
		{
			folderDialog.Dispose();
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
		this.lblTitle = new Label();
		this.lblPath = new Label();
		this.txtPath = new TextBox();
		this.btnBrowse = new Button();
		this.SuspendLayout();
		// 
		// lblTitle
		// 
		this.lblTitle.AutoSize = true;
		this.lblTitle.Font = new Font(ResourceStrings.GetString(-1051503237), 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
		this.lblTitle.Location = new Point(13, 12);
		this.lblTitle.Name = ResourceStrings.GetString(-1051499098);
		this.lblTitle.Size = new Size(101, 20);
		this.lblTitle.TabIndex = 60;
		this.lblTitle.Text = ResourceStrings.GetString(-1051504149);
		// 
		// lblPath
		// 
		this.lblPath.AutoSize = true;
		this.lblPath.Location = new Point(14, 42);
		this.lblPath.Name = ResourceStrings.GetString(-1051498871);
		this.lblPath.Size = new Size(32, 13);
		this.lblPath.TabIndex = 58;
		this.lblPath.Text = ResourceStrings.GetString(-1051504097);
		this.lblPath.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// txtPath
		// 
		this.txtPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.txtPath.Location = new Point(17, 57);
		this.txtPath.Name = ResourceStrings.GetString(-1051504117);
		this.txtPath.Size = new Size(212, 20);
		this.txtPath.TabIndex = 59;
		// 
		// btnBrowse
		// 
		this.btnBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.btnBrowse.Location = new Point(235, 57);
		this.btnBrowse.Name = ResourceStrings.GetString(-1051499907);
		this.btnBrowse.Size = new Size(35, 20);
		this.btnBrowse.TabIndex = 61;
		this.btnBrowse.Text = ResourceStrings.GetString(-1051503067);
		this.btnBrowse.UseVisualStyleBackColor = true;
		this.btnBrowse.Click += new EventHandler(this.BtnBrowseClick);
		// 
		// DirectoryDeleteStepControl
		// 
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.btnBrowse);
		this.Controls.Add(this.lblTitle);
		this.Controls.Add(this.lblPath);
		this.Controls.Add(this.txtPath);
		this.Name = ResourceStrings.GetString(-1051504072);
		this.Size = new Size(287, 100);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
