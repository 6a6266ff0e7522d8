/*
 * A wizard page with a header control docked at the top, which starts with a fixed title and
 * description. SetActive reads and writes the header's title, and WizardNext its description.
 */
using System;
using System.Windows.Forms;

public class HeaderPanel : WizardPage
{
    private System.ComponentModel.IContainer components;
    private HeaderControl headerLabel;
    public HeaderPanel()
        : base()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Both properties hide base members of the same name with new, so they apply only through a
    /// HeaderPanel reference.
    /// </summary>
    [System.ComponentModel.Category("Appearance")]
    public new String SetActive
    {
        get { return this.headerLabel.Title; }
        set { this.headerLabel.Title = value; }
    }

    [System.ComponentModel.Category("Appearance")]
    public new String WizardNext
    {
        get { return this.headerLabel.Description; }
        set { this.headerLabel.Description = value; }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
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
        this.headerLabel = new HeaderControl();
        this.SuspendLayout();
        // 
        // headerLabel
        // 
        this.headerLabel.BackColor = System.Drawing.SystemColors.Window;
        this.headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
        this.headerLabel.Location = new System.Drawing.Point(0, 0);
        this.headerLabel.Name = "headerLabel";
        this.headerLabel.Size = new System.Drawing.Size(500, 64);
        this.headerLabel.Description = "Enter in your SQL Statement to query your Database";
        this.headerLabel.TabIndex = 0;
        this.headerLabel.Title = "API Request";
        // 
        // DatabaseCommandPanel
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.headerLabel);
        this.Name = "DatabaseCommandPanel";
        this.ResumeLayout(false);

    }

    #endregion
}
