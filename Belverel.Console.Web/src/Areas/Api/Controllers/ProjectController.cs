/*
 * Lets API users start a project, found by numeric ID or by a non-numeric key, and query an
 * instance's result along with per-step statistics. Both Start overloads resolve the project the
 * same way, accept only enabled projects, queue them through ConsoleControlService and wake
 * sleeping agents; the GET form takes its context as a parameter, while the POST form uses the raw
 * request body as context. Callers see OK, ALREADY_QUEUED or NOT_OK in Status, and NOT_OK is still
 * sent with HTTP 200. The FromUri binder makes the POST form take its id from route values only.
 */
using System;
using System.IO;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Helpers;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Hubs;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web.Areas.Api.Controllers
{
	/// <summary>
	/// The class has no authorization attribute; each action carries UserApiAuthorize itself.
	/// </summary>
	public class ProjectController : Controller
	{
		private readonly IServiceContainer Container;

		public ProjectController(IServiceContainer container)
		{
			this.Container = container;
		}

		[UserApiAuthorize]
		public JsonResult Start(string id, string context)
		{
			var idInt = 0;

			// An id that parses as an int, such as "42", uses the integer lookup; any other text,
			// such as "nightly", uses the string lookup.
			var project = int.TryParse(id, out idInt) ? this.Container.DataService.ProjectGet(idInt) : this.Container.DataService.ProjectGet(id);

			if (project != null && project.Enabled)
			{
				var instanceid = this.Container.ConsoleControlService.StartProject(project, context);
				// StartProject returning 0 is reported as ALREADY_QUEUED; any other value is
				// reported as OK.
				var result = instanceid == 0 ? "ALREADY_QUEUED" : "OK";
				// Agents are woken even when nothing new was queued.
				NotificationHub.WakeSleepingAgents(Container.ConsoleControlService, null, Container.InstanceId);

				// Successfully started the project, return the existing jobid or the newly queued instance id.
				return new JsonResult()
				{
					Data = new
					{
						Category = "Start",
						ProjectID = project.ID,
						InstanceID = instanceid,
						Status = result
					},
					JsonRequestBehavior = JsonRequestBehavior.AllowGet
				};
			}

			// Reached when no project matched or the project is disabled; the response carries
			// only the status and no project details.
			return new JsonResult()
			{
				Data = new
				{
					Status = "NOT_OK",
				},
				JsonRequestBehavior = JsonRequestBehavior.AllowGet
			};
		}

		[UserApiAuthorize]
		[HttpPost]
		public JsonResult Start([ModelBinder(typeof (FromUri))] string id)
		{
			var idInt = 0;
			var project = int.TryParse(id, out idInt) ? Container.DataService.ProjectGet(idInt) : this.Container.DataService.ProjectGet(id);

			if (project != null && project.Enabled)
			{
				using (var s = this.Request.InputStream)
				{
					// The stream is rewound because it may already have been read, and the whole
					// body, whatever its format, becomes the context string.
					s.Seek(0, System.IO.SeekOrigin.Begin);
					using (var sr = new StreamReader(s))
					{
						var body = sr.ReadToEnd();

						var instanceid = this.Container.ConsoleControlService.StartProject(project, body);
                        var result = instanceid == 0 ? "ALREADY_QUEUED" : "OK";
                        NotificationHub.WakeSleepingAgents(Container.ConsoleControlService, null, Container.InstanceId);

                        // Successfully started the project, return the existing jobid or the newly queued instance id.
                        return new JsonResult()
						{
							Data = new
							{
								Category = "Start",
								ProjectID = project.ID,
								InstanceID = instanceid,
								Status = result
							}
						};
					}
				}
			}

			return new JsonResult()
			{
				Data = new
				{
					Status = "NOT_OK",
				}
			};
		}

		[UserApiAuthorize]
		public JsonResult Query(string id)
		{
			long instanceId = 0;

			// An id that is not a long, or an instance that is not found, falls through to NOT_OK.
			if (long.TryParse(id, out instanceId))
			{
				var instance = this.Container.DataService.InstanceGet(instanceId);

				if (instance != null)
				{
                    var steps = new System.Collections.Generic.List<object>();

                    // Step statistics are fetched for the project from the instance's start time
                    // onward and then kept only where they belong to this instance; an instance
                    // with no start time reports an empty Steps list.
                    if (instance.StartTime.HasValue)
                    {
                        var stepStats = Container.DataService.StepStatisticsGetList(instance.StartTime.Value, instance.ProjectID);
                        foreach (var stepStat in stepStats)
                        {
                            if (stepStat.InstanceID == instanceId)
                            {
                                steps.Add(new
                                {
                                    ID = stepStat.ID,
                                    StepID = stepStat.StepID,
                                    StepName = stepStat.StepName,
                                    Result = (int)stepStat.Result,
                                    ResultText = stepStat.Result.ToString(),
                                    StartTime = DateTimeHelper.ISODateString(stepStat.StartTime),
                                    EndTime = DateTimeHelper.ISODateString(stepStat.EndTime)
                                });
                            }
                        }
                    }

					// Result is sent both as its integer value and, in Status, as its name.
					return new JsonResult()
					{
						Data = new
						{
							Category = "Query",
							ProjectID = instance.ProjectID,
							InstanceID = instanceId,
							Result = (int)instance.Result,
							Status = instance.Result.ToString(),
							StartTime = DateTimeHelper.ISODateString(instance.StartTime),
							EndTime = DateTimeHelper.ISODateString(instance.EndTime),                            
                            Steps = steps
						},
						JsonRequestBehavior = JsonRequestBehavior.AllowGet
					};
				}
			}

			return new JsonResult()
			{
				Data = new
				{
					Status = "NOT_OK",
				},
				JsonRequestBehavior = JsonRequestBehavior.AllowGet
			};
		}
	}

	/// <summary>
	/// Returns the raw route value stored under the bound parameter's name, or null when the route
	/// has no such value; no conversion is applied.
	/// </summary>
	internal class FromUri : IModelBinder
	{
		/// <summary>
		/// The binding context's model name selects the route-data key, so for Start's parameter
		/// the key is "id".
		/// </summary>
		public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
		{
			return controllerContext.RequestContext.RouteData.Values[bindingContext.ModelName];
		}
	}
}
