/*
 * Modal dialog that edits a CompareOptions object in a property grid, with OK and Cancel buttons.
 * SetSelectedObject and GetSelectedObject pass the object in and out, and each button sets
 * DialogResult before closing the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class PropertyGridDialog : Form
{
    private System.ComponentModel.IContainer components;
    private PropertyGrid _propertyGrid;
    private Button _okButton;
    private Button _cancelButton;

    public PropertyGridDialog()
    {
        this.InitializeComponent();
        this._Init();
    }

    public void SetSelectedObject(CompareOptions property)
    {
        this._propertyGrid.SelectedObject = property;
    }

    public CompareOptions GetSelectedObject()
    {
        // Returns null when the grid holds anything other than a CompareOptions.
        return this._propertyGrid.SelectedObject as CompareOptions;
    }

    /// <summary>
    /// Runs after InitializeComponent, so the localized texts, the styling and the WhiteSmoke grid
    /// line replace the values set there.
    /// </summary>
    void _Init()
    {
        this.ApplyLocalizedText();
        FormStyler.o(this);
        FormStyler.r(this);

        this._propertyGrid.LineColor = Color.WhiteSmoke;
    }

    public void ApplyLocalizedText()
    {
        this.Text = UiStrings.LoadString63();
        this._okButton.Text = UiStrings.LoadString72();
        this._cancelButton.Text = UiStrings.LoadString02();
    }

    void _CancelButton_Click(object sender, EventArgs e)
    {
        this.DialogResult = DialogResult.Cancel;
        this.Close();
    }

    void _OkButton_Click(object sender, EventArgs e)
    {
        this.DialogResult = DialogResult.OK;
        this.Close();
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
    /// Cancel is also the form's CancelButton, so Esc closes the dialog with DialogResult.Cancel.
    /// </summary>
    private void InitializeComponent()
    {
        this._propertyGrid = new PropertyGrid();
        this._okButton = new Button();
        this._cancelButton = new Button();
        this.SuspendLayout();

        this._propertyGrid.LineColor = SystemColors.ControlDark;
        this._propertyGrid.Location = new Point(12, 12);
        this._propertyGrid.Name = StringLookup.o(-85475729);
        this._propertyGrid.Size = new Size(350, 398);
        this._propertyGrid.TabIndex = 0;

        this._okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this._okButton.Location = new Point(205, 428);
        this._okButton.Name = StringLookup.o(-85479081);
        this._okButton.Size = new Size(75, 23);
        this._okButton.TabIndex = 1;
        this._okButton.Text = StringLookup.o(-85479132);
        this._okButton.UseVisualStyleBackColor = true;
        this._okButton.Click += new EventHandler(this._OkButton_Click);

        this._cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this._cancelButton.DialogResult = DialogResult.Cancel;
        this._cancelButton.Location = new Point(286, 428);
        this._cancelButton.Name = StringLookup.o(-85479908);
        this._cancelButton.Size = new Size(75, 23);
        this._cancelButton.TabIndex = 2;
        this._cancelButton.Text = StringLookup.o(-85479703);
        this._cancelButton.UseVisualStyleBackColor = true;
        this._cancelButton.Click += new EventHandler(this._CancelButton_Click);

        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this._cancelButton;
        this.ClientSize = new Size(374, 463);
        this.Controls.Add(this._okButton);
        this.Controls.Add(this._cancelButton);
        this.Controls.Add(this._propertyGrid);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.Name = StringLookup.o(-85490546);
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = StringLookup.o(-85490536);
        this.ResumeLayout(false);
    }
}
