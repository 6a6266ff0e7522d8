using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Belverel.DataSync.ConnectionRegistry;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Providers;
using Xunit;

namespace Belverel.DataSync.Tests
{
    /// <summary>One test per job of the core engine, each started where the program starts it.</summary>
    public class JobTests
    {
        public JobTests()
        {
            TestEnvironment.Init();
        }

        internal static (DataTableStore a, DataTableStore b, DataCompare compare) Compare(SynchronisationProject project, DataCompareSettings settings = null)
        {
            project.SourceData.Initialize(project.Map.Copy(), DataSchemaSide.A);
            project.DestData.Initialize(project.Map.Copy(), DataSchemaSide.B);
            var a = project.SourceData.GetDataTable();
            var b = project.DestData.GetDataTable();
            var compare = new DataCompare(project.SourceData, project.DestData);
            compare.Compare(a, b, project.Map.Copy(), settings ?? DataCompareSettings.Default);
            return (a, b, compare);
        }

        [Fact]
        public void OpenProject_CreatesDataSourcesAndInitialisesThemInOrder()
        {
            var project = Projects.Open(Projects.Project(Projects.Rows((1, "Alice")), Projects.Rows()));

            var source = Assert.IsType<MemoryReader>(project.SourceData);
            var target = Assert.IsType<MemoryReader>(project.DestData);
            Assert.Equal(new[] { "TokenStore", "Security", "ValueStore", "Properties", "Parameters:ProjectFileName,Table", "Xml" }, source.Calls);
            Assert.Equal(DataSchemaSide.Source, source.Side);
            Assert.Equal(DataSchemaSide.Destination, target.Side);
            Assert.True(target.EnableDelete);
            Assert.Equal(new[] { "ID", "Name" }, project.Map.Map.Select(m => m.ColumnName));
            Assert.Equal("Acme", project.GetProjectProperty("Customer"));
            // no OverrideSSLCheck attribute: server certificates are still checked
            Assert.False(project.OverrideSSLCheck);
            Assert.Null(System.Net.ServicePointManager.ServerCertificateValidationCallback);
        }

        [Fact]
        public void Compare_FindsRowsToAddUpdateAndDeleteByKey()
        {
            var project = Projects.Open(Projects.Project(
                Projects.Rows((1, "Alice"), (2, "Bob"), (3, "Carol")),
                Projects.Rows((2, "Robert"), (3, "Carol"), (4, "Dave"))));

            var (_, _, compare) = Compare(project);

            Assert.Equal(new object[] { 1 }, compare.Missing.Select(i => i.Key));
            Assert.Equal(new object[] { 2 }, compare.Changed.Select(i => i.Key));
            Assert.Equal(new object[] { 4 }, compare.Added.Select(i => i.Key));
            var change = Assert.Single(compare.Changed[0].Row);
            Assert.Equal("Name", change.ColumnName);
            Assert.Equal("Robert", change.BeforeColumnValue);
            Assert.Equal("Bob", change.AfterColumnValue);
        }

        [Fact]
        public void Apply_LicenceCheckRefusesTheWriteOnThisMachine()
        {
            var project = Projects.Open(Projects.Project(Projects.Rows((1, "Alice")), Projects.Rows()));
            var log = new TestLog();
            var operation = new SynchronisationOperation { Log = log, SyncStaus = log };

            var ex = Assert.Throws<ApplicationException>(() => operation.Execute(project));

            Assert.StartsWith("Synchronisation Terminated", ex.Message);
            Assert.Empty(((MemoryReader)project.DestData).Writer.Added);
        }

