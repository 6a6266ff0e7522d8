/*
 * Presents the connection settings of an ActiveDirectoryUsersDataSourceReader in a property grid.
 * Each property reads and writes straight through to the reader given to the constructor, so the
 * class holds no settings of its own and grid edits act on that reader at once.
 */
namespace Belverel.DataSync.ADProvider
{
    using System.ComponentModel;
    using System.Drawing.Design;

    class ConnectionProperties
    {
        private readonly ActiveDirectoryUsersDataSourceReader _reader;

        /// <summary>
        /// Shows the reader's Username, and the grid opens CredentialsTypeEditor to edit it.
        /// </summary>
        [Category("Connection")]
        [Description("The credentials to use to connect to your Active Directory.")]
        [Editor(typeof(CredentialsTypeEditor), typeof(UITypeEditor))]
        public string Credentials
        {
            get { return _reader.Username; }
            set { 
            }
        }

        [Category("Connection")]
        [Description("The Url used to connect to your Active Directory.")]
        public string LDAPPath
        {
            get { return _reader.LDAPPath; }
            set { _reader.LDAPPath = value; }
        }

        [Category("Connection")]
        [Description("Connect with SSL/TLS.")]
        public bool UseSecureSocketsLayer
        {
            get { return _reader.UseSecureSocketsLayer; }
            set { _reader.UseSecureSocketsLayer = value; }
        }

        [Category("Settings")]
        [Description("The Filter Expression used when returning objects from your Active Directory.")]
        public string LDAPFilter
        {
            get { return _reader.LDAPFilter; }
            set { _reader.LDAPFilter = value; }
        }

        /// <summary>
        /// Username and Password are hidden from the grid but still pass through to the reader when
        /// read or set from code.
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

        /// <summary>
        /// reader must be non-null, since every getter and setter except the Credentials setter
        /// dereferences it.
        /// </summary>
        public ConnectionProperties(ActiveDirectoryUsersDataSourceReader reader)
        {
            _reader = reader;
        }
    }
}
