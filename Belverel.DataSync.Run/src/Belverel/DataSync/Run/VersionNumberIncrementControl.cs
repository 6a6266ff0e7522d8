/*
 * Editor panel for a version-number step handler. The handler constructor copies its setting name
 * and its major, minor and build text into four text boxes, and SaveChanges writes the boxes back.
 * Values stay as plain text, with no parsing or range check here. SaveChanges ignores handlers of
 * any other type and leaves them unchanged.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run
{
	internal sealed class VersionNumberIncrementControl : StepHandlerControl
	{
		/// <summary>
		/// Leaves the boxes empty and does not dock, unlike the handler constructor.
		/// </summary>
		public VersionNumberIncrementControl()
		{
			this.InitializeComponent();
		}

		public VersionNumberIncrementControl(VersionNumberIncrementStepHandler handler)
		{
			this.InitializeComponent();
			// Fills its host so the panel takes the whole area given to the step editor.
			this.Dock = DockStyle.Fill;
			this.settingNameTextBox.Text = handler.SettingName;
			this.majorTextBox.Text = handler.Major;
			this.minorTextBox.Text = handler.Minor;
			this.buildTextBox.Text = handler.Build;
		}

		/// <summary>
		/// Writes the boxes back as they are, so empty or non-numeric text is saved unchanged.
		/// </summary>
		public override void SaveChanges(IStepHandler handler)
		{
			VersionNumberIncrementStepHandler versionNumberIncrementStepHandler = handler as VersionNumberIncrementStepHandler;
			if (versionNumberIncrementStepHandler != null)
			{
				versionNumberIncrementStepHandler.SettingName = this.settingNameTextBox.Text;
				versionNumberIncrementStepHandler.Major = this.majorTextBox.Text;
				versionNumberIncrementStepHandler.Minor = this.minorTextBox.Text;
				versionNumberIncrementStepHandler.Build = this.buildTextBox.Text;
			}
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
			this.titleLabel = new Label();
			this.buildLabel = new Label();
			this.minorLabel = new Label();
			this.majorLabel = new Label();
			this.buildTextBox = new TextBox();
			this.minorTextBox = new TextBox();
			this.majorTextBox = new TextBox();
			this.settingNameLabel = new Label();
			this.settingNameTextBox = new TextBox();
			base.SuspendLayout();
			this.titleLabel.AutoSize = true;
			this.titleLabel.Font = new Font(ResourceStrings.GetString(-1051503237), 11.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.titleLabel.Location = new Point(13, 12);
			this.titleLabel.Name = ResourceStrings.GetString(-1051499098);
			this.titleLabel.Size = new Size(194, 20);
			this.titleLabel.TabIndex = 43;
			this.titleLabel.Text = ResourceStrings.GetString(-1051505642);
			this.buildLabel.AutoSize = true;
			this.buildLabel.Location = new Point(14, 173);
			this.buildLabel.Name = ResourceStrings.GetString(-1051499611);
			this.buildLabel.Size = new Size(83, 13);
			this.buildLabel.TabIndex = 42;
			this.buildLabel.Text = ResourceStrings.GetString(-1051505609);
			this.buildLabel.TextAlign = ContentAlignment.MiddleLeft;
			this.minorLabel.AutoSize = true;
			this.minorLabel.Location = new Point(14, 130);
			this.minorLabel.Name = ResourceStrings.GetString(-1051498947);
			this.minorLabel.Size = new Size(86, 13);
			this.minorLabel.TabIndex = 41;
			this.minorLabel.Text = ResourceStrings.GetString(-1051505572);
			this.minorLabel.TextAlign = ContentAlignment.MiddleLeft;
			this.majorLabel.AutoSize = true;
			this.majorLabel.Location = new Point(14, 87);
			this.majorLabel.Name = ResourceStrings.GetString(-1051499093);
			this.majorLabel.Size = new Size(86, 13);
			this.majorLabel.TabIndex = 40;
			this.majorLabel.Text = ResourceStrings.GetString(-1051505595);
			this.majorLabel.TextAlign = ContentAlignment.MiddleLeft;
			this.buildTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.buildTextBox.Location = new Point(17, 189);
			this.buildTextBox.Name = ResourceStrings.GetString(-1051505558);
			this.buildTextBox.Size = new Size(257, 20);
			this.buildTextBox.TabIndex = 39;
			this.minorTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.minorTextBox.Location = new Point(17, 146);
			this.minorTextBox.Name = ResourceStrings.GetString(-1051505510);
			this.minorTextBox.Size = new Size(257, 20);
			this.minorTextBox.TabIndex = 38;
			this.majorTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.majorTextBox.Location = new Point(17, 103);
			this.majorTextBox.Name = ResourceStrings.GetString(-1051505526);
			this.majorTextBox.Size = new Size(257, 20);
			this.majorTextBox.TabIndex = 37;
			this.settingNameLabel.AutoSize = true;
			this.settingNameLabel.Location = new Point(14, 43);
			this.settingNameLabel.Name = ResourceStrings.GetString(-1051498871);
			this.settingNameLabel.Size = new Size(105, 13);
			this.settingNameLabel.TabIndex = 35;
			this.settingNameLabel.Text = ResourceStrings.GetString(-1051505478);
			this.settingNameLabel.TextAlign = ContentAlignment.MiddleLeft;
			this.settingNameTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.settingNameTextBox.Location = new Point(17, 59);
			this.settingNameTextBox.Name = ResourceStrings.GetString(-1051505498);
			this.settingNameTextBox.Size = new Size(257, 20);
			this.settingNameTextBox.TabIndex = 36;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.buildLabel);
			this.Controls.Add(this.minorLabel);
			this.Controls.Add(this.majorLabel);
			this.Controls.Add(this.buildTextBox);
			this.Controls.Add(this.minorTextBox);
			this.Controls.Add(this.majorTextBox);
			this.Controls.Add(this.settingNameLabel);
			this.Controls.Add(this.settingNameTextBox);
			this.Name = ResourceStrings.GetString(-1051505464);
			base.Size = new Size(287, 233);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private IContainer components;

		private Label titleLabel;

		private Label buildLabel;

		private Label minorLabel;

		private Label majorLabel;

		private TextBox buildTextBox;

		private TextBox minorTextBox;

		private TextBox majorTextBox;

		private Label settingNameLabel;

		private TextBox settingNameTextBox;
	}
}
