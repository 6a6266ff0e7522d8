/*
 * A WinForms user control for editing Salesforce connection settings. Setup copies the current
 * values from ConnectionProperties into the controls and then hooks change events, so every later
 * edit is written back at once through UpdateModel. Opening the object drop-down fetches object
 * names from the reader behind the properties. The authorise button starts the OAuth flow on those
 * same properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Salesforce
{
    internal partial class ConnectionInterface : UserControl
    {
        private ConnectionProperties Properties { get; }

        public ConnectionInterface()
        {
            InitializeComponent();
            Setup();
        }

        public ConnectionInterface(ConnectionProperties properties)
        {
            InitializeComponent();
            Properties = properties;
            Setup();
        }
        
        /// <summary>
        /// The controls are filled before the handlers are attached, so loading the saved values
        /// does not fire UpdateModel and write them straight back.
        /// </summary>
        public void Setup()
        {
            textConsumerKey.Text = Properties.ConsumerKey;
            textConsumerSecret.Text = Properties.ConsumerSecret;
            listObjects.Text = Properties.ObjectName;
            checkIsSandBoxUser.Checked = Properties.IsSandboxUser;
            textRedirectPort.Text = Properties.RedirectPort.ToString();

            textConsumerKey.TextChanged += (sender, e) => UpdateModel();
            textConsumerSecret.TextChanged += (sender, e) => UpdateModel();
            checkIsSandBoxUser.CheckedChanged += (sender, e) => UpdateModel();
            listObjects.TextChanged += (sender, e) => UpdateModel();
            textRedirectPort.TextChanged += (sender, e) => UpdateModel();
            
            listObjects.DropDown += ListObjects_DropDown;
        }

        /// <summary>
        /// The list is cleared on every open and stays empty until both key and secret are set.
        /// Names come from Cache.GetCacheItem, keyed by a fixed prefix plus the consumer key, with
        /// the reader call as the factory. They are sorted alphabetically before being shown.
        /// </summary>
        private void ListObjects_DropDown(object sender, EventArgs e)
        {
            listObjects.Items.Clear();

            if (string.IsNullOrEmpty(Properties.ConsumerKey) || string.IsNullOrEmpty(Properties.ConsumerSecret))
                return;

            Cursor = Cursors.WaitCursor;
            try
            {
                var reader = Properties.GetReader();
                var objectNames = Cache.GetCacheItem("Salesforce.SalesforceObjectTypeConverter." + reader.ConsumerKey, () =>
                {
                    return reader.GetObjectNames();
                });

                if (objectNames != null)
                    listObjects.Items.AddRange(objectNames.OrderBy(p => p).ToArray());

            }
            finally
            {
                // Runs even if the reader throws, so the wait cursor never stays on.
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Every handler rewrites all five settings, not just the one that changed.
        /// </summary>
        private void UpdateModel()
        {
            Properties.ConsumerKey = textConsumerKey.Text;
            Properties.ConsumerSecret = textConsumerSecret.Text;
            Properties.IsSandboxUser = checkIsSandBoxUser.Checked;
            // Text that does not parse, such as "80a" or an empty box, leaves the previous
            // RedirectPort in place.
            if (int.TryParse(textRedirectPort.Text, out var port))
                Properties.RedirectPort = port;
            Properties.ObjectName = listObjects.Text;
        }

        private void buttonAuthorize_Click(object sender, EventArgs e)
        {
            Properties.BeginOAuthAuthorize();
        }
    }
}
