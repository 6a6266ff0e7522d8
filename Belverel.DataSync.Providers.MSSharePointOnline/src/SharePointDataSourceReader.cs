using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.OAuth;

namespace Belverel.DataSync.Providers.MSSharePointOnline
{
    /// <summary>
    /// Reads and writes the items of a SharePoint Online list through the SharePoint REST API
    /// (_api/web/lists). Signs in with OAuth2 (Belverel app, custom app or ACS) or, without OAuth2
    /// settings, with the legacy username and password.
    /// </summary>
    [ProviderInfo(Name = "SharePoint Online List", Description = "Read/Write items in a SharePoint Online List", Group = "SharePoint")]
    public class SharePointDataSourceReader : DataReaderOAuth2ProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceRegistryView, IOAuthWebConnection
    {
        internal const string ODataVerbose = "application/json;odata=verbose";

        private readonly HttpWebRequestHelper helper = new HttpWebRequestHelper();
        private IDataSourceRegistryProvider _registryProvider;
        private UI.ConnectionUI _connectionIf;
        private Belverel.DataSync.Providers.UI.OAuth.OAuthWebConnection _dialog;

        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey { get; set; }

        [Category("Connection"), Description("The Url used to Connect to SharePoint.")]
        public string SharePointUrl { get; set; }

        [Category("Authentication"), Description("The username used to connect to SharePoint Online.")]
        public string Username { get; set; }

        [Browsable(false)]
        public string Password { get; set; }

        [Browsable(false)]
        public OAuth2ConnectionProperties OAuth2 { get; set; }

        [Category("Connection"), Description("The name of the List in SharePoint."), ProviderCacheSetting(Name = "SharePointOnline.List"), TypeConverter(typeof(TypeConverters.ListTypeConverter))]
        public string ListName { get; set; }

        [Category("Connection"), Description("The name of the View in SharePoint."), ProviderCacheSetting(Name = "SharePointOnline.View"), TypeConverter(typeof(TypeConverters.ViewTypeConverter))]
        public string ListView { get; set; }

        [Category("Connection"), Description("Override the View Filter with a CAML Query.")]
        public string ListViewCamlQuery { get; set; }

        [ReadOnly(true), Category("Connection"), Description("SharePoint Document Library.")]
        public bool IsDocumentLibrary { get; set; }

        [ReadOnly(true), Category("Connection"), Description("SharePoint Library Root Folder.")]
        public string RootFolder { get; set; }

        [ReadOnly(true), Category("Connection"), Description("SharePoint Library Folder.")]
        public string ListFolder { get; set; }

        [ReadOnly(true), Category("Connection"), Description("SharePoint List Id")]
        public Guid ListId { get; set; }

        [ReadOnly(true), Category("Connection"), Description("SharePoint List BaseTemplate Id")]
        public int ListBaseTemplate { get; set; }

        /// <summary>The OData entity type of the list's items (SP.Data.{List}ListItem), sent with every item written.</summary>
        [Browsable(false)]
        public string ListItemEntityTypeFullName { get; set; }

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

        [Category("Settings"), Description("Delete or Recycle Items")]
        public SharePointDeleteOperationBehaviour DeleteOperationBehaviour { get; set; }

        public SharePointDataSourceReader()
        {
            UpdateBatchSize = 50;
            QueryLimit = 1000;
            TidyLookupData = true;
            DateTimeHandling = DateTimeKind.Utc;
            Timeout = TimeSpan.FromMinutes(5);
            DeleteOperationBehaviour = SharePointDeleteOperationBehaviour.Recycle;
        }

        #region REST

        internal string WebApiUrl => Utility.StripEndSlash(SharePointUrl) + "/_api/web";

        internal string ListApiUrl(string listName) => $"{WebApiUrl}/lists/GetByTitle('{EscapeODataString(listName)}')";

        internal static string EscapeODataString(string value)
        {
            return Uri.EscapeDataString(value.Replace("'", "''"));
        }

        /// <summary>A helper signed in to the site, answering verbose OData JSON.</summary>
        internal HttpWebRequestHelper GetWebRequestHelper()
        {
            var webHelper = helper.Copy();
            webHelper.Timeout = Timeout;
            SetCredentials(webHelper);
            return webHelper;
        }

