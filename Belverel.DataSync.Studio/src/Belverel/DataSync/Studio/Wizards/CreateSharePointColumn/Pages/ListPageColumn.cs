/*
 * Final page of the create-column wizard: it collects the column name, data type and hidden flag,
 * then creates the column when Finish is pressed. Finish stays disabled until a name is typed. The
 * data type choices are reloaded from the provider's list each time the page becomes active.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync.Wizard;
using SharePointSchemaNavigator;

namespace Belverel.DataSync.Studio.Wizards.CreateSharePointColumn.Pages
{
    public class ListPageColumn : ListInternalWizardPage
    {
        private System.ComponentModel.IContainer components;
        private TextBox textName;
        private Label label1;
        private ComboBox listDataType;
        private Label label2;
        private CheckBox checkHidden;

        public ListPageColumn()
        {
            InitializeComponent();
        }

        public override void OnSetActive(System.ComponentModel.CancelEventArgs e)
        {
            base.OnSetActive(e);

            // Finish is disabled on every activation, even when a name is kept from an earlier
            // visit, until the text changes again.
            SetWizardButtons(WizardButtons.Back | WizardButtons.DisabledFinish);

            // Clearing first keeps repeated visits to the page from adding every type twice.
            this.listDataType.Items.Clear();
            foreach (string name in Providers.SharePoint.DataTypeList.GetDataTypeList())
            {
                this.listDataType.Items.Add(name);
            }

            // With the DropDownList style this selects the matching item, so System.String is the
            // default whenever the provider's list contains it.
            this.listDataType.Text = typeof(string).FullName;
        }

        public override void OnWizardFinish(System.ComponentModel.CancelEventArgs e)
        {
            // All three values must be copied before CreateColumn runs, because it reads them from
            // the controller. If creation throws, base.OnWizardFinish is never reached.
            SharedData.ColumnName = this.textName.Text;
            SharedData.DataTypeName = this.listDataType.Text;
            SharedData.Hidden = this.checkHidden.Checked;

            SharedData.CreateColumn();

            base.OnWizardFinish(e);
        }

        private void textName_TextChanged(object sender, EventArgs e)
        {
            // Any non-empty text, including spaces alone, enables Finish.
            if (!string.IsNullOrEmpty(this.textName.Text))
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Finish);
            }
            else
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.DisabledFinish);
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
            this.textName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.listDataType = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.checkHidden = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // textName
            // 
            this.textName.Location = new System.Drawing.Point(185, 114);
            this.textName.Name = "textName";
            this.textName.Size = new System.Drawing.Size(184, 20);
            this.textName.TabIndex = 1;
            this.textName.TextChanged += new System.EventHandler(this.textName_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(96, 117);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(76, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Column Name:";
            // 
            // listDataType
            // 
            this.listDataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listDataType.FormattingEnabled = true;
            this.listDataType.Location = new System.Drawing.Point(185, 150);
            this.listDataType.Name = "listDataType";
            this.listDataType.Size = new System.Drawing.Size(184, 21);
            this.listDataType.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(96, 153);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Data Type:";
            // 
            // checkHidden
            // 
            this.checkHidden.AutoSize = true;
            this.checkHidden.Location = new System.Drawing.Point(185, 191);
            this.checkHidden.Name = "checkHidden";
            this.checkHidden.Size = new System.Drawing.Size(60, 17);
            this.checkHidden.TabIndex = 6;
            this.checkHidden.Text = "Hidden";
            this.checkHidden.UseVisualStyleBackColor = true;
            // 
            // ListPageColumn
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.checkHidden);
            this.Controls.Add(this.textName);
            this.Controls.Add(this.listDataType);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "ListPageColumn";
            this.SubTitle = "Set the Name and Data Type of the Column to Add";
            this.Title = "Choose Column Options";
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.listDataType, 0);
            this.Controls.SetChildIndex(this.textName, 0);
            this.Controls.SetChildIndex(this.checkHidden, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
