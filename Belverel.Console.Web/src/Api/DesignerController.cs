/*
 * Serves the XML endpoints behind the step designer for signed-in users. StepViewLayout and
 * StepViewLayoutEdit find a step either in storage by ID or, for a new step, from a handler type
 * name that must match a discovered step handler, then build a dynamic layout and serialize it to
 * the response. Before building the layout, the edit variant rebuilds the step's configuration
 * from the posted form and uploaded file through StepGetConfigurationData. That method creates the
 * handler's data object, binds and validates the posted values into it and into ModelState, sets
 * each designer field according to its control type, and lets the handler turn the object into a
 * configuration string. StepHandlers, TriggerHandlers and WhoAmI write small XML listings straight
 * to the response stream.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Mvc;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Factories;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web.Api
{
    [UserAuthorize]
    public class DesignerController : Controller
    {
        private readonly IServiceContainer Container;

        public DesignerController(IServiceContainer container)
        {
            Container = container;
        }

        ///<summary>
        /// Returns the Step Configuration layout for a Step.
        ///</summary>
        [Route("api/designer/stepviewlayout/{id:int?}")]
        public ActionResult StepViewLayout(int? id, string stepTypeName, bool stepEditMode = false)
        {
            Response.ContentType = "text/xml";

            // At least one of id or stepTypeName is needed to identify the step.
            if (!id.HasValue && string.IsNullOrEmpty(stepTypeName))
            {
                return new HttpNotFoundResult();
            }

            // When an id is given, the stored step is used and stepTypeName is ignored. Otherwise
            // a new, unsaved ProjectStep is built only if the name matches a discovered handler,
            // so a type name from the request reaches Type.GetType only after that check.
            var step = id.HasValue ? Container.DataService.StepGet(id.Value) : IsStepHandlerType(stepTypeName) ? new ProjectStep { Type = stepTypeName } : null;

            if (step != null)
            {
                // GetStepLayout returns null when the step's type cannot be resolved, and that
                // case ends in the not-found result below.
                var layout = GetStepLayout(step, GetLayoutOptions(stepEditMode));

                if (layout != null)
                {
                    // The serializer writes straight to the response, so an EmptyResult is
                    // returned afterwards.
                    DynamicLayoutSerializer.ToXml(layout, Response.OutputStream);

                    return new EmptyResult();
                }
            }

            return new HttpNotFoundResult();
        }

        ///<summary>
        /// Sends back the Edit form for the Step Configuration.
        ///</summary>
        [HttpPost]
        [ValidateInput(false)]
        [Route("api/designer/stepviewlayout/{id:int?}")]
        public ActionResult StepViewLayoutEdit(int? id, string stepTypeName, bool stepEditMode = true)
        {
            Response.ContentType = "text/xml";

            if (!id.HasValue && string.IsNullOrEmpty(stepTypeName))
            {
                return new HttpNotFoundResult();
            }

            var step = id.HasValue ? Container.DataService.StepGet(id.Value) : IsStepHandlerType(stepTypeName) ? new ProjectStep { Type = stepTypeName } : null;

            if (step != null)
            {
                // The configuration is replaced by the one rebuilt from the posted values, with
                // the stored configuration as the starting data, so the returned form shows what
                // was submitted.
                step.ConfigurationData = StepGetConfigurationData(step);

                var layout = GetStepLayout(step, GetLayoutOptions(stepEditMode));

                if (layout != null)
                {
                    DynamicLayoutSerializer.ToXml(layout, Response.OutputStream);

                    return new EmptyResult();
                }
            }

            return new HttpNotFoundResult();
        }

        /// <summary>
        /// Get the Configuration File for a StepHandler Type.
        /// </summary>
        [HttpPost]
        [Route("api/designer/stepconfiguration")]
        [ValidateInput(false)]
        public ActionResult StepConfiguration(string stepTypeName)
        {
            // Unknown handler names are rejected before any type is loaded.
            if (!IsStepHandlerType(stepTypeName))
            {
                return new HttpNotFoundResult();
            }

            var step = new ProjectStep { Type = stepTypeName };

            // Type.GetType returns null when the assembly-qualified name cannot be resolved, and
            // that case leads to a not-found result.
            var type = !string.IsNullOrEmpty(step.Type) ? Type.GetType(step.Type) : null;

            if (type == null)
            {
                return new HttpNotFoundResult();
            }

            // The handler's output is returned unchanged as XML text.
            var result = StepGetConfigurationData(step);

            return new ContentResult { ContentType = "text/xml", Content = result };
        }

        ///<summary>
        /// Returns a list of Step Handlers that can be serialized to XML.
        ///</summary>
        [Route("api/designer/stephandlers")]
        public ActionResult StepHandlers()
        {
            Response.ContentType = "text/xml";

            var writer = new XmlTextWriter(Response.OutputStream, Encoding.UTF8)
            {
                Formatting = Formatting.Indented
            };

            writer.WriteStartDocument();
            writer.WriteStartElement("StepHandlers");

            // Each discovered handler becomes one Handler element. Its TypeName is the value
            // clients send back as stepTypeName, and IsStepHandlerType matches that value
            // ordinally.
            foreach (var step in Container.DiscoveryService.StepHandlers.Values)
            {
                writer.WriteStartElement("Handler");
                writer.WriteAttributeString("Name", step.Name);
                writer.WriteAttributeString("DisplayName", step.DisplayName);
                writer.WriteAttributeString("TypeName", step.TypeName);
                writer.WriteElementString("Description", step.Description);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();

            // The writer is never closed, so this flush is what pushes its buffered output into
            // the response.
            writer.Flush();

            return new EmptyResult();
        }

        ///<summary>
        /// Returns a list of Trigger Handlers that can be serialized to XML.
        ///</summary>
        [Route("api/designer/triggerhandlers")]
        public ActionResult TriggerHandlers()
        {
            Response.ContentType = "text/xml";

            var writer = new XmlTextWriter(Response.OutputStream, Encoding.UTF8)
            {
                Formatting = Formatting.Indented
            };

            writer.WriteStartDocument();
            writer.WriteStartElement("TriggerHandlers");

            // Trigger handlers are listed in the same shape as step handlers.
            foreach (var step in Container.DiscoveryService.TriggerHandlers.Values)
            {
                writer.WriteStartElement("Handler");
                writer.WriteAttributeString("Name", step.Name);
                writer.WriteAttributeString("DisplayName", step.DisplayName);
                writer.WriteAttributeString("TypeName", step.TypeName);
                writer.WriteElementString("Description", step.Description);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();

            writer.Flush();

            return new EmptyResult();
        }

        [Route("api/designer/whoami")]
        public ActionResult WhoAmI()
        {
            // Reports the version resource and the current user name, which fills both Name and
            // LogonName.
            Response.ContentType = "text/xml";

            var writer = new XmlTextWriter(Response.OutputStream, Encoding.UTF8)
            {
                Formatting = Formatting.Indented
            };

            writer.WriteStartDocument();
            writer.WriteStartElement("SystemInfo");
            writer.WriteAttributeString("Version", Library.Resources.GetResource("Version"));

            writer.WriteStartElement("UserInfo");
            writer.WriteAttributeString("Name", HttpContextHelper.UserName);
            writer.WriteAttributeString("LogonName", HttpContextHelper.UserName);
            // A null value makes the writer emit an empty EmailAddress attribute.
            writer.WriteAttributeString("EmailAddress", null);
            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.WriteEndDocument();

            writer.Flush();

            return new EmptyResult();
        }

        /// <summary>
        /// The comparison is ordinal and therefore case-sensitive, and a null or empty name is
        /// never accepted.
        /// </summary>
        private bool IsStepHandlerType(string typeName)
        {
            return !string.IsNullOrEmpty(typeName)
                && Container.DiscoveryService.StepHandlers.Values.Any(h => string.Equals(h.TypeName, typeName, StringComparison.Ordinal));
        }

        private DynamicLayoutGroupList GetStepLayout(ProjectStep step, DynamicLayoutOptions options)
        {
            var type = Type.GetType(step.Type);

            if (type == null)
            {
                return null;
            }

            var handler = StepHandlerFactory.GetHandler(Container, step.Type);
            // The handler and the existing configuration data are used to build the typed data
            // object that the layout describes.
            var dataType = DesignerHelper.GetDataTypeInstance(type, handler, step.ConfigurationData);

            // A data object that implements IStepDataLayout builds its own layout. Otherwise a
            // generic layout is made from its designer fields, with the display name and
            // description taken from the handler type.
            return dataType is IStepDataLayout layout
                 ? layout.GetLayout(Container.DataService, options)
                 : DynamicLayoutGroupList.FromStephandlerDataObject(Container.DataService, DesignerHelper.GetDisplayName(type), DesignerHelper.GetDescription(type), dataType);
        }

        private string StepGetConfigurationData(ProjectStep step)
        {
            var handler = StepHandlerFactory.GetHandler(Container, step.Type);
            var type = Type.GetType(step.Type);

            // With SetProperty, InvokeMember assigns a public instance property by name, and every
            // field below is written this way.
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty;

            var dataobj = DesignerHelper.GetDataTypeInstance(type, handler, step.ConfigurationData);

            var dataobjtype = dataobj.GetType();

            // The order matters: binding fills the object from the posted values, validation
            // records errors for blank required fields, and the switch below then overwrites
            // fields whose values come from uploads or need normalizing.
            BindModel(dataobj, null);

            var fields = DesignerHelper.GetDesignerFields(dataobj.GetType());

            ValidateStepModel(fields, null);

            foreach (var field in fields.Keys)
            {
                var attribute = fields[field];
                // This is the raw posted value for the field, and it is null when the form does
                // not contain it.
                var fieldValue = Request.Form[field];

                //Process controls getting stuff from the request
                switch (attribute.ControlType)
                {
                    case DesignerControlType.Files:
                    {
                        // Only the first uploaded file is read, and only when it is non-empty.
                        // Setting XmlResolver to null stops external resources from being resolved
                        // while loading.
                        if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0)
                        {
                            var xmldoc = new XmlDocument();
                            xmldoc.XmlResolver = null;
                            xmldoc.Load(Request.Files[0].InputStream);

                            // Each Parameter element with a non-empty ConfigKey has its value
                            // moved into settings, and a new Public setting is created only if
                            // none exists yet. The value is then replaced with a placeholder. For
                            // example, ConfigKey="ApiUrl" Value="x" creates the setting ApiUrl
                            // with the value x and rewrites Value to {{ApiUrl}}.
                            foreach (XmlNode node in xmldoc.SelectNodes("//Parameter"))
                            {
                                if (node.Attributes["ConfigKey"] != null && !string.IsNullOrEmpty(node.Attributes["ConfigKey"].Value))
                                {
                                    var setting = node.Attributes["ConfigKey"].Value;
                                    if (!Container.SettingsService.ContainsSetting(setting))
                                    {
                                        Container.SettingsService.SetSetting(SettingType.Public, setting, node.Attributes["Value"].Value);
                                    }

                                    node.Attributes["Value"].Value = $"{{{{{setting}}}}}";
                                }
                            }

                            // Marks the data object as holding a freshly uploaded file before the
                            // field itself is set.
                            dataobjtype.InvokeMember("IsNewUpload", flags, null, dataobj, new object[] {true});

                            dataobjtype.InvokeMember(field, flags, null, dataobj, new object[] {XmlHelper.FormatXmlDocument(xmldoc.DocumentElement, new UTF8Encoding())});

                            // The field's value came from the file, so any Required Field error
                            // that validation added for it is dropped.
                            ModelState.Remove(field);
                        }
                        break;
                    }
                    case DesignerControlType.Xml:
                    {
                        if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0)
                        {
                            using (var sr = new StreamReader(Request.Files[0].InputStream, new UTF8Encoding()))
                            {
                                // Only the first element is stored, as its outer XML, which
                                // includes its whole subtree; a declaration or comments before it
                                // are skipped.
                                var xr = new XmlTextReader(sr) { XmlResolver = null };

                                try
                                {
                                    while (xr.Read())
                                    {
                                        if (xr.NodeType != XmlNodeType.Element)
                                        {
                                            continue;
                                        }

                                        dataobjtype.InvokeMember(field, flags, null, dataobj, new object[] { xr.ReadOuterXml() });
                                        break;
                                    }
                                }
                                finally
                                {
                                    // Closing the reader here also covers the case where the loop
                                    // leaves early through break.
                                    xr?.Close();
                                }
                            }
                        }

                        break;
                    }
                    case DesignerControlType.Textarea:
                    {
                        // The whole file text replaces the field. Without an upload, the value set
                        // by binding stays.
                        if (Request.Files.Count > 0 && Request.Files[0].ContentLength > 0)
                        {
                            using (var sr = new StreamReader(Request.Files[0].InputStream, new UTF8Encoding()))
                            {
                                dataobjtype.InvokeMember(field, flags, null, dataobj, new object[] {sr.ReadToEnd()});
                            }
                        }
                        break;
                    }
                    case DesignerControlType.Checkbox:
                    {
                        // The posted value is normalized through BooleanHelper, so the property
                        // always receives BooleanHelper's string form of a boolean.
                        dataobjtype.InvokeMember(field, flags, null, dataobj, new object[] {BooleanHelper.GetBoolString(BooleanHelper.GetBoolValue(fieldValue))});
                        break;
                    }
                    case DesignerControlType.Password:
                    {
                        // The masked placeholder means the password was left unchanged, so only a
                        // different posted value replaces what the data object already holds.
                        if (string.Compare(Request.Form[field], "********", false) != 0)
                        {
                            dataobjtype.InvokeMember(field, flags, null, dataobj, new object[] {fieldValue});
                        }
                        break;
                    }
                    default:
                    {
                        // Any other control type takes the raw form value, which may be null.
                        dataobjtype.InvokeMember(field, flags, null, dataobj, new object[] {fieldValue});
                        break;
                    }

                }
            }

            // TransformMessage is called on the handler by reflection with the data object, and
            // the result is null if it is not a string.
            return type.InvokeMember("TransformMessage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, handler, new object[] { dataobj }, CultureInfo.InvariantCulture) as string;
        }

        /// <summary>
        /// Validate the posted Step Model.
        /// </summary>
        private void ValidateStepModel(System.Collections.Generic.IDictionary<string, DesignerAttribute> fields, string prefix)
        {
            // Validation runs only on posted requests.
            var isPost = Request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase);

            // On anything other than POST, no validation errors are added.
            if (!isPost)
            {
                return;
            }

            // The form is copied into a case-insensitive dictionary so that the ConnectionLibrary
            // lookup ignores the key's case.
            var form = new System.Collections.Generic.Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            Request.Form.CopyTo(form);

            foreach (var field in fields.Keys)
            {
                // With a prefix, the form key becomes prefix.field; StepGetConfigurationData
                // passes null, so the plain field name is used.
                string fieldName = string.IsNullOrEmpty(prefix) ? field : $"{prefix}.{field}";
                DesignerAttribute attribute = fields[field];
                string fieldValue = Request.Form[fieldName];

                switch (attribute.ControlType)
                {
                    case DesignerControlType.DataSource:
                        {
                            // A required data source counts as filled when either the field itself
                            // or a non-empty ConnectionLibrary value was posted.
                            if (isPost && attribute.RequiredField)
                            {
                                if (string.IsNullOrEmpty(fieldValue))
                                {
                                    var connectionLibrary = form.ContainsKey("ConnectionLibrary") ? form["ConnectionLibrary"] as string : null;

                                    if (string.IsNullOrEmpty(connectionLibrary))
                                    {
                                        ModelState.AddModelError(field, "Required Field");
                                    }
                                }
                            }
                            break;
                        }
                    default:
                        {
                            // Any other required field must have a non-empty posted value.
                            if (attribute.RequiredField)
                            {
                                if (string.IsNullOrEmpty(fieldValue))
                                {
                                    ModelState.AddModelError(fieldName, "Required Field");
                                }
                            }
                            break;
                        }
                }
            }
        }

        private DynamicLayoutOptions GetLayoutOptions(bool editMode)
        {
            // The layout receives the edit flag and the physical path of the site root.
            return new DynamicLayoutOptions
            {
                EditMode = editMode,
                WebPath = Server.MapPath("~/")
            };
        }

        /// <summary>
        /// Bind the Posted data on to the Model.
        /// </summary>
        private void BindModel<T>(T model, string prefix)
        {
            // The binder is chosen for the model's runtime type rather than for T.
            var binder = Binders.GetBinder(model.GetType());

            // The binding context shares the controller's ModelState and ValueProvider, so binding
            // errors sit next to the validation errors, and a null prefix reads unprefixed form
            // keys.
            var context = new ModelBindingContext
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(() => model, model.GetType()),
                ModelName = prefix,
                ModelState = ModelState,
                ValueProvider = ValueProvider
            };

            binder.BindModel(ControllerContext, context);
        }
    }
}
