/*
 * Exposes a chosen set of a FetchXML data-source reader's settings as designer-visible properties,
 * grouped and described with component-model attributes for a property grid. Every property reads
 * and writes straight through to _reader or its Configuration, so this view keeps no state of its
 * own and each change lands on the reader at once.
 */
using Belverel.DataSync.Providers.MSCrm2011.TypeEditors;
using System;
using System.ComponentModel;
using Microsoft.Xrm.Sdk;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    public class MSCrmFetchXmlDataSourceReaderWithRegistry : DataReaderRegistryView<MSCrmFetchXmlDataSourceReader>
    {
        /// <summary>
        /// The key that selects an entry in the connection library; setting it only stores the
        /// value on the reader, and nothing here loads the entry.
        /// </summary>
        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey
        {
	        get => _reader.RegistryKey;
	        set => _reader.RegistryKey = value;
        }

        /// <summary>
        /// ReadOnly(true) only stops editing in the property grid; the setter still writes the
        /// reader's Configuration when called from code.
        /// </summary>
        [Category("Authentication"), Description("The credentials to use to connect to Dynamics 365"), ReadOnly(true)]
        public string Username
        {
            // Reads through Configuration, so a reader whose Configuration is null throws here
            // rather than returning null.
            get => _reader.Configuration.Username;
	        set => _reader.Configuration.Username = value;
        }

        [Category("Authentication"), Description("The Oauth ClientId used to connect to Dynamics 365"), ReadOnly(true)]
        public string ClientId
        {
            get => _reader.Configuration.ClientId;
	        set => _reader.Configuration.ClientId = value;
        }
        
        [Category("Connection"), Description("URL to the Dynamics 365 Organisation SOAP/WCF Service"), ReadOnly(true)]
        public string OrganisationServiceUrl
        {
	        get => _reader.OrganisationServiceUrl;
	        set => _reader.OrganisationServiceUrl = value;
        }

        [Category("Connection"), Description("Dynamics 365 Authentication Provider Scheme to use"), ReadOnly(true)]
        public MsCrmAuthProvider CrmAuthenticationProvider
        {
	        get => _reader.CrmAuthenticationProvider;
	        set => _reader.CrmAuthenticationProvider = value;
        }

        /// <summary>
        /// The value is passed on unchecked; this wrapper applies no upper limit of its own.
        /// </summary>
        [Category("Connection"), Description("Number of records to return in each request max 5000.")]
        public int PageSize
        {
	        get => _reader.PageSize;
	        set => _reader.PageSize = value;
        }

        [Category("Connection"), Description("Dynamics Service HTTP Request Timeout")]
        public TimeSpan Timeout
        {
	        get => _reader.Timeout;
	        set => _reader.Timeout = value;
        }

        /// <summary>
        /// The Editor attribute gives the grid a multi-line text box for the query instead of a
        /// single-line field.
        /// </summary>
        [Category("Connection"), Description("FetchXML Query."), Editor(typeof(Belverel.DataSync.Providers.UI.TypeEditors.MultiLineEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string FetchXml
        {
	        get => _reader.FetchXml;
	        set => _reader.FetchXml = value;
        }

        [Category("Connection"), Description("Name of a Saved Query. Overrides the FetchXML option.")]
        public string SavedQuery
        {
            get => _reader.SavedQuery;
	        set => _reader.SavedQuery = value;
        }
        
        [Category("Connection"), Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling
        {
	        get => _reader.DateTimeHandling;
	        set => _reader.DateTimeHandling = value;
        }

        /// <summary>
        /// Hidden from the grid with Browsable(false) but still reachable from code.
        /// </summary>
        [Browsable(false)]
        public Configuration Configuration => _reader.Configuration;

        [Browsable(false)]
        public MsCrmConnection Connection => _reader.Connection;

        public MSCrmFetchXmlDataSourceReaderWithRegistry(MSCrmFetchXmlDataSourceReader reader) : base(reader)
        {
        }
    }
}
