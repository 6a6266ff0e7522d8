using System;
using System.Collections.Generic;
using System.Linq;
using Belverel._37Signals.Provider;
using Belverel.ServiceStandIns;
using Xunit;

namespace Belverel.DataSync.ServiceProviders2.Tests
{
    /// <summary>
    /// The Highrise people provider (029), loaded by its type name as hosts load providers, against the
    /// Highrise XML stand-in on 127.0.0.1.
    /// </summary>
    public class HighriseJobTests
    {
        private static I37Provider Provider(HighriseStandIn standIn, string apiKey, string tag)
        {
            var provider = (I37Provider)Activator.CreateInstance(Type.GetType("Belverel._37Signals.Provider.Highrise.HighrisePersonProvider, Belverel.37Signals.Provider", true), true);
            provider.Url = standIn.BaseUrl;
            provider.ApiKey = apiKey;
            provider.Tag = tag;
            provider.Side = DataSchemaSide.ColumnA;
            provider.SchemaMap = provider.GetDefaultDataSchema();
            return provider;
        }

        [Fact]
        public void PeopleWithTheirCompany_AreReadWithTheTagFilter()
        {
            using (var standIn = new HighriseStandIn("key-1"))
            {
                var acme = standIn.AddCompany("Acme", "1 High St", "Leeds", "West Yorkshire", "LS1 1AA", "UK");
                standIn.AddPerson("Alice", "Smith", "CEO", acme, "alice@acme.test", "0113 000", new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), 7);
                standIn.AddPerson("Bob", "Jones", "Clerk", null, "bob@example.test", null, new DateTime(2024, 2, 1, 0, 0, 0, DateTimeKind.Utc));
                standIn.AddPerson("Zoë", "Łukasz", "Clerk", null, null, null, new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc));

                var provider = Provider(standIn, "key-1", null);
                var dt = provider.GetDataTable(provider.SchemaMap.GetDataTable());

                var rows = dt.Rows.Cast<DataTableStoreRow>().ToList();
                Assert.Equal(3, rows.Count);
                Assert.Equal("Łukasz", rows.Single(r => (string)r["FirstName"] == "Zoë")["LastName"]);
                var alice = rows.Single(r => (string)r["FirstName"] == "Alice");
                Assert.Equal("Acme", alice["CompanyName"]);
                Assert.Equal("Leeds", alice["AddressWorkCity"]);
                Assert.Equal("alice@acme.test", alice["EmailWork"]);
                Assert.Equal("0113 000", alice["PhoneWork"]);
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), ((DateTime)alice["Created"]).ToUniversalTime());
                Assert.Null(rows.Single(r => (string)r["FirstName"] == "Bob")["CompanyName"]);

                // Tag 7 keeps only Alice.
                provider = Provider(standIn, "key-1", "7");
                dt = provider.GetDataTable(provider.SchemaMap.GetDataTable());
                Assert.Equal(new[] { "Alice" }, dt.Rows.Cast<DataTableStoreRow>().Select(r => (string)r["FirstName"]));
            }
        }

        [Fact]
        public void WrongApiKey_IsRefused()
        {
            using (var standIn = new HighriseStandIn("key-1"))
            {
                var provider = Provider(standIn, "other", null);
                var error = Assert.Throws<System.Net.WebException>(() => provider.GetDataTable(provider.SchemaMap.GetDataTable()));
                Assert.Equal(System.Net.HttpStatusCode.Unauthorized, ((System.Net.HttpWebResponse)error.Response).StatusCode);
            }
        }
    }
}
