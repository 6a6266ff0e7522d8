using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Tests
{
    /// <summary>
    /// Runs Belverel.SQLTools.Explorer.exe from its start, in a home folder of its own: the saved
    /// connections (settings.xml) and templates are written there first.
    /// </summary>
    public sealed class Explorer : IDisposable
    {
        public string Home { get; private set; }

        public Explorer()
        {
            Home = Path.Combine(Path.GetTempPath(), "sqltools-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
        }

        /// <summary>The explorer's settings folder (LocalApplicationData/Belverel/SQLToolsExplorer).</summary>
        public string SettingsPath
        {
            get { return Path.Combine(Home, "share", "Belverel", "SQLToolsExplorer"); }
        }

        /// <summary>The user's template folder (My Templates under the home folder).</summary>
        public string TemplatesPath
        {
            get { return Path.Combine(Home, "My Templates"); }
        }

        /// <summary>Saves the connections the way the explorer does, passwords encrypted.</summary>
        public void SaveConnections(params SqlServerConnection[] connections)
        {
            Directory.CreateDirectory(SettingsPath);
            SqlServerConnectionCollection collection = SqlServerConnectionCollection.GetSqlServerConnectionCollection(Path.Combine(SettingsPath, "settings.xml"));
            foreach (SqlServerConnection c in connections)
                collection.AddNew(c);
            collection.Save();
        }

        public string Run(params string[] args)
        {
            string exe = typeof(Belverel.SQLTools.Explorer.Global).Assembly.Location;
            string arguments = "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""));
            bool display = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
            ProcessStartInfo start = display
                ? new ProcessStartInfo("mono", arguments)
                : new ProcessStartInfo("xvfb-run", "-a mono " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            // The encryption keys stay the user's own, so the saved passwords can be read.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Home, "share");
            start.EnvironmentVariables["HOME"] = Home;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("The explorer did not finish: " + string.Join(" ", args));
                }
                return output;
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