        private void SetCredentials(HttpWebRequestHelper webHelper)
        {
            if (OAuth2 != null)
            {
                var configuration = OAuthOperation.AuthorizeOrRefreshToken();
                webHelper.SetAuthorizationHeader("Bearer", configuration.AccessToken);
            }
            else if (string.IsNullOrEmpty(Username))
            {
                webHelper.UseDefaultCredentials = true;
            }
            else
            {
                webHelper.Credentials = new NetworkCredential(Username, SecurityService.DecyptValue(Password));
            }
        }

        /// <summary>GETs a verbose OData JSON answer.</summary>
        internal static JToken GetJson(HttpWebRequestHelper webHelper, string url)
        {
            var request = webHelper.CreateRequest("GET", url);
            request.Accept = ODataVerbose;

            using (var response = request.GetResponse())
            using (var stream = new System.IO.StreamReader(response.GetResponseStream(), webHelper.Encoding))
            {
                return HttpWebRequestHelper.FromJson(stream.ReadToEnd());
            }
        }

        #endregion

        /// <summary>Returns the titles of the site's lists that are not hidden.</summary>
        public List<string> GetLists()
        {
            var webHelper = GetWebRequestHelper();
            var result = GetJson(webHelper, $"{WebApiUrl}/lists?$select=Title&$filter=Hidden eq false");

            return result["d"]["results"].Select(l => l["Title"].ToObject<string>()).ToList();
        }

        /// <summary>Returns the titles of the views of a list.</summary>
        public List<string> GetViews(string listName)
        {
            var webHelper = GetWebRequestHelper();
            var result = GetJson(webHelper, $"{ListApiUrl(listName)}/views?$select=Title");

            return result["d"]["results"].Select(l => l["Title"].ToObject<string>()).ToList();
        }

        /// <summary>The time the last item of the list changed (used by the SharePoint Online trigger).</summary>
        public DateTime? GetListLastChanged(string listName)
        {
            var webHelper = GetWebRequestHelper();
            var result = GetJson(webHelper, $"{ListApiUrl(listName)}?$select=LastItemModifiedDate");

            return DataSchemaTypeConverter.ConvertTo<DateTime?>(result["d"]["LastItemModifiedDate"]?.ToObject<object>());
        }

        /// <summary>Reads the list's id, template, item type and root folder.</summary>
        internal void LoadListInfo(HttpWebRequestHelper webHelper)
        {
            var list = GetJson(webHelper, $"{ListApiUrl(ListName)}?$select=Id,BaseTemplate,ListItemEntityTypeFullName,RootFolder/ServerRelativeUrl&$expand=RootFolder")["d"];

            ListId = list["Id"].ToObject<Guid>();
            ListBaseTemplate = list["BaseTemplate"].ToObject<int>();
            ListItemEntityTypeFullName = list["ListItemEntityTypeFullName"]?.ToObject<string>();
            RootFolder = list["RootFolder"]?["ServerRelativeUrl"]?.ToObject<string>();
            // 101 is the Document Library template.
            IsDocumentLibrary = ListBaseTemplate == 101;
        }

        public override DataSchema GetDefaultDataSchema()
        {
            var webHelper = GetWebRequestHelper();
            LoadListInfo(webHelper);

            var schema = new DataSchema();
            var fields = GetJson(webHelper, $"{ListApiUrl(ListName)}/fields?$filter=Hidden eq false");

            foreach (var field in fields["d"]["results"])
            {
                // Columns go by the fields' display names; requests use their internal names.
                var name = field["Title"].ToObject<string>();
                var readOnly = field["ReadOnlyField"]?.ToObject<bool>() ?? false;

                // Read-only fields other than the item ID are listed only when ShowAllColumns is set.
                if (readOnly && !ShowAllColumns && field["InternalName"].ToObject<string>() != "ID")
                    continue;

                schema.Map.Add(new DataSchemaItem(name, name, GetFieldType(field["TypeAsString"]?.ToObject<string>()), name == "ID", false, !(field["Required"]?.ToObject<bool>() ?? false), field["MaxLength"]?.ToObject<int?>() ?? -1)
                {
                    ReadOnly = readOnly
                });
            }

            return schema;
        }

