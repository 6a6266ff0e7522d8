using System;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.Owin;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.Middleware
{
    /// <summary>
    /// Middle Ware that fills in the IPrincipal from a basic authorization header (logon name and
    /// password of a console user)
    /// </summary>
    public class BasicAuthorizeMiddleware : OwinMiddleware
    {
        private IServiceContainer Container => DependencyResolver.Current.GetService<IServiceContainer>();

        public BasicAuthorizeMiddleware(OwinMiddleware next)
            : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            var httpContext = context.Get<HttpContextBase>(typeof(HttpContextBase).FullName);

            if (httpContext != null && !httpContext.Request.IsAuthenticated && Container.SettingsService.IsConfigured)
            {
                var authValue = httpContext.Request.Headers["Authorization"];

                if (authValue != null && authValue.StartsWith("basic ", StringComparison.OrdinalIgnoreCase))
                {
                    string credentials;
                    try
                    {
                        credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authValue.Substring(6).Trim()));
                    }
                    catch (FormatException)
                    {
                        credentials = null;
                    }

                    var separator = credentials?.IndexOf(':') ?? -1;

                    if (separator > 0)
                    {
                        var logonName = credentials.Substring(0, separator);
                        var password = credentials.Substring(separator + 1);

                        var user = Container.UserAuthenticationService.UsersGet(logonName);

                        // A wrong name or password leaves the caller anonymous.
                        if (user != null && user.Enabled && Container.UserAuthenticationService.ValidatePassword(user, password))
                        {
                            var identity = new ClaimsIdentity(new[]
                            {
                                new Claim(@"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", user.LogonName),
                                new Claim(@"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", user.Name ?? user.LogonName)
                            }, "Basic", @"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", @"http://schemas.microsoft.com/ws/2008/06/identity/claims/role");

                            httpContext.User = new ClaimsPrincipal(identity);
                        }
                    }
                }
            }

            await Next.Invoke(context);
        }
    }
}
