/*
 * Wizard page for choosing the SharePoint list that receives the new column. Each time the page is
 * shown it builds a fresh schema navigator from the controller's connection and lays it over a
 * placeholder panel. Next is enabled only while a list is selected, and pressing Next stores that
 * list on the controller for the following page.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync.Wizard;
using SharePointSchemaNavigator;

namespace Belverel.DataSync.Studio.Wizards.CreateSharePointColumn.Pages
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

            // The old navigator is taken off the page so that returning here after going Back
            // shows one navigator, built from whatever connection is current.
            if (schemaNavigator != null)
            {
                this.Controls.Remove(this.schemaNavigator);
            }

            this.schemaNavigator = new Providers.Navigator.SharePointSchemaNavigatorControl(SharedData.Connection);

            // panel1 only reserves space, and the navigator copies its bounds at activation time.
            this.schemaNavigator.Location = new System.Drawing.Point(panel1.Left, panel1.Top);
            this.schemaNavigator.Size = new System.Drawing.Size(panel1.Width, panel1.Height);

            this.schemaNavigator.TabIndex = 1;
            // The handler is attached before Initialize, so any selection events raised while the
            // navigator loads still update the buttons.
            this.schemaNavigator.SelectionChanged += new EventHandler(schemaNavigator_SelectionChanged);

            this.schemaNavigator.Initialize();

            this.Controls.Add(schemaNavigator);

            // This keeps the navigator above the placeholder panel, which occupies the same area.
            this.schemaNavigator.BringToFront();
        }

        void schemaNavigator_SelectionChanged(object sender, EventArgs e)
        {
            // The exact type must match, so a site or other node, or any subclass of
            // SharePointList, leaves Next disabled.
            if (this.schemaNavigator.SelectedSharePointObject != null &&
                this.schemaNavigator.SelectedSharePointObject.GetType() == typeof(SharePointList))
            {
                /* Enable Next */
                SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            }
            else
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.DisabledNext);
            }
        }

        /// <summary>
        /// The selection is checked again here, so a list is always stored before the wizard moves
        /// on. Any other selection cancels and keeps the page open.
        /// </summary>
        public override void OnWizardNext(WizardPageEventArgs e)
        {
            if (this.schemaNavigator.SelectedSharePointObject != null &&
                this.schemaNavigator.SelectedSharePointObject.GetType() == typeof(SharePointList))
            {
                /* Assign the selected list to the controller */
                SharedData.List = (SharePointList)schemaNavigator.SelectedSharePointObject;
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
            this.SubTitle = "Pick the List to add the new column";
            this.Title = "Choose SharePoint Server List";
            this.Controls.SetChildIndex(this.panel1, 0);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
