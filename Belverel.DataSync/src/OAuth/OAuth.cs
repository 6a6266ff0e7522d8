using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync.OAuth
{
    /// <summary>
    /// OAuth2 client settings of a provider and its current token.
    /// </summary>
    public class OAuthConfiguration
    {
        public string AuthoriseUrl { get; set; }
        public string TokenUrl { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string GrantType { get; set; }
        public string Scope { get; set; }
        public string Prompt { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime TokenExpires { get; set; }
        public string ServiceUrl { get; set; }
        public int RedirectPort { get; set; }
        public string RedirectPath { get; set; }
        public bool EnableTrace { get; set; }
        public OAuthConfigurationCertificate Certificate { get; set; }
        public OAuthConfigurationPKCE PKCE { get; set; }

        public bool IsClientCredentials => string.Equals(GrantType, "client_credentials", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>A client certificate (by thumbprint) used instead of a client secret.</summary>
    public class OAuthConfigurationCertificate
    {
        public string Thumbprint { get; set; }
    }

    /// <summary>Proof Key for Code Exchange: a new random verifier and its S256 challenge.</summary>
    public class OAuthConfigurationPKCE
    {
        public OAuthConfigurationPKCE()
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            CodeVerifier = Base64Url(bytes);
            using (var sha = SHA256.Create())
            {
                CodeChallenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(CodeVerifier)));
            }
        }

        public string CodeVerifier { get; }
        public string CodeChallenge { get; }
        public string CodeChallengeMethod => "S256";

        private static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>A provider's OAuth2 settings and the steps that differ between services.</summary>
    public interface IOAuthConfigurationService
    {
        void BeginOAuthAuthorize(IOAuthWebConnection connection);
        OAuthConfiguration GetOAuthConfiguration();
        string GetOAuthAuthoriseUrl(OAuthConfiguration configuration, string redirectUrl);
        IDictionary<string, string> GetOAuthTokenParameters(OAuthConfiguration configuration, string code, string redirectUrl);
        IDictionary<string, string> GetOAuthRefreshTokenParameters(OAuthConfiguration configuration);
        void UpdateOAuthConfigurationFromResponse(OAuthConfiguration configuration, IDictionary<string, object> response);
        void UpdateOAuthConfiguration(OAuthConfiguration configuration);
    }

    /// <summary>The window that shows the service's sign-in page.</summary>
    public interface IOAuthWebConnection
    {
        bool ShowDialog(string url);
        void CloseMe();
        void CancelMe();
    }

    /// <summary>
    /// Runs the OAuth2 flows for a provider: interactive sign-in (authorisation code, received on a local
    /// redirect listener), refresh token and client credentials.
    /// </summary>
    public class OAuthAuthoriseOperation
    {
        private readonly IOAuthConfigurationService _service;
        private readonly IOAuthWebConnection _connection;

        public OAuthAuthoriseOperation(IOAuthConfigurationService service, IOAuthWebConnection connection)
        {
            _service = service;
            _connection = connection;
        }

        /// <summary>Signs in interactively and stores the new token through the service.</summary>
        public OAuthConfiguration Authorize()
        {
            var configuration = _service.GetOAuthConfiguration();

            if (IsClientCredentials(configuration))
                return RequestToken(configuration, _service.GetOAuthTokenParameters(configuration, null, null));

            var port = configuration.RedirectPort > 0 ? configuration.RedirectPort : 8765;
            var redirectUrl = $"http://localhost:{port}/{(configuration.RedirectPath ?? string.Empty).TrimStart('/')}";
            var listenerPrefix = redirectUrl.EndsWith("/") ? redirectUrl : redirectUrl + "/";

            string code = null;
            string error = null;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(listenerPrefix);
                listener.Start();

                var wait = new Thread(() =>
                {
                    try
                    {
                        var context = listener.GetContext();
                        code = context.Request.QueryString["code"];
                        error = context.Request.QueryString["error_description"] ?? context.Request.QueryString["error"];
                        var reply = Encoding.UTF8.GetBytes("<html><body>You can close this window.</body></html>");
                        context.Response.ContentType = "text/html";
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                        if (code != null) _connection?.CloseMe(); else _connection?.CancelMe();
                    }
                    catch (HttpListenerException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }) { IsBackground = true };
                wait.Start();

                var url = _service.GetOAuthAuthoriseUrl(configuration, redirectUrl);
                if (configuration.PKCE != null)
                    url += $"&code_challenge={configuration.PKCE.CodeChallenge}&code_challenge_method={configuration.PKCE.CodeChallengeMethod}";

                if (_connection == null)
                    throw new InvalidOperationException("OAuth sign-in needs a window to show the sign-in page.");

                _connection.ShowDialog(url);
                listener.Stop();
                wait.Join(1000);
            }

            if (string.IsNullOrEmpty(code))
                throw new ApplicationException("OAuth Authorisation failed" + (string.IsNullOrEmpty(error) ? "." : ": " + error));

            return RequestToken(configuration, _service.GetOAuthTokenParameters(configuration, code, redirectUrl));
        }

        /// <summary>Returns a configuration with a valid access token: the stored one, a refreshed one or a new client credentials token.</summary>
        public OAuthConfiguration AuthorizeOrRefreshToken()
        {
            var configuration = _service.GetOAuthConfiguration();

            if (!string.IsNullOrEmpty(configuration.AccessToken) && configuration.TokenExpires.ToUniversalTime() > DateTime.UtcNow.AddMinutes(1))
                return configuration;

            if (!string.IsNullOrEmpty(configuration.RefreshToken))
                return RequestToken(configuration, _service.GetOAuthRefreshTokenParameters(configuration));

            if (IsClientCredentials(configuration))
                return RequestToken(configuration, _service.GetOAuthTokenParameters(configuration, null, null));

            throw new ApplicationException("OAuth Access Token has expired and there is no Refresh Token, please authorise the connection again.");
        }

        public IDictionary<string, string> GetDefaultAuthorizationCodeFlowTokenParameters(OAuthConfiguration configuration, string code, string redirectUrl)
        {
            var result = new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code,
                ["redirect_uri"] = redirectUrl,
                ["client_id"] = configuration.ClientID
            };
            AddIfSet(result, "client_secret", configuration.ClientSecret);
            AddIfSet(result, "scope", configuration.Scope);
            AddIfSet(result, "code_verifier", configuration.PKCE?.CodeVerifier);
            return result;
        }

        public IDictionary<string, string> GetDefaultClientCredentialsFlowTokenParameters(OAuthConfiguration configuration)
        {
            var result = new Dictionary<string, string>
            {
                ["grant_type"] = "client_credentials",
                ["client_id"] = configuration.ClientID
            };
            AddIfSet(result, "client_secret", configuration.ClientSecret);
            AddIfSet(result, "scope", configuration.Scope);
            return result;
        }

        public IDictionary<string, string> GetDefaultRefreshTokenFlowTokenParameters(OAuthConfiguration configuration)
        {
            var result = new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = configuration.RefreshToken,
                ["client_id"] = configuration.ClientID
            };
            AddIfSet(result, "client_secret", configuration.ClientSecret);
            AddIfSet(result, "scope", configuration.Scope);
            return result;
        }

        /// <summary>Copies access_token, refresh_token (when sent) and expires_in from a token reply.</summary>
        public void UpdateDefaultTokenResponse(OAuthConfiguration configuration, IDictionary<string, object> response)
        {
            configuration.AccessToken = response.TryGetValue("access_token", out var accessToken) ? Convert.ToString(accessToken) : null;
            if (response.TryGetValue("refresh_token", out var refreshToken) && refreshToken != null)
                configuration.RefreshToken = Convert.ToString(refreshToken);
            configuration.TokenExpires = response.TryGetValue("expires_in", out var expiresIn) && expiresIn != null
                ? DateTime.UtcNow.AddSeconds(Convert.ToDouble(expiresIn, System.Globalization.CultureInfo.InvariantCulture))
                : DateTime.UtcNow.AddHours(1);
        }

        private OAuthConfiguration RequestToken(OAuthConfiguration configuration, IDictionary<string, string> parameters)
        {
            var helper = new HttpWebRequestHelper { TraceEnabled = configuration.EnableTrace };
            var response = HttpWebRequestHelper.FromJsonToDictionary(helper.PostRequestAsString(parameters, "application/x-www-form-urlencoded", configuration.TokenUrl));
            _service.UpdateOAuthConfigurationFromResponse(configuration, response);
            _service.UpdateOAuthConfiguration(configuration);
            return configuration;
        }

        private static bool IsClientCredentials(OAuthConfiguration configuration) => configuration.IsClientCredentials;

        private static void AddIfSet(IDictionary<string, string> values, string name, string value)
        {
            if (!string.IsNullOrEmpty(value)) values[name] = value;
        }
    }
}

