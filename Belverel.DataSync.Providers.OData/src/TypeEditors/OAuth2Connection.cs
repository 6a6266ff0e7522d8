/*
 * A modal WinForms dialog that collects OAuth2 connection settings, gets an authorisation code
 * through an embedded browser, and saves or loads the settings as an XML file. The constructor
 * that takes settings fills the boxes from them, makes a fresh state value and fills in a default
 * grant type and redirect URL where they are blank. Get Authorisation Code builds the authorise
 * URL from the current boxes, shows it in a browser dialog and keeps the returned code only when
 * the state matches. Get Access Token closes the dialog with OK, straight away for
 * client_credentials or once a code is present. Callers read the results through the read-only
 * properties, and the client secret goes through the security service on both Save As and Open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.OData.TypeEditors
{
    /// <summary>
    /// The dialog ends with OK from the Get Access Token button and with Cancel from Exit; the
    /// token URL is stored, saved and exposed but not requested anywhere in this class.
    /// </summary>
    public class OAuth2Connection : Form
    {
        /// <summary>
        /// Only the constructor that takes a security service assigns this; Save As and Open use
        /// it, and only for the client secret.
        /// </summary>
        private readonly IDataSourceSecurityService _SecurityService;

        private IContainer components;
        private Label label1;
        private TextBox textAuthoriseUrl;
        private TextBox textTokenUrl;
        private Label label2;
        private TextBox textClientId;
        private Label label3;
        private TextBox textClientSecret;
        private Label label4;
        private TextBox textResource;
        private Label label5;
        private TextBox textRedirectUrl;
        private Label label6;
        private TextBox textState;
        private Label label7;
        private Button buttonGetCode;
        private TextBox textGrantType;
        private Label label8;
        private TextBox textCode;
        private Label label9;
        private Button buttonGetToken;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem menuOpen;
        private ToolStripMenuItem menuSave;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuExit;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem menuOpenAuthoriseLink;
        private TextBox textScope;
        private Label label10;

        #region Properties

        /// <summary>
        /// Each property reads its box's current text on every call, so a caller reading them after
        /// the dialog returns gets whatever the user left in the boxes.
        /// </summary>
        public string AuthoriseUrl => textAuthoriseUrl.Text;
        public string TokenUrl => textTokenUrl.Text;
        public string ClientId => textClientId.Text;
        public string ClientSecret => textClientSecret.Text;
        public string Resource => textResource.Text;
        public string RedirectUrl => textRedirectUrl.Text;
        public string Code => textCode.Text;
        public string GrantType => textGrantType.Text;
        public string Scope => textScope.Text;

        public string State => textState.Text;
        public string AccessToken { get; set; }

        #endregion

        /// <summary>
        /// This constructor leaves every box empty, sets no state or defaults and assigns no
        /// security service.
        /// </summary>
        public OAuth2Connection()
        {
            InitializeComponent();
            Setup();
        }

        /// <summary>
        /// InitializeComponent must run before the box assignments below, because it creates the
        /// text boxes. The properties argument is dereferenced directly, so it must not be null.
        /// </summary>
        public OAuth2Connection(IDataSourceSecurityService securityService, OAuth2ConnectionProperties properties)
        {
            _SecurityService = securityService;
            InitializeComponent();

            Setup();

            textAuthoriseUrl.Text = properties.AuthoriseUrl;
            textTokenUrl.Text = properties.TokenUrl;
            textClientId.Text = properties.ClientId;
            textClientSecret.Text = properties.ClientSecret;
            textResource.Text = properties.Resource;
            textRedirectUrl.Text = properties.RedirectUrl;
            textGrantType.Text = properties.GrantType;
            textScope.Text = properties.Scope;

            // The state is eight lowercase hex digits from a new GUID's hash, e.g. "1a2b3c4d"; it
            // changes each time the dialog opens, so a code is only accepted from a browser round
            // trip started in this dialog instance.
            textState.Text = Guid.NewGuid().GetHashCode().ToString("x8");

            // The defaults run after the copy from properties, so they replace only blank values,
            // for example a null or "" grant type becomes "authorization_code".
            if (string.IsNullOrEmpty(textGrantType.Text))
            {
                // Default Grant Type
                textGrantType.Text = "authorization_code";
            }

            if (string.IsNullOrEmpty(textRedirectUrl.Text))
            {
                // Default Code Redirect 
                textRedirectUrl.Text = "https://www.oauth-redirect.example/oauth/code";
            }
        }

        /// <summary>
        /// Shared by both constructors: applies the UI font helper, then removes minimise and
        /// maximise and keeps the dialog off the taskbar.
        /// </summary>
        private void Setup()
        {
            UIFontHelper.SetFont(this);
            
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
        }

        private void buttonGetCode_Click(object sender, EventArgs e)
        {
            GetAuthorisationCode();
        }

        /// <summary>
        /// The browser dialog is disposed when the block ends. Navigate is called before
        /// ShowDialog, so the page starts loading as the dialog opens.
        /// </summary>
        private void GetAuthorisationCode()
        {
            using (var ob = new OAuth2WebBrowser())
            {
                ob.Browser.Navigate(GetAuthorisationCodeUrl());
                // The code is kept only when the state the browser returned matches the one sent;
                // a cancelled browser or a mismatched state leaves the Code box unchanged.
                if (ob.ShowDialog() == DialogResult.OK && ob.State.Equals(textState.Text))
                {
                    textCode.Text = ob.Code;
                }
            }
        }

        /// <summary>
        /// Builds the authorise request from the current box values. Every user-entered value is
        /// escaped; resource, scope and state are added only when non-empty, so blank boxes produce
        /// no empty parameters.
        /// </summary>
        private string GetAuthorisationCodeUrl()
        {

            var url = new StringBuilder();
            url.Append(AuthoriseUrl);
            url.AppendFormat("?client_id={0}", Uri.EscapeDataString(ClientId));
            url.Append("&response_type=code");
            url.AppendFormat("&redirect_uri={0}", Uri.EscapeDataString(RedirectUrl));
            url.Append("&response_mode=query");
            url.Append("&prompt=select_account");

            if (!string.IsNullOrEmpty(Resource))
                url.AppendFormat("&resource={0}", Uri.EscapeDataString(Resource));

            if (!string.IsNullOrEmpty(Scope))
                url.AppendFormat("&scope={0}", Uri.EscapeDataString(Scope));

            if (!string.IsNullOrEmpty(State))
                url.AppendFormat("&state={0}", Uri.EscapeDataString(State));

            return url.ToString();
        }

        /// <summary>
        /// No token request is sent here; the click only decides whether the dialog can close with
        /// OK.
        /// </summary>
        private void buttonGetToken_Click(object sender, EventArgs e)
        {
            // The client_credentials check ignores case, so "Client_Credentials" also closes the
            // dialog with OK, even when Code is empty.
            if (GrantType.Equals("client_credentials", StringComparison.OrdinalIgnoreCase))
            {
                // Just accept the connection as we don't need an Authorisation Code this is a Service to Service account
                DialogResult = DialogResult.OK;
                // Setting DialogResult before Close makes ShowDialog return OK to the caller.
                Close();
                return;
            }

            // With no code yet, the browser flow runs first; the dialog closes with OK only if
            // that flow filled in a code, otherwise it stays open.
            if (string.IsNullOrEmpty(Code))
            {
                GetAuthorisationCode();
            }

            // Checked again because GetAuthorisationCode may have left Code empty after a
            // cancelled browser or a state mismatch.
            if (!string.IsNullOrEmpty(Code))
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void menuOpenAuthoriseLink_Click(object sender, EventArgs e)
        {
            // Opens the same authorise URL in the default browser through the shell. A code
            // obtained there is not captured here and has to be pasted into the Code box.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo{FileName = GetAuthorisationCodeUrl(), UseShellExecute = true});
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// The file holds the same eight setting boxes that Open reads back; state and code are not
        /// written.
        /// </summary>
        private void menuSave_Click(object sender, EventArgs e)
        {
            using (var sfd = new SaveFileDialog())
            {
                // There is no All Files option, and no extension is added here, so the save dialog
                // handles the name.
                sfd.Filter = "Data Sync OAuth2 Config Files (*.dsoauth2)|*.dsoauth2";
                sfd.CheckPathExists = true;
                sfd.Title = "Save OAuth2 Configuration";

                if (sfd.ShowDialog(this) == DialogResult.OK)
                {
                    // File.Create replaces an existing file of the same name instead of appending
                    // to it.
                    using (FileStream fs = File.Create(sfd.FileName))
                    {
                        // The parameterless UTF8Encoding writes no byte-order mark.
                        using (XmlTextWriter writer = new XmlTextWriter(fs, new UTF8Encoding()))
                        {
                            // Indented output puts each setting on its own line.
                            writer.Formatting = Formatting.Indented;

                            writer.WriteStartDocument();
                            // The creation time is written as a comment, so loading the file
                            // ignores it.
                            writer.WriteComment($"OAuth2 Configuration Settings Created: {DateTime.Now:o}");

                            // Every setting is a direct child of a single Configuration root
                            // element.
                            writer.WriteStartElement("Configuration");

                            writer.WriteElementString("AuthoriseUrl", AuthoriseUrl);
                            writer.WriteElementString("TokenUrl", TokenUrl);
                            writer.WriteElementString("ClientId", ClientId);
                            // Only the client secret is passed through the security service before
                            // writing; every other value is stored as plain text.
                            writer.WriteElementString("ClientSecret", this._SecurityService.EncryptValue(ClientSecret));
                            writer.WriteElementString("Resource", Resource);
                            writer.WriteElementString("RedirectUrl", RedirectUrl);
                            writer.WriteElementString("GrantType", GrantType);
                            writer.WriteElementString("Scope", Scope);

                            writer.WriteEndElement();

                            // WriteEndDocument closes any elements still open before the writer is
                            // disposed.
                            writer.WriteEndDocument();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reading updates the boxes as each element is found, so an error partway through leaves
        /// the earlier boxes already changed.
        /// </summary>
        private void menuOpen_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog())
            {
                // The All Files entry allows any file to be chosen; a file with none of the known
                // element names changes nothing.
                ofd.Filter = "Data Sync OAuth2 Config Files (*.dsoauth2)|*.dsoauth2|All Files (*.*)|*.*";
                ofd.CheckFileExists = true;
                ofd.CheckPathExists = true;
                ofd.Title = "Open OAuth2 Configuration";

                if (ofd.ShowDialog(this) == DialogResult.OK)
                {
                    using (FileStream fs = File.OpenRead(ofd.FileName))
                    {
                        using (XmlTextReader reader = new XmlTextReader(fs))
                        {
                            // DTDs are prohibited and no resolver is set, so a loaded file cannot
                            // pull in external entities or other documents.
                            reader.DtdProcessing = DtdProcessing.Prohibit;
                            reader.XmlResolver = null;

                            // Elements are matched by name at any depth and unknown names are
                            // skipped. Fields absent from the file keep their current values, and
                            // the state and code boxes are never read from a file.
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    // The switch is case-sensitive, so "clientid" would not match
                                    // "ClientId" and would be skipped.
                                    switch (reader.Name)
                                    {
                                        // A repeated element name overwrites the box again, so the
                                        // last occurrence in the file wins.
                                        case "AuthoriseUrl":
                                            // ReadElementContentAsString moves the reader past the
                                            // element, so the next Read continues after it rather
                                            // than at its content.
                                            textAuthoriseUrl.Text = reader.ReadElementContentAsString();
                                            break;
                                        case "TokenUrl":
                                            textTokenUrl.Text = reader.ReadElementContentAsString();
                                            break;
                                        case "ClientId":
                                            textClientId.Text = reader.ReadElementContentAsString();
                                            break;
                                        case "ClientSecret":
                                            // Save As wrote the value through the security service,
                                            // so it is decrypted here; the default service passes a
                                            // plain value through unchanged.
                                            textClientSecret.Text = this._SecurityService.DecyptValue(reader.ReadElementContentAsString());
                                            break;
                                        case "Resource":
                                            textResource.Text = reader.ReadElementContentAsString();
                                            break;
                                        case "RedirectUrl":
                                            textRedirectUrl.Text = reader.ReadElementContentAsString();
                                            break;
                                        case "GrantType":
                                            textGrantType.Text = reader.ReadElementContentAsString();
                                            break;
                                        case "Scope":
                                            textScope.Text = reader.ReadElementContentAsString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the designer component container along with the form, and only when disposing
        /// from managed code.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, places it and wires the click handlers for both buttons and three
        /// of the menu items. Text boxes take tab indexes 0 to 9 from top to bottom, with scope at
        /// 7, grant type at 8 and code at 9, so Tab moves down the form and then reaches Get
        /// Authorisation Code (10) and Get Access Token (11). The client secret box hides its text
        /// with the system password character, and only the code box is multiline.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(OAuth2Connection));
            label1 = new Label();
            textAuthoriseUrl = new TextBox();
            textTokenUrl = new TextBox();
            label2 = new Label();
            textClientId = new TextBox();
            label3 = new Label();
            textClientSecret = new TextBox();
            label4 = new Label();
            textResource = new TextBox();
            label5 = new Label();
            textRedirectUrl = new TextBox();
            label6 = new Label();
            textState = new TextBox();
            label7 = new Label();
            buttonGetCode = new Button();
            textGrantType = new TextBox();
            label8 = new Label();
            textCode = new TextBox();
            label9 = new Label();
            buttonGetToken = new Button();
            menuStrip1 = new MenuStrip();
            fileToolStripMenuItem = new ToolStripMenuItem();
            menuOpen = new ToolStripMenuItem();
            menuSave = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            menuExit = new ToolStripMenuItem();
            toolsToolStripMenuItem = new ToolStripMenuItem();
            menuOpenAuthoriseLink = new ToolStripMenuItem();
            textScope = new TextBox();
            label10 = new Label();
            menuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(26, 45);
            label1.Name = "label1";
            label1.Size = new Size(67, 13);
            label1.TabIndex = 0;
            label1.Text = "Authorise Url";
            // 
            // textAuthoriseUrl
            // 
            textAuthoriseUrl.Location = new Point(110, 42);
            textAuthoriseUrl.Name = "textAuthoriseUrl";
            textAuthoriseUrl.Size = new Size(562, 20);
            textAuthoriseUrl.TabIndex = 0;
            // 
            // textTokenUrl
            // 
            textTokenUrl.Location = new Point(110, 77);
            textTokenUrl.Name = "textTokenUrl";
            textTokenUrl.Size = new Size(562, 20);
            textTokenUrl.TabIndex = 1;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(26, 80);
            label2.Name = "label2";
            label2.Size = new Size(54, 13);
            label2.TabIndex = 2;
            label2.Text = "Token Url";
            // 
            // textClientId
            // 
            textClientId.Location = new Point(110, 112);
            textClientId.Name = "textClientId";
            textClientId.Size = new Size(562, 20);
            textClientId.TabIndex = 2;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(26, 115);
            label3.Name = "label3";
            label3.Size = new Size(45, 13);
            label3.TabIndex = 4;
            label3.Text = "Client Id";
            // 
            // textClientSecret
            // 
            textClientSecret.Location = new Point(110, 147);
            textClientSecret.Name = "textClientSecret";
            textClientSecret.Size = new Size(562, 20);
            textClientSecret.TabIndex = 3;
            textClientSecret.UseSystemPasswordChar = true;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(26, 150);
            label4.Name = "label4";
            label4.Size = new Size(67, 13);
            label4.TabIndex = 6;
            label4.Text = "Client Secret";
            // 
            // textResource
            // 
            textResource.Location = new Point(110, 184);
            textResource.Name = "textResource";
            textResource.Size = new Size(562, 20);
            textResource.TabIndex = 4;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(26, 187);
            label5.Name = "label5";
            label5.Size = new Size(53, 13);
            label5.TabIndex = 8;
            label5.Text = "Resource";
            // 
            // textRedirectUrl
            // 
            textRedirectUrl.Location = new Point(110, 225);
            textRedirectUrl.Name = "textRedirectUrl";
            textRedirectUrl.Size = new Size(562, 20);
            textRedirectUrl.TabIndex = 5;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(26, 228);
            label6.Name = "label6";
            label6.Size = new Size(63, 13);
            label6.TabIndex = 10;
            label6.Text = "Redirect Url";
            // 
            // textState
            // 
            textState.Location = new Point(110, 263);
            textState.Name = "textState";
            textState.Size = new Size(562, 20);
            textState.TabIndex = 6;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(26, 266);
            label7.Name = "label7";
            label7.Size = new Size(32, 13);
            label7.TabIndex = 12;
            label7.Text = "State";
            // 
            // buttonGetCode
            // 
            buttonGetCode.Location = new Point(364, 496);
            buttonGetCode.Name = "buttonGetCode";
            buttonGetCode.Size = new Size(142, 23);
            buttonGetCode.TabIndex = 10;
            buttonGetCode.Text = "Get Authorisation Code";
            buttonGetCode.UseVisualStyleBackColor = true;
            buttonGetCode.Click += buttonGetCode_Click;
            // 
            // textGrantType
            // 
            textGrantType.Location = new Point(110, 343);
            textGrantType.Name = "textGrantType";
            textGrantType.Size = new Size(562, 20);
            textGrantType.TabIndex = 8;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(26, 346);
            label8.Name = "label8";
            label8.Size = new Size(60, 13);
            label8.TabIndex = 15;
            label8.Text = "Grant Type";
            // 
            // textCode
            // 
            textCode.Location = new Point(110, 382);
            textCode.Multiline = true;
            textCode.Name = "textCode";
            textCode.Size = new Size(562, 85);
            textCode.TabIndex = 9;
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(26, 385);
            label9.Name = "label9";
            label9.Size = new Size(32, 13);
            label9.TabIndex = 17;
            label9.Text = "Code";
            // 
            // buttonGetToken
            // 
            buttonGetToken.Location = new Point(530, 496);
            buttonGetToken.Name = "buttonGetToken";
            buttonGetToken.Size = new Size(142, 23);
            buttonGetToken.TabIndex = 11;
            buttonGetToken.Text = "Get Access Token";
            buttonGetToken.UseVisualStyleBackColor = true;
            buttonGetToken.Click += buttonGetToken_Click;
            // 
            // menuStrip1
            // 
            menuStrip1.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, toolsToolStripMenuItem });
            menuStrip1.Location = new Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new Size(698, 24);
            menuStrip1.TabIndex = 20;
            menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { menuOpen, menuSave, toolStripSeparator1, menuExit });
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new Size(37, 20);
            fileToolStripMenuItem.Text = "&File";
            // 
            // menuOpen
            // 
            menuOpen.Name = "menuOpen";
            menuOpen.Size = new Size(152, 22);
            menuOpen.Text = "Open";
            menuOpen.Click += menuOpen_Click;
            // 
            // menuSave
            // 
            menuSave.Name = "menuSave";
            menuSave.Size = new Size(152, 22);
            menuSave.Text = "Save As";
            menuSave.Click += menuSave_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(149, 6);
            // 
            // menuExit
            // 
            menuExit.Name = "menuExit";
            menuExit.Size = new Size(152, 22);
            menuExit.Text = "&Exit";
            menuExit.Click += menuExit_Click;
            // 
            // toolsToolStripMenuItem
            // 
            toolsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { menuOpenAuthoriseLink });
            toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            toolsToolStripMenuItem.Size = new Size(47, 20);
            toolsToolStripMenuItem.Text = "Tools";
            // 
            // menuOpenAuthoriseLink
            // 
            menuOpenAuthoriseLink.Name = "menuOpenAuthoriseLink";
            menuOpenAuthoriseLink.Size = new Size(267, 22);
            menuOpenAuthoriseLink.Text = "Open Authorise Link in New Browser";
            menuOpenAuthoriseLink.Click += menuOpenAuthoriseLink_Click;
            // 
            // textScope
            // 
            textScope.Location = new Point(110, 301);
            textScope.Name = "textScope";
            textScope.Size = new Size(562, 20);
            textScope.TabIndex = 7;
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new Point(26, 304);
            label10.Name = "label10";
            label10.Size = new Size(38, 13);
            label10.TabIndex = 21;
            label10.Text = "Scope";
            // 
            // OAuth2Connection
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(698, 545);
            Controls.Add(textScope);
            Controls.Add(label10);
            Controls.Add(buttonGetToken);
            Controls.Add(textCode);
            Controls.Add(label9);
            Controls.Add(textGrantType);
            Controls.Add(label8);
            Controls.Add(buttonGetCode);
            Controls.Add(textState);
            Controls.Add(label7);
            Controls.Add(textRedirectUrl);
            Controls.Add(label6);
            Controls.Add(textResource);
            Controls.Add(label5);
            Controls.Add(textClientSecret);
            Controls.Add(label4);
            Controls.Add(textClientId);
            Controls.Add(label3);
            Controls.Add(textTokenUrl);
            Controls.Add(label2);
            Controls.Add(textAuthoriseUrl);
            Controls.Add(label1);
            Controls.Add(menuStrip1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MainMenuStrip = menuStrip1;
            Name = "OAuth2Connection";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Configure OAuth2 Connection";
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
