/*
 * Registers OuvviRolesMiddleware and passes it the IServiceContainer resolved once at registration
 * time, not per request.
 */
using Microsoft.Owin;
using Owin;
using Belverel.Console.Library.Interfaces;
using System.Web.Mvc;
using System.Web.Security;

namespace Belverel.Console.Web.Library.Middleware
{
    public static class OuvviRolesMiddlewareExtensions
    {
        public static IAppBuilder UseOuvviRolesMiddleware(this IAppBuilder builder) => builder.Use(typeof(OuvviRolesMiddleware), DependencyResolver.Current.GetService(typeof(IServiceContainer)));
    }
}
