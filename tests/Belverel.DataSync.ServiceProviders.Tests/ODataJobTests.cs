using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using ODataServiceStandIn;
using Xunit;

namespace Belverel.DataSync.ServiceProviders.Tests
{
    /// <summary>
    /// OData v4 job against the in-memory OData stand-in on 127.0.0.1, run from a .dsprj.
    /// </summary>
    public class ODataJobTests
    {
        private const string OData = "Belverel.DataSync.Providers.OData.ODataDataSourceReader, Belverel.DataSync.Providers.OData";
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";

        private static readonly MapColumn[] ContactMap =
        {
            new MapColumn("Id", typeof(int), true), new MapColumn("FullName", typeof(string)),
            new MapColumn("Age", typeof(int)), new MapColumn("AccountId", typeof(int))
        };

        private static ODataService Service()
        {
            var service = new ODataService(2,
                new EntitySetDefinition { Name = "Accounts", TypeName = "Account", Properties = { { "Name", "Edm.String" } } },
                new EntitySetDefinition
                {
                    Name = "Contacts", TypeName = "Contact",
                    Properties = { { "FullName", "Edm.String" }, { "Age", "Edm.Int32" } },
                    Navigation = { { "Account", "Accounts" } }
                });
            service.Add("Accounts", new JObject { ["Id"] = 1, ["Name"] = "Contoso" });
            service.Add("Accounts", new JObject { ["Id"] = 2, ["Name"] = "Fabrikam" });
            return service;
        }

        private static Dictionary<string, string> ODataParameters(string url) => new Dictionary<string, string>
        {
            { "ServiceUrl", url }, { "Entity", "Contacts" }, { "Binding", "AccountId;System.Int32;$.Account.Id;Account;Accounts" }
        };

        [Fact]
        public void ODataJob_WritesWithETagsAndBindingsThenReadsPages()
        {
            using (var service = Service())
            {
                service.Add("Contacts", new JObject { ["Id"] = 1, ["FullName"] = "Alice", ["Age"] = 30 });
                service.Add("Contacts", new JObject { ["Id"] = 9, ["FullName"] = "Old", ["Age"] = 99 });

                var root = JobRunner.TempFolder();
                var source = Path.Combine(root, "contacts.csv");
                File.WriteAllText(source, "Id,FullName,Age,AccountId\r\n1,Alice Smith,31,2\r\n2,Bob,40,1\r\n3,Carol,52,2\r\n");

                var write = JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "write")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", source } }, OData, ODataParameters(service.BaseUrl), ContactMap);
                var result = JobRunner.Run(write);

                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);
                Assert.Empty(result.Messages);
                Assert.Equal(new[] { 1, 2, 3 }, service.Keys("Contacts"));
                var alice = service.Get("Contacts", 1);
                Assert.Equal("Alice Smith", (string)alice["FullName"]);
                Assert.Equal(2, (int)alice["Account"]["Id"]);
                Assert.Equal("Contoso", (string)service.Get("Contacts", 2)["Account"]["Name"]);

                // OData -> CSV: three rows over two pages, the bound column read through $expand.
                var target = Path.Combine(root, "copy.csv");
                File.WriteAllText(target, "Id,FullName,Age,AccountId\r\n");
                var read = JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "read")).FullName,
                    OData, ODataParameters(service.BaseUrl), Csv, new Dictionary<string, string> { { "FileName", target } }, ContactMap);
                result = JobRunner.Run(read);

                Assert.Equal(3, result.Added);
                Assert.Contains("3,\"Carol\",52,2", File.ReadAllLines(target));

                // The same binding in bracket-quoted JSONPath also expands the navigation property.
                File.WriteAllText(target, "Id,FullName,Age,AccountId\r\n");
                var parameters = ODataParameters(service.BaseUrl);
                parameters["Binding"] = "AccountId;System.Int32;$['Account'].Id;Account;Accounts";
                JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "quoted")).FullName,
                    OData, parameters, Csv, new Dictionary<string, string> { { "FileName", target } }, ContactMap));
                Assert.Contains("3,\"Carol\",52,2", File.ReadAllLines(target));
            }
        }
    
        [Fact]
        public void ODataWriter_AddWithTheAdditionalUriParameterReadsTheGeneratedKey()
        {
            using (var service = Service())
            {
                var root = JobRunner.TempFolder();
                var source = Path.Combine(root, "contacts.csv");
                File.WriteAllText(source, "Id,FullName,Age,AccountId\r\n1,Alice,30,1\r\n");
                var parameters = ODataParameters(service.BaseUrl);
                parameters["UriAdditionalParameter"] = "tenant=contoso";
                parameters["IncludeUriAdditionalParameterInWrite"] = "true";

                var result = JobRunner.Run(JobRunner.WriteProject(root,
                    Csv, new Dictionary<string, string> { { "FileName", source } }, OData, parameters, ContactMap));

                Assert.Equal(1, result.Added);
                Assert.Empty(result.Messages);
                Assert.Equal(new[] { 1 }, service.Keys("Contacts"));
            }
        }
    
        [Fact]
        public void ODataWriter_StaleETagKeepsTheOtherChange()
        {
            using (var service = Service())
            {
                service.Add("Contacts", new JObject { ["Id"] = 1, ["FullName"] = "Alice", ["Age"] = 30 });

                var root = JobRunner.TempFolder();
                var source = Path.Combine(root, "contacts.csv");
                File.WriteAllText(source, "Id,FullName,Age,AccountId\r\n1,Alice Smith,31,2\r\n");
                var project = JobRunner.WriteProject(root,
                    Csv, new Dictionary<string, string> { { "FileName", source } }, OData, ODataParameters(service.BaseUrl), ContactMap);

                // Another client changes the contact after it was read: the If-Match of the update no longer matches.
                var error = Assert.Throws<WebException>(() => JobRunner.Run(project, () =>
                {
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        client.UploadString(service.BaseUrl + "Contacts(1)", "PATCH", "{\"Age\":35}");
                    }
                }));

                Assert.Equal(412, (int)((HttpWebResponse)error.Response).StatusCode);
                Assert.Equal("Alice", (string)service.Get("Contacts", 1)["FullName"]);
                Assert.Equal(35, (int)service.Get("Contacts", 1)["Age"]);
            }
        }
    }
}
