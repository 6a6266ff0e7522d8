/*
 * Wizard page for choosing the SharePoint site on which the new list will be created. On every
 * activation it replaces its schema navigator with one built from the controller's current
 * connection, placed over a placeholder panel. Next is enabled only while a site node is selected,
 * and pressing Next copies that site to the controller.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync.Wizard;
using SharePointSchemaNavigator;

namespace Belverel.DataSync.Studio.Wizards.CreateSharePointList.Pages
{
    public class ListPageSite : ListInternalWizardPage
    {
        private Providers.Navigator.SharePointSchemaNavigatorControl schemaNavigator;
        private System.ComponentModel.IContainer components;
        private Panel panel1;

        public ListPageSite()
        {
            InitializeComponent();
        }

        public override void OnSetActive(System.ComponentModel.CancelEventArgs e)
        {
            base.OnSetActive(e);

            SetWizardButtons(WizardButtons.Back | WizardButtons.DisabledNext);

            // Dropping the previous navigator means that a connection changed on the server page
            // after going Back takes effect here.
            if (schemaNavigator != null)
            {
                this.Controls.Remove(this.schemaNavigator);
            }

            this.schemaNavigator = new Providers.Navigator.SharePointSchemaNavigatorControl(SharedData.Connection);
            
            // The navigator takes over panel1's bounds as they are at activation, and panel1
            // itself holds no content.
            this.schemaNavigator.Location = new System.Drawing.Point(panel1.Left, panel1.Top);
            this.schemaNavigator.Size = new System.Drawing.Size(panel1.Width, panel1.Height);

            this.schemaNavigator.TabIndex = 1;
            // The handler is wired before Initialize so that selection changes raised during
            // loading still toggle Next.
            this.schemaNavigator.SelectionChanged += new EventHandler(schemaNavigator_SelectionChanged);

            this.schemaNavigator.Initialize();

            this.Controls.Add(schemaNavigator);

            // This raises the navigator above panel1, which covers the same area.
            this.schemaNavigator.BringToFront();
        }

        void schemaNavigator_SelectionChanged(object sender, EventArgs e)
        {
            // The exact type is compared, so lists, other nodes and subclasses of SharePointSite
            // all keep Next disabled.
            if (this.schemaNavigator.SelectedSharePointObject != null &&
                this.schemaNavigator.SelectedSharePointObject.GetType() == typeof(SharePointSite))
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            }
            else
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.DisabledNext);
            }
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            // The check is repeated so that the controller's Site is never left unset when the
            // wizard advances. Without a site, Cancel keeps the user on this page.
            if (this.schemaNavigator.SelectedSharePointObject != null &&
                this.schemaNavigator.SelectedSharePointObject.GetType() == typeof(SharePointSite))
            {
                SharedData.Site = (SharePointSite)schemaNavigator.SelectedSharePointObject;
                base.OnWizardNext(e);
            }
            else
            {
                e.Cancel = true;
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

        #region Windows Form Generated Code

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Location = new System.Drawing.Point(15, 79);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(463, 179);
            this.panel1.TabIndex = 1;
            // 
            // ListPageSite
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.panel1);
            this.Name = "ListPageSite";
            this.SubTitle = "Pick the Site to create the List on";
            this.Title = "Choose SharePoint Server Site";
            this.Controls.SetChildIndex(this.panel1, 0);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
