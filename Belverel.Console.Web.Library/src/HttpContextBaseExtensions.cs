/*
 * Works out the scheme-and-host base URL of a request, with no path or trailing slash, preferring
 * the scheme and port from X-Forwarded-Proto and X-Forwarded-Port.
 */
using System;
using System.Web;

namespace Belverel.Console.Web.Library
{
    public static class HttpContextBaseExtensions
    {
        public static string GetBaseUrlString(this HttpContext context)
        {
            return GetBaseUrlString(context.Request.RequestContext.HttpContext);
        }

        public static string GetBaseUrlString(this HttpContextBase context)
        {
            var url = context.Request.Url;
            var forwardedHeaderSchema = context.Request.Headers["X-Forwarded-Proto"];
            var forwardedHeaderPort = context.Request.Headers["X-Forwarded-Port"];

            if (forwardedHeaderSchema != null && forwardedHeaderPort != null)
            {
                var builder = new UriBuilder(forwardedHeaderSchema, url.Host, Convert.ToInt32(forwardedHeaderPort));
                return builder.Uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);
            }

            return url.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);
        }
    }
}
