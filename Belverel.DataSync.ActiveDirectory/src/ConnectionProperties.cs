/*
 * Adapters that present a reader's connection settings in a property grid. Most properties forward
 * straight to the wrapped reader, so an edit in the grid changes the reader at once. The category,
 * description, editor and converter attributes shape how the grid shows each property.
 * Browsable(false) keeps the user name, password and schema class out of view while leaving them
 * reachable from code.
 */
using System;
using System.ComponentModel;
using Belverel.DataSync.ActiveDirectory.TypeConverters;
using Belverel.DataSync.ActiveDirectory.TypeEditors;

namespace Belverel.DataSync.ActiveDirectory
{
    internal class ConnectionProperties
    {
        private readonly ActiveDirectoryDataSourceReader _reader;

        /// <summary>
        /// Reading it shows the reader's user name. The setter discards whatever it is given, so
        /// typing in the grid does not change this value.
        /// </summary>
        [Category("Connection"), Description("The credentials to use to connect to your Active Directory."), Editor(typeof(CredentialsTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Credentials { get { return _reader.Username; } set { } }

        [Category("Connection"), Description("The Url used to connect to your Active Directory.")]
        public string LDAPPath { get { return _reader.LDAPPath; } set { _reader.LDAPPath = value; } }

        [Category("Connection"), Description("Connect with SSL/TLS.")]
        public bool UseSecureSocketsLayer { get { return _reader.UseSecureSocketsLayer; } set { _reader.UseSecureSocketsLayer = value; } }

        /// <summary>
        /// Unlike the other properties, this one is stored locally and not forwarded. It starts as
        /// the name of the reader's attribute collection, and setting it leaves the reader
        /// unchanged.
        /// </summary>
        [Category("Attributes"), Description("The Default Attribute Collection to Load."), TypeConverter(typeof(DefaultAttributeConverter))]
        public string DefaultAttributes { get; set; }

        [Browsable(false)]
        public string SchemaClassName { get { return _reader.SchemaClassName; } set { _reader.SchemaClassName = value; } }

        [Browsable(false)]
        public string Username { get { return _reader.Username; } set { _reader.Username = value; } }

        [Browsable(false)]
        public string Password { get { return _reader.Password; } set { _reader.Password = value; } }

        /// <summary>
        /// reader and its Attributes must both be non-null, since both are read here.
        /// </summary>
        public ConnectionProperties(ActiveDirectoryDataSourceReader reader)
        {
            _reader = reader;
            DefaultAttributes = _reader.Attributes.Name;
        }
    }

    /// <summary>
    /// The group-member variant exposes an LDAP filter instead of default attributes and a schema
    /// class. Its constructor only stores the reader, so a null reader fails on the first property
    /// access rather than here.
    /// </summary>
    internal class ConnectionPropertiesGroupMember
    {
        private readonly ActiveDirectoryGroupMemberDataSourceReader _reader;

        [Category("Connection"), Description("The credentials to use to connect to your Active Directory."), Editor(typeof(CredentialsTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Credentials { get { return _reader.Username; } set { } }

        [Category("Connection"), Description("The Url used to connect to your Active Directory.")]
        public string LDAPPath { get { return _reader.LDAPPath; } set { _reader.LDAPPath = value; } }

        [Category("Connection"), Description("Connect with SSL/TLS.")]
        public bool UseSecureSocketsLayer { get { return _reader.UseSecureSocketsLayer; } set { _reader.UseSecureSocketsLayer = value; } }

        [Category("Settings"), Description("The Filter Expression used when returning objects from your Active Directory.")]
        public string LDAPFilter { get { return _reader.LDAPFilter; } set { _reader.LDAPFilter = value; } }

        [Browsable(false)]
        public string Username { get { return _reader.Username; } set { _reader.Username = value; } }

        [Browsable(false)]
        public string Password { get { return _reader.Password; } set { _reader.Password = value; } }

        public ConnectionPropertiesGroupMember(ActiveDirectoryGroupMemberDataSourceReader reader)
        {
            _reader = reader;
        }
    }
}
