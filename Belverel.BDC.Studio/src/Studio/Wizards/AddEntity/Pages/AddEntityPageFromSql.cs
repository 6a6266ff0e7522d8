/*
 * Wizard page where the user picks a database and types a query. Each activation refills the
 * database list from the project's connection. On Next or Finish, the page builds an entity from
 * the chosen database, the entity name held in the shared AddEntityController and the editor text,
 * then stores the entity and the query text back in that controller. Any exception while building
 * cancels the step and shows its message.
 */
using Belverel.BDC.Common;
using Belverel.BDC.Studio.Wizards.AddEntity;
using Belverel.BDC.Wizard;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Studio.Wizards.AddEntity.Pages {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class AddEntityPageFromSql : AddEntityInternalWizardPage {
        private IContainer components;
        private ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor1;
        private ComboBox listDatabases;
        private Label label2;

        public ActiproSoftware.SyntaxEditor.SyntaxEditor Editor
        {
            get { return syntaxEditor1; }
        }

        public AddEntityPageFromSql() {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            UIHelper.SetControlDefaults(this);
        }


        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            // When this is the wizard's last page, Finish replaces Next.
            if (Wizard.Pages[Wizard.Pages.Count - 1].Equals(this))
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Finish);
            }

            // The list is cleared on every activation, so coming back through Back does not
            // duplicate entries.
            listDatabases.Items.Clear();

            // Without a project connection the list stays empty and nothing is selected.
            if (Project.Current.Connection != null)
            {
                List<SqlDatabase> dtDatabases = Project.Current.Connection.TheSqlServerConnection.Provider.LoadDatabases();

                foreach (SqlDatabase objDatabase in dtDatabases)
                {
                    listDatabases.Items.Add(objDatabase.Name);
                }
            }

            if (listDatabases.Items.Count > 0)
            {
                listDatabases.SelectedIndex = 0;
            }
        }

        public override void OnWizardNext(Wizard.WizardPageEventArgs e)
        {
            try
            {
                // UpdateData runs before the base step so the controller is filled before the
                // wizard moves on; if it throws, the page stays put and shows the error.
                UpdateData();
                base.OnWizardNext(e);
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public override void OnWizardFinish(CancelEventArgs e)
        {
            try
            {
                UpdateData();
                base.OnWizardFinish(e);
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UpdateData()
        {
            // The databases are loaded again from the provider. If none matches the selected name,
            // for example when nothing is selected, the connection's TheSqlServerConnection object
            // is used instead.
            SqlDatabase database = Project.Current.Connection.TheSqlServerConnection.Provider.LoadDatabases().Find(d => d.Name == (string)listDatabases.SelectedItem)
                ?? Project.Current.Connection.TheSqlServerConnection;
            // Any error from CreateFrom, such as an invalid query, propagates to the Next or
            // Finish handler that cancels the step.
            EntityAdapter entityHandler = new EntityAdapter();
            ((AddEntityController)SharedData).Entity = entityHandler.CreateFrom(database, ((AddEntityController)SharedData).EntityName, Editor.Document.Text);
            ((AddEntityController)SharedData).SqlQuery = Editor.Document.Text;
        }


        /// <summary>
        /// Release the resources used by the control.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose(); 
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize the control.
        /// </summary>
        private void InitializeComponent()
        {
            var document1 = new ActiproSoftware.SyntaxEditor.Document();
            this.syntaxEditor1 = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
            this.listDatabases = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // syntaxEditor1
            //
            this.syntaxEditor1.Document = document1;
            this.syntaxEditor1.Location = new System.Drawing.Point(53, 130);
            this.syntaxEditor1.Name = "syntaxEditor1";
            this.syntaxEditor1.Size = new System.Drawing.Size(393, 137);
            this.syntaxEditor1.SplitType = ActiproSoftware.SyntaxEditor.SyntaxEditorSplitType.None;
            this.syntaxEditor1.TabIndex = 1;
            //
            // listDatabases
            //
            this.listDatabases.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.listDatabases.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listDatabases.FormattingEnabled = true;
            this.listDatabases.Location = new System.Drawing.Point(151, 92);
            this.listDatabases.Name = "listDatabases";
            this.listDatabases.Size = new System.Drawing.Size(295, 21);
            this.listDatabases.TabIndex = 0;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(53, 95);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(87, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Database Name:";
            //
            // AddEntityPageFromSql
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listDatabases);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.syntaxEditor1);
            this.Name = "AddEntityPageFromSql";
            this.SubTitle = "Enter Query to Return Records";
            this.Title = "Set Select Statement";
            this.Controls.SetChildIndex(this.syntaxEditor1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.listDatabases, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
