/*
 * A wizard page showing product and license text beside a stretched sidebar image.
 * InitializeComponent builds every label with text from StringLookup, and OnLoad then fills the
 * title label's format template with the parent form's caption.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class AboutDialog : WizardPage
{
    private IContainer components;
    private SidebarPanel sidebarPanel;
    private Label titleLabel;
    private Label footerLabel;
    private Label subtitleLabel;
    protected Label DescriptionLabel;
    protected Label LicenseLabel;
    protected Label NoticeLabel;

    public AboutDialog()
    {
        this.InitializeComponent();
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (!this.DesignMode)
        {
            Form parent = this.ParentForm;
            // Falls back to a looked-up string when there is no parent form or its caption is
            // blank after trimming; the designer skips this so the template stays unformatted
            // there.
            string title = parent != null && parent.Text.Trim().Length > 0 ? parent.Text.Trim() : StringLookup.o(-85519667);
            this.titleLabel.Text = string.Format(this.titleLabel.Text, title);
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
        ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutDialog));
        this.titleLabel = new Label();
        this.footerLabel = new Label();
        this.subtitleLabel = new Label();
        this.DescriptionLabel = new Label();
        this.LicenseLabel = new Label();
        this.NoticeLabel = new Label();
        this.sidebarPanel = new SidebarPanel();
        this.SuspendLayout();
        // 
        // titleLabel
        // 
        this.titleLabel.AutoSize = true;
        this.titleLabel.Font = new Font(StringLookup.o(-85481321), 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.titleLabel.Location = new Point(171, 11);
        this.titleLabel.Name = StringLookup.o(-85519680);
        this.titleLabel.Size = new Size(139, 16);
        this.titleLabel.TabIndex = 1;
        this.titleLabel.Text = StringLookup.o(-85519664);
        // 
        // footerLabel
        // 
        this.footerLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.footerLabel.AutoSize = true;
        this.footerLabel.Location = new Point(171, 291);
        this.footerLabel.Name = StringLookup.o(-85519685);
        this.footerLabel.Size = new Size(120, 13);
        this.footerLabel.TabIndex = 2;
        this.footerLabel.Text = StringLookup.o(-85519740);
        // 
        // subtitleLabel
        // 
        this.subtitleLabel.AutoSize = true;
        this.subtitleLabel.Location = new Point(175, 64);
        this.subtitleLabel.Name = StringLookup.o(-85519515);
        this.subtitleLabel.Size = new Size(111, 13);
        this.subtitleLabel.TabIndex = 3;
        this.subtitleLabel.Text = StringLookup.o(-85519503);
        // 
        // DescriptionLabel
        // 
        this.DescriptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.DescriptionLabel.Location = new Point(197, 96);
        this.DescriptionLabel.Name = StringLookup.o(-85519532);
        this.DescriptionLabel.Size = new Size(291, 44);
        this.DescriptionLabel.TabIndex = 4;
        this.DescriptionLabel.Text = StringLookup.o(-85519556);
        // 
        // LicenseLabel
        // 
        this.LicenseLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.LicenseLabel.Location = new Point(197, 149);
        this.LicenseLabel.Name = StringLookup.o(-85519591);
        this.LicenseLabel.Size = new Size(291, 49);
        this.LicenseLabel.TabIndex = 5;
        this.LicenseLabel.Text = StringLookup.o(-85519391);
        // 
        // NoticeLabel
        // 
        this.NoticeLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.NoticeLabel.Font = new Font(StringLookup.o(-85481321), 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.NoticeLabel.Location = new Point(197, 211);
        this.NoticeLabel.Name = StringLookup.o(-85519447);
        this.NoticeLabel.Size = new Size(291, 49);
        this.NoticeLabel.TabIndex = 6;
        this.NoticeLabel.Text = StringLookup.o(-85519432);
        // 
        // sidebarPanel
        // 
        this.sidebarPanel.BackgroundImage = (Image)resources.GetObject(StringLookup.o(-85520279));
        this.sidebarPanel.BackgroundImageLayout = ImageLayout.Stretch;
        this.sidebarPanel.Dock = DockStyle.Left;
        this.sidebarPanel.Location = new Point(0, 0);
        this.sidebarPanel.Name = StringLookup.o(-85520316);
        this.sidebarPanel.Size = new Size(165, 315);
        this.sidebarPanel.TabIndex = 0;
        this.sidebarPanel.TabStop = false;
        // 
        // AboutDialog
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.NoticeLabel);
        this.Controls.Add(this.LicenseLabel);
        this.Controls.Add(this.DescriptionLabel);
        this.Controls.Add(this.subtitleLabel);
        this.Controls.Add(this.footerLabel);
        this.Controls.Add(this.titleLabel);
        this.Controls.Add(this.sidebarPanel);
        this.Name = StringLookup.o(-85520301);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
