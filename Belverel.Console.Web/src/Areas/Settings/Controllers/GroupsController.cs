/*
 * Administers project groups: the list page maps every group from the data service into a view
 * model, the edit post either updates an existing group or inserts a new one depending on the
 * posted ID, and the delete post removes one group. Both posts end with a redirect to the groups
 * list, whatever the outcome.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using Belverel.Console.Web.Controllers;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    [AdminAuthorize]
    public class GroupsController : DefaultController
    {
        public GroupsController(IServiceContainer container) : base(container)
        {
        }

        [AdminAuthorize]
        public ActionResult Index()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();
            var list = Container.DataService.ProjectGroupsListGet().Select(p => new ProjectGroupViewModel(p));
            return View(list);
        }

        [HttpPost, ValidateAntiForgeryToken]
        [AdminAuthorize]
        public ActionResult Edit(ProjectGroupViewModel model)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // An invalid model skips saving but still redirects, so no validation message reaches
            // the user.
            if (ModelState.IsValid)
            {
                // A positive ID means an existing group; if no group has that ID, nothing is saved
                // and the redirect still happens. Zero or a negative ID creates a new group.
                if (model.ID > 0)
                {
                    var entity = Container.DataService.ProjectGroupsGet(model.ID);
                    if (entity != null)
                    {
                        entity.Name = model.Name;
                        entity.Description = model.Description;
                        Container.DataService.ProjectGroupsUpdate(entity);
                    }
                }
                else
                {
                    Container.DataService.ProjectGroupsAdd(new ProjectGroup
                    {
                        Name = model.Name,
                        Description = model.Description
                    });
                }
            }

            return new RedirectResult(NavigateHelper.ToGroups);
        }

        [HttpPost, AdminAuthorize, ValidateAntiForgeryToken]
        public ActionResult Delete(int id, bool delete)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();
            if (delete)
            {
                Container.DataService.ProjectGroupsDelete(Container.DataService.ProjectGroupsGet(id));
            }

            return new RedirectResult(NavigateHelper.ToGroups);
        }
    }
}
