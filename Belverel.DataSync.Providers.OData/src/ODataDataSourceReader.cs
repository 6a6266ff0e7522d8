using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.OData.TypeConverters;
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Csdl;
using Newtonsoft.Json.Linq;

namespace Belverel.DataSync.Providers.OData
{
    /// <summary>
    /// Reader of one entity set of an OData v4 service: the schema comes from the service's $metadata (CSDL), rows
    /// from the JSON collection ($select/$expand built from the mapped columns and bindings, following
    /// @odata.nextLink). Each row is identified by its entity key and its @odata.etag, which the writer sends back
    /// as If-Match. Credentials: an OAuth 2 access token (Bearer) or Windows (network) credentials.
    /// </summary>
    [ProviderInfo(Name = "OData v4", Description = "Read and write the entities of an OData v4 service", Group = "Web")]
    [DataTransformAssemblyReference(AssemblyReference = "Microsoft.OData.Edm.dll")]
    [DataTransformAssemblyReference(AssemblyReference = "Newtonsoft.Json.dll")]
    public class ODataDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry
    {
        private const string DefaultEntityUrlItemConvention = "{entity}({key})";

        private ConnectionInterface _connectionIf;
        private IEdmModel _model;

        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        [Category("Connection")]
        [Description("The OData Service URL.")]
        public string ServiceUrl { get; set; }

        [Category("Connection")]
        [Description("Add to the Service URL when calling the service.")]
        public string ServiceAppendUrl { get; set; }

        [Category("Connection")]
        [Description("The Entity in the Service to Return.")]
        [TypeConverter(typeof(EntityTypeConverter))]
        public string Entity { get; set; }

        [Category("Connection")]
        public string EntityKey { get; set; }

        [Category("Connection")]
        public string EntityKeyTypeName { get; set; }

        [Category("Connection")]
        [Description("OData URL Item Navigation Convention")]
        public string EntityUrlItemConvention { get; set; } = DefaultEntityUrlItemConvention;

        [Category("Configuration")]
        [Description("Show OData Navigation Properties in the Data Schema")]
        public bool ShowNavigationProperties { get; set; }

        [Category("Configuration")]
        [Description("Auto expand OData Navigation Properties in the Data Schema")]
        public bool AutoExpandNavigationProperties { get; set; } = true;

        [Category("Configuration")]
        [Description("Auto select OData Properties in the Data Schema")]
        public bool AutoSelectProperties { get; set; } = true;

        [Category("Configuration")]
        [Description("Auto request the next page of results")]
        public bool AutoPageResults { get; set; } = true;

        [Category("OData.Uri"), DisplayName("$select")]
        public string UriSelectParameter { get; set; }

        [Category("OData.Uri"), DisplayName("$expand")]
        public string UriExpandParameter { get; set; }

        [Category("OData.Uri"), DisplayName("$filter")]
        public string UriFilterParameter { get; set; }

        [Category("OData.Uri"), DisplayName("$orderby")]
        public string UriOrderByParameter { get; set; }

        [Category("OData.Uri"), DisplayName("$top")]
        public string UriTopParameter { get; set; }

        [Category("OData.Uri"), DisplayName("$search")]
        public string UriSearchParameter { get; set; }

        [Category("OData.Uri")]
        [Description("Additional parameters passed to OData URI")]
        public string UriAdditionalParameter { get; set; }

        [Category("Credentials")]
        [Description("OAuth2 connection Credentials")]
        public OAuth2ConnectionProperties OAuth2 { get; set; }

        [Category("Credentials")]
        [Description("Windows connection Credentials")]
        public WindowsAuthConnectionProperties Windows { get; set; }

        [Category("Writer")]
        [Description("Writer Class Implementation")]
        [TypeConverter(typeof(WriterTypeConverter))]
        public string WriterClassName { get; set; } = typeof(ODataDefaultDataSourceWriter).FullName;

