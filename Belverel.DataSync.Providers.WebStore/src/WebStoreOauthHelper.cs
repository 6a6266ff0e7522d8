/*
 * Requests an OAuth client-credentials token and wraps it with its creation and expiry times. The
 * username and password are posted as JSON as the client id and secret, to the oauth/token path
 * under the server root of the given URL.
 */
using Belverel.DataSync.TokenStore;
using System;

namespace Belverel.DataSync.Providers.WebStore
{
    internal class WebStoreOauthHelper
    {
        public static TokenStoreValue GetAccessToken(string url, string username, string password)
        {
            HttpWebRequestHelper helper = new HttpWebRequestHelper();
            // Only the scheme and server part of url is kept, so any path in the workstream URL is
            // dropped before oauth/token is appended.
            string address = helper.CombinePaths(new Uri(url).GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped), "oauth", "token");
            string json = helper.PostRequest(helper.ToJsonString(new { client_id = username, client_secret = password, grant_type = "client_credentials" }), "application/json", "application/json", address);

            if (!string.IsNullOrEmpty(json))
            {
                // sample response {"access_token":"<access_token>","expires_in":"60","token_type":"Bearer"}
                var dicResult = HttpWebRequestHelper.FromJsonToDictionary(json);
                return new TokenStoreValue
                {
                   AccessToken = dicResult["access_token"] as string,
                   Created = DateTime.UtcNow,
                   Expires = DateTime.UtcNow.AddSeconds(Convert.ToInt64(dicResult["expires_in"]))
                };
            }

            // A null or empty response returns a value with no token instead of throwing.
            return new TokenStoreValue();
        }
    }
}
