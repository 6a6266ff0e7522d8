// Stand-in for the list API of the product's Ouvvi web app (an outside server here: 035 needs IIS and SQL
// Server). Lists keep their rows in memory. It answers, under {BaseUrl}/api, the calls the WebStore provider
// makes: the list names, a list's schema, paged reads (limit, page, columns; no filter), reads by key (in),
// add (returning the new rows when asked), update and delete by the WS_ID key, create and truncate. Every call
// needs the Basic credentials given to the constructor. Reads answer {nextpage, data} as the provider reads them
// (035's StorageAppApiController names the rows "items"; its StorageApiController "rows" / "nextPage").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Belverel.ServiceStandIns
{
    public class ListApiStandIn : HttpStandIn
    {
        private readonly string _authorization;
        private readonly Dictionary<string, List<JObject>> _columns = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<JObject>> _rows = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        private int _nextId = 1;

        public ListApiStandIn(string username, string password, int port = 0) : base(port)
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        }

        /// <summary>The Url the WebStore provider takes.</summary>
        public string ApiUrl => BaseUrl + "/api";

        /// <summary>Creates a list with the system columns WS_ID (key), WS_Created, WS_Updated and the given (name, CLR type name) columns.</summary>
        public void CreateList(string name, params string[][] columns)
        {
            lock (this)
            {
                var list = new List<JObject>
                {
                    Column("WS_ID", typeof(int).FullName, true, true),
                    Column("WS_Created", typeof(DateTime).FullName, false, true),
                    Column("WS_Updated", typeof(DateTime).FullName, false, true)
                };
                list.AddRange(columns.Select(c => Column(c[0], c[1], false, false)));
                _columns[name] = list;
                _rows[name] = new List<JObject>();
            }
        }

        private static JObject Column(string name, string type, bool unique, bool system) => new JObject
        {
            ["Name"] = name, ["DataType"] = type, ["Unique"] = unique, ["AllowNull"] = !unique, ["MaxLength"] = -1,
            ["ReadOnly"] = system, ["System"] = system
        };

        public int Add(string list, JObject row)
        {
            lock (this)
            {
                return Insert(list, row);
            }
        }

        public IList<JObject> Rows(string list)
        {
            lock (this)
            {
                return _rows[list].Select(r => (JObject)r.DeepClone()).ToList();
            }
        }

        private List<JObject> GetColumns(string list)
        {
            if (!_columns.TryGetValue(list, out var columns))
                throw new StandInException(400, "ListNotFound", $"List '{list}' does not exist.");
            return columns;
        }

        private int Insert(string list, JObject values)
        {
            var row = new JObject { ["WS_ID"] = _nextId++, ["WS_Created"] = DateTime.UtcNow, ["WS_Updated"] = DateTime.UtcNow };
            Set(list, row, values);
            _rows[list].Add(row);
            return (int)row["WS_ID"];
        }

        private void Set(string list, JObject row, JObject values)
        {
            var columns = GetColumns(list);
            foreach (var p in values.Properties())
            {
                var column = columns.FirstOrDefault(c => ((string)c["Name"]).Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                if (column == null)
                    throw new StandInException(400, "ColumnNotFound", $"Column '{p.Name}' does not exist in list '{list}'.");
                if (!(bool)column["System"])
                    row[(string)column["Name"]] = p.Value;
            }
            row["WS_Updated"] = DateTime.UtcNow;
        }

        private JObject Project(string list, JObject row, string columns)
        {
            if (string.IsNullOrEmpty(columns) || columns == "*")
                return (JObject)row.DeepClone();

            var result = new JObject();
            foreach (var name in columns.Split(','))
            {
                var column = GetColumns(list).FirstOrDefault(c => ((string)c["Name"]).Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));
                if (column == null)
                    throw new StandInException(400, "ColumnNotFound", $"Column '{name}' does not exist in list '{list}'.");
                result[(string)column["Name"]] = row[(string)column["Name"]]?.DeepClone();
            }
            return result;
        }

        protected override void Handle(HttpListenerContext context, string body)
        {
            if (context.Request.Headers["Authorization"] != _authorization)
                throw new StandInException(401, "Unauthorized", "Authorization has been denied for this request.");

            var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (parts.Length < 2 || parts[0] != "api" || parts[1] != "list")
                throw new StandInException(404, "NotFound", "Not Found");

            var method = context.Request.HttpMethod;
            var query = context.Request.QueryString;

            if (parts.Length == 2)
            {
                Reply(context, 200, new JArray(_columns.Keys));
                return;
            }

            var list = parts[2];
            var action = parts.Length > 3 ? parts[3] : null;

            if (action == "create" && method == "POST")
            {
                var definition = JObject.Parse(body);
                CreateList(list, ((JArray)definition["item"]).Select(c => new[] { (string)c["name"], (string)c["type"] }).ToArray());
                Reply(context, 200, new JObject { ["success"] = true });
                return;
            }

            var columns = GetColumns(list);
            var rows = _rows[list];

            if (action == "schema")
            {
                Reply(context, 200, new JObject
                {
                    ["Columns"] = new JArray(columns), ["UpdateKeyColumn"] = "WS_ID", ["UpdateKeyColumnDataType"] = typeof(int).FullName,
                    ["BlobNameColumnFormat"] = null, ["BlobUrlFormat"] = null,
                    ["Configuration"] = new JObject { ["UpdateBatchSize"] = 50, ["ReadBatchSize"] = 1000 }
                });
            }
            else if (action == "truncate" && method == "POST")
            {
                rows.Clear();
                Reply(context, 200, new JObject { ["success"] = true });
            }
            else if (action == "in" && method == "POST")
            {
                var request = JObject.Parse(body);
                var keyColumn = (string)request["column"];
                var keys = new HashSet<string>(request["list"].Select(k => k.ToString()));
                var data = rows.Where(r => r[keyColumn] != null && keys.Contains(r[keyColumn].ToString())).Select(r => Project(list, r, (string)request["columns"]));
                Reply(context, 200, new JObject { ["table"] = list, ["data"] = new JArray(data) });
            }
            else if (action == null && method == "GET")
            {
                if (!string.IsNullOrEmpty(query["filter"]) || !string.IsNullOrEmpty(query["orderby"]))
                    throw new StandInException(400, "NotSupported", "The stand-in list API reads without filter or order.");

                var limit = int.Parse(query["limit"] ?? "500", CultureInfo.InvariantCulture);
                var page = int.Parse(query["page"] ?? "1", CultureInfo.InvariantCulture);
                if (limit <= 0)
                    throw new StandInException(400, "BadRequest", "limit must be greater than 0.");

                var totalPages = (rows.Count + limit - 1) / limit;
                var data = rows.OrderBy(r => (int)r["WS_ID"]).Skip((page - 1) * limit).Take(limit).Select(r => Project(list, r, query["columns"]));
                Reply(context, 200, new JObject { ["table"] = list, ["page"] = page, ["nextpage"] = totalPages > page ? page + 1 : 0, ["data"] = new JArray(data) });
            }
            else if (action == null && method == "POST")
            {
                var request = JObject.Parse(body);
                var ids = request["items"].Select(i => Insert(list, (JObject)i)).ToList();
                var result = new JObject { ["table"] = list, ["success"] = true };
                if ((bool?)request["returnResult"] == true)
                    result["items"] = new JArray(ids.Select(id => rows.First(r => (int)r["WS_ID"] == id).DeepClone()));
                Reply(context, 200, result);
            }
            else if (action == null && method == "PUT")
            {
                foreach (JObject item in JObject.Parse(body)["items"])
                {
                    var row = rows.FirstOrDefault(r => (int)r["WS_ID"] == (int)item["WS_ID"]);
                    if (row == null)
                        throw new StandInException(400, "RowNotFound", $"Row {item["WS_ID"]} does not exist in list '{list}'.");
                    item.Remove("WS_ID");
                    Set(list, row, item);
                }
                Reply(context, 200, new JObject { ["table"] = list, ["success"] = true });
            }
            else if (action == null && method == "DELETE")
            {
                var ids = new HashSet<int>(JObject.Parse(body)["items"].Select(i => (int)i));
                rows.RemoveAll(r => ids.Contains((int)r["WS_ID"]));
                Reply(context, 200, new JObject { ["table"] = list, ["success"] = true });
            }
            else
            {
                throw new StandInException(404, "NotFound", "Not Found");
            }
        }
    }
}
