using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.ServerStandIn;
using Belverel.Console.Services;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// The agent as the program builds it (AgentServiceContainer, AgentService) against the server stand-in
    /// on 127.0.0.1, with the message signature key the server signs with.
    /// </summary>
    public sealed class AgentHarness : IDisposable
    {
        public const string Key = "test-signature-key";
        public const string AgentName = "test-agent";

        public ServerStandIn.ServerStandIn Server { get; }
        public TestContainer Container { get; }
        public AgentService Service { get; }
        public string TempFolder { get; }

        public AgentHarness(Action<ServerStandIn.ServerStandIn> setup = null)
        {
            Server = new ServerStandIn.ServerStandIn(0, Key);
            setup?.Invoke(Server);
            Container = new TestContainer(Key) { OuvviServiceUrl = Server.Url, AgentName = AgentName };
            Service = new AgentService(1, "Agent Service", null, Container);
            Service.StartService();
            TempFolder = Path.Combine(Path.GetTempPath(), "ouvvi-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(TempFolder);
        }

        public static string Step(string name) => $"Belverel.Console.Handlers.{name}, Belverel.Console.Handlers";

        public static string Trigger(string name) => $"Belverel.Console.Triggers.{name}, Belverel.Console.Triggers";

        /// <summary>Queues the step, lets the agent poll once and returns what it posted to endoperation.</summary>
        public JObject RunStep(string handler, string configuration, string state = null)
        {
            var qid = Server.EnqueueStep(Step(handler), configuration, state);
            Service.Execute();
            return Server.WaitForEnd(qid, TimeSpan.FromSeconds(30));
        }

        /// <summary>Queues the trigger, lets the agent poll once and returns the value it reported.</summary>
        public long PulseTrigger(string handler, string configuration, DateTime? triggerClock = null, DateTime? queueTime = null)
        {
            var qid = Server.EnqueueTrigger(Trigger(handler), configuration, 1, triggerClock, queueTime);
            Service.Execute();
            var end = Server.WaitForEnd(qid, TimeSpan.FromSeconds(30));
            return end["TriggerValue"].ToObject<long>();
        }

        public static int Result(JObject end) => end["Result"].ToObject<int>();

        /// <summary>Asserts the step succeeded, showing the failure the agent reported otherwise.</summary>
        public static void Succeeded(JObject end)
        {
            Xunit.Assert.True(Result(end) == 0, $"{end["ExceptionType"]}: {end["ExceptionMessage"]}");
        }

        public void Dispose()
        {
            Server.Dispose();
            try { Directory.Delete(TempFolder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The agent's container, with the message signature key given here instead of the program's config file.
    /// </summary>
    public class TestContainer : AgentServiceContainer
    {
        private readonly string _key;

        public TestContainer(string key)
        {
            _key = key;
        }

        protected override IConnectionStringService GetConnectionStringService()
        {
            return new KeyedConnectionStringService(new AgentConnectionStringService(OuvviServiceUrl, AgentName, DependencyName), _key);
        }

        private sealed class KeyedConnectionStringService : IConnectionStringService
        {
            private readonly IConnectionStringService _inner;
            private readonly string _key;

            public KeyedConnectionStringService(IConnectionStringService inner, string key)
            {
                _inner = inner;
                _key = key;
            }

            public string OuvviServiceUrl => _inner.OuvviServiceUrl;
            public string OuvviUsername => _inner.OuvviUsername;
            public string OuvviPassword => _inner.OuvviPassword;
            public string DBConnectionString => _inner.DBConnectionString;
            public string DataSyncInstallPath => _inner.DataSyncInstallPath;
            public string MessageSignatureKey => _key;
            public string EncryptionKey => _inner.EncryptionKey;
            public string CertificateThumbprint => _inner.CertificateThumbprint;
            public string TID => _inner.TID;
        }
    }

    /// <summary>
    /// A web server on 127.0.0.1 answering every request with the given body and keeping the requests.
    /// </summary>
    public sealed class LocalHttp : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string> _respond;
        public List<string> Bodies { get; } = new List<string>();
        public string Url { get; }

        public LocalHttp(Func<HttpListenerRequest, string> respond, string contentType = "text/plain")
        {
            _respond = respond;
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = _listener.GetContext(); } catch (Exception) { return; }
                    string body;
                    using (var r = new StreamReader(c.Request.InputStream)) body = r.ReadToEnd();
                    lock (Bodies) Bodies.Add(body);
                    var bytes = Encoding.UTF8.GetBytes(_respond(c.Request) ?? string.Empty);
                    c.Response.ContentType = contentType;
                    c.Response.ContentLength64 = bytes.Length;
                    c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
