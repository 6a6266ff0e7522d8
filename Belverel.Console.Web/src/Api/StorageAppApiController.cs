/*
 * Exposes JSON endpoints over named storage lists: creating, describing, truncating and querying
 * lists, and adding, updating and deleting their items. Each action reads route and query values
 * or a JSON body, deserialises it into a WebStore type, and passes it to the store table data
 * service taken from the injected container. Every action wraps its work in a try block whose
 * catch logs the exception through the container's log service and answers 400 with success false
 * and the exception's message, so a check that throws is reported to the client that way.
 * AdminAuthorize guards the actions that change lists or items, and UserAuthorize guards the ones
 * that only read.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Web.Mvc;

using Newtonsoft.Json;

using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Index;
using Belverel.Console.Library.Data;
using Belverel.Console.Library.Logging;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.WebFile;
using Belverel.Console.Library.WebStore;

using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Events;

using Belverel.Console.Web.Library;



namespace Belverel.Console.Web.Api
{
    /// <summary>
    /// The class-level route maps the segment after the list name to an action, defaulting to
    /// Index, so actions without a route of their own, such as In, are reached by their action
    /// name.
    /// </summary>
    [RouteAttribute("app/list/{list}/{action=index}")]
    public class  StorageAppApiController : Controller
    {
        readonly IServiceContainer Container;
        /// <summary>
        /// Cached from the container at construction so that every action calls the store service
        /// directly.
        /// </summary>
        readonly IStoreTableDataService StoreTableDataService;
        

        public StorageAppApiController(IServiceContainer container)
        {
            Container = container;

            StoreTableDataService = container.StoreTableDataService;
        }

        // App Storage

        protected override IAsyncResult BeginExecute(System.Web.Routing.RequestContext requestContext, AsyncCallback callback, object state)
        {
            // Set the 'SkipJsonValueProvider' flag on the request
            // ASP.NET has a hardcoded JSON value provider if this flag is not present on the request and it will lowercase all values in the JSON
            // causing issues with valus that are case sensitive ie, Primary Key (Id and ID) Columns.
            // Related MS Bug report - https://connect.microsoft.com/VisualStudio/feedback/details/710868/javascriptserializer-silently-converts-values-for-dictionarystring-object#details
            requestContext.HttpContext.Items["SkipJsonValueProvider"] = true;

            // The flag is set before the base begins executing, so it is already on the request
            // when the action's values are bound.
            return base.BeginExecute(requestContext, callback, state);
        }

        [RouteAttribute("app/list/{list}/create")]
        [HttpPost]
        [AdminAuthorize]
        public async Task<JsonActionResult> Create(string list)
        {
            try
            {
                // Creation is refused when a list with this name already exists. The exception
                // thrown here lands in the catch below and comes back as a 400 carrying its
                // message.
                var appStorageListExists = await StoreTableDataService.StoreTableGetAsync(list);

                if (appStorageListExists != null)
                {
                    throw new ArgumentException($"List '{list}' already Exists.");
                }

                using (var stream = Request.InputStream)
                {
                    // Rewinds the request body so the whole JSON is read from its start even if
                    // the stream's position has moved.
                    stream.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(stream))
                    {
                        var jvalue = await sr.ReadToEndAsync();
                        var webStoreTable = JsonConvert.DeserializeObject<WebStoreTable>(jvalue);

                        // The list name from the route overrides any name in the body, and the
                        // service generates the backing table name, so the client chooses neither.
                        webStoreTable.Name = list;
                        webStoreTable.TableName = StoreTableDataService.GetNewTableName();

                        var created = await StoreTableDataService.StoreTableCreateAsync(webStoreTable);

                        return new JsonActionResult()
                        {
                            Data = new { created }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception and returns it as a 400, including the duplicate-name error
                // thrown above.
                Container.LogService.LogEvent(ex);

                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        success = false,
                        error = ex.Message
                    }
                };
            }
        }


        [RouteAttribute("app/list/{list}/schema")]
        [HttpGet]
        [UserAuthorize]
        public async Task<JsonActionResult> Schema(string list)
        {
            try
            {
                // The list is looked up first and that result is passed to the schema call. How an
                // unknown name is handled is left to the service, and any exception it throws
                // becomes a 400.
                var response = await StoreTableDataService.StoreTableGetSchemaAsync(await StoreTableDataService.StoreTableGetAsync(list));
                
                return new JsonActionResult()
                {
                    Data = response
                };
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);

                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        success = false,
                        error = ex.Message
                    }
                };
            }
        }

        [RouteAttribute("app/list/{list}/lastchange")]
        [HttpGet]
        [UserAuthorize]
        public async Task<JsonActionResult> LastChange(string list)
        {
            try
            {
                // Passes the list name straight through and returns whatever the service reports
                // as the list's last change.
                var lastChange = await StoreTableDataService.LastChangeAsync(list);

                return new JsonActionResult()
                {
                    Data = lastChange
                };
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);

                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        success = false,
                        error = ex.Message
                    }
                };
            }
        }



        [RouteAttribute("app/list/{list?}/{id?}")]
        [HttpGet]
        [UserAuthorize]
        public async Task<JsonActionResult> Index(string list, string id)
        {
            try
            {
                // With no list name in the route, the response holds only the names of all store
                // tables.
                if (string.IsNullOrEmpty(list))
                {
                    var response = await StoreTableDataService.StoreTableGetListAsync();

                    return new JsonActionResult()
                    {
                        Data = response.Select(p => p.Name)
                    };
                }

                // Declared outside the branches because both the JSON-body path and the
                // query-string path fill it.
                WebStoreOptions options;

                // A POST carries the query options as a JSON body instead of query string values,
                // and its response has no orderby field.
                if (String.Compare(Request.RequestType, "POST", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (var stream = Request.InputStream)
                    {
                        stream.Seek(0, SeekOrigin.Begin);

                        using (var sr = new StreamReader(stream))
                        {
                            var jvalue = await sr.ReadToEndAsync();
                            options = JsonConvert.DeserializeObject<WebStoreOptions>(jvalue);

                            var result = await StoreTableDataService.GetAsync(list, options);

                            // nextpage is the following page while pages remain and 0 after the
                            // last one. For example, with 5 total pages, page 2 gives 3 and page 5
                            // gives 0.
                            return new JsonActionResult()
                            {
                                Data = new
                                {
                                    name = result.Name,
                                    filter = options.Filter,
                                    currentpage = options.Page,
                                    nextpage = result.TotalPages > options.Page ? options.Page + 1 : 0,
                                    pages = result.TotalPages,
                                    totalitems = result.TotalItems,
                                    items = result.Items
                                }
                            };
                        }
                    }
                }

                // Otherwise the options come from the route id and the query string, with defaults
                // of Limit 500, Page 1 and all columns. Filter and ordering take whatever the
                // helper returns for a missing key. For example, ?page=3&limit=50 sets Page 3 and
                // Limit 50 and leaves the other defaults.
                options = new WebStoreOptions
                {
                    ID = id,
                    Limit = HttpContextHelper.GetQueryStringValue("limit", 500),
                    Page = HttpContextHelper.GetQueryStringValue("page", 1),
                    Filter = HttpContextHelper.GetQueryStringValue("filter"),
                    OrderBy = HttpContextHelper.GetQueryStringValue("orderby"),
                    Columns = HttpContextHelper.GetQueryStringValue("columns", "*")
                };

                var resultx = await StoreTableDataService.GetAsync(list, options);

                return new JsonActionResult()
                {
                    Data = new
                    {
                        name = resultx.Name,
                        filter = options.Filter,
                        orderby = options.OrderBy,
                        currentpage = options.Page,
                        nextpage = resultx.TotalPages > options.Page ? options.Page + 1 : 0,
                        pages = resultx.TotalPages,
                        totalitems = resultx.TotalItems,
                        items = resultx.Items
                    }
                };
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);

                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        success = false,
                        error = ex.Message
                    }
                };
            }
        }


        [System.Web.Mvc.HttpPost]
        [UserAuthorize]
        public async Task<JsonActionResult> In(string list)
        {
            try
            {
                using (var stream = Request.InputStream)
                {
                    stream.Seek(0, SeekOrigin.Begin);

                    using (var sr = new StreamReader(stream))
                    {
                        var value = await sr.ReadToEndAsync();

                        // The body is a WebStoreFilter that names a column and the values to
                        // match, and the results are returned under the list name from the route.
                        var filter = JsonConvert.DeserializeObject<WebStoreFilter>(value);
                        var result = await StoreTableDataService.InAsync(list, filter);

                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                name = list,
                                items = result
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);

                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        success = false,
                        error = ex.Message
                    }
                };
            }
        }


        /// <summary>
        /// Registered under the Index action name, so a POST to the list's default action adds
        /// items instead of reading them.
        /// </summary>
        [ActionName("Index")]
        [HttpPost]
        [AdminAuthorize]
        public async Task<JsonActionResult> Add(string list)
        {
            try
            {
                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);

                    using (var sr = new StreamReader(s))
                    {
                        var jvalue = await sr.ReadToEndAsync();
                        var itemsArray = JsonConvert.DeserializeObject<WebStoreItems>(jvalue);
                        // AddAsync returns the identifiers of the new items, which are used below
                        // only when the request sets ReturnResult.
                        var result = await StoreTableDataService.AddAsync(list, itemsArray);

                        if (itemsArray.ReturnResult)
                        {
                            // The new rows are re-read by their WS_ID values. For example, if
                            // AddAsync returned 7 and 8, the response items are the stored rows
                            // whose WS_ID is 7 or 8.
                            var myfilter = new WebStoreFilter()
                            {
                                Column = "WS_ID",
                                Filters = result.Select(p => (object)p).ToList()
                            };

                            var ra = await StoreTableDataService.InAsync(list, myfilter);

                            return new JsonActionResult()
                            {
                                Data = new
                                {
                                    name = list,
                                    success = true,
                                    items = ra
                                }
                            };
                        }

                        // Without ReturnResult, only the list name and success are returned, which
                        // saves the extra read.
                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                name = list,
                                success = true
                            }
                        };

                    }
                }
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);

                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        success = false,
                        error = ex.Message
                    }
                };
            }
        }

        /// <summary>
        /// Takes the same body shape as Add, but the whole item set goes to UpdateAsync and only
        /// success is reported, not the changed rows.
        /// </summary>
        [ActionName("Index")]
        [HttpPut]
        [AdminAuthorize]
        public async Task<JsonActionResult> Update(string list)
        {
            try
            {
                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);

                    using (var sr = new StreamReader(s))
                    {
                        var jvalue = await sr.ReadToEndAsync();
                        var valueItems = JsonConvert.DeserializeObject<WebStoreItems>(jvalue);
                        await StoreTableDataService.UpdateAsync(list, valueItems);

                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                name = list,
                                success = true
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);

                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        success = false,
                        error = ex.Message
                    }
                };
            }
        }


        /// <summary>
        /// Also reads a WebStoreItems body, so the items to remove are sent in the request body
        /// rather than in the URL.
        /// </summary>
        [ActionName("Index")]
        [HttpDelete]
        [AdminAuthorize]
        public async Task<JsonActionResult> Delete(string list)
        {
            try
            {
                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);

                    using (var sr = new StreamReader(s))
                    {
                        var jvalue = await sr.ReadToEndAsync();
                        var valueItems = JsonConvert.DeserializeObject<WebStoreItems>(jvalue);
                        await StoreTableDataService.DeleteAsync(list, valueItems);

                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                name = list,
                                success = true
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);

                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        success = false,
                        error = ex.Message
                    }
                };
            }
        }


        [RouteAttribute("app/list/{list}/truncate")]
        [HttpPost]
        [AdminAuthorize]
        public async Task<JsonActionResult> Truncate(string list)
        {
            try
            {
                // Only an existing list is truncated. An unknown name answers 404 with an error
                // body instead of throwing, unlike Create's duplicate check, which answers 400.
                var appStorageList = await StoreTableDataService.StoreTableGetAsync(list);

                if (appStorageList != null)
                {
                    await StoreTableDataService.StoreTableTruncateAsync(appStorageList);

                    return new JsonActionResult()
                    {
                        Data = new
                        {
                            name = list,
                            success = true
                        }
                    };
                }

                // Setting the status on Response changes the code to 404 while the JSON error body
                // below is still written.
                Response.StatusCode = 404;

                return new JsonActionResult()
                {
                    Data = new
                    {
                        success = false,
                        error = "List " + list + " not found"
                    }
                };
            }
            catch (Exception ex)
            {
                // Failures from the lookup or the truncate itself are logged and returned as 400
                // with the exception message.
                Container.LogService.LogEvent(ex);

                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        success = false,
                        error = ex.Message
                    }
                };
            }
        }
    }
}
