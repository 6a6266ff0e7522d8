/*
 * Serves the file under RootDirectory that matches the request path, trying the server's default
 * documents when the path is empty. A request matching no file inside the root goes on to the next
 * middleware. A matching file is sent with SendFile; if sending throws, the status is set to 500
 * and the pipeline stops.
 */
using System;
using System.IO;
using System.Net;

namespace Belverel.Console.Web.Installer.WebServer.Middleware
{
    class StaticFilesMiddleware
    {
        public string RootDirectory { get; private set; }

        public StaticFilesMiddleware(string rootDirectory)
        {
            RootDirectory = rootDirectory;
        }

        public void Process(SimpleHttpServer server, HttpListenerContext context, Action next)
        {
            var filePath = context.Request.Url.AbsolutePath;
            // AbsolutePath of an HTTP URL starts with '/', so removing it leaves a path relative
            // to RootDirectory, and "/" becomes empty.
            filePath = filePath.Substring(1); // remove leading slash

            // Check Default Document by scaning each type.
            if (String.IsNullOrEmpty(filePath))
            {
                // Default documents are tried in list order and the first that exists wins. If
                // none exists, filePath stays empty, the combined path names the root directory
                // itself, File.Exists is false, and next runs.
                foreach (var doc in server.DefaultDocuments)
                {
                    if (File.Exists(Path.Combine(RootDirectory, doc)))
                    {
                        filePath = doc;
                        break;
                    }
                }
            }

            // Path.Combine returns the second part alone when that part is rooted, so the
            // containment check below runs on this combined result.
            filePath = Path.Combine(RootDirectory, filePath);

            if (IsWithinRoot(filePath) && File.Exists(filePath))
            {
                try
                {
                    context.Response.SendFile(filePath);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }
            }
            else
            {
                next.Invoke();
            }
        }

        /// <summary>
        /// Resolves both paths to full form and requires the file path to start with the root plus
        /// a trailing separator, ignoring case. With root C:\site, C:\site\js\app.js passes and
        /// C:\site2\app.js fails. An exception while resolving counts as outside.
        /// </summary>
        private bool IsWithinRoot(string filePath)
        {
            try
            {
                var root = Path.GetFullPath(String.IsNullOrEmpty(RootDirectory) ? "." : RootDirectory);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;

                var fullPath = Path.GetFullPath(filePath);
                return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    static class StaticFilesMiddlewareExtenstions
    {
        public static void UseStaticFilesMiddleware(this SimpleHttpServer server, string rootDirectory)
        {
            server.Use(new StaticFilesMiddleware(rootDirectory).Process);
        }
    }
}
