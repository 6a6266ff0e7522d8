using System;
using System.Windows.Forms;

internal sealed class AboutPanel : UserControl
{
    private EventHandler homeLinkClickHandler;
    private System.ComponentModel.IContainer components;

    public AboutPanel()
    {
        this.InitializeComponent();
        AdjustScreenForDpi();
    }
    
    public void AddLinkClickHandler(EventHandler handler)
    {
        homeLinkClickHandler = (EventHandler)System.Delegate.Combine(this.homeLinkClickHandler, handler);
    }

    public void RemoveLinkClickHandler(EventHandler handler)
    {
        homeLinkClickHandler = (EventHandler)System.Delegate.Remove(this.homeLinkClickHandler, handler);
    }

    private void AdjustScreenForDpi()
    {
        this.belverelIcon.SizeMode = PictureBoxSizeMode.StretchImage;
        this.belverelLogo.SizeMode = PictureBoxSizeMode.StretchImage;
        
        this.belverelIcon.Size = DpiScaler.ScaleSize(this.belverelIcon.Size, DeviceDpi / 96f);
        this.belverelLogo.Size = DpiScaler.ScaleSize(this.belverelLogo.Size, DeviceDpi / 96f);

        this.belverelIcon.Location = DpiScaler.ScalePoint(this.belverelIcon.Location, DeviceDpi / 96f);
        this.belverelLogo.Location = DpiScaler.ScalePoint(this.belverelLogo.Location, DeviceDpi / 96f);

        this.licenceInfoLabel1.Location = DpiScaler.ScalePoint(this.licenceInfoLabel1.Location, DeviceDpi / 96f);
        this.highlightLabel.Location = DpiScaler.ScalePoint(this.highlightLabel.Location, DeviceDpi / 96f);
        this.descriptionLabel.Location = DpiScaler.ScalePoint(this.descriptionLabel.Location, DeviceDpi / 96f);
        this.licenceInfoLabel2.Location = DpiScaler.ScalePoint(this.licenceInfoLabel2.Location, DeviceDpi / 96f);
        this.homeLink.Location = DpiScaler.ScalePoint(this.homeLink.Location, DeviceDpi / 96f);
    }

