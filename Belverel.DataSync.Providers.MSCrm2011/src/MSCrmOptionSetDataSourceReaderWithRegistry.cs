/*
 * Presents the option set reader's settings when it is bound to a connection library entry. Every
 * property get and set forwards to the wrapped reader, so there is no separate state to copy back.
 * The URL, authentication scheme, username and client id are marked read-only because they come
 * from the library, while the entity, list, option set, timeout and language settings stay
 * editable.
 */
using System.ComponentModel;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    public class MSCrmOptionSetDataSourceReaderWithRegistry : DataReaderRegistryView<MSCrmOptionSetDataSourceReader>
    {
        [DisplayName("Key")]
        [Description("Key Name of the Item in the Connection Library")]
        [Category("Connection.Library")]
        public string RegistryKey { get => _reader.RegistryKey; set => _reader.RegistryKey = value; }

        /// <summary>
        /// Read-only here, unlike on the reader itself, because the credentials belong to the
        /// library entry.
        /// </summary>
        [Category("Authentication")]
        [Description("The credentials to use to connect to Dynamics 365")]
        [ReadOnly(true)]
        public string Username { get => _reader.Configuration.Username; set => _reader.Configuration.Username = value; }

        [Category("Authentication")]
        [Description("The Oauth ClientId used to connect to Dynamics 365")]
        [ReadOnly(true)]
        public string ClientId { get => _reader.Configuration.ClientId; set => _reader.Configuration.ClientId = value; }

        [Category("Connection")]
        [Description("URL to the Dynamics 365 Organisation SOAP/WCF Service")]
        [ReadOnly(true)]
        public string OrganisationServiceUrl { get => _reader.OrganisationServiceUrl; set => _reader.OrganisationServiceUrl = value; }

        [Category("Connection")]
        [Description("Dynamics 365 Authentication Provider Scheme to use")]
        [ReadOnly(true)]
        public MsCrmAuthProvider CrmAuthenticationProvider { get => _reader.CrmAuthenticationProvider; set => _reader.CrmAuthenticationProvider = value; }

        /// <summary>
        /// Keeps the reader's converter and cache setting, so the entity choice works the same way
        /// as on the reader.
        /// </summary>
        [Category("Connection")]
        [Description("Dynamics 365 Entity Name")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.Entity")]
        [global::System.ComponentModel.TypeConverter(typeof(global::Belverel.DataSync.Providers.MSCrm2011.TypeConverters.EntityTypeConverter))]
        public string Entity { get => _reader.Entity; set => _reader.Entity = value; }

        [Category("Connection")]
        [Description("Dynamics 365 Entity OptionSet, Picklist, State or Status List Name.")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.Entity.OptionSet")]
        [global::System.ComponentModel.TypeConverter(typeof(global::Belverel.DataSync.Providers.MSCrm2011.TypeConverters.EntityOptionSetTypeConverter))]
        public string List { get => _reader.List; set => _reader.List = value; }

        [Category("Connection")]
        [Description("Global Option Set.")]
        public bool IsGlobal { get => _reader.IsGlobal; set => _reader.IsGlobal = value; }

        [Category("Connection")]
        [Description("Name of the Optionset")]
        public string OptionSetName { get => _reader.OptionSetName; set => _reader.OptionSetName = value; }

        [Category("Connection")]
        [Description("Dynamics Service HTTP Request Timeout")]
        public System.TimeSpan Timeout { get => _reader.Timeout; set => _reader.Timeout = value; }

        [Category("Connection")]
        [Description("Label Language Code.")]
        public int LanguageCode { get => _reader.LanguageCode; set => _reader.LanguageCode = value; }

        /// <summary>
        /// Exposes the reader's own Configuration instance, so changes made through it affect the
        /// reader.
        /// </summary>
        [Browsable(false)]
        public Configuration Configuration => _reader.Configuration;

        [Browsable(false)]
        public MsCrmConnection Connection => _reader.Connection;

        /// <summary>
        /// All state lives in the wrapped reader handed to the base type.
        /// </summary>
        public MSCrmOptionSetDataSourceReaderWithRegistry(MSCrmOptionSetDataSourceReader reader) : base(reader)
        {
        }
    }
}
