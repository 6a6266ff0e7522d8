using System;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web.Controllers
{
    /// <summary>
    /// Base of the console's controllers: holds the request's service container and the time-zone
    /// manager of the configured zone, and sends requests to setup while the database is not set up,
    /// or to the schema error page while its schema is not the one this version needs.
    /// </summary>
    public abstract class DefaultController : Controller
    {
        protected readonly IServiceContainer Container;

        private TimeZoneManager _timeZoneManager;

        /// <summary>
        /// Public so the model binders can read it from the controller.
        /// </summary>
        public TimeZoneManager TimeZoneManager => _timeZoneManager ?? (_timeZoneManager = new TimeZoneManager(Container.SettingsService.GetSetting<string>(SettingKey.Timezone, "UTC")));

        /// <summary>
        /// When set, a request is only run against a set-up database of the current schema version.
        /// </summary>
        protected bool DoDbSchemaVersionCheck { get; set; } = true;

        protected DefaultController(IServiceContainer container)
        {
            Container = container;
            ViewBag.AppTitle = Resources.Resources.ApplicationName;
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (DoDbSchemaVersionCheck)
            {
                if (!Container.SettingsService.IsConfigured)
                {
                    filterContext.Result = new RedirectResult(NavigateHelper.ToSetup);
                    return;
                }

                if (!string.Equals(Container.SettingsService.GetSchemaVersion(), SchemaVersion.Version))
                {
                    filterContext.Result = new RedirectResult(NavigateHelper.ToSchemaError);
                    return;
                }
            }

            base.OnActionExecuting(filterContext);
        }
    }
}
