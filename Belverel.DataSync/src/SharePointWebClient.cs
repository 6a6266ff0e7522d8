/*
 * Extends WebClient so each request it builds gets the client's Timeout, 180 seconds by default,
 * and, for an HttpWebRequest, the shared CookieContainer.
 */
using System;
using System.Net;

namespace Belverel.DataSync
{
    public class SharePointWebClient : WebClient
    {
        public CookieContainer CookieContainer { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            // A Timeout whose TotalMilliseconds exceeds int.MaxValue makes Convert.ToInt32 throw.
            request.Timeout = Convert.ToInt32(this.Timeout.TotalMilliseconds);

            if (request is HttpWebRequest)
            {
                (request as HttpWebRequest).CookieContainer = this.CookieContainer;
            }

            return request;
        }

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(180);
    }
}
