using System.ComponentModel;
using System.Windows.Forms;

partial class BannerPanel
{
    IContainer components;
    SidePanel pictureBox1;
    Label lblProduct;
    Label lblCopyright;
    Label lblLoadInfo;
    protected Label DescriptionLabel;
    protected Label NoticeLabel;
    protected Label FooterLabel;

    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(BannerPanel));
        lblProduct = new Label();
        lblCopyright = new Label();
        lblLoadInfo = new Label();
        DescriptionLabel = new Label();
        NoticeLabel = new Label();
        FooterLabel = new Label();
        pictureBox1 = new SidePanel();
        SuspendLayout();
        // 
        // lblProduct
        // 
        lblProduct.AutoSize = true;
        lblProduct.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        lblProduct.Location = new System.Drawing.Point(171, 11);
        lblProduct.Name = "lblProduct";
        lblProduct.Size = new System.Drawing.Size(139, 16);
        lblProduct.TabIndex = 1;
        lblProduct.Text = "Belverel {0} version 99.99";
        // 
        // lblCopyright
        // 
        lblCopyright.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
        lblCopyright.AutoSize = true;
        lblCopyright.Location = new System.Drawing.Point(171, 291);
        lblCopyright.Name = "lblCopyright";
        lblCopyright.Size = new System.Drawing.Size(120, 13);
        lblCopyright.TabIndex = 2;
        lblCopyright.Text = "Copyright © Belverel Ltd";
        // 
        // lblLoadInfo
        // 
        lblLoadInfo.AutoSize = true;
        lblLoadInfo.Location = new System.Drawing.Point(175, 64);
        lblLoadInfo.Name = "lblLoadInfo";
        lblLoadInfo.Size = new System.Drawing.Size(111, 13);
        lblLoadInfo.TabIndex = 3;
        lblLoadInfo.Text = "Application Loaded by:";
        // 
        // DescriptionLabel
        // 
        DescriptionLabel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
        DescriptionLabel.Location = new System.Drawing.Point(197, 96);
        DescriptionLabel.Name = "lblCurrentUser";
        DescriptionLabel.Size = new System.Drawing.Size(291, 44);
        DescriptionLabel.TabIndex = 4;
        DescriptionLabel.Text = "lblCurrentUser";
        // 
        // NoticeLabel
        // 
        NoticeLabel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
        NoticeLabel.Location = new System.Drawing.Point(197, 149);
        NoticeLabel.Name = "lblDocumentLocation";
        NoticeLabel.Size = new System.Drawing.Size(291, 49);
        NoticeLabel.TabIndex = 5;
        NoticeLabel.Text = "lblDocumentLocation";
        // 
        // FooterLabel
        // 
        FooterLabel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
        FooterLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        FooterLabel.Location = new System.Drawing.Point(197, 211);
        FooterLabel.Name = "lblLoadedFrom";
        FooterLabel.Size = new System.Drawing.Size(291, 49);
        FooterLabel.TabIndex = 6;
        FooterLabel.Text = "Loaded from:  {0}";
        // 
        // pictureBox1
        // 
        pictureBox1.BackgroundImage = ((System.Drawing.Image)resources.GetObject("pictureBox1.BackgroundImage"));
        pictureBox1.BackgroundImageLayout = ImageLayout.Stretch;
        pictureBox1.Dock = DockStyle.Left;
        pictureBox1.Location = new System.Drawing.Point(0, 0);
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Size = new System.Drawing.Size(165, 315);
        pictureBox1.TabIndex = 0;
        pictureBox1.TabStop = false;
        // 
        // BannerPanel
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(FooterLabel);
        Controls.Add(NoticeLabel);
        Controls.Add(DescriptionLabel);
        Controls.Add(lblLoadInfo);
        Controls.Add(lblCopyright);
        Controls.Add(lblProduct);
        Controls.Add(pictureBox1);
        Name = "AboutForm";
        ResumeLayout(false);
        PerformLayout();

    }
}
