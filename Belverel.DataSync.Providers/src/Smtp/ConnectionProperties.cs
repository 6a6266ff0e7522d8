/*
 * Exposes the settings of an SMTP data source reader as attributed properties, with Category,
 * Description, Editor and Browsable attributes from System.ComponentModel that a property grid can
 * use. Every property reads or writes straight through to the wrapped reader, so this class holds
 * no copy of any value.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Text.TypeEditors;

namespace Belverel.DataSync.Providers.Smtp
{
    class ConnectionProperties
    {
        /// <summary>
        /// The single shared reader behind every property, so an edit made through this object is
        /// already applied to that reader.
        /// </summary>
        private readonly SmtpDataSourceReader _reader;

        [Category("SMTP Server")]
        [Description("SMTP Server Address")]
        public string Server
        {
            get { return _reader.Server; }
            set { _reader.Server = value; }
        }

        [Category("SMTP Server")]
        [Description("SMTP Server Port Number")]
        public int Port
        {
            get { return _reader.Port; }
            set { _reader.Port = value; }
        }

        [Category("SMTP Server")]
        [Description("SMTP Server Uses SSL")]
        public bool UseSSL
        {
            get { return _reader.UseSSL; }
            set { _reader.UseSSL = value; }
        }

        /// <summary>
        /// Only has a getter, which returns the username for display, and the Editor attribute
        /// attaches CredentialsTypeEditor for editing.
        /// </summary>
        [Category("Authentication")]
        [Description("The Credentials to Connect to Text File if hosted on Internet.")]
        [Editor(typeof(CredentialsTypeEditor), typeof(UITypeEditor))]
        public string Credentials
        {
            get { return _reader.Username; }
        }

        /// <summary>
        /// Hidden from the grid by Browsable(false) but still settable from code.
        /// </summary>
        [Browsable(false)]
        public string Username
        {
            get { return _reader.Username; }
            set { _reader.Username = value; }
        }

        [Browsable(false)]
        public string Password
        {
            get { return _reader.Password; }
            set { _reader.Password = value; }
        }

        public ConnectionProperties(SmtpDataSourceReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Returns the same reader instance the properties write to, typed as IDataSourceReader.
        /// </summary>
        internal IDataSourceReader GetReader()
        {
            return _reader;
        }
    }
}
