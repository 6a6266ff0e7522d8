using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.FileTable.Providers.SharePoint.UI
{
    /// <summary>
    /// Connection panel for the built-in OAuth2 app: the site URL and an Authorise button.
    /// </summary>
    internal class SharePointBelverelAuth : UserControl
    {
        protected readonly ConnectionInterface Owner;
        protected readonly TextBox textSharePointUrl;
        protected readonly Button buttonAuthorise;

        public string SharePointUrl
        {
            get { return textSharePointUrl.Text; }
            set { textSharePointUrl.Text = value; }
        }

        public SharePointBelverelAuth(ConnectionInterface owner)
        {
            Owner = owner;

            var label = new Label { Text = "SharePoint Url", Location = new Point(3, 6), AutoSize = true };
            textSharePointUrl = new TextBox { Location = new Point(100, 3), Width = 300, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            buttonAuthorise = new Button { Text = "Authorise", Location = new Point(100, 30), Width = 100 };
            buttonAuthorise.Click += ButtonAuthorise_Click;

            Controls.Add(label);
            Controls.Add(textSharePointUrl);
            Controls.Add(buttonAuthorise);
        }

        protected virtual void ButtonAuthorise_Click(object sender, EventArgs e)
        {
            try
            {
                Owner.AuthorizeBelverelOAuthConnection(SharePointUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SharePoint", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Connection panel for a custom OAuth2 app registration: the site URL, the app settings in a
    /// property grid and an Authorise button.
    /// </summary>
    internal class SharePointCustomAuth : SharePointBelverelAuth
    {
        private readonly OAuthCustomConnectionProperties _properties;

        public SharePointCustomAuth(ConnectionInterface owner, OAuthCustomConnectionProperties properties) : base(owner)
        {
            _properties = properties;

            var grid = new PropertyGrid
            {
                Location = new Point(3, 60),
                Size = new Size(400, 220),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                SelectedObject = properties
            };
            Controls.Add(grid);
        }

        protected override void ButtonAuthorise_Click(object sender, EventArgs e)
        {
            try
            {
                Owner.AuthorizeCustomOAuthConnection(SharePointUrl, _properties);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SharePoint", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
