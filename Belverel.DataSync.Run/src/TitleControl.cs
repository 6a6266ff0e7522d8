/*
 * Wizard page whose only content is a header docked to the top. The BeforeNext and SetActive
 * properties pass straight through to the header's Heading and Description, so setting them
 * changes the header text at once and replaces the defaults set in InitializeComponent.
 */
using Belverel.DataSync.Run.Interfaces;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Belverel.DataSync.Run.Models;

public class TitleControl : WizardPage
{
    private System.ComponentModel.IContainer _components;
    private PageHeaderControl header;

    public TitleControl()
    {
        InitializeComponent();
    }

    [System.ComponentModel.Category("Appearance")]
    public string BeforeNext
    {
        get
        {
            return header.Heading;
        }
        set
        {
            header.Heading = value;
        }
    }

    [System.ComponentModel.Category("Appearance")]
    public string SetActive
    {
        get
        {
            return header.Description;
        }
        set
        {
            header.Description = value;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && _components != null)
        {
            _components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        header = new PageHeaderControl();
        SuspendLayout();
        // 
        // header
        // 
        header.BackColor = SystemColors.Window;
        header.Dock = DockStyle.Top;
        header.Location = new Point(0, 0);
        header.Name = ResourceStrings.GetString(-1051509845);
        header.Size = new Size(500, 64);
        header.Description = ResourceStrings.GetString(-1051509793);
        header.TabIndex = 0;
        header.Heading = ResourceStrings.GetString(-1051505103);
        // 
        // TitleControl
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(header);
        Name = ResourceStrings.GetString(-1051509812);
        ResumeLayout(false);
    }
}
