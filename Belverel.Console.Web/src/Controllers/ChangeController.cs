/*
 * Exposes anonymous JSON endpoints that keep one change timestamp per id through the data service.
 * Get returns the stored timestamp, or stores and returns the current UTC time when none exists.
 * Update and the Podio webhook overwrite that timestamp with the current time, so a client that
 * compares tokens sees a new value after each change. The webhook also answers hook verification
 * requests by posting the received code back to the Podio API. The Create pages issue a fresh id
 * together with the URLs of these endpoints.
 */
using System;
using System.Globalization;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web.Controllers
{
    [AllowAnonymous]
    public class ChangeController : Controller
    {
        /// <summary>
        /// Supplies the data service used for every change-token read and write.
        /// </summary>
        private readonly IServiceContainer Container;

        public ChangeController(IServiceContainer container)
        {
            Container = container;
        }

        /// <summary>
        /// A null lookup means no record exists yet, so the current time is stored with ChangeAdd
        /// and returned. Later calls return that same value until Update or Podio replaces it.
        /// </summary>
        public JsonResult Get(Guid id)
        {
            var result = Container.DataService.ChangeGet(id);

            if (result != null)
            {
                return new JsonResult
                {
                    Data = new { success = true, id, ChangeToken = result.Value },
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }

            var now = DateTimeHelper.UtcNow;
            Container.DataService.ChangeAdd(id, now);
            return new JsonResult
            {
                Data = new { success = true, id, ChangeToken = now },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        /// <summary>
        /// Stamps the id with the current time without checking that a record exists.
        /// </summary>
        public JsonResult Update(Guid id)
        {
            var updated = DateTimeHelper.UtcNow;
            Container.DataService.ChangeUpdate(id, updated);

            return new JsonResult
            {
                Data = new { success = true, id, ChangeToken = updated },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }


        [HttpPost]
        public JsonResult Podio(string id, string type, string hook_id, string code)
        {

            // Verification requests are handled first and never read or write stored tokens.
            if (type == "hook.verify")
            {
                // NumberStyles.None accepts only plain digits such as "12345". Signs, spaces and
                // separators fail parsing and return success=false.
                if (!long.TryParse(hook_id, NumberStyles.None, CultureInfo.InvariantCulture, out var hookId))
                {
                    return new JsonResult
                    {
                        Data = new { success = false },
                        JsonRequestBehavior = JsonRequestBehavior.AllowGet
                    };
                }

                var url = "https://api.podio.com/hook/" + hookId.ToString(CultureInfo.InvariantCulture) + "/verify/validate";
                var helper = new HttpWebRequestHelper();

                // The response of this post is not inspected; success is reported once the call
                // returns.
                helper.PostRequestAsJson(new { code = code }, url);

                return new JsonResult
                {
                    Data = new { success = true },
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }

            // Any other event is treated as a change notification for the id. An id that is not a
            // Guid falls through to success=false.
            if (Guid.TryParse(id, out var guid))
            {
                var updated = DateTimeHelper.UtcNow;
                Container.DataService.ChangeUpdate(guid, updated);

                return new JsonResult
                {
                    Data = new { success = true, id = guid, ChangeToken = updated },
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }

            return new JsonResult
            {
                Data = new { success = false },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        /// <summary>
        /// Shows the blank form; the id argument is not read.
        /// </summary>
        public ActionResult Create(string id)
        {
            return View();
        }

        [HttpPost]
        public ActionResult Create()
        {
            ViewBag.Complete = true;
            // Format "d" gives the hyphenated form without braces, which the view can place
            // directly into endpoint URLs.
            ViewBag.ChangeGuid = Guid.NewGuid().ToString("d");

            // The other URLs are appended to a base that ends in "change/", giving for example
            // base/change/get/, so that trailing slash is required.
            ViewBag.ChangeUrl = WebRequestHelper.CombineWebPath(HttpContext.GetBaseUrlString(), "change/");
            ViewBag.ChangeGetUrl = ViewBag.ChangeUrl + "get/";
            ViewBag.ChangeUpdateUrl = ViewBag.ChangeUrl + "update/";
            ViewBag.ChangePodioUrl = ViewBag.ChangeUrl + "podio/";

            return View();
        }
    }
}
