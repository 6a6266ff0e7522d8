using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync.Providers.MSCrm2011.Interfaces;

namespace Belverel.DataSync.Providers.MSCrm2011.UI
{
    /// <summary>
    /// Connection page shared by the Dynamics readers: the Organization Service URL, the sign-in
    /// type and its credentials, and a Connect button that signs in and stores the settings on the
    /// reader. The pages of the readers add their own lists below.
    /// </summary>
    internal class ConnectionUI : UserControl
    {
        protected TextBox textOrganisationServiceUrl;
        protected Label label1;
        protected Label label2;
        protected ComboBox listAuthentication;
        protected Label labelUsername;
        protected TextBox textUsername;
        protected Label labelPassword;
        protected TextBox textPassword;
        protected Label labelDomain;
        protected TextBox textDomain;
        protected PropertyGrid gridOAuth;
        protected Button buttonConnect;

        private readonly OAuthCustomConnectionProperties _oauthProperties = new OAuthCustomConnectionProperties();

        public IUIConnection Reader { get; }

        public ConnectionUI()
        {
            InitializeComponent();
        }

        public ConnectionUI(IUIConnection reader)
        {
            Reader = reader;
            InitializeComponent();

            var configuration = reader.Configuration;
            textOrganisationServiceUrl.Text = configuration.OrganisationServiceUrl;
            textUsername.Text = configuration.Username;
            textDomain.Text = configuration.Domain;
            _oauthProperties.AuthoriseUrl = configuration.AuthoriseUrl;
            _oauthProperties.TokenUrl = configuration.TokenUrl;
            _oauthProperties.ClientID = configuration.ClientId;
            if (!string.IsNullOrEmpty(configuration.GrantType)) _oauthProperties.GrantType = configuration.GrantType;
            if (!string.IsNullOrEmpty(configuration.Prompt)) _oauthProperties.Prompt = configuration.Prompt;
            if (!string.IsNullOrEmpty(configuration.Scope)) _oauthProperties.Scope = configuration.Scope;
            _oauthProperties.Thumbprint = configuration.CertificateThumbprint;
            gridOAuth.SelectedObject = _oauthProperties;

            listAuthentication.Items.AddRange(Enum.GetNames(typeof(MsCrmAuthProvider)).Cast<object>().ToArray());
            listAuthentication.SelectedIndexChanged += (s, e) => ShowCredentialFields();
            listAuthentication.SelectedItem = configuration.EndpointType.ToString();

            buttonConnect.Click += ButtonConnect_Click;
        }

        private MsCrmAuthProvider SelectedProvider => (MsCrmAuthProvider)Enum.Parse(typeof(MsCrmAuthProvider), listAuthentication.Text);

        private void ShowCredentialFields()
        {
            var provider = SelectedProvider;
            var credentials = provider == MsCrmAuthProvider.Windows || provider == MsCrmAuthProvider.Federated || provider == MsCrmAuthProvider.ActiveDirectory;

            labelUsername.Visible = textUsername.Visible = credentials;
            labelPassword.Visible = textPassword.Visible = credentials;
            labelDomain.Visible = textDomain.Visible = provider == MsCrmAuthProvider.ActiveDirectory || provider == MsCrmAuthProvider.Windows;
            gridOAuth.Visible = provider == MsCrmAuthProvider.Oauth2;
        }

