/*
 * Downloads one object, or a wildcard-selected set of objects, from an S3 bucket to local files.
 * S3DownloadFileStepHandlerData holds the step settings and their designer layout; the handler
 * builds a client, checks that the bucket exists, and then takes one of two paths. A plain
 * FromFileName is treated as a single key and copied to ToFileName. A * or ? in either name
 * instead lists the bucket under Prefix, filters keys with Like, groups them with
 * IndexBlobsIntoFolders and writes them through RecursiveFileCopy under ToFileName's directory.
 * Both paths share the overwrite rule, an MD5-against-ETag check that skips unchanged files, and
 * the counters kept in Result.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Step settings edited in the designer. Recursive and Overwrite are stored as strings, and the
    /// handler converts them with BooleanHelper.GetBoolValue.
    /// </summary>
    public class S3DownloadFileStepHandlerData : IStepDataLayout
    {
        [Designer(ControlType = DesignerControlType.String, Description = "AWS Region", RequiredField = true)]
        public string AWSRegion { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "IAM Access Key ID", RequiredField = true)]
        public string AWSAccessKeyID { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "IAM Secret Access Key", RequiredField = true)]
        public string AWSSecretAccessKey { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "AWS S3 Bucket Name", RequiredField = true)]
        public string BucketName { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "AWS S3 Bucket Prefix Name", RequiredField = false)]
        public string Prefix { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "From Filename", RequiredField = true)]
        public string FromFileName { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "To Filename", RequiredField = true)]
        public string ToFileName { get; set; }

        [Designer(ControlType = DesignerControlType.Boolean, Description = "Include sub folders")]
        public string Recursive { get; set; }

        [Designer(ControlType = DesignerControlType.Boolean, Description = "Overwrite")]
        public string Overwrite { get; set; }


        /// <summary>
        /// A new step starts with the region and key fields preset to the double-brace strings
        /// below, Overwrite on and Recursive off.
        /// </summary>
        public S3DownloadFileStepHandlerData()
        {
            AWSRegion = "{{AWSRegion}}";
            AWSAccessKeyID = "{{IAMAccessKeyID}}";
            AWSSecretAccessKey = "{{IAMSecretAccessKey}}";
            Overwrite = BooleanHelper.GetBoolString(true);
            Recursive = BooleanHelper.GetBoolString(false);
        }

        /// <summary>
        /// Builds the editor in two groups. Credentials has one row of three Span3 controls.
        /// Configuration has the bucket and prefix row, a single row each for the source and
        /// destination names, and a row of two Span2 switches. Each control takes its current value
        /// from the matching property.
        /// </summary>
        public DynamicLayoutGroupList GetLayout(IDataService dataService, DynamicLayoutOptions options)
        {
            var authorizationControls = DynamicLayoutRow.FromControls(new DynamicLayoutControl("AWSRegion", AWSRegion)
            {
                Description = "AWS Region",
                Span = DesignerLayoutSpanEnum.Span3
            },
            new DynamicLayoutControl("AWSAccessKeyID", AWSAccessKeyID)
            {
                Description = "IAM Access Key ID",
                Span = DesignerLayoutSpanEnum.Span3
            },
            new DynamicLayoutControl("AWSSecretAccessKey", AWSSecretAccessKey)
            {
                Description = "IAM Secret Access Key",
                Span = DesignerLayoutSpanEnum.Span3
            });

            var containerControls = DynamicLayoutRow.FromControls(new DynamicLayoutControl("BucketName", BucketName)
            {
                Description = "AWS S3 Bucket Name",
                Span = DesignerLayoutSpanEnum.Span5
            },
            new DynamicLayoutControl("Prefix", Prefix)
            {
                Description = "AWS S3 Bucket Prefix Name",
                RequiredField = false,
                Span = DesignerLayoutSpanEnum.Span5
            });

            var sourceFile = DynamicLayoutRow.FromControls(new DynamicLayoutControl("FromFileName", FromFileName)
            {
                Description = "From Filename"
            });

            var destinationFile = DynamicLayoutRow.FromControls(new DynamicLayoutControl("ToFileName", ToFileName)
            {
                Description = "To Filename"
            });

            var optionControls = DynamicLayoutRow.FromControls(new DynamicLayoutControl("Recursive", Recursive)
            {
                Description = "Include sub folders",
                ControlType = DesignerControlType.Boolean,
                Span = DesignerLayoutSpanEnum.Span2
            },
            new DynamicLayoutControl("Overwrite", Overwrite)
            {
                Description = "Overwrite",
                ControlType = DesignerControlType.Boolean,
                Span = DesignerLayoutSpanEnum.Span2
            });

            return new DynamicLayoutGroupList(
                new DynamicLayoutGroup(authorizationControls)
                {
                    Title = "Credentials",
                    Description = "Download File(s) from AWS S3 Storage"
                },
                new DynamicLayoutGroup(containerControls, sourceFile, destinationFile, optionControls)
                {
                    Title = "Configuration",
                    Description = "Download File(s) from AWS S3 Storage"
                }
            );
        }
    }

    [Designer(DisplayName = "AWS S3 File Download", Description = "Download File(s) from AWS S3 Storage")]
    public class S3DownloadFileStepHandler : StepHandler<S3DownloadFileStepHandlerData>
    {
        /// <summary>
        /// Both Execute and RecursiveFileCopy add to these counters, and this instance is what
        /// Execute returns.
        /// </summary>
        private StepExecuteResult Result = StepExecuteResult.Success;

        public override StepExecuteResult Execute(S3DownloadFileStepHandlerData data)
        {
            var overwrite = BooleanHelper.GetBoolValue(data.Overwrite);
            var recursive = BooleanHelper.GetBoolValue(data.Recursive);

            // An empty access key ID selects the parameterless client, which resolves credentials
            // and region from the SDK's default sources. Otherwise the key pair is used together
            // with the region from GetRegion.
            using (IAmazonS3 client = string.IsNullOrEmpty(data.AWSAccessKeyID) ? (IAmazonS3)new AmazonS3Client() : new AmazonS3Client(data.AWSAccessKeyID, data.AWSSecretAccessKey, GetRegion(data.AWSRegion)))
            {
                // A missing bucket fails the step before any listing or download.
                if (!AmazonS3Util.DoesS3BucketExistV2(client, data.BucketName))
                {
                    throw new ArgumentException("AWS S3 Bucket does not exist.", nameof(data.BucketName));
                }

                // A * or ? in either name switches to batch mode. FromFileName becomes the key
                // pattern and only the directory part of ToFileName is used; for example,
                // ToFileName C:\dl\*.* makes C:\dl the destination root.
                if (IsWildCardMatch(data.ToFileName) || IsWildCardMatch(data.FromFileName))
                {
                    var blobs = GetContainerBlobs(client, data);

                    var folders = IndexBlobsIntoFolders(blobs);

                    // SourceRowCount is the number of matched objects, including any later skipped
                    // as unchanged or as outside the destination.
                    Result.SourceRowCount = blobs.Count;

                    RecursiveFileCopy(folders, data.FromFileName, Path.GetDirectoryName(data.ToFileName), client, data, overwrite, recursive);
                    return Result;
                }

                // In single-file mode FromFileName is the exact key. GetObject supplies the ETag,
                // LastModified and Key used below, and DownloadToFilePath then fetches the content
                // by that key.
                GetObjectResponse fileBlob = client.GetObject(new GetObjectRequest()
                {
                    BucketName = data.BucketName,
                    Key = data.FromFileName
                });

                Result.SourceRowCount = Result.SourceRowCount + 1;

                if (File.Exists(data.ToFileName))
                {
                    if (overwrite)
                    {
                        if (File.Exists(data.ToFileName))
                        {
                            // For a single-part upload, S3's ETag is the object's MD5, so an equal
                            // hash means the local file already matches and nothing is counted.
                            // Any other ETag, such as one from a multipart upload, never matches,
                            // so the file is replaced.
                            if (string.Equals(MD5Hash.HashValue(data.ToFileName), FormatETag(fileBlob.ETag), StringComparison.OrdinalIgnoreCase))
                            {
                                return Result;
                            }

                            // The old file is removed first, then the object is downloaded and
                            // stamped with its LastModified time so the local copy carries the S3
                            // time.
                            File.Delete(data.ToFileName);
                            client.DownloadToFilePath(data.BucketName, fileBlob.Key, data.ToFileName, null);
                            File.SetLastWriteTimeUtc(data.ToFileName, fileBlob.LastModified.GetValueOrDefault());
                            Result.UpdateCount = Result.UpdateCount + 1;
                            return Result;
                        }
                        client.DownloadToFilePath(data.BucketName, fileBlob.Key, data.ToFileName, null);
                        File.SetLastWriteTimeUtc(data.ToFileName, fileBlob.LastModified.GetValueOrDefault());
                        Result.UpdateCount = Result.UpdateCount + 1;
                        return Result;
                    }

                    // Without Overwrite, an existing destination fails the step rather than being
                    // kept.
                    throw new IOException($"File '{data.ToFileName}' already exists.");
                }

                // A newly written file counts as an add; a replaced one counts as an update.
                client.DownloadToFilePath(data.BucketName, fileBlob.Key, data.ToFileName, null);
                File.SetLastWriteTimeUtc(data.ToFileName, fileBlob.LastModified.GetValueOrDefault());
                Result.AddCount = Result.AddCount + 1;
            }

            return Result;
        }

        private void RecursiveFileCopy(Dictionary<string, BlobFolder> folders, string fromFileName, string basePath, IAmazonS3 client, S3DownloadFileStepHandlerData data, bool overwrite, bool recursive)
        {
            // An empty base path means the current directory.
            var baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);

            foreach (var key in folders.Keys)
            {
                // If the Directory is the same as the Source Directory - then Copy the Files, otherwise must be Recursive.
                if (Path.GetDirectoryName(GetS3Path(fromFileName)) == key || recursive)
                {
                    // Create Directory if it doesn't Exist.
                    var localPath = Path.Combine(basePath, key.Replace('/', Path.DirectorySeparatorChar));

                    // A key containing .. segments can resolve outside basePath; such folders and
                    // files are logged and skipped instead of written.
                    if (!IsWithinFolder(baseFullPath, localPath, true))
                    {
                        LogService.LogEvent(InstanceID, ProjectID, StepID, Library.Entities.LogSeverity.Error, "S3DownloadFileStepHandler.Download", $"Folder '{key}' is outside the destination folder.", null);
                        continue;
                    }

                    if (!Directory.Exists(localPath))
                    {
                        Directory.CreateDirectory(localPath);
                    }

                    foreach (var fileName in folders[key].Files)
                    {
                        var localFileName = Path.Combine(localPath, fileName.Name);

                        if (!IsWithinFolder(baseFullPath, localFileName, false))
                        {
                            LogService.LogEvent(InstanceID, ProjectID, StepID, Library.Entities.LogSeverity.Error, "S3DownloadFileStepHandler.Download", $"File '{fileName.Source.Key}' is outside the destination folder.", null);
                            continue;
                        }

                        LogService.LogEvent(InstanceID, ProjectID, StepID, Library.Entities.LogSeverity.Debug, "S3DownloadFileStepHandler.Download", fileName.Source.Key, null);

                        // This follows the same rule as single-file mode. With Overwrite on, an
                        // MD5 match skips the file and anything else replaces it and counts an
                        // update. Without Overwrite, the first existing file throws and stops the
                        // rest of the batch.
                        if (File.Exists(localFileName))
                        {
                            if (overwrite)
                            {
                                if (File.Exists(localFileName))
                                {
                                    if (string.Equals(MD5Hash.HashValue(localFileName), FormatETag(fileName.Source.ETag), StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }

                                    File.Delete(localFileName);
                                }

                                client.DownloadToFilePath(data.BucketName, fileName.Source.Key, localFileName, null);
                                File.SetLastWriteTimeUtc(localFileName, fileName.Source.LastModified.GetValueOrDefault());
                                Result.UpdateCount = Result.UpdateCount + 1;
                            }
                            else
                            {
                                throw new IOException($"File '{localFileName}' already exists.");
                            }
                        }
                        else
                        {
                            client.DownloadToFilePath(data.BucketName, fileName.Source.Key, localFileName, null);
                            File.SetLastWriteTimeUtc(localFileName, fileName.Source.LastModified.GetValueOrDefault());
                            Result.AddCount = Result.AddCount + 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares fully resolved paths case-insensitively. Appending the separator to the root
        /// stops a sibling sharing a prefix from passing: root C:\dl accepts C:\dl\a.txt but
        /// rejects C:\dlx\a.txt and C:\dl\..\x. allowSame lets a folder equal the root, while a
        /// file path equal to it is rejected.
        /// </summary>
        private static bool IsWithinFolder(string baseFullPath, string path, bool allowSame)
        {
            var fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var root = baseFullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            if (string.Equals(fullPath, root, StringComparison.OrdinalIgnoreCase))
            {
                return allowSame;
            }

            return fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lists the bucket under Prefix and keeps keys that match FromFileName, normalised by
        /// GetS3Path, as a wildcard pattern. The loop stops when a page comes back empty or is not
        /// truncated.
        /// </summary>
        private static IList<S3Object> GetContainerBlobs(IAmazonS3 client, S3DownloadFileStepHandlerData data)
        {
            var blobs = new List<S3Object>();

            var request = new ListObjectsV2Request() { BucketName = data.BucketName, Prefix = data.Prefix};

            do
            {
                var response = client.ListObjectsV2(request);

                if (response.S3Objects == null || response.S3Objects.Count == 0)
                {
                    break;
                }

                foreach (var entry in response.S3Objects)
                {
                    // Zero-size objects, such as keys that only mark a folder, are left out.
                    if (entry.Size != 0)
                    {
                        var path = entry.Key;

                        if (!string.IsNullOrEmpty(path))
                        {
                            if (Like(path, GetS3Path(data.FromFileName)))
                            {
                                blobs.Add(entry);
                            }
                        }
                    }
                }

                if (response.IsTruncated == false)
                {
                    break;
                }

                request.ContinuationToken = response.ContinuationToken;
            }
            while (true);

            return blobs;
        }

        /// <summary>
        /// Groups objects by the directory part of their key, keeping listing order within each
        /// folder. Objects at the top level share the empty key.
        /// </summary>
        private static Dictionary<string, BlobFolder> IndexBlobsIntoFolders(IList<S3Object> blobs)
        {
            var folders = new Dictionary<string, BlobFolder>();

            foreach (var blob in blobs)
            {
                var folderName = Path.GetDirectoryName(blob.Key);

                if (!folders.ContainsKey(folderName))
                {
                    folders.Add(folderName, new BlobFolder()
                    {
                        Name = folderName
                    });
                }

                folders[folderName].Files.Add(new BlobFolderFile()
                {
                    Name = Path.GetFileName(blob.Key),
                    Source = blob
                });
            }

            return folders;
        }

        private class BlobFolder
        {
            public string Name { get; set; }

            public IList<BlobFolderFile> Files { get; set; }

            public BlobFolder()
            {
                Files = new List<BlobFolderFile>();
            }
        }

        private class BlobFolderFile
        {
            public S3Object Source { get; set; }

            public string Name { get; set; }
        }

        private static string GetS3Path(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                if (filename.StartsWith(@"\", StringComparison.Ordinal))
                {
                    return GetS3Path(filename.Substring(1));
                }

                if (filename.StartsWith(@"/", StringComparison.Ordinal))
                {
                    return GetS3Path(filename.Substring(1));
                }

                filename = filename.Replace("\\", "/");
            }

            return filename;
        }

        private static bool IsWildCardMatch(string value)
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
        
        private static bool Like(string str, string wildcard)
        {
            var escaped = Regex.Escape(wildcard);
            return new Regex("^" + escaped.Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline).IsMatch(str);
        }

        /// <summary>
        /// Strips the double quotes S3 puts around ETag values, so the value can be compared with a
        /// bare hex hash.
        /// </summary>
        private string FormatETag(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.StartsWith("\"", StringComparison.Ordinal))
                {
                    return FormatETag(value.Substring(1));
                }

                if (value.EndsWith("\"", StringComparison.Ordinal))
                {
                    return FormatETag(value.Substring(0, value.Length -1));
                }
            }

            return value;
        }

        private class MD5Hash
        {
            /// <summary>
            /// Reads the whole file and returns its MD5 as lowercase hex, two digits per byte.
            /// </summary>
            public static string HashValue(string fileName)
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(fileName))
                    {
                        return GetFormattedResult(md5.ComputeHash(stream));
                    }
                }
            }

            private static string GetFormattedResult(byte[] data)
            {
                var sb = new StringBuilder();

                foreach (var b in data)
                {
                    sb.AppendFormat("{0:x2}", b);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Accepts the dash-free names listed below, ignoring case. Any other value, such as a
        /// system name like us-east-1, is passed to RegionEndpoint.GetBySystemName.
        /// </summary>
        private RegionEndpoint GetRegion(string regionName)
        {
            switch (regionName?.ToLower())
            {
                case "apnortheast1":
                    return RegionEndpoint.APNortheast1;
                case "apnortheast2":
                    return RegionEndpoint.APNortheast2;
                case "apnortheast3":
                    return RegionEndpoint.APNortheast3;
                case "apsoutheast1":
                    return RegionEndpoint.APSoutheast1;
                case "apsoutheast2":
                    return RegionEndpoint.APSoutheast2;
                case "apsouth1":
                    return RegionEndpoint.APSouth1;
                case "annorth1":
                    return RegionEndpoint.CNNorth1;
                case "cacentral1":
                    return RegionEndpoint.CACentral1;
                case "mesouth1":
                    return RegionEndpoint.MESouth1;
                case "eucentral1":
                    return RegionEndpoint.EUCentral1;
                case "eunorth1":
                    return RegionEndpoint.EUNorth1;
                case "euwest1":
                    return RegionEndpoint.EUWest1;
                case "euwest2":
                    return RegionEndpoint.EUWest2;
                case "euwest3":
                    return RegionEndpoint.EUWest3;
                case "saeast1":
                    return RegionEndpoint.SAEast1;
                case "useast1":
                    return RegionEndpoint.USEast1;
                case "useast2":
                    return RegionEndpoint.USEast2;
                case "usgovcloudwest1":
                    return RegionEndpoint.USGovCloudWest1;
                case "usgovcloudeast1":
                    return RegionEndpoint.USGovCloudEast1;
                case "uswest1":
                    return RegionEndpoint.USWest1;
                case "uswest2":
                    return RegionEndpoint.USWest2;

                default:
                    return RegionEndpoint.GetBySystemName(regionName);
            }
        }
    }
}
