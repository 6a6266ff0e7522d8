/*
 * Manages the connection library: it lists stored registry items, exports one as an XML .dsconn
 * file, imports such a file, and edits an item through a view model chosen by its data type.
 * Saving an authorization-code OAuth connection starts a PKCE flow. The post stores a generated
 * value in the AADCodeVerify system setting and redirects to the provider, whose callback returns
 * to the GET Edit with a code. That action reads the stored value, exchanges the code for a token,
 * saves the item and clears the setting. The setting is one shared value, so it holds only the
 * value from the most recently started authorization.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Controllers;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ConnectionViewModels;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Xml;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    [UserAuthorize]
    public class ConnectionsController : DefaultController
    {

        /// <summary>
        /// Produces a PKCE verifier and its challenge: random bytes are Base64url-encoded to form
        /// the verifier, and the challenge is the Base64url form of the SHA-256 digest of the
        /// verifier's characters.
        /// </summary>
        class Pkce // https://www.rfc-editor.org/rfc/rfc7636.html 
        {
            /// <summary>
            /// With size 64 the verifier is 86 characters; with 128 it is 171, above the 128
            /// characters PKCE allows.
            /// </summary>
            public static void Generate(out string codeChallenge, out string codeVerifier, int size = 64)
            {
                using (var rng = RandomNumberGenerator.Create())
                {
                    var randomBytes = new byte[size];
                    rng.GetBytes(randomBytes);

                    // URL-safe Base64 encoding of randomBytes
                    var base64String = Base64UrlEncode(randomBytes);

                    // code_verifier
                    var verifierBytes = Encoding.UTF8.GetBytes(base64String);

                    using (var sha256 = SHA256.Create())
                    {
                        // A SHA-256 digest is 32 bytes, so the challenge is 43 characters once the
                        // single padding character is trimmed.
                        var hashBytes = sha256.ComputeHash(verifierBytes);
                        var challengeBase64 = Base64UrlEncode(hashBytes);

                        // return {"code_verifier": verifier, "code_challenge": challenge}
                        codeChallenge = challengeBase64;
                        codeVerifier = base64String;
                    }
                }
            }

            /// <summary>
            /// Makes standard Base64 URL-safe: '+' and '/' become '-' and '_' and trailing '='
            /// padding is dropped, so for example bytes FB FF FF encode to "+///" and then to
            /// "-___".
            /// </summary>
            private static string Base64UrlEncode(byte[] data)
            {
                return Convert.ToBase64String(data)
                    .Replace('+', '-')
                    .Replace('/', '_')
                    .TrimEnd('=');
            }
        }

        public ConnectionsController(IServiceContainer container)
            : base(container)
        {

        }

        public ActionResult Index()
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            Container.SettingsService.Update(true);

            var result = Container.DataService.RegistryListGet().OrderBy(o => o.Name).Select(s => new RegistryItemViewModel(TimeZoneManager, s));

            return View(result);
        }

        [AdminAuthorize]
        public ActionResult Download(string id)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // An empty id skips the lookup, and both an empty id and an unknown key fall through
            // to the redirect.
            var item = string.IsNullOrEmpty(id) ? null : Container.DataService.ConnectionRegistryItemGet(id);

            if (item != null)
            {
                var ms = new MemoryStream();
                // The output is one Connection element with Key, Description, DataType and
                // optional BaseType attributes and one Parameter child per parameter, which is the
                // shape the file import in the POST Edit reads back.
                var writer = new XmlTextWriter(ms, new UTF8Encoding {}) { Formatting = Formatting.Indented };

                writer.WriteStartElement("Connection");
                writer.WriteAttributeString("Key", item.Key);
                writer.WriteAttributeString("Description", item.Description);
                writer.WriteAttributeString("DataType", item.DataType);

                if (!string.IsNullOrEmpty(item.BaseType)) {
                  writer.WriteAttributeString("BaseType", item.BaseType);
                }

                foreach (var p in item.Parameters)
                {
                    writer.WriteStartElement("Parameter");
                    writer.WriteAttributeString("Name", p.Name);
                    writer.WriteAttributeString("Value", p.Value);

                    if (!string.IsNullOrEmpty(p.InnerXml))
                    {
                        // InnerXml is written unescaped as the Parameter's child content, so it
                        // must be well-formed XML for the file to load again on import.
                        writer.WriteRaw(p.InnerXml);
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.Flush();

                // The writer leaves the position at the end, so without rewinding the download
                // would be empty.
                ms.Seek(0, SeekOrigin.Begin);

                // The download is named after the item key, so key Sales gives Sales.dsconn.
                return new FileStreamResult(ms, "text/xml") { FileDownloadName = string.Format("{0}.dsconn", item.Key) };
            }

            return new RedirectResult(NavigateHelper.ToConnectionLibrary);
        }

        /// <summary>
        /// Handles three cases in order: an existing item by id, which also processes the OAuth
        /// callback when a code is present; then a new item pre-filled with the defaults for
        /// dataType; then a blank item when neither is given.
        /// </summary>
        [AdminAuthorize]
        public ActionResult Edit(string id, string dataType, string code)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (!string.IsNullOrEmpty(id))
            {
                var item = Container.DataService.RegistryGet(id);

                if (item != null)
                {
                    var viewName = ConnectionLibraryHelper.GetConnectionViewName(item.DataType);
                    var model = ConnectionLibraryHelper.GetConnectionViewModel(new RegistryItemViewModel(TimeZoneManager, item), Container.ConnectionLibraryService.ConnectionRegistryItemGet(item.Key));

                    // Perform any callback code.
                    var verify = Container.DataService.GetSystemSetting(SystemSettingKey.AADCodeVerify, default(string));

                    // The token exchange runs only on a return from the provider, which is
                    // recognised by a non-empty code on an OAuth connection; otherwise the form is
                    // shown as usual.
                    if (model is ConnectionGenericViewModel cvm && cvm.IsOAuth && !string.IsNullOrEmpty(code))
                    {
                        // The redirect URI is rebuilt from the current request's scheme and host,
                        // the same expression the POST Edit uses when building the authorization
                        // request, so both requests send the same URI.
                        var ok = cvm.GetOAuthToken(cvm.GetOAuthUrlPath(Request.Url.GetLeftPart(UriPartial.Authority)), code, verify, Container.SecurityServiceForDataSync);

                        if (ok)
                        {
                            var recordToSave = new RegistryItem()
                            {
                                Name = cvm.RegistryItem.Name,
                                Description = cvm.RegistryItem.Description,
                                DataType = cvm.RegistryItem.DataType,
                                Configuration = ConnectionRegistryProvider.ToXmlString(cvm.ToConnectionRegistryItem(null, Container.SecurityServiceForDataSync)),
                                UpdatedBy = HttpContextHelper.UserName,
                                Updated = DateTime.UtcNow
                            };

                            Container.DataService.RegistryUpdate(recordToSave);
                            // The stored verifier is cleared only after a successful exchange and
                            // save, so a later callback reads no stored value.
                            Container.DataService.SetSystemSetting(SystemSettingKey.AADCodeVerify, null);

                            return new RedirectResult(NavigateHelper.ToConnectionLibrary);
                        }

                        // A failed exchange shows the edit form again without saving.
                        return View(viewName, model);
                    }

                    return View(viewName, model);
                }
            }

            if (!string.IsNullOrEmpty(dataType))
            {
                var item = ConnectionLibraryHelper.GetConnectionDefault(dataType);
                var viewName = ConnectionLibraryHelper.GetConnectionViewName(item.DataType);
                var model = ConnectionLibraryHelper.GetConnectionViewModel(new RegistryItemViewModel(TimeZoneManager, item), new ConnectionRegistryItem());

                return View(viewName, model);
            }

            return View(new RegistryItemViewModel(TimeZoneManager, new RegistryItem()));
        }

        /// <summary>
        /// When save is false or the model state is invalid, the upload and form handling are
        /// skipped and the form is rebuilt further down from the posted values.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken, AdminAuthorize]
        public ActionResult Edit(string id, string dataType, HttpPostedFileBase file, bool save)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            if (save && ModelState.IsValid)
            {
                // File upload
                if (file != null)
                {
                    // Load it up and chuck it in.
                    var doc = new XmlDocument { XmlResolver = null };
                    // With XmlResolver set to null, no external DTDs or entities are fetched while
                    // the uploaded file is loaded.
                    doc.Load(file.InputStream);
                    // Only a root Connection element is accepted; any other root falls through to
                    // the fallbacks below. Key, Description and DataType must all be present,
                    // because a missing attribute makes the indexer return null and reading .Value
                    // then throws.
                    var node = doc.SelectSingleNode("/Connection");

                    if (node != null)
                    {
                        // The file's Key becomes the record Name, and the whole uploaded document,
                        // reformatted, is stored as the configuration.
                        var item = new RegistryItem()
                        {
                            Name = node.Attributes["Key"].Value,
                            Description = node.Attributes["Description"].Value,
                            DataType = node.Attributes["DataType"].Value,
                            Configuration = XmlHelper.FormatXmlDocument(doc.OuterXml, Encoding.UTF8)
                        };

                        // An existing item with the same key is updated; otherwise the import is
                        // added. Either way the matching user and UTC time fields are stamped.
                        var exists = string.IsNullOrEmpty(item.Name) ? null : Container.DataService.ConnectionRegistryItemGet(item.Name);

                        if (exists != null)
                        {
                            item.UpdatedBy = HttpContextHelper.UserName;
                            item.Updated = DateTime.UtcNow;

                            Container.DataService.RegistryUpdate(item);
                        }
                        else
                        {
                            item.CreatedBy = HttpContextHelper.UserName;
                            item.Created = DateTime.UtcNow;

                            Container.DataService.RegistryAdd(item);
                        }

                        return new RedirectResult(NavigateHelper.ToConnectionLibrary);
                    }
                }
                else
                {
                    // BindModel is passed as a delegate that binds the posted form values into
                    // whatever model instance it receives.
                    var model = ConnectionLibraryHelper.GetConnectionViewModel(BindModel<object>, true);

                    // Could not find
                    if (model.RegistryItem == null)
                    {
                        return new RedirectResult(NavigateHelper.ToConnectionLibrary);
                    }

                    // The view model's own validation decides whether to save; a failure shows the
                    // form again for the posted data type.
                    if (model.IsValid(ModelState))
                    {
                        // The existing item, if any, is passed to ToConnectionRegistryItem and
                        // also decides between update and add.
                        var item = string.IsNullOrEmpty(model.RegistryItem.Key) ? null : Container.DataService.ConnectionRegistryItemGet(model.RegistryItem.Key);

                        var itemToSave = new RegistryItem()
                        {
                            Name = model.RegistryItem.Name,
                            Description = model.RegistryItem.Description,
                            DataType = model.RegistryItem.DataType,
                            Configuration = ConnectionRegistryProvider.ToXmlString((model.ToConnectionRegistryItem(item, Container.SecurityServiceForDataSync)))
                        };

                        if (item != null)
                        {
                            itemToSave.UpdatedBy = HttpContextHelper.UserName;
                            itemToSave.Updated = DateTime.UtcNow;

                            Container.DataService.RegistryUpdate(itemToSave);
                        }
                        else
                        {
                            itemToSave.CreatedBy = HttpContextHelper.UserName;
                            itemToSave.Created = DateTime.UtcNow;

                            Container.DataService.RegistryAdd(itemToSave);
                        }

                        // Authorization-code OAuth connections are saved first and then sent to
                        // the provider, whose callback lands on the GET Edit with a code.
                        if (model.IsOAuth && model.IsOAuthAuthorizationCode)
                        {
                            var path = model.GetOAuthUrlPath(Request.Url.GetLeftPart(UriPartial.Authority));
                            var state = "Connection_" + itemToSave.Key;

                            // Generate's first out parameter is the challenge, so codeVerify here
                            // receives the SHA-256 challenge and codeChallenge receives the
                            // verifier. The verifier is what gets stored for the callback, and
                            // GetOAuthUrl is given the challenge before the verifier.
                            Pkce.Generate(out var codeVerify, out var codeChallenge);

                            Container.DataService.SetSystemSetting(SystemSettingKey.AADCodeVerify, codeChallenge);

                            // fetch OAuth url from nested ViewModel
                            return new RedirectResult(model.GetOAuthUrl(path, state, codeVerify, codeChallenge));
                        }

                        return new RedirectResult(NavigateHelper.ToConnectionLibrary);
                    }

                    return View(ConnectionLibraryHelper.GetConnectionViewName(model.RegistryItem?.DataType), model);
                }
            }

            // Reached when nothing above returned: the form is rebuilt from the posted values for
            // a stored item's type, then for a new item's dataType, and otherwise the request goes
            // back to the library.
            if (!string.IsNullOrEmpty(id))
            {
                var item = Container.DataService.RegistryGet(id);

                if (item != null)
                {
                    var viewName = ConnectionLibraryHelper.GetConnectionViewName(item.DataType);
                    var model = ConnectionLibraryHelper.GetConnectionViewModel(BindModel<object>, true);

                    return View(viewName, model);
                }
            }

            if (!string.IsNullOrEmpty(dataType))
            {
                var item = ConnectionLibraryHelper.GetConnectionDefault(dataType);
                var viewName = ConnectionLibraryHelper.GetConnectionViewName(item.DataType);
                var model = ConnectionLibraryHelper.GetConnectionViewModel(BindModel<object>, true);

                return View(viewName, model);
            }

            return new RedirectResult(NavigateHelper.ToConnectionLibrary);
        }

        [HttpPost, AdminAuthorize, ValidateAntiForgeryToken]
        public ActionResult Delete(string id, bool delete)
        {
            ViewData["MenuItem"] = TabPage.Settings.ToString();

            // Both the delete flag and an id are required, and the item is read again so that only
            // an existing key is deleted.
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

        private void BindModel<T>(T model)
        {
            BindModel(model, null);
        }

        /// <summary>
        /// Binds request values into an existing instance using the binder registered for its
        /// runtime type, and writes binding errors into this controller's ModelState; the
        /// one-argument overload passes a null prefix.
        /// </summary>
        private void BindModel<T>(T model, string prefix)
        {
            var binder = Binders.GetBinder(model.GetType());

            // Create a ModelBindingContext.
            var bindingContext = new ModelBindingContext
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(() => model, model.GetType()),
                ModelName = prefix,
                ModelState = ModelState,
                ValueProvider = ValueProvider
            };

            // Call BindModel on the IModelBinder.
            binder.BindModel(ControllerContext, bindingContext);
        }
    }
}
