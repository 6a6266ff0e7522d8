/*
 * Builds a fixed-size About dialog that shows the assembly version and runtime description and,
 * when given a license object, its licensee, product and date values. The parameterless
 * constructor lays out the controls, applies localized captions, fills the header labels, blanks
 * the value fields and resizes the logo for the current DPI. The LicenseInfo overload chains to it
 * and then overwrites those blank fields. The OK button closes the form, and clicking the link
 * label hands the label's text to the shell.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Belverel.DataSync;
using System.Diagnostics;

internal sealed class AboutDialog2 : Form
{
    private IContainer components;
    private Label frameworkLabel;
    private Label machineInfoCaptionLabel;
    private Label machineIdLabel;
    private Label machineIdCaptionLabel;
    private Label wikiCaptionLabel;
    private PictureBox logoPictureBox;
    private Label versionLabel;
    private LinkLabel wikiLinkLabel;
    private Label titleLabel;
    private Button okButton;
    private Label activatedToLabel;
    private Label activatedToCaptionLabel;
    private Label supportExpiresLabel;
    private Label supportExpiresCaptionLabel;
    private TextBox machineInfoTextBox;

    public AboutDialog2()
    {
        // ApplyCaptions writes to controls created here, so it must run after InitializeComponent
        // or it dereferences null fields.
        InitializeComponent();
        ApplyCaptions();
        FormStyler.r(this);

        this.Text = UiStrings.LoadString05();
        this.versionLabel.Text = UiStrings.LoadString13() + this.GetType().Assembly.GetName().Version.ToString(4);
        this.frameworkLabel.Text = RuntimeInformation.FrameworkDescription;
        this.titleLabel.Text = Resources2.ErrorTitle() + " (DllVersion: " + SystemArchitecture.GetSystemArchitecture() + ")";
        this.wikiLinkLabel.Text = Resources2.CloseLabel();

        // The designer puts placeholder text in these labels; clearing it means a dialog built
        // without license data shows nothing there.
        this.machineIdLabel.Text = string.Empty;
        this.machineInfoTextBox.Text = string.Empty;
        this.activatedToLabel.Text = string.Empty;
        this.supportExpiresLabel.Text = string.Empty;

        // InitializeComponent set AutoSize, which makes the box follow the image's own size;
        // StretchImage lets the Size below take effect and scales the image to fill it.
        this.logoPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
        // The factor is DeviceDpi / 96, so at 144 DPI it is 1.5 and the 64x64 box is scaled by
        // that factor.
        this.logoPictureBox.Size = DpiScaler.ScaleSize(logoPictureBox.Size, this.DeviceDpi / 96f);

        FormStyler.o(this);
    }

    /// <summary>
    /// Runs the parameterless constructor first, so captions already exist when this one replaces
    /// machineInfoCaptionLabel's text; a null argument leaves every value field empty.
    /// </summary>
    internal AboutDialog2(LicenseInfo MachineInfo)
        : this()
    {
        if (MachineInfo != null)
        {
            this.machineIdLabel.Text = MachineInfo.Licensee();

            if (!string.IsNullOrEmpty(MachineInfo.ProductCode()))
            {
                this.machineInfoCaptionLabel.Text = UiStrings.LoadString06();
            }

            // Three-way choice: a licensed object shows its product name, an IssueDate equal to
            // DateTime.MaxValue shows a localized string instead of a date, and any other date is
            // printed day first.
            if (MachineInfo.IsLicensed())
            {
                this.supportExpiresLabel.Text = MachineInfo.ProductName();
            }
            else if (MachineInfo.IssueDate() == DateTime.MaxValue)
            {
                this.supportExpiresLabel.Text = UiStrings.LoadString10();
            }
            else
            {
                // In a custom format each slash becomes the current culture's date separator, so
                // the output is two-digit day, two-digit month, four-digit year.
                this.supportExpiresLabel.Text = MachineInfo.IssueDate().ToString("dd/MM/yyyy");
            }

            // The text box shows the product code when there is one and falls back to the product
            // name.
            if (!string.IsNullOrEmpty(MachineInfo.ProductCode()))
            {
                this.machineInfoTextBox.Text = MachineInfo.ProductCode();
            }
            else
            {
                this.machineInfoTextBox.Text = MachineInfo.ProductName();
            }

            // Same choice as above, driven by ExpiryDate instead of IssueDate.
            if (MachineInfo.IsLicensed())
            {
                this.activatedToLabel.Text = MachineInfo.ProductName();
            }
            else if (MachineInfo.ExpiryDate() == DateTime.MaxValue)
            {
                this.activatedToLabel.Text = UiStrings.LoadString10();
            }
            else
            {
                this.activatedToLabel.Text = MachineInfo.ExpiryDate().ToString("dd/MM/yyyy");
            }
        }
    }

    public void ApplyCaptions()
    {
        this.okButton.Text = UiStrings.LoadString72();
        this.activatedToCaptionLabel.Text = UiStrings.LoadString07();
        this.machineInfoCaptionLabel.Text = UiStrings.LoadString08();
        this.machineIdCaptionLabel.Text = UiStrings.LoadString09();
        this.supportExpiresCaptionLabel.Text = UiStrings.LoadString11();
    }

    void OnOkClick(object sender, EventArgs e)
    {
        this.Close();
    }

    private void OnWikiLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            // With UseShellExecute the label text is opened by its registered handler, so it can
            // be a URL or a file path.
            var ps = new ProcessStartInfo()
            {
                FileName = this.wikiLinkLabel.Text,
                UseShellExecute = true
            };

            // Any SystemException from the launch, such as a Win32Exception for a target that
            // cannot be opened, is swallowed so the dialog stays open.
            Process.Start(ps);
        }
        catch (SystemException)
        {

        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        var temp = new System.ComponentModel.ComponentResourceManager(typeof(AboutDialog2));

        this.frameworkLabel = new System.Windows.Forms.Label();
        machineInfoCaptionLabel = new System.Windows.Forms.Label();
        machineIdLabel = new System.Windows.Forms.Label();
        machineIdCaptionLabel = new System.Windows.Forms.Label();
        wikiCaptionLabel = new System.Windows.Forms.Label();
        versionLabel = new System.Windows.Forms.Label();
        wikiLinkLabel = new System.Windows.Forms.LinkLabel();
        titleLabel = new System.Windows.Forms.Label();
        okButton = new System.Windows.Forms.Button();
        activatedToLabel = new System.Windows.Forms.Label();
        activatedToCaptionLabel = new System.Windows.Forms.Label();
        supportExpiresLabel = new System.Windows.Forms.Label();
        supportExpiresCaptionLabel = new System.Windows.Forms.Label();
        logoPictureBox = new System.Windows.Forms.PictureBox();
        this.machineInfoTextBox = new System.Windows.Forms.TextBox();
        ((System.ComponentModel.ISupportInitialize)(logoPictureBox)).BeginInit();
        this.SuspendLayout();
        // 
        // y
        // 
        frameworkLabel.Location = new System.Drawing.Point(100, 60);
        frameworkLabel.Name = "y";
        frameworkLabel.Size = new System.Drawing.Size(224, 24);
        frameworkLabel.TabIndex = 31;
        frameworkLabel.Text = "y";
        frameworkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // label7
        // 
        machineInfoCaptionLabel.Location = new System.Drawing.Point(10, 188);
        machineInfoCaptionLabel.Name = "label7";
        machineInfoCaptionLabel.Size = new System.Drawing.Size(100, 23);
        machineInfoCaptionLabel.TabIndex = 27;
        machineInfoCaptionLabel.Text = "Machine Info:";
        // 
        // machineinfo
        // 
        machineIdLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        machineIdLabel.Location = new System.Drawing.Point(139, 102);
        machineIdLabel.Name = "machineinfo";
        machineIdLabel.Size = new System.Drawing.Size(498, 16);
        machineIdLabel.TabIndex = 26;
        machineIdLabel.Text = "y";
        // 
        // label5
        // 
        machineIdCaptionLabel.Location = new System.Drawing.Point(12, 103);
        machineIdCaptionLabel.Name = "label5";
        machineIdCaptionLabel.Size = new System.Drawing.Size(100, 23);
        machineIdCaptionLabel.TabIndex = 25;
        machineIdCaptionLabel.Text = "Machine Id:";
        // 
        // label3
        // 
        wikiCaptionLabel.Location = new System.Drawing.Point(10, 372);
        wikiCaptionLabel.Name = "label3";
        wikiCaptionLabel.Size = new System.Drawing.Size(208, 16);
        wikiCaptionLabel.TabIndex = 22;
        wikiCaptionLabel.Text = "Apex Wiki:";
        wikiCaptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // y
        // 
        versionLabel.AutoSize = true;
        versionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        versionLabel.Location = new System.Drawing.Point(100, 36);
        versionLabel.Name = "y";
        versionLabel.Size = new System.Drawing.Size(43, 14);
        versionLabel.TabIndex = 20;
        versionLabel.Text = "y";
        versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // wiki
        // 
        wikiLinkLabel.Location = new System.Drawing.Point(10, 396);
        wikiLinkLabel.Name = "wiki";
        wikiLinkLabel.Size = new System.Drawing.Size(184, 16);
        wikiLinkLabel.TabIndex = 19;
        wikiLinkLabel.TabStop = true;
        wikiLinkLabel.Text = "Apex Wiki";
        wikiLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        wikiLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnWikiLinkClicked);
        // 
        // label4
        // 
        titleLabel.AutoSize = true;
        titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        titleLabel.ForeColor = System.Drawing.Color.Navy;
        titleLabel.Location = new System.Drawing.Point(100, 12);
        titleLabel.Name = "label4";
        titleLabel.Size = new System.Drawing.Size(0, 17);
        titleLabel.TabIndex = 18;
        titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // ok
        // 
        okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
        okButton.Location = new System.Drawing.Point(549, 392);
        okButton.Name = "ok";
        okButton.Size = new System.Drawing.Size(88, 24);
        okButton.TabIndex = 17;
        okButton.Text = "OK";
        okButton.Click += new System.EventHandler(this.OnOkClick);
        // 
        // z
        // 
        activatedToLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        activatedToLabel.Location = new System.Drawing.Point(139, 125);
        activatedToLabel.Name = "z";
        activatedToLabel.Size = new System.Drawing.Size(498, 16);
        activatedToLabel.TabIndex = 33;
        activatedToLabel.Text = "y";
        // 
        // x
        // 
        activatedToCaptionLabel.Location = new System.Drawing.Point(12, 126);
        activatedToCaptionLabel.Name = "x";
        activatedToCaptionLabel.Size = new System.Drawing.Size(100, 23);
        activatedToCaptionLabel.TabIndex = 32;
        activatedToCaptionLabel.Text = "Activated To:";
        // 
        // v
        // 
        supportExpiresLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        supportExpiresLabel.Location = new System.Drawing.Point(139, 148);
        supportExpiresLabel.Name = "v";
        supportExpiresLabel.Size = new System.Drawing.Size(498, 16);
        supportExpiresLabel.TabIndex = 36;
        supportExpiresLabel.Text = "y";
        // 
        // w
        // 
        supportExpiresCaptionLabel.Location = new System.Drawing.Point(12, 149);
        supportExpiresCaptionLabel.Name = "w";
        supportExpiresCaptionLabel.Size = new System.Drawing.Size(131, 23);
        supportExpiresCaptionLabel.TabIndex = 35;
        supportExpiresCaptionLabel.Text = "Support Expires:";
        // 
        // imageLogo
        // 
        logoPictureBox.Image = (System.Drawing.Image)(temp.GetObject("imageLogo.Image"));
        logoPictureBox.Location = new System.Drawing.Point(12, 12);
        logoPictureBox.Name = "imageLogo";
        logoPictureBox.Size = new System.Drawing.Size(64, 64);
        logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        logoPictureBox.TabIndex = 21;
        logoPictureBox.TabStop = false;
        // 
        // txt_MachineInfo
        // 
        this.machineInfoTextBox.BackColor = System.Drawing.SystemColors.Window;
        this.machineInfoTextBox.Location = new System.Drawing.Point(142, 185);
        this.machineInfoTextBox.Multiline = true;
        this.machineInfoTextBox.Name = "txt_MachineInfo";
        this.machineInfoTextBox.ReadOnly = true;
        this.machineInfoTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        this.machineInfoTextBox.Size = new System.Drawing.Size(495, 165);
        this.machineInfoTextBox.TabIndex = 37;
        // 
        // AboutDialog
        // 
        AcceptButton = okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(660, 428);
        this.Controls.Add(this.machineInfoTextBox);
        this.Controls.Add(supportExpiresLabel);
        this.Controls.Add(supportExpiresCaptionLabel);
        this.Controls.Add(activatedToLabel);
        this.Controls.Add(activatedToCaptionLabel);
        this.Controls.Add(frameworkLabel);
        this.Controls.Add(machineInfoCaptionLabel);
        this.Controls.Add(machineIdLabel);
        this.Controls.Add(machineIdCaptionLabel);
        this.Controls.Add(wikiCaptionLabel);
        this.Controls.Add(logoPictureBox);
        this.Controls.Add(versionLabel);
        this.Controls.Add(wikiLinkLabel);
        this.Controls.Add(titleLabel);
        this.Controls.Add(okButton);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        Name = "AboutDialog";
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "AboutDialog";
        ((System.ComponentModel.ISupportInitialize)(logoPictureBox)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
