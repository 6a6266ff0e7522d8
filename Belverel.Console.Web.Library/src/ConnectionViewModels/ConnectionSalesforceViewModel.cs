/*
 * Holds the editable settings of a Salesforce connection and runs its OAuth authorization-code
 * flow with PKCE. The parameterised constructor fills the properties from stored name/value
 * parameters, and GetConnectionParameters writes them back under the same names, encrypting a
 * newly entered consumer secret. GetOAuthUrl builds the authorize URL the browser is sent to.
 * After the redirect, GetOAuthToken posts the code to the token endpoint, keeps the encrypted
 * tokens and expiry, and reads the instance URL and API version. Both OAuth methods first call
 * ConfigureBelverelOAuthConnection, which picks sandbox or production endpoints from IsSandboxUser
 * and clears earlier tokens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionSalesforceViewModel : ConnectionGenericViewModel
    {
        public string InstanceUrl { get; set; }

        public string AuthoriseUrl { get; set; }

        public string TokenUrl { get; set; }

        [Required]
        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string ApiVersion { get; set; }

        public bool IsSandboxUser { get; set; }

        /// <summary>
        /// Starts at a fixed past date until a stored TokenExpires value or a token response
        /// replaces it.
        /// </summary>
        public DateTime Expires { get; set; } = new DateTime(1970, 1, 1);

        /// <summary>
        /// Kept when no RedirectPort parameter is stored or the stored value does not parse as an
        /// integer.
        /// </summary>
        public int RedirectPort { get; set; } = 50563;

        /// <summary>
        /// Fixed to true for every Salesforce connection, as is IsOAuthAuthorizationCode below.
        /// </summary>
        public override bool IsOAuth => true;

        public override bool IsOAuthAuthorizationCode => true;

        public ConnectionSalesforceViewModel()
        {
        }
        
        /// <summary>
        /// Each known parameter name sets one property, and unknown names are ignored. If a name
        /// repeats, the later value wins. A missing or unparseable TokenExpires, RedirectPort or
        /// IsSandboxUser keeps its default.
        /// </summary>
        public ConnectionSalesforceViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;

            foreach (var p in connection.Parameters)
            {
                switch (p.Name)
                {
                    case "InstanceUrl":
                        InstanceUrl = p.Value;
                        break;
                    case "ApiVersion":
                        this.ApiVersion = p.Value;
                        break;
                    case "ConsumerKey":
                        ConsumerKey = p.Value;
                        break;
                    case "ConsumerSecret":
                        ConsumerSecret = p.Value;
                        // Records that a secret is stored by setting DefaultPassword.
                        // GetConnectionParameters skips writing the secret while ConsumerSecret
                        // equals DEFAULT_PASSWORD.
                        if (!string.IsNullOrEmpty(ConsumerSecret))
                            DefaultPassword = DEFAULT_PASSWORD;
                        break;
                    case "AccessToken":
                        AccessToken = p.Value;
                        break;
                    case "RefreshToken":
                        RefreshToken = p.Value;
                        break;
                    case "TokenExpires":
                        // Converted to UTC, so a value saved in the round-trip "o" format with a Z
                        // suffix comes back as the same instant.
                        if (DateTime.TryParse(p.Value, out var expires))
                            Expires = expires.ToUniversalTime();
                        break;
                    case "RedirectPort":
                        if (int.TryParse(p.Value, out var port))
                            RedirectPort = port;
                        break;
                    case "IsSandboxUser":
                        if (bool.TryParse(p.Value, out var isSandboxUser))
                        {
                            IsSandboxUser = isSandboxUser;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes every field into the caller's dictionary under the names the constructor reads,
        /// and returns that same dictionary. The expiry uses the "o" format, and the port and
        /// sandbox flag use the invariant culture, so the constructor's TryParse calls can read
        /// them back.
        /// </summary>
        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, Console.Library.Interfaces.ISecurityService securityService)
        {
            parameters["InstanceUrl"] = InstanceUrl;
            parameters["ApiVersion"] = ApiVersion;
            parameters["ConsumerKey"] = ConsumerKey;
            // A ConsumerSecret equal to DEFAULT_PASSWORD means the placeholder was left unchanged.
            // The key is then not set here, and whatever the caller's dictionary holds for it is
            // kept.
            if (!string.Equals(ConsumerSecret, DEFAULT_PASSWORD))
            {
                parameters["ConsumerSecret"] = securityService.EncryptString(securityService.GetEncryptedString(ConsumerSecret));
            }
            parameters["AccessToken"] = AccessToken;
            parameters["RefreshToken"] = RefreshToken;
            parameters["TokenExpires"] = Expires.ToString("o");
            parameters["RedirectPort"] = RedirectPort.ToString(CultureInfo.InvariantCulture);
            parameters["IsSandboxUser"] = IsSandboxUser.ToString(CultureInfo.InvariantCulture);
            return parameters;
        }

        /// <summary>
        /// Called at the start of both OAuth steps. Sandbox users get the test login host and all
        /// others the production login host. Expires becomes the start of today and both tokens are
        /// cleared, so a failed exchange leaves no earlier token in the model.
        /// </summary>
        public void ConfigureBelverelOAuthConnection()
        {
            AuthoriseUrl = IsSandboxUser 
                ? "https://test.salesforce.com/services/oauth2/authorize" 
                : "https://login.salesforce.com/services/oauth2/authorize";

            TokenUrl = IsSandboxUser 
                ? "https://test.salesforce.com/services/oauth2/token"
                : "https://login.salesforce.com/services/oauth2/token";
            
            Expires = DateTime.Today;
            AccessToken = null;
            RefreshToken = null;
        }

        /// <summary>
        /// The state and redirect URL are escaped, so a state of "a b" becomes "a%20b". The
        /// codeChallenge is inserted as given and declared as S256.
        /// </summary>
        public override string GetOAuthUrl(string redirectUrl, string state, string codeChallenge, string codeVerifier)
        {
            ConfigureBelverelOAuthConnection();

            var authoriseParameters =
                "client_id=" + Uri.EscapeDataString(ConsumerKey) +
                "&response_type=code" +
                "&response_mode=query" +
                "&state=" + Uri.EscapeDataString(state) +
                "&redirect_uri=" + Uri.EscapeDataString(redirectUrl) +
                $"&code_challenge={codeChallenge}&code_challenge_method=S256";

            return AuthoriseUrl + "?" + authoriseParameters;
        }

        /// <summary>
        /// Exchanges an authorization code for tokens. The configure call first clears the old
        /// tokens. The method returns false only when the response has no access_token. Otherwise
        /// the encrypted tokens, expiry and instance details stay on the model for
        /// GetConnectionParameters to save.
        /// </summary>
        public override bool GetOAuthToken(string redirectUri, string code, string codeVerifier, Console.Library.Interfaces.ISecurityService securityService)
        {
            ConfigureBelverelOAuthConnection();

            var body = new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "client_id", ConsumerKey },
                { "client_secret", securityService.GetEncryptedString(ConsumerSecret) },
                { "code", code },
                { "redirect_uri", redirectUri }
            };

            // IsOAuthAuthorizationCode is fixed to true here, so the verifier is sent whenever one
            // is supplied.
            if (IsOAuthAuthorizationCode && !string.IsNullOrEmpty(codeVerifier))
            {
                body["code_verifier"] = codeVerifier;
            }

            // Request the Access Token
            var httpRequest = new HttpWebRequestHelper();
            var data = HttpWebRequestHelper.FromJsonToDictionary(httpRequest.PostRequestAsString(body, "application/x-www-form-urlencoded", TokenUrl));

            if (data.TryGetValue("access_token", out var accessTokenValue))
            {
                AccessToken = securityService.EncryptString(DataSchemaTypeConverter.ConvertTo<string>(accessTokenValue));
            }
            else
            {
                return false;
            }

            if (data.TryGetValue("refresh_token", out var refreshTokenValue))
            {
                RefreshToken = securityService.EncryptString(DataSchemaTypeConverter.ConvertTo<string>(refreshTokenValue));
            }

            // The expiry is counted from the current UTC time. An expires_in of 3600 gives now
            // plus one hour. A value that converts to null adds 0 seconds, and a missing key falls
            // back to 60 minutes.
            if (data.TryGetValue("expires_in", out var expiresValue))
            {
                Expires = DateTime.UtcNow.AddSeconds(DataSchemaTypeConverter.ConvertTo<int?>(expiresValue) ?? 0);
            }
            else
            {
                 Expires = DateTime.UtcNow.AddMinutes(60);
            }

            // When an instance URL is returned, its services/data listing is fetched, and the url
            // field of the last entry in that listing becomes ApiVersion.
            if (data.TryGetValue("instance_url", out var instanceUrlValue))
            {
                InstanceUrl = DataSchemaTypeConverter.ConvertTo<string>(instanceUrlValue);

                // Request OAuth API
                var apiVersions = httpRequest.GetRequestAsJson($"{InstanceUrl}/services/data");

                ApiVersion = apiVersions.Last()["url"].ToObject<string>();
            }

            return true;
        }

        /// <summary>
        /// Runs the base checks first, then requires ConsumerKey. The result reflects every error
        /// in state, including errors added before this call.
        /// </summary>
        public override bool IsValid(ModelStateDictionary state)
        {
            base.IsValid(state);

            if (string.IsNullOrEmpty(ConsumerKey))
                state.AddModelError("ConsumerKey", "ConsumerKey is required.");

            return state.IsValid;
        }
    }
}
