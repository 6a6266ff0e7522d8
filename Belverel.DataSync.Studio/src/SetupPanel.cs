/*
 * Reuses the about dialog as a setup step, replacing its description text and hiding the license
 * and notice labels.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal sealed class SetupPanel : AboutDialog
{
    private IContainer components;

    public SetupPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// At run time, activating the step sets the close reason to Finish. The designer skips this.
    /// </summary>
    public override void RaiseSetActive(CancelEventArgs e)
    {
        base.RaiseSetActive(e);
        if (!DesignMode)
        {
            SetCloseReason(FormCloseReason.Finish);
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
        SuspendLayout();
        DescriptionLabel.Text = StringLookup.Get(-85518304);
        LicenseLabel.Visible = false;
        NoticeLabel.Visible = false;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        Name = StringLookup.Get(-85518089);
        ResumeLayout(false);
        PerformLayout();
    }
}
