/*
 * MVC authorization filters that admit a request only when the signed-in principal holds a role
 * claim matching one of the configured role names. OnAuthorization sends unauthenticated requests
 * to HandleUnauthorizedRequest and authenticated ones without the role to HandleForbiddenRequest.
 * Both handlers return a JSON error when HttpContextHelper reports a JSON request. The subclasses
 * only preset Role; the Api variants also set SuppressFormsAuthenticationRedirect so the 401
 * reaches the client instead of becoming a login redirect.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using AuthorizationContext = System.Web.Mvc.AuthorizationContext;

namespace Belverel.Console.Web.Library
{
    public class UserApiAuthorizeAttribute : ClaimRoleAuthorizeAttribute
    {
        public UserApiAuthorizeAttribute()
        {
            Role = "User";
            SuppressFormsAuthenticationRedirect = true;
        }
    }

    public class AdminApiAuthorizeAttribute : ClaimRoleAuthorizeAttribute
    {
        public AdminApiAuthorizeAttribute()
        {
            Role = "Admin";
            SuppressFormsAuthenticationRedirect = true;
        }
    }

    public class AgentApiAuthorizeAttribute : ClaimRoleAuthorizeAttribute
    {
        public AgentApiAuthorizeAttribute()
        {
            Role = "Agent";
            SuppressFormsAuthenticationRedirect = true;
        }
    }

    public class UserAuthorizeAttribute : ClaimRoleAuthorizeAttribute
    {
        public UserAuthorizeAttribute()
        {
            Role = "User";
        }
    }

    public class AdminAuthorizeAttribute : ClaimRoleAuthorizeAttribute
    {
        public AdminAuthorizeAttribute()
        {
            Role = "Admin";
        }
    }

    /// <summary>
    /// Role may hold several names separated by '|'; for example "Admin|Agent" admits a principal
    /// with either role claim. Role must be set before a request arrives, because Split is called
    /// on it directly.
    /// </summary>
    public class ClaimRoleAuthorizeAttribute : FilterAttribute, IAuthorizationFilter
    {
        public string Role { get; set; }

        public bool SuppressFormsAuthenticationRedirect { get; set; }

        public virtual void OnAuthorization(AuthorizationContext filterContext)
        {
            if (filterContext == null)
            {
                throw new ArgumentNullException(nameof(filterContext));
            }

            // Only authenticated requests are checked for roles; the rest get the 401 path.
            if (filterContext.HttpContext.User.Identity.IsAuthenticated)
            {
                // Making sure our Identity is based on a ClaimsPrincipal 
                // Make sure we split our string on a | for Or
                if (filterContext.HttpContext.User is ClaimsPrincipal claimsPrincipal && Role.Split('|').Any(r => claimsPrincipal.HasClaim(@"http://schemas.microsoft.com/ws/2008/06/identity/claims/role", r)))
                {
                    // No Cache for non-anomyous content.
                    filterContext.HttpContext.Response.Cache.SetProxyMaxAge(new TimeSpan(0));
                }
                else
                {
                    HandleForbiddenRequest(filterContext);
                }
            }
            else
            {
                HandleUnauthorizedRequest(filterContext);
            }
        }

        protected virtual void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            if (SuppressFormsAuthenticationRedirect)
            {
                // With the flag set, forms authentication leaves the 401 as is and does not swap
                // it for a redirect to the login page.
                filterContext.HttpContext.Response.SuppressFormsAuthenticationRedirect = true;
            }

            // JSON callers get a 401 error body that script code can read, others a plain 401
            // result.
            if (HttpContextHelper.IsJsonRequest(filterContext.HttpContext.Request))
            {
                filterContext.Result = new JsonErrorResult("Unauthorized", 401);
            }
            else
            {
                filterContext.Result = new HttpUnauthorizedResult();
            }
        }

        protected virtual void HandleForbiddenRequest(AuthorizationContext filterContext)
        {
            if (HttpContextHelper.IsJsonRequest(filterContext.HttpContext.Request))
            {
                filterContext.Result = new JsonErrorResult("Permission Denied", 403);
            }
            else
            {
                // Browser requests are sent to the permission-denied page, while JSON requests get
                // a 403 body.
                filterContext.Result = new RedirectResult(NavigateHelper.ToPermissionDenied);
            }
        }
    }
}