        [Category("Writer")]
        [Description("Add the Additional Uri Parameter to the Write API Call")]
        public bool IncludeUriAdditionalParameterInWrite { get; set; }

        [Category("Debug")]
        [Description("Enable HTTP Request Tracing")]
        public bool EnableTrace { get; set; }

        [Category("Columns")]
        [Description("OData Column Bindings")]
        [Editor(typeof(CollectionEditors.ODataColumnBindingPropertyEditor), typeof(UITypeEditor))]
        public List<ODataColumnBinding> Bindings { get; set; } = new List<ODataColumnBinding>();

        [Category("Connection")]
        [Description("OData Service HTTP Request Timeout.")]
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);

        /// <summary>
        /// The HTTP client of this reader; the writer sends its requests through it too.
        /// </summary>
        [Browsable(false)]
        public HttpWebRequestHelper WebRequestService { get; } = new HttpWebRequestHelper();

        public ODataDataSourceReader()
        {
            SupportsIncrementalReconciliation = false;
        }

        /// <summary>
        /// Puts the connection's credentials on the HTTP client: an OAuth 2 access token as Authorization header,
        /// else Windows (network) credentials.
        /// </summary>
        public void ApplyCredentials()
        {
            WebRequestService.TraceEnabled = EnableTrace;
            WebRequestService.Timeout = Timeout;

            if (!string.IsNullOrEmpty(OAuth2?.AccessToken))
            {
                WebRequestService.SetAuthorizationHeader(string.IsNullOrEmpty(OAuth2.TokenType) ? "Bearer" : OAuth2.TokenType, SecurityService.DecyptValue(OAuth2.AccessToken));
            }
            else if (!string.IsNullOrEmpty(Windows?.Username))
            {
                WebRequestService.Credentials = new NetworkCredential(Windows.Username, SecurityService.DecyptValue(Windows.Password), Windows.Domain);
            }
        }

        public IDataSourceSecurityService GetSecurityService() => SecurityService;

        /// <summary>
        /// The service model from $metadata, read once per reader.
        /// </summary>
        public IEdmModel GetModel()
        {
            if (_model == null)
            {
                ApplyCredentials();

                var metadata = WebRequestService.GetRequestAsString(WebRequestService.CombinePaths(ServiceUrl, "$metadata"));

                using (var reader = XmlReader.Create(new StringReader(metadata)))
                {
                    if (!CsdlReader.TryParse(reader, true, out IEdmModel model, out IEnumerable<Microsoft.OData.Edm.Validation.EdmError> errors))
                    {
                        throw new InvalidDataException("OData $metadata could not be read: " + string.Join("; ", errors.Select(e => e.ErrorMessage)));
                    }

                    _model = model;
                }
            }

            return _model;
        }

        /// <summary>
        /// The names of the service's entity sets and singletons.
        /// </summary>
        public List<string> GetSchemaEntities()
        {
            return GetModel().EntityContainer.Elements
                .Where(e => e.ContainerElementKind == EdmContainerElementKind.EntitySet || e.ContainerElementKind == EdmContainerElementKind.Singleton)
                .Select(e => e.Name)
                .ToList();
        }

        private IEdmEntityType GetEntityType()
        {
            var element = GetModel().EntityContainer.FindEntitySet(Entity) as IEdmNavigationSource ?? GetModel().EntityContainer.FindSingleton(Entity);

            if (element == null)
            {
                throw new ArgumentException($"The OData service has no entity set named '{Entity}'.");
            }

            return element.EntityType();
        }

