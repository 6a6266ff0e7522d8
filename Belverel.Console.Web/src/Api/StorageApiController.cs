/*
 * Serves a JSON REST interface over named store tables held by the web store data service, all
 * restricted by AdminApiAuthorize. Read actions return a table's schema, its last change, paged
 * rows or rows matching a filter. Add, Update and Delete all share the Index action name and are
 * told apart only by HTTP verb. Each action reads its JSON body from the rewound request stream
 * and deserializes it into a web store type. Any exception is logged and turned into status 400
 * with success false and the exception message, so callers see every failure the same way.
 */
using System;

using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using System.Web.Mvc;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library;

namespace Belverel.Console.Web.Api
{
    [Route("api/list/{list}/{action=index}")]
    public class StorageApiController : Controller
    {
        private readonly IServiceContainer Container;

        public StorageApiController(IServiceContainer container)
        {
            this.Container = container;
        }

        [AdminApiAuthorize]
        [HttpGet]
        [Route("api/list/{list}/schema")]
        public JsonActionResult Schema(string list)
        {
            try
            {

                // The table is first resolved by name, and its schema is built from that table
                // object. An unknown name surfaces here as an exception and becomes a 400 reply.
                var schema = Container.WebStoreDataService.StoreTableGetSchema(Container.WebStoreDataService.StoreTableGet(list));

                return new JsonActionResult() { Data =  schema };
            }
            catch (Exception e)
            {
                Container.LogService.LogEvent(e);
                // The status code is set on Response before the result is built, so the JSON error
                // body is sent with 400 instead of 200.
                Response.StatusCode = 400;
                return new JsonActionResult() { Data = new { success = false, message = e.Message } };
            }
        }

        [AdminApiAuthorize]
        [HttpGet]
        [Route("api/list/{list}/lastchange")]
        public JsonActionResult LastChange(string list)
        {
            try
            {
                // The list name is passed straight through; the shape of the returned value is
                // whatever LastChange produces.
                return new JsonActionResult() { Data = Container.WebStoreDataService.LastChange(list) };
            }
            catch (Exception e)
            {
                Container.LogService.LogEvent(e);
                Response.StatusCode = 400;
                return new JsonActionResult() { Data = new { success = false, message = e.Message } };
            }
        }

        [AdminApiAuthorize]
        [HttpGet]
        [Route("api/list/{list?}/{id?}")]
        public JsonActionResult Index(string list, string id)
        {
            try
            {
                // With no list segment, the action returns only the names of all store tables
                // instead of rows.
                if (string.IsNullOrEmpty(list))
                {
                    var tables = Container.WebStoreDataService.StoreTableGetList();

                    return new JsonActionResult() { Data = tables.Select(p => p.Name) };
                }
                else
                {
                    // A POST request takes its paging options from a JSON body instead of the
                    // query string. Its reply omits orderBy.
                    if (String.Compare(Request.RequestType, "POST", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        using (var s = Request.InputStream)
                        {
                            // The body stream is rewound before reading so earlier consumers of
                            // the stream cannot leave the reader at its end.
                            s.Seek(0, SeekOrigin.Begin);

                            using (var streamReader = new StreamReader(s))
                            {
                                var options = JsonConvert.DeserializeObject<WebStoreOptions>(streamReader.ReadToEnd());

                                var result = Container.WebStoreDataService.StoreTableGet(list, options);

                                // nextPage is the following page number, or zero when the current
                                // page is the last. For example, with TotalPages 3, page 2 gives 3
                                // and page 3 gives 0.
                                return new JsonActionResult() { Data = new { table = result.Name, search = options.Filter, page = options.Page, nextPage = result.TotalPages > options.Page ? options.Page + 1 : 0, totalPages = result.TotalPages, totalItems = result.TotalItems, rows = result.Items } };
                            }
                        }
                    }
                    else
                    {
                        // Query string defaults apply when a key is absent: limit 500, page 1,
                        // columns "*", and no filter or ordering. The optional id route segment is
                        // carried in the options as ID.
                        WebStoreOptions options = new WebStoreOptions()
                        {
                            ID = id,
                            Limit = HttpContextHelper.GetQueryStringValue("limit", 500),
                            Page = HttpContextHelper.GetQueryStringValue<int>("page", 1),
                            Filter = HttpContextHelper.GetQueryStringValue<string>("filter"),
                            OrderBy = HttpContextHelper.GetQueryStringValue<string>("orderby"),
                            Columns = HttpContextHelper.GetQueryStringValue<string>("columns", "*")

                        };


                        var result = Container.WebStoreDataService.StoreTableGet(list, options);

                        return new JsonActionResult() { Data = new { table = result.Name, search = options.Filter, orderBy = options.OrderBy, page = options.Page, nextPage = result.TotalPages > options.Page ? options.Page + 1 : 0, totalPages = result.TotalPages, totalItems = result.TotalItems, rows = result.Items } };
                    }
                }
            }
            catch (Exception e)
            {
                Container.LogService.LogEvent(e);
                Response.StatusCode = 400;
                return new JsonActionResult() { Data = new { success = false, message = e.Message } };
            }
        }

        [AdminApiAuthorize]
        [HttpPost]
        public JsonActionResult In(string list)
        {
            try
            {
                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);

                    using (var streamReader = new StreamReader(s))
                    {
                        var filter = JsonConvert.DeserializeObject<WebStoreFilter>(streamReader.ReadToEnd());

                        var items = Container.WebStoreDataService.StoreTableGet(list, filter);

                        return new JsonActionResult() { Data = new { table = list, items = items } };
                    }
                }
            }
            catch (Exception e)
            {
                Container.LogService.LogEvent(e);
                Response.StatusCode = 400;
                return new JsonActionResult() { Data = new { success = false, message = e.Message } };
            }
        }
        
