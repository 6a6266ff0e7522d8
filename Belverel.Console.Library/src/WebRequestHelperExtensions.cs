/*
 * Adds retrying versions of the WebRequestHelper JSON GET and POST calls. Each call is wrapped in
 * a parameterless action, and that action goes to a generic retry routine keyed on WebException.
 * It also sorts a WebException into transient or not by its HTTP status.
 */
using System;
using System.Net;

namespace Belverel.Console.Library
{
    public static partial class WebRequestHelperExtensions
    {
        private static readonly int RETRY_COUNT = 3;

        public static string PostJsonRequestWithRetry(this WebRequestHelper helper, string url, string jsonString, ICredentials credentials)
        {
            // The action returns nothing, so the response comes out through this captured local.
            string post = null;

            RetryAction(() =>
            {
                post = helper.PostJsonRequest(url, jsonString, credentials);
            });

            return post;
        }

        public static string GetJsonRequestWithRetry(this WebRequestHelper helper, string url, ICredentials credentials)
        {
            string get = null;

            RetryAction(() =>
            {
                get = helper.GetJsonRequest(url, credentials);
            });

            return get;
        }

        private static void RetryAction(Action action)
        {
            // Names WebException as the exception type the retry applies to.
            RetryAction<WebException>(action);
        }

        /// <summary>
        /// Returns false for 404, 400, 403 and 401, which would fail again if repeated. It returns
        /// true for any other status, such as 503, and for a failure with no HTTP response, such as
        /// a timeout.
        /// </summary>
        private static bool IsTransient(WebException e)
        {
            var httpResponse = e.Response as HttpWebResponse;

            if (httpResponse != null)
            {
                if (httpResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    return false;
                }

                if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    return false;
                }

                if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
                {
                    return false;
                }

                if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
