/*
 * Holds custom OAuth settings as plain properties, grouped by Category for display in a property
 * grid and passed to AuthorizeOAuthConnection.
 */
using System;
using System.ComponentModel;
using Belverel.DataSync.Providers.UI.TypeConverters;

namespace Belverel.DataSync.Providers.MSCrm2011.UI
{
    internal class OAuthCustomConnectionProperties
    {
        [Category("Endpoints")]
        public string AuthoriseUrl { get; set; }

        [Category("Endpoints")]
        public string TokenUrl { get; set; }

        [Category("Credentials")]
        public string ClientID { get; set; }

        /// <summary>
        /// Marked as password text so the grid masks the secret.
        /// </summary>
        [Category("Credentials"), PasswordPropertyText(true)]
        public string ClientSecret { get; set; }

        [Category("Certificate")]
        public string Thumbprint { get; set; }

        [Category("OAuth")]
        [TypeConverter(typeof(OAuthGrantTypeTypeConverter))]
        public string GrantType { get; set; } = "authorization_code";

        /// <summary>
        /// Derived and read-only: a client_credentials grant, compared case-insensitively, has no
        /// redirect, while any other grant type uses the fixed localhost address.
        /// </summary>
        [Category("OAuth")]
        public string RedirectUrl => string.Equals("client_credentials", GrantType, StringComparison.OrdinalIgnoreCase) ? null : "http://localhost";

        [Category("OAuth")]
        public string Prompt { get; set; } = "select_account";

        [Category("OAuth")]
        public string Scope { get; set; } = "$Url$/.default offline_access";
    }
}
