/*
 * Serves connection registry entries over one endpoint and picks the action from the HTTP verb.
 * GET writes one or all connections as indented UTF-8 XML into a memory stream, which is returned
 * as text/xml. POST parses an XML body and adds or updates a registry record under the
 * connection's key. DELETE removes a record by key. All data goes through the data service of the
 * injected container.
 */
namespace Belverel.Console.Web.Areas.Api.Controllers
{
    #region using...

    using Belverel.Console.Library;
    using Belverel.Console.Library.Configuration;
    using Belverel.Console.Library.Entities;
    using Belverel.Console.Library.Interfaces;
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web.Mvc;
    using Belverel.Console.Web.Library;

    #endregion

    [UserApiAuthorize]
    public class ConnectionsController : Controller
    {
        private readonly IServiceContainer Container;

        public ConnectionsController(IServiceContainer container)
        {
            this.Container = container;
        }

        public ActionResult Index(string id)
        {
            // Upper-casing the verb makes matching case-insensitive, so "get" and "GET" both reach
            // Get; any other verb, such as PUT, gets 400.
            switch (this.Request.HttpMethod.ToUpper())
            {
                case "GET":
                    return Get(id);
                case "POST":
                    return Post(id);
                case "DELETE":
                    return Delete(id);
                default:
                    return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
        }

        private ActionResult Get(string id)
        {
            // The stream is handed to FileStreamResult below, so it is not disposed here and must
            // stay open after the action returns.
            var output = new MemoryStream();
            // The parameterless UTF8Encoding writes no byte-order mark; the writer and the XML
            // declaration both use UTF-8.
            var writer = new System.Xml.XmlTextWriter(output, new UTF8Encoding())
            {
                Formatting = System.Xml.Formatting.Indented
            };

            // A null id means the whole list, wrapped in a Connections root element whose Title
            // comes from settings.
            if (id == null)
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Connections");
                writer.WriteAttributeString("Title", Container.SettingsService.GetSetting<string>(SettingKey.GENERAL_CONNECTORS_TITLE));

                foreach (var item in Container.DataService.RegistryListGet())
                {
                    // The list only supplies keys; each entry is loaded again by key to get its
                    // description, types and parameters.
                    var conn = Container.DataService.ConnectionRegistryItemGet(item.Key);

                    writer.WriteStartElement("Connection");
                    writer.WriteAttributeString("Key", conn.Key);
                    writer.WriteAttributeString("Description", conn.Description);
                    writer.WriteAttributeString("DataType", conn.DataType);
                    // BaseType is left out entirely when it is null or empty, so clients must
                    // treat the attribute as optional.
                    if (!string.IsNullOrEmpty(conn.BaseType))
                    {
                        writer.WriteAttributeString("BaseType", conn.BaseType);
                    }

                    foreach (var p in conn.Parameters)
                    {
                        writer.WriteStartElement("Parameter");
                        writer.WriteAttributeString("Name", p.Name);
                        writer.WriteAttributeString("Value", p.Value);
                        if (!string.IsNullOrEmpty(p.InnerXml))
                        {
                            // WriteRaw inserts the stored inner XML without escaping, so it must
                            // already be well-formed to keep the output valid.
                            writer.WriteRaw(p.InnerXml);
                        }
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                // Rewinding is needed because the writer leaves the position at the end, and the
                // result would otherwise send nothing.
                output.Seek(0, SeekOrigin.Begin);

                return new FileStreamResult(output, "text/xml");
            }

            var connection = Container.DataService.ConnectionRegistryItemGet(id);
            if (connection != null)
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Connection");
                writer.WriteAttributeString("Key", connection.Key);
                writer.WriteAttributeString("Description", connection.Description);
                writer.WriteAttributeString("DataType", connection.DataType);
                if (!string.IsNullOrEmpty(connection.BaseType))
                {
                    writer.WriteAttributeString("BaseType", connection.BaseType);
                }

                foreach (var p in connection.Parameters)
                {
                    writer.WriteStartElement("Parameter");
                    writer.WriteAttributeString("Name", p.Name);
                    writer.WriteAttributeString("Value", p.Value);
                    if (!string.IsNullOrEmpty(p.InnerXml))
                    {
                        writer.WriteRaw(p.InnerXml);
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                output.Seek(0, SeekOrigin.Begin);

                return new FileStreamResult(output, "text/xml");
            }

            // An unknown key returns the stream with nothing written, so the response is an empty
            // text/xml body rather than 404.
            return new FileStreamResult(output, "text/xml");
        }

        private ActionResult Post(string id)
        {
            using (var reader = new StreamReader(Request.InputStream))
            {
                var xml = reader.ReadToEnd();

                // The posted XML is parsed into a connection item, and its Key becomes both Name
                // and Key of the registry record.
                var connectionItem = ConnectionRegistryProvider.GetConnectionRegistryItem(xml);

                var item = new RegistryItem
                {
                    Name = connectionItem.Key,
                    Key = connectionItem.Key,
                    Description = connectionItem.Description,
                    DataType = connectionItem.DataType,
                    Configuration = XmlHelper.FormatXmlDocument(xml, Encoding.UTF8)
                };

                // An empty key skips the lookup, so such a post always takes the add branch.
                var eItem = string.IsNullOrEmpty(connectionItem.Key) ? null : Container.DataService.RegistryGet(connectionItem.Key);

                // Only the Updated fields are set on an update and only the Created fields on an
                // add; the others stay at their defaults on the new object.
                if (eItem != null)
                {
                    item.UpdatedBy = HttpContextHelper.UserName;
                    item.Updated = DateTime.UtcNow;
                    Container.DataService.RegistryUpdate(item);
                }
                else
                {
                    item.CreatedBy = HttpContextHelper.UserName;
                    item.Created = DateTime.UtcNow;
                    Container.DataService.RegistryAdd(item);
                }

                return new HttpStatusCodeResult(HttpStatusCode.OK);
            }
        }

        private ActionResult Delete(string id)
        {
            // An empty id gives 404 without a lookup; the record is deleted by the key it was
            // found with.
            var item = string.IsNullOrEmpty(id) ? null : Container.DataService.RegistryGet(id);

            if (item != null)
            {
                Container.DataService.RegistryDelete(item.Key);
            }

            return item != null ? new HttpStatusCodeResult(HttpStatusCode.OK) : new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }
    }
}
