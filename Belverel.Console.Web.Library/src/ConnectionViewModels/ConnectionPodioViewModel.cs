/*
 * Manages a Podio connection that always authenticates through the OAuth2 authorization-code flow.
 * The constructor loads the client id and secret, and GetOAuthUrl sends the user to the Podio
 * authorize endpoint. GetOAuthToken exchanges the returned code for tokens, which
 * GetConnectionParameters then writes back along with the client settings. When no client id or
 * secret is configured, GetClientID and GetClientSecret supply fixed built-in values.
 */
using Newtonsoft.Json.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionPodioViewModel : ConnectionGenericViewModel
    {
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }

        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        /// <summary>
        /// Kept as text in local time, in the format yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public string TokenExpires { get; set; }

        public ConnectionPodioViewModel()
        {

        }

        /// <summary>
        /// Only ClientID and ClientSecret are read back. The token fields start as null, so a save
        /// without a new token exchange writes null for AccessToken, RefreshToken and TokenExpires.
        /// </summary>
        public ConnectionPodioViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;

            foreach(var p in connection.Parameters)
            {
                switch(p.Name)
                {
                    case "ClientID":
                        ClientID = p.Value;
                        break;
                    case "ClientSecret":
                        ClientSecret = p.Value;
                        // A non-empty stored secret sets the mask so the form can show that a
                        // secret exists.
                        if (!String.IsNullOrEmpty(ClientSecret))
                        {
                            DefaultPassword = DEFAULT_PASSWORD;
                        }
                        break;
                }
            }
        }

        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            // Credentials is set to Connected on every save, whether or not a token exchange has
            // happened.
            parameters["Credentials"] = "Connected";
            parameters["ClientID"] = ClientID;
            // If the mask is posted back unchanged, the previously stored secret in the dictionary
            // is kept. Any other value is stored as entered.
            if (!String.Equals(ClientSecret,DEFAULT_PASSWORD))
            {
                parameters["ClientSecret"] = ClientSecret;
            }
            parameters["AccessToken"] = AccessToken;
            parameters["RefreshToken"] = RefreshToken;
            parameters["TokenExpires"] = TokenExpires;

            return parameters;
        }

        public override bool IsOAuth => true;

        public override bool IsOAuthAuthorizationCode => true;

        public override string GetOAuthUrl(string redirecturl, string state, string codeChallenge, string codeVerifier)
        {
            // Uses GetClientID, so the built-in client id is sent when none is configured.
            return "https://podio.com/oauth/authorize?response_type=code&client_id=" + Uri.EscapeDataString(GetClientID()) + "&state=" + state + "&redirect_uri=" + Uri.EscapeDataString(redirecturl);
        }

        public override bool GetOAuthToken(string redirectUri, string code, string codeVerifier, ISecurityService securityService)
        {
            var formparams = new Dictionary<string, string>()
            {
                {"grant_type", "authorization_code"},
                {"redirect_uri", redirectUri},
                {"client_id", GetClientID()},
                {"client_secret", securityService.GetEncryptedString(GetClientSecret())},
                {"code", code}
            };

            var webRequestHelper = new HttpWebRequestHelper();
            // Posts to the fixed token endpoint. The response must contain access_token,
            // refresh_token and expires_in: each is read without a presence check, so a missing
            // field makes the indexer return null and the following call throw.
            var resp = webRequestHelper.PostRequestAsString(formparams,"application/x-www-form-urlencoded", "https://podio.com/oauth/token");

            var jsonObject = JToken.Parse(resp);
            AccessToken = jsonObject["access_token"].ToObject<string>();
            RefreshToken = jsonObject["refresh_token"].ToObject<string>();
            // expires_in seconds are added to local time; for example, 3600 gives a time one hour
            // after now. The method returns true whenever no exception is thrown.
            TokenExpires = DateTime.Now.AddSeconds(jsonObject["expires_in"].ToObject<int>()).ToString("yyyy-MM-dd HH:mm:ss");

            return true;
        }

        // System ClientID for Data Synchronisation Studio
        private string GetClientID()
        {
            // A null or empty ClientID falls back to the built-in value.
            if (!String.IsNullOrEmpty(ClientID))
            {
                return ClientID;
            }
            
            return "YOUR_PODIO_CLIENT_ID";
        }

        // System ClientSecret for Data Synchronisation Studio
        private string GetClientSecret()
        {
            // A null or empty ClientSecret falls back to the built-in value.
            if (!String.IsNullOrEmpty(ClientSecret))
            {
                return ClientSecret;
            }

            return "YOUR_PODIO_CLIENT_SECRET";
        }
    }
}
