/*
 * Collects a SharePoint site URL, an authentication mode and a delete behaviour, and writes them
 * into a shared SharePointDataSourceReader. Setup must run before the control is used, and the
 * parameterless constructor does not call it. Setup stacks four mode-specific child controls in
 * panel1, each holding this instance, and the mode combo decides which one is visible. A child's
 * button calls one of the Authorize or Connect methods here. That method stores the URL and delete
 * behaviour, applies credentials, then refills the list combo from the reader. Picking a list or a
 * delete behaviour writes back to the reader at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.MSSharePointOnline.UI
{
    internal class ConnectionUI : UserControl
    {
        /// <summary>
        /// Assigned only in Setup; the properties and every Authorize or Connect method read
        /// through it, so they throw NullReferenceException until Setup has run.
        /// </summary>
        private SharePointDataSourceReader _reader;

        private ConnectionACS _acsConnection;
        private ConnectionOAuth _oauthConnection;
        private ConnectionLegacy _legacyConnection;
        private ConnectionBelverelOAuth _belverelOauthConnection;

        private IContainer components;
        private TextBox textSharePointSiteUrl;
        private Label label2;
        private ComboBox listAuthenticationMode;
        private Label label1;
        private Panel panel1;
        private Label label3;
        private ComboBox listName;
        private Label label4;
        private ComboBox listDelete;

        #region Properties

        /// <summary>
        /// Pass-through to the reader; ConnectLegacyConnection sets this value on the reader.
        /// </summary>
        public string Username => _reader.Username;

        public string Password => _reader.Password;

        public OAuth2ConnectionProperties OAuth => _reader.OAuth2;

        #endregion Properties

        /// <summary>
        /// Create an instance of the dialog box.
        /// </summary>
        public ConnectionUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Same as the parameterless constructor followed by Setup.
        /// </summary>
        public ConnectionUI(SharePointDataSourceReader reader)
        {
            InitializeComponent();
            Setup(reader);
        }

        public void Setup(SharePointDataSourceReader reader)
        {
            _reader = reader;

            // Each child gets this instance so its button can reach the matching Authorize or
            // Connect method below.
            _acsConnection = new ConnectionACS(this) { Dock = DockStyle.Fill };
            _oauthConnection = new ConnectionOAuth(this) { Dock = DockStyle.Fill };
            _legacyConnection = new ConnectionLegacy(this) { Dock = DockStyle.Fill };
            _belverelOauthConnection = new ConnectionBelverelOAuth(this) { Dock = DockStyle.Fill };

            // Replaces the designer anchoring, which lacks Bottom, so the panel grows with the
            // control.
            panel1.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            panel1.Controls.Add(_acsConnection);
            panel1.Controls.Add(_oauthConnection);
            panel1.Controls.Add(_legacyConnection);
            panel1.Controls.Add(_belverelOauthConnection);

            textSharePointSiteUrl.Text = reader.SharePointUrl;

            // Item order is significant: indexes 0 to 3 are what the switch below and the initial
            // selection rely on.
            listAuthenticationMode.Items.AddRange(new[] { "Belverel OAuth Application", "Custom OAuth Application", "ACS OAuth App Connection", "Legacy Username & Password" });
            // Items are the enum names, so listDelete.Text can later be parsed back with
            // Enum.Parse.
            listDelete.Items.AddRange(Enum.GetNames(typeof(SharePointDeleteOperationBehaviour)));

            // Attached before SelectedIndex is set below, so the first selection already shows one
            // child and hides the other three stacked, fill-docked children.
            listAuthenticationMode.SelectedIndexChanged += (sender, e) =>
            {
                // Index -1, meaning nothing is selected, matches no case and leaves visibility
                // unchanged.
                switch (listAuthenticationMode.SelectedIndex)
                {
                    case 0:
                        _belverelOauthConnection.Visible = true;
                        _oauthConnection.Visible = false;
                        _acsConnection.Visible = false;
                        _legacyConnection.Visible = false;

                        break;

                    case 1:
                        _belverelOauthConnection.Visible = false;
                        _oauthConnection.Visible = true;
                        _acsConnection.Visible = false;
                        _legacyConnection.Visible = false;

                        break;

                    case 2:
                        _belverelOauthConnection.Visible = false;
                        _oauthConnection.Visible = false;
                        _acsConnection.Visible = true;
                        _legacyConnection.Visible = false;

                        break;

                    case 3:
                        _belverelOauthConnection.Visible = false;
                        _oauthConnection.Visible = false;
                        _acsConnection.Visible = false;
                        _legacyConnection.Visible = true;

                        break;
                }
            };

            // No OAuth2 settings means legacy; any mode other than Custom or Belverel, such as Acs,
            // maps to index 2.
            if (reader.OAuth2 == null)
                listAuthenticationMode.SelectedIndex = 3;
            else
                switch (reader.OAuth2.Mode)
                {
                    case OAuth2ConnectionModeEnum.CustomOAuth:
                        listAuthenticationMode.SelectedIndex = 1;
                        break;

                    case OAuth2ConnectionModeEnum.BelverelOAuth:
                        listAuthenticationMode.SelectedIndex = 0;
                        break;

                    default:
                        listAuthenticationMode.SelectedIndex = 2;
                        break;
                }

            // Attached only after the mode is chosen; the reader receives the text of the chosen
            // list item.
            listName.SelectedIndexChanged += (sender, e) => reader.ListName = listName.Text;
            // The parse ignores case, and it mirrors the parse each Authorize or Connect method
            // does before connecting.
            listDelete.SelectedIndexChanged += (sender, e) => reader.DeleteOperationBehaviour = (SharePointDeleteOperationBehaviour)Enum.Parse(typeof(SharePointDeleteOperationBehaviour), listDelete.Text, true);

            // On a DropDownList combo, setting Text selects the item with matching text, which
            // fires the handler above and writes the same value back to the reader.
            listDelete.Text = reader.DeleteOperationBehaviour.ToString();

            // A reader with neither username nor OAuth2 overrides the legacy choice made above and
            // starts on the Belverel option.
            if (String.IsNullOrEmpty(reader.Username) && reader.OAuth2 == null)
                listAuthenticationMode.SelectedIndex = 0;
        }

        /// <summary>
        /// Stores the URL first so the scope below is built from the reader's stored site URL, for
        /// example "&lt;site&gt;/.default offline_access".
        /// </summary>
        public void AuthorizeBelverelOAuthConnection()
        {
            // The finally block restores the cursor even if parsing, authorization or list loading
            // throws; the exception still reaches the caller.
            Cursor = Cursors.WaitCursor;

            try
            {
                _reader.SharePointUrl = Utility.StripEndSlash(textSharePointSiteUrl.Text);
                // Enum.Parse throws ArgumentException when listDelete.Text is empty or matches no
                // name, so this must succeed before authorization starts.
                _reader.DeleteOperationBehaviour = (SharePointDeleteOperationBehaviour)Enum.Parse(typeof(SharePointDeleteOperationBehaviour), listDelete.Text, true);
                _reader.BeginOAuthAuthorize(new OAuth2ConnectionProperties()
                {
                    Mode = OAuth2ConnectionModeEnum.BelverelOAuth,
                    ClientId = "YOUR-CLIENT-ID",
                    AuthoriseUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/authorize",
                    TokenUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/token",
                    Scope = _reader.SharePointUrl + "/.default offline_access"
                });

                // Clears first, so only the lists of the current site are offered.
                listName.Items.Clear();
                // Lists are fetched only after BeginOAuthAuthorize returned without throwing.
                listName.Items.AddRange(_reader.GetLists().ToArray());

                // With no lists the combo is left empty and unselected; otherwise selecting the
                // first item fires the listName handler, which stores it as reader.ListName.
                if (listName.Items.Count > 0)
                    listName.SelectedIndex = 0;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same sequence as the Belverel path, but every OAuth field, scope and prompt included,
        /// comes from the supplied properties; RedirectUrl is not copied.
        /// </summary>
        public void AuthorizeOAuthConnection(OAuthCustomConnectionProperties properties)
        {
            Cursor = Cursors.WaitCursor;

            try
            {
                _reader.SharePointUrl = Utility.StripEndSlash(textSharePointSiteUrl.Text);
                _reader.DeleteOperationBehaviour = (SharePointDeleteOperationBehaviour)Enum.Parse(typeof(SharePointDeleteOperationBehaviour), listDelete.Text, true);
                _reader.BeginOAuthAuthorize(new OAuth2ConnectionProperties
                {
                    Mode = OAuth2ConnectionModeEnum.CustomOAuth,
                    ClientId = properties.ClientID,
                    ClientSecret = properties.ClientSecret,
                    CertificateThumbprint = properties.Thumbprint,
                    AuthoriseUrl = properties.AuthoriseUrl,
                    TokenUrl = properties.TokenUrl,
                    GrantType = properties.GrantType,
                    Scope = properties.Scope,
                    Prompt = properties.Prompt
                });

                listName.Items.Clear();
                listName.Items.AddRange(_reader.GetLists().ToArray());

                if (listName.Items.Count > 0)
                    listName.SelectedIndex = 0;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// ACS mode supplies only client id, secret and mode; endpoints and scope stay unset on the
        /// properties object.
        /// </summary>
        public void AuthorizeACSConnection(string clientId, string clientSecret)
        {
            Cursor = Cursors.WaitCursor;

            try
            {
                _reader.SharePointUrl = Utility.StripEndSlash(textSharePointSiteUrl.Text);
                _reader.DeleteOperationBehaviour = (SharePointDeleteOperationBehaviour)Enum.Parse(typeof(SharePointDeleteOperationBehaviour), listDelete.Text, true);
                _reader.BeginOAuthAuthorize(new OAuth2ConnectionProperties()
                {
                    ClientId = clientId,
                    ClientSecret = clientSecret,
                    Mode = OAuth2ConnectionModeEnum.Acs
                });

                listName.Items.Clear();
                listName.Items.AddRange(_reader.GetLists().ToArray());

                if (listName.Items.Count > 0)
                    listName.SelectedIndex = 0;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Skips BeginOAuthAuthorize; the username and password go straight onto the reader before
        /// the lists are fetched, and the Username and Password properties then return them.
        /// </summary>
        public void ConnectLegacyConnection(string username, string password)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                _reader.SharePointUrl = Utility.StripEndSlash(textSharePointSiteUrl.Text);
                _reader.DeleteOperationBehaviour = (SharePointDeleteOperationBehaviour)Enum.Parse(typeof(SharePointDeleteOperationBehaviour), listDelete.Text, true);
                _reader.Username = username;
                _reader.Password = password;

                listName.Items.Clear();
                listName.Items.AddRange(_reader.GetLists().ToArray());

                if (listName.Items.Count > 0)
                    listName.SelectedIndex = 0;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Base disposal also disposes the child controls in Controls, including the four added in
        /// Setup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// In the designer layout, panel1 has no Bottom anchor, which Setup replaces. The list and
        /// delete combos and their labels are anchored to the bottom, so they stay below the panel
        /// as the control grows.
        /// </summary>
        private void InitializeComponent()
        {
            textSharePointSiteUrl = new TextBox();
            label2 = new Label();
            listAuthenticationMode = new ComboBox();
            label1 = new Label();
            panel1 = new Panel();
            label3 = new Label();
            listName = new ComboBox();
            label4 = new Label();
            listDelete = new ComboBox();
            SuspendLayout();

            // textSharePointSiteUrl
            textSharePointSiteUrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textSharePointSiteUrl.Location = new Point(16, 20);
            textSharePointSiteUrl.Name = "textSharePointSiteUrl";
            textSharePointSiteUrl.Size = new Size(367, 20);
            textSharePointSiteUrl.TabIndex = 3;

            // label2
            label2.AutoSize = true;
            label2.Location = new Point(13, 4);
            label2.Name = "label2";
            label2.Size = new Size(96, 13);
            label2.TabIndex = 4;
            label2.Text = "SharePoint Site Url";

            // listAuthenticationMode
            listAuthenticationMode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            listAuthenticationMode.DropDownStyle = ComboBoxStyle.DropDownList;
            listAuthenticationMode.FormattingEnabled = true;
            listAuthenticationMode.Location = new Point(16, 59);
            listAuthenticationMode.Name = "listAuthenticationMode";
            listAuthenticationMode.Size = new Size(367, 21);
            listAuthenticationMode.TabIndex = 6;

            // label1
            label1.AutoSize = true;
            label1.Location = new Point(13, 43);
            label1.Name = "label1";
            label1.Size = new Size(105, 13);
            label1.TabIndex = 7;
            label1.Text = "Authentication Mode";

            // panel1
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.Location = new Point(16, 83);
            panel1.Margin = new Padding(0);
            panel1.Name = "panel1";
            panel1.Size = new Size(367, 169);
            panel1.TabIndex = 8;

            // label3
            label3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label3.AutoSize = true;
            label3.Location = new Point(13, 252);
            label3.Name = "label3";
            label3.Size = new Size(54, 13);
            label3.TabIndex = 10;
            label3.Text = "List Name";

            // listName
            listName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listName.DropDownStyle = ComboBoxStyle.DropDownList;
            listName.FormattingEnabled = true;
            listName.Location = new Point(16, 268);
            listName.Name = "listName";
            listName.Size = new Size(367, 21);
            listName.TabIndex = 9;

            // label4
            label4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label4.AutoSize = true;
            label4.Location = new Point(13, 294);
            label4.Name = "label4";
            label4.Size = new Size(89, 13);
            label4.TabIndex = 12;
            label4.Text = "Delete Behaviour";

            // listDelete
            listDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listDelete.DropDownStyle = ComboBoxStyle.DropDownList;
            listDelete.FormattingEnabled = true;
            listDelete.Location = new Point(16, 310);
            listDelete.Name = "listDelete";
            listDelete.Size = new Size(367, 21);
            listDelete.TabIndex = 11;

            // ConnectionUI
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(label4);
            Controls.Add(listDelete);
            Controls.Add(label3);
            Controls.Add(listName);
            Controls.Add(panel1);
            Controls.Add(label1);
            Controls.Add(listAuthenticationMode);
            Controls.Add(textSharePointSiteUrl);
            Controls.Add(label2);
            Name = "ConnectionUI";
            Size = new Size(400, 338);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
