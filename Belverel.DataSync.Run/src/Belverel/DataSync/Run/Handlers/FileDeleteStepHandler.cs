/*
 * Deletes one file, or every file matching a wildcard in a single folder, after expanding the
 * configured name through the tokeniser, and logs how many were removed. A missing file is not an
 * error: the step still returns Success with a count of 0.
 */
using System.IO;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Handlers
{
    public class FileDeleteStepHandler : Handler
    {
        public FileDeleteStepHandler()
        {
        }

        [HandlerProperty]
        public string FileName { get; set; }

        public override StepHandlerControl GetConfigurationUI()
        {
            return new FileDeleteControl(this);
        }

        public override StepExecuteResult Execute()
        {
            var deleteCount = 0;
            var targetFileName = ExecutionContext.Tokeniser.Expand(FileName);

            if (IsWildCardMatch(targetFileName))
            {
                // Only the named folder is searched; subfolders are not visited.
                var directory = new DirectoryInfo(Path.GetDirectoryName(targetFileName));
                var files = directory.GetFiles(Path.GetFileName(targetFileName));
                foreach (var file in files)
                {
                    // Attributes are reset to Normal first so that read-only files can be deleted
                    // too.
                    File.SetAttributes(file.FullName, FileAttributes.Normal);
                    File.Delete(file.FullName);
                    deleteCount++;
                }
            }
            else if (File.Exists(targetFileName))
            {
                File.SetAttributes(targetFileName, FileAttributes.Normal);
                File.Delete(targetFileName);
                deleteCount++;
            }

            ExecutionContext.LogEvent(LogSeverity.Information, "FileSystem Delete", $"Files Deleted: {deleteCount}", null);

            return StepExecuteResult.Success;
        }

        /// <summary>
        /// Null or empty names are treated as plain names, which File.Exists then reports as
        /// absent.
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
    }
}
