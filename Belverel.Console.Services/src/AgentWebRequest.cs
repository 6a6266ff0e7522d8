using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Services
{
    /// <summary>
    /// Builds the request helper the agent services share: Windows credentials, or the configured user,
    /// plus the OAuth2 token kept in step with the configuration service.
    /// </summary>
    internal static class AgentWebRequest
    {
        public static HttpWebRequestHelper Create(IConnectionStringService connectionStringService, IOAuthConfigurationService oauthConfigurationService)
        {
            var helper = new HttpWebRequestHelper
            {
                UseDefaultCredentials = true,
                KeepAlive = false
            };

            if (!string.IsNullOrEmpty(connectionStringService.OuvviUsername))
            {
                helper.Credentials = new System.Net.NetworkCredential(connectionStringService.OuvviUsername, connectionStringService.OuvviPassword);
            }

            if (oauthConfigurationService != null && oauthConfigurationService.IsConfigured)
            {
                helper.OAuth2Settings = new HttpWebRequestHelper.OAuth2Configuration
                {
                    AuthoriseUrl = oauthConfigurationService.AuthoriseUrl,
                    TokenUrl = oauthConfigurationService.TokenUrl,
                    ClientId = oauthConfigurationService.ClientId,
                    ClientSecret = oauthConfigurationService.ClientSecret,
                    Resource = oauthConfigurationService.Resource,
                    RedirectUrl = oauthConfigurationService.RedirectUrl,
                    Code = oauthConfigurationService.Code,
                    Scope = oauthConfigurationService.Scope,
                    GrantType = oauthConfigurationService.GrantType,
                    AccessToken = oauthConfigurationService.AccessToken,
                    RefreshToken = oauthConfigurationService.RefreshToken,
                    TokenExpires = oauthConfigurationService.TokenExpires,
                    TokenType = oauthConfigurationService.TokenType,
                    OnValidateToken = () =>
                    {
                        helper.OAuth2Settings.AccessToken = oauthConfigurationService.AccessToken;
                        helper.OAuth2Settings.RefreshToken = oauthConfigurationService.RefreshToken;
                        helper.OAuth2Settings.TokenExpires = oauthConfigurationService.TokenExpires;
                    },
                    OnTokenRefresh = () =>
                    {
                        oauthConfigurationService.AccessToken = helper.OAuth2Settings.AccessToken;
                        oauthConfigurationService.RefreshToken = helper.OAuth2Settings.RefreshToken;
                        oauthConfigurationService.TokenExpires = helper.OAuth2Settings.TokenExpires;
                        oauthConfigurationService.Save(connectionStringService.OuvviServiceUrl);
                    }
                };
            }

            return helper;
        }
    }
}
