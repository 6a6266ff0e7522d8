/*
 * Holds the settings for a Podio connection and runs its OAuth authorization-code flow. The view
 * model is filled from a stored connection's parameters. The user is then sent to the URL from
 * GetOAuthUrl, and GetOAuthToken trades the returned code for tokens kept on the instance.
 * GetConnectionParameters writes the client ID, the secret and any tokens into the caller's
 * dictionary. GetPasswordValue and the mask constant let the form show that a secret is set
 * without showing its value, and a posted mask is not written back.
 */
using Newtonsoft.Json.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ConnectionPodioViewModel : ConnectionGenericViewModel
    {
        /// <summary>
        /// Mask that GetPasswordValue returns for a set secret; GetConnectionParameters treats a
        /// posted ClientSecret equal to it as unchanged and skips writing it.
        /// </summary>
        private static string DEFAULT_PASSWORD_VALUE = "********";

        #region Properties

        public string ClientID { get; set; }

        public string ClientSecret { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string TokenExpires { get; set; }

        #endregion Properties

        #region Constructor

        public ConnectionPodioViewModel()
        {
        }

        /// <summary>
        /// Only ClientID and ClientSecret are read from the stored parameters; token entries and
        /// any other names are ignored, so AccessToken, RefreshToken and TokenExpires start null.
        /// </summary>
        public ConnectionPodioViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;

            foreach (var item in connection.Parameters)
            {
                switch (item.Name)
                {
                    case "ClientID":
                        ClientID = item.Value;
                        break;

                    case "ClientSecret":
                        ClientSecret = item.Value;
                        break;

                    default:
                        break;
                }
            }
        }

        #endregion Constructor

        /// <summary>
        /// Updates the caller's dictionary in place and returns it. A key that is skipped keeps
        /// whatever value the dictionary already held, so a masked secret or an empty token leaves
        /// the incoming entry as it was.
        /// </summary>
        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            // Written unconditionally, so an empty field overwrites the entry with null or an
            // empty string.
            parameters["ClientID"] = ClientID;

            if (!DEFAULT_PASSWORD_VALUE.Equals(ClientSecret))
            {
                parameters["ClientSecret"] = ClientSecret;
            }

            if (!string.IsNullOrEmpty(AccessToken))
            {
                parameters["AccessToken"] = AccessToken;
            }

            if (!string.IsNullOrEmpty(RefreshToken))
            {
                parameters["RefreshToken"] = RefreshToken;
            }

            if (!string.IsNullOrEmpty(RefreshToken))
            {
                parameters["TokenExpires"] = TokenExpires;
            }

            return parameters;
        }

        /// <summary>
        /// Adds no checks of its own; the result is whatever the base validation leaves in the
        /// model state.
        /// </summary>
        public override bool IsValid(ModelStateDictionary state)
        {
            base.IsValid(state);

            return state.IsValid;
        }
        
        /// <summary>
        /// Used in the Model View to Show the Password Value
        /// </summary>
        /// <param name="value">The Password Value</param>
        /// <returns>The Masked Password Value if a value has been set</returns>
        public string GetPasswordValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return DEFAULT_PASSWORD_VALUE;
            }

            return null;
        }

        public override bool IsOAuth { get { return true; } }

        /// <summary>
        /// The client ID and the redirect URL are both percent-escaped with Uri.EscapeDataString;
        /// when ClientID is empty, the fixed literal from GetClientID goes into the URL instead.
        /// </summary>
        public override string GetOAuthUrl(string redirecturl)
        {
            return $"https://podio.com/oauth/authorize?response_type=code&client_id={Uri.EscapeDataString(GetClientID())}&redirect_uri={Uri.EscapeDataString(redirecturl)}";
        }

        /// <summary>
        /// Posts the code as a form to the token endpoint and stores the tokens on this instance.
        /// Every path that completes returns true; a failed request, a non-JSON reply or a missing
        /// field shows up as an exception rather than as false.
        /// </summary>
        public override bool GetOAuthToken(string redirectUri, string code, ISecurityService securityService)
        {
            var p = new Dictionary<string, string>()
            {
                {"grant_type", "authorization_code"},
                {"redirect_uri", redirectUri},
                {"client_id", GetClientID()},
                {"client_secret", securityService.GetEncryptedString(GetClientSecret())},
                {"code", code}
            };

            var h = new HttpWebRequestHelper();
            var o = JToken.Parse(h.PostRequestAsString(p, "application/x-www-form-urlencoded", "https://podio.com/oauth/token"));
            AccessToken = o["access_token"].ToObject<string>();
            RefreshToken = o["refresh_token"].ToObject<string>();

            // Expiry uses local time: a reply with expires_in 28800 received at 09:30:00 gives
            // 17:30:00 the same day, stored as a yyyy-MM-dd HH:mm:ss string.
            var now = DateTime.Now;
            now = now.AddSeconds(o["expires_in"].ToObject<int>());
            TokenExpires = now.ToString("yyyy-MM-dd HH:mm:ss");
            return true;
        }

        /// <summary>
        /// Returns ClientID, or a fixed literal when it is null or empty, so the OAuth calls never
        /// send an empty client_id; GetClientSecret below follows the same pattern for the secret.
        /// </summary>
        private string GetClientID()
        {
            if (!string.IsNullOrEmpty(ClientID))
                return ClientID;

            return "YOUR_PODIO_CLIENT_ID";
        }

        private string GetClientSecret()
        {
            if (!string.IsNullOrEmpty(ClientSecret))
                return ClientSecret;

            return "YOUR_PODIO_CLIENT_SECRET";
        }
    }
}
