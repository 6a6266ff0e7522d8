/*
 * Registers the Api area's routes: list URLs under api/list and app/list go to two storage
 * controllers, key/value URLs go to a values controller, and other api URLs go to the controller
 * named in the URL. MVC tries routes in the order they are registered and uses the first match. So
 * each block lists its fixed segments (schema, lastchange, create, truncate, in) before the {id}
 * route, and the generic routes come last.
 */
using System.Web.Mvc;

namespace Belverel.Console.Web.Areas.Api
{
    public class ApiAreaRegistration : AreaRegistration 
    {
        public override string AreaName => "Api";

        /// <summary>
        /// Evaluates to "Storage", because route values name a controller without its Controller
        /// suffix.
        /// </summary>
        public string StorageApiController => ControllerName("StorageController");

        public string StorageAppApiController => ControllerName("StorageAppController");

        public string ValuesApiController => ControllerName("ValuesController");

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            // Must stay ahead of StorageApi-Item, whose {id} has no constraint; otherwise
            // api/list/orders/schema would reach Index with id "schema".
            context.MapRoute(
                "StorageApi-Schema",
                "api/list/{list}/schema",
                 new { controller = StorageApiController, action = "Schema" }
            );

            context.MapRoute(
                "StorageApi-LastChange",
                "api/list/{list}/lastchange",
                new { controller = StorageApiController, action = "LastChange" }
            );

            context.MapRoute(
                "StorageApi-Create",
                "api/list/{list}/create",
                new { controller = StorageApiController, action = "Create" }
            );

            context.MapRoute(
                "StorageApi-Truncate",
                "api/list/{list}/truncate",
                new { controller = StorageApiController, action = "Truncate" }
            );

            context.MapRoute(
                "StorageApi-In",
                "api/list/{list}/in",
                new { controller = StorageApiController, action = "In" }
            );

            // Here id has no default, so this route needs a fourth segment, and any fourth segment
            // not caught above is taken as the id. A URL ending at the list name fails this route
            // and falls to the next one.
            context.MapRoute(
                "StorageApi-Item",
                "api/list/{list}/{id}",
                new { controller = StorageApiController, action = "Index" }
            );

            // In practice this serves only api/list/{list} with action Index, since
            // StorageApi-Item already takes any URL with a fourth segment.
            context.MapRoute(
                "StorageApi-Default",
                "api/list/{list}/{action}",
                new { controller = StorageApiController, action = "Index", id = UrlParameter.Optional }
            );

            // Same route set and ordering as the api/list block, served by the StorageApp
            // controller under the app/list prefix.
            context.MapRoute(
                "StorageAppApi-Schema",
                "app/list/{list}/schema",
                new { controller = StorageAppApiController, action = "Schema" }
            );

            context.MapRoute(
                "StorageAppApi-LastChange",
                "app/list/{list}/lastchange",
                new { controller = StorageAppApiController, action = "LastChange" }
            );

            context.MapRoute(
                "StorageAppApi-Create",
                "app/list/{list}/create",
                new { controller = StorageAppApiController, action = "Create" }
            );

            context.MapRoute(
                "StorageAppApi-Truncate",
                "app/list/{list}/truncate",
                new { controller = StorageAppApiController, action = "Truncate" }
            );

            context.MapRoute(
                "StorageAppApi-In",
                "app/list/{list}/in",
                new { controller = StorageAppApiController, action = "In" }
            );

            context.MapRoute(
                "StorageAppApi-Item",
                "app/list/{list}/{id}",
                new { controller = StorageAppApiController, action = "Index" }
            );

            context.MapRoute(
                "StorageAppApi-Default",
                "app/list/{list}/{action}",
                new { controller = StorageAppApiController, action = "Index", id = UrlParameter.Optional }
            );

            // id and key have no defaults, so both must be present; the action segment may be left
            // off and then becomes Index.
            context.MapRoute(
                "ValuesApi-Default",
                "api/values/{id}/{key}/{action}",
                 new { controller = ValuesApiController, action = "Index" }
            );


            // Needs all four segments after api, because id has no default; a URL with one segment
            // fewer falls through to Api_default.
            context.MapRoute(
                "Api_default-Context",
                "api/{controller}/{action}/{id}/{context}",
                new { action = "Index" }
            );

            context.MapRoute(
                "Api_default",
                "api/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }

        /// <summary>
        /// Cuts at the first occurrence of "Controller", so "StorageAppController" gives
        /// "StorageApp"; a name without the suffix is returned unchanged.
        /// </summary>
        private static string ControllerName(string name)
        {
            if (name.EndsWith("Controller"))
                return name.Substring(0, name.IndexOf("Controller"));

            return name;
        }
    }
}
