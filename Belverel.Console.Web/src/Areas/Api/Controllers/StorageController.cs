/*
 * Gives admins a JSON API over named store tables through WebStoreDataService: it can list tables,
 * read a table's schema or last change, page through rows, fetch rows whose column matches given
 * values, and add, update or delete rows. Add, Update and Delete share the action name Index with
 * the GET read, and MVC picks one by HTTP verb. Before each action runs, BeginExecute marks the
 * request with a SkipJsonValueProvider item, and the actions that take a body rewind and
 * deserialize it themselves. Every action catches any exception, logs it and answers with HTTP 400
 * and a JSON body holding Success false and the exception message.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Helpers;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web.Areas.Api.Controllers
{
    public class StorageController : Controller
    {
        private readonly IServiceContainer Container;

        public StorageController(IServiceContainer container)
        {
            this.Container = container;
        }

        protected override IAsyncResult BeginExecute(RequestContext requestContext, AsyncCallback callback, object state)
        {
            // The item is set before base.BeginExecute so it is already present while the action
            // is selected, bound and run.
            requestContext.HttpContext.Items["SkipJsonValueProvider"] = true;

            return base.BeginExecute(requestContext, callback, state);
        }

        [AdminApiAuthorize]
        [HttpGet]
        public JsonActionResult Schema(string list)
        {
            try
            {
                // The table is looked up by name first, and its schema is read from that result.
                var schema = this.Container.WebStoreDataService.StoreTableGetSchema(this.Container.WebStoreDataService.StoreTableGet(list));
                return new JsonActionResult()
                {
                    Data = schema
                };
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);
                // The status is set on the response directly, while the body still goes out as
                // JSON describing the error.
                this.Response.StatusCode = 400;
                return new JsonActionResult()
                {
                    Data = new
                    {
                        Success = false,
                        Error = ex.Message
                    }
                };
            }
        }

        [AdminApiAuthorize]
        [HttpGet]
        public JsonActionResult LastChange(string list)
        {
            try
            {
                // Whatever LastChange returns for the list name is sent back unchanged.
                var result = this.Container.WebStoreDataService.LastChange(list);

                return new JsonActionResult()
                {
                    Data = result
                };
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);
                    
                    this.Response.StatusCode = 400;
                return new JsonActionResult()
                {
                    Data = new
                    {
                        Success = false,
                        Error = ex.Message
                    }
                };
            }
        }

        [AdminApiAuthorize]
        [HttpGet]
        public JsonActionResult Index(string list, string id)
        {
            try
            {
                // With no list name, only the names of all store tables are returned.
                if (string.IsNullOrEmpty(list))
                {
                    var tables = this.Container.WebStoreDataService.StoreTableGetList();

                    return new JsonActionResult()
                    {
                        Data = tables.Select(p => p.Name)
                    };
                }

                if (string.Compare(this.Request.RequestType, "POST", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (var s = this.Request.InputStream)
                    {
                        s.Seek(0, SeekOrigin.Begin);
                        using (var sr = new StreamReader(s))
                        {
                            var webStoreOptions = JsonConvert.DeserializeObject<WebStoreOptions>(sr.ReadToEnd());

                            var result = this.Container.WebStoreDataService.StoreTableGet(list, webStoreOptions);

                            return new JsonActionResult()
                            {
                                Data = new
                                {
                                    Name = result.Name,
                                    Filter = webStoreOptions.Filter,
                                    Page = webStoreOptions.Page,
                                    NextPage = result.TotalPages > webStoreOptions.Page ? webStoreOptions.Page + 1 : 0,
                                    TotalPages = result.TotalPages,
                                    TotalItems = result.TotalItems,
                                    Items = result.Items
                                }
                            };
                        }
                    }
                }
                else
                {
                    // Paging and column options come from the query string, with 500, 1 and "*"
                    // passed as the fallback values for limit, page and columns; the route id is
                    // passed as the options' ID.
                    var webStoreOptions = new WebStoreOptions()
                    {
                        ID = id,
                        Limit = HttpContextHelper.GetQueryStringValue("limit", 500),
                        Page = HttpContextHelper.GetQueryStringValue("page", 1),
                        Filter = HttpContextHelper.GetQueryStringValue<string>("filter"),
                        OrderBy = HttpContextHelper.GetQueryStringValue<string>("orderby"),
                        Columns = HttpContextHelper.GetQueryStringValue("columns", "*")
                    };

                    // NextPage is Page plus one while pages remain and 0 otherwise; with
                    // TotalPages 5, page 4 gives 5, while page 5 or a page past the end such as 7
                    // gives 0.
                    var result = this.Container.WebStoreDataService.StoreTableGet(list, webStoreOptions);

                    return new JsonActionResult()
                    {
                        Data = new
                        {
                            Name = result.Name,
                            Filter = webStoreOptions.Filter,
                            OrderBy = webStoreOptions.OrderBy,
                            Page = webStoreOptions.Page,
                            NextPage = result.TotalPages > webStoreOptions.Page ? webStoreOptions.Page + 1 : 0,
                            TotalPages = result.TotalPages,
                            TotalItems = result.TotalItems,
                            Items = result.Items
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);
                this.Response.StatusCode = 400;
                return new JsonActionResult()
                {
                    Data = new
                    {
                        Success = false,
                        Error = ex.Message
                    }
                };
            }
        }

        [AdminApiAuthorize]
        [HttpPost]
        public JsonActionResult In(string list)
        {
            try
            {
                using (var s = this.Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(s))
                    {
                        var webStoreFilter = JsonConvert.DeserializeObject<WebStoreFilter>(sr.ReadToEnd());

                        var result = this.Container.WebStoreDataService.StoreTableGet(list, webStoreFilter);

                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                Name = list,
                                Items = result,
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);
                this.Response.StatusCode = 400;
                return new JsonActionResult()
                {
                    Data = new
                    {
                        Success = false,
                        Error = ex.Message
                    }
                };
            }
        }

        [AdminApiAuthorize]
        [HttpPost]
        [ActionName("Index")]
        public JsonActionResult Add(string list)
        {
            try
            {
                using (var s = this.Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(s))
                    {
                        var items = JsonConvert.DeserializeObject<WebStoreItems>(sr.ReadToEnd());

                        // The values Add returns are used below as filter values on the table's
                        // TableUpdateKey column to find the inserted rows.
                        var insertResults = this.Container.WebStoreDataService.Add(list, items);

                        // When ReturnResult is false, only the list name and success are returned
                        // and the table is not read again.
                        if (items.ReturnResult)
                        {
                            var table = this.Container.WebStoreDataService.StoreTableGet(list);
                            // The insert results become the filter values for the table's
                            // TableUpdateKey column, copied into a list.
                            var webStoreFilter = new WebStoreFilter()
                            {
                                Column = table.TableUpdateKey,
                                Filters = insertResults.Select(p => p).ToList()
                            };

                            var result = this.Container.WebStoreDataService.StoreTableGet(list, webStoreFilter);

                            return new JsonActionResult()
                            {
                                Data = new
                                {
                                    Name = list,
                                    Success = true,
                                    Items = result
                                }
                            };
                        }

                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                Name = list,
                                Success = true,
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);
                this.Response.StatusCode = 400;
                return new JsonActionResult()
                {
                    Data = new
                    {
                        Success = false,
                        Error = ex.Message
                    }
                };
            }
        }

        [AdminApiAuthorize]
        [HttpPut]
        [ActionName("Index")]
        public JsonActionResult Update(string list)
        {
            try
            {
                using (var s = this.Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(s))
                    {
                        var items = JsonConvert.DeserializeObject<WebStoreItems>(sr.ReadToEnd());

                        this.Container.WebStoreDataService.Update(list, items);

                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                Name = list,
                                Success = true
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);
                this.Response.StatusCode = 400;
                return new JsonActionResult()
                {
                    Data = new
                    {
                        Success = false,
                        Error = ex.Message
                    }
                };
            }
        }

        [AdminApiAuthorize]
        [HttpDelete]
        [ActionName("Index")]
        public JsonActionResult Delete(string list)
        {
            try
            {
                using (var s = this.Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(s))
                    {
                        var items = JsonConvert.DeserializeObject<WebStoreItems>(sr.ReadToEnd());

                        this.Container.WebStoreDataService.Delete(list, items);

                        return new JsonActionResult()
                        {
                            Data = new
                            {
                                Name = list,
                                Success = true
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex);
                this.Response.StatusCode = 400;
                return new JsonActionResult()
                {
                    Data = new
                    {
                        Success = false,
                        Error = ex.Message
                    }
                };
            }
        }
    }
}
