using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Belverel.DataSync.Providers.Static;
using Xunit;

namespace Belverel.DataSync.Providers.Tests
{
    /// <summary>
    /// One job per provider, each run from a .dsprj through the core engine.
    /// </summary>
    public class ProviderJobTests
    {
        private const string Files = "Belverel.DataSync.Providers.FileSystem.FileSystemDataSourceReader, Belverel.DataSync.Providers";
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string XmlDataSet = "Belverel.DataSync.Providers.XmlDataSet.XmlDataSetSourceReader, Belverel.DataSync.Providers";
        private const string StaticType = "Belverel.DataSync.Providers.Static.StaticDataSourceReader, Belverel.DataSync.Providers";
        private const string NullType = "Belverel.DataSync.Providers.Null.NullDataSourceReader, Belverel.DataSync.Providers";

        private static readonly MapColumn[] PeopleMap = { new MapColumn("Id", typeof(int), true), new MapColumn("Name", typeof(string)) };

        private static string SourceCsv(string folder)
        {
            var file = Path.Combine(folder, "source.csv");
            File.WriteAllText(file, "Id,Name\r\n1,Alice\r\n2,Bob\r\n3,\"Carol, Jr\"\r\n");
            return file;
        }

        [Fact]
        public void FilesJob_CopiesOverwritesAndDeletesFiles()
        {
            var root = JobRunner.TempFolder();
            var src = Directory.CreateDirectory(Path.Combine(root, "src")).FullName;
            var dst = Directory.CreateDirectory(Path.Combine(root, "dst")).FullName;
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "hello");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "world");
            File.WriteAllText(Path.Combine(dst, "a.txt"), "old");
            File.WriteAllText(Path.Combine(dst, "stale.txt"), "x");

            var project = JobRunner.WriteProject(root,
                Files, new Dictionary<string, string> { { "Path", src }, { "HashAlgorithm", "MD5" } },
                Files, new Dictionary<string, string> { { "Path", dst }, { "HashAlgorithm", "MD5" } },
                new[] { new MapColumn("FullFileName", typeof(string), true), new MapColumn("Checksum", typeof(string)) });

            var result = JobRunner.Run(project);

