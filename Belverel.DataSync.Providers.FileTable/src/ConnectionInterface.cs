/*
 * Hosts the connection settings for a file table reader: a connection-type drop-down, a panel
 * holding two SharePoint sign-in controls, and a path box. The reader passed in is both the source
 * of the initial values and the object that the sign-in actions write into. Setup must run after
 * InitializeComponent, because it adds the sign-in controls to the designer's panel and fills the
 * drop-down. The sign-in controls call back into AuthorizeBelverelOAuthConnection or
 * AuthorizeCustomOAuthConnection, which copy their values onto the reader's
 * SharePointConfiguration and start OAuth. GetReader and ValidateForm read the final path from the
 * text box.
 */
using System;
using Belverel.DataSync.Providers.FileTable.Models;
using Belverel.DataSync.Providers.FileTable.Providers.SharePoint;
using Belverel.DataSync.Providers.FileTable.Providers.SharePoint.UI;

namespace Belverel.DataSync.Providers.FileTable
{


    internal partial class ConnectionInterface : System.Windows.Forms.UserControl
    {


        /// <summary>
        /// Kept only in the text box, so the value is whatever the user has typed most recently.
        /// </summary>
        public string Path
        {
            get { return textPath.Text; }
            set { textPath.Text = value; }
        }

        /// <summary>
        /// Only lays out the designer controls; DataSourceReader stays null and Setup is not run.
        /// </summary>
        public ConnectionInterface()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The same reader instance that GetReader returns, so settings written here are the ones
        /// the caller gets back.
        /// </summary>
        private readonly FileTableDataSourceReader DataSourceReader;

        public ConnectionInterface(FileTableDataSourceReader reader)
        {
            // The null check runs before any controls are built, so a null reader leaves no
            // half-built control.
            this.DataSourceReader = reader ?? throw new ArgumentNullException("reader");
            this.InitializeComponent();
            this.Setup(reader);
        }



        public void Setup(FileTableDataSourceReader reader)
        {
            // Both sign-in controls fill the same panel and overlap; the drop-down handler shows
            // only one of them at a time.
            this.SharePointBelverelAuth = new SharePointBelverelAuth(this)
            {
                SharePointUrl = reader.SharePointConfiguration.SharePointUrl,
                Dock = System.Windows.Forms.DockStyle.Fill
            };

            this.SharePointCustomAuth = new SharePointCustomAuth(this, new OAuthCustomConnectionProperties
            {
                AuthoriseUrl = reader.SharePointConfiguration.AuthoriseUrl,
                TokenUrl = reader.SharePointConfiguration.TokenUrl,
                ClientID = reader.SharePointConfiguration.ClientID,
                Scope = reader.SharePointConfiguration.Scope,
                Prompt = reader.SharePointConfiguration.Prompt,
                GrantType = reader.SharePointConfiguration.GrantType,
                Thumbprint = reader.SharePointConfiguration.CertificateThumbprint,
                
            })
            {
                SharePointUrl = reader.SharePointConfiguration.SharePointUrl,
                Dock = System.Windows.Forms.DockStyle.Fill
            };

            // Anchoring on all four sides lets the panel grow and shrink with this control.
            this.panelConnection.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.panelConnection.Controls.Add(this.SharePointBelverelAuth);
            this.panelConnection.Controls.Add(this.SharePointCustomAuth);

            this.textPath.Text = reader.Path;
            this.listConnectionType.Items.Add("SharePoint Online - Belverel OAuth2");
            this.listConnectionType.Items.Add("SharePoint Online - Custom OAuth2");

            // The handler is attached before SelectedIndex is set, so setting it to 0 raises the
            // event and hides the custom panel. The items must be added first, or index 0 would be
            // out of range.
            this.listConnectionType.SelectedIndexChanged += ListConnectionType_SelectedIndexChanged;
            this.listConnectionType.SelectedIndex = 0;
        }



        /// <summary>
        /// Index 0 is the Belverel OAuth2 entry and 1 the custom entry, in the order the items were
        /// added in Setup.
        /// </summary>
        private void ListConnectionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SharePointBelverelAuth.Visible = listConnectionType.SelectedIndex == 0;
            this.SharePointCustomAuth.Visible = listConnectionType.SelectedIndex == 1;
        }

        public void AuthorizeBelverelOAuthConnection(string sharePointUrl)
        {
            // The wait cursor is reset in finally, so it comes back even if authorization throws.
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                this.DataSourceReader.SharePointConfiguration.ConnectionMode = SharePointConfiguration.OAuth2ConnectionModeEnum.BelverelOAuth;
                this.DataSourceReader.SharePointConfiguration.SharePointUrl = sharePointUrl.StripEndSlash();
                // Path is copied from the text box before authorizing, so the reader holds the
                // path the user entered.
                this.DataSourceReader.Path = Path;
                this.DataSourceReader.BeginOAuthAuthorize();
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        public void AuthorizeCustomOAuthConnection(string sharePointUrl, OAuthCustomConnectionProperties properties)
        {
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                this.DataSourceReader.SharePointConfiguration.ConnectionMode = SharePointConfiguration.OAuth2ConnectionModeEnum.CustomOAuth;
                this.DataSourceReader.SharePointConfiguration.SharePointUrl = sharePointUrl.StripEndSlash();
                this.DataSourceReader.Path = Path;

                // When properties is null, the custom endpoint settings already on the reader are
                // kept and only the mode, URL and path change.
                if (properties != null)
                {
                    this.DataSourceReader.SharePointConfiguration.AuthoriseUrl = properties.AuthoriseUrl;
                    this.DataSourceReader.SharePointConfiguration.TokenUrl = properties.TokenUrl;
                    this.DataSourceReader.SharePointConfiguration.ClientID = properties.ClientID;
                    this.DataSourceReader.SharePointConfiguration.Scope = properties.Scope;
                    this.DataSourceReader.SharePointConfiguration.Prompt = properties.Prompt;
                    this.DataSourceReader.SharePointConfiguration.GrantType = properties.GrantType;
                    this.DataSourceReader.SharePointConfiguration.CertificateThumbprint = properties.Thumbprint;
                }

                this.DataSourceReader.BeginOAuthAuthorize();
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Returns false when the reader is SharePoint-backed and its configuration is not valid,
        /// or when the path is empty; otherwise true.
        /// </summary>
        public bool ValidateForm()
        {
            if (DataSourceReader.ProviderType == ProviderType.SharePoint && !DataSourceReader.SharePointConfiguration.IsValid())
            {
                return false;
            }

            if (string.IsNullOrEmpty(Path))
            {
                return false;
            }            

            return true;
        }

        public FileTableDataSourceReader GetReader()
        {
            DataSourceReader.Path = this.Path;
            return DataSourceReader;
        }
    }
}
