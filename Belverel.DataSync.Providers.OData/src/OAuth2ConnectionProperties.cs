using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.OData
{
    /// <summary>
    /// OAuth 2 settings and tokens of an OData connection (the "OAuth_*" parameters). Secrets and tokens are held
    /// encrypted by the reader's security service.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class OAuth2ConnectionProperties
    {
        public string AuthoriseUrl { get; set; }

        public string TokenUrl { get; set; }

        public string ClientId { get; set; }

        [Browsable(false)]
        public string ClientSecret { get; set; }

        public string Resource { get; set; }

        public string Scope { get; set; }

        public string RedirectUrl { get; set; }

        [Browsable(false)]
        public string Code { get; set; }

        public string GrantType { get; set; }

        [Browsable(false)]
        public string AccessToken { get; set; }

        [Browsable(false)]
        public string RefreshToken { get; set; }

        public string TokenType { get; set; }

        public DateTime Expires { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(ClientId) ? string.Empty : ClientId;
        }
    }
}
