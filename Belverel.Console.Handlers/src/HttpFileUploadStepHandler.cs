/*
 * Uploads one local file, or every file matching a wildcard pattern, to a web server with HTTP
 * PUT, optionally deleting each file afterwards. Credentials are chosen once, and a single
 * HttpWebRequestHelper carries them for every upload. IsWildCardMatch decides between the pattern
 * branch and the single-file branch.
 */
using Belverel.Console.Library;
using Utility = Belverel.DataSync.Utility;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;
using System.Net;
using System.Web;
using System.IO;

namespace Belverel.Console.Handlers
{
    public class HttpFileUploadStepHandlerData
    {
        [Designer(ControlType = DesignerControlType.Text, Description = "Source Filename", RequiredField = true)]
        public string Filename { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Destination Url", RequiredField = true)]
        public string DestinationUrl { get; set; }

        [Designer(ControlType = DesignerControlType.Checkbox, Description = "Delete Local File after Upload", RequiredField = true)]
        public string DeleteFile { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Username", RequiredField = false)]
        public string Username { get; set; }

        [Designer(ControlType = DesignerControlType.Password, Description = "Password", RequiredField = false)]
        public string Password { get; set; }
    }

    [Designer(DisplayName = "Http File Upload", Description = "Uploads a file to a Web Server")]
    public class HttpFileUploadStepHandler : StepHandler<HttpFileUploadStepHandlerData>
    {
        public override StepExecuteResult Execute(HttpFileUploadStepHandlerData data)
        {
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

            if (IsWildCardMatch(data.Filename))
            {
                // Only the top directory is searched: "C:\Out\*.xml" uploads each .xml file in
                // C:\Out but none in its subfolders.
                var di = new DirectoryInfo(Path.GetDirectoryName(data.Filename));

                var files = di.GetFiles(Path.GetFileName(data.Filename));

                foreach (var file in files)
                {
                    if (File.Exists(file.FullName))
                    {
                        // Hidden files are skipped even when they match the pattern, and they are
                        // never deleted.
                        if ((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            // Each file goes to DestinationUrl joined with its own name, so a
                            // pattern upload keeps the local file names on the server.
                            var serverPath = Utility.CombineWebPath(data.DestinationUrl, file.Name);

                            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, $"{GetType().Name}.UploadFile", serverPath, Name);

                            //Upload the File
                            using (FileStream fileStream = File.OpenRead(file.FullName))
                            {
                                // The response returned by WriteStreamData is disposed at once,
                                // and its content is not read.
                                using (http.WriteStreamData(fileStream, "PUT", null, null, HttpUtility.UrlPathEncode(serverPath))) { }

                                // The read stream is closed first, as an open file cannot be deleted.
                                if (BooleanHelper.GetBoolValue(data.DeleteFile))
                                {
                                    fileStream.Close();
                                    // Resetting attributes to Normal clears read-only, which
                                    // File.Delete would otherwise refuse.
                                    File.SetAttributes(file.FullName, FileAttributes.Normal);
                                    File.Delete(file.FullName);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A single file that does not exist is skipped without error, and the step still
                // returns Success.
                if (File.Exists(data.Filename))
                {
                    var serverPath = Utility.CombineWebPath(data.DestinationUrl, Path.GetFileName(data.Filename));

                    LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, $"{GetType().Name}.UploadFile", serverPath, Name);

                    //Upload the File
                    using (FileStream fileStream = File.OpenRead(data.Filename))
                    {
                        using (http.WriteStreamData(fileStream, "PUT", null, null, HttpUtility.UrlPathEncode(serverPath))) { }

                        // Deletion follows the same order as the pattern branch: close the stream,
                        // clear the attributes, then delete.
                        if (BooleanHelper.GetBoolValue(data.DeleteFile))
                        {
                            fileStream.Close();
                            File.SetAttributes(data.Filename, FileAttributes.Normal);
                            File.Delete(data.Filename);
                        }
                    }
                }
            }

            return StepExecuteResult.Success;
        }

        /// <summary>
        /// Returns true when the value contains "*" or "?" anywhere, including the directory part;
        /// null or empty gives false.
        /// </summary>
        static bool IsWildCardMatch(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Contains("*"))
                {
                    return true;
                }
                if (value.Contains("?"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
