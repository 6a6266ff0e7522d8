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
    /// A SharePoint Online list (047) against the list REST stand-in on 127.0.0.1, with a stored, unexpired
    /// OAuth access token. Columns go by the fields' display names ("Amount Due"), requests by their internal names.
    /// </summary>
    public class SharePointOnlineJobTests
    {
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string Files = "Belverel.DataSync.Providers.FileSystem.FileSystemDataSourceReader, Belverel.DataSync.Providers";
        private const string SharePointList = "Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline";

        private static readonly MapColumn[] Map = { new MapColumn("Email", typeof(string), true), new MapColumn("Title", typeof(string)), new MapColumn("Amount Due", typeof(double)) };

        private static Dictionary<string, string> Parameters(SharePointListStandIn standIn) => new Dictionary<string, string>
        {
            { "SharePointUrl", standIn.SiteUrl("team") }, { "ListName", "Customers" },
            { "OAuth_Mode", "CustomOAuth" }, { "OAuth_AccessToken", "token-1" },
            { "OAuth_TokenExpires", DateTime.UtcNow.AddHours(1).ToString("o") },
            // 2 makes the read take two pages.
            { "QueryLimit", "2" }
        };

        [Fact]
        public void ListJob_AddsUpdatesRecyclesThenReads()
        {
            using (var standIn = new SharePointListStandIn("token-1"))
            {
                standIn.CreateList("team", "Customers", new[] { "Email", "Text" }, new[] { "Amount Due", "Number" });
                standIn.Add("team", "Customers", new JObject { ["Email"] = "alice@example.test", ["Title"] = "Alice", ["Amount_x0020_Due"] = 1.0 });
                standIn.Add("team", "Customers", new JObject { ["Email"] = "zed@example.test", ["Title"] = "Zed", ["Amount_x0020_Due"] = 9.0 });

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "customers.csv");
                File.WriteAllText(csv, "Email,Title,Amount Due\r\nalice@example.test,Alice B,1.5\r\nbob@example.test,Bob,2\r\ncarol@example.test,Carol,3\r\n");

                var result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "up")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, SharePointList, Parameters(standIn), Map));

                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);

                var items = standIn.Items("team", "Customers").OrderBy(r => (string)r["Email"]).ToList();
                Assert.Equal(new[] { "Alice B", "Bob", "Carol" }, items.Select(r => (string)r["Title"]));
                Assert.Equal(1.5, (double)items[0]["Amount_x0020_Due"]);
                // Deleted items go to the recycle bin by default.
                Assert.Equal("zed@example.test", (string)standIn.RecycleBin("team", "Customers").Single()["Email"]);

                var outCsv = Path.Combine(root, "out.csv");
                File.WriteAllText(outCsv, "Email,Title,Amount Due\r\n");
                result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "down")).FullName,
                    SharePointList, Parameters(standIn), Csv, new Dictionary<string, string> { { "FileName", outCsv } }, Map));

                Assert.Equal(3, result.Added);
                Assert.Contains("\"bob@example.test\",\"Bob\",2", File.ReadAllLines(outCsv));
            }
        }

        [Fact]
        public void LibraryJob_PostsFilesWithTheirFields_AndMetadataOnlyUpdatesLeaveTheFile()
        {
            using (var standIn = new SharePointListStandIn("token-1"))
            {
                standIn.CreateLibrary("team", "Documents", new[] { "Size", "Number" });

                var root = JobRunner.TempFolder();
                var files = Directory.CreateDirectory(Path.Combine(root, "files")).FullName;
                File.WriteAllText(Path.Combine(files, "a.txt"), "alpha");
                File.WriteAllBytes(Path.Combine(files, "b.bin"), new byte[] { 0, 1, 2 });

                var parameters = Parameters(standIn);
                parameters["ListName"] = "Documents";
                var map = new[] { new MapColumn("FileName", typeof(string), true, "Name"), new MapColumn("Length", typeof(long), false, "Size") };
                var result = JobRunner.Run(JobRunner.WriteProject(root, Files, new Dictionary<string, string> { { "Path", files } }, SharePointList, parameters, map));

                Assert.Equal(2, result.Added);
                Assert.Equal("alpha", System.Text.Encoding.UTF8.GetString(standIn.FileContent("team", "Documents", "a.txt")));
                Assert.Equal(new byte[] { 0, 1, 2 }, standIn.FileContent("team", "Documents", "b.bin"));
                var item = standIn.Items("team", "Documents").Single(i => (string)i["FileLeafRef"] == "b.bin");
                Assert.Equal("/sites/team/Documents/b.bin", (string)item["FileRef"]);
                Assert.Equal(3, (long)item["Size"]);

                // MetadataOnly: the changed file's fields are updated, its content is not posted again.
                File.WriteAllText(Path.Combine(files, "a.txt"), "alpha beta");
                parameters["DocumentLibraryUpdateBehaviour"] = "MetadataOnly";
                result = JobRunner.Run(JobRunner.WriteProject(root, Files, new Dictionary<string, string> { { "Path", files } }, SharePointList, parameters, map));

                Assert.Equal(1, result.Updated);
                Assert.Equal(10, (long)standIn.Items("team", "Documents").Single(i => (string)i["FileLeafRef"] == "a.txt")["Size"]);
                Assert.Equal("alpha", System.Text.Encoding.UTF8.GetString(standIn.FileContent("team", "Documents", "a.txt")));
            }
        }

        [Fact]
        public void ListView_ReadsOnlyTheItemsItsQuerySelects()
        {
            using (var standIn = new SharePointListStandIn("token-1"))
            {
                standIn.CreateList("team", "Customers", new[] { "Email", "Text" }, new[] { "Amount Due", "Number" });
                standIn.AddView("team", "Customers", "Large", "<Where><Gt><FieldRef Name='Amount_x0020_Due' /><Value Type='Number'>5</Value></Gt></Where>");
                foreach (var amount in new[] { 9.0, 1.0, 7.0, 6.0 })
                    standIn.Add("team", "Customers", new JObject { ["Email"] = $"c{amount}@example.test", ["Title"] = "C", ["Amount_x0020_Due"] = amount });

                var parameters = Parameters(standIn);
                parameters["ListView"] = "Large";

                var root = JobRunner.TempFolder();
                var outCsv = Path.Combine(root, "out.csv");
                File.WriteAllText(outCsv, "Email,Title,Amount Due\r\n");
                // QueryLimit 2: three matching items take two pages.
                var result = JobRunner.Run(JobRunner.WriteProject(root, SharePointList, parameters, Csv, new Dictionary<string, string> { { "FileName", outCsv } }, Map));

                Assert.Equal(3, result.Added);
                Assert.DoesNotContain(File.ReadAllLines(outCsv), l => l.StartsWith("\"c1@"));
            }
        }

        [Fact]
        public void CreatedList_TakesTheTitleColumnAsItsTitleFieldAndIsWritten()
        {
            using (var standIn = new SharePointListStandIn("token-1"))
            {
                var parameters = Parameters(standIn);
                parameters["ListName"] = "Orders";

                // As the Studio's "Create SharePoint List" action does it.
                var reader = new Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader();
                reader.Initialize(new DefaultSecurityService());
                reader.Initialize(parameters.Select(p => new ProviderParameter(p.Key, p.Value)).ToList());
                var schema = new DataSchema();
                schema.Map.Add(new DataSchemaItem("Code", typeof(string), true, false, false, 50));
                schema.Map.Add(new DataSchemaItem("Order Total", typeof(decimal), false, false, true, -1));
                reader.CreateList(schema, "Orders", "Code", "GenericList");

                var fields = standIn.Fields("team", "Orders");
                Assert.Equal("Title", fields["Code"]);
                Assert.Equal("Order_x0020_Total", fields["Order Total"]);

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "orders.csv");
                File.WriteAllText(csv, "Code,Order Total\r\nA1,10.5\r\n");
                JobRunner.Run(JobRunner.WriteProject(root, Csv, new Dictionary<string, string> { { "FileName", csv } }, SharePointList, parameters,
                    new[] { new MapColumn("Code", typeof(string), true), new MapColumn("Order Total", typeof(decimal)) }));

                var item = standIn.Items("team", "Orders").Single();
                Assert.Equal("A1", (string)item["Title"]);
                Assert.Equal(10.5m, (decimal)item["Order_x0020_Total"]);
            }
        }
    }
}
