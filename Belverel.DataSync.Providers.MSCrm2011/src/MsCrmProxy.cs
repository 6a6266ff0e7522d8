using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.WebServiceClient;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.OAuth;
using Belverel.DataSync.Providers.MSCrm2011.Interfaces;
using Belverel.DataSync.Providers.UI.OAuth;
using AuthenticationCredentials = Microsoft.Xrm.Sdk.Client.AuthenticationCredentials;
using Component = System.ComponentModel.Component;
using Form = System.Windows.Forms.Form;
using Task = System.Threading.Tasks.Task;
using Utility = Belverel.DataSync.Utility;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// A proxy class that encapsulates all the member fields and methods of the Microsoft's org service proxy and can be passed around as a single object reference.
    /// This proxy class also allows the developers to bypass custom plugin executions when using the service.
    /// Do note that the proxy is not static/serialization friendly by design.
    /// </summary>
    public sealed class MsCrmProxy : IOrganizationService, IOAuthConfigurationService, IOAuthWebConnection, IDisposable
    {
        /// <summary>
        /// Exactly one of _proxy and _webProxy is set, depending on the constructor used. Every
        /// member branches on which one is non-null.
        /// </summary>
        private readonly OrganizationServiceProxy _proxy;
        private readonly OrganizationWebProxyClient _webProxy;
        private readonly OAuthAuthoriseOperation _oauthOperation;
        private readonly IDataSourceSecurityService _securityService;
        private readonly IRegistryConnectionUpdate _registryProvider;
        private readonly Configuration _configuration;

        /// <summary>
        /// This holds the OAuth dialog only while ShowDialog is running, so CloseMe and CancelMe
        /// can reach it from elsewhere.
        /// </summary>
        private OAuthWebConnection _dialog;

        /// <summary>
        /// Gets the interface which upon which we can make requests.
        /// </summary>
        private IOrganizationService OrganizationService => GetOrganizationService();

        /// <summary>
        /// A flag used to bypass the custom plugin executions.
        /// </summary>
        public bool BypassPluginExecution { get; set; }

        public bool EnableAffinityCookie { get; set; } = true;

        public MsCrmProxy(OrganizationServiceProxy proxy, Configuration configuration, IDataSourceSecurityService securityService)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _securityService = securityService ?? throw new ArgumentNullException(nameof(securityService));

            _proxy = proxy ?? throw new ArgumentNullException(nameof(proxy));
        }

        /// <summary>
        /// This constructor obtains a token right away, which may open the OAuth dialog or refresh
        /// the token before construction finishes.
        /// </summary>
        public MsCrmProxy(OrganizationWebProxyClient proxy, Configuration configuration, IDataSourceSecurityService securityService, IRegistryConnectionUpdate registryProvider)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _securityService = securityService ?? throw new ArgumentNullException(nameof(securityService));
            _registryProvider = registryProvider;

            // _oauthOperation receives this object as both its configuration service and its web
            // connection, so it calls back into GetOAuthConfiguration, ShowDialog and
            // UpdateOAuthConfiguration.
            _oauthOperation = new OAuthAuthoriseOperation(this, this);

            _webProxy = proxy ?? throw new ArgumentNullException(nameof(proxy));

            // Mono's WCF client builds its serializers without the SDK's KnownTypesResolver, so
            // the Microsoft.Crm.Sdk.Proxy messages (e.g. RetrieveVersionRequest) are unknown there.
            foreach (var operation in _webProxy.Endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<System.ServiceModel.Description.DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesOperationBehavior(operation));
            }

            _webProxy.HeaderToken = _oauthOperation.AuthorizeOrRefreshToken().AccessToken;
        }

        private sealed class KnownTypesOperationBehavior : System.ServiceModel.Description.DataContractSerializerOperationBehavior
        {
            public KnownTypesOperationBehavior(System.ServiceModel.Description.OperationDescription operation) : base(operation)
            {
                MaxItemsInObjectGraph = int.MaxValue;
            }

            public override System.Runtime.Serialization.XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return new System.Runtime.Serialization.DataContractSerializer(type, name, ns, knownTypes, MaxItemsInObjectGraph, IgnoreExtensionDataObject, false, null, new KnownTypesResolver());
            }
        }

        #region Authorized Organization Service Methods

        /// <summary>
        /// Gets a reference to either OrganizationServiceProxy or OrganizationWebProxy depending on initialization of either methods.
        /// </summary>
        /// <returns>An authorized IOrganizationService reference.</returns>
        private IOrganizationService GetOrganizationService()
        {
            if (_webProxy != null)
            {
                // The affinity behaviour is added when the cookie is disabled and removed when it
                // is enabled, so the behaviour works as the opt-out. The contains check stops it
                // from being added twice across repeated calls.
                if (EnableAffinityCookie)
                {
                    if (_webProxy.Endpoint.EndpointBehaviors.Contains(typeof(MSCrmAffinityCookieServiceBehavior)))
                        _webProxy.Endpoint.EndpointBehaviors.Remove(typeof(MSCrmAffinityCookieServiceBehavior));
                }
                else
                {
                    if (!_webProxy.Endpoint.EndpointBehaviors.Contains(typeof(MSCrmAffinityCookieServiceBehavior)))
                        _webProxy.Endpoint.EndpointBehaviors.Add(new MSCrmAffinityCookieServiceBehavior());
                }
            }

            // The classic proxy takes precedence when both are set. Only the web proxy gets the
            // affinity handling above.
            return _proxy ?? (IOrganizationService)_webProxy;
        }

        /// <summary>
        /// Associates the records in one entity with one or more records in another entity,
        /// through the N:N (many-to-many) relationship specified.
        /// <para>For the list of entities that support this message, see Messages by Entity (???).</para>
        /// </summary>
        /// <param name="entityName">The logical name of the entity you are associating to (the base entity).</param>
        /// <param name="entityId">The record identifier (GUID) of the record being associated.</param>
        /// <param name="relationship">The many-to-many relationship between the two entities.</param>
        /// <param name="relatedEntities">A collection of entity references (entity type name and ID pairs) that identify the records involved in the association.</param>
        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            ApplyOAuthAccessToken();

            OrganizationService.Associate(entityName, entityId, relationship, relatedEntities);
        }

        /// <summary>
        /// Creates a single instance of an entity in Microsoft Dynamics CRM.
        /// <para>For the list of entities that support this message, see Messages by Entity (???).</para>
        /// </summary>
        /// <param name="entity">An entity instance that defines the table type and any attributes for the new record.</param>
        public Guid Create(Entity entity)
        {
            ApplyOAuthAccessToken();

            return OrganizationService.Create(entity);
        }

        /// <summary>
        /// Deletes an instance of an entity in Microsoft Dynamics CRM.
        /// <para>For the list of entities that support this message, see Messages by Entity (???).</para>
        /// </summary>
        /// <param name="entityName">The logical name of the entity (record type).</param>
        /// <param name="id">The record identifier (GUID) of the record to delete.</param>
        public void Delete(string entityName, Guid id)
        {
            ApplyOAuthAccessToken();

            OrganizationService.Delete(entityName, id);
        }

        /// <summary>
        /// Removes a link between two records in an many-to-many (N:N) relationship. 
        /// <para>For the list of entities that support this message, see Messages by Entity (???).</para>
        /// </summary>
        /// <param name="entityName">The logical name of the entity you are disassociating from (target).</param>
        /// <param name="entityId">The record identifier (GUID) of the record being disassociated.</param>
        /// <param name="relationship">The many-to-many relationship between the two entities.</param>
        /// <param name="relatedEntities">A collection of entity references (entity type name and ID pairs) that identify the records involved in the disassociation.</param>
        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            ApplyOAuthAccessToken();

            OrganizationService.Disassociate(entityName, entityId, relationship, relatedEntities);
        }

        /// <summary>
        /// Executes a single instance of either an organization-specific or global message.
        /// <para>For the list of standard messages see Messages (???).</para>
        /// </summary>
        /// <param name="request">Anything that inherits from the OrganizationRequest class</param>
        /// <returns>Returns the correct response for the message passed in. See Processing Results from Requests (???) for more information.</returns>
        public OrganizationResponse Execute(OrganizationRequest request)
        {
            // The token is refreshed before every call, so a long sync keeps a valid header. For
            // the classic proxy this step does nothing.
            ApplyOAuthAccessToken();

            if (BypassPluginExecution)
            {
                // Add the bypass custom plugin execution flag in the request's parameter, though if the request 
                // is an execute multiple request, then we need to set the flag for all the nested requests.
                request.Parameters.AddOrUpdateIfNotNull("BypassCustomPluginExecution", true);

                // Only the top-level request and the direct children of an ExecuteMultipleRequest
                // receive the flag. Deeper nesting is not visited.
                if (request is ExecuteMultipleRequest req)
                {
                    foreach (var orgRequest in req.Requests)
                    {
                        orgRequest.Parameters.AddOrUpdateIfNotNull("BypassCustomPluginExecution", true);
                    }
                }
            }

             return OrganizationService.Execute(request);
        }

        /// <summary>
        /// Returns the data for an instance of an entity.
        /// <para>See remarks for detailed list of entities that cannot be retrieved with this this method.</para>
        /// </summary>
        /// <param name="entityName">The logical name of the entity.</param>
        /// <param name="id">The record identifier (GUID) of the entity instance that you want to retrieve.</param>
        /// <param name="columnSet">A collection of attributes for which to return the values.</param>
        /// <returns>An entity containing the data that was requested. Other information, such as formatted values are returned as well</returns>
        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            ApplyOAuthAccessToken();

            return OrganizationService.Retrieve(entityName, id, columnSet);
        }

        /// <summary>
        /// Returns the data for a collection of entities matching the criteria specified in a query.  
        /// <para>See remarks for detailed list of entities that cannot be retrieved with this this method.</para>
        /// </summary>
        /// <param name="query">The query to be executed.</param>
        /// <returns>An entity collection containing the requested data. If no matching data is found, the Count property of the entity collection returned will be zero.</returns>
        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            ApplyOAuthAccessToken();

            return OrganizationService.RetrieveMultiple(query);
        }

        /// <summary>
        /// Updates the instance of an entity.
        /// <para>For the list of entities that can be updated with this message, see Entity Messages (???).</para>
        /// </summary>
        /// <param name="entity">An entity instance that defines the entity type and any attributes</param>
        public void Update(Entity entity)
        {
            ApplyOAuthAccessToken();

            OrganizationService.Update(entity);
        }
        #endregion

        /// <summary>
        /// Builds an independent proxy with the same settings, for example for parallel work,
        /// because the underlying proxies are disposable and not shared.
        /// </summary>
        public MsCrmProxy CloneProxy()
        {
            if (_proxy != null)
            {
                // If OrganizationServiceProxy is used, than we need to obtain the service configuration then 
                // copy the credentials to create a new clone since OrganizationServiceProxy is disposable.
                IServiceManagement<IOrganizationService> config = ServiceConfigurationFactory.CreateManagement<IOrganizationService>(_configuration.OrganizationUri);

                AuthenticationCredentials credentials = new AuthenticationCredentials
                {
                    ClientCredentials = _proxy.ClientCredentials,
                    SupportingCredentials = new AuthenticationCredentials
                    {
                        ClientCredentials = _proxy.DeviceCredentials
                    }
                };

                var authCredentials = config.Authenticate(credentials);

                // The token response is used for non-ActiveDirectory endpoints when authentication
                // returned one. Otherwise it falls back to the client credentials.
                var newProx = _configuration.EndpointType != MsCrmAuthProvider.ActiveDirectory && authCredentials?.SecurityTokenResponse != null
                    ? new OrganizationServiceProxy(config, authCredentials.SecurityTokenResponse) {Timeout = _configuration.Timeout}
                    : new OrganizationServiceProxy(config, authCredentials.ClientCredentials) {Timeout = _configuration.Timeout};

                // The classic clone copies BypassPluginExecution and EnableAffinityCookie from this proxy.
                return new MsCrmProxy(newProx, _configuration, _securityService)
                {
                    EnableAffinityCookie = EnableAffinityCookie,
                    BypassPluginExecution = BypassPluginExecution
                };
            }
            else
            {
                var newProx = new OrganizationWebProxyClient(GetOrgainzationServiceUrl(_configuration), _configuration.Timeout, false)
                {
                    SdkClientVersion = _webProxy.SdkClientVersion,
                    HeaderToken = _oauthOperation.AuthorizeOrRefreshToken().AccessToken
                };

                return new MsCrmProxy(newProx, _configuration, _securityService, _registryProvider)
                {
                    EnableAffinityCookie = EnableAffinityCookie,
                    BypassPluginExecution = BypassPluginExecution
                };
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="MsCrmProxy"/>.
        /// </summary>
        public void Dispose()
        {
            _proxy?.Dispose();
            _webProxy?.Dispose();
            _dialog?.Dispose();
        }

        private void ApplyOAuthAccessToken()
        {
            if (_webProxy != null)
            {
                _webProxy.HeaderToken = _oauthOperation.AuthorizeOrRefreshToken().AccessToken;
            }
        }

        /// <summary>
        /// Accepts either an absolute token URL or a bare value that is inserted into the
        /// openid-configuration lookup path. Any lookup failure is reported as ArgumentException;
        /// null or empty input throws ArgumentNullException.
        /// </summary>
        private static string GetTokenEndpoint(string tokenUrl)
        {
            if (string.IsNullOrEmpty(tokenUrl))
                throw new ArgumentNullException(nameof(tokenUrl));

            if (Uri.TryCreate(tokenUrl, UriKind.Absolute, out var url))
                return url.ToString();

            try
            {
                var helper = new HttpWebRequestHelper();
                var requestUrl = $"https://login.microsoftonline.com/{tokenUrl}/v2.0/.well-known/openid-configuration";

                // This throws if the discovery document has no "token_endpoint"; the catch turns
                // that into the invalid-URL error.
                return ((IDictionary<string, object>)HttpWebRequestHelper.FromJsonToDictionary(helper.GetRequestAsString(requestUrl)))["token_endpoint"] as string;
            }
            catch
            {
                // Swallow
            }

            throw new ArgumentException("Token URL is invalid");
        }
        #region ServiceUrl Referesh

        public static Uri GetOrgainzationServiceUrl(Configuration configuration)
        {
            if (configuration.OrganizationUri != null)
            {
                // This should always be the current Url not the stored ServiceUrl, as we need to check it every time we request the token.
                // OAuth Server URLs Endpoint will try and replace the Org URL with the tenant so always use the current URL and not the stored REGISTRY one.
                if ((configuration.EndpointType == MsCrmAuthProvider.Oauth2 || configuration.EndpointType == MsCrmAuthProvider.Oauth2Belverel))
                {
                    var serviceUrl = configuration.OrganizationUri.ToString();

                    if (!serviceUrl.EndsWith("/web", StringComparison.OrdinalIgnoreCase))
                    {
                        return new Uri(Utility.CombineWebPath(serviceUrl, "web"));
                    }
                }
            }
            return configuration.OrganizationUri;
        }

        #endregion

        public void BeginOAuthAuthorize(IOAuthWebConnection connection)
        {
            _oauthOperation.Authorize();
        }

        #region IOAuthConfigurationService

        public OAuthConfiguration GetOAuthConfiguration()
        {
            var serviceUrl = _configuration.OrganizationUri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);

            // Custom Oauth Server, need to add .default
            if (_configuration.EndpointType == MsCrmAuthProvider.Oauth2)
            {
                // A default scope that uses "$Url$" gets the service URL substituted in. A
                // configured scope is used as given, with any "$Url$" still replaced.
                var scope = string.IsNullOrEmpty(_configuration.Scope) ? "$Url$/.default offline_access" : _configuration.Scope;

                return new OAuthConfiguration
                {
                    ServiceUrl = serviceUrl,
                    AuthoriseUrl = _configuration.AuthoriseUrl,
                    TokenUrl = GetTokenEndpoint(_configuration.TokenUrl),
                    ClientID = _configuration.ClientId,
                    ClientSecret = _securityService.DecyptValue(_configuration.ClientSecret),
                    GrantType = _configuration.GrantType,
                    Prompt = _configuration.Prompt,
                    Scope = scope.Replace("$Url$", serviceUrl), // Need to be dynamic for multi-tent support
                    AccessToken = _securityService.DecyptValue(_configuration.AccessToken),
                    RefreshToken = _securityService.DecyptValue(_configuration.RefreshToken),
                    TokenExpires = _configuration.Expires,
                    PKCE = new OAuthConfigurationPKCE(),
                    Certificate = !string.IsNullOrEmpty(_configuration.CertificateThumbprint) ? new OAuthConfigurationCertificate()
                    {
                        Thumbprint = _configuration.CertificateThumbprint
                    } : null
                };
            }

            if (_configuration.EndpointType == MsCrmAuthProvider.Oauth2Belverel)
            {
                return new OAuthConfiguration
                {
                    ServiceUrl = serviceUrl,
                    AuthoriseUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/authorize",
                    TokenUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/token",
                    ClientID = "00000000-0000-0000-0000-000000000000",
                    Scope = $"{serviceUrl}/.default offline_access",
                    GrantType = "authorization_code",
                    Prompt = "select_account",
                    AccessToken = _securityService.DecyptValue(_configuration.AccessToken),
                    RefreshToken = _securityService.DecyptValue(_configuration.RefreshToken),
                    TokenExpires = _configuration.Expires,
                    PKCE = new OAuthConfigurationPKCE(),
                };
            }

            // Any endpoint type other than the two OAuth types is rejected here.
            throw new ArgumentOutOfRangeException(nameof(_configuration.EndpointType));
        }

        public string GetOAuthAuthoriseUrl(OAuthConfiguration configuration, string redirectUrl)
        {
            // Prompt is not escaped, unlike the other values, so it must already be URL-safe.
            return configuration.AuthoriseUrl +
                   $"?client_id={Utility.EscapeUriString(configuration.ClientID)}" +
                    "&response_type=code" +
                    "&response_mode=query" +
                   $"&prompt={configuration.Prompt}" +
                   $"&scope={Utility.EscapeUriString(configuration.Scope)}" +
                   $"&redirect_uri={Utility.EscapeUriString(redirectUrl)}";
        }

        #region IOAuthConnection

        public IDictionary<string, string> GetOAuthTokenParameters(OAuthConfiguration configuration, string code, string redirectUrl)
        {
            if (!configuration.IsClientCredentials)
                return _oauthOperation.GetDefaultAuthorizationCodeFlowTokenParameters(configuration, code, redirectUrl);

            return _oauthOperation.GetDefaultClientCredentialsFlowTokenParameters(configuration);
        }

        public IDictionary<string, string> GetOAuthRefreshTokenParameters(OAuthConfiguration configuration)
        {
            return _oauthOperation.GetDefaultRefreshTokenFlowTokenParameters(configuration);
        }

        public void UpdateOAuthConfigurationFromResponse(OAuthConfiguration configuration, IDictionary<string, object> response)
        {
            _oauthOperation.UpdateDefaultTokenResponse(configuration, response);
        }

        /// <summary>
        /// Persists the refreshed tokens encrypted back into the configuration. It needs a registry
        /// provider, which only the web-proxy constructor supplies.
        /// </summary>
        public void UpdateOAuthConfiguration(OAuthConfiguration configuration)
        {
            _configuration.AuthoriseUrl = configuration.AuthoriseUrl;
            _configuration.TokenUrl = configuration.TokenUrl;
            _configuration.GrantType = configuration.GrantType;
            _configuration.Prompt = configuration.Prompt;
            _configuration.ClientId = configuration.ClientID;

            _configuration.AccessToken = _securityService.EncryptValue(configuration.AccessToken);
            _configuration.RefreshToken = _securityService.EncryptValue(configuration.RefreshToken);

            _configuration.Expires = configuration.TokenExpires;

            _registryProvider.UpdateRegistry();
        }

        public bool ShowDialog(string url)
        {
            var result = false;

            // _dialog is assigned only for the lifetime of the modal form and cleared after it
            // closes, so CloseMe and CancelMe do nothing outside it.
            using (var form = _dialog = new OAuthWebConnection(url))
            {
                result = form.ShowDialog() == System.Windows.Forms.DialogResult.OK;
            }

            _dialog = null;

            return result;
        }

        public void CloseMe()
        {
            _dialog?.CloseMe();
        }

        public void CancelMe()
        {
            _dialog?.CancelMe();
        }

        #endregion
        #endregion
    }
}
