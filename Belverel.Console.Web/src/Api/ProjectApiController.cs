/*
 * Exposes JSON endpoints that start a project run and report on a run's progress. A project is
 * looked up either by its numeric ID or by the raw id text, and only an enabled project is handed
 * to the console control service. That service returns an instance number, where zero is reported
 * as already queued. Query then uses that instance number to load the run and the step statistics
 * that belong to it. Every failed lookup ends in the same reply: status NOT_OK.
 */
using System;

using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Handlers;
using Belverel.Console.Library.Entities;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;


namespace Belverel.Console.Web.Api
{
    [Route("api/projects/{action}/{id}/{context?}")]
    public class ProjectApiController : Controller
    {
        private readonly IServiceContainer Container;

         public ProjectApiController(IServiceContainer container)
        {
            this.Container = container;
        }


        [UserApiAuthorize]
        public JsonResult Start(string id, string context)
        {
            int projectId = 0;

            // Text that parses as an int is looked up by number; anything else, such as "nightly",
            // goes to the string overload of ProjectGet.
            Project project = Int32.TryParse(id, out projectId) ? Container.DataService.ProjectGet(projectId) : Container.DataService.ProjectGet(id);

            if (project != null && project.Enabled)
            {
                var instance = Container.ConsoleControlService.StartProject(project, context);

                // A zero instance from StartProject is reported as ALREADY_QUEUED. Any other value
                // is returned as the new instanceId.
                var status = instance == 0 ? "ALREADY_QUEUED" : "OK";

                // AllowGet is needed because this overload answers GET requests; without it MVC
                // refuses to return JSON to a GET.
                return new JsonResult() { Data = new { action = "Start", id = project.ID, instanceId = instance, status = status }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }

            return new JsonResult() { Data = new { status = "NOT_OK" }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }


        [UserApiAuthorize]
        [HttpPost]
        public JsonResult Start([ModelBinder(typeof(FromUri))]string id)
        {
            int projectId = 0;

            Project project = Int32.TryParse(id, out projectId) ? Container.DataService.ProjectGet(projectId) : Container.DataService.ProjectGet(id);

            if (project != null && project.Enabled)
            {
                using (var s = Request.InputStream)
                {
                    // The body is rewound in case an earlier pipeline stage has already read the
                    // stream; otherwise ReadToEnd could return an empty string.
                    s.Seek(0, SeekOrigin.Begin);

                    using (var streamReader = new StreamReader(s))
                    {
                        var instance = Container.ConsoleControlService.StartProject(project, streamReader.ReadToEnd());

                        var status = instance == 0 ? "ALREADY_QUEUED" : "OK";

                        return new JsonResult() { Data = new { action = "Start", id = project.ID, instanceId = instance, status = status } };
                    }
                }
            }

            return new JsonResult() { Data = new { status = "NOT_OK" } };
        }


        [UserApiAuthorize]
        public JsonResult Query(string id)
        {
            long instanceId = 0;

            // The id here is a run instance number, not a project ID, so it is parsed as a long.
            if (Int64.TryParse(id, out instanceId))
            {
                var instance = Container.DataService.InstanceGet(instanceId);

                if (instance != null)
                {
                    var steps = new List<object>();

                    if (instance.StartTime.HasValue)
                    {
                        // Statistics are fetched for the whole project from the run's start time
                        // onward. The loop below keeps only rows whose InstanceID matches, because
                        // other runs of the same project can appear in that list.
                        var stepStatistic = Container.DataService.StepStatisticsGetList(instance.StartTime.Value, instance.ProjectID);

                        foreach (var s in stepStatistic)
                        {
                            if (s.InstanceID == instanceId)
                            {
                                steps.Add(new { id = s.ID, stepId = s.StepID, stepName = s.StepName, result = (int)s.Result, resultText = s.Result.ToString(), startTime = DateTimeHelper.ISODateString(s.StartTime), endTime = DateTimeHelper.ISODateString(s.EndTime) });
                            }
                        }
                    }

                    return new JsonResult() { Data = new { action = "Query", id = instance.ProjectID, instanceId = instanceId, result = (int)instance.Result, resultText = instance.Result.ToString(), startTime = DateTimeHelper.ISODateString(instance.StartTime), endTime = DateTimeHelper.ISODateString(instance.EndTime), steps = steps }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }
            }

            return new JsonResult() { Data = new { status = "NOT_OK" }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }
    }

    /// <summary>
    /// Binds a parameter straight from the route values by its model name, ignoring query string
    /// and body. A missing route key yields null.
    /// </summary>
    internal class FromUri : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext,
          ModelBindingContext bindingContext)
        {
            return controllerContext.RequestContext.RouteData.Values[bindingContext.ModelName];
        }
    }
}
