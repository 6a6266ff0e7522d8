/*
 * Holds the form state for an Azure SQL connection signed in through Entra ID OAuth, and converts
 * between a stored list of named connection parameters and editable fields. The registry
 * constructor reads each stored parameter, splits the connection string into server, database and
 * leftover extras, and infers which preset the OAuth settings match. GetConnectionParameters
 * writes the same names back. The parameterless constructor and AfterModelBind call
 * ApplyOAuthConfiguration, so once bound, the two preset types carry fixed endpoints, client ids
 * and scope, while Custom keeps whatever was entered. GetOAuthUrl and GetOAuthToken carry out the
 * authorization code or client credentials exchange and keep the resulting tokens encrypted on the
 * model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Microsoft.Data.SqlClient;
using Belverel.Console.Library;
using Utility = Belverel.DataSync.Utility;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionSQLAzureViewModel : ConnectionOAuthCertificateGenericViewModel
    {
        /// <summary>
        /// Values are bound by name from GetAuthTypeOptions. AzureStudio and SqlManagementStudio
        /// select fixed settings in ApplyOAuthConfiguration, while Custom leaves the OAuth fields
        /// as entered.
        /// </summary>
        public enum SqlAzureOauthType
        {
            AzureStudio,
            SqlManagementStudio,
            Custom
        }

        [Required]
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        /// <summary>
        /// Extra keyword=value pairs, separated by ';', beyond the server, database, encryption and
        /// timeout settings that GetConnectionParameters always writes.
        /// </summary>
        public string AdditionalConnectionStringParameters { get; set; }
        public SqlAzureOauthType AuthType { get; set; }
        public string AuthoriseUrl { get; set; }
        public string ClientSecret { get; set; }
        public string Scope { get; set; }
        public string RedirectPath { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue until it is set from a stored value or a token response, and is
        /// saved in round-trip "o" format.
        /// </summary>
        public DateTime TokenExpires { get; set; }

        /// <summary>
        /// Both grant checks ignore case, so "Client_Credentials" also counts. A grant type
        /// matching neither leaves both false, and IsValid then checks only the common fields.
        /// </summary>
        public bool IsClientCredentials => string.Equals(GrantType, "client_credentials", StringComparison.OrdinalIgnoreCase);
        public bool IsAuthorizationCode => string.Equals(GrantType, "authorization_code", StringComparison.OrdinalIgnoreCase);

        public override bool IsOAuthAuthorizationCode => IsAuthorizationCode;
        public override bool IsOAuth => true;

        public string GrantType { get; set; } = "authorization_code";
        public string Prompt { get; set; } = "select_account";
        public bool UsePKCE { get; set; } = true;

        public ConnectionSQLAzureViewModel()
        {
            // AuthType still holds its default, AzureStudio, the first enum member, so a new model
            // starts out with the AzureStudio preset settings.
            ApplyOAuthConfiguration(AuthType);
        }

        public ConnectionSQLAzureViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;

            // Parameter names not listed below are ignored, and if a name repeats, the last value
            // wins.
            foreach (var parameter in connection.Parameters)
            {
                switch (parameter.Name)
                {
                    case "ConnectionString":
                        // build up a SqlConnectionStringBuilder
                        var builder = new SqlConnectionStringBuilder(parameter.Value);
                        // work out the bit we've replaced
                        ServerName = builder.DataSource;
                        DatabaseName = builder.InitialCatalog;

                        // Rebuilds only the parts that GetConnectionParameters always adds, so
                        // that their rendered text can be cut out of the stored string below.
                        var defaultBuilder = new SqlConnectionStringBuilder
                        {
                            DataSource = builder.DataSource,
                            InitialCatalog = builder.InitialCatalog,
                            Encrypt = SqlConnectionEncryptOption.Mandatory,
                            ConnectTimeout = 180
                        };

                        var finalConnectionString = builder.ConnectionString;
                        var connectionStringParts = defaultBuilder.ConnectionString.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        for (var i = 0; i < connectionStringParts.Length; i++)
                        {
                            var part = connectionStringParts[i];
                            // This is a plain text removal, so a part disappears only if the
                            // stored string renders it identically. For example, a stored string
                            // made of these default parts plus ";Application Name=X" leaves stray
                            // semicolons around "Application Name=X".
                            finalConnectionString = finalConnectionString.Replace(part, "");
                        }

                        AdditionalConnectionStringParameters = CleanConnectionString(finalConnectionString);

                        break;
                    case "OAuth_AuthoriseUrl":
                        AuthoriseUrl = parameter.Value;
                        break;
                    case "OAuth_TokenUrl":
                        TokenUrl = parameter.Value;
                        break;
                    case "OAuth_ClientID":
                        ClientId = parameter.Value;
                        break;
                    case "OAuth_ClientSecret":
                        ClientSecret = parameter.Value;
                        // A non-empty stored secret sets DefaultPassword to the placeholder
                        // constant, while the secret text itself stays in ClientSecret.
                        if (!string.IsNullOrEmpty(ClientSecret))
                            DefaultPassword = DEFAULT_PASSWORD;
                        break;
                    case "OAuth_CertificateThumbprint":
                        CertificateThumbprint = parameter.Value;
                        break;
                    case "OAuth_Prompt":
                        Prompt = parameter.Value;
                        break;
                    case "OAuth_GrantType":
                        GrantType = parameter.Value;
                        break;
                    case "OAuth_Scope":
                        Scope = parameter.Value;
                        break;
                    case "OAuth_RedirectPath":
                        RedirectPath = parameter.Value;
                        break;
                    case "OAuth_UsePKCE":
                        // An unparseable value keeps the default of true.
                        if (bool.TryParse(parameter.Value, out var usePKCE))
                            UsePKCE = usePKCE;
                        break;
                    case "OAuth_AccessToken":
                        AccessToken = parameter.Value;
                        break;
                    case "OAuth_RefreshToken":
                        RefreshToken = parameter.Value;
                        break;
                    case "OAuth_TokenExpires":
                        // An unparseable value leaves TokenExpires at DateTime.MinValue.
                        if (DateTime.TryParse(parameter.Value, out var tokenExpires))
                            TokenExpires = tokenExpires;
                        break;
                }
            }

            // Work out what SqlTypeClient Id we are using
            if (ClientId == "a69788c6-1d43-44ed-9ca3-b83e194da255" &&
                Scope == "https://database.windows.net/.default offline_access" &&
                GrantType == "authorization_code")
            {
                AuthType = SqlAzureOauthType.AzureStudio;
            }
            else if (ClientId == "a94f9c62-97fe-4d19-b06d-472bed8d2bcf" &&
                     Scope == "https://database.windows.net/.default offline_access" &&
                     GrantType == "authorization_code")
            {
                AuthType = SqlAzureOauthType.SqlManagementStudio;
            }
            else
            {
                // Any difference from a preset's exact client id, scope and grant type, compared
                // case-sensitively, falls through to Custom, so edited preset values are kept as a
                // custom setup.
                AuthType = SqlAzureOauthType.Custom;
            }
        }
        
        public override void AfterModelBind(bool formPost)
        {
            // Re-applies the preset after binding. For AzureStudio and SqlManagementStudio, posted
            // OAuth fields are overwritten and tokens cleared; Custom has no case there, so posted
            // values stand.
            ApplyOAuthConfiguration(AuthType);
        }


        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            // Server and database come from the fields. Encryption is Mandatory and the timeout is
            // 180 seconds unless an extra parameter names the same keyword, because Add below then
            // sets that value again.
            var connString = new SqlConnectionStringBuilder
            {
                DataSource = ServerName,
                InitialCatalog = DatabaseName,
                Encrypt = SqlConnectionEncryptOption.Mandatory,
                ConnectTimeout = 180
            };

            if (!string.IsNullOrWhiteSpace(AdditionalConnectionStringParameters))
            {
                var extraParams = AdditionalConnectionStringParameters.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var param in extraParams)
                {
                    // Each extra item is split on '=' into keyword and value and added to the
                    // builder; for example, "Application Name=X" adds that keyword.
                    var paramargs = new StringSplit(param, '=');
                    connString.Add(paramargs.Value1, paramargs.Value2);
                }
            }
            
            parameters["ConnectionString"] = connString.ConnectionString;
            parameters["OAuth_AuthoriseUrl"] = AuthoriseUrl;
            parameters["OAuth_TokenUrl"] = TokenUrl;
            parameters["OAuth_ClientID"] = ClientId;

            // The secret is written only when it differs from DEFAULT_PASSWORD, so a form that
            // posts the placeholder back leaves the stored entry unchanged.
            if (!string.Equals(ClientSecret, DEFAULT_PASSWORD))
                parameters["OAuth_ClientSecret"] = securityService.EncryptString(securityService.GetEncryptedString(ClientSecret));

            parameters["OAuth_CertificateThumbprint"] = CertificateThumbprint;
            parameters["OAuth_GrantType"] = GrantType;
            parameters["OAuth_Prompt"] = Prompt;
            parameters["OAuth_Scope"] = Scope;
            parameters["OAuth_RedirectPath"] = RedirectPath;
            parameters["OAuth_UsePKCE"] = UsePKCE.ToString();
            // Tokens are saved as held, which after GetOAuthToken is the EncryptString output.
            parameters["OAuth_AccessToken"] = AccessToken;
            parameters["OAuth_RefreshToken"] = RefreshToken;
            // The "o" format round-trips the value, and the constructor reads it back with
            // DateTime.TryParse.
            parameters["OAuth_TokenExpires"] = TokenExpires.ToString("o");

            return parameters;
        }

        public override string GetOAuthUrlPath(string redirecturl)
        {
            // A configured RedirectPath is appended to the redirect url, such as AzureStudio's
            // "/redirect". Otherwise the base class builds the path.
            if (!string.IsNullOrEmpty(RedirectPath))
                return Utility.CombineWebPath(redirecturl, RedirectPath);

            return base.GetOAuthUrlPath(redirecturl);
        }

        /// <summary>
        /// Builds the authorization request, with the code returned in the query string and the
        /// PKCE challenge always declared as S256. Client id, state, scope and redirect url are
        /// escaped, while Prompt and codeChallenge are inserted as given.
        /// </summary>
        public override string GetOAuthUrl(string redirectUrl, string state, string codeChallenge, string codeVerifier)
        {
            //response_mode=query                  
            return $"{AuthoriseUrl}" +
                   $"?client_id={Uri.EscapeDataString(ClientId)}" +
                   $"&response_type=code" +
                   $"&response_mode=query" +
                   $"&prompt={Prompt}" +
                   $"&state={Uri.EscapeDataString(state)}" +
                   $"&scope={Uri.EscapeDataString(Scope)}" +
                   $"&redirect_uri={Uri.EscapeDataString(redirectUrl)}" +
                   $"&code_challenge={codeChallenge}" +
                   $"&code_challenge_method=S256";
        }

        public override bool GetOAuthToken(string redirectUri, string code, string codeVerifier, ISecurityService securityService)
        {
            // Support * urn:ietf:params:oauth:client-assertion-type:jwt-bearer 
            var formData = new Dictionary<string, string>
            {
                ["grant_type"] = GrantType,
                ["client_id"] = ClientId,
                ["scope"] = Scope,
            };

            // The secret is sent as read through GetEncryptedString. Nothing is sent when it is
            // empty, as with both presets.
            if (!string.IsNullOrEmpty(ClientSecret))
                formData["client_secret"] = securityService.GetEncryptedString(ClientSecret);

            // Only the authorization code grant sends code, redirect_uri and the PKCE verifier.
            // Client credentials sends just the common fields plus any secret or assertion.
            if (IsAuthorizationCode)
            {
                formData["code"] = code;

                if (!string.IsNullOrEmpty(codeVerifier))
                    formData["code_verifier"] = codeVerifier;

                formData["redirect_uri"] = redirectUri;

                if (!string.IsNullOrEmpty(codeVerifier))
                    formData["code_verifier"] = codeVerifier;
            }

            if (IsCertificateConfigured)
            {
                // With a certificate configured, a JWT from SignJwt authenticates the client,
                // alongside any secret.
                formData["client_assertion_type"] = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer";
                formData["client_assertion"] = SignJwt();
            }

            var request = new HttpWebRequestHelper();
            // Posts the form-encoded fields to TokenUrl and reads the JSON reply into a
            // dictionary.
            var responseJson = request.PostRequestAsString(formData, "application/x-www-form-urlencoded", TokenUrl);
            var data = HttpWebRequestHelper.FromJsonToDictionary(responseJson);

            //Dump the squirrelly OAuth into our variables:
            if (data.TryGetValue("access_token", out var accessTokenValue))
                AccessToken = securityService.EncryptString(DataSchemaTypeConverter.ConvertTo<string>(accessTokenValue));
            else
                return false;

            // A reply without refresh_token keeps the previous one. A reply without access_token
            // has already returned false, leaving every token field unchanged.
            if (data.TryGetValue("refresh_token", out var refreshTokenValue))
                RefreshToken = securityService.EncryptString(DataSchemaTypeConverter.ConvertTo<string>(refreshTokenValue));

            //Calculate the expire dates...

            if (data.TryGetValue("expires_in", out var expiresValue))
                TokenExpires = DateTime.UtcNow.AddSeconds(DataSchemaTypeConverter.ConvertTo<int?>(expiresValue) ?? 0);
            else
                TokenExpires = DateTime.UtcNow.AddMinutes(60); // Default to 60 if not returned

            // expires_in is in seconds, so 3599 sets the expiry 3599 seconds after now in UTC. A
            // value converting to null gives 0, meaning the token is already due, and a missing
            // one gives 60 minutes.
            return true;
        }

        public override bool IsValid(ModelStateDictionary state)
        {
            // Base errors go into the same state, so the final state.IsValid reflects them
            // together with the checks below.
            base.IsValid(state);

            // You must specify a Server Name
            if (string.IsNullOrEmpty(ServerName))
            {
                state.AddModelError(nameof(ServerName), $"{nameof(ServerName)} is required.");
            }

            // You must have a Client Id
            if (string.IsNullOrEmpty(ClientId))
            {
                state.AddModelError(nameof(ClientId), $"{nameof(ClientId)} is required.");
            }

            // You must have a Grant Type
            if (string.IsNullOrEmpty(GrantType))
            {
                state.AddModelError(nameof(GrantType), $"{nameof(GrantType)} is required.");
            }

            // You must have a Scope
            if (string.IsNullOrEmpty(Scope))
            {
                state.AddModelError(nameof(Scope), $"{nameof(Scope)} is required.");
            }

            // You must have an Authorise Url if using OAuth Authorization Code
            if (IsAuthorizationCode)
            {
                // A relative or malformed url fails TryCreate and gets the same "is required"
                // message as an empty one.
                if (!Uri.TryCreate(AuthoriseUrl, UriKind.Absolute, out var _))
                {
                    state.AddModelError(nameof(AuthoriseUrl), $"{nameof(AuthoriseUrl)} is required.");
                }

                // You must have a Token Url if using OAuth Authorization Code
                if (!Uri.TryCreate(TokenUrl, UriKind.Absolute, out var _))
                {
                    state.AddModelError(nameof(TokenUrl), $"{nameof(TokenUrl)} is required.");
                }
            }

            // You must have either a Client Secret or Certificate Thumbprint if using Client Credentials
            if (IsClientCredentials)
            {
                if (!Uri.TryCreate(TokenUrl, UriKind.Absolute, out var _))
                {
                    state.AddModelError(nameof(TokenUrl), $"{nameof(TokenUrl)} is required.");
                }

                // Client credentials needs some way to authenticate the client: a secret or a
                // certificate thumbprint.
                if (string.IsNullOrEmpty(ClientSecret) && string.IsNullOrEmpty(CertificateThumbprint))
                {
                    state.AddModelError(nameof(ClientSecret), $"{nameof(ClientSecret)} or {nameof(CertificateThumbprint)} is required.");
                }
            }

            return state.IsValid;
        }

        public IEnumerable<SelectListItem> GetAuthTypeOptions()
        {
            // Values are the enum names, so the posted choice binds straight to AuthType.
            yield return new SelectListItem { Text = "Entra ID - Interactive (Azure Studio ID)", Value = SqlAzureOauthType.AzureStudio.ToString() };
            yield return new SelectListItem { Text = "Entra ID - Interactive (SQL Management Studio ID)", Value = SqlAzureOauthType.SqlManagementStudio.ToString() };
            yield return new SelectListItem { Text = "Entra ID - Custom OAuth Configuration", Value = SqlAzureOauthType.Custom.ToString() };
        }

        public IEnumerable<SelectListItem> GetGrantTypeOptions()
        {
            // Text and value are the exact strings that IsAuthorizationCode and
            // IsClientCredentials test for.
            yield return new SelectListItem { Text = "authorization_code", Value = "authorization_code" };
            yield return new SelectListItem { Text = "client_credentials", Value = "client_credentials" };
        }

        /// <summary>
        /// Strips a leading ';' and collapses doubled ones, calling itself until neither is left.
        /// For example, ";;a=1;;;b=2" becomes ";a=1;;;b=2", then "a=1;;;b=2", "a=1;;b=2" and
        /// finally "a=1;b=2". A trailing ';' is kept, and null or whitespace is returned unchanged.
        /// </summary>
        private string CleanConnectionString(string connectionString)
        {
            if (!string.IsNullOrWhiteSpace(connectionString))
            {
                if (connectionString.StartsWith(";"))
                    return CleanConnectionString(connectionString.Substring(1));
                if (connectionString.Contains(";;"))
                    return CleanConnectionString(connectionString.Replace(";;", ";"));
            }
            return connectionString;
        }

        /// <summary>
        /// For the two fixed types, fills every OAuth field from the preset and clears the tokens
        /// and expiry. Custom matches no case and changes nothing.
        /// </summary>
        private void ApplyOAuthConfiguration(SqlAzureOauthType azureOauthType)
        {
            switch (azureOauthType)
            {
                case SqlAzureOauthType.AzureStudio:
                    AuthoriseUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/authorize";
                    TokenUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/token";
                    ClientId = "a69788c6-1d43-44ed-9ca3-b83e194da255";
                    ClientSecret = ""; //No secret in Azure Studio Client
                    GrantType = "authorization_code";
                    Scope = "https://database.windows.net/.default offline_access";
                    Prompt = "select_account";
                    CertificateThumbprint = null;
                    RedirectPath = "/redirect";
                    UsePKCE = true;
                    AccessToken = null;
                    RefreshToken = null;
                    TokenExpires = DateTime.MinValue;
                    break;
                case SqlAzureOauthType.SqlManagementStudio:
                    AuthoriseUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/authorize";
                    TokenUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/token";
                    ClientId = "a94f9c62-97fe-4d19-b06d-472bed8d2bcf";
                    ClientSecret = "";
                    GrantType = "authorization_code";
                    Scope = "https://database.windows.net/.default offline_access";
                    Prompt = "select_account";
                    CertificateThumbprint = null;
                    // With no RedirectPath, GetOAuthUrlPath falls back to the base class path for
                    // this preset.
                    RedirectPath = null;
                    UsePKCE = true;
                    AccessToken = null;
                    RefreshToken = null;
                    TokenExpires = DateTime.MinValue;
                    break;
            }
        }
    }
}
