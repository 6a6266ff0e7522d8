/*
 * Exposes the settings of a wrapped MSCrmManyToManyDataSourceReader as properties for a designer
 * property grid. Every getter and setter passes straight through to the inherited _reader, so this
 * class holds no state of its own and edits take effect on the reader at once. The attributes only
 * shape how the grid shows each value: Category groups it, Description gives its help text,
 * ReadOnly(true) stops editing in the grid without stopping code from calling the setter, and
 * Browsable(false) hides it.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.MSCrm2011.TypeConverters;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// Wraps the reader given to the constructor; the base type's generic argument ties _reader to
    /// MSCrmManyToManyDataSourceReader, so its members are used without casts.
    /// </summary>
    public class MSCrmManyToManyDataSourceReaderWithRegistry : DataReaderRegistryView<MSCrmManyToManyDataSourceReader>
    {
        /// <summary>
        /// Name of the entry in the connection library; read and written on the reader itself
        /// rather than on its Configuration.
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey 
        {
            get { return _reader.RegistryKey;
            }
            set
            {
                _reader.RegistryKey = value;
            }
        }

        /// <summary>
        /// Stored on the reader's Configuration object, not on the reader, so it is shared with
        /// whatever else holds that Configuration.
        /// </summary>
        [Category("Authentication")]
        [Description("The credentials to use to connect to Dynamics 365")]
        [ReadOnly(true)]
        public string Username
        {
            get { return _reader.Configuration.Username; }
            set { _reader.Configuration.Username = value; }
        }

        [Category("Authentication")]  
        [Description("The Oauth ClientId used to connect to Dynamics 365")]
        [ReadOnly(true)]
        public string ClientId
        {
            get { return _reader.Configuration.ClientId; }
            set { _reader.Configuration.ClientId = value; }
        }

        [Category("Connection")]
        [Description("URL to the Dynamics 365 Organisation SOAP/WCF Service")]
        [ReadOnly(true)]
        public string OrganisationServiceUrl
        {
            get { return _reader.OrganisationServiceUrl; }
            set { _reader.OrganisationServiceUrl = value; }
        }

        [Category("Connection")]
        [Description("Dynamics 365 Authentication Provider Scheme to use")]
        [ReadOnly(true)]
        public MsCrmAuthProvider CrmAuthenticationProvider
        {
            get { return _reader.CrmAuthenticationProvider; }
            set { _reader.CrmAuthenticationProvider = value; }
        }

        /// <summary>
        /// The type converter supplies the choices for this value in the grid; the writer later
        /// uses this name to fetch relationship metadata and to build each Relationship.
        /// </summary>
        [Category("Connection")]
        [Description("Relationship Name.")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceManyToManyReader2011.Relationship")]
        [TypeConverter(typeof(EntityManyToManyTypeConverter))]
        public string Relationship
        {
            get { return _reader.Relationship; }
            set { _reader.Relationship = value; }
        }

        /// <summary>
        /// The writer turns this value into the SDK EntityRole by matching its name
        /// case-insensitively, so its member names must exist in EntityRole.
        /// </summary>
        [Category("Connection")]
        [Description("Relationship Role Type.")]
        public MsCrmRelationshipRole RelationshipRole
        {
            get { return _reader.RelationshipRole; }
            set { _reader.RelationshipRole = value; }
        }

        /// <summary>
        /// No range check happens here; the value goes to the reader unchanged.
        /// </summary>
        [Category("Connection")]
        [Description("Number of records to return in each request max 5000.")]
        public int PageSize
        {
            get { return _reader.PageSize; }
            set { _reader.PageSize = value; }
        }

        [Category("Connection")]
        [Description("Dynamics Service HTTP Request Timeout")]
        public System.TimeSpan Timeout
        {
            get { return _reader.Timeout; }
            set { _reader.Timeout = value; }
        }

        /// <summary>
        /// Shown read-only in the grid; the setter still writes through to the reader.
        /// </summary>
        [Category("Connection")]
        [Description("Relationship ID Column Name")]
        [ReadOnly(true)]
        public string EntityID
        {
            get { return _reader.EntityID; }
            set { _reader.EntityID = value;}
        }

        /// <summary>
        /// The multi-line editor lets a filter span several lines in the grid.
        /// </summary>
        [Category("Connection")]
        [Description("Filter Expression to Apply to FetchXML expression.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string FetchXmlFilterExpression
        {
            get { return _reader.FetchXmlFilterExpression; }
            set { _reader.FetchXmlFilterExpression = value; }
        }

        /// <summary>
        /// The writer copies this into its batch size: above 1 it queues requests into one
        /// ExecuteMultipleRequest per chunk, otherwise it sends each request on its own.
        /// </summary>
        [Category("Connection")]
        [Description("Number of updates to send to server in each request.")]
        public int UpdateBatchSize
        {
            get { return _reader.UpdateBatchSize; }
            set { _reader.UpdateBatchSize = value; }
        }

        [Category("Connection")]
        [Description("DateTime Handling Utc or Local")]
        public System.DateTimeKind DateTimeHandling
        {
            get { return _reader.DateTimeHandling; }
            set { _reader.DateTimeHandling = value; }
        }

        /// <summary>
        /// Hidden from the grid; hands out the reader's Configuration object itself, so changes
        /// made through it reach the reader.
        /// </summary>
        [Browsable(false)]
        public Configuration Configuration { get { return _reader.Configuration; } }

        [Browsable(false)]
        public MsCrmConnection Connection { get { return _reader.Connection; } }

        /// <summary>
        /// Passes the reader to the base view; the properties above reach it through the inherited
        /// _reader.
        /// </summary>
        public MSCrmManyToManyDataSourceReaderWithRegistry(MSCrmManyToManyDataSourceReader reader) : base(reader)
        { }
    }
}
