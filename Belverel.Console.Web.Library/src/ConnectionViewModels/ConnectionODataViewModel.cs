/*
 * Edits and saves OData connection settings that authenticate either through OAuth2 or through
 * Windows credentials. The constructor loads the stored parameters into properties. IsValid checks
 * the fields that the chosen endpoint type needs, and GetConnectionParameters writes them back,
 * passing the client secret and the Windows password through the security service. For the
 * authorization-code flow, GetOAuthUrl builds the sign-in redirect; GetOAuthToken then posts the
 * returned code to TokenUrl and keeps the encrypted tokens and their expiry on this instance, so
 * that the next GetConnectionParameters call saves them.
 */
using Newtonsoft.Json;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionODataViewModel : ConnectionGenericViewModel
    {
        /// <summary>
        /// Saved by member name through ToString and read back with Enum.TryParse, so renaming a
        /// member makes previously stored values fall back to the default.
        /// </summary>
        public enum EndpointTypeEnum
        {
            OAuth2,
            Windows,
        }

        public EndpointTypeEnum EndpointType { get; set; }

        public string ServiceUrl { get; set; }

        public string AuthoriseUrl { get; set; }

        public string TokenUrl { get; set; }

        public string Resource { get; set; }

        public string Scope { get; set; }

        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        /// <summary>
        /// These defaults apply when the stored parameters omit a value. Prompt is written on save,
        /// but the constructor never reads it back, so it always starts as select_account.
        /// </summary>
        public string GrantType { get; set; } = "authorization_code";
        public string Prompt { get; set; } = "select_account";

        public string TokenType { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }

        /// <summary>
        /// Saved in the round-trip o format. The token exchange sets it in UTC.
        /// </summary>
        public DateTime Expires { get; set; }

        public string Username { get; set; }

        /// <summary>
        /// AllowHtml lets MVC request validation accept characters such as angle brackets in the
        /// posted password.
        /// </summary>
        [AllowHtml]
        public string Password { get; set; }
        public string Domain { get; set; }

        public override bool IsOAuth => EndpointType == EndpointTypeEnum.OAuth2;

        /// <summary>
        /// Only OAuth2 endpoints whose grant type is authorization_code, compared
        /// case-insensitively, take the interactive sign-in path; client_credentials does not.
        /// </summary>
        public override bool IsOAuthAuthorizationCode => IsOAuth && String.Equals(GrantType, "authorization_code", StringComparison.OrdinalIgnoreCase);

        public ConnectionODataViewModel()
        {
        }

        /// <summary>
        /// Unknown parameter names are ignored. EndpointType keeps its default of OAuth2 when no
        /// value is stored.
        /// </summary>
        public ConnectionODataViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;

            foreach (var p in connection.Parameters)
            {
                var paramname = p.Name;

                switch (paramname)
                {
                    case "ServiceUrl":
                        ServiceUrl = p.Value;
                        break;
                    case "EndpointType":
                        // An unparsable value leaves EndpointType unchanged rather than failing.
                        if (Enum.TryParse(p.Value, out EndpointTypeEnum endpointType))
                        {
                            EndpointType = endpointType;
                        }
                        break;
                    case "OAuth_AuthoriseUrl":
                        AuthoriseUrl = p.Value;
                        break;
                    case "OAuth_TokenUrl":
                        TokenUrl = p.Value;
                        break;
                    case "OAuth_Resource":
                        Resource = p.Value;
                        break;
                    case "OAuth_Scope":
                        Scope = p.Value;
                        break;
                    case "OAuth_GrantType":
                        GrantType = p.Value;
                        break;
                    case "OAuth_ClientId":
                        ClientID = p.Value;
                        break;
                    case "OAuth_ClientSecret":
                        ClientSecret = p.Value;
                        // A non-empty stored secret sets DefaultPassword to the mask so the form
                        // can show that a secret exists. ClientSecret itself keeps the stored
                        // value.
                        if (!String.IsNullOrEmpty(ClientSecret))
                        {
                            DefaultPassword = DEFAULT_PASSWORD;
                        }
                        break;
                    case "OAuth_AccessToken":
                        AccessToken = p.Value;
                        break;
                    case "OAuth_RefreshToken":
                        RefreshToken = p.Value;
                        break;
                    case "OAuth_TokenType":
                        TokenType = p.Value;
                        break;
                    case "OAuth_TokenExpires":
                        // An unparsable value leaves Expires at DateTime.MinValue.
                        if (DateTime.TryParse(p.Value, out DateTime dtValue))
                        {
                            Expires = dtValue;
                        }
                        break;
                    case "Windows_Username":
                        Username = p.Value;
                        break;
                    case "Windows_Password":
                        Password = p.Value;
                        break;
                    case "Windows_Domain":
                        Domain = p.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes into the dictionary built from the item's existing parameters. Keys that are not
        /// written here, such as those of the other endpoint type, keep their old values.
        /// </summary>
        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            parameters["ServiceUrl"] = ServiceUrl;
            parameters["EndpointType"] = EndpointType.ToString();

            if (EndpointType == EndpointTypeEnum.OAuth2)
            {
                parameters["OAuth_AuthoriseUrl"] = AuthoriseUrl;
                parameters["OAuth_TokenUrl"] = TokenUrl;

                if (!string.IsNullOrEmpty(Resource))
                {
                    parameters["OAuth_Resource"] = Resource;
                }

                if (!string.IsNullOrEmpty(Scope))
                {
                    parameters["OAuth_Scope"] = Scope;
                }

                parameters["OAuth_ClientId"] = ClientID;

                // When the form posts back the mask unchanged, this key is skipped and the
                // previously stored secret in the dictionary remains. Any other value goes through
                // GetEncryptedString and then EncryptString before it is stored.
                if (!string.Equals(ClientSecret,DEFAULT_PASSWORD))
                {
                    parameters["OAuth_ClientSecret"] = securityService.EncryptString(securityService.GetEncryptedString(ClientSecret));
                }

                parameters["OAuth_GrantType"] = GrantType;

                // Add Extra Auth Methods
                parameters["OAuth_Prompt"] = Prompt;

                // The tokens are already encrypted by GetOAuthToken and are stored as they are.
                if(!string.IsNullOrEmpty(AccessToken))
                {
                    parameters["OAuth_AccessToken"] = AccessToken;
                }
                if (!string.IsNullOrEmpty(RefreshToken))
                {
                    parameters["OAuth_RefreshToken"] = RefreshToken;
                }
                // Written even when no token has ever been fetched; in that case it holds
                // DateTime.MinValue in round-trip form.
                parameters["OAuth_TokenExpires"] = Expires.ToString("o");
                if (!string.IsNullOrEmpty(TokenType))
                {
                    parameters["OAuth_TokenType"] = TokenType;
                }
            }
            else
            {
                //Windows_Username
                parameters["Windows_Username"] = Username;
                // The password goes through the same GetEncryptedString-then-EncryptString chain
                // as the client secret.
                parameters["Windows_Password"] = securityService.EncryptString(securityService.GetEncryptedString(Password));
                parameters["Windows_Domain"] = Domain;
            }

            return parameters;
        }

        public override bool IsValid(ModelStateDictionary state)
        {
            // The base name checks add their errors to the same ModelState. Their return value can
            // be ignored because state.IsValid at the end reflects every error added.
            base.IsValid(state);

            if (String.IsNullOrEmpty(ServiceUrl))
            {
                state.AddModelError("ServiceUrl", "Service URL is required.");
            }

            if (EndpointType == EndpointTypeEnum.OAuth2)
            {
                if (String.IsNullOrEmpty(AuthoriseUrl))
                {
                    state.AddModelError("AuthoriseUrl", "Authorise URL is required.");
                }

                if (String.IsNullOrEmpty(TokenUrl))
                {
                    state.AddModelError("TokenUrl", "TokenUrl is required.");
                }

                if (String.IsNullOrEmpty(ClientID))
                {
                    state.AddModelError("ClientID", "ClientID is required.");
                }
            }

            if (EndpointType == EndpointTypeEnum.Windows)
            {
                if (string.IsNullOrEmpty(Username))
                {
                    state.AddModelError("Username", "Username is required.");
                }
                if (string.IsNullOrEmpty(Password))
                {
                    state.AddModelError("Password", "Password is required.");
                }
            }

            return state.IsValid;
        }

        /// <summary>
        /// Builds the authorization request by appending query parameters to AuthoriseUrl, so
        /// AuthoriseUrl must not already carry a query string. With client id app1 and state s1,
        /// the result begins
        /// AuthoriseUrl?client_id=app1&amp;response_type=code&amp;response_mode=query&amp;prompt=select_account.
        /// </summary>
        public override string GetOAuthUrl(string redirecturl, string state, string codeChallenge, string codeVerifier)
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append(AuthoriseUrl);
            // Uri.EscapeDataString throws on a null ClientID; IsValid requires ClientID for
            // OAuth2.
            stringBuilder.AppendFormat("?client_id={0}", Uri.EscapeDataString(ClientID));
            stringBuilder.Append("&response_type=code");
            stringBuilder.Append("&response_mode=query");
            stringBuilder.AppendFormat("&prompt={0}", Prompt);
            if (!string.IsNullOrEmpty(Resource))
            {
                stringBuilder.AppendFormat("&resource={0}", Uri.EscapeDataString(Resource));
            }
            if (!string.IsNullOrEmpty(Scope))
            {
                // $Url$ is substituted in the scope before it is escaped.
                stringBuilder.AppendFormat("&scope={0}", Uri.EscapeDataString(GetOauthScope(Scope)));
            }
            stringBuilder.AppendFormat("&state={0}", Uri.EscapeDataString(state));
            stringBuilder.AppendFormat("&redirect_uri={0}", Uri.EscapeDataString(redirecturl));

            return stringBuilder.ToString();
        }

        public string GetOauthScope(string scope)
        {
            // Format the Scope, Allow the $Url$ to be entered this is needed for CRM OAuth that requires the Service URL to be to be added.
            if (String.IsNullOrEmpty(scope))
            {
                return null;
            }

            var hostUrl = new Uri(ServiceUrl).GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);

            return scope.Replace("$Url$", hostUrl);
        }

        /// <summary>
        /// Exchanges the code for tokens through a form-encoded POST to TokenUrl. grant_type is
        /// always sent as authorization_code, whatever GrantType holds. redirectUri must equal the
        /// redirect URL given to GetOAuthUrl, as the OAuth2 code exchange requires.
        /// </summary>
        public override bool GetOAuthToken(string redirectUri, string code, string codeVerifier, ISecurityService securityService)
        {
            var formparams = new Dictionary<string, string>()
            {
                { "grant_type", "authorization_code" },
                { "client_id", ClientID },
                { "code", code } // {Uri.EscapeDataString(code)} escaping gives error
            };

            if (!string.IsNullOrEmpty(ClientSecret))
            {
                // The stored value goes through GetEncryptedString, the same call applied before
                // EncryptString on save.
                formparams["client_secret"] = securityService.GetEncryptedString(ClientSecret);
            }
            if (!string.IsNullOrEmpty(Resource))
            {
                formparams["resource"] = Resource;
            }
            if (!string.IsNullOrEmpty(Scope))
            {
                formparams["scope"] = GetOauthScope(Scope);
            }
            formparams["redirect_uri"] = redirectUri;
            var webRequestHelper = new HttpWebRequestHelper();
            var resp = webRequestHelper.PostRequestAsString(formparams, "application/x-www-form-urlencoded", TokenUrl);

            // When the response has no access_token, the method returns false and leaves every
            // token property unchanged. refresh_token and token_type are optional.
            var dict = HttpWebRequestHelper.FromJsonToDictionary(resp);
            if (dict.TryGetValue("access_token", out object accessTokenValue))
            {
                // The tokens are kept encrypted with EncryptString; TokenType is kept in plain
                // text.
                AccessToken = securityService.EncryptString(DataSchemaTypeConverter.ConvertTo<string>(accessTokenValue));
            }
            else
            {
                return false;
            }
            if (dict.TryGetValue("refresh_token", out object refreshTokenValue))
            {
                RefreshToken = securityService.EncryptString(DataSchemaTypeConverter.ConvertTo<string>(refreshTokenValue));
            }
            if (dict.TryGetValue("token_type", out object tokenTypeValue))
            {
                TokenType = DataSchemaTypeConverter.ConvertTo<string>(tokenTypeValue);
            }

            if (dict.TryGetValue("expires_in", out object expiresValue))
            {
                // expires_in counts seconds from now, so 3600 gives UtcNow plus one hour. When the
                // field is absent, a 60-minute lifetime is assumed.
                Expires = DateTime.UtcNow.AddSeconds(DataSchemaTypeConverter.ConvertTo<int?>(expiresValue).GetValueOrDefault());
            }
            else
            {
                Expires = DateTime.UtcNow.AddMinutes(60);
            }
            return true;
        }

        /// <summary>
        /// The option values are the enum member names, which model binding and Enum.TryParse both
        /// expect.
        /// </summary>
        public IEnumerable<SelectListItem> GetEndpointTypeOptions()
        {
            yield return new SelectListItem() { Text = "OAuth2 Authentication", Value = EndpointTypeEnum.OAuth2.ToString() };
            yield return new SelectListItem() { Text = "Windows Authentication", Value = EndpointTypeEnum.Windows.ToString() };
        }

        /// <summary>
        /// The values are the literal grant_type strings stored in OAuth_GrantType. Only
        /// authorization_code turns on the interactive flow through IsOAuthAuthorizationCode.
        /// </summary>
        public IEnumerable<SelectListItem> GetGrantTypeOptions()
        {
            yield return new SelectListItem() { Text = "authorization_code", Value = "authorization_code" };
            yield return new SelectListItem() { Text = "client_credentials", Value = "client_credentials" };
        }
    }
}
