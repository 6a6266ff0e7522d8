using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.SqlAzure
{
    /// <summary>
    /// The Entra ID (OAuth 2) settings of an Azure SQL connection. Secrets and tokens are held encrypted by the
    /// reader's security service. Authorization code (interactive sign-in) or client credentials (app only).
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SqlAzureOAuthConfiguration
    {
        [Category("OAuth"), Description("The OAuth authorise URL.")]
        public string AuthoriseUrl { get; set; }

        [Category("OAuth"), Description("The OAuth token URL.")]
        public string TokenUrl { get; set; }

        [Category("OAuth"), Description("The application (client) ID.")]
        public string ClientID { get; set; }

        [Browsable(false)]
        public string ClientSecret { get; set; }

        [Category("OAuth"), Description("Thumbprint of the certificate used to sign the client assertion.")]
        public string CertificateThumbprint { get; set; }

        [Category("OAuth"), Description("The prompt to show at sign-in.")]
        public string Prompt { get; set; }

        [Category("OAuth"), Description("authorization_code or client_credentials.")]
        public string GrantType { get; set; }

        [Category("OAuth"), Description("The OAuth scope.")]
        public string Scope { get; set; }

        [Category("OAuth"), Description("The path of the local redirect address.")]
        public string RedirectPath { get; set; }

        [Category("OAuth"), Description("Use PKCE with the authorization code.")]
        public bool UsePKCE { get; set; }

        [Browsable(false)]
        public string AccessToken { get; set; }

        [Browsable(false)]
        public string RefreshToken { get; set; }

        [Browsable(false)]
        public DateTime TokenExpires { get; set; }

        [Browsable(false)]
        public bool IsAuthorizationCode => string.Equals(GrantType, "authorization_code", StringComparison.OrdinalIgnoreCase);

        [Browsable(false)]
        public bool IsClientCredentials => string.Equals(GrantType, "client_credentials", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Takes over every setting and token of another configuration.
        /// </summary>
        public void CopyFrom(SqlAzureOAuthConfiguration other)
        {
            AuthoriseUrl = other.AuthoriseUrl;
            TokenUrl = other.TokenUrl;
            ClientID = other.ClientID;
            ClientSecret = other.ClientSecret;
            CertificateThumbprint = other.CertificateThumbprint;
            Prompt = other.Prompt;
            GrantType = other.GrantType;
            Scope = other.Scope;
            RedirectPath = other.RedirectPath;
            UsePKCE = other.UsePKCE;
            AccessToken = other.AccessToken;
            RefreshToken = other.RefreshToken;
            TokenExpires = other.TokenExpires;
        }

        /// <summary>
        /// A new configuration for interactive sign-in to Azure SQL (Microsoft identity platform, common tenant,
        /// PKCE). The application ID is a placeholder until the product's own registration is entered.
        /// </summary>
        public static SqlAzureOAuthConfiguration DefaultAzureStudio => new SqlAzureOAuthConfiguration
        {
            AuthoriseUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize",
            TokenUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/token",
            ClientID = "00000000-0000-0000-0000-000000000000",
            GrantType = "authorization_code",
            Prompt = "select_account",
            Scope = "https://database.windows.net//.default offline_access",
            RedirectPath = "/",
            UsePKCE = true,
            TokenExpires = DateTime.MinValue
        };
    }
}
