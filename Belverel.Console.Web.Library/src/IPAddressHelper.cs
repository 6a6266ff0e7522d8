/*
 * Returns the client address for a request, taking X-Forwarded-For before REMOTE_ADDR and
 * stripping a port from an address of the form "host:port".
 */
using System.Net;
using System.Web;

namespace Belverel.Console.Web.Library
{
    public class IPAddressHelper
    {
        public static string GetIPAddress(HttpContextBase context)
        {
            // Check if a proxy address is in the X-Forwarded-For header
            var address = context.Request.Headers["X-Forwarded-For"];

            if (string.IsNullOrEmpty(address)) 
            {
                address = context.Request.ServerVariables["REMOTE_ADDR"];
            }

            if (address == "::1")
            {
                return IPAddress.Loopback.ToString();
            }

            return GetIPAddressOnly(address);
        }

        private static string GetIPAddressOnly(string ipaddress)
        {
            if (!string.IsNullOrEmpty(ipaddress))
            {
                var addresses = ipaddress.Split(':');

                if (addresses.Length == 2)
                {
                    return addresses[0];
                }
            }

            return ipaddress;
        }
    }
}
