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
using Belverel.DataSync.Providers.Csv;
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

        // Job 1 (start): the -registry / -debug switches as Main reads them.
        [Fact]
        public void CommandLine_ReadsSwitchValues()
        {
            var args = new[] { "Studio.exe", "project.dsprj", "-registry", "/tmp/lib", "-d" };
            Assert.Equal("/tmp/lib", CommandLineParser.GetCommandLineValue(args, "registry", "r", null, null));
            Assert.Equal("CWD", CommandLineParser.GetCommandLineValue(args, "debug", "d", "CWD", null));
            Assert.Null(CommandLineParser.GetCommandLineValue(new[] { "Studio.exe" }, "debug", "d", "CWD", null));
        }

        // Job 2: recent files (newest first, missing files dropped, remove).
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

        // Job 2: File > Save writes what File > Open (ProjectLoader) reads.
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
            p.Lookups = new List<DataLookup>();
            p.Properties = new List<ProjectProperty> { new ProjectProperty { Name = "Env", Value = "Test" } };
            p.Assembiles = new List<string>();
            var map = p.SourceData.GetDefaultDataSchema();

            var file = Path.Combine(dir, "p.dsprj");
            ProjectWriter.Write(file, map, p.SourceData.GetDefaultDataSchema(), p.DestData.GetDefaultDataSchema(), null, null);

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
                Assert.Equal("Test", loader.Properties.Single(x => x.Name == "Env").Value);
            }
        }

        // Jobs 8 and 9: compare A->B, then the checked results are written to B by FCopyData's copy loop.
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

            Belverel.DataSync.Studio.Project.Current.SyncFailOnError = false;
            using (var copy = new FCopyData(new Changes { DataCompare = dc, SyncChanged = true, SyncMissing = true, SyncAdded = true }))
            {
                typeof(FCopyData).GetMethod("RunProject", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(copy, null);
            }

            var rows = File.ReadAllLines(fileB).Skip(1).Select(l => l.Replace("\"", string.Empty)).OrderBy(l => l).ToArray();
            Assert.Equal(new[] { "1,Ann", "2,Bob", "3,Cy" }, rows);
        }

        // Issue 8 job 3: CREATE TABLE from the schema map, per engine.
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
            public void DoOuvviSignIn(ProjectLoader loader, string source, Control callback) { }
            public void ProjectLoadStart(ProjectLoader loader) { }
            public void ProjectDatasourceALoading(ProjectLoader loader) { }
            public void ProjectDatasourceBLoading(ProjectLoader loader) { }
            public void ProjectDatasourceALoaded(ProjectLoader loader, IDataSourceReader reader, DataSchema defaultSchema, Exception e) { Error = Error ?? e; }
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
