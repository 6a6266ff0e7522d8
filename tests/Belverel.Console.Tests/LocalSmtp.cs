using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// A mail server on 127.0.0.1 speaking plain SMTP; keeps each message's envelope recipients and data.
    /// </summary>
    public sealed class LocalSmtp : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public List<Tuple<List<string>, string>> Messages { get; } = new List<Tuple<List<string>, string>>();
        public int Port { get; }

        public LocalSmtp()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); } catch (Exception) { return; }
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    writer.WriteLine("220 localhost SMTP");
                    var recipients = new List<string>();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var command = line.ToUpperInvariant();
                        if (command.StartsWith("EHLO") || command.StartsWith("HELO"))
                            writer.WriteLine("250 localhost");
                        else if (command.StartsWith("MAIL FROM"))
                            writer.WriteLine("250 OK");
                        else if (command.StartsWith("RCPT TO"))
                        {
                            recipients.Add(line.Substring(line.IndexOf(':') + 1).Trim(' ', '<', '>'));
                            writer.WriteLine("250 OK");
                        }
                        else if (command == "DATA")
                        {
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            var data = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.AppendLine(line);
                            lock (Messages)
                                Messages.Add(Tuple.Create(recipients, data.ToString()));
                            recipients = new List<string>();
                            writer.WriteLine("250 OK");
                        }
                        else if (command == "QUIT")
                        {
                            writer.WriteLine("221 Bye");
                            break;
                        }
                        else
                            writer.WriteLine("250 OK");
                    }
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
