/*
 * Edits the mail settings of a project status report step: the handler constructor copies To,
 * From, Cc, Bcc and Subject into text boxes, and SaveChanges writes them back, with Subject held
 * in txtDescription.
 */
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

internal sealed partial class ProjectStatusReportControl : StepHandlerControl
{
    public ProjectStatusReportControl()
    {
        // Loads no handler values and leaves Dock unset.
        InitializeComponent();
    }

    public ProjectStatusReportControl(ProjectStatusReportStepHandler h)
    {
        InitializeComponent();

        txtTo.Text = h.To;
        txtFrom.Text = h.From;
        txtCc.Text = h.Cc;
        txtBcc.Text = h.Bcc;
        txtDescription.Text = h.Subject;
        Dock = DockStyle.Fill;
    }

    public override void SaveChanges(IStepHandler r)
    {
        // Handlers of any other type are left untouched.
        if (r is ProjectStatusReportStepHandler h)
        {
            h.To = txtTo.Text;
            h.From = txtFrom.Text;
            h.Cc = txtCc.Text;
            h.Bcc = txtBcc.Text;
            h.Subject = txtDescription.Text;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();

        base.Dispose(disposing);
    }
}
