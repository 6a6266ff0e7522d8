using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Controls;
using Belverel.SQLTools.Explorer;
using Belverel.SQLTools.QueryDesigner;
using Xunit;

namespace Belverel.SQLTools.Tests
{
    /// <summary>
    /// The explorer's windows as the main window hosts them: results, Design Table, Compare Data
    /// and the query designer, each driven through its own buttons against MariaDB.
    /// </summary>
    public class ExplorerWindowTests
    {
        private static T Find<T>(Control root) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                T found = c as T ?? Find<T>(c);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static ToolStripButton Button(Control root, string text)
        {
            return Find<ToolStrip>(root).Items.OfType<ToolStripButton>().First(b => b.Text == text);
        }

        private static Form Show(Control window)
        {
            Form form = new Form();
            window.Dock = DockStyle.Fill;
            form.Controls.Add(window);
            form.Show();
            Application.DoEvents();
            return form;
        }

        private static void RunAndWait(ResultsWindow results, Action execute)
        {
            bool done = false;
            EventHandler complete = (s, e) => done = true;
            results.OnResultsComplete += complete;
            execute();
            for (DateTime end = DateTime.Now.AddSeconds(60); !done && DateTime.Now < end; Thread.Sleep(10))
                Application.DoEvents();
            results.OnResultsComplete -= complete;
            Assert.True(done, "the query did not finish");
        }

        [Fact]
        public void ResultsWindow_RunsAgainInTheSameWindow()
        {
            string db = MariaDb.NewDatabase("sqlt_rerun");
            try
            {
                MariaDb.CreateSample(db);
                SqlDatabase database = MariaDb.Connection("maria").GetServer().Databases[db];
                ResultsWindow results = new ResultsWindow("Query");
                using (Show(results))
                {
                    RunAndWait(results, () => results.Execute(database, "select name from customers", "Query"));
                    // Execute again: the tabs of the first run are closed before the new ones come.
                    RunAndWait(results, () => results.Execute());

                    ResultGrid grid = Find<ResultGrid>(results);
                    Assert.Equal(2, ((DataTable)grid.DataGrid.DataSource).Rows.Count);
                    // The export buttons above the grid are shown whole.
                    ToolStrip tools = Find<ToolStrip>(grid);
                    Assert.True(tools.Height >= tools.Items[0].GetPreferredSize(Size.Empty).Height, "tool bar " + tools.Height + " px high");
                }
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void ResultsWindow_ShowsADecimalZeroAndAllItsDecimals()
        {
            DataTable table = new DataTable("prices");
            table.Columns.Add("amount", typeof(decimal));
            table.Rows.Add(0m);
            table.Rows.Add(3.456m);
            // Bound and formatted as a result tab is, before it is shown (Mono rebuilds the
            // columns when the grid's window is made).
            ResultGrid grid = new ResultGrid(string.Empty);
            grid.DataGrid.DataSource = table;
            typeof(ResultsWindow).GetMethod("FormatGrid", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(DataTable), typeof(DataGridView), typeof(bool) }, null)
                .Invoke(new ResultsWindow("Query"), new object[] { table, grid.DataGrid, true });

            Assert.Equal("0", grid.DataGrid.Rows[0].Cells[0].FormattedValue);
            Assert.Equal("3.456", grid.DataGrid.Rows[1].Cells[0].FormattedValue);
        }

        [Fact]
        public void DesignTable_KeepsTheTypeDropDown_AndSavesAChangedLength()
        {
            string db = MariaDb.NewDatabase("sqlt_design");
            try
            {
                MariaDb.CreateSample(db);
                SqlDatabase database = MariaDb.Connection("maria").GetServer().Databases[db];
                DesignTableWindow window = new DesignTableWindow(database, (SqlTable)database.UserTables["customers"]);
                // The main window shows it in a tab: its handles are made after it was filled.
                window.CreateControl();
                DataGridView grid = Find<DataGridView>(window);

                Assert.Equal(new[] { "Primary Key", "Identity", "Column Name", "Data Type", "Length", "Allow Nulls", "Default" },
                    grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText));
                Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.IsType<DataGridViewComboBoxCell>(r.Cells[3]));
                Assert.Equal(40, grid.Rows[2].Cells[4].Value);

                grid.Rows[2].Cells[4].Value = 60;
                Button(window, "Save Table").PerformClick();

                Assert.Equal(60L, Convert.ToInt64(MariaDb.Scalar(db, "select character_maximum_length from information_schema.columns where table_schema = database() and table_name = 'customers' and column_name = 'city'")));
                Assert.Equal(2L, Convert.ToInt64(MariaDb.Scalar(db, "select count(*) from customers")));
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void DesignTable_SavesAnAddedColumn_AndKeepsTheIndexes()
        {
            string db = MariaDb.NewDatabase("sqlt_design");
            try
            {
                MariaDb.CreateSample(db);
                MariaDb.Execute(db, "INSERT INTO orders (customer_id) VALUES (2);");
                SqlDatabase database = MariaDb.Connection("maria").GetServer().Databases[db];
                DesignTableWindow window = new DesignTableWindow(database, (SqlTable)database.UserTables["orders"]);
                window.CreateControl();
                ((DataTable)Find<DataGridView>(window).DataSource).Rows.Add(false, false, "note", "varchar", 20, true, false, null, DBNull.Value, 0, 0);

                // A failed save shows a message box: it is closed and its title kept, so the test
                // reports it and does not wait.
                string box = null;
                using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 2000 })
                {
                    closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => { box = f.Text; f.Close(); });
                    closer.Start();
                    Button(window, "Save Table").PerformClick();
                }

