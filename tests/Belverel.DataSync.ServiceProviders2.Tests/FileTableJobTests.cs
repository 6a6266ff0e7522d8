using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Belverel.ServiceStandIns;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace Belverel.DataSync.ServiceProviders2.Tests
{
    /// <summary>
    /// A CSV file held in a SharePoint document library (014), against the SharePoint file stand-in on 127.0.0.1
    /// with a stored, unexpired access token.
    /// </summary>
    public class FileTableJobTests
    {
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string SharePointFile = "Belverel.DataSync.Providers.FileTable.SharePointTableDataSourceReader, Belverel.DataSync.Providers.FileTable";
        private const string LibraryFile = "/sites/team/Shared Documents/customers.csv";

        private static readonly MapColumn[] Map = { new MapColumn("Email", typeof(string), true), new MapColumn("Name", typeof(string)) };

        private static Dictionary<string, string> Parameters(SharePointFilesStandIn standIn, string path) => new Dictionary<string, string>
        {
            { "ProviderType", "SharePoint" }, { "FileType", "Csv" }, { "Path", path },
            { "SharePointConfiguration.SharePointUrl", standIn.SiteUrl("team") },
            { "SharePointConfiguration.ConnectionMode", "CustomOAuth" },
            { "SharePointConfiguration.AccessToken", "token-1" },
            { "SharePointConfiguration.TokenExpires", DateTime.UtcNow.AddHours(1).ToString("o") },
            { "CsvFileOptions.TextEncoding", "65001" }
        };

        [Fact]
        public void LibraryCsvJob_DownloadsWritesAndUploadsTheFile()
        {
            using (var standIn = new SharePointFilesStandIn("token-1"))
            {
                standIn.PutFile(LibraryFile, Encoding.UTF8.GetBytes("Email,Name\r\nalice@example.test,Alice\r\nzed@example.test,Zed\r\n"));

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "source.csv");
                File.WriteAllText(csv, "Email,Name\r\nalice@example.test,Alice B\r\nbob@example.test,Bob\r\n");

                // The site-relative path is resolved against the site's path.
                var result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "up")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, SharePointFile, Parameters(standIn, "Shared Documents/customers.csv"), Map));

                Assert.Equal(1, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);

                var lines = Encoding.UTF8.GetString(standIn.GetFile(LibraryFile)).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimStart('\uFEFF')).ToList();
                Assert.Equal("Email,Name", lines[0]);
                Assert.Equal(new[] { "\"alice@example.test\",\"Alice B\"", "\"bob@example.test\",\"Bob\"" }, lines.Skip(1).OrderBy(l => l));
            }
        }

        [Fact]
        public void MissingLibraryFile_ReadsAsEmptyAndIsCreatedByTheWriter()
        {
            using (var standIn = new SharePointFilesStandIn("token-1"))
            {
                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "source.csv");
                File.WriteAllText(csv, "Email,Name\r\ncarol@example.test,Carol\r\n");

                var result = JobRunner.Run(JobRunner.WriteProject(root,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, SharePointFile, Parameters(standIn, LibraryFile), Map));

                Assert.Equal(1, result.Added);
                Assert.Contains("carol@example.test", Encoding.UTF8.GetString(standIn.GetFile(LibraryFile)));
            }
        }
    
        /// <summary>A workbook with one sheet "People" holding the given rows as shared strings, and a default style sheet, as Excel saves them.</summary>
        private static byte[] Workbook(params string[][] rows)
        {
            using (var stream = new MemoryStream())
            {
                using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
                {
                    var workbook = document.AddWorkbookPart();
                    workbook.Workbook = new Workbook();
                    // Excel always writes a style sheet; the reader looks for date formats in it.
                    workbook.AddNewPart<WorkbookStylesPart>().Stylesheet = new Stylesheet(new Fonts(new Font()), new Fills(new Fill()), new Borders(new Border()), new CellFormats(new CellFormat()));
                    var strings = new SharedStringTable();
                    workbook.AddNewPart<SharedStringTablePart>().SharedStringTable = strings;
                    var sheet = workbook.AddNewPart<WorksheetPart>();
                    var data = new SheetData();
                    uint index = 1;
                    foreach (var row in rows)
                    {
                        var r = new Row { RowIndex = index };
                        for (var c = 0; c < row.Length; c++)
                        {
                            strings.Append(new SharedStringItem(new Text(row[c])));
                            r.Append(new Cell { CellReference = ((char)('A' + c)).ToString() + index, DataType = CellValues.SharedString, CellValue = new CellValue((strings.Count() - 1).ToString()) });
                        }
                        data.Append(r);
                        index++;
                    }
                    sheet.Worksheet = new Worksheet(data);
                    workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "People" }));
                }
                return stream.ToArray();
            }
        }

        [Fact]
        public void LibraryExcelJob_WritesTheWorksheetAndReadsItBack()
        {
            const string book = "/sites/team/Shared Documents/people.xlsx";

            using (var standIn = new SharePointFilesStandIn("token-1"))
            {
                standIn.PutFile(book, Workbook(new[] { "Email", "Name" }, new[] { "alice@example.test", "Alice" }, new[] { "zed@example.test", "Zed" }));

                var parameters = Parameters(standIn, "Shared Documents/people.xlsx");
                parameters["FileType"] = "Excel";
                parameters["ExcelFileOptions.Worksheet"] = "People";

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "source.csv");
                File.WriteAllText(csv, "Email,Name\r\nalice@example.test,Alice B\r\nbob@example.test,Bob\r\n");

                var result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "up")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, SharePointFile, parameters, Map));

                Assert.Equal(1, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);

                var outCsv = Path.Combine(root, "out.csv");
                File.WriteAllText(outCsv, "Email,Name\r\n");
                result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "down")).FullName,
                    SharePointFile, parameters, Csv, new Dictionary<string, string> { { "FileName", outCsv } }, Map));

                Assert.Equal(2, result.Added);
                Assert.Equal(new[] { "\"alice@example.test\",\"Alice B\"", "\"bob@example.test\",\"Bob\"" }, File.ReadAllLines(outCsv).Skip(1).OrderBy(l => l));
            }
        }
    }
}
