using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.MSSharePoint2010
{
    /// <summary>
    /// Reads and writes the items of a SharePoint 2010 (on-premises) list through the site's Lists
    /// web service (_vti_bin/Lists.asmx), signed in by a SharePointSession (Windows, Forms or
    /// Federated). Items are read with GetListItems, QueryLimit a page, and written with
    /// UpdateListItems batches of UpdateBatchSize.
    /// </summary>
    [ProviderInfo(Name = "SharePoint 2010 List", Description = "Read/Write items in a SharePoint 2010 List", Group = "SharePoint")]
    public class SharePointDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceRegistryView
    {
        internal const string RowsetNamespace = "#RowsetSchema";

        private IDataSourceRegistryProvider _registryProvider;
        private PropertyGrid _connectionIf;

        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey { get; set; }

        [Category("Connection"), Description("The Url used to Connect to SharePoint.")]
        public string SharePointUrl { get; set; }

        [Category("Connection"), Description("The Authentication Mode used to connect to SharePoint.")]
        public WebSession.AuthenticationMode AuthenticationMode { get; set; }

        [Category("Connection"), Description("The username used to connect to SharePoint.")]
        public string Username { get; set; }

        [Browsable(false)]
        public string Password { get; set; }

        [Category("Connection"), Description("The domain used to connect to SharePoint.")]
        public string Domain { get; set; }

        [Category("Connection"), Description("The name of the List in SharePoint."), ProviderCacheSetting(Name = "SharePoint2010.List"), TypeConverter(typeof(TypeConverters.ListTypeConverter))]
        public string ListName { get; set; }

        [Category("Connection"), Description("The name of the View in SharePoint."), ProviderCacheSetting(Name = "SharePoint2010.View"), TypeConverter(typeof(TypeConverters.ViewTypeConverter))]
        public string ListView { get; set; }

        [Category("Connection"), Description("Override the View Filter with a CAML Query."), Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string ListViewCamlQuery { get; set; }

        [ReadOnly(true), Category("Connection"), Description("SharePoint Document Library.")]
        public bool IsDocumentLibrary { get; set; }

        [ReadOnly(true), Category("Connection"), Description("SharePoint Library Root Folder.")]
        public string RootFolder { get; set; }

        [ReadOnly(true), Category("Connection"), Description("SharePoint Library Folder.")]
        public string ListFolder { get; set; }

        [Category("Settings"), Description("The number of items that are sent to the SharePoint Server on each Http request.")]
        public int UpdateBatchSize { get; set; }

        [Category("Settings"), Description("The number of items that are returned from the SharePoint Server on each Http request.")]
        public int QueryLimit { get; set; }

        [Category("Settings"), Description("Cleans the values returned from SharePoint Lookup Columns.")]
        public bool TidyLookupData { get; set; }

        [Category("Settings"), Description("On update of Document Library post file and Metadata.")]
        public LibraryUpdateBehaviour DocumentLibraryUpdateBehaviour { get; set; }

        [Category("Settings"), Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling { get; set; }

        [Category("Settings"), Description("Displays all available the columns from the List schema.")]
        public bool ShowAllColumns { get; set; }

        [Category("Settings"), Description("Default Http WebRequest Timeout")]
        public TimeSpan Timeout { get; set; }

        public SharePointDataSourceReader()
        {
            UpdateBatchSize = 50;
            QueryLimit = 1000;
            TidyLookupData = true;
            DateTimeHandling = DateTimeKind.Utc;
            Timeout = TimeSpan.FromMinutes(5);
        }

        #region Lists web service

        /// <summary>A session signed in to the site with the connection's scheme and credentials.</summary>
        internal SharePointSession GetSession()
        {
            var session = new WebSession { AuthenticationScheme = AuthenticationMode };
            return new SharePointSession(session, Username, SecurityService == null ? Password : SecurityService.DecyptValue(Password), Domain);
        }

        /// <summary>The site's Lists.asmx client, with the reader's timeout.</summary>
        internal ListWS.Lists GetListService(SharePointSession session)
        {
            var service = session.GetListService(SharePointUrl);
            service.Timeout = Convert.ToInt32(Timeout.TotalMilliseconds);
            return service;
        }

        private static string Attribute(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }

        private static bool IsTrue(XmlElement element, string name)
        {
            return string.Equals(element.GetAttribute(name), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        /// <summary>Returns the titles of the site's lists that are not hidden.</summary>
        public List<string> GetLists()
        {
            var lists = GetListService(GetSession()).GetListCollection() as XmlElement;

            return lists.ChildNodes.OfType<XmlElement>().Where(l => !IsTrue(l, "Hidden")).Select(l => l.GetAttribute("Title")).ToList();
        }

        /// <summary>Returns the display names of the views of a list.</summary>
        public List<string> GetViews(string listName)
        {
            var service = GetSession().GetViewService(SharePointUrl);
            service.Timeout = Convert.ToInt32(Timeout.TotalMilliseconds);

            return (service.GetViewCollection(listName) as XmlElement).ChildNodes.OfType<XmlElement>().Select(v => v.GetAttribute("DisplayName")).ToList();
        }

        /// <summary>The list's schema (GetList): sets IsDocumentLibrary and RootFolder and returns its Field elements.</summary>
        internal List<XmlElement> LoadListInfo(ListWS.Lists service)
        {
            var list = service.GetList(ListName) as XmlElement;

            // BaseType 1 is a Document Library.
            IsDocumentLibrary = list.GetAttribute("BaseType") == "1";
            RootFolder = Attribute(list, "RootFolder");

            var fields = list.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Fields");
            return fields == null ? new List<XmlElement>() : fields.ChildNodes.OfType<XmlElement>().Where(f => f.LocalName == "Field").ToList();
        }

        public override DataSchema GetDefaultDataSchema()
        {
            var schema = new DataSchema();
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var field in LoadListInfo(GetListService(GetSession())))
            {
                var internalName = field.GetAttribute("Name");
                var readOnly = IsTrue(field, "ReadOnly");

                if (IsTrue(field, "Hidden"))
                    continue;

                // Read-only fields other than the item ID are listed only when ShowAllColumns is set.
                if (readOnly && !ShowAllColumns && internalName != "ID")
                    continue;

                // Columns go by the fields' display names; requests use their internal names.
                var name = Attribute(field, "DisplayName") ?? internalName;
                if (!names.Add(name))
                    continue;

                int maxLength;
                schema.Map.Add(new DataSchemaItem(name, name, GetFieldType(field.GetAttribute("Type")), internalName == "ID", false, !IsTrue(field, "Required"), int.TryParse(field.GetAttribute("MaxLength"), out maxLength) ? maxLength : -1)
                {
                    ReadOnly = readOnly
                });
            }

            return schema;
        }

        /// <summary>The list's field internal names by display name.</summary>
        internal Dictionary<string, string> GetFieldInternalNames(IEnumerable<XmlElement> fields)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var field in fields)
            {
                var title = Attribute(field, "DisplayName") ?? field.GetAttribute("Name");
                if (!result.ContainsKey(title))
                    result[title] = field.GetAttribute("Name");
            }

            return result;
        }

        /// <summary>A column named by a field's display name goes by its internal name; any other name is taken as it is.</summary>
        internal static string GetInternalName(Dictionary<string, string> fieldNames, string columnName)
        {
            return fieldNames.TryGetValue(columnName, out var internalName) ? internalName : columnName;
        }

        private static Type GetFieldType(string type)
        {
            switch (type)
            {
                case "Counter":
                case "Integer":
                    return typeof(int);
                case "Number":
                    return typeof(double);
                case "Currency":
                    return typeof(decimal);
                case "DateTime":
                    return typeof(DateTime);
                case "Boolean":
                    return typeof(bool);
                case "Guid":
                    return typeof(Guid);
                default:
                    return typeof(string);
            }
        }

        /// <summary>The Type of a new field for a column: Text holds up to 255 characters; longer or unbounded text is a Note.</summary>
        private static string GetFieldTypeName(DataSchemaItem column)
        {
            var type = column.DataType;

            if (type == typeof(int) || type == typeof(short))
                return "Integer";
            if (type == typeof(DateTime))
                return "DateTime";
            if (type == typeof(bool))
                return "Boolean";
            if (type == typeof(long) || type == typeof(float) || type == typeof(double))
                return "Number";
            if (type == typeof(decimal))
                return "Currency";
            if (type == typeof(Guid))
                return "Guid";

            return column.Length > 0 && column.Length <= 255 ? "Text" : "Note";
        }

        /// <summary>Creates a list (GenericList or DocumentLibrary) with a field for each column of the schema; the title column becomes the list's Title field.</summary>
        public void CreateList(DataSchema schema, string listName, string titleColumn, string listType)
        {
            var service = GetListService(GetSession());

            // 100 is the Custom List template, 101 the Document Library.
            service.AddList(listName, string.Empty, listType == "DocumentLibrary" ? 101 : 100);

            if (!string.IsNullOrEmpty(titleColumn))
            {
                var update = FieldsNode(new XmlDocument(), f =>
                {
                    f.SetAttribute("Name", "Title");
                    f.SetAttribute("Type", "Text");
                    f.SetAttribute("DisplayName", titleColumn);
                });
                service.UpdateList(listName, null, null, update, null, null);
            }

            foreach (var column in schema.Map)
            {
                if (!string.Equals(column.ColumnName, titleColumn, StringComparison.OrdinalIgnoreCase))
                    CreateColumn(listName, column, false);
            }
        }

        /// <summary>Adds a field for the column to the list.</summary>
        public void CreateColumn(string listName, DataSchemaItem column, bool hidden)
        {
            var newField = FieldsNode(new XmlDocument(), f =>
            {
                f.SetAttribute("Type", GetFieldTypeName(column));
                f.SetAttribute("DisplayName", column.ColumnName);
                f.SetAttribute("Required", column.AllowNull ? "FALSE" : "TRUE");
                f.SetAttribute("Hidden", hidden ? "TRUE" : "FALSE");
            });

            GetListService(GetSession()).UpdateList(listName, null, newField, null, null, null);
        }

        /// <summary>&lt;Fields&gt;&lt;Method ID="1"&gt;&lt;Field .../&gt;&lt;/Method&gt;&lt;/Fields&gt; as UpdateList takes it.</summary>
        private static XmlNode FieldsNode(XmlDocument doc, Action<XmlElement> setField)
        {
            var fields = doc.CreateElement("Fields");
            var method = doc.CreateElement("Method");
            method.SetAttribute("ID", "1");
            var field = doc.CreateElement("Field");
            setField(field);
            method.AppendChild(field);
            fields.AppendChild(method);
            return fields;
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            dt.AddIdentifierColumn(typeof(int));

            var session = GetSession();
            var service = GetListService(session);
            var schema_map = new DataSchemaMapping(SchemaMap, Side);
            var columns = SchemaMap.GetIncludedColumns();
            var fieldNames = GetFieldInternalNames(LoadListInfo(service));

            var doc = new XmlDocument();
            var viewFields = doc.CreateElement("ViewFields");
            var select = new List<string> { "ID" };
            foreach (var item in columns)
            {
                var fieldName = GetInternalName(fieldNames, schema_map.MapColumnToDestination(item));
                if (!select.Contains(fieldName, StringComparer.OrdinalIgnoreCase))
                    select.Add(fieldName);
            }
            foreach (var fieldName in select)
            {
                var fieldRef = doc.CreateElement("FieldRef");
                fieldRef.SetAttribute("Name", fieldName);
                viewFields.AppendChild(fieldRef);
            }

            // ListViewCamlQuery overrides the filter of the view named in ListView.
            XmlNode query = null;
            if (!string.IsNullOrEmpty(ListViewCamlQuery))
            {
                query = doc.CreateElement("Query");
                query.InnerXml = ListViewCamlQuery;
            }

            var viewName = string.IsNullOrEmpty(ListView) ? null : GetViewName(session, ListView);
            string position = null;

            do
            {
                var queryOptions = doc.CreateElement("QueryOptions");
                queryOptions.InnerXml = "<IncludeMandatoryColumns>FALSE</IncludeMandatoryColumns><DateInUtc>TRUE</DateInUtc>" +
                    (IsDocumentLibrary ? "<ViewAttributes Scope=\"Recursive\" />" : string.Empty) +
                    (string.IsNullOrEmpty(ListFolder) ? string.Empty : "<Folder>" + System.Security.SecurityElement.Escape(Utility.CombineWebPath(RootFolder, ListFolder)) + "</Folder>");

                // Each page names the next in ListItemCollectionPositionNext; the last page has none.
                if (position != null)
                {
                    var paging = doc.CreateElement("Paging");
                    paging.SetAttribute("ListItemCollectionPositionNext", position);
                    queryOptions.AppendChild(paging);
                }

                var listItems = service.GetListItems(ListName, viewName, query, viewFields, QueryLimit.ToString(CultureInfo.InvariantCulture), queryOptions, null) as XmlElement;
                var data = listItems.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "data");

                foreach (var row in data.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "row"))
                {
                    if (dt.Rows.AddWithIdentifier(schema_map, columns, (item, columnName) => GetValue(item, Attribute(row, "ows_" + GetInternalName(fieldNames, columnName))), int.Parse(row.GetAttribute("ows_ID"), CultureInfo.InvariantCulture)) == DataTableStore.ABORT)
                        return dt;
                }

                position = Attribute(data, "ListItemCollectionPositionNext");
            } while (!string.IsNullOrEmpty(position));

            return dt;
        }

        /// <summary>The name (id) of the list's view with the given display name; a name that matches none is passed as it is.</summary>
        private string GetViewName(SharePointSession session, string displayName)
        {
            var views = session.GetViewService(SharePointUrl).GetViewCollection(ListName) as XmlElement;
            var view = views.ChildNodes.OfType<XmlElement>().FirstOrDefault(v => string.Equals(v.GetAttribute("DisplayName"), displayName, StringComparison.OrdinalIgnoreCase));

            return view == null ? displayName : view.GetAttribute("Name");
        }

        private object GetValue(DataSchemaItem item, string value)
        {
            if (value == null)
                return null;

            if (item.DataType == typeof(DateTime))
            {
                var dateValue = DataSchemaTypeConverter.ConvertTo<DateTime?>(value);
                if (dateValue.HasValue)
                    return DateTimeHandling == DateTimeKind.Utc ? dateValue.Value.ToUniversalTime() : dateValue.Value.ToLocalTime();
            }

            if (item.DataType == typeof(bool))
                return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);

            // Lookup values come as "id;#value"; keep only the value.
            if (TidyLookupData && value.Contains(";#"))
                return string.Join(";", value.Split(new[] { ";#" }, StringSplitOptions.None).Where((v, i) => i % 2 == 1));

            return value;
        }

        public override IDataSourceWriter GetWriter()
        {
            return new SharePointDataSourceWriter { SchemaMap = SchemaMap };
        }

        #region Parameters

        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var p in parameters)
            {
                AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "RegistryKey":
                        RegistryKey = p.Value;
                        break;
                    case "ListName":
                        ListName = p.Value;
                        break;
                    case "ListView":
                        ListView = p.Value;
                        break;
                    case "ListViewCamlQuery":
                        ListViewCamlQuery = p.Value;
                        break;
                    case "IsDocumentLibrary":
                        if (bool.TryParse(p.Value, out var isDocumentLibrary))
                            IsDocumentLibrary = isDocumentLibrary;
                        break;
                    case "RootFolder":
                        RootFolder = p.Value;
                        break;
                    case "ListFolder":
                        ListFolder = p.Value;
                        break;
                    case "UpdateBatchSize":
                        if (int.TryParse(p.Value, out var updateBatchSize))
                            UpdateBatchSize = updateBatchSize;
                        break;
                    case "QueryLimit":
                        if (int.TryParse(p.Value, out var queryLimit))
                            QueryLimit = queryLimit;
                        break;
                    case "TidyLookupData":
                        if (bool.TryParse(p.Value, out var tidyLookupData))
                            TidyLookupData = tidyLookupData;
                        break;
                    case "DocumentLibraryUpdateBehaviour":
                        if (Enum.TryParse<LibraryUpdateBehaviour>(p.Value, true, out var documentLibraryUpdateBehaviour))
                            DocumentLibraryUpdateBehaviour = documentLibraryUpdateBehaviour;
                        break;
                    case "DateTimeHandling":
                        DateTimeHandling = (DateTimeKind)Enum.Parse(typeof(DateTimeKind), p.Value, true);
                        break;
                    case "ShowAllColumns":
                        if (bool.TryParse(p.Value, out var showAllColumns))
                            ShowAllColumns = showAllColumns;
                        break;
                    case "Timeout":
                        if (TimeSpan.TryParse(p.Value, CultureInfo.InvariantCulture, out var timeout))
                            Timeout = timeout;
                        break;
                    default:
                        InitializeConnectionParameter(p);
                        break;
                }
            }
        }

        /// <summary>The parameters a connection library item holds (see the web app's SharePoint connection).</summary>
        private void InitializeConnectionParameter(ProviderParameter p)
        {
            switch (p.Name)
            {
                case "SharePointUrl":
                    SharePointUrl = p.Value;
                    break;
                case "AuthenticationScheme":
                    if (Enum.TryParse<WebSession.AuthenticationMode>(p.Value, true, out var a))
                        AuthenticationMode = a;
                    break;
                case "Username":
                    Username = p.Value;
                    break;
                case "Password":
                    Password = p.Value;
                    break;
                case "Domain":
                    Domain = p.Value;
                    break;
            }
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("ListName", ListName, GetConfigKey("ListName")),
                new ProviderParameter("ListView", ListView, GetConfigKey("ListView")),
                new ProviderParameter("ListViewCamlQuery", ListViewCamlQuery, GetConfigKey("ListViewCamlQuery")),
                new ProviderParameter("IsDocumentLibrary", IsDocumentLibrary.ToString(CultureInfo.InvariantCulture)),
                new ProviderParameter("RootFolder", RootFolder),
                new ProviderParameter("ListFolder", ListFolder, GetConfigKey("ListFolder")),
                new ProviderParameter("UpdateBatchSize", UpdateBatchSize.ToString(CultureInfo.InvariantCulture), GetConfigKey("UpdateBatchSize")),
                new ProviderParameter("QueryLimit", QueryLimit.ToString(CultureInfo.InvariantCulture), GetConfigKey("QueryLimit")),
                new ProviderParameter("TidyLookupData", TidyLookupData.ToString(CultureInfo.InvariantCulture), GetConfigKey("TidyLookupData")),
                new ProviderParameter("DocumentLibraryUpdateBehaviour", DocumentLibraryUpdateBehaviour.ToString(), GetConfigKey("DocumentLibraryUpdateBehaviour")),
                new ProviderParameter("DateTimeHandling", DateTimeHandling.ToString(), GetConfigKey("DateTimeHandling")),
                new ProviderParameter("ShowAllColumns", ShowAllColumns.ToString(CultureInfo.InvariantCulture), GetConfigKey("ShowAllColumns")),
                new ProviderParameter("Timeout", Timeout.ToString("c", CultureInfo.InvariantCulture), GetConfigKey("Timeout"))
            };

            // Connection settings are kept in the library item when there is one.
            if (string.IsNullOrEmpty(RegistryKey))
                parameters.AddRange(GetRegistryInitializationParameters());

            return parameters;
        }

        #endregion

        #region Connection Library

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            _registryProvider = provider;

            var item = provider.Get(RegistryKey);

            if (item != null)
            {
                foreach (var p in item.Parameters)
                    InitializeConnectionParameter(p);
            }
        }

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("SharePointUrl", SharePointUrl, GetConfigKey("SharePointUrl")),
                new ProviderParameter("AuthenticationScheme", AuthenticationMode.ToString(), GetConfigKey("AuthenticationScheme")),
                new ProviderParameter("Username", Username, GetConfigKey("Username")),
                new ProviderParameter("Password", SecurityService.EncryptValue(Password), GetConfigKey("Password")),
                new ProviderParameter("Domain", Domain, GetConfigKey("Domain"))
            };
        }

        public object GetRegistryInterface()
        {
            if (string.IsNullOrEmpty(RegistryKey))
                return this;

            return new SharePointDataSourceReaderWithRegistry(this);
        }

        public RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return new RegistryConnectionInfo
            {
                GroupName = "SharePoint",
                ConnectionGroupImage = RegistryImageEnum.World,
                ConnectionImage = RegistryImageEnum.World
            };
        }

        public RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            var t = new RegistryFolderType
            {
                DataType = Core.InstanceHelper.GetTypeNameString(GetType()),
                Image = RegistryImageEnum.Table,
                Preview = true,
                ParameterName = "ListName"
            };

            t.AddFolderItems(GetLists());

            return new RegistryViewContainer(t, null);
        }

        public object GetRegistryViewConfigurationInterface()
        {
            return null;
        }

        #endregion

        #region Setup

        /// <summary>The connection is set up in a property grid over the reader.</summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            var original = Control.FromHandle(parent);

            if (_connectionIf == null)
                _connectionIf = new PropertyGrid { SelectedObject = this };

            _connectionIf.Font = original.Font;
            _connectionIf.Size = new System.Drawing.Size(original.Width, original.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            original.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            try
            {
                if (string.IsNullOrEmpty(SharePointUrl))
                    throw new ArgumentException("You must specify a valid SharePoint Site Url.");

                if (string.IsNullOrEmpty(ListName))
                    throw new ArgumentException("You must specify a valid List Name.");

                GetDefaultDataSchema();

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SharePoint", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return false;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }

        #endregion
    }
}
