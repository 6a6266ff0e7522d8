/*
 * MVC authorization filter that lets a request through when a license lookup succeeds and
 * otherwise redirects it to the licenses page. The lookup goes through Cache.GetCacheItem under
 * one fixed key, with a 30-minute expiry and a non-null condition on the result.
 */
using System;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library
{
    public class ValidateLicenseKeyActivationAttribute : FilterAttribute, IAuthorizationFilter
    {
        public virtual void OnAuthorization(AuthorizationContext filterContext)
        {
            if (filterContext == null)
            {
                throw new ArgumentNullException("filterContext");
            }

            // The license object is reduced to "OK" or null. The service container is resolved
            // twice, once for each argument.
            var cacheitem = Cache.GetCacheItem("OuvviLicense", () => LicenseValidator.GetLicense(DependencyResolver.Current.GetService<IServiceContainer>().ConnectionStringService, DependencyResolver.Current.GetService<IServiceContainer>().DataService) == null ? null : "OK", (l) => l != null, DateTime.Now.AddMinutes(30));
            
            if (cacheitem != null)
            {
                // System shows valid license...
                return;    
            }

            // Setting Result stops the action from running and sends the redirect instead.
            filterContext.Result = new RedirectResult(NavigateHelper.ToLicenses);
        }
    }
}
