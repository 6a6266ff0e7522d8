using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belverel.ServiceStandIns;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belverel.DataSync.ServiceProviders2.Tests
{
    /// <summary>
    /// A SharePoint Online list (047) against the list REST stand-in on 127.0.0.1, with a stored, unexpired
    /// OAuth access token.
    /// </summary>
    public class SharePointOnlineJobTests
    {
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string SharePointList = "Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline";

        private static readonly MapColumn[] Map = { new MapColumn("Email", typeof(string), true), new MapColumn("Title", typeof(string)), new MapColumn("Amount", typeof(double)) };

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
                standIn.CreateList("team", "Customers", new[] { "Email", "Text" }, new[] { "Amount", "Number" });
                standIn.Add("team", "Customers", new JObject { ["Email"] = "alice@example.test", ["Title"] = "Alice", ["Amount"] = 1.0 });
                standIn.Add("team", "Customers", new JObject { ["Email"] = "zed@example.test", ["Title"] = "Zed", ["Amount"] = 9.0 });

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "customers.csv");
                File.WriteAllText(csv, "Email,Title,Amount\r\nalice@example.test,Alice B,1.5\r\nbob@example.test,Bob,2\r\ncarol@example.test,Carol,3\r\n");

                var result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "up")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, SharePointList, Parameters(standIn), Map));

                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);

                var items = standIn.Items("team", "Customers").OrderBy(r => (string)r["Email"]).ToList();
                Assert.Equal(new[] { "Alice B", "Bob", "Carol" }, items.Select(r => (string)r["Title"]));
                Assert.Equal(1.5, (double)items[0]["Amount"]);
                // Deleted items go to the recycle bin by default.
                Assert.Equal("zed@example.test", (string)standIn.RecycleBin("team", "Customers").Single()["Email"]);

                var outCsv = Path.Combine(root, "out.csv");
                File.WriteAllText(outCsv, "Email,Title,Amount\r\n");
                result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "down")).FullName,
                    SharePointList, Parameters(standIn), Csv, new Dictionary<string, string> { { "FileName", outCsv } }, Map));

                Assert.Equal(3, result.Added);
                Assert.Contains("\"bob@example.test\",\"Bob\",2", File.ReadAllLines(outCsv));
            }
        }
    }
}
