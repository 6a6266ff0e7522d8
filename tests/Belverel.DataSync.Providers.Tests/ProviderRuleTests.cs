using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belverel.DataSync.Providers.Csv;
using Belverel.DataSync.Providers.FileSystem;
using Xunit;

namespace Belverel.DataSync.Providers.Tests
{
    /// <summary>
    /// The rules the provider jobs rest on: refusing paths outside the base, CSV parsing and
    /// typing, file filters and checksums.
    /// </summary>
    public class ProviderRuleTests
    {
        [Fact]
        public void FilesWriter_RefusesAPathOutsideTheBase()
        {
            var root = JobRunner.TempFolder();
            var dst = Directory.CreateDirectory(Path.Combine(root, "dst")).FullName;

            var project = JobRunner.WriteProject(root,
                "Belverel.DataSync.Providers.Static.StaticDataSourceReader, Belverel.DataSync.Providers",
                new Dictionary<string, string> { { "Column", "FullFileName;System.String" } },
                "Belverel.DataSync.Providers.FileSystem.FileSystemDataSourceReader, Belverel.DataSync.Providers",
                new Dictionary<string, string> { { "Path", dst } },
                new[] { new MapColumn("FullFileName", typeof(string), true) });
            // The static source sits in the project's InitializationData of the source side.
            File.WriteAllText(project, File.ReadAllText(project).Replace(
                "<Parameter Name=\"Column\" Value=\"FullFileName;System.String\" /></Initialization>",
                "<Parameter Name=\"Column\" Value=\"FullFileName;System.String\" /></Initialization><InitializationData><DataTable><Row><FullFileName>../outside.txt</FullFileName></Row></DataTable></InitializationData>"));

            Assert.Throws<UnauthorizedAccessException>(() => JobRunner.Run(project));
            Assert.False(File.Exists(Path.Combine(root, "outside.txt")));
        }

        [Fact]
        public void CsvReader_ParsesQuotedFieldsWithSeperatorsQuotesAndLineBreaks()
        {
            var file = Path.Combine(JobRunner.TempFolder(), "q.csv");
            File.WriteAllText(file, "A;B\n\"x;y\";\"say \"\"hi\"\"\nnext\"\nplain;\n");

            using (var r = new CSVReader(file, System.Text.Encoding.UTF8) { Seperator = GenericSingleton<CSVFileSeperator>.Current.Get("{SemiColon}") })
            {
                Assert.Equal(new[] { "A", "B" }, r.GetCSVLine());
                Assert.Equal(new[] { "x;y", "say \"hi\"" + Environment.NewLine + "next" }, r.GetCSVLine());
                Assert.Equal(new[] { "plain", "" }, r.GetCSVLine());
                Assert.Null(r.GetCSVLine());
            }
        }

        [Fact]
        public void CsvReader_ConvertsEachDeclaredColumnToItsType()
        {
            var file = Path.Combine(JobRunner.TempFolder(), "t.csv");
            File.WriteAllText(file, "7|true|2024-05-06 07:08:09|1.5\n");

            var reader = new CSVFileReader();
            reader.Initialize(new List<ProviderParameter>
            {
                new ProviderParameter("FileName", file),
                new ProviderParameter("CsvSeperator", "{Pipe}"),
                new ProviderParameter("HeaderRowContainsColumnNames", "False"),
                new ProviderParameter("AutoGenerateColumnNamesFromHeaderRow", "False"),
                new ProviderParameter("Column", "Id;System.Int32;True"),
                new ProviderParameter("Column", "Flag;System.Boolean"),
                new ProviderParameter("Column", "When;System.DateTime"),
                new ProviderParameter("Column", "Amount;System.Decimal"),
            });

            var schema = reader.GetDefaultDataSchema();
            Assert.True(schema.Map[0].Unique);
            reader.Initialize(schema, DataSchemaSide.A);

            using (var table = reader.GetDataTable())
            {
                var row = table.Rows.Single();
                Assert.Equal(7, row["Id"]);
                Assert.Equal(true, row["Flag"]);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), row["When"]);
                Assert.Equal(1.5m, row["Amount"]);
            }
        }

        [Fact]
        public void CsvWriter_MatchesRowsOnACompositeKey()
        {
            var root = JobRunner.TempFolder();
            var source = Path.Combine(root, "s.csv");
            var target = Path.Combine(root, "t.csv");
            File.WriteAllText(source, "Region,Id,Total\n1,1,10\n2,1,25\n");
            File.WriteAllText(target, "Region,Id,Total\n1,1,10\n2,1,20\n2,2,30\n");

            var project = JobRunner.WriteProject(root,
                "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers", new Dictionary<string, string> { { "FileName", source } },
                "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers", new Dictionary<string, string> { { "FileName", target } },
                new[] { new MapColumn("Region", typeof(int), true), new MapColumn("Id", typeof(int), true), new MapColumn("Total", typeof(int)) });

            var result = JobRunner.Run(project);

            Assert.Equal(0, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(1, result.Deleted);
            Assert.Equal(new[] { "Region,Id,Total", "1,1,10", "2,1,25" }, File.ReadAllLines(target));
        }

        [Fact]
        public void CsvReader_RefusesAMappedColumnTheFileLacks()
        {
            var file = Path.Combine(JobRunner.TempFolder(), "m.csv");
            File.WriteAllText(file, "Id,Name\n1,A\n");

            var reader = new CSVFileReader { FileName = file };
            var schema = reader.GetDefaultDataSchema();
            schema.Map.Add(new DataSchemaItem("Missing", typeof(string), false, false, true, -1));
            reader.Initialize(schema, DataSchemaSide.A);

            Assert.Throws<CSVReaderException>(() => reader.GetDataTable());
        }

        [Fact]
        public void FilesReader_AppliesFilterIgnorePatternAndChecksum()
        {
            var dir = JobRunner.TempFolder();
            File.WriteAllText(Path.Combine(dir, "keep.csv"), "123456789");
            File.WriteAllText(Path.Combine(dir, "skip.txt"), "x");
            File.WriteAllText(Path.Combine(dir, "ignored.csv"), "y");

            var reader = new FileSystemDataSourceReader { Path = dir, FilterPattern = "*.csv", IgnorePattern = @"ignored\.csv", HashAlgorithm = FileSystemDataSourceReader.HashType.CRC32 };
            reader.Initialize(reader.GetDefaultDataSchema(), DataSchemaSide.A);

            using (var table = reader.GetDataTable())
            {
                var row = table.Rows.Single();
                Assert.Equal("keep.csv", row["FullFileName"]);
                // CRC-32 of "123456789" is the standard check value 0xCBF43926.
                Assert.Equal(0xCBF43926u.ToString(), row["Checksum"]);
            }
        }
    }
}