    private void OnHomeLinkClick(object sender, EventArgs e)
    {
        if (null != homeLinkClickHandler)
            homeLinkClickHandler(this, EventArgs.Empty);
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutPanel));
        this.homeLink = new System.Windows.Forms.LinkLabel();
        this.descriptionLabel = new System.Windows.Forms.Label();
        this.highlightLabel = new System.Windows.Forms.Label();
        this.belverelLogo = new System.Windows.Forms.PictureBox();
        this.belverelIcon = new System.Windows.Forms.PictureBox();
        this.licenceInfoLabel1 = new System.Windows.Forms.Label();
        this.licenceInfoLabel2 = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.belverelLogo)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.belverelIcon)).BeginInit();
        this.SuspendLayout();
        // 
        // homeLink
        // 
        this.homeLink.AutoSize = true;
        this.homeLink.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.homeLink.LinkColor = System.Drawing.Color.DodgerBlue;
        this.homeLink.Location = new System.Drawing.Point(135, 147);
        this.homeLink.Name = "homeLink";
        this.homeLink.Size = new System.Drawing.Size(192, 18);
        this.homeLink.TabIndex = 0;
        this.homeLink.TabStop = true;
        this.homeLink.Text = "http://www.belverel.co.uk/";
        this.homeLink.Click += new System.EventHandler(this.OnHomeLinkClick);
        // 
        // descriptionLabel
        // 
        this.descriptionLabel.AutoSize = true;
        this.descriptionLabel.BackColor = System.Drawing.Color.Transparent;
        this.descriptionLabel.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Bold);
        this.descriptionLabel.Location = new System.Drawing.Point(117, 69);
        this.descriptionLabel.Name = "descriptionLabel";
        this.descriptionLabel.Size = new System.Drawing.Size(177, 21);
        this.descriptionLabel.TabIndex = 11;
        this.descriptionLabel.Text = "DataSync Integration Studio";
        // 
        // highlightLabel
        // 
        this.highlightLabel.AutoSize = true;
        this.highlightLabel.BackColor = System.Drawing.Color.Transparent;
        this.highlightLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.highlightLabel.Location = new System.Drawing.Point(118, 53);
        this.highlightLabel.Name = "highlightLabel";
        this.highlightLabel.Size = new System.Drawing.Size(162, 15);
        this.highlightLabel.TabIndex = 10;
        this.highlightLabel.Text = "Professional Sync and Migration";
        // 
        // belverelLogo
        // 
        this.belverelLogo.BackColor = System.Drawing.Color.Transparent;
        this.belverelLogo.Image = ((System.Drawing.Image)(resources.GetObject("belverelLogo.Image")));
        this.belverelLogo.Location = new System.Drawing.Point(42, 36);
        this.belverelLogo.Name = "belverelLogo";
        this.belverelLogo.Size = new System.Drawing.Size(64, 64);
        this.belverelLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        this.belverelLogo.TabIndex = 9;
        this.belverelLogo.TabStop = false;
        // 
        // belverelIcon
        // 
        this.belverelIcon.Image = ((System.Drawing.Image)(resources.GetObject("belverelIcon.Image")));
        this.belverelIcon.Location = new System.Drawing.Point(68, 132);
        this.belverelIcon.Name = "belverelIcon";
        this.belverelIcon.Size = new System.Drawing.Size(48, 48);
        this.belverelIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        this.belverelIcon.TabIndex = 12;
        this.belverelIcon.TabStop = false;
        // 
        // licenceInfoLabel1
        // 
        this.licenceInfoLabel1.AutoSize = true;
        this.licenceInfoLabel1.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.licenceInfoLabel1.Location = new System.Drawing.Point(63, 216);
        this.licenceInfoLabel1.Name = "licenceInfoLabel1";
        this.licenceInfoLabel1.Size = new System.Drawing.Size(175, 25);
        this.licenceInfoLabel1.TabIndex = 15;
        this.licenceInfoLabel1.Text = "DataSync Integration Studio";
        // 
        // licenceInfoLabel2
        // 
        this.licenceInfoLabel2.AutoSize = true;
        this.licenceInfoLabel2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.licenceInfoLabel2.Location = new System.Drawing.Point(65, 253);
        this.licenceInfoLabel2.Name = "licenceInfoLabel2";
        this.licenceInfoLabel2.Size = new System.Drawing.Size(394, 136);
        this.licenceInfoLabel2.TabIndex = 16;
        this.licenceInfoLabel2.Text = resources.GetString("licenceInfoLabel2.Text");
        // 
        // AboutPanel
        // 
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        this.BackColor = System.Drawing.SystemColors.Window;
        this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        this.Controls.Add(this.licenceInfoLabel2);
        this.Controls.Add(this.licenceInfoLabel1);
        this.Controls.Add(this.belverelIcon);
        this.Controls.Add(this.descriptionLabel);
        this.Controls.Add(this.highlightLabel);
        this.Controls.Add(this.belverelLogo);
        this.Controls.Add(this.homeLink);
        this.MinimumSize = new System.Drawing.Size(400, 400);
        this.Name = "AboutPage";
        this.Size = new System.Drawing.Size(495, 421);
        ((System.ComponentModel.ISupportInitialize)(this.belverelLogo)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.belverelIcon)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.LinkLabel homeLink;
    private System.Windows.Forms.Label descriptionLabel;
    private System.Windows.Forms.Label highlightLabel;
    private System.Windows.Forms.PictureBox belverelLogo;
    private System.Windows.Forms.PictureBox belverelIcon;
    private System.Windows.Forms.Label licenceInfoLabel1;
    private System.Windows.Forms.Label licenceInfoLabel2;
}
