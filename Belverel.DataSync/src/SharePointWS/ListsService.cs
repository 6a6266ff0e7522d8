// Client of SharePoint's Lists web service (_vti_bin/Lists.asmx). The proxy generated from its WSDL is not in the
// tree, so it is written by hand from the public contract (namespace http://schemas.microsoft.com/sharepoint/soap/,
// document/literal, wrapped), with only the operations the code calls.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using Belverel.DataSync.BelverelListWS;

namespace Belverel.DataSync.ListWS
{
    [WebServiceBinding(Name = "ListsSoap", Namespace = Lists.Namespace)]
    public class Lists : SoapHttpClientProtocol, ILists
    {
        internal const string Namespace = "http://schemas.microsoft.com/sharepoint/soap/";

        [SoapDocumentMethod(Namespace + "GetListCollection", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListCollection()
        {
            return SoapAnswer.Of(this.Invoke("GetListCollection", new object[0]));
        }

        [SoapDocumentMethod(Namespace + "GetList", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetList(string listName)
        {
            return SoapAnswer.Of(this.Invoke("GetList", new object[] { listName }));
        }

        [SoapDocumentMethod(Namespace + "GetListItems", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID)
        {
            return SoapAnswer.Of(this.Invoke("GetListItems", new object[] { listName, viewName, query, viewFields, rowLimit, queryOptions, webID }));
        }

        [SoapDocumentMethod(Namespace + "UpdateListItems", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            return SoapAnswer.Of(this.Invoke("UpdateListItems", new object[] { listName, updates }));
        }

        [SoapDocumentMethod(Namespace + "AddList", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode AddList(string listName, string description, int templateID)
        {
            return SoapAnswer.Of(this.Invoke("AddList", new object[] { listName, description, templateID }));
        }

        [SoapDocumentMethod(Namespace + "UpdateList", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateList(string listName, XmlNode listProperties, XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string listVersion)
        {
            return SoapAnswer.Of(this.Invoke("UpdateList", new object[] { listName, listProperties, newFields, updateFields, deleteFields, listVersion }));
        }
    }
}
