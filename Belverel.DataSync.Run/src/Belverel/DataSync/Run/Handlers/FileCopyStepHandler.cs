/*
 * Copies files for a sync step, either one file or every file matching a wildcard pattern,
 * optionally down through subdirectories. Execute expands both configured paths through the
 * execution context's tokeniser, then either copies the single file itself or hands off to
 * RecursiveFileCopy, which adds to a count shared by reference across all recursive calls. The
 * step returns Success whether or not anything was copied, after logging the final count.
 */
using System.IO;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Handlers
{
    public class FileCopyStepHandler : Handler
    {
        /// <summary>
        /// Passed as the overwrite flag to every File.Copy call, so with false an existing target
        /// file makes the copy throw.
        /// </summary>
        [HandlerProperty]
        public bool Overwrite { get; set; } = true;

        public FileCopyStepHandler()
        {
        }

        [HandlerProperty]
        public string FromFileName { get; set; }

        [HandlerProperty]
        public string ToFileName { get; set; }

        [HandlerProperty]
        public bool Recursive { get; set; }

        public override StepHandlerControl GetConfigurationUI()
        {
            return new FileCopyStepControl(this);
        }

        public override StepExecuteResult Execute()
        {
            var fromFileName = ExecutionContext.Tokeniser.Expand(FromFileName);
            var toFileName = ExecutionContext.Tokeniser.Expand(ToFileName);
            var count = 0;
            // A '*' or '?' in either path selects the pattern copy; otherwise a missing source is
            // skipped silently and the count stays 0.
            if (IsWildCardMatch(fromFileName) || IsWildCardMatch(toFileName))
                RecursiveFileCopy(fromFileName, toFileName, Overwrite, Recursive, ref count);
            else if (File.Exists(fromFileName))
            {
                // The target folder is created first because File.Copy does not create it; a bare
                // file name has no folder part and is copied into the working directory.
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(toFileName)) && !Directory.Exists(Path.GetDirectoryName(toFileName)))
                    Directory.CreateDirectory(Path.GetDirectoryName(toFileName));
                File.Copy(fromFileName, toFileName, Overwrite);

                count++;
            }

            ExecutionContext.LogEvent(LogSeverity.Information, "FileSystem Copy", $"Files Copied: {count}", null);
            return StepExecuteResult.Success;
        }

        /// <summary>
        /// Matched files keep their own names, so only the folder of toFileName is used, and that
        /// folder is created only when at least one file matched. Example: from C:\in\*.csv to
        /// D:\out\x.csv copies C:\in\a.csv to D:\out\a.csv, and with recursion C:\in\sub is then
        /// visited with C:\in\sub\*.csv and D:\out\sub\x.csv.
        /// </summary>
        private static void RecursiveFileCopy(string fromFileName, string toFileName, bool overwrite, bool recursive, ref int count)
        {
            var fromDirectoryName = Path.GetDirectoryName(fromFileName);
            // An empty folder part means a bare pattern, which is resolved against the current
            // directory.
            var fromDirectory = new DirectoryInfo(string.IsNullOrEmpty(fromDirectoryName) ? "." : fromDirectoryName);
            var toDirectoryName = Path.GetDirectoryName(toFileName);
            var toDirectory = new DirectoryInfo(string.IsNullOrEmpty(toDirectoryName) ? "." : toDirectoryName);

            var fromFiles = fromDirectory.GetFiles(Path.GetFileName(fromFileName));
            if (fromFiles.Length > 0)
            {
                if (!Directory.Exists(toDirectory.FullName))
                    Directory.CreateDirectory(toDirectory.FullName);

                foreach (var fromFile in fromFiles)
                {
                    File.Copy(fromFile.FullName, Path.Combine(toDirectory.FullName, fromFile.Name), overwrite);
                    count++;
                }
            }

            // Without recursion only the top folder is searched; with it every subfolder is walked
            // depth first, with its name mirrored under the target folder.
            if (!recursive) return;

            var fromDirectories = fromDirectory.GetDirectories();
            foreach (var from in fromDirectories)
            {
                var toDirectoryRecursive = toDirectory;
                RecursiveFileCopy(Path.Combine(from.FullName, Path.GetFileName(fromFileName)), Path.Combine(Path.Combine(toDirectoryRecursive.FullName, from.Name), Path.GetFileName(toFileName)), overwrite, recursive, ref count);
            }
        }

        /// <summary>
        /// Null or empty paths count as plain names, not patterns.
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
