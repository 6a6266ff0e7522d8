/*
 * About dialog variant that hides the license and notice labels and sets its own description text.
 * Each time it becomes active outside the designer, it marks its close reason as Finish after the
 * base handling.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal sealed class FormBase : AboutDialog
{
    private IContainer components;

    public FormBase()
    {
        InitializeComponent();
    }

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
        DescriptionLabel.Text = StringLookup.Get(-85519093);
        LicenseLabel.Visible = false;
        NoticeLabel.Visible = false;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Name = StringLookup.Get(-85518882);
        ResumeLayout(false);
        PerformLayout();
    }
}
