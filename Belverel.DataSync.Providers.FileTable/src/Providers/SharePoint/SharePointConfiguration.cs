using System;
using System.Collections.Generic;
using System.ComponentModel;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.OAuth;
using Belverel.DataSync.Providers.FileTable.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Providers.SharePoint
{
    /// <summary>
    /// The SharePoint site a table file lives in and the OAuth2 settings and tokens used to reach
    /// it. Tokens and the client secret are held encrypted.
    /// </summary>
    public class SharePointConfiguration : ITableConfiguration, ITableOAuthOperation
    {
        public enum OAuth2ConnectionModeEnum
        {
            BelverelOAuth,
            CustomOAuth
        }

        /// <summary>
        /// Endpoints of the built-in (Belverel OAuth) connection mode.
        /// </summary>
        public const string DefaultAuthoriseUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
        public const string DefaultTokenUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
        public const string DefaultClientID = "YOUR-CLIENT-ID";

        [Description("The SharePoint site URL.")]
        public string SharePointUrl { get; set; }

        [ReadOnly(true)]
        public OAuth2ConnectionModeEnum ConnectionMode { get; set; }

        [Browsable(false)]
        public string AuthoriseUrl { get; set; }

        [Browsable(false)]
        public string TokenUrl { get; set; }

        [Browsable(false)]
        public string ClientID { get; set; }

        [Browsable(false)]
        public string ClientSecret { get; set; }

        [Browsable(false)]
        public string Scope { get; set; } = "$Url$/.default offline_access";

        [Browsable(false)]
        public string Prompt { get; set; } = "select_account";

        [Browsable(false)]
        public string GrantType { get; set; } = "authorization_code";

        [Browsable(false)]
        public string CertificateThumbprint { get; set; }

        [Browsable(false)]
        public string AccessToken { get; set; }

        [Browsable(false)]
        public string RefreshToken { get; set; }

        [Browsable(false)]
        public DateTime TokenExpires { get; set; } = new DateTime(1970, 1, 1);

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(SharePointUrl) && Uri.IsWellFormedUriString(SharePointUrl, UriKind.Absolute);
        }

        public override string ToString()
        {
            return SharePointUrl ?? string.Empty;
        }

        public List<ProviderParameter> GetInitializationParameters(IDataSourceSecurityService securityService)
        {
            return GetRegistryInitializationParameters(securityService);
        }

        public void Initialize(List<ProviderParameter> parameters)
        {
            InitializeFromRegistry(parameters);
        }

        public void InitializeFromRegistry(List<ProviderParameter> parameters)
        {
            foreach (var p in parameters)
            {
                switch (p.Name)
                {
                    case "SharePointConfiguration.SharePointUrl":
                        SharePointUrl = p.Value;
                        break;
                    case "SharePointConfiguration.ConnectionMode":
                        if (Enum.TryParse(p.Value, true, out OAuth2ConnectionModeEnum mode))
                            ConnectionMode = mode;
                        break;
                    case "SharePointConfiguration.AuthoriseUrl":
                        AuthoriseUrl = p.Value;
                        break;
                    case "SharePointConfiguration.TokenUrl":
                        TokenUrl = p.Value;
                        break;
                    case "SharePointConfiguration.ClientID":
                        ClientID = p.Value;
                        break;
                    case "SharePointConfiguration.ClientSecret":
                        ClientSecret = p.Value;
                        break;
                    case "SharePointConfiguration.Scope":
                        Scope = p.Value;
                        break;
                    case "SharePointConfiguration.Prompt":
                        Prompt = p.Value;
                        break;
                    case "SharePointConfiguration.GrantType":
                        GrantType = p.Value;
                        break;
                    case "SharePointConfiguration.CertificateThumbprint":
                        CertificateThumbprint = p.Value;
                        break;
                    case "SharePointConfiguration.AccessToken":
                        AccessToken = p.Value;
                        break;
                    case "SharePointConfiguration.RefreshToken":
                        RefreshToken = p.Value;
                        break;
                    case "SharePointConfiguration.TokenExpires":
                        if (DateTime.TryParse(p.Value, null, System.Globalization.DateTimeStyles.RoundtripKind, out var expires))
                            TokenExpires = expires.ToUniversalTime();
                        break;
                }
            }
        }

        public List<ProviderParameter> GetRegistryInitializationParameters(IDataSourceSecurityService securityService)
        {
            // The secret and tokens are already held encrypted, so they are stored as they are.
            return new List<ProviderParameter>
            {
                new ProviderParameter("SharePointConfiguration.SharePointUrl", SharePointUrl),
                new ProviderParameter("SharePointConfiguration.ConnectionMode", ConnectionMode.ToString()),
                new ProviderParameter("SharePointConfiguration.AuthoriseUrl", AuthoriseUrl),
                new ProviderParameter("SharePointConfiguration.TokenUrl", TokenUrl),
                new ProviderParameter("SharePointConfiguration.ClientID", ClientID),
                new ProviderParameter("SharePointConfiguration.ClientSecret", ClientSecret),
                new ProviderParameter("SharePointConfiguration.Scope", Scope),
                new ProviderParameter("SharePointConfiguration.Prompt", Prompt),
                new ProviderParameter("SharePointConfiguration.GrantType", GrantType),
                new ProviderParameter("SharePointConfiguration.CertificateThumbprint", CertificateThumbprint),
                new ProviderParameter("SharePointConfiguration.AccessToken", AccessToken),
                new ProviderParameter("SharePointConfiguration.RefreshToken", RefreshToken),
                new ProviderParameter("SharePointConfiguration.TokenExpires", TokenExpires.ToString("o"))
            };
        }

        public OAuthConfiguration GetOAuthConfiguration(IDataSourceSecurityService securityService)
        {
            var custom = ConnectionMode == OAuth2ConnectionModeEnum.CustomOAuth;

            return new OAuthConfiguration
            {
                AuthoriseUrl = custom ? AuthoriseUrl : DefaultAuthoriseUrl,
                TokenUrl = custom ? TokenUrl : DefaultTokenUrl,
                ClientID = custom ? ClientID : DefaultClientID,
                ClientSecret = custom ? securityService.DecyptValue(ClientSecret) : null,
                Scope = GetScope(),
                Prompt = Prompt,
                GrantType = custom ? GrantType : "authorization_code",
                Certificate = custom && !string.IsNullOrEmpty(CertificateThumbprint) ? new OAuthConfigurationCertificate { Thumbprint = CertificateThumbprint } : null,
                AccessToken = AccessToken,
                RefreshToken = securityService.DecyptValue(RefreshToken),
                TokenExpires = TokenExpires
            };
        }

        public string GetOAuthAuthoriseUrl(OAuthConfiguration configuration, string redirectUrl)
        {
            return $"{configuration.AuthoriseUrl}?client_id={Uri.EscapeDataString(configuration.ClientID ?? string.Empty)}&response_type=code&redirect_uri={Uri.EscapeDataString(redirectUrl)}&scope={Uri.EscapeDataString(configuration.Scope ?? string.Empty)}&prompt={Uri.EscapeDataString(configuration.Prompt ?? string.Empty)}";
        }

        public void UpdateOAuthConfiguration(OAuthConfiguration configuration)
        {
            // The reader decrypts AccessToken when it uses it, so it is kept as given here;
            // ITableReader.GetAccessToken passes it through DecyptValue.
            AccessToken = configuration.AccessToken;
            RefreshToken = configuration.RefreshToken;
            TokenExpires = configuration.TokenExpires;
        }

        /// <summary>
        /// $Url$ in the scope stands for the scheme and host of the SharePoint site.
        /// </summary>
        private string GetScope()
        {
            if (string.IsNullOrEmpty(Scope) || !IsValid())
                return Scope;

            return Scope.Replace("$Url$", new Uri(SharePointUrl).GetLeftPart(UriPartial.Authority));
        }
    }
}
