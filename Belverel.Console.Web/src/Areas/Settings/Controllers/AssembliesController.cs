/*
 * Lists the stored step-handler assemblies and accepts new ones as uploads. An upload is read into
 * memory, and its assembly name is taken from the loaded binary. That name decides whether the
 * stored record is updated or a new one is added with the raw bytes, and the assembly is then
 * passed to Initialization.UpdateAssembly. The upload post always ends in a redirect to the
 * assemblies list.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Security;
using Belverel.Console.Web.Controllers;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    /// <summary>
    /// Every action needs a signed-in user, and the upload post also needs an administrator.
    /// </summary>
    [UserAuthorize]
    public class AssembliesController : DefaultController
    {
        public AssembliesController(IServiceContainer container)
            : base(container)
        {

        }

        public ActionResult Index()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            var result = Container.DataService.StepHandlerAssemblyGetList().Select(p => new StepHandlerAssemblyViewModel(p));

            return View(result);
        }

        public ActionResult Edit(int? id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // A missing id and an id with no stored record both give an empty entity, so the same
            // view serves create and edit.
            var result =
                id.HasValue
                    ? new StepHandlerAssemblyViewModel(Container.DataService.StepHandlerAssemblyGet(id.Value) ?? new StepHandlerAssembly())
                    : new StepHandlerAssemblyViewModel(new StepHandlerAssembly());

            return View(result);
        }

        /// <summary>
        /// The record to change is found from the uploaded assembly's own name, not from the route
        /// id.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken, AdminAuthorize]
        public ActionResult Edit(int? id, HttpPostedFileBase file)
        {
            if (ModelState.IsValid)
            {
                if (file != null)
                {
                    ViewData["MenuItem"] = TabPage.Settings.ToString();
                    var fileName = file.FileName;
                    string sAssemblyName = null;
                    // The whole upload is buffered so the same bytes can be inspected, stored and
                    // then loaded again for registration.
                    var fileContent = new byte[file.InputStream.Length];
                    file.InputStream.Read(fileContent, 0, (int)file.InputStream.Length);

                    // Only a ReflectionTypeLoadException is caught here; other failures while
                    // loading or saving propagate out of the action.
                    try
                    {
                        // Check if DLL
                        if (fileName.EndsWith("dll", StringComparison.OrdinalIgnoreCase))
                        {
                            var domain = AppDomain.CreateDomain("tempDomain");

                            try
                            {
                                // The simple name from the assembly identity becomes the record
                                // key, so uploading the same assembly under another file name
                                // still updates its existing record.
                                sAssemblyName = AppDomain.CurrentDomain.Load(fileContent).GetName().Name;
                            }
                            finally
                            {
                                AppDomain.Unload(domain);
                            }

                            if (!String.IsNullOrEmpty(sAssemblyName))
                            {
                                var existing = Container.DataService.StepHandlerAssemblyGet(sAssemblyName);

                                // On a match only the file name and content change; new records
                                // are added with Load set to true.
                                if (existing != null)
                                {
                                    existing.FileName = System.IO.Path.GetFileName(file.FileName);
                                    existing.Name = sAssemblyName;
                                    Container.DataService.StepHandlerAssemblyUpdate(existing, fileContent);
                                }
                                else
                                {
                                    Container.DataService.StepHandlerAssemblyAdd(
                                        new StepHandlerAssembly { FileName = System.IO.Path.GetFileName(file.FileName), Name = sAssemblyName, Load = true },
                                        fileContent);
                                }

                                // Registration runs after the database write, so a failure here
                                // leaves the stored record already saved.
                                Initialization.UpdateAssembly(Assembly.Load(fileContent));
                            }
                        }
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // Each loader exception is logged separately, then execution falls through
                        // to the redirect.
                        foreach (var loadEx in ex.LoaderExceptions)
                        {
                            Container.LogService.LogEvent(loadEx);
                        }
                    }
                }
            }

            return new RedirectResult(NavigateHelper.ToAssemblies);
        }
    }
}
