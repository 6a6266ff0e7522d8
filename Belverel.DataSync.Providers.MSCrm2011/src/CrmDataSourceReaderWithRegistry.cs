/*
 * Exposes the settings of an MSCrmDataSourceReader as a flat set of properties that a property
 * grid can show and edit. Every property reads and writes straight through to the wrapped reader
 * held in _reader, or to its Configuration, so the view keeps no state of its own and an edit
 * takes effect on the reader at once. The System.ComponentModel attributes decide how each setting
 * is grouped, described, hidden, locked or edited in the grid.
 */
using System;
using System.ComponentModel;
using Belverel.DataSync.Providers.UI.TypeEditors;
using Belverel.DataSync.Providers.MSCrm2011.TypeConverters;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    public class CrmDataSourceReaderWithRegistry : DataReaderRegistryView<MSCrmDataSourceReader>
    {
        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public String RegistryKey
        {
            // Key choosing the Connection Library entry; it is passed to the reader as is.
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }

        /// <summary>
        /// ReadOnly(true) only stops editing in the grid; code can still call the setter.
        /// </summary>
        [Category("Authentication"), Description("The credentials to use to connect to Dynamics 365"), ReadOnly(true)]
        public string Username
        {
            // Goes through _reader.Configuration, so a null Configuration makes both get and set
            // throw a NullReferenceException.
            get { return _reader.Configuration.Username; }
            set { _reader.Configuration.Username = value; }
        }

        [Category("Authentication"), Description("The Oauth ClientId used to connect to Dynamics 365"), ReadOnly(true)]
        public string ClientId
        {
            get { return _reader.Configuration.ClientId; }
            set { _reader.Configuration.ClientId = value; }
        }
        
        [Category("Connection"), Description("URL to the Dynamics 365 Organisation SOAP/WCF Service"), ReadOnly(true)]
        public string OrganisationServiceUrl
        {
            get { return _reader.OrganisationServiceUrl; }
            set { _reader.OrganisationServiceUrl = value; }
        }
        
        [Category("Connection"), Description("Dynamics 365 Authentication Provider Scheme to use"), ReadOnly(true)]
        public MsCrmAuthProvider CrmAuthenticationProvider
        {
            get { return _reader.CrmAuthenticationProvider; }
            set { _reader.CrmAuthenticationProvider = value; }
        }
        
        /// <summary>
        /// The grid uses EntityTypeConverter to convert and offer values for this text setting
        /// instead of plain string handling.
        /// </summary>
        [Category("Connection"), Description("Dynamics 365 Entity Name"), ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.Entity"), TypeConverter(typeof(EntityTypeConverter))]
        public String Entity 
        {
            get { return _reader.Entity; }
            set { _reader.Entity = value; }
        }

        [Category("Connection"), Description("Bypass Plugin Execution on Write")]
        public Boolean BypassPluginExecution 
        {
            get { return _reader.BypassPluginExecution; }
            set { _reader.BypassPluginExecution = value; }
        }

        [Category("Connection"), Description("Enable Cookies on Write, False=Auto only when Threads > 1 and No. Batches > 10")]
        public Boolean EnableAffinityCookie
        {
            get { return _reader.EnableAffinityCookie; }
            set { _reader.EnableAffinityCookie = value; }
        }

        /// <summary>
        /// The value is handed to the reader unchanged; nothing in this view holds it to the limit
        /// named in the description.
        /// </summary>
        [Category("Connection"), Description("Number of records to return in each request max 5000.")]
        public Int32 PageSize
        {
            get { return _reader.PageSize; }
            set { _reader.PageSize = value; }
        }

        [Category("Connection"), Description("Dynamics Service HTTP Request Timeout")]
        public TimeSpan Timeout
        {
            get { return _reader.Timeout; }
            set { _reader.Timeout = value; }
        }

        [Category("Connection"), Description("Entity ID Column Name"), ReadOnly(true)]
        public String EntityID
        {
            get { return _reader.EntityID; }
            set { _reader.EntityID = value; }
        }

        /// <summary>
        /// MultiLineEditor lets a long filter be typed over several lines instead of in the
        /// single-line grid cell.
        /// </summary>
        [Category("Connection"), Description("Filter Expression to Apply to FetchXML expression."), Editor(typeof(MultiLineEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public String FetchXmlFilterExpression
        {
            get { return _reader.FetchXmlFilterExpression; }
            set { _reader.FetchXmlFilterExpression = value; }
        }

        /// <summary>
        /// The grid's default enum handling lists every DateTimeKind value, Unspecified included,
        /// not only Utc and Local.
        /// </summary>
        [Category("Connection"), Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling
        {
            get { return _reader.DateTimeHandling; }
            set { _reader.DateTimeHandling = value; }
        }

        [Category("Connection"), Description("Number of updates to send to server in each request.")]
        public Int32 UpdateBatchSize
        {
            get { return _reader.UpdateBatchSize; }
            set { _reader.UpdateBatchSize = value; }
        }

        /// <summary>
        /// ThreadTypeConverter sets how the count is shown and parsed in the grid.
        /// </summary>
        [Category("Connection"), Description("Maximum parallel requests sent to Dynamics 365"), TypeConverter(typeof(ThreadTypeConverter))]
        public Int32 ThreadCount
        {
            get { return _reader.ThreadCount; }
            set { _reader.ThreadCount = value; }
        }

        /// <summary>
        /// Hidden from the grid but public to code; because its members are assigned in place
        /// above, it is a class, so callers get the reader's own object, not a copy.
        /// </summary>
        [Browsable(false)]
        public Configuration Configuration
        {
            get { return _reader.Configuration; }
        }

        /// <summary>
        /// Hidden from the grid and has no setter; it hands out the reader's current connection.
        /// </summary>
        [Browsable(false)]
        public MsCrmConnection Connection
        {
            get { return _reader.Connection; }
        }

        #region Options Tab

        /// <summary>
        /// Sits in the Options region but is shown under the Connection category, since the grid
        /// groups by Category.
        /// </summary>
        [Category("Connection"), Description("Output the Request Data to the Log.")]
        public Boolean OnErrorOutputRequestDetails
        {
            get { return _reader.OnErrorOutputRequestDetails; }
            set { _reader.OnErrorOutputRequestDetails = value; }
        }

        #endregion

        /// <summary>
        /// Does nothing but pass the reader to the base constructor.
        /// </summary>
        public CrmDataSourceReaderWithRegistry(MSCrmDataSourceReader reader): base(reader)
        {

        }
    }
}
