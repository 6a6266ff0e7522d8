/*
 * Exposes the settings of an Active Directory user reader as annotated properties, so that a
 * designer property grid can show and edit them grouped by category. Most properties read and
 * write straight through to the reader held in _reader, so an edit in the grid changes that
 * reader. The attributes set each property's grouping, label and read-only display, and choose the
 * editor or converter the grid uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Belverel.DataSync.ADProvider.Properties;
using Belverel.DataSync.ADProvider.TypeConverters;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync.ADProvider
{
    /// <summary>
    /// Specialises the registry view for the user data source reader type.
    /// </summary>
    public class ActiveDirectoryUsersReaderWithRegistry : DataReaderRegistryView<ActiveDirectoryUsersDataSourceReader>
    {
        [Category("Connection.Library"),
        Description("Key Name of the Item in the Connection Library"),
        DisplayName("Key")]
        public string RegistryKey
        {
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }
        
        /// <summary>
        /// ReadOnly only stops editing in the property grid; the setter still passes values
        /// assigned from code on to the reader.
        /// </summary>
        [Category("Connection"),
        ReadOnly(true)]
        public string Username
        {
            get { return _reader.Username; }
            set { _reader.Username = value; }
        }
        
        [Category("Connection"),
        Description("The Url used to connect to your Active Directory."),
        ReadOnly(true)]
        public string LDAPPath
        {
            get { return _reader.LDAPPath; }
            set { _reader.LDAPPath = value; }
        }
        
        [Category("Connection"),
        Description("Connect with SSL/TLS."),
        ReadOnly(true)]
        public bool UseSecureSocketsLayer { get; set; }

        /// <summary>
        /// The multi-line editor lets a long filter expression be typed across several lines in the
        /// grid.
        /// </summary>
        [Category("Settings"),
         Description("The Filter Expression used when returning objects from your Active Directory."),
         Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string LDAPFilter
        {
            get { return _reader.LDAPFilter; }
            set { _reader.LDAPFilter = value; }
        }

        /// <summary>
        /// The grid edits this list through ADPropertyEditor instead of its default collection
        /// editor.
        /// </summary>
        [Category("Settings"),
        Description("The Properties to return from the Active Directory."),
         Editor(typeof (ADPropertyEditor), typeof (UITypeEditor))]
        public List<ADProperty> Properties
        {
            get { return _reader.Properties; }
            set { _reader.Properties = value; }
        }

        /// <summary>
        /// The grid shows and converts this string through SchemaTypeConverter.
        /// </summary>
        [Category("Connection.Writer"),
        Description("The Active Directory Schema Type to Create when adding new items."),
        TypeConverterAttribute(typeof(SchemaTypeConverter))]
        public string SchemaClassName
        {
            get { return _reader.SchemaClassName; }
            set { _reader.SchemaClassName = value; }
        }

        [Category("Connection.Writer"),
        Description("The Name Format to use when Creating new items in Active Directory.")]
        public string SchemaItemFormat
        {
            get { return _reader.SchemaItemFormat; }
            set { _reader.SchemaItemFormat = value; }
        }

        [Category("Settings")]
        [Description("The number of Items to return in each request (Max 1000).")]
        public int PageSize { 
            get => _reader.PageSize;
            set => _reader.PageSize = value;
        }
        
        /// <summary>
        /// The reader given here is passed to the base view, and this class does no other setup.
        /// </summary>
        public ActiveDirectoryUsersReaderWithRegistry(ActiveDirectoryUsersDataSourceReader reader) : base(reader)
        {
        }
    }
}
