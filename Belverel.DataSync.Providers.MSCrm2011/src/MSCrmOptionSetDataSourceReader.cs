/*
 * Exposes one Dynamics 365 option set as a table of integer values and labels, and holds the
 * connection, authentication and entity settings needed to fetch it. Settings come in through
 * Initialize or InitializeFromRegistry and go out through GetInitializationParameters or
 * GetRegistryInitializationParameters. Most of them live on the shared Configuration object, which
 * also builds the connection. GetDefaultDataSchema defines the id and name columns and, as a side
 * effect, fills IsGlobal and OptionSetName from the cached option set list. GetDataTable then
 * fills rows by matching mapped destination names to those two columns, and when a RegistryKey is
 * set, GetRegistryInterface hands out a wrapper view instead of the reader itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.MSCrm2011.UI;
using Belverel.DataSync.Providers.MSCrm2011.Interfaces;
using Belverel.DataSync.Providers.MSCrm2011.TypeConverters;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    [ProviderInfo(Name = "Microsoft Dynamics 365 - OptionSet", SortKey = 1350, Group = "CRM", Description = "Connects to Microsoft Dynamics 365 (CE) On-Premise and Online OptionSet")]
    [DataTransformAssemblyReference(AssemblyReference = "Microsoft.Crm.Sdk.Proxy.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "Microsoft.Xrm.Sdk.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "System.Runtime.Serialization.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "Belverel.DataSync.OAuth2.dll")]
    public class MSCrmOptionSetDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry, IUIConnection, IRegistryConnectionUpdate
    {
        /// <summary>
        /// Configuration control created on the first DisplayConfigurationUI call and reused on
        /// later calls.
        /// </summary>
        private ConnectionUIOptionSet _connectionIf;
        /// <summary>
        /// Registry provider kept from InitializeFromRegistry so that UpdateRegistry can write
        /// settings back to the same library.
        /// </summary>
        private IDataSourceRegistryProvider _registryProvider;

        [Category("Authentication")]
        [Description("The credentials to use to connect to Dynamics 365")]
        public String Username { get { return Configuration.Username; } set { Configuration.Username = value; } }

        [Category("Authentication")]
        [Description("The Oauth ClientId used to connect to Dynamics 365")]
        [ReadOnly(true)]
        public String ClientId { get { return Configuration.ClientId; } set { Configuration.ClientId = value; } }

        [Category("Connection")]
        [Description("URL to the Dynamics 365 Organisation SOAP/WCF Service")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.OrganisationServiceUrl")]
        public String OrganisationServiceUrl { get { return Configuration.OrganisationServiceUrl; } set { Configuration.OrganisationServiceUrl = value; } }

        [Category("Connection")]
        [Description("Dynamics 365 Authentication Provider Scheme to use")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.CrmAuthenticationProvider")]
        public MsCrmAuthProvider CrmAuthenticationProvider { get { return Configuration.EndpointType; } set { Configuration.EndpointType = value; } }

        [Category("Connection")]
        [Description("Dynamics 365 Entity Name")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.Entity")]
        [TypeConverter(typeof(EntityTypeConverter))]
        public String Entity { get; set; }

        [Category("Connection")]
        [Description("Dynamics 365 Entity OptionSet, Picklist, State or Status List Name.")]
        [ProviderCacheSetting(Name = "MSCrmDataSourceReader2011.Entity.OptionSet")]
        [TypeConverter(typeof(EntityOptionSetTypeConverter))]
        public String List { get; set; }

        [Category("Connection")]
        [Description("Global Option Set.")]
        public Boolean IsGlobal { get; set; }

        [Category("Connection")]
        [Description("Name of the Optionset")]
        public String OptionSetName { get; set; }

        [Category("Connection")]
        [Description("Dynamics Service HTTP Request Timeout")]
        public TimeSpan Timeout { get; set; }

        [Category("Connection")]
        [Description("Label Language Code.")]
        public Int32 LanguageCode { get; set; }

        /// <summary>
        /// Each read asks Configuration for a connection, passing the security service and this
        /// reader.
        /// </summary>
        [Browsable(false)]
        public MsCrmConnection Connection => Configuration.GetConnection(SecurityService, this);

        /// <summary>
        /// Replaceable as a whole; every authentication property above forwards to whichever
        /// instance is set here.
        /// </summary>
        [Browsable(false)]
        public Configuration Configuration { get; set; } = new Configuration();

        public MSCrmOptionSetDataSourceReader()
        {
            // These defaults survive when Initialize meets an unparsable LanguageCode or
            // HttpRequestTimeout value, since those cases only assign on a successful parse.
            LanguageCode = 1033;
            Timeout = TimeSpan.FromSeconds(180);
        }

        /// <summary>
        /// Reads every option of the configured list from the service on each call; unlike the
        /// option set names in GetDefaultDataSchema, nothing here goes through the cache.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // Rows are keyed by the option value, so the identifier column is Int32 to match.
            dt.AddIdentifierColumn(typeof(Int32));

            DataSchemaMapping map = new DataSchemaMapping(SchemaMap, Side);

            // Maps each option's integer value to its label for the configured entity and list.
            Dictionary<int, string> options = MSCrmSchemaHelper.GetOptionSetValues(Connection.GetProxy(), Entity, List);

            foreach (int key in options.Keys)
            {
                var row = dt.NewRow();

                // Only columns whose mapped destination is exactly "id" or "name" (case-sensitive)
                // receive a value; any other included column is left unset. For options {1:
                // "Active", 2: "Inactive"}, two rows are added with identifiers 1 and 2 and names
                // "Active" and "Inactive".
                foreach (var dataSchemaItem in SchemaMap.GetIncludedColumns())
                {
                    string destinationName = map.MapColumnToDestination(dataSchemaItem);
                    if (destinationName.Equals("id"))
                    {
                        row[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(key, dataSchemaItem.DataType);
                    }

                    if (destinationName.Equals("name"))
                    {
                        row[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(options[key], dataSchemaItem.DataType);
                    }
                }

                // The option value doubles as the row identifier.
                dt.Rows.AddWithIdentifier(row, key);
            }

            return dt;
        }

        /// <summary>
        /// Besides returning the fixed two-column schema, resolves the chosen list against the
        /// entity's option sets to set IsGlobal and OptionSetName.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            DataSchema optionSetSchema = new DataSchema();
            // id holds the option value and name its label; these two names are the destinations
            // GetDataTable looks for.
            optionSetSchema.Map.Add(new DataSchemaItem("id", typeof(Int32), true, false, false, -1));
            optionSetSchema.Map.Add(new DataSchemaItem("name", typeof(String), false, false, false, 255));

            // The option set list is cached per service URL and entity, so switching organisation
            // or entity does not reuse another list.
            foreach (var opSet in Cache.GetCacheItem(string.Format("MSCrm2011.EntityTypeConverter.OptionSet.{0}.{1}", OrganisationServiceUrl, Entity), () => MSCrmSchemaHelper.GetOptionSetNames(Connection, Entity)))
            {
                // The match on the list name is case-insensitive and the first match wins; if
                // nothing matches, IsGlobal and OptionSetName keep their earlier values.
                if (!opSet.Name.Equals(List, StringComparison.OrdinalIgnoreCase)) continue;

                IsGlobal = opSet.IsGlobal;
                OptionSetName = opSet.OptionSetName;
                break;
            }

            return optionSetSchema;
        }

        // Configuration
        public override List<ProviderParameter> GetInitializationParameters()
        {
            List<ProviderParameter> parameters = new List<ProviderParameter>();

            // RegistryKey goes first so a restored reader knows its library entry.
            parameters.Add(new ProviderParameter("RegistryKey", RegistryKey));

            // These settings pair each value with the key returned by GetConfigKey; the
            // authentication values below have none. The timeout is written in TimeSpan's default
            // text form, so 180 seconds becomes "00:03:00", which TimeSpan.TryParse in Initialize
            // reads back.
            parameters.AddRange(new List<ProviderParameter>()
            {
                new ProviderParameter("OrganisationServiceUrl", OrganisationServiceUrl),
                new ProviderParameter("CrmAuthenticationProvider", CrmAuthenticationProvider.ToString()),
                new ProviderParameter("Entity", Entity, GetConfigKey("Entity")),
                new ProviderParameter("List", List, GetConfigKey("List")),
                new ProviderParameter("OptionSetName", OptionSetName, GetConfigKey("OptionSetName")),
                new ProviderParameter("IsGlobal", IsGlobal.ToString(), GetConfigKey("IsGlobal")),
                new ProviderParameter("LanguageCode", LanguageCode.ToString(), GetConfigKey("LanguageCode")),
                new ProviderParameter("HttpRequestTimeout", Timeout.ToString(), GetConfigKey("HttpRequestTimeout"))
            });

            // Federated and the enum's zero value share the username, password and domain path;
            // the password passes through SecurityService.EncryptValue before it is stored.
            if (Configuration.EndpointType == MsCrmAuthProvider.Federated || (int)Configuration.EndpointType == 0)
            {
                parameters.AddRange(new List<ProviderParameter>()
                {
                    new ProviderParameter("Username", Configuration.Username),
                    new ProviderParameter("Password", SecurityService.EncryptValue(Configuration.Password)),
                    new ProviderParameter("Domain", Configuration.Domain)
                });
            }


            // Full OAuth settings: the client secret and both tokens are encrypted, and the expiry
            // uses the round-trip "o" format so Initialize can parse it back.
            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2)
            {
                parameters.AddRange(new List<ProviderParameter>()
                {
                    new ProviderParameter("OAuth_AuthoriseUrl", Configuration.AuthoriseUrl),
                    new ProviderParameter("OAuth_TokenUrl", Configuration.TokenUrl),
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),
                    new ProviderParameter("OAuth_ClientSecret", SecurityService.EncryptValue(Configuration.ClientSecret)),
                    new ProviderParameter("OAuth_CertificateThumbprint", Configuration.CertificateThumbprint),
                    new ProviderParameter("OAuth_GrantType", Configuration.GrantType),
                    new ProviderParameter("OAuth_Prompt", Configuration.Prompt),
                    new ProviderParameter("OAuth_Scope", Configuration.Scope),

                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o")),
                });
            }

            // This scheme stores only the client id and token state, without authorise or token
            // URLs, secret, grant type or scope.
            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2Belverel)
            {
                parameters.AddRange(new List<ProviderParameter>()
                {
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),

                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o"))
                });
            }

            return parameters;
        }

        /// <summary>
        /// Parameters are applied in list order, so a repeated name overwrites the earlier value;
        /// names the switch does not handle are otherwise ignored.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (ProviderParameter p in parameters)
            {
                // Records the config key for every parameter, including ones the switch below does
                // not handle.
                AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "RegistryKey": RegistryKey = p.Value; break;
                    case "OrganisationServiceUrl": OrganisationServiceUrl = p.Value; break;
                    // Enum.Parse ignores case but throws when the text names no MsCrmAuthProvider
                    // value.
                    case "CrmAuthenticationProvider": CrmAuthenticationProvider = (MsCrmAuthProvider)Enum.Parse(typeof(MsCrmAuthProvider), p.Value, true); break;
                    case "Entity": Entity = p.Value; break;
                    case "List": List = p.Value; break;
                    case "OptionSetName": OptionSetName = p.Value; break;
                    // A failed parse leaves the current value, such as the constructor's 1033 or
                    // 180-second defaults.
                    case "IsGlobal": if (bool.TryParse(p.Value, out var isGlobal)) IsGlobal = isGlobal; break;
                    case "HttpRequestTimeout": if (TimeSpan.TryParse(p.Value, out var requestTimeout)) Timeout = requestTimeout; break;
                    case "LanguageCode": if (int.TryParse(p.Value, out var lcode)) LanguageCode = lcode; break;
                    case "Username": Configuration.Username = p.Value; break;
                    case "Domain": Configuration.Domain = p.Value; break;
                    case "Password": Configuration.Password = p.Value; break;
                    case "OAuth_AuthoriseUrl": Configuration.AuthoriseUrl = p.Value; break;
                    case "OAuth_TokenUrl": Configuration.TokenUrl = p.Value; break;
                    case "OAuth_ClientId": Configuration.ClientId = p.Value; break;
                    case "OAuth_ClientSecret": Configuration.ClientSecret = p.Value; break;
                    case "OAuth_CertificateThumbprint": Configuration.CertificateThumbprint = p.Value; break;
                    case "OAuth_GrantType": Configuration.GrantType = p.Value; break;
                    case "OAuth_Prompt": Configuration.Prompt = p.Value; break;
                    case "OAuth_Scope": Configuration.Scope = p.Value; break;
                    case "OAuth_AccessToken": Configuration.AccessToken = p.Value; break;
                    case "OAuth_RefreshToken": Configuration.RefreshToken = p.Value; break;
                    // The expiry is normalised to UTC after parsing.
                    case "OAuth_TokenExpires": if (DateTime.TryParse(p.Value, out var expires)) Configuration.Expires = expires.ToUniversalTime(); break;
                }
            }
        }

        public override IDataSourceWriter GetWriter()
        {
            // The writer receives the same schema map, so it works with the columns this reader
            // defines.
            return new MSCrmOptionSetDataSourceWriter() { SchemaMap = SchemaMap };
        }

        public void DisplayConfigurationUI(IntPtr parent)
        {
            // Resolves the native window handle to its WinForms control, which then hosts the
            // option set UI.
            var hwdParent = Control.FromHandle(parent);

            // Created once and reused, so the same control instance is shown on each call.
            if (_connectionIf == null)
                _connectionIf = new ConnectionUIOptionSet(this);

            _connectionIf.Font = hwdParent.Font;
            _connectionIf.Size = new System.Drawing.Size(hwdParent.Width, hwdParent.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            // Docking fills the parent, so the size and location set above only hold until layout
            // runs.
            _connectionIf.Dock = DockStyle.Fill;

            hwdParent.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Only the service URL, entity and list are required; credentials, timeout and language
        /// are not checked here.
        /// </summary>
        public bool Validate()
        {
            if (string.IsNullOrEmpty(this.OrganisationServiceUrl))
                return false;

            if (string.IsNullOrEmpty(this.Entity))
                return false;

            if (string.IsNullOrEmpty(this.List))
                return false;

            return true;
        }

        public IDataSourceReader GetReader()
        {
            // The reader serves as its own reader.
            return this;
        }

        #region IDataSourceRegistry
        [DisplayName("Key")]
        [Description("Key Name of the Item in the Connection Library")]
        [Category("Connection.Library")]
        public string RegistryKey { get; set; }

        /// <summary>
        /// The provider is stored before the lookup, so UpdateRegistry has it even when no entry
        /// exists yet for RegistryKey.
        /// </summary>
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            _registryProvider = provider;

            var reg = provider.Get(RegistryKey);
            // With no entry for the key, all settings remain as they were.
            if (reg == null)
            {
                return;
            }

            // Only connection and authentication values come from the library; entity, list,
            // timeout and language settings come from the reader's own parameters.
            foreach (var p in reg.Parameters)
            {
                switch (p.Name)
                {
                    case "OrganisationServiceUrl": OrganisationServiceUrl = p.Value; break;
                    case "CrmAuthenticationProvider": CrmAuthenticationProvider = (MsCrmAuthProvider)Enum.Parse(typeof(MsCrmAuthProvider), p.Value, true); break;
                    case "Username": Configuration.Username = p.Value; break;
                    case "Domain": Configuration.Domain = p.Value; break;
                    case "Password": Configuration.Password = p.Value; break;
                    case "OAuth_AuthoriseUrl": Configuration.AuthoriseUrl = p.Value; break;
                    case "OAuth_TokenUrl": Configuration.TokenUrl = p.Value; break;
                    case "OAuth_ClientId": Configuration.ClientId = p.Value; break;
                    case "OAuth_ClientSecret": Configuration.ClientSecret = p.Value; break;
                    case "OAuth_CertificateThumbprint": Configuration.CertificateThumbprint = p.Value; break;
                    case "OAuth_GrantType": Configuration.GrantType = p.Value; break;
                    case "OAuth_Prompt": Configuration.Prompt = p.Value; break;
                    case "OAuth_Scope": Configuration.Scope = p.Value; break;
                    case "OAuth_AccessToken": Configuration.AccessToken = p.Value; break;
                    case "OAuth_RefreshToken": Configuration.RefreshToken = p.Value; break;
                    case "OAuth_TokenExpires": if (DateTime.TryParse(p.Value, out var expires)) Configuration.Expires = expires.ToUniversalTime(); break;
                }
            }
        }

        /// <summary>
        /// Produces the subset written to the connection library: connection and authentication
        /// only, with the same encryption and branching as GetInitializationParameters but without
        /// RegistryKey or entity-level settings.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            var parameters = new List<ProviderParameter>();

            parameters.AddRange(new List<ProviderParameter>()
            {
                new ProviderParameter("OrganisationServiceUrl", OrganisationServiceUrl),
                new ProviderParameter("CrmAuthenticationProvider", CrmAuthenticationProvider.ToString())
            });

            if (Configuration.EndpointType == MsCrmAuthProvider.Federated || (int)Configuration.EndpointType == 0)
            {
                parameters.AddRange(new List<ProviderParameter>()
                {
                    new ProviderParameter("Username", Configuration.Username),
                    new ProviderParameter("Password", SecurityService.EncryptValue(Configuration.Password)),
                    new ProviderParameter("Domain", Configuration.Domain)
                });
            }


            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2)
            {
                parameters.AddRange(new List<ProviderParameter>()
                {
                    new ProviderParameter("OAuth_AuthoriseUrl", Configuration.AuthoriseUrl),
                    new ProviderParameter("OAuth_TokenUrl", Configuration.TokenUrl),
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),
                    new ProviderParameter("OAuth_ClientSecret", SecurityService.EncryptValue(Configuration.ClientSecret)),
                    new ProviderParameter("OAuth_CertificateThumbprint", Configuration.CertificateThumbprint),
                    new ProviderParameter("OAuth_GrantType", Configuration.GrantType),
                    new ProviderParameter("OAuth_Prompt", Configuration.Prompt),
                    new ProviderParameter("OAuth_Scope", Configuration.Scope),

                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o")),
                });
            }

            if (Configuration.EndpointType == MsCrmAuthProvider.Oauth2Belverel)
            {
                parameters.AddRange(new List<ProviderParameter>()
                {
                    new ProviderParameter("OAuth_ClientId", Configuration.ClientId),
                    
                    new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(Configuration.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(Configuration.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Configuration.Expires.ToString("o"))
                });
            }

            return parameters;
        }

        public object GetRegistryInterface()
        {
            // With no key the reader edits itself; otherwise a wrapper shows the library-supplied
            // connection settings as read-only.
            return string.IsNullOrEmpty(this.RegistryKey) ? (object)this : new MSCrmOptionSetDataSourceReaderWithRegistry(this);
        }
        #endregion

        #region IUIConnection
        public Dictionary<string, int> GetOptionSet(string attributeName)
        {
            // Uses the configured Entity.
            return GetOptionSet(Entity, attributeName);
        }

        public Dictionary<string, int> GetOptionSet(string entityName, string attributeName)
        {
            // Inverts the options to label-to-value with a case-insensitive comparer. If two
            // options share a label, even differing only in case, the one enumerated later
            // overwrites the value without an exception, so {1: "Open", 2: "open"} yields one
            // entry with value 2 when 2 comes second.
            Dictionary<string, int> returnItems = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            Dictionary<int, string> options = MSCrmSchemaHelper.GetOptionSetValues(Connection.GetProxy(), entityName, attributeName);
            foreach (var key in options.Keys)
            {
                returnItems[options[key]] = key;
            }

            return returnItems;
        }

        public void PublishAllCustomisations()
        {
            // Publishes all customisations through the incremental-retry helper.
            PublishAllXmlRequest publshReq = new PublishAllXmlRequest();
            MsCrmRetry.ExecuteQueryWithIncrementalRetry(Connection.GetProxy(), publshReq);
        }
        
        public void UpdateRegistry()
        {
            // Writes the registry subset back under RegistryKey using the provider saved by
            // InitializeFromRegistry.
            UpdateRegistry(_registryProvider, RegistryKey, GetRegistryInitializationParameters());
        }

        #endregion
        
        /// <summary>
        /// Licence checks pass when no validation mode is requested or when at least one
        /// DynamicsCRM claim is present; otherwise the response is invalid and carries a Dynamics
        /// 365 message.
        /// </summary>
        public override LicenseValidatorResponse Validate(LicenseValidatorRequest request)
        {
            if (request.Mode == LicenseValidatorRequestMode.None)
            {
                return new LicenseValidatorResponse(true);
            }

            if (request.GetClaims("DynamicsCRM").Count > 0)
            {
                return new LicenseValidatorResponse(true);
            }

            return new LicenseValidatorResponse(false, "Dynamics 365", "A Dynamics 365 Runtime License is required.");
        }
    }
}