namespace Belverel.DataSync
{
    using Belverel.DataSync.OAuth;

    /// <summary>
    /// Base of readers that sign in with OAuth2: keeps the provider's parameters and runs the OAuth flows
    /// through <see cref="OAuthOperation"/> with this reader as the configuration service.
    /// </summary>
    public abstract class DataReaderOAuth2ProviderBase : DataReaderProviderBase, IOAuthConfigurationService
    {
        private OAuthAuthoriseOperation _oauthOperation;

        public List<ProviderParameter> Parameters { get; } = new List<ProviderParameter>();

        public OAuthAuthoriseOperation OAuthOperation => _oauthOperation ?? (_oauthOperation = new OAuthAuthoriseOperation(this, this as IOAuthWebConnection));

        public void BeginOAuthAuthorize(IOAuthWebConnection connection)
        {
            _oauthOperation = new OAuthAuthoriseOperation(this, connection);
            _oauthOperation.Authorize();
        }

        public abstract OAuthConfiguration GetOAuthConfiguration();

        public virtual string GetOAuthAuthoriseUrl(OAuthConfiguration configuration, string redirectUrl)
        {
            var url = configuration.AuthoriseUrl + "?client_id=" + Utility.EscapeUriString(configuration.ClientID) + "&response_type=code&redirect_uri=" + Utility.EscapeUriString(redirectUrl);
            if (!string.IsNullOrEmpty(configuration.Scope)) url += "&scope=" + Utility.EscapeUriString(configuration.Scope);
            if (!string.IsNullOrEmpty(configuration.Prompt)) url += "&prompt=" + Utility.EscapeUriString(configuration.Prompt);
            return url;
        }

        public virtual IDictionary<string, string> GetOAuthTokenParameters(OAuthConfiguration configuration, string code, string redirectUrl)
        {
            return string.IsNullOrEmpty(code)
                ? OAuthOperation.GetDefaultClientCredentialsFlowTokenParameters(configuration)
                : OAuthOperation.GetDefaultAuthorizationCodeFlowTokenParameters(configuration, code, redirectUrl);
        }

        public virtual IDictionary<string, string> GetOAuthRefreshTokenParameters(OAuthConfiguration configuration)
        {
            return OAuthOperation.GetDefaultRefreshTokenFlowTokenParameters(configuration);
        }

        public virtual void UpdateOAuthConfigurationFromResponse(OAuthConfiguration configuration, IDictionary<string, object> response)
        {
            OAuthOperation.UpdateDefaultTokenResponse(configuration, response);
        }

        public virtual void UpdateOAuthConfiguration(OAuthConfiguration configuration)
        {
        }
    }
}
