using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Belverel.Console.Web.Host
{
    /// <summary>
    /// Serves the site folder (the parent of this program's bin folder, or the first argument) on
    /// http://127.0.0.1:PORT/ (second argument or WEBHOST_PORT, default 8080) through System.Web.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var sitePath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            var port = args.Length > 1 ? int.Parse(args[1]) : int.Parse(Environment.GetEnvironmentVariable("WEBHOST_PORT") ?? "8080");

            var host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", sitePath);
            var prefix = $"http://127.0.0.1:{port}/";
            host.Start(prefix);

            System.Console.WriteLine($"Serving {sitePath} on {prefix}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    /// <summary>
    /// Lives in the site's application domain: listens and runs each request through HttpRuntime.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        HttpListener _listener;

        public override object InitializeLifetimeService() => null;

        public void Start(string prefix)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        void Listen()
        {
            while (_listener.IsListening)
            {
                var context = _listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Process(context));
            }
        }

        static void Process(HttpListenerContext context)
        {
            try
            {
                HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context));
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex);
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch { }
            }
        }
    }

    /// <summary>
    /// HttpWorkerRequest over an HttpListenerContext.
    /// </summary>
    public class ListenerWorkerRequest : SimpleWorkerRequest
    {
        readonly HttpListenerContext _context;
        readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        readonly MemoryStream _body = new MemoryStream();
        int _status = 200;
        string _statusDescription = "OK";
        bool _headersSent;

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            _context = context;
        }

        public override string GetHttpVerbName() => _context.Request.HttpMethod;

        public override string GetHttpVersion() => "HTTP/" + _context.Request.ProtocolVersion;

        public override string GetRawUrl() => _context.Request.RawUrl;

        public override string GetUriPath() => _context.Request.Url.AbsolutePath;

        public override string GetFilePath() => _context.Request.Url.AbsolutePath;

        public override string GetPathInfo() => string.Empty;

        public override string GetFilePathTranslated() => Path.Combine(GetAppPathTranslated(), Uri.UnescapeDataString(_context.Request.Url.AbsolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));

        public override string GetQueryString() => _context.Request.Url.Query.TrimStart('?');

        public override string GetRemoteAddress() => _context.Request.RemoteEndPoint.Address.ToString();

        public override int GetRemotePort() => _context.Request.RemoteEndPoint.Port;

        public override string GetLocalAddress() => _context.Request.LocalEndPoint.Address.ToString();

        public override int GetLocalPort() => _context.Request.LocalEndPoint.Port;

        public override string GetServerName() => _context.Request.Url.Host;

        public override string GetProtocol() => _context.Request.Url.Scheme;

        public override bool IsSecure() => _context.Request.IsSecureConnection;

        public override string GetKnownRequestHeader(int index) => _context.Request.Headers[GetKnownRequestHeaderName(index)];

        public override string GetUnknownRequestHeader(string name) => _context.Request.Headers[name];

        public override string[][] GetUnknownRequestHeaders()
        {
            var result = new List<string[]>();
            foreach (string name in _context.Request.Headers)
            {
                if (GetKnownRequestHeaderIndex(name) < 0)
                    result.Add(new[] { name, _context.Request.Headers[name] });
            }
            return result.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() => null;

        public override bool IsEntireEntityBodyIsPreloaded() => false;

        public override int ReadEntityBody(byte[] buffer, int size) => _context.Request.InputStream.Read(buffer, 0, size);

        public override int ReadEntityBody(byte[] buffer, int offset, int size) => _context.Request.InputStream.Read(buffer, offset, size);

        public override void SendStatus(int statusCode, string statusDescription)
        {
            _status = statusCode;
            _statusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value) => _headers.Add(new KeyValuePair<string, string>(GetKnownResponseHeaderName(index), value));

        public override void SendUnknownResponseHeader(string name, string value) => _headers.Add(new KeyValuePair<string, string>(name, value));

        public override void SendResponseFromMemory(byte[] data, int length) => _body.Write(data, 0, length);

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[length < 0 ? file.Length - offset : length];
                var read = file.Read(buffer, 0, buffer.Length);
                _body.Write(buffer, 0, read);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            throw new NotSupportedException();
        }

        public override void FlushResponse(bool finalFlush)
        {
            if (!finalFlush)
                return;
            SendAll();
        }

        void SendAll()
        {
            if (_headersSent)
                return;
            _headersSent = true;
            var response = _context.Response;
            response.StatusCode = _status;
            response.StatusDescription = _statusDescription ?? string.Empty;
            foreach (var header in _headers)
            {
                switch (header.Key.ToLowerInvariant())
                {
                    case "content-length":
                        break;
                    case "content-type":
                        response.ContentType = header.Value;
                        break;
                    case "location":
                        response.RedirectLocation = header.Value;
                        break;
                    case "set-cookie":
                        response.Headers.Add("Set-Cookie", header.Value);
                        break;
                    default:
                        response.AppendHeader(header.Key, header.Value);
                        break;
                }
            }
            response.ContentLength64 = _body.Length;
            _body.Position = 0;
            _body.CopyTo(response.OutputStream);
            response.Close();
        }

        public override void EndOfRequest()
        {
            SendAll();
        }

        public override void CloseConnection()
        {
        }

    }
}
