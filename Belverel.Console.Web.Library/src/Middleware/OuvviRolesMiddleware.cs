using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.Middleware
{
    /// <summary>
    /// Middle Ware that puts the console roles (User, Admin, Agent) of the signed-in identity on the
    /// principal as role claims, for the claim role authorize attributes
    /// </summary>
    public class OuvviRolesMiddleware : OwinMiddleware
    {
        const string RoleClaimType = @"http://schemas.microsoft.com/ws/2008/06/identity/claims/role";

        private readonly IServiceContainer Container;

        public OuvviRolesMiddleware(OwinMiddleware next, IServiceContainer container)
            : base(next)
        {
            Container = container;
        }

        public override async Task Invoke(IOwinContext context)
        {
            var httpContext = context.Get<HttpContextBase>(typeof(HttpContextBase).FullName);

            if (httpContext != null && httpContext.Request.IsAuthenticated && Container.SettingsService.IsConfigured)
            {
                var principal = httpContext.User;
                var identity = principal.Identity as ClaimsIdentity ?? new ClaimsIdentity(principal.Identity);

                // Bearer tokens carry their own role claims.
                if (!identity.HasClaim(c => c.Type == RoleClaimType))
                {
                    // Forms sign-ins carry the user's SignInToken as the name, others the logon name.
                    var info = await Container.DataService.UsersGetUserRolesAsync(identity.Name);

                    var rolesIdentity = new ClaimsIdentity(identity.Claims, identity.AuthenticationType, identity.NameClaimType, RoleClaimType);
                    rolesIdentity.AddClaims(info.Roles.Select(r => new Claim(RoleClaimType, r)));

                    httpContext.User = new ClaimsPrincipal(rolesIdentity);
                }
            }

            await Next.Invoke(context);
        }
    }
}
