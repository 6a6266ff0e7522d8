/*
 * Wraps the rest of the pipeline in a try block and turns an exception from later middleware into
 * a 500 JSON response with the exception's type name and message, such as {"Exception":
 * "InvalidOperationException", "Message": "..."}. It only covers middleware registered after it.
 */
using System;
using System.Net;

namespace Belverel.Console.Web.Installer.WebServer.Middleware
{
    class UnhandledExceptionMiddleware
    {
        public void Process(SimpleHttpServer server, HttpListenerContext context, Action next)
        {
            try
            {
                next.Invoke();
            }
            catch (Exception exc)
            {
                context.Response.SendJson(HttpStatusCode.InternalServerError, new
                {
                    Exception = exc.GetType().Name,
                    Message = exc.Message
                });
            }
        }
    }

    static class UnhandledExceptionMiddlewareExtensions
    {
        public static void UseUnhandledExceptionMiddleware(this SimpleHttpServer server)
        {
            server.Use(new UnhandledExceptionMiddleware().Process);
        }
    }
}
