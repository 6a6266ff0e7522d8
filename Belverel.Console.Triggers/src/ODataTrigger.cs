/*
 * Fires a trigger from an OData service's Atom/XML feed. Pulse reads the stored settings and
 * expands tokens in each one, then builds an OData client whose constructor downloads $metadata.
 * It finds the entity by its entity set name and pages through that set's feed, following next
 * links, into a one-column DataTable. It returns the newest date in the chosen field plus a delay
 * as a UTC file time, with 0 meaning nothing was found. The two TransformMessage overloads turn
 * settings into and back from a single Trigger XML element, and ODataHelper maps EDM type names to
 * .NET types and converts each feed value's text.
 */
using System;
using System.Net;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Belverel.Console.Library;
using Utility = Belverel.DataSync.Utility;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System.Web;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Linq;

namespace Belverel.Console.Triggers
{
    [Designer(DisplayName = "OData Trigger", Description = "Trigger that runs by calling a remote OData Service.")]
    public class ODataTrigger : TriggerHandler, ITriggerData<ODataTriggerData>
    {
        /// <summary>
        /// Returns a UTC file time that rises when the feed holds a newer date. It returns 0 when
        /// the entity is missing or a WebException occurs. Other exceptions, such as a Url that new
        /// Uri rejects or a value that fails conversion, are not caught here.
        /// </summary>
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            Tokeniser tokeniser = new Tokeniser(Settings, SecurityService);

            // Settings are parsed from the stored XML on every pulse, so a changed configuration
            // takes effect from the next pulse.
            ODataTriggerData odata = TransformMessage(Trigger.ConfigurationData);

            // Every setting, the password included, is token-expanded before anything is parsed,
            // so a token can supply the Url, the credentials or the Delay and Timeout text.
            odata.Url = tokeniser.Expand(odata.Url, Tokens);
            odata.Entity = tokeniser.Expand(odata.Entity, Tokens);
            odata.Field = tokeniser.Expand(odata.Field, Tokens);
            odata.Command = tokeniser.Expand(odata.Command, Tokens);
            odata.Version = tokeniser.Expand(odata.Version, Tokens);
            odata.Timeout = tokeniser.Expand(odata.Timeout, Tokens);
            odata.Username = tokeniser.Expand(odata.Username, Tokens);
            odata.Password = tokeniser.Expand(odata.Password, Tokens);
            odata.Domain = tokeniser.Expand(odata.Domain, Tokens);
            odata.Delay = tokeniser.Expand(odata.Delay, Tokens);

            TimeSpan delay;

            // An empty or unreadable Delay adds nothing. TimeSpan parsing reads "01:30:00" as 90
            // minutes, and reads a bare number such as "2" as two days.
            if (!TimeSpan.TryParse(odata.Delay, out delay))
            {
                delay = TimeSpan.Zero;
            }
            
