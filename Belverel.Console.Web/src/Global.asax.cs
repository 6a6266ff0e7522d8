/*
 * Runs application startup and tags each request for tracing. Application_Start installs the
 * dependency resolver first, because the initialization step that follows takes its service
 * container from that resolver. It then registers filters, Web API, bundles, the anti-forgery
 * claim, areas and routes. Application_BeginRequest gives each request its own activity id.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Web.Helpers;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web
{
    public class Global : HttpApplication
    {
        protected void Application_Start(Object sender, EventArgs e)
        {
            // This has to run before the DefaultInitialization call, which resolves
            // IServiceContainer through DependencyResolver.Current.
            DependencyResolver.SetResolver(new ServiceContainerDependencyResolver());

            Initialization.DefaultInitialization(DependencyResolver.Current.GetService<IServiceContainer>());

            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            GlobalConfiguration.Configure(WebApiConfig.Register);
            BundleConfig.RegisterBundles(BundleTable.Bundles);
            // Anti-forgery tokens are tied to the NameIdentifier claim of the signed-in identity.
            AntiForgeryConfig.UniqueClaimTypeIdentifier = System.Security.Claims.ClaimTypes.NameIdentifier;
            AreaRegistration.RegisterAllAreas();
            RegisterRoutes(RouteTable.Routes);
        }

        protected void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("Content/{*pathInfo}");
            routes.IgnoreRoute("favicon.ico");
            // Requests for .axd and .asmx resources stop routing here, so their own handlers
            // process them.
            routes.Add(new Route("{resource}.axd/{*pathInfo}", new StopRoutingHandler()));
            routes.Add(new Route("{service}.asmx/{*pathInfo}", new StopRoutingHandler()));

            // URLs generated from routes are written in lower case.
            routes.LowercaseUrls = true;

            // Routes are matched in the order they are added, so these fixed paths come before the
            // general Default pattern. Each route only resolves controllers in the listed
            // namespace.
            routes.MapRoute("NotFound", "NotFound", new { controller = "Home", action = "NotFound", id = UrlParameter.Optional }, new[] { "Belverel.Console.Web.Controllers.*" });
            routes.MapRoute("PermissionDenied", "PermissionDenied", new { controller = "Home", action = "PermissionDenied", id = UrlParameter.Optional }, new[] { "Belverel.Console.Web.Controllers.*" });
            routes.MapRoute("Robots", "robots.txt", new { controller = "Home", action = "Robots", id = UrlParameter.Optional }, new[] { "Belverel.Console.Web.Controllers.*" });
            routes.MapRoute("OAuth-Redirect", "redirect", new { controller = "Home", action = "OauthRedirect", id = UrlParameter.Optional }, new[] { "Belverel.Console.Web.Controllers.*" });
            routes.MapRoute("OAuth-Configuration", ".well-known/openid-configuration", new { controller = "OAuth", action = "Configuration", id = UrlParameter.Optional }, new[] { "Belverel.Console.Web.Controllers.*" });
            // An empty path maps to Home/Index, and the id segment is optional.
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional }, new[] { "Belverel.Console.Web.Controllers.*" });
        }

        protected void Application_BeginRequest()
        {
            // A fresh Guid per request lets trace output from one request be grouped together.
            Trace.CorrelationManager.ActivityId = Guid.NewGuid();
        }
    }
}
