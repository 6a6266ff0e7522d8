/*
 * Provides a small OAuth 2 service for the web console: a discovery document that lists the token
 * and authorize endpoints, an authorize endpoint that returns nothing, and a token endpoint. Token
 * turns the grant type into a user name and password, loads the user through the data service and
 * signs them in. On success it returns a JWT signed with HMAC-SHA256 by GenerateToken, carrying
 * roles decoded by GetRoles. The signing key and audience are read from system settings on each
 * request. A failed sign-in or an unsupported grant type gets 403.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Mvc;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web.Controllers
{
    public class OauthController : Controller
    {
        /// <summary>
        /// Supplies the data service (users, system settings) and the user authentication service
        /// that Token relies on.
        /// </summary>
        private readonly IServiceContainer Container;

        public OauthController(IServiceContainer container)
        {
            Container = container;
        }

        public ActionResult Configuration()
        {
            var baseUrl = new Uri(HttpContext.GetBaseUrlString());

            // AllowGet is required because MVC's JsonResult refuses to serialize for GET requests
            // by default.
            return new JsonResult
            {
                Data = new
                {
                    token_endpoint = new Uri(baseUrl, "/oauth/token").ToString(),
                    token_endpoint_auth_methods_supported = new[]
                    {
                        "client_secret_post"
                    },
                    authorization_endpoint = new Uri(baseUrl, "/oauth/authorize").ToString()
                },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        /// <summary>
        /// OAUTH 2 This endpoint does nothing.
        /// </summary>
        public ActionResult Authorize()
        {
            Response.Cache.SetNoStore();
            // Stops forms authentication from turning an error status into a redirect to the login
            // page.
            Response.SuppressFormsAuthenticationRedirect = true;
            return new EmptyResult();
        }

        /// <summary>
        /// Parameter names match the OAuth form field names so model binding fills them. When
        /// grant_type is absent, it defaults to client_credentials.
        /// </summary>
        public async Task<ActionResult> Token(string client_id, string client_secret, string username, string password, string scope, string resource, string grant_type = "client_credentials")
        {
            Response.Cache.SetNoStore();
            Response.SuppressFormsAuthenticationRedirect = true;

            var isUsernamePassword = string.Equals(grant_type, "password", StringComparison.OrdinalIgnoreCase);
            var isClientCredentials = string.Equals(grant_type, "client_credentials", StringComparison.OrdinalIgnoreCase);

            // For client_credentials, client_id and client_secret act as the user name and
            // password. Any other grant type leaves both null, and the block below is skipped.
            var user = isClientCredentials ? client_id : isUsernamePassword ? username : null;
            var pwd = isClientCredentials ? client_secret : isUsernamePassword ? password : null;

            if (isClientCredentials || isUsernamePassword)
            {
                var userData = await Container.DataService.UsersGetAsync(user);
                var auth = await Container.UserAuthenticationService.SignInUserAsync(userData, pwd);

                if (auth == SignInResult.OK)
                {
                    // Minutes: 60 gives expires_in 3600 seconds, and the same value sets the token
                    // lifetime.
                    int expires = 60;
                    var issuer = HttpContext.GetBaseUrlString();

                    var settings = await Container.DataService.GetSystemSettingAsync(new[]
                    {
                        SystemSettingKey.InstanceId, SystemSettingKey.OAuthSecretKey
                    });

                    // A missing setting throws instead of returning 403.
                    var oauthSecretKey = settings.GetSetting<string>(SystemSettingKey.OAuthSecretKey) ?? throw new ArgumentNullException("OAuthSecretKey");
                    var audience = settings.GetSetting<string>(SystemSettingKey.InstanceId) ?? throw new ArgumentNullException("InstanceId");

                    // AllowGet is not set, so MVC serializes this result only for non-GET
                    // requests.
                    return new JsonResult
                    {
                        Data = new
                        {
                            access_token = GenerateToken(oauthSecretKey, userData.SignInToken, GetRoles((int)userData.Roles),  audience, issuer, expires),
                            token_type = "bearer",
                            expires_in = (int)TimeSpan.FromMinutes(expires).TotalSeconds,
                            refresh_token = String.Empty,
                            scope
                        }
                    };
                }
            }

            return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
        }
        /// <summary>
        /// At the call site, the username parameter receives the user's SignInToken, which becomes
        /// the "sub" claim.
        /// </summary>
        private string GenerateToken(string oauthKey, string username, IEnumerable<string> roles, string audience, string issuer, int expireMinutes = 30)
        {
            // The stored key must be base64; any other format throws a FormatException.
            var symmetricKey = Convert.FromBase64String(oauthKey);

            var claims = new List<Claim>(new[] {
                new Claim("sub", username),
            });

            // Each role becomes a claim of the same role type that the identity below names as its
            // role claim type.
            claims.AddRange(roles.Select(p => new  Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", p)));

            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims, "Federation", "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", "http://schemas.microsoft.com/ws/2008/06/identity/claims/role"),
                Audience = audience, //Identifies the recipients that the JWT is intended for.
                Issuer = issuer, //Security token service (STS) that constructs and returns the token
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(symmetricKey), "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256", "http://www.w3.org/2001/04/xmlenc#sha256"),
            };

            var tokenHandler = new JsonWebTokenHandler();
            // The expiry comes from this lifetime because the descriptor sets no Expires value.
            tokenHandler.TokenLifetimeInMinutes = expireMinutes;

            return tokenHandler.CreateToken(tokenDescriptor);
        }
        /// <summary>
        /// Decodes the role bit flags. 3 gives User and Admin, 5 gives User and Agent, 0 gives an
        /// empty list, and higher bits are ignored.
        /// </summary>
        private IEnumerable<string> GetRoles(int role)
        {
            var roles = new List<string>(4);

            if ((role & 1) == 1)
            {
                roles.Add("User");
            }

            if ((role & 2) == 2)
            {
                roles.Add("Admin");
            }

            if ((role & 4) == 4)
            {
                roles.Add("Agent");
            }

            return roles;
        }
    }
}
