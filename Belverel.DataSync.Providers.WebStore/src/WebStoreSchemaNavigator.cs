/*
 * Lists the named lists of a web store workstream and authenticates each request according to the
 * configured scheme. The constructor only stores settings. GetLists builds a request helper,
 * applies credentials through SetCredentials and reads the JSON array at the list path. For OAuth,
 * the token store is asked for a token under a key built from the host and the user, and this
 * object is passed in as the ITokenValueService. The stored Password goes through DecyptValue
 * wherever it is used.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.TokenStore;

namespace Belverel.DataSync.Providers.WebStore
{
    public class WebStoreSchemaNavigator : ITokenValueService 
    {
        public string WorkStreamUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public WebStoreAuthenticationType AuthenticationType { get; set; }
        private readonly IDataSourceSecurityService _securityService;
        private readonly ITokenStoreService _tokenStoreService;

        public WebStoreSchemaNavigator(ITokenStoreService tokenStoreService, IDataSourceSecurityService securityService, string workstreamUrl, string authType, string username, string password)
        {
            _tokenStoreService = tokenStoreService ?? throw new ArgumentNullException(nameof(tokenStoreService));
            _securityService = securityService ?? throw new ArgumentNullException(nameof(securityService));
            WorkStreamUrl = workstreamUrl;

            // Parsing ignores case, and an unrecognised authType leaves AuthenticationType at the
            // enum's default value.
            if (Enum.TryParse(authType, true, out WebStoreAuthenticationType result))
            {
                AuthenticationType = result;
            }

            Username = username;
            Password = password;
        }

        public List<string> GetLists()
        {
            List<string> result = new List<string>();

            HttpWebRequestHelper requestHelper = new HttpWebRequestHelper();
            SetCredentials(requestHelper);

            var json = requestHelper.GetRequestAsJson(requestHelper.CombinePaths(WorkStreamUrl, "list"));
            foreach (var list in json)
            {
                // Each JSON element is added as its string form.
                result.Add(list.ToString());
            }

            return result;
        }

        void SetCredentials(HttpWebRequestHelper helper)
        {
            if (AuthenticationType == WebStoreAuthenticationType.Windows)
            {
                // Username is empty assume Default Credentials
                if (string.IsNullOrEmpty(Username))
                {
                    helper.UseDefaultCredentials = true;
                    helper.Credentials = WebCredentials.Credentials;
                }
                else
                {
                    helper.Credentials = new NetworkCredential(Username, _securityService.DecyptValue(Password));
                }
            }
            else if (AuthenticationType == WebStoreAuthenticationType.Oauth)
            {
                var tokenStoreValue = _tokenStoreService.GetOrSetAccessToken($"WebStoreDataSourceReader/{new Uri(WorkStreamUrl).Authority}/{Username}", this, _securityService);
                helper.SetAuthorizationHeader(tokenStoreValue.AccessToken);
            }
            else
            {
                // Any other authentication type falls through to a basic authorization header.
                helper.SetBasicAuthHeader(Username, _securityService.DecyptValue(Password));
            }
        }

        /// <summary>
        /// Decrypts the password at call time and delegates the token request to
        /// WebStoreOauthHelper.
        /// </summary>
        public TokenStoreValue GetAccessToken() => WebStoreOauthHelper.GetAccessToken(WorkStreamUrl, Username, _securityService.DecyptValue(Password));
    }
}