        private void ButtonConnect_Click(object sender, EventArgs e)
        {
            try
            {
                switch (SelectedProvider)
                {
                    case MsCrmAuthProvider.Oauth2Belverel:
                        AuthorizeBelverelOAuthConnection();
                        break;
                    case MsCrmAuthProvider.Oauth2:
                        AuthorizeOAuthConnection(_oauthProperties);
                        break;
                    case MsCrmAuthProvider.Federated:
                        AuthorizeFederatedConnection(textUsername.Text, textPassword.Text);
                        break;
                    default:
                        AuthorizeActiveDirectoryConnection(textUsername.Text, textPassword.Text, textDomain.Text);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Dynamics 365", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Signs in with the connection set on the reader, and stores the result in the connection
        /// library.
        /// </summary>
        private void Connect()
        {
            using (Reader.Connection.GetProxy())
            {
            }

            Reader.UpdateRegistry();
        }

        public virtual void AuthorizeBelverelOAuthConnection()
        {
            var configuration = Reader.Configuration;
            configuration.OrganisationServiceUrl = textOrganisationServiceUrl.Text;
            configuration.EndpointType = MsCrmAuthProvider.Oauth2Belverel;
            configuration.AccessToken = null;
            configuration.RefreshToken = null;

            using (var proxy = Reader.Connection.GetProxy())
            {
                proxy.BeginOAuthAuthorize(proxy);
            }

            Reader.UpdateRegistry();
        }

        public virtual void AuthorizeOAuthConnection(OAuthCustomConnectionProperties properties)
        {
            var configuration = Reader.Configuration;
            configuration.OrganisationServiceUrl = textOrganisationServiceUrl.Text;
            configuration.EndpointType = MsCrmAuthProvider.Oauth2;
            configuration.AuthoriseUrl = properties.AuthoriseUrl;
            configuration.TokenUrl = properties.TokenUrl;
            configuration.ClientId = properties.ClientID;
            configuration.ClientSecret = properties.ClientSecret;
            configuration.GrantType = properties.GrantType;
            configuration.Prompt = properties.Prompt;
            configuration.Scope = properties.Scope;
            configuration.CertificateThumbprint = properties.Thumbprint;
            configuration.AccessToken = null;
            configuration.RefreshToken = null;

            using (var proxy = Reader.Connection.GetProxy())
            {
                proxy.BeginOAuthAuthorize(proxy);
            }

            Reader.UpdateRegistry();
        }

        public virtual void AuthorizeFederatedConnection(string username, string password)
        {
            var configuration = Reader.Configuration;
            configuration.OrganisationServiceUrl = textOrganisationServiceUrl.Text;
            configuration.EndpointType = MsCrmAuthProvider.Federated;
            configuration.Username = username;
            configuration.Password = password;

            Connect();
        }

        public virtual void AuthorizeActiveDirectoryConnection(string username, string password, string domain)
        {
            var configuration = Reader.Configuration;
            configuration.OrganisationServiceUrl = textOrganisationServiceUrl.Text;
            configuration.EndpointType = SelectedProvider == MsCrmAuthProvider.Windows ? MsCrmAuthProvider.Windows : MsCrmAuthProvider.ActiveDirectory;
            configuration.Username = username;
            configuration.Password = password;
            configuration.Domain = domain;

            Connect();
        }

        private void InitializeComponent()
        {
            label1 = new Label { Text = "Service Url:", Location = new Point(9, 12), AutoSize = true };
            textOrganisationServiceUrl = new TextBox { Location = new Point(122, 9), Size = new Size(215, 20), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            label2 = new Label { Text = "Authentication:", Location = new Point(9, 39), AutoSize = true };
            listAuthentication = new ComboBox { Location = new Point(122, 36), Size = new Size(215, 21), DropDownStyle = ComboBoxStyle.DropDownList, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            labelUsername = new Label { Text = "Username:", Location = new Point(9, 66), AutoSize = true };
            textUsername = new TextBox { Location = new Point(122, 63), Size = new Size(215, 20), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            labelPassword = new Label { Text = "Password:", Location = new Point(9, 93), AutoSize = true };
            textPassword = new TextBox { Location = new Point(122, 90), Size = new Size(215, 20), UseSystemPasswordChar = true, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            labelDomain = new Label { Text = "Domain:", Location = new Point(9, 120), AutoSize = true };
            textDomain = new TextBox { Location = new Point(122, 117), Size = new Size(215, 20), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            gridOAuth = new PropertyGrid { Location = new Point(9, 63), Size = new Size(328, 180), Visible = false, ToolbarVisible = false, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            buttonConnect = new Button { Text = "Connect", Location = new Point(262, 250), Size = new Size(75, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right };

            SuspendLayout();
            Controls.AddRange(new Control[] { label1, textOrganisationServiceUrl, label2, listAuthentication, labelUsername, textUsername, labelPassword, textPassword, labelDomain, textDomain, gridOAuth, buttonConnect });
            Name = "ConnectionUI";
            Size = new Size(344, 342);
            ResumeLayout(false);
            PerformLayout();
        }
    }

    /// <summary>
    /// Connection page of the entity reader: after connecting, lists the entities to choose from.
    /// </summary>
    internal class ConnectionUIEntity : ConnectionUI
    {
        protected readonly ComboBox listObjects = new ComboBox { Location = new Point(122, 284), Size = new Size(215, 21), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };

        public ConnectionUIEntity(MSCrmDataSourceReader reader) : base(reader)
        {
            Controls.Add(new Label { Text = "Entity Name:", Location = new Point(9, 287), AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left });
            Controls.Add(listObjects);
            listObjects.Text = reader.Entity;
            listObjects.SelectedIndexChanged += (s, e) => reader.Entity = listObjects.Text;
        }

        protected void FillEntities()
        {
            listObjects.Items.Clear();
            listObjects.Items.AddRange(MSCrmSchemaHelper.GetEntites(Reader.Connection).Cast<object>().ToArray());
        }

        public override void AuthorizeBelverelOAuthConnection() { base.AuthorizeBelverelOAuthConnection(); FillEntities(); }
        public override void AuthorizeOAuthConnection(OAuthCustomConnectionProperties properties) { base.AuthorizeOAuthConnection(properties); FillEntities(); }
        public override void AuthorizeFederatedConnection(string username, string password) { base.AuthorizeFederatedConnection(username, password); FillEntities(); }
        public override void AuthorizeActiveDirectoryConnection(string username, string password, string domain) { base.AuthorizeActiveDirectoryConnection(username, password, domain); FillEntities(); }
    }

    /// <summary>
    /// Connection page of the FetchXML reader; the query itself is edited in the property grid.
    /// </summary>
    internal class ConnectionUIFetchXml : ConnectionUI
    {
        public ConnectionUIFetchXml(MSCrmFetchXmlDataSourceReader reader) : base(reader)
        {
        }
    }

    /// <summary>
    /// Connection page of the N:N reader: after connecting, lists the N:N relationships.
    /// </summary>
    internal class ConnectionUIManyToMany : ConnectionUI
    {
        private readonly ComboBox listRelationships = new ComboBox { Location = new Point(122, 284), Size = new Size(215, 21), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };

        public ConnectionUIManyToMany(MSCrmManyToManyDataSourceReader reader) : base(reader)
        {
            Controls.Add(new Label { Text = "Relationship:", Location = new Point(9, 287), AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left });
            Controls.Add(listRelationships);
            listRelationships.Text = reader.Relationship;
            listRelationships.SelectedIndexChanged += (s, e) => reader.Relationship = listRelationships.Text;
        }

        private void FillRelationships()
        {
            listRelationships.Items.Clear();
            listRelationships.Items.AddRange(MSCrmSchemaHelper.GetManyToManyRelationships(Reader.Connection).Cast<object>().ToArray());
        }

        public override void AuthorizeBelverelOAuthConnection() { base.AuthorizeBelverelOAuthConnection(); FillRelationships(); }
        public override void AuthorizeOAuthConnection(OAuthCustomConnectionProperties properties) { base.AuthorizeOAuthConnection(properties); FillRelationships(); }
        public override void AuthorizeFederatedConnection(string username, string password) { base.AuthorizeFederatedConnection(username, password); FillRelationships(); }
        public override void AuthorizeActiveDirectoryConnection(string username, string password, string domain) { base.AuthorizeActiveDirectoryConnection(username, password, domain); FillRelationships(); }
    }
}
