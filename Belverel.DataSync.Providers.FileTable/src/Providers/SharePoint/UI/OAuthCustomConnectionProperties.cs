using System;
using System.ComponentModel;
using Belverel.DataSync.Providers.UI.TypeConverters;

namespace Belverel.DataSync.Providers.FileTable.Providers.SharePoint.UI
{
    /// <summary>
    /// The settings of a custom OAuth2 app registration, edited in the custom connection panel.
    /// </summary>
    internal class OAuthCustomConnectionProperties
    {
        [Category("Endpoints")]
        public string AuthoriseUrl { get; set; }

        [Category("Endpoints")]
        public string TokenUrl { get; set; }

        [Category("Credentials")]
        public string ClientID { get; set; }

        [Category("Certificate")]
        public string Thumbprint { get; set; }

        [Category("OAuth")]
        [TypeConverter(typeof(OAuthGrantTypeTypeConverter))]
        public string GrantType { get; set; } = "authorization_code";

        [Category("OAuth")]
        public string RedirectUrl => string.Equals("client_credentials", GrantType, StringComparison.OrdinalIgnoreCase) ? null : "http://localhost";

        [Category("OAuth")]
        public string Prompt { get; set; } = "select_account";

        [Category("OAuth")]
        public string Scope { get; set; } = "$Url$/.default offline_access";
    }
}
