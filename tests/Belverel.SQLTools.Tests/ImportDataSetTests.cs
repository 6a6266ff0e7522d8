using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Explorer;
using Xunit;

namespace Belverel.SQLTools.Tests
{
    /// <summary>
    /// Importing an XML DataSet file into a table, answering the import dialog as a user would.
    /// </summary>
    public class ImportDataSetTests
    {
        [Fact]
        public void ImportDataset_CreatesTableAndInsertsRows()
        {
            string db = MariaDb.NewDatabase("sqlt_imp");
            string file = Path.Combine(Path.GetTempPath(), "sqltools-import-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                DataSet data = new DataSet("Data");
                DataTable table = data.Tables.Add("people");
                table.Columns.Add("id", typeof(int));
                table.Columns.Add("name", typeof(string)).MaxLength = 40;
                table.PrimaryKey = new[] { table.Columns["id"] };
                table.Rows.Add(1, "Ann");
                table.Rows.Add(2, "Bob");
                data.WriteXml(file, XmlWriteMode.WriteSchema);

                SqlServer server = MariaDb.Connection("maria").GetServer();
                Timer answer = new Timer { Interval = 200 };
                answer.Tick += (s, e) =>
                {
                    FImportDataset dialog = Application.OpenForms.OfType<FImportDataset>().FirstOrDefault();
                    if (dialog != null)
                    {
                        answer.Stop();
                        dialog.ShowResults = false;
                        dialog.DialogResult = DialogResult.OK;
                    }
                };
                answer.Start();

                new ImportDataset().ImportDatasetFromFile(file, server, db);
                answer.Stop();

                Assert.Equal(2L, Convert.ToInt64(MariaDb.Scalar(db, "select count(*) from people")));
                Assert.Equal("Bob", MariaDb.Scalar(db, "select name from people where id = 2"));
            }
            finally
            {
                MariaDb.Drop(db);
                File.Delete(file);
            }
        }

        [Fact]
        public void ImportDataset_TwoNewTables_EachCreatedOnceInItsDatabase_WithAllRows()
        {
            string first = MariaDb.NewDatabase("sqlt_imp1");
            string second = MariaDb.NewDatabase("sqlt_imp2");
            string file = Path.Combine(Path.GetTempPath(), "sqltools-import-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                DataSet data = new DataSet("Data");
                DataTable people = data.Tables.Add("people");
                people.Columns.Add("id", typeof(int)).AutoIncrement = true;
                people.Columns.Add("name", typeof(string)).MaxLength = 40;
                people.PrimaryKey = new[] { people.Columns["id"] };
                people.Rows.Add(1, "Ann");
                people.Rows.Add(2, "Bob");
                DataTable notes = data.Tables.Add("notes");
                notes.Columns.Add("text", typeof(string)).MaxLength = 40;
                notes.Rows.Add("hello");
                data.WriteXml(file, XmlWriteMode.WriteSchema);

                SqlServer server = MariaDb.Connection("maria").GetServer();
                Timer answer = new Timer { Interval = 200 };
                answer.Tick += (s, e) =>
                {
                    FImportDataset dialog = Application.OpenForms.OfType<FImportDataset>().FirstOrDefault();
                    if (dialog != null && dialog.Visible)
                    {
                        // The dialog's defaults (append) stay; the second table goes to the second database.
                        dialog.ShowResults = false;
                        if (dialog.TableName == "notes")
                            dialog.Databases.SelectedItem = second;
                        dialog.DialogResult = DialogResult.OK;
                    }
                };
                answer.Start();

                new ImportDataset().ImportDatasetFromFile(file, server, first);
                answer.Stop();

                Assert.Equal("Bob", MariaDb.Scalar(first, "select name from people where id = 2"));
                Assert.Equal("hello", MariaDb.Scalar(second, "select text from notes"));
                Assert.Equal(0L, Convert.ToInt64(MariaDb.Scalar(second, string.Format("select count(*) from information_schema.tables where table_schema = '{0}' and table_name = 'people'", second))));
            }
            finally
            {
                MariaDb.Drop(first);
                MariaDb.Drop(second);
                File.Delete(file);
            }
        }
    }
}
