/*
 * Downloads a file over HTTP to a tokeniser-expanded destination path, using either the configured
 * username and password or the process's default credentials. The body is streamed into a uniquely
 * named temporary file first and only moved over the destination once the whole transfer has
 * finished, so a failed download leaves any earlier destination file in place. Settings are stored
 * as attributes of a config XML element, with the password encrypted on save and decrypted on
 * load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Handlers
{
    public class HttpFileDownloadStepHandler : Handler
    {
        public HttpFileDownloadStepHandler()
        {
        }

        /// <summary>
        /// These settings carry no HandlerProperty mark; they are persisted only through the
        /// GetConfig and PutConfig overrides below.
        /// </summary>
        public string SourceUrl { get; set; }
        public string Filename { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Custom UI for the Step Handler
        /// </summary>
        /// <returns></returns>
        public override StepHandlerControl GetConfigurationUI()
        {
            return new HttpFileDownloadControl(this);
        }

        /// <summary>
        /// Execute the Step
        /// </summary>
        /// <returns></returns>
        public override StepExecuteResult Execute()
        {
            var source = ExecutionContext.Tokeniser.Expand(SourceUrl);
            var destination = ExecutionContext.Tokeniser.Expand(Filename);
            var username = ExecutionContext.Tokeniser.Expand(Username);
            var password = ExecutionContext.Tokeniser.Expand(Password);
            // A new Guid per run keeps repeated or concurrent downloads from sharing one temp
            // file.
            var tempFilename = Path.Combine(Utility.GetTempPath(), Guid.NewGuid() + ".download");

            try
            {
                var credential = !string.IsNullOrEmpty(username) ? new NetworkCredential(username, password) : CredentialCache.DefaultCredentials;
                using (var remoteStream = new HttpWebRequestHelper { Credentials = credential }.OpenReadStream(source))
                using (var localStream = File.Create(tempFilename))
                    remoteStream.CopyTo(localStream);

                if (!string.IsNullOrEmpty(Path.GetDirectoryName(destination)) && !Directory.Exists(Path.GetDirectoryName(destination)))
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));

                // An existing destination is removed first because File.Move does not overwrite.
                if (File.Exists(destination))
                    File.Delete(destination);

                File.Move(tempFilename, destination);

            }
            catch (WebException ex)
            {
                // Only WebException becomes an error result; file system errors propagate to the
                // caller after the finally block has removed the temp file.
                return StepExecuteResult.ErrorResult(ex);
            }
            finally
            {
                // Remove the temp file if we fail
                if(File.Exists(tempFilename))
                    File.Delete(tempFilename);
            }

            return StepExecuteResult.Success;
        }

        public override string GetConfig()
        {
            // Needs ExecutionContext for the security service unless the password is already a
            // delimited token; the attribute names here must match those read in PutConfig.
            return new XElement("config", new[]
            {
                new ConfigAttribute("sourceURL", SourceUrl),
                new ConfigAttribute("filename", Filename),
                new ConfigAttribute("username", Username),
                new ConfigAttribute("password", DelimitedText.IsDelimited(Password) ? Password : ExecutionContext.SecurityService.EncryptValue(Password))
            }).ToString();
        }

        public override void PutConfig(Solution solution, string data)
        {
            // Only the element named config is read; the password branch takes the version from
            // ExecutionContext.Solution rather than the solution argument, so a context must be
            // set before loading.
            XmlHelpers.ForEachElement(data, (name, reader) =>
            {
                if (name == "config")
                {
                    SourceUrl = XmlHelpers.GetAttributeOrDefault<string>(reader, "sourceURL");
                    Filename = XmlHelpers.GetAttributeOrDefault<string>(reader, "filename");
                    Username = XmlHelpers.GetAttributeOrDefault<string>(reader, "username");
                    Password = XmlHelpers.GetAttributeOrDefault<string>(reader, "password");

                    // Only Decrypt if the solution has been upgraded from the ancient version; a
                    // delimited token is kept as GetConfig saved it.
                    if (ExecutionContext.Solution.Version > Solution.OriginalVersion)
                        Password = DelimitedText.IsDelimited(Password) ? Password : ExecutionContext.SecurityService.DecyptValue(Password);
                    else
                        Password = FromBase64String(Password);
                }
            });
        }

        /// <summary>
        /// Used only for solutions at the original version, whose passwords were stored as Base64
        /// of the system default encoding rather than encrypted; null or empty values pass through
        /// unchanged.
        /// </summary>
        private static string FromBase64String(string value)
        {
            return string.IsNullOrEmpty(value) ? value : Encoding.Default.GetString(Convert.FromBase64String(value));
        }
    }
}
