/*
 * Serves the Settings area of the web console: list, edit and delete pages for step handler
 * assemblies, users, user-level settings, connection registry items, project groups and
 * dashboards, plus the system settings form and the encryption key installer. Each page reads and
 * writes through the services on Container (DataService, SettingsService, SecurityService,
 * LogService and others) and maps entities to view models for the views. Most features are a
 * GET/POST pair on one route: the GET shows a form or a confirmation, and the POST checks
 * ModelState, writes, then redirects through NavigateHelper, or shows the posted model again when
 * it is invalid. Private helpers at the end read settings with a System-type fallback, run MVC
 * model binding by hand, build the dropdown lists, and turn a hex key into certificate-encrypted
 * text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Controllers
{
    /// <summary>
    /// The class-level attribute covers every action in the controller; each POST action also
    /// carries AdminAuthorize, so read-only pages need only a signed-in user.
    /// </summary>
    [UserAuthorize]
    public class SettingsController : DefaultController
    {
        /// <summary>
        /// The container is handed to the base controller, which exposes it as the Container
        /// property that every action uses.
        /// </summary>
        public SettingsController(IServiceContainer container)
            : base(container)
        {

        }

        /// <summary>
        /// Lists the step handlers held by the discovery service, sorted by Name. It reads the
        /// in-memory StepHandlers dictionary rather than the stored assembly records that
        /// Assemblies shows.
        /// </summary>
        public ActionResult Handlers()
        {
            // Most actions store the Settings tab name under MenuItem for the view; the
            // EncryptionKey actions do not set it.
            ViewData["MenuItem"] = TabPage.Settings.ToString();
          
            var list = Container.DiscoveryService.StepHandlers.Values.OrderBy(p => p.Name);
            return View(list);
        }

        [Route("settings/assemblies")]
        public ActionResult Assemblies()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // Each stored assembly record is wrapped in a StepHandlerAssemblyViewModel for the
            // list view.
            return View(Container.DataService.StepHandlerAssemblyGetList().Select(p => new StepHandlerAssemblyViewModel(p)));
        }

        [Route("settings/assemblies/edit/{id?}")]
        public ActionResult Assemblies_Edit(int? id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // Both a missing id and an id with no stored record produce a blank
            // StepHandlerAssembly, so an unknown id opens an empty form instead of an error.
            var viewModel = id.HasValue ? 
                new StepHandlerAssemblyViewModel(Container.DataService.StepHandlerAssemblyGet(id.Value) ?? new StepHandlerAssembly()) : 
                new StepHandlerAssemblyViewModel(new StepHandlerAssembly());

            return View(viewModel);
        }

        /// <summary>
        /// The POST route has no {id?} segment, so id can only come from the form or the query
        /// string; the update-or-add choice below uses the assembly's name, not id.
        /// </summary>
        [Route("settings/assemblies/edit"), HttpPost, ValidateAntiForgeryToken, AdminAuthorize]
        public ActionResult Assemblies_Edit(int? id, HttpPostedFileBase file)
        {
            // An invalid model or a missing file skips all work and falls through to the redirect,
            // with no message for the user.
            if (ModelState.IsValid && file != null)
            {
                ViewData["MenuItem"] = TabPage.Settings.ToString();

                var originalFileName = file.FileName;
                string newAssemblyName = null;

                // The whole upload is read into one buffer so the same bytes can be loaded to get
                // the assembly name, stored in the database, and loaded again for registration.
                byte[] buffer = new byte[file.InputStream.Length];
                file.InputStream.Read(buffer, 0, (int)file.InputStream.Length);

                try {

                    //If this is a .dll 
                    if (originalFileName.EndsWith("dll", StringComparison.OrdinalIgnoreCase))
                    {
                        var temporaryAppDomain = AppDomain.CreateDomain("tempDomain");

                        try {

                            // The record is keyed by the simple name from the assembly manifest,
                            // not the uploaded file name, so renaming the file on disk does not
                            // create a second record.
                            newAssemblyName = AppDomain.CurrentDomain.Load(buffer).GetName().Name;

                        }
                        finally {
                            // Unload sits in finally so the temporary domain is released even when
                            // Load throws on bytes that are not a valid assembly.
                            AppDomain.Unload(temporaryAppDomain);
                        }

                        // A name found in the database means an update: the stored record gets the
                        // new file name and bytes but keeps its other fields, such as Load. An
                        // unknown name adds a new record with Load set to true.
                        if (!string.IsNullOrEmpty(newAssemblyName))
                        {
                            var currentAssembly = Container.DataService.StepHandlerAssemblyGet(newAssemblyName);

                            if (currentAssembly != null)
                            {
                                // Update
                                currentAssembly.FileName = Path.GetFileName(file.FileName);
                                currentAssembly.Name = newAssemblyName;
                                Container.DataService.StepHandlerAssemblyUpdate(currentAssembly, buffer);
                            }
                            else
                            {
                                // Add
                                Container.DataService.StepHandlerAssemblyAdd(new StepHandlerAssembly
                                {
                                    FileName = Path.GetFileName(file.FileName),
                                    Name = newAssemblyName,
                                    Load = true
                                }, buffer);
                            }

                            // Runs after the database write, so the stored record already holds
                            // the new bytes even if loading or registration fails here.
                            Initialization.UpdateAssembly(global::System.Reflection.Assembly.Load(buffer));
                        }
                    }
                }
                catch (global::System.Reflection.ReflectionTypeLoadException ex)
                {
                    // Only ReflectionTypeLoadException is caught, and each of its loader
                    // exceptions is logged as its own event; any other exception leaves the action
                    // unhandled.
                    foreach (var exception in ex.LoaderExceptions) {
                        Container.LogService.LogEvent(exception);
                    }
                }
            }

            // Every path ends with this redirect back to the assembly list, whether the upload was
            // stored, ignored or failed with a type load error.
            return new RedirectResult(NavigateHelper.ToAssemblies);
        }



        [Route("settings/userprofiles")]
        public ActionResult UserProfiles()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // Lists every user as a UserViewModel; viewing needs no admin right, but the edit and
            // delete actions do.
            return View(Container.DataService.UsersListGet().Select(p => new UserViewModel(p)));
        }

        [Route("settings/userprofiles/edit/{id?}"), AdminAuthorize]
        public ActionResult UserProfiles_Edit(int? id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // A missing id or an unknown id both give a blank User, so the same view serves create
            // and edit.
            var viewModel = id.HasValue ?
                new UserViewModel(Container.DataService.UsersGet(id.Value) ?? new User()) :
                new UserViewModel(new User());

            return View(viewModel);
        }

        /// <summary>
        /// The admin and agent checkboxes bind as separate bool parameters rather than as part of
        /// UserViewModel, and they drive the role flags below.
        /// </summary>
        [Route("settings/userprofiles/edit/{id?}"), HttpPost, ValidateAntiForgeryToken, AdminAuthorize]
        public ActionResult UserProfiles_Edit(UserViewModel model, bool admin, bool agent)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (ModelState.IsValid) {
                // An ID above zero edits an existing user; zero or a negative ID creates a new
                // one.
                if (model.ID > 0) {
                    var user = Container.DataService.UsersGet(model.ID);
                    // If the ID no longer matches a user, nothing is written, but the action still
                    // redirects as if it had succeeded.
                    if (user != null) {
                        user.Name = model.Name;
                        user.LogonName = model.LogonName;
                        // Basic is added whichever way each box is set, and only the chosen flag
                        // is set or cleared. For example, Roles =
                        // Basic|Administrator|DataSyncAgent with admin=false and agent=true
                        // becomes Basic|DataSyncAgent first, and stays that after the agent step.
                        if (admin) user.Roles |= UserRole.Administrator | UserRole.Basic;
                        else user.Roles = (user.Roles | UserRole.Basic) & ~UserRole.Administrator;
                        if (agent) user.Roles |= UserRole.DataSyncAgent | UserRole.Basic;
                        else user.Roles = (user.Roles | UserRole.Basic) & ~UserRole.DataSyncAgent;
                        Container.DataService.UserUpdate(user);
                        // The cached roles entry for this user is removed after the update so
                        // later role checks read the new flags; the key is built from the
                        // LogonName just assigned.
                        Cache.ExpireCacheItem(string.Format("UsersGetUserRoles/{0}", user.LogonName));
                    }
                }
                else {
                    // New users always get Basic and start enabled; for example admin=true and
                    // agent=false gives Basic|Administrator.
                    var roles = (int)UserRole.Basic;
                    if (admin) roles |= (int)UserRole.Administrator;
                    if (agent) roles |= (int)UserRole.DataSyncAgent;
                    Container.DataService.UserAdd(new User { Name = model.Name, LogonName = model.LogonName, Roles = (UserRole)roles, Enabled = true });

                }
                return new RedirectResult(NavigateHelper.ToUserProfiles);
            }
            // An invalid model shows the form again with the posted values and the validation
            // errors.
            return View(model);
        }

        [Route("settings/userprofiles/delete/{id}"), AdminAuthorize]
        public ActionResult UserProfiles_Delete(int id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // The GET only shows a confirmation page for an existing user; an unknown id goes
            // straight back to the list.
            var user = Container.DataService.UsersGet(id);
            if (user != null) {
                return View(new UserViewModel(user));
            }
            return new RedirectResult(NavigateHelper.ToUserProfiles);
        }

        [Route("settings/userprofiles/delete/{id}"), HttpPost, AdminAuthorize, ValidateAntiForgeryToken]
        public ActionResult UserProfiles_Delete(int id, bool delete)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // The delete flag comes from the confirmation form; when it is false the POST only
            // redirects, and the id is passed to UserDelete without a lookup first.
            if (delete)
            {
                Container.DataService.UserDelete(id);
            }
            return new RedirectResult(NavigateHelper.ToUserProfiles);
        }


        [Route("settings/usersettings")]
        public ActionResult UserSettings()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // SettingsService.Update(true) is called before GetSettings, so the list is read after
            // that call.
            Container.SettingsService.Update(true);

            // Only the four user-level setting types are listed, sorted by name; System and other
            // types are left out of this page.
            return View(Container.SettingsService.GetSettings().Where(w => w.Type == SettingType.User || w.Type == SettingType.UserSecure || w.Type == SettingType.UserConnectionString || w.Type == SettingType.UserExecutionList).OrderBy(o => o.Name).Select(p => new SettingViewModel(p)));
        }




        [Route("settings/usersettings/edit/{id?}"), AdminAuthorize]
        public ActionResult UserSettings_Edit(string id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // An id with no stored setting falls back to a new User-type setting with that name,
            // so an unknown name opens a create form with the name filled in.
            var viewModel = new SettingViewModel(Container.SettingsService.GetSettingObject(id, new Setting() { Name = id, Type = SettingType.User }));

            // Settings of any non-user type are sent back to the list, so system settings cannot
            // be opened through this page.
            if (viewModel.Type == SettingType.User || viewModel.Type == SettingType.UserSecure || viewModel.Type == SettingType.UserConnectionString || viewModel.Type == SettingType.UserExecutionList)
                return View(viewModel);

            return new RedirectResult(NavigateHelper.ToUserSettings);
        }

        [Route("settings/usersettings/edit/{id?}"), HttpPost, ValidateAntiForgeryToken, AdminAuthorize]
        public ActionResult UserSettings_Edit(SettingViewModel model, int visibility)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (ModelState.IsValid)
            {
                // The visibility field picks the stored type and how the value is written. Values
                // other than 0 to 3 write nothing, yet the user is still redirected to the list.
                switch (visibility) {
                    case 0: // User
                        Container.SettingsService.SetSetting<string>(SettingType.User, model.Name, model.Description, model.Value);
                        break;
                    case 1: // Secure User
                        // Stored with the UserSecure type, but the value is passed to SetSetting
                        // exactly as posted, with no call to EncryptString here.
                        Container.SettingsService.SetSetting<string>(SettingType.UserSecure, model.Name, model.Description, model.Value);
                        break;
                    case 2: // User Connection String
                        // The posted connection string goes through SecureSqlConnectionString, and
                        // only its SafeConnectionString result is stored.
                        Container.SettingsService.SetSetting(SettingType.UserConnectionString, model.Name, model.Description, new SecureSqlConnectionString(Container.SecurityService, model.Value).SafeConnectionString);
                        break;
                    case 3: // Encrypted
                        // The comment says Encrypted, but the type stored is UserExecutionList;
                        // the value is encrypted with SecurityService.EncryptString before it is
                        // saved.
                        Container.SettingsService.SetSetting<string>(SettingType.UserExecutionList, model.Name, model.Description, Container.SecurityService.EncryptString(model.Value));
                        break;
                }

                return new RedirectResult(NavigateHelper.ToUserSettings);
            }
            return View(model);
        }



        [Route("settings/usersettings/delete/{id}")]
        public ActionResult UserSettings_Delete(string id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // Passing null as the fallback makes an unknown id return null, which leads to the
            // redirect below.
            var setting = Container.SettingsService.GetSettingObject(id, null);

            if (setting != null)
            {
                // Only User and UserSecure settings can be deleted; connection string and
                // execution list settings redirect without a confirmation page.
                if (setting.Type == SettingType.User || setting.Type == SettingType.UserSecure)
                {
                    return View(new SettingViewModel(setting));
                }
            }
            return new RedirectResult(NavigateHelper.ToUserSettings);
        }

        [Route("settings/usersettings/delete/{id}"), HttpPost, AdminAuthorize, ValidateAntiForgeryToken]
        public ActionResult UserSettings_Delete(string id, bool delete)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (delete)
            {
                // The setting is looked up and its type checked again on POST, because this POST
                // can be sent without first loading the confirmation page.
                var setting = Container.SettingsService.GetSettingObject(id, null);

                if (setting != null)
                {
                    if (setting.Type == SettingType.User || setting.Type == SettingType.UserSecure)
                    {
                        Container.SettingsService.DeleteSetting(setting);
                    }
                }
            }

            return new RedirectResult(NavigateHelper.ToUserSettings);
        }


        [Route("settings/connections")]
        public ActionResult Connections()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // Update(true) is called before the registry list is read, as on the user settings
            // page.
            Container.SettingsService.Update(true);

            return View(Container.DataService.RegistryListGet().OrderBy(o => o.Name).Select(s => new RegistryItemViewModel(s)));
        }



        /// <summary>
        /// Exports one connection as an indented XML file: a Connection root with Key, Description
        /// and DataType attributes, and one Parameter child per parameter. For example, Key "Sales"
        /// downloads as Sales.dsconn, and the import in the Connections_Edit POST reads the same
        /// layout back.
        /// </summary>
        [Route("settings/connections/download/{id?}"), AdminAuthorize]
        public ActionResult Connections_Download(string id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // An empty id skips the lookup, and both that case and an unknown key fall through to
            // the redirect.
            var item = string.IsNullOrEmpty(id) ? null : Container.DataService.ConnectionRegistryItemGet(id);
            if (item != null)
            {
                var stream = new MemoryStream();
                // The parameterless UTF8Encoding has no byte-order mark, and no XML declaration is
                // written, so the file begins directly with the Connection element.
                var writer = new XmlTextWriter(stream, new UTF8Encoding());
                writer.Formatting = Formatting.Indented;
                writer.WriteStartElement("Connection");
                writer.WriteAttributeString("Key", item.Key);
                writer.WriteAttributeString("Description", item.Description);
                writer.WriteAttributeString("DataType", item.DataType);
                foreach (var param in item.Parameters)
                {
                    writer.WriteStartElement("Parameter");
                    writer.WriteAttributeString("Name", param.Name);
                    writer.WriteAttributeString("Value", param.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                // Flush moves the writer's buffered output into the MemoryStream; without it the
                // stream could be missing the end of the document.
                writer.Flush();

                // The stream is rewound after writing so FileStreamResult copies it from the
                // start; left at the end, the download would be empty. The writer is not disposed,
                // so the stream stays open for the result to read.
                stream.Seek(0, SeekOrigin.Begin);
                return new FileStreamResult(stream, "text/xml") { FileDownloadName = string.Format("{0}.dsconn", item.Key) };
            }
            return new RedirectResult(NavigateHelper.ToConnectionLibrary);
        }


        /// <summary>
        /// Has three modes: edit an existing item by id, start a new item from a dataType, or show
        /// a blank RegistryItemViewModel when neither applies. OAuth providers also return here
        /// with a code in the query string.
        /// </summary>
        [Route("settings/connections/edit/{id?}"), AdminAuthorize]
        public ActionResult Connections_Edit(string id, string dataType, string code)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (!string.IsNullOrEmpty(id))
            {
                var registryItem = Container.DataService.RegistryGet(id);
                if (registryItem != null)
                {
                    // The view name depends on the item's DataType. The view model joins the
                    // stored registry record with the matching ConnectionRegistryItem from
                    // ConnectionLibraryService.
                    var viewName = ConnectionLibraryHelper.GetConnectionViewName(registryItem.DataType);
                    var viewModel = ConnectionLibraryHelper.GetConnectionViewModel(new RegistryItemViewModel(registryItem), Container.ConnectionLibraryService.ConnectionRegistryItemGet(registryItem.Key));

                    var genericView = viewModel as ConnectionGenericViewModel;
                    if (genericView != null && genericView.IsOAuth)
                    {
                        // GetLeftPart(UriPartial.Path) keeps the scheme, host and path and drops
                        // the query, so the returned ?code=... is not part of the URL used to
                        // exchange the token. It must match the return URL built in the POST.
                        var url = Request.Url.GetLeftPart(UriPartial.Path);

                        // Only a non-empty code and a successful token exchange save the
                        // connection. Otherwise the edit form is shown as usual.
                        if (!string.IsNullOrEmpty(code) && genericView.GetOAuthToken(url, code, Container.SecurityServiceForDataSync))
                        {
                            // A new RegistryItem is built from the view model now holding the
                            // token, and saved as an update with the current user and UTC time;
                            // null is passed where the POST passes the existing item.
                            var newRegistryItem = new RegistryItem() { Name = genericView.RegistryItem.Name, Description = genericView.RegistryItem.Description, DataType = genericView.RegistryItem.DataType, Configuration = ConnectionRegistryProvider.ToXmlString(genericView.ToConnectionRegistryItem(null, Container.SecurityServiceForDataSync)), UpdatedBy = HttpContextHelper.UserName, Updated = DateTime.UtcNow };
                            Container.DataService.RegistryUpdate(newRegistryItem);
                            return new RedirectResult(NavigateHelper.ToConnectionLibrary);
                        }
                    }

                    return View(viewName, viewModel);
                }
            }

            if (!string.IsNullOrEmpty(dataType))
            {
                // A new connection starts from the default registry item for the requested data
                // type, with an empty ConnectionRegistryItem behind the view model.
                var registryItem = ConnectionLibraryHelper.GetConnectionDefault(dataType);
                var viewName = ConnectionLibraryHelper.GetConnectionViewName(registryItem.DataType);
                var viewModel = ConnectionLibraryHelper.GetConnectionViewModel(new RegistryItemViewModel(registryItem), new ConnectionRegistryItem());

                return View(viewName, viewModel);
            }

            // This is reached when there is no id, the id has no record, and no dataType was
            // given, so the default view for this action is used.
            return View(new RegistryItemViewModel(new RegistryItem()));
        }

        /// <summary>
        /// Handles two kinds of submission: an uploaded .dsconn file is imported, and otherwise the
        /// typed connection form is bound and saved.
        /// </summary>
        [Route("settings/connections/edit/{id?}"), HttpPost, ValidateAntiForgeryToken, AdminAuthorize]
        public ActionResult Connections_Edit(string id, HttpPostedFileBase file)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (ModelState.IsValid)
            {
                if (file != null)
                {
                    var doc = new XmlDocument();
                    // With no resolver, external DTDs and entities named in the uploaded file are
                    // not fetched while it loads.
                    doc.XmlResolver = null;
                    doc.Load(file.InputStream);
                    // The file must have a Connection root, as Connections_Download writes; other
                    // files are ignored. A missing Key, Description or DataType attribute makes
                    // the Value read below throw.
                    var item = doc.SelectSingleNode("/Connection");

                    if (item != null)
                    {
                        var newRegistryItem = new RegistryItem();
                        newRegistryItem.Name = item.Attributes["Key"].Value;
                        newRegistryItem.Description = item.Attributes["Description"].Value;
                        newRegistryItem.DataType = item.Attributes["DataType"].Value;
                        // The whole uploaded document is stored as the configuration, so a
                        // download followed by an upload keeps its parameters unchanged.
                        newRegistryItem.Configuration = doc.OuterXml;

                        // The file's Key decides between update and add: an existing key gets
                        // UpdatedBy and Updated, and a new one gets CreatedBy and Created.
                        var existing = string.IsNullOrEmpty(newRegistryItem.Name) ? null : Container.DataService.ConnectionRegistryItemGet(newRegistryItem.Name);

                        if(existing != null)
                        {
                            newRegistryItem.UpdatedBy = HttpContextHelper.UserName;
                            newRegistryItem.Updated = DateTime.UtcNow;

                            Container.DataService.RegistryUpdate(newRegistryItem);
                        }
                        else
                        {
                            newRegistryItem.CreatedBy = HttpContextHelper.UserName;
                            newRegistryItem.Created = DateTime.UtcNow;

                            Container.DataService.RegistryAdd(newRegistryItem);
                        }
                    }
                }
                else
                {
                    // The helper creates the view model and calls back into BindModel to fill it
                    // from the request, because the concrete type depends on the posted data.
                    var viewModel = ConnectionLibraryHelper.GetConnectionViewModel(model => BindModel(model));

                    // A null RegistryItem means the posted data could not produce a connection, so
                    // the user goes back to the add page, or to the edit page when an id was
                    // given.
                    if (viewModel.RegistryItem == null)
                        return new RedirectResult(string.IsNullOrEmpty(id) ? NavigateHelper.AddConnection() : NavigateHelper.EditConnection(id));

                    // IsValid gets ModelState, so validation errors from the view model appear
                    // when the form is shown again at the else branch.
                    if (viewModel.IsValid(ModelState))
                    {
                        // The stored item, if any, is passed to ToConnectionRegistryItem and also
                        // decides whether the record is updated or added.
                        var item = string.IsNullOrEmpty(viewModel.RegistryItem.Key) ? null : Container.DataService.ConnectionRegistryItemGet(viewModel.RegistryItem.Key);
                        var registryItem = new RegistryItem() { Name = viewModel.RegistryItem.Name, Description = viewModel.RegistryItem.Description, DataType = viewModel.RegistryItem.DataType, Configuration = ConnectionRegistryProvider.ToXmlString(viewModel.ToConnectionRegistryItem(item, Container.SecurityServiceForDataSync)) };

                        if (item != null)
                        {
                            registryItem.UpdatedBy = HttpContextHelper.UserName;
                            registryItem.Updated = DateTime.UtcNow;

                            Container.DataService.RegistryUpdate(registryItem);
                        }
                        else
                        {
                            registryItem.CreatedBy = HttpContextHelper.UserName;
                            registryItem.Created = DateTime.UtcNow;

                            Container.DataService.RegistryAdd(registryItem);
                        }

                        // OAuth connections are saved first and then sent to the provider's
                        // authorise URL; the provider returns to the Connections_Edit GET with a
                        // code.
                        if(viewModel.IsOAuth)
                        {
                            // The url we need to return to.
                            var urlReturnTo = Request.Url.GetLeftPart(UriPartial.Path);

                            // A new connection was posted to the route without an id, so its key
                            // is added to the return path. For example, posting to
                            // settings/connections/edit with key Sales returns to
                            // settings/connections/edit/Sales.
                            if (string.IsNullOrEmpty(id))
                            {
                                urlReturnTo = Utility.CombineWebPath(urlReturnTo, Uri.EscapeUriString(registryItem.Key));
                            }

                            return new RedirectResult(viewModel.GetOAuthUrl(urlReturnTo));
                        }
                    }
                    else
                    {
                        return View(ConnectionLibraryHelper.GetConnectionViewName(viewModel.RegistryItem?.DataType), viewModel);
                    }
                }
            }
            // Reached after a file import, after a successful save of a connection that is not
            // OAuth, and when ModelState is invalid.
            return new RedirectResult(NavigateHelper.ToConnectionLibrary);

        }

        [Route("settings/connections/delete/{id?}")]
        public ActionResult Connections_Delete(string id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // An empty id or an unknown id skips the confirmation page and returns to the
            // connection library.
            if (!string.IsNullOrEmpty(id))
            {
                var registryItem = Container.DataService.RegistryGet(id);
                if (registryItem != null)
                {
                    return View(new RegistryItemViewModel(registryItem));
                }
            }
            return new RedirectResult(NavigateHelper.ToConnectionLibrary);
        }

        [Route("settings/connections/delete/{id?}"), HttpPost, AdminAuthorize, ValidateAntiForgeryToken]
        public ActionResult Connections_Delete(string id, bool delete)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // The key passed to RegistryDelete is taken from the stored item, so an id with no
            // record deletes nothing.
            if (delete && !string.IsNullOrEmpty(id))
            {
                var item = Container.DataService.RegistryGet(id);
                if (item != null)
                {
                    Container.DataService.RegistryDelete(item.Key);
                }
            }
            return new RedirectResult(NavigateHelper.ToConnectionLibrary);
        }

        [AdminAuthorize]
        public ActionResult System()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // Update(true) is called before the individual reads below, as on the other list
            // pages.
            Container.SettingsService.Update(true);

            // Each read goes through GetSetting, which falls back to a System-type setting with a
            // null Value, so a missing key gives a null field instead of a NullReferenceException
            // on .Value.
            var appTitle = GetSetting(SettingKey.AppTitle);
            var administrator = GetSetting(SettingKey.Administrator);
            var datasyncSS = GetSetting(SettingKey.DataSyncSnapshotPath);
            var connectionLibraryPath = GetSetting(SettingKey.ConnectionLibraryPath);
           
            var startOfDay = GetSetting(SettingKey.StartOfDay);
            var endOfDay = GetSetting(SettingKey.EndOfDay);

            var logExpiry = GetSetting(SettingKey.LogExpiry);
            var logLevel = GetSetting(SettingKey.LogLevel);

            var retryCount = GetSetting(SettingKey.MessageQueueRetryCount);
            var messageQueueTimeout = GetSetting(SettingKey.MessageQueueTimeout);

            var serviceLoopTimeout = GetSetting(SettingKey.ServiceLoopTimeout);


            var backgroundServiceLoopTimeout = GetSetting(SettingKey.BackgroundServiceLoopTimeout);


            var operationLongPollTimeout = GetSetting(SettingKey.OperationLongPollTimeout);

            var serviceName = GetSetting(SettingKey.ServiceName);

            var smtpPort = GetSetting(SettingKey.SMTPPort);
            var smtpServer = GetSetting(SettingKey.SMTPServer);
            var smtpUsername = GetSetting(SettingKey.SMTPUsername);
            var smtpUseSSL = GetSetting(SettingKey.SMTPUseSSL);
            var supportEmail = GetSetting(SettingKey.SupportEmail);
            var supportPhone = GetSetting(SettingKey.SupportPhone);

            var themeKey = GetSetting(SettingKey.Theme);
            var projectView = GetSetting(SettingKey.DefaultProjectView);
            var saveChangesets = GetSetting(SettingKey.SaveChangesets);

            var locale = GetSetting(SettingKey.Locale);
            var timezone = GetSetting(SettingKey.Timezone);

            var oAuthAuthoriseUrl = GetSetting(SettingKey.OAuthAuthoriseUrl);
            var oAuthTokenUrl = GetSetting(SettingKey.OAuthTokenUrl);
            var oAuthClientId = GetSetting(SettingKey.OAuthClientId);
            var oAuthResource = GetSetting(SettingKey.OAuthResource);
            var oAuthRedirectUrl = GetSetting(SettingKey.OAuthRedirectUrl);

            var graphMailbox = GetSetting(SettingKey.GraphMailbox);
            var graphTenantId = GetSetting(SettingKey.GraphTenantId);
            var graphClientId = GetSetting(SettingKey.GraphClientId);

            var model = new SettingsViewModel()
            {
                AppTitle = appTitle.Value,
                Administrator = administrator.Value,
                DataSyncInstallPath = Container.SettingsService.DataSyncInstallPath,
                DataSyncSnapshotPath = datasyncSS.Value,
                ConnectionLibraryPath = connectionLibraryPath.Value,
                EndOfDay = endOfDay.Value,
                LogExpiry = logExpiry.Value,
                LogLevel = logLevel.Value,
                MessageQueueRetryCount = retryCount.Value,
                MessageQueueTimeout = messageQueueTimeout.Value,
                ServiceLoopTimeout = serviceLoopTimeout.Value,
                SMTPPassword = GetSetting(SettingKey.SMTPPassword).Value,
                SMTPPort = smtpPort.Value,
                SMTPServer = smtpServer.Value,
                SMTPUsername = smtpUsername.Value,
                SMTPUseSSL = smtpUseSSL.Value,
                StartOfDay = startOfDay.Value,
                SupportEmail = supportEmail.Value,
                SupportPhone = supportPhone.Value,
                MessageQueueSleep = GetSetting(SettingKey.MessageQueueSleep).Value,
                BackgroundServiceLoopTimeout = backgroundServiceLoopTimeout.Value,
                OperationLongPollTimeout = operationLongPollTimeout.Value,
                ServiceName = serviceName.Value,
                Theme = themeKey.Value,
                DefaultProjectView = projectView.Value,
                SaveChangesets = saveChangesets.Value,
                Locale = locale.Value,
                Timezone = timezone.Value,
                OAuthAuthoriseUrl = oAuthAuthoriseUrl.Value,
                OAuthTokenUrl = oAuthTokenUrl.Value,
                OAuthClientId = oAuthClientId.Value,
                OAuthResource = oAuthResource.Value,
                OAuthRedirectUrl = oAuthRedirectUrl.Value,
                GraphEmailMailbox = graphMailbox.Value,
                GraphEmailTenantId = graphTenantId.Value,
                GraphEmailClientId = graphClientId.Value
            };

            // The dropdown lists are not posted back, so they are built here and again in the POST
            // before the form is shown again. Time zones use Id as the value and DisplayName as
            // the text.
            model.TimezoneList = new SelectList(TimeZoneInfo.GetSystemTimeZones().Cast<TimeZoneInfo>().Select(s => new { ID = s.Id, Name = s.DisplayName }), "ID", "Name");
            // Locales come from the installed Win32 cultures, sorted by display name, with the
            // culture name such as en-GB as the stored value.
            model.LocaleList = new SelectList(global::System.Globalization.CultureInfo.GetCultures(global::System.Globalization.CultureTypes.InstalledWin32Cultures).Cast<global::System.Globalization.CultureInfo>().OrderBy(o => o.DisplayName).Select(s => new { ID = s.Name, Name = s.DisplayName }), "ID", "Name");
            model.ThemeList = new SelectList(GetThemeOptions(), "Value", "Text");
            model.ProjectViewList = new SelectList(GetProjectViewOptions(), "Value", "Text");

            return View(model);
        }

        [HttpPost, AdminAuthorize, ValidateAntiForgeryToken]
        public ActionResult System(SettingsViewModel model)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (ModelState.IsValid)
            {
                // Plain system values use the SettingKey overload; the secret and Graph values
                // further down pass an explicit SettingType.
                Container.SettingsService.SetSetting(SettingKey.AppTitle, model.AppTitle);
                Container.SettingsService.SetSetting(SettingKey.Administrator, model.Administrator);
                Container.SettingsService.SetSetting(SettingKey.DataSyncSnapshotPath, model.DataSyncSnapshotPath);
                Container.SettingsService.SetSetting(SettingKey.ConnectionLibraryPath, model.ConnectionLibraryPath);

                Container.SettingsService.SetSetting(SettingKey.EndOfDay, model.EndOfDay);
                Container.SettingsService.SetSetting(SettingKey.LogExpiry, model.LogExpiry);
                Container.SettingsService.SetSetting(SettingKey.LogLevel, model.LogLevel);
                Container.SettingsService.SetSetting(SettingKey.MessageQueueRetryCount, model.MessageQueueRetryCount);
                Container.SettingsService.SetSetting(SettingKey.MessageQueueTimeout, model.MessageQueueTimeout);
                Container.SettingsService.SetSetting(SettingKey.ServiceLoopTimeout, model.ServiceLoopTimeout);
                Container.SettingsService.SetSetting(SettingKey.SMTPPort, model.SMTPPort);
                Container.SettingsService.SetSetting(SettingKey.SMTPServer, model.SMTPServer);
                Container.SettingsService.SetSetting(SettingKey.SMTPUsername, model.SMTPUsername);
                Container.SettingsService.SetSetting(SettingKey.SMTPUseSSL, model.SMTPUseSSL);
                Container.SettingsService.SetSetting(SettingKey.StartOfDay, model.StartOfDay);
                Container.SettingsService.SetSetting(SettingKey.SupportEmail, model.SupportEmail);
                Container.SettingsService.SetSetting(SettingKey.SupportPhone, model.SupportPhone);
                Container.SettingsService.SetSetting(SettingKey.MessageQueueSleep, model.MessageQueueSleep);
                Container.SettingsService.SetSetting(SettingKey.BackgroundServiceLoopTimeout, model.BackgroundServiceLoopTimeout);
                Container.SettingsService.SetSetting(SettingKey.OperationLongPollTimeout, model.OperationLongPollTimeout);
                Container.SettingsService.SetSetting(SettingKey.ServiceName, model.ServiceName);
                Container.SettingsService.SetSetting(SettingKey.Theme, model.Theme);
                Container.SettingsService.SetSetting(SettingKey.DefaultProjectView, model.DefaultProjectView);
                Container.SettingsService.SetSetting(SettingKey.SaveChangesets, model.SaveChangesets);
                Container.SettingsService.SetSetting(SettingKey.Locale, model.Locale);
                Container.SettingsService.SetSetting(SettingKey.Timezone, model.Timezone);
                Container.SettingsService.SetSetting(SettingKey.OAuthAuthoriseUrl, model.OAuthAuthoriseUrl);
                Container.SettingsService.SetSetting(SettingKey.OAuthTokenUrl, model.OAuthTokenUrl);
                Container.SettingsService.SetSetting(SettingKey.OAuthClientId, model.OAuthClientId);
                Container.SettingsService.SetSetting(SettingKey.OAuthResource, model.OAuthResource);
                Container.SettingsService.SetSetting(SettingKey.OAuthRedirectUrl, model.OAuthRedirectUrl);
                // The SMTP password is written only when a new one is typed, so an empty field
                // keeps the stored value. A new password is encrypted and saved as SystemSecure.
                if(!string.IsNullOrEmpty(model.SMTPPassword))
                    Container.SettingsService.SetSetting(SettingType.SystemSecure, SettingKey.SMTPPassword, Container.SecurityService.EncryptString(model.SMTPPassword));
          
                // The Graph mailbox, tenant and client id are saved as Default-type settings,
                // unlike the keys above that use the SettingKey overload.
                Container.SettingsService.SetSetting(SettingType.Default, SettingKey.GraphMailbox, model.GraphEmailMailbox);
                Container.SettingsService.SetSetting(SettingType.Default, SettingKey.GraphTenantId, model.GraphEmailTenantId);
                Container.SettingsService.SetSetting(SettingType.Default, SettingKey.GraphClientId, model.GraphEmailClientId);
                // Works like the SMTP password: an empty client secret field keeps the stored one,
                // and a new secret is encrypted and saved as SystemSecure.
                if(!string.IsNullOrEmpty(model.GraphEmailClientSecret))
                    Container.SettingsService.SetSetting(SettingType.SystemSecure, SettingKey.GraphClientSecret, Container.SecurityService.EncryptString(model.GraphEmailClientSecret));
                // The bool is stored as its string form, "True" or "False".
                Container.SettingsService.SetSetting(SettingType.Default, SettingKey.UseGraphEmail, model.UseGraphEmail.ToString());
                
                // Update(true) is called after all the writes and before redirecting to the system
                // settings page.
                Container.SettingsService.Update(true);

                return new RedirectResult(NavigateHelper.ToSystemSettings);
            }

            // The invalid path builds the same four lists as the GET, so the form can be shown
            // again with its dropdowns.
            model.TimezoneList = new SelectList(TimeZoneInfo.GetSystemTimeZones().Cast<TimeZoneInfo>().Select(s => new { ID = s.Id, Name = s.DisplayName }), "ID", "Name");
            model.LocaleList = new SelectList(global::System.Globalization.CultureInfo.GetCultures(global::System.Globalization.CultureTypes.InstalledWin32Cultures).Cast<global::System.Globalization.CultureInfo>().OrderBy(o => o.DisplayName).Select(s => new { ID = s.Name, Name = s.DisplayName }), "ID", "Name");
            model.ThemeList = new SelectList(GetThemeOptions(), "Value", "Text");
            model.ProjectViewList = new SelectList(GetProjectViewOptions(), "Value", "Text");

            return View(model);
        }

        /// <summary>
        /// Turns the enum member into its name, so SettingKey.AppTitle looks up "AppTitle".
        /// </summary>
        private Setting GetSetting(SettingKey key)
        {
            return GetSetting(key.ToString());
        }

        private Setting GetSetting(string key)
        {
            // The fallback names the key and has the System type with a null Value, so callers can
            // read .Value without a null check.
            return Container.SettingsService.GetSettingObject(key, new Setting() { Name = key, Type = SettingType.System, Value = null });
        }

        [Route("settings/groups")]
        public ActionResult Groups()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // Lists every project group as a ProjectGroupViewModel.
            return View(Container.DataService.ProjectGroupsListGet().Select(p => new ProjectGroupViewModel(p)));
        }

        [Route("settings/groups/edit/{id?}"), AdminAuthorize]
        public ActionResult Groups_Edit(int? id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // A missing id or an unknown id gives an empty ProjectGroup, so the one view serves
            // both create and edit.
            var viewModel = id.HasValue ?
                new ProjectGroupViewModel(Container.DataService.ProjectGroupsGet(id.Value) ?? new ProjectGroup()) :
                new ProjectGroupViewModel(new ProjectGroup());

            return View(viewModel);
        }

        [Route("settings/groups/edit/{id?}"), HttpPost, ValidateAntiForgeryToken, AdminAuthorize]
        public ActionResult Groups_Edit(ProjectGroupViewModel model)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (ModelState.IsValid)
            {
                // Only Name and Description are copied onto the stored group; an ID above zero
                // that no longer exists writes nothing and still redirects.
                if (model.ID > 0)
                {
                    var group = Container.DataService.ProjectGroupsGet(model.ID);
                    if (group != null)
                    {
                        group.Name = model.Name;
                        group.Description = model.Description;
                        Container.DataService.ProjectGroupsUpdate(group);
                    }
                }
                else
                {
                    Container.DataService.ProjectGroupsAdd(new ProjectGroup { Name = model.Name, Description = model.Description });
                }
                return new RedirectResult(NavigateHelper.ToGroups);
            }
            return View(model);
        }

        [Route("settings/groups/delete/{id}"), AdminAuthorize]
        public ActionResult Groups_Delete(int id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // The confirmation page is shown only for an existing group; otherwise the user
            // returns to the group list.
            var existing = Container.DataService.ProjectGroupsGet(id);
            if (existing != null)
            {
                return View(new ProjectGroupViewModel(existing));
            }
            return new RedirectResult(NavigateHelper.ToGroups);
        }

        [Route("settings/groups/delete/{id}"), HttpPost, AdminAuthorize, ValidateAntiForgeryToken]
        public ActionResult Groups_Delete(int id, bool delete)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (delete)
            {
                // The group is looked up and passed straight to ProjectGroupsDelete, so deleting
                // an id with no record passes along the result of that lookup.
                Container.DataService.ProjectGroupsDelete(Container.DataService.ProjectGroupsGet(id));
            }
            return new RedirectResult(NavigateHelper.ToGroups);
        }

        [Route("settings/dashboards")]
        public ActionResult Dashboards()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // Lists every dashboard as a DashboardViewModel.
            return View(Container.DataService.DashboardListGet().Select(p => new DashboardViewModel(p)));
        }

        [Route("settings/dashboards/edit/{id?}"), AdminAuthorize]
        public ActionResult Dashboard_Edit(int? id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            var viewModel = id.HasValue ?
                new DashboardViewModel(Container.DataService.DashboardGet(id.Value) ?? new Dashboard()) :
                new DashboardViewModel(new Dashboard());

            return View(viewModel);
        }

        [Route("settings/dashboards/edit/{id?}"), HttpPost, ValidateAntiForgeryToken, AdminAuthorize]
        public ActionResult Dashboard_Edit(DashboardViewModel model)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (ModelState.IsValid)
            {
                // Updates copy Name, Description and DefaultView; an ID of zero or less adds a new
                // dashboard with those three fields.
                if (model.ID > 0)
                {
                    var group = Container.DataService.DashboardGet(model.ID);
                    if (group != null)
                    {
                        group.Name = model.Name;
                        group.Description = model.Description;
                        group.DefaultView = model.DefaultView;

                        Container.DataService.DashboardUpdate(group);
                    }
                }
                else
                {
                    Container.DataService.DashboardAdd(new Dashboard { Name = model.Name, Description = model.Description, DefaultView = model.DefaultView });
                }
                return new RedirectResult(NavigateHelper.ToDashboards);
            }
            return View(model);
        }

        [Route("settings/dashboards/delete/{id}"), AdminAuthorize]
        public ActionResult Dashboard_Delete(int id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // The confirmation page is shown only for an existing dashboard; otherwise the user
            // returns to the dashboard list.
            var existing = Container.DataService.DashboardGet(id);
            if (existing != null)
            {
                return View(new DashboardViewModel(existing));
            }
            return new RedirectResult(NavigateHelper.ToDashboards);
        }

        [Route("settings/dashboards/delete/{id}"), HttpPost, AdminAuthorize, ValidateAntiForgeryToken]
        public ActionResult Dashboard_Delete(int id, bool delete)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (delete)
            {
                // Like Groups_Delete, the result of the lookup goes straight to DashboardDelete.
                Container.DataService.DashboardDelete(Container.DataService.DashboardGet(id));
            }
            return new RedirectResult(NavigateHelper.ToDashboards);
        }

        /// <summary>
        /// Builds the certificate dropdown and sets IsInstalled when the Key setting already holds
        /// a non-empty value.
        /// </summary>
        [AdminAuthorize]
        public ActionResult EncryptionKey()
        {
            var viewModel = new EncryptionKeyViewModel();

            viewModel.CertificateList = new SelectList(GetCertificateViewOptions(), "Value", "Text");
            viewModel.IsInstalled = !string.IsNullOrEmpty(Container.SettingsService.GetSetting<string>(SettingKey.Key));

            return View(viewModel);
        }

        [AdminAuthorize]
        public ActionResult EncryptionKeyInstalled()
        {
            return View();
        }

        [AdminAuthorize, HttpPost, ValidateAntiForgeryToken]
        public ActionResult EncryptionKey(EncryptionKeyViewModel model)
        {
            if (ModelState.IsValid) 
            {
                // The certificate value has the form Location;Thumbprint, as written by
                // GetCertificateViewOptions; the first part selects the store and the second is
                // the thumbprint to find.
                var parts = new StringSplit(model.Certificate, ';');

                // The store location is parsed without regard to case, so both LocalMachine and
                // localmachine open the same store.
                using (var x509Store = new X509Store((StoreLocation)Enum.Parse(typeof(StoreLocation), parts.Value1, true)))
                {
                    x509Store.Open(OpenFlags.ReadOnly);

                    var certificate = x509Store.Certificates.Find(X509FindType.FindByThumbprint, parts.Value2, false).OfType<X509Certificate2>().FirstOrDefault();

                    // A certificate without a usable private key stops the install with an
                    // ApplicationException that names the thumbprint; nothing has been saved at
                    // this point.
                    if (!certificate.HasPrivateKey || certificate.PrivateKey == null)
                        throw new ApplicationException(string.Format("The Certificate with thumbprint '{0}' requires a Private Key to enable Encryption/Decryption.", parts.Value2));

                    Container.SettingsService.SetSetting(SettingType.Default, SettingKey.Certificate, model.Certificate);
                    // The chosen certificate is saved with the encrypted key. The key is stored
                    // only as Base64 RSA output from the certificate's public key, never as the
                    // posted hex text.
                    Container.SettingsService.SetSetting(SettingType.Default, SettingKey.Key, Encrypt(certificate, FromFormattedKey(model.Key)));

                    // The cached DefaultSecurityService.EncryptionKey entry is removed so the next
                    // lookup reads the key just stored.
                    Cache.ExpireCacheItem("DefaultSecurityService.EncryptionKey");

                    return Redirect(NavigateHelper.ToEncryptionKeyInstalled());
                }
            }

            // The invalid path builds the certificate list and IsInstalled again, because neither
            // is posted back with the form.
            model.CertificateList = new SelectList(GetCertificateViewOptions(), "Value", "Text");
            model.IsInstalled = !string.IsNullOrEmpty(Container.SettingsService.GetSetting<string>(SettingKey.Key));

            return View(model);
        }

        /// <summary>
        /// Binds with no prefix, so request fields match the property names directly.
        /// </summary>
        private void BindModel<T>(T model)
        {
            BindModel<T>(model, null);
        }

        private void BindModel<T>(T model, string prefix)
        {
            // The binder and metadata come from model.GetType() rather than T, so properties
            // declared on the concrete subclass are bound too. Binding errors go into this
            // controller's ModelState.
            var binder = Binders.GetBinder(model.GetType());
            var bindingContext = new ModelBindingContext()
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(() => model, model.GetType()),
                ModelName = prefix,
                ModelState = ModelState,
                ValueProvider = ValueProvider
            };

            binder.BindModel(ControllerContext, bindingContext);
        }

        /// <summary>
        /// The first entry, "[Default]", has an empty value; after it comes each .css file in
        /// ~/Content/Theme, named without its extension. For example, dark.css appears as dark,
        /// with value dark.
        /// </summary>
        private IEnumerable<SelectListItem> GetThemeOptions()
        {
            var list = new List<SelectListItem>();
            list.Add(new SelectListItem { Text = "[Default]", Value = string.Empty });

            var d = new DirectoryInfo(Server.MapPath("~/Content/Theme"));

            FileInfo[] smFiles = d.GetFiles("*.css");
            foreach (FileInfo file in smFiles)
            {
                list.Add(new SelectListItem { Text = Path.GetFileNameWithoutExtension(file.Name), Value = Path.GetFileNameWithoutExtension(file.Name) });
            }

            return list;
        }

        private IEnumerable<SelectListItem> GetProjectViewOptions()
        {
            // A fixed pair of options; List and Card are both the text and the value stored in
            // DefaultProjectView.
            return new List<SelectListItem>() { new SelectListItem() { Text = "List", Value = "List" }, new SelectListItem() { Text = "Card", Value = "Card" } };
        }

        /// <summary>
        /// Gathers certificates from the LocalMachine store and then the CurrentUser store. Each
        /// must match the KeyEncipherment key usage and have a private key. A SecurityException on
        /// either store is swallowed, so that store adds no entries rather than breaking the page.
        /// </summary>
        private IEnumerable<SelectListItem> GetCertificateViewOptions()
        {
            var list = new List<SelectListItem>();

            try
            {
                using (var x509Store = new X509Store(StoreLocation.LocalMachine))
                {
                    x509Store.Open(OpenFlags.ReadOnly);
                    // LocalMachine entries show the subject with the thumbprint in brackets.
                    // CurrentUser entries below show only the subject, though both values carry
                    // the location and thumbprint.
                    list.AddRange(x509Store.Certificates.Find(X509FindType.FindByKeyUsage, "KeyEncipherment", false).OfType<X509Certificate2>().Where(c => c.HasPrivateKey).Select(cert => new SelectListItem { Text = cert.SubjectName.Name + " [" + cert.Thumbprint + "]", Value = string.Format("{0};{1}", StoreLocation.LocalMachine, cert.Thumbprint) }));
                }
            }
            catch (global::System.Security.SecurityException) { }

            try
            {
                using (var x509Store = new X509Store(StoreLocation.CurrentUser))
                {
                    x509Store.Open(OpenFlags.ReadOnly);
                    list.AddRange(x509Store.Certificates.Find(X509FindType.FindByKeyUsage, "KeyEncipherment", false).OfType<X509Certificate2>().Where(c => c.HasPrivateKey).Select(cert => new SelectListItem { Text = cert.SubjectName.Name, Value = string.Format("{0};{1}", StoreLocation.CurrentUser, cert.Thumbprint) }));
                }
            }
            catch (global::System.Security.SecurityException) { }

            return list;
        }

        /// <summary>
        /// Removes dashes and reads each pair of hex digits as one byte. For example, 0A-ff-10
        /// becomes 0Aff10 and then the bytes 0x0A, 0xFF, 0x10. An odd digit count makes the last
        /// Substring throw, and a non-hex pair makes Convert.ToByte throw FormatException.
        /// </summary>
        private byte[] FromFormattedKey(string key)
        {
            var keyStr = key.Replace("-", "");

            return Enumerable.Range(0, keyStr.Length)
                     .Where(x => x % 2 == 0)
                     .Select(x => Convert.ToByte(keyStr.Substring(x, 2), 16))
                     .ToArray();
        }

        /// <summary>
        /// Encrypts with the certificate's RSA public key and OAEP SHA-256 padding, then returns
        /// Base64 text for storage as a string setting. Only the matching private key can reverse
        /// it.
        /// </summary>
        private string Encrypt(X509Certificate2 Certificate, byte[] bytestoEncrypt)
        {
            var rsaProvider = Certificate.GetRSAPublicKey();
            var encrypted = rsaProvider.Encrypt(bytestoEncrypt, global::System.Security.Cryptography.RSAEncryptionPadding.OaepSHA256);

            return Convert.ToBase64String(encrypted);
        }
    }
}
