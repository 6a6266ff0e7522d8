/*
 * Lets admins read, write and delete user settings by key through SettingsService. A read passes
 * the stored string through SecurityService.GetEncryptedString before returning it, and a write
 * stores the request body's JSON value as text. All three actions share the action name Index and
 * are told apart by HTTP verb.
 */
using System;
using System.IO;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web.Areas.Api.Controllers
{
    [AdminApiAuthorize]
    public class ValuesController : Controller
    {
        private readonly IServiceContainer Container;

        public ValuesController(IServiceContainer container)
        {
            this.Container = container;
        }

        protected override IAsyncResult BeginExecute(RequestContext requestContext, AsyncCallback callback, object state)
        {
            requestContext.HttpContext.Items["SkipJsonValueProvider"] = true;

            return base.BeginExecute(requestContext, callback, state);
        }

        [HttpGet]
        [ActionName("Index")]
        public JsonResult GetValue(string id, string key)
        {
            // The setting is read as a string and returned only after GetEncryptedString has
            // processed it.
            var value = Container.SecurityService.GetEncryptedString(this.Container.SettingsService.GetSetting<string>(key));
            return new JsonResult()
            {
                Data = value,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        [HttpPost]
        [ActionName("Index")]
        public JsonResult SetValue(string id, string key, string value)
        {
            // The body is rewound and parsed as JSON: a body of "abc" is stored as abc, 5 is
            // stored as 5, and an empty body parses to null and stores null.
            Request.InputStream.Position = 0;
            using (var sr = new StreamReader(Request.InputStream))
            {
                var jsonValue = JsonConvert.DeserializeObject(sr.ReadToEnd());

                var storedValue = jsonValue?.ToString();
                this.Container.SettingsService.SetSetting(SettingType.User, key, storedValue);

                return new JsonResult();
            }
        }

        [HttpDelete]
        [ActionName("Index")]
        public JsonResult DeleteValue(string id, string key)
        {
            // Only the type and the name identify the setting to delete, and the type is always
            // User.
            this.Container.SettingsService.DeleteSetting(new Setting
            {
                Type = SettingType.User,
                Name = key
            });

            return new JsonResult();
        }
    }
}
