using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Belverel.DataSync.Providers.MSSharePointOnline
{

    /// <summary>
    /// This holds the OAuth2 settings and token state for one SharePoint Online connection.
    /// </summary>
    public class OAuth2ConnectionProperties
    {
        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public OAuth2ConnectionModeEnum Mode { get; set; }

        /// <summary>
        /// Gets or sets the AuthoriseUrl.
        /// </summary>
        /// <value>
        /// The AuthoriseUrl.
        /// </value>
        public string AuthoriseUrl { get; set; }

        /// <summary>
        /// Gets or sets the TokenUrl.
        /// </summary>
        /// <value>
        /// The TokenUrl.
        /// </value>
        public string TokenUrl { get; set; }

        /// <summary>
        /// Gets or sets the ClientId.
        /// </summary>
        /// <value>
        /// The ClientId.
        /// </value>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the ClientSecret.
        /// </summary>
        /// <value>
        /// The ClientSecret.
        /// </value>
        public string ClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the Scope.
        /// </summary>
        /// <value>
        /// The Scope.
        /// </value>
        public string Scope { get; set; }

        /// <summary>
        /// Gets or sets the Realm.
        /// </summary>
        /// <value>
        /// The Realm.
        /// </value>
        public string Realm { get; set; }

        /// <summary>
        /// Gets or sets the certificate thumbprint.
        /// </summary>
        /// <value>
        /// The certificate thumbprint.
        /// </value>
        public string CertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets the Access Token granted by the Authentication Server.
        /// </summary>
        /// <value>
        /// The access token.
        /// </value>
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the Refresh Token granted by the Authentication Server.
        /// </summary>
        /// <value>
        /// The refresh token.
        /// </value>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Gets or sets the Grant Type used to request the Access Token.
        /// </summary>
        /// <value>
        /// The grant type.
        /// </value>
        public string GrantType { get; set; } = "client_credentials";

        /// <summary>
        /// Gets or sets the Expires for the Access Token.
        /// </summary>
        /// <value>
        /// The expires.
        /// </value>
        public DateTime TokenExpires { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Gets or sets the Prompt Id for OpenID Connect Requests.
        /// </summary>
        /// <value>
        /// The prompt id.
        /// </value>
        public string Prompt { get; set; } = "select_account";

        /// <summary>
        /// Gets the Resource for SharePoint Oauth2 Requests.
        /// </summary>
        /// <returns>The Resource.</returns>
        public string GetResource(Uri sharePointUri)
        {
            return "00000003-0000-0ff1-ce00-000000000000/" + sharePointUri.Authority + "@" + this.Realm;
        }

        /// <summary>
        /// Get Client Id with Realm Suffix.
        /// </summary>
        /// <returns>The Client Id.</returns>
        public string GetClientId()
        {
            // This has the form "ClientId@Realm". A null part becomes empty, so the result is
            // never null.
            return this.ClientId + "@" + this.Realm;
        }

        /// <summary>
        /// Generates a Caching Key for a Sharepoint Url.
        /// </summary>
        /// <param name="SharePointUrl">The SharePoint URL.</param>
        /// <returns>The cache key.</returns>
        public string GetKey(string SharePointUrl)
        {
            // The key uses only the host and the client id, so every site path on the same host
            // with the same client shares one cache entry. new Uri throws on a null or relative
            // URL.
            return $"SharePointDataSourceReader/{new Uri(SharePointUrl).Authority}/{ClientId}";
        }
     
        /// <summary>
        /// Determines whether this instance is expired access token.
        /// </summary>
        /// <param name="TokenClockSkew">The token clock skew.</param>
        /// <returns>true if the access token is expired or expires within the clock skew window; otherwise false.</returns>
        public bool IsExpiredAccessToken(TimeSpan TokenClockSkew)
        {
            // Adding the skew to "now" reports the token as expired that much early, so a token
            // expiring within the window gets renewed before use. The default TokenExpires of
            // DateTime.MinValue always counts as expired, so no token is reused before one is
            // granted. ToUniversalTime treats a value of unspecified kind as local time, so a UTC
            // value stored without its kind is shifted by the local offset.
            return (DateTime.UtcNow.Add(TokenClockSkew) > this.TokenExpires.ToUniversalTime());
        }
    }
}
