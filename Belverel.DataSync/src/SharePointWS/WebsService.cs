// Client of SharePoint's Webs web service (_vti_bin/Webs.asmx). The proxy generated from its WSDL is not in the
// tree; the code only builds and signs in the client, so it has no operations of its own.
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Belverel.DataSync.WebWS
{
    [WebServiceBinding(Name = "WebsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Webs : SoapHttpClientProtocol
    {
    }
}
