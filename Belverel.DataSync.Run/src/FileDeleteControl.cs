/*
 * Edits a file-delete step. The handler constructor shows the step's file name in a text box, and
 * the browse button lets the user pick a file into it. SaveChanges copies the text back to the
 * handler passed in.
 */
#region Using Directives

using Belverel.DataSync.Run.Interfaces;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

#endregion

/// <summary>
/// FileDeleteControl
/// </summary>
internal sealed class FileDeleteControl : StepHandlerControl
{
    #region Constructor, Destructor

    /// <summary>
    /// FileDeleteControl
    /// </summary>
    public FileDeleteControl()
    {
        InitializeComponent();
    }
	
    /// <summary>
    /// FileDeleteControl
    /// </summary>
    /// <param name="fileDelete"></param>
    public FileDeleteControl(Belverel.DataSync.Run.Handlers.FileDeleteStepHandler fileDelete)
    {
        InitializeComponent();

        // Only the file name is taken from the handler, which is not kept, so SaveChanges relies
        // on the handler it receives.
        txtPath.Text = fileDelete.FileName;

        this.Dock = DockStyle.Fill;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// SaveChanges
    /// </summary>
    /// <param name="stephandler"></param>
    public override void SaveChanges(IStepHandler stephandler)
    {
        Belverel.DataSync.Run.Handlers.FileDeleteStepHandler handler = stephandler as Belverel.DataSync.Run.Handlers.FileDeleteStepHandler;

        // A handler of any other type is ignored without error.
        if (handler != null)
		    handler.FileName = txtPath.Text;
    }

	#endregion

    #region Private Form Methods

	private void btnSourceView_Click(object sender, EventArgs e)
	{
        using(OpenFileDialog dialog = new OpenFileDialog())
        {
            dialog.Title = "Select a File...";
            dialog.Multiselect = false;
            dialog.Filter = "All files (*.*)|*.*";

            // An existing path preselects that file in the dialog; empty text leaves the dialog's
            // default.
            if (!string.IsNullOrEmpty(txtPath.Text))
                dialog.FileName = txtPath.Text;

            // The text box changes only on OK; cancelling keeps whatever path was typed.
            if (dialog.ShowDialog(this) == DialogResult.OK)
                txtPath.Text = dialog.FileName;
        }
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
        this.lblTitle = new System.Windows.Forms.Label();
        this.lblFilter = new System.Windows.Forms.Label();
        this.txtPath = new System.Windows.Forms.TextBox();
        this.btnSourceView = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.Location = new System.Drawing.Point(15, 15);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(97, 20);
        this.lblTitle.TabIndex = 57;
        this.lblTitle.Text = "Delete File";
        // 
        // lblFilter
        // 
        this.lblFilter.AutoSize = true;
        this.lblFilter.Location = new System.Drawing.Point(16, 45);
        this.lblFilter.Name = "lblFilter";
        this.lblFilter.Size = new System.Drawing.Size(153, 13);
        this.lblFilter.TabIndex = 53;
        this.lblFilter.Text = "File Location";
        this.lblFilter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtPath
        // 
        this.txtPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.txtPath.Location = new System.Drawing.Point(19, 61);
        this.txtPath.Name = "txtPath";
        this.txtPath.Size = new System.Drawing.Size(213, 20);
        this.txtPath.TabIndex = 54;
        // 
        // btnSourceView
        // 
        this.btnSourceView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnSourceView.Location = new System.Drawing.Point(238, 61);
        this.btnSourceView.Name = "btnSourceView";
        this.btnSourceView.Size = new System.Drawing.Size(35, 20);
        this.btnSourceView.TabIndex = 62;
        this.btnSourceView.Text = "...";
        this.btnSourceView.UseVisualStyleBackColor = true;
        this.btnSourceView.Click += new System.EventHandler(this.btnSourceView_Click);
        // 
        // FileDeleteControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.btnSourceView);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.lblFilter);
        this.Controls.Add(this.txtPath);
        this.Name = "FileDeleteStepControl";
        this.Size = new System.Drawing.Size(287, 108);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    private System.Windows.Forms.Label lblTitle;
    private System.Windows.Forms.Label lblFilter;
    private System.Windows.Forms.TextBox txtPath;
    private System.Windows.Forms.Button btnSourceView;
    private IContainer components = null;
    #endregion
}
