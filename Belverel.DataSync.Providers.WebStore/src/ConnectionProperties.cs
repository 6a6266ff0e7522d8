/*
 * Adapts a WebStoreDataSourceReader for editing in a PropertyGrid. Every property reads and writes
 * straight through to the wrapped reader, so an edit in the grid changes that reader's state. In
 * the grid, only Credentials, Url and ListName are browsable. AuthenticationType, Username and
 * Password are hidden from the grid but still reach the same reader fields. Url and ListName carry
 * cache-setting names, and GetSchemaTables simply forwards to the reader.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.WebStore.TypeConverters;
using Belverel.DataSync.Providers.WebStore.TypeEditors;

namespace Belverel.DataSync.Providers.WebStore
{
    internal class ConnectionProperties
    {
        private readonly WebStoreDataSourceReader _reader;

        /// <summary>
        /// Stands in the grid for the hidden Username and Password pair, and its displayed text is
        /// the reader's username.
        /// </summary>
        [Category("Authentication")]
        [Description("The username used to connect to Belverel WorkStream.")]
        [Editor(typeof(CredentialsTypeEditor), typeof(UITypeEditor))]
        public string Credentials
        {
            get
            {
                return _reader.Username;
            }
            set
            {
                
            }
        }

        [Browsable(false)]
        public WebStoreAuthenticationType AuthenticationType
        {
            get { return _reader.AuthenticationType; }
            set { _reader.AuthenticationType = value; }
        }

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
        
        [Description("Belverel Web API Service URL")]
        [Category("Connection")]
        [ProviderCacheSetting(Name = "WebStoreDataSourceReader.Url")]
        public string Url
        {
            get { return _reader.Url; }
            // The value is trimmed by FixPath before it is stored, so the reader never keeps a
            // single trailing slash.
            set { _reader.Url = FixPath(value); }
        }

        [Description("Belverel List Name")]
        [Category("Connection")]
        [ProviderCacheSetting(Name = "WebStoreDataSourceReader.ListName")]
        [TypeConverter(typeof(ListTypeConverter))]
        public string ListName
        {
            get
            {
                return _reader.ListName;
            }
            set
            {
                _reader.ListName = value;
            }
        }

        /// <summary>
        /// All properties act on this reader instance, so it must be set before any property is
        /// read or written.
        /// </summary>
        public ConnectionProperties(WebStoreDataSourceReader reader)
        {
            _reader = reader;            
        }

        internal List<string> GetSchemaTables()
        {
            return _reader.GetSchemaTables();
        }

        /// <summary>
        /// Only one trailing slash is removed: "a/b/" becomes "a/b", "a//" becomes "a/", and a
        /// value without a trailing slash is returned unchanged.
        /// </summary>
        static string FixPath(string value)
        {
            return value.EndsWith("/", StringComparison.Ordinal) ? value.Substring(0, value.Length - 1) : value;
        }
    }
}
