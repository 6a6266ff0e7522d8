/*
 * Adapts an ExchangeDataSourceReader for display in a property grid. Every property reads and
 * writes straight through to the reader passed to the constructor, so edits in the grid change
 * that reader and no separate copy is kept. Visible properties are grouped into Connection, Users
 * and Filter categories, with custom editors for credentials, OAuth settings and mailboxes.
 * Username, Domain and Password are hidden from the grid and are set by the credentials editor
 * through reflection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.ExchangeWebServices.TypeEditors;

namespace Belverel.DataSync.Providers.ExchangeWebServices
{
    class ConnectionProperties
    {
        private readonly ExchangeDataSourceReader _reader;

        [Category("Connection")]
        [Description("The credentials to use to connect to your Exchange Server.")]
        [Editor(typeof(CredentialsTypeEditor), typeof(UITypeEditor))]
        public string Credentials
        {
            // Displays the reader's Username. The setter discards what it is given, and the
            // credentials editor stores the entered values through the hidden properties below
            // instead.
            get { return _reader.Username; }
            set { }
        }

        [Category("Connection")]
        [DisplayName("OAuth Credentials")]
        [Description("OAuth2 connection Credentials")]
        [Editor(typeof(OAuth2CredentialsTypeEditor), typeof(UITypeEditor))]
        public OAuth2ConnectionProperties OAuthTenant
        {
            get { return _reader.OAuth2; }
            set { _reader.OAuth2 = value; }
        }

        [Category("Connection")]
        [Description("The Url to the Exchange server Web Services.")]
        [ProviderCacheSetting(Name = "ExchangeWebServices.ExchangeUrl")]
        public string ExchangeUrl
        {
            get { return _reader.ExchangeUrl; }
            set { _reader.ExchangeUrl = value; }
        }

        [Category("Users")]
        [Description("Return entries from these mailboxes.")]
        [Editor(typeof(MailboxPropertyEditor), typeof(UITypeEditor))]
        public List<string> Mailboxes
        {
            get { return _reader.Mailboxes; }
            set { _reader.Mailboxes = value; }
        }

        [Category("Filter")]
        [Description("Return only entries with this category set.")]
        [ProviderCacheSetting(Name = "ExchangeWebServices.ByCategory")]
        public string ByCategory
        {
            get { return _reader.ByCategory; }
            set { _reader.ByCategory = value; }
        }

        /// <summary>
        /// Hidden from the grid. CredentialsTypeEditor looks up Username, Domain and Password by
        /// name on the edited object, so renaming them means the editor no longer finds them.
        /// </summary>
        [Browsable(false)]
        public string Username
        {
            get { return _reader.Username; }
            set { _reader.Username = value; }
        }

        [Browsable(false)]
        public string Domain
        {
            get { return _reader.Domain; }
            set { _reader.Domain = value; }
        }

        [Browsable(false)]
        public string Password
        {
            get { return _reader.Password; }
            set { _reader.Password = value; }
        }

        public ConnectionProperties(ExchangeDataSourceReader reader)
        {
            _reader = reader;
        }

        internal Interfaces.IDataSourceSecurityService GetSecurityService()
        {
            return _reader.GetSecurityService();
        }
    }
}
