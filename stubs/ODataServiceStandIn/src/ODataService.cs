// Stand-in for an outside OData v4 service (the OData provider's counterpart; no service may be called here).
// An in-memory service on 127.0.0.1 (HttpListener): $metadata (CSDL built from the declared entity sets), collection
// GET with $select, $expand, $filter (property eq literal, joined by and), $top and server paging (@odata.nextLink),
// POST (201 + OData-EntityId), PATCH and DELETE checked against If-Match ETags (412 on a stale one), "Nav@odata.bind"
// references and DELETE .../Nav/$ref. Keys are Edm.Int32, generated on POST when absent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace ODataServiceStandIn
{
    public class EntitySetDefinition
    {
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string Key { get; set; } = "Id";
        /// <summary>Structural properties: name and Edm type (e.g. Edm.String). The key is added as Edm.Int32.</summary>
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        /// <summary>Single-valued navigation properties: name and the entity set they point into.</summary>
        public Dictionary<string, string> Navigation { get; set; } = new Dictionary<string, string>();
    }

    public class ODataService : IDisposable
    {
        private const string Namespace = "StandIn";
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, EntitySetDefinition> _sets;
        private readonly Dictionary<string, SortedDictionary<int, JObject>> _data = new Dictionary<string, SortedDictionary<int, JObject>>();
        private readonly Dictionary<string, Dictionary<int, Dictionary<string, int>>> _links = new Dictionary<string, Dictionary<int, Dictionary<string, int>>>();
        private readonly Dictionary<string, int> _versions = new Dictionary<string, int>();
        private readonly object _sync = new object();
        private readonly Thread _thread;
        private int _version;

        public ODataService(int pageSize, params EntitySetDefinition[] sets) : this(0, pageSize, sets)
        {
        }

        /// <summary>Serves on the given 127.0.0.1 port, or on a free one when port is 0.</summary>
        public ODataService(int port, int pageSize, EntitySetDefinition[] sets)
        {
            PageSize = pageSize;
            _sets = sets.ToDictionary(s => s.Name);
            foreach (var s in sets)
            {
                _data[s.Name] = new SortedDictionary<int, JObject>();
                _links[s.Name] = new Dictionary<int, Dictionary<string, int>>();
            }

            var probe = new TcpListener(IPAddress.Loopback, port);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = $"http://127.0.0.1:{port}/odata/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true };
            _thread.Start();
        }

        public string BaseUrl { get; }

        public int PageSize { get; }

        /// <summary>Number of requests answered, by method.</summary>
        public Dictionary<string, int> Requests { get; } = new Dictionary<string, int>();

        public void Add(string set, JObject entity)
        {
            lock (_sync)
            {
                Store(set, entity, null);
            }
        }

        public JObject Get(string set, int key)
        {
            lock (_sync)
            {
                return _data[set].TryGetValue(key, out var e) ? Render(set, key, e, null, _sets[set].Navigation.Keys.ToList()) : null;
            }
        }

        public IEnumerable<int> Keys(string set)
        {
            lock (_sync)
            {
                return _data[set].Keys.ToList();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    lock (_sync)
                    {
                        Requests[context.Request.HttpMethod] = Requests.TryGetValue(context.Request.HttpMethod, out var n) ? n + 1 : 1;
                        Handle(context);
                    }
                }
                catch (ODataError e)
                {
                    Reply(context, e.Status, new JObject { ["error"] = new JObject { ["code"] = e.Status.ToString(CultureInfo.InvariantCulture), ["message"] = e.Message } });
                }
                catch (Exception e)
                {
                    Reply(context, 500, new JObject { ["error"] = new JObject { ["code"] = "500", ["message"] = e.Message } });
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath.Substring(new Uri(BaseUrl).AbsolutePath.Length));
            var query = ParseQuery(request.Url.Query);

            if (path == "$metadata")
            {
                var bytes = Encoding.UTF8.GetBytes(Metadata());
                context.Response.ContentType = "application/xml";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                return;
            }

            var m = Regex.Match(path, @"^(?<set>\w+)(\((?<key>\d+)\))?(/(?<nav>\w+)/\$ref)?$");
            if (!m.Success || !_sets.ContainsKey(m.Groups["set"].Value))
                throw new ODataError(404, "Resource not found: " + path);

            var set = m.Groups["set"].Value;
            int? key = m.Groups["key"].Success ? int.Parse(m.Groups["key"].Value, CultureInfo.InvariantCulture) : (int?)null;

            switch (request.HttpMethod)
            {
                case "GET" when key == null:
                    Reply(context, 200, Collection(set, query));
                    return;
                case "GET":
                    Reply(context, 200, Render(set, key.Value, Find(set, key.Value), null, _sets[set].Navigation.Keys.ToList()));
                    return;
                case "POST" when key == null:
                    var created = Store(set, ReadBody(request), null);
                    context.Response.Headers["OData-EntityId"] = BaseUrl + set + "(" + created + ")";
                    Reply(context, 201, Render(set, created, _data[set][created], null, new List<string>()));
                    return;
                case "PATCH" when key != null:
                    CheckETag(request, set, key.Value);
                    Store(set, ReadBody(request), key.Value);
                    Reply(context, 204, null);
                    return;
                case "DELETE" when key != null && m.Groups["nav"].Success:
                    Find(set, key.Value);
                    if (_links[set].TryGetValue(key.Value, out var links)) links.Remove(m.Groups["nav"].Value);
                    Touch(set, key.Value);
                    Reply(context, 204, null);
                    return;
                case "DELETE" when key != null:
                    CheckETag(request, set, key.Value);
                    _data[set].Remove(key.Value);
                    _links[set].Remove(key.Value);
                    Reply(context, 204, null);
                    return;
                default:
                    throw new ODataError(405, "Method not allowed: " + request.HttpMethod + " " + path);
            }
        }

        private JObject Collection(string set, Dictionary<string, string> query)
        {
            var select = query.TryGetValue("$select", out var s) ? s.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList() : null;
            var expand = query.TryGetValue("$expand", out var x) ? x.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList() : new List<string>();
            var filter = query.TryGetValue("$filter", out var f) ? Filter(f) : (e => true);
            var skip = query.TryGetValue("$skiptoken", out var t) ? int.Parse(t, CultureInfo.InvariantCulture) : 0;
            var top = query.TryGetValue("$top", out var tp) ? int.Parse(tp, CultureInfo.InvariantCulture) : int.MaxValue;

            var all = _data[set].Where(p => filter(p.Value)).Take(top).ToList();
            var page = all.Skip(skip).Take(PageSize).ToList();

            var result = new JObject
            {
                ["@odata.context"] = BaseUrl + "$metadata#" + set,
                ["value"] = new JArray(page.Select(p => Render(set, p.Key, p.Value, select, expand)))
            };

            if (skip + PageSize < all.Count)
            {
                var next = query.Where(q => q.Key != "$skiptoken").Select(q => q.Key + "=" + Uri.EscapeDataString(q.Value)).ToList();
                next.Add("$skiptoken=" + (skip + PageSize).ToString(CultureInfo.InvariantCulture));
                result["@odata.nextLink"] = BaseUrl + set + "?" + string.Join("&", next);
            }

            return result;
        }

        private JObject Render(string set, int key, JObject entity, List<string> select, List<string> expand)
        {
            var definition = _sets[set];
            var result = new JObject { ["@odata.etag"] = ETag(set, key) };

            foreach (var p in entity.Properties())
            {
                if (select == null || select.Contains(p.Name) || p.Name == definition.Key)
                    result[p.Name] = p.Value.DeepClone();
            }

            foreach (var nav in expand)
            {
                if (!definition.Navigation.TryGetValue(nav, out var target))
                    throw new ODataError(400, "Unknown navigation property " + nav);

                result[nav] = _links[set].TryGetValue(key, out var links) && links.TryGetValue(nav, out var targetKey) && _data[target].TryGetValue(targetKey, out var linked)
                    ? (JToken)Render(target, targetKey, linked, null, new List<string>())
                    : JValue.CreateNull();
            }

            return result;
        }

        private int Store(string set, JObject body, int? key)
        {
            var definition = _sets[set];
            JObject entity;

            if (key == null)
            {
                key = body[definition.Key]?.Value<int>() ?? (_data[set].Count == 0 ? 1 : _data[set].Keys.Max() + 1);
                if (_data[set].ContainsKey(key.Value))
                    throw new ODataError(409, "Entity already exists: " + key);
                entity = new JObject { [definition.Key] = key.Value };
                _data[set][key.Value] = entity;
            }
            else
            {
                entity = Find(set, key.Value);
            }

            foreach (var p in body.Properties())
            {
                if (p.Name.EndsWith("@odata.bind", StringComparison.Ordinal))
                {
                    var nav = p.Name.Substring(0, p.Name.Length - "@odata.bind".Length);
                    if (!definition.Navigation.TryGetValue(nav, out var target))
                        throw new ODataError(400, "Unknown navigation property " + nav);
                    var refMatch = Regex.Match((string)p.Value, @"(?<set>\w+)\((?<key>\d+)\)$");
                    if (!refMatch.Success || refMatch.Groups["set"].Value != target || !_data[target].ContainsKey(int.Parse(refMatch.Groups["key"].Value, CultureInfo.InvariantCulture)))
                        throw new ODataError(400, "Bad reference " + p.Value);
                    if (!_links[set].TryGetValue(key.Value, out var links))
                        _links[set][key.Value] = links = new Dictionary<string, int>();
                    links[nav] = int.Parse(refMatch.Groups["key"].Value, CultureInfo.InvariantCulture);
                }
                else if (p.Name != definition.Key)
                {
                    if (!definition.Properties.ContainsKey(p.Name))
                        throw new ODataError(400, "Unknown property " + p.Name);
                    entity[p.Name] = p.Value.DeepClone();
                }
            }

            Touch(set, key.Value);
            return key.Value;
        }

        private JObject Find(string set, int key)
        {
            if (!_data[set].TryGetValue(key, out var entity))
                throw new ODataError(404, $"{set}({key}) not found");
            return entity;
        }

        private void Touch(string set, int key) => _versions[set + "/" + key] = ++_version;

        private string ETag(string set, int key) => "W/\"" + (_versions.TryGetValue(set + "/" + key, out var v) ? v : 0).ToString(CultureInfo.InvariantCulture) + "\"";

        private void CheckETag(HttpListenerRequest request, string set, int key)
        {
            Find(set, key);
            var ifMatch = request.Headers["If-Match"];
            if (!string.IsNullOrEmpty(ifMatch) && ifMatch != "*" && ifMatch != ETag(set, key))
                throw new ODataError(412, "The ETag does not match: the entity was changed.");
        }

        private Func<JObject, bool> Filter(string filter)
        {
            var tests = new List<Func<JObject, bool>>();
            foreach (var part in Regex.Split(filter, @"\s+and\s+"))
            {
                var m = Regex.Match(part.Trim(), @"^(?<p>\w+)\s+eq\s+(?<v>'(?:[^']|'')*'|-?\d+(\.\d+)?|true|false|null)$");
                if (!m.Success)
                    throw new ODataError(501, "Filter not supported: " + part);
                var name = m.Groups["p"].Value;
                var literal = m.Groups["v"].Value;
                JToken value = literal.StartsWith("'", StringComparison.Ordinal) ? new JValue(literal.Substring(1, literal.Length - 2).Replace("''", "'")) : JToken.Parse(literal);
                tests.Add(e => JToken.DeepEquals(e[name] ?? JValue.CreateNull(), value));
            }
            return e => tests.All(t => t(e));
        }

        private string Metadata()
        {
            XNamespace edmx = "http://docs.oasis-open.org/odata/ns/edmx";
            XNamespace edm = "http://docs.oasis-open.org/odata/ns/edm";

            var schema = new XElement(edm + "Schema", new XAttribute("Namespace", Namespace));
            foreach (var s in _sets.Values)
            {
                schema.Add(new XElement(edm + "EntityType", new XAttribute("Name", s.TypeName),
                    new XElement(edm + "Key", new XElement(edm + "PropertyRef", new XAttribute("Name", s.Key))),
                    new XElement(edm + "Property", new XAttribute("Name", s.Key), new XAttribute("Type", "Edm.Int32"), new XAttribute("Nullable", "false")),
                    s.Properties.Select(p => new XElement(edm + "Property", new XAttribute("Name", p.Key), new XAttribute("Type", p.Value))),
                    s.Navigation.Select(n => new XElement(edm + "NavigationProperty", new XAttribute("Name", n.Key), new XAttribute("Type", Namespace + "." + _sets[n.Value].TypeName)))));
            }

            schema.Add(new XElement(edm + "EntityContainer", new XAttribute("Name", "Container"),
                _sets.Values.Select(s => new XElement(edm + "EntitySet", new XAttribute("Name", s.Name), new XAttribute("EntityType", Namespace + "." + s.TypeName),
                    s.Navigation.Select(n => new XElement(edm + "NavigationPropertyBinding", new XAttribute("Path", n.Key), new XAttribute("Target", n.Value)))))));

            var doc = new XDocument(new XElement(edmx + "Edmx", new XAttribute("Version", "4.0"), new XAttribute(XNamespace.Xmlns + "edmx", edmx.NamespaceName),
                new XElement(edmx + "DataServices", schema)));
            return doc.Declaration + doc.ToString(SaveOptions.DisableFormatting);
        }

        private static JObject ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var part in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = part.IndexOf('=');
                var name = Uri.UnescapeDataString(i < 0 ? part : part.Substring(0, i));
                result[name] = i < 0 ? string.Empty : Uri.UnescapeDataString(part.Substring(i + 1).Replace('+', ' '));
            }
            return result;
        }

        private static void Reply(HttpListenerContext context, int status, JObject body)
        {
            try
            {
                context.Response.StatusCode = status;
                context.Response.Headers["OData-Version"] = "4.0";
                if (body != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None));
                    context.Response.ContentType = "application/json; odata.metadata=minimal";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
            }
        }

        private class ODataError : Exception
        {
            public ODataError(int status, string message) : base(message) { Status = status; }
            public int Status { get; }
        }
    }
}
