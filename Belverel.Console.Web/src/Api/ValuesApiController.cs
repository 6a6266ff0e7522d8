/*
 * Reads, writes and deletes named secure settings as JSON, with every action restricted by the
 * class-level AdminApiAuthorize attribute. All three actions share the Index action name and are
 * selected by HTTP verb, with the setting name taken from the key route segment. Before any action
 * runs, the request is marked so that the JSON body is handled inside SetValue rather than
 * earlier.
 */
using System;

using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;

using IO = System.IO;
using Newtonsoft.Json;
using System.Web.Routing;

namespace Belverel.Console.Web.Api
{
    [Route("api/values/{id}/{key}/{action=index}")]
    [AdminApiAuthorizeAttribute]
    public class ValuesApiController : Controller
    {
        private readonly IServiceContainer Container;

        public ValuesApiController(IServiceContainer container)
        {
            this.Container = container;
        }

        protected override IAsyncResult BeginExecute(RequestContext requestContext, AsyncCallback callback, object state)
        {
            //Set the flag appropriately
            requestContext.HttpContext.Items["SkipJsonValueProvider"] = true;
            // The flag is stored in HttpContext.Items before base execution starts, so it is
            // already set when model binding and action selection run for this request.
            return base.BeginExecute(requestContext, callback, state);
        }


        [HttpGet]
        [ActionName("Index")]
        public JsonResult GetValue(string id, string key)
        {
            // The setting is read as a string and passed through GetEncryptedString. The reply is
            // the result of that call, not the raw stored value.
            var val = Container.SecurityService.GetEncryptedString(Container.SettingsService.GetSetting<string>(key));

            return new JsonResult() { Data = val, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        [HttpPost]
        [ActionName("Index")]
        public JsonResult SetValue(string id, string key, string value)
        {
            Request.InputStream.Position = 0;
            using (var reader = new IO.StreamReader(Request.InputStream))
            {
                // The body is parsed as any JSON token and turned back into a string. A JSON
                // string such as "abc" is stored as abc without quotes, an object is stored as its
                // JSON text, and an empty or null body stores null. The value is saved with type
                // Secure.
                Container.SettingsService.SetSetting(SettingType.Secure, key, JsonConvert.DeserializeObject(reader.ReadToEnd())?.ToString());
                
                return new JsonResult();
            }
        }

        [HttpDelete]
        [ActionName("Index")]
        public JsonResult DeleteValue(string id, string key)
        {
            // Only the Secure type and the name are set on the Setting passed for deletion.
            Container.SettingsService.DeleteSetting(new Setting() { Type = SettingType.Secure, Name = key });

            return new JsonResult();
        }
    }
}
