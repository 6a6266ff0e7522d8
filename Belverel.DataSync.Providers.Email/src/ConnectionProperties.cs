/*
 * Exposes an email data source reader's connection and folder settings as annotated properties for
 * a property grid, with categories, descriptions and custom editors. The class keeps no values of
 * its own: every property reads and writes the reader passed to the constructor, so edits take
 * effect on that reader at once.
 */
using System.ComponentModel;
using Belverel.DataSync.Providers.Email.TypeEditors;

namespace Belverel.DataSync.Providers.Email
{
    internal class ConnectionProperties
    {
        /// <summary>
        /// The only state the class holds; a null reader makes every accessor throw.
        /// </summary>
        private readonly EmailDataSourceReader _reader;

        [Category("Connection")]
        [Description("The credentials to use to connect to your Exchange Server.")]
        [Editor(typeof(CredentialsTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Credentials
        {
            // Shows the reader's username rather than a value of its own; the empty setter
            // discards any assignment.
            get => _reader.Username;
            set
            {
            }
        }

        [Category("Connection")]
        [DisplayName("OAuth Credentials")]
        [Description("OAuth2 connection Credentials")]
        [Editor(typeof(OAuth2CredentialsTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public OAuth2ConnectionProperties OAuthTenant
        {
            get => _reader.OAuth2;
            set => _reader.OAuth2 = value;
        }

        [Category("Connection")]
        [DataSync.ProviderCacheSetting(Name = "EmailDataSourceReader.ExchangeServerUrl")]
        [Description("The Url to the Exchange server Web Services.")]
        public string ExchangeServerUrl
        {
            get => _reader.ExchangeServerUrl;
            set => _reader.ExchangeServerUrl = value;
        }

        /// <summary>
        /// Hidden from the grid, so Username and Password are set only from code.
        /// </summary>
        [Browsable(false)] 
        public string Username
        {
            get => _reader.Username;
            set => _reader.Username = value;
        }

        [Browsable(false)] 
        public string Password
        {
            get => _reader.Password;
            set => _reader.Password = value;
        }

        [Category("Configuration")] 
        public EmailMailFolder Folder
        {
            get => _reader.Folder;
            set => _reader.Folder = value;
        }

        [Category("Configuration")]
        [Description("The Mailbox name to return Email from (leave blank for default mailbox)")] 
        public string Mailbox
        {
            get => _reader.Mailbox;
            set => _reader.Mailbox = value;
        }

        public ConnectionProperties(EmailDataSourceReader reader)
        {
            this._reader = reader;
        }

        internal DataSync.Interfaces.IDataSourceSecurityService GetSecurityService()
        {
            // Passes the call straight to the reader, like the properties.
            return _reader.GetSecurityService();
        }
    }
}
