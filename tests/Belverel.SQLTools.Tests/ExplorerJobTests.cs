using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Controls;
using Belverel.SQLTools.Explorer;
using Xunit;

namespace Belverel.SQLTools.Tests
{
    /// <summary>
    /// The explorer window's jobs, through the code its windows call: the schema tree, running SQL
    /// and editing rows, and comparing table data.
    /// </summary>
    public class ExplorerJobTests
    {
        internal static List<TreeNode> Expand(TreeNode node)
        {
            ((NodeInfo)node.Tag).LoadChildren(node);
            return node.Nodes.Cast<TreeNode>().ToList();
        }

        internal static TreeNode Child(TreeNode node, string text)
        {
            TreeNode child = Expand(node).FirstOrDefault(n => n.Text == text);
            Assert.True(child != null, string.Format("'{0}' not under '{1}': {2}", text, node.Text, string.Join(", ", node.Nodes.Cast<TreeNode>().Select(n => n.Text))));
            return child;
        }

        [Fact]
        public void SchemaTree_BrowsesDatabasesTablesViewsProceduresAndIndexes()
        {
            string db = MariaDb.NewDatabase("sqlt_tree");
            try
            {
                MariaDb.CreateSample(db);
                MariaDb.Execute(db, "CREATE PROCEDURE p_count() SELECT COUNT(*) FROM customers;");
                SqlServerConnection connection = MariaDb.Connection("maria");
                TreeNode server = new TreeNode("maria") { Tag = new NodeInfo(connection) };

                TreeNode database = Child(server, db);
                TreeNode customers = Child(Child(database, "Tables"), "customers");
                Assert.Contains("orders", Expand(Child(database, "Tables")).Select(n => n.Text));
                Assert.Equal(SqlObject.SqlObjectType.Table, ((NodeInfo)customers.Tag).ObjectType);
                Assert.Equal("`customers`", ((NodeInfo)customers.Tag).FullName);

                List<string> columns = Expand(Child(customers, "Columns")).Select(n => n.Text).ToList();
                Assert.Equal(3, columns.Count);
                Assert.StartsWith("id [PK, int", columns[0]);

                TreeNode orders = Child(Child(database, "Tables"), "orders");
                Assert.Contains("ix_cust", Expand(Child(orders, "Indexes")).Select(n => n.Text));
                Assert.Contains("v_orders", Expand(Child(database, "Views")).Select(n => n.Text));
                TreeNode procedure = Child(Child(database, "Stored Procedures"), "p_count");
                Assert.Equal(SqlObject.SqlObjectType.Procedure, ((NodeInfo)procedure.Tag).ObjectType);
                Assert.Equal(db, ((NodeInfo)procedure.Tag).WalkForDatabase(procedure).Name);
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void ExecuteSql_ReturnsResultPerBatch_AndEditedRowIsSaved()
        {
            string db = MariaDb.NewDatabase("sqlt_exec");
            try
            {
                MariaDb.CreateSample(db);
                SqlDatabase database = MariaDb.Connection("maria").GetServer().Databases[db];
                List<DataTable> results = new List<DataTable>();
                List<bool> readOnly = new List<bool>();

                int count = database.ExecuteSql(60, "select id, name, city from customers order by id\nGO\nselect count(*) from orders", (text, table, ro) => { results.Add(table); readOnly.Add(ro); }, (message, severity) => { });

                Assert.Equal(2, count);
                Assert.Equal(new[] { "Ann", "Bob" }, results[0].Rows.Cast<DataRow>().Select(r => (string)r["name"]));
                Assert.False(readOnly[0]);
                Assert.Equal(0L, Convert.ToInt64(results[1].Rows[0][0]));

                // Editing a cell of an editable result updates the row in the table.
                results[0].Rows[1]["city"] = "Lyon";
                Assert.Equal("Lyon", MariaDb.Scalar(db, "select city from customers where name = 'Bob'"));
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void DeletedRow_OfTableWithoutKey_LeavesRowsWithNullAlone()
        {
            string db = MariaDb.NewDatabase("sqlt_del");
            try
            {
                MariaDb.Execute(db, "CREATE TABLE visits (name VARCHAR(20) NOT NULL, city VARCHAR(20) NULL); INSERT INTO visits VALUES ('Ann', 'Paris'), ('Ann', NULL);");
                SqlDatabase database = MariaDb.Connection("maria").GetServer().Databases[db];
                DataTable visits = null;
                database.ExecuteSql(60, "select name, city from visits", (text, table, ro) => visits = table, (message, severity) => { });

                visits.Rows[0].Delete();

                Assert.Equal(1L, Convert.ToInt64(MariaDb.Scalar(db, "select count(*) from visits where city is null")));
                Assert.Equal(0L, Convert.ToInt64(MariaDb.Scalar(db, "select count(*) from visits where city = 'Paris'")));
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void TableColumns_AfterALongTextColumnAreRead()
        {
            string db = MariaDb.NewDatabase("sqlt_long");
            try
            {
                MariaDb.Execute(db, "CREATE TABLE docs (id INT PRIMARY KEY, doc LONGTEXT, tail INT);");
                SqlTable docs = (SqlTable)MariaDb.Connection("maria").GetServer().Databases[db].UserTables["docs"];

                Assert.Equal(new[] { "id", "doc", "tail" }, docs.Columns.Cast<SqlColumn>().Select(c => c.Name));
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void TableScript_RecreatesCompositeKeyAndIndexOnReservedWordColumn()
        {
            string source = MariaDb.NewDatabase("sqlt_tsrc");
            string target = MariaDb.NewDatabase("sqlt_tdst");
            try
            {
                MariaDb.Execute(source, "CREATE TABLE parts (order_id INT, line INT, `order` VARCHAR(10), PRIMARY KEY (order_id, line), KEY ix_order (`order`));");
                SqlTable table = (SqlTable)MariaDb.Connection("maria").GetServer().Databases[source].UserTables["parts"];
                string script = table.Script() + string.Concat(table.Indexes.Cast<SqlIndex>().Where(i => !i.PrimaryKey).Select(i => i.ScriptCreate()));

                foreach (string batch in System.Text.RegularExpressions.Regex.Split(script, @"^GO\r?$", System.Text.RegularExpressions.RegexOptions.Multiline).Where(b => b.Trim().Length > 0))
                    MariaDb.Execute(target, batch);

                Assert.Equal(2L, Convert.ToInt64(MariaDb.Scalar(target, "select count(*) from information_schema.key_column_usage where table_schema = database() and table_name = 'parts' and constraint_name = 'PRIMARY'")));
                Assert.Equal("order", MariaDb.Scalar(target, "select column_name from information_schema.statistics where table_schema = database() and index_name = 'ix_order'"));
            }
            finally
            {
                MariaDb.Drop(source);
                MariaDb.Drop(target);
            }
        }

        [Fact]
        public void ExecuteSql_ReportsFailedBatchAndRunsTheRest()
        {
            string db = MariaDb.NewDatabase("sqlt_err");
            try
            {
                MariaDb.CreateSample(db);
                SqlDatabase database = MariaDb.Connection("maria").GetServer().Databases[db];
                List<string> errors = new List<string>();
                int results = 0;

                database.ExecuteSql(60, "select * from missing_table\nGO\nselect 1", (text, table, ro) => results++, (message, severity) => { if (severity == 2) errors.Add(message); });

                Assert.Equal(1, results);
                Assert.Contains(errors, e => e.Contains("*** ERROR") && e.Contains("missing_table"));
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        [Fact]
        public void DataCompare_FindsMissingAddedAndChangedRows_AndScriptsThem()
        {
            string source = MariaDb.NewDatabase("sqlt_dsrc");
            string target = MariaDb.NewDatabase("sqlt_ddst");
            try
            {
                MariaDb.Execute(source, "CREATE TABLE items (id INT PRIMARY KEY, name VARCHAR(20), price INT); INSERT INTO items VALUES (1,'a',10),(2,'b',20),(3,'c',30);");
                MariaDb.Execute(target, "CREATE TABLE items (id INT PRIMARY KEY, name VARCHAR(20), price INT); INSERT INTO items VALUES (1,'a',10),(2,'b',25),(4,'d',40);");
                SqlServer server = MariaDb.Connection("maria").GetServer();
                SqlTable targetTable = (SqlTable)server.Databases[target].UserTables["items"];

                DataCompare compare = new DataCompare(targetTable);
                compare.Compare(Table(source), Table(target), new List<string> { "id" }, new List<string>());

                Assert.Single(compare.Missing);
                Assert.Single(compare.Added);
                Assert.Single(compare.Changed);
                using (StringWriter sw = new StringWriter())
                {
                    new DataCompareScriptResults(compare).ScriptChanges(sw, (dc, items) => true);
                    string script = sw.ToString();
                    Assert.Contains("UPDATE `items` SET [name] = N'b', [price] = 20 WHERE [id] = 2", script);
                    Assert.Contains("DELETE FROM `items` WHERE [id] = 4", script);
                    Assert.Contains("INSERT INTO `items` ([id], [name], [price]) VALUES (3, N'c', 30)", script);
                }
            }
            finally
            {
                MariaDb.Drop(source);
                MariaDb.Drop(target);
            }
        }

        [Fact]
        public void DataCompare_IgnoredColumnsAreNotCompared()
        {
            string source = MariaDb.NewDatabase("sqlt_isrc");
            try
            {
                MariaDb.Execute(source, "CREATE TABLE items (id INT PRIMARY KEY, name VARCHAR(20), stamp VARCHAR(20)); INSERT INTO items VALUES (1,'a','x');");
                SqlTable table = (SqlTable)MariaDb.Connection("maria").GetServer().Databases[source].UserTables["items"];
                DataTable a = Table(source);
                DataTable b = Table(source);
                b.Rows[0]["stamp"] = "y";

                DataCompare compare = new DataCompare(table);
                compare.Compare(a, b, new List<string> { "id" }, new List<string> { "stamp" });

                Assert.False(compare.HasChanges());
            }
            finally
            {
                MariaDb.Drop(source);
            }
        }

        [Fact]
        public void TemplateMenu_RunNamesTheTemplate_AndNodesOpenTheTreesMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            TreeView tree = new TreeView { ContextMenuStrip = menu };
            TreeNode language = tree.Nodes.Add("C#");
            TemplateNodeInfo info = new TemplateNodeInfo("Columns", "Columns.tpl", TemplateNodeType.Template, true);
            TreeNode node = info.CreateNode(language, info);
            // Mono opens a node's own menu without a SourceControl, which the explorer reads.
            Assert.Null(node.ContextMenuStrip);

            UIMenuBar bar = new UIMenuBar();
            string name = null;
            bar.MenuClick += (command, text) => { if (command == MenuActionCommand.Templates) name = text; };
            bar.PopulateTemplateContextMenu(menu, info);
            menu.Items.Cast<ToolStripItem>().First(i => i.Text == "Run").PerformClick();

            Assert.Equal("Columns", name);
        }

        [Fact]
        public void LoadChildren_WithoutReload_LoadsANodeNotLoadedYet()
        {
            TreeView tree = new TreeView();
            TemplateNodeInfo info = new TemplateNodeInfo("Templates", string.Empty, TemplateNodeType.Root);
            TreeNode templates = info.CreateNode(null, info);
            tree.Nodes.Add(templates);
            info.LoadChildren(templates, false);
            Assert.Contains(templates.Nodes.Cast<TreeNode>(), n => n.Text == "MySql Server");

            TreeNode server = new TreeNode("maria") { Tag = new NodeInfo(MariaDb.Connection("maria")) };
            ((NodeInfo)server.Tag).LoadChildren(server, false);
            Assert.NotEmpty(server.Nodes);
        }

        [Fact]
        public void DatabaseFolders_OfferTheDropOfSeveralObjects()
        {
            string db = MariaDb.NewDatabase("sqlt_drops");
            try
            {
                SqlServerConnection connection = MariaDb.Connection("maria");
                TreeNode database = Child(new TreeNode("maria") { Tag = new NodeInfo(connection) }, db);
                UIMenuBar bar = new UIMenuBar();
                var expected = new Dictionary<string, MenuActionCommand>
                {
                    { "Tables", MenuActionCommand.TableDrops }, { "Views", MenuActionCommand.ViewDrops },
                    { "Stored Procedures", MenuActionCommand.ProcedureDrops }, { "Functions", MenuActionCommand.FunctionDrops },
                };
                foreach (var folder in expected)
                {
                    ContextMenuStrip menu = new ContextMenuStrip();
                    bar.PopulateContextMenu(menu, (NodeInfo)Child(database, folder.Key).Tag, connection.GetServer());
                    Assert.Contains(menu.Items.Cast<ToolStripItem>(), i => Equals(i.Tag, folder.Value));
                }
            }
            finally
            {
                MariaDb.Drop(db);
            }
        }

        private class ComboColumn : Belverel.SQLTools.QueryDesigner.DataGridComboBoxColumn
        {
            public void Pick(CurrencyManager source, int row, string text)
            {
                Edit(source, row, new System.Drawing.Rectangle(0, 0, 100, 20), false, null, true);
                ComboBox.Text = text;
                Assert.True(Commit(source, row));
            }
        }

        [Fact]
        public void ComboColumn_KeepsAPickInTheGridsNewRow()
        {
            DataTable table = new DataTable("t");
            table.Columns.Add("Column Name", typeof(string));
            ComboColumn column = new ComboColumn { MappingName = "Column Name" };
            column.ComboBox.Items.AddRange(new object[] { "name", "city" });
            DataGridTableStyle style = new DataGridTableStyle { MappingName = "t" };
            style.GridColumnStyles.Add(column);
            using (Form form = new Form())
            {
                DataGrid grid = new DataGrid();
                grid.TableStyles.Add(style);
                form.Controls.Add(grid);
                grid.DataSource = table;
                form.Show();

                // The first pick finds no row in the list; the second is in the row Mono's grid
                // adds on entry, and a click on another row ends the edit and leaves the row.
                column.Pick((CurrencyManager)form.BindingContext[table], 0, "name");
                grid.CurrentCell = new DataGridCell(1, 0);
                column.ComboBox.Text = "city";
                grid.CurrentCell = new DataGridCell(0, 0);

                Assert.Equal(new object[] { "name", "city" }, table.Rows.Cast<DataRow>().Select(r => r[0]));
            }
        }

        // Export Excel and connecting to an Access file (the connection the Access browse and the dataset import
        // into Access open too) need Windows' OLE DB: here they stop before an OleDbConnection exists (Mono's
        // throws NotImplementedException, and again from its finalizer, which ends the explorer).
        [Fact]
        public void OleDbJobs_StopWithPlatformNotSupported()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.Throws<PlatformNotSupportedException>(() => new ExcelHelper2().CreateExcelFile(file + ".xlsx", new DataTable("t"), null));
            Assert.Throws<PlatformNotSupportedException>(() => new Belverel.SQLTools.MsAccess.MsAccessServerConnection { FileName = file + ".accdb" }.TestConnection());
        }

        private static DataTable Table(string database)
        {
            SqlServerConnection connection = MariaDb.Connection("maria");
            using (IDbConnection c = (IDbConnection)connection.GetConnection(database))
            {
                DataSet ds = new DataSet();
                connection.CreateDataAdapter(c, "SELECT * FROM items ORDER BY id").Fill(ds);
                return ds.Tables[0];
            }
        }
    }
}
