using System;
using System.Collections.Generic;
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Services
{
    /// <summary>
    /// OAuth2 client credentials of the agent towards the server's /oauth/token endpoint. Tokens saved for
    /// a server are kept for the life of the process and reused by the next service built for it.
    /// </summary>
    public class AgentOAuthConfigurationService : IOAuthConfigurationService
    {
        private static readonly Dictionary<string, HttpWebRequestHelper.OAuth2Configuration> SavedTokens = new Dictionary<string, HttpWebRequestHelper.OAuth2Configuration>(StringComparer.OrdinalIgnoreCase);

        public AgentOAuthConfigurationService(IConnectionStringService connectionStringService, string clientId, string clientSecret)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            GrantType = "client_credentials";

            var url = connectionStringService.OuvviServiceUrl;
            if (!string.IsNullOrEmpty(url))
            {
                TokenUrl = new HttpWebRequestHelper().CombinePaths(url, "oauth/token");

                lock (SavedTokens)
                {
                    if (SavedTokens.TryGetValue(url, out var saved))
                    {
                        AccessToken = saved.AccessToken;
                        RefreshToken = saved.RefreshToken;
                        TokenExpires = saved.TokenExpires;
                        TokenType = saved.TokenType;
                    }
                }
            }
        }

        public bool IsConfigured => !string.IsNullOrEmpty(ClientId) && !string.IsNullOrEmpty(ClientSecret) && !string.IsNullOrEmpty(TokenUrl);

        public string AuthoriseUrl { get; set; }
        public string TokenUrl { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Resource { get; set; }
        public string RedirectUrl { get; set; }
        public string Code { get; set; }
        public string Scope { get; set; }
        public string GrantType { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime? TokenExpires { get; set; }
        public string TokenType { get; set; }

        public void Save(string url)
        {
            lock (SavedTokens)
            {
                SavedTokens[url ?? string.Empty] = new HttpWebRequestHelper.OAuth2Configuration
                {
                    AccessToken = AccessToken,
                    RefreshToken = RefreshToken,
                    TokenExpires = TokenExpires,
                    TokenType = TokenType
                };
            }
        }
    }
}
