/*
 * Checks whether required IIS components are registered on the machine, or enables the matching
 * Windows features through a generated PowerShell script. Main acts on the first recognized flag:
 * -check compares a fixed component list against the names GetInstalledIISComponenets reads from
 * the registry, while -install writes a script to the temp folder, runs it and returns its exit
 * code. Unrecognized arguments only print usage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace IISInstaller {
    class Program {
        /// <summary>
        /// Registry value names under InetStp\Components that -check requires, each needing a
        /// positive integer value; they differ from the optional-feature names the install script
        /// enables.
        /// </summary>
        static string[] IIS_REQUIRED_COMPONENTS = {
            "W3SVC",
            "HttpLogging",
            "HttpCompressionStatic",
            "DefaultDocument",
            "DirectoryBrowse",
            "HttpProtocol",
            "StaticContent",
            "WindowsAuthentication",
            "RequestFiltering",
            "HttpErrors",
            "ISAPIExtensions",
            "ISAPIFilter",
            "ManagementConsole",
            "NetFxExtensibility45",
            "ASPNET45"
        };

        /// <summary>
        /// Returns 0 when every required component is present, -1 on the first missing one or when
        /// no flag is recognized, otherwise the PowerShell exit code. Both flags return, so later
        /// arguments are never read; "foo -check" prints usage once, then runs the check.
        /// </summary>
        static int Main (string[] args) {
            foreach (var arg in args) {
                if (string.Equals (arg, "-check", StringComparison.OrdinalIgnoreCase)) {
                    var current = GetInstalledIISComponenets ();
                    foreach (var c in IIS_REQUIRED_COMPONENTS) {
                        if (!current.Contains (c))
                            return -1;
                    }
                    return 0;
                } else if (string.Equals (arg, "-install", StringComparison.OrdinalIgnoreCase)) {
                    // The hash of a fresh GUID can be negative, giving script names like
                    // "-123456.ps1".
                    var token = Guid.NewGuid ().GetHashCode ();
                    var tempFile = Path.Combine (Path.GetTempPath (), string.Format ("{0}.ps1", token));
                    try {
                        using (var fs = new FileStream (tempFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None)) {
                            using (var writer = new StreamWriter (fs)) {
                                writer.WriteLine ("# Install .NET Framework 4.6");
                                writer.WriteLine ("Enable-WindowsOptionalFeature -Online -FeatureName NetFx4Extended-ASPNET45");
                                writer.WriteLine ("$features = (\"IIS-WebServerRole\", \"IIS-WebServer\", \"IIS-CommonHttpFeatures\", \"IIS-HttpErrors\", \"IIS-ApplicationDevelopment\", \"IIS-NetFxExtensibility45\", \"IIS-WindowsAuthentication\", \"IIS-ISAPIExtensions\", \"IIS-ISAPIFilter\", \"IIS-ASPNET45\", \"Windows-Identity-Foundation\")");
                                writer.WriteLine ("# Enable IIS Features");
                                writer.WriteLine ("Enable-WindowsOptionalFeature -Online -FeatureName $features");
                                // $? reports whether the previous Enable-WindowsOptionalFeature
                                // call succeeded; on failure the script pauses so its output can
                                // be read, then exits with 1, which Main returns.
                                writer.WriteLine ("if (-Not $?) {");
                                writer.WriteLine ("pause");
                                writer.WriteLine ("Exit(1)");
                                writer.WriteLine ("}");
                            }
                            fs.Close ();
                        }

                        Console.WriteLine ("Enabling IIS Features");
                        var processInfo = new ProcessStartInfo ("Powershell.exe", "-ExecutionPolicy Bypass -File \"" + tempFile + "\"") {
                            UseShellExecute = true,
                            LoadUserProfile = true,
                        };
                        var process = Process.Start (processInfo);
                        // Waiting is needed before ExitCode can be read, and keeps the finally
                        // block from deleting the script while PowerShell may still use it.
                        process.WaitForExit ();
                        return process.ExitCode;
                    } finally {
                        if (File.Exists (tempFile))
                            File.Delete (tempFile);
                    }
                } else {
                    Console.WriteLine ("USAGE: -check to check IIS Components -install to install IIS Components.");
                }
            }
            return -1;
        }
        /// <summary>
        /// Collects value names whose data is an int above zero; strings, binary data and zero are
        /// skipped. A missing key yields an empty set, so -check fails. Lookups ignore case.
        /// </summary>
        static HashSet<string> GetInstalledIISComponenets () {
            HashSet<string> result = new HashSet<string> (StringComparer.OrdinalIgnoreCase);
            var key = Registry.LocalMachine.OpenSubKey (@"SOFTWARE\Microsoft\InetStp\Components");
            int res;
            if (key != null) {
                var valueNames = key.GetValueNames ();
                foreach (var n in valueNames) {
                    var val = key.GetValue (n);
                    if (val is int && (res = (int) val) > 0) {
                        result.Add (n);
                    }
                }
            }
            return result;
        }
    }
}
