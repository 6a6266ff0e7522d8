/*
 * Holds a custom OAuth application's endpoints, credentials, certificate thumbprint and OAuth
 * options. AuthorizeOAuthConnection copies every field except RedirectUrl into the reader's OAuth2
 * settings. The attributes only affect how property editors group and show the values.
 */
using System.ComponentModel;
using Belverel.DataSync.Providers.UI.TypeConverters;

namespace Belverel.DataSync.Providers.MSSharePointOnline.UI
{
    /// <summary>
    /// Custom OAuth application connection settings
    /// </summary>
    internal class OAuthCustomConnectionProperties
    {
        #region Properties

        [Category("Endpoints")]
        public string AuthoriseUrl { get; set; }

        [Category("Endpoints")]
        public string TokenUrl { get; set; }

        [Category("Credentials")]
        public string ClientID { get; set; }

        /// <summary>
        /// Masked in property editors, but held as a plain string and passed on unchanged.
        /// </summary>
        [Category("Credentials"), PasswordPropertyText(true)]
        public string ClientSecret { get; set; }

        [Category("Certificate")]
        public string Thumbprint { get; set; }

        [Category("OAuth")]
        [TypeConverter(typeof(OAuthGrantTypeTypeConverter))]
        public string GrantType { get; set; } = "authorization_code";

        /// <summary>
        /// Shown read-only in editors and never copied to the reader by AuthorizeOAuthConnection.
        /// </summary>
        [Category("OAuth"), ReadOnly(true)]
        public string RedirectUrl { get; set; } = "http://localhost";

        [Category("OAuth")]
        public string Prompt { get; set; } = "select_account";

        /// <summary>
        /// AuthorizeOAuthConnection copies this text as is, including the $Url$ token.
        /// </summary>
        [Category("OAuth")]
        public string Scope { get; set; } = "$Url$/.default offline_access";

        #endregion Properties
    }
}
