/*
 * Holds the settings of a SharePoint Online connection that authenticates in one of four modes
 * chosen by EndpointType: the built-in OAuth application, a custom OAuth application, an ACS app,
 * or a username and password. The constructor loads stored parameters, and GetConnectionParameters
 * saves only the keys that belong to the current mode. For the two OAuth-application modes,
 * GetOAuthUrl and GetOAuthToken run the token flow, using authorization_code or, for a custom app,
 * optionally client_credentials. The $Url$ placeholder in the scope is filled from the site
 * address. For ACS, saving first discovers the realm and token URL from the site and the ACS
 * metadata service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionSharePointOnlineViewModel : ConnectionOAuthCertificateGenericViewModel
    {
        /// <summary>
        /// Stored by name and parsed back case-insensitively. Recycle is the default for new
        /// models.
        /// </summary>
        public enum SharePointDeleteOperationBehaviour
        {
            Delete,
            Recycle
        };

        /// <summary>
        /// Stored by name under OAuth_Mode for every mode except Windows, which
        /// GetConnectionParameters never writes.
        /// </summary>
        public enum OAuth2ConnectionModeEnum
        {
            Acs,
            CustomOAuth,
            BelverelOAuth,
            Windows
        }

        [Required]
        public string SharePointUrl { get; set; }

        public SharePointDeleteOperationBehaviour DeleteOperationBehaviour { get; set; } = SharePointDeleteOperationBehaviour.Recycle;

        public OAuth2ConnectionModeEnum EndpointType { get; set; } = OAuth2ConnectionModeEnum.BelverelOAuth;

        public string AuthoriseUrl { get; set; }

        public string ClientSecret { get; set; }

        public string Resource { get; set; }

        /// <summary>
        /// Either authorization_code or client_credentials, as offered by GetGrantTypeOptions. It
        /// decides IsOAuthAuthorizationCode and which fields GetOAuthToken sends.
        /// </summary>
        public string GrantType { get; set; } = "authorization_code";

        public string Prompt { get; set; } = "select_account";

        /// <summary>
        /// May contain the $Url$ placeholder, which GetOauthScope replaces with the scheme and host
        /// of SharePointUrl.
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Used only in ACS mode. It is discovered from the site's authentication challenge when
        /// empty at save time.
        /// </summary>
        public string Realm { get; set; }
        
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        /// <summary>
        /// Loaded as parsed, without a UTC conversion. GetOAuthToken sets it to a UTC time, and the
        /// configure methods set it to local midnight.
        /// </summary>
        public DateTime Expires { get; set; }

        public string Username { get; set; }
       
        [AllowHtml]
        public string Password { get; set; }

        /// <summary>
        /// True only for the two OAuth-application modes. ACS and username/password return false.
        /// </summary>
        public override bool IsOAuth => EndpointType == OAuth2ConnectionModeEnum.BelverelOAuth || EndpointType == OAuth2ConnectionModeEnum.CustomOAuth;

        /// <summary>
        /// The comparison ignores case, so a stored GrantType of "Authorization_Code" still counts
        /// as the code flow.
        /// </summary>
        public override bool IsOAuthAuthorizationCode => IsOAuth && string.Equals(GrantType, "authorization_code", System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The option values are the enum names, so a posted value can bind back to EndpointType.
        /// </summary>
        public IEnumerable<SelectListItem> GetEndpointTypeOptions()
        {
            yield return new SelectListItem { Text = "Belverel OAuth Application", Value = OAuth2ConnectionModeEnum.BelverelOAuth.ToString() };
            yield return new SelectListItem { Text = "Custom OAuth Application", Value = OAuth2ConnectionModeEnum.CustomOAuth.ToString() };
            yield return new SelectListItem { Text = "ACS OAuth App Connection", Value = OAuth2ConnectionModeEnum.Acs.ToString() };
            yield return new SelectListItem { Text = "Legacy Username & Password", Value = OAuth2ConnectionModeEnum.Windows.ToString() };
        }

        public IEnumerable<SelectListItem> GetDeleteOperationBehaviourOptions()
        {
            yield return new SelectListItem { Text = "Recycle", Value = SharePointDeleteOperationBehaviour.Recycle.ToString() };
            yield return new SelectListItem { Text = "Delete", Value = SharePointDeleteOperationBehaviour.Delete.ToString() };
        }

        /// <summary>
        /// The values are the exact grant_type strings sent to the token endpoint.
        /// </summary>
        public IEnumerable<SelectListItem> GetGrantTypeOptions()
        {
            yield return new SelectListItem { Text = "authorization_code", Value = "authorization_code" };
            yield return new SelectListItem { Text = "client_credentials", Value = "client_credentials" };
        }

        public ConnectionSharePointOnlineViewModel()
        {
        }

        /// <summary>
        /// New connections default to the Belverel OAuth mode. A connection that has any parameters
        /// but no OAuth_Mode is treated as username and password, because the saved Windows mode
        /// writes no OAuth_Mode.
        /// </summary>
        public ConnectionSharePointOnlineViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;

            // Override this..
            if (connection.Parameters.Any())
            {
                EndpointType = OAuth2ConnectionModeEnum.Windows;
            }


            // Each known name sets one property, and unknown names are ignored. Enum values parse
            // case-insensitively, but Enum.Parse throws on a name that matches no member. An
            // unparseable OAuth_TokenExpires leaves Expires unchanged.
            foreach (var p in connection.Parameters)
            {
                switch (p.Name)
                {
                    case "SharePointUrl":
                        SharePointUrl = p.Value;
                        break;
                    case "Username":
                        Username = p.Value;
                        break;
                    case "Password":
                        Password = p.Value;
                        break;
                    case "DeleteOperationBehaviour":
                        DeleteOperationBehaviour = (SharePointDeleteOperationBehaviour)Enum.Parse(typeof(SharePointDeleteOperationBehaviour), p.Value, true);
                        break;
                    case "OAuth_Mode":
                        EndpointType = (OAuth2ConnectionModeEnum)Enum.Parse(typeof(OAuth2ConnectionModeEnum), p.Value, true);
                        break;
                    case "OAuth_AuthoriseUrl":
                        AuthoriseUrl = p.Value;
                        break;
                    case "OAuth_TokenUrl":
                        TokenUrl = p.Value;
                        break;
                    case "OAuth_Realm":
                        Realm = p.Value;
                        break;
                    case "OAuth_ClientId":
                        ClientId = p.Value;
                        break;
                    case "OAuth_ClientSecret":
                        ClientSecret = p.Value;
                        // Records that a secret is stored. The save path skips the secret while
                        // ClientSecret equals DEFAULT_PASSWORD.
                        if (!string.IsNullOrEmpty(ClientSecret))
                            DefaultPassword = DEFAULT_PASSWORD;

                        break;
                    case "OAuth_CertificateThumbprint":
                        CertificateThumbprint = p.Value;
                        break;
                    case "OAuth_Scope":
                        Scope = p.Value;
                        break;
                    case "OAuth_GrantType":
                        GrantType = p.Value;
                        break;
                    case "OAuth_Prompt":
                        Prompt = p.Value;
                        break;
                    case "OAuth_AccessToken":
                        AccessToken = p.Value;
                        break;
                    case "OAuth_RefreshToken":
                        RefreshToken = p.Value;
                        break;
                    case "OAuth_TokenExpires":
                        if (DateTime.TryParse(p.Value, out var expires))
                            Expires = expires;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the site URL and delete behaviour for every mode, then only the keys of the
        /// current EndpointType. Keys from other modes already in the caller's dictionary are not
        /// removed.
        /// </summary>
        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, Console.Library.Interfaces.ISecurityService securityService)
        {
            parameters["SharePointUrl"] = SharePointUrl;
            parameters["DeleteOperationBehaviour"] = DeleteOperationBehaviour.ToString();

            if (EndpointType == OAuth2ConnectionModeEnum.Windows)
            {
                parameters["Username"] = Username;
                parameters["Password"] = securityService.EncryptString(securityService.GetEncryptedString(Password));

            }

            // Custom mode saves the full endpoint, client and certificate setup plus the current
            // token state. The secret is skipped while it equals the DEFAULT_PASSWORD placeholder.
            if (EndpointType == OAuth2ConnectionModeEnum.CustomOAuth)
            {
                parameters["OAuth_Mode"] = EndpointType.ToString();
                parameters["OAuth_AuthoriseUrl"] = AuthoriseUrl;
                parameters["OAuth_TokenUrl"] = TokenUrl;
                parameters["OAuth_ClientId"] = ClientId;

                if (!string.Equals(ClientSecret, DEFAULT_PASSWORD))
                {
                    parameters["OAuth_ClientSecret"] = securityService.EncryptString(securityService.GetEncryptedString(ClientSecret));
                }

                parameters["OAuth_CertificateThumbprint"] = CertificateThumbprint;
                parameters["OAuth_GrantType"] = GrantType;
                parameters["OAuth_Prompt"] = Prompt;
                parameters["OAuth_Scope"] = Scope;
                parameters["OAuth_AccessToken"] = AccessToken;
                parameters["OAuth_RefreshToken"] = RefreshToken;
                parameters["OAuth_TokenExpires"] = Expires.ToString("o");
            }

            // Option to choose an auth flow
            if (EndpointType == OAuth2ConnectionModeEnum.BelverelOAuth)
            {
                // Only the mode, client id and token state are stored. The endpoints, scope and
                // prompt are fixed values that ConfigureBelverelOAuthConnection sets again
                // whenever they are needed.
                parameters["OAuth_Mode"] = EndpointType.ToString();
                parameters["OAuth_ClientId"] = ClientId;
                parameters["OAuth_AccessToken"] = AccessToken;
                parameters["OAuth_RefreshToken"] = RefreshToken;
                parameters["OAuth_TokenExpires"] = Expires.ToString("o");
            }


            if (EndpointType == OAuth2ConnectionModeEnum.Acs)
            {
                // Must run before Realm and TokenUrl are read below, because it may fill them
                // through network calls. It throws ArgumentNullException when SharePointUrl is
                // empty.
                GetAcsOauthEndpoints();

                parameters["OAuth_Mode"] = EndpointType.ToString();
                parameters["OAuth_TokenUrl"] = TokenUrl;
                parameters["OAuth_Realm"] = Realm;

                parameters["OAuth_ClientId"] = ClientId;

                if (!string.Equals(ClientSecret, DEFAULT_PASSWORD))
                {
                    parameters["OAuth_ClientSecret"] = securityService.EncryptString(securityService.GetEncryptedString(ClientSecret));
                }

                parameters["OAuth_AccessToken"] = AccessToken;
                parameters["OAuth_RefreshToken"] = RefreshToken;
                parameters["OAuth_TokenExpires"] = Expires.ToString("o");

            }

            return parameters;
        }

        /// <summary>
        /// For the two OAuth-application modes, this resets the endpoint settings and clears the
        /// token state. ACS and username/password models are left exactly as bound.
        /// </summary>
        public override void AfterModelBind(bool formPost)
        {
            // This Model isn't UserInteractive save we can auto be pre-configuring the models.
            if (EndpointType == OAuth2ConnectionModeEnum.BelverelOAuth)
            {
                    ConfigureBelverelOAuthConnection();
            }

            if (EndpointType == OAuth2ConnectionModeEnum.CustomOAuth)
            {
                ConfigureCustomOAuthConnection();
            }
        }

        /// <summary>
        /// Sets the built-in application's fixed endpoints, client id, scope, prompt and grant
        /// type, empties the certificate thumbprint, and resets the token state. Because it
        /// overwrites ClientId and Scope, any values posted for those fields are replaced in this
        /// mode.
        /// </summary>
        public void ConfigureBelverelOAuthConnection()
        {
            EndpointType = OAuth2ConnectionModeEnum.BelverelOAuth;
            AuthoriseUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/authorize";
            TokenUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/token";
            ClientId = "00000000-0000-0000-0000-000000000000";
            Scope = "$Url$/.default offline_access";
            Prompt = "select_account";
            CertificateThumbprint = String.Empty;
            GrantType = "authorization_code";
            Expires = DateTime.Today;
            AccessToken = null;
            RefreshToken = null;
        }

        /// <summary>
        /// Keeps the entered endpoints and client settings. It supplies the default scope only when
        /// none was entered, and it resets the token state.
        /// </summary>
        public void ConfigureCustomOAuthConnection()
        {
            EndpointType = OAuth2ConnectionModeEnum.CustomOAuth;

            if (string.IsNullOrEmpty(Scope))
            {
                Scope = "$Url$/.default offline_access";
            }

            Expires = DateTime.Today;
            AccessToken = null;
            RefreshToken = null;
        }

        /// <summary>
        /// Builds the authorize URL. The built-in mode is reconfigured first so it always uses its
        /// fixed endpoints and client id. The scope goes through GetOauthScope before escaping,
        /// while Prompt and codeChallenge are inserted as they stand.
        /// </summary>
        public override string GetOAuthUrl(string redirectUrl, string state, string codeChallenge, string codeVerifier)
        {
            if (EndpointType == OAuth2ConnectionModeEnum.BelverelOAuth)
            {
                ConfigureBelverelOAuthConnection();
            }

            var authoriseParameters = "client_id=" + Uri.EscapeDataString(ClientId) + "&response_type=code&response_mode=query"
                                                  + "&prompt=" + Prompt
                                                  + "&state=" + Uri.EscapeDataString(state)
                                                  + "&scope=" + Uri.EscapeDataString(GetOauthScope(Scope))
                                                  + "&redirect_uri=" + Uri.EscapeDataString(redirectUrl)
                                                  + $"&code_challenge={codeChallenge}&code_challenge_method=S256";

            return AuthoriseUrl + "?" + authoriseParameters;
        }

        /// <summary>
        /// Returns null for a null or empty scope. Otherwise it replaces every $Url$ with the
        /// scheme and host of SharePointUrl and drops the site path, so a subsite URL and its root
        /// give the same scope. new Uri throws when SharePointUrl is not an absolute URI.
        /// </summary>
        public string GetOauthScope(string scope)
        {
            if (string.IsNullOrEmpty(scope))
            {
                return null;
            }

            var schemeAndServer = new Uri(SharePointUrl).GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);

            return scope.Replace("$Url$", schemeAndServer);
        }


        /// <summary>
        /// Posts to TokenUrl for either grant type. With authorization_code, the code, redirect URI
        /// and any verifier are added. With client_credentials, only the client id, scope, any
        /// secret and any certificate assertion are sent. Returns false only when no access_token
        /// comes back.
        /// </summary>
        public override bool GetOAuthToken(string redirectUri, string code, string codeVerifier, Console.Library.Interfaces.ISecurityService securityService)
        {
            if (EndpointType == OAuth2ConnectionModeEnum.BelverelOAuth)
            {
                ConfigureBelverelOAuthConnection();
            }

            var body = new Dictionary<string, string>
            {
                { "grant_type", GrantType },
                { "client_id", ClientId },
                { "scope", GetOauthScope(Scope) }
            };

            // Sent only when present. The certificate assertion below is added independently of
            // it.
            if (!string.IsNullOrEmpty(ClientSecret))
            {
                body["client_secret"] = securityService.GetEncryptedString(ClientSecret);
            }

            if (IsOAuthAuthorizationCode)
            {
                body["code"] = code;
                if (!string.IsNullOrEmpty(codeVerifier))
                {
                    body["code_verifier"] = codeVerifier;
                }
                body["redirect_uri"] = redirectUri;
                if (!string.IsNullOrEmpty(codeVerifier))
                {
                    body["code_verifier"] = codeVerifier;
                }
            }

            // When the base class reports a configured certificate, a JWT produced by SignJwt is
            // sent as the client assertion.
            if (IsCertificateConfigured)
            {
                body["client_assertion_type"] = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer";
                body["client_assertion"] = SignJwt();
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

            // An expires_in of 3600 gives the current UTC time plus one hour. Without expires_in,
            // the token is taken to last 60 minutes.
            if (data.TryGetValue("expires_in", out var expiresValue))
            {
                Expires = DateTime.UtcNow.AddSeconds(DataSchemaTypeConverter.ConvertTo<int?>(expiresValue) ?? 0);
            }
            else
            {
                Expires = DateTime.UtcNow.AddMinutes(60);
            }

            return true;
        }

        /// <summary>
        /// Adds required-field errors for the current mode after the base checks and the site URL
        /// check.
        /// </summary>
        public override bool IsValid(ModelStateDictionary state)
        {
            base.IsValid(state);

            if (string.IsNullOrEmpty(SharePointUrl))
                state.AddModelError("SharePointUrl", "SharePointUrl is required.");

            // Belverel OAuth mode needs no checks here, because its endpoints and client id are
            // fixed.
            switch (EndpointType)
            {
                case OAuth2ConnectionModeEnum.CustomOAuth:
                    {
                        if (string.IsNullOrEmpty(TokenUrl))
                            state.AddModelError("TokenUrl", "TokenUrl is required.");
                        if (string.IsNullOrEmpty(ClientId))
                            state.AddModelError("ClientId", "ClientId is required.");
                        if (string.IsNullOrEmpty(GrantType))
                            state.AddModelError("GrantType", "GrantType is required.");
                        break;
                    }

                // ACS needs only a client id and secret from the user, because the realm and token
                // URL are discovered on save.
                case OAuth2ConnectionModeEnum.Acs:
                    {
                        if (string.IsNullOrEmpty(ClientId))
                            state.AddModelError("ClientId", "ClientId is required.");
                        if (string.IsNullOrEmpty(ClientSecret))
                            state.AddModelError("ClientSecret", "ClientSecret is required.");
                        break;
                    }

                case OAuth2ConnectionModeEnum.Windows:
                    {
                        if (string.IsNullOrEmpty(Username))
                            state.AddModelError("Username", "Username is required.");
                        if (string.IsNullOrEmpty(Password))
                            state.AddModelError("Password", "Password is required.");
                        break;
                    }
            }

            return state.IsValid;
        }

        /// <summary>
        /// Discovers ACS settings only when Realm or TokenUrl is missing, so values that are
        /// already set are kept. The realm comes from the site's challenge header. The token URL is
        /// the location of the first OAuth2 endpoint in the ACS metadata for that realm, and
        /// TokenUrl stays as it was if none matches.
        /// </summary>
        private void GetAcsOauthEndpoints()
        {
            if (string.IsNullOrEmpty(SharePointUrl))
            {
                throw new ArgumentNullException("SharePointUrl");
            }

            // ReSharper disable once StringLiteralTypo
            if (string.IsNullOrEmpty(Realm) || string.IsNullOrEmpty(TokenUrl))
            {
                var httpRequest = new HttpWebRequestHelper();
                // The site path is dropped, so the challenge request goes to the root of the host.
                var targetApplicationUri = new Uri(SharePointUrl).GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);
                var targetApplicationUro = new Uri(targetApplicationUri);

                Realm = GetRealmFromTargetUrl(targetApplicationUro);
                var data = httpRequest.GetRequestAsJson($"https://accounts.accesscontrol.windows.net/metadata/json/1?realm={Realm}");

                if (data["endpoints"] != null)
                {
                    foreach (var item in data["endpoints"])
                    {
                        // The protocol is compared case-insensitively. The null-conditional
                        // operators let entries that lack protocol or location pass without
                        // throwing.
                        if (string.Equals(item["protocol"]?.ToObject<string>(), "OAuth2", System.StringComparison.OrdinalIgnoreCase))
                        {
                            TokenUrl = item["location"]?.ToObject<string>();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a request with an empty bearer token to the site's client.svc endpoint and reads
        /// the realm from the error response. Returns null when the request succeeds, fails with no
        /// response, or the WWW-Authenticate header has no bearer realm.
        /// </summary>
        private static string GetRealmFromTargetUrl(Uri targetApplicationUri)
        {
            // ReSharper disable once StringLiteralTypo
            var request = WebRequest.Create(targetApplicationUri + "/_vti_bin/client.svc");
            request.Headers.Add("Authorization: Bearer ");

            try
            {
                using (request.GetResponse())
                {
                }
            }
            catch (WebException e)
            {
                if (e.Response == null)
                {
                    return null;
                }

                var bearerResponseHeader = e.Response.Headers["WWW-Authenticate"];
                if (string.IsNullOrEmpty(bearerResponseHeader))
                {
                    return null;
                }

                const string bearer = "Bearer realm=\"";
                var bearerIndex = bearerResponseHeader.IndexOf(bearer, StringComparison.Ordinal);
                if (bearerIndex < 0)
                {
                    return null;
                }

                // The realm is the 36 characters after the opening quote, the length of a
                // hyphenated GUID. A value that does not parse as a GUID, or a header too short to
                // hold 36 characters, yields null.
                var realmIndex = bearerIndex + bearer.Length;

                if (bearerResponseHeader.Length >= realmIndex + 36)
                {
                    var targetRealm = bearerResponseHeader.Substring(realmIndex, 36);

                    if (Guid.TryParse(targetRealm, out _))
                    {
                        return targetRealm;
                    }
                }
            }
            return null;
        }
    }
}
