/*
 * Serves the web console's project pages: the list with filters and run statistics, a single
 * project with its steps, triggers and paged run logs, start and start-with-options, create, copy,
 * edit, reorder, delete, credentials, trigger links, and small XML or JSON endpoints. Every action
 * reads and writes through the injected container's data, settings and control services and wraps
 * entities in view models built with the shared TimeZoneManager. Page actions store a SHA-1 hash
 * of the displayed state in their view model, and the Hash and StartHash endpoints recompute the
 * same hash from fresh data so the two values can be compared. Starting a project always goes
 * through ConsoleControlService and is followed by NotificationHub.WakeSleepingAgents.
 */
namespace Belverel.Console.Web.Controllers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Web.Mvc;

	using Belverel.Console.Library;
	using Belverel.Console.Library.Configuration;
	using Belverel.Console.Library.Entities;
	using Belverel.Console.Library.Interfaces;
	using Belverel.Console.Web.Hubs;
	using Belverel.Console.Web.Library;
	using Belverel.Console.Web.Library.ViewModels;

	[UserAuthorizeAttribute]
	public class ProjectsController : DefaultController
	{
		/// <summary>
		/// The container is only passed to DefaultController, which exposes it as Container to
		/// every action below.
		/// </summary>
		public ProjectsController(IServiceContainer container) : base(container)
		{
		}

		/// <summary>
		/// group and filter narrow the project list; layout, when empty, falls back to the stored
		/// ProjectsLayout setting and then to "List".
		/// </summary>
		public ActionResult Index(string group, string filter, string layout)
		{
			var context = Container.SettingsService.GetSetting<string>(SettingKey.ExecutionContext);

			// Materialised once so that the list filter, the statistics and the hash all work on
			// the same snapshot of projects.
			var projectViewModels = Container.DataService.ProjectGetList().Select(p => new ProjectViewModel(TimeZoneManager, p, context)).ToList();

			var viewModel = new ProjectsPageViewModel
			{
				LayoutOptions = new List<string>(new[]
				{
					"List", "Card"
				}),
				Projects = ProjectGetList(projectViewModels, group, filter),
				StatsView = ProjectGetStatList(projectViewModels, Container.DataService.InstanceGetLog(DateTime.Today.AddDays(-7)).Select(p => new LogInstanceViewModel(TimeZoneManager, p))),
				Hash = CalculateHash(projectViewModels),
				Groups = Container.DataService.ProjectGroupsListGet().Select(p => new ProjectGroupViewModel(p)),
				Layout = String.IsNullOrEmpty(layout) ? Container.SettingsService.GetSetting(SettingKey.ProjectsLayout, "List") : layout,
				Group = group,
				UserCanExportProjects = Container.SettingsService.GetSetting<bool>(SettingKey.UserCanExportProjects)
			};

			// These counts use the filtered Projects, so with a group selected they only count
			// that group's projects.
			viewModel.RunningCount = viewModel.Projects.Count(p => p.Status == ProjectStatus.Running);
			// A Succeeded status only counts when LastRun has a value, the same test as filter
			// "1002" in ProjectGetList.
			viewModel.SuccessCount = viewModel.Projects.Count(p => p.LastRun.HasValue && p.Status == ProjectStatus.Succeeded);
			viewModel.FailedCount = viewModel.Projects.Count(p => p.Status == ProjectStatus.Failed);
			viewModel.AbortedCount = viewModel.Projects.Count(p => p.Status == ProjectStatus.Aborted);

			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();
			ViewData["Layout"] = viewModel.Layout;

			return View(viewModel);
		}

		/// <summary>
		/// page is zero-based and selects a block of logPageSize run logs; skip is not read by this
		/// action.
		/// </summary>
		public ActionResult Open(int id = 0, int page = 0, int skip = 0)
		{
			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();

			var item = Container.DataService.ProjectGet(id);

			// A project ID that is not found sends the user back to the project list rather than
			// showing an error.
			if (item != null)
			{
				var context = Container.SettingsService.GetSetting<string>(SettingKey.ExecutionContext);
				var activeFavoriteStepHandlers = new List<StepHandlerFavoriteViewModel>();

				// Handlers are keyed by TypeName, and the favourite names are looked up against
				// that key.
				var stepHandlers = Container.DiscoveryService.StepHandlers.Values.ToDictionary(k => k.TypeName);

				ICollection<String> favoriteList = Container.DataService.StepHandlerGetFavoriteList();

				// When no favourites are stored, three default handler type names are added to the
				// collection that was returned, so the panel is never empty only because nothing
				// has been chosen yet.
				if (favoriteList.Count == 0)
				{
					favoriteList.Add("DataSyncStepHandler");
					favoriteList.Add("SqlStepHandler");
					favoriteList.Add("SmtpStepHandler");
				}

				foreach (string handler in favoriteList)
				{
					// Names with no matching discovered handler are silently skipped.
					if (stepHandlers.ContainsKey(handler))
					{
						activeFavoriteStepHandlers.Add(new StepHandlerFavoriteViewModel { DisplayName = stepHandlers[handler].DisplayName, TypeName = stepHandlers[handler].Name });
					}
				}

                // Setting read by string key with a default of 30 logs per page.
                var logPageSize = Container.SettingsService.GetSetting<int>("ProjectViewLogCount", 30);
				// The number of queued messages for this project feeds the start rule below.
				var queueCount = Container.DataService.QueuePeekMessages(item.ID).Count;
				var hasActiveService = Container.DataService.ServicesGetList().Any(s => s.Status == ServiceStatus.Running);

				var viewModel = new ProjectPageViewModel
				{
					Project = new ProjectViewModel(TimeZoneManager, item, context),
					Steps = Container.DataService.StepGetList(item.ID).OrderBy(o => o.Index).Select(p => new StepViewModel(TimeZoneManager, p)),
					Triggers = Container.DataService.TriggersGetListByProject(item.ID).Select(p => new TriggerViewModel(TimeZoneManager, p)),
					Logs = Container.DataService.InstanceGetLogByProject(item.ID, logPageSize * page, logPageSize).Select(p => new LogInstanceViewModel(TimeZoneManager, p)).ToList(),
					FavoriteStepHandlers = activeFavoriteStepHandlers.Take(10).OrderBy(p => p.DisplayName),
					FavoriteTriggers = Container.DataService.TriggerGetRecentList().Take(30).OrderBy(o => o.Name).Select(p => new TriggerViewModel(TimeZoneManager, p)),
					StartVisible = item.StartMode != ProjectStartMode.Passive,
					StartEnabled = (hasActiveService && item.Enabled && (item.StartMode == ProjectStartMode.AutoStart && queueCount == 0 || item.StartMode == ProjectStartMode.OnDemand)),
					Dashboards = new SelectList(GetDashboardOptionList(Container.DataService.DashboardListGet()), "Value", "Text"),
					ProjectList = Container.DataService.ProjectGetList().Where(p => string.Equals(p.Group, item.Group, StringComparison.OrdinalIgnoreCase)).Select(p => new ProjectViewModel(TimeZoneManager, p, null)).ToList(),
                };
						
				// Returns -1 when already on page 0, so the view can tell that no previous page
				// exists.
				viewModel.PreviousPage = page > 0 ? page - 1 : -1;
				// A short page means there is nothing further, and NextPage is set to 0; for
				// example, 30 per page with 12 logs returned on page 2 gives 0, while 30 returned
				// gives 3.
				viewModel.NextPage = viewModel.Logs.Count() < logPageSize ? 0 : page + 1;
				
				// Fetches add, update and delete totals for all displayed runs in one call, keyed
				// by instance ID.
				var summaryInstances = Container.DataService.StepStatisticsGetInstanceSummary(viewModel.Logs.Select(l => l.ID).ToArray());

				foreach (var log in viewModel.Logs)
				{
					// Runs without a summary entry, or with a null one, keep their default totals.
					if (summaryInstances.ContainsKey(log.ID))
					{
						var summary = summaryInstances[log.ID];

						if (summary != null)
						{
							log.TotalAdded = summary.TotalAdded;
							log.TotalUpdated = summary.TotalUpdated;
							log.TotalDeleted = summary.TotalDeleted;
						}
					}
				}

				// Only the first log on the current page enters the hash, through CalculateHash's
				// FirstOrDefault.
				viewModel.Hash = CalculateHash(viewModel.Project, viewModel.Steps, viewModel.Logs);

				return View(viewModel);
			}

			return new RedirectResult(NavigateHelper.ToProjects);
		}

		/// <summary>
		/// start picks the form button: 1 starts the project now, 2 goes to the start-options page,
		/// and any other value just reloads the project page.
		/// </summary>
		[HttpPost]
		public ActionResult Open(int id = 0, int start = 0)
		{
			if (start == 1)
			{
				var project = Container.DataService.ProjectGet(id);
				var queueCount = Container.DataService.QueuePeekMessages(project.ID).Count;

				// Same start-mode and queue rule as StartEnabled in the GET action.
				if (project.StartMode == ProjectStartMode.AutoStart && queueCount == 0 || project.StartMode == ProjectStartMode.OnDemand)
				{
					Container.ConsoleControlService.StartProject(project);
					// Agents are woken right after the start request is queued.
					NotificationHub.WakeSleepingAgents(Container.ConsoleControlService, null, Container.InstanceId);
				}
			}

			if (start == 2)
			{
				return new RedirectResult(NavigateHelper.ToProjectStartOptions(id));
			}

			return new RedirectResult(NavigateHelper.ToProject(id));
		}

		[AdminAuthorizeAttribute]
		[ActionName("Start-Config")]
		public ActionResult StartConfig(int id = 0)
		{
			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();

			var project = Container.DataService.ProjectGet(id);

			if (project != null)
			{
				var context = Container.SettingsService.GetSetting<string>(SettingKey.ExecutionContext);
				var queueCount = Container.DataService.QueuePeekMessages(project.ID).Count;
				var hasActiveService = Container.DataService.ServicesGetList().Any(s => s.Status == ServiceStatus.Running);

				var viewModel = new ProjectStartConfigPageViewModel
				{
					Project = new ProjectViewModel(TimeZoneManager, project, context),
					Steps = Container.DataService.StepGetList(project.ID).OrderBy(o => o.Index).Select(p => new ProjectStartStepViewModel(TimeZoneManager, p)).ToList(),
					Logs = Container.DataService.InstanceGetLogByProject(project.ID, 0, 10).Select(p => new LogInstanceViewModel(TimeZoneManager, p)).ToList(),
					StartVisible = project.StartMode != ProjectStartMode.Passive,
					StartEnabled = (hasActiveService && project.Enabled && (project.StartMode == ProjectStartMode.AutoStart && queueCount == 0 || project.StartMode == ProjectStartMode.OnDemand)),
				};

				// Every step starts out checked, so by default the whole project runs.
				foreach (var step in viewModel.Steps)
				{
					step.ExecuteStep = true;
				}

				// This overload has no logs, so its value matches StartHash rather than Hash.
				viewModel.Hash = CalculateHash(viewModel.Project, viewModel.Steps);

				var summaryInstances = Container.DataService.StepStatisticsGetInstanceSummary(viewModel.Logs.Select(l => l.ID).ToArray());

				foreach (var log in viewModel.Logs)
				{
					if (summaryInstances.ContainsKey(log.ID))
					{
						var summary = summaryInstances[log.ID];

						if (summary != null)
						{
							log.TotalAdded = summary.TotalAdded;
							log.TotalUpdated = summary.TotalUpdated;
							log.TotalDeleted = summary.TotalDeleted;
						}
					}
				}

				return View("StartConfig", viewModel);
			}

			return new RedirectResult(NavigateHelper.ToProjects);
		}

		[HttpPost]
		[AdminAuthorizeAttribute]
		[ActionName("Start-Config")]
		public ActionResult StartConfig(int id, ProjectStartConfigPageViewModel model, int start)
		{
			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();

			var project = Container.DataService.ProjectGet(id);

			if (project != null)
			{
				var context = Container.SettingsService.GetSetting<string>(SettingKey.ExecutionContext);
				var queueCount = Container.DataService.QueuePeekMessages(project.ID).Count;
				var hasActiveService = Container.DataService.ServicesGetList().Any(s => s.Status == ServiceStatus.Running);

				var viewModel = new ProjectStartConfigPageViewModel
				{
					Project = new ProjectViewModel(TimeZoneManager, project, context),
					Steps = Container.DataService.StepGetList(project.ID).OrderBy(o => o.Index).Select(p => new ProjectStartStepViewModel(TimeZoneManager, p)).ToList(),
					Logs = Container.DataService.InstanceGetLogByProject(project.ID, 0, 10).Select(p => new LogInstanceViewModel(TimeZoneManager, p)).ToList(),
				};

				foreach (var step in model.Steps)
				{
					var item = viewModel.Steps.FirstOrDefault(p => p.ID == step.ID);

					if (item != null)
					{
						item.ExecuteStep = step.ExecuteStep;
					}
				}

				viewModel.Hash = CalculateHash(viewModel.Project, viewModel.Steps);
				// The execution context typed by the user is carried back into the re-rendered
				// page.
				viewModel.Context = model.Context;

				var summaryInstances = Container.DataService.StepStatisticsGetInstanceSummary(viewModel.Logs.Select(l => l.ID).ToArray());

				foreach (var log in viewModel.Logs)
				{
					if (summaryInstances.ContainsKey(log.ID))
					{
						var summary = summaryInstances[log.ID];

						if (summary != null)
						{
							log.TotalAdded = summary.TotalAdded;
							log.TotalUpdated = summary.TotalUpdated;
							log.TotalDeleted = summary.TotalDeleted;
						}
					}
				}

				if (start == 1)
				{
					if (project.StartMode == ProjectStartMode.AutoStart && queueCount == 0 || project.StartMode == ProjectStartMode.OnDemand)
					{
						// IDs of steps that are enabled but were unchecked are collected and
						// passed to StartProject; disabled steps are not in this list.
						var stepIDs = viewModel.Steps.Where(p => p.Enabled && !p.ExecuteStep).Select(p => p.ID).ToArray();
						var time = DateTime.UtcNow;

						// The 0L and the "B/" prefix followed by the project ID are fixed
						// arguments of this StartProject overload; the start time is taken in UTC.
						Container.ConsoleControlService.StartProject(project, model.Context, 0L, String.Format("B/{0}", project.ID), time, stepIDs);

						NotificationHub.WakeSleepingAgents(Container.ConsoleControlService, null, Container.InstanceId);
					}
				}

				viewModel.StartVisible = project.StartMode != ProjectStartMode.Passive;
				// After a post with start == 1 the button is disabled, because of the trailing
				// start == 0 test, even when the rule would allow another start.
				viewModel.StartEnabled = (hasActiveService && project.Enabled && (project.StartMode == ProjectStartMode.AutoStart && queueCount == 0 || project.StartMode == ProjectStartMode.OnDemand)) && start == 0;

				return View("StartConfig", viewModel);
			}

			return new RedirectResult(NavigateHelper.ToProjects);
		}

		[AdminAuthorizeAttribute]
		public ActionResult Add(string group)
		{
			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();

			var viewModel = new NewProjectPageViewModel
			{
				Project = ProjectViewModel.NewProject(TimeZoneManager),
				GroupList = new SelectList(GetProjectGroupOptionList(Container.DataService.ProjectGroupsListGet()), "Value", "Text"),
				DashboardList = new SelectList(GetDashboardOptionList(Container.DataService.DashboardListGet()), "Value", "Text"),
			};

			viewModel.Project.Group = group;

			return View(viewModel);
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[AdminAuthorizeAttribute]
		public ActionResult Add(NewProjectPageViewModel model)
		{
			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();

			if (ModelState.IsValid)
			{
				// The project is built only from the posted view model; creator and creation time
				// are set on the server.
				var project = model.Project.ToProject();

				project.CreatedBy = HttpContextHelper.UserName;
				project.Created = TimeZoneManager.UtcNow;

				Container.DataService.ProjectAdd(project);

				// ProjectAdd is expected to fill project.ID, which the redirect uses.
				return Redirect(NavigateHelper.ToProject(project.ID));
			}

			// Select lists are not posted back, so they are rebuilt before the form is shown again
			// with its validation errors.
			model.GroupList = new SelectList(GetProjectGroupOptionList(Container.DataService.ProjectGroupsListGet()), "Value", "Text");
			model.DashboardList = new SelectList(GetDashboardOptionList(Container.DataService.DashboardListGet()), "Value", "Text");

			return View(model);
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[AdminAuthorizeAttribute]
		public ActionResult Copy(CopyProjectPageViewModel model)
		{
			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();

			if (ModelState.IsValid)
			{
				var copyFromProject = Container.DataService.ProjectGet(model.CopyFromProjectID);

				if (copyFromProject != null)
				{
					// Copies the source project's settings, credentials and content under the new
					// name, but resets Status to Idle and records the current user and time as
					// creator.
					var newProject = new Project
					{
						Name = model.Name,
						Group = copyFromProject.Group,
						Credentials = copyFromProject.Credentials,
						Status = ProjectStatus.Idle,
						ExecutionContext = copyFromProject.ExecutionContext,
						Content1 = copyFromProject.Content1,
						Content2 = copyFromProject.Content2,
						StartMode = copyFromProject.StartMode,
						Enabled = copyFromProject.Enabled,
						Dashboard = copyFromProject.Dashboard,
						CreatedBy = HttpContextHelper.UserName,
						Created = TimeZoneManager.UtcNow
					};

					// The new project is saved first so that its ID exists before the steps that
					// point to it are added.
					Container.DataService.ProjectAdd(newProject);

					foreach (var step in Container.DataService.StepGetList(copyFromProject.ID))
					{
						// Each listed step is reloaded by ID and its fields are copied onto a new
						// step for the new project, keeping Index so the order is preserved.
						var copyStep = Container.DataService.StepGet(step.ID);

						Container.DataService.StepAdd(new ProjectStep
						{
							ProjectID = newProject.ID,
							Index = copyStep.Index,
							Name = copyStep.Name,
							RetryCount = copyStep.RetryCount,
							RunCondition = copyStep.RunCondition,
							SaveQueueFailure = copyStep.SaveQueueFailure,
							DependencyName = copyStep.DependencyName,
							Type = copyStep.Type,
							Enabled = copyStep.Enabled,
							ConfigurationData = copyStep.ConfigurationData,
							Content1 = copyStep.Content1,
							Content2 = copyStep.Content2,
							CreatedBy = HttpContextHelper.UserName,
							Created = TimeZoneManager.UtcNow
						});
					}

					return Redirect(NavigateHelper.ToProject(newProject.ID));
				}
			}

			// Reached when the model is invalid or the source project no longer exists.
			throw new ApplicationException();
		}

		[AdminAuthorizeAttribute]
		public ActionResult Edit(int id)
		{
			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();

			var item = Container.DataService.ProjectGet(id);

			if (item != null)
			{
				var context = Container.SettingsService.GetSetting<string>(SettingKey.ExecutionContext);

				// Same page model as Open, but with group and dashboard select lists for editing
				// and no logs.
				var viewModel = new ProjectPageViewModel
				{
					Project = new ProjectViewModel(TimeZoneManager, item, context),
					Steps = Container.DataService.StepGetList(item.ID).OrderBy(o => o.Index).Select(p => new StepViewModel(TimeZoneManager, p)),
					Triggers = Container.DataService.TriggersGetListByProject(item.ID).Select(p => new TriggerViewModel(TimeZoneManager, p)),
					GroupList = new SelectList(GetProjectGroupOptionList(Container.DataService.ProjectGroupsListGet()), "Value", "Text"),
					Dashboards = new SelectList(GetDashboardOptionList(Container.DataService.DashboardListGet()), "Value", "Text"),
				};

				return View(viewModel);
			}

			return new RedirectResult(NavigateHelper.ToProjects);
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[AdminAuthorizeAttribute]
		public ActionResult Edit(ProjectPageViewModel model)
		{
			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();

			if (ModelState.IsValid)
			{
				// The project is reloaded and only the editable metadata fields are overwritten
				// before ProjectUpdateMetaData saves them.
				var item = Container.DataService.ProjectGet(model.Project.ID);

				if (item != null)
				{
					item.Name = model.Project.Name;
					item.Group = model.Project.Group;
					item.StartMode = model.Project.StartMode;
					item.Content1 = model.Project.Content1;
					item.UpdatedBy = HttpContextHelper.UserName;
					item.Updated = TimeZoneManager.UtcNow;
					item.Enabled = model.Project.Enabled;
					item.Dashboard = model.Project.DashboardID;

					Container.DataService.ProjectUpdateMetaData(item);

					return Redirect(NavigateHelper.ToProject(item.ID));
				}
			}

			// Reached on an invalid model or a missing project; the posted values are shown again
			// with freshly loaded steps and triggers.
			var viewModel = new ProjectPageViewModel
			{
				Project = model.Project,
				Steps = Container.DataService.StepGetList(model.Project.ID).OrderBy(o => o.Index).Select(p => new StepViewModel(TimeZoneManager, p)),
				Triggers = Container.DataService.TriggersGetListByProject(model.Project.ID).Select(p => new TriggerViewModel(TimeZoneManager, p)),
				GroupList = new SelectList(GetProjectGroupOptionList(Container.DataService.ProjectGroupsListGet()), "Value", "Text"),
				Dashboards = new SelectList(GetDashboardOptionList(Container.DataService.DashboardListGet()), "Value", "Text"),
			};

			return View(viewModel);
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[AdminAuthorizeAttribute]
		public ActionResult EditProp(int projectid, bool enable, bool delete, int[] enableid, int[] deleteid, int step, int index)
		{
			if (enable)
			{
				// No checked boxes arrives as null, and treating it as empty disables every step
				// of the project.
				if (enableid == null)
				{
					enableid = new int[] { };
				}

				foreach (var item in Container.DataService.StepGetList(projectid))
				{
					// Only steps whose flag actually changes are written.
					if (item.Enabled != enableid.Contains(item.ID))
					{
						item.Enabled = enableid.Contains(item.ID);

						Container.DataService.StepUpdateMetaData(item);
					}
				}
			}
			else if (delete)
			{
				if (deleteid != null)
				{
					var project = Container.DataService.ProjectGet(projectid);

					if (project != null)
					{
						var steps = new List<StepViewModel>();

						foreach (var id in deleteid)
						{
							var item = Container.DataService.StepGet(id);

							// Steps from another project, or IDs that no longer exist, are dropped
							// from the confirmation list.
							if (item != null && item.ProjectID == projectid)
							{
								steps.Add(new StepViewModel(TimeZoneManager, item));
							}
						}

						// With nothing left to confirm, control falls through to the redirect back
						// to the edit page.
						if (steps.Any())
						{
							var viewModel = new DeleteStepsViewModel
							{
								Project = new ProjectViewModel(TimeZoneManager, project, null),
								Steps = steps
							};

							return View("DeleteSteps", viewModel);
						}
					}
				}
			}
			else
			{
				var item = Container.DataService.StepGet(step);

				// index is one-based as posted, so index 3 moves the step to position 2; values of
				// 0 or less are ignored.
				if (item != null && item.ProjectID == projectid && index > 0)
				{
					Container.DataService.StepMoveTo(item, index - 1);
				}
			}

			return new RedirectResult(NavigateHelper.ToEditProject(projectid));
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[AdminAuthorizeAttribute]
		public ActionResult DeleteSteps(int projectid, int[] stepid)
		{
			if (stepid != null)
			{
				foreach (var id in stepid)
				{
					var item = Container.DataService.StepGet(id);

					if (item != null && item.ProjectID == projectid)
					{
						Container.DataService.StepDelete(item);
					}
				}
			}

			return new RedirectResult(NavigateHelper.ToEditProject(projectid));
		}

		[AdminAuthorizeAttribute]
		public ActionResult Manage()
		{
			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();

			var context = Container.SettingsService.GetSetting<string>(SettingKey.ExecutionContext);

			// Ordered by the stored Index, the same order that ProjectMoveTo changes.
			var projects = Container.DataService.ProjectGetList().OrderBy(o => o.Index).Select(p => new ProjectViewModel(TimeZoneManager, p, context));

			return View(projects);
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[AdminAuthorizeAttribute]
		public ActionResult Manage(int project, int index)
		{
			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();

			var item = Container.DataService.ProjectGet(project);

			// As in EditProp, index is one-based and converted to zero-based; values of 0 or less
			// do nothing.
			if (item != null && index > 0)
			{
				Container.DataService.ProjectMoveTo(item, index - 1);
			}

			return new RedirectResult(NavigateHelper.ToProjectsManage);
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[AdminAuthorizeAttribute]
		public ActionResult Delete(ProjectViewModel model)
		{
			ViewData["MenuItem"] = TabPage.ProjectsTab.ToString();

			if (ModelState.IsValid)
			{
				// Deletes by the posted ID; the view model is only checked for validity.
				Container.DataService.ProjectDelete(model.ID);

				return Redirect(NavigateHelper.ToProjects);
			}

			throw new ApplicationException();
		}

		[AdminAuthorizeAttribute]
		public ActionResult Context(int id)
		{
			var item = Container.DataService.ProjectGet(id);

			if (item != null)
			{
				// Shows the stored user name and domain; the password is not put into the view
				// model.
				var credentials = ProjectCredentialHelper.GetCredentials(item.Credentials);

				var viewModel = new ProjectCredentialViewModel
				{
					ProjectID = item.ID,
					Name = item.Name,
					UserName = credentials.UserName,
					Domain = credentials.Domain
				};

				return View(viewModel);
			}

			return new RedirectResult(NavigateHelper.ToProjects);
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[AdminAuthorizeAttribute]
		public ActionResult Context(ProjectCredentialViewModel model, bool delete)
		{
			var item = Container.DataService.ProjectGet(model.ProjectID);

			if (item != null)
			{
				// Deleting clears the stored credentials without checking ModelState, so an empty
				// form can still remove them.
				if (delete)
				{
					item.Credentials = null;

					Container.DataService.ProjectUpdateMetaData(item);

					return new RedirectResult(NavigateHelper.ToProject(model.ProjectID));
				}

				if (ModelState.IsValid)
				{
					// The credential, including the password, is turned into the stored form by
					// ProjectCredentialHelper with the SecurityService before it is saved.
					item.Credentials = ProjectCredentialHelper.GetCredentialXml(Container.SecurityService, new ProjectCredential
					{
						UserName = model.UserName,
						Domain = model.Domain,
						Password = model.Password
					});

					Container.DataService.ProjectUpdateMetaData(item);

					return new RedirectResult(NavigateHelper.ToProject(model.ProjectID));
				}
			}

			return View(model);
		}

		[HttpGet]
		public ActionResult Query(long id)
		{
			var item = Container.DataService.InstanceGet(id);

			if (item != null)
			{
				var sb = new StringBuilder();

				// Status appears twice, as the enum's number and its name; a null EndTime is
				// written as an empty attribute.
				sb.AppendFormat(@"<Results ID=""{0}"" ProjectID=""{1}"" StatusID=""{2}"" Status=""{3}"" StartTime=""{4:yyyy-MM-dd HH:mm:ss.fff}"" EndTime=""{5:yyyy-MM-dd HH:mm:ss.fff}"">", item.ID, item.ProjectID, (int)item.Result, item.Result, item.StartTime, item.EndTime);

				if (item.StartTime.HasValue)
				{
					// Statistics are looked up by the run's start time and project and then
					// narrowed to this instance ID; a run with no start time has no step results.
					foreach (var result in Container.DataService.StepStatisticsGetList(item.StartTime.Value, item.ProjectID))
					{
						if (result.InstanceID == id)
						{
							// Only the step name is escaped for XML, since it is the one free-text
							// value.
							sb.AppendFormat(@"<Result ID=""{0}"" StepID=""{1}"" StepName=""{2}"" StatusID=""{3}"" Status=""{4}"" StartTime=""{5:yyyy-MM-dd HH:mm:ss.fff}"" EndTime=""{6:yyyy-MM-dd HH:mm:ss.fff}""/>", result.ID, result.StepID, System.Security.SecurityElement.Escape(result.StepName), (int)result.Result, result.Result, result.StartTime, result.EndTime);
						}
					}
				}

				sb.Append(@"</Results>");

				return new XmlResult(sb);
			}
			else
			{
				return new HttpNotFoundResult();
			}
		}

		[HttpGet]
		[UserAuthorizeAttribute]
		public ActionResult Start(string id, string context)
		{
			Project project;

			if (int.TryParse(id, out var result))
			{
				project = Container.DataService.ProjectGet(result);
			}
			else
			{
				project = Container.DataService.ProjectGet(id);
			}

			if (project != null)
			{
				var instance = Container.ConsoleControlService.StartProject(project, context);

				NotificationHub.WakeSleepingAgents(Container.ConsoleControlService, null, Container.InstanceId);

				// The instance number is returned as given, and an instance of 0 is reported as
				// "NOT_OK".
				return new XmlResult("result", new { id = project.ID, instance, result = instance != 0L ? "OK" : "NOT_OK" });
			}
			else
			{
				return new HttpNotFoundResult();
			}
		}

		[AdminAuthorizeAttribute]
		public ActionResult AddTrigger(int id, int triggerid)
		{
			var project = Container.DataService.ProjectGet(id);
			var trigger = Container.DataService.TriggerGet(triggerid);

			// Both project and trigger must exist; otherwise the user is sent to the project list.
			if (project != null && trigger != null)
			{
				Container.DataService.ProjectTriggerAdd(project.ID, trigger.ID, HttpContextHelper.UserName, DateTime.UtcNow);

				return new RedirectResult(NavigateHelper.ToProject(id));
			}

			return new RedirectResult(NavigateHelper.ToProjects);
		}

		[AdminAuthorizeAttribute]
		public ActionResult DeleteTrigger(int id, int triggerid)
		{
			var project = Container.DataService.ProjectGet(id);
			var trigger = Container.DataService.TriggerGet(triggerid);

			// Removes only the link between the project and the trigger, not the trigger itself.
			if (project != null && trigger != null)
			{
				Container.DataService.ProjectTriggerDelete(project.ID, trigger.ID);

				return new RedirectResult(NavigateHelper.ToProject(id));
			}

			return new RedirectResult(NavigateHelper.ToProjects);
		}

		[AdminAuthorizeAttribute]
		public ActionResult SelectTrigger(int id)
		{
			var project = Container.DataService.ProjectGet(id);

			var triggers = Container.DataService.TriggerGetList();

			var viewModel = new TriggerSelectViewModel
			{
				Project = new ProjectViewModel(TimeZoneManager, project, null),
				Triggers = triggers.Select(t => new TriggerViewModel(TimeZoneManager, t))
			};

			return View(viewModel);
		}

		[AdminAuthorizeAttribute]
		public ActionResult Api(int id)
		{
			var project = Container.DataService.ProjectGet(id);

			var viewModel = new ProjectViewModel(TimeZoneManager, project, null);

			return View(viewModel);
		}

		[HttpPost]
		public ActionResult Hash(int? id)
		{
			if (id != null)
			{
				var project = Container.DataService.ProjectGet(id.Value);

				if (project != null)
				{
					// Steps are not ordered here; their order is whatever StepGetList returns.
					var steps = Container.DataService.StepGetList(project.ID).Select(p => new StepViewModel(TimeZoneManager, p));
                    // Only one log is read, because only the first log's ID enters the hash.
                    var logs = Container.DataService.InstanceGetLogByProject(project.ID, 0, 1).Select(p => new LogInstanceViewModel(TimeZoneManager, p));

					return new JsonResult
					{
						Data = CalculateHash(new ProjectViewModel(TimeZoneManager, project, null), steps, logs)
                    };
				}
			}
			else
			{
				// Without an id, the hash covers all projects, matching the Index page.
				var projects = Container.DataService.ProjectGetList().Select(p => new ProjectViewModel(TimeZoneManager, p, null));

				return new JsonResult { Data = CalculateHash(projects) };					
			}
			// Reached only when an id was given but no project has it.
			return new HttpStatusCodeResult(System.Net.HttpStatusCode.NotFound);
		}

		[HttpPost]
		public ActionResult StartHash(int? id)
		{
			if (id != null)
			{
				var project = Container.DataService.ProjectGet(id.Value);

				if (project != null)
				{
					// Mirrors StartConfig's hash, which also has no log part.
					var steps = Container.DataService.StepGetList(project.ID).Select(p => new ProjectStartStepViewModel(TimeZoneManager, p));

					return new JsonResult
					{
						Data = CalculateHash(new ProjectViewModel(TimeZoneManager, project, null), steps)
					};
				}
			}

			return new HttpStatusCodeResult(System.Net.HttpStatusCode.NotFound);
		}

		/// <summary>
		/// Builds one string of ID, status, last run and last successful run per project, for
		/// example "5-Running--" for project 5 that has never run, and returns its SHA-1 value; any
		/// change to these fields, or to the list order, changes the result.
		/// </summary>
		private static string CalculateHash(IEnumerable<ProjectViewModel> projects)
		{
			string Hash = string.Empty;

			foreach (var project in projects)
			{
				Hash += string.Format("{0}-{1}-{2}-{3}", project.ID, project.Status, project.LastRun, project.LastSuccessfulRun);
			}

			return HashHelper.GetSHA1HashValue(Hash);
		}

		/// <summary>
		/// The count of running servers is part of the value, so the hash also changes when a
		/// server starts or stops even if the project does not.
		/// </summary>
		private string CalculateHash(ProjectViewModel project, IEnumerable<StepViewModel> step, IEnumerable<LogInstanceViewModel> log)
		{
			string Hash = string.Empty;

			Hash += string.Format("{0}{1}{2}{3}", project.Name, project.Status, project.LastInstanceID, Container.DataService.ServicesGetRunningServers().Count);

			if (log != null)
			{
				// A null or empty log adds the ID of no run at all, which formats as an empty
				// string.
				Hash += string.Format("{0}", log.FirstOrDefault()?.ID);
			}

			foreach (var item in step)
			{
				Hash += string.Format("{0}{1}{2}{3}{4}{5}", item.Index, item.Name, item.Status, item.RunCondition, item.LastRun, item.LastSuccessfulRun);
			}

			return HashHelper.GetSHA1HashValue(Hash);
		}

		private string CalculateHash(ProjectViewModel project, IEnumerable<ProjectStartStepViewModel> step)
		{
			string Hash = string.Empty;

			Hash += string.Format("{0}{1}{2}{3}", project.Name, project.Status, project.LastInstanceID, Container.DataService.ServicesGetRunningServers().Count);

			foreach (var item in step)
			{
				Hash += string.Format("{0}{1}{2}{3}{4}{5}", item.Index, item.Name, item.Status, item.RunCondition, item.LastRun, item.LastSuccessfulRun);
			}

			return HashHelper.GetSHA1HashValue(Hash);
		}

		/// <summary>
		/// With neither group nor filter set, the full list is returned unchanged; otherwise the
		/// list is first narrowed by group and then by the numeric filter code.
		/// </summary>
		private static IEnumerable<ProjectViewModel> ProjectGetList(IEnumerable<ProjectViewModel> projects, string group, string filter)
		{
			var filteredList = new List<ProjectViewModel>();

			if (String.IsNullOrEmpty(filter) && String.IsNullOrEmpty(group))
			{
				return projects;
			}

			var _projects = ProjectGetList(projects, group);

			foreach (var p in _projects)
			{
				// Each code keeps projects that pass one status test; with no filter or an unknown
				// code, the default case keeps the group's projects, so a null group with an
				// unknown code returns an empty list.
				switch (filter)
				{
					case "1000":
						if (p.Status == ProjectStatus.Running)
						{
							filteredList.Add(p);
						}
						break;
					case "1001":
						if (p.Status == ProjectStatus.Failed)
						{
							filteredList.Add(p);
						}
						break;
					case "1002":
						if (p.LastRun.HasValue && p.Status == ProjectStatus.Succeeded)
						{
							filteredList.Add(p);
						}
						break;
					case "1003":
						if (p.Status == ProjectStatus.Aborted)
						{
							filteredList.Add(p);
						}
						break;
					case "1004":
						if (p.LastRun.HasValue)
						{
							// DateTime.Today is local midnight, so only projects whose LastRun is
							// on or after the start of today are kept.
							if (p.LastRun.Value >= DateTime.Today.Date)
							{
								filteredList.Add(p);
							}
						}
						break;
					default:
						if (group != null && group.Equals(p.Group, StringComparison.OrdinalIgnoreCase))
						{
							filteredList.Add(p);
						}
						break;
				};
			}

			return filteredList;
		}

		/// <summary>
		/// The group match is case-insensitive, and an empty group keeps all projects.
		/// </summary>
		private static IEnumerable<ProjectViewModel> ProjectGetList(IEnumerable<ProjectViewModel> projects, string group)
		{
			if (String.IsNullOrEmpty(group))
			{
				return projects;
			}

			return projects.Where(project => group.Equals(project.Group, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// For each project, builds a comma-separated series of "success:failure" duration pairs in
		/// seconds from its run logs, oldest first, for a chart.
		/// </summary>
		private static IDictionary<int, string> ProjectGetStatList(IEnumerable<ProjectViewModel> projects, IEnumerable<LogInstanceViewModel> logInstance)
		{
			Dictionary<int, string> stats = new Dictionary<int, string>();

			foreach (var project in projects)
			{
				// Failed, Inconclusive and Aborted runs put their duration on the right, for
				// example "42:0"; every other result puts it on the left, for example "0:42". The
				// $"{0}" part interpolates the literal 0.
				var log = logInstance.Where(l => l.ProjectID == project.ID).OrderBy(o => o.StartTime).Select(l => (l.Result != LogInstanceResult.Failed) && (l.Result != LogInstanceResult.Inconclusive) && (l.Result != LogInstanceResult.Aborted) ? $"{0}:{l.DurationTimeSpan.TotalSeconds}" : $"{l.DurationTimeSpan.TotalSeconds}:{0}").ToList();
				// Only the newest 12 runs are kept, so 14 runs skip the first 2, and a "0:0" point
				// is always placed first; Dictionary.Add throws if two projects share an ID.
				stats.Add(project.ID, "0:0," + string.Join(",", log.Skip(log.Count > 12 ? log.Count - 12 : 0).Take(12)));
			}

			return stats;
		}

		private static IEnumerable<SelectListItem> GetProjectGroupOptionList(IEnumerable<ProjectGroup> items)
		{
			var result = items.Select(p => new SelectListItem { Text = p.Name, Value = p.Name }).ToList();

			// The "[All]" entry has a null value, so choosing it posts no group.
			result.Insert(0, new SelectListItem { Text = "[All]", Value = null });

			return result;
		}

		private static IEnumerable<SelectListItem> GetDashboardOptionList(IEnumerable<Dashboard> items)
		{
			var result = items.Select(p => new SelectListItem { Text = p.Name, Value = p.ID.ToString() }).ToList();

			// "[None]" has a null value, so a project can be saved without a dashboard.
			result.Insert(0, new SelectListItem { Text = "[None]", Value = null });

			return result;
		}
	}
}
