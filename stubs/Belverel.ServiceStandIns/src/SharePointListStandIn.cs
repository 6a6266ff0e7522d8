// Stand-in for a SharePoint Online site's list REST API (an outside service no test may call). It keeps each
// list's fields and items in memory and answers, in verbose OData JSON, the calls the SharePoint Online list
// provider (047) makes under {site}/_api/web: lists (titles), lists/GetByTitle('t') (id, template, item type,
// root folder, last change), .../views, .../fields, .../items ($top, $select, paged by __next), POST .../items
// (add), POST .../items(id) with X-HTTP-Method MERGE or DELETE, and POST .../items(id)/recycle(). Every call
// needs the bearer token given to the constructor.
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
            public readonly List<string> Views = new List<string> { "All Items" };
            public readonly List<JObject> Items = new List<JObject>();
            public readonly List<JObject> Recycled = new List<JObject>();
            public int NextId = 1;
            public DateTime LastItemModifiedDate = DateTime.UtcNow;

            public string EntityType => "SP.Data." + Title.Replace(" ", "_x0020_") + "ListItem";
        }

        private readonly string _accessToken;
        private readonly Dictionary<string, SpList> _lists = new Dictionary<string, SpList>(StringComparer.OrdinalIgnoreCase);

        public SharePointListStandIn(string accessToken)
        {
            _accessToken = accessToken;
        }

        /// <summary>The site URL: {BaseUrl}/sites/{site}.</summary>
        public string SiteUrl(string site) => $"{BaseUrl}/sites/{site}";

        /// <summary>Creates a list with the system fields ID, Modified and Title and the given (InternalName, TypeAsString) fields.</summary>
        public void CreateList(string site, string title, params string[][] fields)
        {
            var list = new SpList { Title = title, Site = site };
            list.Fields.Add(Field("ID", "Counter", true));
            list.Fields.Add(Field("Modified", "DateTime", true));
            list.Fields.Add(Field("Title", "Text", false));
            foreach (var f in fields)
                list.Fields.Add(Field(f[0], f[1], false));

            lock (this)
            {
                _lists[site + "/" + title] = list;
            }
        }

        private static JObject Field(string name, string type, bool readOnly) => new JObject
        {
            ["InternalName"] = name, ["Title"] = name, ["TypeAsString"] = type, ["ReadOnlyField"] = readOnly,
            ["Required"] = false, ["Hidden"] = false, ["MaxLength"] = type == "Text" ? 255 : (JToken)null
        };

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
            }

            list.LastItemModifiedDate = DateTime.UtcNow;
            item["Modified"] = list.LastItemModifiedDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        private static readonly Regex ApiExpression = new Regex(@"^/sites/(?<site>[^/]+)/_api/web/lists(/GetByTitle\('(?<title>(?:[^']|'')*)'\)(?<rest>.*))?$", RegexOptions.IgnoreCase);
        private static readonly Regex ItemExpression = new Regex(@"^/items\((?<id>\d+)\)(?<recycle>/recycle\(\))?$", RegexOptions.IgnoreCase);

        protected override void Handle(HttpListenerContext context, string body)
        {
            if (context.Request.Headers["Authorization"] != "Bearer " + _accessToken)
                throw new StandInException(401, "Unauthorized", "Invalid JWT token.");

            var parts = context.Request.RawUrl.Split(new[] { '?' }, 2);
            var api = ApiExpression.Match(Uri.UnescapeDataString(parts[0]));
            if (!api.Success)
                throw new StandInException(404, "NotFound", "Not Found");

            var query = System.Web.HttpUtility.ParseQueryString(parts.Length > 1 ? parts[1] : string.Empty);
            var method = context.Request.HttpMethod == "POST" ? context.Request.Headers["X-HTTP-Method"] ?? "POST" : context.Request.HttpMethod;
            var site = api.Groups["site"].Value;

            if (!api.Groups["title"].Success)
            {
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
                        ["RootFolder"] = new JObject { ["ServerRelativeUrl"] = $"/sites/{list.Site}/Lists/{list.Title}" }
                    }
                });
                return;
            }

            if (rest.Equals("/views", StringComparison.OrdinalIgnoreCase) && method == "GET")
            {
                Reply(context, 200, Results(list.Views.Select(v => new JObject { ["Title"] = v })));
                return;
            }

            if (rest.Equals("/fields", StringComparison.OrdinalIgnoreCase) && method == "GET")
            {
                Reply(context, 200, Results(list.Fields.Where(f => !(bool)f["Hidden"])));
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
