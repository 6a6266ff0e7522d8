// Client of the product's own lists service installed on a SharePoint site (_layouts/Belverel/lists.asmx), whose
// proxy is not in the tree. It answers UpdateListItems like Lists.asmx; both clients are used through ILists.
// ListDataWS (the ListData.svc proxy) is only imported by the session and has no members the code uses.
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Belverel.DataSync.BelverelListWS
{
    /// <summary>The list-item calls both lists services answer.</summary>
    public interface ILists
    {
        ICredentials Credentials { get; set; }

        XmlNode UpdateListItems(string listName, XmlNode updates);
    }

    [WebServiceBinding(Name = "ListsSoap", Namespace = Lists.Namespace)]
    public class Lists : SoapHttpClientProtocol, ILists
    {
        internal const string Namespace = "http://schemas.microsoft.com/sharepoint/soap/";

        [SoapDocumentMethod(Namespace + "UpdateListItems", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            return SoapAnswer.Of(this.Invoke("UpdateListItems", new object[] { listName, updates }));
        }
    }
}

namespace Belverel.DataSync.ListDataWS
{
}
