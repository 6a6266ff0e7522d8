/*
 * Plain settings holders for the authentication schemes a JSON connector can use: OAuth2, basic
 * auth, a fixed Authorization header and extra HTTP headers. JsonConnector fills them from the
 * Authentication element of the service description, and JsonDataContext reads them when it builds
 * its HTTP helper. The attributes shape how they appear in a property grid: PasswordPropertyText
 * masks secrets, ReadOnly locks the redirect fields, and Browsable(false) hides the token state
 * and the derived grant-type flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Belverel.DataSync.Providers.Json.TypeConverters;

namespace Belverel.DataSync.Providers.Json
{
    public class JsonAuthentication
    {
        public JsonBasicAuth BasicAuth { get; set; }
       
        public JsonOAuth2 OAuth2 { get; set; }

        public JsonAuthorizationHeader AuthorizationHeader { get; set; }

        /// <summary>
        /// Stays null until the parser meets the first HttpHeader element; callers check for null
        /// before looping.
        /// </summary>
        public IList<JsonHttpHeaderAuth> HttpHeaders { get; set; }

        public class JsonOAuth2
        {
            public string AuthoriseUrl { get; set; }

            public string TokenUrl { get; set; }

            public string ClientId { get; set; }

            [PasswordPropertyText(true)]
            public string ClientSecret { get; set; }

            public string Username { get; set; }

            [PasswordPropertyText(true)]
            public string Password { get; set; }

            [ReadOnly(true)]
            public string RedirectUrl { get; set; }

            [ReadOnly(true)]
            public int RedirectPort { get; set; }

            public string Scope { get; set; }

            [TypeConverter(typeof(OAuth2PromptTypeConverter))]
            public string Prompt { get; set; }

            /// <summary>
            /// RefreshProperties.All makes the grid re-read every property when the grant type
            /// changes, so values that depend on it are shown again.
            /// </summary>
            [TypeConverter(typeof(OAuth2GrantTypeConverter))]
            [RefreshProperties(RefreshProperties.All)]
            public string GrantType { get; set; }
            
            /// <summary>
            /// Starts at the Unix epoch, well in the past, rather than DateTime.MinValue.
            /// </summary>
            [Browsable(false)]
            public DateTime TokenExpires { get; set; } = new DateTime(1970,1,1);

            [Browsable(false)]
            public string AccessToken { get; set; }

            [Browsable(false)]
            public string RefreshToken { get; set; }

            [Browsable(false)]
            public string TokenType { get; set; }

            /// <summary>
            /// The three grant checks ignore case, so "Password" counts as the password grant. A
            /// null or unknown GrantType makes all three false.
            /// </summary>
            [Browsable(false)]
            public bool IsClientCredentials
            {
                get { return string.Equals(GrantType, "client_credentials", StringComparison.OrdinalIgnoreCase); }
            }

            [Browsable(false)]
            public bool IsPassword
            {
                get { return string.Equals(GrantType, "password", StringComparison.OrdinalIgnoreCase); }
            }

            [Browsable(false)]
            public bool IsAuthorizationCode
            {
                get { return string.Equals(GrantType, "authorization_code", StringComparison.OrdinalIgnoreCase); }
            }

            public string CertificateThumbprint { get; set; }
        }

        public class JsonBasicAuth
        {
            public string Username { get; set; }

            [PasswordPropertyText(true)]
            public string Password { get; set; }
        }

        public class JsonHttpHeaderAuth
        {
            public string Name { get; set; }

            public string Value { get; set; }
        }

        public class JsonAuthorizationHeader
        {
            /// <summary>
            /// Defaults to "Bearer". The parser also falls back to "Bearer" when the type attribute
            /// is empty or missing.
            /// </summary>
            public string Type { get; set; } = "Bearer";

            [PasswordPropertyText(true)]
            public string Token { get; set; }
        }
    }
}
