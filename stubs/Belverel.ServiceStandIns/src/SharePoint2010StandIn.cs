// Stand-in for a SharePoint 2010 (on-premises) site's SOAP web services (an outside server no test may call), for the
// SharePoint 2010 list provider (026) and its session (SharePointSession). One site at {BaseUrl}/sites/{site}; it keeps
// each list's fields, views and items in memory and answers the calls the code makes:
// GET {site} (the session's sign-in probe, answered as SharePoint 2010 with MicrosoftSharePointTeamServices: 14.x),
// _vti_bin/Authentication.asmx Mode (Windows), _vti_bin/Lists.asmx GetListCollection, GetList (fields), GetListItems
// (a view's or the given CAML query's Where filter, ViewFields, RowLimit, paged by ListItemCollectionPositionNext),
// UpdateListItems (a Batch of New/Update/Delete methods, each answered with its ErrorCode), AddList and UpdateList
// (new fields, a renamed Title), and _vti_bin/Views.asmx GetViewCollection. A document library (template 101) keeps each
// item's file: a PUT to {library folder}/{name} stores the bytes and makes the item (FileLeafRef, FileRef), and its
// items are deleted by ID and FileRef.
// Windows sign-in is stood in by HTTP Basic: every call needs the username and password given to the constructor. A site
// made with forms = true signs in with forms instead: the probe is redirected to the login page, Authentication.asmx Login
// checks the name and password and sets the FedAuth cookie every later call must carry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Belverel.ServiceStandIns
{
    public class SharePoint2010StandIn : HttpStandIn
    {
        private const string SoapNs = "http://schemas.microsoft.com/sharepoint/soap/";
        private static readonly XNamespace Envelope = "http://schemas.xmlsoap.org/soap/envelope/";

        private class SpList
        {
            public Guid Id = Guid.NewGuid();
            public string Title;
            public int Template = 100;
            public readonly List<XElement> Fields = new List<XElement>();
            public readonly Dictionary<Guid, Tuple<string, string>> Views = new Dictionary<Guid, Tuple<string, string>> { { Guid.NewGuid(), Tuple.Create("All Items", string.Empty) } };
            public readonly List<JObject> Items = new List<JObject>();
            public readonly Dictionary<int, byte[]> Files = new Dictionary<int, byte[]>();
            public int NextId = 1;
            public string RootFolder;
        }

        private readonly string _site;
        private readonly string _authorization;
        private readonly Dictionary<string, SpList> _lists = new Dictionary<string, SpList>(StringComparer.OrdinalIgnoreCase);

        private readonly bool _forms;
        private readonly string _username, _password;
        private readonly string _formsCookie = Guid.NewGuid().ToString("N");

        /// <summary>forms: the site signs in with forms (FBA) instead of Windows.</summary>
        public SharePoint2010StandIn(string site, string username, string password, bool forms = false, int port = 0) : base(port)
        {
            _site = site;
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            _forms = forms;
            _username = username;
            _password = password;
        }

        /// <summary>The site URL: {BaseUrl}/sites/{site}.</summary>
        public string SiteUrl => $"{BaseUrl}/sites/{_site}";

        /// <summary>Creates a custom list with the system fields ID, Modified and Title and the given (DisplayName, Type) fields;
        /// a field's internal name is its display name with spaces as _x0020_, as SharePoint makes it.</summary>
        public void CreateList(string title, params string[][] fields)
        {
            lock (this)
            {
                var list = NewList(title, 100);
                foreach (var f in fields)
                    list.Fields.Add(Field(f[0].Replace(" ", "_x0020_"), f[0], f[1], false));
            }
        }

        /// <summary>Creates a document library: a list whose items are files, with the fields FileLeafRef ("Name") and FileRef ("URL Path").</summary>
        public void CreateLibrary(string title, params string[][] fields)
        {
            lock (this)
            {
                var list = NewList(title, 101);
                foreach (var f in fields)
                    list.Fields.Add(Field(f[0].Replace(" ", "_x0020_"), f[0], f[1], false));
            }
        }

        /// <summary>The bytes of a library's file by its name (FileLeafRef), or null.</summary>
        public byte[] FileContent(string title, string fileLeafRef)
        {
            lock (this)
            {
                var list = _lists[title];
                var item = list.Items.FirstOrDefault(i => (string)i["FileLeafRef"] == fileLeafRef);
                return item == null ? null : list.Files[(int)item["ID"]];
            }
        }

        /// <summary>Adds a view to a list; where is its CAML Where element.</summary>
        public void AddView(string title, string viewName, string where)
        {
            lock (this)
            {
                _lists[title].Views[Guid.NewGuid()] = Tuple.Create(viewName, "<Query>" + where + "</Query>");
            }
        }

        /// <summary>Adds an item by internal field names, giving it the next ID.</summary>
        public int Add(string title, JObject values)
        {
            lock (this)
            {
                var list = _lists[title];
                var item = new JObject { ["ID"] = list.NextId++ };
                foreach (var p in values.Properties())
                    item[p.Name] = p.Value;
                list.Items.Add(item);
                return (int)item["ID"];
            }
        }

        public List<JObject> Items(string title)
        {
            lock (this)
            {
                return _lists[title].Items.Select(i => (JObject)i.DeepClone()).ToList();
            }
        }

        /// <summary>The display names and internal names of a list's fields.</summary>
        public Dictionary<string, string> Fields(string title)
        {
            lock (this)
            {
                return _lists[title].Fields.ToDictionary(f => (string)f.Attribute("DisplayName"), f => (string)f.Attribute("Name"));
            }
        }

        private SpList NewList(string title, int template)
        {
            var list = new SpList { Title = title, Template = template, RootFolder = template == 101 ? $"/sites/{_site}/{title}" : $"/sites/{_site}/Lists/{title}" };
            list.Fields.Add(Field("ID", "ID", "Counter", true));
            list.Fields.Add(Field("Modified", "Modified", "DateTime", true));
            list.Fields.Add(Field("Title", "Title", "Text", false));
            if (template == 101)
            {
                list.Fields.Add(Field("FileLeafRef", "Name", "File", false));
                list.Fields.Add(Field("FileRef", "URL Path", "Lookup", true));
            }
            list.Fields.Add(Field("ContentType", "Content Type", "Computed", false, hidden: true));
            _lists[title] = list;
            return list;
        }

        private static XElement Field(string name, string displayName, string type, bool readOnly, bool hidden = false) =>
            new XElement(XName.Get("Field", SoapNs), new XAttribute("ID", Guid.NewGuid().ToString("B")), new XAttribute("Name", name), new XAttribute("StaticName", name),
                new XAttribute("DisplayName", displayName), new XAttribute("Type", type), new XAttribute("ReadOnly", readOnly ? "TRUE" : "FALSE"),
                new XAttribute("Hidden", hidden ? "TRUE" : "FALSE"));

        protected override void Handle(HttpListenerContext context, string body)
        {
            if (_forms && SignedInWithForms(context, body))
                return;

            if (!_forms && context.Request.Headers["Authorization"] != _authorization)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"SharePoint\"");
                Reply(context, 401, null);
                return;
            }

            context.Response.AddHeader("MicrosoftSharePointTeamServices", "14.0.0.6029");
            var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimEnd('/');
            var siteUrl = "/sites/" + _site;

            if (context.Request.HttpMethod == "GET" && path.Equals(siteUrl, StringComparison.OrdinalIgnoreCase))
            {
                Reply(context, 200, null);
                return;
            }

            // A PUT into a library folder stores the file, making its item when it is new.
            var library = _lists.Values.FirstOrDefault(l => l.Template == 101 && path.StartsWith(l.RootFolder + "/", StringComparison.OrdinalIgnoreCase));
            if (context.Request.HttpMethod == "PUT" && library != null)
            {
                var item = library.Items.FirstOrDefault(i => string.Equals((string)i["FileRef"], path, StringComparison.OrdinalIgnoreCase));
                if (item == null)
                {
                    item = new JObject { ["ID"] = library.NextId++, ["FileLeafRef"] = path.Substring(path.LastIndexOf('/') + 1), ["FileRef"] = path };
                    library.Items.Add(item);
                }
                library.Files[(int)item["ID"]] = RequestBody;
                item["Modified"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                Reply(context, 201, null);
                return;
            }

            if (context.Request.HttpMethod != "POST" || !path.StartsWith(siteUrl + "/_vti_bin/", StringComparison.OrdinalIgnoreCase))
            {
                Reply(context, 404, null);
                return;
            }

            var call = XDocument.Parse(body).Root.Element(Envelope + "Body").Elements().First();
            try
            {
                SoapReply(context, 200, new XElement(XName.Get(call.Name.LocalName + "Response", SoapNs),
                    new XElement(XName.Get(call.Name.LocalName + "Result", SoapNs), Answer(path.Substring(siteUrl.Length + 10).ToLowerInvariant(), call))));
            }
            catch (SoapServerException e)
            {
                SoapReply(context, 500, new XElement(Envelope + "Fault", new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", "Exception of type 'Microsoft.SharePoint.SoapServer.SoapServerException' was thrown."),
                    new XElement("detail", new XElement(XName.Get("errorstring", SoapNs), e.Message))));
            }
        }

        /// <summary>
        /// Forms sign-in: without the FedAuth cookie the site answers 302 Moved Temporarily to its login page (and 403 to
        /// a service call), except Authentication.asmx Login, which checks the name and password and sets the cookie.
        /// Returns true when the request has been answered here.
        /// </summary>
        private bool SignedInWithForms(HttpListenerContext context, string body)
        {
            if (context.Request.Cookies["FedAuth"]?.Value == _formsCookie)
                return false;

            var path = context.Request.Url.AbsolutePath;
            if (path.EndsWith("/_vti_bin/Authentication.asmx", StringComparison.OrdinalIgnoreCase))
            {
                var call = XDocument.Parse(body).Root.Element(Envelope + "Body").Elements().First();
                object result = "Forms";
                if (call.Name.LocalName == "Login")
                {
                    var ok = Parameter(call, "username") == _username && Parameter(call, "password") == _password;
                    if (ok)
                        context.Response.Headers.Add("Set-Cookie", "FedAuth=" + _formsCookie + "; path=/");
                    result = new[] { new XElement(XName.Get("CookieName", SoapNs), "FedAuth"), new XElement(XName.Get("ErrorCode", SoapNs), ok ? "NoError" : "PasswordNotMatch"), new XElement(XName.Get("TimeoutSeconds", SoapNs), 1800) };
                }
                SoapReply(context, 200, new XElement(XName.Get(call.Name.LocalName + "Response", SoapNs), new XElement(XName.Get(call.Name.LocalName + "Result", SoapNs), result)));
                return true;
            }

            if (context.Request.HttpMethod == "GET")
            {
                context.Response.StatusDescription = "Moved Temporarily";
                context.Response.RedirectLocation = "/_login/default.aspx?ReturnUrl=" + Uri.EscapeDataString(path);
                Reply(context, 302, null);
            }
            else
            {
                context.Response.AddHeader("X-Forms_Based_Auth_Required", BaseUrl + "/_login/default.aspx");
                Reply(context, 403, null);
            }
            return true;
        }

        private class SoapServerException : Exception
        {
            public SoapServerException(string message) : base(message) { }
        }

        private static string Parameter(XElement call, string name) => call.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

        /// <summary>An XmlNode parameter's element (Query, ViewFields, QueryOptions, Batch, Fields), inside its parameter element or as it.</summary>
        private static XElement Node(XElement call, string parameter, string element)
        {
            var p = call.Elements().FirstOrDefault(e => e.Name.LocalName == parameter);
            return p?.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == element);
        }

        private SpList List(string listName)
        {
            var list = _lists.Values.FirstOrDefault(l => l.Title.Equals(listName, StringComparison.OrdinalIgnoreCase) || (Guid.TryParse(listName, out var id) && l.Id == id));
            if (list == null)
                throw new SoapServerException("List does not exist.\n\nThe page you selected contains a list that does not exist.  It may have been deleted by another user.");
            return list;
        }

        private static XElement ListElement(SpList list, bool withFields) => new XElement(XName.Get("List", SoapNs),
            new XAttribute("ID", list.Id.ToString("B").ToUpperInvariant()), new XAttribute("Title", list.Title), new XAttribute("Hidden", "False"),
            new XAttribute("ServerTemplate", list.Template), new XAttribute("BaseType", list.Template == 101 ? 1 : 0), new XAttribute("ItemCount", list.Items.Count),
            new XAttribute("RootFolder", list.RootFolder),
            withFields ? new XElement(XName.Get("Fields", SoapNs), list.Fields) : null);

        private object Answer(string service, XElement call)
        {
            switch (service + "/" + call.Name.LocalName)
            {
                case "authentication.asmx/Mode":
                    return "Windows";
                case "lists.asmx/GetListCollection":
                    return new XElement(XName.Get("Lists", SoapNs), _lists.Values.Select(l => ListElement(l, false)));
                case "lists.asmx/GetList":
                    return ListElement(List(Parameter(call, "listName")), true);
                case "lists.asmx/GetListItems":
                    return GetListItems(List(Parameter(call, "listName")), call);
                case "lists.asmx/UpdateListItems":
                    return UpdateListItems(List(Parameter(call, "listName")), Node(call, "updates", "Batch"));
                case "lists.asmx/AddList":
                    if (_lists.ContainsKey(Parameter(call, "listName")))
                        throw new SoapServerException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
                    return ListElement(NewList(Parameter(call, "listName"), int.Parse(Parameter(call, "templateID"), CultureInfo.InvariantCulture)), true);
                case "lists.asmx/UpdateList":
                    return UpdateList(List(Parameter(call, "listName")), call);
                case "views.asmx/GetViewCollection":
                    return new XElement(XName.Get("Views", SoapNs), List(Parameter(call, "listName")).Views.Select(v => new XElement(XName.Get("View", SoapNs),
                        new XAttribute("Name", v.Key.ToString("B").ToUpperInvariant()), new XAttribute("DisplayName", v.Value.Item1))));
            }

            throw new SoapServerException("Unsupported call " + service + " " + call.Name.LocalName);
        }

        private XElement GetListItems(SpList list, XElement call)
        {
            // The given query overrides the view's.
            var query = Node(call, "query", "Query");
            var viewName = Parameter(call, "viewName");
            if (query == null && !string.IsNullOrEmpty(viewName))
            {
                var view = list.Views.FirstOrDefault(v => Guid.TryParse(viewName, out var id) && v.Key == id);
                if (view.Value == null)
                    throw new SoapServerException("The specified view is invalid.");
                query = view.Value.Item2.Length == 0 ? null : XElement.Parse(view.Value.Item2);
            }

            // CAML is matched by local names, whatever namespace the query element came in.
            foreach (var e in query?.DescendantsAndSelf() ?? Enumerable.Empty<XElement>())
                e.Name = e.Name.LocalName;
            var where = query?.Element("Where")?.Elements().FirstOrDefault();
            var rowLimit = int.TryParse(Parameter(call, "rowLimit"), out var limit) && limit > 0 ? limit : 100;
            var position = (string)Node(call, "queryOptions", "Paging")?.Attribute("ListItemCollectionPositionNext");
            var after = position == null ? 0 : int.Parse(position.Split('&').First(p => p.StartsWith("p_ID=", StringComparison.Ordinal)).Substring(5), CultureInfo.InvariantCulture);
            var viewFields = Node(call, "viewFields", "ViewFields")?.Elements().Select(f => (string)f.Attribute("Name")).ToList();

            var matching = list.Items.Where(i => (int)i["ID"] > after && (where == null || SharePointListStandIn.Matches(i, where))).OrderBy(i => (int)i["ID"]).ToList();
            var page = matching.Take(rowLimit).ToList();

            XNamespace rs = "urn:schemas-microsoft-com:rowset", z = "#RowsetSchema";
            var data = new XElement(rs + "data", new XAttribute("ItemCount", page.Count));
            if (matching.Count > page.Count)
                data.Add(new XAttribute("ListItemCollectionPositionNext", "Paged=TRUE&p_ID=" + page.Last()["ID"]));

            foreach (var item in page)
            {
                data.Add(new XElement(z + "row", item.Properties()
                    .Where(p => p.Value.Type != JTokenType.Null && (viewFields == null || viewFields.Count == 0 || p.Name == "ID" || viewFields.Contains(p.Name)))
                    .Select(p => new XAttribute("ows_" + p.Name, p.Name == "FileRef" ? item["ID"] + ";#" + p.Value.ToString().TrimStart('/') : p.Value.ToString()))));
            }

            return new XElement(XName.Get("listitems", SoapNs), new XAttribute(XNamespace.Xmlns + "rs", rs), new XAttribute(XNamespace.Xmlns + "z", z), data);
        }

        private XElement UpdateListItems(SpList list, XElement batch)
        {
            var results = new XElement(XName.Get("Results", SoapNs));

            foreach (var method in batch.Elements().Where(e => e.Name.LocalName == "Method"))
            {
                var cmd = (string)method.Attribute("Cmd");
                var fields = method.Elements().Where(e => e.Name.LocalName == "Field").ToDictionary(f => (string)f.Attribute("Name"), f => f.Value);
                var result = new XElement(XName.Get("Result", SoapNs), new XAttribute("ID", (string)method.Attribute("ID") + "," + cmd));
                results.Add(result);

                var item = cmd == "New" ? new JObject() : list.Items.FirstOrDefault(i => fields.TryGetValue("ID", out var id) && ((int)i["ID"]).ToString(CultureInfo.InvariantCulture) == id);
                var unknown = fields.Keys.FirstOrDefault(n => n != "ID" && !list.Fields.Any(f => (string)f.Attribute("Name") == n && (string)f.Attribute("ReadOnly") != "TRUE"));

                if (item == null)
                {
                    result.Add(new XElement(XName.Get("ErrorCode", SoapNs), "0x81020016"), new XElement(XName.Get("ErrorText", SoapNs), "Item does not exist. It may have been deleted by another user."));
                    continue;
                }
                if (list.Template == 101 && (cmd == "New" || (cmd == "Delete" && (!fields.TryGetValue("FileRef", out var fileRef) || !string.Equals(fileRef, (string)item["FileRef"], StringComparison.OrdinalIgnoreCase)))))
                {
                    result.Add(new XElement(XName.Get("ErrorCode", SoapNs), "0x81020030"), new XElement(XName.Get("ErrorText", SoapNs), "Invalid file name.\n\nThe file name you specified could not be used."));
                    continue;
                }
                if (cmd != "Delete" && unknown != null)
                {
                    result.Add(new XElement(XName.Get("ErrorCode", SoapNs), "0x81020014"), new XElement(XName.Get("ErrorText", SoapNs), "One or more field types are not installed properly. Go to the list settings page to delete these fields. (" + unknown + ")"));
                    continue;
                }

                switch (cmd)
                {
                    case "Delete":
                        list.Items.Remove(item);
                        list.Files.Remove((int)item["ID"]);
                        break;
                    case "New":
                    case "Update":
                        if (cmd == "New")
                        {
                            item["ID"] = list.NextId++;
                            list.Items.Add(item);
                        }
                        foreach (var f in fields.Where(f => f.Key != "ID"))
                            item[f.Key] = f.Value.Length == 0 ? null : Stored(list, f.Key, f.Value);
                        // Renaming a document moves its URL.
                        if (item["FileRef"] != null)
                            item["FileRef"] = ((string)item["FileRef"]).Substring(0, ((string)item["FileRef"]).LastIndexOf('/') + 1) + (string)item["FileLeafRef"];
                        item["Modified"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new SoapServerException("Unsupported Cmd " + cmd);
                }

                result.Add(new XElement(XName.Get("ErrorCode", SoapNs), "0x00000000"));
                if (cmd != "Delete")
                {
                    XNamespace z = "#RowsetSchema";
                    result.Add(new XElement(z + "row", new XAttribute(XNamespace.Xmlns + "z", z), item.Properties().Where(p => p.Value.Type != JTokenType.Null).Select(p => new XAttribute("ows_" + p.Name, p.Value.ToString()))));
                }
            }

            return results;
        }

        /// <summary>A written value as the site keeps it: numbers and dates checked against the field's type, booleans as 1/0.</summary>
        private static JToken Stored(SpList list, string name, string value)
        {
            switch ((string)list.Fields.First(f => (string)f.Attribute("Name") == name).Attribute("Type"))
            {
                case "Integer":
                case "Number":
                case "Currency":
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                        throw new SoapServerException("Invalid number value.");
                    return number.ToString("R", CultureInfo.InvariantCulture);
                case "DateTime":
                    return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                case "Boolean":
                    return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) ? "1" : "0";
                default:
                    return value;
            }
        }

        private XElement UpdateList(SpList list, XElement call)
        {
            foreach (var field in Node(call, "newFields", "Fields")?.Descendants().Where(e => e.Name.LocalName == "Field") ?? Enumerable.Empty<XElement>())
            {
                var displayName = (string)field.Attribute("DisplayName");
                list.Fields.Add(Field(displayName.Replace(" ", "_x0020_"), displayName, (string)field.Attribute("Type"), false, (string)field.Attribute("Hidden") == "TRUE"));
            }

            foreach (var field in Node(call, "updateFields", "Fields")?.Descendants().Where(e => e.Name.LocalName == "Field") ?? Enumerable.Empty<XElement>())
            {
                var existing = list.Fields.FirstOrDefault(f => (string)f.Attribute("Name") == (string)field.Attribute("Name"));
                if (existing == null)
                    throw new SoapServerException("Field does not exist: " + (string)field.Attribute("Name"));
                existing.SetAttributeValue("DisplayName", (string)field.Attribute("DisplayName"));
            }

            return new XElement(XName.Get("Results", SoapNs), ListElement(list, true));
        }

        private static void SoapReply(HttpListenerContext context, int statusCode, XElement body)
        {
            var envelope = new XElement(Envelope + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Envelope), new XElement(Envelope + "Body", body));
            var bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
