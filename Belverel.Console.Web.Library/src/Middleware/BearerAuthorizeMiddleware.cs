/*
 * Sets the request's user from an HMAC-SHA256-signed JWT bearer token before the rest of the OWIN
 * pipeline runs. Invoke acts only when an HttpContextBase is present, the request is not yet
 * authenticated and settings are configured. It strips the scheme with RemoveAuthType, reads the
 * token, and validates it against the OAuth secret key and instance id read from system settings.
 * A token that fails validation leaves the user untouched. The next middleware is called whenever
 * nothing throws, so this middleware never rejects a request itself.
 */
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.Owin;
using Owin;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;


namespace Belverel.Console.Web.Library.Middleware
{
    public static class BearerAuthorizeMiddlewareExtensions
    {
        public static IAppBuilder UseBearerAuthorizeMiddleware(this IAppBuilder builder) => builder.Use(typeof(BearerAuthorizeMiddleware));
    }
    
    /// <summary>
    /// Middle Ware that fills in the IPrincipal from a bearer token
    /// </summary>
    public class BearerAuthorizeMiddleware : OwinMiddleware
    {
        /// <summary>
        /// Resolved from the MVC dependency resolver on each access, so every use in Invoke does a
        /// fresh lookup.
        /// </summary>
        private IServiceContainer Container => DependencyResolver.Current.GetService<IServiceContainer>();

        public BearerAuthorizeMiddleware(OwinMiddleware next)
            : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            var httpContext = context.Get<HttpContextBase>(typeof(HttpContextBase).FullName);
            // Skipping requests that are already authenticated means a user set by earlier
            // middleware is never replaced by a bearer token.
            if (httpContext != null && !httpContext.Request.IsAuthenticated && Container.SettingsService.IsConfigured)
            {
                var authValue = httpContext.Request.Headers["Authorization"];

                // The scheme test is case-insensitive, so 'bearer', 'Bearer' and 'BEARER' headers
                // all proceed.
                if (authValue != null && authValue.StartsWith("bearer", System.StringComparison.OrdinalIgnoreCase))
                {
                    var token = RemoveAuthType(authValue);

                    if (!string.IsNullOrEmpty(token))
                    {
                        var tokenHandler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();

                        // ReadToken only parses the token and does not check its signature; the
                        // result is used here just to inspect the algorithm before full validation
                        // below.
                        if (tokenHandler.ReadToken(token) is System.IdentityModel.Tokens.Jwt.JwtSecurityToken jwtToken)
                        {
                            // The short JWT name and the XML-dsig URI of HMAC-SHA256 are both
                            // accepted; a token with any other algorithm skips validation, and the
                            // request continues unauthenticated.
                            if (System.String.Equals(jwtToken.SignatureAlgorithm, "HS256", System.StringComparison.OrdinalIgnoreCase) || 
                                System.String.Equals(jwtToken.SignatureAlgorithm, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256", System.StringComparison.OrdinalIgnoreCase))
                            {
                                var config = await Container.DataService.GetSystemSettingAsync(new[] { SystemSettingKey.InstanceId, SystemSettingKey.OAuthSecretKey });

                                // A missing setting throws ArgumentNullException, which is not
                                // caught here and escapes Invoke.
                                var key = config.GetSetting<string>(SystemSettingKey.OAuthSecretKey) ?? throw new System.ArgumentNullException("OAuthSecretKey");
                                var audienceId = config.GetSetting<string>(SystemSettingKey.InstanceId) ?? throw new System.ArgumentNullException("InstanceId");

                                // The stored secret must be base64 text; otherwise
                                // Convert.FromBase64String throws FormatException.
                                var securityKey = System.Convert.FromBase64String(key);

                                // The issuer must equal the current request's GetBaseUrlString
                                // value and the audience must equal the instance id. ClockSkew
                                // lets a token that expired up to five minutes ago still pass.
                                // Name and role are read from the standard claim type URIs.
                                var tokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters()
                                {
                                    RequireExpirationTime = true,
                                    ValidateLifetime = true,
                                    ValidateIssuer = true,
                                    ValidateAudience = true,
                                    ValidateIssuerSigningKey = true,
                                    RequireSignedTokens = true,

                                    IssuerSigningKey = new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(securityKey),
                                    ClockSkew = System.TimeSpan.FromMinutes(5),

                                    ValidAudience = audienceId,
                                    ValidIssuer = httpContext.GetBaseUrlString(),
                                    NameClaimType = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier",
                                    RoleClaimType = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                                    AuthenticationType = "Federation"
                                };

                                try
                                {
                                    // On success the validated principal replaces
                                    // httpContext.User; the validatedToken out value is not used.
                                    httpContext.User = tokenHandler.ValidateToken(token, tokenValidationParameters, out var validatedToken);
                                }
                                catch (Microsoft.IdentityModel.Tokens.SecurityTokenException)
                                {
                                    // The User Specifies an Invalid Token, so do nothing.
                                }
                            }

                        }
                    }
                }
            }

            await Next.Invoke(context);
        }

        /// <summary>
        /// Strips every leading 'Bearer' prefix, case-insensitively, then trims whitespace.
        /// Example: 'Bearer abc' becomes ' abc' after Substring(6); that no longer starts with
        /// Bearer, so it is trimmed to 'abc'. Null or empty input is returned as is.
        /// </summary>
        static string RemoveAuthType(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.StartsWith("Bearer", System.StringComparison.OrdinalIgnoreCase))
                {
                    return RemoveAuthType(value.Substring(6, value.Length - 6));
                }

                return value.Trim();
            }

            return value;
        }
    }
}