        public override DataSchema GetDefaultDataSchema()
        {
            var entityType = GetEntityType();
            var keys = new Dictionary<string, IEdmStructuralProperty>();
            var columns = new List<DataSchemaItem>();

            ODataDataSourceReaderHelper.GetColumns(entityType, keys, columns, ShowNavigationProperties);

            // The first key gives the row identity the writer addresses entities by.
            var key = keys.Values.FirstOrDefault();
            if (key != null && string.IsNullOrEmpty(EntityKey))
            {
                EntityKey = key.Name;
                EntityKeyTypeName = ODataDataSourceReaderHelper.ODataTypeToSystemType(key.Type.Definition.ToString()).FullName;
            }

            var schema = new DataSchema();
            schema.Map.AddRange(columns);

            foreach (var binding in Bindings)
            {
                if (!schema.Map.Any(p => p.ColumnName.Equals(binding.ColumnName, StringComparison.OrdinalIgnoreCase)))
                {
                    schema.Map.Add(new DataSchemaItem(binding.ColumnName, DataTypeConverter.GetType(binding.ColumnDataType ?? typeof(string).FullName), false, false, true));
                }
            }

            return schema;
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            if (string.IsNullOrEmpty(EntityKey))
            {
                GetDefaultDataSchema();
            }

            dt.AddIdentifierColumn(DataTypeConverter.GetType(EntityKeyTypeName ?? typeof(string).FullName), typeof(string));

            var mapping = new DataSchemaMapping(SchemaMap, Side);
            var columns = SchemaMap.GetIncludedColumns();
            var bindings = Bindings.ToDictionary(k => k.ColumnName, StringComparer.OrdinalIgnoreCase);

            ApplyCredentials();

            string url = WebRequestService.CombinePaths(ServiceUrl, string.IsNullOrEmpty(ServiceAppendUrl) ? Entity : ServiceAppendUrl.Replace("{entity}", Entity));
            var query = GetQuery(mapping, columns, bindings);
            if (!string.IsNullOrEmpty(query))
            {
                url = url + "?" + query;
            }

            while (!string.IsNullOrEmpty(url))
            {
                var response = WebRequestService.GetRequestAsJson(url);

                foreach (JObject item in (response["value"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var row = dt.NewRow();

                    foreach (var column in columns)
                    {
                        var destination = mapping.MapColumnToDestination(column);
                        JToken token;

                        if (bindings.TryGetValue(destination, out var binding))
                        {
                            var source = string.IsNullOrEmpty(binding.ColumnSourceProperty) ? binding.ColumnName : binding.ColumnSourceProperty;
                            token = ODataDataSourceReaderHelper.IsJsonPathExpression(source) ? item.SelectToken(source) : item[source];
                        }
                        else
                        {
                            token = item[destination];
                        }

                        row[column.ColumnName] = GetValue(token, column.DataType);
                    }

                    var key = DataSchemaTypeConverter.ConvertTo(GetValue(item[EntityKey], typeof(string)), DataTypeConverter.GetType(EntityKeyTypeName ?? typeof(string).FullName));

                    if (dt.Rows.AddWithIdentifier(row, key, (string)item["@odata.etag"]) == DataTableStore.ABORT)
                    {
                        return dt;
                    }
                }

                url = AutoPageResults ? (string)response["@odata.nextLink"] : null;
            }

            return dt;
        }

        private string GetQuery(DataSchemaMapping mapping, IEnumerable<DataSchemaItem> columns, IDictionary<string, ODataColumnBinding> bindings)
        {
            var parts = new List<string>();

            var select = AutoSelectProperties ? ODataDataSourceReaderHelper.GetSelectExpression(mapping, columns, bindings, UriSelectParameter) : UriSelectParameter;
            var expand = AutoExpandNavigationProperties ? ODataDataSourceReaderHelper.GetExpandExpression(GetEntityType(), mapping, columns, bindings, UriExpandParameter) : UriExpandParameter;

            if (!string.IsNullOrEmpty(select)) parts.Add("$select=" + Uri.EscapeDataString(select));
            if (!string.IsNullOrEmpty(expand)) parts.Add("$expand=" + Uri.EscapeDataString(expand));
            if (!string.IsNullOrEmpty(UriFilterParameter)) parts.Add("$filter=" + Uri.EscapeDataString(UriFilterParameter));
            if (!string.IsNullOrEmpty(UriOrderByParameter)) parts.Add("$orderby=" + Uri.EscapeDataString(UriOrderByParameter));
            if (!string.IsNullOrEmpty(UriTopParameter)) parts.Add("$top=" + Uri.EscapeDataString(UriTopParameter));
            if (!string.IsNullOrEmpty(UriSearchParameter)) parts.Add("$search=" + Uri.EscapeDataString(UriSearchParameter));
            if (!string.IsNullOrEmpty(UriAdditionalParameter)) parts.Add(UriAdditionalParameter);

            return string.Join("&", parts);
        }

        private static object GetValue(JToken token, Type dataType)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }

            if (typeof(JToken).IsAssignableFrom(dataType))
            {
                return token;
            }

            if (token is JValue value)
            {
                return DataSchemaTypeConverter.ConvertTo(value.Value, dataType);
            }

            return DataSchemaTypeConverter.ConvertTo(token.ToString(Newtonsoft.Json.Formatting.None), dataType);
        }

