/*
 * Fills the property grid with the display names of a document library's views, so a reader's view
 * can only be picked from that list. The names come from a live view-service call made with the
 * credentials of the SharePointDocumentDataSourceReader being edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Belverel.DataSync.ViewWS;

namespace Belverel.DataSync.Providers.SharePoint
{
    class SharePointDocumentViewTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Exclusive standard values mean the grid offers a drop-down list rather than free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returns an empty list when the edited object is not a document reader, and whatever was
        /// collected so far when an ArgumentException is raised; other exceptions propagate. Views
        /// without a DisplayName attribute are skipped.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var list = new List<string>();

            try
            {
                var source = context.Instance as SharePointDocumentDataSourceReader;

                if (source != null)
                {
                    var session = new SharePointSession(new WebSession(),  source.UserName, source.Password, source.Domain);
                    var viewService = session.GetViewService(source.ListUrl);

                    var results = viewService.GetViewCollection(source.ListId.ToString());

                    var doc = new XmlDocument();

                    doc.LoadXml(results.OuterXml);

                    var ns = new XmlNamespaceManager(doc.NameTable);

                    ns.AddNamespace("ns1", "http://schemas.microsoft.com/sharepoint/soap/");

                    var nodeList = doc.SelectNodes("//ns1:View", ns);

                    if (nodeList != null)
                        foreach (XmlNode node in nodeList)
                        {
                            var nn = node.Attributes["DisplayName"];

                            if (nn != null)
                            {
                                list.Add(nn.InnerText);
                            }
                        }
                }
            }
            catch (ArgumentException)
            {
            }
            
            return new StandardValuesCollection(list);
        }
    }
}
