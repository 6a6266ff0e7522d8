using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web
{
    /// <summary>
    /// Gives each request its own ServiceContainer (the library's services over the configured
    /// database), and builds controllers whose constructor takes it.
    /// </summary>
    public class ServiceContainerDependencyResolver : IDependencyResolver
    {
        const string ContainerKey = "Belverel.Console.Web.ServiceContainer";

        /// <summary>
        /// The request's container; outside a request (application start) a new one.
        /// </summary>
        public static IServiceContainer Current
        {
            get
            {
                var context = HttpContext.Current;
                if (context == null)
                    return new ServiceContainer();

                if (!(context.Items[ContainerKey] is IServiceContainer container))
                {
                    container = new ServiceContainer();
                    context.Items[ContainerKey] = container;
                }

                return container;
            }
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IServiceContainer))
                return Current;

            // Controllers take the container in their constructor.
            if (typeof(IController).IsAssignableFrom(serviceType) && !serviceType.IsAbstract)
            {
                var constructor = serviceType.GetConstructor(new[] { typeof(IServiceContainer) });
                if (constructor != null)
                    return constructor.Invoke(new object[] { Current });
            }

            return null;
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return Enumerable.Empty<object>();
        }
    }
}
