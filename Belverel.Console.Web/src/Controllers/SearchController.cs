/*
 * Runs a free-text search for an authorized user and renders the matches together with the full
 * project list.
 */
using System.Web.Mvc;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Controllers
{
    
    public class SearchController : DefaultController
    {
        public SearchController(IServiceContainer container) : base(container)
        {

        }
        [UserAuthorize]
        public ActionResult Index(string search)
        {
            // The raw query text goes into a SearchTerm, which is also echoed back through
            // SearchTermViewModel.
            var searchTerm = new SearchTerm { Text = search };
            var result = Container.DataService.Search(searchTerm);
            // The full project list goes to the view model together with the matches.
            var projects = Container.DataService.ProjectGetList();
            var model = new SearchResultViewModel(TimeZoneManager, new SearchTermViewModel(searchTerm), projects, result);
            return View(model);
        }
    }
}
