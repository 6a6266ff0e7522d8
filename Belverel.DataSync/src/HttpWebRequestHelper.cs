/*
 * Sends HTTP GET, POST and PUT requests built by CreateRequest and returns each response body as a
 * string decoded with the shared Encoding. Every method follows the same order: create the
 * request, optionally trace headers and payload when TraceEnabled is set, set Accept and
 * Content-Type only when they are given, write the encoded body if there is one, then read the
 * whole response and pass it to WriteTrace. The four-string PerformRequestAsync overload issues
 * PUT, not GET.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace Belverel.DataSync
{
    public partial class HttpWebRequestHelper
    {
        /// <summary>
        /// Returns the full response body. The Accept header is set and traced only when accept is
        /// non-empty, so null or "" leaves the request as CreateRequest built it.
        /// </summary>
        public async Task<string> PerformRequestAsync(string path, string accept)
        {
            var request = CreateRequest("GET", path);
            if (!string.IsNullOrEmpty(accept))
            {
                request.Accept = accept;

                if (TraceEnabled)
                    System.Diagnostics.Trace.TraceInformation($"Accept: {accept}");
            }

            // ConfigureAwait(false) lets each continuation resume without the caller's
            // synchronization context. The using block disposes the response only after both the
            // read and WriteTrace have finished.
            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            {
                string responseText;
                using (var stream = new System.IO.StreamReader(response.GetResponseStream(), Encoding))
                {
                    responseText = await stream.ReadToEndAsync().ConfigureAwait(false);
                }
                // WriteTrace receives the response after its body has been fully read but before
                // the response is disposed.
                WriteTrace(response);
                return responseText;
            }
        }

        public async Task<string> PerformPostRequestJsonContentAsync(string path, string data, string contentType, string accept)
        {
            var request = CreateRequest("POST", path);

            // Headers and payload are traced only when there is a body, so a POST with null data
            // traces nothing here even when tracing is on.
            if (TraceEnabled && data != null)
            {
                if (!string.IsNullOrEmpty(contentType))
                    System.Diagnostics.Trace.TraceInformation($"Content-Type: {contentType}");
                if (!string.IsNullOrEmpty(accept))
                    System.Diagnostics.Trace.TraceInformation($"Accept: {accept}");
                System.Diagnostics.Trace.TraceInformation(data);
            }

            if (!string.IsNullOrEmpty(accept))
                request.Accept = accept;

            if (!string.IsNullOrEmpty(contentType))
                request.ContentType = contentType;

            // Zero is set first so that null data still sends an explicit empty body. When data is
            // present, this value is replaced by the encoded byte count.
            request.ContentLength = 0;

            if (data != null)
            {
                var buffer = Encoding.GetBytes(data);
                // The length counts encoded bytes, not characters. If Encoding is UTF-8, "héllo"
                // becomes 6 bytes, so ContentLength is 6 rather than 5. An empty string still
                // opens the request stream and writes zero bytes.
                request.ContentLength = buffer.Length;

                // Disposing the request stream ends the upload before GetResponseAsync is awaited
                // below.
                using (var inStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    await inStream.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                }
            }

            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            {
                string responseText;
                using (var stream = new System.IO.StreamReader(response.GetResponseStream(), Encoding))
                {
                    responseText = await stream.ReadToEndAsync().ConfigureAwait(false);
                }
                WriteTrace(response);
                return responseText;
            }
        }

        /// <summary>
        /// Follows the same steps as the JSON POST method but uses the PUT verb. Although it shares
        /// its name with the GET method, this overload can send a body.
        /// </summary>
        public async Task<string> PerformRequestAsync(string path, string data, string contentType, string accept)
        {
            var request = CreateRequest("PUT", path);

            if (TraceEnabled && data != null)
            {
                if (!string.IsNullOrEmpty(contentType))
                    System.Diagnostics.Trace.TraceInformation($"Content-Type: {contentType}");
                if (!string.IsNullOrEmpty(accept))
                    System.Diagnostics.Trace.TraceInformation($"Accept: {accept}");
                System.Diagnostics.Trace.TraceInformation(data);
            }

            if (!string.IsNullOrEmpty(accept))
                request.Accept = accept;

            if (!string.IsNullOrEmpty(contentType))
                request.ContentType = contentType;

            request.ContentLength = 0;

            if (data != null)
            {
                var buffer = Encoding.GetBytes(data);
                request.ContentLength = buffer.Length;

                using (var inStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    await inStream.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                }
            }

            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            {
                string responseText;
                using (var stream = new System.IO.StreamReader(response.GetResponseStream(), Encoding))
                {
                    responseText = await stream.ReadToEndAsync().ConfigureAwait(false);
                }
                WriteTrace(response);
                return responseText;
            }
        }

        /// <summary>
        /// Matches PerformPostRequestJsonContentAsync step for step, including tracing and the
        /// Content-Length rules, except in how the response is read.
        /// </summary>
        public async Task<string> PerformPostRequestAsync(string path, string data, string contentType, string accept)
        {
            var request = CreateRequest("POST", path);

            if (TraceEnabled && data != null)
            {
                if (!string.IsNullOrEmpty(contentType))
                    System.Diagnostics.Trace.TraceInformation($"Content-Type: {contentType}");
                if (!string.IsNullOrEmpty(accept))
                    System.Diagnostics.Trace.TraceInformation($"Accept: {accept}");
                System.Diagnostics.Trace.TraceInformation(data);
            }

            if (!string.IsNullOrEmpty(accept))
                request.Accept = accept;

            if (!string.IsNullOrEmpty(contentType))
                request.ContentType = contentType;

            request.ContentLength = 0;

            if (data != null)
            {
                var buffer = Encoding.GetBytes(data);
                request.ContentLength = buffer.Length;

                using (var inStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    await inStream.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                }
            }

            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            {
                string responseText;
                using (var stream = new System.IO.StreamReader(response.GetResponseStream(), Encoding))
                {
                    // Reads the body with the synchronous ReadToEnd, so the calling thread blocks
                    // until the whole response has arrived, unlike the other three methods.
                    responseText = stream.ReadToEnd();
                }
                WriteTrace(response);
                return responseText;
            }
        }
    }
}
