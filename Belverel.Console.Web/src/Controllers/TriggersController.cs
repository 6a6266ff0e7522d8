/*
 * Serves the MVC pages that list, view, add, copy, edit, delete, export and reset triggers, all
 * read and written through Container.DataService. Each trigger stores a type string that names a
 * handler, plus a ConfigurationData string. The per-type settings form is built by reflection over
 * the designer attributes of a data-type object from DesignerHelper. GetGenericViewModel turns
 * stored or posted values into form rows for the partial views. TriggerGetConfigurationData reads
 * the posted form back into that object, records validation errors in ModelState, and has the
 * handler's TransformMessage produce the stored string. Add and Edit posts therefore check
 * ModelState a second time after building the configuration.
 */
using Belverel.Console.Handlers;
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Factories;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Mvc;
using System.Xml;

namespace Belverel.Console.Web.Controllers
{
    /// <summary>
    /// Every action needs UserAuthorize; actions that change triggers or export configuration also
    /// carry AdminAuthorize.
    /// </summary>
    [UserAuthorize]
    public class TriggersController : DefaultController
    {
        public TriggersController(IServiceContainer container) : base(container)
        {
        }

        public ActionResult Index()
        {
            this.ViewData["MenuItem"] = TabPage.Triggers.ToString();

            // Each stored trigger is wrapped with the TimeZoneManager, and the list is sorted by
            // Name before the view sees it.
            var model = Container.DataService.TriggerGetList().OrderBy(o => o.Name).Select(p => new TriggerViewModel(this.TimeZoneManager, p));

            return this.View(model);
        }

