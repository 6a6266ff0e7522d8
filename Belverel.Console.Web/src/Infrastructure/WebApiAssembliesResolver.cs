using System.Collections.Generic;
using System.Reflection;
using System.Web.Http.Dispatcher;

namespace Belverel.Console.Web
{
    /// <summary>
    /// Web API looks for its controllers in the web app's own assembly only: scanning every bin
    /// assembly loads the step handler types, and the PowerShell step's types need Windows
    /// PowerShell, which is not on this host.
    /// </summary>
    public class WebApiAssembliesResolver : IAssembliesResolver
    {
        public ICollection<Assembly> GetAssemblies()
        {
            return new[] { typeof(WebApiConfig).Assembly };
        }
    }
}
