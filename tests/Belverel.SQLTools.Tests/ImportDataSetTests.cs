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
    }
}
