/*
 * Gives authorized users a connections entry point whose only action redirects to the connection
 * library page.
 */
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System.Web.Mvc;

namespace Belverel.Console.Web.Controllers
{
    [UserAuthorizeAttribute]
    public class ConnectionsController : DefaultController
    {
        public ConnectionsController(IServiceContainer container) : base(container) { }

        /// <summary>
        /// Index has no view of its own; it sends the user to the connection library.
        /// </summary>
        public ActionResult Index()
        {
            return new RedirectResult(NavigateHelper.ToConnectionLibrary);
        }

    }
}
