/*
 * Last page of the SQL table wizard. Each time it is activated it queries the server named by
 * SharedData's connection string for its databases and selects the first one. Finish is enabled
 * only when a database is selected and the table name is non-empty. Finishing stores the database
 * and table name in SharedData and calls CreateTable before the base handler runs.
 */
using System;
using System.ComponentModel;

using DatabaseSchema.SqlSchemaNavigator;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateSqlTable.Pages
{
    internal partial class SqlPageDatabase : SqlInternalWizardPage
    {
        private SqlSchema sqlSchema;

        public SqlPageDatabase()
        {
            InitializeComponent();
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);

            if (!DesignMode)
            {
                // This call reflects the list as it was before the reload. Setting SelectedIndex
                // below triggers UpdateView again with the fresh list.
                UpdateView();

                // The schema is rebuilt on every activation, so going back and changing the server
                // reloads the database list.
                sqlSchema = new SqlSchema(new SqlSchemaSqlClientProvider(SharedData.GetConnectionString(), null));
                listDatabases.Items.Clear();

                foreach (var database in sqlSchema.Databases)
                {
                    listDatabases.Items.Add(database.Name);
                }

                if (listDatabases.Items.Count > 0)
                {
                    listDatabases.SelectedIndex = 0;
                }
            }
        }

        private void listDatabases_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            if (listDatabases.SelectedIndex != -1 && !string.IsNullOrEmpty(textTableName.Text))
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Finish);   
            }
            else
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.DisabledFinish);
            }
        }

        private void textTableName_TextChanged(object sender, EventArgs e)
        {
            UpdateView();
        }

        public override void OnWizardFinish(CancelEventArgs e)
        {
            SharedData.DatabaseName = listDatabases.Text;
            SharedData.SetTableName(textTableName.Text);
            SharedData.CreateTable();

            base.OnWizardFinish(e);
        }

        public override void OnWizardNext(Wizard.WizardPageEventArgs e)
        {
            base.OnWizardBack(e);
        }
    }
}
