/*
 * Configures Web API to find controllers through WebApiAssembliesResolver and to route them by
 * their attribute routes.
 */
using System.Web.Http;

namespace Belverel.Console.Web
{
    public class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
			// Web API routes
			config.Services.Replace(typeof(System.Web.Http.Dispatcher.IAssembliesResolver), new WebApiAssembliesResolver());
			config.MapHttpAttributeRoutes();
        }
    }
}
