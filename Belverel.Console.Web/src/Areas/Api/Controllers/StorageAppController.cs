/*
 * Exposes stored lists as a JSON API: creating a list, reading its schema and last change time,
 * querying rows, looking rows up by column values, and adding, updating, deleting or truncating
 * rows. Each action hands its arguments to IStoreTableDataService and wraps the outcome in a
 * JsonActionResult. Actions that take a body rewind Request.InputStream, read it as text and
 * deserialize it with Json.NET. Every action catches any exception, logs it through the
 * container's LogService and answers 400 with result false and the exception message. Create, Add,
 * Update, Delete and Truncate require admin API authorization; Schema, LastChange, Index and In
 * need user API authorization.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web.Areas.Api.Controllers
{
    public class StorageAppController : Controller
    {
        private readonly IServiceContainer Container;
        /// <summary>
        /// Taken from the container once in the constructor; every action goes through it, while
        /// the container itself is kept for logging.
        /// </summary>
        private readonly IStoreTableDataService StoreTableDataService;

        public StorageAppController(IServiceContainer container)
        {
            Container = container;
            StoreTableDataService = container.StoreTableDataService;
        }

        protected override IAsyncResult BeginExecute(RequestContext requestContext, AsyncCallback callback, object state)
        {
            // The flag goes into HttpContext.Items before base.BeginExecute runs the action, so it
            // is already present for the rest of the request in every action here. The actions
            // read their JSON bodies themselves from Request.InputStream.
            requestContext.HttpContext.Items["SkipJsonValueProvider"] = true;
            return base.BeginExecute(requestContext, callback, state);
        }

        [AdminApiAuthorize]
        [HttpPost]
        public async Task<JsonActionResult> Create(string list)
        {
            try
            {
                //Check List Name
                var storeTable = await StoreTableDataService.StoreTableGetAsync(list);
                // An existing list is an error: the thrown ArgumentException lands in the catch
                // below, and the client gets 400 with the message "List '<name>' already Exists.".
                if (storeTable != null)
                    throw new ArgumentException($"List '{list}' already Exists.");

                using (var s = Request.InputStream)
                {
                    // Rewinding first makes sure the whole body is read even if the input stream
                    // was already consumed earlier in the request.
                    s.Seek(0, SeekOrigin.Begin);

                    using (var sr = new StreamReader(s))
                    {
                        var data = await sr.ReadToEndAsync();
                        var options = JsonConvert.DeserializeObject<WebStoreTable>(data);
                        // The route value overrides any Name in the body, and the physical
                        // TableName always comes from the service, so neither is taken from the
                        // client. An empty body deserializes to null, and this assignment then
                        // throws into the 400 path.
                        options.Name = list;
                        options.TableName = StoreTableDataService.GetNewTableName();                     
   
                        //Create Table
                        var result = await StoreTableDataService.StoreTableCreateAsync(options);

                        return new JsonActionResult() { Data = new { result = result } };
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the duplicate-name check above, is logged and reported as
                // 400 with the exception's message in desc. This catch pattern repeats in every
                // action.
                Container.LogService.LogEvent(ex);
                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        result = false,
                        desc = ex.Message
                    }
                };
            }
        }

        [UserApiAuthorize]
        [HttpGet]
        public async Task<JsonActionResult> Schema(string list)
        {
            try
            {
                // The schema is read from the table record, so the list is looked up by name first
                // and the record itself is passed on.
                var storeTable = await StoreTableDataService.StoreTableGetAsync(list);
                var schema = await StoreTableDataService.StoreTableGetSchemaAsync(storeTable);
                // The schema object is serialized as the whole response body, with no result
                // wrapper.
                return new JsonActionResult() { Data = schema };
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);
                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        result = false,
                        desc = ex.Message
                    }
                };
            }
        }

        [UserApiAuthorize]
        [HttpGet]
        public async Task<JsonActionResult> LastChange(string list)
        {
            try
            {
                var result = await StoreTableDataService.LastChangeAsync(list);
                // Data is null when the service returns null, and otherwise is its Value as a
                // DateTime.
                return new JsonActionResult()
                {
                    Data = result == null ? (DateTime?)null : (DateTime?)result.Value
                };
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);
                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        result = false,
                        desc = ex.Message
                    }
                };
            }
        }

        [UserApiAuthorize]
        [HttpGet]
        public async Task<JsonActionResult> Index(string list, string id)
        {
            try
            {
                // Without a list name, the action returns only the names of all lists and ignores
                // id and the query string.
                if (string.IsNullOrEmpty(list))
                {
                    var items = await StoreTableDataService.StoreTableGetListAsync();
                    return new JsonActionResult()
                    {
                        Data = items.Select(p => p.Name)
                    };
                }
                else
                {
                    //POST METHODS Will use a JSON WebStoreOptions Extended for the filter
                    if (string.Compare(Request.RequestType, "POST", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        using (var s = Request.InputStream)
                        {
                            s.Seek(0, SeekOrigin.Begin);
                            using (var sr = new StreamReader(s))
                            {
                                var data = await sr.ReadToEndAsync();
                                var options = JsonConvert.DeserializeObject<WebStoreOptions>(data);
                                var result = await StoreTableDataService.GetAsync(list, options);

                                return new JsonActionResult()
                                {
                                    Data = new
                                    {
                                        list = result.Name,
                                        filter = options.Filter,
                                        page = options.Page,
                                        nextPage = result.TotalPages > options.Page ? options.Page + 1 : 0,
                                        totalPages = result.TotalPages,
                                        totalCount = result.TotalItems,
                                        items = result.Items
                                    }
                                };
                            }
                        }
                    }
                    else
                    {
                        // GET queries take paging, filter, ordering and columns from the query
                        // string. The defaults are 500 rows per page, page 1 and all columns
                        // ("*"), and the route id goes into options.ID.
                        var options = new WebStoreOptions()
                        {
                            ID = id,
                            Limit = HttpContextHelper.GetQueryStringValue("limit", 500),
                            Page = HttpContextHelper.GetQueryStringValue("page", 1),
                            Filter = HttpContextHelper.GetQueryStringValue<string>("filter"),
                            OrderBy = HttpContextHelper.GetQueryStringValue<string>("orderby"),
                            Columns = HttpContextHelper.GetQueryStringValue<string>("columns", "*")
                        };

                        var result = await StoreTableDataService.GetAsync(list, options);

                        // nextPage is page + 1 while pages remain and 0 otherwise. With totalPages
                        // 3, page 2 gives 3, and page 3 or any later page gives 0, so 0 marks the
                        // last page.
                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                list = result.Name,
                                filter = options.Filter,
                                orderby = options.OrderBy,
                                page = options.Page,
                                nextPage = result.TotalPages > options.Page ? options.Page + 1 : 0,
                                totalPages = result.TotalPages,
                                totalCount = result.TotalItems,
                                items = result.Items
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
                        result = false,
                        desc = ex.Message
                    }
                };
            }
        }

        [UserApiAuthorize]
        [HttpPost]
        public async Task<JsonActionResult> In(string list)
        {
            try
            {
                //POST METHODS Will use a JSON WebStoreFilter
                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(s))
                    {
                        var items = await sr.ReadToEndAsync();
                        var itemsArray = JsonConvert.DeserializeObject<WebStoreFilter>(items);
                        // In posts a WebStoreFilter and returns the matching rows. Being a read,
                        // it needs only user authorization despite being a POST. The response's
                        // result field carries the list name, not a success flag.
                        var result = await StoreTableDataService.InAsync(list, itemsArray);

                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                result = list,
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
                        result = false,
                        desc = ex.Message
                    }
                };
            }
        }

        /// <summary>
        /// Add, Update and Delete all answer to the Index action name and are told apart by HTTP
        /// verb: POST inserts, PUT updates and DELETE removes, each taking a WebStoreItems body.
        /// </summary>
        [AdminApiAuthorize]
        [HttpPost]
        [ActionName("Index")]
        public async Task<JsonActionResult> Add(string list)
        {
            try
            {
                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(s))
                    {
                        var items = await sr.ReadToEndAsync();
                        var itemsArray = JsonConvert.DeserializeObject<WebStoreItems>(items);
                        var ids = await StoreTableDataService.AddAsync(list, itemsArray);

                        // When the body asks for it, the inserted rows are read back by their
                        // WS_ID values, so the client gets the rows as the service returns them
                        // rather than just a flag. Example: ids 7 and 8 become a filter on WS_ID
                        // with Filters [7, 8].
                        if (itemsArray.ReturnResult)
                        {
                            // Each id is cast to object because Filters is built as a list of
                            // objects.
                            var filter = new WebStoreFilter()
                            {
                                Column = "WS_ID",
                                Filters = ids.Select(p => (object)p).ToList()
                            };

                            var result = await StoreTableDataService.InAsync(list, filter);

                            return new JsonActionResult()
                            {
                                Data = new
                                {
                                    result = list,
                                    rowsUpdated = true,
                                    items = result
                                }
                            };
                        }

                        // Without ReturnResult, only the flag is returned. rowsUpdated is a
                        // constant true once AddAsync has returned, not a count.
                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                result = list,
                                rowsUpdated = true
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
                        result = false,
                        desc = ex.Message
                    }
                };
            }
        }

        [AdminApiAuthorize]
        [HttpPut]
        [ActionName("Index")]
        public async Task<JsonActionResult> Update(string list)
        {
            try
            {
                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(s))
                    {
                        var items = await sr.ReadToEndAsync();
                        var itemsArray = JsonConvert.DeserializeObject<WebStoreItems>(items);
                        // Update has no read-back option, since ReturnResult is not consulted. The
                        // response reports success whenever the service call completes without
                        // throwing.
                        await StoreTableDataService.UpdateAsync(list, itemsArray);

                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                result = list,
                                rowsUpdated = true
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
                        result = false,
                        desc = ex.Message
                    }
                };
            }
        }

        [AdminApiAuthorize]
        [HttpDelete]
        [ActionName("Index")]
        public async Task<JsonActionResult> Delete(string list)
        {
            try
            {
                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(s))
                    {
                        var items = await sr.ReadToEndAsync();
                        var itemsArray = JsonConvert.DeserializeObject<WebStoreItems>(items);
                        // Rows to delete arrive in the same WebStoreItems body shape used for
                        // insert and update, and the same constant rowsUpdated flag is returned.
                        await StoreTableDataService.DeleteAsync(list, itemsArray);

                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                result = list,
                                rowsUpdated = true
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
                        result = false,
                        desc = ex.Message
                    }
                };
            }
        }

        [AdminApiAuthorize]
        [HttpPost]
        public async Task<JsonActionResult> Truncate(string list)
        {
            try
            {
                var storeTable = await StoreTableDataService.StoreTableGetAsync(list);

                if (storeTable != null)
                {
                    // Truncating takes the table record rather than the name, which is why the
                    // lookup above comes first.
                    await StoreTableDataService.StoreTableTruncateAsync(storeTable);
                    return new JsonActionResult()
                    {
                        Data = new
                        {
                            result = list,
                            rowsUpdated = true
                        }
                    };
                }

                // A missing list is not an exception here: the status is set on Response directly,
                // and the JSON body carries result false with a not-found message, unlike the 400
                // path used for thrown errors.
                Response.StatusCode = 404;
                return new JsonActionResult() { Data = new { result = false, desc = $"List {list} not found" } };
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);
                return new JsonHttpStatusActionResult(HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        result = false,
                        desc = ex.Message
                    }
                };
            }
        }
    }
}
