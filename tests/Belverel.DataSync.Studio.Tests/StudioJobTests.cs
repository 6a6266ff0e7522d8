using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Providers.Ado;
using Belverel.DataSync.Providers.Csv;
using Belverel.DataSync.Studio.SqlQueryTool;
using Belverel.DataSync.Studio;
using Belverel.DataSync.Studio.Actions;
using Belverel.DataSync.Studio.Interfaces;
using Belverel.DataSync.Studio.SqlTableTool;
using Belverel.DataSync.Studio.SqlTableTool.Models;
using Xunit;

namespace Belverel.DataSync.Studio.Tests
{
    public class StudioJobTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "studio-tests-" + Guid.NewGuid().ToString("N"));

        public StudioJobTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { try { Directory.Delete(dir, true); } catch (IOException) { } }

        private string Csv(string name, params string[] lines)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        private static CSVFileReader CsvReader(string file, DataSchemaSide side)
        {
            var r = new CSVFileReader();
            r.Initialize(new List<ProviderParameter> { new ProviderParameter("FileName", file), new ProviderParameter("CsvSeperator", ","), new ProviderParameter("HeaderRowContainsColumnNames", "True") });
            r.Side = side;
            return r;
        }

        // Start: the -registry / -debug switches as Main reads them.
        [Fact]
        public void CommandLine_ReadsSwitchValues()
        {
            var args = new[] { "Studio.exe", "project.dsprj", "-registry", "/tmp/lib", "-d" };
            Assert.Equal("/tmp/lib", CommandLineParser.GetCommandLineValue(args, "registry", "r", null, null));
            Assert.Equal("CWD", CommandLineParser.GetCommandLineValue(args, "debug", "d", "CWD", null));
            Assert.Null(CommandLineParser.GetCommandLineValue(new[] { "Studio.exe" }, "debug", "d", "CWD", null));
        }

        // Recent files (newest first, missing files dropped, remove).
        [Fact]
        public void RecentFiles_AddAndRemove()
        {
            var a = Csv("a.dsprj", "x");
            var b = Csv("b.dsprj", "x");
            IList<string> last = null;
            using (var m = new RecentFileManager(Path.Combine(dir, "RecentFiles.txt"), l => last = l))
            {
                m.AddProjectFile(a);
                m.AddProjectFile(b);
                m.AddProjectFile(Path.Combine(dir, "gone.dsprj"));
                m.Reload();
                Assert.Equal(new[] { b, a }, last.ToArray());
                m.RemoveProjectFile(b);
                m.Reload();
                Assert.Equal(new[] { a }, last.ToArray());
            }
        }

        // Recent provider settings: a save in a new session keeps what an earlier session stored.
        [Fact]
        public void RecentSettings_SaveKeepsStoredValues()
        {
            var file = Path.Combine(dir, "RecentProviderSettings.xml");
            new RecentSettingsManager(file).SaveSetting("Server", "db1");
            new RecentSettingsManager(file).SaveSetting("Database", "Sales");
            Assert.Equal("db1", new RecentSettingsManager(file).GetSetting("Server", typeof(string)));
        }

        // Removing a recent file while the list holds two paths that differ only in case ends (it spun forever).
        [Fact]
        public void RecentFiles_RemoveWithPathsDifferingInCase()
        {
            var a = Csv("A.dsprj", "x");
            var list = Path.Combine(dir, "RecentFiles.txt");
            File.WriteAllLines(list, new[] { a, Path.Combine(dir, "a.dsprj") });
            using (var m = new RecentFileManager(list, l => { }))
                Assert.True(System.Threading.Tasks.Task.Run(() => m.RemoveProjectFile(Path.Combine(dir, "b.dsprj"))).Wait(10000));
        }

        // File > Save writes what File > Open (ProjectLoader) reads.
        [Fact]
        public void Project_SaveThenOpen_RoundTrips()
        {
            var fileA = Csv("a.csv", "ID,Name", "1,Ann", "2,Bob");
            var fileB = Csv("b.csv", "ID,Name", "1,Ann");
            var p = Project.Current;
            p.ProjectName = "RoundTrip";
            p.SyncOption = SynchronisationOption.SyncAtoBIncremental;
            p.IgnoreCase = false;
            p.SourceData = CsvReader(fileA, DataSchemaSide.A);
            p.DestData = CsvReader(fileB, DataSchemaSide.B);
            p.CalculatedColumns = new List<DataCalculatedColumn> { new DataCalculatedColumn { Name = "Upper", DataType = "System.String", Expression = "Name.ToUpper()" } };
            p.Lookups = new List<DataLookup> { new DataLookup { Name = "Lookup1", FromColumn = "ID", ToColumn = "ID", DataType = typeof(string), DataSource = CsvReader(fileB, DataSchemaSide.A) } };
            p.Properties = new List<ProjectProperty> { new ProjectProperty { Name = "Env", Value = "Test" } };
            p.Assembiles = new List<string>();
            var map = p.SourceData.GetDefaultDataSchema();

            var file = Path.Combine(dir, "p.dsprj");
            var sourceColumns = p.SourceData.GetDefaultDataSchema();
            sourceColumns.Map.Add(new DataSchemaItem("Upper", typeof(string), false, false, true, -1) { Dynamic = true });   // the calculated column as the A pane holds it
            sourceColumns.Map.Add(new DataLookupColumn("Lookup1", "Name", null, false, true, -1).ToDataSchemaItem());   // and the lookup column
            ProjectWriter.Write(file, map, sourceColumns, p.DestData.GetDefaultDataSchema(), null, null);

            var loading = new Loading();
            using (var host = new UiThread())
            {
                var loader = new ProjectLoader(loading, host.Control);
                loader.Load(file);
                Assert.True(loading.Complete.WaitOne(TimeSpan.FromSeconds(60)), "project load did not complete");
                Assert.Null(loading.Error);
                Assert.Equal("RoundTrip", loader.ProjectName);
                Assert.Equal("SyncAtoBIncremental", loader.ProjectSyncOption);
                Assert.False(loader.ProjectIgnoreCase);
                Assert.Equal(fileA, ((CSVFileReader)loader.SourceA).FileName);
                Assert.Equal(fileB, ((CSVFileReader)loader.SourceB).FileName);
                Assert.Equal(map.Map.Select(m => m.ColumnName), loader.Schema.Map.Select(m => m.ColumnName));
                Assert.Equal("Name.ToUpper()", loader.CalculatedColumns.Single().Expression);
                Assert.DoesNotContain(loading.SchemaA.Map, m => m.ColumnName == "Upper");   // not saved twice, so not listed twice
                Assert.Equal(new[] { "Lookup1.ID", "Lookup1.Name" }, loader.Lookups.Single().Columns.Select(c => c.Name));
                Assert.DoesNotContain(loading.SchemaA.Map, m => m.ColumnName == "Lookup1.Name");
                Assert.Equal("Test", loader.Properties.Single(x => x.Name == "Env").Value);
            }
        }

        // Jobs 8 and 9: compare A->B, export the change set, then the checked results are written to B by FCopyData's copy loop.
        [Fact]
        public void CompareThenSync_WritesCheckedChangesToTarget()
        {
            var fileA = Csv("a.csv", "ID,Name", "1,Ann", "2,Bob", "3,Cy");
            var fileB = Csv("b.csv", "ID,Name", "1,Ann", "2,Bobby", "4,Dee");
            var a = CsvReader(fileA, DataSchemaSide.A);
            var b = CsvReader(fileB, DataSchemaSide.B);
            var schema = a.GetDefaultDataSchema();
            schema.Map.First(m => m.ColumnName == "ID").Unique = true;
            foreach (var m in schema.Map) { m.ColumnNameB = m.ColumnNameA; m.ColumnDisplayNameB = m.ColumnDisplayNameA; }
            a.Initialize(schema.Copy(), DataSchemaSide.A);
            b.Initialize(schema.Copy(), DataSchemaSide.B);

            b.EnableAdd = b.EnableUpdate = b.EnableDelete = true;
            var dc = new DataCompare(a, b);
            dc.Compare(a.GetDataTable(), b.GetDataTable(), schema, DataCompareSettings.Default);
            Assert.Single(dc.Missing);   // 3 only in A: add
            Assert.Single(dc.Changed);   // 2 differs: update
            Assert.Single(dc.Added);     // 4 only in B: delete

            // Sync > Export Results (change-set XML): a DataSet file holding the three changes.
            var changeSet = Path.Combine(dir, "Results.xml");
            new DataCompareChangeSetXmlSerializer(dc).WriteXml(changeSet);
            var xml = new System.Xml.XmlDocument();
            xml.Load(changeSet);
            var changes = xml.DocumentElement.ChildNodes.OfType<System.Xml.XmlElement>().Where(e => e.LocalName != "schema").Select(e => e.LocalName).ToList();
            Assert.Equal(4, changes.Count);   // the add, the update (DataChangedKey + DataSourceChanged) and the delete
            Assert.Single(changes, "DataSourceChanged");
            Assert.Single(changes, "DataTargetChanged");

            Belverel.DataSync.Studio.Project.Current.SyncFailOnError = false;
            using (var copy = new FCopyData(new Changes { DataCompare = dc, SyncChanged = true, SyncMissing = true, SyncAdded = true }))
            {
                typeof(FCopyData).GetMethod("RunProject", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(copy, null);
            }

            var rows = File.ReadAllLines(fileB).Skip(1).Select(l => l.Replace("\"", string.Empty)).OrderBy(l => l).ToArray();
            Assert.Equal(new[] { "1,Ann", "2,Bob", "3,Cy" }, rows);
        }

        // CREATE TABLE from the schema map, per engine.
        [Fact]
        public void TableScript_PerEngine()
        {
            var table = new DbSchemaTable { Schema = "dbo", Name = "Orders" };
            table.Columns.Add(new DbSchemaTableColumn { Name = "ID", Type = DbSchemaColumnDataType.Integer, NotNull = true, Identity = true });
            table.Columns.Add(new DbSchemaTableColumn { Name = "Name", Type = DbSchemaColumnDataType.VarString, Length = 50 });
            table.Indexes.Add(new DbSchemaTableColumnIndex { PrimaryKey = true, Type = DbSchemaTableColumnIndexType.Constraint, Columns = { "ID" } });
            var g = new DbSchemaGenerator();

            var sql = g.ScriptTable(DbSchemaGenerator.DbEngineType.SqlClient, table);
            Assert.Contains("CREATE TABLE [dbo].[Orders]", sql);
            Assert.Contains("[ID] int IDENTITY(1, 1) NOT NULL", sql);
            Assert.Contains("[Name] nvarchar(50) NULL", sql);
            Assert.Contains("PRIMARY KEY NONCLUSTERED ([ID])", sql);

            Assert.Contains("\"Name\" varchar(50) NULL", g.ScriptTable(DbSchemaGenerator.DbEngineType.Npgsql, table));
            Assert.Contains("CREATE TABLE `Orders`", g.ScriptTable(DbSchemaGenerator.DbEngineType.MySql, table));
        }

        // A user mapping rule, saved and read back as the Studio does, matches the A/B pair and its action sets B's property.
        [Fact]
        public void MappingRule_SavedRuleMatchesAndApplies()
        {
            var a = CsvReader(Csv("a.csv", "ID,Name", "1,Ann"), DataSchemaSide.A);
            var b = CsvReader(Csv("b.csv", "ID,Name"), DataSchemaSide.B);
            var rule = new MappingRule { Name = "csv to csv" };
            rule.Conditions.Add(new MappingCondition { Target = MappingTarget.DataSourceA, Operation = MappingOperator.Equal, Value = typeof(CSVFileReader).FullName });
            rule.Conditions.Add(new MappingCondition { Target = MappingTarget.DataSourceB, Operation = MappingOperator.DatasourceProperty, Property = "CsvSeperator", Value = "," });
            rule.Conditions.Add(new MappingCondition { Target = MappingTarget.DataSourceA, Operation = MappingOperator.SchemaContains, Value = "Name" });   // a column condition as Create Mapping Rule writes it
            rule.Actions.Add(new MappingAction { Target = MappingTarget.DataSourceB, Operation = MappingActionOperator.DatasourceProperty, Property = "CsvSeperator", Value = ";" });
            foreach (var item in a.GetDefaultDataSchema().Map) rule.DataSourceMap.Map.Add(item);

            var file = Path.Combine(dir, "MappingRules.User.xml");
            using (var w = new System.Xml.XmlTextWriter(file, System.Text.Encoding.UTF8) { Formatting = System.Xml.Formatting.Indented }) MappingRuleSerializer.ToXml(new List<MappingRule> { rule }, w);
            ICollection<MappingRule> rules;
            using (var r = System.Xml.XmlReader.Create(file)) rules = MappingRuleSerializer.FromXml(r);

            var loaded = rules.Single();
            Assert.Equal(2, loaded.DataSourceMap.Map.Count);
            Assert.True(loaded.IsMatch(a, b));
            Assert.False(loaded.IsMatch(new Belverel.DataSync.Providers.Static.StaticDataSourceReader(), b));
            foreach (MappingAction action in loaded.Actions)
                MappingRuleHelper.ApplyAction(action, a, b, new List<DataCalculatedColumn>(), (n, v) => { });
            Assert.Equal(";", ((CSVFileReader)b).CsvSeperator);
        }

        // Dynamic Columns > Build compiles the Studio's default code against the providers; a slip is reported as an error.
        [Fact]
        public void DynamicColumns_BuildReportsErrors()
        {
            var a = CsvReader(Csv("a.csv", "ID,Name", "1,Ann"), DataSchemaSide.A);
            var schema = a.GetDefaultDataSchema();
            string code;
            using (var s = typeof(Project).Assembly.GetManifestResourceStream("Belverel.DataSync.Studio.DefaultCode-cs.resource"))
            using (var r = new StreamReader(s)) code = r.ReadToEnd();
            Engine.DataTransform.ValidateTransformCodeOptions Options(string c) => new Engine.DataTransform.ValidateTransformCodeOptions { Properties = new List<ProjectProperty>(), SourceSchema = schema, TargetSchema = schema, CalculatedColumns = new List<DataCalculatedColumn>(), Lookups = new List<DataLookup>(), ReaderA = a, TransformCode = c };

            var ok = Engine.DataTransform.ValidateTransformCode(Options(code.Replace("// public string FullName", "public string Upper => Name.ToUpper(); // ")));
            Assert.True(ok.Valid, string.Join("; ", ok.Errors.Select(e => e.ToString())));
            var bad = Engine.DataTransform.ValidateTransformCode(Options(code.Replace("// public string FullName", "public string Broken => NoSuchColumn; // ")));
            Assert.False(bad.Valid);
            Assert.NotEmpty(bad.Errors);
        }

        // Tools > Create Sqlite Database Table makes B from A's schema (the calls ActionCreateSqliteDatabase makes), and B then reads that schema.
        [Fact]
        public void CreateTarget_SqliteTableFromSourceSchema()
        {
            var a = CsvReader(Csv("a.csv", "ID,Name", "1,Ann"), DataSchemaSide.A);
            var schema = a.GetDefaultDataSchema();
            schema.Map.First(m => m.ColumnName == "ID").Unique = true;
            var b = new Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader { ConnectionString = $"Data Source=\"{Path.Combine(dir, "b.sqlite")}\"" };
            b.ExecuteNonQuery(b.GetTableScript(schema, "People"));
            b.SourceTable = "People";
            Assert.Equal(new[] { "ID", "Name" }, b.GetDefaultDataSchema().Map.Select(m => m.ColumnNameB ?? m.ColumnName).ToArray());
        }

        // The MySQL table script runs on MariaDB (127.0.0.1:3306, root over the local socket; own database, dropped after).
        [Fact]
        public void TableScript_RunsOnMariaDb()
        {
            var table = new DbSchemaTable { Name = "Orders" };
            table.Columns.Add(new DbSchemaTableColumn { Name = "ID", Type = DbSchemaColumnDataType.Integer, NotNull = true, Identity = true });
            table.Columns.Add(new DbSchemaTableColumn { Name = "Name", Type = DbSchemaColumnDataType.VarString, Length = 50 });
            table.Indexes.Add(new DbSchemaTableColumnIndex { PrimaryKey = true, Type = DbSchemaTableColumnIndexType.Constraint, Columns = { "ID" } });
            var db = "studio_tests_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var cn = new MySqlConnector.MySqlConnection("Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root"))
            {
                cn.Open();
                void Run(string sql) { using (var cmd = new MySqlConnector.MySqlCommand(sql, cn)) cmd.ExecuteNonQuery(); }
                Run($"CREATE DATABASE `{db}`");
                try
                {
                    cn.ChangeDatabase(db);
                    Run(new DbSchemaGenerator().ScriptTable(DbSchemaGenerator.DbEngineType.MySql, table));
                    Run("INSERT INTO `Orders` (`Name`) VALUES ('Ann'), ('Bob')");
                    using (var cmd = new MySqlConnector.MySqlCommand("SELECT MAX(`ID`) FROM `Orders`", cn))
                        Assert.Equal(2, Convert.ToInt32(cmd.ExecuteScalar()));

                    // A text key, as Script Create Table makes it from a string key column.
                    var codes = new DbSchemaTable { Name = "Codes" };
                    codes.Columns.Add(new DbSchemaTableColumn { Name = "Code", Type = DbSchemaColumnDataType.Text, Length = -1, PrimaryKey = true });
                    codes.Indexes.Add(new DbSchemaTableColumnIndex { PrimaryKey = true, Type = DbSchemaTableColumnIndexType.Constraint, Columns = { "Code" } });
                    Run(new DbSchemaGenerator().ScriptTable(DbSchemaGenerator.DbEngineType.MySql, codes));
                }
                finally { Run($"DROP DATABASE `{db}`"); }
            }
        }

        // Schema Map > Delete: the row picked by its header is deleted, not the grid's current row (Mono keeps the two apart).
        [Fact]
        public void MapGrid_DeleteRemovesTheRowPickedByItsHeader()
        {
            var dt = new System.Data.DataTable();
            dt.Columns.Add("Name");
            foreach (var n in new[] { "A", "B", "C" }) dt.Rows.Add(n);
            using (var form = new Form())
            {
                var nav = new Belverel.DataSync.Studio.Controls.NavDataGrid { Dock = DockStyle.Fill };
                form.Controls.Add(nav);
                nav.DataGrid.DataSource = dt;
                form.Show();
                nav.DataGrid.CurrentCell = nav.DataGrid.Rows[0].Cells[0];
                nav.DataGrid.ClearSelection();
                nav.DataGrid.Rows[1].Selected = true;
                var bar = (ActiproSoftware.UIStudio.Bar.BarManager)nav.GetType().GetField("barManager1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(nav);
                bar.RaiseCommand(bar.Commands["Navigation.Delete"]);
                Assert.Equal(new[] { "A", "C" }, dt.Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
            }
        }

        // Schema Map: a column or lookup column dropped on a combo cell that is still empty (DBNull) sets the cell.
        [Fact]
        public void MapGrid_DropOnEmptyComboCellSetsIt()
        {
            var dt = new System.Data.DataTable();
            dt.Columns.Add("Dest Column");
            dt.Rows.Add(DBNull.Value);
            dt.Rows.Add(DBNull.Value);
            var lookup = new DataLookupColumn("L", "Code", null, false, true, -1);
            using (var form = new Form())
            {
                var nav = new Belverel.DataSync.Studio.Controls.NavDataGrid { Dock = DockStyle.Fill };
                form.Controls.Add(nav);
                nav.DataGrid.AutoGenerateColumns = false;
                var combo = new DataGridViewComboBoxColumn { DataPropertyName = "Dest Column" };
                combo.Items.AddRange("Name", lookup.Name);
                nav.DataGrid.Columns.Add(combo);
                nav.DataGrid.DataSource = dt;
                form.Show();
                var drop = nav.GetType().GetMethod("DataGrid_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance);
                for (var row = 0; row < 2; row++)
                {
                    var at = nav.DataGrid.PointToScreen(nav.DataGrid.GetCellDisplayRectangle(0, row, true).Location + new System.Drawing.Size(5, 5));
                    var data = new DataObject(row == 0 ? (object)new DataSchemaItem("Name", typeof(string), false, false, true, -1) : lookup);
                    drop.Invoke(nav, new object[] { nav.DataGrid, new DragEventArgs(data, 0, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.Copy) });
                }
                Assert.Equal(new[] { "Name", "L.Code" }, dt.Rows.Cast<System.Data.DataRow>().Select(r => r[0] as string));
            }
        }

        // Create Sql Table: the database page enables Finish once a database is picked and a table named, not before;
        // the server page with no server offers neither Next nor Finish (Finish closed the wizard as done).
        [Fact]
        public void CreateSqlTable_NextAndFinishNeedTheirInput()
        {
            Control Field(object o, string name) => (Control)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
            using (var sheet = new Belverel.DataSync.Wizard.WizardSheet())
            {
                var page = new Belverel.DataSync.Studio.Wizards.CreateSqlTable.Pages.SqlPageDatabase();
                sheet.Controls.Add(page);
                var list = (ComboBox)Field(page, "listDatabases");
                list.Items.Add("Sales");
                list.SelectedIndex = 0;
                Assert.False(Field(sheet, "btnFinish").Enabled);
                Field(page, "textTableName").Text = "Orders";
                Assert.True(Field(sheet, "btnFinish").Enabled);
            }
            using (var sheet = new Belverel.DataSync.Wizard.WizardSheet())
            {
                var page = new Belverel.DataSync.Studio.Wizards.CreateSqlTable.Pages.SqlPageServer();
                sheet.Controls.Add(page);
                Field(page, "listServers").Text = "db1";
                Field(page, "listServers").Text = "";
                Assert.False(Field(sheet, "btnFinish").Enabled || Field(sheet, "btnNext").Enabled);
            }
        }

        // The Connect dialog lists the readers found beside the Studio by their ProviderInfo, grouped.
        [Fact]
        public void Connect_ListsProvidersByGroup()
        {
            var fileSystem = ProviderRepository.ProviderList["FileSystem"].Select(p => p.Name).ToList();
            Assert.Contains("Files", fileSystem);
            Assert.Contains("CSV File", fileSystem);
            Assert.Contains(ProviderRepository.ProviderList["Xml"], p => p.TypeName.StartsWith(typeof(Belverel.DataSync.Providers.XmlDataSet.XmlDataSetSourceReader).FullName + ", "));
        }

        // Connect dialog: Connect on a provider whose settings don't validate (CSV File with no file) says so, as with no provider picked.
        [Fact]
        public void Connect_SaysWhenTheSettingsDoNotValidate()
        {
            using (var frm = new FConnect2())
            {
                frm.Show();
                var tree = frm.Controls.OfType<TreeView>().Single();
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).First(n => n.Text == "CSV File");
                Form box = null;
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != frm && f.Visible && f.Text == frm.Text);
                    if (box != null) { timer.Stop(); box.Close(); }
                };
                timer.Start();
                frm.Controls.OfType<Button>().First(b => b.Text == "Connect").PerformClick();
                timer.Stop();
                Assert.NotNull(box);
                Assert.True(frm.Visible);
            }
        }

        // Data Target (B): a CSV file that is gone shows its error in the panel and raises no DataSourceLoaded, so no map is built from a missing schema.
        [Fact]
        public void ConnectMissingFile_ShowsErrorAndLoadsNothing()
        {
            using (var form = new Form())
            {
                var panel = new Belverel.DataSync.Studio.Controls.SelectDataSource(null, null, DataSchemaSide.B) { Dock = DockStyle.Fill };
                form.Controls.Add(panel);
                form.Show();
                var loaded = false;
                panel.DataSourceLoaded += (s, e) => loaded = true;
                panel.OpenDataSource(CsvReader(Path.Combine(dir, "gone.csv"), DataSchemaSide.B), false);
                Assert.False(loaded);
                Assert.Equal("CSV File not found.", ((Label)panel.GetType().GetField("labelError", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel)).Text);
            }
        }

        // File > Install Data Connector unzips a local connector into the connector folder; a reinstall moves the old one aside.
        [Fact]
        public void InstallConnector_FromLocalZip()
        {
            var src = Path.Combine(dir, "src", "Acme");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "Acme.Provider.dll.txt"), "x");
            var zip = Path.Combine(dir, "Acme.zip");
            System.IO.Compression.ZipFile.CreateFromDirectory(src, zip, System.IO.Compression.CompressionLevel.Fastest, true);
            var connectors = Path.Combine(dir, "Connectors");
            var old = Environment.GetEnvironmentVariable("Connectors");
            Environment.SetEnvironmentVariable("Connectors", connectors);
            try
            {
                var install = typeof(ActionFileInstallDataConnector).GetMethod("InstallConnector", BindingFlags.NonPublic | BindingFlags.Instance);
                install.Invoke(new ActionFileInstallDataConnector(), new object[] { zip });
                Assert.True(File.Exists(Path.Combine(connectors, "Acme", "Acme.Provider.dll.txt")));
                install.Invoke(new ActionFileInstallDataConnector(), new object[] { zip });
                Assert.True(File.Exists(Path.Combine(connectors, "__Acme", "Acme.Provider.dll.txt")));
                Assert.True(File.Exists(Path.Combine(connectors, "Acme", "Acme.Provider.dll.txt")));
            }
            finally { Environment.SetEnvironmentVariable("Connectors", old); }
        }

        // Tools > Create SharePoint List: ActionCreateSharePointList, its dialog given the library connection and a list name, makes a
        // SharePoint Online list (stand-in on 127.0.0.1) from A's schema, loads it as B and maps each column to its own name.
        [Fact]
        public void CreateTarget_SharePointListFromSourceSchema()
        {
            using (var standIn = new Belverel.ServiceStandIns.SharePointListStandIn("token-1"))
            using (var host = new UiThread())
            {
                var registry = Directory.CreateDirectory(Path.Combine(dir, "registry")).FullName;
                File.WriteAllText(Path.Combine(registry, "SPO.xml"), "<dataSource key=\"SPO\" type=\"Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline\">" +
                    $"<parameter name=\"SharePointUrl\" value=\"{standIn.SiteUrl("team")}\" /><parameter name=\"OAuth_Mode\" value=\"CustomOAuth\" />" +
                    $"<parameter name=\"OAuth_AccessToken\" value=\"token-1\" /><parameter name=\"OAuth_TokenExpires\" value=\"{DateTime.UtcNow.AddHours(1):o}\" /></dataSource>");
                var old = Environment.GetEnvironmentVariable("ConnectionRegistry");
                Environment.SetEnvironmentVariable("ConnectionRegistry", registry);
                try
                {
                    Project.Current.ConnectionRegistry = new Belverel.DataSync.ConnectionRegistry.ConnectionRegistryProvider(new Belverel.DataSync.ConnectionRegistry.ConnectionRegistryFileSystemProvider());
                    Project.Current.SourceData = CsvReader(Csv("a.csv", "Code"), DataSchemaSide.A);
                    var schema = new DataSchema();
                    schema.Map.Add(new DataSchemaItem("Code", "Code", null, typeof(string), true, false, false, 50));
                    schema.Map.Add(new DataSchemaItem("Order Total", "Order Total", null, typeof(decimal), false, false, true, -1));
                    var ui = new UiAnswers();
                    ui.Answers["get_MainForm"] = host.Control;
                    ui.Answers["GetDataSchema"] = schema;
                    ui.Answers["GetSecurityService"] = new DefaultSecurityService();
                    host.Control.Invoke(new Action(() =>
                    {
                        // Fills the modal dialog once it is open, as a user would: the connection (which sets the site), the list name, OK.
                        var timer = new System.Windows.Forms.Timer { Interval = 100 };
                        timer.Tick += (s, e) =>
                        {
                            var frm = Application.OpenForms.OfType<FCreateSharePointList>().FirstOrDefault();
                            if (frm == null) return;
                            timer.Stop();
                            ((ComboBox)typeof(FCreateSharePointList).GetField("listConnections", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm)).SelectedIndex = 1;
                            ((TextBox)typeof(FCreateSharePointList).GetField("textListName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm)).Text = "Orders";
                            frm.DialogResult = DialogResult.OK;
                        };
                        timer.Start();
                        new ActionCreateSharePointList().ExecuteAppAction((IUIContext)ui.GetTransparentProxy());
                        timer.Dispose();
                    }));

                    var fields = standIn.Fields("team", "Orders");
                    Assert.Equal("Title", fields["Code"]);
                    Assert.Equal("Order_x0020_Total", fields["Order Total"]);
                    var b = ui.Calls["LoadDataDestination"][0];
                    Assert.Equal("Orders", b.GetType().GetProperty("ListName").GetValue(b));
                    Assert.Equal(new[] { "Code", "Order Total" }, ((DataSchema)ui.Calls["LoadMap"][0]).Map.Select(m => m.ColumnNameB));
                }
                finally { Environment.SetEnvironmentVariable("ConnectionRegistry", old); }
            }
        }

        // Connection Library on a MariaDB (MySqlConnector) connection: MySqlConnector refuses restrictions on "Views", and the
        // Tables / Views nodes still list the database's own table and view, in that database (not MySQL's catalog 'def',
        // which the Connect dialog would put in the connection string).
        [Fact]
        public void ConnectionLibrary_MariaDbListsTablesAndViews()
        {
            WithMariaDb("CREATE TABLE Orders (ID int PRIMARY KEY, Name varchar(20)); CREATE VIEW OrderNames AS SELECT Name FROM Orders", cs =>
            {
                var schema = new AdoDbSqlSchemaProvider("MySqlConnector", MySqlConnector.MySqlConnectorFactory.Instance, cs, null);
                var database = schema.LoadDatabases().Single();
                Assert.Contains(schema.LoadTables(database), t => t.Name == "Orders" && t.DatabaseName == database.Name);
                Assert.Contains(schema.LoadViews(database), v => v.Name == "OrderNames" && v.DatabaseName == database.Name);
            });
        }

        // SQL Query Tool opened from a MariaDB library connection (saved quotes " and marker ?): a grid edit is written with the provider's ` quotes.
        [Fact]
        public void SqlQueryTool_RowEditOnMariaDb()
        {
            WithMariaDb("CREATE TABLE Orders (ID int PRIMARY KEY, Name varchar(20)); INSERT INTO Orders VALUES (1, 'Ann')", cs =>
            {
                var ui = new UiCapture();
                new ActionToolsSqlQueryTool { ConnectorDataType = typeof(MariaDbReader).AssemblyQualifiedName, ProviderName = "MySqlConnector", ConnectionString = cs, StartQuoteChar = "\"", EndQuoteChar = "\"", ParameterMarker = "?" }
                    .ExecuteAppAction((IUIContext)ui.GetTransparentProxy());
                var factory = (AdoDbProviderFactory)ui.Args[0];
                var set = new GenericClientDataSet(factory, cs, (string)ui.Args[2], (string)ui.Args[3], (string)ui.Args[4]);
                using (var cn = factory.GetConnection(cs)) { cn.Open(); set.Execute(cn, "SELECT * FROM Orders"); }
                set.Table.Rows[0]["Name"] = "Bob";
                using (var cn = factory.GetConnection(cs))
                using (var cmd = factory.CreateCommand("SELECT Name FROM Orders WHERE ID = 1", cn)) { cn.Open(); Assert.Equal("Bob", cmd.ExecuteScalar()); }
            });
        }

        // SQL Query Tool on a table with no key: deleting ('A', 'Ann') leaves (NULL, 'Ann'), which the row's columns do not match.
        [Fact]
        public void SqlQueryTool_DeleteKeepsRowsWithNull()
        {
            WithMariaDb("CREATE TABLE Codes (Code varchar(5), Name varchar(20)); INSERT INTO Codes VALUES ('A', 'Ann'), (NULL, 'Ann')", cs =>
            {
                var factory = new AdoDbProviderFactory("MySqlConnector", MySqlConnector.MySqlConnectorFactory.Instance);
                var set = new GenericClientDataSet(factory, cs, factory.QuotePrefix(), factory.QuoteSuffix(), factory.ParameterMarkerFormat());
                using (var cn = factory.GetConnection(cs)) { cn.Open(); set.Execute(cn, "SELECT * FROM Codes"); }
                set.Table.Select("Code = 'A'")[0].Delete();
                using (var cn = factory.GetConnection(cs))
                using (var cmd = factory.CreateCommand("SELECT COUNT(*) FROM Codes WHERE Code IS NULL", cn)) { cn.Open(); Assert.Equal(1L, Convert.ToInt64(cmd.ExecuteScalar())); }
            });
        }

        // SQL Query Tool: a batch that starts with USE runs the statements after it too (they were dropped).
        [Fact]
        public void SqlQueryTool_UseBatchRunsTheRest()
        {
            WithMariaDb("CREATE TABLE Orders (ID int PRIMARY KEY)", cs =>
            {
                var factory = new AdoDbProviderFactory("MySqlConnector", MySqlConnector.MySqlConnectorFactory.Instance);
                using (var w = new QueryWindow(factory, cs, "`", "`", "?"))
                    typeof(QueryWindow).GetMethod("OnExecute", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { new[] { "USE " + new MySqlConnector.MySqlConnectionStringBuilder(cs).Database + ";\r\nINSERT INTO Orders VALUES (1);" } });
                using (var cn = factory.GetConnection(cs))
                using (var cmd = factory.CreateCommand("SELECT COUNT(*) FROM Orders", cn)) { cn.Open(); Assert.Equal(1L, Convert.ToInt64(cmd.ExecuteScalar())); }
            });
        }

        // Tools > Create Data Provider VS Project: the Template folder beside the exe becomes a project named after the assembly.
        [Fact]
        public void CreateDataProviderProject_FromTemplate()
        {
            var copy = typeof(ActionCreateDataProviderVSProject).GetMethod("CopySourceFiles", BindingFlags.NonPublic | BindingFlags.Instance);
            copy.Invoke(new ActionCreateDataProviderVSProject(), new object[] { Path.Combine(Global.Instance.ApplicationDirectory, "Template"), dir, "Acme.Sync" });
            var reader = File.ReadAllText(Path.Combine(dir, "SyncDataSourceReader.cs"));
            Assert.Contains("namespace Acme.Sync", reader);
            Assert.Contains("class SyncDataSourceReader : DataReaderProviderBase", reader);
            var project = File.ReadAllText(Path.Combine(dir, "Acme.Sync.csproj"));
            Assert.Contains("<AssemblyName>Acme.Sync</AssemblyName>", project);
            Assert.Contains("<HintPath>" + Path.Combine(Global.Instance.ApplicationDirectory, "Belverel.DataSync.dll") + "</HintPath>", project);
        }

        // Preview > Export Xml DataSet writes a file that a DataSet (and so the Xml DataSet reader) reads back.
        [Fact]
        public void ExportXmlDataSet_ReadsBack()
        {
            var a = CsvReader(Csv("a.csv", "ID,Name", "1,Ann", "2,Bob"), DataSchemaSide.A);
            var schema = a.GetDefaultDataSchema();
            a.Initialize(schema, DataSchemaSide.A);
            var file = Path.Combine(dir, "export.xml");
            a.GetDataTable().WriteXml(file);
            var ds = new System.Data.DataSet();
            ds.ReadXml(file, System.Data.XmlReadMode.ReadSchema);
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            Assert.Equal("Bob", ds.Tables[0].Rows[1]["Name"]);
        }

        // An SQLite REAL column (a Single in Mono.Data.Sqlite's schema table) is mapped and read as a Double, without loss.
        [Fact]
        public void SqliteSource_RealColumnKeepsFractions()
        {
            var r = new Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader { ConnectionString = $"Data Source=\"{Path.Combine(dir, "s.sqlite")}\"", SourceTable = "T" };
            r.ExecuteNonQuery("CREATE TABLE T(ID integer primary key, Price real)");
            r.ExecuteNonQuery("INSERT INTO T VALUES (1, 1.23456789)");
            var schema = r.GetDefaultDataSchema();
            Assert.Equal(typeof(double), schema.Map.First(m => m.ColumnName == "Price").DataType);
            r.Initialize(schema, DataSchemaSide.A);
            Assert.Equal(1.23456789, r.GetDataTable().Rows[0]["Price"]);
        }

        // Tools > Create Excel Sheet / Create Access Table, the Access and OLE DB readers and the library's OLE DB browse need
        // Windows' OLE DB: here they stop with PlatformNotSupportedException before an OleDbConnection exists (Mono's throws
        // NotImplementedException, and again from its finalizer, which ends the Studio).
        [Fact]
        public void OleDbJobs_StopWithPlatformNotSupported()
        {
            var excel = typeof(ActionCreateExcelSheet).GetNestedType("ExcelHelper", BindingFlags.NonPublic);
            var e = Assert.Throws<TargetInvocationException>(() => excel.GetMethod("CreateExcelFile").Invoke(Activator.CreateInstance(excel), new object[] { Path.Combine(dir, "x.xlsx"), null }));
            Assert.IsType<PlatformNotSupportedException>(e.InnerException);
            var access = new Belverel.DataSync.Studio.Wizards.CreateAccessDatabase.AccessDatabaseHelper();
            Assert.Throws<PlatformNotSupportedException>(() => access.ExecuteNonQuery(access.GetConnectionString(Path.Combine(dir, "x.accdb")), "CREATE TABLE T (ID INTEGER)"));
            Assert.Throws<PlatformNotSupportedException>(() => new Belverel.DataSync.Providers.Access.AccessDataSourceReader { FileName = Path.Combine(dir, "x.accdb"), SourceTable = "[T]" }.GetDefaultDataSchema());
            Assert.Throws<PlatformNotSupportedException>(() => new Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader { ConnectionString = new DataSyncSqlConnectionString(null, "Provider=SQLOLEDB;Data Source=127.0.0.1"), SourceTable = "T" }.GetDefaultDataSchema());
            Assert.Throws<PlatformNotSupportedException>(() => new DatabaseSchema.SqlSchemaNavigator.SqlServerSchemaOleDbProvider("Provider=SQLOLEDB;Data Source=127.0.0.1"));
        }

        // Connection Library at start: an OLE DB connection with no description gets its server/catalog tooltip.
        [Fact]
        public void ConnectionLibrary_OleDbConnectionTooltip()
        {
            var item = new ConnectionRegistryItem { DataType = "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers" };
            item.Parameters.Add(new ProviderParameter("ConnectionString", "Provider=SQLOLEDB;Data Source=db1;Initial Catalog=Sales"));
            using (var control = new Belverel.DataSync.Studio.ServerExplorer.ServerExplorerControl())
                Assert.Equal("db1/Sales", control.GetType().GetMethod("GetProviderToolTip", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { item }));
        }

        // Add Calculated Column with no name: after "Enter a column name." the dialog is still open with what was typed; OK then closes it.
        [Fact]
        public void Dialog_StaysOpenAfterItsWarning()
        {
            using (var f = new FCalculatedColumn { CalculatedColumnExpression = "Name.ToUpper()" })
            using (var steps = new System.Windows.Forms.Timer { Interval = 300 })
            using (var closer = new System.Windows.Forms.Timer { Interval = 300 })   // Mono's timers do not tick again inside their own tick
            {
                var step = 0;
                var openAfterWarning = false;
                closer.Tick += (s, e) => { foreach (var box in Application.OpenForms.Cast<Form>().Where(x => x != f && x.Text == f.Text).ToList()) box.Close(); };
                steps.Tick += (s, e) =>
                {
                    switch (++step)
                    {
                        case 1: f.AcceptButton.PerformClick(); break;   // returns once the closer has closed the warning
                        case 2: openAfterWarning = f.Visible && f.CalculatedColumnExpression == "Name.ToUpper()"; f.CalculatedColumnName = "Upper"; f.AcceptButton.PerformClick(); break;
                        default: f.Close(); break;
                    }
                };
                closer.Start();
                steps.Start();
                var result = f.ShowDialog();
                Assert.True(openAfterWarning);
                Assert.Equal(DialogResult.OK, result);
            }
        }

        /// <summary>
        /// Runs body with the connection string of a new MariaDB database (root over the local socket) holding the given SQL; dropped after.
        /// </summary>
        private static void WithMariaDb(string sql, Action<string> body)
        {
            var db = "studio_tests_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var cs = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root";
            using (var cn = new MySqlConnector.MySqlConnection(cs))
            {
                cn.Open();
                void Run(string text) { using (var cmd = new MySqlConnector.MySqlCommand(text, cn)) cmd.ExecuteNonQuery(); }
                Run($"CREATE DATABASE `{db}`");
                try
                {
                    cn.ChangeDatabase(db);
                    Run(sql);
                    body(cs + ";Database=" + db);
                }
                finally { Run($"DROP DATABASE `{db}`"); }
            }
        }

        /// <summary>The library's ADO.NET reader with MySqlConnector's factory (the Studio registers it in its App.config).</summary>
        public class MariaDbReader : AdoDataSourceReader
        {
            public override AdoDbProviderFactory GetProviderFactory(string providerInvariantName) => new AdoDbProviderFactory(providerInvariantName, MySqlConnector.MySqlConnectorFactory.Instance);
        }

        /// <summary>The window side of the actions: records the SQL Query Tool it is asked to show.</summary>
        private class UiCapture : System.Runtime.Remoting.Proxies.RealProxy
        {
            public object[] Args;

            public UiCapture() : base(typeof(IUIContext)) { }

            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                if (call.MethodName == "DisplaySqlQueryTool") Args = call.Args;
                return new System.Runtime.Remoting.Messaging.ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>The window side of an action: answers calls by member name from Answers, and records each call's arguments.</summary>
        private class UiAnswers : System.Runtime.Remoting.Proxies.RealProxy
        {
            public readonly Dictionary<string, object> Answers = new Dictionary<string, object>();
            public readonly Dictionary<string, object[]> Calls = new Dictionary<string, object[]>();

            public UiAnswers() : base(typeof(IUIContext)) { }

            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                Calls[call.MethodName] = call.Args;
                Answers.TryGetValue(call.MethodName, out var result);
                return new System.Runtime.Remoting.Messaging.ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private class Changes : ISyncChanges
        {
            public DataCompare DataCompare { get; set; }
            public ProjectAutomationBase Automation => null;
            public bool SyncChanged { get; set; }
            public bool SyncAdded { get; set; }
            public bool SyncMissing { get; set; }
        }

        private class Loading : IProjectLoading
        {
            public readonly ManualResetEvent Complete = new ManualResetEvent(false);
            public Exception Error;
            public DataSchema SchemaA;
            public void DoOuvviSignIn(ProjectLoader loader, string source, Control callback) { }
            public void ProjectLoadStart(ProjectLoader loader) { }
            public void ProjectDatasourceALoading(ProjectLoader loader) { }
            public void ProjectDatasourceBLoading(ProjectLoader loader) { }
            public void ProjectDatasourceALoaded(ProjectLoader loader, IDataSourceReader reader, DataSchema defaultSchema, Exception e) { Error = Error ?? e; SchemaA = defaultSchema; }
            public void ProjectDatasourceBLoaded(ProjectLoader loader, IDataSourceReader reader, DataSchema defaultSchema, Exception e) { Error = Error ?? e; }
            public void ProjectLoadMap(ProjectLoader loader) { }
            public void ProjectLoadComplete(ProjectLoader loader) { Complete.Set(); }
        }

        /// <summary>
        /// A control with a message loop on its own thread, for the loader's Invoke calls.
        /// </summary>
        private sealed class UiThread : IDisposable
        {
            public Control Control;
            private readonly Thread thread;

            public UiThread()
            {
                var ready = new ManualResetEvent(false);
                thread = new Thread(() =>
                {
                    var form = new Form { ShowInTaskbar = false, Opacity = 0 };
                    Control = form;
                    form.Load += (s, e) => ready.Set();
                    Application.Run(form);
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne(TimeSpan.FromSeconds(30));
            }

            public void Dispose()
            {
                Control.Invoke(new Action(() => ((Form)Control).Close()));
                thread.Join(TimeSpan.FromSeconds(10));
            }
        }
    }
}
