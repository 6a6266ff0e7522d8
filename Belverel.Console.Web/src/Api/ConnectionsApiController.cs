/*
 * Serves connection registry entries over HTTP as XML, and accepts posted XML to add or update one
 * entry or a key to delete one. Reads go through the container's data service. The list form walks
 * the registry and re-fetches each item as a connection with its parameters, while the single form
 * fetches one connection by id. Writes parse the posted XML with ConnectionRegistryProvider to get
 * the key, description and data type, then store the raw XML as the entry's configuration. Adding
 * and updating share one POST, and the branch depends on whether an entry already exists under the
 * parsed key.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Web;
using System.Web.Mvc;

using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Logging;
using Belverel.Console.Library.Handlers;

using Belverel.Console.Library.Interfaces;

using Belverel.Console.Web.Library;

using ConnectionRegistryProvider = Belverel.Console.Library.ConnectionRegistryProvider;

namespace Belverel.Console.Web.Api
{
    [UserApiAuthorize]
    public class ConnectionsApiController : Controller
    {
        /// <summary>
        /// Supplies the settings and data services that every action uses, and is set once from the
        /// injected container.
        /// </summary>
        readonly IServiceContainer Container;

        public ConnectionsApiController(IServiceContainer container)
        {
            Container = container;
        }


        [RouteAttribute("api/connections/{id?}")]
        [HttpGet]
        public ActionResult Index(string id)
        {
            // The XML is built in memory and the open stream is handed to the result, so it must
            // stay unclosed until the response is written.
            var stream = new MemoryStream();

            var writer = new XmlTextWriter(stream, new UTF8Encoding())
            {
                Formatting = Formatting.Indented
            };

            //Index Page
            if (id == null)
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Connections");
                // The root element carries the application name from settings as its Title.
                writer.WriteAttributeString("Title", Container.SettingsService.GetSetting<string>(SettingKey.AppName));

                foreach (RegistryItem item in Container.DataService.RegistryListGet())
                {
                    // Each listed item is re-read by key to get the full connection with its
                    // parameters, so the data service is called once per registered item.
                    var connection = Container.DataService.ConnectionRegistryItemGet(item.Key);

                    writer.WriteStartElement("Connection");
                    writer.WriteAttributeString("Key", connection.Key);
                    writer.WriteAttributeString("Description", connection.Description);
                    writer.WriteAttributeString("DataType", connection.DataType);


                    foreach (var parameter in connection.Parameters)
                    {
                        writer.WriteStartElement("Parameter");
                        writer.WriteAttributeString("Name", parameter.Name);
                        writer.WriteAttributeString("Value", parameter.Value);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                // Flush pushes the writer's buffered output into the memory stream, and the rewind
                // then lets the result read it from the start; without both, the body could be
                // short or empty.
                writer.Flush();

                stream.Seek(0, SeekOrigin.Begin);

                return new FileStreamResult(stream, "text/xml");
            }

            var requestedConnection = Container.DataService.ConnectionRegistryItemGet(id);

            if (requestedConnection != null)
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Connection");
                writer.WriteAttributeString("Key", requestedConnection.Key);
                writer.WriteAttributeString("Description", requestedConnection.Description);
                writer.WriteAttributeString("DataType", requestedConnection.DataType);

                foreach (var parameter in requestedConnection.Parameters)
                {
                    writer.WriteStartElement("Parameter");
                    writer.WriteAttributeString("Name", parameter.Name);
                    writer.WriteAttributeString("Value", parameter.Value);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                stream.Seek(0, SeekOrigin.Begin);

                return new FileStreamResult(stream, "text/xml");
            }
            else
            {
                // Nothing has been written to the stream on this path, so an unknown id yields an
                // empty text/xml body with the default status rather than a 404.
                return new FileStreamResult(stream, "text/xml");
            }
        }

        [RouteAttribute("api/connections/{id?}")]
        [HttpPost]
        public ActionResult Add(string id)
        {
            // The whole posted body is read as XML; the entry's key comes from the parsed XML, not
            // from the route id.
            using (var sr = new StreamReader(Request.InputStream))
            {
                var xml = sr.ReadToEnd();
                var connRegistryItem = ConnectionRegistryProvider.GetConnectionRegistryItem(xml);

                var regItem = new RegistryItem()
                {
                    Name = connRegistryItem.Key,
                    Key = connRegistryItem.Key,
                    Description = connRegistryItem.Description,
                    DataType = connRegistryItem.DataType,
                    Configuration = xml
                };

                // A null or empty key skips the lookup, so such a post always takes the add
                // branch. A found entry is replaced and gets update audit fields, and otherwise
                // creation fields are set.
                var checkConnection = (string.IsNullOrEmpty(connRegistryItem.Key) ? null : Container.DataService.RegistryGet(connRegistryItem.Key));

                if (checkConnection != null)
                {
                    regItem.UpdatedBy = HttpContextHelper.UserName;
                    regItem.Updated = DateTime.UtcNow;
                    Container.DataService.RegistryUpdate(regItem);
                }
                else
                {
                    regItem.CreatedBy = HttpContextHelper.UserName;
                    regItem.Created = DateTime.UtcNow;
                    Container.DataService.RegistryAdd(regItem);
                }
            }

            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }

        [RouteAttribute("api/connections/{id?}")]
        [HttpDelete]
        public ActionResult Delete(string id)
        {
            // A null or empty id, or a key with no entry, gives 404. An existing entry is deleted
            // by the key it was stored under.
            var checkConnection = string.IsNullOrEmpty(id) ? null : Container.DataService.RegistryGet(id);

            if (checkConnection != null)
            {
                Container.DataService.RegistryDelete(checkConnection.Key);
                return new HttpStatusCodeResult(HttpStatusCode.OK);
            }

            return new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }
    }
}
