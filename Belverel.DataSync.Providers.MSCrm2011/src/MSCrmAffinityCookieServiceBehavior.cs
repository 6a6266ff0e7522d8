using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// Opts out of server affinity: drops the ARRAffinity cookie from every request, so the load
    /// balancer may send each request to any server.
    /// </summary>
    public class MSCrmAffinityCookieServiceBehavior : IEndpointBehavior, IClientMessageInspector
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(this);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out var property) && property is HttpRequestMessageProperty http)
            {
                var cookie = http.Headers[HttpRequestHeader.Cookie];
                if (!string.IsNullOrEmpty(cookie))
                {
                    var kept = System.Linq.Enumerable.Where(cookie.Split(';'), c => !c.Trim().StartsWith("ARRAffinity"));
                    http.Headers[HttpRequestHeader.Cookie] = string.Join(";", kept);
                }
            }

            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }
    }
}