        /// <summary>
        /// Read-only detail page. An unknown id redirects to the trigger list instead of returning
        /// an error status.
        /// </summary>
        public ActionResult Open(int id)
        {
            this.ViewData["MenuItem"] = TabPage.Triggers.ToString();

            var storedTrigger = Container.DataService.TriggerGet(id);

            if (storedTrigger != null)
            {
                var trigger = new TriggerViewModel(this.TimeZoneManager, storedTrigger);
                // The view model does not carry the dependency choices, so they are loaded here
                // for the drop-down.
                trigger.DependencyList = new SelectList(Container.DataService.ServiceGetDependencyList());

                return this.View(trigger);
            }

            return new RedirectResult(NavigateHelper.ToTriggers);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        public ActionResult Copy(TriggerViewModel model)
        {
            this.ViewData["MenuItem"] = TabPage.Triggers.ToString();

            // The copy takes only its Name from the posted model. Type, status, content,
            // dependency and configuration all come from the stored trigger with model.ID.
            if (this.ModelState.IsValid)
            {
                var oldTrigger = Container.DataService.TriggerGet(model.ID);

                if (oldTrigger != null)
                {
                    // Starts from a fresh view model, so the copy gets new creation fields
                    // (current user, UTC now) and not the source's audit values.
                    var newTrigger = TriggerViewModel.NewTrigger(this.TimeZoneManager);
                    newTrigger.Name = model.Name;
                    newTrigger.Type = oldTrigger.Type;
                    newTrigger.Status = oldTrigger.Status;
                    newTrigger.Content1 = oldTrigger.Content1;
                    newTrigger.DependencyName = oldTrigger.DependencyName;
                    newTrigger.CreatedBy = HttpContextHelper.UserName;
                    newTrigger.Created = TimeZoneManager.UtcNow;
                    newTrigger.ConfigurationData = oldTrigger.ConfigurationData;

                    Container.DataService.TriggerAdd(newTrigger.ToTrigger());

                    return new RedirectResult(NavigateHelper.ToTrigger(newTrigger.ID));
                }
            }

            // An invalid model or a missing source trigger ends here, which surfaces as an
            // unhandled exception rather than a redisplayed form.
            throw new ApplicationException();
        }

        /// <summary>
        /// GET form for editing. It mirrors Open but serves the edit view to admins.
        /// </summary>
        [AdminAuthorize]
        public ActionResult Edit(int id)
        {
            this.ViewData["MenuItem"] = TabPage.Triggers.ToString();

            var storedTrigger = Container.DataService.TriggerGet(id);

            if (storedTrigger != null)
            {
                var trigger = new TriggerViewModel(this.TimeZoneManager, storedTrigger);
                trigger.DependencyList = new SelectList(Container.DataService.ServiceGetDependencyList());

                return this.View(trigger);
            }

            return new RedirectResult(NavigateHelper.ToTriggers);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        [ValidateInput(false)]
        public ActionResult Edit(TriggerViewModel model)
        {
            this.ViewData["MenuItem"] = TabPage.Triggers.ToString();

            if (this.ModelState.IsValid)
            {
                var updatedTrigger = Container.DataService.TriggerGet(model.ID);

                updatedTrigger.Name = model.Name;
                // The Enabled check box maps onto the two-state TriggerStatus.
                updatedTrigger.Status = model.Enabled ? TriggerStatus.Enabled : TriggerStatus.Disabled;
                updatedTrigger.Content1 = model.Content1;
                // A posted "[Any]" or an empty selection is stored as a null dependency name.
                updatedTrigger.DependencyName = GetDependencyName(model.DependencyName);

                updatedTrigger.UpdatedBy = HttpContextHelper.UserName;
                updatedTrigger.Updated = TimeZoneManager.UtcNow;
                // Rebuilding the configuration from the posted form can add ModelState errors for
                // designer fields. The stored ConfigurationData is passed in so that unchanged
                // password fields keep their old values.
                updatedTrigger.ConfigurationData = TriggerGetConfigurationData(model, updatedTrigger.ConfigurationData);

                // Checked again because TriggerGetConfigurationData may have invalidated the model
                // after the first check passed.
                if (this.ModelState.IsValid)
                {
                    // Only the metadata update is called here; the reassigned ConfigurationData
                    // travels on the same trigger object.
                    Container.DataService.TriggerUpdateMetaData(updatedTrigger);

                    return new RedirectResult(NavigateHelper.ToTrigger(model.ID));
                }
            }

            //Reload the DependencyList for SelectList
            model.DependencyList = new SelectList(Container.DataService.ServiceGetDependencyList());

            // Failed validation re-renders the posted model, with its errors, without saving.
            return this.View(model);
        }

        [AdminAuthorize]
        public ActionResult Add(string id)
        {
            this.ViewData["MenuItem"] = TabPage.Triggers.ToString();

            // With no handler id the user first picks a trigger type from the discovered handlers,
            // sorted by DisplayName.
            if (string.IsNullOrEmpty(id))
            {
                var viewModel = Container.DiscoveryService.TriggerHandlers.Values.OrderBy(o => o.DisplayName);

                return this.View("Select", viewModel);
            }
            else
            {
                // ModelState is cleared so the new, empty form is not shown with validation errors
                // from binding the id.
                this.ModelState.Clear();

                // The id is used directly as a key into the discovered handlers, and the handler's
                // TypeName becomes the new trigger's Type.
                var handler = Container.DiscoveryService.TriggerHandlers[id];

                var model = new TriggerViewModel(this.TimeZoneManager) { Type = handler.TypeName };
                model.DependencyList = new SelectList(Container.DataService.ServiceGetDependencyList());

                return this.View(model);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        [ValidateInput(false)]
        public ActionResult Add(TriggerViewModel model)
        {
            this.ViewData["MenuItem"] = TabPage.Triggers.ToString();

            if (this.ModelState.IsValid)
            {
                // Both the created and updated audit fields get the same user and timestamp on
                // insert.
                var trigger = model.ToTrigger();
                trigger.CreatedBy = HttpContextHelper.UserName;
                trigger.Created = TimeZoneManager.UtcNow;
                trigger.UpdatedBy = HttpContextHelper.UserName;
                trigger.Updated = TimeZoneManager.UtcNow;
                // Passing the model's configuration as the starting value lets the reflection step
                // below fill in the posted designer fields.
                trigger.ConfigurationData = TriggerGetConfigurationData(model, trigger.ConfigurationData);
                trigger.DependencyName = GetDependencyName(model.DependencyName);

                // Second check: configuration parsing above may have added field errors.
                if (this.ModelState.IsValid)
                {
                    Container.DataService.TriggerAdd(trigger);

                    // The redirect uses the ID read from the trigger object after TriggerAdd.
                    return new RedirectResult(NavigateHelper.ToTrigger(trigger.ID));
                }
            }

            //Reload the DependencyList for SelectList
            model.DependencyList = new SelectList(Container.DataService.ServiceGetDependencyList());

            // Invalid input redisplays the Add view with the reloaded dependency list.
            return this.View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        public ActionResult Delete(TriggerViewModel model)
        {
            this.ViewData["MenuItem"] = TabPage.Triggers.ToString();

            if (this.ModelState.IsValid)
            {
                // Deletion uses only the posted ID; an invalid model throws below instead of
                // redirecting.
                Container.DataService.TriggerDelete(model.ID);

                return this.Redirect(NavigateHelper.ToTriggers);
            }

            throw new ApplicationException();
        }

        /// <summary>
        /// Exports one trigger as an indented XML document written straight to the response, using
        /// the root element "Trigger" with a version attribute.
        /// </summary>
        [AdminAuthorize]
        public ActionResult Config(int id)
        {
            var trigger = Container.DataService.TriggerGet(id);

            if (trigger != null)
            {
                // Content and headers already in the response are cleared so that only the XML
                // follows.
                this.Response.ClearContent();
                this.Response.ClearHeaders();
                this.Response.ContentType = "text/xml";

                // The parameterless UTF8Encoding writes no byte-order mark, and the XmlTextWriter
                // declares UTF-8 in the XML declaration.
                var encoding = new UTF8Encoding();
                var writer = new XmlTextWriter(this.Response.OutputStream, encoding) { Formatting = Formatting.Indented };

                writer.WriteStartDocument();

                writer.WriteStartElement("Trigger");
                writer.WriteAttributeString("version", "5.0");

                writer.WriteElementString("Name", trigger.Name);
                writer.WriteElementString("Description", trigger.Content1);
                writer.WriteElementString("Type", trigger.Type);
                writer.WriteElementString("DependencyName", trigger.DependencyName);
                // Enabled is written as the Boolean.ToString form, "True" or "False".
                writer.WriteElementString("Enabled", (trigger.Status == TriggerStatus.Enabled).ToString());

                writer.WriteStartElement("ConfigurationData");

                try
                {
                    // When ConfigurationData parses as XML its nodes are embedded as child
                    // elements. An empty value leaves ConfigurationData as an empty element.
                    if (!string.IsNullOrEmpty(trigger.ConfigurationData))
                    {
                        var doc = new XmlDocument();
                        doc.LoadXml(trigger.ConfigurationData);
                        doc.WriteContentTo(writer);
                    }
                }
                catch (XmlException)
                {
                    // Configuration that is not well-formed XML is written as escaped text. This
                    // works because LoadXml fails before anything from the document reaches the
                    // writer.
                    writer.WriteString(trigger.ConfigurationData);
                }

                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteEndDocument();
                writer.Flush();

                // The XML is already in the output stream, so an empty ContentResult is returned
                // to add nothing further.
                return new ContentResult();
            }

            // Unlike Open and Edit, a missing trigger here yields a 404 status rather than a
            // redirect.
            return new HttpStatusCodeResult(HttpStatusCode.NotFound);
        }

        //Build The Configuration String Partial View
        public ActionResult StringBuilderPartialView()
        {
            // SettingsService.Update(true) is called before the settings are read for the builder.
            Container.SettingsService.Update(true);

            var tokeniser = new Tokeniser(Container.SettingsService, Container.SecurityService);

            var model = new ConfigurationStringBuilderViewModel();
            // Only Text, NumberRange, List and ListBox settings are offered, plus the HttpUrlHost
            // setting matched by name regardless of its type. They are sorted by name.
            model.Settings = Container.SettingsService.GetSettings().Where(w => w.Type == SettingType.Text || w.Type == SettingType.NumberRange || w.Type == SettingType.List || w.Type == SettingType.ListBox || w.Name == SettingKey.HttpUrlHost.ToString())
                .OrderBy(o => o.Name).Select(p => new SettingViewModel(p));
            // The tokens come from the static default trigger token list, sorted by key.
            model.Tokens = Tokeniser.GetDefaultTriggerTokenList().OrderBy(o => o.Key).Select(p => new TokenViewModel(p));

            return this.PartialView(model);
        }

        // Open Configuration Partial View
        public ActionResult GenericTriggerEditPartialView(int id, string handler)
        {
            // The handler type is used only when id matches no stored trigger, which is how the
            // Add page shows an empty form for a chosen type.
            var model = GetGenericViewModel(id, handler);
            return this.PartialView(model);
        }

        // Display Configuration Partial View
        public ActionResult GenericTriggerPartialView(int id)
        {
            // Passing a null handler means an unknown id gives a trigger with no type, so the
            // model comes back with IsValid false and no fields.
            var model = GetGenericViewModel(id, null);
            return this.PartialView(model);
        }

        /// <summary>
        /// Builds one form row per designer-marked property of the trigger type's configuration
        /// object. Each row's value prefers a posted form field over the stored property, so a
        /// redisplayed form keeps the user's input. On POST, required and format errors go into
        /// ModelState.
        /// </summary>
        private ConfigurationViewModel<System.Collections.Generic.IList<ConfigurationItemViewModel>> GetGenericViewModel(int id, string handlerType)
        {
            // Validation errors are only raised on POST, so a GET shows empty required fields
            // without complaint.
            var isPost = this.Request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase);

            var trigger = Container.DataService.TriggerGet(id);

            //Work for new trigger
            if (trigger == null)
            {
                // A placeholder trigger with the requested type and no configuration, used for new
                // triggers.
                trigger = new Trigger();
                trigger.Type = handlerType;
            }

            var triggerType = Type.GetType(trigger.Type);
            var handler = TriggerHandlerFactory.GetHandler(Container, trigger.Type);

            // When no handler is found, the description falls back to the raw type string and
            // IsValid is false, so the view can show that the type is unknown.
            var viewModel = new ConfigurationViewModel<System.Collections.Generic.IList<ConfigurationItemViewModel>>
            {
                ID = trigger.ID,
                Description = handler != null ? DesignerHelper.GetDescription(triggerType) : trigger.Type,
                ConfigurationData = new System.Collections.Generic.List<ConfigurationItemViewModel>(),
                IsValid = handler != null
            };

            if (handler != null)
            {
                var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty;

                // The configuration object is created from the handler and the stored
                // ConfigurationData string. Its properties supply the initial values read through
                // GetProperty below.
                var datatype = DesignerHelper.GetDataTypeInstance(triggerType, handler, trigger.ConfigurationData);
                var datatypeType = datatype.GetType();

                var dictDesigner = DesignerHelper.GetDesignerFields(datatype.GetType());
                // Form keys are matched case-insensitively against property names.
                var formValues = new System.Collections.Generic.Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                this.Request.Form.CopyTo(formValues);

                foreach (string propertyName in dictDesigner.Keys)
                {
                    var designerAttribute = dictDesigner[propertyName];

                    var configurationItemViewModel = new ConfigurationItemViewModel
                    {
                        Name = propertyName,
                        ControlType = designerAttribute.ControlType,
                        Description = designerAttribute.Description,
                        Rows = designerAttribute.Rows
                    };

                    switch (designerAttribute.ControlType)
                    {
                        case DesignerControlType.SelectList:
                            // Unlike the other cases, a non-string property value becomes null
                            // here because of the "as string" cast.
                            configurationItemViewModel.Value = formValues.ContainsKey(configurationItemViewModel.Name) ? formValues[configurationItemViewModel.Name] as string : datatypeType.InvokeMember(propertyName, flags, null, datatype, null) as string;
                            Type listValuesSource = designerAttribute.ListValuesDataSource;

                            if (listValuesSource != null)
                            {
                                // ListValuesDataSource is a type constructed through a constructor
                                // that takes the DataService, and its instance is used as the
                                // sequence of DesignerListItem.
                                var list = listValuesSource.InvokeMember(
                                    name: listValuesSource.Name,
                                    invokeAttr: System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance,
                                    binder: null,
                                    target: null,
                                    args: new object[] { Container.DataService },
                                    culture: CultureInfo.InvariantCulture) as System.Collections.Generic.IEnumerable<DesignerListItem>;

                                // The selected value is chosen by Value before the loop below
                                // swaps the row's Value for display text.
                                configurationItemViewModel.ListValues = new SelectList(list.Select(p => new { Text = p.Text, Value = p.Value }), "Value", "Text", configurationItemViewModel.Value);

                                // The row's Value is replaced with the Text of the first item
                                // whose Value matches exactly (case-sensitive). For example, a
                                // stored value of "2" shows as that item's label.
                                foreach (var item in list)
                                {
                                    if (string.Compare(item.Value, configurationItemViewModel.Value, false) == 0)
                                    {
                                        configurationItemViewModel.Value = item.Text;
                                        break;
                                    }
                                }
                            }

                            break;
                        case DesignerControlType.ConnectionProperties:
                            configurationItemViewModel.Value = formValues.ContainsKey(configurationItemViewModel.Name) ? formValues[configurationItemViewModel.Name] as string : Convert.ToString(datatypeType.InvokeMember(propertyName, flags, null, datatype, null));

                            // A required connection field that is empty is accepted when the form
                            // also posts a non-empty "ConnectionLibrary" value.
                            if (isPost && designerAttribute.RequiredField && string.IsNullOrEmpty(configurationItemViewModel.Value))
                            {
                                var connectionLibraryValue = formValues.ContainsKey("ConnectionLibrary") ? formValues["ConnectionLibrary"] as string : null;

                                if (string.IsNullOrEmpty(connectionLibraryValue))
                                {
                                    this.ModelState.AddModelError(propertyName, "Required Field");
                                }
                            }

                            break;

                        case DesignerControlType.TimeSpanTokenProperty:
                            configurationItemViewModel.Value = formValues.ContainsKey(configurationItemViewModel.Name) ? formValues[configurationItemViewModel.Name] as string : Convert.ToString(datatypeType.InvokeMember(propertyName, flags, null, datatype, null));

                            if (isPost)
                            {

                                // An empty required field is reported once as "Required Field". A
                                // non-empty value must be either a token or an eight-character
                                // time span.
                                if (designerAttribute.RequiredField && string.IsNullOrEmpty(configurationItemViewModel.Value))
                                {
                                    this.ModelState.AddModelError(propertyName, "Required Field");
                                }
                                // For example, "00:05:00" passes as a time span and "{{Name}}"
                                // passes as a token, but "5 minutes" adds "Invalid Value".
                                if (!string.IsNullOrEmpty(configurationItemViewModel.Value) && !IsTokenValue(configurationItemViewModel.Value) && !IsTimeSpanValue(configurationItemViewModel.Value))
                                {
                                    this.ModelState.AddModelError(propertyName, "Invalid Value");
                                }
                            }

                            break;

                        default:
                            // Convert.ToString turns non-string properties such as numbers or
                            // booleans into text for the form.
                            configurationItemViewModel.Value = formValues.ContainsKey(configurationItemViewModel.Name) ? formValues[configurationItemViewModel.Name] as string : Convert.ToString(datatypeType.InvokeMember(propertyName, flags, null, datatype, null));

                            if (isPost && designerAttribute.RequiredField && string.IsNullOrEmpty(configurationItemViewModel.Value))
                            {
                                this.ModelState.AddModelError(propertyName, "Required Field");
                            }

                            break;
                    }

                    viewModel.ConfigurationData.Add(configurationItemViewModel);
                }
            }

            return viewModel;
        }

        /// <summary>
        /// Writes each posted designer field onto a configuration object built from
        /// currentConfiguration, validates on POST, then returns the handler's TransformMessage
        /// result as the new configuration string. If no handler is found for the type,
        /// currentConfiguration is returned unchanged and nothing is validated.
        /// </summary>
        private string TriggerGetConfigurationData(TriggerViewModel trigger, string currentConfiguration)
        {
            var isPost = this.Request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase);

            var handler = TriggerHandlerFactory.GetHandler(Container, trigger.Type);

            if (handler == null)
            {
                return currentConfiguration;
            }

            var triggerType = Type.GetType(trigger.Type);

            //Flags to set Property
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.SetProperty;

            //Create a new TriggerTypeConfigurationData Object
            var datatype = DesignerHelper.GetDataTypeInstance(triggerType, handler, currentConfiguration);
            var datatypeType = datatype.GetType();

            //Walk through our attribues and get the values from our fields
            var dictDesigner = DesignerHelper.GetDesignerFields(datatype.GetType());
            // This case-insensitive copy is used only to look up "ConnectionLibrary"; the field
            // values themselves come from Request.Form.
            var formValues = new System.Collections.Generic.Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            this.Request.Form.CopyTo(formValues);

            foreach (string propertyName in dictDesigner.Keys)
            {
                var designerAttribute = dictDesigner[propertyName];

                // Request.Form yields null for a field that was not posted, and joins repeated
                // fields with commas.
                var formValue = this.Request.Form[propertyName];

                switch (designerAttribute.ControlType)
                {
                    case DesignerControlType.SelectList:
                        datatypeType.InvokeMember(propertyName, flags, null, datatype, new object[] { formValue });
                        break;

                    case DesignerControlType.CheckBox:
                        // The posted value is normalised to a bool and then back to the helper's
                        // bool string before it is stored.
                        datatypeType.InvokeMember(propertyName, flags, null, datatype, new object[] { BooleanHelper.GetBoolString(BooleanHelper.GetBoolValue(formValue)) });
                        break;

                    case DesignerControlType.PasswordEntry:
                        // The masked placeholder "********" (matched case-sensitively) means the
                        // user did not change the password. The property is then left holding the
                        // value loaded from currentConfiguration.
                        if (string.Compare(this.Request.Form[propertyName], "********", false) != 0)
                        {
                            datatypeType.InvokeMember(propertyName, flags, null, datatype, new object[] { formValue });
                        }

                        break;

                    case DesignerControlType.CheckBoxList:

                        // Seven check boxes, suffixed _0 to _6, are packed into flags. Boxes _0 to
                        // _5 map to 2 to 64, and _6 maps to 1. For example, ticking _0 and _6
                        // gives 2 | 1 = 3.
                        var checkBoxList = 0;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_0"]))
                            checkBoxList = checkBoxList | 2;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_1"]))
                            checkBoxList = checkBoxList | 4;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_2"]))
                            checkBoxList = checkBoxList | 8;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_3"]))
                            checkBoxList = checkBoxList | 16;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_4"]))
                            checkBoxList = checkBoxList | 32;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_5"]))
                            checkBoxList = checkBoxList | 64;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_6"]))
                            checkBoxList = checkBoxList | 1;

                        // The packed flags are stored as an int.
                        datatypeType.InvokeMember(propertyName, flags, null, datatype, new object[] { checkBoxList });
                        break;

                    case DesignerControlType.CheckBoxList_n:

                        // Twelve check boxes, suffixed _0 to _11, map to 1 << index. For example,
                        // ticking _0 and _3 gives 1 | 8 = 9.
                        var checkBoxList_n = 0;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_0"]))
                            checkBoxList_n = checkBoxList_n | 1;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_1"]))
                            checkBoxList_n = checkBoxList_n | 2;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_2"]))
                            checkBoxList_n = checkBoxList_n | 4;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_3"]))
                            checkBoxList_n = checkBoxList_n | 8;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_4"]))
                            checkBoxList_n = checkBoxList_n | 16;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_5"]))
                            checkBoxList_n = checkBoxList_n | 32;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_6"]))
                            checkBoxList_n = checkBoxList_n | 64;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_7"]))
                            checkBoxList_n = checkBoxList_n | 128;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_8"]))
                            checkBoxList_n = checkBoxList_n | 256;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_9"]))
                            checkBoxList_n = checkBoxList_n | 512;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_10"]))
                            checkBoxList_n = checkBoxList_n | 1024;

                        if (CheckBoxValue(this.Request.Form[propertyName + "_11"]))
                            checkBoxList_n = checkBoxList_n | 2048;

                        datatypeType.InvokeMember(propertyName, flags, null, datatype, new object[] { checkBoxList_n });
                        break;

                    case DesignerControlType.ConnectionProperties:
                        datatypeType.InvokeMember(propertyName, flags, null, datatype, new object[] { formValue });

                        // As in the display path, an empty required connection field passes when
                        // "ConnectionLibrary" was posted with a value.
                        if (isPost && designerAttribute.RequiredField && string.IsNullOrEmpty(formValue))
                        {
                            var connectionLibraryValue = formValues.ContainsKey("ConnectionLibrary") ? formValues["ConnectionLibrary"] as string : null;

                            if (string.IsNullOrEmpty(connectionLibraryValue))
                            {
                                this.ModelState.AddModelError(propertyName, "Required Field");
                            }
                        }
                        break;

                    case DesignerControlType.TimeSpanTokenProperty:
                        //validate for time span or token property
                        datatypeType.InvokeMember(propertyName, flags, null, datatype, new object[] { formValue });
                        if (isPost)
                        {

                            // The value is assigned before validation, so an invalid time span or
                            // token is still set on the object while ModelState blocks the save.
                            if (!string.IsNullOrEmpty(formValue) && !IsTokenValue(formValue) && !IsTimeSpanValue(formValue))
                            {
                                this.ModelState.AddModelError(propertyName, "Invalid Value");
                            }

                            if (designerAttribute.RequiredField && string.IsNullOrEmpty(formValue))
                            {
                                this.ModelState.AddModelError(propertyName, "Required Field");
                            }
                        }
                        break;

                    default:
                        // Any other control type takes the posted string as is and is only checked
                        // for required presence.
                        datatypeType.InvokeMember(propertyName, flags, null, datatype, new object[] { formValue });

                        if (isPost && designerAttribute.RequiredField && string.IsNullOrEmpty(formValue))
                        {
                            this.ModelState.AddModelError(propertyName, "Required Field");
                        }
                        break;
                }
            }

            //Transform the configuration object to a configuration string
            return triggerType.InvokeMember("TransformMessage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, handler, new object[] { datatype }, CultureInfo.InvariantCulture) as string;
        }

        /// <summary>
        /// MVC check box helpers post "true,false" when a box is ticked, so only Value1 of the
        /// comma split is read as the box state.
        /// </summary>
        private static bool CheckBoxValue(string value)
        {
            var split = new StringSplit(value, ',');
            return BooleanHelper.GetBoolValue(split.Value1);
        }

        /// <summary>
        /// Maps the "[Any]" choice (any case) and empty input to null, and returns other names
        /// unchanged.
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
        /// Only eight-character strings that TimeSpan.TryParse accepts pass. For example,
        /// "01:30:00" passes, while "1:30:00" fails on length.
        /// </summary>
        private static bool IsTimeSpanValue(string value)
        {
            if (!string.IsNullOrEmpty(value) && value.Length == 8)
            {
                if (TimeSpan.TryParse(value, out _))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the positions of "{{" and "}}" and requires more than 2. For example, "{{x}}" gives
        /// 0 + 3 = 3 and passes, while "{{}}" gives 0 + 2 = 2 and fails.
        /// </summary>
        private static bool IsTokenValue(string value)
        {
            // Ignore empty string
            if (!string.IsNullOrEmpty(value) && value.IndexOf("{{") + value.IndexOf("}}") > 2)
            {
                return true;
            }
            return false;
        }

        [AdminAuthorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Reset(bool reset)
        {
            this.ViewData["MenuItem"] = TabPage.Triggers.ToString();

            if (reset)
            {
                Container.DataService.TriggerReset();
            }

            return new RedirectResult(NavigateHelper.ToTriggers);
        }
    }
}
