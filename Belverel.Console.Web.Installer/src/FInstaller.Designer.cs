using System.Drawing;
using System.Windows.Forms;
using System;
using System.ComponentModel;

namespace Belverel.Console.Web.Installer
{
    public partial class FInstaller
    {       
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FInstaller));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuNewTenant = new System.Windows.Forms.ToolStripMenuItem();
            this.menuImportTenant = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.newServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.menuSave = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.menuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuInstallIISComponents = new System.Windows.Forms.ToolStripMenuItem();
            this.menuDownloadSQLExpress = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.buttonNewTenant = new System.Windows.Forms.ToolStripButton();
            this.buttonImportTenant = new System.Windows.Forms.ToolStripButton();
            this.buttonSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.buttonRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.buttonStartService = new System.Windows.Forms.ToolStripButton();
            this.buttonStopService = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.buttonDeleteTenant = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageTenants = new System.Windows.Forms.TabPage();
            this.listViewTenants = new System.Windows.Forms.ListView();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnPath = new System.Windows.Forms.ColumnHeader();
            this.columnWebSite = new System.Windows.Forms.ColumnHeader();
            this.columnAppPoolUsername = new System.Windows.Forms.ColumnHeader();
            this.columnUrl = new System.Windows.Forms.ColumnHeader();
            this.columnServiceName = new System.Windows.Forms.ColumnHeader();
            this.columnServiceStatus = new System.Windows.Forms.ColumnHeader();
            this.columnServiceUsername = new System.Windows.Forms.ColumnHeader();
            this.columnVersion = new System.Windows.Forms.ColumnHeader();
            this.tabPageLog = new System.Windows.Forms.TabPage();
            this.listViewLog = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.imageListStatus = new System.Windows.Forms.ImageList(this.components);
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageTenants.SuspendLayout();
            this.tabPageLog.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1263, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuNewTenant,
            this.menuImportTenant,
            this.toolStripSeparator7,
            this.newServiceToolStripMenuItem,
            this.toolStripSeparator5,
            this.menuSave,
            this.toolStripSeparator1,
            this.menuProperties,
            this.toolStripSeparator6,
            this.menuExit});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // menuNewTenant
            // 
            this.menuNewTenant.Image = ((System.Drawing.Image)(resources.GetObject("menuNewTenant.Image")));
            this.menuNewTenant.Name = "menuNewTenant";
            this.menuNewTenant.Size = new System.Drawing.Size(180, 22);
            this.menuNewTenant.Text = "New Tenant";
            this.menuNewTenant.Click += new System.EventHandler(this.menuNewTenant_Click);
            // 
            // menuImportTenant
            // 
            this.menuImportTenant.Image = ((System.Drawing.Image)(resources.GetObject("menuImportTenant.Image")));
            this.menuImportTenant.Name = "menuImportTenant";
            this.menuImportTenant.Size = new System.Drawing.Size(180, 22);
            this.menuImportTenant.Text = "Import Tenant";
            this.menuImportTenant.Click += new System.EventHandler(this.menuImportTenant_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(177, 6);
            // 
            // newServiceToolStripMenuItem
            // 
            this.newServiceToolStripMenuItem.Name = "newServiceToolStripMenuItem";
            this.newServiceToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.newServiceToolStripMenuItem.Text = "New Service";
            this.newServiceToolStripMenuItem.Click += new System.EventHandler(this.newServiceToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(177, 6);
            // 
            // menuSave
            // 
            this.menuSave.Image = ((System.Drawing.Image)(resources.GetObject("menuSave.Image")));
            this.menuSave.Name = "menuSave";
            this.menuSave.Size = new System.Drawing.Size(180, 22);
            this.menuSave.Text = "Save";
            this.menuSave.Click += new System.EventHandler(this.menuSave_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(177, 6);
            // 
            // menuProperties
            // 
            this.menuProperties.Name = "menuProperties";
            this.menuProperties.Size = new System.Drawing.Size(180, 22);
            this.menuProperties.Text = "Properties";
            this.menuProperties.Click += new System.EventHandler(this.menuProperties_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(177, 6);
            // 
            // menuExit
            // 
            this.menuExit.Name = "menuExit";
            this.menuExit.Size = new System.Drawing.Size(180, 22);
            this.menuExit.Text = "Exit";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuInstallIISComponents,
            this.menuDownloadSQLExpress});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.toolsToolStripMenuItem.Text = "Tools";
            // 
            // menuInstallIISComponents
            // 
            this.menuInstallIISComponents.Name = "menuInstallIISComponents";
            this.menuInstallIISComponents.Size = new System.Drawing.Size(192, 22);
            this.menuInstallIISComponents.Text = "Install IIS Components";
            this.menuInstallIISComponents.Click += new System.EventHandler(this.menuInstallIISComponents_Click);
            // 
            // menuDownloadSQLExpress
            // 
            this.menuDownloadSQLExpress.Name = "menuDownloadSQLExpress";
            this.menuDownloadSQLExpress.Size = new System.Drawing.Size(192, 22);
            this.menuDownloadSQLExpress.Text = "Install SQL Express";
            this.menuDownloadSQLExpress.Click += new System.EventHandler(this.menuInstallSQLExpress_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonNewTenant,
            this.buttonImportTenant,
            this.buttonSave,
            this.toolStripSeparator2,
            this.buttonRefresh,
            this.toolStripSeparator3,
            this.buttonStartService,
            this.buttonStopService,
            this.toolStripSeparator4,
            this.buttonDeleteTenant});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(10, 0, 1, 0);
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip1.Size = new System.Drawing.Size(1263, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // buttonNewTenant
            // 
            this.buttonNewTenant.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonNewTenant.Image = ((System.Drawing.Image)(resources.GetObject("buttonNewTenant.Image")));
            this.buttonNewTenant.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonNewTenant.Name = "buttonNewTenant";
            this.buttonNewTenant.Size = new System.Drawing.Size(23, 22);
            this.buttonNewTenant.Text = "New Tenant";
            this.buttonNewTenant.Click += new System.EventHandler(this.buttonNewTenant_Click);
            // 
            // buttonImportTenant
            // 
            this.buttonImportTenant.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonImportTenant.Image = ((System.Drawing.Image)(resources.GetObject("buttonImportTenant.Image")));
            this.buttonImportTenant.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonImportTenant.Name = "buttonImportTenant";
            this.buttonImportTenant.Size = new System.Drawing.Size(23, 22);
            this.buttonImportTenant.Text = "Import Tenant";
            this.buttonImportTenant.Click += new System.EventHandler(this.buttonImportTenant_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonSave.Image = ((System.Drawing.Image)(resources.GetObject("buttonSave.Image")));
            this.buttonSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(23, 22);
            this.buttonSave.Text = "Save";
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonRefresh.Image = ((System.Drawing.Image)(resources.GetObject("buttonRefresh.Image")));
            this.buttonRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(23, 22);
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // buttonStartService
            // 
            this.buttonStartService.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonStartService.Image = ((System.Drawing.Image)(resources.GetObject("buttonStartService.Image")));
            this.buttonStartService.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonStartService.Name = "buttonStartService";
            this.buttonStartService.Size = new System.Drawing.Size(23, 22);
            this.buttonStartService.Text = "Start Service";
            this.buttonStartService.Click += new System.EventHandler(this.buttonStartService_Click);
            // 
            // buttonStopService
            // 
            this.buttonStopService.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonStopService.Image = ((System.Drawing.Image)(resources.GetObject("buttonStopService.Image")));
            this.buttonStopService.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonStopService.Name = "buttonStopService";
            this.buttonStopService.Size = new System.Drawing.Size(23, 22);
            this.buttonStopService.Text = "Stop Service";
            this.buttonStopService.Click += new System.EventHandler(this.buttonStopService_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // buttonDeleteTenant
            // 
            this.buttonDeleteTenant.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonDeleteTenant.Image = ((System.Drawing.Image)(resources.GetObject("buttonDeleteTenant.Image")));
            this.buttonDeleteTenant.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonDeleteTenant.Name = "buttonDeleteTenant";
            this.buttonDeleteTenant.Size = new System.Drawing.Size(23, 22);
            this.buttonDeleteTenant.Text = "Remove Tenant";
            this.buttonDeleteTenant.Click += new System.EventHandler(this.buttonDeleteTenant_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel3});
            this.statusStrip1.Location = new System.Drawing.Point(0, 428);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1263, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new System.Drawing.Size(118, 17);
            this.toolStripStatusLabel3.Text = "toolStripStatusLabel3";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageTenants);
            this.tabControl1.Controls.Add(this.tabPageLog);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 49);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1263, 379);
            this.tabControl1.TabIndex = 4;
            // 
            // tabPageTenants
            // 
            this.tabPageTenants.Controls.Add(this.listViewTenants);
            this.tabPageTenants.Location = new System.Drawing.Point(4, 22);
            this.tabPageTenants.Name = "tabPageTenants";
            this.tabPageTenants.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageTenants.Size = new System.Drawing.Size(1255, 353);
            this.tabPageTenants.TabIndex = 0;
            this.tabPageTenants.Text = "Tenants";
            this.tabPageTenants.UseVisualStyleBackColor = true;
            // 
            // listViewTenants
            // 
            this.listViewTenants.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnPath,
            this.columnWebSite,
            this.columnAppPoolUsername,
            this.columnUrl,
            this.columnServiceName,
            this.columnServiceStatus,
            this.columnServiceUsername,
            this.columnVersion});
            this.listViewTenants.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewTenants.FullRowSelect = true;
            this.listViewTenants.HideSelection = false;
            this.listViewTenants.Location = new System.Drawing.Point(3, 3);
            this.listViewTenants.Name = "listViewTenants";
            this.listViewTenants.Size = new System.Drawing.Size(1249, 347);
            this.listViewTenants.SmallImageList = this.imageList1;
            this.listViewTenants.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewTenants.TabIndex = 4;
            this.listViewTenants.UseCompatibleStateImageBehavior = false;
            this.listViewTenants.View = System.Windows.Forms.View.Details;
            // 
            // columnName
            // 
            this.columnName.Text = "Name";
            this.columnName.Width = 120;
            // 
            // columnPath
            // 
            this.columnPath.Text = "Path";
            this.columnPath.Width = 160;
            // 
            // columnWebSite
            // 
            this.columnWebSite.Text = "Website";
            this.columnWebSite.Width = 120;
            // 
            // columnAppPoolUsername
            // 
            this.columnAppPoolUsername.Text = "AppPool Username";
            this.columnAppPoolUsername.Width = 160;
            // 
            // columnUrl
            // 
            this.columnUrl.Text = "Url";
            this.columnUrl.Width = 160;
            // 
            // columnServiceName
            // 
            this.columnServiceName.Text = "Service Name";
            this.columnServiceName.Width = 100;
            // 
            // columnServiceStatus
            // 
            this.columnServiceStatus.Text = "Service Status";
            this.columnServiceStatus.Width = 120;
            // 
            // columnServiceUsername
            // 
            this.columnServiceUsername.Text = "Service Username";
            this.columnServiceUsername.Width = 160;
            // 
            // columnVersion
            // 
            this.columnVersion.Text = "Version";
            // 
            // tabPageLog
            // 
            this.tabPageLog.Controls.Add(this.listViewLog);
            this.tabPageLog.Location = new System.Drawing.Point(4, 22);
            this.tabPageLog.Name = "tabPageLog";
            this.tabPageLog.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageLog.Size = new System.Drawing.Size(1255, 353);
            this.tabPageLog.TabIndex = 1;
            this.tabPageLog.Text = "Log";
            this.tabPageLog.UseVisualStyleBackColor = true;
            // 
            // listViewLog
            // 
            this.listViewLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewLog.HideSelection = false;
            this.listViewLog.Location = new System.Drawing.Point(3, 3);
            this.listViewLog.Name = "listViewLog";
            this.listViewLog.Size = new System.Drawing.Size(1249, 347);
            this.listViewLog.SmallImageList = this.imageListStatus;
            this.listViewLog.TabIndex = 0;
            this.listViewLog.UseCompatibleStateImageBehavior = false;
            this.listViewLog.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Stage";
            this.columnHeader1.Width = 250;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Message";
            this.columnHeader2.Width = 500;
            // 
            // FInstaller
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1263, 450);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "FInstaller";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Ouvvi V6 - Deployment Manager";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FInstaller_FormClosing);
            this.Shown += new System.EventHandler(this.FInstaller_Shown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPageTenants.ResumeLayout(false);
            this.tabPageLog.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton buttonNewTenant;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStripMenuItem menuNewTenant;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem menuExit;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton buttonDeleteTenant;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton buttonStartService;
        private System.Windows.Forms.ToolStripButton buttonStopService;
        private System.Windows.Forms.ToolStripButton buttonRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem menuSave;
        private System.Windows.Forms.ToolStripMenuItem menuInstallIISComponents;
        private System.Windows.Forms.ToolStripMenuItem menuDownloadSQLExpress;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private System.Windows.Forms.ToolStripMenuItem menuImportTenant;
        private System.Windows.Forms.ToolStripButton buttonSave;
        private System.Windows.Forms.ToolStripButton buttonImportTenant;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageTenants;
        private System.Windows.Forms.ListView listViewTenants;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnPath;
        private System.Windows.Forms.ColumnHeader columnWebSite;
        private System.Windows.Forms.ColumnHeader columnAppPoolUsername;
        private System.Windows.Forms.ColumnHeader columnUrl;
        private System.Windows.Forms.ColumnHeader columnServiceName;
        private System.Windows.Forms.ColumnHeader columnServiceUsername;
        private System.Windows.Forms.ColumnHeader columnVersion;
        private System.Windows.Forms.TabPage tabPageLog;
        private System.Windows.Forms.ListView listViewLog;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnServiceStatus;
        private ImageList imageListStatus;
        private ToolStripMenuItem menuProperties;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem newServiceToolStripMenuItem;
    }
}
