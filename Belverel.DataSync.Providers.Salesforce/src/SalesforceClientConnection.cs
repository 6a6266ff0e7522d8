/*
 * Holds the access token and instance URL taken from an OAuth configuration, plus the API version
 * and trace flag. It builds request helpers that carry these values.
 */
using Belverel.DataSync.OAuth;
using System;

namespace Belverel.DataSync.Providers.Salesforce
{
    public class SalesforceClientConnection
    {
        public string AccessToken { get; set; }
        public string InstanceUrl { get; set; }
        public string ApiInfo { get; set; }
        public bool TraceEnabled { get; set; }
        public string ApiVersion { get; set; }

        public SalesforceClientConnection(OAuthConfiguration configuration, string apiVersion, bool trace)
        {
            AccessToken = configuration.AccessToken;
            InstanceUrl = configuration.ServiceUrl;
            ApiVersion = apiVersion;
            TraceEnabled = trace;
        }

        /// <summary>
        /// Returns a new helper on every call, with a three-minute timeout and an authorisation
        /// header set from the current AccessToken. A token changed later only affects helpers
        /// created after the change.
        /// </summary>
        public HttpWebRequestHelper GetRequestHelper()
        {
            var request = new HttpWebRequestHelper { TraceEnabled = TraceEnabled, Timeout = TimeSpan.FromMinutes(3) };
            request.SetAuthorizationHeader(AccessToken);

            return request;
        }
    }
}
