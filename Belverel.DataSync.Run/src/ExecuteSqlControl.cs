/*
 * Edits an SQL-execution step. The handler constructor copies the provider, connection string,
 * timeout and command into the controls and keeps the handler for the browse button. SaveChanges
 * writes the edited text back to whichever handler it is given. The browse button opens a
 * connection-string dialog seeded from the current provider and text.
 */
#region Using Directives

using System;
using System.Drawing;
using Belverel.DataSync.Run.Handlers;
using System.Windows.Forms;
using Belverel.DataSync.Run.Interfaces;
using System.Linq;
using System.ComponentModel;

#endregion

/// <summary>
/// ExecuteSqlControl
/// </summary>
internal sealed class ExecuteSqlControl : StepHandlerControl
{
    #region Declarations

    /// <summary>
    /// ExecuteSQL
    /// </summary>
    private readonly ExecuteSQLStepHandler _step;
    #endregion

    #region Constructor, Destructor

    /// <summary>
    /// ExecuteSqlControl
    /// </summary>
    public ExecuteSqlControl()
    {
        // The parameterless constructor only builds the controls and leaves _step unset.
        InitializeComponent();
    }

    /// <summary>
    /// ExecuteSqlControl
    /// </summary>
    /// <param name="sql"></param>
    public ExecuteSqlControl(ExecuteSQLStepHandler sql)
    {
        InitializeComponent();

        Dock = DockStyle.Fill;

        txtSourceConnection.Text = sql.ConnectionString;
        txtTimeout.Text = sql.CommandTimeOut.ToString();
        txtCommand.Text = sql.Command;

        // The provider names are loaded first so the Text assignment below can select the
        // handler's provider among them.
        cboDataProvider.Items.AddRange(sql.DataProviderNames.ToArray());

        cboDataProvider.Text = sql.DataProviderName;

        // Only digits and control keys such as Backspace are accepted from the keyboard in the
        // timeout box.
        txtTimeout.KeyPress += (sender, e) => { if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar)) e.Handled = true; };

        _step = sql;
    }

    /// <summary>
    /// ExecuteSQL
    /// </summary>
    /// <returns></returns>
    private ExecuteSQLStepHandler GetExecStep()
    {
        return _step;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// SaveChanges
    /// </summary>
    /// <param name="stepHandler"></param>
    public override void SaveChanges(IStepHandler stepHandler)
    {
        ExecuteSQLStepHandler handler = stepHandler as ExecuteSQLStepHandler;

        if (handler != null)
        {
            handler.DataProviderName = cboDataProvider.Text;
            handler.ConnectionString = txtSourceConnection.Text;
        
            int commandTimeOut;
            // A timeout that fails to parse, such as empty text or a value beyond Int32.MaxValue,
            // leaves the handler's previous CommandTimeOut unchanged.
            if (Int32.TryParse(txtTimeout.Text, out commandTimeOut))
                handler.CommandTimeOut = commandTimeOut;

            handler.Command = txtCommand.Text; 
        }
    } 
	#endregion

    #region Private Form Methods
    
	private void btnSourceView_Click(object sender, EventArgs e)
	{
		// When DelimitedText.IsDelimited reports the current text as delimited, null is passed
		// instead, so the dialog starts from the selected provider alone rather than from that
		// text.
		using(ConnectionStringDialog dbForm = new ConnectionStringDialog(GetExecStep().GetDbConnectionStringBuilder(cboDataProvider.Text, DelimitedText.IsDelimited(txtSourceConnection.Text) ? null : txtSourceConnection.Text)))
		{
            // The text box changes only if the dialog is confirmed with OK.
            if (dbForm.ShowDialog(this) == DialogResult.OK)
                txtSourceConnection.Text = dbForm.GetConnectionString();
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
        this.lblSourceConnection = new System.Windows.Forms.Label();
        this.lblCommand = new System.Windows.Forms.Label();
        this.txtCommand = new System.Windows.Forms.TextBox();
        this.txtTimeout = new System.Windows.Forms.TextBox();
        this.lblTimeout = new System.Windows.Forms.Label();
        this.txtSourceConnection = new System.Windows.Forms.TextBox();
        this.lblDataProvider = new System.Windows.Forms.Label();
        this.cboDataProvider = new System.Windows.Forms.ComboBox();
        this.btnSourceView = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.Location = new System.Drawing.Point(13, 10);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(166, 20);
        this.lblTitle.TabIndex = 52;
        this.lblTitle.Text = "Execute SQL Command";
        // 
        // lblSourceConnection
        // 
        this.lblSourceConnection.AutoSize = true;
        this.lblSourceConnection.Location = new System.Drawing.Point(14, 168);
        this.lblSourceConnection.Name = "lblSourceConnection";
        this.lblSourceConnection.Size = new System.Drawing.Size(81, 13);
        this.lblSourceConnection.TabIndex = 51;
        this.lblSourceConnection.Text = "Sql Command";
        this.lblSourceConnection.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // lblCommand
        // 
        this.lblCommand.AutoSize = true;
        this.lblCommand.Location = new System.Drawing.Point(14, 125);
        this.lblCommand.Name = "lblCommand";
        this.lblCommand.Size = new System.Drawing.Size(98, 13);
        this.lblCommand.TabIndex = 50;
        this.lblCommand.Text = "Command Timeout";
        this.lblCommand.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtCommand
        // 
        this.txtCommand.AcceptsReturn = true;
        this.txtCommand.AcceptsTab = true;
        this.txtCommand.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.txtCommand.Location = new System.Drawing.Point(17, 184);
        this.txtCommand.Multiline = true;
        this.txtCommand.Name = "txtCommand";
        this.txtCommand.Size = new System.Drawing.Size(257, 105);
        this.txtCommand.TabIndex = 4;
        // 
        // txtTimeout
        // 
        this.txtTimeout.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.txtTimeout.Location = new System.Drawing.Point(17, 141);
        this.txtTimeout.Name = "txtTimeout";
        this.txtTimeout.Size = new System.Drawing.Size(257, 20);
        this.txtTimeout.TabIndex = 3;
        // 
        // lblTimeout
        // 
        this.lblTimeout.AutoSize = true;
        this.lblTimeout.Location = new System.Drawing.Point(14, 81);
        this.lblTimeout.Name = "lblTimeout";
        this.lblTimeout.Size = new System.Drawing.Size(94, 13);
        this.lblTimeout.TabIndex = 46;
        this.lblTimeout.Text = "Connection String";
        this.lblTimeout.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtSourceConnection
        // 
        this.txtSourceConnection.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.txtSourceConnection.Location = new System.Drawing.Point(17, 97);
        this.txtSourceConnection.Name = "txtSourceConnection";
        this.txtSourceConnection.Size = new System.Drawing.Size(216, 20);
        this.txtSourceConnection.TabIndex = 1;
        // 
        // lblDataProvider
        // 
        this.lblDataProvider.AutoSize = true;
        this.lblDataProvider.Location = new System.Drawing.Point(14, 41);
        this.lblDataProvider.Name = "lblDataProvider";
        this.lblDataProvider.Size = new System.Drawing.Size(75, 13);
        this.lblDataProvider.TabIndex = 53;
        this.lblDataProvider.Text = "Data Provider";
        this.lblDataProvider.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // cboDataProvider
        // 
        this.cboDataProvider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.cboDataProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cboDataProvider.FormattingEnabled = true;
        this.cboDataProvider.Location = new System.Drawing.Point(17, 57);
        this.cboDataProvider.Name = "cboDataProvider";
        this.cboDataProvider.Size = new System.Drawing.Size(257, 21);
        this.cboDataProvider.TabIndex = 0;
        // 
        // btnSourceView
        // 
        this.btnSourceView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnSourceView.Location = new System.Drawing.Point(239, 97);
        this.btnSourceView.Name = "btnSourceView";
        this.btnSourceView.Size = new System.Drawing.Size(35, 20);
        this.btnSourceView.TabIndex = 2;
        this.btnSourceView.Text = "...";
        this.btnSourceView.UseVisualStyleBackColor = true;
        this.btnSourceView.Click += new System.EventHandler(this.btnSourceView_Click);
        // 
        // ExecuteSqlControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.btnSourceView);
        this.Controls.Add(this.cboDataProvider);
        this.Controls.Add(this.lblDataProvider);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.lblSourceConnection);
        this.Controls.Add(this.lblCommand);
        this.Controls.Add(this.txtCommand);
        this.Controls.Add(this.txtTimeout);
        this.Controls.Add(this.lblTimeout);
        this.Controls.Add(this.txtSourceConnection);
        this.Name = "ExecuteSQLStepControl";
        this.Size = new System.Drawing.Size(287, 305);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    private System.Windows.Forms.Label lblTitle;
    private System.Windows.Forms.Label lblSourceConnection;
    private System.Windows.Forms.Label lblCommand;
    private System.Windows.Forms.TextBox txtCommand;
    private System.Windows.Forms.TextBox txtTimeout;
    private System.Windows.Forms.Label lblTimeout;
    private System.Windows.Forms.TextBox txtSourceConnection;
    private System.Windows.Forms.Label lblDataProvider;
    private System.Windows.Forms.ComboBox cboDataProvider;
    private System.Windows.Forms.Button btnSourceView;
    private IContainer components = null;
    #endregion
}
