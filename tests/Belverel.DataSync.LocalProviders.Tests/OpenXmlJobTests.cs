using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Belverel.DataSync.Providers.OpenXML;
using Xunit;

namespace Belverel.DataSync.LocalProviders.Tests
{
    public class OpenXmlJobTests
    {
        private const string ExcelType = "Belverel.DataSync.Providers.OpenXML.OpenXMLDataSourceReader, Belverel.DataSync.Providers.OpenXML";

        /// <summary>Writes a one-sheet workbook: text in the shared string table, numbers as numbers.</summary>
        internal static string CreateWorkbook(string fileName, string[] headers, params object[][] rows)
        {
            using (var doc = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook();
                var ws = wb.AddNewPart<WorksheetPart>();
                var data = new SheetData();
                ws.Worksheet = new Worksheet(data);
                var styles = wb.AddNewPart<WorkbookStylesPart>();
                styles.Stylesheet = new Stylesheet(new Fonts(new Font()), new Fills(new Fill()), new Borders(new Border()), new CellFormats(new CellFormat()));
                var strings = wb.AddNewPart<SharedStringTablePart>();
                strings.SharedStringTable = new SharedStringTable();
                wb.Workbook.AppendChild(new Sheets()).Append(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "Sheet1" });

                var all = new List<object[]> { headers.Cast<object>().ToArray() };
                all.AddRange(rows);
                uint r = 0;
                foreach (var values in all)
                {
                    var row = new Row { RowIndex = ++r };
                    for (var c = 0; c < values.Length; c++)
                    {
                        var cell = new Cell { CellReference = (char)('A' + c) + r.ToString(CultureInfo.InvariantCulture) };
                        if (values[c] is string s)
                        {
                            strings.SharedStringTable.AppendChild(new SharedStringItem(new Text(s)));
                            cell.CellValue = new CellValue((strings.SharedStringTable.Count() - 1).ToString(CultureInfo.InvariantCulture));
                            cell.DataType = CellValues.SharedString;
                        }
                        else
                        {
                            cell.CellValue = new CellValue(Convert.ToString(values[c], CultureInfo.InvariantCulture));
                            cell.DataType = CellValues.Number;
                        }
                        row.Append(cell);
                    }
                    data.Append(row);
                }
            }
            return fileName;
        }

        [Fact]
        public void SqliteToWorkbook_AddsUpdatesAndDeletesRows()
        {
            var dir = JobRunner.TempFolder();
            var src = SqliteJobTests.CreateDatabase(dir, "a.sqlite",
                "CREATE TABLE People (ID INTEGER PRIMARY KEY, Name TEXT, Score REAL)",
                "INSERT INTO People VALUES (1,'Ann',1.5),(2,'Bob',2.5),(3,'Cy',3.5)");
            var xlsx = CreateWorkbook(Path.Combine(dir, "people.xlsx"), new[] { "ID", "Name", "Score" },
                new object[] { 2, "Bobby", 2.5 }, new object[] { 7, "Gone", 0.5 });

            var project = JobRunner.WriteProject(dir,
                "Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader, Belverel.DataSync.Providers.SQLite",
                JobRunner.P("ConnectionString", src, "SourceTable", "People"),
                ExcelType, JobRunner.P("FileName", xlsx, "Worksheet", "Sheet1"),
                SqliteJobTests.PeopleMap);

            var result = JobRunner.Run(project);
            Assert.Equal(2, result.Added);
            Assert.Equal(1, result.Updated);
            Assert.Equal(1, result.Deleted);

            // Read back through the provider.
            var reader = JobRunner.Open(project).DestData;
            reader.Initialize(JobRunner.Open(project).Map, DataSchemaSide.B);
            var rows = reader.GetDataTable().Rows.Select(r => $"{r["ID"]}|{r["Name"]}|{Convert.ToString(r["Score"], CultureInfo.InvariantCulture)}").OrderBy(s => s).ToList();
            Assert.Equal(new[] { "1|Ann|1.5", "2|Bob|2.5", "3|Cy|3.5" }, rows);

            var again = JobRunner.Run(project);
            Assert.Equal(0, again.Added + again.Updated + again.Deleted);
        }

        [Fact]
        public void Reader_ReadsInlineStringsOfAWorkbookWithoutStyles()
        {
            var xlsx = Path.Combine(JobRunner.TempFolder(), "inline.xlsx");
            using (var doc = SpreadsheetDocument.Create(xlsx, SpreadsheetDocumentType.Workbook))
            {
                Cell Text(string reference, string text) => new Cell { CellReference = reference, DataType = CellValues.InlineString, InlineString = new InlineString(new Text(text)) };
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook();
                var ws = wb.AddNewPart<WorksheetPart>();
                ws.Worksheet = new Worksheet(new SheetData(new Row(Text("A1", "ID"), Text("B1", "Name")) { RowIndex = 1 },
                    new Row(new Cell { CellReference = "A2", CellValue = new CellValue("1") }, Text("B2", "Ann")) { RowIndex = 2 }));
                wb.Workbook.AppendChild(new Sheets()).Append(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "Sheet1" });
            }
            var reader = new OpenXMLDataSourceReader { FileName = xlsx, Worksheet = "Sheet1" };
            var schema = new DataSchema();
            schema.Map.Add(new DataSchemaItem("ID", typeof(int), true, false, false, -1));
            schema.Map.Add(new DataSchemaItem("Name", typeof(string), false, false, true, -1));
            reader.Initialize(schema, DataSchemaSide.A);

            Assert.Equal("Ann", reader.GetDataTable().Rows.Single()["Name"]);
        }

        [Fact]
        public void Reader_RejectsMissingWorksheet()
        {
            var dir = JobRunner.TempFolder();
            var xlsx = CreateWorkbook(Path.Combine(dir, "x.xlsx"), new[] { "ID" }, new object[] { 1 });
            var reader = new OpenXMLDataSourceReader { FileName = xlsx, Worksheet = "Nope" };
            var schema = new DataSchema();
            schema.Map.Add(new DataSchemaItem("ID", typeof(int), true, false, false, -1));
            reader.Initialize(schema, DataSchemaSide.A);
            var ex = Assert.Throws<ArgumentException>(() => reader.GetDataTable());
            Assert.Contains("'Nope' does not exist", ex.Message);
        }
    }
}
