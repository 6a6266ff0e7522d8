/*
 * Downloads one file over FTP into a uniquely named temporary file and, once the transfer
 * completes, moves it to the destination path. FtpFileDownloadStepHandlerData holds the
 * designer-edited settings, with checkbox values stored as strings and read through BooleanHelper.
 * Failures surface as exceptions, and Success is returned only after the move.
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
    public class FtpFileDownloadStepHandlerData
    {
        [Designer(ControlType = DesignerControlType.Text, Description = "FTP Server File Path", RequiredField = true)]
        public string FTPServer { get; set; }

        [Designer(ControlType = DesignerControlType.Checkbox, Description = "FTP Server uses Passive Mode", RequiredField = true)]
        public string FTPServerPassive { get; set; }

        [Designer(ControlType = DesignerControlType.Checkbox, Description = "FTP Server uses SSL", RequiredField = true)]
        public string FTPServerSSL { get; set; }

        [Designer(ControlType = DesignerControlType.Checkbox, Description = "FTP Server accept SSL certificate", RequiredField = true)]
        public string FTPServerAcceptSSLCertificate { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Destination Filename", RequiredField = true)]
        public string Filename { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Username", RequiredField = true)]
        public string Username { get; set; }

        [Designer(ControlType = DesignerControlType.Password, Description = "Password", RequiredField = false)]
        public string Password { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Timeout")]
        public string Timeout { get; set; }

        /// <summary>
        /// The defaults are plain FTP without SSL, no certificate override, passive mode on and a
        /// 30-second timeout.
        /// </summary>
        public FtpFileDownloadStepHandlerData()
        {
            FTPServerSSL = BooleanHelper.GetBoolString(false);
            FTPServerAcceptSSLCertificate = BooleanHelper.GetBoolString(false);
            FTPServerPassive = BooleanHelper.GetBoolString(true);
            Timeout = "00:00:30";
        }
    }

    [Designer(DisplayName = "Ftp File Download", Description = "Downloads a file from a Ftp Server")]
    public class FtpFileDownloadStepHandler : StepHandler<FtpFileDownloadStepHandlerData>
    {
        public override StepExecuteResult Execute(FtpFileDownloadStepHandlerData data)
        {
            // A new GUID per run gives each run its own temporary file, and CreateNew below fails
            // rather than overwrite an existing one.
            var tempFilename = Path.Combine(OuvviPath.GetTempPath(), Guid.NewGuid().ToString() + ".data");

            try
            {
                LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, $"{GetType().Name}.DownloadFile", data.FTPServer, Name);

                // FTPServer is the full URL of the file; UrlPathEncode escapes characters such as
                // spaces before the request is created.
                var ftpWebRequest = WebRequest.Create(HttpUtility.UrlPathEncode(data.FTPServer)) as FtpWebRequest;

                ftpWebRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                ftpWebRequest.Credentials = new NetworkCredential(data.Username, data.Password);
                ftpWebRequest.EnableSsl = BooleanHelper.GetBoolValue(data.FTPServerSSL);
                ftpWebRequest.UsePassive = BooleanHelper.GetBoolValue(data.FTPServerPassive);
                ftpWebRequest.UseBinary = true;
                // Timeout is a TimeSpan string, so the default "00:00:30" becomes 30000
                // milliseconds.
                ftpWebRequest.Timeout = (int)TimeSpan.Parse(data.Timeout).TotalMilliseconds;

                // The certificate override is registered for this request only, and the inner
                // finally removes it whether or not the transfer throws.
                if (BooleanHelper.GetBoolValue(data.FTPServerAcceptSSLCertificate))
                {
                    CertificateValidation.Add(ftpWebRequest);
                }

                try
                {
                    using (var response = ftpWebRequest.GetResponse() as FtpWebResponse)
                    using (var stream = response.GetResponseStream())
                    using (var fileStream = new FileStream(tempFilename, FileMode.CreateNew))
                    {
                        byte[] buffer = new byte[32768];

                        int read;

                        // Copies in 32 KB blocks until Read returns 0; the last Write then writes
                        // no bytes.
                        do
                        {
                            read = stream.Read(buffer, 0, buffer.Length);
                            fileStream.Write(buffer, 0, read);
                        }
                        while (read > 0);
                    }
                }
                finally
                {
                    if (BooleanHelper.GetBoolValue(data.FTPServerAcceptSSLCertificate))
                    {
                        CertificateValidation.Remove(ftpWebRequest);
                    }
                }

                // The destination directory is created only when the filename has a directory
                // part; a bare filename needs none.
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(data.Filename)) && !Directory.Exists(Path.GetDirectoryName(data.Filename)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(data.Filename));
                }

                // An existing destination is deleted first because File.Move does not overwrite.
                if (File.Exists(data.Filename))
                {
                    File.Delete(data.Filename);
                }

                File.Move(tempFilename, data.Filename);
            }
            finally
            {
                // Removes the temporary file when the move did not happen, e.g. after a failed
                // transfer; after a successful move it no longer exists.
                if (File.Exists(tempFilename))
                {
                    File.Delete(tempFilename);
                }
            }

            return StepExecuteResult.Success;
        }
    }
}