            try
            {
                TimeSpan timeout;

                // Timeout falls back to 30 seconds when it does not parse. The same value is
                // applied to the metadata request and to each page request.
                if (!TimeSpan.TryParse(odata.Timeout, out timeout))
                {
                    timeout = TimeSpan.FromSeconds(30);
                }

                ODataVersion version = ODataVersion.Version1;

                // Only "V1" and "V2" are recognised, in any letter case; other text keeps
                // Version1. The choice only decides the version header sent with the first request
                // of each read.
                switch (odata.Version.ToUpperInvariant())
                {
                    case "V1":

                        version = ODataVersion.Version1;
                        break;

                    case "V2":

                        version = ODataVersion.Version2;
                        break;
                }

                ICredentials credentials = null;

                // With no username, the process's default network credentials are sent. A domain
                // is added to the explicit credentials only when one is given.
                if (String.IsNullOrEmpty(odata.Username))
                {
                    credentials = CredentialCache.DefaultNetworkCredentials;
                }
                else
                {
                    if (String.IsNullOrEmpty(odata.Domain))
                    {
                        credentials = new NetworkCredential(odata.Username, odata.Password);
                    }
                    else
                    {
                        credentials = new NetworkCredential(odata.Username, odata.Password, odata.Domain);
                    }
                }

                // The constructor fetches $metadata at once, so a WebException from an unreachable
                // service is caught below and the pulse returns 0.
                OData service = new OData(new Uri(odata.Url), version, credentials, timeout);

                // Entities are matched on the entity set name, not the type name, ignoring case.
                // Types that no EntitySet refers to keep a null Name and are skipped.
                ODataEntity entity = service.Entities.Values.FirstOrDefault(e => e.Name != null && e.Name.Equals(odata.Entity, StringComparison.OrdinalIgnoreCase));

                if (entity != null)
                {
                    // The feed URL is the service URL joined with the set name, and Command
                    // becomes the query string. For example, Command "$filter=Active eq true" on
                    // set Orders gives ".../Orders?$filter=Active eq true".
                    string url = Utility.CombineWebPath(entity.Uri.AbsoluteUri, entity.Name);

                    if (!String.IsNullOrEmpty(odata.Command))
                    {
                        url = url + string.Format("?{0}", odata.Command);
                    }

                    // Only the Field column exists, so GetData stores just the property with that
                    // name from each entry, as text.
                    DataTable dt = new DataTable();

                    dt.Columns.Add(odata.Field, typeof(String));

                    service.GetData(entity, dt, new Uri(url), credentials, timeout);

                    // The result never goes below 2000-01-01. A feed with no newer dates gives
                    // back the same value each pulse.
                    DateTime maxDate = DateTime.Parse("2000-01-01");

                    // Rows whose field is empty, null or not a date readable in invariant culture
                    // are passed over.
                    foreach (DataRow dr in dt.Rows)
                    {
                        DateTime dateField;

                        if ((dr[odata.Field] != null) && DateTime.TryParse(dr[odata.Field].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dateField))
                        {
                            if (dateField > maxDate)
                            {
                                maxDate = dateField;
                            }
                        }
                    }

                    // For example, a newest value of 10:00 with Delay "00:15:00" gives the file
                    // time of 10:15 on that day.
                    return maxDate.Add(delay).ToFileTimeUtc();
                }

                // Reached only when no entity matched; the pulse then falls through and returns 0.
                LogService.LogEvent(LogSeverity.Error, "ODataTrigger.Pulse", string.Format("Error Entity '{0}' not found on OData service.", odata.Entity), null);
            }
            catch (WebException ex)
            {
                // Only web failures are logged here, with the expanded Url as the message and the
                // exception text as detail.
                LogService.LogEvent(LogSeverity.Error, "ODataTrigger.Pulse", odata.Url, ex.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Serialises settings into one Trigger element for storage. HtmlEncode escapes quotes and
        /// angle brackets so each value stays inside its attribute. The password is not encoded but
        /// replaced by SecurityService.EncryptString output, and an empty password is written as an
        /// empty attribute.
        /// </summary>
        public string TransformMessage(ODataTriggerData message)
        {
            return String.Format("<Trigger Url=\"{0}\" Entity=\"{1}\" Field=\"{2}\" Command=\"{3}\" Version=\"{4}\" Timeout=\"{5}\" Username=\"{6}\" Password=\"{7}\" Domain=\"{8}\"  Delay=\"{9}\" />"
                                    , HttpUtility.HtmlEncode(message.Url)
                                    , HttpUtility.HtmlEncode(message.Entity)
                                    , HttpUtility.HtmlEncode(message.Field)
                                    , HttpUtility.HtmlEncode(message.Command)
                                    , HttpUtility.HtmlEncode(message.Version)
                                    , HttpUtility.HtmlEncode(message.Timeout)
                                    , HttpUtility.HtmlEncode(message.Username)
                                    , String.IsNullOrEmpty(message.Password) ? String.Empty : SecurityService.EncryptString(message.Password)
                                    , HttpUtility.HtmlEncode(message.Domain)
                                    , HttpUtility.HtmlEncode(message.Delay)
                                );
        }

        /// <summary>
        /// Reverses the overload above by reading the first element named Trigger, in any letter
        /// case, and HTML-decoding each attribute. An empty message, or one without that element,
        /// returns default settings.
        /// </summary>
        public ODataTriggerData TransformMessage(string message)
        {
            var settings = new ODataTriggerData();

            if (!String.IsNullOrEmpty(message))
            {
                using (StringReader stringReader = new System.IO.StringReader(message))
                {
                    XmlReader reader = new XmlTextReader(stringReader);

                    while (reader.Read())
                    {
                        if ((reader.NodeType == XmlNodeType.Element) && reader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                        {
                            settings.Url = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal <string>(reader, "Url"));
                            settings.Entity = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal <string>(reader, "Entity"));
                            settings.Field = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal <string>(reader, "Field"));
                            settings.Command = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal <string>(reader, "Command"));
                            settings.Version = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal <string>(reader, "Version"));
                            settings.Timeout = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal <string>(reader, "Timeout"));
                            settings.Username = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal <string>(reader, "Username"));
                            settings.Delay = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal <string>(reader, "Delay"));
                            // The password attribute is not HTML-decoded but passed to
                            // SecurityService.GetEncryptedString. If that throws FormatException,
                            // Password stays unset.
                            var pwd = XmlHelper.GetAttributeVal<string>(reader, "Password");
                            if (!String.IsNullOrEmpty(pwd))
                            {
                                try
                                {
                                    settings.Password = SecurityService.GetEncryptedString(pwd);
                                }
                                catch (FormatException)
                                {
                                    //Failed to decrypt
                                }
                            }

