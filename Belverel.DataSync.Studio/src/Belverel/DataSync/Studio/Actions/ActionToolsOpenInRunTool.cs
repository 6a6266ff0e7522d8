/*
 * Starts the separate Run tool matching this process's bitness. It opens the current project if it
 * has a file on disk and forwards the DATASYNCREGISTRYPATH environment variable when set. Both
 * branches build the same start info, except for the project argument and working directory.
 */
namespace Belverel.DataSync.Studio.Actions
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    ///     Launch the DataSync Run Tool.
    /// </summary>
    internal class ActionToolsOpenInRunTool : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            var registryPath = Environment.GetEnvironmentVariable("DATASYNCREGISTRYPATH");
            
            // A 64-bit studio starts the 64-bit executable; a 32-bit one starts the Run32 variant.
            var executablePath = Path.Combine(Global.Instance.ApplicationDirectory, Environment.Is64BitProcess ? "Belverel.DataSync.Run.exe" : "Belverel.DataSync.Run32.exe");

            // Open a project if there is one loaded
            if (!string.IsNullOrEmpty(Project.Current.FileName) && File.Exists(Project.Current.FileName))
            {
                // Quoted so a path with spaces reaches the Run tool as one argument.
                var args = $"\"{Project.Current.FileName}\"";
                var info = new ProcessStartInfo(executablePath, args)
                {
                    WorkingDirectory = Path.GetDirectoryName(Project.Current.FileName),
                    UseShellExecute = false
                };

                // Changes to info.Environment only take effect because UseShellExecute is false.
                if (!string.IsNullOrEmpty(registryPath))
                    info.Environment["DATASYNCREGISTRYPATH"] = registryPath;

                Process.Start(info);
            }
            else
            {
                var info = new ProcessStartInfo(executablePath) {
                    UseShellExecute = false
                };

                if (!string.IsNullOrEmpty(registryPath))
                    info.Environment["DATASYNCREGISTRYPATH"] = registryPath;

                Process.Start(info);
            }

            return UIActionResult.Success;
        }
    }
}
