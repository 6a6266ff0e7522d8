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
    /// AzureBlobServiceUrl setting points the steps at; S3 upload and download against fauxqs (npm),
    /// which AWS_ENDPOINT_URL_S3 points the SDK at.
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

        private static void WithS3(Action<AgentHarness, string> test)
        {
            var fauxqs = FindProgram("fauxqs");
            Assert.True(fauxqs != null, "fauxqs (npm) is needed: npm install fauxqs@1.9.2");

            var port = FreePort();
            Environment.SetEnvironmentVariable("FAUXQS_PORT", port.ToString());
            Environment.SetEnvironmentVariable("FAUXQS_LOGGER", "false");
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", $"http://127.0.0.1:{port}");
            var emulator = StartEmulator(fauxqs, string.Empty, port);
            try
            {
                using (var agent = new AgentHarness())
                using (var s3 = new Amazon.S3.AmazonS3Client("test", "test", Amazon.RegionEndpoint.USEast1))
                {
                    s3.PutBucket("ouvvi");
                    test(agent, "AWSRegion=\"us-east-1\" AWSAccessKeyID=\"test\" AWSSecretAccessKey=\"test\" BucketName=\"ouvvi\"");
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", null);
                emulator.Kill();
                emulator.WaitForExit(5000);
            }
        }

        [Fact]
        public void S3_UploadAndDownload()
        {
            WithS3((agent, account) =>
            {
                var local = Path.Combine(agent.TempFolder, "s3.txt");
                File.WriteAllText(local, "to the bucket");
                Succeeded(agent.RunStep("S3UploadFileStepHandler", $"<Command {account} FromFileName=\"{local}\" ToFileName=\"s3.txt\" Recursive=\"False\" Overwrite=\"True\" />"));

                var target = Path.Combine(agent.TempFolder, "s3down.txt");
                Succeeded(agent.RunStep("S3DownloadFileStepHandler", $"<Command {account} FromFileName=\"s3.txt\" ToFileName=\"{target}\" Recursive=\"False\" Overwrite=\"True\" />"));
                Assert.Equal("to the bucket", File.ReadAllText(target));
            });
        }

        [Fact]
        public void S3_WildcardDownload_KeepsSubFolders()
        {
            WithS3((agent, account) =>
            {
                var local = Path.Combine(agent.TempFolder, "a.txt");
                File.WriteAllText(local, "nested");
                Succeeded(agent.RunStep("S3UploadFileStepHandler", $"<Command {account} Prefix=\"multi/sub\" FromFileName=\"{local}\" ToFileName=\"a.txt\" Recursive=\"False\" Overwrite=\"True\" />"));

                var down = Path.Combine(agent.TempFolder, "down");
                Directory.CreateDirectory(down);
                Succeeded(agent.RunStep("S3DownloadFileStepHandler", $"<Command {account} Prefix=\"multi\" FromFileName=\"*.txt\" ToFileName=\"{Path.Combine(down, "x")}\" Recursive=\"Yes\" Overwrite=\"True\" />"));
                Assert.Equal("nested", File.ReadAllText(Path.Combine(down, "multi", "sub", "a.txt")));
            });
        }
    }
}
