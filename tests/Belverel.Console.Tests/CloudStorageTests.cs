using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using static Belverel.Console.Tests.AgentHarness;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// Azure Blob upload and download against the local emulator azurite (npm), which the
    /// AzureBlobServiceUrl setting points the steps at.
    /// </summary>
    public class CloudStorageTests
    {
        /// <summary>Finds an npm program on PATH or in OUVVI_NPM_BIN; null when it is not installed.</summary>
        private static string FindProgram(string name)
        {
            var folders = (Environment.GetEnvironmentVariable("OUVVI_NPM_BIN") ?? string.Empty).Split(Path.PathSeparator)
                .Concat((Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator));
            return folders.Where(f => !string.IsNullOrEmpty(f)).Select(f => Path.Combine(f, name)).FirstOrDefault(File.Exists);
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static Process StartEmulator(string program, string arguments, int port)
        {
            var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true });
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var until = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < until)
            {
                try
                {
                    using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return process; }
                }
                catch (SocketException) { Thread.Sleep(200); }
            }
            process.Kill();
            throw new TimeoutException(program + " did not start");
        }

        [Fact]
        public void AzureBlob_UploadAndDownload()
        {
            var azurite = FindProgram("azurite-blob");
            Assert.True(azurite != null, "azurite (npm) is needed: npm install -g azurite@3.37.0");

            var port = FreePort();
            using (var agent = new AgentHarness(s => s.Settings["AzureBlobServiceUrl"] = $"http://127.0.0.1:{port}"))
            {
                var data = Directory.CreateDirectory(Path.Combine(agent.TempFolder, "azdata")).FullName;
                var emulator = StartEmulator(azurite, $"--blobHost 127.0.0.1 --blobPort {port} --location \"{data}\" --silent --skipApiVersionCheck --loose", port);
                try
                {
                    var local = Path.Combine(agent.TempFolder, "blob.txt");
                    File.WriteAllText(local, "to the container");
                    // the emulator's well-known development account
                    var account = "AzureAccountName=\"devstoreaccount1\" AzureAccountAccessKey=\"Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==\" AzureContainerName=\"ouvvi\"";

                    Succeeded(agent.RunStep("AzureUploadFileStepHandler", $"<Command {account} FromFileName=\"{local}\" Recursive=\"False\" Overwrite=\"True\" />"));

                    var target = Path.Combine(agent.TempFolder, "azdown", "blob.txt");
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    Succeeded(agent.RunStep("AzureDownloadFileStepHandler", $"<Command {account} FromFileName=\"blob.txt\" ToFileName=\"{target}\" Recursive=\"False\" Overwrite=\"True\" />"));
                    Assert.Equal("to the container", File.ReadAllText(target));
                }
                finally
                {
                    emulator.Kill();
                    emulator.WaitForExit(5000);
                }
            }
        }
    }
}
