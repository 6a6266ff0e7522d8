/*
 * Wizard banner page that fills the {0} in the product label's template at load with the parent
 * form's trimmed title, or with a resource string when there is no parent form or its title is
 * blank.
 */
using System;
using System.Windows.Forms;

public partial class BannerPanel : WizardPage
{
    public BannerPanel()
    {
        InitializeComponent();
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        if (!DesignMode)
        {
            var f = ParentForm;
            var productName = f != null && f.Text.Trim().Length > 0 ? f.Text.Trim() : ResourceStrings.GetString(-1051510278);
            lblProduct.Text = string.Format(lblProduct.Text, productName);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();

        base.Dispose(disposing);
    }
}
