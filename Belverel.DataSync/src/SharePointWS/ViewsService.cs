// Client of SharePoint's Views web service (_vti_bin/Views.asmx). The proxy generated from its WSDL is not in the
// tree, so it is written by hand from the public contract, with only the operations the code calls.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Belverel.DataSync.ViewWS
{
    [WebServiceBinding(Name = "ViewsSoap", Namespace = Views.Namespace)]
    public class Views : SoapHttpClientProtocol
    {
        internal const string Namespace = "http://schemas.microsoft.com/sharepoint/soap/";

        [SoapDocumentMethod(Namespace + "GetViewCollection", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetViewCollection(string listName)
        {
            return SoapAnswer.Of(this.Invoke("GetViewCollection", new object[] { listName }));
        }

        [SoapDocumentMethod(Namespace + "GetView", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetView(string listName, string viewName)
        {
            return SoapAnswer.Of(this.Invoke("GetView", new object[] { listName, viewName }));
        }
    }
}
