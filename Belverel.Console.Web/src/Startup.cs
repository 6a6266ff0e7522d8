using System;
using System.Configuration;
using Microsoft.Owin;
using Owin;
using Belverel.Console.Library;
using Belverel.Console.Web.Library.Middleware;

[assembly: OwinStartup(typeof(Belverel.Console.Web.Startup))]

namespace Belverel.Console.Web
{
    using System;
    using System.Configuration;
    using Microsoft.Owin;
    using Owin;
    using Belverel.Console.Library;
    using Belverel.Console.Web.Library.Middleware;


    public class Startup
    {
        /// <summary>
        /// When UseBasicAuth is unset, ThisOrThat supplies "True", so basic authentication is on by
        /// default.
        /// </summary>
        private static readonly string useBasicAuth = ConfigurationManager.AppSettings["UseBasicAuth"];
        private static readonly string appId = ConfigurationManager.AppSettings["AppID"];

        /// <summary>
        /// Middleware runs in registration order: IP filtering first, then basic and bearer
        /// authentication, then roles.
        /// </summary>
        public void ConfigureAuth(IAppBuilder app)
        {
            // Rename the antiforgery cookie so cookies should be unique between deployments on the same localhost.
            System.Web.Helpers.AntiForgeryConfig.CookieName = "__RVT_" + appId;

            // Set Strict ip filtering middleware.
            app.UseIPFilterMiddleware();

            // Set Basic Authentication middleware.
            if (BooleanHelper.GetBoolValue(StringHelper.ThisOrThat(useBasicAuth, true.ToString()))) app.UseBasicAuthorizeMiddleware();

            // Set Bearer Authentication middleware.
            app.UseBearerAuthorizeMiddleware();

            // Set Ouvvi Role middleware.
            app.UseOuvviRolesMiddleware();
        }

        public void Configuration(IAppBuilder app)
        {
            // SignalR is mapped after the IP filter and authentication middleware, as its branch ends the pipeline.
            ConfigureAuth(app);
            app.MapSignalR();
        }
    }
}