        /// <summary>The list's field internal names by display name.</summary>
        internal Dictionary<string, string> GetFieldInternalNames(HttpWebRequestHelper webHelper)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var fields = GetJson(webHelper, $"{ListApiUrl(ListName)}/fields?$select=Title,InternalName");

            foreach (var field in fields["d"]["results"])
            {
                var title = field["Title"].ToObject<string>();
                if (!result.ContainsKey(title))
                    result[title] = field["InternalName"].ToObject<string>();
            }

            return result;
        }

        /// <summary>A column named by a field's display name goes by its internal name; any other name is taken as it is.</summary>
        internal static string GetInternalName(Dictionary<string, string> fieldNames, string columnName)
        {
            return fieldNames.TryGetValue(columnName, out var internalName) ? internalName : columnName;
        }

        /// <summary>Creates a list (GenericList or DocumentLibrary) with a field for each column of the schema; the title column becomes the list's Title field.</summary>
        public void CreateList(DataSchema schema, string listName, string titleColumn, string listType)
        {
            var webHelper = GetWebRequestHelper();

            webHelper.PostRequest(webHelper.ToJsonString(new Dictionary<string, object>
            {
                { "__metadata", new Dictionary<string, object> { { "type", "SP.List" } } },
                { "Title", listName },
                { "BaseTemplate", listType == "DocumentLibrary" ? 101 : 100 }
            }), ODataVerbose, ODataVerbose, $"{WebApiUrl}/lists");

            if (!string.IsNullOrEmpty(titleColumn))
            {
                var mergeHelper = webHelper.Copy();
                mergeHelper.AddRequestHeader("X-HTTP-Method", "MERGE");
                mergeHelper.AddRequestHeader("IF-MATCH", "*");
                mergeHelper.PostRequest(mergeHelper.ToJsonString(new Dictionary<string, object>
                {
                    { "__metadata", new Dictionary<string, object> { { "type", "SP.Field" } } },
                    { "Title", titleColumn }
                }), ODataVerbose, ODataVerbose, $"{ListApiUrl(listName)}/fields/getbyinternalnameortitle('Title')");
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
            var webHelper = GetWebRequestHelper();

            webHelper.PostRequest(webHelper.ToJsonString(new Dictionary<string, object>
            {
                { "__metadata", new Dictionary<string, object> { { "type", "SP.Field" } } },
                { "Title", column.ColumnName },
                { "FieldTypeKind", GetFieldTypeKind(column) },
                { "Required", !column.AllowNull },
                { "Hidden", hidden }
            }), ODataVerbose, ODataVerbose, $"{ListApiUrl(listName)}/fields");
        }

        /// <summary>SP.FieldType of a column's type: Integer 1, Text 2, Note 3, DateTime 4, Boolean 8, Number 9, Currency 10, Guid 14.</summary>
        private static int GetFieldTypeKind(DataSchemaItem column)
        {
            var type = column.DataType;

            if (type == typeof(int) || type == typeof(short))
                return 1;
            if (type == typeof(DateTime) || type.Name == "Date")
                return 4;
            if (type == typeof(bool))
                return 8;
            if (type == typeof(long) || type == typeof(float) || type == typeof(double))
                return 9;
            if (type == typeof(decimal))
                return 10;
            if (type == typeof(Guid))
                return 14;

            // Text holds up to 255 characters; longer or unbounded text is a Note.
            return column.Length > 0 && column.Length <= 255 ? 2 : 3;
        }

        private static Type GetFieldType(string typeAsString)
        {
            switch (typeAsString)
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

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            dt.AddIdentifierColumn(typeof(int));

            var webHelper = GetWebRequestHelper();
            var schema_map = new DataSchemaMapping(SchemaMap, Side);
            var columns = SchemaMap.GetIncludedColumns();
            var fieldNames = GetFieldInternalNames(webHelper);

            var select = new List<string> { "ID" };
            foreach (var item in columns)
            {
                var fieldName = GetInternalName(fieldNames, schema_map.MapColumnToDestination(item));
                if (!select.Contains(fieldName, StringComparer.OrdinalIgnoreCase))
                    select.Add(fieldName);
            }

            var viewQuery = GetViewQuery(webHelper);

            if (viewQuery != null)
                return GetDataTable(dt, webHelper, schema_map, columns, fieldNames, select, viewQuery);

            var url = $"{ListApiUrl(ListName)}/items?$top={QueryLimit}&$select={Uri.EscapeDataString(string.Join(",", select))}";

            // Each page names the next in __next; the last page has none.
            while (!string.IsNullOrEmpty(url))
            {
                var result = GetJson(webHelper, url)["d"];

                foreach (var item_row in result["results"])
                {
                    if (dt.Rows.AddWithIdentifier(schema_map, columns, (item, columnName) => GetValue(item, item_row[GetInternalName(fieldNames, columnName)]), item_row["ID"].ToObject<int>()) == DataTableStore.ABORT)
                        return dt;
                }

                url = result["__next"]?.ToObject<string>();
            }

            return dt;
        }

        /// <summary>
        /// The CAML query that filters the read: ListViewCamlQuery when set, else the query of the
        /// view named in ListView; null reads every item.
        /// </summary>
        private string GetViewQuery(HttpWebRequestHelper webHelper)
        {
            if (!string.IsNullOrEmpty(ListViewCamlQuery))
                return ListViewCamlQuery;

            if (string.IsNullOrEmpty(ListView))
                return null;

            return GetJson(webHelper, $"{ListApiUrl(ListName)}/views/GetByTitle('{EscapeODataString(ListView)}')?$select=ViewQuery")["d"]["ViewQuery"]?.ToObject<string>();
        }

        /// <summary>Reads the items a CAML query selects through GetItems, QueryLimit items a page, paged by item ID.</summary>
        private DataTableStore GetDataTable(DataTableStore dt, HttpWebRequestHelper webHelper, DataSchemaMapping schema_map, IList<DataSchemaItem> columns, Dictionary<string, string> fieldNames, List<string> select, string viewQuery)
        {
            var viewXml = "<View><Query>" + viewQuery + "</Query><ViewFields>" + string.Concat(select.Select(f => $"<FieldRef Name='{System.Security.SecurityElement.Escape(f)}' />")) + $"</ViewFields><RowLimit Paged='TRUE'>{QueryLimit}</RowLimit></View>";
            string pagingInfo = null;

            do
            {
                var query = new Dictionary<string, object>
                {
                    { "__metadata", new Dictionary<string, object> { { "type", "SP.CamlQuery" } } },
                    { "ViewXml", viewXml }
                };

                if (pagingInfo != null)
                    query["ListItemCollectionPosition"] = new Dictionary<string, object> { { "__metadata", new Dictionary<string, object> { { "type", "SP.ListItemCollectionPosition" } } }, { "PagingInfo", pagingInfo } };

                var results = HttpWebRequestHelper.FromJson(webHelper.PostRequest(webHelper.ToJsonString(new Dictionary<string, object> { { "query", query } }), ODataVerbose, ODataVerbose, $"{ListApiUrl(ListName)}/GetItems"))["d"]["results"].ToList();

                foreach (var item_row in results)
                {
                    if (dt.Rows.AddWithIdentifier(schema_map, columns, (item, columnName) => GetValue(item, item_row[GetInternalName(fieldNames, columnName)]), item_row["ID"].ToObject<int>()) == DataTableStore.ABORT)
                        return dt;
                }

                // A full page may have more after it; the next page starts after its last item.
                pagingInfo = results.Count == QueryLimit ? "Paged=TRUE&p_ID=" + results.Last()["ID"].ToObject<int>() : null;
            } while (pagingInfo != null);

            return dt;
        }

        private object GetValue(DataSchemaItem item, JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
                return null;

            if (item.DataType == typeof(DateTime))
            {
                var dateValue = DataSchemaTypeConverter.ConvertTo<DateTime?>(value.ToObject<object>());
                if (dateValue.HasValue)
                    return DateTimeHandling == DateTimeKind.Utc ? dateValue.Value.ToUniversalTime() : dateValue.Value.ToLocalTime();
            }

            var result = value.ToObject<object>();

            // Lookup values come as "id;#value"; keep only the value.
            if (TidyLookupData && result is string s && s.Contains(";#"))
                return string.Join(";", s.Split(new[] { ";#" }, StringSplitOptions.None).Where((v, i) => i % 2 == 1));

            return result;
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
                    case "ListId":
                        if (Guid.TryParse(p.Value, out var listId))
                            ListId = listId;
                        break;
                    case "ListBaseTemplate":
                        if (int.TryParse(p.Value, out var listBaseTemplate))
                            ListBaseTemplate = listBaseTemplate;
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

        /// <summary>The parameters a connection library item holds (see the web app's SharePoint Online connection).</summary>
        private void InitializeConnectionParameter(ProviderParameter p)
        {
            switch (p.Name)
            {
                case "SharePointUrl":
                    SharePointUrl = p.Value;
                    return;
                case "Username":
                    Username = p.Value;
                    return;
                case "Password":
                    Password = p.Value;
                    return;
                case "DeleteOperationBehaviour":
                    if (Enum.TryParse<SharePointDeleteOperationBehaviour>(p.Value, true, out var d))
                        DeleteOperationBehaviour = d;
                    return;
            }

            if (!p.Name.StartsWith("OAuth_", StringComparison.Ordinal))
                return;

            if (OAuth2 == null)
                OAuth2 = new OAuth2ConnectionProperties();

            switch (p.Name)
            {
                case "OAuth_Mode":
                    if (Enum.TryParse<OAuth2ConnectionModeEnum>(p.Value, true, out var m))
                        OAuth2.Mode = m;
                    break;
                case "OAuth_AuthoriseUrl":
                    OAuth2.AuthoriseUrl = p.Value;
                    break;
                case "OAuth_TokenUrl":
                    OAuth2.TokenUrl = p.Value;
                    break;
                case "OAuth_Realm":
                    OAuth2.Realm = p.Value;
                    break;
                case "OAuth_ClientId":
                    OAuth2.ClientId = p.Value;
                    break;
                case "OAuth_ClientSecret":
                    OAuth2.ClientSecret = p.Value;
                    break;
                case "OAuth_CertificateThumbprint":
                    OAuth2.CertificateThumbprint = p.Value;
                    break;
                case "OAuth_Scope":
                    OAuth2.Scope = p.Value;
                    break;
                case "OAuth_GrantType":
                    OAuth2.GrantType = p.Value;
                    break;
                case "OAuth_Prompt":
                    OAuth2.Prompt = p.Value;
                    break;
                case "OAuth_AccessToken":
                    OAuth2.AccessToken = p.Value;
                    break;
                case "OAuth_RefreshToken":
                    OAuth2.RefreshToken = p.Value;
                    break;
                case "OAuth_TokenExpires":
                    if (DateTime.TryParse(p.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var e))
                        OAuth2.TokenExpires = e.ToUniversalTime();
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
                new ProviderParameter("ListId", ListId.ToString()),
                new ProviderParameter("ListBaseTemplate", ListBaseTemplate.ToString(CultureInfo.InvariantCulture)),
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
            var parameters = new List<ProviderParameter>
            {
                new ProviderParameter("SharePointUrl", SharePointUrl, GetConfigKey("SharePointUrl")),
                new ProviderParameter("DeleteOperationBehaviour", DeleteOperationBehaviour.ToString(), GetConfigKey("DeleteOperationBehaviour"))
            };

            if (OAuth2 == null)
            {
                parameters.Add(new ProviderParameter("Username", Username, GetConfigKey("Username")));
                parameters.Add(new ProviderParameter("Password", SecurityService.EncryptValue(Password), GetConfigKey("Password")));
            }
            else
            {
                parameters.Add(new ProviderParameter("OAuth_Mode", OAuth2.Mode.ToString()));
                parameters.Add(new ProviderParameter("OAuth_AuthoriseUrl", OAuth2.AuthoriseUrl));
                parameters.Add(new ProviderParameter("OAuth_TokenUrl", OAuth2.TokenUrl));
                parameters.Add(new ProviderParameter("OAuth_Realm", OAuth2.Realm));
                parameters.Add(new ProviderParameter("OAuth_ClientId", OAuth2.ClientId));
                parameters.Add(new ProviderParameter("OAuth_ClientSecret", SecurityService.EncryptValue(OAuth2.ClientSecret)));
                parameters.Add(new ProviderParameter("OAuth_CertificateThumbprint", OAuth2.CertificateThumbprint));
                parameters.Add(new ProviderParameter("OAuth_Scope", OAuth2.Scope));
                parameters.Add(new ProviderParameter("OAuth_GrantType", OAuth2.GrantType));
                parameters.Add(new ProviderParameter("OAuth_Prompt", OAuth2.Prompt));
                parameters.Add(new ProviderParameter("OAuth_AccessToken", SecurityService.EncryptValue(OAuth2.AccessToken)));
                parameters.Add(new ProviderParameter("OAuth_RefreshToken", SecurityService.EncryptValue(OAuth2.RefreshToken)));
                parameters.Add(new ProviderParameter("OAuth_TokenExpires", OAuth2.TokenExpires.ToString("o")));
            }

            return parameters;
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
                GroupName = "SharePoint Online",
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

        #region OAuth

        /// <summary>Signs in with the given OAuth2 settings and keeps them for this connection.</summary>
        public void BeginOAuthAuthorize(OAuth2ConnectionProperties properties)
        {
            OAuth2 = properties;
            BeginOAuthAuthorize(this);
        }

        public override OAuthConfiguration GetOAuthConfiguration()
        {
            return new OAuthConfiguration
            {
                AuthoriseUrl = OAuth2.AuthoriseUrl,
                TokenUrl = OAuth2.TokenUrl,
                // ACS app principals sign in as ClientId@Realm.
                ClientID = OAuth2.Mode == OAuth2ConnectionModeEnum.Acs ? OAuth2.GetClientId() : OAuth2.ClientId,
                ClientSecret = SecurityService.DecyptValue(OAuth2.ClientSecret),
                GrantType = OAuth2.Mode == OAuth2ConnectionModeEnum.Acs ? "client_credentials" : OAuth2.GrantType,
                Scope = GetOAuthScope(OAuth2.Scope),
                Prompt = OAuth2.Prompt,
                AccessToken = SecurityService.DecyptValue(OAuth2.AccessToken),
                RefreshToken = SecurityService.DecyptValue(OAuth2.RefreshToken),
                TokenExpires = OAuth2.TokenExpires,
                Certificate = string.IsNullOrEmpty(OAuth2.CertificateThumbprint) ? null : new OAuthConfigurationCertificate { Thumbprint = OAuth2.CertificateThumbprint },
                PKCE = OAuth2.Mode == OAuth2ConnectionModeEnum.Acs ? null : new OAuthConfigurationPKCE()
            };
        }

        /// <summary>$Url$ in a scope stands for the site's scheme and host.</summary>
        private string GetOAuthScope(string scope)
        {
            if (string.IsNullOrEmpty(scope))
                return null;

            return scope.Replace("$Url$", new Uri(SharePointUrl).GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped));
        }

        public override IDictionary<string, string> GetOAuthTokenParameters(OAuthConfiguration configuration, string code, string redirectUrl)
        {
            var parameters = base.GetOAuthTokenParameters(configuration, code, redirectUrl);

            // ACS tokens are issued for the SharePoint principal at the site's host.
            if (OAuth2.Mode == OAuth2ConnectionModeEnum.Acs)
                parameters["resource"] = OAuth2.GetResource(new Uri(SharePointUrl));

            return parameters;
        }

        public override void UpdateOAuthConfiguration(OAuthConfiguration configuration)
        {
            OAuth2.AccessToken = SecurityService.EncryptValue(configuration.AccessToken);
            OAuth2.RefreshToken = SecurityService.EncryptValue(configuration.RefreshToken);
            OAuth2.TokenExpires = configuration.TokenExpires;

            DataReaderProviderBase.UpdateRegistry(_registryProvider, RegistryKey, GetRegistryInitializationParameters());
        }

        public bool ShowDialog(string url)
        {
            bool result;
            using (_dialog = new Belverel.DataSync.Providers.UI.OAuth.OAuthWebConnection(url))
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

        #endregion

        #region Setup

        public void DisplayConfigurationUI(IntPtr parent)
        {
            var original = Control.FromHandle(parent);

            if (_connectionIf == null)
                _connectionIf = new UI.ConnectionUI(this);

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
                MessageBox.Show(e.Message, "SharePoint Online", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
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
