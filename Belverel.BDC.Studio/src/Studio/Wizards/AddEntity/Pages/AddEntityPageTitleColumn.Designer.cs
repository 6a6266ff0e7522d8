using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;

using Belverel.BDC;
using Belverel.BDC.Wizard;
using Belverel.BDC.Common;

using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Studio.Wizards.AddEntity.Pages
{
    public class AddEntityPageTitleColumn : AddEntityInternalWizardPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox listColumns;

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
            this.label1 = new System.Windows.Forms.Label();
            this.listColumns = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.BlanchedAlmond;
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(60, 91);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(393, 51);
            this.label1.TabIndex = 1;
            this.label1.Text = "Choose the Column that should be used as the Link Column in SharePoint Business D" +
                "ata Web Parts.";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // listColumns
            // 
            this.listColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listColumns.FormattingEnabled = true;
            this.listColumns.Location = new System.Drawing.Point(148, 181);
            this.listColumns.Name = "listColumns";
            this.listColumns.Size = new System.Drawing.Size(201, 21);
            this.listColumns.TabIndex = 2;
            // 
            // AddEntityPageTitleColumn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listColumns);
            this.Name = "AddEntityPage3";
            this.SubTitle = "Set the Column that will be used as the Link Column in SharePoint";
            this.Title = "Set Title Column";
            this.Controls.SetChildIndex(this.listColumns, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);

        }

        #endregion

        #region Constructor
        public AddEntityPageTitleColumn()
        {
            InitializeComponent();
        }
        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            UIHelper.SetControlDefaults(this);
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);

            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);

            if (Wizard.Pages[Wizard.Pages.Count - 1].Equals(this))
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Finish);
            }
            
            String originalName = String.Empty;

            // We should Populate this Combo Box From the Entity Itself
            listColumns.Items.Clear();
            listColumns.Items.Add("<NONE>");

            foreach (EntityColumn c in SharedData.Entity.Columns)
            {
                listColumns.Items.Add(c.OriginalName);

                if (c.IsTitle == true)
                {
                    originalName = c.OriginalName;
                }
            }
            
            bool foundIt = false;

            for (int i = 0; i < listColumns.Items.Count; i++)
            {
                if (listColumns.Items[i].ToString() == originalName)
                {
                    listColumns.SelectedIndex = i;
                    foundIt = true;
                    break;
                }
            }

            if (foundIt == false)
            {
                listColumns.SelectedIndex = 0;
            }
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            UpdateData();
            base.OnWizardNext(e);
        }

        public override void OnWizardFinish(CancelEventArgs e)
        {
            UpdateData();
            base.OnWizardFinish(e);
        }

        private void UpdateData()
        {
            foreach (EntityColumn c in SharedData.Entity.Columns)
            {
                c.IsTitle = (listColumns.Items[listColumns.SelectedIndex].ToString() == c.OriginalName);
            }
        }
    }
}
