/*
 * Dialog that lists the solution's step handlers in a two-column list and asks for a name. OK is
 * enabled only when a trimmed, non-blank name has been typed and a handler is selected. Selecting
 * a row stores the HandlerInfo kept in that item's tag, and a double-click selects and confirms in
 * one step. After the dialog closes, callers read the choice through GetSelectedHandler and
 * GetSearchText.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run
{
	internal sealed class HandlerSelectionForm : Form
	{
		public HandlerSelectionForm()
		{
			this.InitializeComponent();
			this.LoadHandlers();
		}

		public HandlerSelectionForm(Solution solution)
		{
			this.InitializeComponent();
			// The solution must be assigned before LoadHandlers, which reads its handler list.
			this.solution = solution;
			this.LoadHandlers();
		}

		private Solution GetSolution()
		{
			return this.solution;
		}

		public HandlerInfo GetSelectedHandler()
		{
			return this.selectedHandler;
		}

		private void SetSelectedHandler(HandlerInfo value)
		{
			this.selectedHandler = value;
		}

		public string GetSearchText()
		{
			return this.searchText;
		}

		private void SetSearchText(string value)
		{
			this.searchText = value;
		}

		/// <summary>
		/// Also applies the menu font and dialog style, so each constructor gives the same look;
		/// each list item keeps its HandlerInfo in Tag for later selection.
		/// </summary>
		private void LoadHandlers()
		{
			FormHelper.ApplyMenuFontToForm(this);
			FormHelper.ConfigureDialogStyle(this);
			foreach (HandlerInfo handlerInfo in this.GetSolution().StepHandlersGetList())
			{
				ListViewItem listViewItem = new ListViewItem(handlerInfo.DisplayName);
				listViewItem.SubItems.Add(handlerInfo.Description);
				listViewItem.Tag = handlerInfo;
				this.handlersListView.Items.Add(listViewItem);
			}
		}

		/// <summary>
		/// Closes only when IsValid passes; the form's AcceptButton routes Enter here, so pressing
		/// Enter with missing input leaves the dialog open.
		/// </summary>
		private void OnOkClick(object sender, EventArgs e)
		{
			if (this.IsValid())
			{
				base.DialogResult = DialogResult.OK;
				base.Close();
			}
		}

		private void OnCancelClick(object sender, EventArgs e)
		{
			base.DialogResult = DialogResult.Cancel;
			base.Close();
		}

		private void OnSelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.handlersListView.SelectedItems.Count > 0)
			{
				// With MultiSelect off, the first selected item is the only one; an item whose tag
				// is not a HandlerInfo yields null and keeps OK disabled.
				this.SetSelectedHandler(this.handlersListView.SelectedItems[0].Tag as HandlerInfo);
			}
			else
			{
				this.SetSelectedHandler(null);
			}
			this.okButton.Enabled = this.IsValid();
		}

		/// <summary>
		/// Refreshes the selection first so OnOkClick sees the row that was double-clicked.
		/// </summary>
		private void OnListDoubleClick(object sender, EventArgs e)
		{
			this.OnSelectedIndexChanged(sender, e);
			this.OnOkClick(sender, e);
		}

		private bool IsValid()
		{
			return !string.IsNullOrWhiteSpace(this.GetSearchText()) && this.GetSelectedHandler() != null;
		}

		private void OnNameTextChanged(object sender, EventArgs e)
		{
			// The trimmed text is stored, so surrounding spaces never reach the caller and a name
			// of only spaces counts as empty.
			this.SetSearchText(this.nameTextBox.Text.Trim());
			this.okButton.Enabled = this.IsValid();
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
			this.handlersListView = new ListView();
			this.nameColumnHeader = new ColumnHeader();
			this.descriptionColumnHeader = new ColumnHeader();
			this.instructionLabel = new Label();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.nameLabel = new Label();
			this.nameTextBox = new TextBox();
			base.SuspendLayout();
			this.handlersListView.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.handlersListView.Columns.AddRange(new ColumnHeader[]
			{
				this.nameColumnHeader,
				this.descriptionColumnHeader
			});
			this.handlersListView.FullRowSelect = true;
			this.handlersListView.HideSelection = false;
			this.handlersListView.Location = new Point(12, 118);
			this.handlersListView.MultiSelect = false;
			this.handlersListView.Name = ResourceStrings.GetString(-1051498098);
			this.handlersListView.Size = new Size(725, 296);
			this.handlersListView.TabIndex = 1;
			this.handlersListView.UseCompatibleStateImageBehavior = false;
			this.handlersListView.View = View.Details;
			this.handlersListView.SelectedIndexChanged += new EventHandler(this.OnSelectedIndexChanged);
			this.handlersListView.DoubleClick += new EventHandler(this.OnListDoubleClick);
			this.nameColumnHeader.Text = ResourceStrings.GetString(-1051493734);
			this.nameColumnHeader.Width = 300;
			this.descriptionColumnHeader.Text = ResourceStrings.GetString(-1051498061);
			this.descriptionColumnHeader.Width = 500;
			this.instructionLabel.AutoSize = true;
			this.instructionLabel.Location = new Point(12, 86);
			this.instructionLabel.Name = ResourceStrings.GetString(-1051498871);
			this.instructionLabel.Size = new Size(291, 13);
			this.instructionLabel.TabIndex = 1;
			this.instructionLabel.Text = ResourceStrings.GetString(-1051498075);
			this.okButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.okButton.Location = new Point(581, 431);
			this.okButton.Name = ResourceStrings.GetString(-1051498876);
			this.okButton.Size = new Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = ResourceStrings.GetString(-1051498827);
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OnOkClick);
			this.cancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(662, 431);
			this.cancelButton.Name = ResourceStrings.GetString(-1051500277);
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = ResourceStrings.GetString(-1051500228);
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new EventHandler(this.OnCancelClick);
			this.nameLabel.AutoSize = true;
			this.nameLabel.Location = new Point(12, 15);
			this.nameLabel.Name = ResourceStrings.GetString(-1051499093);
			this.nameLabel.Size = new Size(133, 13);
			this.nameLabel.TabIndex = 5;
			this.nameLabel.Text = ResourceStrings.GetString(-1051500138);
			this.nameTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.nameTextBox.Location = new Point(15, 43);
			this.nameTextBox.Name = ResourceStrings.GetString(-1051500187);
			this.nameTextBox.Size = new Size(722, 20);
			this.nameTextBox.TabIndex = 0;
			this.nameTextBox.TextChanged += new EventHandler(this.OnNameTextChanged);
			base.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			base.CancelButton = this.cancelButton;
			base.ClientSize = new Size(749, 466);
			base.Controls.Add(this.nameTextBox);
			base.Controls.Add(this.nameLabel);
			base.Controls.Add(this.okButton);
			base.Controls.Add(this.cancelButton);
			base.Controls.Add(this.instructionLabel);
			base.Controls.Add(this.handlersListView);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			this.Name = ResourceStrings.GetString(-1051497960);
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = ResourceStrings.GetString(-1051497974);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private readonly Solution solution;

		private HandlerInfo selectedHandler;

		private string searchText;

		private IContainer components;

		private ListView handlersListView;

		private Label instructionLabel;

		private Button okButton;

		private Button cancelButton;

		private ColumnHeader nameColumnHeader;

		private ColumnHeader descriptionColumnHeader;

		private Label nameLabel;

		private TextBox nameTextBox;
	}
}
