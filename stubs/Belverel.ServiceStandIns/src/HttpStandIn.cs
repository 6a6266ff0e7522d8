// Base of the HTTP stand-ins for outside services (Salesforce, the Ouvvi list API): an HttpListener on a given or free
// 127.0.0.1 port answering JSON. Outside services cannot be called here, so each stand-in keeps its records in
// memory and answers only the calls the providers make.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belverel.ServiceStandIns
{
    public abstract class HttpStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        /// <summary>Listens on the given port, or on a free one when port is 0.</summary>
        protected HttpStandIn(int port = 0)
        {
            var socket = new TcpListener(IPAddress.Loopback, port);
            socket.Start();
            Port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();

            BaseUrl = $"http://127.0.0.1:{Port}";
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();

            _thread = new Thread(Listen) { IsBackground = true };
            _thread.Start();
        }

        public int Port { get; }

        /// <summary>http://127.0.0.1:{port}, without a trailing slash.</summary>
        public string BaseUrl { get; }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    var bytes = new MemoryStream();
                    context.Request.InputStream.CopyTo(bytes);

                    lock (this)
                    {
                        RequestBody = bytes.ToArray();
                        Handle(context, Encoding.UTF8.GetString(RequestBody));
                    }
                }
                catch (StandInException e)
                {
                    Reply(context, e.StatusCode, new JObject { ["message"] = e.Message, ["errorCode"] = e.ErrorCode });
                }
                catch (Exception e)
                {
                    Reply(context, 500, new JObject { ["message"] = e.ToString() });
                }
            }
        }

        /// <summary>The body of the request being answered, as sent.</summary>
        protected byte[] RequestBody { get; private set; }

        /// <summary>Answers one request; body is the request body as UTF-8 text.</summary>
        protected abstract void Handle(HttpListenerContext context, string body);

        protected static void Reply(HttpListenerContext context, int statusCode, JToken json)
        {
            context.Response.StatusCode = statusCode;
            if (json != null)
            {
                var bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }

    public class StandInException : Exception
    {
        public StandInException(int statusCode, string errorCode, string message) : base(message)
        {
            StatusCode = statusCode;
            ErrorCode = errorCode;
        }

        public int StatusCode { get; }
        public string ErrorCode { get; }
    }
}
