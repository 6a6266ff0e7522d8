/*
 * Downloads a single blob, or a set of blobs chosen by wildcard, from an Azure Blob Storage
 * container to local files as a configurable step. Execute builds a client from the account
 * settings and then takes one of two paths. It either looks up one exact blob name, or it lists
 * the whole container, filters the names with a case-insensitive wildcard, groups them by folder
 * and copies each folder under the local target directory. Existing local files are replaced
 * through a temporary file when Overwrite is set, and otherwise cause an IOException. Both
 * TransformMessage overloads overwrite the account name and key from the selected connection
 * library entry before the data is used or serialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Azure.Core;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Step settings edited in the designer; the three boolean options are kept as strings and
    /// turned into bool values with BooleanHelper.GetBoolValue when the step runs.
    /// </summary>
    public class AzureDownloadFileStepHandlerData
    {
        [Designer(ControlType = DesignerControlType.DropDownList, Description = "Connection Library", ListValuesDataSource = typeof (AzureLibraryTypeListItems), ListValuesDataSourceAutoPostBack = true, CssClass = "connectionLibrary")]
        public string ConnectionLibrary { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "Azure Account Name", RequiredField = true)]
        public string AzureAccountName { get; set; }

        [Designer(ControlType = DesignerControlType.Password, Description = "Azure Account Access Key", RequiredField = true)]
        public string AzureAccountAccessKey { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "Azure Container Name", RequiredField = true)]
        public string AzureContainerName { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "From Filename", RequiredField = true)]
        public string FromFileName { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "To Filename", RequiredField = true)]
        public string ToFileName { get; set; }

        [Designer(ControlType = DesignerControlType.Bool, Description = "Include sub folders")]
        public string Recursive { get; set; }

        [Designer(ControlType = DesignerControlType.Bool, Description = "Overwrite")]
        public string Overwrite { get; set; }

        [Designer(ControlType = DesignerControlType.Bool, Description = "Check File Exists")]
        public string CheckFileExists { get; set; }

        /// <summary>
        /// Defaults: an existing local file is replaced, sub folders are skipped and a missing
        /// source blob is not treated as an error.
        /// </summary>
        public AzureDownloadFileStepHandlerData()
        {
            Overwrite = BooleanHelper.GetBoolString(true);
            Recursive = BooleanHelper.GetBoolString(false);
            CheckFileExists = BooleanHelper.GetBoolString(false);
        }
    }

    /// <summary>
    /// Drop-down source for the Connection Library field; the first entry has an empty value, which
    /// UpdateConnectionLibrarySettings treats as no library selected.
    /// </summary>
    public class AzureLibraryTypeListItems : DesignerListCollection
    {
        public AzureLibraryTypeListItems(IDataService dataService)
        {
            Add(new DesignerListItem {Value = "", Text = "[NotSet]"});

            foreach (var item in dataService.RegistryListGet())
            {
                // Only registry entries whose DataType is exactly one of these two
                // assembly-qualified reader types are offered; the comparison is ordinal and
                // case-sensitive.
                if (item.DataType == "Belverel.DataSync.Providers.Azure.AzureBlobDataSourceReader, Belverel.DataSync.Providers.Azure"
                    || item.DataType == "Belverel.DataSync.Providers.Azure.AzureTableDataSourceReader, Belverel.DataSync.Providers.Azure")
                {
                    Add(new DesignerListItem {Value = item.Key, Text = item.Key});
                }
            }
        }
    }

    [Designer(DisplayName = "Azure File Download", Description = "Download File(s) from Azure Blob Storage")]
    public class AzureDownloadFileStepHandler : StepHandler<AzureDownloadFileStepHandlerData>
    {
        /// <summary>
        /// Runs the download; without a wildcard, a blob that is not found and CheckFileExists off
        /// result in no file written and a Success result.
        /// </summary>
        public override StepExecuteResult Execute(AzureDownloadFileStepHandlerData data)
        {
            var overwrite = BooleanHelper.GetBoolValue(data.Overwrite);
            var recursive = BooleanHelper.GetBoolValue(data.Recursive);

            // the AzureBlobServiceUrl setting (e.g. a local emulator) replaces the public blob host; the account follows as path
            var blobServiceClient = new BlobServiceClient(new Uri(string.IsNullOrEmpty(Settings.GetSetting<string>("AzureBlobServiceUrl")) ? "https://" + data.AzureAccountName + ".blob.core.windows.net" : Settings.GetSetting<string>("AzureBlobServiceUrl").TrimEnd('/') + "/" + data.AzureAccountName), new StorageSharedKeyCredential(data.AzureAccountName, data.AzureAccountAccessKey));
            // Azure container names must be lower case, so a mixed-case name from the designer is
            // lowered before use.
            var containerName = data.AzureContainerName.ToLower();

            var blobContainerClient = blobServiceClient.GetBlobContainerClient(containerName);
            // A container that does not exist is created empty, so a wrong name ends with no
            // matching blobs rather than an error from the service.
            blobContainerClient.CreateIfNotExists();

            // A wildcard in the target name also selects this path, even when the source name has
            // none.
            if (IsWildCardMatch(data.ToFileName) || IsWildCardMatch(data.FromFileName))
            {
                // We have wildcard we need to iterate there might be sub folders.
                var folders = IndexBlobsIntoFolders(GetContainerBlobs(blobContainerClient, data.FromFileName));

                // Only the directory part of ToFileName is used as the local root, e.g.
                // "C:\in\*.csv" gives "C:\in", and each blob folder is recreated below it.
                RecursiveFileCopy(folders, data.FromFileName, Path.GetDirectoryName(data.ToFileName), blobContainerClient, overwrite, recursive);
            }
            else
            {
                // Without wildcards the pattern matches only names equal to the source path,
                // ignoring case, so the list holds at most the candidates for this one blob.
                var blobItemList = GetContainerBlobs(blobContainerClient, data.FromFileName);

                var findBlob = blobItemList.FirstOrDefault(f => f.Equals(GetAzurePath(data.FromFileName), StringComparison.OrdinalIgnoreCase));

                // With CheckFileExists set, a missing blob fails the step by exception; without it
                // the step quietly succeeds.
                if (BooleanHelper.GetBoolValue(data.CheckFileExists) && findBlob == null)
                    throw new FileNotFoundException(data.FromFileName);

                if (File.Exists(data.ToFileName) && findBlob != null)
                {
                    if (overwrite)
                    {
                        // This is to workaround issues with trying to overwrite a file when we don't know about it.

                        var tempFileName = data.ToFileName + ".tmp";

                        // The blob is first downloaded to "<target>.tmp" and the existing file is
                        // deleted only afterwards, so a failed download leaves the old local file
                        // untouched.
                        try
                        {
                            var blobClient = blobContainerClient.GetBlobClient(findBlob);
                            blobClient.DownloadTo(tempFileName);

                            if (File.Exists(data.ToFileName))
                                File.Delete(data.ToFileName);

                            File.Move(tempFileName, data.ToFileName);

                            // The local file takes the blob's last-modified time as its write
                            // time.
                            File.SetLastWriteTimeUtc(data.ToFileName, blobClient.GetProperties().Value.LastModified.UtcDateTime);
                        }
                        finally
                        {
                            // Removes a leftover temporary file when the download or the move
                            // threw before the rename.
                            if (File.Exists(tempFileName))
                                File.Delete(tempFileName);
                        }
                    }
                    else
                    {
                        throw new IOException(string.Format("File '{0}' already exists.", data.ToFileName));
                    }
                }
                else if (findBlob != null)
                {
                    // No local file yet, so the blob is written straight to the target path.
                    var blobClient = blobContainerClient.GetBlobClient(findBlob);
                    blobClient.DownloadTo(data.ToFileName);
                }
            }

            return StepExecuteResult.Success;
        }

        /// <summary>
        /// Copies grouped blobs below basePath; a folder is taken when it equals the directory of
        /// the source pattern or when recursive is set, and then every file in it is copied.
        /// </summary>
        private void RecursiveFileCopy(Dictionary<string, BlobFolder> folders, string fromFileName, string basePath, BlobContainerClient container, bool overwrite, bool recursive)
        {
            foreach (var folder in folders.Keys)
            {
                if (Path.GetDirectoryName(GetAzurePath(fromFileName)) == folder || recursive)
                {
                    // Blob folder separators become backslashes, so "reports/q1" lands in
                    // basePath\reports\q1, and the directory is created when missing.
                    var dest = Path.Combine(basePath, folder.Replace("/", "\\"));
                    
                    if (!Directory.Exists(dest))
                        Directory.CreateDirectory(dest);

                    // Step 1 Copy The Files in the Root Folder
                    foreach (var file in folders[folder].Files)
                    {
                        var destfile = Path.Combine(dest, file.Name);

                        LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Info, "AzureDownloadFileStepHandler.Download", file.SourceName, null);

                        // Same temp-file replacement as the single-file path; after a successful
                        // replacement the loop continues so the plain download below is skipped.
                        if (File.Exists(destfile))
                        {
                            if (overwrite)
                            {
                                // This is to workaround issues with trying to overwrite a file when we don't know about it.

                                var tempFileName = destfile + ".tmp";

                                try
                                {
                                    var blobClient = container.GetBlobClient(file.SourceName);
                                    blobClient.DownloadTo(tempFileName);

                                    if (File.Exists(destfile))
                                        File.Delete(destfile);

                                    File.Move(tempFileName, destfile);

                                    File.SetLastWriteTimeUtc(destfile, blobClient.GetProperties().Value.LastModified.UtcDateTime);
                                }
                                finally
                                {
                                    if (File.Exists(tempFileName)) 
                                        File.Delete(tempFileName);
                                }
                                continue;
                            }

                            // An existing file with Overwrite off stops the whole copy, so files
                            // processed earlier stay downloaded.
                            throw new IOException(string.Format("File '{0}' already exists.", destfile));
                        }

                        // New files are downloaded directly and stamped with the blob's
                        // last-modified time.
                        var blob = container.GetBlobClient(file.SourceName);
                        blob.DownloadTo(destfile);

                        File.SetLastWriteTimeUtc(destfile, blob.GetProperties().Value.LastModified.UtcDateTime);
                    }
                }
            }
        }

        /// <summary>
        /// Lists every blob in the container and returns the normalized names that match the
        /// normalized pattern; the result is in listing order and may be empty.
        /// </summary>
        private static IList<string> GetContainerBlobs(BlobContainerClient container, string pattern)
        {
            var result = new List<string>();

            var blobList = container.GetBlobs(BlobTraits.Metadata);

            foreach (var item in blobList)
            {
                if (item == null)
                    continue;

                // Names are normalized before matching, so a leading slash or container-name
                // segment does not stop a match.
                var name = FixAzurePath(item.Name, container.Name);

                if (!string.IsNullOrEmpty(name))
                {
                    if (Like(name, GetAzurePath(pattern)))
                        result.Add(name);
                }
            }

            return result;
        }

        /// <summary>
        /// One folder of blobs; Files starts empty and is filled by IndexBlobsIntoFolders.
        /// </summary>
        private class BlobFolder
        {
            public string Name { get; set; }
            public IList<BlobFolderFile> Files { get; set; }

            public BlobFolder()
            {
                Files = new List<BlobFolderFile>();
            }
        }

        /// <summary>
        /// SourceName is the full blob name used to fetch it; Name is only its last segment, used
        /// as the local file name.
        /// </summary>
        private class BlobFolderFile
        {
            public string SourceName { get; set; }
            public string Name { get; set; }
        }
        
        /// <summary>
        /// Groups blob names by their directory part, e.g. "reports/q1/a.csv" and
        /// "reports/q1/b.csv" share one entry; a name without a folder falls under the empty-string
        /// key.
        /// </summary>
        private static Dictionary<string, BlobFolder> IndexBlobsIntoFolders(IList<string> blobs)
        {
            var result = new Dictionary<string, BlobFolder>();

            foreach (var blob in blobs)
            {
                var folder = Path.GetDirectoryName(blob);

                if (!result.ContainsKey(folder))
                {
                    result.Add(folder, new BlobFolder {Name = folder});
                }

                result[folder].Files.Add(new BlobFolderFile {Name = Path.GetFileName(blob), SourceName = blob});
            }

            return result;
        }

        /// <summary>
        /// True when the value contains "*" or "?"; null or empty values count as no wildcard.
        /// </summary>
        private static bool IsWildCardMatch(string value)
        {
            if(!string.IsNullOrEmpty(value))
            {
                if (value.Contains("*"))
                    return true;

                if (value.Contains("?"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Strips every leading slash or backslash and turns the remaining backslashes into
        /// slashes, e.g. "\dir\a.txt" becomes "dir/a.txt"; null or empty is returned unchanged.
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
        /// Like GetAzurePath, but also removes one leading container-name segment: "data/x/y.csv"
        /// in container "data" becomes "/x/y.csv", and the next recursion strips the slash to give
        /// "x/y.csv".
        /// </summary>
        private static string FixAzurePath(string filename, string containerName)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                if (filename.StartsWith(@"\", StringComparison.Ordinal))
                    return FixAzurePath(filename.Substring(1), containerName);

                if (filename.StartsWith(@"/", StringComparison.Ordinal))
                    return FixAzurePath(filename.Substring(1), containerName);

                // This is an ordinal path-segment test. A blob named "database.csv" in
                // container "data" keeps its name.
                if (filename.StartsWith(containerName + "/", StringComparison.Ordinal) || filename.StartsWith(containerName + @"\", StringComparison.Ordinal))
                    return FixAzurePath(filename.Substring(containerName.Length), containerName);

                filename = filename.Replace(@"\", @"/");
            }

            return filename;
        }

        /// <summary>
        /// Mirror of GetAzurePath for local paths: strips leading separators and turns slashes into
        /// backslashes.
        /// </summary>
        private static string GetLocalPath(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                if (filename.StartsWith(@"\", StringComparison.Ordinal))
                    return GetLocalPath(filename.Substring(1));

                if (filename.StartsWith(@"/", StringComparison.Ordinal))
                    return GetLocalPath(filename.Substring(1));

                filename = filename.Replace(@"/", @"\");
            }

            return filename;
        }

        /// <summary>
        /// Applies the connection library values before the base serializes the data, so the stored
        /// text carries the library's account name and key.
        /// </summary>
        public override string TransformMessage(AzureDownloadFileStepHandlerData message)
        {
            message = UpdateConnectionLibrarySettings(ConnectionLibrary, message);
            return base.TransformMessage(message);
        }

        /// <summary>
        /// Applies the connection library values after the base parses the text, so values from the
        /// library win over those typed in the designer.
        /// </summary>
        public override AzureDownloadFileStepHandlerData TransformMessage(string message)
        {
            var data = base.TransformMessage(message);
            return UpdateConnectionLibrarySettings(ConnectionLibrary, data);
        }

        /// <summary>
        /// Replaces account name and key from the named registry entry; an unknown entry is logged
        /// and the data is returned unchanged, and a missing parameter yields null.
        /// </summary>
        private AzureDownloadFileStepHandlerData UpdateConnectionLibrarySettings(IConnectionLibraryService connectionLibraryService, AzureDownloadFileStepHandlerData value)
        {
            if (!string.IsNullOrEmpty(value.ConnectionLibrary))
            {
                var connection = connectionLibraryService.ConnectionRegistryItemGet(value.ConnectionLibrary);

                if (connection == null)
                {
                    LogService.LogEvent(LogSeverity.Error, "AzureDownloadFileStepHandler.ConnectionLibraryDoesNotExist", value.ConnectionLibrary);
                    return value;
                }

                value.AzureAccountName = connection.GetParameter("AccountName")?.Value;
                // The access key is the AccessKey parameter passed through
                // SecurityServiceForDataSync.GetEncryptedString.
                value.AzureAccountAccessKey = SecurityServiceForDataSync.GetEncryptedString(connection.GetParameter("AccessKey")?.Value);
            }

            return value;
        }

        private static bool Like(string str, string wildcard)
        {
            return new Regex(string.Format("^{0}$", Regex.Escape(wildcard).Replace("\\*", ".*").Replace("\\?", ".")), RegexOptions.IgnoreCase | RegexOptions.Singleline).IsMatch(str);
        }
    }
}
