/*
 * Uploads one local file, or every file matching a wildcard pattern, to an S3 bucket. New objects
 * are added, and changed ones are replaced only when Overwrite is set. Execute builds the client
 * and checks the bucket, then either handles a single key itself or hands the pattern to
 * RecursiveFileCopy, which walks subdirectories when Recursive is set. Both paths decide per file
 * from the object's metadata: a NotFound error means add, and an ETag that differs from the file's
 * MD5 means update. Counts accumulate on the shared Result field.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.S3.Util;
using Belverel.Console.Library;
using Utility = Belverel.DataSync.Utility;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace Belverel.Console.Handlers
{
    [Designer(DisplayName = "AWS S3 File Upload", Description = "Upload File(s) to AWS S3 Storage")]
    public class S3UploadFileStepHandler : StepHandler<S3UploadFileStepHandlerData>
    {
        /// <summary>
        /// Kept as a field so that RecursiveFileCopy, called from Execute and from itself, adds to
        /// the same SourceRowCount, AddCount and UpdateCount that Execute returns; it starts from
        /// StepExecuteResult.Success.
        /// </summary>
        StepExecuteResult Result = StepExecuteResult.Success;

        public override StepExecuteResult Execute(S3UploadFileStepHandlerData data)
        {
            // Overwrite only matters when an object already exists with different content;
            // Recursive only matters in pattern mode.
            var overwrite = BooleanHelper.GetBoolValue(data.Overwrite);
            var recursive = BooleanHelper.GetBoolValue(data.Recursive);

            // With no access key, the parameterless client is used, leaving credentials and region
            // to the AWS SDK's default lookup; with a key, the secret and the region from
            // GetRegion are used as given.
            using (IAmazonS3 client = string.IsNullOrEmpty(data.AWSAccessKeyID)
                ? new AmazonS3Client()
                : new AmazonS3Client(data.AWSAccessKeyID, data.AWSSecretAccessKey, GetRegion(data.AWSRegion)))
            {
                // The bucket check comes first, so a missing bucket fails the step with an
                // ArgumentException before any file is read or uploaded.
                if (!AmazonS3Util.DoesS3BucketExistV2(client, data.BucketName))
                {
                    throw new ArgumentException("AWS S3 Bucket does not exist.", nameof(data.BucketName));
                }

                // A * or ? in either name switches to pattern mode. The pattern is taken from the
                // file-name part of FromFileName, and ToFileName contributes only its directory,
                // which goes in front of each key.
                if (IsWildCardMatch(data.ToFileName) || IsWildCardMatch(data.FromFileName))
                {
                    var directoryName = Path.GetDirectoryName(data.FromFileName);
                    // When FromFileName has no directory, e.g. *.csv, the current directory is
                    // used; basePath is made absolute so its length can be cut from each matched
                    // file's full path.
                    var basePath = Path.GetFullPath(string.IsNullOrEmpty(directoryName) ? "." : directoryName);
                    RecursiveFileCopy(Path.Combine(basePath, Path.GetFileName(data.FromFileName)), basePath, Path.GetDirectoryName(data.ToFileName), client, data.BucketName, data.Prefix, overwrite, recursive);
                    return Result;
                }

                // Single-file mode counts exactly one source row, whether or not an upload
                // follows.
                Result.SourceRowCount++;

                var filename = data.ToFileName;

                // Without a Prefix the key is ToFileName unchanged; with one, the prefix is joined
                // in front and a leading slash is removed.
                if (!string.IsNullOrEmpty(data.Prefix))
                {
                    filename = Utility.StripStartSlash(Utility.CombineWebPath(data.Prefix, Utility.EnsureWebPath(data.ToFileName)));
                }

                try
                {
                    // GetObjectMetadata fetches only the object's headers; when the key is absent
                    // it throws an AmazonS3Exception with NotFound, which is how a new object is
                    // told apart from an existing one.
                    var response = client.GetObjectMetadata(new GetObjectMetadataRequest() { BucketName = data.BucketName, Key = filename });

                    // The stored ETag, with its quotes stripped, is compared to the local file's
                    // lowercase hex MD5; equal values mean the object counts as unchanged and
                    // nothing is uploaded.
                    if (FormatETag(response.ETag) != MD5Hash.HashValue(data.FromFileName))
                    {
                        // A changed object without Overwrite is left as it is, and no counter
                        // moves.
                        if (overwrite)
                        {
                            LogInformationMessage("S3UploadFileStepHandler.Upload", data.FromFileName);

                            client.UploadObjectFromFilePath(data.BucketName, filename, data.FromFileName, null);

                            Result.UpdateCount++;
                        }
                    }
                }
                catch (AmazonS3Exception e)
                {
                    // Only a missing key leads to an upload, counted in AddCount; any other
                    // AmazonS3Exception is caught here and ends without an upload or a count.
                    if (e.StatusCode == HttpStatusCode.NotFound)
                    {
                        LogInformationMessage("S3UploadFileStepHandler.Upload", data.FromFileName);

                        client.UploadObjectFromFilePath(data.BucketName, filename, data.FromFileName, null);

                        Result.AddCount++;
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Uploads every file in the pattern's directory whose name matches the pattern's file-name
        /// part, then, when recursive, repeats the same pattern in each subdirectory. basePath
        /// stays fixed across calls, so each key keeps the file's path below the starting
        /// directory.
        /// </summary>
        private void RecursiveFileCopy(string fromFileName, string basePath, string targetBasePath, IAmazonS3 client, string bucketName, string prefix, bool overwrite, bool recursive)
        {
            var dirInfo = new DirectoryInfo(Path.GetDirectoryName(fromFileName));
            var files = dirInfo.GetFiles(Path.GetFileName(fromFileName));

            if (files.Length > 0)
            {
                foreach (var file in files)
                {
                    Result.SourceRowCount++;

                    // Example: basePath C:\data and file C:\data\sub\a.csv leave \sub\a.csv, which
                    // GetS3Path turns into sub/a.csv.
                    var filename = GetS3Path(file.FullName.Substring(basePath.Length));

                    // The target directory from ToFileName goes in front first, then the prefix in
                    // front of that, so the final key reads prefix, target directory, relative
                    // path.
                    if (!string.IsNullOrEmpty(targetBasePath))
                    {
                        filename = Utility.StripStartSlash(Utility.CombineWebPath(Utility.EnsureWebPath(targetBasePath), filename));
                    }

                    if (!string.IsNullOrEmpty(prefix))
                    {
                        filename = Utility.StripStartSlash(Utility.CombineWebPath(prefix, Utility.EnsureWebPath(filename)));
                    }

                    try
                    {
                        // Same existence, ETag and Overwrite rules as the single-file branch of
                        // Execute, applied to each matched file.
                        var response = client.GetObjectMetadata(new GetObjectMetadataRequest() { BucketName = bucketName, Key = filename });

                        if (FormatETag(response.ETag) != MD5Hash.HashValue(file.FullName))
                        {
                            if (overwrite)
                            {
                                LogInformationMessage("S3UploadFileStepHandler.Upload", file.FullName);

                                client.UploadObjectFromFilePath(bucketName, filename, file.FullName, null);

                                Result.UpdateCount++;
                            }
                        }
                    } catch(AmazonS3Exception e)
                    {
                        if (e.StatusCode == HttpStatusCode.NotFound)
                        {
                            LogInformationMessage("S3UploadFileStepHandler.Upload", file.FullName);

                            client.UploadObjectFromFilePath(bucketName, filename, file.FullName, null);

                            Result.AddCount++;
                        }
                    }
                }
            }

            // Subdirectories are walked even when this directory had no matches; GetDirectories
            // returns only direct children, and deeper levels come from the recursive call.
            if (recursive)
            {
                foreach (var directory in dirInfo.GetDirectories())
                {
                    RecursiveFileCopy(Path.Combine(directory.FullName, Path.GetFileName(fromFileName)), basePath, targetBasePath, client, bucketName, prefix, overwrite, recursive);
                }
            }
        }

        /// <summary>
        /// Strips every leading backslash or slash, one per call, then turns the remaining
        /// backslashes into forward slashes, so \sub\a.csv becomes sub/a.csv; null or empty input
        /// is returned as is.
        /// </summary>
        private static string GetS3Path(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                if(filename.StartsWith(@"\", StringComparison.Ordinal))
                {
                    return GetS3Path(filename.Substring(1));
                }

                if (filename.StartsWith(@"/", StringComparison.Ordinal))
                {
                    return GetS3Path(filename.Substring(1));
                }

                filename = filename.Replace(@"\", @"/");
            }

            return filename;
        }

        /// <summary>
        /// True when the value holds * or ?, the characters that GetFiles treats as wildcards; null
        /// or empty input gives false.
        /// </summary>
        private static bool IsWildCardMatch(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Contains(@"*"))
                {
                    return true;
                }

                if (value.Contains(@"?"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Leading double quotes are removed one per call first, then trailing ones, so a value
        /// wrapped in quotes, such as "abc", becomes abc; null or empty input is returned as is.
        /// </summary>
        private string FormatETag(string value)
        {
            if(!string.IsNullOrEmpty(value))
            {
                // Fix AWS ETAG Format
                if (value.StartsWith("\"", StringComparison.Ordinal))
                {
                    return FormatETag(value.Substring(1));
                }
                else if (value.EndsWith("\"", StringComparison.Ordinal))
                {
                    return FormatETag(value.Substring(0, value.Length - 1));
                }
            }

            return value;
        }

        /// <summary>
        /// Compact names such as useast1 or EUWest2 are lowercased and map straight to an endpoint;
        /// anything else, such as us-east-1, is passed unchanged to RegionEndpoint.GetBySystemName.
        /// </summary>
        private RegionEndpoint GetRegion(string regionName)
        {
            switch (regionName?.ToLower())
            {
                case "apnortheast1": return RegionEndpoint.APNortheast1;
                case "apnortheast2": return RegionEndpoint.APNortheast2;
                case "apnortheast3": return RegionEndpoint.APNortheast3;
                case "apsoutheast1": return RegionEndpoint.APSoutheast1;
                case "apsoutheast2": return RegionEndpoint.APSoutheast2;
                case "apsouth1": return RegionEndpoint.APSouth1;
                case "annorth1": return RegionEndpoint.CNNorth1;
                case "cacentral1": return RegionEndpoint.CACentral1;
                case "mesouth1": return RegionEndpoint.MESouth1;
                case "eucentral1": return RegionEndpoint.EUCentral1;
                case "eunorth1": return RegionEndpoint.EUNorth1;
                case "euwest1": return RegionEndpoint.EUWest1;
                case "euwest2": return RegionEndpoint.EUWest2;
                case "euwest3": return RegionEndpoint.EUWest3;
                case "saeast1": return RegionEndpoint.SAEast1;
                case "useast1": return RegionEndpoint.USEast1;
                case "useast2": return RegionEndpoint.USEast2;
                case "usgovcloudwest1": return RegionEndpoint.USGovCloudWest1;
                case "usgovcloudeast1": return RegionEndpoint.USGovCloudEast1;
                case "uswest1": return RegionEndpoint.USWest1;
                case "uswest2": return RegionEndpoint.USWest2;
            }
            return RegionEndpoint.GetBySystemName(regionName); ;
        }

        /// <summary>
        /// Hashes a whole file with MD5 and renders the 16-byte digest as 32 lowercase hex
        /// characters, the form that Execute and RecursiveFileCopy compare against the ETag.
        /// </summary>
        class MD5Hash
        {
            public static string HashValue(string fileName)
            {
                using (var md5 = MD5.Create())
                {
                    using (var fs = File.OpenRead(fileName))
                    {
                        return GetFormattedResult(md5.ComputeHash(fs));
                    }
                }
            }

            private static string GetFormattedResult(byte[] data)
            {
                var sBuilder = new System.Text.StringBuilder();

                foreach (var b in data)
                {
                    // x2 writes two lowercase hex digits per byte with a leading zero, so byte 10
                    // becomes 0a.
                    sBuilder.Append(b.ToString("x2"));
                }

                return sBuilder.ToString();
            }
        }
    }
}
