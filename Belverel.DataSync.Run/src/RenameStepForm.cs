/*
 * Modal dialog that asks for a new step name: the constructor fills the text box with the given
 * step's current name, OK or Cancel sets DialogResult and closes, and the caller reads the entered
 * text through GetName afterwards.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

// ReSharper disable ArrangeThisQualifier
// ReSharper disable VirtualMemberCallInConstructor
public sealed class RenameStepForm : Form
{
    /// <summary>
    /// <see cref="Container" />
    /// </summary>
    private IContainer components;

    private TextBox nameTextBox;
    private Label promptLabel;

    /// <summary>
    /// OK button.
    /// </summary>
    private Button okButton;

    /// <summary>
    /// Cancel button.
    /// </summary>
    private Button cancelButton;
    public RenameStepForm()
    {
        InitializeComponent();
        this.Initialize(null);
    }

    public RenameStepForm(IStepHandler step)
    {
        InitializeComponent();
        this.Initialize(step);
    }

    /// <summary>
    /// Returns whatever the box holds, even after Cancel, so callers should check DialogResult
    /// first.
    /// </summary>
    public string GetName() => nameTextBox.Text;

    private void Initialize(IStepHandler step)
    {
        FormHelper.ConfigureDialogStyle(this);
        FormHelper.ApplyMenuFontToForm(this);
        // With no step, as from the parameterless constructor, the designer defaults stay: title
        // "Rename" and an empty box.
        if (step != null)
        {
            Text = "Rename - " + step.Name + ResourceStrings.GetString(-1051500183);
            nameTextBox.Text = step.Name;
            // Selecting the whole name lets typing replace it at once.
            nameTextBox.Select(0, nameTextBox.Text.Length);
        }
    }

    private void OnOkClick(object sender, EventArgs e)
    {
        // ShowDialog returns this value once Close ends the modal loop.
        DialogResult = DialogResult.OK;
        Close();
    }

    private void OnCancelClick(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        nameTextBox = new TextBox();
        promptLabel = new Label();
        okButton = new Button();
        cancelButton = new Button();
        SuspendLayout();
        // 
        // nameTextBox
        // 
        nameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        nameTextBox.Location = new System.Drawing.Point(12, 41);
        nameTextBox.Name = "_input";
        nameTextBox.Size = new System.Drawing.Size(379, 20);
        nameTextBox.TabIndex = 6;
        // 
        // promptLabel
        // 
        promptLabel.AutoSize = true;
        promptLabel.Location = new System.Drawing.Point(9, 13);
        promptLabel.Name = "label2";
        promptLabel.Size = new System.Drawing.Size(133, 13);
        promptLabel.TabIndex = 9;
        promptLabel.Text = "Enter The New Stage Name:";
        // 
        // okButton
        // 
        okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        okButton.Location = new System.Drawing.Point(235, 77);
        okButton.Name = "_okButton";
        okButton.Size = new System.Drawing.Size(75, 23);
        okButton.TabIndex = 7;
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OnOkClick;
        // 
        // cancelButton
        // 
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new System.Drawing.Point(316, 77);
        cancelButton.Name = "_cancelButton";
        cancelButton.Size = new System.Drawing.Size(75, 23);
        cancelButton.TabIndex = 8;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += OnCancelClick;
        // 
        // RenameForm
        // 
        AcceptButton = okButton;
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new System.Drawing.Size(403, 112);
        Controls.Add(nameTextBox);
        Controls.Add(promptLabel);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Name = "RenameForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "Rename";
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
