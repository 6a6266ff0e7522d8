// Client of SharePoint's Authentication web service (_vti_bin/Authentication.asmx): Mode and the forms Login.
// The proxy generated from its WSDL is not in the tree, so it is written by hand from the public contract.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Belverel.DataSync.AuthenticationWS
{
    [WebServiceBinding(Name = "AuthenticationSoap", Namespace = Authentication.Namespace)]
    public class Authentication : SoapHttpClientProtocol
    {
        internal const string Namespace = "http://schemas.microsoft.com/sharepoint/soap/";

        [SoapDocumentMethod(Namespace + "Login", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public LoginResult Login(string username, string password)
        {
            return (LoginResult)this.Invoke("Login", new object[] { username, password })[0];
        }

        [SoapDocumentMethod(Namespace + "Mode", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public AuthenticationMode Mode()
        {
            return (AuthenticationMode)this.Invoke("Mode", new object[0])[0];
        }
    }

    [XmlType(Namespace = Authentication.Namespace)]
    public class LoginResult
    {
        public string CookieName { get; set; }

        public LoginErrorCode ErrorCode { get; set; }

        public int TimeoutSeconds { get; set; }
    }

    [XmlType(Namespace = Authentication.Namespace)]
    public enum LoginErrorCode
    {
        NoError,
        NotInFormsAuthenticationMode,
        PasswordNotMatch
    }

    [XmlType(Namespace = Authentication.Namespace)]
    public enum AuthenticationMode
    {
        None,
        Windows,
        Passport,
        Forms
    }
}
