/*
 * Lists dashboards and saves or deletes them from posted forms, with every action limited to
 * administrators. Each action sets the Settings menu tab, and both posts always end by redirecting
 * to the dashboard list.
 */
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Controllers;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System.Linq;
using System.Web.Mvc;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    [AdminAuthorize]
    public class DashboardsController : DefaultController
    {
        public DashboardsController(IServiceContainer container)
            : base(container)
        {

        }

        public ActionResult Index()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            var result = Container.DataService.DashboardListGet().Select(p => new DashboardViewModel(p));

            return View(result);
        }

        [HttpPost, ValidateAntiForgeryToken, AdminAuthorize]
        public ActionResult Edit(DashboardViewModel model)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // An invalid model is dropped without feedback, and the redirect happens either way.
            if (ModelState.IsValid)
            {
                // An ID above zero means edit: only Name, Description and DefaultView are copied
                // onto the stored entity, and an ID with no stored dashboard changes nothing. An
                // ID of zero or below adds a new dashboard.
                if (model.ID > 0)
                {
                    var existing = Container.DataService.DashboardGet(model.ID);

                    if (existing != null)
                    {
                        existing.Name = model.Name;
                        existing.Description = model.Description;
                        existing.DefaultView = model.DefaultView;

                        Container.DataService.DashboardUpdate(existing);
                    }
                }
                else
                {
                    Container.DataService.DashboardAdd(new Dashboard { Name = model.Name, Description = model.Description, DefaultView = model.DefaultView });
                }
            }

            return new RedirectResult(NavigateHelper.ToDashboards);
        }

        [HttpPost, AdminAuthorize, ValidateAntiForgeryToken]
        public ActionResult Delete(int id, bool delete)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // Nothing is deleted unless the form sends delete as true.
            if (delete)
            {
                Container.DataService.DashboardDelete(Container.DataService.DashboardGet(id));
            }

            return new RedirectResult(NavigateHelper.ToDashboards);
        }
    }
}
