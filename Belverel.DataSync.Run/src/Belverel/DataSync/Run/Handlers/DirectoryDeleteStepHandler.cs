/*
 * Deletes a directory tree named by a token-expanded path, first resetting attributes so that
 * read-only entries can be removed. A path that doesn't exist still counts as success.
 */
using System.IO;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.UI.Controls;

namespace Belverel.DataSync.Run.Handlers
{
    public class DirectoryDeleteStepHandler : Handler
    {
        public DirectoryDeleteStepHandler()
        {
        }

        [HandlerProperty]
        public string Path { get; set; }

        public override StepHandlerControl GetConfigurationUI()
        {
            return new DirectoryDeleteStepControl(this);
        }

        public override StepExecuteResult Execute()
        {
            var path = ExecutionContext.Tokeniser.Expand(Path);
            if (Directory.Exists(path))
            {
                Execute(path, true);
            }
            return StepExecuteResult.Success;
        }

        /// <summary>
        /// Works depth-first: subdirectories are emptied and removed before the parent's own files,
        /// so each Directory.Delete call meets an empty directory. Every file and directory has its
        /// attributes reset to Normal first, because read-only entries would make deletion fail.
        /// File system exceptions propagate out of Execute.
        /// </summary>
        private void Execute(string path, bool recursive)
        {
            var parent = new DirectoryInfo(path);

            if (recursive)
            {
                foreach (var subDir in parent.GetDirectories())
                {
                    Execute(subDir.FullName, recursive);
                }
            }

            foreach (var file in parent.GetFiles())
            {
                File.SetAttributes(file.FullName, FileAttributes.Normal);
                File.Delete((file.FullName));
            }

            File.SetAttributes(path, FileAttributes.Normal);
            Directory.Delete(path);
        }
    }
}
