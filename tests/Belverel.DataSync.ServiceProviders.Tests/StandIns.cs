using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Belverel.DataSync.ServiceProviders.Tests
{
    /// <summary>
    /// The local stand-ins of the cloud services, on 127.0.0.1: fauxqs (Amazon S3) and azurite (Azure Blob and Table),
    /// both npm packages, started from STANDIN_NODE_MODULES unless something already listens on their port. The
    /// providers are pointed at them by their settings: AWS_ENDPOINT_URL_S3, AZURE_STORAGE_TABLE_ENDPOINT and
    /// AZURE_STORAGE_BLOB_ENDPOINT.
    /// </summary>
    internal static class StandIns
    {
        public const string S3Key = "S3RVER";
        public const string S3Secret = "S3RVER";
        public const string AzureAccount = "devstoreaccount1";
        // Azurite's documented development account key.
        public const string AzureKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        private static readonly object Sync = new object();
        private static bool _s3, _azure;
        private static readonly List<Process> Started = new List<Process>();

        public static void S3()
        {
            lock (Sync)
            {
                if (!_s3)
                {
                    Environment.SetEnvironmentVariable("FAUXQS_PORT", "4568");
                    Environment.SetEnvironmentVariable("FAUXQS_LOGGER", "false");
                    Start(4568, "fauxqs", string.Empty);
                    Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:4568");
                    _s3 = true;
                }
            }
        }

        public static void Azure()
        {
            lock (Sync)
            {
                if (!_azure)
                {
                    var data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dssvc-azurite")).FullName;
                    Start(10002, "azurite", "--silent --location \"" + data + "\" --blobHost 127.0.0.1 --blobPort 10000 --queuePort 10001 --tableHost 127.0.0.1 --tablePort 10002 --skipApiVersionCheck --loose");
                    Environment.SetEnvironmentVariable("AZURE_STORAGE_TABLE_ENDPOINT", "http://127.0.0.1:10002/{0}");
                    Environment.SetEnvironmentVariable("AZURE_STORAGE_BLOB_ENDPOINT", "http://127.0.0.1:10000/{0}");
                    _azure = true;
                }
            }
        }

        private static void Start(int port, string tool, string arguments)
        {
            if (Listening(port))
            {
                return;
            }

            var modules = Environment.GetEnvironmentVariable("STANDIN_NODE_MODULES");
            if (string.IsNullOrEmpty(modules) || !Directory.Exists(modules))
            {
                throw new InvalidOperationException("Set STANDIN_NODE_MODULES to a node_modules folder holding fauxqs and azurite (npm install fauxqs@1.9.2 azurite@3.37.0).");
            }

            var process = Process.Start(new ProcessStartInfo("node", "\"" + Path.Combine(modules, ".bin", tool) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            });
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Started.Add(process);

            for (int i = 0; i < 100 && !Listening(port); i++)
            {
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Ends the stand-ins these tests started.
        /// </summary>
        public static void Stop()
        {
            lock (Sync)
            {
                foreach (var process in Started)
                {
                    try
                    {
                        process.Kill();
                        process.WaitForExit(5000);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                Started.Clear();
                _s3 = _azure = false;
            }
        }

        private static bool Listening(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The tests that use fauxqs or azurite share one collection, which ends the stand-ins when they are done.
    /// </summary>
    [Xunit.CollectionDefinition("StandIns")]
    public class StandInsCollection : Xunit.ICollectionFixture<StandInsFixture>
    {
    }

    public class StandInsFixture : IDisposable
    {
        public void Dispose() => StandIns.Stop();
    }
}
