using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belverel.ServiceStandIns;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Xunit;

namespace Belverel.DataSync.ServiceProviders2.Tests
{
    /// <summary>
    /// Dynamics 365 (007) against the Organization Service stand-in on 127.0.0.1 (SOAP through the SDK's
    /// OrganizationWebProxyClient), with a stored, unexpired OAuth access token.
    /// </summary>
    public class DynamicsJobTests
    {
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string Dynamics = "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011";
        private const string DynamicsManyToMany = "Belverel.DataSync.Providers.MSCrm2011.MSCrmManyToManyDataSourceReader, Belverel.DataSync.Providers.MSCrm2011";
        private const string DynamicsOptionSet = "Belverel.DataSync.Providers.MSCrm2011.MSCrmOptionSetDataSourceReader, Belverel.DataSync.Providers.MSCrm2011";
        private const string DynamicsFetchXml = "Belverel.DataSync.Providers.MSCrm2011.MSCrmFetchXmlDataSourceReader, Belverel.DataSync.Providers.MSCrm2011";

        private static DynamicsStandIn StandIn()
        {
            var standIn = new DynamicsStandIn("token-1");
            standIn.RegisterEntity("account", ("accountnumber", AttributeTypeCode.String), ("name", AttributeTypeCode.String),
                ("revenue", AttributeTypeCode.Money), ("industrycode", AttributeTypeCode.Picklist));
            standIn.SetOptions("account", "industrycode", "Accounting", "Consulting");
            return standIn;
        }

        private static Dictionary<string, string> Connection(DynamicsStandIn standIn, params (string Name, string Value)[] more)
        {
            var parameters = new Dictionary<string, string>
            {
                { "OrganisationServiceUrl", standIn.OrganizationUrl }, { "CrmAuthenticationProvider", "Oauth2" },
                { "OAuth_TokenUrl", standIn.BaseUrl + "/token" }, { "OAuth_ClientId", "client-1" },
                { "OAuth_AccessToken", "token-1" }, { "OAuth_TokenExpires", DateTime.UtcNow.AddHours(1).ToString("o") },
                // 2 makes the reads take two pages.
                { "PageSize", "2" }
            };
            foreach (var p in more)
                parameters[p.Name] = p.Value;
            return parameters;
        }

        private static Entity Account(string number, string name, decimal revenue, int industry)
        {
            return new Entity("account") { ["accountnumber"] = number, ["name"] = name, ["revenue"] = new Money(revenue), ["industrycode"] = new OptionSetValue(industry) };
        }

        [Fact]
        public void EntityJob_ReadsEveryPageOfTheEntity()
        {
            using (var standIn = StandIn())
            {
                standIn.Add(Account("A1", "Alice", 1.5m, 1));
                standIn.Add(Account("B2", "Bob", 2, 2));
                standIn.Add(Account("C3", "Carol", 3, 1));

                var root = JobRunner.TempFolder();
                var outCsv = Path.Combine(root, "out.csv");
                File.WriteAllText(outCsv, "accountnumber,name,revenue,industrycode\r\n");
                // PageSize 2: three records take two pages.
                var result = JobRunner.Run(JobRunner.WriteProject(root, Dynamics, Connection(standIn, ("Entity", "account")),
                    Csv, new Dictionary<string, string> { { "FileName", outCsv } },
                    new[] { new MapColumn("accountnumber", typeof(string), true), new MapColumn("name", typeof(string)), new MapColumn("revenue", typeof(decimal)), new MapColumn("industrycode", typeof(int)) }));

                Assert.Equal(3, result.Added);
                Assert.Contains("\"A1\",\"Alice\",1.5,1", File.ReadAllLines(outCsv));
                Assert.Contains("\"B2\",\"Bob\",2,2", File.ReadAllLines(outCsv));
            }
        }

