namespace Belverel.DataSync.Studio.ServerExplorer
{
    partial class ServerExplorerControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerExplorerControl));
            this.images = new System.Windows.Forms.ImageList(this.components);
            this.serverList = new Belverel.DataSync.Studio.Controls.TreeWithMenu();
            this.SuspendLayout();
            // 
            // images
            // 
            this.images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("images.ImageStream")));
            this.images.TransparentColor = System.Drawing.Color.Fuchsia;
            this.images.Images.SetKeyName(0, "Folder_16x.png");
            this.images.Images.SetKeyName(1, "DatabaseGroup_16x.png");
            this.images.Images.SetKeyName(2, "Database_16x.png");
            this.images.Images.SetKeyName(3, "Table_16x.png");
            this.images.Images.SetKeyName(4, "View_16x.png");
            this.images.Images.SetKeyName(5, "Column_16x.png");
            this.images.Images.SetKeyName(6, "image1.png");
            this.images.Images.SetKeyName(7, "Podio.png");
            this.images.Images.SetKeyName(8, "PodioOrg.png");
            this.images.Images.SetKeyName(9, "PodioWorkspace.png");
            this.images.Images.SetKeyName(10, "PodioApp.png");
            this.images.Images.SetKeyName(11, "PodioApp1.png");
            this.images.Images.SetKeyName(12, "PodioContacts.png");
            this.images.Images.SetKeyName(13, "PodioMembers.png");
            this.images.Images.SetKeyName(14, "CRMLogo.png");
            this.images.Images.SetKeyName(15, "belverel.png");
            this.images.Images.SetKeyName(16, "AD.png");
            this.images.Images.SetKeyName(17, "Azure_blue_16x.png");
            this.images.Images.SetKeyName(18, "AWS-icon.png");
            this.images.Images.SetKeyName(19, "odata2.png");
            this.images.Images.SetKeyName(20, "Salesforce.png");
            this.images.Images.SetKeyName(21, "pipedrive_16x16.png");
            // 
            // serverList
            // 
            this.serverList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.serverList.Location = new System.Drawing.Point(0, 0);
            this.serverList.Margin = new System.Windows.Forms.Padding(6);
            this.serverList.Name = "serverList";
            this.serverList.Size = new System.Drawing.Size(150, 440);
            this.serverList.TabIndex = 0;
            // 
            // ServerExplorerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.serverList);
            this.Name = "ServerExplorerControl";
            this.Size = new System.Drawing.Size(150, 440);
            this.ResumeLayout(false);

        }

        #endregion

        private Belverel.DataSync.Studio.Controls.TreeWithMenu serverList;
        private System.Windows.Forms.ImageList images;
    }
}
