/*
 * Reads and writes a tabular file (CSV, XML or Excel) through a storage provider, and also acts as
 * its own OAuth, registry and setup service. Two strategy objects hold the work: _provider, chosen
 * from ProviderType, and _handler, chosen from FileType and built on top of _provider. Every
 * change to either type rebuilds the handler, and a provider change rebuilds the provider first.
 * Initialization parameters are flattened to name and value pairs and read back in Initialize. The
 * OAuth flow runs through _oauthOperation, which calls back into this class for URLs, token
 * parameters, the web dialog and token storage in SharePointConfiguration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.OAuth;
using Belverel.DataSync.Providers.UI.OAuth;
using Belverel.DataSync.Providers.FileTable.Interfaces;
using Belverel.DataSync.Providers.FileTable.Models;
using Belverel.DataSync.Providers.FileTable.Providers.SharePoint;
using Belverel.DataSync.Providers.FileTable.Providers.SharePoint.TypeConverters;
using Belverel.DataSync.Providers.FileTable.TypeConverters;
using Belverel.DataSync.Providers.FileTable.Handlers.Csv;
using Belverel.DataSync.Providers.FileTable.Handlers.Xml;
using Belverel.DataSync.Providers.FileTable.Handlers.Excel;

namespace Belverel.DataSync.Providers.FileTable
{
    /// <summary>
    /// The converter hides option groups that do not match the current FileType or ProviderType.
    /// </summary>
    [TypeConverter(typeof(FileTableDataSourceReaderTypeConverter))]
    [ProviderIgnore]
    public class FileTableDataSourceReader : DataReaderProviderBase, ITableReader, IDataSourceSetup, IOAuthConfigurationService, IOAuthWebConnection, IDataSourceRegistry, IDataSourceRegistryView
    {
        private ConnectionInterface _connectionIf;
        private IDataSourceRegistryProvider _registryProvider;

        private OAuthAuthoriseOperation _oauthOperation;
        private OAuthWebConnection _dialog;

        [Browsable(false)]
        public string CacheFile
        {
            get
            {
                return _provider.CacheFile;
            }
        }

        [Browsable(false)]
        public bool FileExists
        {
            get
            {
                return _provider.FileExists;
            }
        }

        /// <summary>
        /// RefreshProperties.All makes a property grid re-query its properties after a change, so
        /// the converter can show the options group for the new type.
        /// </summary>
        [Category("Configuration")]
        [RefreshProperties(RefreshProperties.All)]
        public FileType FileType
        {
            get
            {
                return _fileType;
            }
            set
            {
                if (_fileType != value)
                {
                    _fileType = value;
                    // The handler is rebuilt only when the value actually changes; it always wraps
                    // the current _provider.
                    _handler = GetTableHandler(_fileType, _provider);
                }
            }
        }

        [Category("Configuration")]
        [ReadOnly(true)]
        public ProviderType ProviderType
        {
            get
            {
                return _providerType;
            }
            set
            {
                if (_providerType != value)
                {
                    _providerType = value;
                    // The provider is rebuilt before the handler, because the handler takes the
                    // provider in its constructor.
                    _provider = GetProviderHandler(_providerType);
                    _handler = GetTableHandler(_fileType, _provider);
                }
            }
        }

        [Category("Settings")]
        public string Path { get; set; }

        [Category("Connection")]
        [TypeConverterAttribute(typeof(SharePointConfigurationPropertyTypeConverter))]
        [DisplayName("SharePoint")]
        public SharePointConfiguration SharePointConfiguration { get; set; }

        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        /// <summary>
        /// Read-only and created once; Initialize fills it in place rather than replacing it.
        /// </summary>
        [Category("Configuration")]
        [TypeConverter(typeof(GenericPropertyTypeConverter))]
        public CsvFileOptions CsvFileOptions { get; } = new CsvFileOptions();

        [Category("Configuration")]
        [TypeConverter(typeof(GenericPropertyTypeConverter))]
        public XmlFileOptions XmlFileOptions { get; } = new XmlFileOptions();

        [Category("Configuration")]
        [TypeConverter(typeof(GenericPropertyTypeConverter))]
        public ExcelFileOptions ExcelFileOptions { get; } = new ExcelFileOptions();

        public FileTableDataSourceReader()
        {            
            // Default to SharePoint.
            SharePointConfiguration = new SharePointConfiguration();
            // The operation is given this instance in both roles, so it uses this class for OAuth
            // settings and for the web connection.
            _oauthOperation = new OAuthAuthoriseOperation(this, this);
            // _provider is created before _handler because the handler needs it. Both use the
            // default values of the type fields declared below.
            _provider = GetProviderHandler(this.ProviderType);
            _handler = GetTableHandler(this.FileType, _provider);
        }

        private ProviderType _providerType;
        private FileType _fileType;
        private ITableHandler _handler;
        private ITableFileProvider _provider;

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            return _handler.GetDataTable(this, dt);
        }

        public override DataSchema GetDefaultDataSchema()
        {
            return _handler.GetDataSchema(this);
        }

        /// <summary>
        /// Always emits RegistryKey, ProviderType, FileType and Path, then only the options for the
        /// current FileType, then the SharePoint settings. For an Excel reader the CSV and XML
        /// options are left out entirely.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parms = new List<ProviderParameter>()
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("ProviderType", ProviderType.ToString()),
                new ProviderParameter("FileType", FileType.ToString()),
                new ProviderParameter("Path", Path)
            };

            if (FileType == FileType.Csv)
            {
                ITableConfiguration config = CsvFileOptions;
                if (config != null)
                {
                    parms.AddRange(config.GetInitializationParameters(SecurityService));
                }
            }

            if (FileType == FileType.Xml)
            {
                ITableConfiguration config = XmlFileOptions;
                if (config != null)
                {
                    parms.AddRange(config.GetInitializationParameters(SecurityService));
                }
            }

            if (FileType == FileType.Excel)
            {
                ITableConfiguration config = ExcelFileOptions;
                if (config != null)
                {
                    parms.AddRange(config.GetInitializationParameters(SecurityService));
                }
            }

            ITableConfiguration sp = SharePointConfiguration;
            if (sp != null)
            {
                parms.AddRange(sp.GetInitializationParameters(SecurityService));
            }

            return parms;
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            // Unknown names are ignored here, because the same list is also handed to the option
            // objects below.
            foreach (var p in parameters)
            {
                switch (p.Name)
                {
                    case "RegistryKey":
                        RegistryKey = p.Value;
                        break;
                    case "ProviderType":
                        // The backing field is set directly, so no provider or handler is rebuilt
                        // per parameter. If the value does not parse, the previous type is kept.
                        if (Enum.TryParse(p.Value, true, out ProviderType pt))
                        {
                            _providerType = pt;
                        }
                        break;
                    case "FileType":
                        if (Enum.TryParse(p.Value, true, out FileType ft))
                        {
                            _fileType = ft;
                        }
                        break;
                    case "Path":
                        Path = p.Value;
                        break;
                }
            }

            // This runs after the loop, so the options chosen are the ones for the FileType just
            // read from the parameters.
            if (FileType == FileType.Csv)
            {
                ITableConfiguration config = CsvFileOptions;
                if (config != null)
                {
                    config.Initialize(parameters);
                }
            }
            
            if (FileType == FileType.Xml)
            {
                ITableConfiguration config = XmlFileOptions;
                if (config != null)
                {
                    config.Initialize(parameters);
                }
            }

            if(FileType == FileType.Excel)
            {
                ITableConfiguration config = ExcelFileOptions;
                if(config != null)
                {
                    config.Initialize(parameters);
                }
            }
            
            ITableConfiguration sp = SharePointConfiguration;
            if(sp != null)
            {
                sp.Initialize(parameters);
            }
            
            // The provider and handler are rebuilt once here, after all types are known.
            _provider = GetProviderHandler(this.ProviderType);
            _handler = GetTableHandler(this.FileType, _provider);
        }

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            // Kept so that UpdateOAuthConfiguration can later save refreshed tokens back to the
            // same registry.
            _registryProvider = provider;
            var item = provider.Get(RegistryKey);
            // Registry values are applied only for a SharePoint reader whose key matches a stored
            // item.
            if (item != null && this.ProviderType == ProviderType.SharePoint && this.SharePointConfiguration != null)
            {
                this.SharePointConfiguration.InitializeFromRegistry(item.Parameters);
            }
        }

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            var parms = new List<ProviderParameter>();

            if (this.ProviderType == ProviderType.SharePoint && this.SharePointConfiguration != null)
            {
                // Get the SharePoint Parameters if set.
                parms.AddRange(this.SharePointConfiguration.GetRegistryInitializationParameters(SecurityService));
            }

            return parms;
        }

        public object GetRegistryInterface()
        {
            return this;
        }

        public override IDataSourceWriter GetWriter()
        {
            return _provider.GetWriter(this, _handler);
        }

        /// <summary>
        /// The configuration control is created once and reused, and it is docked to fill the
        /// native parent window found from the handle.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            var p = Control.FromHandle(parent);
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface(this);
            }

            _connectionIf.Font = p.Font;
            _connectionIf.Size = new System.Drawing.Size(p.Width, p.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            p.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            // Returns false if the configuration UI was never displayed.
            return _connectionIf?.ValidateForm() ?? false;
        }

        public IDataSourceReader GetReader()
        {
            // The control's reader is this same instance, after its Path has been copied from the
            // text box.
            FileTableDataSourceReader reader = _connectionIf?.GetReader() ?? this;
            // The extension is lower-cased before matching, so "Report.XLSX" gives ".xlsx" and
            // selects Excel. Other extensions, such as ".csv", leave FileType as it was.
            switch (System.IO.Path.GetExtension(Path).ToLower())
            {
                case ".xml":
                    reader.FileType = FileType.Xml;
                    break;
                case ".xlsx":
                case ".xls":
                    reader.FileType = FileType.Excel;
                    break;
            }

            return reader;
        }

        public void BeginOAuthAuthorize()
        {
            _oauthOperation.Authorize();
        }

        /// <summary>
        /// Unlike the overload above, this refreshes an existing token when possible instead of
        /// always starting a new authorization.
        /// </summary>
        public void BeginOAuthAuthorize(IOAuthWebConnection connection)
        {
            _oauthOperation.AuthorizeOrRefreshToken();
        }

        public OAuthConfiguration GetOAuthConfiguration()
        {
            ITableOAuthOperation sp = SharePointConfiguration;
            return sp?.GetOAuthConfiguration(SecurityService);
        }

        public string GetOAuthAuthoriseUrl(OAuthConfiguration configuration, string redirectUrl)
        {
            ITableOAuthOperation sp = SharePointConfiguration;
            return sp?.GetOAuthAuthoriseUrl(configuration, redirectUrl);
        }

        public IDictionary<string, string> GetOAuthTokenParameters(OAuthConfiguration configuration, string code, string redirectUrl)
        {
            // The client credentials flow needs no code or redirect URL; otherwise the
            // authorization code flow is used.
            if (configuration.IsClientCredentials)
            {
                return _oauthOperation.GetDefaultClientCredentialsFlowTokenParameters(configuration);
            }
            return _oauthOperation.GetDefaultAuthorizationCodeFlowTokenParameters(configuration, code, redirectUrl);
        }

        public IDictionary<string, string> GetOAuthRefreshTokenParameters(OAuthConfiguration configuration)
        {
            return _oauthOperation.GetDefaultRefreshTokenFlowTokenParameters(configuration);
        }

        public void UpdateOAuthConfigurationFromResponse(OAuthConfiguration configuration, IDictionary<string, object> response)
        {
            _oauthOperation.UpdateDefaultTokenResponse(configuration, response);
        }

        public void UpdateOAuthConfiguration(OAuthConfiguration configuration)
        {
            // New token values are stored in the SharePoint settings and then written to the
            // registry entry under RegistryKey.
            ITableOAuthOperation sp = this.SharePointConfiguration;
            if (sp != null)
            {
                sp.UpdateOAuthConfiguration(configuration);
                UpdateRegistry(_registryProvider, this.RegistryKey, GetRegistryInitializationParameters());
            }
        }

        /// <summary>
        /// _dialog is kept while the modal dialog is open so that CloseMe and CancelMe can reach
        /// it. It is cleared afterwards, so those calls do nothing outside a dialog.
        /// </summary>
        public bool ShowDialog(string url)
        {
            bool result = false;
            using (_dialog = new OAuthWebConnection(url))
            {
                result = _dialog.ShowDialog() == DialogResult.OK;
            }
            _dialog = null;
            return result;
        }

        public void CloseMe()
        {
            if (_dialog != null)
            {
                _dialog.CloseMe();
            }
        }

        public void CancelMe()
        {
            if (_dialog != null)
            {
                _dialog.CancelMe();
            }
        }

        /// <summary>
        /// Refreshes the token if needed, then decrypts the stored access token before returning
        /// it.
        /// </summary>
        string ITableReader.GetAccessToken()
        {
            OAuthConfiguration config = _oauthOperation.AuthorizeOrRefreshToken();
            return SecurityService.DecyptValue(config.AccessToken);
        }

        /// <summary>
        /// A new handler is created on each call; any other FileType value throws
        /// NotSupportedException.
        /// </summary>
        private ITableHandler GetTableHandler(FileType fileType, ITableFileProvider provider)
        {
            switch (fileType)
            {
                case FileType.Csv:
                    return new Handlers.Csv.CsvFileHandler(provider);
                case FileType.Xml:
                    return new Handlers.Xml.XmlFileHandler(provider);
                case FileType.Excel:
                    return new Handlers.Excel.ExcelFileHandler(provider);
            }

            throw new NotSupportedException(fileType.ToString());
        }

        /// <summary>
        /// SharePoint is the only provider; any other value throws NotSupportedException.
        /// </summary>
        private ITableFileProvider GetProviderHandler(ProviderType providerType)
        {
            switch (providerType)
            {
                case ProviderType.SharePoint:
                    return new Providers.SharePoint.SharePointProvider();
            }

            throw new NotSupportedException(providerType.ToString());
        }

        /// <summary>
        /// The base reader returns null from the registry view methods;
        /// SharePointTableDataSourceReader overrides the first two.
        /// </summary>
        public virtual RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return null;
        }

        public virtual RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            return null;
        }

        public object GetRegistryViewConfigurationInterface()
        {
            return null;
        }
    }
}
