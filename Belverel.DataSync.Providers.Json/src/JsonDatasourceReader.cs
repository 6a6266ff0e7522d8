/*
 * Exposes a JSON REST connector as a data source that can read, look up, write and authenticate
 * through an XML service description. That description is parsed into a cached JsonConnector,
 * which GetEngine builds and then refreshes with this reader's parameters and its BasicAuth,
 * OAuth2 or AuthorizationHeader settings before each read, schema query, writer choice or request.
 * Settings reach the reader three ways: Initialize takes a flat name/value list,
 * InitializeFromRegistry takes a connection-library item, and InitializeXml takes the description.
 * GetInitializationParameters and GetRegistryInitializationParameters write the same names back
 * out. OAuth tokens flow through GetOAuthConfiguration, the base class's authorize step and
 * UpdateOAuthConfiguration, which saves refreshed tokens back to the registry item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json.Linq;
using Belverel.DataSync.Core;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.OAuth;
using Belverel.DataSync.Providers.Json.TypeConverters;
using Belverel.DataSync.Providers.Json.TypeEditors;
using Belverel.DataSync.Providers.UI;
using Belverel.DataSync.Providers.UI.OAuth;
using Belverel.DataSync.Providers.UI.TypeEditors;
using static Belverel.DataSync.Providers.Json.JsonAuthentication;

namespace Belverel.DataSync.Providers.Json
{
    /// <summary>
    /// Reader for one named datasource of a JSON API connector; the same instance also serves as
    /// setup UI, lookup source, connection-library entry and OAuth web-dialog host.
    /// </summary>
    [ProviderInfo( 
        Name = "JSON API Connector", 
        Description = "Connect to REST style JSON APIs", 
        Group = "Json")]
    [TypeConverter(typeof(JsonDatasourceReaderTypeConverter))]
    public sealed class JsonDatasourceReader : DataReaderOAuth2ProviderBase, IDataSourceSetup,
        IDataSourceLookup, IDataSourceRegistry, IDataSourceRegistryView, IOAuthWebConnection
    {
        /// <summary>
        /// Configuration control, created on the first DisplayConfigurationUI call and reused after
        /// that.
        /// </summary>
        private ConnectionInterface _connectionIf = null;
        /// <summary>
        /// Cached connector parsed from ConfigurationXml. It is null until the first GetEngine
        /// call, and it is cleared whenever ConfigurationXml is assigned.
        /// </summary>
        private JsonConnector _connectorEngine = null;
        /// <summary>
        /// Registry provider kept by InitializeFromRegistry so that UpdateOAuthConfiguration can
        /// save new tokens to the same item; it stays null until that call.
        /// </summary>
        private IDataSourceRegistryProvider _registryProvider;
        /// <summary>
        /// Shared callback objects that GetWriter hands to the Callback and BatchCallback writers.
        /// They are set through SetWriterCallback and SetWriterBatchCallback.
        /// </summary>
        private JsonWriterCallback _writerCallback;
        private JsonWriterBatchCallback _writerBatchCallback;
        private string _configurationXml;
        /// <summary>
        /// OAuth web dialog currently on screen; it is non-null only while ShowDialog is running,
        /// so CloseMe and CancelMe can reach it.
        /// </summary>
        private OAuthWebConnection _dialog;

        /// <summary>
        /// XML service description that defines the connector's parameters, authentication and
        /// datasources.
        /// </summary>
        [Category("Configuration")]
        [DisplayName("API Service Description")]
        [Editor(typeof(MultiLineEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string ConfigurationXml
        {
            get => _configurationXml;
            // Assigning a new description drops the cached engine, so the next GetEngine call
            // parses the new XML instead of reusing stale datasources.
            set { _connectorEngine = null; _configurationXml = value; }
        }

        /// <summary>
        /// Name of the datasource within the connector that reads, schema queries and writer
        /// selection act on.
        /// </summary>
        [Category("Configuration")]
        [TypeConverter(typeof(DatasourceTypeConverter))]
        public string Datasource { get; set; }

        [Category("Debug")]
        public bool EnableTrace { get; set; }

        /// <summary>
        /// The three authentication settings hold text as stored. Values may contain {name}
        /// parameter placeholders, and secret fields hold the form that GetEngine passes to
        /// SecurityService.DecyptValue.
        /// </summary>
        [Category("Authentication"), TypeConverter(typeof(OAuth2ConfigurationGrantTypeConverter))]
        public JsonOAuth2 OAuth2 { get; set; }

        [Category("Authentication"), TypeConverter(typeof(AuthTypeConverter))]
        public JsonBasicAuth BasicAuth { get; set; }

        [Category("Authentication"), TypeConverter(typeof(AuthTypeConverter))]
        public JsonAuthorizationHeader AuthorizationHeader { get; set; }

        /// <summary>
        /// Reading this property goes through GetEngine(false), so it also fills any null
        /// authentication property from the engine and pushes the current settings into the engine.
        /// </summary>
        internal JsonAuthentication Authentication => GetEngine(false).Authentication;

        /// <summary>
        /// Returns the connector, rebuilding it only when none is cached or reset is true, and then
        /// copies this reader's authentication settings into it on every call. Because the copy
        /// happens even when the cache is reused, a property edit takes effect on the next call
        /// without a reset, whereas a change to Parameters only affects configuration parsing after
        /// a rebuild.
        /// </summary>
        internal JsonConnector GetEngine(bool reset)
        {
            if (_connectorEngine == null || reset)
            {
                // GetEngine() parses ConfigurationXml against the merged parameter values, so a
                // reset also picks up parameter edits that the XML depends on.
                _connectorEngine = GetEngine();
            }

            //Initialize Authentication
            BasicAuth = BasicAuth ?? _connectorEngine.Authentication.BasicAuth;
            // Any null property adopts the engine's own object. From then on the property and the
            // engine share one instance, so the expanded values assigned below are written into
            // that same object.
            OAuth2 = OAuth2 ?? _connectorEngine.Authentication.OAuth2;
            // The dictionary starts from the engine's parameters before this reader's overrides
            // are applied; the overrides are added a few lines below.
            AuthorizationHeader = AuthorizationHeader ?? _connectorEngine.Authentication.AuthorizationHeader;

            //Create Unchanged Param Dictionary
            var pCol = _connectorEngine.Parameters.ToDictionary(k => k.Name, v => v.Value);

            // Replaces every {key} placeholder with the matching value, one key at a time in
            // dictionary order. For example, with tenant=abc the value "/{tenant}/token" becomes
            // "/abc/token". Null or empty input is returned unchanged.
            string Expand(string value, IDictionary<string, string> pCol)
            {
                if (string.IsNullOrEmpty(value)) return value;

                foreach (var k in pCol.Keys)
                {
                    value = value.Replace("{" + k + "}", pCol[k]);
                }
                return value;
            }

            //Update Param Dictionary
            foreach (var p in Parameters)
            {
                // Reader parameters overwrite engine defaults of the same name (case-sensitive
                // dictionary key), and any new names are added.
                pCol[p.Name] = p.Value;
            }

            // Each authentication block is copied only when the matching property is set. Secret
            // fields are expanded first and the result is then passed to
            // SecurityService.DecyptValue.
            if (BasicAuth != null)
            {
                _connectorEngine.Authentication.BasicAuth.Username = Expand(BasicAuth.Username, pCol);
                _connectorEngine.Authentication.BasicAuth.Password = SecurityService.DecyptValue(Expand(BasicAuth.Password, pCol));
            }

            if (OAuth2 != null)
            {
                _connectorEngine.Authentication.OAuth2.AuthoriseUrl = Expand(OAuth2.AuthoriseUrl, pCol);
                _connectorEngine.Authentication.OAuth2.TokenUrl = Expand(OAuth2.TokenUrl, pCol);
                _connectorEngine.Authentication.OAuth2.ClientId = Expand(OAuth2.ClientId, pCol);
                _connectorEngine.Authentication.OAuth2.ClientSecret = SecurityService.DecyptValue(Expand(OAuth2.ClientSecret, pCol));
                _connectorEngine.Authentication.OAuth2.CertificateThumbprint = Expand(OAuth2.CertificateThumbprint, pCol);
                _connectorEngine.Authentication.OAuth2.RedirectUrl = Expand(OAuth2.RedirectUrl, pCol);
                _connectorEngine.Authentication.OAuth2.Scope = Expand(OAuth2.Scope, pCol);
                _connectorEngine.Authentication.OAuth2.Prompt = Expand(OAuth2.Prompt, pCol);
                _connectorEngine.Authentication.OAuth2.GrantType = Expand(OAuth2.GrantType, pCol);
                // RedirectPort is an integer, so it is copied directly without expansion.
                _connectorEngine.Authentication.OAuth2.RedirectPort = OAuth2.RedirectPort;
            }

            if (AuthorizationHeader != null)
            {
                _connectorEngine.Authentication.AuthorizationHeader.Type = Expand(AuthorizationHeader.Type, pCol);
                _connectorEngine.Authentication.AuthorizationHeader.Token = SecurityService.DecyptValue(Expand(AuthorizationHeader.Token, pCol));
            }

            // The same cached instance is returned to every caller until a reset or a
            // ConfigurationXml change.
            return _connectorEngine;
        }

        /// <summary>
        /// Builds a fresh connector. Its default parameters are overlaid with this reader's
        /// Parameters, and the merged values are passed to ParseConnectorConfiguration so the XML
        /// can be parsed with them.
        /// </summary>
        internal JsonConnector GetEngine()
        {
            var json = new JsonConnector();

            // Duplicate names among the connector's own parameters would make ToDictionary throw
            // here.
            var pCol = json.Parameters.ToDictionary(k => k.Name, v => v.Value);

            foreach (var p in Parameters)
            {
                pCol[p.Name] = p.Value;
            }

            // With an empty or whitespace description, the connector is returned exactly as
            // constructed.
            if (!string.IsNullOrWhiteSpace(ConfigurationXml))
            {
                var stringReader = new System.IO.StringReader(ConfigurationXml);
                // Setting XmlResolver to null stops the reader from resolving external DTDs or
                // entities referenced by the description.
                var settings = new XmlReaderSettings { XmlResolver = null };
                using (var reader = XmlReader.Create(stringReader, settings))
                {
                    json.ParseConnectorConfiguration(reader, pCol);
                }
            }

            return json;
        }

        /// <summary>
        /// Reads the selected datasource into dt. The context carries the engine's parameter
        /// values, the current SchemaMap and the authentication prepared by GetEngine(false).
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            var engine = GetEngine(false);

            // Parameters here come from the engine after configuration parsing, not from this
            // reader's raw Parameters list.
            var context = new JsonDataContext
            {
                SourceReader = this,
                Parameters = engine.Parameters.ToDictionary(k => k.Name, v => v.Value),
                Authentication = engine.Authentication,
                SchemaMap = SchemaMap,
                Store = dt,
                EnableTrace = EnableTrace
            };

            var ds = engine.GetDatasource(Datasource);
            return ds.GetDataTable(context);
        }

        /// <summary>
        /// Forces an engine rebuild so the schema reflects the current ConfigurationXml and
        /// parameters, then asks the datasource for its schema using an empty DataSchema in the
        /// context.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            var engine = GetEngine(true);

            var context = new JsonDataContext
            {
                SourceReader = this,
                Parameters = engine.Parameters.ToDictionary(k => k.Name, v => v.Value),
                SchemaMap = new DataSchema(),
                Authentication = engine.Authentication,
                EnableTrace = EnableTrace
            };

            var ds = engine.GetDatasource(Datasource);
            return ds.GetDataSchema(context);
        }

        /// <summary>
        /// Serialises the reader into a flat list that Initialize reads back. It starts with the
        /// fixed settings and the user parameters, then adds the auth fields under dotted names,
        /// passing secret fields through SecurityService.EncryptValue.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("Datasource", Datasource),
                new ProviderParameter("EnableTrace", EnableTrace.ToString())
            };
            parameters.AddRange(Parameters);

            if (BasicAuth != null)
            {
                parameters.Add(new ProviderParameter("BasicAuth.Username", BasicAuth.Username));
                parameters.Add(new ProviderParameter("BasicAuth.Password", SecurityService.EncryptValue(BasicAuth.Password)));
            }

            if (OAuth2 != null)
            {
                parameters.Add(new ProviderParameter("OAuth2.AuthoriseUrl", OAuth2.AuthoriseUrl));
                parameters.Add(new ProviderParameter("OAuth2.TokenUrl", OAuth2.TokenUrl));
                parameters.Add(new ProviderParameter("OAuth2.ClientId", OAuth2.ClientId));
                parameters.Add(new ProviderParameter("OAuth2.ClientSecret", SecurityService.EncryptValue(OAuth2.ClientSecret)));
                // Username and password are written only for the password grant, so other grant
                // types never carry them.
                if (OAuth2.IsPassword)
                {
                    parameters.Add(new ProviderParameter("OAuth2.Username", OAuth2.Username));
                    parameters.Add(new ProviderParameter("OAuth2.Password", SecurityService.EncryptValue(OAuth2.Password)));
                }
                parameters.Add(new ProviderParameter("OAuth2.CertificateThumbprint", OAuth2.CertificateThumbprint));
                parameters.Add(new ProviderParameter("OAuth2.RedirectUrl", OAuth2.RedirectUrl));
                parameters.Add(new ProviderParameter("OAuth2.Scope", OAuth2.Scope));
                parameters.Add(new ProviderParameter("OAuth2.Prompt", OAuth2.Prompt));
                parameters.Add(new ProviderParameter("OAuth2.GrantType", OAuth2.GrantType));
                parameters.Add(new ProviderParameter("OAuth2.AccessToken", OAuth2.AccessToken));
                parameters.Add(new ProviderParameter("OAuth2.RefreshToken", OAuth2.RefreshToken));
                // The "o" format is a round-trip ISO 8601 timestamp, which Initialize parses back
                // and converts to UTC.
                parameters.Add(new ProviderParameter("OAuth2.TokenExpires", OAuth2.TokenExpires.ToString("o")));

                // A port of zero or less is left out, so on reload RedirectPort keeps whatever
                // value the new object already has.
                if (OAuth2.RedirectPort > 0)
                {
                    parameters.Add(new ProviderParameter("OAuth2.RedirectPort", OAuth2.RedirectPort.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }
            }

            if (AuthorizationHeader != null)
            {
                parameters.Add(new ProviderParameter("AuthorizationHeader.Type", AuthorizationHeader.Type));
                parameters.Add(new ProviderParameter("AuthorizationHeader.Token", SecurityService.EncryptValue(AuthorizationHeader.Token)));
            }

            return parameters;
        }

        /// <summary>
        /// Restores state from a list such as the one GetInitializationParameters produces.
        /// Parameters is cleared first, known names go to their properties, and any other name is
        /// appended to Parameters, so duplicate names are kept.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            Parameters.Clear();

            foreach (var p in parameters)
            {
                // ProjectFileName is skipped, so it never lands in Parameters.
                if (p.Name == "ProjectFileName") // Ignore this field.
                    continue;
                if (p.Name == "RegistryKey")
                {
                    RegistryKey = p.Value;
                    continue;
                }
                if (p.Name == "ConfigurationXml")
                {
                    // This goes through the property setter, which discards any cached engine.
                    ConfigurationXml = p.Value;
                    continue;
                }
                if (p.Name == "Datasource")
                {
                    Datasource = p.Value;
                    continue;
                }
                if (p.Name == "EnableTrace")
                {
                    // An unparsable value leaves EnableTrace unchanged.
                    if (bool.TryParse(p.Value, out var value))
                    {
                        EnableTrace = value;
                    }
                    continue;
                }
                if (p.Name == "BasicAuth.Username")
                {
                    // Each auth object is created lazily by whichever of its keys arrives first,
                    // so the order of keys in the list does not matter.
                    if (BasicAuth == null) { BasicAuth = new JsonBasicAuth(); }
                    BasicAuth.Username = p.Value;
                    continue;
                }
                if (p.Name == "BasicAuth.Password")
                {
                    if (BasicAuth == null) { BasicAuth = new JsonBasicAuth(); }
                    BasicAuth.Password = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.AuthoriseUrl")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.AuthoriseUrl = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.TokenUrl")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.TokenUrl = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.ClientId")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.ClientId = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.ClientSecret")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.ClientSecret = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.CertificateThumbprint")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.CertificateThumbprint = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.Username")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.Username = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.Password")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.Password = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.RedirectUrl")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.RedirectUrl = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.RedirectPort")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    // A non-numeric port is ignored, and the previous value stays.
                    if (int.TryParse(p.Value, out var value))
                    {
                        OAuth2.RedirectPort = value;
                    }
                    continue;
                }
                if (p.Name == "OAuth2.Scope")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.Scope = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.Prompt")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.Prompt = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.GrantType")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.GrantType = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.AccessToken")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.AccessToken = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.RefreshToken")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    OAuth2.RefreshToken = p.Value;
                    continue;
                }
                if (p.Name == "OAuth2.TokenExpires")
                {
                    if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                    // DateTime.TryParse reads the "o" form written by GetInitializationParameters.
                    // The value is normalised to UTC, and an unparsable value is skipped.
                    if (DateTime.TryParse(p.Value, out var value))
                    {
                        OAuth2.TokenExpires = value.ToUniversalTime();
                    }
                    continue;
                }
                if (p.Name == "AuthorizationHeader.Type")
                {
                    if (AuthorizationHeader == null) { AuthorizationHeader = new JsonAuthorizationHeader(); }
                    AuthorizationHeader.Type = p.Value;
                    continue;
                }
                if (p.Name == "AuthorizationHeader.Token")
                {
                    if (AuthorizationHeader == null) { AuthorizationHeader = new JsonAuthorizationHeader(); }
                    AuthorizationHeader.Token = p.Value;
                    continue;
                }

                Parameters.Add(p);
            }
        }

        /// <summary>
        /// When the reader is bound to a connection-library key it contributes no XML, because the
        /// description is saved in the registry item by GetRegistryInitializationParameters.
        /// </summary>
        public override string GetInitializationXml()
        {
            if (!string.IsNullOrEmpty(RegistryKey))
            {
                return null;
            }
            return ConfigurationXml;
        }

        /// <summary>
        /// Whitespace or empty input keeps the current description. Otherwise the XML is
        /// reformatted and assigned through the setter, which also resets the cached engine.
        /// </summary>
        public override void InitializeXml(string xmlString)
        {
            if (!string.IsNullOrWhiteSpace(xmlString))
            {
                ConfigurationXml = xmlString.FormatXmlDocument(Encoding.UTF8);
            }
        }

        /// <summary>
        /// Gets the Writer If defined
        /// </summary>
        /// <returns></returns>
        public override IDataSourceWriter GetWriter()
        {
            // Chooses the writer from the datasource's Writer setting, matched case-insensitively.
            // Any value other than Default, Callback or BatchCallback gets the empty writer.
            var ds = GetEngine(false).GetDatasource(Datasource);

            if (string.Equals(ds.Writer, "Default", StringComparison.OrdinalIgnoreCase))
            {
                return new JsonDataSourceDefaultWriter { SchemaMap = SchemaMap };
            }

            if (string.Equals(ds.Writer, "Callback", StringComparison.OrdinalIgnoreCase))
            {
                // The callback object is passed by reference. SetWriterCallback must therefore run
                // before this call for the writer to get a non-null callback; later calls only
                // swap delegates on that same object.
                return new JsonDataSourceCallbackWriter
                {
                    SchemaMap = SchemaMap,
                    Callback = _writerCallback
                };
            }

            if (string.Equals(ds.Writer, "BatchCallback", StringComparison.OrdinalIgnoreCase))
            {
                // Batch size defaults to 10. An UpdateBatchSize parameter (exact-case name)
                // overrides it, and a missing or non-numeric value keeps 10; for example, "25"
                // gives 25 and "abc" gives 10.
                var batchSize = 10;
                var batchSizeParam = Parameters.FirstOrDefault(p => p.Name == "UpdateBatchSize");
                if (int.TryParse(batchSizeParam?.Value, out var batch))
                {
                    batchSize = batch;
                }

                return new JsonDataSourceBatchCallbackWriter
                {
                    SchemaMap = SchemaMap,
                    BatchCallback = _writerBatchCallback,
                    UpdateBatchSize = batchSize
                };
            }

            return new JsonDataSourceEmptyWriter { SchemaMap = SchemaMap };
        }

        /// <summary>
        /// Hosts the property-grid editor inside the window whose handle is given. Before that, it
        /// fills any null authentication property from the connector so the grid shows the
        /// configured auth types.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            OAuth2 = OAuth2 ?? Authentication.OAuth2;
            BasicAuth = BasicAuth ?? Authentication.BasicAuth;
            AuthorizationHeader = AuthorizationHeader ?? Authentication.AuthorizationHeader;

            // Set RedirectURL to LocalHost as this is a default.
            if (OAuth2 != null && !OAuth2.IsClientCredentials)
            {
                OAuth2.RedirectUrl = "http://localhost";
            }

            var parentControl = Control.FromHandle(parent);

            // The control is built only once. Later calls resize it and add the same instance to
            // the given parent again.
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface
                {
                    PropertyGrid = {SelectedObject = new ConnectionProperties(this)}
                };
            }

            _connectionIf.Font = parentControl.Font;
            _connectionIf.Size = new Size(parentControl.Width, parentControl.Height);
            _connectionIf.Location = new Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            parentControl.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Starts the OAuth authorise flow whenever OAuth2 is set, and only then checks Datasource.
        /// It returns false when no datasource is chosen, showing a message box only in interactive
        /// sessions.
        /// </summary>
        public bool Validate()
        {
            // Custom Validation
            if (OAuth2 != null)
            {
                BeginOAuthAuthorize(this);
            }

            if (string.IsNullOrEmpty(Datasource))
            {
                if (DataSyncSession.IsInteractive)
                {
                    MessageBox.Show("You must specify a valid Datasource.", "JSON API Reader", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the engine from the current settings and returns this same instance as the
        /// reader.
        /// </summary>
        public IDataSourceReader GetReader()
        {
            GetEngine(true);
            return this;
        }

        /// <summary>
        /// Reads a lookup table through a separate reader that copies this one's description,
        /// parameters and authentication objects. The datasource and EnableTrace can be overridden
        /// by the source's Config, and the datasource otherwise falls back to source.Name.
        /// </summary>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            var provider = new JsonDatasourceReader
            {
                ConfigurationXml = ConfigurationXml,
                EnableTrace = source.Config.TryGetValue("EnableTrace", out var enableTraceValue) ? 
                    DataSchemaTypeConverter.ConvertTo<bool>(enableTraceValue) : EnableTrace
            };
            provider.Parameters.AddRange(Parameters);
            provider.Datasource = source.Config.TryGetValue("Datasource", out var datasource) ? datasource : source.Name;
            // The copy shares the same auth object instances, so any changes GetEngine writes into
            // them are visible to this reader as well.
            provider.BasicAuth = BasicAuth;
            provider.OAuth2 = OAuth2;
            provider.AuthorizationHeader = AuthorizationHeader;
            // The token store and security service are handed over so the copy can decrypt secrets
            // and use OAuth tokens.
            provider.Initialize(TokenStoreService); //Provide the Token Store
            provider.Initialize(SecurityService); //Provide the Security Service

            //Get out the Default Schema
            var defaultSchema = provider.GetDefaultDataSchema();

            // An empty map keeps only the requested columns instead of the whole default schema.
            provider.SchemaMap = new DataSchema();

            //Build the Specified Schema
            foreach (var schema in defaultSchema.Map)
            {
                foreach (var column in columns)
                {
                    if (schema.ColumnDisplayNameA.Equals(column))
                    {
                        provider.SchemaMap.Map.Add(schema.Copy());
                    }
                }
            }

            return provider.GetDataTable();
        }

        /// <summary>
        /// Connection-library key; when it is set, the description and credentials come from the
        /// registry item instead of from the project.
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        /* Connection Registry */
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            _registryProvider = provider;

            var registryItem = provider.Get(RegistryKey);
            if (registryItem != null)
            {
                foreach (var p in registryItem.Parameters)
                {
                    // Assigning through the setter discards any cached engine.
                    if (p.Name == "ConfigurationXml")
                    {
                        ConfigurationXml = p.Value;
                        continue;
                    }
                    if (p.Name == "BasicAuth.Username")
                    {
                        if (BasicAuth == null) { BasicAuth = new JsonBasicAuth(); }
                        BasicAuth.Username = p.Value;
                        continue;
                    }
                    if (p.Name == "BasicAuth.Password")
                    {
                        if (BasicAuth == null) { BasicAuth = new JsonBasicAuth(); }
                        BasicAuth.Password = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.AuthoriseUrl")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.AuthoriseUrl = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.TokenUrl")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.TokenUrl = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.ClientId")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.ClientId = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.ClientSecret")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.ClientSecret = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.CertificateThumbprint")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.CertificateThumbprint = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.Username")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.Username = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.Password")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.Password = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.RedirectUrl")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.RedirectUrl = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.RedirectPort")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        if (int.TryParse(p.Value, out var value))
                        {
                            OAuth2.RedirectPort = value;
                        }
                        continue;
                    }
                    if (p.Name == "OAuth2.Scope")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.Scope = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.Prompt")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.Prompt = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.GrantType")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.GrantType = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.AccessToken")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.AccessToken = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.RefreshToken")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        OAuth2.RefreshToken = p.Value;
                        continue;
                    }
                    if (p.Name == "OAuth2.TokenExpires")
                    {
                        if (OAuth2 == null) { OAuth2 = new JsonOAuth2(); }
                        if (DateTime.TryParse(p.Value, out var value))
                        {
                            OAuth2.TokenExpires = value.ToUniversalTime();
                        }
                        continue;
                    }
                    if (p.Name == "AuthorizationHeader.Type")
                    {
                        if (AuthorizationHeader == null) { AuthorizationHeader = new JsonAuthorizationHeader(); }
                        AuthorizationHeader.Type = p.Value;
                        continue;
                    }
                    if (p.Name == "AuthorizationHeader.Token")
                    {
                        if (AuthorizationHeader == null) { AuthorizationHeader = new JsonAuthorizationHeader(); }
                        AuthorizationHeader.Token = p.Value;
                        continue;
                    }

                    // We alter the original list of parameters
                    var param = Parameters.FirstOrDefault(j => j.Name == p.Name);
                    if (param != null)
                    {
                        param.Value = p.Value;
                        continue;
                    }

                    Parameters.Add(p); // Add New Parameter Value
                }
            }
        }

        /// <summary>
        /// Builds the list that is saved to the registry item. It holds the authentication fields
        /// in the same dotted form that InitializeFromRegistry reads, then the description, then
        /// the user parameters; it contains no RegistryKey, Datasource or EnableTrace entries.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            var parameters = new List<ProviderParameter>();

            if (BasicAuth != null)
            {
                parameters.Add(new ProviderParameter("BasicAuth.Username", BasicAuth.Username));
                parameters.Add(new ProviderParameter("BasicAuth.Password", SecurityService.EncryptValue(BasicAuth.Password)));
            }

            if (OAuth2 != null)
            {
                parameters.Add(new ProviderParameter("OAuth2.AuthoriseUrl", OAuth2.AuthoriseUrl));
                parameters.Add(new ProviderParameter("OAuth2.TokenUrl", OAuth2.TokenUrl));
                parameters.Add(new ProviderParameter("OAuth2.ClientId", OAuth2.ClientId));
                parameters.Add(new ProviderParameter("OAuth2.ClientSecret", SecurityService.EncryptValue(OAuth2.ClientSecret)));
                if (OAuth2.IsPassword)
                {
                    parameters.Add(new ProviderParameter("OAuth2.Username", OAuth2.Username));
                    parameters.Add(new ProviderParameter("OAuth2.Password", SecurityService.EncryptValue(OAuth2.Password)));
                }
                parameters.Add(new ProviderParameter("OAuth2.CertificateThumbprint", OAuth2.CertificateThumbprint));
                parameters.Add(new ProviderParameter("OAuth2.RedirectUrl", OAuth2.RedirectUrl));
                parameters.Add(new ProviderParameter("OAuth2.Scope", OAuth2.Scope));
                parameters.Add(new ProviderParameter("OAuth2.Prompt", OAuth2.Prompt));
                parameters.Add(new ProviderParameter("OAuth2.GrantType", OAuth2.GrantType));
                parameters.Add(new ProviderParameter("OAuth2.AccessToken", OAuth2.AccessToken));
                parameters.Add(new ProviderParameter("OAuth2.RefreshToken", OAuth2.RefreshToken));
                parameters.Add(new ProviderParameter("OAuth2.TokenExpires", OAuth2.TokenExpires.ToString("o")));

                if (OAuth2.RedirectPort > 0)
                {
                    parameters.Add(new ProviderParameter("OAuth2.RedirectPort", OAuth2.RedirectPort.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }
            }

            if (AuthorizationHeader != null)
            {
                parameters.Add(new ProviderParameter("AuthorizationHeader.Type", AuthorizationHeader.Type));
                parameters.Add(new ProviderParameter("AuthorizationHeader.Token", SecurityService.EncryptValue(AuthorizationHeader.Token)));
            }

            parameters.Add(new ProviderParameter("ConfigurationXml", ConfigurationXml));
            parameters.AddRange(Parameters);

            return parameters;
        }

        /// <summary>
        /// Without a registry key the reader itself is returned; with one, it is wrapped in
        /// JsonDataSourceReaderWithRegistry.
        /// </summary>
        public object GetRegistryInterface()
        {
            return string.IsNullOrEmpty(RegistryKey) ? this : (object)new JsonDataSourceReaderWithRegistry(this);
        }

        /* Connection Registry View Folders */
        public RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return new RegistryConnectionInfo
            {
                GroupName = "JSON API",
                ConnectionGroupImage = RegistryImageEnum.webservice,
                ConnectionImage = RegistryImageEnum.webservice
            };
        }

        /// <summary>
        /// Builds one folder whose items are the datasource names from the connector. Each item is
        /// tagged with ParameterName "Datasource" and this reader's type name.
        /// </summary>
        public RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            var groupItem = new RegistryFolderType
            {
                DataType = InstanceHelper.GetTypeNameString(GetType()),
                Image = RegistryImageEnum.table,
                Preview = true,
                ParameterName = "Datasource"
            };

            groupItem.AddFolderItems(GetDatasources());

            return new RegistryViewContainer(groupItem, null);
        }

        public object GetRegistryViewConfigurationInterface()
        {
            return null;
        }

        /// <summary>
        /// Converts the OAuth2 settings into an OAuthConfiguration, checking required fields in
        /// this order: the settings object, AuthoriseUrl for authorization code, TokenUrl always,
        /// ClientId for client credentials, and Username for the password grant. Each failure
        /// throws ArgumentNullException naming the field.
        /// </summary>
        public override OAuthConfiguration GetOAuthConfiguration()
        {
            var oAuth2 = OAuth2 ?? throw new ArgumentNullException(nameof(OAuth2));

            if (oAuth2.IsAuthorizationCode && string.IsNullOrEmpty(oAuth2.AuthoriseUrl))
            {
                throw new ArgumentNullException(nameof(OAuth2.AuthoriseUrl));
            }

            if (string.IsNullOrEmpty(oAuth2.TokenUrl))
            {
                throw new ArgumentNullException(nameof(OAuth2.TokenUrl));
            }

            if (oAuth2.IsClientCredentials && string.IsNullOrEmpty(oAuth2.ClientId))
            {
                throw new ArgumentNullException(nameof(OAuth2.ClientId));
            }

            if (oAuth2.IsPassword && string.IsNullOrEmpty(oAuth2.Username))
            {
                throw new ArgumentNullException(nameof(OAuth2.Username));
            }

            // Stored secrets and tokens are passed through DecyptValue here. A certificate object
            // is created only when a thumbprint is present.
            var config = new OAuthConfiguration
            {
                AuthoriseUrl = oAuth2.AuthoriseUrl,
                TokenUrl = oAuth2.TokenUrl,
                ClientID = oAuth2.ClientId,
                ClientSecret = SecurityService.DecyptValue(oAuth2.ClientSecret),
                Username = oAuth2.Username,
                Password = SecurityService.DecyptValue(oAuth2.Password),
                GrantType = oAuth2.GrantType,
                Scope = oAuth2.Scope,
                Prompt = oAuth2.Prompt,
                AccessToken = SecurityService.DecyptValue(oAuth2.AccessToken),
                RefreshToken = SecurityService.DecyptValue(oAuth2.RefreshToken),
                TokenExpires = oAuth2.TokenExpires,
                Certificate = !string.IsNullOrEmpty(oAuth2.CertificateThumbprint) ? new OAuthConfigurationCertificate { Thumbprint = oAuth2.CertificateThumbprint } : null,
                RedirectPort = oAuth2.RedirectPort,
                EnableTrace = EnableTrace,
            };

            return config;
        }

        /// <summary>
        /// Builds the authorization-code URL: client_id, response_type=code and
        /// response_mode=query, then prompt and scope when non-empty, then redirect_uri. The client
        /// id, scope and redirect URL go through Utility.EscapeUriString, while prompt is appended
        /// as is.
        /// </summary>
        public override string GetOAuthAuthoriseUrl(OAuthConfiguration configuration, string redirectUrl)
        {
            var url = configuration.AuthoriseUrl + "?client_id=" + Utility.EscapeUriString(configuration.ClientID) + "&response_type=code&response_mode=query";

            if (!string.IsNullOrEmpty(configuration.Prompt))
            {
                url += "&prompt=" + configuration.Prompt;
            }
            if (!string.IsNullOrEmpty(configuration.Scope))
            {
                url += "&scope=" + Utility.EscapeUriString(configuration.Scope);
            }

            url += "&redirect_uri=" + Utility.EscapeUriString(redirectUrl);
            return url;
        }

        /// <summary>
        /// Update the OAuth Configuration from the specific Response format
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="response"></param>
        public override void UpdateOAuthConfigurationFromResponse(OAuthConfiguration configuration, IDictionary<string, object> response)
        {
            OAuthOperation.UpdateDefaultTokenResponse(configuration, response);
        }

        /// <summary>
        /// Called with new tokens. They are stored encrypted on OAuth2, and the whole registry item
        /// is rewritten through the provider kept by InitializeFromRegistry (null if that was never
        /// called). Nothing happens when OAuth2 is null.
        /// </summary>
        public override void UpdateOAuthConfiguration(OAuthConfiguration configuration)
        {
            // Update Access Token and Then Update Registry Item
            if (OAuth2 != null)
            {
                OAuth2.AccessToken = SecurityService.EncryptValue(configuration.AccessToken);
                OAuth2.RefreshToken = SecurityService.EncryptValue(configuration.RefreshToken);
                OAuth2.TokenExpires = configuration.TokenExpires;
                UpdateRegistry(_registryProvider, RegistryKey, GetRegistryInitializationParameters());
            }
        }

        /// <summary>
        /// Shows the OAuth web dialog modally and reports whether it closed with OK. The field is
        /// cleared afterwards, so later CloseMe or CancelMe calls do nothing.
        /// </summary>
        public bool ShowDialog(string url)
        {
            bool result;
            using (_dialog = new OAuthWebConnection(url))
            {
                result = _dialog.ShowDialog() == DialogResult.OK;
            }
            _dialog = null;
            return result;
        }

        public void CloseMe()
        {
            _dialog?.CloseMe();
        }

        public void CancelMe()
        {
            _dialog?.CancelMe();
        }

        /// <summary>
        /// Builds a request helper with the engine's parameters and prepared authentication but no
        /// schema or store, for calls made outside a table read.
        /// </summary>
        public HttpWebRequestHelper GetRequestHelper()
        {
            var engine = GetEngine(false);

            var context = new JsonDataContext
            {
                SourceReader = this,
                Parameters = engine.Parameters.ToDictionary(k => k.Name, v => v.Value),
                Authentication = engine.Authentication,
                EnableTrace = EnableTrace
            };

            return context.GetWebRequestHelper();
        }

        public IEnumerable<string> GetDatasources()
        {
            // Lists datasource names from the cached engine, in the connector's order.
            return GetEngine(false).Datasources.Select(p => p.Name);
        }

        public string GetConnectorName()
        {
            var connector = GetEngine(false);
            return connector.Name;
        }

        /// <summary>
        /// Runs a GET against the given URL with the connector's authentication and returns the
        /// parsed JSON.
        /// </summary>
        public JToken ExecuteGetRequest(string url)
        {
            var engine = GetEngine(false);

            var context = new JsonDataContext
            {
                SourceReader = this,
                Parameters = engine.Parameters.ToDictionary(k => k.Name, v => v.Value),
                Authentication = engine.Authentication,
                EnableTrace = EnableTrace
            };

            return context.GetWebRequestHelper().GetRequestAsJson(url);
        }

        /// <summary>
        /// Reads a local file in full and parses it with the same JSON conversion used for HTTP
        /// responses.
        /// </summary>
        public JToken ExecuteOpenFileRequest(string path)
        {
            using (var reader = new System.IO.StreamReader(System.IO.File.OpenRead(path)))
            {
                return HttpWebRequestHelper.FromJson(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Looks the name up case-insensitively in the engine's parameters, not in this reader's
        /// Parameters list, and returns the first match or null.
        /// </summary>
        public string GetParameterValue(string name)
        {
            foreach (var param in GetEngine(false).Parameters)
            {
                if (string.Equals(param.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return param.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Updates the matching parameter (case-insensitive) or adds a new one, then rebuilds the
        /// engine so the configuration is parsed with the new value.
        /// </summary>
        public void SetParameterValue(string name, string value)
        {
            if (TryGetParameterValue(Parameters, name, out var param))
            {
                param.Value = value;
            }
            else
            {
                Parameters.Add(new ProviderParameter(name, value));
            }

            GetEngine(true); // Force Engine To Update.
        }

        /// <summary>
        /// Finds the first parameter whose name matches case-insensitively; value is null when
        /// there is none.
        /// </summary>
        private bool TryGetParameterValue(IEnumerable<ProviderParameter> list, string name, out ProviderParameter value)
        {
            value = list.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            return value != null;
        }

        public void SetWriterCallback(JsonWriterCallback<ProjectAutomationItemInfo>.ItemCallback addItem,
                                      JsonWriterCallback<ProjectAutomationItemInfo>.ItemCallback updateItem,
                                      JsonWriterCallback<ProjectAutomationItemInfo>.ItemCallback deleteItem)
        {
            // The existing callback object is reused rather than replaced, so a writer already
            // returned by GetWriter sees the new delegates.
            _writerCallback = _writerCallback ?? new JsonWriterCallback();
            _writerCallback.AddItemCallback = addItem;
            _writerCallback.UpdateItemCallback = updateItem;
            _writerCallback.DeleteItemCallback = deleteItem;
        }

        public void SetWriterBatchCallback(JsonWriterCallback<ProjectAutomationBatchInfo>.ItemCallback addItem,
                                           JsonWriterCallback<ProjectAutomationBatchInfo>.ItemCallback updateItem,
                                           JsonWriterCallback<ProjectAutomationBatchInfo>.ItemCallback deleteItem)
        {
            // As with the single-item callback, the same object is kept so that batch writers
            // created earlier pick up the new delegates.
            _writerBatchCallback = _writerBatchCallback ?? new JsonWriterBatchCallback();
            _writerBatchCallback.AddItemCallback = addItem;
            _writerBatchCallback.UpdateItemCallback = updateItem;
            _writerBatchCallback.DeleteItemCallback = deleteItem;
        }

        /// <summary>
        /// User parameters that fill {name} placeholders in authentication values and override
        /// connector defaults when the configuration is parsed. They are edited in the property
        /// grid and rewritten by Initialize, InitializeFromRegistry and SetParameterValue.
        /// </summary>
        [Category("Configuration"), Editor(typeof(ProviderParameterEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public List<ProviderParameter> Parameters { get; } = new List<ProviderParameter>();
    }
}