        public override IDataSourceWriter GetWriter()
        {
            var type = string.IsNullOrEmpty(WriterClassName) ? null : GetType().Assembly.GetType(WriterClassName);
            var writer = type == null ? new ODataDefaultDataSourceWriter() : (DataWriterProviderBase)Activator.CreateInstance(type);
            writer.SchemaMap = SchemaMap;
            return writer;
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("ServiceUrl", ServiceUrl, GetConfigKey("ServiceUrl")),
                new ProviderParameter("ServiceAppendUrl", ServiceAppendUrl, GetConfigKey("ServiceAppendUrl")),
                new ProviderParameter("Entity", Entity, GetConfigKey("Entity")),
                new ProviderParameter("EntityKey", EntityKey, GetConfigKey("EntityKey")),
                new ProviderParameter("EntityKeyTypeName", EntityKeyTypeName, GetConfigKey("EntityKeyTypeName")),
                new ProviderParameter("EntityUrlItemConvention", EntityUrlItemConvention, GetConfigKey("EntityUrlItemConvention")),
                new ProviderParameter("ShowNavigationProperties", ShowNavigationProperties.ToString(CultureInfo.InvariantCulture)),
                new ProviderParameter("AutoExpandNavigationProperties", AutoExpandNavigationProperties.ToString(CultureInfo.InvariantCulture)),
                new ProviderParameter("AutoSelectProperties", AutoSelectProperties.ToString(CultureInfo.InvariantCulture)),
                new ProviderParameter("AutoPageResults", AutoPageResults.ToString(CultureInfo.InvariantCulture)),
                new ProviderParameter("UriSelectParameter", UriSelectParameter, GetConfigKey("UriSelectParameter")),
                new ProviderParameter("UriExpandParameter", UriExpandParameter, GetConfigKey("UriExpandParameter")),
                new ProviderParameter("UriFilterParameter", UriFilterParameter, GetConfigKey("UriFilterParameter")),
                new ProviderParameter("UriOrderByParameter", UriOrderByParameter, GetConfigKey("UriOrderByParameter")),
                new ProviderParameter("UriTopParameter", UriTopParameter, GetConfigKey("UriTopParameter")),
                new ProviderParameter("UriSearchParameter", UriSearchParameter, GetConfigKey("UriSearchParameter")),
                new ProviderParameter("UriAdditionalParameter", UriAdditionalParameter, GetConfigKey("UriAdditionalParameter")),
                new ProviderParameter("WriterClassName", WriterClassName),
                new ProviderParameter("IncludeUriAdditionalParameterInWrite", IncludeUriAdditionalParameterInWrite.ToString(CultureInfo.InvariantCulture)),
                new ProviderParameter("EnableTrace", EnableTrace.ToString(CultureInfo.InvariantCulture)),
                new ProviderParameter("Timeout", Timeout.ToString("c", CultureInfo.InvariantCulture))
            };

            parameters.AddRange(GetCredentialParameters());

