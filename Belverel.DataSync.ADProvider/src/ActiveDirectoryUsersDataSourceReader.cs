namespace Belverel.DataSync.ADProvider
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.DirectoryServices;
    using System.Drawing.Design;
    using System.Linq;
    using System.Windows.Forms;
    using Belverel.DataSync.Interfaces;
    using Belverel.DataSync.Providers;
    using TypeConverters;

    /// <summary>
    /// Reads directory objects found by an LDAP filter below a path into rows, one column per
    /// configured attribute (ADProperty), and writes changes back through
    /// ActiveDirectoryUsersDataSourceWriter. The row identifier is the object's LDAP path.
    /// </summary>
    public class ActiveDirectoryUsersDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry
    {
        private IDataSourceRegistryProvider _registryProvider;
        private PropertyGrid _connectionIf;
        private readonly ADHelper _helper = new ADHelper();

        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey { get; set; }

        [Category("Connection"), Editor(typeof(CredentialsTypeEditor), typeof(UITypeEditor))]
        public string Username { get; set; }

        [Browsable(false)]
        public string Password { get; set; }

        [Category("Connection"), Description("The Url used to connect to your Active Directory.")]
        public string LDAPPath { get; set; }

        [Category("Connection"), Description("Connect with SSL/TLS.")]
        public bool UseSecureSocketsLayer { get; set; }

        [Category("Settings"), Description("The Filter Expression used when returning objects from your Active Directory."), Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string LDAPFilter { get; set; }

        [Category("Settings"), Description("The Properties to return from the Active Directory."), Editor(typeof(ADPropertyEditor), typeof(UITypeEditor))]
        public List<ADProperty> Properties { get; set; }

        [Category("Connection.Writer"), Description("The Active Directory Schema Type to Create when adding new items."), TypeConverter(typeof(SchemaTypeConverter))]
        public string SchemaClassName { get; set; }

        [Category("Connection.Writer"), Description("The Name Format to use when Creating new items in Active Directory.")]
        public string SchemaItemFormat { get; set; }

        [Category("Settings"), Description("The number of Items to return in each request (Max 1000).")]
        public int PageSize { get; set; }

        public ActiveDirectoryUsersDataSourceReader()
        {
            LDAPPath = "LDAP://";
            LDAPFilter = "(&(objectCategory=person)(objectClass=user))";
            Properties = new List<ADProperty>(_helper.defaultProperties);
            SchemaClassName = "user";
            SchemaItemFormat = "CN={Display Name}";
            PageSize = 1000;
        }

        public override DataSchema GetDefaultDataSchema()
        {
            var schema = new DataSchema();

            foreach (var p in Properties)
            {
                schema.Map.Add(new DataSchemaItem(p.Name, Type.GetType(p.DataType) ?? typeof(string), false, p.ReadOnly, true, -1));
            }

            return schema;
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            dt.AddIdentifierColumn(typeof(string));

            var mapping = new DataSchemaMapping(SchemaMap, Side);
            var properties = Properties.ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);

            using (var root = GetDirectoryEntry(LDAPPath))
            using (var searcher = new DirectorySearcher(root) { Filter = LDAPFilter, PageSize = PageSize })
            {
                searcher.PropertiesToLoad.Clear();
                searcher.PropertiesToLoad.AddRange(Properties.Select(p => p.AdName).Where(n => !n.Equals("accountexpirationdate", StringComparison.OrdinalIgnoreCase)).Concat(new[] { "accountExpires", "distinguishedName" }).Distinct(StringComparer.OrdinalIgnoreCase).ToArray());

                using (var results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        var row = dt.NewRow();

                        foreach (var column in SchemaMap.GetIncludedColumns())
                        {
                            var name = mapping.MapColumnToDestination(column);

                            // Attributes the object does not have leave the column empty.
                            if (properties.TryGetValue(name, out var p) && (result.Properties.Contains(p.AdName) || p.AdName.Equals("accountexpirationdate", StringComparison.OrdinalIgnoreCase)))
                            {
                                _helper.FillDataRow(result, row, p, column.ColumnName, column.DataType);
                            }
                        }

                        if (dt.Rows.AddWithIdentifier(row, result.Path) == DataTableStore.ABORT)
                            break;
                    }
                }
            }

            return dt;
        }

        public override IDataSourceWriter GetWriter()
        {
            return new ActiveDirectoryUsersDataSourceWriter { SchemaMap = SchemaMap };
        }

        internal DirectoryEntry GetDirectoryEntry(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            var authentication = UseSecureSocketsLayer ? AuthenticationTypes.Secure | AuthenticationTypes.Encryption : AuthenticationTypes.None;

            if (!string.IsNullOrEmpty(Username))
                return new DirectoryEntry(path, Username, SecurityService.DecyptValue(Password), authentication);

            return UseSecureSocketsLayer ? new DirectoryEntry(path, null, null, authentication) : new DirectoryEntry(path);
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            var properties = new List<ADProperty>();

            foreach (var p in parameters)
            {
                AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "RegistryKey": RegistryKey = p.Value; break;
                    case "Username": Username = p.Value; break;
                    case "Password": Password = p.Value; break;
                    case "LDAPPath": LDAPPath = p.Value; break;
                    case "LDAPFilter": LDAPFilter = p.Value; break;
                    case "SchemaClassName": SchemaClassName = p.Value; break;
                    case "SchemaItemFormat": SchemaItemFormat = p.Value; break;
                    case "UseSecureSocketsLayer":
                        if (bool.TryParse(p.Value, out var ssl)) UseSecureSocketsLayer = ssl;
                        break;
                    case "PageSize":
                        if (int.TryParse(p.Value, out var size)) PageSize = size;
                        break;
                    // One parameter per attribute: "adName;name;dataType;readOnly;tryParse".
                    case "Property":
                        if (!string.IsNullOrEmpty(p.Value)) properties.Add(ADProperty.FromConfigValue(p.Value));
                        break;
                }
            }

            if (properties.Count > 0)
                Properties = properties;
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("Username", Username, GetConfigKey("Username")),
                new ProviderParameter("Password", SecurityService.EncryptValue(Password), GetConfigKey("Password")),
                new ProviderParameter("LDAPPath", LDAPPath, GetConfigKey("LDAPPath")),
                new ProviderParameter("UseSecureSocketsLayer", UseSecureSocketsLayer.ToString(), GetConfigKey("UseSecureSocketsLayer")),
                new ProviderParameter("LDAPFilter", LDAPFilter, GetConfigKey("LDAPFilter")),
                new ProviderParameter("SchemaClassName", SchemaClassName, GetConfigKey("SchemaClassName")),
                new ProviderParameter("SchemaItemFormat", SchemaItemFormat, GetConfigKey("SchemaItemFormat")),
                new ProviderParameter("PageSize", PageSize.ToString(), GetConfigKey("PageSize"))
            };

            parameters.AddRange(Properties.Select(p => new ProviderParameter("Property", $"{p.AdName};{p.Name};{p.DataType};{p.ReadOnly};{p.TryParseValue}")));

            return parameters;
        }

        /// <summary>
        /// The connection library keeps the path and the credentials (LDAPPath, LDAPUsername,
        /// LDAPPassword, UseSecureSocketsLayer).
        /// </summary>
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            _registryProvider = provider;

            var item = provider.Get(RegistryKey);
            if (item == null)
                return;

            foreach (var p in item.Parameters)
            {
                switch (p.Name)
                {
                    case "LDAPPath": LDAPPath = p.Value; break;
                    case "LDAPUsername": Username = p.Value; break;
                    case "LDAPPassword": Password = p.Value; break;
                    case "UseSecureSocketsLayer":
                        if (bool.TryParse(p.Value, out var ssl)) UseSecureSocketsLayer = ssl;
                        break;
                }
            }
        }

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("LDAPPath", LDAPPath),
                new ProviderParameter("LDAPUsername", Username),
                new ProviderParameter("LDAPPassword", SecurityService.EncryptValue(Password)),
                new ProviderParameter("UseSecureSocketsLayer", UseSecureSocketsLayer.ToString())
            };
        }

        public object GetRegistryInterface()
        {
            return string.IsNullOrEmpty(RegistryKey) ? (object)this : new ActiveDirectoryUsersReaderWithRegistry(this);
        }

        public void DisplayConfigurationUI(IntPtr parent)
        {
            var parentControl = Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new PropertyGrid { SelectedObject = new ConnectionProperties(this) };
            }

            _connectionIf.Font = parentControl.Font;
            _connectionIf.Size = new System.Drawing.Size(parentControl.Width, parentControl.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            parentControl.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            return !string.IsNullOrEmpty(LDAPPath) && LDAPPath.Length > "LDAP://".Length;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }
    }
}
