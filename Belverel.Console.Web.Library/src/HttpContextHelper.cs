/*
 * Static helpers over HttpContext.Current for the signed-in user's claims, role checks, typed
 * query or route values, JSON request detection and the configured authentication mode. Each
 * member reads the ambient context when called, so it only works while a request is being handled.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using Belverel.Console.Library;

namespace Belverel.Console.Web.Library
{
    public static class HttpContextHelper
    {
        public static HttpContext Context => HttpContext.Current;

        public static bool IsAdmin => HasRoleClaim("Admin");

        /// <summary>
        /// Null when the current user is not a ClaimsPrincipal; HasRoleClaim and
        /// AssertAdminPermissionCheck test for that, while UserName expects it to be set.
        /// </summary>
        public static ClaimsPrincipal UserClaims => Context.User as ClaimsPrincipal;

        public static string UserName 
        { 
            get
            {
                var claims = UserClaims;
                var identity = claims.Identity.Name;
                var nameSplit = new StringSplit(identity, '|');

                return nameSplit.Value1;
            }
        }

        public static T GetQueryStringValue<T>(string name)
        {
            return GetQueryStringValue(name, default(T));
        }

        /// <summary>
        /// Looks in the query string first. When that is empty and the handler is a WebForms Page,
        /// it looks in the page's route values, where a value that is not a string counts as
        /// missing. An empty result returns defaultValue.
        /// </summary>
        public static T GetQueryStringValue<T>(string name, T defaultValue)
        {
            var context = Context;

            // Are we on a view?
            var value = context.Request.QueryString[name];

            // Are we on the page itself?
            if (string.IsNullOrEmpty(value) && context.CurrentHandler is Page)
            {
                var page = (Page)context.CurrentHandler;

                if (page.RouteData.Values.ContainsKey(name))
                {
                    value = page.RouteData.Values[name] as string;
                }
            }

            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            if (typeof(T) == typeof(string))
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }

            // bool.TryParse accepts only "true" or "false" in any case, so "1" or "yes" fall back
            // to defaultValue instead of throwing.
            if (typeof(T) == typeof(bool))
            {
                object result = defaultValue;

                if (bool.TryParse(value, out bool boolVal))
                {
                    result = boolVal;
                }

                return (T)result;
            }

            // Numbers use the invariant culture and, unlike bool, throw on bad input: "?page=3"
            // gives 3, and "?page=abc" raises FormatException.
            if (typeof(T) == typeof(int))
            {
                return (T)Convert.ChangeType(Convert.ToInt32(value, CultureInfo.InvariantCulture), typeof(T));
            }

            if (typeof(T) == typeof(long))
            {
                return (T)Convert.ChangeType(Convert.ToInt64(value, CultureInfo.InvariantCulture), typeof(T));
            }

            if (typeof(T) == typeof(double))
            {
                return (T)Convert.ChangeType(Convert.ToDouble(value, CultureInfo.InvariantCulture), typeof(T));
            }

            // Types other than string, bool, int, long and double get defaultValue even when a
            // value is present.
            return defaultValue;
        }

        public static void AssertAdminPermissionCheck()
        {
            if (UserClaims != null && UserClaims.HasClaim(ClaimTypes.Role, "Admin"))
            {
                return;
            }

            // Passing true ends the response after the redirect, so the caller's code after a
            // failed check does not run.
            Context.Response.Redirect(NavigateHelper.ToPermissionDenied, true);
        }

        public static bool HasRoleClaim(string role)
        {
            return UserClaims != null && UserClaims.HasClaim(ClaimTypes.Role, role);
        }

        public static bool IsJsonRequest(HttpRequestBase request)
        {
            if (request == null)
            {
                return false;
            }

            var jsonTypes = false;

            if (request.AcceptTypes != null)
            {
                jsonTypes = request.AcceptTypes.Any(t => t.Equals("application/json", StringComparison.OrdinalIgnoreCase));
            }

            // Accept entries must equal application/json, ignoring case. The content type is split
            // on ';', so "application/json; charset=utf-8" still matches.
            return jsonTypes || (request.ContentType ?? "").Split(';').Any(t => t.Equals("application/json", StringComparison.OrdinalIgnoreCase));
        }

        public static AuthenticationMode AuthenticationMode()
        {
            // Opens the application's root web.config on every call to read the system.web
            // authentication mode.
            var section = (SystemWebSectionGroup)WebConfigurationManager.OpenWebConfiguration("~").GetSectionGroup("system.web");

            return section.Authentication.Mode;
        }
    }
}
