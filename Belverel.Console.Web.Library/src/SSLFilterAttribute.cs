/*
 * Enforces HTTPS like RequireHttpsAttribute but returns early for secure connections,
 * /.well-known/ paths, local requests and requests whose X-Forwarded-Proto header is https. Every
 * other request gets the base HTTPS handling.
 */
using System;
using System.Linq;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library
{
    public class SSLFilterAttribute : RequireHttpsAttribute
    {
        public override void OnAuthorization(AuthorizationContext filterContext)
        {
            if (filterContext == null)
            {
                throw new ArgumentNullException(nameof(filterContext));
            }

            if (filterContext.HttpContext.Request.IsSecureConnection)
            {
                return; // All Good
            }

            if (filterContext.HttpContext.Request.Url.PathAndQuery.StartsWith(@"/.well-known/", StringComparison.OrdinalIgnoreCase))
            {
                return; // Let Let's Encrypt renew cert without SSL
            }

            // ToLower makes "HTTPS" match; repeated headers come back comma-joined, such as
            // "https,http", which does not match.
            if (filterContext.RequestContext.HttpContext.Request.IsLocal || (filterContext.RequestContext.HttpContext.Request.Headers.AllKeys.Contains("X-Forwarded-Proto") && filterContext.RequestContext.HttpContext.Request.Headers.Get("X-Forwarded-Proto").ToLower().Equals("https")))
            {
                return; // Local Request Or Proxy SSL OffLoad
            }

            base.OnAuthorization(filterContext);
        }
    }
}
