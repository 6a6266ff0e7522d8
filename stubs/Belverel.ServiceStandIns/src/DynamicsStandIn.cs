// Stands in for the Dynamics 365 Organization Service (the SOAP web endpoint XRMServices/2011/Organization.svc/web) that
// the Dynamics provider (007) reaches through the SDK's OrganizationWebProxyClient. No online organisation can be called
// here, so requests and replies are read and written with the SDK's own data contracts (DataContractSerializer with its
// KnownTypesResolver), records are kept in memory and the metadata is built from the entities a test registers.
// Only the calls the provider makes are answered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace Belverel.ServiceStandIns
{
    public class DynamicsStandIn : HttpStandIn
    {
        private const string Services = "http://schemas.microsoft.com/xrm/2011/Contracts/Services";
        private const string Contracts = "http://schemas.microsoft.com/xrm/2011/Contracts";
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        private static readonly Dictionary<string, Type> ParameterTypes = new Dictionary<string, Type>
        {
            ["query"] = typeof(QueryBase), ["request"] = typeof(OrganizationRequest)
        };

        private readonly string _token;
        private readonly Dictionary<string, EntityMetadata> _metadata = new Dictionary<string, EntityMetadata>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ManyToManyRelationshipMetadata> _relationships = new Dictionary<string, ManyToManyRelationshipMetadata>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Dictionary<Guid, Entity>> _records = new Dictionary<string, Dictionary<Guid, Entity>>(StringComparer.OrdinalIgnoreCase);

        public DynamicsStandIn(string token, int port = 0) : base(port)
        {
            _token = token;
        }

        /// <summary>The Organization Service address a connection is given (the client adds "/web").</summary>
        public string OrganizationUrl => BaseUrl + "/XRMServices/2011/Organization.svc";

        /// <summary>Registers an entity with its id attribute (logicalname + "id") and the given attributes.</summary>
        public void RegisterEntity(string logicalName, params (string Name, AttributeTypeCode Type)[] attributes)
        {
            var entity = new EntityMetadata { LogicalName = logicalName, SchemaName = logicalName };
            var list = new List<AttributeMetadata> { NewAttribute(logicalName, logicalName + "id", AttributeTypeCode.Uniqueidentifier, true) };
            list.AddRange(attributes.Select(a => NewAttribute(logicalName, a.Name, a.Type, false)));
            Set(entity, nameof(EntityMetadata.PrimaryIdAttribute), logicalName + "id");
            Set(entity, nameof(EntityMetadata.Attributes), list.ToArray());
            lock (this)
            {
                _metadata[logicalName] = entity;
                _records[logicalName] = new Dictionary<Guid, Entity>();
            }
        }

        /// <summary>Gives a picklist attribute its options, valued 1, 2, ... in the order of the labels.</summary>
        public void SetOptions(string entityName, string attributeName, params string[] labels)
        {
            var attribute = (EnumAttributeMetadata)Attribute(entityName, attributeName);
            attribute.OptionSet = new OptionSetMetadata(new OptionMetadataCollection(labels.Select((l, i) => new OptionMetadata(new Label(l, 1033), i + 1)).ToList()))
            {
                Name = entityName + "_" + attributeName, IsGlobal = false, OptionSetType = OptionSetType.Picklist
            };
        }

        /// <summary>Registers an N:N relationship; its intersect entity (the lower-case schema name) holds one record per link.</summary>
        public void RegisterRelationship(string schemaName, string entity1, string entity2)
        {
            var intersect = schemaName.ToLowerInvariant();
            RegisterEntity(intersect, (entity1 + "id", AttributeTypeCode.Uniqueidentifier), (entity2 + "id", AttributeTypeCode.Uniqueidentifier));
            var relationship = new ManyToManyRelationshipMetadata
            {
                SchemaName = schemaName, IntersectEntityName = intersect, Entity1LogicalName = entity1, Entity2LogicalName = entity2,
                Entity1IntersectAttribute = entity1 + "id", Entity2IntersectAttribute = entity2 + "id"
            };
            lock (this) _relationships[schemaName] = relationship;
        }

        public Guid Add(Entity entity)
        {
            lock (this) return Create(entity);
        }

        public List<Entity> Records(string entityName)
        {
            lock (this) return _records[entityName].Values.ToList();
        }

        /// <summary>The options of a picklist attribute: value and label.</summary>
        public Dictionary<int, string> Options(string entityName, string attributeName)
        {
            lock (this)
                return ((EnumAttributeMetadata)Attribute(entityName, attributeName)).OptionSet.Options.ToDictionary(o => o.Value.Value, o => (o.Label.UserLocalizedLabel ?? o.Label.LocalizedLabels.First()).Label);
        }

        private static AttributeMetadata NewAttribute(string entityName, string name, AttributeTypeCode type, bool primaryId)
        {
            AttributeMetadata attribute;
            switch (type)
            {
                case AttributeTypeCode.String: attribute = new StringAttributeMetadata { MaxLength = 100 }; break;
                case AttributeTypeCode.Integer: attribute = new IntegerAttributeMetadata(); break;
                case AttributeTypeCode.Decimal: attribute = new DecimalAttributeMetadata(); break;
                case AttributeTypeCode.Money: attribute = new MoneyAttributeMetadata(); break;
                case AttributeTypeCode.DateTime: attribute = new DateTimeAttributeMetadata(); break;
                case AttributeTypeCode.Picklist: attribute = new PicklistAttributeMetadata { OptionSet = new OptionSetMetadata() }; break;
                case AttributeTypeCode.Lookup: attribute = new LookupAttributeMetadata(); break;
                case AttributeTypeCode.Uniqueidentifier: attribute = new UniqueIdentifierAttributeMetadata(); break;
                default: throw new ArgumentException("Attribute type not supported by the stand-in: " + type);
            }

            attribute.LogicalName = name;
            attribute.SchemaName = name;
            Set(attribute, nameof(AttributeMetadata.EntityLogicalName), entityName);
            Set(attribute, nameof(AttributeMetadata.IsPrimaryId), primaryId);
            Set(attribute, nameof(AttributeMetadata.IsValidForRead), true);
            Set(attribute, nameof(AttributeMetadata.IsValidForCreate), true);
            Set(attribute, nameof(AttributeMetadata.IsValidForUpdate), !primaryId);
            return attribute;
        }

        /// <summary>Metadata members the SDK only sets when it reads them from the service.</summary>
        private static void Set(object target, string property, object value)
        {
            target.GetType().GetProperty(property).GetSetMethod(true).Invoke(target, new[] { value });
        }

        private AttributeMetadata Attribute(string entityName, string attributeName)
        {
            return Metadata(entityName).Attributes.FirstOrDefault(a => a.LogicalName == attributeName)
                ?? throw Fault(-2147217149, $"'{entityName}' entity doesn't contain attribute with Name = '{attributeName}'.");
        }

        private EntityMetadata Metadata(string entityName)
        {
            return entityName != null && _metadata.TryGetValue(entityName, out var metadata)
                ? metadata
                : throw Fault(-2147217150, $"Could not find entity with name {entityName}.");
        }

        private Dictionary<Guid, Entity> Table(string entityName)
        {
            Metadata(entityName);
            return _records[entityName];
        }

        private Entity Find(string entityName, Guid id)
        {
            return Table(entityName).TryGetValue(id, out var entity) ? entity : throw Fault(-2147220969, $"{entityName} With Id = {id} Does Not Exist");
        }

        #region SOAP

        protected override void Handle(HttpListenerContext context, string body)
        {
            if (context.Request.Headers["Authorization"] != "Bearer " + _token)
            {
                context.Response.StatusCode = 401;
                context.Response.Close();
                return;
            }

            var call = XDocument.Parse(body).Root.Element(XName.Get("Body", Soap)).Elements().First();
            var parameters = call.Elements().ToDictionary(e => e.Name.LocalName, e => Read(e, ParameterTypes[e.Name.LocalName]));

            object result;
            Type resultType;
            try
            {
                result = Dispatch(call.Name.LocalName, parameters, out resultType);
            }
            catch (Exception e)
            {
                var detail = (e as FaultException)?.Detail ?? new OrganizationServiceFault { ErrorCode = -2147220970, Message = e.Message };
                WriteEnvelope(context, 500, w =>
                {
                    w.WriteStartElement("s", "Fault", Soap);
                    w.WriteElementString("faultcode", "s:Client");
                    w.WriteElementString("faultstring", detail.Message);
                    w.WriteStartElement("detail");
                    Write(w, typeof(OrganizationServiceFault), "OrganizationServiceFault", Contracts, detail);
                    w.WriteEndElement();
                    w.WriteEndElement();
                });
                return;
            }

            WriteEnvelope(context, 200, w =>
            {
                w.WriteStartElement(call.Name.LocalName + "Response", Services);
                if (resultType != null)
                    Write(w, resultType, call.Name.LocalName + "Result", Services, result);
                w.WriteEndElement();
            });
        }

        private static DataContractSerializer Serializer(Type type, string name, string ns)
        {
            var dictionary = new XmlDictionary();
            return new DataContractSerializer(type, new DataContractSerializerSettings
            {
                RootName = dictionary.Add(name), RootNamespace = dictionary.Add(ns), DataContractResolver = new KnownTypesResolver()
            });
        }

        private static object Read(XElement element, Type type)
        {
            using (var reader = element.CreateReader())
                return Serializer(type, element.Name.LocalName, element.Name.NamespaceName).ReadObject(reader);
        }

        private static void Write(XmlDictionaryWriter writer, Type type, string name, string ns, object value)
        {
            Serializer(type, name, ns).WriteObject(writer, value);
        }

        private static void WriteEnvelope(HttpListenerContext context, int statusCode, Action<XmlDictionaryWriter> body)
        {
            var stream = new MemoryStream();
            using (var writer = XmlDictionaryWriter.CreateTextWriter(stream, Encoding.UTF8, false))
            {
                writer.WriteStartElement("s", "Envelope", Soap);
                writer.WriteStartElement("s", "Body", Soap);
                body(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            var bytes = stream.ToArray();
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private class FaultException : Exception
        {
            public FaultException(OrganizationServiceFault detail) : base(detail.Message) { Detail = detail; }
            public OrganizationServiceFault Detail { get; }
        }

        private static FaultException Fault(int code, string message)
        {
            return new FaultException(new OrganizationServiceFault { ErrorCode = code, Message = message });
        }

        #endregion

        #region Operations

        private object Dispatch(string operation, Dictionary<string, object> p, out Type resultType)
        {
            resultType = null;
            switch (operation)
            {
                case "RetrieveMultiple":
                    resultType = typeof(EntityCollection);
                    return RetrieveMultiple((QueryBase)p["query"]);
                case "Execute":
                    resultType = typeof(OrganizationResponse);
                    return Execute((OrganizationRequest)p["request"]);
            }

            throw Fault(-2147220989, "Operation not supported by the stand-in: " + operation);
        }

        private Guid Create(Entity entity)
        {
            var metadata = Metadata(entity.LogicalName);
            var id = entity.Id != Guid.Empty ? entity.Id : entity.GetAttributeValue<Guid?>(metadata.PrimaryIdAttribute) ?? Guid.NewGuid();
            var table = Table(entity.LogicalName);
            if (table.ContainsKey(id))
                throw Fault(-2147220937, "Cannot insert duplicate key.");

            var stored = new Entity(entity.LogicalName, id);
            foreach (var attribute in entity.Attributes)
            {
                Attribute(entity.LogicalName, attribute.Key);
                stored[attribute.Key] = attribute.Value;
            }
            stored[metadata.PrimaryIdAttribute] = id;
            table[id] = stored;
            return id;
        }

        private void Update(Entity entity)
        {
            var stored = Find(entity.LogicalName, entity.Id != Guid.Empty ? entity.Id : entity.GetAttributeValue<Guid>(Metadata(entity.LogicalName).PrimaryIdAttribute));
            foreach (var attribute in entity.Attributes)
            {
                Attribute(entity.LogicalName, attribute.Key);
                stored[attribute.Key] = attribute.Value;
            }
        }

        private void Delete(string entityName, Guid id)
        {
            Find(entityName, id);
            Table(entityName).Remove(id);
        }

        private static Entity Copy(Entity entity, Func<string, bool> column)
        {
            var copy = new Entity(entity.LogicalName, entity.Id);
            foreach (var attribute in entity.Attributes.Where(a => column(a.Key) && a.Value != null))
                copy[attribute.Key] = attribute.Value;
            return copy;
        }

        /// <summary>FetchXML: one entity, its attributes (or all-attributes), filters of conditions, orders and paging by page / count.</summary>
        private EntityCollection RetrieveMultiple(QueryBase query)
        {
            var fetch = XElement.Parse(((FetchExpression)query).Query);
            var entityElement = fetch.Element("entity");
            var entityName = (string)entityElement.Attribute("name");
            var attributes = entityElement.Elements("attribute").Select(a => (string)a.Attribute("name")).ToList();
            var all = entityElement.Element("all-attributes") != null;
            foreach (var attribute in attributes)
                Attribute(entityName, attribute);

            IEnumerable<Entity> rows = Table(entityName).Values.Where(e => entityElement.Elements("filter").All(f => Matches(e, f)));
            foreach (var order in entityElement.Elements("order"))
            {
                var name = (string)order.Attribute("attribute");
                Func<Entity, object> key = e => Plain(e.Contains(name) ? e[name] : null);
                rows = (string)order.Attribute("descending") == "true" ? rows.OrderByDescending(key) : rows.OrderBy(key);
            }

            var matched = rows.ToList();
            var count = (int?)fetch.Attribute("count") ?? 5000;
            var page = (int?)fetch.Attribute("page") ?? 1;
            var result = new EntityCollection(matched.Skip((page - 1) * count).Take(count).Select(e => Copy(e, c => all || attributes.Contains(c))).ToList())
            {
                EntityName = entityName,
                MoreRecords = matched.Count > page * count
            };
            result.PagingCookie = $"<cookie page=\"{page}\" />";
            return result;
        }

        private static bool Matches(Entity entity, XElement filter)
        {
            var results = filter.Elements().Select(e => e.Name.LocalName == "filter" ? Matches(entity, e) : Matches(entity, e, (string)e.Attribute("attribute"), (string)e.Attribute("operator")));
            return (string)filter.Attribute("type") == "or" ? results.Any(r => r) : results.All(r => r);
        }

        private static bool Matches(Entity entity, XElement condition, string attribute, string op)
        {
            var value = Plain(entity.Contains(attribute) ? entity[attribute] : null);
            var values = condition.Attribute("value") != null ? new[] { (string)condition.Attribute("value") } : condition.Elements("value").Select(v => v.Value).ToArray();
            var compared = value == null ? new int?[0] : values.Select(v => (int?)Comparer<object>.Default.Compare(value, Convert(v, value))).ToArray();
            switch (op)
            {
                case "null": return value == null;
                case "not-null": return value != null;
                case "eq":
                case "in": return compared.Any(c => c == 0);
                case "ne":
                case "neq":
                case "not-in": return value != null && compared.All(c => c != 0);
                case "gt": return compared.Any(c => c > 0);
                case "ge":
                case "on-or-after": return compared.Any(c => c >= 0);
                case "lt": return compared.Any(c => c < 0);
                case "le":
                case "on-or-before": return compared.Any(c => c <= 0);
                case "like": return value is string s && values.Any(v => System.Text.RegularExpressions.Regex.IsMatch(s, "^" + System.Text.RegularExpressions.Regex.Escape(v).Replace("%", ".*") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase));
            }
            throw Fault(-2147217104, "Condition operator not supported by the stand-in: " + op);
        }

        /// <summary>The comparable value of an attribute: the number of an option set or money, the id of a reference.</summary>
        private static object Plain(object value)
        {
            switch (value)
            {
                case OptionSetValue o: return o.Value;
                case Money m: return m.Value;
                case EntityReference r: return r.Id;
                default: return value;
            }
        }

        private static object Convert(string text, object like)
        {
            switch (like)
            {
                case Guid _: return Guid.Parse(text);
                case DateTime _: return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                case string _: return text;
                default: return System.Convert.ChangeType(text, like.GetType(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Adds or removes the intersect records linking the target (Entity1) with each related record (Entity2).</summary>
        private void Link(bool add, EntityReference target, Relationship relationship, EntityReferenceCollection related)
        {
            var metadata = _relationships.TryGetValue(relationship.SchemaName, out var found) ? found : throw Fault(-2147220969, "Could not find relationship " + relationship.SchemaName);
            var links = Table(metadata.IntersectEntityName);
            foreach (var other in related)
            {
                var existing = links.Values.FirstOrDefault(e => e.GetAttributeValue<Guid>(metadata.Entity1IntersectAttribute) == target.Id && e.GetAttributeValue<Guid>(metadata.Entity2IntersectAttribute) == other.Id);
                if (add && existing != null)
                    throw Fault(-2147220937, "Cannot insert duplicate key.");
                if (add)
                    Create(new Entity(metadata.IntersectEntityName) { [metadata.Entity1IntersectAttribute] = target.Id, [metadata.Entity2IntersectAttribute] = other.Id });
                else if (existing != null)
                    links.Remove(existing.Id);
            }
        }

        /// <summary>Adds or removes the listmember record (listid, entityid) of a marketing list.</summary>
        private void ListMember(bool add, Guid listId, Guid memberId)
        {
            Find("list", listId);
            var members = Table("listmember");
            var existing = members.Values.FirstOrDefault(e => e.GetAttributeValue<EntityReference>("listid").Id == listId && e.GetAttributeValue<EntityReference>("entityid").Id == memberId);
            if (add && existing == null)
            {
                var memberType = _records.First(t => t.Value.ContainsKey(memberId)).Key;
                Create(new Entity("listmember") { ["listid"] = new EntityReference("list", listId), ["entityid"] = new EntityReference(memberType, memberId) });
            }
            else if (!add && existing != null)
                members.Remove(existing.Id);
        }

        /// <summary>The option a request names by its Value (a local option set of EntityLogicalName.AttributeLogicalName); insert adds it.</summary>
        private OptionMetadata Option(ParameterCollection p, bool insert)
        {
            var options = ((EnumAttributeMetadata)Attribute((string)p["EntityLogicalName"], (string)p["AttributeLogicalName"])).OptionSet.Options;
            var value = p.Contains("Value") ? (int?)p["Value"] : null;
            var option = options.FirstOrDefault(o => o.Value == value);
            if (!insert)
                return option ?? throw Fault(-2147204326, $"Option value {value} does not exist.");
            if (option != null)
                throw Fault(-2147204325, $"Option value {value} already exists.");
            option = new OptionMetadata((Label)p["Label"], value ?? options.Select(o => o.Value ?? 0).DefaultIfEmpty(0).Max() + 1);
            options.Add(option);
            return option;
        }

        private OrganizationResponse Execute(OrganizationRequest request)
        {
            var p = request.Parameters;
            var results = new ParameterCollection();
            switch (request.RequestName)
            {
                case "Create":
                    results["id"] = Create((Entity)p["Target"]);
                    break;
                case "Update":
                    Update((Entity)p["Target"]);
                    break;
                case "Delete":
                    Delete(((EntityReference)p["Target"]).LogicalName, ((EntityReference)p["Target"]).Id);
                    break;
                case "RetrieveVersion":
                    results["Version"] = "9.2.0.0";
                    break;
                case "RetrieveEntity":
                    results["EntityMetadata"] = Metadata((string)p["LogicalName"]);
                    break;
                case "RetrieveAttribute":
                    results["AttributeMetadata"] = Attribute((string)p["EntityLogicalName"], (string)p["LogicalName"]);
                    break;
                case "RetrieveAllEntities":
                    results["EntityMetadata"] = _metadata.Values.ToArray();
                    break;
                case "RetrieveRelationship":
                    results["RelationshipMetadata"] = _relationships.TryGetValue((string)p["Name"], out var found) ? found : throw Fault(-2147220969, "Could not find relationship " + p["Name"]);
                    break;
                case "Associate":
                case "Disassociate":
                    Link(request.RequestName == "Associate", (EntityReference)p["Target"], (Relationship)p["Relationship"], (EntityReferenceCollection)p["RelatedEntities"]);
                    break;
                case "AddListMembersList":
                    foreach (var member in (Guid[])p["MemberIds"])
                        ListMember(true, (Guid)p["ListId"], member);
                    break;
                case "RemoveMemberList":
                    ListMember(false, (Guid)p["ListId"], (Guid)p["EntityId"]);
                    break;
                case "InsertOptionValue":
                    results["NewOptionValue"] = Option(p, true).Value;
                    break;
                case "UpdateOptionValue":
                    Option(p, false).Label = (Label)p["Label"];
                    break;
                case "DeleteOptionValue":
                    ((EnumAttributeMetadata)Attribute((string)p["EntityLogicalName"], (string)p["AttributeLogicalName"])).OptionSet.Options.Remove(Option(p, false));
                    break;
                case "ExecuteMultiple":
                    var items = new ExecuteMultipleResponseItemCollection();
                    var settings = (ExecuteMultipleSettings)p["Settings"];
                    var requests = (OrganizationRequestCollection)p["Requests"];
                    for (var i = 0; i < requests.Count; i++)
                    {
                        try
                        {
                            var response = Execute(requests[i]);
                            if (settings.ReturnResponses)
                                items.Add(new ExecuteMultipleResponseItem { RequestIndex = i, Response = response });
                        }
                        catch (FaultException e)
                        {
                            items.Add(new ExecuteMultipleResponseItem { RequestIndex = i, Fault = e.Detail });
                            if (!settings.ContinueOnError)
                                break;
                        }
                    }
                    results["Responses"] = items;
                    results["IsFaulted"] = items.Any(r => r.Fault != null);
                    break;
                default:
                    throw Fault(-2147220989, "Request not supported by the stand-in: " + request.RequestName);
            }

            // The typed response the SDK reads back (Microsoft.Xrm.Sdk.Messages or Microsoft.Crm.Sdk.Messages).
            var responseType = typeof(Entity).Assembly.GetType("Microsoft.Xrm.Sdk.Messages." + request.RequestName + "Response")
                ?? Type.GetType("Microsoft.Crm.Sdk.Messages." + request.RequestName + "Response, Microsoft.Crm.Sdk.Proxy", true);
            var result = (OrganizationResponse)Activator.CreateInstance(responseType);
            result.ResponseName = request.RequestName;
            result.Results = results;
            return result;
        }

        #endregion
    }
}
