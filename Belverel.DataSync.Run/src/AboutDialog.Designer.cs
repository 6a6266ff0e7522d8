using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

partial class AboutDialog
{
    Label lbl2;
    Button cmdOK;
    Label lblProductVersion;
    Label lbl1;
    LinkLabel llWebsite;
    Label lblQuickReference;
    PictureBox picAbout;
    Label label1;
    TextBox txtEnvironment;
    Label lblDocumentLocation;
    Label lblLoadedFrom;
    Label lblLicensedTo;
    Label lblLicensedToCaption;
    Label lblExpiryDate;
    Label lblExpiryDateCaption;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    IContainer components;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();

        base.Dispose(disposing);
    }

    void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutDialog));
        lbl2 = new Label();
        cmdOK = new Button();
        lblProductVersion = new Label();
        lbl1 = new Label();
        llWebsite = new LinkLabel();
        lblQuickReference = new Label();
        picAbout = new PictureBox();
        label1 = new Label();
        lblDocumentLocation = new Label();
        lblLoadedFrom = new Label();
        txtEnvironment = new TextBox();
        lblLicensedTo = new Label();
        lblLicensedToCaption = new Label();
        lblExpiryDate = new Label();
        lblExpiryDateCaption = new Label();
        ((ISupportInitialize)(picAbout)).BeginInit();
        SuspendLayout();
        // 
        // lbl2
        // 
        lbl2.AutoSize = true;
        lbl2.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
        lbl2.Location = new Point(100, 36);
        lbl2.Name = "lbl2";
        lbl2.Size = new Size(43, 14);
        lbl2.TabIndex = 20;
        lbl2.Text = "label1";
        lbl2.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // cmdOK
        // 
        cmdOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
        cmdOK.DialogResult = DialogResult.OK;
        cmdOK.FlatStyle = FlatStyle.System;
        cmdOK.Location = new Point(448, 310);
        cmdOK.Name = "cmdOK";
        cmdOK.Size = new Size(88, 24);
        cmdOK.TabIndex = 17;
        cmdOK.Text = "&OK";
        cmdOK.Click += cmdOK_Click;
        // 
        // lblProductVersion
        // 
        lblProductVersion.AutoSize = true;
        lblProductVersion.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, 0);
        lblProductVersion.ForeColor = Color.Navy;
        lblProductVersion.Location = new Point(100, 12);
        lblProductVersion.Name = "lblProductVersion";
        lblProductVersion.Size = new Size(0, 17);
        lblProductVersion.TabIndex = 18;
        lblProductVersion.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // lbl1
        // 
        lbl1.Location = new Point(10, 188);
        lbl1.Name = "lbl1";
        lbl1.Size = new Size(100, 23);
        lbl1.TabIndex = 27;
        lbl1.Text = "Environment";
        // 
        // llWebsite
        // 
        llWebsite.Location = new Point(9, 321);
        llWebsite.Name = "llWebsite";
        llWebsite.Size = new Size(184, 16);
        llWebsite.TabIndex = 19;
        llWebsite.TabStop = true;
        llWebsite.Text = "https://www.belverel.com";
        llWebsite.TextAlign = ContentAlignment.MiddleLeft;
        llWebsite.LinkClicked += llWebsite_LinkClicked;
        // 
        // lblQuickReference
        // 
        lblQuickReference.Location = new Point(9, 297);
        lblQuickReference.Name = "lblQuickReference";
        lblQuickReference.Size = new Size(208, 16);
        lblQuickReference.TabIndex = 22;
        lblQuickReference.Text = "DataSync Online Reference";
        lblQuickReference.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // picAbout
        // 
        picAbout.Image = ((Image)(resources.GetObject("picAbout.Image")));
        picAbout.Location = new Point(12, 12);
        picAbout.Name = "picAbout";
        picAbout.Size = new Size(64, 64);
        picAbout.SizeMode = PictureBoxSizeMode.AutoSize;
        picAbout.TabIndex = 21;
        picAbout.TabStop = false;
        // 
        // label1
        // 
        label1.Location = new Point(100, 60);
        label1.Name = "label1";
        label1.Size = new Size(224, 24);
        label1.TabIndex = 31;
        label1.Text = "Copyright © Belverel Ltd";
        label1.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // lblDocumentLocation
        // 
        lblDocumentLocation.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
        lblDocumentLocation.Location = new Point(133, 148);
        lblDocumentLocation.Name = "lblDocumentLocation";
        lblDocumentLocation.Size = new Size(403, 16);
        lblDocumentLocation.TabIndex = 36;
        lblDocumentLocation.Text = "label7";
        // 
        // lblLoadedFrom
        // 
        lblLoadedFrom.Location = new Point(12, 149);
        lblLoadedFrom.Name = "lblLoadedFrom";
        lblLoadedFrom.Size = new Size(131, 23);
        lblLoadedFrom.TabIndex = 35;
        lblLoadedFrom.Text = "Loaded from:  {0}";
        // 
        // txtEnvironment
        // 
        txtEnvironment.Location = new Point(136, 188);
        txtEnvironment.Multiline = true;
        txtEnvironment.Name = "txtEnvironment";
        txtEnvironment.ReadOnly = true;
        txtEnvironment.Size = new Size(400, 89);
        txtEnvironment.TabIndex = 34;
        // 
        // lblLicensedTo
        // 
        lblLicensedTo.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
        lblLicensedTo.Location = new Point(133, 102);
        lblLicensedTo.Name = ResourceStrings.GetString(-1051499019);
        lblLicensedTo.Size = new Size(403, 16);
        lblLicensedTo.TabIndex = 26;
        lblLicensedTo.Text = ResourceStrings.GetString(-1051498982);
        // 
        // lblLicensedToCaption
        // 
        lblLicensedToCaption.Location = new Point(12, 103);
        lblLicensedToCaption.Name = ResourceStrings.GetString(-1051499093);
        lblLicensedToCaption.Size = new Size(100, 23);
        lblLicensedToCaption.TabIndex = 25;
        lblLicensedToCaption.Text = ResourceStrings.GetString(-1051498999);
        // 
        // lblExpiryDate
        // 
        lblExpiryDate.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
        lblExpiryDate.Location = new Point(133, 125);
        lblExpiryDate.Name = ResourceStrings.GetString(-1051498836);
        lblExpiryDate.Size = new Size(403, 16);
        lblExpiryDate.TabIndex = 33;
        lblExpiryDate.Text = ResourceStrings.GetString(-1051498982);
        // 
        // lblExpiryDateCaption
        // 
        lblExpiryDateCaption.Location = new Point(12, 126);
        lblExpiryDateCaption.Name = ResourceStrings.GetString(-1051498799);
        lblExpiryDateCaption.Size = new Size(100, 23);
        lblExpiryDateCaption.TabIndex = 32;
        lblExpiryDateCaption.Text = ResourceStrings.GetString(-1051498804);
        // 
        // AboutDialog
        // 
        AcceptButton = cmdOK;
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(549, 346);
        Controls.Add(lblDocumentLocation);
        Controls.Add(lblLoadedFrom);
        Controls.Add(txtEnvironment);
        Controls.Add(lblExpiryDate);
        Controls.Add(lblExpiryDateCaption);
        Controls.Add(label1);
        Controls.Add(lbl1);
        Controls.Add(lblLicensedTo);
        Controls.Add(lblLicensedToCaption);
        Controls.Add(lblQuickReference);
        Controls.Add(picAbout);
        Controls.Add(lbl2);
        Controls.Add(llWebsite);
        Controls.Add(lblProductVersion);
        Controls.Add(cmdOK);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Icon = ((Icon)(resources.GetObject("$this.Icon")));
        Name = "AboutDocument";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "About DataSync";
        ((ISupportInitialize)(picAbout)).EndInit();
        ResumeLayout(false);
        PerformLayout();

    }
}
