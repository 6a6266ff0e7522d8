/*
 * Administers system services and the message queue. GET actions list services, paged queue
 * messages and paged failures, always 30 per page starting at page 1. POST actions act on the
 * checked message IDs or the whole queue and then redirect back to a list page. QueueHash
 * fingerprints the first queue page so a caller can tell when it changes. Adding and editing
 * services goes through GetAgentServiceTypeList, which both fills the type dropdown and turns a
 * stored type string into its display name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Controllers
{
    [UserAuthorize]
    public class ServicesController : DefaultController
    {
        public ServicesController(IServiceContainer container) : base(container)
        {

        }

        public ActionResult Index()
        {
            ViewData["MenuItem"] = TabPage.SystemServices.ToString();
            // Each service view model also gets the settings service.
            var services = Container.DataService.ServicesGetList().Select(p => new ServiceViewModel(TimeZoneManager, Container.SettingsService, p));

            return View(services);
        }

        public ActionResult Queue(int? page)
        {
            ViewData["MenuItem"] = TabPage.SystemServices.ToString();
            // A missing page defaults to 1, and the page size is fixed at 30.
            var data = Container.DataService.QueueMessageGetList(30, page.GetValueOrDefault(1));

            var model = new PagedResult<QueueMessageViewModel>
            {
                PageSize = data.PageSize,
                Total = data.Total,
                Items = data.Items.Select(q => new QueueMessageViewModel(TimeZoneManager, q)).ToList()
            };

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Queue(int? page, bool unlock, long[] queueid)
        {
            ViewData["MenuItem"] = TabPage.SystemServices.ToString();
            if (queueid != null)
            {
                foreach (var pid in queueid)
                {
                    // Nothing is changed unless unlock is true. The flag is checked per ID, so
                    // every checked message is either unlocked or left as it is.
                    if (unlock)
                    {
                        Container.DataService.QueueUnlockMessage(pid);
                    }
                }
            }
            // Redirecting after the POST sends the browser back to the queue list as a fresh GET.
            return new RedirectResult(NavigateHelper.ToQueue);
        }

        [HttpPost]
        public ActionResult QueueHash()
        {
            var sb = new StringBuilder();
            // Only the first page of 30 messages is fingerprinted.
            var data = Container.DataService.QueueMessageGetList(30, 1);
            foreach (var item in data.Items)
            {
                // Entries are concatenated with no separator between them, so the hash changes
                // whenever an ID, pop time or status on that page changes.
                sb.AppendFormat("{0}-{1}-{2}", item.ID, item.PopTime, item.Status);
            }
            // The SHA-1 value is returned as JSON for comparison with an earlier value.
            var hash = HashHelper.GetSHA1HashValue(sb.ToString());
            return new JsonResult { Data = hash };
        }

        public ActionResult Failures(int? page)
        {
            ViewData["MenuItem"] = TabPage.SystemServices.ToString();
            var data = Container.DataService.QueueFailuresGetList(30, page.GetValueOrDefault(1));

            var model = new PagedResult<QueueMessageViewModel>
            {
                PageSize = data.PageSize,
                Total = data.Total,
                Items = data.Items.Select(q => new QueueMessageViewModel(TimeZoneManager, q)).ToList()
            };

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Failures(int? page, bool delete, bool requeue, long[] queueid)
        {
            ViewData["MenuItem"] = TabPage.SystemServices.ToString();
            if (queueid != null)
            {
                foreach (var pid in queueid)
                {
                    // Requeue takes precedence when both flags are set. A message is deleted only
                    // when requeue is false and delete is true.
                    if (requeue)
                    {
                        Container.DataService.QueueReQueueMessage(pid);
                    }
                    else if (delete)
                    {
                        Container.DataService.QueueFailureDelete(pid);
                    }
                }
            }
            return new RedirectResult(NavigateHelper.ToQueueFailures);
        }

        [AdminAuthorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Reset(bool reset)
        {
            ViewData["MenuItem"] = TabPage.SystemServices.ToString();
            // The queue is reset only when reset is true, and this action is also restricted to
            // admins.
            if (reset)
            {
                Container.DataService.QueueReset();
            }
            return new RedirectResult(NavigateHelper.ToQueue);
        }

        [AdminAuthorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Add(ServiceAddViewModel model)
        {
            // If the model is invalid, nothing is saved and the user is still redirected.
            if (ModelState.IsValid)
            {
                // The options are keyed by the stored type string. An unknown model.Type throws
                // KeyNotFoundException, and a known one gives the display name saved as Name.
                var serviceTypes = GetAgentServiceTypeList().ToDictionary(k => k.Value);
                Container.DataService.ServiceAdd(new Service { AgentName = model.AgentName, Name = serviceTypes[model.Type].Text, DependencyName = model.DependencyName, Type = model.Type});
            }

            return new RedirectResult(NavigateHelper.ToSystemServices);
        }

        [AdminAuthorize]
        public ActionResult Edit(int id)
        {
            ViewData["MenuItem"] = TabPage.SystemServices.ToString();

            var item = Container.DataService.ServiceGet(id);

            if (item != null)
            {
                var model = new ServiceAddViewModel
                {
                    ID = item.ID,
                    ServiceType = GetAgentServiceTypeList(),
                    AgentName = item.AgentName,
                    Type = item.Type,
                    DependencyName = item.DependencyName
                };

                // A service that exists is returned as a partial view for editing. A missing ID
                // redirects back to the list.
                return PartialView(model);
            }

            return new RedirectResult(NavigateHelper.ToSystemServices);
        }

        [AdminAuthorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(ServiceAddViewModel model)
        {
            if (ModelState.IsValid)
            {
                var serviceTypes = GetAgentServiceTypeList().ToDictionary(k => k.Value);
                // Name is derived again from Type, so it cannot drift from the selected type.
                Container.DataService.ServiceUpdateMetadata(new Service { ID = model.ID, AgentName = model.AgentName, Name = serviceTypes[model.Type].Text, Type = model.Type, DependencyName = model.DependencyName });
            }

            return new RedirectResult(NavigateHelper.ToSystemServices);
        }


        private SelectList GetAgentServiceTypeList()
        {
            // The Value field holds the assembly-qualified type name stored as Service.Type, and
            // the Name field becomes each option's display text.
            return new SelectList(new[]
            {
                new
                {
                    Name = "Agent Service",
                    Value = "Belverel.Console.Services.AgentService, Belverel.Console.Services"
                },
                new
                {
                    Name = "Agent Maintenance Service",
                    Value = "Belverel.Console.Services.AgentMaintenanceService, Belverel.Console.Services"
                }
            }, "Value", "Name");
        }
    }
}
