/*
 * Uploads one local file to a path on an FTP server, optionally deleting the local copy
 * afterwards. FtpFileUploadStepHandlerData holds the step settings as strings, with checkbox
 * values turned into booleans through BooleanHelper at run time. Execute builds the remote path
 * from the server path and the local file name, then configures an FtpWebRequest from the
 * settings. It streams the file in fixed-size chunks and reads the server reply. Certificate
 * acceptance is registered before the transfer and removed in a finally block.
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
    /// <summary>
    /// Settings edited in the designer; every value, including checkboxes and the timeout, is kept
    /// as a string.
    /// </summary>
    public class FtpFileUploadStepHandlerData
    {
        [Designer(ControlType = DesignerControlType.Text, Description = "Source Filename", RequiredField = true)]
        public string Filename { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "FTP Server Path", RequiredField = true)]
        public string FTPServer { get; set; }

        [Designer(ControlType = DesignerControlType.Checkbox, Description = "FTP Server uses Passive Mode", RequiredField = true)]
        public string FTPServerPassive { get; set; }

        [Designer(ControlType = DesignerControlType.Checkbox, Description = "FTP Server uses SSL", RequiredField = true)]
        public string FTPServerSSL { get; set; }

        [Designer(ControlType = DesignerControlType.Checkbox, Description = "FTP Server accept SSL certificate", RequiredField = true)]
        public string FTPServerAcceptSSLCertificate { get; set; }

        /// <summary>
        /// DeleteFile gets no default in the constructor, unlike the other checkboxes.
        /// </summary>
        [Designer(ControlType = DesignerControlType.Checkbox, Description = "Delete Local File after Upload", RequiredField = true)]
        public string DeleteFile { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Username", RequiredField = true)]
        public string Username { get; set; }

        [Designer(ControlType = DesignerControlType.Password, Description = "Password", RequiredField = false)]
        public string Password { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Timeout")]
        public string Timeout { get; set; }

        /// <summary>
        /// Defaults are SSL off, certificate acceptance off, passive mode on and a 30 second
        /// timeout.
        /// </summary>
        public FtpFileUploadStepHandlerData()
        {
            FTPServerSSL = BooleanHelper.GetBoolString(false);
            FTPServerAcceptSSLCertificate = BooleanHelper.GetBoolString(false);
            FTPServerPassive = BooleanHelper.GetBoolString(true);
            Timeout = "00:00:30";
        }
    }

    [Designer(DisplayName = "Ftp File Upload", Description = "Uploads a file to a Ftp Server")]
    public class FtpFileUploadStepHandler : StepHandler<FtpFileUploadStepHandlerData>
    {
        public override StepExecuteResult Execute(FtpFileUploadStepHandlerData data)
        {
            // A missing source file is not an error: the step reports Success without contacting
            // the server.
            if (File.Exists(data.Filename))
            {
                // The remote name is the local file name appended to the configured server path.
                var serverPath = Utility.CombineWebPath(data.FTPServer, Path.GetFileName(data.Filename));

                // The remote path is logged before any connection is attempted.
                LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, $"{GetType().Name}.UploadFile", serverPath, Name);

                // Only an ftp path yields an FtpWebRequest; for any other scheme the cast gives
                // null and the next line throws.
                var ftpWebRequest = WebRequest.Create(HttpUtility.UrlPathEncode(serverPath)) as FtpWebRequest;

                ftpWebRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpWebRequest.Credentials = new NetworkCredential(data.Username, data.Password);
                ftpWebRequest.EnableSsl = BooleanHelper.GetBoolValue(data.FTPServerSSL);
                ftpWebRequest.UsePassive = BooleanHelper.GetBoolValue(data.FTPServerPassive);
                // Binary mode sends the bytes unchanged, with no line-ending translation.
                ftpWebRequest.UseBinary = true;
                // Same TimeSpan timeout rule as the download; the default is 30000 ms.
                ftpWebRequest.Timeout = (int)TimeSpan.Parse(data.Timeout).TotalMilliseconds;

                // The matching Remove sits in the finally below, so the registration is undone
                // even when the transfer throws.
                if (BooleanHelper.GetBoolValue(data.FTPServerAcceptSSLCertificate))
                {
                    CertificateValidation.Add(ftpWebRequest);
                }

                try
                {
                    using (FileStream fileStream = new FileStream(data.Filename, FileMode.Open, FileAccess.Read))
                    {
                        // ContentLength must be set before GetRequestStream is called.
                        ftpWebRequest.ContentLength = fileStream.Length;

                        using (Stream requestStream = ftpWebRequest.GetRequestStream())
                        {
                            // With this 32768-byte buffer, a 100000-byte file takes three full
                            // reads and one read of 1696 bytes, and then a zero-length read ends
                            // the loop.
                            byte[] buffer = new byte[32768];
                            int contentLength;

                            do
                            {
                                contentLength = fileStream.Read(buffer, 0, buffer.Length);
                                // Only the count actually read is written, so the last partial
                                // chunk is not padded with stale buffer bytes.
                                requestStream.Write(buffer, 0, contentLength);
                            }
                            while (contentLength > 0);

                            // The request stream must be closed before GetResponse so the upload
                            // completes and the server reply can be read.
                            requestStream.Close();

                            // Getting the response surfaces server-side upload errors as
                            // exceptions; its content is not used.
                            using (var response = ftpWebRequest.GetResponse() as FtpWebResponse)
                            {
                            }
                        }
                    }
                }
                finally
                {
                    if (BooleanHelper.GetBoolValue(data.FTPServerAcceptSSLCertificate))
                    {
                        CertificateValidation.Remove(ftpWebRequest);
                    }
                }

                // This runs only after the response was read, so a failed upload throws earlier
                // and the local file is kept.
                if (BooleanHelper.GetBoolValue(data.DeleteFile))
                {
                    // Clearing attributes first lets a read-only file be deleted.
                    File.SetAttributes(data.Filename, FileAttributes.Normal);
                    File.Delete(data.Filename);
                }
            }

            // Success is also returned when the source file did not exist and nothing was sent.
            return StepExecuteResult.Success;
        }
    }
}