        [Fact]
        public void Apply_WriterReceivesTheCompareResult()
        {
            var project = Projects.Open(Projects.Project(
                Projects.Rows((1, "Alice"), (2, "Bob")),
                Projects.Rows((2, "Robert"), (4, "Dave"))));
            var (_, _, compare) = Compare(project);

            var writer = (MemoryWriter)project.DestData.GetWriter();
            writer.DataCompare = compare;
            writer.Execute(compare.Missing, compare.Changed, compare.Added, project.DestData, new TestLog());

            var added = Assert.Single(writer.Added);
            Assert.Equal(1, added["ID"]);
            Assert.Equal("Alice", added["Name"]);
            var updated = Assert.Single(writer.Updated);
            Assert.Equal("Bob", updated["Name"]);
            Assert.Equal(new object[] { 4 }, writer.Deleted);
        }

        [Fact]
        public void DynamicColumns_CalculatedColumnFilterAndLookupAreApplied()
        {
            var lookup = @"<Lookups><Lookup Name=""Dept"" FromColumn=""ID"" FromColumnDisplayName=""ID"" ToColumn=""ID"" ToColumnDisplayName=""ID"" DataType=""System.Int32"">
                <DataSource Type=""" + Projects.ReaderType + @"""><InitializationData>" + Projects.Rows((2, "Sales"), (3, "Support")) + @"</InitializationData></DataSource></Lookup></Lookups>
                <CalculatedColumns><CalculatedColumn Name=""Upper"" DataType=""System.String"">Name.ToUpper()</CalculatedColumn></CalculatedColumns>
                <FilterExpression>ID &gt; 1</FilterExpression>";
            var xml = Projects.Project(Projects.Rows((1, "Alice"), (2, "Bob"), (3, "Carol")), Projects.Rows(), sourceExtra: lookup)
                .Replace("</DataSourceMap>",
                    @"<Map ColumnName=""Upper"" ColumnNameA=""Upper"" ColumnNameB=""Name2"" ColumnDisplayNameA=""Upper"" ColumnDisplayNameB=""Name2"" DataType=""System.String"" AllowNull=""true"" Dynamic=""true"" />
                      <Map ColumnName=""Dept.Name"" ColumnNameA=""Dept.Name"" ColumnNameB=""Dept"" ColumnDisplayNameA=""Dept.Name"" ColumnDisplayNameB=""Dept"" DataType=""System.String"" AllowNull=""true"" Lookup=""true"" LookupName=""Dept"" LookupColumnName=""Name"" />
                    </DataSourceMap>");
            var project = Projects.Open(xml);
            project.SourceData.Initialize(project.Map.Copy(), DataSchemaSide.A);
            project.DestData.Initialize(project.Map.Copy(), DataSchemaSide.B);

            var table = DataTransform.Transform(new DataTransform.TransformOptions
            {
                Properties = project.Properties,
                TargetSchema = project.Map,
                CalculatedColumns = project.CalculatedColumns,
                Lookups = project.Lookups,
                ReaderA = project.SourceData,
                ReaderB = project.DestData,
                TransformCode = project.SourceTransform,
                ContinueLoad = i => true,
                Runtime = true,
                ValueStoreService = project.ValueStoreService
            }, DataSchemaSide.A);

            var rows = table.Rows.Select(r => (r["ID"], r["Upper"], r["Dept.Name"])).OrderBy(r => (int)r.Item1).ToList();
            Assert.Equal(new[] { ((object)2, (object)"BOB", (object)"Sales"), (3, "CAROL", "Support") }, rows);
        }

        [Fact]
        public void DynamicColumns_TargetColumnWithASpaceInItsNameGetsTheValue()
        {
            var xml = Projects.Project(Projects.Rows((1, "Alice")), Projects.Rows(),
                    sourceExtra: @"<CalculatedColumns><CalculatedColumn Name=""UpperName"" DataType=""System.String"">Name.ToUpper()</CalculatedColumn></CalculatedColumns>")
                .Replace("</DataSourceMap>",
                    @"<Map ColumnName=""Upper Name"" ColumnNameA=""Upper Name"" ColumnNameB=""Upper"" ColumnDisplayNameA=""Upper Name"" ColumnDisplayNameB=""Upper"" DataType=""System.String"" AllowNull=""true"" Dynamic=""true"" />
                    </DataSourceMap>");
            var project = Projects.Open(xml);
            project.SourceData.Initialize(project.Map.Copy(), DataSchemaSide.A);

            var table = DataTransform.Transform(new DataTransform.TransformOptions
            {
                Properties = project.Properties,
                TargetSchema = project.Map,
                CalculatedColumns = project.CalculatedColumns,
                Lookups = project.Lookups,
                ReaderA = project.SourceData,
                ReaderB = project.DestData,
                ContinueLoad = i => true,
                Runtime = true,
                ValueStoreService = project.ValueStoreService
            }, DataSchemaSide.A);

            Assert.Equal("ALICE", Assert.Single(table.Rows)["Upper Name"]);
        }

        [Fact]
        public void DynamicColumns_FunctionsKeepTheirContracts()
        {
            var f = new DataSourceRowInternalBase();

            Assert.Equal("lice", f.MID("Alice", 2, 10));
            Assert.Equal(1, f.NETWORKDAYS(new DateTime(2024, 1, 3), new DateTime(2024, 1, 3)));   // one Wednesday
            Assert.Equal(~12, f.BITWISECOMPLEMENT(12));
        }

        [Fact]
        public void ProjectAutomation_IsCompiledAndItsHooksAreCalled()
        {
            var key = "hooks-" + Guid.NewGuid().ToString("N");
            var code = @"using Belverel.DataSync;
public class ProjectAutomationOverride : Belverel.DataSync.Automation.ProjectAutomationShared
{
    void Add(string hook) { ValueStoreService.SetValue(""KEY"", ValueStoreService.GetValue<string>(""KEY"", """") + hook + "";""); }
    public override void Start() { Add(""Start:"" + DataSourceA.GetType().Name); }
    public override void BeforeCompare(ProjectAutomationLoadResult r) { Add(""BeforeCompare""); }
    public override void AfterCompare(ProjectAutomationCompareResult r) { Add(""AfterCompare:"" + r.HasChanges); }
    public override void End(ProjectAutomationResult r) { Add(""End:"" + r.Success); }
}".Replace("KEY", key);
            var project = Projects.Open(Projects.Project(Projects.Rows((1, "Alice")), Projects.Rows((1, "Alice")),
                projectExtra: "<AutomationSource><![CDATA[" + code + "]]></AutomationSource>"));
            var log = new TestLog();

            new SynchronisationOperation { Log = log, SyncStaus = log }.Execute(project);

            Assert.Equal("Start:MemoryReader;BeforeCompare;AfterCompare:False;End:True;", project.ValueStoreService.GetValue<string>(key));
        }

        [Fact]
        public void HeadlessRun_PrintsJsonLinesAndDeletesTheProject()
        {
            var folder = TestEnvironment.NewFolder();
            var projectFile = Path.Combine(folder, "run.dsprj");
            File.WriteAllText(projectFile, @"<Project Name=""NullRun"" SyncOption=""SyncAtoB"">
  <DataSource Direction=""Source"" Type=""Belverel.DataSync.NullReaderDataSourceProvider, Belverel.DataSync"" />
  <DataSource Direction=""Destination"" Type=""Belverel.DataSync.NullReaderDataSourceProvider, Belverel.DataSync"" EnableDelete=""true"" />
  <DataSourceMap><Map ColumnName=""Id"" ColumnNameA=""Id"" ColumnNameB=""Id"" DataType=""System.Int32"" Unique=""true"" /></DataSourceMap>
</Project>");

            var (exit, output, errors) = RunExecute(folder, projectFile, "42");

            Assert.Equal(0, exit);
            Assert.Equal("", errors);
            Assert.False(File.Exists(projectFile));
            Assert.Contains("{\"severity\":0,\"source\":\"NullRun\",\"message\":\"SynchronizationAgent1Way.Synchronise [No Change]\"", output);

            var usage = RunExecute("only-one-argument");
            Assert.Equal(255, usage.exit); // -1 as a process exit code
            Assert.Contains("USAGE: SnapshotPath ProjectFileName StepID", usage.output);
        }

        [Fact]
        public void HeadlessRun_LoadsAProviderFromBesideTheExe()
        {
            // The Connectors folder under the test's settings folder is empty: the CSV provider must come with the exe.
            var folder = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(folder, "a.csv"), "Id,Name\r\n1,A\r\n");
            File.WriteAllText(Path.Combine(folder, "b.csv"), "Id,Name\r\n1,A\r\n");
            var projectFile = Path.Combine(folder, "csv.dsprj");
            const string csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
            File.WriteAllText(projectFile, $@"<Project Name=""CsvRun"" SyncOption=""SyncAtoB"">
  <DataSource Direction=""Source"" Type=""{csv}""><Initialization><Parameter Name=""FileName"" Value=""{Path.Combine(folder, "a.csv")}"" /></Initialization></DataSource>
  <DataSource Direction=""Destination"" Type=""{csv}""><Initialization><Parameter Name=""FileName"" Value=""{Path.Combine(folder, "b.csv")}"" /></Initialization></DataSource>
  <DataSourceMap><Map ColumnName=""Id"" ColumnNameA=""Id"" ColumnNameB=""Id"" DataType=""System.Int32"" Unique=""true"" /><Map ColumnName=""Name"" ColumnNameA=""Name"" ColumnNameB=""Name"" DataType=""System.String"" /></DataSourceMap>
</Project>");

            var (exit, output, errors) = RunExecute(folder, projectFile, "7");

            Assert.Equal("", errors);
            Assert.Equal(0, exit);
            Assert.Contains("\"source\":\"CsvRun\",\"message\":\"SynchronizationAgent1Way.Synchronise [No Change]\"", output);
        }

        [Fact]
        public void HeadlessRun_ReadsAnAdoNetProjectOnMariaDbThroughMySqlConnector()
        {
            // ProviderName=MySqlConnector is found through the DbProviderFactories entry in the exe's config.
            const string root = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;";
            var db = "i22_ado_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            void Sql(string text)
            {
                using (var cn = new MySqlConnector.MySqlConnection(root)) { cn.Open(); using (var cmd = new MySqlConnector.MySqlCommand(text, cn)) cmd.ExecuteNonQuery(); }
            }
            Sql($"CREATE DATABASE `{db}`; CREATE TABLE `{db}`.a (Id INT PRIMARY KEY, Name VARCHAR(20)); CREATE TABLE `{db}`.b LIKE `{db}`.a; INSERT INTO `{db}`.a VALUES (1,'A'); INSERT INTO `{db}`.b VALUES (1,'A');");
            try
            {
                var folder = TestEnvironment.NewFolder();
                var projectFile = Path.Combine(folder, "ado.dsprj");
                string Side(string direction, string table) => $@"<DataSource Direction=""{direction}"" Type=""Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado""><Initialization><Parameter Name=""ProviderName"" Value=""MySqlConnector"" /><Parameter Name=""ConnectionString"" Value=""{root}Database={db}"" /><Parameter Name=""SourceTable"" Value=""{table}"" /><Parameter Name=""StartQuoteChar"" Value=""`"" /><Parameter Name=""EndQuoteChar"" Value=""`"" /></Initialization></DataSource>";
                File.WriteAllText(projectFile, $@"<Project Name=""AdoRun"" SyncOption=""SyncAtoB"">{Side("Source", "a")}{Side("Destination", "b")}
  <DataSourceMap><Map ColumnName=""Id"" ColumnNameA=""Id"" ColumnNameB=""Id"" DataType=""System.Int32"" Unique=""true"" /><Map ColumnName=""Name"" ColumnNameA=""Name"" ColumnNameB=""Name"" DataType=""System.String"" /></DataSourceMap>
</Project>");

                var (exit, output, errors) = RunExecute(folder, projectFile, "9");

                Assert.True(exit == 0, output);
                Assert.Contains("\"source\":\"AdoRun\",\"message\":\"SynchronizationAgent1Way.Synchronise [No Change]\"", output);
            }
            finally
            {
                Sql($"DROP DATABASE `{db}`");
            }
        }

        [Fact]
        public void HeadlessRun_CountsAFailedSqlServerConnectionAndIsNotKilledAfterIt()
        {
            // Under Mono, Microsoft.Data.SqlClient throws again on another thread after the failed connection.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var folder = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(folder, "b.csv"), "Id\r\n1\r\n");
            var projectFile = Path.Combine(folder, "sql.dsprj");
            File.WriteAllText(projectFile, $@"<Project Name=""SqlRun"" SyncOption=""SyncAtoB"">
  <DataSource Direction=""Source"" Type=""Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers""><Initialization><Parameter Name=""ConnectionString"" Value=""Server=127.0.0.1,{port};User ID=a;Password=b;Database=x;Connect Timeout=2"" /><Parameter Name=""SourceTable"" Value=""dbo.T"" /></Initialization></DataSource>
  <DataSource Direction=""Destination"" Type=""Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers""><Initialization><Parameter Name=""FileName"" Value=""{Path.Combine(folder, "b.csv")}"" /></Initialization></DataSource>
  <DataSourceMap><Map ColumnName=""Id"" ColumnNameA=""Id"" ColumnNameB=""Id"" DataType=""System.Int32"" Unique=""true"" /></DataSourceMap>
</Project>");

            var (exit, _, errors) = RunExecute(folder, projectFile, "3");

            Assert.True(exit == 1, errors);
            Assert.DoesNotContain("FATAL UNHANDLED EXCEPTION", errors);
        }

        private static (int exit, string output, string errors) RunExecute(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Belverel.DataSync.Execute.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                var errorTask = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, errorTask.Result);
            }
        }

        [Fact]
        public void ConnectionLibrary_SavesListsReadsAndDeletesConnections()
        {
            var registry = new ConnectionRegistryFileSystemProvider();
            var item = new ConnectionRegistryItem
            {
                Key = "Crm-" + Guid.NewGuid().ToString("N"),
                Description = "CRM",
                DataType = Projects.ReaderType,
                Parameters = new List<ProviderParameter> { new ProviderParameter("Url", "http://127.0.0.1/crm") }
            };

            registry.Save(item);
            Assert.True(File.Exists(Path.Combine(registry.RegistryPath, item.Key + ".xml")));
            Assert.Contains(item.Key, new ConnectionRegistryFileSystemProvider().Items.Keys);
            var read = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider()).Get(item.Key);
            Assert.Equal("http://127.0.0.1/crm", read.Parameters.Single(p => p.Name == "Url").Value);

            registry.Delete(item);
            Assert.DoesNotContain(item.Key, new ConnectionRegistryFileSystemProvider().Items.Keys);
        }

        [Fact]
        public void CredentialEncryption_DecryptGivesTheValueBack()
        {
            var security = new DefaultSecurityService();

            var cipher = security.EncryptValue("p@ssw0rd");

            Assert.NotEqual("p@ssw0rd", cipher);
            Assert.Equal("p@ssw0rd", security.DecyptValue(cipher));
            Assert.Equal("p@ssw0rd", new DefaultSecurityService().DecyptValue(security.EncryptValue(cipher)));
            // A key-file (certificate) service still reads values made with the built-in key.
            Assert.Equal("p@ssw0rd", new DefaultSecurityService(new AesDataSyncPassword("0123456789ABCDEF", "AAAA")).DecyptValue(cipher));
        }
    }
}
