#pragma warning disable CS1591

internal sealed class ItemPickerForm : global::System.Windows.Forms.Form
{
    private global::System.ComponentModel.IContainer components =  null ;
    private global::System.Windows.Forms.Button okButton =  null ;
    private global::System.Windows.Forms.Button cancelButton;
    private global::System.Windows.Forms.Label lblExamples;
    private global::System.Windows.Forms.ListBox lbExamples;
    public ItemPickerForm ()
    {
        this.InitializeComponent();
        InitializeDialog();
    }
    public global::System.Windows.Forms.ListBox GetItemList ()
    {
        return this.lbExamples;
    }
    private void InitializeDialog ()
    {
        this.ApplyLocalizedText();
        global::FormStyler.o((global::System.Windows.Forms.Form)this);
        global::FormStyler.r(this);
        this.lbExamples.SelectedIndexChanged += new global::System.EventHandler(this.OnSelectedIndexChanged);
        okButton.Enabled = false;
    }
    private void OnSelectedIndexChanged ( object sender ,  global::System.EventArgs e )
    {
        okButton.Enabled = this.lbExamples.SelectedIndex > -1;
    }
    public void ApplyLocalizedText ()
    {
        this.Text = global::UiStrings.LoadString62();
        this.lblExamples.Text = global::UiStrings.LoadString61();
        okButton.Text = global::Resources2.GeneralTitle();
        cancelButton.Text = global::UiStrings.LoadString02();
    }
    private void OnCancelClick ( object sender ,  global::System.EventArgs e )
    {
        this.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
        this.Close();
    }
    private void OnOkClick ( object sender ,  global::System.EventArgs e )
    {
        if (this.lbExamples.SelectedIndex > -1)
        {
            this.DialogResult = global::System.Windows.Forms.DialogResult.OK;
            this.Close();
        }
    }
    private void OnListMouseDoubleClick ( object sender ,  global::System.Windows.Forms.MouseEventArgs e )
    {
        this.lbExamples.SelectedIndex = this.lbExamples.IndexFromPoint(e.X, e.Y);
        this.OnOkClick(sender ,  (global::System.EventArgs)e);
    }
    protected override void Dispose ( bool disposing )
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    private void InitializeComponent ()
    {
        this.okButton = new global::System.Windows.Forms.Button();
        this.cancelButton = new global::System.Windows.Forms.Button();
        this.lblExamples = new global::System.Windows.Forms.Label();
        this.lbExamples = new global::System.Windows.Forms.ListBox();
        this.SuspendLayout();
        // 
        // okButton
        // 
        this.okButton.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right)));
        this.okButton.Location = new global::System.Drawing.Point(204, 244);
        this.okButton.Name = global::StringLookup.o(-85479081);
        this.okButton.Size = new global::System.Drawing.Size(75, 23);
        this.okButton.TabIndex = 1;
        this.okButton.Text = global::StringLookup.o(-85479132);
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new global::System.EventHandler(this.OnOkClick);
        // 
        // cancelButton
        // 
        this.cancelButton.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right)));
        this.cancelButton.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Location = new global::System.Drawing.Point(285, 244);
        this.cancelButton.Name = global::StringLookup.o(-85479908);
        this.cancelButton.Size = new global::System.Drawing.Size(75, 23);
        this.cancelButton.TabIndex = 2;
        this.cancelButton.Text = global::StringLookup.o(-85479703);
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += new global::System.EventHandler(this.OnCancelClick);
        // 
        // lblExamples
        // 
        this.lblExamples.Location = new global::System.Drawing.Point(13, 9);
        this.lblExamples.Name = global::StringLookup.o(-85487341);
        this.lblExamples.Size = new global::System.Drawing.Size(347, 42);
        this.lblExamples.TabIndex = 3;
        this.lblExamples.Text = global::StringLookup.o(-85489776);
        // 
        // lbExamples
        // 
        this.lbExamples.FormattingEnabled = true;
        this.lbExamples.Location = new global::System.Drawing.Point(16, 66);
        this.lbExamples.Name = global::StringLookup.o(-85490655);
        this.lbExamples.Size = new global::System.Drawing.Size(344, 160);
        this.lbExamples.TabIndex = 4;
        this.lbExamples.MouseDoubleClick += new global::System.Windows.Forms.MouseEventHandler(this.OnListMouseDoubleClick);
        // 
        // ItemPickerForm
        // 
        this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F,  13F);
        this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new global::System.Drawing.Size(372,  279);
        this.Controls.Add(this.lbExamples);
        this.Controls.Add(this.lblExamples);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Name = global::StringLookup.o(-85490634);
        this.ShowInTaskbar = false;
        this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = global::StringLookup.o(-85490663);
        this.ResumeLayout(false);
    }
}
#pragma warning restore CS1591
