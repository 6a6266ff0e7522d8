using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.MSSharePointOnline.UI
{
    /// <summary>
    /// Custom OAuth application: its endpoints and credentials in a property grid.
    /// </summary>
    internal class ConnectionOAuth : UserControl
    {
        /// <summary>
        /// Owning panel; the button hands the authorisation work to it.
        /// </summary>
        private readonly ConnectionUI _cb;

        private IContainer components;
        private PropertyGrid propertyGrid;
        private Button buttonAuthorize;

        /// <summary>
        /// Create an instance of the class
        /// </summary>
        public ConnectionOAuth()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Create an instance of the class with callback
        /// </summary>
        /// <param name="cb">Callback method</param>
        public ConnectionOAuth(ConnectionUI cb)
        {
            InitializeComponent();
            _cb = cb ?? throw new ArgumentNullException(nameof(cb));
            // Starts from the stored custom settings, if any.
            var oauth = cb.OAuth;
            propertyGrid.SelectedObject = oauth == null || oauth.Mode != OAuth2ConnectionModeEnum.CustomOAuth
                ? new OAuthCustomConnectionProperties()
                : new OAuthCustomConnectionProperties
                {
                    AuthoriseUrl = oauth.AuthoriseUrl,
                    TokenUrl = oauth.TokenUrl,
                    ClientID = oauth.ClientId,
                    Thumbprint = oauth.CertificateThumbprint,
                    GrantType = oauth.GrantType,
                    Prompt = oauth.Prompt,
                    Scope = oauth.Scope
                };
        }

        private void buttonAuthorize_Click(object sender, EventArgs e)
        {
            _cb.AuthorizeOAuthConnection((OAuthCustomConnectionProperties)propertyGrid.SelectedObject);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            propertyGrid = new PropertyGrid();
            buttonAuthorize = new Button();
            SuspendLayout();

            // propertyGrid
            propertyGrid.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            propertyGrid.HelpVisible = false;
            propertyGrid.ToolbarVisible = false;
            propertyGrid.Location = new Point(3, 3);
            propertyGrid.Name = "propertyGrid";
            propertyGrid.Size = new Size(334, 130);
            propertyGrid.TabIndex = 0;

            // buttonAuthorize
            buttonAuthorize.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            buttonAuthorize.BackColor = Color.DodgerBlue;
            buttonAuthorize.FlatStyle = FlatStyle.Flat;
            buttonAuthorize.ForeColor = Color.White;
            buttonAuthorize.Location = new Point(39, 139);
            buttonAuthorize.Name = "buttonAuthorize";
            buttonAuthorize.Size = new Size(271, 23);
            buttonAuthorize.TabIndex = 9;
            buttonAuthorize.Text = "Authorise Connection";
            buttonAuthorize.UseVisualStyleBackColor = false;
            buttonAuthorize.Click += buttonAuthorize_Click;

            // ConnectionOAuth
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(propertyGrid);
            Controls.Add(buttonAuthorize);
            Name = "ConnectionOAuth";
            Size = new Size(340, 169);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
