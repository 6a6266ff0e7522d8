using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Belverel.BDC.Common;

namespace Belverel.BDC.Studio
{
    public class FEditAssociation : System.Windows.Forms.Form
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox listEntity;
        private System.Windows.Forms.TextBox textName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox listMethods;

        private Belverel.BDC.Common.Entity TheEntity = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.listEntity = new System.Windows.Forms.ComboBox();
            this.textName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.listMethods = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(263, 258);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(182, 258);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(73, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Source Entity:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Name:";
            // 
            // listEntity
            // 
            this.listEntity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listEntity.FormattingEnabled = true;
            this.listEntity.Location = new System.Drawing.Point(102, 52);
            this.listEntity.Name = "listEntity";
            this.listEntity.Size = new System.Drawing.Size(236, 21);
            this.listEntity.TabIndex = 1;
            this.listEntity.SelectedIndexChanged += new System.EventHandler(this.listEntity_SelectedIndexChanged);
            // 
            // textName
            // 
            this.textName.Location = new System.Drawing.Point(102, 15);
            this.textName.Name = "textName";
            this.textName.Size = new System.Drawing.Size(236, 20);
            this.textName.TabIndex = 0;
            this.textName.TextChanged += new System.EventHandler(this.textName_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 95);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(77, 13);
            this.label5.TabIndex = 19;
            this.label5.Text = "Method Name:";
            // 
            // listMethods
            // 
            this.listMethods.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listMethods.FormattingEnabled = true;
            this.listMethods.Location = new System.Drawing.Point(102, 92);
            this.listMethods.Name = "listMethods";
            this.listMethods.Size = new System.Drawing.Size(236, 21);
            this.listMethods.TabIndex = 2;
            this.listMethods.SelectedIndexChanged += new System.EventHandler(this.listMethods_SelectedIndexChanged);
            // 
            // FEditAssociation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(354, 293);
            this.Controls.Add(this.listMethods);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listEntity);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FEditAssociation";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FEditAssociation";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public string AssociationName
        {
            get { return this.textName.Text; }
        }

        public Belverel.BDC.Common.Entity AssociationSourceEntity
        {
            get { return Project.Current.GetEntity(listEntity.Text); }
        }

        public Belverel.BDC.Common.Method AssociationMethod
        {
            get { return Project.Current.GetEntityMethod(Project.Current.GetEntity(TheEntity.Name), listMethods.Text); }
        }

        public FEditAssociation()
        {
            InitializeComponent();
            UIHelper.SetDialogDefaults(this);
        }

        public FEditAssociation(Entity entity, Association association, bool edit)
        {
            InitializeComponent();
            UIHelper.SetDialogDefaults(this);

            TheEntity = entity;

            SetupLists(entity);

            if (edit)
            {
                this.Text = "Edit Association";
            }
            else
            {
                this.Text = "New Association";
            }

            if (association != null)
            {
                textName.Text = association.Name;

                if (association.SourceEntity != null)
                {
                    listEntity.Text = association.SourceEntity.Name;
                }

                if (association.Method != null)
                {
                    listMethods.Text = association.Method.Name;
                }
            }

            UpdateView();
        }

        private void SetupLists(Entity entity)
        {
            listEntity.Items.Clear();

            foreach (Entity item in Project.Current.Entities)
            {
                if (item.Name != entity.Name)
                {
                    listEntity.Items.Add(item.Name);
                }
            }

            if (listEntity.Items.Count > 0)
            {
                listEntity.SelectedIndex = 0;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(textName.Text))
            {
                MessageBox.Show(this, "Name cannot be Empty", Studio.Global.Instance.ApplicationName , MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        private void listEntity_SelectedIndexChanged(object sender, EventArgs e)
        {
            listMethods.Items.Clear();

            Entity selectedEntity = Project.Current.GetEntity(TheEntity.Name);

            if (selectedEntity != null)
            {
                foreach (Method m in selectedEntity.Methods)
                {
                    if (m.TypeOfMethod != Method.MethodType.SpecificFinder)
                    {
                        listMethods.Items.Add(m.Name);
                    }
                }

                if (listMethods.Items.Count > 0)
                {
                    listMethods.SelectedIndex = 0;
                }
            }

            UpdateView();
        }

        private void listMethods_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            buttonOK.Enabled =
                (String.IsNullOrEmpty(textName.Text) == false &&
                listEntity.SelectedIndex > -1 &&
                listMethods.SelectedIndex > -1);
        }

        private void textName_TextChanged(object sender, EventArgs e)
        {
            UpdateView();
        }
    }
}
