/*
 * Serves the MVC pages for viewing, adding, editing, copying, deleting, versioning and exporting
 * project steps. Each action loads a step or project through Container.DataService and builds a
 * view model. The designer pages also build a dynamic layout from the handler's data object, which
 * is found by resolving the step's stored Type name. On posts that save a step,
 * StepGetConfigurationData binds the posted form and uploaded files onto that data object, records
 * required-field errors in ModelState, and asks the handler's TransformMessage for the
 * configuration string to store. Edits and restores write the step's prior state to history before
 * overwriting it. GetStepLayout copies control errors into ModelState only on POST requests.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Factories;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Xml;

namespace Belverel.Console.Web.Controllers
{
    /// <summary>
    /// UserAuthorize covers every action in the controller. Add, Copy, Edit, Delete, Config and the
    /// restoring Version post also carry AdminAuthorize.
    /// </summary>
    [UserAuthorize]
    public class StepsController : DefaultController
    {
        /// <summary>
        /// Hands the service container to DefaultController; the actions reach data, settings,
        /// discovery, logging and security services through its Container property.
        /// </summary>
        public StepsController(IServiceContainer container) : base(container)
        { 
        }

        /// <summary>
        /// Read-only step page with links to the neighbouring steps of the same project. An unknown
        /// step or project redirects to the projects list rather than returning 404.
        /// </summary>
        public ActionResult Open(int id = 0)
        {
            // Marks the Projects tab as the selected menu item for the layout; the page-rendering
            // actions here set the same value.
            ViewData["MenuItem"] = TabPage.Projects.ToString();
            var selectedStep = Container.DataService.StepGet(id);

            if (selectedStep != null)
            {
                var projectConfiguration = Container.DataService.ProjectGet(selectedStep.ProjectID);

                if (projectConfiguration != null)
                {
                    var model = new StepPageViewModel
                    {
                        Project = new ProjectViewModel(TimeZoneManager, projectConfiguration),
                        Step = new StepViewModel(TimeZoneManager, selectedStep),
                        StepList = Container.DataService.StepGetList(selectedStep.ProjectID).Select(p => new StepViewModel(TimeZoneManager, p)).ToList() // List Properties are in the json export
                    };

                    // Loads the project's steps a second time, sorted by Index, so the previous
                    // and next links follow Index order whatever order StepList came back in.
                    var result = Container.DataService.StepGetList(projectConfiguration.ID).OrderBy(p => p.Index).ToList();

                    // Finds the current step in the sorted list. For example, with IDs ordered [7,
                    // 3, 9] and current step 3, PreviousStep becomes 7 and NextStep becomes 9. The
                    // first step gets no PreviousStep and the last step gets no NextStep.
                    for (int i = 0; i < result.Count; i++)
                    {
                        if (result[i].ID == model.Step.ID)
                        {
                            if (i > 0)
                                model.PreviousStep = result[i - 1].ID;

                            // Stops at the last step so result[i + 1] is never read past the end;
                            // NextStep then stays unset.
                            if (i >= result.Count - 1)
                                break;

                            model.NextStep = result[i + 1].ID;
                            break;
                        }
                    }

                    // Offers retry counts 0 to 5.
                    model.RetryCountList = GetRetryListOptions();

                    // Dependency names come from the data service and are shown as a plain list of
                    // values.
                    model.DependencyList = new SelectList(Container.DataService.ServiceGetDependencyList());

                    // EditMode false gives the read-only layout. Control errors from it reach
                    // ModelState only if this request is a POST.
                    model.StepLayout = GetStepLayout(model.Step, GetLayoutOptions(false));
                    return View(model);
                }
            }

            // Sends a missing step or project back to the projects list.
            return Redirect(NavigateHelper.ToProjects);
        }

        /// <summary>
        /// Lists the discovered step handlers, sorted by display name, so the user can choose which
        /// kind of step to add to project id. An unknown project returns 404.
        /// </summary>
        public ActionResult Select(int id)
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();
            var project = Container.DataService.ProjectGet(id);

            if (project != null)
            {
                var model = new StepSelectViewModel
                {
                    Project = new ProjectViewModel(TimeZoneManager, project),
                    StepHandlers = Container.DiscoveryService.StepHandlers.Values.OrderBy(p => p.DisplayName)
                };

                return View(model);
            }

            return new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Lists a step's saved versions newest first, by descending Version. A missing step or its
        /// project returns 404.
        /// </summary>
        public ActionResult History(int id)
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();
            var step = Container.DataService.StepGet(id);

            if (step != null)
            {
                var project = Container.DataService.ProjectGet(step.ProjectID);

                if (project != null)
                {
                    var model = new StepHistoryViewModel
                    {
                        ID = step.ID,
                        Name = step.Name,
                        ProjectID = step.ProjectID,
                        ProjectName = project.Name,
                        HistoryItems = Container.DataService.StepHistoryGetList(step.ID).OrderByDescending(o => o.Version).Select(p => new StepHistoryItemViewModel(TimeZoneManager, p)).ToList(),
                    };

                    return View(model);
                }
            }

            return new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Shows one history entry next to the current step and project. The entry is looked up by
        /// its own record ID, passed in as version.
        /// </summary>
        public ActionResult Version(int id, int version)
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();
            var stepHistoryItem = Container.DataService.StepHistoryGet(version);

            if (stepHistoryItem != null)
            {
                var project = Container.DataService.ProjectGet(stepHistoryItem.ProjectID);
                var step = Container.DataService.StepGet(stepHistoryItem.StepID);

                var model = new StepVersionViewModel(
                    TimeZoneManager,
                    new StepHistoryItemViewModel(TimeZoneManager, stepHistoryItem),
                    new ProjectViewModel(TimeZoneManager, project),
                    new StepViewModel(TimeZoneManager, step));

                // Builds the read-only layout from model.Step as StepVersionViewModel set it up,
                // using EditMode false.
                model.StepLayout = GetStepLayout(model.Step, GetLayoutOptions(false));

                // Orders every history entry of the same step by ascending Version. Entries are
                // matched by Version, but the neighbour links hold history record IDs, because
                // this action's version parameter is a record ID. Example: versions 1, 2, 3 with
                // IDs 40, 41, 42; viewing version 2 gives PreviousVersion 40 and NextVersion 42.
                var result = Container.DataService.StepHistoryGetList(stepHistoryItem.StepID).OrderBy(p => p.Version).ToList();

                for (int i = 0; i < result.Count; i++)
                {
                    if (result[i].Version == model.Item.Version)
                    {
                        if (i > 0)
                            model.PreviousVersion = result[i - 1].ID;

                        if (i >= result.Count - 1)
                            break;

                        model.NextVersion = result[i + 1].ID;
                        break;
                    }
                }

                return View(model);
            }

            return new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Restores a history entry onto the live step when restore is true. Otherwise it redirects
        /// back to the same version page and changes nothing.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        public ActionResult Version(int projectid, int stepid, int versionid, bool restore)
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();
            if (restore)
            {
                // Loads the live step first. Its current state is saved to history before the
                // restore, so the content being replaced can itself be restored later.
                var existingStep = Container.DataService.StepGet(stepid);

                //Add Existing To Version History
                Container.DataService.StepHistoryAdd(new ProjectStepHistory
                {
                    ProjectID = existingStep.ProjectID,
                    StepID = existingStep.ID,
                    Index = existingStep.Index,
                    Name = existingStep.Name,
                    Content1 = existingStep.Content1,
                    Content2 = existingStep.Content2,
                    Type = existingStep.Type,
                    RunCondition = existingStep.RunCondition,
                    ConfigurationData = existingStep.ConfigurationData,
                    DependencyName = existingStep.DependencyName,
                    RetryCount = existingStep.RetryCount,
                    SaveQueueFailure = existingStep.SaveQueueFailure,
                    Enabled = existingStep.Enabled,
                    Created = existingStep.Updated ?? existingStep.Created,
                    CreatedBy = existingStep.UpdatedBy ?? existingStep.CreatedBy,
                    Updated = TimeZoneManager.UtcNow,
                    UpdatedBy = HttpContextHelper.UserName
                });

                // versionid is a history record ID, the same key the GET Version action and its
                // previous and next links use.
                var stepHistory = Container.DataService.StepHistoryGet(versionid);

                // Content fields come from the history entry. The live step's Index and the posted
                // project and step IDs are kept, so the step keeps its place in the project.
                var step = new ProjectStep
                {
                    ProjectID = projectid,
                    ID = stepid,
                    Index = existingStep.Index,
                    Name = stepHistory.Name,
                    Content1 = stepHistory.Content1,
                    Content2 = stepHistory.Content2,
                    Type = stepHistory.Type,
                    RunCondition = stepHistory.RunCondition,
                    ConfigurationData = stepHistory.ConfigurationData,
                    DependencyName = stepHistory.DependencyName,
                    RetryCount = stepHistory.RetryCount,
                    SaveQueueFailure = stepHistory.SaveQueueFailure,
                    Enabled = stepHistory.Enabled,
                    UpdatedBy = HttpContextHelper.UserName,
                    Updated = TimeZoneManager.UtcNow
                };

                // Writes the restored fields over the stored step, then reindexes the project's
                // steps.
                Container.DataService.StepUpdateMetaData(step);
                Container.DataService.StepsReindex(projectid);
                // The log entry names the restored entry's Version number, not its record ID.
                Container.LogService.LogEvent(0, existingStep.ProjectID, existingStep.ID, LogSeverity.Information, "System Modified", string.Format("Step Version({0}) Restored.", stepHistory.Version));

                return new RedirectResult(NavigateHelper.ToStep(stepid));
            }

            return new RedirectResult(NavigateHelper.ToStepVersion(stepid, versionid));
        }

        /// <summary>
        /// Returns one designer property of a step's configuration data as raw text/html. The name
        /// must be a designer field of the data type; otherwise, or when the step is missing, the
        /// action returns 404.
        /// </summary>
        public ActionResult Property(int id, string name)
        {
            var step = Container.DataService.StepGet(id);

            if (step != null)
            {
                // Resolves the handler's .NET type from the assembly-qualified name stored on the
                // step.
                var handlerType = Type.GetType(step.Type); // TypeName
                var handler = StepHandlerFactory.GetHandler(Container, step.Type);
                // GetProperty flags make the InvokeMember call below read a public instance
                // property.
                var property = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty;
                // Builds the handler's data object from the stored ConfigurationData; every
                // designer path in this controller goes through this same helper.
                var stepData = DesignerHelper.GetDataTypeInstance(handlerType, handler, step.ConfigurationData);
                var stepDataType = stepData.GetType();

                var fields = DesignerHelper.GetDesignerFields(stepData.GetType());
                // Checks the name against the designer-field dictionary so that only
                // designer-marked properties can be read through reflection here.
                if (fields.ContainsKey(name))
                {
                    // Because of the as-string cast, a property that is not a string yields null
                    // content.
                    var value = stepDataType.InvokeMember(name, property, null, stepData, null) as string;
                    return new ContentResult { ContentType = "text/html", Content = value };
                }
            }

            return new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Delete the Step Passed in the Posted Step Object.
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        public ActionResult Delete(StepViewModel step)
        {
            // Turns the posted view model back into a step and deletes it, then returns to the
            // project page using the posted ProjectID.
            Container.DataService.StepDelete(step.ToStep());
            return new RedirectResult(NavigateHelper.ToProject(step.ProjectID));
        }

        /// <summary>
        /// Downloads a step's stored ConfigurationData unchanged as a file. When version is given,
        /// the content comes from that history record ID instead of the live step.
        /// </summary>
        public ActionResult Download(int id, int? version)
        {
            // Either Project Read Or Admin, Allow Read If Setting Allows it.
            if (!Container.SettingsService.GetSetting<bool>(SettingKey.AllowExportStep))
            {
                // When the AllowExportStep setting is off, the request has to pass the admin
                // permission check before any data is read.
                HttpContextHelper.AssertAdminPermissionCheck();
            }

            // A history entry is turned into a step so both sources share the code below.
            var step = version.HasValue ? Container.DataService.StepHistoryGet(version.Value).ToStep() : Container.DataService.StepGet(id);

            if (step != null)
            {
                // new UTF8Encoding() emits no byte order mark, so the file starts with the
                // configuration text. Flushing and seeking back to 0 lets FileStreamResult stream
                // from the start.
                MemoryStream memoryStream = new MemoryStream();
                StreamWriter writer = new StreamWriter(memoryStream, new UTF8Encoding());
                writer.Write(step.ConfigurationData);
                writer.Flush();
                memoryStream.Seek(0, SeekOrigin.Begin);

                // Data-sync steps get the .dsprj extension and their own content type. Every other
                // type downloads as text/xml named after the step.
                if (step.Type == "Belverel.Console.Handlers.DataSyncStepHandler, Belverel.Console.Handlers")
                {
                    return new FileStreamResult(memoryStream, "application/x-belverel.datasync.dsprj") { FileDownloadName = string.Format("{0}.dsprj", step.Name) };
                }
                
                return new FileStreamResult(memoryStream, "text/xml") { FileDownloadName = string.Format("{0}.xml", step.Name) };
            }

            return new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Downloads the document part of a step's configuration. If the root element is Command,
        /// only its first child is written; otherwise the whole document is written. The download
        /// type comes from the data object's first upload or adapter designer field.
        /// </summary>
        public ActionResult DownloadDocument(int id, int? version)
        {
            // Either Project Read Or Admin, Allow Read If Setting Allows it.
            if (!Container.SettingsService.GetSetting<bool>(SettingKey.AllowExportStep))
            {
                HttpContextHelper.AssertAdminPermissionCheck();
            }

            var step = version.HasValue ? Container.DataService.StepHistoryGet(version.Value).ToStep() : Container.DataService.StepGet(id);

            if (step != null)
            {
                MemoryStream memoryStream = new MemoryStream();

                // Indented formatting makes the downloaded document readable; the writer is
                // flushed and the stream rewound after writing.
                XmlTextWriter writer = new XmlTextWriter(memoryStream, new UTF8Encoding()) { Formatting = Formatting.Indented };

                // A null XmlResolver stops LoadXml from fetching external resources such as DTDs.
                var document = new XmlDocument { XmlResolver = null };
                document.LoadXml(step.ConfigurationData);
                // Selecting Command from the document node matches only a root element with that
                // name.
                var commandElement = document.SelectSingleNode("Command");
                if (commandElement != null)
                {
                    // Writes only the first child node of Command, for example the script or query
                    // it wraps, without the Command wrapper.
                    commandElement.FirstChild.WriteTo(writer);
                }
                else
                {
                    document.WriteTo(writer);
                }

                // Flushes the XML writer into the memory stream and rewinds it before it is handed
                // to FileStreamResult.
                writer.Flush();
                memoryStream.Seek(0, SeekOrigin.Begin);

                // Get The Handler Type
                var stepType = Type.GetType(step.Type);

                // Extract Extention From The Dynamic Code Block Field
                var handler = StepHandlerFactory.GetHandler(Container, step.Type);
                // Rebuilds the data object only to look at its designer fields; the file body was
                // already written from the XML.
                var stepData = DesignerHelper.GetDataTypeInstance(stepType, handler, step.ConfigurationData);
                // Takes the first designer field that is a SQL adapter, an XML adapter or a file
                // read. Its ContentType and Extension set the download; for example, a step named
                // Load with an Extension of sql would download as Load.sql.
                var dynamicCodeBlock = DesignerHelper.GetDesignerFields(stepData.GetType()).Values.FirstOrDefault(f => f.ControlType == DesignerControlType.SqlDataTypeAdapter || f.ControlType == DesignerControlType.XmlDataTypeAdapter || f.ControlType == DesignerControlType.FileRead);

                if (dynamicCodeBlock != null)
                {
                    // Serves the stream under the field's own content type and extension instead
                    // of XML.
                    return new FileStreamResult(memoryStream, dynamicCodeBlock.ContentType) { FileDownloadName = string.Format("{0}.{1}", step.Name, dynamicCodeBlock.Extension) };
                }

                // Default To XML Step Data
                return new FileStreamResult(memoryStream, "text/xml") { FileDownloadName = string.Format("{0}.xml", step.Name) };
            }

            return new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Prepares the edit form for a new step of the handler chosen on the Select page. handler
        /// is the key into DiscoveryService.StepHandlers. An unknown project or key returns 404.
        /// </summary>
        [AdminAuthorize]
        public ActionResult Add(int id, string handler)
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();
            var project = Container.DataService.ProjectGet(id);

            if (project != null)
            {
                if (Container.DiscoveryService.StepHandlers.ContainsKey(handler))
                {
                    // The new step starts from the handler's TypeName, runs sequentially, is
                    // enabled and uses the configured default retry count. It has no ID and no
                    // ConfigurationData yet, so the layout starts from an empty data object.
                    ProjectStep newStep = new ProjectStep
                    {
                        ProjectID = project.ID,
                        Type = Container.DiscoveryService.StepHandlers[handler].TypeName,
                        RunCondition = RunCondition.Sequential,
                        RetryCount = Container.SettingsService.GetSetting<int>(SettingKey.DefaultRetryCount),
                        Enabled = true
                    };

                    var model = new StepPageViewModel
                    {
                        Project = new ProjectViewModel(TimeZoneManager, project),
                        Step = new StepViewModel(TimeZoneManager, newStep),
                        StepList = Container.DataService.StepGetList(newStep.ProjectID).Select(p => new StepViewModel(TimeZoneManager, p)).ToList(), // List Properties are in the json export
                        ProjectList = new SelectList(Container.DataService.ProjectGetList(), "ID", "Name"),
                        RetryCountList = GetRetryListOptions(),
                        DependencyList = new SelectList(Container.DataService.ServiceGetDependencyList())
                    };

                    // EditMode true gives form controls instead of the read-only view.
                    model.StepLayout = GetStepLayout(model.Step, GetLayoutOptions(true));
                    // Adds the settings and token lists used for building configuration strings.
                    model.StringBuilder = GetStringBuilderModel();

                    // Adding and editing share the Edit view.
                    return View("Edit", model);
                }
            }

            return new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Creates a step from the posted form. ValidateInput(false) lets script or XML fields pass
        /// request validation. The handler's designer fields are bound and transformed by
        /// StepGetConfigurationData.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        [ValidateInput(false)]
        public ActionResult Add(StepPageViewModel model)
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();
            // The project is looked up from the posted model; its ID is copied onto the new step
            // below.
            var project = Container.DataService.ProjectGet(model.Step.ProjectID);

            // For data-sync steps whose model failed validation, the name is taken from the first
            // uploaded file with a file name. For example, Orders.dsprj gives Orders. The
            // Step.Name error is then removed, but other errors stay.
            if (!ModelState.IsValid && model.Step.Type.Equals("Belverel.Console.Handlers.DataSyncStepHandler, Belverel.Console.Handlers"))
            {
                foreach (string filename in Request.Files.Keys)
                {
                    HttpPostedFileBase file = Request.Files[filename] as HttpPostedFileBase;
                    // Skips file inputs posted without a file and stops at the first one that has
                    // a name.
                    if (!string.IsNullOrEmpty(file.FileName))
                    {
                        model.Step.Name = Path.GetFileNameWithoutExtension(file.FileName);
                        ModelState.Remove("Step.Name");
                        break;
                    }
                }
            }

            // Builds the new step from posted values. DependencyName goes through
            // GetDependencyName, so [Any] is stored as null.
            var step = new ProjectStep
            {
                ProjectID = project.ID,
                Type = model.Step.Type,
                Name = model.Step.Name,
                RunCondition = model.Step.RunCondition,
                DependencyName = GetDependencyName(model.Step.DependencyName),
                SaveQueueFailure = model.Step.SaveQueueFailure,
                RetryCount = model.Step.RetryCount,
                Enabled = model.Step.Enabled,
                Content1 = model.Step.Content1,
                CreatedBy = HttpContextHelper.UserName,
                Created = TimeZoneManager.UtcNow
            };

            // Passes null as the current configuration, so a type with no handler is stored with
            // null configuration. Otherwise the posted designer fields and files are bound,
            // checked into ModelState and transformed.
            step.ConfigurationData = StepGetConfigurationData(step, null);

            // Checked after StepGetConfigurationData, because that call adds binding and
            // required-field errors to ModelState.
            if (ModelState.IsValid)
            {
                // The log entry and the redirect read step.ID after StepAdd has stored the step.
                Container.DataService.StepAdd(step);
                Container.LogService.LogEvent(0, step.ProjectID, step.ID, LogSeverity.Information, "System Modified", string.Format("Created By: {0}", HttpContextHelper.UserName));
                return new RedirectResult(NavigateHelper.ToStep(step.ID));
            }

            // On failure the form is rebuilt from the step just built, so the user sees the
            // submitted values and the transformed configuration.
            model.Project = new ProjectViewModel(TimeZoneManager, project);
            model.Step = new StepViewModel(TimeZoneManager, step);
            model.StepList = Container.DataService.StepGetList(step.ProjectID).Select(p => new StepViewModel(TimeZoneManager, p)).ToList(); // List Properties are in the json export
            model.ProjectList = new SelectList(Container.DataService.ProjectGetList(), "ID", "Name");
            model.RetryCountList = GetRetryListOptions();
            model.DependencyList = new SelectList(Container.DataService.ServiceGetDependencyList());

            // Rebuilding the layout during this POST also copies each control's own errors into
            // ModelState.
            model.StepLayout = GetStepLayout(model.Step, GetLayoutOptions(true));
            model.StringBuilder = GetStringBuilderModel();

            return View("Edit", model);
        }

        /// <summary>
        /// Creates a new step in the same project with the posted name. The type, run settings,
        /// description and configuration string are copied from the source step as stored.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        public ActionResult Copy(StepViewModel model)
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();
            if (ModelState.IsValid)
            {
                // model.ID names the source step; the copy gets its own ID from StepAdd.
                var existingConfiguration = Container.DataService.StepGet(model.ID);
                if (existingConfiguration != null)
                {
                    var step = new ProjectStep();

                    step.ProjectID = existingConfiguration.ProjectID;
                    step.Type = existingConfiguration.Type;
                    step.Name = model.Name;
                    step.RunCondition = existingConfiguration.RunCondition;
                    step.SaveQueueFailure = existingConfiguration.SaveQueueFailure;
                    step.RetryCount = existingConfiguration.RetryCount;
                    step.Enabled = existingConfiguration.Enabled;
                    step.Content1 = existingConfiguration.Content1;
                    step.CreatedBy = HttpContextHelper.UserName;
                    step.Created = TimeZoneManager.UtcNow;
                    step.ConfigurationData = existingConfiguration.ConfigurationData;

                    Container.DataService.StepAdd(step);
                    Container.LogService.LogEvent(0, step.ProjectID, step.ID, LogSeverity.Information, "System Modified", string.Format("Created By: {0}", HttpContextHelper.UserName));
                    return new RedirectResult(NavigateHelper.ToStep(step.ID));
                }
            }

            // Reached when the posted model is invalid or the source step is missing; both end in
            // an ApplicationException instead of a page.
            throw new ApplicationException();
        }

        /// <summary>
        /// Loads the edit form for an existing step. It includes the project list for moving the
        /// step and the settings and token lists for building configuration strings.
        /// </summary>
        [AdminAuthorize]
        public ActionResult Edit(int id)
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();
            var selectedStep = Container.DataService.StepGet(id);

            if (selectedStep != null)
            {
                var projectConfiguration = Container.DataService.ProjectGet(selectedStep.ProjectID);

                if (projectConfiguration != null)
                {
                    var model = new StepPageViewModel
                    {
                        Project = new ProjectViewModel(TimeZoneManager, projectConfiguration),
                        Step = new StepViewModel(TimeZoneManager, selectedStep),
                        StepList = Container.DataService.StepGetList(selectedStep.ProjectID).Select(p => new StepViewModel(TimeZoneManager, p)).ToList(), // List Properties are in the json export
                        ProjectList = new SelectList(Container.DataService.ProjectGetList(), "ID", "Name"),
                        RetryCountList = GetRetryListOptions(),
                        DependencyList = new SelectList(Container.DataService.ServiceGetDependencyList())
                    };

                    // Edit mode layout. On a GET it adds no ModelState errors.
                    model.StepLayout = GetStepLayout(model.Step, GetLayoutOptions(true));
                    model.StringBuilder = GetStringBuilderModel();

                    return View(model);
                }
            }

            return new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Saves posted changes to an existing step. The step moves to another project if ProjectID
        /// changed. The previous state goes to history only when HasChanges finds a difference.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        [ValidateInput(false)]
        public ActionResult Edit(StepPageViewModel model)
        {
            ViewData["MenuItem"] = TabPage.Projects.ToString();
            // This project comes from the posted model and may be the move target rather than the
            // step's current project.
            var project = Container.DataService.ProjectGet(model.Step.ProjectID);
            var step = Container.DataService.StepGet(model.Step.ID);

            // Copy Data From The Posted Model To The Configuration
            step.Name = model.Step.Name;
            // ProjectID is not copied from the form, so step.ProjectID still holds the stored
            // project when it is compared with the posted one below.
            step.RunCondition = model.Step.RunCondition;
            step.SaveQueueFailure = model.Step.SaveQueueFailure;
            step.RetryCount = model.Step.RetryCount;
            step.Enabled = model.Step.Enabled;
            step.Content1 = model.Step.Content1;
            step.DependencyName = GetDependencyName(model.Step.DependencyName);
            step.UpdatedBy = HttpContextHelper.UserName;
            step.Updated = TimeZoneManager.UtcNow;
            // Passes the stored configuration, so it is kept when no handler can be created for
            // the type. Otherwise the posted fields are bound over the data object built from it.
            step.ConfigurationData = StepGetConfigurationData(step, step.ConfigurationData);

            if (ModelState.IsValid)
            {
                // A changed project is applied through StepMoveToProject before the metadata
                // update.
                if (step.ProjectID != model.Step.ProjectID)
                {
                    Container.DataService.StepMoveToProject(step, model.Step.ProjectID);
                }

                // Reloads the stored step after any move and compares it with the edited in-memory
                // step. HasChanges decides whether the old state is written to history.
                var existingStep = Container.DataService.StepGet(step.ID);

                if (ProjectStep.HasChanges(step, existingStep))
                {
                    Container.DataService.StepHistoryAdd(new ProjectStepHistory
                    {
                        ProjectID = existingStep.ProjectID,
                        StepID = existingStep.ID,
                        Index = existingStep.Index,
                        Name = existingStep.Name,
                        Content1 = existingStep.Content1,
                        Content2 = existingStep.Content2,
                        Type = existingStep.Type,
                        RunCondition = existingStep.RunCondition,
                        ConfigurationData = existingStep.ConfigurationData,
                        DependencyName = existingStep.DependencyName,
                        RetryCount = existingStep.RetryCount,
                        SaveQueueFailure = existingStep.SaveQueueFailure,
                        Enabled = existingStep.Enabled,
                        Created = existingStep.Updated ?? existingStep.Created,
                        CreatedBy = existingStep.UpdatedBy ?? existingStep.CreatedBy,
                        Updated = TimeZoneManager.UtcNow,
                        UpdatedBy = HttpContextHelper.UserName
                    });
                    
                }

                // Writes the edited fields whether or not a history entry was added.
                Container.DataService.StepUpdateMetaData(step);
                Container.LogService.LogEvent(0, step.ProjectID, step.ID, LogSeverity.Information, "System Modified", string.Format("Modified By: {0}", HttpContextHelper.UserName));
                return new RedirectResult(NavigateHelper.ToStep(step.ID));
            }

            // On failure the form is rebuilt from the edited step so the posted values and errors
            // are shown again.
            model.Project = new ProjectViewModel(TimeZoneManager, project);
            model.Step = new StepViewModel(TimeZoneManager, step);
            model.StepList = Container.DataService.StepGetList(step.ProjectID).Select(p => new StepViewModel(TimeZoneManager, p)).ToList(); // List Properties are in the json export
            // Preselects the posted project in the move list.
            model.ProjectList = new SelectList(Container.DataService.ProjectGetList(), "ID", "Name", model.Step.ProjectID);
            model.RetryCountList = GetRetryListOptions();
            model.DependencyList = new SelectList(Container.DataService.ServiceGetDependencyList());

            model.StepLayout = GetStepLayout(model.Step, GetLayoutOptions(true));
            model.StringBuilder = GetStringBuilderModel();

            return View(model);
        }

        /// <summary>
        /// Used To Export XML data
        /// </summary>
        [AdminAuthorize]
        public ActionResult Config(int id)
        {
            // Streams an XML summary of the step straight to Response.OutputStream and returns an
            // empty ContentResult, so the response body is what the writer wrote.
            var step = Container.DataService.StepGet(id);

            if (step != null)
            {
                Response.ClearContent();
                Response.ClearHeaders();
                Response.ContentType = "text/xml";

                UTF8Encoding encoder = new UTF8Encoding();
                XmlTextWriter writer = new XmlTextWriter(Response.OutputStream, encoder) { Formatting = Formatting.Indented };

                writer.WriteStartDocument();
                writer.WriteStartElement("Step");

                // Each scalar field becomes a child element of Step, and the description is
                // written under the name Description.
                writer.WriteElementString("Index", step.Index.ToString());
                writer.WriteElementString("Name", step.Name);
                writer.WriteElementString("Description", step.Content1);
                writer.WriteElementString("Type", step.Type);
                writer.WriteElementString("RunCondition", step.RunCondition.ToString());
                writer.WriteElementString("DependencyName", step.DependencyName);
                writer.WriteElementString("RetryCount", step.RetryCount.ToString());
                writer.WriteElementString("SaveQueueFailure", step.SaveQueueFailure.ToString());
                writer.WriteElementString("Enabled", step.Enabled.ToString());

                // ConfigurationData holds either the .dsprj file name for data-sync steps or the
                // handler's transformed XML.
                writer.WriteStartElement("ConfigurationData");

                // Get The Handler Type
                Type stepType = Type.GetType(step.Type);

                // Transform If Required
                var handler = StepHandlerFactory.GetHandler(Container, step.Type);
                var stepData = DesignerHelper.GetDataTypeInstance(stepType, handler, step.ConfigurationData);

                // Calls the handler's TransformMessage with the data object, the same call
                // StepGetConfigurationData uses when saving; the result is read as a string.
                var method = stepType.InvokeMember("TransformMessage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, handler, new object[] { stepData }, CultureInfo.InvariantCulture) as string;

                if (step.Type == "Belverel.Console.Handlers.DataSyncStepHandler, Belverel.Console.Handlers")
                {
                    // Data-sync steps export a file name with invalid file characters replaced.
                    // For example, A/B becomes A_B.dsprj.
                    writer.WriteString(string.Format("{0}.dsprj", ToValidFilename(step.Name)));
                }
                else
                {
                    try
                    {
                        // An empty transform result leaves ConfigurationData empty.
                        if (!string.IsNullOrEmpty(method))
                        {
                            XmlDocument node = new XmlDocument { XmlResolver = null };
                            // WriteContentTo writes the document's child nodes into
                            // ConfigurationData, without an extra document declaration.
                            node.LoadXml(method);
                            node.WriteContentTo(writer);
                        }
                    }
                    catch (XmlException)
                    {
                        // If the transform result is not well-formed XML, the raw stored
                        // configuration is written as escaped text instead.
                        writer.WriteString(step.ConfigurationData);
                    }
                }


                // Closes ConfigurationData and then Step, in the reverse of the order they were
                // opened.
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteEndDocument();
                writer.Flush();

                return new ContentResult();
            }

            return new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }

        #region [ Gets The Meta Data For The Web Page ]

        /// <summary>
        /// Builds the designer layout for a step. If the stored type name does not resolve, it
        /// returns a layout flagged HasError with that type name instead of a layout.
        /// </summary>
        private DynamicLayoutGroupList GetStepLayout(StepViewModel step, DynamicLayoutOptions options)
        {
            // Read before the layout is built; it decides below whether control errors reach
            // ModelState.
            var post = Request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase);

            var handlerType = Type.GetType(step.Type); // TypeName

            if (handlerType == null)
            {
                return new DynamicLayoutGroupList { HasError = true, TypeName = step.Type };
            }

            var handler = StepHandlerFactory.GetHandler(Container, step.Type);
            // The data object is built from the step's ConfigurationData, or from an empty
            // configuration for a new step.
            var stepData = DesignerHelper.GetDataTypeInstance(handlerType, handler, step.ConfigurationData);

            DynamicLayoutGroupList groupList;

            // Data objects that implement IStepDataLayout supply their own layout. Others get one
            // generated from the data object, with the handler type's display name and
            // description.
            var layout = stepData as IStepDataLayout;
            if (layout != null)
            {
                groupList = layout.GetLayout(Container.DataService, options);
            }
            else
            {
                groupList = DynamicLayoutGroupList.FromStephandlerDataObject(Container.DataService,
                    DesignerHelper.GetDisplayName(handlerType),
                    DesignerHelper.GetDescription(handlerType), stepData);
            }

            // Control errors are pushed into ModelState only on POST, so GET pages render without
            // validation messages while a failed save shows them.
            if (post)
            {
                var errors = groupList.GetControlErrors();
                
                foreach (var error in errors)
                {
                    ModelState.AddModelError(error.ControlName, error.ErrorMessage);
                }
            }

            return groupList;
        }

        /// <summary>
        /// Builds the lists for the configuration string builder: settings of value types, sorted
        /// by name, and the default tokens, sorted by key.
        /// </summary>
        public ConfigurationStringBuilderViewModel GetStringBuilderModel()
        {
            // Force Update To Make Sure We Have the Correct Values
            Container.SettingsService.Update(true);

            // The model is filled after the forced settings refresh so both lists reflect current
            // values.
            var configurationModel = new ConfigurationStringBuilderViewModel();

            // The tokeniser is built from the settings and security services and supplies the
            // default token list.
            var tokeniser = new Tokeniser(Container.SettingsService, Container.SecurityService);

            // Keeps String, Int32, Boolean and SecureString settings, plus the data-sync engine
            // service URL setting matched by name whatever its type.
            configurationModel.Settings = Container.SettingsService.GetSettings().Where(w => w.Type == SettingType.String || w.Type == SettingType.Int32 || w.Type == SettingType.Boolean || w.Type == SettingType.SecureString || w.Name == SettingKey.DataSyncEngineServiceUrl.ToString()).OrderBy(o => o.Name).Select(p => new SettingViewModel(p)).ToList();
            configurationModel.Tokens = tokeniser.GetDefaultTokenList().OrderBy(o => o.Key).Select(p => new TokenViewModel(p)).ToList();

            return configurationModel;
        }

        #endregion

        #region [ Helpers ]

        /// <summary>
        /// Turns the posted form and any uploaded file into the step's configuration string. With
        /// no handler it returns currentConfiguration untouched. Otherwise it builds the data
        /// object from step.ConfigurationData, binds the posted values, checks required fields,
        /// sets each designer field by control type and returns TransformMessage's result.
        /// </summary>
        private string StepGetConfigurationData(ProjectStep step, string currentConfiguration)
        {
            var handler = StepHandlerFactory.GetHandler(Container, step.Type);

            if (handler == null)
            {
                return currentConfiguration;
            }

            var handlerType = Type.GetType(step.Type);
            // SetProperty flags make each InvokeMember call below assign a public instance
            // property.
            var property = BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty;

            // Set The Configuration Data, Bind to the Posted Form
            var stepData = DesignerHelper.GetDataTypeInstance(handlerType, handler, step.ConfigurationData);
            var stepDataType = stepData.GetType();

            // Binds form values under the ConfigurationData prefix onto the data object through
            // MVC model binding, which may add binding errors to ModelState.
            BindModel(stepData, "ConfigurationData");

            var fields = DesignerHelper.GetDesignerFields(stepData.GetType());

            // Validates with no prefix, so required designer fields are looked up under their bare
            // names in Request.Form.
            ValidateStepModel(fields, null);

            // Each designer field is then set again from the unprefixed form value or upload. For
            // the same property, these writes replace what the binder set.
            foreach (string designerFieldName in fields.Keys)
            {
                DesignerAttribute designerAttribute = fields[designerFieldName];

                // Read for every field, though the upload cases ignore it and use the file
                // instead.
                var value = Request.Form[designerFieldName];

                switch (designerAttribute.ControlType)
                {
                    // The upload cases (file read, XML adapter and SQL adapter) each read only the
                    // first uploaded file, and only when it is not empty.
                    case DesignerControlType.FileRead:
                        if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0)
                        {
                            var importDoc = new XmlDocument { XmlResolver = null };
                            importDoc.Load(Request.Files[0].InputStream);

                            // Removes the listed attributes from a root Project element before the
                            // document is stored.
                            var project = importDoc.SelectSingleNode("/Project");
                            if (project != null)
                            {
                                var attributesToRemove = new[]{ "Source", "ConnectionLibrary", "ExecutionMode", "ValuesStore", "Authentication" };
                                foreach (var key in attributesToRemove)
                                {
                                    project.Attributes.RemoveNamedItem(key);
                                }
                            }

                             // Key Parameter Fields
                            var parameterNames = importDoc.SelectNodes("//Parameter");
                            // For each Parameter with a non-empty ConfigKey, the value is saved as
                            // a String setting if the key is new; existing settings are not
                            // overwritten. The value is then replaced by a token: doubled braces
                            // escape in string.Format, so key DbName becomes {{DbName}}.
                            foreach (XmlNode node in parameterNames)
                            {
                                if (node.Attributes["ConfigKey"] != null && !string.IsNullOrEmpty(node.Attributes["ConfigKey"].Value))
                                {
                                    var key = node.Attributes["ConfigKey"].Value;

                                    if (!Container.SettingsService.ContainsSetting(key))
                                    {
                                        Container.SettingsService.SetSetting(SettingType.String, key, node.Attributes["Value"].Value);
                                    }

                                    node.Attributes["Value"].Value = string.Format("{{{{{0}}}}}", key);
                                }
                            }
                            
                            // Sets IsNewUpload on the data object before the formatted document is
                            // stored in the field.
                            stepDataType.InvokeMember("IsNewUpload", property, null, stepData, new object[] { true });
                            stepDataType.InvokeMember(designerFieldName, property, null, stepData, new object[] { XmlHelper.FormatXmlDocument(importDoc.DocumentElement, new UTF8Encoding()) });
                            // Clears any required-field error for this field, since the upload
                            // supplied its value.
                            ModelState.Remove(designerFieldName);
                        }
                        break;
                    // Stores the outer XML of the first element in the file, skipping any
                    // declaration, comments or whitespace before it. Nodes after that element are
                    // not read.
                    case DesignerControlType.XmlDataTypeAdapter:
                        if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0)
                        {
                            using (StreamReader reader = new StreamReader(Request.Files[0].InputStream, new UTF8Encoding()))
                            {
                                // A null XmlResolver keeps the reader from resolving external
                                // entities or DTDs.
                                XmlReader xmlReader = new XmlTextReader(reader) { XmlResolver = null };

                                try
                                {
                                    while (xmlReader.Read())
                                    {
                                        if (xmlReader.NodeType == XmlNodeType.Element)
                                        {
                                            stepDataType.InvokeMember(designerFieldName, property, null, stepData, new object[] { xmlReader.ReadOuterXml() });
                                            break;
                                        }
                                    }
                                }
                                finally
                                {
                                    if (xmlReader != null)
                                    {
                                        xmlReader.Close();
                                    }
                                }
                            }
                        }
                        break;
                    // SQL uploads are stored as the whole file text, read as UTF-8.
                    case DesignerControlType.SqlDataTypeAdapter:
                        if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0)
                        {
                            using (StreamReader reader = new StreamReader(Request.Files[0].InputStream, new UTF8Encoding()))
                            {
                                stepDataType.InvokeMember(designerFieldName, property, null, stepData, new object[] { reader.ReadToEnd() });
                            }
                        }
                        break;
                    // Drop-down fields store the posted value as is.
                    case DesignerControlType.DropDownList:
                        stepDataType.InvokeMember(designerFieldName, property, null, stepData, new object[] { value });
                        break;
                    // Checkbox values go through BooleanHelper so the stored text is always the
                    // form GetBoolString produces, whatever the browser posted.
                    case DesignerControlType.Checkbox:
                        stepDataType.InvokeMember(designerFieldName, property, null, stepData, new object[] { BooleanHelper.GetBoolString(BooleanHelper.GetBoolValue(value)) });
                        break;
                    // When the posted password equals the eight-asterisk mask, the field keeps the
                    // value from the stored data. Any other value, including an empty one,
                    // replaces it.
                    case DesignerControlType.Password:
                        if (string.Compare(Request.Form[designerFieldName], "********", false) != 0)
                        {
                            stepDataType.InvokeMember(designerFieldName, property, null, stepData, new object[] { value });
                        }
                        break;
                    // Every other control type stores the raw posted string.
                    default:
                        stepDataType.InvokeMember(designerFieldName, property, null, stepData, new object[] { value });
                        break;
                }
            }

            // Transform If Required
            return handlerType.InvokeMember("TransformMessage", BindingFlags.Instance | BindingFlags .Public| BindingFlags.InvokeMethod, null, handler, new object[] { stepData }, CultureInfo.InvariantCulture) as string;
        }

        // http://stackoverflow.com/questions/5277038/bind-arbitrary-action-parameters-with-asp-net-mvc-3
        private void BindModel<T>(T model, string prefix)
        {
            // Finds the binder registered for the runtime type and binds onto the existing
            // instance using the controller's value provider and ModelState under prefix.
            var binder = Binders.GetBinder(model.GetType());
            // Metadata built from the existing model makes the binder fill that object instead of
            // creating a new one.
            var context = new ModelBindingContext
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(() => model, model.GetType()),
                ModelName = prefix,
                ModelState = ModelState,
                ValueProvider = ValueProvider
            };

            // Runs the binding; errors land in the controller's ModelState through the shared
            // dictionary.
            binder.BindModel(ControllerContext, context);
        }

        /// <summary>
        /// On POST, adds a Required Field error for each required designer field with no posted
        /// value. The form key is prefix.key when a prefix is given, otherwise the bare key.
        /// </summary>
        private void ValidateStepModel(IDictionary<string, DesignerAttribute> fields, string prefix)
        {
            var post = Request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase);

            if (post)
            {
                // A case-insensitive copy of the form lets ConnectionLibrary be found regardless
                // of key casing.
                var formfields = new System.Collections.Generic.Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                Request.Form.CopyTo(formfields);

                foreach (string key in fields.Keys)
                {
                    var fieldname = string.IsNullOrEmpty(prefix) ? key : string.Format("{0}.{1}", prefix, key);

                    DesignerAttribute designerAttribute = fields[key];
                   

                    var text = Request.Form[fieldname];

                    // A required composite control raises no error when the form carries a
                    // non-empty ConnectionLibrary value. Its error is keyed by the bare key rather
                    // than fieldname.
                    if (designerAttribute.ControlType == DesignerControlType.CompositeControl)
                    {
                        if (post && designerAttribute.RequiredField && string.IsNullOrEmpty(text))
                        {
                            var connectionLibraryName = formfields.ContainsKey("ConnectionLibrary") ? formfields["ConnectionLibrary"] as string : null;

                            // Composite Field Contains the ConnectionLibrary Do Not Validate
                            if (string.IsNullOrEmpty(connectionLibraryName))
                            {
                                ModelState.AddModelError(key, "Required Field");
                            }
                        }
                    }
                    else if (designerAttribute.RequiredField && string.IsNullOrEmpty(text))
                    {
                        ModelState.AddModelError(fieldname, "Required Field");
                    }
                }
            }
        }

        /// <summary>
        /// Maps the [Any] choice (any casing) and empty input to null and returns other names as
        /// is. For example, [ANY] gives null and Queue1 gives Queue1.
        /// </summary>
        private static string GetDependencyName(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Equals("[Any]", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                return value;
            }

            return null;
        }
        /// <summary>
        /// Retry choices run from 0 to 5.
        /// </summary>
        private static SelectList GetRetryListOptions()
        {
            return new SelectList(new[] { 0, 1, 2, 3, 4, 5 });
        }

        /// <summary>
        /// Replaces each character that Path.GetInvalidFileNameChars reports with an underscore.
        /// Null or empty input is returned unchanged.
        /// </summary>
        private string ToValidFilename(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                char[] invalidFileChars = Path.GetInvalidFileNameChars();
                foreach (var chr in invalidFileChars)
                {
                    value = value.Replace(chr, '_');
                }
            }
            return value;
        }

        /// <summary>
        /// EditMode chooses form controls or the read-only view. WebPath is the physical path of
        /// ~/Content. The raw data-sync editor flag is read with false passed as the default.
        /// </summary>
        private DynamicLayoutOptions GetLayoutOptions(bool editMode)
        {
            return new DynamicLayoutOptions() { 
                EditMode = editMode, 
                WebPath = Server.MapPath("~/Content"),
                EnableDataSyncRawEditor = Container.SettingsService.GetSetting<bool>(SettingKey.EnableDataSyncRawEditor, false)
            };
        }

        #endregion
    }
}