            Assert.Equal(1, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(1, result.Deleted);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(dst, "a.txt")));
            Assert.Equal("world", File.ReadAllText(Path.Combine(dst, "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(dst, "stale.txt")));
        }

        [Fact]
        public void CsvJob_AddsUpdatesDeletesAndKeepsUnmappedFields()
        {
            var root = JobRunner.TempFolder();
            var dst = Path.Combine(root, "target.csv");
            File.WriteAllText(dst, "Id,Name,Extra\r\n1,Alice,x\r\n2,Robert,y\r\n4,Dan,z\r\n");

            var project = JobRunner.WriteProject(root,
                Csv, new Dictionary<string, string> { { "FileName", SourceCsv(root) } },
                Csv, new Dictionary<string, string> { { "FileName", dst } },
                PeopleMap);

            var result = JobRunner.Run(project);

            Assert.Equal(1, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(1, result.Deleted);
            var lines = File.ReadAllLines(dst);
            Assert.Equal(new[] { "Id,Name,Extra", "1,Alice,x", "2,\"Bob\",y", "3,\"Carol, Jr\"," }, lines);
        }

        [Fact]
        public void CsvJob_MissingSourceFileEndsTheRunMissingTargetIsEmpty()
        {
            var root = JobRunner.TempFolder();
            var missing = Path.Combine(root, "missing.csv");
            var dst = Path.Combine(root, "target.csv");
            File.WriteAllText(dst, "Id,Name\r\n1,Alice\r\n");

            var error = Assert.Throws<FileNotFoundException>(() => JobRunner.Run(JobRunner.WriteProject(root,
                Csv, new Dictionary<string, string> { { "FileName", missing } }, Csv, new Dictionary<string, string> { { "FileName", dst } }, PeopleMap)));
            Assert.Contains(missing, error.Message);

            var result = JobRunner.Run(JobRunner.WriteProject(root,
                Csv, new Dictionary<string, string> { { "FileName", SourceCsv(root) } }, Csv, new Dictionary<string, string> { { "FileName", missing } }, PeopleMap));
            Assert.Equal(3, result.Added);
        }

        [Fact]
        public void XmlDataSetJob_WritesRowsBackWithSchema()
        {
            var root = JobRunner.TempFolder();
            var dst = Path.Combine(root, "target.xml");
            using (var table = new DataTable("DataTableStore"))
            {
                var id = table.Columns.Add("Id", typeof(int));
                table.Columns.Add("Name", typeof(string));
                table.PrimaryKey = new[] { id };
                table.Rows.Add(2, "Robert");
                table.Rows.Add(9, "Zed");
                table.WriteXml(dst, XmlWriteMode.WriteSchema);
            }

            var project = JobRunner.WriteProject(root,
                Csv, new Dictionary<string, string> { { "FileName", SourceCsv(root) } },
                XmlDataSet, new Dictionary<string, string> { { "FileName", dst } },
                PeopleMap);

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(1, result.Deleted);
            var ds = new DataSet();
            ds.ReadXml(dst, XmlReadMode.ReadSchema);
            var rows = ds.Tables[0].Rows.Cast<DataRow>().OrderBy(r => (int)r["Id"]).Select(r => r["Id"] + ":" + r["Name"]).ToArray();
            Assert.Equal(new[] { "1:Alice", "2:Bob", "3:Carol, Jr" }, rows);
            Assert.Equal(typeof(int), ds.Tables[0].Columns["Id"].DataType);
        }

        [Fact]
        public void StaticJob_RebuildsTheTableHeldInTheProject()
        {
            var root = JobRunner.TempFolder();
            var project = JobRunner.WriteProject(root,
                Csv, new Dictionary<string, string> { { "FileName", SourceCsv(root) } },
                StaticType, new Dictionary<string, string> { { "Column", "Id;System.Int32\nName;System.String" } },
                PeopleMap,
                "<DataTable><Row><Id>2</Id><Name>Robert</Name></Row><Row><Id>7</Id><Name>Gone</Name></Row></DataTable>");

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(1, result.Deleted);
            var reader = (StaticDataSourceReader)result.Destination;
            using (var table = reader.GetDataTableFromXml(reader.GetInitializationXml()))
            {
                var rows = table.Rows.Select(r => r["Id"] + ":" + r["Name"]).OrderBy(s => s).ToArray();
                Assert.Equal(new[] { "1:Alice", "2:Bob", "3:Carol, Jr" }, rows);
            }
        }

        [Fact]
        public void NullJob_ComparesEverythingAsNewAndWritesNothing()
        {
            var root = JobRunner.TempFolder();
            var project = JobRunner.WriteProject(root,
                Csv, new Dictionary<string, string> { { "FileName", SourceCsv(root) } },
                NullType, new Dictionary<string, string> { { "Column", "Id;System.Int32;False\nName;System.String;True" } },
                PeopleMap);

            var result = JobRunner.Run(project);

            Assert.Equal(3, result.Added);
            Assert.Equal(0, result.Updated);
            Assert.Equal(0, result.Deleted);
            Assert.Equal(new[] { "Id", "Name" }, result.Destination.GetDefaultDataSchema().Map.Select(m => m.ColumnName).ToArray());
        }
        [Fact]
        public void DataGeneratorJob_WritesNumberedRows()
        {
            var root = JobRunner.TempFolder();
            var dst = Path.Combine(root, "numbers.csv");
            File.WriteAllText(dst, "Id\r\n");

            var project = JobRunner.WriteProject(root,
                "Belverel.DataSync.Providers.TestDataGenerator.TestDataGeneratorDataSourceReader, Belverel.DataSync.Providers", new Dictionary<string, string> { { "RowCount", "3" } },
                Csv, new Dictionary<string, string> { { "FileName", dst } },
                new[] { new MapColumn("Id", typeof(int), true) });

            var result = JobRunner.Run(project);

            Assert.Equal(3, result.Added);
            Assert.Equal(new[] { "Id", "1", "2", "3" }, File.ReadAllLines(dst));
        }

        [Fact]
        public void ChangeSetJob_ReadsCreatedAndUpdatedRows()
        {
            var root = JobRunner.TempFolder();
            var changes = Path.Combine(root, "changes.xml");
            File.WriteAllText(changes, string.Join("\n",
                "<ChangeSet>",
                "  <Schema>",
                "    <Column name=\"Id\" type=\"System.Int32\" key=\"true\" />",
                "    <Column name=\"Name\" type=\"System.String\" />",
                "  </Schema>",
                "  <C>",
                "    <V>1</V>",
                "    <V>Alice</V>",
                "  </C>",
                "  <U>",
                "    <V>2</V>",
                "    <UV>",
                "      <B>Bob</B>",
                "      <A>Robert</A>",
                "    </UV>",
                "  </U>",
                "  <D>",
                "    <V>3</V>",
                "    <V>Carl</V>",
                "  </D>",
                "</ChangeSet>"));
            var dst = Path.Combine(root, "target.csv");
            File.WriteAllText(dst, "Id,Name\r\n");

            var project = JobRunner.WriteProject(root,
                "Belverel.DataSync.Providers.ChangeSet.ChangeSetDataSourceReader, Belverel.DataSync.Providers", new Dictionary<string, string> { { "FileName", changes } },
                Csv, new Dictionary<string, string> { { "FileName", dst } },
                PeopleMap);

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            Assert.Equal(new[] { "Id,Name", "1,\"Alice\"", "2,\"Robert\"" }, File.ReadAllLines(dst));
        }

        [Fact]
        public void ChangeSetJob_ReadsAFileWrittenWithoutWhitespace()
        {
            var root = JobRunner.TempFolder();
            var changes = Path.Combine(root, "changes.xml");
            File.WriteAllText(changes, "<ChangeSet><Schema><Column name=\"Id\" type=\"System.Int32\" key=\"true\" /><Column name=\"Name\" type=\"System.String\" /></Schema>"
                + "<C><V>1</V><V>Alice</V></C><C><V>2</V><V>Bob</V></C></ChangeSet>");
            var dst = Path.Combine(root, "target.csv");
            File.WriteAllText(dst, "Id,Name\r\n");

            var project = JobRunner.WriteProject(root,
                "Belverel.DataSync.Providers.ChangeSet.ChangeSetDataSourceReader, Belverel.DataSync.Providers", new Dictionary<string, string> { { "FileName", changes } },
                Csv, new Dictionary<string, string> { { "FileName", dst } },
                PeopleMap);

            var result = JobRunner.Run(project);

            Assert.Equal(2, result.Added);
            Assert.Equal(new[] { "Id,Name", "1,\"Alice\"", "2,\"Bob\"" }, File.ReadAllLines(dst));
        }
    }
}
