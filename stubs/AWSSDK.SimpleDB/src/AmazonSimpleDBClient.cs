// Stand-in for Amazon.SimpleDB.AmazonSimpleDBClient (package AWSSDK.SimpleDB, not served by any registry).
// It keeps every domain as an XML file in a local folder (AWS_SIMPLEDB_LOCAL_PATH, else %TEMP%/simpledb-standin)
// and answers CreateDomain, ListDomains, Select, BatchPutAttributes and BatchDeleteAttributes like the service:
// multi-valued string attributes, lexicographic comparisons, LIMIT paging with NextToken.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Amazon.Runtime;
using Amazon.SimpleDB.Model;

namespace Amazon.SimpleDB
{
    public class AmazonSimpleDBException : AmazonServiceException
    {
        public AmazonSimpleDBException(string message) : base(message) { }
    }

    public class AmazonSimpleDBClient : IDisposable
    {
        private static readonly object Sync = new object();

        public AmazonSimpleDBClient(RegionEndpoint region) : this(null, null, region) { }

        public AmazonSimpleDBClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
            Region = region;
            var root = Environment.GetEnvironmentVariable("AWS_SIMPLEDB_LOCAL_PATH");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetTempPath(), "simpledb-standin");
            }
            // Domains are kept apart per region, as the service does.
            StorePath = Path.Combine(root, region?.SystemName ?? "default");
            Directory.CreateDirectory(StorePath);
        }

        public RegionEndpoint Region { get; }

        public string StorePath { get; }

        public void Dispose() { }

        public CreateDomainResponse CreateDomain(CreateDomainRequest request)
        {
            CheckDomainName(request.DomainName);
            lock (Sync)
            {
                if (!File.Exists(DomainFile(request.DomainName)))
                {
                    Save(request.DomainName, new List<Item>());
                }
            }
            return new CreateDomainResponse();
        }

        public ListDomainsResponse ListDomains(ListDomainsRequest request)
        {
            var max = request.MaxNumberOfDomains > 0 ? request.MaxNumberOfDomains : 100;
            var all = Directory.GetFiles(StorePath, "*.xml").Select(Path.GetFileNameWithoutExtension).OrderBy(p => p, StringComparer.Ordinal).ToList();
            var start = string.IsNullOrEmpty(request.NextToken) ? 0 : int.Parse(request.NextToken, CultureInfo.InvariantCulture);
            var response = new ListDomainsResponse { DomainNames = all.Skip(start).Take(max).ToList() };
            if (start + max < all.Count)
            {
                response.NextToken = (start + max).ToString(CultureInfo.InvariantCulture);
            }
            return response;
        }

        public BatchPutAttributesResponse BatchPutAttributes(BatchPutAttributesRequest request)
        {
            if (request.Items.Count > 25)
            {
                throw new AmazonSimpleDBException("Too many items in a single call. Up to 25 items per call allowed.");
            }
            lock (Sync)
            {
                var items = Load(request.DomainName);
                foreach (var put in request.Items)
                {
                    var item = items.FirstOrDefault(p => p.Name == put.Name);
                    if (item == null)
                    {
                        item = new Item(put.Name, new List<Model.Attribute>());
                        items.Add(item);
                    }
                    foreach (var name in put.Attributes.Where(a => a.Replace).Select(a => a.Name).Distinct().ToList())
                    {
                        item.Attributes.RemoveAll(a => a.Name == name);
                    }
                    foreach (var a in put.Attributes)
                    {
                        if (!item.Attributes.Any(p => p.Name == a.Name && p.Value == a.Value))
                        {
                            item.Attributes.Add(new Model.Attribute(a.Name, a.Value ?? string.Empty));
                        }
                    }
                }
                Save(request.DomainName, items);
            }
            return new BatchPutAttributesResponse();
        }

        public BatchDeleteAttributesResponse BatchDeleteAttributes(BatchDeleteAttributesRequest request)
        {
            if (request.Items.Count > 25)
            {
                throw new AmazonSimpleDBException("Too many items in a single call. Up to 25 items per call allowed.");
            }
            lock (Sync)
            {
                var items = Load(request.DomainName);
                foreach (var del in request.Items)
                {
                    var item = items.FirstOrDefault(p => p.Name == del.Name);
                    if (item == null) continue;
                    if (del.Attributes == null || del.Attributes.Count == 0)
                    {
                        items.Remove(item);
                        continue;
                    }
                    foreach (var a in del.Attributes)
                    {
                        item.Attributes.RemoveAll(p => p.Name == a.Name && (a.Value == null || p.Value == a.Value));
                    }
                    if (item.Attributes.Count == 0)
                    {
                        items.Remove(item);
                    }
                }
                Save(request.DomainName, items);
            }
            return new BatchDeleteAttributesResponse();
        }

        public SelectResponse Select(SelectRequest request)
        {
            var m = Regex.Match(request.SelectExpression ?? string.Empty,
                @"^\s*select\s+(?<cols>.+?)\s+from\s+`?(?<domain>[\w\.\-]+)`?(?:\s+where\s+(?<where>.+?))?(?:\s+limit\s+(?<limit>\d+))?\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
            {
                throw new AmazonSimpleDBException("Invalid Query Expression: " + request.SelectExpression);
            }

            List<Item> items;
            lock (Sync)
            {
                if (!File.Exists(DomainFile(m.Groups["domain"].Value)))
                {
                    throw new AmazonSimpleDBException("The specified domain does not exist.");
                }
                items = Load(m.Groups["domain"].Value);
            }

            var where = m.Groups["where"].Success ? new WhereParser(m.Groups["where"].Value).Parse() : null;
            var matched = items.Where(i => where == null || where(i)).OrderBy(i => i.Name, StringComparer.Ordinal).ToList();

            var limit = m.Groups["limit"].Success ? Math.Min(2500, int.Parse(m.Groups["limit"].Value, CultureInfo.InvariantCulture)) : 100;
            var start = string.IsNullOrEmpty(request.NextToken) ? 0 : int.Parse(request.NextToken, CultureInfo.InvariantCulture);

            var cols = m.Groups["cols"].Value.Trim();
            List<string> names = null;
            if (cols != "*")
            {
                names = cols.Split(',').Select(p => p.Trim().Trim('`')).ToList();
            }

            var response = new SelectResponse();
            foreach (var item in matched.Skip(start).Take(limit))
            {
                var attrs = names == null
                    ? item.Attributes.Select(a => new Model.Attribute(a.Name, a.Value)).ToList()
                    : item.Attributes.Where(a => names.Contains(a.Name)).Select(a => new Model.Attribute(a.Name, a.Value)).ToList();
                response.Items.Add(new Item(item.Name, attrs));
            }
            if (start + limit < matched.Count)
            {
                response.NextToken = (start + limit).ToString(CultureInfo.InvariantCulture);
            }
            return response;
        }

        private static void CheckDomainName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length < 3 || name.Length > 255 || !Regex.IsMatch(name, @"^[\w\.\-]+$"))
            {
                throw new AmazonSimpleDBException("Value (" + name + ") for parameter DomainName is invalid.");
            }
        }

        private string DomainFile(string domain) => Path.Combine(StorePath, domain + ".xml");

        private List<Item> Load(string domain)
        {
            var file = DomainFile(domain);
            if (!File.Exists(file))
            {
                throw new AmazonSimpleDBException("The specified domain does not exist.");
            }
            return XDocument.Load(file).Root.Elements("Item")
                .Select(i => new Item((string)i.Attribute("Name"),
                    i.Elements("Attribute").Select(a => new Model.Attribute((string)a.Attribute("Name"), (string)a.Attribute("Value"))).ToList()))
                .ToList();
        }

        private void Save(string domain, List<Item> items)
        {
            new XDocument(new XElement("Domain",
                items.Select(i => new XElement("Item", new XAttribute("Name", i.Name),
                    i.Attributes.Select(a => new XElement("Attribute", new XAttribute("Name", a.Name), new XAttribute("Value", a.Value ?? string.Empty)))))))
                .Save(DomainFile(domain));
        }

        /// <summary>
        /// Parses the WHERE part of a select expression: comparisons (=, !=, &lt;, &gt;, &lt;=, &gt;=, like, in, is null,
        /// is not null) on `attribute` or itemName(), joined with and/or/not and parentheses.
        /// </summary>
        private class WhereParser
        {
            private readonly List<string> _tokens;
            private int _pos;

            public WhereParser(string text)
            {
                _tokens = Regex.Matches(text, @"'(?:[^']|'')*'|""(?:[^""]|"""")*""|`[^`]+`|itemName\(\)|<=|>=|!=|[=<>(),]|[\w\.\-%]+", RegexOptions.IgnoreCase)
                    .Cast<Match>().Select(p => p.Value).ToList();
            }

            public Func<Item, bool> Parse()
            {
                var f = Or();
                if (_pos != _tokens.Count) throw new AmazonSimpleDBException("Invalid Query Expression near " + _tokens[_pos]);
                return f;
            }

            private string Peek => _pos < _tokens.Count ? _tokens[_pos] : null;
            private bool Is(string word) => Peek != null && Peek.Equals(word, StringComparison.OrdinalIgnoreCase);
            private string Next() => _tokens[_pos++];

            private Func<Item, bool> Or()
            {
                var left = And();
                while (Is("or")) { Next(); var l = left; var r = And(); left = i => l(i) || r(i); }
                return left;
            }

            private Func<Item, bool> And()
            {
                var left = Not();
                while (Is("and")) { Next(); var l = left; var r = Not(); left = i => l(i) && r(i); }
                return left;
            }

            private Func<Item, bool> Not()
            {
                if (Is("not")) { Next(); var f = Not(); return i => !f(i); }
                if (Is("(")) { Next(); var f = Or(); Next(); return f; }
                return Comparison();
            }

            private Func<Item, bool> Comparison()
            {
                var name = Next();
                bool isItemName = name.Equals("itemName()", StringComparison.OrdinalIgnoreCase);
                name = name.Trim('`');
                Func<Item, IEnumerable<string>> values = i => isItemName ? new[] { i.Name } : i.Attributes.Where(a => a.Name == name).Select(a => a.Value);

                var op = Next().ToLowerInvariant();
                if (op == "is")
                {
                    bool not = false;
                    if (Is("not")) { Next(); not = true; }
                    Next(); // null
                    return i => values(i).Any() == not;
                }
                if (op == "in")
                {
                    Next(); // (
                    var list = new List<string>();
                    while (!Is(")")) { var t = Next(); if (t != ",") list.Add(Literal(t)); }
                    Next(); // )
                    return i => values(i).Any(list.Contains);
                }
                if (op == "not" && Is("like"))
                {
                    Next();
                    var rx = LikePattern(Literal(Next()));
                    return i => values(i).Any(v => !rx.IsMatch(v));
                }
                var literal = Literal(Next());
                switch (op)
                {
                    case "=": return i => values(i).Any(v => v == literal);
                    case "!=": return i => values(i).Any(v => v != literal);
                    case "<": return i => values(i).Any(v => string.CompareOrdinal(v, literal) < 0);
                    case ">": return i => values(i).Any(v => string.CompareOrdinal(v, literal) > 0);
                    case "<=": return i => values(i).Any(v => string.CompareOrdinal(v, literal) <= 0);
                    case ">=": return i => values(i).Any(v => string.CompareOrdinal(v, literal) >= 0);
                    case "like": var rx = LikePattern(literal); return i => values(i).Any(v => rx.IsMatch(v));
                    default: throw new AmazonSimpleDBException("Invalid Query Expression: unknown operator " + op);
                }
            }

            private static Regex LikePattern(string like) => new Regex("^" + Regex.Escape(like).Replace("%", ".*") + "$", RegexOptions.Singleline);

            private static string Literal(string token)
            {
                if (token.Length >= 2 && (token[0] == '\'' || token[0] == '"'))
                {
                    var q = token[0].ToString();
                    return token.Substring(1, token.Length - 2).Replace(q + q, q);
                }
                return token;
            }
        }
    }
}
