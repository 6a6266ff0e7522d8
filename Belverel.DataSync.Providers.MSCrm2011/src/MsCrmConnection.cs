using System;
using System.Net;
using System.ServiceModel.Description;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.WebServiceClient;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.MSCrm2011.Interfaces;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// Makes signed-in Organization Service proxies from a configuration: the OAuth2 types use the
    /// web endpoint with a bearer token, the others the classic endpoint with Windows, AD or
    /// federated credentials.
    /// </summary>
    public class MsCrmConnection
    {
        private readonly Configuration _configuration;
        private readonly IDataSourceSecurityService _securityService;
        private readonly IRegistryConnectionUpdate _registryUpdate;

        public MsCrmConnection(Configuration configuration, IDataSourceSecurityService securityService, IRegistryConnectionUpdate registryUpdate)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _securityService = securityService;
            _registryUpdate = registryUpdate;
        }

        public Configuration Configuration => _configuration;

        public MsCrmProxy GetProxy()
        {
            if (_configuration.OrganizationUri == null)
                throw new ArgumentException("You must specify the Organisation Service Url.");

            if (_configuration.EndpointType == MsCrmAuthProvider.Oauth2 || _configuration.EndpointType == MsCrmAuthProvider.Oauth2Belverel)
            {
                var webProxy = new OrganizationWebProxyClient(MsCrmProxy.GetOrgainzationServiceUrl(_configuration), _configuration.Timeout, false)
                {
                    SdkClientVersion = "9.0"
                };

                return new MsCrmProxy(webProxy, _configuration, _securityService, _registryUpdate);
            }

            IServiceManagement<IOrganizationService> management = ServiceConfigurationFactory.CreateManagement<IOrganizationService>(_configuration.OrganizationUri);

            var credentials = new AuthenticationCredentials();
            if (_configuration.EndpointType == MsCrmAuthProvider.Windows && string.IsNullOrEmpty(_configuration.Username))
            {
                credentials.ClientCredentials.Windows.ClientCredential = CredentialCache.DefaultNetworkCredentials;
            }
            else if (_configuration.EndpointType == MsCrmAuthProvider.Windows || _configuration.EndpointType == MsCrmAuthProvider.ActiveDirectory)
            {
                credentials.ClientCredentials.Windows.ClientCredential = new NetworkCredential(_configuration.Username, _securityService.DecyptValue(_configuration.Password), _configuration.Domain);
            }
            else
            {
                credentials.ClientCredentials.UserName.UserName = _configuration.Username;
                credentials.ClientCredentials.UserName.Password = _securityService.DecyptValue(_configuration.Password);
            }

            var authenticated = management.Authenticate(credentials);

            var proxy = _configuration.EndpointType != MsCrmAuthProvider.ActiveDirectory && _configuration.EndpointType != MsCrmAuthProvider.Windows && authenticated?.SecurityTokenResponse != null
                ? new OrganizationServiceProxy(management, authenticated.SecurityTokenResponse) { Timeout = _configuration.Timeout }
                : new OrganizationServiceProxy(management, credentials.ClientCredentials) { Timeout = _configuration.Timeout };

            return new MsCrmProxy(proxy, _configuration, _securityService);
        }
    }
}
