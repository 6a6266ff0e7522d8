/*
 * Runs a small local HTTP server on HttpListener and passes each request through an ordered list
 * of middleware delegates. The constructor starts a background loop that accepts requests on
 * localhost at the given port and handles each one on its own task. Use appends middleware to the
 * shared Pipeline, and each middleware gets a next callback that runs the following entry. The
 * extension classes help middleware read url-encoded form bodies and send XML, JSON, text or file
 * responses. Headers are set before the body is copied out in 32 KB chunks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Belverel.Console.Web.Installer.WebServer
{
    static class HttpListenerRequestExtensions
    {
        public static NameValueCollection GetFormFromWwwFormUrlencoded(this HttpListenerRequest request)
        {
            // Only the media type before any ';' is compared, so
            // "application/x-www-form-urlencoded; charset=utf-8" matches. A missing or different
            // Content-Type returns null.
            if (String.Equals(request.ContentType?.Split(';')[0].Trim(), "application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                // Disposing the reader also closes the request input stream, so the body can be
                // read only once.
                using (var reader = new StreamReader(request.InputStream))
                {
                    var p = new UrlEncodingParser();
                    return p.Parse(reader.ReadToEnd());
                }
            }

            return null;
        }
    }

    static class HttpListenerResponseExtensions
    {
        public static void SendXml(this HttpListenerResponse response, XmlElement data)
        {
            response.SendXml(HttpStatusCode.OK, data);
        }

        public static void SendXml(this HttpListenerResponse response, HttpStatusCode statusCode, XmlElement data)
        {
            var encoder = new UTF8Encoding();
            // OuterXml of OwnerDocument sends the whole document the element belongs to, not just
            // the element.
            var content = data.OwnerDocument.OuterXml;

            using (var memstream = new MemoryStream(encoder.GetBytes(content)))
            {
                response.KeepAlive = true;
                response.StatusCode = (int)statusCode;
                response.ContentType = "text/xml";
                response.ContentLength64 = memstream.Length;
                response.AddHeader("Date", DateTime.Now.ToString("r"));
                WriteOutput(response, memstream);
                memstream.Close();
                response.OutputStream.Flush();
            }
        }

        public static void SendJson(this HttpListenerResponse response, object data)
        {
            response.SendJson(HttpStatusCode.OK, data);
        }

        public static void SendJson(this HttpListenerResponse response, HttpStatusCode statusCode, object data)
        {
            var encoder = new UTF8Encoding();
            var content = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);

            using (var memstream = new MemoryStream(encoder.GetBytes(content)))
            {
                response.KeepAlive = true;
                response.StatusCode = (int)statusCode;
                response.ContentType = "application/json";
                // Content length is set from the encoded bytes before anything is written, because
                // HttpListener sends the headers with the first write. The "r" format writes the
                // date in the RFC 1123 pattern.
                response.ContentLength64 = memstream.Length;
                response.AddHeader("Date", DateTime.Now.ToString("r"));
                WriteOutput(response, memstream);
                memstream.Close();
                response.OutputStream.Flush();
            }
        }

        public static void Send(this HttpListenerResponse response, string data)
        {
            response.Send(HttpStatusCode.OK, data);
        }

        public static void Send(this HttpListenerResponse response, HttpStatusCode statusCode, string data)
        {
            using (var memstream = new MemoryStream(new UTF8Encoding().GetBytes(data)))
            {
                response.KeepAlive = true;
                response.StatusCode = (int)statusCode;
                response.ContentType = "text/html";
                response.ContentLength64 = memstream.Length;
                response.AddHeader("Date", DateTime.Now.ToString("r"));
                WriteOutput(response, memstream);
                memstream.Close();
                response.OutputStream.Flush();
            }
        }

        public static void SendFile(this HttpListenerResponse response, string filename)
        {
            using (Stream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                response.KeepAlive = true;
                response.StatusCode = (int)HttpStatusCode.OK;
                // The dictionary's comparer makes the extension lookup case-insensitive, so
                // "logo.PNG" is sent as image/png. An unknown or missing extension gets
                // application/octet-stream.
                response.ContentType = SimpleHttpServer.MimeTypeMappings.TryGetValue(Path.GetExtension(filename), out string mime) ? mime : "application/octet-stream";
                response.ContentLength64 = stream.Length;
                response.AddHeader("Date", DateTime.Now.ToString("r"));
                // Uses the file's last write time, in the same RFC 1123 pattern as Date.
                response.AddHeader("Last-Modified", File.GetLastWriteTime(filename).ToString("r"));
                WriteOutput(response, stream);
                stream.Close();
                response.OutputStream.Flush();
            }
        }

        /// <summary>
        /// Copies the input in chunks of 32 * 1024 = 32768 bytes until Read returns 0. A
        /// HttpListenerException on a write, for example after the client has gone away, is ignored
        /// for that chunk and reading continues. So the input is drained unless reading itself
        /// fails.
        /// </summary>
        private static void WriteOutput(HttpListenerResponse response, Stream input)
        {
            var buffer = new byte[32 * 1024];
            int read;

            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                try
                {
                    response.OutputStream.Write(buffer, 0, read);
                }
                catch (HttpListenerException)
                {
                }
            }
        }
    }

    class SimpleHttpServer
    {
        private Task _serverThread;
        private CancellationTokenSource _cancellationTokenSource;
        private HttpListener _listener;

        public int Port { get; private set; }

        /// <summary>
        /// Middleware in registration order. Process walks it by index for each request, so the
        /// order of Use calls decides which middleware sees a request first.
        /// </summary>
        private IList<Action<SimpleHttpServer, HttpListenerContext, Action>> Pipeline { get; } 
            = new List<Action<SimpleHttpServer, HttpListenerContext, Action>>();

        /// <summary>
        /// Static, so every server instance shares this mapping; lookups by extension ignore case.
        /// </summary>
        public static IDictionary<string, string> MimeTypeMappings { get; } 
            = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
            {
                { ".css", "text/css" },
                { ".gif", "image/gif" },
                { ".htm", "text/html" },
                { ".html", "text/html" },
                { ".ico", "image/x-icon" },
                { ".img", "application/octet-stream" },
                { ".jpeg", "image/jpeg" },
                { ".jpg", "image/jpeg" },
                { ".js", "application/x-javascript" },
                { ".png", "image/png" },
                { ".txt", "text/plain" },
                { ".xml", "text/xml" },
                { ".zip", "application/zip" },
            };

        /// <summary>
        /// StaticFilesMiddleware checks these in this order when the request path is empty, so
        /// index.html wins over index.htm.
        /// </summary>
        public IList<string> DefaultDocuments { get; } = new List<string>
        {
            "index.html",
            "index.htm"
        };

        public SimpleHttpServer(int port)
        {
            Initialize(port);
        }

        /// <summary>
        /// Listening starts here on a background task, before any Use call can run. A request
        /// handled while the pipeline is still empty gets nothing written, and Process then closes
        /// its response.
        /// </summary>
        private void Initialize(int port)
        {
            this.Port = port;
            _cancellationTokenSource = new CancellationTokenSource();
            _serverThread = Task.Run(this.Listen, _cancellationTokenSource.Token);
        }

        public void Use(Action<SimpleHttpServer, HttpListenerContext, Action> middleware)
        {
            Pipeline.Add(middleware);
        }

        /// <summary>
        /// The token is cancelled first so that, when stopping the listener makes the blocked
        /// GetContext throw, the accept loop sees the cancellation and ends.
        /// </summary>
        public void Stop()
        {
            _cancellationTokenSource?.Cancel();
            _listener?.Stop();
        }

        // Loop here to begin processing requests.
        private void Listen()
        {
            _listener = new HttpListener();
            // With this prefix, only requests addressed to localhost on this port are accepted.
            _listener.Prefixes.Add("http://localhost:" + Port + "/");
            _listener.Start();

            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    var context = _listener.GetContext();

                    // Each request runs on its own task, so middleware can run for several
                    // requests at once, and the loop goes straight back to waiting for the next
                    // request.
                    Task.Run(() => this.Process(context), _cancellationTokenSource.Token);
                }
                catch (HttpListenerException)
                {
                    // this gets thrown if we cancel the Task when the listener is probably
                    // stuck on the GetContext() waiting for input.
                }
            }
        }

        /// <summary>
        /// Closing the output stream in finally ends the response even when no middleware wrote
        /// anything or one threw. A thrown exception still propagates out of the request's task.
        /// </summary>
        private void Process(HttpListenerContext context)
        {
            try
            {
                Process(context, 0);
            }
            finally
            {
                context.Response.OutputStream.Close();
            }
        }

        /// <summary>
        /// Invokes the entry at index with a next callback that runs index + 1, so each middleware
        /// decides whether the chain continues and can run code after next returns. Calling next
        /// from the last entry does nothing. With the pipeline [exception handler, CORS, static
        /// files, 404], a request for a missing file runs all four, nested inside the exception
        /// handler's try block.
        /// </summary>
        private void Process(HttpListenerContext context, int index)
        {
            if (Pipeline.Count > index)
            {
                Pipeline[index].Invoke(this, context, () =>
                {
                    if (index < Pipeline.Count - 1)
                    {
                        Process(context, index + 1);
                    }
                });
            }
        }
    }
}
