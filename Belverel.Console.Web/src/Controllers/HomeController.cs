using System;
using System.Linq;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Controllers
{
    /// <summary>
    /// The site root and its fixed pages: home, not found, permission denied, robots.txt, the OAuth
    /// redirect target and the sign-in and schema error pages.
    /// </summary>
    public class HomeController : DefaultController
    {
        public HomeController(IServiceContainer container) : base(container)
        {
        }

        /// <summary>
        /// The home page is the first dashboard, or the project list when there is none.
        /// </summary>
        [UserAuthorize]
        public ActionResult Index()
        {
            var dashboard = Container.DataService.DashboardListGet().FirstOrDefault();

            return new RedirectResult(dashboard != null ? NavigateHelper.ToDashboard(dashboard.ID) : NavigateHelper.ToProjects);
        }

        /// <summary>
        /// Editing home means editing the dashboards.
        /// </summary>
        [AdminAuthorize]
        public ActionResult Edit()
        {
            return new RedirectResult(NavigateHelper.ToDashboards);
        }

        public ActionResult NotFound()
        {
            Response.StatusCode = 404;
            Response.TrySkipIisCustomErrors = true;
            return View();
        }

        public ActionResult PermissionDenied()
        {
            Response.StatusCode = 403;
            Response.TrySkipIisCustomErrors = true;
            return View();
        }

        public ActionResult Robots()
        {
            return Content("User-agent: *\nDisallow: /", "text/plain");
        }

        /// <summary>
        /// The redirect URL given to OAuth providers: a connection's state goes back to its edit page,
        /// any other to the sign-in completion.
        /// </summary>
        public ActionResult OauthRedirect(string state)
        {
            var query = Request.Url.Query.TrimStart('?');

            if (state != null && state.StartsWith("Connection_", StringComparison.Ordinal))
            {
                return new RedirectResult(NavigateHelper.ToConnectionOAuthComplete(state.Substring("Connection_".Length), query));
            }

            return new RedirectResult(NavigateHelper.ToOAuthComplete(query));
        }

        public ActionResult AuthenticationError()
        {
            return View();
        }

        public ActionResult SchemaError()
        {
            return View(new SchemaErrorViewModel
            {
                CurrentSchemaLevel = Container.SettingsService.GetSchemaVersion(),
                RequiredSchemaLevel = SchemaVersion.Version
            });
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The fixed pages show without a set-up database.
            DoDbSchemaVersionCheck = filterContext.ActionDescriptor.ActionName == nameof(Index) || filterContext.ActionDescriptor.ActionName == nameof(Edit);

            base.OnActionExecuting(filterContext);
        }
    }
}