        [AdminApiAuthorize]
        [HttpPost]
        [ActionName("Index")]
        public JsonActionResult Add(string list)
        {
            try
            {
                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);

                    using (var streamReader = new StreamReader(s))
                    {
                        var items = JsonConvert.DeserializeObject<WebStoreItems>(streamReader.ReadToEnd());

                        // Add returns one key per inserted row. These keys are only used when the
                        // caller asked for the rows back.
                        IList<object> ids = Container.WebStoreDataService.Add(list, items);

                        if (items.ReturnResult)
                        {
                            var table = Container.WebStoreDataService.StoreTableGet(list);
                            // The inserted rows are re-read by filtering the table's
                            // TableUpdateKey column on the returned keys, so the reply holds
                            // values as stored, including ones the store filled in.
                            WebStoreFilter filter = new WebStoreFilter() { Column = table.TableUpdateKey, Filters = ids.Select(p => p).ToList() };
                            var result = Container.WebStoreDataService.StoreTableGet(list, filter);

                            return new JsonActionResult() { Data = new { table = list, success = true, items = result } };
                        }
                        else
                        {
                            // Without ReturnResult the reply confirms success and sends no rows.
                            return new JsonActionResult() { Data = new { table = list, success = true } };
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Container.LogService.LogEvent(e);
                Response.StatusCode = 400;
                return new JsonActionResult() { Data = new { success = false, message = e.Message } };
            }
        }


        [AdminApiAuthorize]
        [HttpPut]
        [ActionName("Index")]
        public JsonActionResult Update(string list)
        {
            try
            {

                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);

                    using (var streamReader = new StreamReader(s))
                    {
                        var items = JsonConvert.DeserializeObject<WebStoreItems>(streamReader.ReadToEnd());

                        // The deserialized items are passed unchanged to the service, which
                        // decides how rows are matched for update.
                        Container.WebStoreDataService.Update(list, items);

                        return new JsonActionResult() { Data = new { table = list, success = true } };
                    }
                }
            }
            catch (Exception e)
            {
                Container.LogService.LogEvent(e);
                Response.StatusCode = 400;
                return new JsonActionResult() { Data = new { success = false, message = e.Message } };
            }
        }

        [AdminApiAuthorize]
        [HttpDelete]
        [ActionName("Index")]
        public JsonActionResult Delete(string list)
        {
            try
            {
                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);

                    using (var streamReader = new StreamReader(s))
                    {
                        var items = JsonConvert.DeserializeObject<WebStoreItems>(streamReader.ReadToEnd());

                        // The rows to delete come from the request body as WebStoreItems, the same
                        // shape used by Add and Update.
                        Container.WebStoreDataService.Delete(list, items);

                        return new JsonActionResult() { Data = new { table = list, success = true } };
                    }
                }
            }
            catch (Exception e)
            {
                Container.LogService.LogEvent(e);
                Response.StatusCode = 400;
                return new JsonActionResult() { Data = new { success = false, message = e.Message } };
            }
        }
    }
}
