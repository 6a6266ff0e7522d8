/*
 * Uploads one local file, or the files matching a wildcard, to an Azure Blob Storage container as
 * a configurable step. Execute builds a client from the account settings and creates the container
 * when it is missing. A plain name is uploaded under its file name alone. A wildcard is expanded
 * per directory by RecursiveFileCopy, which names each blob by its path relative to the starting
 * directory and descends into sub folders only when Recursive is set. Connection library values
 * replace the account name and key in both TransformMessage directions.
 */
using Belverel.Console.Library.Designer;
using Belverel.Console.Library;
using Azure.Storage;
using Azure.Storage.Blobs;
using System;
using System.IO;
using System.Linq;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Upload step settings; the boolean options are strings read with BooleanHelper.GetBoolValue,
    /// and the drop-down reuses the download step's list of Azure registry entries.
    /// </summary>
    public class AzureUploadFileStepHandlerData
    {
        [Designer(ControlType = DesignerControlType.DropDownList, Description = "Connection Library", ListValuesDataSource = typeof(AzureLibraryTypeListItems), ListValuesDataSourceAutoPostBack = true, CssClass = "connectionLibrary")]
        public string ConnectionLibrary { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "Azure Account Name", RequiredField = true)]
        public string AzureAccountName { get; set; }

        [Designer(ControlType = DesignerControlType.Password, Description = "Azure Account Access Key", RequiredField = true)]
        public string AzureAccountAccessKey { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "Azure Container Name", RequiredField = true)]
        public string AzureContainerName { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "From Filename", RequiredField = true)]
        public string FromFileName { get; set; }

        [Designer(ControlType = DesignerControlType.Bool, Description = "Include sub folders")]
        public string Recursive { get; set; }

        [Designer(ControlType = DesignerControlType.Bool, Description = "Overwrite")]
        public string Overwrite { get; set; }

        [Designer(ControlType = DesignerControlType.Bool, Description = "Check File Exists")]
        public string CheckFileExists { get; set; }

        /// <summary>
        /// Defaults: existing blobs are replaced, sub folders are skipped and a missing local file
        /// is not an error.
        /// </summary>
        public AzureUploadFileStepHandlerData()
        {
            Overwrite = BooleanHelper.GetBoolString(true);
            Recursive = BooleanHelper.GetBoolString(false);
            CheckFileExists = BooleanHelper.GetBoolString(false);
        }
    }

    [Designer(DisplayName = "Azure File Upload", Description = "Upload File(s) to Azure Blob Storage")]
    public class AzureUploadFileStepHandler : StepHandler<AzureUploadFileStepHandlerData>
    {
        public override StepExecuteResult Execute(AzureUploadFileStepHandlerData data)
        {
            var overwrite = BooleanHelper.GetBoolValue(data.Overwrite);
            var recursive = BooleanHelper.GetBoolValue(data.Recursive);

            // the AzureBlobServiceUrl setting (e.g. a local emulator) replaces the public blob host; the account follows as path
            var blobServiceClient = new BlobServiceClient(new Uri(string.IsNullOrEmpty(Settings.GetSetting<string>("AzureBlobServiceUrl")) ? "https://" + data.AzureAccountName + ".blob.core.windows.net" : Settings.GetSetting<string>("AzureBlobServiceUrl").TrimEnd('/') + "/" + data.AzureAccountName), new StorageSharedKeyCredential(data.AzureAccountName, data.AzureAccountAccessKey));
            var containerName = data.AzureContainerName.ToLower();

            var container = blobServiceClient.GetBlobContainerClient(containerName);
            container.CreateIfNotExists();

            // Only the source name is checked for wildcards; the target is always the container
            // root.
            if (IsWildCardMatch(data.FromFileName))
            {
                // We have wildcard we need to iterate there might be sub folders.
                var directoryName = Path.GetDirectoryName(data.FromFileName);
                // A pattern without a directory, such as "*.csv", is resolved against the current
                // directory, and the absolute base path is what later gets cut off each file's
                // full name.
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(directoryName) ? "." : directoryName);
                RecursiveFileCopy(Path.Combine(basePath, Path.GetFileName(data.FromFileName)), basePath, container, overwrite, recursive);
            }
            else
            {
                // Unlike the download step, a missing file here returns an error result instead of
                // throwing.
                if (BooleanHelper.GetBoolValue(data.CheckFileExists) && !File.Exists(data.FromFileName))
                    return StepExecuteResult.ErrorResult("FileNotFound", data.FromFileName);

                if (File.Exists(data.FromFileName))
                {
                    // Only the file name becomes the blob name, so "C:\out\a.csv" is stored as
                    // "a.csv" at the container root.
                    var blobClient = container.GetBlobClient(GetAzurePath(Path.GetFileName(data.FromFileName)));
                    // With overwrite off, the SDK's Upload fails when a blob of that name already
                    // exists.
                    blobClient.Upload(data.FromFileName, overwrite);
                }
            }

            return StepExecuteResult.Success;
        }

        /// <summary>
        /// Uploads the files in one directory that match the file-name part of fromFileName, then
        /// repeats for each sub directory with the same pattern when recursive is set; basePath
        /// stays fixed across the recursion.
        /// </summary>
        private void RecursiveFileCopy(string fromFileName, string basePath, BlobContainerClient container, bool overwrite, bool recursive)
        {
            var directory = new DirectoryInfo(Path.GetDirectoryName(fromFileName));

            // Matching here uses the file system's own search-pattern rules, not the regex-based
            // Like of the download step.
            var files = directory.GetFiles(Path.GetFileName(fromFileName));

            // Step 1 Copy The Files in the Root Folder
            if (files.Length > 0)
            {
                foreach (var file in files)
                {
                    // The blob name is the path relative to basePath, e.g. base "C:\out" and file
                    // "C:\out\sub\a.csv" give "\sub\a.csv", which becomes "sub/a.csv".
                    var blobName = GetAzurePath(file.FullName.Substring(basePath.Length));

                    LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Info, "AzureUploadFileStepHandler.Upload", blobName, null);

                    var blobClient = container.GetBlobClient(blobName);
                    blobClient.Upload(file.FullName, overwrite);
                }
            }

            if (recursive)
            {
                foreach (var folder in directory.GetDirectories())
                {
                    RecursiveFileCopy(Path.Combine(folder.FullName, Path.GetFileName(fromFileName)), basePath, container, overwrite, recursive);
                }
            }
        }

        /// <summary>
        /// True when the value contains "*" or "?"; null or empty values count as no wildcard.
        /// </summary>
        private static bool IsWildCardMatch(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Contains("*"))
                    return true;

                if (value.Contains("?"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Strips all leading slashes or backslashes and converts the remaining backslashes to
        /// slashes; null or empty is returned unchanged.
        /// </summary>
        private static string GetAzurePath(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                if (filename.StartsWith(@"\", StringComparison.Ordinal))
                    return GetAzurePath(filename.Substring(1));

                if (filename.StartsWith(@"/", StringComparison.Ordinal))
                    return GetAzurePath(filename.Substring(1));

                filename = filename.Replace(@"\", @"/");
            }

            return filename;
        }

        /// <summary>
        /// Fills account name and key from the connection library before the base serializes the
        /// data.
        /// </summary>
        public override string TransformMessage(AzureUploadFileStepHandlerData message)
        {
            message = UpdateConnectionLibrarySettings(ConnectionLibrary, message);
            return base.TransformMessage(message);
        }

        /// <summary>
        /// Fills account name and key from the connection library after the base parses the text,
        /// overriding the designer values.
        /// </summary>
        public override AzureUploadFileStepHandlerData TransformMessage(string message)
        {
            var data = base.TransformMessage(message);
            return UpdateConnectionLibrarySettings(ConnectionLibrary, data);
        }

        /// <summary>
        /// Does nothing when no library is selected; an unknown entry is logged as an error and the
        /// data is returned unchanged.
        /// </summary>
        private AzureUploadFileStepHandlerData UpdateConnectionLibrarySettings(IConnectionLibraryService connectionLibraryService, AzureUploadFileStepHandlerData value)
        {
            if (!string.IsNullOrEmpty(value.ConnectionLibrary))
            {
                var connection = connectionLibraryService.ConnectionRegistryItemGet(value.ConnectionLibrary);

                if (connection == null)
                {
                    LogService.LogEvent(LogSeverity.Error, "AzureUploadFileStepHandler.ConnectionLibraryDoesNotExist", value.ConnectionLibrary);
                    return value;
                }

                value.AzureAccountName = connection.GetParameter("AccountName")?.Value;
                value.AzureAccountAccessKey = SecurityServiceForDataSync.GetEncryptedString(connection.GetParameter("AccessKey")?.Value);
            }

            return value;
        }
    }
}
