/*
 * Downloads the resource at SourceUrl into a temporary file through HttpWebRequestHelper, then
 * moves it to Filename, creating its directory and replacing any existing file. Failures propagate
 * as exceptions, and the finally block deletes the temporary file if it is left behind.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;
using System.Net;
using System.Web;
using System.IO;

namespace Belverel.Console.Handlers
{
    public class HttpFileDownloadStepHandlerData
    {
        [Designer(ControlType = DesignerControlType.Text, Description = "Source Url", RequiredField = true)]
        public string SourceUrl { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Destination Filename", RequiredField = true)]
        public string Filename { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Username", RequiredField = false)]
        public string Username { get; set; }

        [Designer(ControlType = DesignerControlType.Password, Description = "Password", RequiredField = false)]
        public string Password { get; set; }
    }

    [Designer(DisplayName = "Http File Download", Description = "Downloads a file from a Web Server")]
    public class HttpFileDownloadStepHandler : StepHandler<HttpFileDownloadStepHandlerData>
    {
        public override StepExecuteResult Execute(HttpFileDownloadStepHandlerData data)
        {
            // The GUID name gives each run its own temporary file.
            var tempFilename = Path.Combine(OuvviPath.GetTempPath(), Guid.NewGuid().ToString() + ".data");

            try
            {
                // Without a username, the request uses the process's default credentials.
                ICredentials credentials = CredentialCache.DefaultCredentials;

                if (!String.IsNullOrEmpty(data.Username))
                {
                    if (data.Username.IndexOf(@"\") > 0)
                    {
                        //[DOMAIN]\\[USERNAME]
                        int p = data.Username.IndexOf(@"\");
                        string domain = data.Username.Substring(0, p);
                        credentials = new NetworkCredential(data.Username.Substring(p + 1), data.Password, domain);
                    }
                    else
                    {
                        credentials = new NetworkCredential(data.Username, data.Password);
                    }
                }

                var http = new HttpWebRequestHelper { Credentials = credentials };

                // Both streams are closed at the end of this block, before the move, so the
                // temporary file is no longer held open.
                using (var fileStream = File.Create(tempFilename))
                using (var stream = http.OpenReadStream(data.SourceUrl))
                {
                    stream.CopyTo(fileStream);
                }

                if (!string.IsNullOrEmpty(Path.GetDirectoryName(data.Filename)) && !Directory.Exists(Path.GetDirectoryName(data.Filename)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(data.Filename));
                }

                // File.Move does not overwrite, so an existing destination is removed first.
                if (File.Exists(data.Filename))
                {
                    File.Delete(data.Filename);
                }

                File.Move(tempFilename, data.Filename);
            }
            finally
            {
                if (File.Exists(tempFilename))
                {
                    File.Delete(tempFilename);
                }
            }

            return StepExecuteResult.Success;
        }
    }
}
