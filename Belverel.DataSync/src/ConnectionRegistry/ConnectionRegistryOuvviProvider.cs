/*
 * Keeps a connection registry on an HTTP endpoint. The constructor fetches an XML list from the
 * URL, using default credentials plus the browser cookies for the site root, and fills Items from
 * the /root/nodes/node elements. Get, Save and Delete then address "<url>/<escaped key>" and keep
 * Items in step with each call. Because the constructor does network I/O and parses XML, it throws
 * when the request fails or the reply is not well-formed XML.
 */
using Belverel.DataSync.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Belverel.DataSync.ConnectionRegistry
{
    public class ConnectionRegistryOuvviProvider : IDataSourceRegistryProvider
    {
        private readonly HttpWebRequestHelper _helper = new HttpWebRequestHelper() { UseDefaultCredentials = true };

        private readonly string _url;

        public ConnectionRegistryOuvviProvider(string ouvviUrl)
        {
            _url = ouvviUrl;

            // The lowercased copy is used only to work out the site root, which keeps scheme, host
            // and port; every request uses _url exactly as given.
            var uri = new Uri(_url.ToLowerInvariant());
            var root = new Uri(uri.GetLeftPart(System.UriPartial.Authority));

            RegistryNavigateUrl = $"{root}/modules/registrylite/registry";

            _helper.ImportWebBrowserCookies(root);

            Items = new Dictionary<string, ConnectionRegistryItem>(StringComparer.OrdinalIgnoreCase);

            var xml = new XmlDocument();
            // With no resolver, parsing does not fetch external DTDs or entities named in the
            // reply.
            xml.XmlResolver = null;

            xml.LoadXml(_helper.GetRequestAsString(_url));

            var title = xml.SelectSingleNode("/root/title");
            // Title stays null when the reply has no /root/title element.
            if (title != null)
            {
                Title = $"Ouvvi Registry ({title.Value})";
            }

            var connections = xml.SelectNodes("/root/nodes/node");

            foreach (XmlNode connectionNode in connections)
            {
                var item = ConnectionRegistryItem.FromXmlString(connectionNode.OuterXml);
                if (item != null)
                {
                    // Add throws ArgumentException for a key already present (compared without
                    // case), which aborts the constructor.
                    Items.Add(item.Key, item);
                }
            }
        }        

        #region IDataSourceRegistryProvider Implementation

        public string RegistryPath => null;

        public string Title { get; private set; }

        public string RegistryNavigateUrl { get; private set; }

        /// <summary>
        /// Dictionary of Items
        /// </summary>
        public IDictionary<string, ConnectionRegistryItem> Items { get; }

        public ConnectionRegistryItem Get(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                // The key is escaped into one path segment, e.g. "my key" becomes "my%20key".
                var url = $"{_url}/{Uri.EscapeDataString(key)}";
                var item = ConnectionRegistryItem.FromXmlString(_helper.GetRequestAsString(url));

                // The reply counts only if it is for the same key, compared without case;
                // otherwise null is returned and any existing Items entry is left as it was.
                if (item != null && item.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    Items[item.Key] = item;
                    return item;
                }
            }

            return null;
        }

        public void Update(string key, ConnectionRegistryItem item)
        {
            Save(item);
        }

        public void Delete(ConnectionRegistryItem item)
        {
            var url = $"{_url}/{Uri.EscapeDataString(item.Key)}";

            // The local entry is removed only if the request call returns without throwing.
            _helper.DeleteRequestAsString(null, url);

            if (Items.ContainsKey(item.Key))
            {
                Items.Remove(item.Key);
            }
        }

        public void Save(ConnectionRegistryItem item)
        {
            var url = $"{_url}/{Uri.EscapeDataString(item.Key)}";

            // Items is updated only after the POST call returns without throwing.
            _helper.PostRequestAsString(ConnectionRegistryItem.ToXmlString(item), url);

            Items[item.Key] = item;
        }       

        #endregion
    }
}
