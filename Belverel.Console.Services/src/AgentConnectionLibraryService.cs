using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Services
{
    /// <summary>
    /// The server's connection library through api/connections: GET lists all or returns one Connection
    /// (by id), POST stores one, DELETE removes one.
    /// </summary>
    public class AgentConnectionLibraryService : IConnectionLibraryService
    {
        private readonly IConnectionStringService ConnectionStringService;
        private readonly HttpWebRequestHelper WebRequestHelper;

        public AgentConnectionLibraryService(IConnectionStringService connectionStringService, IOAuthConfigurationService oauthConfigurationService)
        {
            ConnectionStringService = connectionStringService;
            WebRequestHelper = AgentWebRequest.Create(connectionStringService, oauthConfigurationService);
        }

        private string Endpoint(string id) =>
            WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "api/connections") + (id == null ? string.Empty : "?id=" + Uri.EscapeDataString(id));

        private static RegistryItem ToRegistryItem(XElement connection)
        {
            return new RegistryItem
            {
                Name = (string)connection.Attribute("Key"),
                Description = (string)connection.Attribute("Description"),
                DataType = (string)connection.Attribute("DataType"),
                Configuration = connection.ToString()
            };
        }

        public IEnumerable<RegistryItem> RegistryListGet()
        {
            var xml = WebRequestHelper.GetRequestAsString(Endpoint(null));
            if (string.IsNullOrWhiteSpace(xml))
                return new List<RegistryItem>();

            return XDocument.Parse(xml).Root.Elements("Connection").Select(ToRegistryItem).ToList();
        }

        public RegistryItem RegistryGet(string registryItemName)
        {
            var xml = WebRequestHelper.GetRequestAsString(Endpoint(registryItemName));
            if (string.IsNullOrWhiteSpace(xml))
                return null;

            var root = XDocument.Parse(xml).Root;
            return root != null && root.Name.LocalName == "Connection" ? ToRegistryItem(root) : null;
        }

        public void RegistryAdd(RegistryItem registryItem)
        {
            WebRequestHelper.PostRequestAsString(registryItem.Configuration, "application/xml", Endpoint(registryItem.Key));
        }

        public void RegistryUpdate(RegistryItem registryItem)
        {
            WebRequestHelper.PostRequestAsString(registryItem.Configuration, "application/xml", Endpoint(registryItem.Key));
        }

        public void RegistryDelete(string registryKey)
        {
            using (WebRequestHelper.CreateRequest("DELETE", Endpoint(registryKey)).GetResponse())
            {
            }
        }

        public ConnectionRegistryItem ConnectionRegistryItemGet(string registryItemName)
        {
            var item = RegistryGet(registryItemName);
            return item == null ? null : ConnectionRegistryProvider.GetConnectionRegistryItem(item);
        }
    }
}
