/*
 * Exposes an Exchange server as a read-only data source through the Independentsoft.Exchange
 * client, for subclasses to query. Settings arrive through Initialize and go back out through
 * GetInitializationParameters, which encrypts the password and client secret; decryption happens
 * only when credentials or tokens are built. GetSerivce lazily builds one cached Service, using
 * either OAuth2 client settings or network credentials, and refreshes its OAuth token through the
 * token store on every call. ExchangeRetryAction wraps service calls with exponential backoff. The
 * remaining members support the designer property grid, input validation, licence checks and value
 * cleanup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Independentsoft.Exchange;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.ExchangeWebServices.TypeEditors;
using Belverel.DataSync.TokenStore;

namespace Belverel.DataSync.Providers.ExchangeWebServices
{
    [ProviderIgnore]
    public abstract class ExchangeDataSourceReader : DataReadOnlyReaderProviderBase, IDataSourceSetup, ITokenValueService
    {
        /// <summary>
        /// Built on the first DisplayConfigurationUI call and reused afterwards, so the property
        /// grid keeps its state between displays.
        /// </summary>
        private ConnectionInterface _connectionIf;

        /// <summary>
        /// Cached by GetSerivce after the first call, so later changes to OAuth2, ExchangeUrl or
        /// the credentials do not rebuild it.
        /// </summary>
        private Independentsoft.Exchange.Service _exchangeService;

        [Category("Connection")]
        [Description("The username used to connect to Exchange if blank then the Current Users Credentials are used.")]
        [Editor(typeof(CredentialsTypeEditor), typeof(UITypeEditor))]
        public string Username { get; set; }

        /// <summary>
        /// Holds the value exactly as Initialize received it, which is the encrypted form written
        /// by GetInitializationParameters; GetCredentials decrypts it when it is used.
        /// </summary>
        [Browsable(false)]
        public string Password { get; set; }

        [Category("Connection")]
        [ReadOnly(true)]
        public string Domain { get; set; }

        [Category("Connection")]
        [DisplayName("OAuth Credentials")]
        [Description("OAuth2 connection Credentials")]
        [Editor(typeof(OAuth2CredentialsTypeEditor), typeof(UITypeEditor))]
        public OAuth2ConnectionProperties OAuth2 { get; set; }

        [Category("Connection")]
        [Description("The Url to the Exchange server Web Services.")]
        [ProviderCacheSetting(Name = "ExchangeWebServices.ExchangeUrl")]
        public string ExchangeUrl { get; set; }

        [Category("Users")]
        [Description("Return entries from these mailboxes.")]
        [Editor(typeof(MailboxPropertyEditor), typeof(UITypeEditor))]
        public List<string> Mailboxes
        {
            get
            {
                if (_Mailboxes == null)
                {
                    _Mailboxes = new List<string>();
                }

                return _Mailboxes;
            }
            set { _Mailboxes = value; }
        }

        [Category("Users")]
        [Description("Fail the whole process if we can't read a mailbox.")]
        public bool FailOnMailboxAccessError { get; set; }

        [Category("Filter")]
        [Description("Return only entries with this category set.")]
        [ProviderCacheSetting(Name = "ExchangeWebServices.ByCategory")]
        public string ByCategory { get; set; }

        /// <summary>
        /// One container is passed to the service in both branches of GetSerivce, so cookies carry
        /// over between requests on this reader.
        /// </summary>
        internal CookieContainer CookieContainer { get; set; }

        /// <summary>
        /// Total number of attempts ExchangeRetryAction makes, counting the first one.
        /// </summary>
        private const Int32 RETRY_COUNT = 5;

        private List<string> _Mailboxes;

        public ExchangeDataSourceReader()
        {
            // With add, delete and update disabled, the provider can only read.
            EnableAdd = false;
            EnableDelete = false;
            EnableUpdate = false;
            FailOnMailboxAccessError = true;
            ExchangeUrl = "https://outlook.office365.com/ews/Exchange.asmx";
            CookieContainer = new CookieContainer();
        }

        /// <summary>
        /// Clearing the mailboxes first means a repeated Initialize replaces the list instead of
        /// appending duplicates.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            Mailboxes.Clear();
            foreach (var s in parameters)
            {
                // Each parameter's config key is recorded under its name so
                // GetInitializationParameters can return the same key later.
                AddConfigKey(s.Name, s.ConfigKey);
                switch (s.Name)
                {
                    case "Username":
                        Username = s.Value;
                        break;
                    case "Password":
                        Password = s.Value;
                        break;
                    case "Domain":
                        Domain = s.Value;
                        break;
                    case "ExchangeUrl":
                        ExchangeUrl = s.Value;
                        break;
                    case "Filter.ByCategory":
                        ByCategory = s.Value;
                        break;
                    case "FailOnMailboxAccessError":
                        // A value that does not parse leaves the current setting unchanged, which
                        // is true from the constructor.
                        if (bool.TryParse(s.Value, out var b))
                        {
                            FailOnMailboxAccessError = b;
                        }

                        break;
                    case "MailBox":
                        // Each non-empty MailBox parameter adds one mailbox, so several parameters
                        // with that name build the list.
                        if (!String.IsNullOrEmpty(s.Value))
                        {
                            Mailboxes.Add(s.Value);
                        }

                        break;
                    case "OAuth_Tenant":
                        // The first OAuth parameter of any of the three kinds creates the OAuth2
                        // object, so its presence switches GetSerivce to OAuth.
                        if (OAuth2 == null)
                        {
                            OAuth2 = new OAuth2ConnectionProperties();
                        }

                        OAuth2.Tenant = s.Value;
                        break;
                    case "OAuth_ClientId":
                        if (OAuth2 == null)
                        {
                            OAuth2 = new OAuth2ConnectionProperties();
                        }

                        OAuth2.ClientId = s.Value;
                        break;
                    case "OAuth_ClientSecret":
                        if (OAuth2 == null)
                        {
                            OAuth2 = new OAuth2ConnectionProperties();
                        }

                        OAuth2.ClientSecret = s.Value;
                        break;
                }
            }
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>();

            // OAuth parameters are written only when OAuth2 exists, so a later Initialize with
            // these parameters brings back the same connection mode.
            if (OAuth2 != null)
            {
                parameters.AddRange(new ProviderParameter[]
                    {
                        new ProviderParameter("OAuth_Tenant", OAuth2.Tenant, GetConfigKey("OAuth_Tenant")),
                        new ProviderParameter("OAuth_ClientId", OAuth2.ClientId, GetConfigKey("OAuth_ClientId")),
                        new ProviderParameter("OAuth_ClientSecret", SecurityService.EncryptValue(OAuth2.ClientSecret), GetConfigKey("OAuth_ClientSecret"))
                    });
            }

            parameters.Add(new ProviderParameter("Username", Username, GetConfigKey("Username")));
            // The password is encrypted here and decrypted in GetCredentials, so it round-trips in
            // encrypted form through Initialize.
            parameters.Add(new ProviderParameter("Password", SecurityService.EncryptValue(Password), GetConfigKey("Password")));
            parameters.Add(new ProviderParameter("Domain", Domain, GetConfigKey("Domain")));
            parameters.Add(new ProviderParameter("ExchangeUrl", ExchangeUrl, GetConfigKey("ExchangeUrl")));
            parameters.Add(new ProviderParameter("Filter.ByCategory", ByCategory, GetConfigKey("ByCategory")));
            parameters.Add(new ProviderParameter("FailOnMailboxAccessError", FailOnMailboxAccessError.ToString(), GetConfigKey("FailOnMailboxAccessError")));

            foreach (var m in Mailboxes)
            {
                // Mailbox entries carry no config key, unlike the other parameters.
                parameters.Add(new ProviderParameter("MailBox", m));
            }

            return parameters;
        }

        /// <summary>
        /// The connection mode is decided only on the first call, when the service is built. The
        /// token step that follows runs on every call because the token store may hand back a new
        /// or refreshed token.
        /// </summary>
        protected Service GetSerivce()
        {
            if (_exchangeService == null)
            {
                if (OAuth2 != null)
                {
                    //Oauth2
                    _exchangeService = new Service(ExchangeUrl)
                    {
                        RequestServerVersion = RequestServerVersion.OutlookOffice365,
                        CookieContainer = CookieContainer,
                        ClientId = OAuth2.ClientId,
                        Tenant = OAuth2.Tenant,
                        ClientSecret = OAuth2.ClientSecret
                    };
                }
                else
                {
                    // Without OAuth2, the service authenticates with whatever GetCredentials
                    // resolves.
                    var creads = GetCredentials();
                    _exchangeService = new Service(ExchangeUrl, creads)
                    {
                        CookieContainer = CookieContainer
                    };
                }
            }

            // The service must already exist here, because the token store can call back into
            // ITokenValueService.GetAccessToken, which reads _exchangeService.
            if (OAuth2 != null)
            {
                //We can handle caching of the Oauth tokens here...
                var tokenResponse = TokenStoreService.GetOrSetAccessToken(OAuth2.GetKey(ExchangeUrl), this, SecurityService);
                // The expiry is converted to local time before it is passed to the service's
                // token.
                _exchangeService.OAuthToken = new OAuthToken(tokenResponse.AccessToken, tokenResponse.RefreshToken, tokenResponse.Expires.ToLocalTime());
            }

            return _exchangeService;
        }

        /// <summary>
        /// Called by the token store when it has no usable token. The stored client secret is
        /// decrypted before the service requests a token with it.
        /// </summary>
        TokenStoreValue ITokenValueService.GetAccessToken()
        {
            var tokenObject = _exchangeService.GetOAuthTokenWithClientSecret(SecurityService.DecyptValue(OAuth2.ClientSecret));

            return new TokenStoreValue()
            {
                AccessToken = tokenObject.AccessToken,
                RefreshToken = tokenObject.RefreshToken,
                Expires = tokenObject.ExpiresOn,
            };
        }

        protected ICredentials GetCredentials()
        {
            // If Username is empty, this default credential from WebCredentials is returned
            // unchanged.
            var creds = WebCredentials.Credentials;

            if (!String.IsNullOrEmpty(Username))
            {
                // Domain is optional, so the three-argument NetworkCredential is used only when
                // one is set.
                if (String.IsNullOrEmpty(Domain))
                {
                    creds = new NetworkCredential(Username, SecurityService.DecyptValue(Password));
                }
                else
                {
                    creds = new NetworkCredential(Username, SecurityService.DecyptValue(Password), Domain);
                }
            }

            return creds;
        }

        /// <summary>
        /// Normalises values read from Exchange so that empty ones become null. For example, "  abc
        /// " becomes "abc", "   " becomes null, an empty string array becomes null and
        /// DateTime.MinValue becomes null; any other value is returned unchanged.
        /// </summary>
        protected object ValueOrDbNull(object value)
        {
            if (value == null)
            {
                return value;
            }

            if (value is string)
            {
                var s = (string)value;
                if (string.IsNullOrWhiteSpace(s))
                {
                    return null;
                }

                return s.Trim();
            }

            if (value is string[])
            {
                if (((string[])value).Length == 0)
                {
                    return null;
                }
            }

            if (value is DateTime)
            {
                var dt = ((DateTime)value);
                if (dt == DateTime.MinValue)
                {
                    return null;
                }
            }

            return value;
        }

        protected string ToString(byte[] bytes)
        {
            // Renders every byte as two uppercase hex digits, so { 0x0A, 0xFF } gives "0AFF".
            return String.Concat(Array.ConvertAll(bytes, x => x.ToString("X2")));
        }

        public void DisplayConfigurationUI(IntPtr parent)
        {
            // Resolves the native window handle to its WinForms control and then uses the Control
            // overload.
            DisplayConfigurationUI(Control.FromHandle(parent));
        }

        public void DisplayConfigurationUI(Control parent)
        {
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                // The grid edits a ConnectionProperties wrapper around this reader, not the reader
                // itself.
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = parent.Font;
            _connectionIf.Size = new Size(parent.Width, parent.Height);
            _connectionIf.Location = new Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            // The same control instance is added to whichever parent is passed, sized to fill it.
            parent.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            try
            {
                // A configuration with no mailboxes is rejected, and the message box tells the
                // user why.
                if (Mailboxes.Count == 0)
                {
                    MessageBox.Show("You must specify at least 1 mailbox.", "Exchange Web Services", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exchange Web Services", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return false;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }

        internal Belverel.DataSync.Interfaces.IDataSourceSecurityService GetSecurityService()
        {
            return SecurityService;
        }

        /// <summary>
        /// Designer mode always passes. At runtime at least one "Exchange" claim is required.
        /// </summary>
        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            if (request.Mode == LicenseValidatorRequestMode.Designer)
            {
                return new LicenseValidatorResponse(true);
            }

            var claims = request.GetClaims("Exchange");
            if (claims.Count != 0)
            {
                return new LicenseValidatorResponse(true);
            }

            return new LicenseValidatorResponse(false, "Exchange", "A Exchange Runtime License is required.");
        }

        /// <summary>
        /// Retries the action only when a ServiceRequestException carries one of the two listed
        /// HResult values; any other exception is rethrown at once. Trace: retryCount goes 4, 3, 2,
        /// 1, 0 over five attempts, with sleeps of 20, 40, 80 and 160 seconds between them (300
        /// seconds in total). On the fifth failure retryCount is 0, so the exception is rethrown.
        /// </summary>
        protected T ExchangeRetryAction<T>(Func<T> action)
        {
            Int32 retryCount = RETRY_COUNT;
            Int32 backoffSeconds = 20;

            do
            {
                retryCount--;
                try
                {
                    return action.Invoke();
                }
                catch (ServiceRequestException srEx)
                {
                    if (srEx.HResult == -2146233088 || srEx.HResult == -2146232832)
                    {
                        //Server was unable to process the request. Try again after x seconds
                        if (retryCount == 0)
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }

                Thread.Sleep(TimeSpan.FromSeconds(backoffSeconds));
                // Each wait doubles the previous one.
                backoffSeconds *= 2;
            }
            while (retryCount > 0);

            throw new ApplicationException();
        }
    }
}
