/*
 * Edits a CommandLineParameterStepHandler. The constructor that takes a handler copies its
 * ParameterName and ThrowErrorIfNull into the text box and check box, and SaveChanges later writes
 * the edited values back to whichever handler it is given. The handler does not change until
 * SaveChanges runs.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

/// <summary>
/// UI Control for the Command Line Parameter Step Handler
/// </summary>
internal sealed class CommandLineParameterControl : StepHandlerControl
{
    private IContainer components;
    private CheckBox chkThrowError;
    private Label lblTitle;
    private Label lblParameter;
    private TextBox txtParameter;

    /// <summary>
    /// Command Line Handler
    /// </summary>
    public CommandLineParameterControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Create a new UI Instance
    /// </summary>
    public CommandLineParameterControl(CommandLineParameterStepHandler stepHandler)
    {
        InitializeComponent();
        // Only this constructor docks the control to fill its parent; the parameterless one leaves
        // Dock and both fields at their designer defaults.
        Dock = DockStyle.Fill;

        txtParameter.Text = stepHandler.ParameterName;
        chkThrowError.Checked = stepHandler.ThrowErrorIfNull;
    }

    /// <summary>
    /// Write back to the step handler.
    /// </summary>
    public override void SaveChanges(IStepHandler stepHandler)
    {
        // Any handler of another type is ignored without error.
        if (stepHandler is CommandLineParameterStepHandler handler)
        {
            handler.ParameterName = txtParameter.Text;
            handler.ThrowErrorIfNull = chkThrowError.Checked;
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
        this.chkThrowError = new CheckBox();
        this.lblTitle = new Label();
        this.lblParameter = new Label();
        this.txtParameter = new TextBox();
        this.SuspendLayout();
        // 
        // chkThrowError
        // 
        this.chkThrowError.AutoSize = true;
        this.chkThrowError.Location = new Point(17, 101);
        this.chkThrowError.Name = ResourceStrings.GetString(-1051502830);
        this.chkThrowError.Size = new Size(128, 17);
        this.chkThrowError.TabIndex = 56;
        this.chkThrowError.Text = ResourceStrings.GetString(-1051502789);
        this.chkThrowError.UseVisualStyleBackColor = true;
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new Font(ResourceStrings.GetString(-1051503237), 11.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
        this.lblTitle.Location = new Point(13, 12);
        this.lblTitle.Name = ResourceStrings.GetString(-1051499098);
        this.lblTitle.Size = new Size(206, 20);
        this.lblTitle.TabIndex = 55;
        this.lblTitle.Text = ResourceStrings.GetString(-1051502759);
        // 
        // lblParameter
        // 
        this.lblParameter.AutoSize = true;
        this.lblParameter.Location = new Point(14, 46);
        this.lblParameter.Name = ResourceStrings.GetString(-1051499093);
        this.lblParameter.Size = new Size(89, 13);
        this.lblParameter.TabIndex = 54;
        this.lblParameter.Text = ResourceStrings.GetString(-1051502727);
        this.lblParameter.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // txtParameter
        // 
        this.txtParameter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.txtParameter.Location = new Point(17, 62);
        this.txtParameter.Name = ResourceStrings.GetString(-1051502737);
        this.txtParameter.Size = new Size(257, 20);
        this.txtParameter.TabIndex = 53;
        // 
        // CommandLineParameterControl
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.chkThrowError);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.lblParameter);
        this.Controls.Add(this.txtParameter);
        this.Name = ResourceStrings.GetString(-1051502700);
        this.Size = new Size(287, 142);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
