/*
 * Ends every request it receives with a 404 text response and never calls next. Registered last,
 * it answers requests that no earlier middleware handled.
 */
using System;
using System.Net;

namespace Belverel.Console.Web.Installer.WebServer.Middleware
{
    class FileNotFoundMiddleware
    {
        public void Process(SimpleHttpServer server, HttpListenerContext context, Action next)
        {
            context.Response.Send(HttpStatusCode.NotFound, "File Not Found");
        }
    }

    static class FileNotFoundMiddlewareExtensions
    {
        public static void UseFileNotFoundMiddleware(this SimpleHttpServer server)
        {
            server.Use(new FileNotFoundMiddleware().Process);
        }
    }
}
