/*
 * Adds fixed CORS headers to every response that reaches it, then calls the next middleware. The
 * extension methods register it with a SimpleHttpServer and can override the allowed origin and
 * method list, which default to "*" and GET, PUT, POST and DELETE.
 */
using System;
using System.Net;

namespace Belverel.Console.Web.Installer.WebServer.Middleware
{
    class CorsMiddleware
    {
        public string Origin { get; set; } = "*";
        public string Methods { get; set; } = "GET,PUT,POST,DELETE";

        public CorsMiddleware() { }

        public CorsMiddleware(string origin)
        {
            Origin = origin;
        }

        public CorsMiddleware(string origin, string methods)
        {
            Origin = origin;
            Methods = methods;
        }

        /// <summary>
        /// Only requests that reach this middleware get the headers, so it has to be registered
        /// before middleware that ends the response without calling next. It sets the headers
        /// before calling next because HttpListener sends them with the first body write.
        /// </summary>
        public void Process(SimpleHttpServer server, HttpListenerContext context, Action next)
        {
            context.Response.Headers["Access-Control-Allow-Origin"] = Origin;
            context.Response.Headers["Access-Control-Allow-Methods"] = Methods;
            next.Invoke();
        }
    }

    static class CorsMiddlewareExtenstions
    {
        public static void UseCors(this SimpleHttpServer server)
        {
            server.Use(new CorsMiddleware().Process);
        }

        public static void UseCors(this SimpleHttpServer server, string origin)
        {
            server.Use(new CorsMiddleware(origin).Process);
        }

        public static void UseCors(this SimpleHttpServer server, string origin, string methods)
        {
            server.Use(new CorsMiddleware(origin, methods).Process);
        }
    }
}