                            settings.Domain = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal <string>(reader, "Domain"));
                            // Reading stops at the first Trigger element, so any later ones are
                            // ignored.
                            break;
                        }
                    }
                }
            }

            return settings;
        }

        #region ODataEntity

        /// <summary>
        /// Holds one entity type from $metadata. Uri is the service root, EntityType is the
        /// schema-qualified name, and Name is filled afterwards from the EntitySet that refers to
        /// the type.
        /// </summary>
        private class ODataEntity
        {
            public Uri Uri { get; set; }

            public string Name { get; set; }

            public string EntityType { get; set; }

            /// <summary>
            /// Properties are keyed by property name as written in the metadata. Keys holds names
            /// taken from PropertyRef elements.
            /// </summary>
            private readonly Dictionary<string, ODataEntityProperty> _Properties = new Dictionary<string, ODataEntityProperty>();
            private readonly List<string> _Keys = new List<string>();

            public Dictionary<string, ODataEntityProperty> Properties { get { return _Properties; } }

            public IList<string> Keys { get { return _Keys; } }
        }

        /// <summary>
        /// Holds one property of an entity type with its metadata facets. TargetPath is the element
        /// name under which the value appears in a feed entry, and GetData matches entry elements
        /// against it.
        /// </summary>
        private class ODataEntityProperty
        {
            public string Name { get; set; }

            public bool Nullable { get; set; }

            public Type Type { get; set; }

            /// <summary>
            /// Set to -1 when the metadata gives no MaxLength or a value that is not a number.
            /// </summary>
            public int MaxLength { get; set; }

            public int Precision { get; set; }

            public int Scale { get; set; }

            public string TargetPath { get; set; }
        }

        #endregion

        #region OData

        /// <summary>
        /// Client for one OData service over Atom/XML. The constructor loads $metadata into
        /// Entities and EntitySets, and GetData then reads pages of one entity set's feed. The
        /// namespace prefixes and the cookie container are shared by every request this instance
        /// makes.
        /// </summary>
        private class OData
        {
            #region Constants

            /// <summary>
            /// The two namespace URIs identify which prefixes a document binds for data and
            /// metadata elements; they are compared ignoring case.
            /// </summary>
            private const string DATA_NAMESPACE = "http://schemas.microsoft.com/ado/2007/08/dataservices";
            private const string METADATA_NAMESPACE = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

            #endregion

            #region Properties

            public Dictionary<string, ODataEntity> Entities { get { return _Entities; } }

            public Dictionary<string, string> EntitySets { get { return _EntitySets; } }

            public Uri ServiceUri { get; set; }

            /// <summary>
            /// Set true once any read entry carries an etag attribute; nothing here sets it back to
            /// false.
            /// </summary>
            public bool HasEtag { get; private set; }

            public ODataVersion ServerVersion { get; set; }

            #endregion

            #region Variables

            /// <summary>
            /// One container serves all requests, so cookies set by the metadata response are sent
            /// with the feed requests.
            /// </summary>
            private readonly CookieContainer cookies = new CookieContainer();

            private readonly Dictionary<string, ODataEntity> _Entities = new Dictionary<string, ODataEntity>();
            private readonly Dictionary<string, string> _EntitySets = new Dictionary<string, string>();

            /// <summary>
            /// The default prefixes d and m are replaced by whatever prefixes the Schema or feed
            /// element binds to the known namespaces. Element and attribute names are then matched
            /// with these prefixes as literal text.
            /// </summary>
            private string data_namespace = "d";
            private string metadata_namespace = "m";

            #endregion

            /// <summary>
            ///  http://www.odata.org
            /// </summary>
            public OData(Uri uri, ODataVersion version, ICredentials credentials, TimeSpan timeout)
            {
                // Metadata is read during construction, so network and XML errors surface from the
                // constructor itself.
                ServiceUri = uri;
                ServerVersion = version;
                ReadMetadata(uri, credentials, timeout);
            }

            #region Methods

            private void ReadMetadata(Uri uri, ICredentials credentials, TimeSpan timeout)
            {
                string schema = string.Empty;

                // Requests <service>/$metadata through the first-request path, so the version
                // headers are sent.
                HttpWebRequest request = GetHttpRequestHeader(new Uri(Utility.CombineWebPath(uri.AbsoluteUri, "$metadata")), credentials);

                request.Timeout = (int)timeout.TotalMilliseconds;

                using (var response = request.GetResponse())
                {
                    // With XmlResolver set to null, no external DTDs or entities are fetched while
                    // parsing.
                    var reader = new XmlTextReader(response.GetResponseStream()) { XmlResolver = null };

                    try
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "Schema":

                                        // Each xmlns attribute bound to a known namespace supplies
                                        // its prefix, so xmlns:d with the data namespace yields
                                        // "d". An attribute name without a colon yields the whole
                                        // name, because IndexOf returns -1 and Substring then
                                        // starts at 0.
                                        while (reader.MoveToNextAttribute())
                                        {
                                            if (reader.Value.Equals(DATA_NAMESPACE, StringComparison.OrdinalIgnoreCase))
                                            {
                                                data_namespace = reader.Name.Substring(reader.Name.IndexOf(":", StringComparison.Ordinal) + 1);
                                            }
                                            else if (reader.Value.Equals(METADATA_NAMESPACE, StringComparison.OrdinalIgnoreCase))
                                            {
                                                metadata_namespace = reader.Name.Substring(reader.Name.IndexOf(":", StringComparison.Ordinal) + 1);
                                            }
                                            else if (reader.Name.Equals("Namespace"))
                                            {
                                                // The Namespace attribute qualifies the entity type
                                                // names that follow it.
                                                schema = reader.Value;
                                            }
                                        }

                                        break;

                                    case "EntityType":

                                        // For example, schema "Shop" and Name "Order" give the key
                                        // "Shop.Order", the same form used by an EntitySet's
                                        // EntityType attribute.
                                        ODataEntity entityType = new ODataEntity { Uri = uri, EntityType = string.Format("{0}.{1}", schema, reader.GetAttribute("Name")) };

                                        // prevelement holds the name of the last element start
                                        // read in this type. A PropertyRef is recorded as a key
                                        // only when the element that started just before it was
                                        // Key.
                                        string prevelement = string.Empty;

                                        while (reader.Read())
                                        {
                                            if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                switch (reader.Name)
                                                {
                                                    case "Property":

                                                        // A duplicate property name within one type throws
                                                        // from Dictionary.Add. TargetPath is built with the
                                                        // metadata prefix known at this point, so the Schema
                                                        // element's prefix bindings must already have been
                                                        // read.
                                                        string propertyname = reader.GetAttribute("Name");

                                                        entityType.Properties.Add(propertyname,
                                                            new ODataEntityProperty
                                                            {
                                                                Name = propertyname,
                                                                Nullable = ODataHelper.GetBoolValue(reader.GetAttribute("Nullable")),
                                                                MaxLength = ODataHelper.GetIntValue(reader.GetAttribute("MaxLength"), -1),
                                                                Precision = ODataHelper.GetIntValue(reader.GetAttribute("Precision"), 0),
                                                                Scale = ODataHelper.GetIntValue(reader.GetAttribute("Scale"), 0),
                                                                Type = ODataHelper.GetDotNetType(reader.GetAttribute("Type")),
                                                                TargetPath = GetTargetPath(propertyname, reader.GetAttribute(string.Format("{0}:FC_TargetPath", metadata_namespace)))
                                                            }
                                                        );
                                                        break;

                                                    case "PropertyRef":

                                                        if (prevelement.Equals("Key"))
                                                        {
                                                            entityType.Keys.Add(reader.GetAttribute("Name"));
                                                        }

                                                        break;
                                                }

                                                prevelement = reader.Name;
                                            }
                                            else
                                            {
                                                // The inner loop ends at the closing EntityType tag,
                                                // and the outer loop resumes with the element after
                                                // it.
                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                {
                                                    if (reader.Name.Equals("EntityType"))
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        // A duplicate qualified type name throws and fails
                                        // the whole metadata read.
                                        Entities.Add(entityType.EntityType, entityType);

                                        break;

                                    case "EntitySet":

                                        // Keyed by qualified type name; a later set for the same
                                        // type overwrites the earlier set name.
                                        EntitySets[reader.GetAttribute("EntityType")] = reader.GetAttribute("Name");
                                        break;
                                }
                            }
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }

                // Runs after the whole document is read, so sets listed either before or after
                // their types still give those types a Name.
                foreach (string key in EntitySets.Keys)
                {
                    if (Entities.ContainsKey(key))
                    {
                        Entities[key].Name = EntitySets[key];
                    }
                }
            }

            /// <summary>
            /// Follows paging until a page returns no next link, appending rows from every page to
            /// the same table. The counter is 0 only for the first page, so only that request
            /// carries version headers.
            /// </summary>
            public void GetData(ODataEntity entity, DataTable dt, Uri url, ICredentials credentials, TimeSpan timeout)
            {
                int continuation = 0;

                while (url != null)
                {
                    url = GetData(url, credentials, timeout, dt, entity, continuation++);
                }
            }

            /// <summary>
            /// Reads one Atom feed page into dt and returns the URL of the following page, or null
            /// when this page has no next link.
            /// </summary>
            private Uri GetData(Uri uri, ICredentials credentials, TimeSpan timeout, DataTable dt, ODataEntity entity, int continuation)
            {
                Uri next = null;

                // This attribute marks a null value. It starts as m:null and is rebuilt from the
                // prefix the feed declares.
                string attributeName = "m:null";

                // Both maps ignore case. properties is keyed by TargetPath and is filled at the
                // feed element, before any entry is read.
                var properties = new Dictionary<string, ODataEntityProperty>(StringComparer.OrdinalIgnoreCase);
                var columns = new Dictionary<string, DataColumn>(StringComparer.OrdinalIgnoreCase);

                foreach (DataColumn dc in dt.Columns)
                {
                    columns[dc.ColumnName] = dc;
                }

                var request = GetDocument(uri, credentials, continuation);

                request.Timeout = (int)timeout.TotalMilliseconds;

                using (var response = request.GetResponse())
                {
                    XmlReader reader = new XmlTextReader(response.GetResponseStream()) { XmlResolver = null };

                    try
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                string parentElement = reader.Name;

                                switch (parentElement)
                                {
                                    case "feed":

                                        while (reader.MoveToNextAttribute())
                                        {
                                            if (reader.Value.Equals(DATA_NAMESPACE, StringComparison.OrdinalIgnoreCase))
                                            {
                                                data_namespace = reader.Name.Substring(reader.Name.IndexOf(":", StringComparison.Ordinal) + 1);
                                            }
                                            else if (reader.Value.Equals(METADATA_NAMESPACE, StringComparison.OrdinalIgnoreCase))
                                            {
                                                metadata_namespace = reader.Name.Substring(reader.Name.IndexOf(":", StringComparison.Ordinal) + 1);
                                            }
                                        }

                                        // Two properties with the same TargetPath would throw
                                        // here.
                                        foreach (ODataEntityProperty p in entity.Properties.Values)
                                        {
                                            properties.Add(p.TargetPath, p);
                                        }

                                        attributeName = string.Format(CultureInfo.CurrentCulture, "{0}:null", metadata_namespace);

                                        break;

                                    case "link":

                                        // Links with no rel, or with a rel other than next, are
                                        // skipped; continue moves to the next read rather than
                                        // leaving the switch. Links inside an entry never reach
                                        // this case, because the entry loop reads past them.
                                        string relationship = reader.GetAttribute("rel");

                                        if (String.IsNullOrEmpty(relationship))
                                            continue;

                                        if (!relationship.Equals("next", StringComparison.OrdinalIgnoreCase))
                                            continue;

                                        next = new Uri(reader.GetAttribute("href"));

                                        if (next.Host != uri.Host)
                                        {
                                            next = new Uri(uri.GetLeftPart(UriPartial.Path) + next.Query);
                                        }

                                        break;

                                    case "entry":

                                        // Each entry becomes one new row, which is added even when
                                        // no element fills a column.
                                        DataRow dr = dt.NewRow();

                                        if (!string.IsNullOrEmpty(reader.GetAttribute(string.Format("{0}:etag", metadata_namespace))))
                                        {
                                            HasEtag = true;
                                        }

                                        // prevelement lets a child be matched as parent\child, as
                                        // with author\name. It also causes the element right after
                                        // a Condition element in the data prefix to be skipped.
                                        string prevelement = string.Empty;

                                        while (reader.Read())
                                        {
                                            if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                if (prevelement != string.Format("{0}:Condition", data_namespace))
                                                {
                                                    // Matching tries the element name as a TargetPath
                                                    // first, such as d:OrderDate, then
                                                    // previous-element\name. Failing both, an Atom id
                                                    // element is read past and stored nowhere.
                                                    string key = null;
                                                    bool discard = false;

                                                    // Standard Property
                                                    if (properties.ContainsKey(reader.Name))
                                                    {
                                                        key = reader.Name;
                                                    }
                                                    // Complext Type Property
                                                    else if (properties.ContainsKey(string.Format("{0}\\{1}", prevelement, reader.Name)))
                                                    {
                                                        key = string.Format("{0}\\{1}", prevelement, reader.Name);
                                                    }
                                                    else if (reader.Name.Equals("id"))
                                                    {
                                                        key = reader.Name;
                                                        discard = true;
                                                    }

                                                    if (key != null)
                                                    {
                                                        if (discard)
                                                        {
                                                            //Read past the Element to the EndElement.
                                                            reader.ReadElementString();
                                                        }
                                                        else
                                                        {
                                                            // Only properties that have a column of the same
                                                            // name, ignoring case, are stored. Pulse supplies a
                                                            // single column, so all other properties are passed
                                                            // over.
                                                            DataColumn dc = columns.ContainsKey(properties[key].Name) ? columns[properties[key].Name] : null;

                                                            if (dc != null)
                                                            {
                                                                // When the null attribute is true, null is stored
                                                                // without reading the text. Otherwise the element
                                                                // text is converted to the column's type, and a
                                                                // FormatException there surfaces as an
                                                                // ArgumentException naming the column.
                                                                if (ODataHelper.GetBoolValue(reader.GetAttribute(attributeName)))
                                                                {
                                                                    dr[dc.ColumnName] = null;
                                                                }
                                                                else
                                                                {
                                                                    dr[dc.ColumnName] = ODataHelper.ConvertTo(reader.ReadString(), dc.DataType, dc.ColumnName);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // Updated after every element start, whether or not
                                                // the element matched.
                                                prevelement = reader.Name;
                                            }
                                            else
                                            {
                                                // The entry ends at its own closing tag; other end
                                                // tags are simply read past.
                                                if (reader.NodeType != XmlNodeType.EndElement) continue;
                                                if (reader.Name.Equals("entry")) break;
                                            }
                                        }

                                        dt.Rows.Add(dr);

                                        break;
                                }
                            }
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }

                return next;
            }

            /// <summary>
            /// Metadata requests are built as a first request, so they carry the version headers.
            /// </summary>
            private HttpWebRequest GetHttpRequestHeader(Uri uri, ICredentials credentials)
            {
                return GetDocument(uri, credentials, 0);
            }

            /// <summary>
            /// Builds a request for the Atom/XML form of uri. Version headers are added only when
            /// continuation is 0, so pages after the first carry none.
            /// </summary>
            private HttpWebRequest GetDocument(Uri uri, ICredentials credentials, int continuation)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

                if (continuation == 0)
                {
                    if (ServerVersion == ODataVersion.Version1)
                    {
                        request.Headers.Add("DataServiceVersion", "1.0");
                    }
                    else if (ServerVersion == ODataVersion.Version2)
                    {
                        request.Headers.Add("DataServiceVersion", "2.0");
                    }
                    request.Headers.Add("MaxDataServiceVersion", "2.0");
                }

                // All requests share the cookies and credentials, and redirects are not followed
                // automatically.
                request.CookieContainer = cookies;
                request.Credentials = credentials;
                request.Accept = "application/atom+xml,application/xml";
                request.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";
                request.AllowAutoRedirect = false;

                return request;
            }

            /// <summary>
            /// Maps a feed customisation target to the Atom element that holds the value, such as
            /// SyndicationAuthorName to author\name, which GetData matches as parent\child. Any
            /// other or missing path gives the data-prefixed property name, so OrderDate becomes
            /// d:OrderDate with the default prefix.
            /// </summary>
            private string GetTargetPath(string name, string path)
            {
                if (!string.IsNullOrEmpty(path))
                {
                    if (path.Equals("SyndicationTitle"))
                    {
                        return "title";
                    }
                    if (path.Equals("SyndicationSummary"))
                    {
                        return "summary";
                    }
                    if (path.Equals("SyndicationUpdated"))
                    {
                        return "updated";
                    }
                    if (path.Equals("SyndicationPublished"))
                    {
                        return "published";
                    }
                    if (path.Equals("SyndicationAuthorName"))
                    {
                        return "author\\name";
                    }
                }

                return string.Format(CultureInfo.CurrentCulture, "{0}:{1}", data_namespace, name);
            }

            #endregion
        }

        #endregion

        #region Private Structures

        /// <summary>
        /// Chooses which DataServiceVersion header value is sent on the first request.
        /// </summary>
        private enum ODataVersion
        {
            Version1,
            Version2
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Holds the parse styles used by ODataHelper. Integer lets a whole number carry zero
        /// decimals and thousands separators, so "1,234.00" parses as 1234 in invariant culture
        /// while "1.5" fails.
        /// </summary>
        static class ConversionNumberStyles
        {
            public static NumberStyles Integer
            {
                get
                {
                    return NumberStyles.AllowLeadingWhite
                         | NumberStyles.AllowTrailingWhite
                         | NumberStyles.AllowLeadingSign
                         | NumberStyles.AllowDecimalPoint
                         | NumberStyles.AllowThousands;
                }
            }

            public static NumberStyles Number
            {
                get
                {
                    return NumberStyles.Number;
                }
            }
        }

        static class ODataHelper
        {
            /// <summary>
            /// Only "true" in any letter case counts as true; null, empty, "1" and anything else
            /// give false.
            /// </summary>
            public static bool GetBoolValue(string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }

                return value.Equals("True", StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Returns defaultVal for missing or unparsable text, so MaxLength="Max" gives -1.
            /// </summary>
            public static int GetIntValue(string value, int defaultVal)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return defaultVal;
                }

                int intVal;

                if (int.TryParse(value, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture, out intVal))
                    return intVal;

                return defaultVal;
            }

            /// <summary>
            /// Converts feed text to the column's type. Numbers use invariant culture,
            /// DateTime.Parse uses the current culture, and types not listed come back as the raw
            /// string. Only FormatException is wrapped; an OverflowException from a number too
            /// large for its type passes through unchanged.
            /// </summary>
            public static object ConvertTo(string value, Type dataType, string columnName)
            {
                try
                {
                    if (value == null)
                        return value;

                    if (dataType == typeof(string))
                        return Convert.ToString(value, CultureInfo.InvariantCulture);

                    if (dataType == typeof(int))
                        return int.Parse(value, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture);

                    if (dataType == typeof(Int16))
                        return Int16.Parse(value, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture);

                    if (dataType == typeof(Int64))
                        return Int64.Parse(value, ConversionNumberStyles.Integer, CultureInfo.InvariantCulture);

                    if (dataType == typeof(bool))
                        return ODataHelper.GetBoolValue(value);

                    if (dataType == typeof(DateTime))
                        return DateTime.Parse(value);

                    if (dataType == typeof(Guid))
                        return new Guid(value);

                    if (dataType == typeof(decimal))
                        return Convert.ToDecimal(value, CultureInfo.InvariantCulture);

                    if (dataType == typeof(double))
                        return Convert.ToDouble(value, CultureInfo.InvariantCulture);

                    if (dataType == typeof(float))
                        return Convert.ToSingle(value, CultureInfo.InvariantCulture);

                    if (dataType == typeof(byte[]))
                        return Convert.FromBase64String(value);

                    if (dataType == typeof(SByte))
                        return SByte.Parse(value, CultureInfo.InvariantCulture);

                    if (dataType == typeof(Byte))
                        return Byte.Parse(value, CultureInfo.InvariantCulture);

                    return value;
                }
                catch (FormatException ex)
                {
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "Input string was not in a correct format. Couldn't convert <{0}> in {1} Column.  Expected type is {2}.",
                            value,
                            columnName,
                            dataType.Name),
                        ex);
                }
            }

            /// <summary>
            /// Maps EDM type names from metadata to .NET types. Any other name, including null or
            /// Edm.DateTimeOffset, maps to string.
            /// </summary>
            public static Type GetDotNetType(string value)
            {
                switch (value)
                {
                    case "Edm.Binary":
                        return typeof(byte[]);

                    case "Edm.Boolean":
                        return typeof(bool);

                    case "Edm.Byte":
                        return typeof(byte);

                    case "Edm.DateTime":
                        return typeof(DateTime);

                    case "Edm.Decimal":
                        return typeof(decimal);

                    case "Edm.Double":
                        return typeof(double);

                    case "Edm.Single":
                        return typeof(float);

                    case "Edm.Guid":
                        return typeof(Guid);

                    case "Edm.Int16":
                        return typeof(short);

                    case "Edm.Int32":
                        return typeof(int);

                    case "Edm.Int64":
                        return typeof(long);

                    case "Edm.SByte":
                        return typeof(SByte);

                    default:
                        return typeof(string);
                }
            }
        }

        #endregion
    }
}
