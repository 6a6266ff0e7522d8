/*
 * Routes one HTTP method and path to a handler. A request whose method and path both match goes to
 * the handler and the pipeline stops there; any other request goes on to the next middleware.
 * UseGet, UsePost, UsePut and UseDelete each register one such route on a SimpleHttpServer, in the
 * order they are called.
 */
using System;
using System.Net;

namespace Belverel.Console.Web.Installer.WebServer.Middleware
{
    class HttpRequestMiddleware
    {
        public string Method { get; private set; } = "GET";
        public string Route { get; private set; }

        public Action<SimpleHttpServer, HttpListenerContext> Handler { get; private set; }

        /// <summary>
        /// All three arguments are required and null throws ArgumentNullException, so Handler is
        /// never null after construction.
        /// </summary>
        public HttpRequestMiddleware(string method, string route, Action<SimpleHttpServer, HttpListenerContext> handler)
        {
            Method = method ?? throw new ArgumentNullException(nameof(method));
            Route = route ?? throw new ArgumentNullException(nameof(route));
            Handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public void Process(SimpleHttpServer server, HttpListenerContext context, Action next)
        {
            if (IsValidRoute(context.Request.HttpMethod, context.Request.Url.AbsolutePath))
            {
                // The handler must write the response itself. Returning here means no later
                // middleware, including a 404 fallback, sees the request.
                Handler?.Invoke(server, context);
                return; // do not invoke next.
            }

            next.Invoke();
        }

        /// <summary>
        /// Both comparisons are exact apart from letter case. There are no wildcards or route
        /// parameters, and the query string is not part of AbsolutePath. For example, route
        /// "/api/items" matches GET /API/Items?id=3 but not /api/items/3.
        /// </summary>
        private bool IsValidRoute(string method, string path)
        {
            return String.Equals(Method, method, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(Route, path, StringComparison.OrdinalIgnoreCase);
        }
    }

    static class HttpRequestMiddlewareExtenstions
    {
        public static void UseGet(this SimpleHttpServer server, string route, Action<SimpleHttpServer, HttpListenerContext> handler)
        {
            server.Use(new HttpRequestMiddleware("GET", route, handler).Process);
        }

        public static void UsePost(this SimpleHttpServer server, string route, Action<SimpleHttpServer, HttpListenerContext> handler)
        {
            server.Use(new HttpRequestMiddleware("POST", route, handler).Process);
        }

        public static void UsePut(this SimpleHttpServer server, string route, Action<SimpleHttpServer, HttpListenerContext> handler)
        {
            server.Use(new HttpRequestMiddleware("PUT", route, handler).Process);
        }

        public static void UseDelete(this SimpleHttpServer server, string route, Action<SimpleHttpServer, HttpListenerContext> handler)
        {
            server.Use(new HttpRequestMiddleware("DELETE", route, handler).Process);
        }
    }
}
