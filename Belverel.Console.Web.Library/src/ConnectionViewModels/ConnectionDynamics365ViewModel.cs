/*
 * Holds the settings of a Dynamics 365 connection form and picks one of four authentication modes
 * by EndpointType: Federated or ManagedDomain use a username and password, Oauth2 uses a custom
 * OAuth application, and Oauth2Belverel uses a built-in application whose endpoints are fixed in
 * code. The constructor loads the stored provider parameters, and IsValid checks the fields the
 * chosen mode needs. GetConnectionParameters writes back the keys of that mode. For OAuth,
 * GetOAuthUrl builds the authorisation redirect, then GetOAuthToken exchanges the returned code at
 * TokenUrl and keeps the encrypted tokens and expiry on the model, where a later
 * GetConnectionParameters call picks them up for storage.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionDynamics365ViewModel : ConnectionOAuthCertificateGenericViewModel
    {
        [Required]
        public string OrganisationServiceUrl { get; set; }

        public string AuthoriseUrl { get; set; }

        /// <summary>
        /// New connections default to the built-in OAuth application.
        /// </summary>
        public MsCrmAuthProvider EndpointType { get; set; } = MsCrmAuthProvider.Oauth2Belverel;

        public string ClientSecret { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string Username { get; set; }

        [AllowHtml]
        public string Password { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// "$Url$" is replaced by the scheme and host of OrganisationServiceUrl; see GetOauthScope.
        /// </summary>
        public string Scope { get; set; } = "$Url$/.default offline_access";

        public string GrantType { get; set; } = "authorization_code";

        /// <summary>
        /// OAuth Prompt, value can be [login / consent / select_account / none]
        /// </summary>
        public string Prompt { get; set; } = "select_account";

        /// <summary>
        /// The epoch default marks the token as already expired.
        /// </summary>
        public DateTime Expires { get; set; } = new DateTime(1970, 1, 1);

        /// <summary>
        /// Only the two OAuth modes count here, so Federated and ManagedDomain return false.
        /// </summary>
        public override bool IsOAuth => EndpointType == MsCrmAuthProvider.Oauth2Belverel || EndpointType == MsCrmAuthProvider.Oauth2;

        public override bool IsOAuthAuthorizationCode => IsOAuth && String.Equals(GrantType, "authorization_code", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Unlike IsOAuthAuthorizationCode, this does not look at EndpointType. It can be true for
        /// a non-OAuth mode when GrantType is client_credentials.
        /// </summary>
        public bool IsClientCredentials => String.Equals(GrantType, "client_credentials", StringComparison.OrdinalIgnoreCase);

        public ConnectionDynamics365ViewModel()
        {
        }

        /// <summary>
        /// Properties start from their initialisers. A connection with no CrmAuthenticationProvider
        /// parameter stays Oauth2Belverel, and one with no OAuth_TokenExpires keeps the epoch
        /// expiry. Unknown names fall through the switch with no effect.
        /// </summary>
        public ConnectionDynamics365ViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            this.RegistryItem = model;

            foreach (ProviderParameter parameter in connection.Parameters)
            {
                switch (parameter.Name)
                {
                    case "OrganisationServiceUrl":
                        OrganisationServiceUrl = parameter.Value;
                        break;

                    case "CrmAuthenticationProvider":
                        // Parsing ignores case; an unknown name throws rather than being skipped.
                        EndpointType = (MsCrmAuthProvider)Enum.Parse(typeof(MsCrmAuthProvider), parameter.Value, true);
                        break;

                    case "Username":
                        Username = parameter.Value;
                        break;

                    case "Domain":
                        Domain = parameter.Value;
                        break;

                    case "Password":
                        Password = parameter.Value;
                        break;

                    #region OAuth

                    case "OAuth_AuthoriseUrl":
                        AuthoriseUrl = parameter.Value;
                        break;

                    case "OAuth_TokenUrl":
                        TokenUrl = parameter.Value;
                        break;

                    case "OAuth_ClientId":
                        ClientId = parameter.Value;
                        break;

                    case "OAuth_ClientSecret":
                        ClientSecret = parameter.Value;
                        if (!String.IsNullOrEmpty(ClientSecret))
                        {
                            // A stored secret sets the placeholder so the form can show one
                            // without revealing it.
                            DefaultPassword = DEFAULT_PASSWORD;
                        }
                        break;

                    case "OAuth_GrantType":
                        GrantType = parameter.Value;
                        break;

                    case "OAuth_CertificateThumbprint":
                        CertificateThumbprint = parameter.Value;
                        break;

                    case "OAuth_Prompt":
                        Prompt = parameter.Value;
                        break;

                    case "OAuth_Scope":
                        Scope = parameter.Value;
                        break;

                    case "OAuth_AccessToken":
                        AccessToken = parameter.Value;
                        break;

                    case "OAuth_RefreshToken":
                        RefreshToken = parameter.Value;
                        break;

                    case "OAuth_TokenExpires":
                        DateTime dtexpires;
                        // Values written by GetConnectionParameters use the round-trip "o" format,
                        // which TryParse reads back. A failed parse keeps the current Expires.
                        if (DateTime.TryParse(parameter.Value, out dtexpires))
                        {
                            // The stored ISO value is normalised to UTC.
                            Expires = dtexpires.ToUniversalTime();
                        }
                        break;

                        #endregion OAuth
                }
            }
        }

        /// <summary>
        /// Always writes the URL and the mode name, then only the keys of the chosen mode. Keys of
        /// other modes already in the caller's dictionary are left unchanged, and the same
        /// dictionary is returned.
        /// </summary>
        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            //Get Basic Connection Info
            parameters["OrganisationServiceUrl"] = this.OrganisationServiceUrl;
            parameters["CrmAuthenticationProvider"] = this.EndpointType.ToString();

            if (EndpointType == MsCrmAuthProvider.Federated || EndpointType == MsCrmAuthProvider.ManagedDomain)
            {
                parameters["Username"] = this.Username;
                // Federated and ManagedDomain connections store credentials; OAuth ones do not
                // write Username, Password or Domain here.
                parameters["Password"] = securityService.EncryptString(securityService.GetEncryptedString(this.Password));
                parameters["Domain"] = this.Domain;
            }

            if (this.EndpointType == MsCrmAuthProvider.Oauth2)
            {
                parameters["OAuth_AuthoriseUrl"] = this.AuthoriseUrl;
                parameters["OAuth_TokenUrl"] = this.TokenUrl;
                parameters["OAuth_ClientId"] = this.ClientId;
                // A secret still equal to the placeholder was not changed, so the stored one is
                // kept.
                if (!String.Equals(ClientSecret, DEFAULT_PASSWORD))
                {
                    parameters["OAuth_ClientSecret"] = securityService.EncryptString(securityService.GetEncryptedString(this.ClientSecret));
                }
                parameters["OAuth_CertificateThumbprint"] = CertificateThumbprint;
                parameters["OAuth_GrantType"] = this.GrantType;
                parameters["OAuth_Prompt"] = this.Prompt;
                parameters["OAuth_Scope"] = this.Scope;
                // The tokens are written as held on the model, which GetOAuthToken already stores
                // in encrypted form. The expiry uses the round-trip "o" format that the
                // constructor parses.
                parameters["OAuth_AccessToken"] = this.AccessToken;
                parameters["OAuth_RefreshToken"] = this.RefreshToken;
                parameters["OAuth_TokenExpires"] = this.Expires.ToString("o");
            }

            // The built-in application only stores the client id and tokens; its URLs and scope
            // come from ConfigureBelverelOAuthConnection each time.
            if (this.EndpointType == MsCrmAuthProvider.Oauth2Belverel)
            {
                // ClientId is taken from the model. After ConfigureBelverelOAuthConnection has
                // run, it holds the built-in application's id.
                parameters["OAuth_ClientId"] = this.ClientId;
                parameters["OAuth_AccessToken"] = this.AccessToken;
                parameters["OAuth_RefreshToken"] = this.RefreshToken;
                parameters["OAuth_TokenExpires"] = this.Expires.ToString("o");
            }

            return parameters;
        }

        /// <summary>
        /// Overwrites the OAuth fields with the built-in application's values and clears both
        /// tokens, so the model has no token until GetOAuthToken succeeds. ClientSecret is not
        /// touched. The scope is resolved here against OrganisationServiceUrl, which removes the
        /// "$Url$" placeholder, so later GetOauthScope calls return it unchanged.
        /// </summary>
        public void ConfigureBelverelOAuthConnection()
        {
            EndpointType = MsCrmAuthProvider.Oauth2Belverel;
            AuthoriseUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/authorize";
            TokenUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/token";
            ClientId = "YOUR_CLIENT_ID";
            Scope = GetOauthScope("$Url$/.default offline_access");
            GrantType = "authorization_code";
            Prompt = "select_account";
            CertificateThumbprint = String.Empty;
            // Today's date at midnight is already in the past, forcing a new token request.
            Expires = DateTime.Today;
            AccessToken = null;
            RefreshToken = null;
        }

        public override string GetOAuthUrl(string redirectUrl, string state, string codeChallenge, string codeVerifier)
        {

            // The built-in settings are reapplied so stored values cannot override them.
            if (EndpointType == MsCrmAuthProvider.Oauth2Belverel)
            {
                ConfigureBelverelOAuthConnection();
            }

            // Only client_id, state, scope and redirect_uri are URL-escaped; prompt and
            // codeChallenge are appended as given. The challenge method is fixed at S256, so
            // codeChallenge must be the S256 challenge of the verifier later passed to
            // GetOAuthToken.
            return AuthoriseUrl +
                    "?client_id=" + Uri.EscapeDataString(ClientId) +
                    "&response_type=code" +
                    "&response_mode=query" +
                    "&prompt=" + Prompt +
                    "&state=" + Uri.EscapeDataString(state) +
                    "&scope=" + Uri.EscapeDataString(GetOauthScope(Scope)) +
                    "&redirect_uri=" + Uri.EscapeDataString(redirectUrl) +
                    "&code_challenge=" + codeChallenge +
                    "&code_challenge_method=S256";
        }

        /// <summary>
        /// Posts a form-encoded token request to TokenUrl. When the JSON reply holds access_token,
        /// it updates AccessToken, RefreshToken and Expires on this model only; nothing is stored
        /// until GetConnectionParameters runs. For the built-in application the reset in
        /// ConfigureBelverelOAuthConnection runs first, so a reply without access_token returns
        /// false and leaves both tokens null.
        /// </summary>
        public override bool GetOAuthToken(string redirectUri, string code, string codeVerifier, ISecurityService securityService)
        {
            if (EndpointType == MsCrmAuthProvider.Oauth2Belverel)
            {
                ConfigureBelverelOAuthConnection();
            }

            // GrantType picks the flow. authorization_code adds the code fields below, while
            // client_credentials sends only the client id, the scope and any secret or assertion.
            var parms = new Dictionary<string, string>
            {
                ["grant_type"] = GrantType,
                ["client_id"] = ClientId,
                ["scope"] = GetOauthScope(Scope)
            };

            if (!String.IsNullOrEmpty(ClientSecret))
            {
                // The stored ClientSecret goes through securityService.GetEncryptedString before
                // it is put in the form body.
                parms["client_secret"] = securityService.GetEncryptedString(ClientSecret);
            }

            // Code, redirect URI and verifier are only sent for the authorization code grant.
            if (IsOAuthAuthorizationCode)
            {
                parms["code"] = code;
                parms["redirect_uri"] = redirectUri;
                if (!string.IsNullOrEmpty(codeVerifier)) { parms["code_verifier"] = codeVerifier; }
            }

            // With a certificate the client authenticates by a signed JWT assertion.
            if (IsCertificateConfigured)
            {
                parms["client_assertion_type"] = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer";
                parms["client_assertion"] = SignJwt();
            }

            // The response body is parsed from JSON into a dictionary. Only the access_token,
            // refresh_token and expires_in entries are read below.
            var request = new Belverel.Console.Library.HttpWebRequestHelper().PostRequestAsString(parms, "application/x-www-form-urlencoded", TokenUrl);

            var result = Belverel.Console.Library.HttpWebRequestHelper.FromJsonToDictionary(request);

            //We got a token so save the details
            if (result.TryGetValue("access_token", out object accessTokenValue))
            {
                // Tokens are kept encrypted; a missing token in the response leaves the previous
                // value.
                AccessToken = securityService.EncryptString(DataSchemaTypeConverter.ConvertTo<string>(accessTokenValue));
            }
            else
            {
                return false;
            }

            // A reply without refresh_token keeps the current RefreshToken, which is null for the
            // built-in application after the reset.
            if (result.TryGetValue("refresh_token", out object refreshTokenValue))
            {
                RefreshToken = securityService.EncryptString(DataSchemaTypeConverter.ConvertTo<string>(refreshTokenValue));
            }

            if (result.TryGetValue("expires_in", out object expirsValue))
            {
                //"expires_in": 3600 seconds
                Expires = DateTime.UtcNow.AddSeconds(DataSchemaTypeConverter.ConvertTo<int?>(expirsValue) ?? 0);
            }
            else
            {
                //If no expires info - just guess its 60 minutes from now
                Expires = DateTime.UtcNow.AddMinutes(60);
            }

            // Returns true only when a token came back; a response without one returns false above.
            return true;
        }

        public string GetOauthScope(string scope)
        {
            // An empty scope returns null, which is passed on as is.
            if (String.IsNullOrEmpty(scope))
            {
                return null;
            }
            // Throws if OrganisationServiceUrl is not an absolute URI, e.g. when empty.
            var url = new Uri(this.OrganisationServiceUrl);
            // SchemeAndServer keeps the scheme, the host and any non-default port, and drops the
            // path and query.
            string baseUrl = url.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);
            return scope.Replace("$Url$", baseUrl);
        }

        /// <summary>
        /// Errors from base.IsValid stay in state even though its return value is discarded, so the
        /// result covers them too. For Oauth2, AuthoriseUrl, ClientSecret and CertificateThumbprint
        /// are not checked.
        /// </summary>
        public override bool IsValid(ModelStateDictionary state)
        {
            base.IsValid(state);

            if (String.IsNullOrEmpty(this.OrganisationServiceUrl))
                state.AddModelError("OrganisationServiceUrl", "OrganisationServiceUrl is required.");

            // The built-in application needs no fields beyond the URL, so it has no case.
            switch (this.EndpointType)
            {
                case MsCrmAuthProvider.ManagedDomain:
                case MsCrmAuthProvider.Federated:
                    {
                        if (String.IsNullOrEmpty(this.Username))
                            state.AddModelError("Username", "Username is required.");

                        if (String.IsNullOrEmpty(this.Password))
                            state.AddModelError("Password", "Password is required.");

                        break;
                    }
                case MsCrmAuthProvider.Oauth2:
                    {
                        if (String.IsNullOrEmpty(this.TokenUrl))
                            state.AddModelError("TokenUrl", "TokenUrl is required.");

                        if (String.IsNullOrEmpty(this.ClientId))
                            state.AddModelError("ClientId", "ClientId is required.");

                        if (String.IsNullOrEmpty(this.GrantType))
                            state.AddModelError("GrantType", "GrantType is required.");

                        break;
                    }
            }

            return state.IsValid;
        }

        /// <summary>
        /// The values are the enum names, which match what GetConnectionParameters stores and what
        /// the constructor parses back. Each of the four modes appears once.
        /// </summary>
        public IEnumerable<SelectListItem> GetEndpointTypeOptions()
        {
            yield return new SelectListItem() { Text = "Belverel OAuth Application", Value = MsCrmAuthProvider.Oauth2Belverel.ToString() };
            yield return new SelectListItem() { Text = "Custom OAuth Application", Value = MsCrmAuthProvider.Oauth2.ToString() };
            yield return new SelectListItem() { Text = "Office 365 Federated Connection", Value = MsCrmAuthProvider.Federated.ToString() };
            yield return new SelectListItem() { Text = "Active Directory Username & Password", Value = MsCrmAuthProvider.ManagedDomain.ToString() };
        }

        /// <summary>
        /// These are the only two values that IsOAuthAuthorizationCode and IsClientCredentials
        /// recognise.
        /// </summary>
        public IEnumerable<SelectListItem> GetGrantTypeOptions()
        {
            yield return new SelectListItem() { Text = "authorization_code", Value = "authorization_code" };
            yield return new SelectListItem() { Text = "client_credentials", Value = "client_credentials" };
        }

        /// <summary>
        /// Names are stored via ToString and parsed back, so renaming a member breaks saved
        /// connections.
        /// </summary>
        public enum MsCrmAuthProvider
        {
            ManagedDomain,
            Federated,
            Oauth2,
            Oauth2Belverel
        }
    }
}
