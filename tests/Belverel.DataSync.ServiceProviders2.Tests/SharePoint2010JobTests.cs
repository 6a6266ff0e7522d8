using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belverel.DataSync.Providers;
using Belverel.ServiceStandIns;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belverel.DataSync.ServiceProviders2.Tests
{
    /// <summary>
    /// A SharePoint 2010 list (026) against the Lists/Views SOAP stand-in on 127.0.0.1, signed in with Windows
    /// credentials (Basic on the stand-in). Columns go by the fields' display names ("Amount Due"), the Lists
    /// service by their internal names.
    /// </summary>
    public class SharePoint2010JobTests
    {
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string Files = "Belverel.DataSync.Providers.FileSystem.FileSystemDataSourceReader, Belverel.DataSync.Providers";
        private const string SharePointList = "Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint2010";

        private static readonly MapColumn[] Map = { new MapColumn("Email", typeof(string), true), new MapColumn("Title", typeof(string)), new MapColumn("Amount Due", typeof(double)) };

        private static Dictionary<string, string> Parameters(SharePoint2010StandIn standIn) => new Dictionary<string, string>
        {
            { "SharePointUrl", standIn.SiteUrl }, { "AuthenticationScheme", "Windows" }, { "Username", "sp-user" }, { "Password", "sp-pass" },
            { "ListName", "Customers" },
            // 2 makes the read take two pages and the write two batches.
            { "QueryLimit", "2" }, { "UpdateBatchSize", "2" }
        };

        private static SharePoint2010StandIn NewSite()
        {
            var standIn = new SharePoint2010StandIn("team", "sp-user", "sp-pass");
            standIn.CreateList("Customers", new[] { "Email", "Text" }, new[] { "Amount Due", "Number" });
            standIn.Add("Customers", new JObject { ["Email"] = "alice@example.test", ["Title"] = "Alice", ["Amount_x0020_Due"] = "1" });
            standIn.Add("Customers", new JObject { ["Email"] = "zed@example.test", ["Title"] = "Zed", ["Amount_x0020_Due"] = "9" });
            return standIn;
        }

        [Fact]
        public void ListJob_WritesInBatchesThenReadsPaged()
        {
            using (var standIn = NewSite())
            {
                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "customers.csv");
                File.WriteAllText(csv, "Email,Title,Amount Due\r\nalice@example.test,Alice B,1.5\r\nbob@example.test,Bob,2\r\ncarol@example.test,Carol,3\r\n");

                var result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "up")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, SharePointList, Parameters(standIn), Map));

                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);

                var items = standIn.Items("Customers").OrderBy(r => (string)r["Email"]).ToList();
                Assert.Equal(new[] { "Alice B", "Bob", "Carol" }, items.Select(r => (string)r["Title"]));
                Assert.Equal("1.5", (string)items[0]["Amount_x0020_Due"]);

                var outCsv = Path.Combine(root, "out.csv");
                File.WriteAllText(outCsv, "Email,Title,Amount Due\r\n");
                result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "down")).FullName,
                    SharePointList, Parameters(standIn), Csv, new Dictionary<string, string> { { "FileName", outCsv } }, Map));

                Assert.Equal(3, result.Added);
                Assert.Contains("\"bob@example.test\",\"Bob\",2", File.ReadAllLines(outCsv));
            }
        }

        [Fact]
        public void ListView_ReadsOnlyTheItemsItsQuerySelects_AndWrongPasswordIsRefused()
        {
            using (var standIn = NewSite())
            {
                standIn.AddView("Customers", "Large", "<Where><Gt><FieldRef Name='Amount_x0020_Due' /><Value Type='Number'>5</Value></Gt></Where>");

                var parameters = Parameters(standIn);
                parameters["ListView"] = "Large";
                var reader = new Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader();
                reader.Initialize(parameters.Select(p => new ProviderParameter(p.Key, p.Value)).ToList());
                reader.Initialize(reader.GetDefaultDataSchema(), DataSchemaSide.A);

                using (var dt = reader.GetDataTable())
                {
                    Assert.Equal(1, dt.Rows.Count);
                }

                reader.Password = "wrong";
                Assert.Throws<System.Net.WebException>(() => reader.GetLists());
            }
        }

        [Fact]
        public void FormsSite_SignsInWithTheFormsCookieAndReadsTheList()
        {
            using (var standIn = new SharePoint2010StandIn("team", "sp-user", "sp-pass", forms: true))
            {
                standIn.CreateList("Customers", new[] { "Email", "Text" });
                standIn.Add("Customers", new JObject { ["Email"] = "alice@example.test", ["Title"] = "Alice" });

                var parameters = Parameters(standIn);
                parameters["AuthenticationScheme"] = "Forms";
                var reader = new Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader();
                reader.Initialize(parameters.Select(p => new ProviderParameter(p.Key, p.Value)).ToList());

                Assert.Equal(new[] { "Customers" }, reader.GetLists());

                reader.Password = "wrong";
                Assert.Throws<System.Net.WebException>(() => reader.GetLists());
            }
        }

        [Fact]
        public void LibraryJob_PutsFilesSetsTheirFields_ThenReplacesAndDeletesThem()
        {
            using (var standIn = new SharePoint2010StandIn("team", "sp-user", "sp-pass"))
            {
                standIn.CreateLibrary("Documents", new[] { "Size", "Number" });

                var root = JobRunner.TempFolder();
                var files = Directory.CreateDirectory(Path.Combine(root, "files")).FullName;
                File.WriteAllText(Path.Combine(files, "a.txt"), "alpha");
                File.WriteAllBytes(Path.Combine(files, "b.bin"), new byte[] { 0, 1, 2 });

                var parameters = Parameters(standIn);
                parameters["ListName"] = "Documents";
                var map = new[] { new MapColumn("FileName", typeof(string), true, "Name"), new MapColumn("Length", typeof(long), false, "Size") };
                var result = JobRunner.Run(JobRunner.WriteProject(root, Files, new Dictionary<string, string> { { "Path", files } }, SharePointList, parameters, map));

                Assert.Equal(2, result.Added);
                Assert.Equal(new byte[] { 0, 1, 2 }, standIn.FileContent("Documents", "b.bin"));
                var item = standIn.Items("Documents").Single(i => (string)i["FileLeafRef"] == "b.bin");
                Assert.Equal("/sites/team/Documents/b.bin", (string)item["FileRef"]);
                Assert.Equal("3", (string)item["Size"]);

                // FileAndMetadata (the default): the changed file is put again; the removed one is deleted by its FileRef.
                File.WriteAllText(Path.Combine(files, "a.txt"), "alpha beta");
                File.Delete(Path.Combine(files, "b.bin"));
                result = JobRunner.Run(JobRunner.WriteProject(root, Files, new Dictionary<string, string> { { "Path", files } }, SharePointList, parameters, map));

                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);
                Assert.Equal("alpha beta", System.Text.Encoding.UTF8.GetString(standIn.FileContent("Documents", "a.txt")));
                Assert.Equal("a.txt", (string)standIn.Items("Documents").Single()["FileLeafRef"]);
            }
        }
    }
}
