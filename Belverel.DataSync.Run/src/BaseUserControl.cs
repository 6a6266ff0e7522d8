/// <summary>
/// BaseUserControl
/// </summary>
public class BaseUserControl : TitleControl
{
    #region Constructor, Destructor

    /// <summary>
    /// BaseUserControl
    /// </summary>
    public BaseUserControl() : base()
    {
		
    }

    /// <summary>
    /// Returns the settings held by the wizard
    /// </summary>
    protected SchemaSyncSettings GetWizardForm()
    {
        // The host's tag must be a SchemaSyncSettings instance, or the cast throws. When there is
        // no WizardForm host, GetHostForm returns null and this call throws
        // NullReferenceException.
        return (SchemaSyncSettings) GetHostForm().GetTag();
    }

    /// <summary>
    /// Returns the hosting wizard form
    /// </summary>
    /// <returns></returns>
    protected WizardForm GetHostForm()
    {
        // This is null until the control is placed on a form, and null when the hosting form is
        // not a WizardForm.
        return this.ParentForm as WizardForm;
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Dispose of any existing resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if ( disposing && components != null)
            components.Dispose();

        base.Dispose(disposing);
    }

    #endregion

    #region Designer Code

    /// <summary>
    /// InitializeComponent
    /// </summary>
    private void InitializeComponent()
    {
        this.SuspendLayout();
        // 
        // BaseUserControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Name = "MainWindowPanel";
        this.ResumeLayout(false);
    }

    private System.ComponentModel.IContainer components = null;
    #endregion
}
