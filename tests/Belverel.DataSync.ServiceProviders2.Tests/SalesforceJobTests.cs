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
    /// Salesforce (013) against the Salesforce REST stand-in on 127.0.0.1, with a stored, unexpired access token
    /// (the sign-in hosts are never called).
    /// </summary>
    public class SalesforceJobTests
    {
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string Salesforce = "Belverel.DataSync.Providers.Salesforce.SalesforceDataSourceReader, Belverel.DataSync.Providers.Salesforce";

        private static Dictionary<string, string> Parameters(SalesforceStandIn standIn, string token = "token-1") => new Dictionary<string, string>
        {
            { "InstanceUrl", standIn.BaseUrl }, { "ApiVersion", "/services/data/" + SalesforceStandIn.Version },
            { "AccessToken", token }, { "TokenExpires", DateTime.UtcNow.AddHours(1).ToString("o") }, { "ObjectName", "Contact" }
        };

        private static readonly MapColumn[] Map = { new MapColumn("Email", typeof(string), true), new MapColumn("LastName", typeof(string)), new MapColumn("Amount", typeof(double)) };

        [Fact]
        public void SalesforceJob_InsertsUpdatesDeletesThenQueries()
        {
            using (var standIn = new SalesforceStandIn("token-1") { PageSize = 2 })
            {
                standIn.AddObject("Contact", new[] { "LastName", "string" }, new[] { "Email", "email" }, new[] { "Amount", "double" });
                var aliceId = standIn.Insert("Contact", new JObject { ["LastName"] = "Alice", ["Email"] = "alice@example.test", ["Amount"] = 1.0 });
                standIn.Insert("Contact", new JObject { ["LastName"] = "Zed", ["Email"] = "zed@example.test", ["Amount"] = 9.0 });

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "contacts.csv");
                File.WriteAllText(csv, "Email,LastName,Amount\r\nalice@example.test,Alice B,1.5\r\nbob@example.test,Bob,2\r\ncarol@example.test,Carol,3\r\n");

                // CSV -> Salesforce: describe, SOQL query of the target, insert two, update one, delete one.
                var result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "up")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, Salesforce, Parameters(standIn), Map));

                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);
                Assert.Empty(result.Messages);

                var records = standIn.Records("Contact");
                Assert.Equal(new[] { "Alice B", "Bob", "Carol" }, records.Select(r => (string)r["LastName"]).OrderBy(n => n));
                Assert.Equal(1.5, (double)records.Single(r => (string)r["Id"] == aliceId)["Amount"]);

                // Salesforce -> CSV: the query answers in pages of two, so the reader follows nextRecordsUrl.
                var outCsv = Path.Combine(root, "out.csv");
                File.WriteAllText(outCsv, "Email,LastName,Amount\r\n");
                result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "down")).FullName,
                    Salesforce, Parameters(standIn), Csv, new Dictionary<string, string> { { "FileName", outCsv } }, Map));

                Assert.Equal(3, result.Added);
                Assert.Equal(4, File.ReadAllLines(outCsv).Length);
                Assert.Contains("\"carol@example.test\",\"Carol\",3", File.ReadAllLines(outCsv));
            }
        }

        [Fact]
        public void ExpiredTokenWithoutRefreshToken_AsksForAuthorisationWithoutCallingOut()
        {
            using (var standIn = new SalesforceStandIn("token-1"))
            {
                standIn.AddObject("Contact", new[] { "LastName", "string" });
                var parameters = Parameters(standIn);
                parameters["TokenExpires"] = DateTime.UtcNow.AddHours(-1).ToString("o");

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "out.csv");
                File.WriteAllText(csv, "LastName\r\n");

                var error = Assert.Throws<ApplicationException>(() => JobRunner.Run(JobRunner.WriteProject(root,
                    Salesforce, parameters, Csv, new Dictionary<string, string> { { "FileName", csv } }, new[] { new MapColumn("LastName", typeof(string), true) })));
                Assert.Contains("authorise the connection again", error.Message);
            }
        }
    }
}
