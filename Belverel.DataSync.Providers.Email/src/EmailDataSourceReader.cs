using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Independentsoft.Exchange;
using Message = Independentsoft.Exchange.Message;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.TokenStore;

namespace Belverel.DataSync.Providers.Email
{
    /// <summary>
    /// Reads the messages of one mail folder of an Exchange mailbox over Exchange Web Services,
    /// one row per message.
    /// </summary>
    [ProviderInfo(Name = "Exchange Web Services (Email)", Description = "Connects to a mail folder in Exchange", SortKey = 500, Group = "Exchange")]
    public class EmailDataSourceReader : DataReadOnlyReaderProviderBase, IDataSourceSetup, ITokenValueService
    {
        private ConnectionInterface _connectionIf;

        private Service _exchangeService;

        /// <summary>
        /// The user name used to connect to Exchange; if blank the current user's credentials are used.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Held encrypted; decrypted when the credentials are built.
        /// </summary>
        public string Password { get; set; }

        public OAuth2ConnectionProperties OAuth2 { get; set; }

        public string ExchangeServerUrl { get; set; }

        public EmailMailFolder Folder { get; set; }

        /// <summary>
        /// The mailbox to read; blank reads the mailbox of the signed-in account.
        /// </summary>
        public string Mailbox { get; set; }

