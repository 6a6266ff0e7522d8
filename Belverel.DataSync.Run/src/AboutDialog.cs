/*
 * Fills a fixed-border dialog with version, runtime and licence details. The LicenseInfo
 * constructor chains to the parameterless one, which swaps designer placeholders for runtime
 * values and blanks the licence fields, then fills those fields from the licence.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

internal sealed partial class AboutDialog : Form
{
    public AboutDialog()
    {
        InitializeComponent();
        FormHelper.ApplyMenuFontToForm(this);

        Text = ResourceStrings.GetString(-1051499204);
        lbl2.Text = ResourceStrings.GetString(-1051499224) + GetType().Assembly.GetName().Version.ToString(4);
        label1.Text = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;
        lblProductVersion.Text = EnvironmentInfo();
        llWebsite.Text = ResourceStrings.GetString(-1051499176);
        lblLicensedTo.Text = string.Empty;
        txtEnvironment.Text = string.Empty;
        lblExpiryDate.Text = string.Empty;
        lblDocumentLocation.Text = string.Empty;
        // Without a control box there is no title-bar close button, so OK is the dialog's on-form
        // way out.
        ControlBox = false;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
    }

    internal AboutDialog(LicenseInfo d) : this()
    {
        lblLicensedTo.Text = d.GetOwnerName();

        // Trial licences show the licence id both here and in the expiry label.
        if (d.IsTrial())
        {
            lblDocumentLocation.Text = d.GetLicenseId();
        }
        else if (d.GetIssueDate() == DateTime.MaxValue)
        {
            // DateTime.MaxValue marks a missing date and is shown as a fixed resource string.
            lblDocumentLocation.Text = ResourceStrings.GetString(-1051499196);
        }
        else
        {
            lblDocumentLocation.Text = d.GetIssueDate().ToString(ResourceStrings.GetString(-1051499157));
        }

        // Falls back to the licence id when the activation key is null or empty.
        txtEnvironment.Text = string.IsNullOrEmpty(d.GetActivationKey()) ? d.GetLicenseId() : d.GetActivationKey();

        if (d.IsTrial())
        {
            lblExpiryDate.Text = d.GetLicenseId();
            return;
        }

        if (d.GetExpiryDate() == DateTime.MaxValue)
        {
            lblExpiryDate.Text = ResourceStrings.GetString(-1051499196);
            return;
        }

        lblExpiryDate.Text = d.GetExpiryDate().ToString(ResourceStrings.GetString(-1051499157));
    }

    void cmdOK_Click(object sender, EventArgs e)
    {
        Close();
    }

    void llWebsite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Opens the link text through the shell, and a SystemException from the launch is ignored.
        try
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo
            {
                FileName = llWebsite.Text, 
                UseShellExecute = true
            });
        }
        catch (SystemException)
        {
        }
    }

    /// <summary>
    /// Joins the product name, product code and architecture with resource-string separators for
    /// the header label.
    /// </summary>
    string EnvironmentInfo()
    {
        return AppEnvironment.Current().GetProductName() + ResourceStrings.GetString(-1051493996) + 
               AppEnvironment.Current().GetProductCode() + ResourceStrings.GetString(-1051499108) +
               Belverel.DataSync.SystemArchitecture.GetSystemArchitecture() + 
               ResourceStrings.GetString(-1051499113);
    }
}