            // Each binding is one "Binding" parameter: ColumnName;ColumnDataType;Source;Target;Navigation.
            parameters.AddRange(Bindings.Select(b => new ProviderParameter("Binding", string.Join(";", b.ColumnName, b.ColumnDataType, b.ColumnSourceProperty, b.ColumnTargetProperty, b.ColumnNavigationProperty))));

            return parameters;
        }

        private IEnumerable<ProviderParameter> GetCredentialParameters()
        {
            if (OAuth2 != null)
            {
                yield return new ProviderParameter("OAuth_AuthoriseUrl", OAuth2.AuthoriseUrl);
                yield return new ProviderParameter("OAuth_TokenUrl", OAuth2.TokenUrl);
                yield return new ProviderParameter("OAuth_Resource", OAuth2.Resource);
                yield return new ProviderParameter("OAuth_Scope", OAuth2.Scope);
                yield return new ProviderParameter("OAuth_GrantType", OAuth2.GrantType);
                yield return new ProviderParameter("OAuth_ClientId", OAuth2.ClientId);
                yield return new ProviderParameter("OAuth_ClientSecret", SecurityService.EncryptValue(OAuth2.ClientSecret));
                yield return new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(OAuth2.AccessToken));
                yield return new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(OAuth2.RefreshToken));
                yield return new ProviderParameter("OAuth_TokenType", OAuth2.TokenType);
                yield return new ProviderParameter("OAuth_TokenExpires", OAuth2.Expires.ToString("o", CultureInfo.InvariantCulture));
            }

            if (Windows != null)
            {
                yield return new ProviderParameter("Windows_Username", Windows.Username);
                yield return new ProviderParameter("Windows_Password", SecurityService.EncryptValue(Windows.Password));
                yield return new ProviderParameter("Windows_Domain", Windows.Domain);
            }
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            base.Initialize(parameters);

            Bindings = new List<ODataColumnBinding>();

            foreach (var p in parameters)
            {
                AddConfigKey(p.Name, p.ConfigKey);

                if (!SetConnectionParameter(p))
                {
                    SetParameter(p);
                }
            }
        }

        private void SetParameter(ProviderParameter p)
        {
            switch (p.Name)
            {
                case "RegistryKey": RegistryKey = p.Value; break;
                case "ServiceAppendUrl": ServiceAppendUrl = p.Value; break;
                case "Entity": Entity = p.Value; break;
                case "EntityKey": EntityKey = p.Value; break;
                case "EntityKeyTypeName": EntityKeyTypeName = p.Value; break;
                case "EntityUrlItemConvention": EntityUrlItemConvention = string.IsNullOrEmpty(p.Value) ? DefaultEntityUrlItemConvention : p.Value; break;
                case "ShowNavigationProperties": if (bool.TryParse(p.Value, out bool show)) ShowNavigationProperties = show; break;
                case "AutoExpandNavigationProperties": if (bool.TryParse(p.Value, out bool expand)) AutoExpandNavigationProperties = expand; break;
                case "AutoSelectProperties": if (bool.TryParse(p.Value, out bool select)) AutoSelectProperties = select; break;
                case "AutoPageResults": if (bool.TryParse(p.Value, out bool page)) AutoPageResults = page; break;
                case "UriSelectParameter": UriSelectParameter = p.Value; break;
                case "UriExpandParameter": UriExpandParameter = p.Value; break;
                case "UriFilterParameter": UriFilterParameter = p.Value; break;
                case "UriOrderByParameter": UriOrderByParameter = p.Value; break;
                case "UriTopParameter": UriTopParameter = p.Value; break;
                case "UriSearchParameter": UriSearchParameter = p.Value; break;
                case "UriAdditionalParameter": UriAdditionalParameter = p.Value; break;
                case "WriterClassName": if (!string.IsNullOrEmpty(p.Value)) WriterClassName = p.Value; break;
                case "IncludeUriAdditionalParameterInWrite": if (bool.TryParse(p.Value, out bool include)) IncludeUriAdditionalParameterInWrite = include; break;
                case "EnableTrace": if (bool.TryParse(p.Value, out bool trace)) EnableTrace = trace; break;
                case "Timeout": if (TimeSpan.TryParse(p.Value, CultureInfo.InvariantCulture, out TimeSpan timeout)) Timeout = timeout; break;
                case "Binding":
                    if (!string.IsNullOrEmpty(p.Value))
                    {
                        var v = p.Value.Split(';');
                        string Part(int i) => v.Length > i && v[i].Length > 0 ? v[i] : null;
                        Bindings.Add(new ODataColumnBinding
                        {
                            ColumnName = Part(0),
                            ColumnDataType = Part(1) ?? typeof(string).FullName,
                            ColumnSourceProperty = Part(2),
                            ColumnTargetProperty = Part(3),
                            ColumnNavigationProperty = Part(4)
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// The connection part (service address and credentials), which the connection library also holds.
        /// </summary>
        private bool SetConnectionParameter(ProviderParameter p)
        {
            switch (p.Name)
            {
                case "ServiceUrl": ServiceUrl = p.Value; return true;
                case "OAuth_AuthoriseUrl": OAuth().AuthoriseUrl = p.Value; return true;
                case "OAuth_TokenUrl": OAuth().TokenUrl = p.Value; return true;
                case "OAuth_Resource": OAuth().Resource = p.Value; return true;
                case "OAuth_Scope": OAuth().Scope = p.Value; return true;
                case "OAuth_GrantType": OAuth().GrantType = p.Value; return true;
                case "OAuth_ClientId": OAuth().ClientId = p.Value; return true;
                case "OAuth_ClientSecret": OAuth().ClientSecret = p.Value; return true;
                case "OAuth_AccessToken": OAuth().AccessToken = p.Value; return true;
                case "OAuth_RefreshToken": OAuth().RefreshToken = p.Value; return true;
                case "OAuth_TokenType": OAuth().TokenType = p.Value; return true;
                case "OAuth_TokenExpires": if (DateTime.TryParse(p.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime expires)) OAuth().Expires = expires; return true;
                case "Windows_Username": WindowsAuth().Username = p.Value; return true;
                case "Windows_Password": WindowsAuth().Password = p.Value; return true;
                case "Windows_Domain": WindowsAuth().Domain = p.Value; return true;
                default: return false;
            }
        }

        private OAuth2ConnectionProperties OAuth() => OAuth2 = OAuth2 ?? new OAuth2ConnectionProperties();

        private WindowsAuthConnectionProperties WindowsAuth() => Windows = Windows ?? new WindowsAuthConnectionProperties();

        public void DisplayConfigurationUI(IntPtr parent)
        {
            Control host = Control.FromHandle(parent);
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = GetRegistryInterface();
            }

            _connectionIf.Font = host.Font;
            _connectionIf.Size = new System.Drawing.Size(host.Width, host.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            host.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// A service address and entity are needed and the entity must be in the service's model.
        /// </summary>
        public bool Validate()
        {
            try
            {
                if (string.IsNullOrEmpty(ServiceUrl) || string.IsNullOrEmpty(Entity))
                {
                    return false;
                }

                GetDefaultDataSchema();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "OData", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return false;
        }

        public IDataSourceReader GetReader() => this;

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            var item = provider.Get(RegistryKey);

            if (item != null)
            {
                foreach (var p in item.Parameters)
                {
                    SetConnectionParameter(p);
                }
            }
        }

        public object GetRegistryInterface()
        {
            if (string.IsNullOrEmpty(RegistryKey))
            {
                return this;
            }

            return new ODataDataSourceReaderWithRegistry(this);
        }

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            var parameters = new List<ProviderParameter> { new ProviderParameter("ServiceUrl", ServiceUrl) };
            parameters.AddRange(GetCredentialParameters());
            return parameters;
        }
    }
}
