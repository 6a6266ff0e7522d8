/*
 * Presents an OData reader's settings in a property grid. Each property forwards its get and set
 * straight to the wrapped ODataReader, so edits change the reader's own state, and the reader
 * reference is the only state this class holds. Attributes group the properties under
 * Authentication and Connection and attach custom editors or a converter. Username, Password and
 * Domain are hidden from the grid. ServiceUrl is normalized to end with a slash on write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.OData.TypeConverters;
using Belverel.DataSync.Providers.OData.TypeEditors;
using Belverel.DataSync.Providers.Odbc;

namespace Belverel.DataSync.Providers.OData
{
    internal class ConnectionProperties
    {
        /// <summary>
        /// Set once by the constructor; every property reads and writes through this reader.
        /// </summary>
        private readonly ODataReader _reader;

        /// <summary>
        /// Read-only in the grid: it shows the reader's Username, and changes go through the
        /// attached credentials editor rather than a setter.
        /// </summary>
        [Category("Authentication")]
        [Description("The Network credentials to use to connect to OData Service.")]
        [Editor(typeof(CredentialsTypeEditor), typeof(UITypeEditor))]
        public string Credentials { get { return _reader.Username; } }

        [Category("Authentication")]
        [Description("The authentication mode to connect to the OData Feed.")]
        public AuthenticationMode AuthenticationMode { get { return _reader.AuthenticationMode; } set { _reader.AuthenticationMode = value; } }

        [Category("Connection")]
        [Description("Url to the OData Service.")]
        [Editor(typeof(TextEditTypeEditor), typeof(UITypeEditor))]
        public string ServiceUrl
        {
            get { return _reader.ServiceUrl; }
            // FixPath runs before storing, so the reader always receives a URL ending in "/".
            set { _reader.ServiceUrl = FixPath(value); }
        }

        [Category("Connection")]
        [Description("Additional Query Command sent to the OData Service.")]
        [Editor(typeof(TextEditTypeEditor), typeof(UITypeEditor))]
        public string ServiceCommand
        {
            get { return _reader.ServiceCommand; }
            set { _reader.ServiceCommand = value; }
        }

        [Category("Connection")]
        [Description("The Entity in the Service to Return.")]
        [TypeConverter(typeof(EntityTypeConverter))]
        public string Entity
        {
            get { return _reader.Entity; }
            set { _reader.Entity = value; }
        }

        /// <summary>
        /// Hidden from the grid but still settable in code; presumably the credentials editor fills
        /// these three values.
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

        [Browsable(false)]
        public string Domain
        {
            get { return _reader.Domain; }
            set { _reader.Domain = value; }
        }

        [Category("Connection")]
        [Description("OData Service HTTP Request Timeout.")]
        public TimeSpan Timeout
        {
            get { return _reader.Timeout; }
            set { _reader.Timeout = value; }
        }

        [Category("Connection")]
        [Description("Version of OData that the Server Supports.")]
        public ODataVersion ServerVersion
        {
            get { return _reader.ServerVersion; }
            set { _reader.ServerVersion = value; }
        }

        [Category("Connection")]
        [Description("Http Headers to add to the request.")]
        [Editor(typeof(ODataHttpHeaderTypeEditor), typeof(UITypeEditor))]
        public List<ODataHttpHeader> HttpHeaders
        {
            get { return _reader.HttpHeaders; }
            // Replaces the reader's list reference; it does not copy the items.
            set { _reader.HttpHeaders = value; }
        }

        public ConnectionProperties(ODataReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Returns the same reader instance passed to the constructor, so it carries all the edits
        /// made through this object.
        /// </summary>
        internal IDataSourceReader GetReader()
        {
            return _reader;
        }

        private string FixPath(string value)
        {
            if (value.EndsWith("/", StringComparison.Ordinal))
            {
                return value;
            }

            return value + "/";
        }
    }
}