                Assert.Null(box);
                Assert.Equal("ix_cust,PRIMARY", MariaDb.Scalar(db, "select group_concat(distinct index_name order by index_name) from information_schema.statistics where table_schema = database() and table_name = 'orders'"));
                Assert.Equal(1L, Convert.ToInt64(MariaDb.Scalar(db, "select count(*) from information_schema.columns where table_schema = database() and table_name = 'orders' and column_name = 'note'")));
                Assert.Equal(2, MariaDb.Scalar(db, "select customer_id from orders"));
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void CompareData_ShowTables_ListsMatchingTablesAndEnablesCompare()
        {
            string source = MariaDb.NewDatabase("sqlt_csrc");
            string target = MariaDb.NewDatabase("sqlt_cdst");
            try
            {
                MariaDb.Execute(source, "CREATE TABLE items (id INT PRIMARY KEY, name VARCHAR(20)); INSERT INTO items VALUES (1,'a'),(2,'b');");
                MariaDb.Execute(target, "CREATE TABLE items (id INT PRIMARY KEY, name VARCHAR(20)); INSERT INTO items VALUES (1,'a');");
                SqlServerConnection connection = MariaDb.Connection("maria-compare");
                Global.SqlServers.AddNew(connection);
                DataCompareWindow window = new DataCompareWindow("Compare Data", source, connection.GetServer());
                using (Show(window))
                {
                    ((ComboBox)window.Controls.Find("listDatabaseB", true)[0]).SelectedItem = target;
                    Button(window, "Show Tables").PerformClick();

                    DataGridView tables = Find<DataGridView>(window);
                    Assert.Equal("`items`", tables.Rows[0].Cells[1].Value);
                    Assert.IsType<DataGridViewLinkColumn>(tables.Columns[3]);
                    Assert.True(Button(window, "Compare").Enabled);
                }
            }
            finally
            {
                MariaDb.Drop(source);
                MariaDb.Drop(target);
            }
        }

        [Fact]
        public void QueryDesigner_OpensAndSelectsFromADroppedTable()
        {
            string db = MariaDb.NewDatabase("sqlt_qdes");
            try
            {
                MariaDb.CreateSample(db);
                SqlServerConnection connection = MariaDb.Connection("maria");
                SqlServer server = connection.GetServer();
                TreeNode root = new TreeNode("maria") { Tag = new NodeInfo(connection) };
                TreeNode customers = ExplorerJobTests.Child(ExplorerJobTests.Child(ExplorerJobTests.Child(root, db), "Tables"), "customers");

                Designer designer = new Designer("New Design1");
                designer.OnSqlServer += sender => server;
                // A table dragged from the schema tree is dropped on the canvas.
                typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(designer.Canvas,
                    new object[] { new DragEventArgs(new DataObject(customers.Tag), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
                CheckedListBox columns = (CheckedListBox)designer.Canvas.Controls.OfType<Table>().Single().ColumnList;
                columns.SetItemChecked(columns.Items.IndexOf("name"), true);

                string sql = designer.Canvas.SQLText;
                Assert.Contains("`name`", sql);
                Assert.Contains("FROM `customers`", sql);
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void QueryDesigner_KeepsAnUnjoinedTable_AndJoinsTheConditionsOfTwoRows()
        {
            Canvas canvas = new Canvas();
            foreach (string table in new[] { "a", "b", "c" })
                canvas.DatabaseObjects.Add(new TableObject("db", table));
            canvas.JoinObjects.Add(new JoinObject("a", "b", "INNER JOIN", "id", "a_id"));
            canvas.ColumnTable.Rows.Add("id", "", "a", true, DBNull.Value, "> 1", DBNull.Value, DBNull.Value, DBNull.Value);
            canvas.ColumnTable.Rows.Add("n", "", "c", true, DBNull.Value, DBNull.Value, "= 2", DBNull.Value, DBNull.Value);

            string sql = canvas.SQLText;
            Assert.Contains("FROM [a]\r\nINNER JOIN [b] ON [a].[id] = [b].[a_id], [c]\r\n", sql);
            Assert.Contains("([a].[id] > 1) AND\r\n\t\t([c].[n] = 2)", sql);
        }
    }
}
