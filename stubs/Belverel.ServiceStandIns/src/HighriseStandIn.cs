// Stand-in for the Highrise (37signals) XML API (an outside service no test may call). It keeps people and
// companies in memory and answers the calls the Highrise provider makes: people.xml (n = offset, tag_id) and
// companies.xml (n = offset), 500 records a page, with the API key as the Basic user name (asked for with a
// 401 challenge, as Highrise does).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Belverel.ServiceStandIns
{
    public class HighriseStandIn : HttpStandIn
    {
        private const int PageSize = 500;
        private readonly string _apiKey;
        private readonly List<XElement> _people = new List<XElement>();
        private readonly List<XElement> _companies = new List<XElement>();
        private readonly Dictionary<int, HashSet<int>> _tags = new Dictionary<int, HashSet<int>>();
        private int _nextId = 1;

        public HighriseStandIn(string apiKey, int port = 0) : base(port)
        {
            _apiKey = apiKey;
        }

        /// <summary>A contact-data element: entries of (kind, location, value or address fields).</summary>
        private static XElement ContactData(IEnumerable<Tuple<string, string, string>> emails, IEnumerable<Tuple<string, string, string>> phones, IEnumerable<string[]> addresses)
        {
            return new XElement("contact-data",
                new XElement("email-addresses", (emails ?? new Tuple<string, string, string>[0]).Select(e => new XElement("email-address", new XElement("address", e.Item3), new XElement("location", e.Item2)))),
                new XElement("phone-numbers", (phones ?? new Tuple<string, string, string>[0]).Select(p => new XElement("phone-number", new XElement("number", p.Item3), new XElement("location", p.Item2)))),
                new XElement("addresses", (addresses ?? new string[0][]).Select(a => new XElement("address",
                    new XElement("street", a[1]), new XElement("city", a[2]), new XElement("state", a[3]), new XElement("zip", a[4]), new XElement("country", a[5]), new XElement("location", a[0])))),
                new XElement("web-addresses"));
        }

        /// <summary>Adds a company with a work address (street, city, state, zip, country); returns its id.</summary>
        public int AddCompany(string name, params string[] workAddress)
        {
            lock (this)
            {
                var id = _nextId++;
                _companies.Add(new XElement("company", new XElement("id", new XAttribute("type", "integer"), id), new XElement("name", name),
                    ContactData(null, null, workAddress.Length == 0 ? null : new[] { new[] { "Work" }.Concat(workAddress).ToArray() })));
                return id;
            }
        }

        /// <summary>Adds a person with a work email and phone, in a company and with tags; returns its id.</summary>
        public int AddPerson(string firstName, string lastName, string title, int? companyId, string workEmail, string workPhone, DateTime created, params int[] tagIds)
        {
            lock (this)
            {
                var id = _nextId++;
                _people.Add(new XElement("person",
                    new XElement("id", new XAttribute("type", "integer"), id),
                    new XElement("first-name", firstName), new XElement("last-name", lastName), new XElement("title", title),
                    new XElement("background", ""),
                    new XElement("company-id", new XAttribute("type", "integer"), companyId?.ToString(CultureInfo.InvariantCulture) ?? ""),
                    new XElement("created-at", new XAttribute("type", "datetime"), created.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)),
                    new XElement("updated-at", new XAttribute("type", "datetime"), created.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)),
                    ContactData(workEmail == null ? null : new[] { Tuple.Create("email", "Work", workEmail) }, workPhone == null ? null : new[] { Tuple.Create("phone", "Work", workPhone) }, null)));
                _tags[id] = new HashSet<int>(tagIds);
                return id;
            }
        }

        protected override void Handle(HttpListenerContext context, string body)
        {
            var authorization = context.Request.Headers["Authorization"];
            if (authorization == null || ApiKeyOf(authorization) != _apiKey)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Highrise\"");
                Reply(context, 401, null);
                return;
            }

            var offset = int.Parse(context.Request.QueryString["n"] ?? "0", CultureInfo.InvariantCulture);
            IEnumerable<XElement> records;
            string root;

            switch (context.Request.Url.AbsolutePath)
            {
                case "/people.xml":
                    root = "people";
                    records = _people;
                    var tag = context.Request.QueryString["tag_id"];
                    if (!string.IsNullOrEmpty(tag))
                    {
                        var tagId = int.Parse(tag, CultureInfo.InvariantCulture);
                        records = records.Where(p => _tags[(int)p.Element("id")].Contains(tagId));
                    }
                    break;
                case "/companies.xml":
                    root = "companies";
                    records = _companies;
                    break;
                default:
                    throw new StandInException(404, "NotFound", "Not Found");
            }

            var document = new XElement(root, new XAttribute("type", "array"), records.Skip(offset).Take(PageSize));
            var bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + document.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>The user name of a Basic authorization header.</summary>
        private static string ApiKeyOf(string authorization)
        {
            if (!authorization.StartsWith("Basic ", StringComparison.Ordinal))
                return null;
            var text = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6)));
            return text.Split(':')[0];
        }
    }
}
