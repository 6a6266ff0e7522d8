/*
 * Reports database and service-agent health as JSON over GET, reading the user and service tables
 * through the container's connection string service.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace Belverel.Console.Web.Controllers
{
    public class HealthCheckController : Controller
    {
        readonly IServiceContainer Container;

        public HealthCheckController(IServiceContainer container)
        {
            Container = container;
        }

        public async Task<ActionResult> Index()
        {
            // Success is true when the user query returns any row; an empty result still answers
            // with HTTP 200 and Success false.
            var users = await DynamicModels.UserModel(Container.ConnectionStringService).AllAsync("", "", 1);
            return new JsonResult { Data = new { Success = users.Any() }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        public async Task<ActionResult> ServicesUp(int time = 5)
        {
            var services = await DynamicModels.ServiceModel(Container.ConnectionStringService).AllAsync();

            // A service counts as running if its CheckPointAt is within the last time minutes, so
            // time=5 at 12:00 UTC needs a checkpoint after 11:55; a null checkpoint never matches.
            if (services.Any(service => ((DateTime?)service["CheckPointAt"]) > DateTime.UtcNow.AddMinutes(time * -1)))
            {
                return new JsonResult { Data = new { Success = services.Any() }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }

            // Reached when no service has a recent checkpoint, including when there are no
            // services.
            return new HttpStatusCodeResult(HttpStatusCode.ServiceUnavailable, "No Service Agents are currently running");
        }
    }
}
