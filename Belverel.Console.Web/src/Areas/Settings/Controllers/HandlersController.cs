/*
 * Lists the step handlers found by the discovery service, sorted by name; unlike most settings
 * pages it needs only user rights, not admin rights.
 */
using System.Linq;
using System.Web.Mvc;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Controllers;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    [UserAuthorize]
    public class HandlersController : DefaultController
    {
        public HandlersController(IServiceContainer container) : base(container)
        {
        }

        public ActionResult Index()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            var list = Container.DiscoveryService.StepHandlers.Values.OrderBy(p => p.Name);
            return View(list);
        }
    }
}
