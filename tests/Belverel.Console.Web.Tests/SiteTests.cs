using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Belverel.Console.Web.Tests
{
    /// <summary>
    /// Starts the site the way the README does (WebHost.exe in the site's bin folder, on 127.0.0.1)
    /// and requests its pages.
    /// </summary>
    public class SiteHostFixture : IDisposable
    {
        readonly Process _host;

        public string BaseUrl { get; }

        public SiteHostFixture()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Belverel.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));

            var site = Path.Combine(root, "Belverel.Console.Web");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            BaseUrl = $"http://127.0.0.1:{port}";
            _host = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(site, "bin", "WebHost.exe")}\" \"{site}\" {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            _host.OutputDataReceived += (s, e) => { };
            _host.ErrorDataReceived += (s, e) => { };
            _host.BeginOutputReadLine();
            _host.BeginErrorReadLine();

            // The first request compiles the application; wait until the host answers.
            for (var i = 0; i < 120; i++)
            {
                try
                {
                    SiteTests.Get(BaseUrl, "/robots.txt");
                    return;
                }
                catch (WebException)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public void Dispose()
        {
            try { _host.Kill(); } catch (InvalidOperationException) { }
            _host.Dispose();
        }
    }

    public class SiteTests : IClassFixture<SiteHostFixture>
    {
        readonly string _baseUrl;

        public SiteTests(SiteHostFixture site)
        {
            _baseUrl = site.BaseUrl;
        }

        (HttpStatusCode Status, string Location, string Body) Get(string path) => Get(_baseUrl, path);

        internal static (HttpStatusCode Status, string Location, string Body) Get(string baseUrl, string path, string method = "GET")
        {
            var request = (HttpWebRequest)WebRequest.Create(baseUrl + path);
            request.Method = method;
            if (method == "POST")
            {
                request.ContentType = "application/json";
                using (var body = new StreamWriter(request.GetRequestStream()))
                    body.Write("{}");
            }
            request.AllowAutoRedirect = false;
            request.Timeout = 120000;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
            {
                response = errorResponse;
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return (response.StatusCode, response.Headers["Location"], reader.ReadToEnd());
            }
        }

        [Fact]
        public void SiteStartsSendsAnonymousRequestToSignInAndServesStaticContent()
        {
            // Without sign-in the home page goes to the sign-in page...
            var home = Get("/");
            Assert.Equal(HttpStatusCode.Found, home.Status);
            Assert.StartsWith("/account?ReturnUrl=", new Uri(new Uri(_baseUrl), home.Location).PathAndQuery);

            // ...which, with no database set up, goes on to setup.
            var account = Get("/account");
            Assert.Equal(HttpStatusCode.Found, account.Status);
            Assert.Equal("/setup", new Uri(new Uri(_baseUrl), account.Location).AbsolutePath);

            // Static content, and the css bundle concatenating its files.
            var css = Get("/Content/ouvvi-style.css");
            Assert.Equal(HttpStatusCode.OK, css.Status);
            var bundle = Get("/Content/css");
            Assert.Equal(HttpStatusCode.OK, bundle.Status);
            Assert.Contains(css.Body.Trim(), bundle.Body);

            // A page rendered through its Razor view and the layout.
            var notFound = Get("/home/notfound");
            Assert.Equal(HttpStatusCode.NotFound, notFound.Status);
            Assert.Contains("<nav class=\"menu\">", notFound.Body);
            Assert.Contains("/Content/css?v=", notFound.Body);
        }

        [Fact]
        public void SetupPageShowsThatNoDatabaseIsConfigured()
        {
            // Where the sign-in flow ends without a database: setup renders the database state
            // instead of probing an empty connection string, and offers no install form.
            var setup = Get("/setup");
            Assert.Equal(HttpStatusCode.OK, setup.Status);
            Assert.Contains("<dt>Connection string set</dt><dd>False</dd>", setup.Body);
            Assert.Contains("No database is configured", setup.Body);
            Assert.DoesNotContain("name=\"setup\"", setup.Body);
        }

        [Fact]
        public void AgentOperationApiRefusesACallerWithoutAgentRole()
        {
            var begin = Get(_baseUrl, "/api/operation/beginoperation", "POST");

            // The API answers 401 with its JSON error rather than the sign-in redirect.
            Assert.Equal(HttpStatusCode.Unauthorized, begin.Status);
            Assert.Contains("\"success\":false", begin.Body);
        }
    }
}
