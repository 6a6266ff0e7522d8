// Stand-in for a SharePoint Online site's list REST API (an outside service no test may call). It keeps each
// list's fields and items in memory and answers, in verbose OData JSON, the calls the SharePoint Online list
// provider (047) makes under {site}/_api/web: lists (titles), lists/GetByTitle('t') (id, template, item type,
// root folder, last change), .../views (titles, a view's CAML query), POST .../GetItems (a CAML query: its Where
// filter, ViewFields, RowLimit, paged by ListItemCollectionPosition), .../fields, .../items ($top, $select, paged by __next), POST .../items
// (add), POST .../items(id) with X-HTTP-Method MERGE or DELETE, POST .../items(id)/recycle(), and for the
// Studio's list and column creation POST lists, POST .../fields and MERGE .../fields/getbyinternalnameortitle('t').
// A document library (template 101) keeps each item's file: POST GetFolderByServerRelativeUrl('folder')/Files/add(url='name',
// overwrite=...) stores the bytes and makes the item (FileLeafRef, FileRef), GET GetFileByServerRelativeUrl('path')/ListItemAllFields
// and GET .../items(id) answer an item, and MERGE sets its fields.
// Every call needs the bearer token given to the constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Belverel.ServiceStandIns
{
    public class SharePointListStandIn : HttpStandIn
    {
        private class SpList
        {
            public Guid Id = Guid.NewGuid();
            public string Title;
            public string Site;
            public int BaseTemplate = 100;
            public readonly List<JObject> Fields = new List<JObject>();
            public readonly Dictionary<string, string> Views = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "All Items", string.Empty } };
            public readonly List<JObject> Items = new List<JObject>();
            public readonly List<JObject> Recycled = new List<JObject>();
            public readonly Dictionary<int, byte[]> Files = new Dictionary<int, byte[]>();
            public int NextId = 1;
            public DateTime LastItemModifiedDate = DateTime.UtcNow;

            public string EntityType => "SP.Data." + Title.Replace(" ", "_x0020_") + (BaseTemplate == 101 ? "Item" : "ListItem");
            public string RootFolder => BaseTemplate == 101 ? $"/sites/{Site}/{Title}" : $"/sites/{Site}/Lists/{Title}";
        }

        private readonly string _accessToken;
        private readonly Dictionary<string, SpList> _lists = new Dictionary<string, SpList>(StringComparer.OrdinalIgnoreCase);

        public SharePointListStandIn(string accessToken, int port = 0) : base(port)
        {
            _accessToken = accessToken;
        }

        /// <summary>The site URL: {BaseUrl}/sites/{site}.</summary>
        public string SiteUrl(string site) => $"{BaseUrl}/sites/{site}";

        /// <summary>Creates a list with the system fields ID, Modified and Title and the given (Title, TypeAsString) fields;
        /// a field's internal name is its title with spaces as _x0020_, as SharePoint makes it.</summary>
        public void CreateList(string site, string title, params string[][] fields)
        {
            lock (this)
            {
                NewList(site, title, 100, fields);
            }
        }

        /// <summary>Creates a document library: a list whose items are files, with the fields FileLeafRef ("Name") and FileRef.</summary>
        public void CreateLibrary(string site, string title, params string[][] fields)
        {
            lock (this)
            {
                NewList(site, title, 101, fields);
            }
        }

        /// <summary>The bytes of a library's file by its name (FileLeafRef), or null.</summary>
        public byte[] FileContent(string site, string title, string fileLeafRef)
        {
            lock (this)
            {
                var list = _lists[site + "/" + title];
                var item = list.Items.FirstOrDefault(i => (string)i["FileLeafRef"] == fileLeafRef);
                return item == null ? null : list.Files[(int)item["ID"]];
            }
        }

        private SpList NewList(string site, string title, int baseTemplate, params string[][] fields)
        {
            var list = new SpList { Title = title, Site = site, BaseTemplate = baseTemplate };
            list.Fields.Add(Field("ID", "Counter", true));
            list.Fields.Add(Field("Modified", "DateTime", true));
            list.Fields.Add(Field("Title", "Text", false));
            if (baseTemplate == 101)
            {
                list.Fields.Add(Field("Name", "File", false));
                list.Fields.Last()["InternalName"] = "FileLeafRef";
                list.Fields.Add(Field("URL Path", "Lookup", true));
                list.Fields.Last()["InternalName"] = "FileRef";
            }
            foreach (var f in fields)
                list.Fields.Add(Field(f[0], f[1], false));

            _lists[site + "/" + title] = list;
            return list;
        }

        /// <summary>The titles and internal names of a list's fields.</summary>
        public Dictionary<string, string> Fields(string site, string title)
        {
            lock (this)
            {
                return _lists[site + "/" + title].Fields.ToDictionary(f => (string)f["Title"], f => (string)f["InternalName"]);
            }
        }

        private static JObject Field(string name, string type, bool readOnly) => new JObject
        {
            ["InternalName"] = name.Replace(" ", "_x0020_"), ["Title"] = name, ["TypeAsString"] = type, ["ReadOnlyField"] = readOnly,
            ["Required"] = false, ["Hidden"] = false, ["MaxLength"] = type == "Text" ? 255 : (JToken)null
        };

        /// <summary>Adds a view to a list; viewQuery is its CAML query (Where, OrderBy).</summary>
        public void AddView(string site, string title, string viewTitle, string viewQuery)
        {
            lock (this)
            {
                _lists[site + "/" + title].Views[viewTitle] = viewQuery;
            }
        }

        /// <summary>Adds an item as the site would, giving it the next ID.</summary>
        public int Add(string site, string title, JObject values)
        {
            lock (this)
            {
                return AddItem(_lists[site + "/" + title], values);
            }
        }

        public List<JObject> Items(string site, string title)
        {
            lock (this)
            {
                return _lists[site + "/" + title].Items.Select(i => (JObject)i.DeepClone()).ToList();
            }
        }

        public List<JObject> RecycleBin(string site, string title)
        {
            lock (this)
            {
                return _lists[site + "/" + title].Recycled.Select(i => (JObject)i.DeepClone()).ToList();
            }
        }

        private static int AddItem(SpList list, JObject values)
        {
            var item = new JObject { ["ID"] = list.NextId++ };
            Merge(list, item, values);
            list.Items.Add(item);
            return item["ID"].ToObject<int>();
        }

        private static void Merge(SpList list, JObject item, JObject values)
        {
            foreach (var p in values.Properties())
            {
                if (p.Name == "__metadata")
                    continue;

                var field = list.Fields.FirstOrDefault(f => (string)f["InternalName"] == p.Name);
                if (field == null)
                    throw new StandInException(400, "Microsoft.SharePoint.Client.InvalidClientQueryException", $"The property '{p.Name}' does not exist on type '{list.EntityType}'.");
                if ((bool)field["ReadOnlyField"])
                    throw new StandInException(400, "Microsoft.SharePoint.Client.InvalidClientQueryException", $"The property '{p.Name}' is read only.");

                item[p.Name] = p.Value;
                // Renaming a document moves its URL.
                if (p.Name == "FileLeafRef" && item["FileRef"] != null)
                    item["FileRef"] = ((string)item["FileRef"]).Substring(0, ((string)item["FileRef"]).LastIndexOf('/') + 1) + (string)p.Value;
            }

            list.LastItemModifiedDate = DateTime.UtcNow;
            item["Modified"] = list.LastItemModifiedDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        private static readonly Regex ApiExpression = new Regex(@"^/sites/(?<site>[^/]+)/_api/web/lists(/GetByTitle\('(?<title>(?:[^']|'')*)'\)(?<rest>.*))?$", RegexOptions.IgnoreCase);
        private static readonly Regex FileApiExpression = new Regex(@"^/sites/(?<site>[^/]+)/_api/web/(GetFolderByServerRelativeUrl\('(?<folder>(?:[^']|'')*)'\)/Files/add\(url='(?<name>(?:[^']|'')*)',overwrite=(?<overwrite>true|false)\)|GetFileByServerRelativeUrl\('(?<path>(?:[^']|'')*)'\)/ListItemAllFields)$", RegexOptions.IgnoreCase);
        private static readonly Regex FieldExpression = new Regex(@"^/fields/getbyinternalnameortitle\('(?<name>(?:[^']|'')*)'\)$", RegexOptions.IgnoreCase);
        private static readonly Dictionary<int, string> FieldTypes = new Dictionary<int, string>
        {
            { 1, "Integer" }, { 2, "Text" }, { 3, "Note" }, { 4, "DateTime" }, { 8, "Boolean" }, { 9, "Number" }, { 10, "Currency" }, { 14, "Guid" }
        };
        private static readonly Regex ViewExpression = new Regex(@"^/views/GetByTitle\('(?<title>(?:[^']|'')*)'\)$", RegexOptions.IgnoreCase);
        private static readonly Regex ItemExpression = new Regex(@"^/items\((?<id>\d+)\)(?<recycle>/recycle\(\))?$", RegexOptions.IgnoreCase);

        protected override void Handle(HttpListenerContext context, string body)
        {
            if (context.Request.Headers["Authorization"] != "Bearer " + _accessToken)
                throw new StandInException(401, "Unauthorized", "Invalid JWT token.");

            var parts = context.Request.RawUrl.Split(new[] { '?' }, 2);
            var api = ApiExpression.Match(Uri.UnescapeDataString(parts[0]));
            var file = FileApiExpression.Match(Uri.UnescapeDataString(parts[0]));
            if (!api.Success && !file.Success)
                throw new StandInException(404, "NotFound", "Not Found");

            var query = System.Web.HttpUtility.ParseQueryString(parts.Length > 1 ? parts[1] : string.Empty);
            var method = context.Request.HttpMethod == "POST" ? context.Request.Headers["X-HTTP-Method"] ?? "POST" : context.Request.HttpMethod;
            var site = (api.Success ? api : file).Groups["site"].Value;

            if (file.Success)
            {
                HandleFile(context, file, method, site, query["$select"]?.Split(','));
                return;
            }

            if (!api.Groups["title"].Success)
            {
                if (method == "POST")
                {
                    var values = JObject.Parse(body);
                    if ((string)values["__metadata"]?["type"] != "SP.List")
                        throw new StandInException(400, "Microsoft.SharePoint.Client.InvalidClientQueryException", "A type named '" + (string)values["__metadata"]?["type"] + "' could not be resolved by the model.");
                    if (_lists.ContainsKey(site + "/" + (string)values["Title"]))
                        throw new StandInException(500, "Microsoft.SharePoint.SPException", $"A list, survey, discussion board, or document library with the specified title already exists in this Web site.");

                    var created = NewList(site, (string)values["Title"], (int?)values["BaseTemplate"] ?? 100);
                    Reply(context, 201, new JObject { ["d"] = new JObject { ["Id"] = created.Id, ["Title"] = created.Title, ["BaseTemplate"] = created.BaseTemplate } });
                    return;
                }

                if (method != "GET")
                    throw new StandInException(405, "NotSupported", "Method not allowed.");

                // "$filter=Hidden eq false": the lists kept here are all shown lists.
                var titles = _lists.Values.Where(l => l.Site.Equals(site, StringComparison.OrdinalIgnoreCase)).Select(l => new JObject { ["Title"] = l.Title });
                Reply(context, 200, Results(titles));
                return;
            }

            if (!_lists.TryGetValue(site + "/" + api.Groups["title"].Value.Replace("''", "'"), out var list))
                throw new StandInException(404, "System.ArgumentException", $"List '{api.Groups["title"].Value}' does not exist at site with URL '{site}'.");

            var rest = api.Groups["rest"].Value;

            if (rest == string.Empty && method == "GET")
            {
                Reply(context, 200, new JObject
                {
                    ["d"] = new JObject
                    {
                        ["Id"] = list.Id, ["Title"] = list.Title, ["BaseTemplate"] = list.BaseTemplate,
                        ["ListItemEntityTypeFullName"] = list.EntityType, ["LastItemModifiedDate"] = list.LastItemModifiedDate.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                        ["RootFolder"] = new JObject { ["ServerRelativeUrl"] = list.RootFolder }
                    }
                });
                return;
            }

            if (rest.Equals("/views", StringComparison.OrdinalIgnoreCase) && method == "GET")
            {
                Reply(context, 200, Results(list.Views.Keys.Select(v => new JObject { ["Title"] = v })));
                return;
            }

            var viewMatch = ViewExpression.Match(rest);
            if (viewMatch.Success && method == "GET")
            {
                if (!list.Views.TryGetValue(viewMatch.Groups["title"].Value.Replace("''", "'"), out var viewQuery))
                    throw new StandInException(404, "System.ArgumentException", "The specified view is invalid.");

                Reply(context, 200, new JObject { ["d"] = new JObject { ["Title"] = viewMatch.Groups["title"].Value, ["ViewQuery"] = viewQuery } });
                return;
            }

            if (rest.Equals("/GetItems", StringComparison.OrdinalIgnoreCase) && method == "POST")
            {
                var camlQuery = JObject.Parse(body)["query"];
                var view = System.Xml.Linq.XElement.Parse((string)camlQuery["ViewXml"]);
                var where = view.Element("Query")?.Element("Where")?.Elements().FirstOrDefault();
                var viewFields = view.Element("ViewFields")?.Elements("FieldRef").Select(f => (string)f.Attribute("Name")).ToArray();
                var rowLimit = (int?)view.Element("RowLimit") ?? int.MaxValue;
                var pagingInfo = (string)camlQuery["ListItemCollectionPosition"]?["PagingInfo"];
                var after = pagingInfo != null && int.TryParse(pagingInfo.Replace("Paged=TRUE&p_ID=", string.Empty), out var a) ? a : 0;

                var page = list.Items.Where(i => (int)i["ID"] > after && (where == null || Matches(i, where))).OrderBy(i => (int)i["ID"]).Take(rowLimit);
                Reply(context, 200, Results(page.Select(i => Select(i, viewFields == null || viewFields.Length == 0 ? null : viewFields))));
                return;
            }

            if (rest.Equals("/fields", StringComparison.OrdinalIgnoreCase) && method == "GET")
            {
                // "$filter=Hidden eq false" when asked; "$select=Title,InternalName" is answered with every property.
                var hiddenToo = query["$filter"] == null;
                Reply(context, 200, Results(list.Fields.Where(f => hiddenToo || !(bool)f["Hidden"])));
                return;
            }

            if (rest.Equals("/fields", StringComparison.OrdinalIgnoreCase) && method == "POST")
            {
                var values = JObject.Parse(body);
                if ((string)values["__metadata"]?["type"] != "SP.Field")
                    throw new StandInException(400, "Microsoft.SharePoint.Client.InvalidClientQueryException", "A type named '" + (string)values["__metadata"]?["type"] + "' could not be resolved by the model.");
                if (!FieldTypes.TryGetValue((int?)values["FieldTypeKind"] ?? 0, out var typeAsString))
                    throw new StandInException(400, "Microsoft.SharePoint.Client.InvalidClientQueryException", "Invalid FieldTypeKind.");

                var field = Field((string)values["Title"], typeAsString, false);
                if (list.Fields.Any(f => (string)f["InternalName"] == (string)field["InternalName"]))
                    throw new StandInException(500, "Microsoft.SharePoint.SPException", "A duplicate field name was found.");

                field["Required"] = (bool?)values["Required"] ?? false;
                field["Hidden"] = (bool?)values["Hidden"] ?? false;
                list.Fields.Add(field);
                Reply(context, 201, new JObject { ["d"] = field.DeepClone() });
                return;
            }

            var fieldMatch = FieldExpression.Match(rest);
            if (fieldMatch.Success && method == "MERGE")
            {
                var name = fieldMatch.Groups["name"].Value.Replace("''", "'");
                var field = list.Fields.FirstOrDefault(f => (string)f["InternalName"] == name) ?? list.Fields.FirstOrDefault(f => (string)f["Title"] == name);
                if (field == null)
                    throw new StandInException(404, "System.ArgumentException", $"Column '{name}' does not exist.");

                var values = JObject.Parse(body);
                if (values["Title"] != null)
                    field["Title"] = values["Title"];
                Reply(context, 204, null);
                return;
            }

            if (rest.Equals("/items", StringComparison.OrdinalIgnoreCase))
            {
                if (method == "GET")
                {
                    var top = int.TryParse(query["$top"], out var t) ? t : 100;
                    var after = int.TryParse((query["$skiptoken"] ?? string.Empty).Replace("Paged=TRUE&p_ID=", string.Empty), out var a) ? a : 0;
                    var select = query["$select"]?.Split(',');

                    var page = list.Items.Where(i => (int)i["ID"] > after).OrderBy(i => (int)i["ID"]).Take(top).ToList();
                    var d = Results(page.Select(i => Select(i, select)));

                    if (page.Count == top && list.Items.Any(i => (int)i["ID"] > (int)page.Last()["ID"]))
                    {
                        var next = System.Web.HttpUtility.ParseQueryString(parts.Length > 1 ? parts[1] : string.Empty);
                        next["$skiptoken"] = "Paged=TRUE&p_ID=" + (int)page.Last()["ID"];
                        d["d"]["__next"] = $"{BaseUrl}{parts[0]}?{next}";
                    }

                    Reply(context, 200, d);
                    return;
                }

                if (method == "POST")
                {
                    var values = JObject.Parse(body);
                    if ((string)values["__metadata"]?["type"] != list.EntityType)
                        throw new StandInException(400, "Microsoft.SharePoint.Client.InvalidClientQueryException", "A type named '" + (string)values["__metadata"]?["type"] + "' could not be resolved by the model.");

                    var id = AddItem(list, values);
                    Reply(context, 201, new JObject { ["d"] = list.Items.Single(i => (int)i["ID"] == id).DeepClone() });
                    return;
                }
            }

            var itemMatch = ItemExpression.Match(rest);
            if (itemMatch.Success)
            {
                var item = list.Items.SingleOrDefault(i => (int)i["ID"] == int.Parse(itemMatch.Groups["id"].Value));
                if (item == null)
                    throw new StandInException(404, "System.ArgumentException", "Item does not exist. It may have been deleted by another user.");

                if (itemMatch.Groups["recycle"].Success && method == "POST")
                {
                    list.Items.Remove(item);
                    list.Recycled.Add(item);
                    Reply(context, 200, new JObject { ["d"] = new JObject { ["Recycle"] = Guid.NewGuid() } });
                    return;
                }

                if (!itemMatch.Groups["recycle"].Success && method == "GET")
                {
                    Reply(context, 200, new JObject { ["d"] = Select(item, query["$select"]?.Split(',')) });
                    return;
                }

                if (!itemMatch.Groups["recycle"].Success && context.Request.Headers["IF-MATCH"] == null && (method == "MERGE" || method == "DELETE"))
                    throw new StandInException(428, "Microsoft.SharePoint.Client.ClientServiceException", "The request must contain an If-Match header.");

                if (!itemMatch.Groups["recycle"].Success && method == "MERGE")
                {
                    var values = JObject.Parse(body);
                    if ((string)values["__metadata"]?["type"] != list.EntityType)
                        throw new StandInException(400, "Microsoft.SharePoint.Client.InvalidClientQueryException", "A type named '" + (string)values["__metadata"]?["type"] + "' could not be resolved by the model.");

                    Merge(list, item, values);
                    Reply(context, 204, null);
                    return;
                }

                if (!itemMatch.Groups["recycle"].Success && method == "DELETE")
                {
                    list.Items.Remove(item);
                    list.LastItemModifiedDate = DateTime.UtcNow;
                    Reply(context, 200, null);
                    return;
                }
            }

            throw new StandInException(404, "NotFound", "Not Found");
        }

        /// <summary>Files/add stores a file in a library's root folder, making its item or (overwrite=true) refreshing it;
        /// GetFileByServerRelativeUrl('path')/ListItemAllFields answers the item of a file.</summary>
        private void HandleFile(HttpListenerContext context, Match file, string method, string site, string[] select)
        {
            var path = file.Groups["folder"].Success
                ? file.Groups["folder"].Value.Replace("''", "'").TrimEnd('/') + "/" + file.Groups["name"].Value.Replace("''", "'")
                : file.Groups["path"].Value.Replace("''", "'");
            var list = _lists.Values.FirstOrDefault(l => l.BaseTemplate == 101 && l.Site.Equals(site, StringComparison.OrdinalIgnoreCase) && l.RootFolder.Equals(path.Substring(0, path.LastIndexOf('/') + 1).TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            var item = list?.Items.FirstOrDefault(i => string.Equals((string)i["FileRef"], path, StringComparison.OrdinalIgnoreCase));

            if (file.Groups["folder"].Success && method == "POST")
            {
                if (list == null)
                    throw new StandInException(404, "System.IO.FileNotFoundException", "File Not Found.");
                if (item != null && file.Groups["overwrite"].Value.Equals("false", StringComparison.OrdinalIgnoreCase))
                    throw new StandInException(400, "Microsoft.SharePoint.SPFileExistsException", $"A file with the name {path} already exists.");

                if (item == null)
                {
                    item = new JObject { ["ID"] = list.NextId++, ["FileLeafRef"] = path.Substring(path.LastIndexOf('/') + 1), ["FileRef"] = path };
                    list.Items.Add(item);
                }

                list.Files[(int)item["ID"]] = RequestBody;
                Merge(list, item, new JObject());
                Reply(context, 200, new JObject { ["d"] = new JObject { ["ServerRelativeUrl"] = path, ["Name"] = item["FileLeafRef"], ["Length"] = RequestBody.Length } });
                return;
            }

            if (file.Groups["path"].Success && method == "GET")
            {
                if (item == null)
                    throw new StandInException(404, "System.IO.FileNotFoundException", "File Not Found.");

                Reply(context, 200, new JObject { ["d"] = Select(item, select) });
                return;
            }

            throw new StandInException(404, "NotFound", "Not Found");
        }

        /// <summary>Evaluates a CAML Where condition (And, Or, Eq, Neq, Gt, Geq, Lt, Leq, Contains, BeginsWith, IsNull, IsNotNull) on an item.</summary>
        internal static bool Matches(JObject item, System.Xml.Linq.XElement condition)
        {
            var children = condition.Elements().ToList();
            switch (condition.Name.LocalName)
            {
                case "And":
                    return Matches(item, children[0]) && Matches(item, children[1]);
                case "Or":
                    return Matches(item, children[0]) || Matches(item, children[1]);
            }

            var value = item[(string)condition.Element("FieldRef")?.Attribute("Name") ?? string.Empty];
            var text = value == null || value.Type == JTokenType.Null ? null : value.ToString();
            var expected = (string)condition.Element("Value");

            switch (condition.Name.LocalName)
            {
                case "IsNull":
                    return string.IsNullOrEmpty(text);
                case "IsNotNull":
                    return !string.IsNullOrEmpty(text);
                case "Contains":
                    return text != null && text.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith":
                    return text != null && text.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
            }

            if (text == null)
                return condition.Name.LocalName == "Neq";

            var compare = double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x) && double.TryParse(expected, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y)
                ? x.CompareTo(y)
                : string.Compare(text, expected, StringComparison.OrdinalIgnoreCase);

            switch (condition.Name.LocalName)
            {
                case "Eq": return compare == 0;
                case "Neq": return compare != 0;
                case "Gt": return compare > 0;
                case "Geq": return compare >= 0;
                case "Lt": return compare < 0;
                case "Leq": return compare <= 0;
            }

            throw new StandInException(400, "Microsoft.SharePoint.SPException", $"Unsupported CAML element {condition.Name.LocalName}.");
        }

        private static JObject Select(JObject item, string[] select)
        {
            if (select == null)
                return (JObject)item.DeepClone();

            var result = new JObject();
            foreach (var name in select)
                result[name] = item[name]?.DeepClone();
            return result;
        }

        private static JObject Results(IEnumerable<JObject> items) => new JObject { ["d"] = new JObject { ["results"] = new JArray(items) } };
    }
}
