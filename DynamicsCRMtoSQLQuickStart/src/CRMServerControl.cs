/*
 * A WinForms control that collects the settings for connecting to a CRM server: URL,
 * authentication provider, organisation name, username and password. Its public properties read
 * the child controls each time they are called. The URL and organisation name are recomputed from
 * the raw text in the server box on every read. SetUp fills the authentication list and subscribes
 * to URL edits so the provider and organisation box follow the typed address. It needs
 * InitializeComponent to have created the child controls first.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace DynamicsCRMtoSQLQuickStart
{
    public partial class CRMServerControl : UserControl
    {
        /// <summary>
        /// Order matters: index 1 is the initial choice and the one picked for online hosts, and
        /// index 0 is picked for any other URL. Reordering this array changes both defaults.
        /// </summary>
        private readonly string[] _authenticationTypeListNames = new[] { "ManagedDomain", "Federated", "Live" };

        public string CRMServerUrl { get { return ParseCRMServerUrl(); } }
        public string CRMAuthenticationProvider { get { return listAuthenticationList.Text; } }
        /// <summary>
        /// This is derived from the server box, not read from textOrgainisation, so typing into the
        /// organisation box does not change this value.
        /// </summary>
        public string CRMOrganisationName { get { return CRMOrganisation(); } }
        public string CRMUsername { get { return textUserName.Text; } }
        public string CRMPassword { get { return textPassword.Text; } }

        public CRMServerControl()
        {
            InitializeComponent();
            SetUp();
        }

        public void SetUp()
        {
            listAuthenticationList.Items.Clear();
            listAuthenticationList.Items.AddRange(_authenticationTypeListNames);
            listAuthenticationList.SelectedIndex = 1;
            // Every edit of the URL box overwrites the authentication choice and the organisation
            // box, so values chosen by hand are lost if the URL is edited afterwards.
            textCRMServerName.TextChanged += (sender, args) =>
            {
                if (IsCRMOnline())
                    listAuthenticationList.Text = _authenticationTypeListNames[1];
                else
                    listAuthenticationList.Text = _authenticationTypeListNames[0];
                textOrgainisation.Text = CRMOrganisation();
            };
        }

        private bool IsCRMOnline()
        {
            // The check runs on the normalised URL, so a non-default port (which appends ":port")
            // makes an online host read as on-premises.
            return ParseCRMServerUrl() != null && ParseCRMServerUrl().EndsWith("dynamics.com");
        }

        private string ParseCRMServerUrl()
        {
            if (!String.IsNullOrEmpty(textCRMServerName.Text))
            {
                try
                {
                    var url = new Uri(textCRMServerName.Text);
                    var b = new StringBuilder();
                    b.AppendFormat("{0}://", url.Scheme);
                    var host = url.Host.Split('.');
                    if (url.HostNameType == UriHostNameType.Dns && host.Length == 4)
                        b.AppendFormat("{0}.{1}.{2}", host[1], host[2], host[3]);
                    else
                        b.Append(url.Host);
                    if (!url.IsDefaultPort)
                        b.AppendFormat(":{0}", url.Port);
                    return b.ToString();
                }
                catch (UriFormatException)
                {
                }
            }
            // Null is returned for empty text and for text the Uri constructor rejects, such as a
            // relative address.
            return null;
        }

        private string CRMOrganisation()
        {
            if (!String.IsNullOrEmpty(textCRMServerName.Text))
            {
                try
                {
                    var url = new Uri(textCRMServerName.Text);
                    var host = url.Host.Split('.');
                    if (url.HostNameType == UriHostNameType.Dns && host.Length == 4)
                        return host[0];
                    var path = url.PathAndQuery.Split('/');
                    foreach (var p in path)
                    {
                        if (!String.IsNullOrEmpty(p))
                        {
                            return p;
                        }
                    }
                }
                catch (UriFormatException)
                {
                }
            }
            return null;
        }
    }
}
