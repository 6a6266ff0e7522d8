using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Models;
using Xunit;

namespace Belverel.DataSync.Run.Tests
{
    /// <summary>
    /// HTTP upload and email steps against small servers on 127.0.0.1 started by the test.
    /// </summary>
    public class NetworkStepTests
    {
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static TestHost NewHost(string dir)
        {
            var host = new TestHost();
            host.Solution.SolutionFileName = Path.Combine(dir, "net.dsrun");
            return host;
        }

        [Fact]
        public void HttpUploadStepPutsFileToServer()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dsrun-" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(dir, "report.csv"), "a,b");
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            string method = null, path = null, body = null;
            var server = new Thread(() =>
            {
                var ctx = listener.GetContext();
                method = ctx.Request.HttpMethod;
                path = ctx.Request.Url.AbsolutePath;
                using (var r = new StreamReader(ctx.Request.InputStream)) body = r.ReadToEnd();
                ctx.Response.StatusCode = 201;
                ctx.Response.Close();
            }) { IsBackground = true };
            server.Start();

            var host = NewHost(dir);
            host.Solution.AddStep(new HttpFileUploadStepHandler { Name = "upload", DestinationUrl = "http://127.0.0.1:" + port + "/files/", Filename = Path.Combine(dir, "report.csv") });

            var outcome = host.Run();
            server.Join(5000);
            listener.Stop();

            Assert.True(outcome == RunCondition.Success, string.Join("\n", host.Log));
            Assert.Equal("PUT", method);
            Assert.Equal("/files/report.csv", path);
            Assert.Equal("a,b", body);
        }

        [Fact]
        public void EmailStepSendsThroughSmtpServer()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dsrun-" + Guid.NewGuid().ToString("N"))).FullName;
            var port = FreePort();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var received = new List<string>();
            var server = new Thread(() => SmtpSession(listener.AcceptTcpClient(), received)) { IsBackground = true };
            server.Start();

            var host = NewHost(dir);
            host.SMTPPort = port;
            // Insert > Send Email adds the step with its default subject, the solution's name.
            Actions.ActionFactory.GetAction("Insert.SendEmailStep").ExecuteAppAction(host);
            var mail = (EmailStepHandler)host.Solution.Steps.Last();
            mail.From = "run@example.test";
            mail.To = "ops@example.test";
            mail.Message = "done";

            var outcome = host.Run();
            server.Join(5000);
            listener.Stop();

            Assert.True(outcome == RunCondition.Success, string.Join("\n", host.Log));
            Assert.Contains(received, l => l.StartsWith("RCPT TO:<ops@example.test>", StringComparison.OrdinalIgnoreCase));
            Assert.Contains("Subject: net", received);
        }

        [Fact]
        public void ProjectStatusReportStepMailsTheRunReport()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dsrun-" + Guid.NewGuid().ToString("N"))).FullName;
            var port = FreePort();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var received = new List<string>();
            var server = new Thread(() => SmtpSession(listener.AcceptTcpClient(), received)) { IsBackground = true };
            server.Start();

            var host = NewHost(dir);
            host.SMTPPort = port;
            host.Solution.AddStep(new TraceStepHandler { Name = "work", Message = "w" });
            host.Solution.AddStep(new ProjectStatusReportStepHandler { Name = "report", To = "ops@example.test", RunCondition = RunCondition.Any });

            var outcome = host.Run();
            server.Join(5000);
            listener.Stop();

            Assert.True(outcome == RunCondition.Success, string.Join("\n", host.Log));
            Assert.Contains("Subject: Job Completed: net", received);
            Assert.Contains(received, l => l.Contains("JobReport"));
        }

        /// <summary>The few SMTP replies a client needs to hand over one message.</summary>
        private static void SmtpSession(TcpClient client, List<string> received)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 localhost");
                bool data = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (received) received.Add(line);
                    if (data)
                    {
                        if (line == ".") { data = false; writer.WriteLine("250 OK"); }
                        continue;
                    }
                    var cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                    if (cmd == "EHLO" || cmd == "HELO") writer.WriteLine("250 localhost");
                    else if (cmd == "DATA") { data = true; writer.WriteLine("354 go"); }
                    else if (cmd == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 OK");
                }
            }
        }
    }
}
