/*
 * Base panel for wizard child pages. It finds the hosting WizardForm through ParentForm and casts
 * that host's akn() result to SqlConnectionSettings.
 */
using System.Windows.Forms;
using System.ComponentModel;

internal class ChildFormBase : HeaderPanel
{
    private IContainer components;

    public ChildFormBase()
    {
    }

    protected SqlConnectionSettings GetParentWizard()
    {
        return (SqlConnectionSettings)this.GetParentHost().akn();
    }

    protected WizardForm GetParentHost()
    {
        // Returns null outside a WizardForm, and GetParentWizard then throws
        // NullReferenceException.
        return base.ParentForm as WizardForm;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
}
