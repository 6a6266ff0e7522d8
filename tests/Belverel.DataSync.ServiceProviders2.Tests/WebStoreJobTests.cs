using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belverel.ServiceStandIns;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belverel.DataSync.ServiceProviders2.Tests
{
    /// <summary>
    /// Ouvvi lists (010) against the list API stand-in on 127.0.0.1 with Basic authentication.
    /// </summary>
    public class WebStoreJobTests
    {
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string WebStore = "Belverel.DataSync.Providers.WebStore.WebStoreDataSourceReader, Belverel.DataSync.Providers.WebStore";

        private static readonly MapColumn[] Map = { new MapColumn("Email", typeof(string), true), new MapColumn("Name", typeof(string)), new MapColumn("Amount", typeof(decimal)) };

        private static Dictionary<string, string> Parameters(ListApiStandIn standIn, string updateBatchSize = "50") => new Dictionary<string, string>
        {
            { "Url", standIn.ApiUrl }, { "ListName", "Customers" }, { "AuthenticationType", "BasicAuth" },
            { "Username", "ouvvi" }, { "Password", "secret" }, { "UpdateBatchSize", updateBatchSize },
            // As a saved project holds them after the designer read the schema; 2 makes the read take two pages.
            { "ReadBatchSize", "2" }
        };

        private static ListApiStandIn StandIn()
        {
            var standIn = new ListApiStandIn("ouvvi", "secret");
            standIn.CreateList("Customers", new[] { "Email", "System.String" }, new[] { "Name", "System.String" }, new[] { "Amount", "System.Decimal" });
            standIn.Add("Customers", new JObject { ["Email"] = "alice@example.test", ["Name"] = "Alice", ["Amount"] = 1m });
            standIn.Add("Customers", new JObject { ["Email"] = "zed@example.test", ["Name"] = "Zed", ["Amount"] = 9m });
            return standIn;
        }

        [Theory]
        [InlineData("50")] // batch writer
        [InlineData("1")] // row by row (WebStoreAutomationDataSourceWriter)
        public void ListJob_AddsUpdatesDeletesThenReads(string updateBatchSize)
        {
            using (var standIn = StandIn())
            {
                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "customers.csv");
                File.WriteAllText(csv, "Email,Name,Amount\r\nalice@example.test,Alice B,1.5\r\nbob@example.test,Bob,2\r\ncarol@example.test,Carol,3\r\n");

                var result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "up")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, WebStore, Parameters(standIn, updateBatchSize), Map));

                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);
                Assert.Empty(result.Messages);

                var rows = standIn.Rows("Customers").OrderBy(r => (string)r["Email"]).ToList();
                Assert.Equal(new[] { "Alice B", "Bob", "Carol" }, rows.Select(r => (string)r["Name"]));
                Assert.Equal(1.5m, (decimal)rows[0]["Amount"]);

                var outCsv = Path.Combine(root, "out.csv");
                File.WriteAllText(outCsv, "Email,Name,Amount\r\n");
                result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "down")).FullName,
                    WebStore, Parameters(standIn), Csv, new Dictionary<string, string> { { "FileName", outCsv } }, Map));

                Assert.Equal(3, result.Added);
                Assert.Contains("\"bob@example.test\",\"Bob\",2", File.ReadAllLines(outCsv));
            }
        }

        [Fact]
        public void WrongPassword_IsRefusedByTheListApi()
        {
            using (var standIn = StandIn())
            {
                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "out.csv");
                File.WriteAllText(csv, "Email\r\n");
                var parameters = Parameters(standIn);
                parameters["Password"] = "wrong";

                var error = Assert.Throws<System.Net.WebException>(() => JobRunner.Run(JobRunner.WriteProject(root,
                    WebStore, parameters, Csv, new Dictionary<string, string> { { "FileName", csv } }, new[] { new MapColumn("Email", typeof(string), true) })));
                Assert.Equal(System.Net.HttpStatusCode.Unauthorized, ((System.Net.HttpWebResponse)error.Response).StatusCode);
            }
        }
    }
}
