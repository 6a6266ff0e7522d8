/*
 * Presents an ActiveDirectoryDataSourceReader for editing in a property grid by forwarding each
 * property's get and set to the wrapped _reader. The attributes only set how the grid groups,
 * labels, describes and edits each value. Values are read from and written to the reader at the
 * moment the grid asks, so nothing is copied or cached here.
 */
using Belverel.DataSync.Providers.UI.TypeEditors;
using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.ActiveDirectory
{
    public class ActiveDirectoryDataSourceReaderWithRegistry : DataReaderRegistryView<ActiveDirectoryDataSourceReader>
    {
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey 
        { 
            get => _reader.RegistryKey;
            set => _reader.RegistryKey = value;
        }

        /// <summary>
        /// ReadOnly(true) only stops editing in the grid; the setter still forwards to the reader
        /// when called from code. The same holds for LDAPPath and UseSecureSocketsLayer.
        /// </summary>
        [Category("Connection")]
        [ReadOnly(true)]
        public string Username 
        {
            get => _reader.Username;
            set => _reader.Username = value;
        }

        [Category("Connection")]
        [Description("The Url used to connect to your Active Directory.")]
        [ReadOnly(true)]
        public string LDAPPath 
        {
            get => _reader.LDAPPath;
            set => _reader.LDAPPath = value;
        }

        [Category("Connection")]
        [Description("The Root Url used to connect to your Active Directory.")]
        public string LDAPRootPath
        {
            // Derived from LDAPPath on every read, so it follows any change to the reader's path.
            // Having no setter also makes it read-only in the grid.
            get { return ActiveDirectoryHelper.GetRootLdapPath(LDAPPath); }
        }

        [Category("Settings")]
        [Description("The Filter Expression used when returning objects from your Active Directory.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string LDAPFilter 
        {
            get => _reader.LDAPFilter;
            set => _reader.LDAPFilter = value;
        }

        [Category("Settings")]
        [Description("The Page Size Limit used when returning objects from your Active Directory.")]
        public int PageSize 
        {
            get => _reader.PageSize;
            set => _reader.PageSize = value;
        }

        [Category("Connection")]
        [Description("Connect with SSL/TLS.")]
        [ReadOnly(true)]
        public bool UseSecureSocketsLayer 
        {
            get => _reader.UseSecureSocketsLayer;
            set => _reader.UseSecureSocketsLayer = value;
        }

        [Category("Settings")]
        [Description("The Attributes to return from the Active Directory.")]
        public DefaultAttributeInfo Attributes
        {
            get => _reader.Attributes;
            set => _reader.Attributes = value;
        }

        [Category("Connection.Writer")]
        [Description("The Active Directory Schema Type to Create when adding new items.")]
        public string SchemaClassName 
        {
            get => _reader.SchemaClassName;
            set => _reader.SchemaClassName = value;
        }

        [Category("Connection.Writer")]
        [Description("If user account is created and a password is set then set the flag in Active Directory to require the user to change their password at next logon.")]
        public bool OnCreateChangePasswordNextLogon
        {
            get => _reader.OnCreateChangePasswordNextLogon;
            set => _reader.OnCreateChangePasswordNextLogon = value;
        }

        /// <summary>
        /// The reader is handed to the base class, which supplies the _reader field that every
        /// property above reads and writes.
        /// </summary>
        public ActiveDirectoryDataSourceReaderWithRegistry(ActiveDirectoryDataSourceReader reader) : base(reader)
        {
        }
    }
}
