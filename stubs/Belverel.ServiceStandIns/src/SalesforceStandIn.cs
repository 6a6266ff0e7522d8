// Stand-in for the Salesforce REST API (an outside service no test may call). It keeps sObjects and their
// records in memory and answers the calls the Salesforce provider makes: the API versions, the sObject list,
// describe, SOQL query (SELECT fields | MAX(field) alias FROM object [WHERE a = 'x' AND b IN ('y','z')]
// [LIMIT n]) with nextRecordsUrl paging, and create / update (PATCH) / delete of a record. Every call needs
// the bearer token given to the constructor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Belverel.ServiceStandIns
{
    public class SalesforceStandIn : HttpStandIn
    {
        public const string Version = "v59.0";

        private readonly string _accessToken;
        private readonly Dictionary<string, List<JObject>> _fields = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<JObject>> _records = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<JObject>> _cursors = new Dictionary<string, List<JObject>>();
        private int _nextId = 1;

        public SalesforceStandIn(string accessToken, int port = 0) : base(port)
        {
            _accessToken = accessToken;
        }

        /// <summary>Records returned per query page; the rest is reached through nextRecordsUrl.</summary>
        public int PageSize { get; set; } = 2000;

        /// <summary>Defines an sObject: Id, LastModifiedDate and the given (name, type) fields, all updateable but those two.</summary>
        public void AddObject(string name, params string[][] fields)
        {
            var list = new List<JObject>
            {
                Field("Id", "id", false, false),
                Field("LastModifiedDate", "datetime", false, false)
            };
            list.AddRange(fields.Select(f => Field(f[0], f[1], true, true)));
            _fields[name] = list;
            _records[name] = new List<JObject>();
        }

        private static JObject Field(string name, string type, bool updateable, bool nillable) => new JObject
        {
            ["name"] = name, ["type"] = type, ["unique"] = name == "Id", ["nillable"] = nillable,
            ["updateable"] = updateable, ["createable"] = updateable, ["length"] = type == "string" ? 255 : 0
        };

        /// <summary>Adds a record (field name to value) and returns its new Id.</summary>
        public string Insert(string objectName, JObject values)
        {
            lock (this)
            {
                var record = new JObject { ["Id"] = NewId(objectName) };
                Set(objectName, record, values);
                _records[objectName].Add(record);
                return (string)record["Id"];
            }
        }

        /// <summary>The records of an object, ordered by Id.</summary>
        public IList<JObject> Records(string objectName)
        {
            lock (this)
            {
                return _records[objectName].Select(r => (JObject)r.DeepClone()).OrderBy(r => (string)r["Id"]).ToList();
            }
        }

        private string NewId(string objectName) => (objectName.Substring(0, Math.Min(3, objectName.Length)).ToUpperInvariant() + (_nextId++).ToString("D12", CultureInfo.InvariantCulture)).PadRight(15, '0');

        private void Set(string objectName, JObject record, JObject values)
        {
            foreach (var p in values.Properties())
            {
                var field = _fields[objectName].FirstOrDefault(f => ((string)f["name"]).Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                    throw new StandInException(400, "INVALID_FIELD", $"No such column '{p.Name}' on sobject of type {objectName}");
                if (!(bool)field["updateable"])
                    throw new StandInException(400, "INVALID_FIELD_FOR_INSERT_UPDATE", $"Unable to create/update fields: {p.Name}.");
                record[(string)field["name"]] = p.Value;
            }
            record["LastModifiedDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'+0000'", CultureInfo.InvariantCulture);
        }

        protected override void Handle(HttpListenerContext context, string body)
        {
            if (context.Request.Headers["Authorization"] != "Bearer " + _accessToken)
                throw new StandInException(401, "INVALID_SESSION_ID", "Session expired or invalid");

            var path = context.Request.Url.AbsolutePath.TrimEnd('/');
            var method = context.Request.HttpMethod;

            if (path == "/services/data")
            {
                Reply(context, 200, new JArray(new JObject { ["version"] = Version.Substring(1), ["url"] = "/services/data/" + Version }));
                return;
            }

            var prefix = "/services/data/" + Version;
            if (!path.StartsWith(prefix))
                throw new StandInException(404, "NOT_FOUND", "The requested resource does not exist");

            var parts = path.Substring(prefix.Length).Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();

            if (parts[0] == "sobjects" && parts.Length == 1)
            {
                Reply(context, 200, new JObject { ["sobjects"] = new JArray(_fields.Keys.Select(k => new JObject { ["name"] = k })) });
            }
            else if (parts[0] == "sobjects" && parts.Length == 3 && parts[2] == "describe")
            {
                Reply(context, 200, new JObject { ["name"] = parts[1], ["fields"] = new JArray(GetFields(parts[1])) });
            }
            else if (parts[0] == "query" && parts.Length == 1)
            {
                Page(context, Query(context.Request.QueryString["q"]));
            }
            else if (parts[0] == "query" && parts.Length == 2)
            {
                if (!_cursors.TryGetValue(parts[1], out var rest))
                    throw new StandInException(400, "INVALID_QUERY_LOCATOR", "invalid query locator");
                _cursors.Remove(parts[1]);
                Page(context, rest);
            }
            else if (parts[0] == "sobjects" && parts.Length == 2 && method == "POST")
            {
                GetFields(parts[1]);
                var record = new JObject { ["Id"] = NewId(parts[1]) };
                Set(parts[1], record, JObject.Parse(body));
                _records[parts[1]].Add(record);
                Reply(context, 201, new JObject { ["id"] = record["Id"], ["success"] = true, ["errors"] = new JArray() });
            }
            else if (parts[0] == "sobjects" && parts.Length == 3 && (method == "PATCH" || method == "DELETE"))
            {
                GetFields(parts[1]);
                var record = _records[parts[1]].FirstOrDefault(r => (string)r["Id"] == parts[2]);
                if (record == null)
                    throw new StandInException(404, "NOT_FOUND", "Provided external ID field does not exist or is not accessible: " + parts[2]);

                if (method == "PATCH")
                    Set(parts[1], record, JObject.Parse(body));
                else
                    _records[parts[1]].Remove(record);

                Reply(context, 204, null);
            }
            else
            {
                throw new StandInException(404, "NOT_FOUND", "The requested resource does not exist");
            }
        }

        private List<JObject> GetFields(string objectName)
        {
            if (!_fields.TryGetValue(objectName, out var fields))
                throw new StandInException(404, "NOT_FOUND", $"The requested resource does not exist: sObject type '{objectName}' is not supported.");
            return fields;
        }

        private void Page(HttpListenerContext context, List<JObject> records)
        {
            var result = new JObject { ["totalSize"] = records.Count, ["done"] = records.Count <= PageSize };
            result["records"] = new JArray(records.Take(PageSize));

            if (records.Count > PageSize)
            {
                var cursor = Guid.NewGuid().ToString("N");
                _cursors[cursor] = records.Skip(PageSize).ToList();
                result["nextRecordsUrl"] = $"/services/data/{Version}/query/{cursor}";
            }

            Reply(context, 200, result);
        }

        private static readonly Regex SelectExpression = new Regex(@"^\s*SELECT\s+(?<fields>.+?)\s+FROM\s+(?<object>\w+)(\s+WHERE\s+(?<where>.+?))?(\s+LIMIT\s+(?<limit>\d+))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ConditionExpression = new Regex(@"^\s*(?<field>\w+)\s*(?<op>=|!=|IN)\s*(?<value>.+?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex MaxExpression = new Regex(@"^MAX\((?<field>\w+)\)\s+(?<alias>\w+)$", RegexOptions.IgnoreCase);

        private List<JObject> Query(string soql)
        {
            var m = SelectExpression.Match(soql ?? string.Empty);
            if (!m.Success)
                throw new StandInException(400, "MALFORMED_QUERY", "unexpected token: " + soql);

            var objectName = m.Groups["object"].Value;
            var fields = GetFields(objectName);
            IEnumerable<JObject> records = _records[objectName];

            if (m.Groups["where"].Success)
            {
                foreach (var condition in Regex.Split(m.Groups["where"].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    var c = ConditionExpression.Match(condition);
                    if (!c.Success)
                        throw new StandInException(400, "MALFORMED_QUERY", "unexpected token: " + condition);

                    var field = c.Groups["field"].Value;
                    var values = ParseValues(c.Groups["value"].Value);
                    var op = c.Groups["op"].Value.ToUpperInvariant();
                    records = records.Where(r => values.Contains(Text(r[field])) == (op != "!=")).ToList();
                }
            }

            var selected = m.Groups["fields"].Value.Split(',').Select(f => f.Trim()).ToList();
            var max = selected.Count == 1 ? MaxExpression.Match(selected[0]) : Match.Empty;
            if (max.Success)
            {
                var value = records.Select(r => Text(r[max.Groups["field"].Value])).Where(v => v != null).OrderBy(v => v, StringComparer.Ordinal).LastOrDefault();
                return new List<JObject> { new JObject { ["attributes"] = new JObject { ["type"] = "AggregateResult" }, [max.Groups["alias"].Value] = value } };
            }

            foreach (var name in selected)
            {
                if (!fields.Any(f => ((string)f["name"]).Equals(name, StringComparison.OrdinalIgnoreCase)))
                    throw new StandInException(400, "INVALID_FIELD", $"No such column '{name}' on entity '{objectName}'.");
            }

            var result = records.OrderBy(r => (string)r["Id"]).Select(r =>
            {
                var row = new JObject { ["attributes"] = new JObject { ["type"] = objectName, ["url"] = $"/services/data/{Version}/sobjects/{objectName}/{r["Id"]}" } };
                foreach (var name in selected)
                {
                    var field = (string)fields.First(f => ((string)f["name"]).Equals(name, StringComparison.OrdinalIgnoreCase))["name"];
                    row[field] = r[field]?.DeepClone() ?? JValue.CreateNull();
                }
                return row;
            });

            if (m.Groups["limit"].Success)
                result = result.Take(int.Parse(m.Groups["limit"].Value, CultureInfo.InvariantCulture));

            return result.ToList();
        }

        private static string Text(JToken token) => token == null || token.Type == JTokenType.Null ? null : token.Type == JTokenType.Date ? ((DateTime)token).ToString("o", CultureInfo.InvariantCulture) : token.ToString();

        private static HashSet<string> ParseValues(string text)
        {
            text = text.Trim();
            if (text.StartsWith("("))
                text = text.Substring(1, text.Length - 2);

            return new HashSet<string>(Regex.Matches(text, @"'((?:[^'\\]|\\.)*)'|([^,\s]+)").Cast<Match>()
                .Select(v => v.Groups[1].Success ? Regex.Unescape(v.Groups[1].Value) : (v.Groups[2].Value.Equals("null", StringComparison.OrdinalIgnoreCase) ? null : v.Groups[2].Value)));
        }
    }
}
