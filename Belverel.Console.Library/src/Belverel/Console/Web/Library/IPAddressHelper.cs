/*
 * Finds the caller's IP address as a string: it prefers the X-Forwarded-For header, falls back to
 * REMOTE_ADDR, maps IPv6 loopback to IPv4, and strips a port.
 */
using System.Net;
using System.Web;

namespace Belverel.Console.Web.Library
{
    public class IPAddressHelper
    {
        public static string GetIPAddress(HttpContextBase context)
        {
            var ipAddress = context.Request.Headers["X-Forwarded-For"];

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = context.Request.ServerVariables["REMOTE_ADDR"];
            }

            if (ipAddress == "::1")
            {
                return IPAddress.Loopback.ToString();
            }

            return GetIPAddressOnly(ipAddress);
        }

        private static string GetIPAddressOnly(string ipaddress)
        {
            if (!string.IsNullOrEmpty(ipaddress))
            {
                var at = ipaddress.Split(':');
                if (at.Length == 2)
                {
                    return at[0];
                }
            }

            return ipaddress;
        }
    }
}
