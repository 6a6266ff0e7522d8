using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Handlers
{
    /// <summary>
    /// Uploads a file (or every file matching a * or ? pattern) with HTTP PUT to DestinationUrl +
    /// file name. The password is stored encrypted by the solution's security service.
    /// </summary>
    public class HttpFileUploadStepHandler : Handler
    {
        public HttpFileUploadStepHandler()
        {
        }

        public string DestinationUrl { get; set; }
        public string Filename { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public override ProjectPropertyView PropertyView => new HttpFileUploadPropertyView(this);

        public override StepExecuteResult Execute()
        {
            var destination = ExecutionContext.Tokeniser.Expand(DestinationUrl);
            var filename = ExecutionContext.Tokeniser.Expand(Filename);
            var username = ExecutionContext.Tokeniser.Expand(Username);
            var password = ExecutionContext.Tokeniser.Expand(Password);

            var credential = !string.IsNullOrEmpty(username) ? new NetworkCredential(username, password) : CredentialCache.DefaultCredentials;
            var http = new HttpWebRequestHelper { Credentials = credential };

            string[] files;
            var name = Path.GetFileName(filename);
            if (name.IndexOfAny(new[] { '*', '?' }) >= 0)
            {
                var directory = Path.GetDirectoryName(filename);
                files = Directory.GetFiles(string.IsNullOrEmpty(directory) ? "." : directory, name);
            }
            else
            {
                if (!File.Exists(filename))
                    return StepExecuteResult.ErrorResult("Upload", string.Format("File [{0}] was not found.", filename), null);
                files = new[] { filename };
            }

            try
            {
                foreach (var file in files)
                {
                    var serverPath = Utility.CombineWebPath(destination, Path.GetFileName(file));

                    using (var fileStream = File.OpenRead(file))
                    using (http.WriteStreamData(fileStream, "PUT", null, null, HttpUtility.UrlPathEncode(serverPath))) { }
                }
            }
            catch (WebException ex)
            {
                return StepExecuteResult.ErrorResult(ex);
            }

            return StepExecuteResult.Success;
        }

        public override string GetConfig()
        {
            return new XElement("config", new[]
            {
                new ConfigAttribute("destinationURL", DestinationUrl),
                new ConfigAttribute("filename", Filename),
                new ConfigAttribute("username", Username),
                new ConfigAttribute("password", string.IsNullOrEmpty(Password) ? Password : ExecutionContext.SecurityService.EncryptValue(Password))
            }).ToString();
        }

        public override void PutConfig(Solution solution, string data)
        {
            XmlHelpers.ForEachElement(data, (name, reader) =>
            {
                if (name == "config")
                {
                    DestinationUrl = XmlHelpers.GetAttributeOrDefault<string>(reader, "destinationURL");
                    Filename = XmlHelpers.GetAttributeOrDefault<string>(reader, "filename");
                    Username = XmlHelpers.GetAttributeOrDefault<string>(reader, "username");
                    Password = XmlHelpers.GetAttributeOrDefault<string>(reader, "password");

                    if (!string.IsNullOrEmpty(Password))
                        Password = ExecutionContext.SecurityService.DecyptValue(Password);
                }
            });
        }
    }
}
