/*
 * Collects an output file path and a name on a wizard page hosted in a WizardForm. On activation
 * the name is reloaded from the wizard's SchemaContext. Every edit to either text box re-runs
 * UpdateButtons, which enables or disables Next. Going back stores both values into that context.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Wizard page that collects an output file path and a name, and enables Next only when both are
/// usable.
/// </summary>
internal sealed class FilePathPage : HeaderPanel
{
 private IContainer components;
 private Label fileLabel;
 private TextBox fileTextBox;
 private Button browseButton;
 private Label nameLabel;
 private TextBox nameTextBox;
 public FilePathPage()
 {
  this.InitializeComponent();
 }

 /// <summary>
 /// Casts the wizard's akn() result to SchemaContext. If the page is not inside a WizardForm,
 /// GetParentWizard2 returns null and this call throws.
 /// </summary>
 protected SchemaContext GetParentWizard()
 {
  return (SchemaContext)this.GetParentWizard2().akn();
 }

 protected WizardForm GetParentWizard2()
 {
  return this.ParentForm as WizardForm;
 }

 public override void RaiseSetActive(CancelEventArgs e)
 {
  base.RaiseSetActive(e);
  if (!this.DesignMode)
  {
   // The name is reloaded from the wizard on every activation, overwriting what was typed before.
   this.nameTextBox.Text = this.GetParentWizard().GetName();
   this.UpdateButtons();
  }
 }

 private void UpdateButtons()
 {
  // Next needs a non-empty path whose directory already exists and a non-empty name; the file
  // itself may not exist yet.
  bool directoryExists;
  try
  {
   // For example, "C:\out\data.csv" passes only if "C:\out" exists. A bare root such as "C:\" has
   // no directory part, so GetDirectoryName returns null and Directory.Exists reports false.
   directoryExists = !string.IsNullOrEmpty(fileTextBox.Text) && System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(fileTextBox.Text));
  }
  catch (ArgumentException)
  {
   // Invalid path characters make GetDirectoryName throw; this is treated as an unusable path
   // rather than an error.
   directoryExists = false;
  }
  catch (PathTooLongException)
  {
   directoryExists = false;
  }
  if (directoryExists && !string.IsNullOrEmpty(this.nameTextBox.Text))
  {
   this.SetPageButtons(FormCloseReason.NextEnabled);
   return;
  }
  this.SetPageButtons(FormCloseReason.NextDisabled);
 }

 private void fileTextBox_TextChanged(object sender, EventArgs e)
 {
  UpdateButtons();
 }

 private void browseButton_Click(object sender, EventArgs e)
 {
  using (OpenFileDialog openFileDialog = new OpenFileDialog())
  {
   openFileDialog.CheckPathExists = true;
   // The chosen file may be new, so only the folder has to exist.
   openFileDialog.CheckFileExists = false;
   openFileDialog.Filter = StringLookup.o(-85516959);
   if (openFileDialog.ShowDialog() == DialogResult.OK)
   {
    // Setting Text raises TextChanged, so the buttons are refreshed without an explicit call here.
    fileTextBox.Text = openFileDialog.FileName;
   }
  }
 }
 /// <summary>
 /// The values are written back to the wizard before going back, so they survive leaving the page.
 /// </summary>
 public override void RaiseBeforeBack(CancelEventArgs e)
 {
  // The path is stored through SetLabel, and both values are saved before the base handling runs.
  this.GetParentWizard().SetLabel(fileTextBox.Text);
  this.GetParentWizard().SetName(this.nameTextBox.Text);
  base.RaiseBeforeBack(e);
 }

 private void nameTextBox_TextChanged(object sender, EventArgs e)
 {
  UpdateButtons();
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
  fileLabel = new Label();
  fileTextBox = new TextBox();
  this.browseButton = new Button();
  this.nameLabel = new Label();
  this.nameTextBox = new TextBox();
  this.SuspendLayout();
  fileLabel.AutoSize = true;
  fileLabel.Location = new Point(30, 95);
  fileLabel.Name = StringLookup.o(-85472152);
  fileLabel.Size = new Size(52, 13);
  fileLabel.TabIndex = 1;
  fileLabel.Text = StringLookup.o(-85517015);
  fileTextBox.Location = new Point(33, 123);
  fileTextBox.Name = StringLookup.o(-85516999);
  fileTextBox.Size = new Size(399, 20);
  fileTextBox.TabIndex = 2;
  fileTextBox.TextChanged += new EventHandler(this.fileTextBox_TextChanged);
  this.browseButton.Location = new Point(438, 121);
  this.browseButton.Name = StringLookup.o(-85483759);
  this.browseButton.Size = new Size(24, 23);
  this.browseButton.TabIndex = 3;
  this.browseButton.Text = StringLookup.o(-85483550);
  this.browseButton.UseVisualStyleBackColor = true;
  this.browseButton.Click += new EventHandler(this.browseButton_Click);
  this.nameLabel.AutoSize = true;
  this.nameLabel.Location = new Point(30, 161);
  this.nameLabel.Name = StringLookup.o(-85471431);
  this.nameLabel.Size = new Size(66, 13);
  this.nameLabel.TabIndex = 4;
  this.nameLabel.Text = StringLookup.o(-85517046);
  this.nameTextBox.Location = new Point(33, 186);
  this.nameTextBox.Name = StringLookup.o(-85483517);
  this.nameTextBox.Size = new Size(145, 20);
  this.nameTextBox.TabIndex = 5;
  this.nameTextBox.TextChanged += new EventHandler(this.nameTextBox_TextChanged);
  this.AutoScaleDimensions = new SizeF(6f, 13f);
  this.AutoScaleMode = AutoScaleMode.Font;
  this.Controls.Add(this.nameTextBox);
  this.Controls.Add(this.nameLabel);
  this.Controls.Add(fileTextBox);
  this.Controls.Add(fileLabel);
  this.Controls.Add(this.browseButton);
  this.Name = StringLookup.o(-85517036);
  base.WizardNext = StringLookup.o(-85516805);
  base.SetActive = StringLookup.o(-85516866);
  this.Controls.SetChildIndex(this.browseButton, 0);
  this.Controls.SetChildIndex(fileLabel, 0);
  this.Controls.SetChildIndex(fileTextBox, 0);
  this.Controls.SetChildIndex(this.nameLabel, 0);
  this.Controls.SetChildIndex(this.nameTextBox, 0);
  this.ResumeLayout(false);
  this.PerformLayout();
 }
}
