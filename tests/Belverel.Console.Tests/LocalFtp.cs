using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// An FTP server on 127.0.0.1 (passive mode) over a folder: login, PWD, CWD, TYPE, PASV, RETR, STOR,
    /// SIZE and MDTM.
    /// </summary>
    public sealed class LocalFtp : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public string Root { get; }
        public int Port { get; }
        public string Url => $"ftp://127.0.0.1:{Port}/";

        public LocalFtp(string root)
        {
            Root = root;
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
                new Thread(() => Session(client)) { IsBackground = true }.Start();
            }
        }

        private string MapPath(string cwd, string path)
        {
            var full = path.StartsWith("/") ? path : cwd.TrimEnd('/') + "/" + path;
            return Path.Combine(Root, Uri.UnescapeDataString(full).TrimStart('/'));
        }

        private void Session(TcpClient client)
        {
            TcpListener data = null;
            var cwd = "/";
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var space = line.IndexOf(' ');
                    var command = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                    var argument = space < 0 ? string.Empty : line.Substring(space + 1);
                    switch (command)
                    {
                        case "USER": writer.WriteLine("331 password"); break;
                        case "PASS": writer.WriteLine("230 logged in"); break;
                        case "PWD": writer.WriteLine($"257 \"{cwd}\""); break;
                        case "CWD": cwd = argument.StartsWith("/") ? argument : cwd.TrimEnd('/') + "/" + argument; writer.WriteLine("250 ok"); break;
                        case "TYPE": writer.WriteLine("200 ok"); break;
                        case "PASV":
                            data?.Stop();
                            data = new TcpListener(IPAddress.Loopback, 0);
                            data.Start();
                            var port = ((IPEndPoint)data.LocalEndpoint).Port;
                            writer.WriteLine($"227 Entering Passive Mode (127,0,0,1,{port / 256},{port % 256})");
                            break;
                        case "SIZE":
                        {
                            var file = MapPath(cwd, argument);
                            writer.WriteLine(File.Exists(file) ? $"213 {new FileInfo(file).Length}" : "550 not found");
                            break;
                        }
                        case "MDTM":
                        {
                            var file = MapPath(cwd, argument);
                            writer.WriteLine(File.Exists(file) ? $"213 {File.GetLastWriteTimeUtc(file):yyyyMMddHHmmss}" : "550 not found");
                            break;
                        }
                        case "RETR":
                        {
                            var file = MapPath(cwd, argument);
                            if (!File.Exists(file)) { writer.WriteLine("550 not found"); break; }
                            writer.WriteLine("150 opening");
                            using (var d = data.AcceptTcpClient())
                            using (var ds = d.GetStream())
                            using (var fs = File.OpenRead(file))
                                fs.CopyTo(ds);
                            writer.WriteLine("226 done");
                            break;
                        }
                        case "STOR":
                        {
                            var file = MapPath(cwd, argument);
                            Directory.CreateDirectory(Path.GetDirectoryName(file));
                            writer.WriteLine("150 opening");
                            using (var d = data.AcceptTcpClient())
                            using (var ds = d.GetStream())
                            using (var fs = File.Create(file))
                                ds.CopyTo(fs);
                            writer.WriteLine("226 done");
                            break;
                        }
                        case "QUIT": writer.WriteLine("221 bye"); data?.Stop(); return;
                        default: writer.WriteLine("502 not implemented"); break;
                    }
                }
            }
            data?.Stop();
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
