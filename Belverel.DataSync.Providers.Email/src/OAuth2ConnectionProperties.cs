using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Email
{
    /// <summary>
    /// The app registration used to reach Exchange with OAuth2 client credentials. The client
    /// secret is held encrypted.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class OAuth2ConnectionProperties
    {
        [Description("The directory (tenant) id or name.")]
        public string Tenant { get; set; }

        [Description("The application (client) id.")]
        public string ClientId { get; set; }

        [Browsable(false)]
        public string ClientSecret { get; set; }

        /// <summary>
        /// The token store key of this app's token for the Exchange server of the URL: one token per
        /// server, tenant and client id.
        /// </summary>
        public string GetKey(string url)
        {
            return $"EmailDataSourceReader/{new Uri(url).Authority}/{Tenant}/{ClientId}";
        }

        public override string ToString()
        {
            return ClientId ?? string.Empty;
        }
    }
}
