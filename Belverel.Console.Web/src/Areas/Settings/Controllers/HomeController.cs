/*
 * Gives the Settings area the same actions as the main home controller by inheriting them
 * unchanged.
 */
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    public class HomeController : global::Belverel.Console.Web.Controllers.HomeController
    {
        public HomeController(IServiceContainer container) : base(container)
        {
        }
    }
}