        public EmailDataSourceReader()
        {
            ExchangeServerUrl = "https://outlook.office365.com/ews/Exchange.asmx";
            Folder = EmailMailFolder.Inbox;
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var s in parameters)
            {
                AddConfigKey(s.Name, s.ConfigKey);
                switch (s.Name)
                {
                    case "Username":
                        Username = s.Value;
                        break;
                    case "Password":
                        Password = s.Value;
                        break;
                    case "ExchangeServerUrl":
                        ExchangeServerUrl = s.Value;
                        break;
                    case "Mailbox":
                        Mailbox = s.Value;
                        break;
                    case "Folder":
                        if (Enum.TryParse<EmailMailFolder>(s.Value, true, out var folder))
                        {
                            Folder = folder;
                        }

                        break;
                    case "OAuth_Tenant":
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
            parameters.Add(new ProviderParameter("Password", SecurityService.EncryptValue(Password), GetConfigKey("Password")));
            parameters.Add(new ProviderParameter("ExchangeServerUrl", ExchangeServerUrl, GetConfigKey("ExchangeServerUrl")));
            parameters.Add(new ProviderParameter("Mailbox", Mailbox, GetConfigKey("Mailbox")));
            parameters.Add(new ProviderParameter("Folder", Folder.ToString(), GetConfigKey("Folder")));

            return parameters;
        }

        /// <summary>
        /// Column names equal Message property names (and MessagePropertyPath / ItemPropertyPath
        /// field names). Mailbox is filled from the mailbox being read.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            var table = new DataTable()
            {
                Columns =
                {
                    { "ItemId", typeof(string) },
                    { "EntryId", typeof(string) },
                    { "InternetMessageId", typeof(string) },
                    { "Subject", typeof(string) },
                    { "From", typeof(string) },
                    { "ToRecipients", typeof(string) },
                    { "CcRecipients", typeof(string) },
                    { "SentTime", typeof(DateTime) },
                    { "ReceivedTime", typeof(DateTime) },
                    { "BodyPlainText", typeof(string) },
                    { "BodyHtmlText", typeof(string) },
                    { "HasAttachments", typeof(bool) },
                    { "Size", typeof(int) },
                    { "Categories", typeof(string) },
                    { "Mailbox", typeof(string) }
                }
            };

            table.Columns["ItemId"].AllowDBNull = false;
            table.Columns["ItemId"].Unique = true;
            table.Columns["ItemId"].MaxLength = 255;

            return new DataSchema(table);
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            Type messageType = typeof(Message);
            BindingFlags getProperty = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;
            BindingFlags getField = BindingFlags.Static | BindingFlags.Public;

            var service = GetSerivce();

            var ourSchema = new DataSchemaMapping(SchemaMap, Side);

            // The properties to request: a mapped name that is no message property path is read
            // from the message all the same.
            var pCol = new List<PropertyPath>();
            foreach (var schemaItem in SchemaMap.GetIncludedColumns())
            {
                var fieldName = ourSchema.MapColumnToDestination(schemaItem);
                var field = typeof(MessagePropertyPath).GetField(fieldName, getField) ?? typeof(ItemPropertyPath).GetField(fieldName, getField);
                if (field?.GetValue(null) is PropertyPath path)
                {
                    pCol.Add(path);
                }
            }

            FolderId folderId;
            var standardFolder = (StandardFolder)Enum.Parse(typeof(StandardFolder), Folder.ToString());

            if (string.IsNullOrEmpty(Mailbox))
            {
                folderId = new StandardFolderId(standardFolder);
            }
            else
            {
                folderId = new StandardFolderId(standardFolder, new Independentsoft.Exchange.Mailbox(Mailbox));

                if (OAuth2 != null)
                {
                    service.ExchangeImpersonation = new Identity(Mailbox);
                    service.Headers["X-AnchorMailbox"] = Mailbox;
                    service.Headers["X-PreferServerAffinity"] = "true";
                }
            }

            var response = service.FindItem(folderId, pCol);

            for (int itemIndex = 0; itemIndex < response.Items.Count; itemIndex++)
            {
                if (!(response.Items[itemIndex] is Message))
                    continue;

                // The search result supplies the id; the message is fetched by id for its body.
                var message = service.GetMessage(response.Items[itemIndex].ItemId, pCol);
                var r = dt.NewRow();

                foreach (var schemaItem in SchemaMap.GetIncludedColumns())
                {
                    var fieldName = ourSchema.MapColumnToDestination(schemaItem);

                    if (fieldName.Equals("Mailbox", StringComparison.OrdinalIgnoreCase))
                    {
                        r[schemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(ValueOrDbNull(Mailbox), schemaItem.DataType);
                    }
                    else if (fieldName.Equals("ItemId", StringComparison.OrdinalIgnoreCase))
                    {
                        r[schemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(ToString(Convert.FromBase64String(message.ItemId.Id)), schemaItem.DataType);
                    }
                    else if (fieldName.Equals("EntryId", StringComparison.OrdinalIgnoreCase))
                    {
                        r[schemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(ToString(Convert.FromBase64String(message.EntryId)), schemaItem.DataType);
                    }
                    else
                    {
                        // Reads the Message property named like the column; mailboxes become
                        // their email addresses.
                        object value = ValueOrDbNull(messageType.InvokeMember(fieldName, getProperty, null, message, null));

                        if (value is Independentsoft.Exchange.Mailbox mailbox)
                        {
                            value = mailbox.EmailAddress;
                        }
                        else if (value is IList<Independentsoft.Exchange.Mailbox> mailboxes)
                        {
                            value = mailboxes.Count == 0 ? null : mailboxes.Select(p => p.EmailAddress ?? p.Name).ToArray();
                        }

                        r[schemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(value, schemaItem.DataType);
                    }
                }

                if (dt.Rows.Add(r) == DataTableStore.ABORT)
                    break;
            }

            return dt;
        }

        /// <summary>
        /// Any OAuth2 value selects app-based OAuth over Username and Password.
        /// </summary>
        protected Service GetSerivce()
        {
            if (_exchangeService == null)
            {
                if (OAuth2 != null)
                {
                    _exchangeService = new Service(ExchangeServerUrl)
                    {
                        RequestServerVersion = RequestServerVersion.OutlookOffice365,
                        ClientId = OAuth2.ClientId,
                        Tenant = OAuth2.Tenant,
                        ClientSecret = OAuth2.ClientSecret
                    };
                }
                else
                {
                    _exchangeService = new Service(ExchangeServerUrl, GetCredentials());
                }
            }

            // The token is fetched from the token store on every call, so a renewed token is
            // picked up without rebuilding the service.
            if (OAuth2 != null)
            {
                var tokenResponse = TokenStoreService.GetOrSetAccessToken(OAuth2.GetKey(ExchangeServerUrl), this, SecurityService);
                _exchangeService.OAuthToken = new OAuthToken(tokenResponse.AccessToken, tokenResponse.RefreshToken, tokenResponse.Expires.ToLocalTime());
            }

            return _exchangeService;
        }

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
            // With a blank Username the shared default credentials are used.
            if (String.IsNullOrEmpty(Username))
            {
                return WebCredentials.Credentials;
            }

            return new NetworkCredential(Username, SecurityService.DecyptValue(Password));
        }

        /// <summary>
        /// Whitespace-only strings and DateTime.MinValue become null; other strings are trimmed.
        /// </summary>
        protected object ValueOrDbNull(object value)
        {
            if (value is string s)
            {
                return string.IsNullOrWhiteSpace(s) ? null : s.Trim();
            }

            if (value is DateTime dt && dt == DateTime.MinValue)
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Uppercase hex, two characters per byte.
        /// </summary>
        protected string ToString(byte[] bytes)
        {
            return String.Concat(Array.ConvertAll(bytes, x => x.ToString("X2")));
        }

        public void DisplayConfigurationUI(IntPtr parent)
        {
            DisplayConfigurationUI(Control.FromHandle(parent));
        }

        public void DisplayConfigurationUI(Control parent)
        {
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = parent.Font;
            _connectionIf.Size = new Size(parent.Width, parent.Height);
            _connectionIf.Location = new Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            parent.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            return true;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }

        internal IDataSourceSecurityService GetSecurityService()
        {
            return SecurityService;
        }
    }
}
