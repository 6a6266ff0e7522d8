using System.Collections.Generic;
using System.IO;
using Belverel.DataSync.Providers.MSCrm2011;
using Xunit;

namespace Belverel.DataSync.ServiceProviders2.Tests
{
    /// <summary>
    /// Dynamics 365 (007): the load of a saved connection and the licence rule in front of every run (the jobs
    /// themselves are in DynamicsJobTests).
    /// </summary>
    public class DynamicsRuleTests
    {
        [Fact]
        public void SavedProject_LoadsTheConnectionAndTheRunNeedsADynamicsClaim()
        {
            var root = JobRunner.TempFolder();
            var csv = Path.Combine(root, "a.csv");
            File.WriteAllText(csv, "name\r\n");

            var projectFile = JobRunner.WriteProject(root,
                "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers", new Dictionary<string, string> { { "FileName", csv } },
                "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011", new Dictionary<string, string>
                {
                    { "OrganisationServiceUrl", "https://127.0.0.1/XRMServices/2011/Organization.svc" }, { "CrmAuthenticationProvider", "Oauth2" },
                    { "Entity", "account" }, { "OAuth_ClientId", "client-1" }, { "HttpRequestTimeout", "00:01:30" }
                },
                new[] { new MapColumn("name", typeof(string), true) });

            var project = SynchronisationProject.Open(File.ReadAllText(projectFile), projectFile);
            var reader = Assert.IsType<MSCrmDataSourceReader>(project.DestData);

            Assert.Equal(MsCrmAuthProvider.Oauth2, reader.Configuration.EndpointType);
            Assert.Equal("client-1", reader.Configuration.ClientId);
            Assert.Equal("/XRMServices/2011/Organization.svc", reader.Configuration.OrganizationUri.AbsolutePath);
            Assert.Equal(System.TimeSpan.FromSeconds(90), reader.Timeout);

            using (var request = new LicenseValidatorRequest { Mode = LicenseValidatorRequestMode.Export })
            {
                Assert.False(reader.Validate(request).IsValid);
            }

            using (var request = new LicenseValidatorRequest { Mode = LicenseValidatorRequestMode.Trial })
            {
                Assert.True(reader.Validate(request).IsValid);
            }
        }
    }
}