        [Fact]
        public void EntityJob_CreatesUpdatesDeletes()
        {
            using (var standIn = StandIn())
            {
                standIn.Add(Account("A1", "Alice", 1, 1));
                standIn.Add(Account("Z9", "Zed", 9, 2));

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "accounts.csv");
                File.WriteAllText(csv, "accountnumber,name,revenue,industrycode\r\nA1,Alice B,1.5,1\r\nB2,Bob,2,2\r\nC3,Carol,3,1\r\n");
                var map = new[] { new MapColumn("accountnumber", typeof(string), true), new MapColumn("name", typeof(string)), new MapColumn("revenue", typeof(decimal)), new MapColumn("industrycode", typeof(int)) };

                var result = JobRunner.Run(JobRunner.WriteProject(root, Csv, new Dictionary<string, string> { { "FileName", csv } }, Dynamics, Connection(standIn, ("Entity", "account")), map));

                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);
                var accounts = standIn.Records("account").OrderBy(e => e.GetAttributeValue<string>("accountnumber")).ToList();
                Assert.Equal(new[] { "Alice B", "Bob", "Carol" }, accounts.Select(e => e.GetAttributeValue<string>("name")));
                Assert.Equal(1.5m, accounts[0].GetAttributeValue<Money>("revenue").Value);
                Assert.Equal(2, accounts[1].GetAttributeValue<OptionSetValue>("industrycode").Value);
            }
        }

        [Fact]
        public void ListMemberJob_AddsAndRemovesMembers()
        {
            using (var standIn = StandIn())
            {
                standIn.RegisterEntity("list", ("listname", AttributeTypeCode.String));
                standIn.RegisterEntity("listmember", ("listid", AttributeTypeCode.Lookup), ("entityid", AttributeTypeCode.Lookup));
                var list = standIn.Add(new Entity("list") { ["listname"] = "Customers" });
                var accounts = new[] { "A1", "B2", "C3" }.Select(n => standIn.Add(Account(n, n, 1, 1))).ToArray();
                standIn.Add(new Entity("listmember") { ["listid"] = new EntityReference("list", list), ["entityid"] = new EntityReference("account", accounts[2]) });

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "members.csv");
                File.WriteAllText(csv, $"listid,entityid\r\n{list},{accounts[0]}\r\n{list},{accounts[1]}\r\n");
                var result = JobRunner.Run(JobRunner.WriteProject(root, Csv, new Dictionary<string, string> { { "FileName", csv } },
                    Dynamics, Connection(standIn, ("Entity", "listmember")), new[] { new MapColumn("listid", typeof(Guid), true), new MapColumn("entityid", typeof(Guid), true) }));

                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Deleted);
                Assert.Equal(accounts.Take(2).OrderBy(g => g), standIn.Records("listmember").Select(e => e.GetAttributeValue<EntityReference>("entityid").Id).OrderBy(g => g));
            }
        }

        [Fact]
        public void FetchXmlJob_ReadsOnlyTheRecordsItsFilterSelects()
        {
            using (var standIn = StandIn())
            {
                foreach (var revenue in new[] { 9, 1, 7, 6 })
                    standIn.Add(Account("N" + revenue, "Account " + revenue, revenue, 1));

                var fetchXml = "<fetch><entity name=\"account\"><attribute name=\"accountnumber\" /><attribute name=\"revenue\" />" +
                               "<filter><condition attribute=\"revenue\" operator=\"gt\" value=\"5\" /></filter></entity></fetch>";

                var root = JobRunner.TempFolder();
                var outCsv = Path.Combine(root, "out.csv");
                File.WriteAllText(outCsv, "accountnumber,revenue\r\n");
                // PageSize 2: three matching records take two pages.
                var result = JobRunner.Run(JobRunner.WriteProject(root, DynamicsFetchXml, Connection(standIn, ("FetchXml", fetchXml)),
                    Csv, new Dictionary<string, string> { { "FileName", outCsv } },
                    new[] { new MapColumn("accountnumber", typeof(string), true), new MapColumn("revenue", typeof(decimal)) }));

                Assert.Equal(3, result.Added);
                Assert.DoesNotContain(File.ReadAllLines(outCsv), l => l.StartsWith("\"N1\""));
                Assert.Contains("\"N7\",7", File.ReadAllLines(outCsv));
            }
        }
    
        [Fact]
        public void ManyToManyJob_AssociatesAndDisassociatesThenReadsTheLinks()
        {
            using (var standIn = StandIn())
            {
                standIn.RegisterEntity("lead", ("subject", AttributeTypeCode.String));
                standIn.RegisterRelationship("accountleads_association", "account", "lead");
                var account = standIn.Add(Account("A1", "Alice", 1, 1));
                var leads = new[] { "one", "two", "three" }.Select(s => standIn.Add(new Entity("lead") { ["subject"] = s })).ToArray();
                standIn.Add(new Entity("accountleads_association") { ["accountid"] = account, ["leadid"] = leads[2] });

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "links.csv");
                File.WriteAllText(csv, $"accountid,leadid\r\n{account},{leads[0]}\r\n{account},{leads[1]}\r\n");
                var map = new[] { new MapColumn("accountid", typeof(Guid), true), new MapColumn("leadid", typeof(Guid), true) };
                var parameters = Connection(standIn, ("Relationship", "accountleads_association"));

                var result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "up")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, DynamicsManyToMany, parameters, map));

                Assert.Equal(2, result.Added);
                Assert.Equal(1, result.Deleted);
                Assert.Equal(new[] { leads[0], leads[1] }.OrderBy(g => g), standIn.Records("accountleads_association").Select(e => e.GetAttributeValue<Guid>("leadid")).OrderBy(g => g));

                // Run again: the links read back equal the file.
                result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "again")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, DynamicsManyToMany, parameters, map));
                Assert.Equal(0, result.Added + result.Updated + result.Deleted);
            }
        }

        [Fact]
        public void OptionSetJob_InsertsRelabelsAndDeletesOptions()
        {
            using (var standIn = StandIn())
            {
                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "options.csv");
                // 1 Accounting is relabelled, 2 Consulting deleted, 3 Retail inserted.
                File.WriteAllText(csv, "id,name\r\n1,Accounting & Tax\r\n3,Retail\r\n");

                var result = JobRunner.Run(JobRunner.WriteProject(root, Csv, new Dictionary<string, string> { { "FileName", csv } },
                    DynamicsOptionSet, Connection(standIn, ("Entity", "account"), ("List", "industrycode"), ("LanguageCode", "1033")),
                    new[] { new MapColumn("id", typeof(int), true), new MapColumn("name", typeof(string)) }));

                Assert.Equal(1, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);
                Assert.Equal(new Dictionary<int, string> { { 1, "Accounting & Tax" }, { 3, "Retail" } }, standIn.Options("account", "industrycode"));
            }
        }
    }
}
