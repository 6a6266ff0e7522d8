using Belverel.DataSync.Providers.AmazonS3;
using Belverel.DataSync.Providers.Azure;
using Xunit;

namespace Belverel.DataSync.ServiceProviders.Tests
{
    /// <summary>
    /// The jobs above start behind the providers' licence checks, which stay in force: a run without the service's
    /// claim is refused.
    /// </summary>
    public class LicenceRuleTests
    {
        [Fact]
        public void CloudReaders_RefuseARunWithoutTheirClaim()
        {
            using (var request = new LicenseValidatorRequest { Mode = LicenseValidatorRequestMode.None })
            {
                Assert.False(new AmazonS3DataSourceReader().Validate(request).IsValid);
                Assert.False(new AmazonSimpleDbDataSourceReader().Validate(request).IsValid);
                Assert.False(new AzureTableDataSourceReader().Validate(request).IsValid);
                Assert.False(new AzureBlobDataSourceReader().Validate(request).IsValid);
                Assert.Equal("Amazon", new AmazonS3DataSourceReader().Validate(request).ProviderName);
            }
        }
    }
}
