/*
 * Rejects with 403 any request whose client address matches none of the semicolon-separated CIDR
 * rules in the WebACLList system setting, and does not call the rest of the pipeline for it.
 * Filtering applies only when settings are configured and at least one rule exists; with no rules
 * every request passes. Paths under /healthcheck and /.well-known are never filtered. IsInRange
 * tests one address against one rule, and loopback clients always match.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.Owin;
using Owin;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using System.Linq;
using System.Net;

namespace Belverel.Console.Web.Library.Middleware
{
    public static class IPFilterMiddlewareExtensions
    {
        public static IAppBuilder UseIPFilterMiddleware(this IAppBuilder builder) => builder.Use(typeof(IPFilterMiddleware));
    }

    /// <summary>
    /// Middle Ware that rejects requests from addresses outside the allowed IP ranges
    /// </summary>
    public class IPFilterMiddleware : OwinMiddleware
    {
        private IServiceContainer Container => DependencyResolver.Current.GetService<IServiceContainer>();

        public IPFilterMiddleware(OwinMiddleware next) : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {

            var httpContext = context.Get<HttpContextBase>(typeof(HttpContextBase).FullName);
            
            if (httpContext != null && Container.SettingsService.IsConfigured)
            {
                // Empty segments, such as one left by a trailing semicolon, are dropped; a null
                // setting gives null rules, and filtering is skipped.
                var rules = Container.DataService.GetSystemSetting<string>(SystemSettingKey.WebACLList, null)?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                if (rules != null && rules.Any())
                {
                    if (!httpContext.Request.Path.StartsWith("/healthcheck", StringComparison.OrdinalIgnoreCase) && 
                        !httpContext.Request.Path.StartsWith("/.well-known", StringComparison.OrdinalIgnoreCase))
                    {
                        // The client address is fetched again for each rule until one matches; Any
                        // stops at the first match.
                        if (!rules.Any(cidr => IsInRange(IPAddressHelper.GetIPAddress(httpContext), cidr)))
                        {
                            // The response ends here with status 403 and no body, and Next is not
                            // invoked.
                            context.Response.StatusCode = 403;
                            
                            return;
                        }
                    }
                }
            }

            await Next.Invoke(context);
        }

        /// <summary>
        /// Checks if a value is in the IP range.
        ///     Assumes CIDR 192.168.0.1/24
        /// </summary>
        private bool IsInRange(string ipAddress, string CIDRmask)
        {
            // Returns false for a rule that is empty, is not of the form address/prefix, has a
            // part that does not parse, or has a prefix outside 0 to 32.
            if (!string.IsNullOrEmpty(CIDRmask))
            {
                string[] CIDR_Parts = CIDRmask.Split('/');

                if (CIDR_Parts.Length == 2)
                {
                    if (IPAddress.TryParse(ipAddress, out IPAddress ipIP))
                    {
                        if (IPAddress.TryParse(CIDR_Parts[0], out IPAddress cidrIP))
                        {
                            if (int.TryParse(CIDR_Parts[1], out int cidr))
                            {
                                if (cidr >= 0 && cidr <= 32)
                                {
                                    // Isn't this a localhost address?
                                    if (IPAddress.IsLoopback(ipIP))
                                    {
                                        return true;
                                    }

                                    // Only the first four address bytes are compared, read in the
                                    // machine's byte order; HostToNetworkOrder puts the mask into
                                    // that same layout so it covers the leading octets. Example:
                                    // prefix 24 gives -1 << 8, which keeps the first three octets,
                                    // so any address sharing them with the rule's address matches.
                                    var network = BitConverter.ToInt32(ipIP.GetAddressBytes(), 0);
                                    var subnet = BitConverter.ToInt32(cidrIP.GetAddressBytes(), 0);
                                    var mask = IPAddress.HostToNetworkOrder(-1 << (32 - cidr));

                                    // A rule address whose four bytes are all zero matches every
                                    // client, whatever the prefix.
                                    return subnet == 0 || ((network & mask) == (subnet & mask));
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
