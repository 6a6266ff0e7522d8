using System;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.MSCrm2011.Interfaces;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// How the Dynamics providers sign in to the Organization Service. The password, client
    /// secret and tokens are held encrypted.
    /// </summary>
    public enum MsCrmAuthProvider
    {
        Windows,
        Federated,
        ActiveDirectory,
        Oauth2,
        Oauth2Belverel
    }

    /// <summary>
    /// Connection settings shared by the Dynamics readers.
    /// </summary>
    public class Configuration
    {
        public MsCrmAuthProvider EndpointType { get; set; } = MsCrmAuthProvider.Oauth2Belverel;
        public string OrganisationServiceUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string AuthoriseUrl { get; set; }
        public string TokenUrl { get; set; }
        public string Scope { get; set; }
        public string Prompt { get; set; }
        public string GrantType { get; set; }
        public string CertificateThumbprint { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime Expires { get; set; } = new DateTime(1970, 1, 1);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(2);

        /// <summary>
        /// The Organization Service address, null while no URL is set.
        /// </summary>
        public Uri OrganizationUri => string.IsNullOrEmpty(OrganisationServiceUrl) ? null : new Uri(OrganisationServiceUrl);

        public MsCrmConnection GetConnection(IDataSourceSecurityService securityService, IRegistryConnectionUpdate registryUpdate)
        {
            return new MsCrmConnection(this, securityService, registryUpdate);
        }
    }
}
