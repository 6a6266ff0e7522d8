using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;

namespace Belverel.DataSync
{
    /// <summary>
    /// Browses the schema of a SharePoint 2010 site over its Lists web service (_vti_bin/Lists.asmx),
    /// signed in by a SharePointSession over the given WebSession and credentials.
    /// </summary>
    public class SharePointSchemaNavigator
    {
        /// <summary>A list of the site, named by its title.</summary>
        public class SharePointList
        {
            public string Name { get; set; }
        }

        private readonly SharePointSession _session;

        /// <summary>
        /// The session signs in against the URL each call is given, sharing the WebSession's scheme
        /// and cookies.
        /// </summary>
        public SharePointSchemaNavigator(WebSession session, string url, ICredentials credentials)
        {
            this._session = new SharePointSession(session, credentials);
        }

        /// <summary>Returns the lists of the site at url that are not hidden.</summary>
        public List<SharePointList> GetSharePointLists(string url)
        {
            XmlNode node = this._session.GetListService(url).GetListCollection();

            return node.ChildNodes.OfType<XmlElement>()
                .Where(l => !string.Equals(l.GetAttribute("Hidden"), "TRUE", StringComparison.OrdinalIgnoreCase))
                .Select(l => new SharePointList { Name = l.GetAttribute("Title") })
                .ToList();
        }
    }
}
