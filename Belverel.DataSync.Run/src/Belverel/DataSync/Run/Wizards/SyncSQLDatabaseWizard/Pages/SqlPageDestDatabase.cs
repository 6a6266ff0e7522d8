/*
 * A wizard page that lists the databases reachable through the destination connection and records
 * which one the user picked. Each activation reads the databases from an OLE DB schema into a
 * drop-down list. Selection changes only keep Next and Back enabled. Next copies the list's text
 * into the shared wizard data for later pages.
 */
namespace Belverel.DataSync.Run.Wizards.SyncSQLDatabaseWizard.Pages {
    using System;
    using System.ComponentModel;
    using System.Diagnostics.Eventing.Reader;
    using System.Windows.Forms;
    using DatabaseSchema.SqlSchemaNavigator;
    using Belverel.DataSync.Wizard;
    using Belverel.DataSync.Run;

    public class SqlPageDestDatabase : SqlInternalWizardPage {
        private IContainer components;
        private Label label1;
        private ComboBox listDatabases;
        /// <summary>
        /// Replaced with a new schema on every activation and read only while the list is being
        /// filled.
        /// </summary>
        private SqlSchema sqlSchema;

        public SqlPageDestDatabase() {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The DropDownList style lets the user pick only a listed name, so the text stored on Next
        /// is a listed database or empty.
        /// </summary>
        private void InitializeComponent() {
            label1 = new Label();
            listDatabases = new ComboBox();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(36, 100);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(56, 13);
            label1.TabIndex = 1;
            label1.Text = "Database:";
            // 
            // listDatabases
            // 
            listDatabases.DropDownStyle = ComboBoxStyle.DropDownList;
            listDatabases.FormattingEnabled = true;
            listDatabases.Location = new System.Drawing.Point(113, 97);
            listDatabases.Name = "listDatabases";
            listDatabases.Size = new System.Drawing.Size(288, 21);
            listDatabases.TabIndex = 2;
            listDatabases.SelectedIndexChanged += new EventHandler(listDatabases_SelectedIndexChanged);
            // 
            // SqlPageDestDatabase
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            Controls.Add(label1);
            Controls.Add(listDatabases);
            Name = "SqlPageDestDatabase";
            SubTitle = "Select the Destination Database";
            Title = "Select Destination Database";
            Controls.SetChildIndex(listDatabases, 0);
            Controls.SetChildIndex(label1, 0);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Each activation rebuilds the schema from the current destination connection string and
        /// refills the list, so a connection changed on an earlier page is picked up.
        /// </summary>
        public override void OnSetActive(CancelEventArgs e) {
            base.OnSetActive(e);

            if (!DesignMode) {
                UpdateView();
                sqlSchema =
                    new SqlSchema(
                        new SqlSchemaOleDbProvider(SharedData.Destination_GetConnectionString(), null));
                // Clearing first stops names from an earlier activation from appearing twice.
                listDatabases.Items.Clear();

                foreach (SqlDatabase database in sqlSchema.Databases) {
                    listDatabases.Items.Add(database.Name);
                }

                // With no databases the list stays unselected; otherwise the first one is
                // preselected.
                if (listDatabases.Items.Count > 0) {
                    // Setting the index raises SelectedIndexChanged, which runs UpdateView a
                    // second time.
                    listDatabases.SelectedIndex = 0;
                }
            }
        }

        private void listDatabases_SelectedIndexChanged(object sender, EventArgs e) {
            UpdateView();
        }

        /// <summary>
        /// Next and Back stay enabled whatever is selected.
        /// </summary>
        private void UpdateView() {
            SetWizardButtons(WizardButtons.Next | WizardButtons.Back);
        }

        private void textTableName_TextChanged(object sender, EventArgs e) {
            UpdateView();
        }

        /// <summary>
        /// Stores the combo's text as the destination name; it is empty when nothing was listed.
        /// </summary>
        public override void OnWizardNext(WizardPageEventArgs e) {
            SharedData.Destination_DatabaseName = listDatabases.Text;
            base.OnWizardNext(e);
        }


    }
}
