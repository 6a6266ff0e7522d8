using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.TestJobs
{
    /// <summary>One map column of a test project.</summary>
    internal class MapColumn
    {
        public string Name;
        public string NameB;
        public Type DataType;
        public bool Key;

        public MapColumn(string name, Type dataType, bool key = false, string nameB = null)
        {
            Name = name; DataType = dataType; Key = key; NameB = nameB ?? name;
        }
    }

    /// <summary>What a job run compared and wrote.</summary>
    internal class JobResult
    {
        public int Added, Updated, Deleted;
        public IDataSourceReader Destination;
        public List<string> Messages = new List<string>();
    }

    /// <summary>
    /// Runs a .dsprj the way SynchronisationOperation joins it: SynchronisationProject.Open, each
    /// reader initialised with the map, GetDataTable of both sides, DataCompare, then the destination
    /// writer. The writer is called directly, behind the licence check, which stays in force in
    /// SynchronisationOperation. Compiled into each test project that runs jobs this way.
    /// </summary>
    internal static class JobRunner
    {
        static JobRunner()
        {
            // The product's settings folder (connection library) goes to a temp folder.
            Environment.SetEnvironmentVariable(DataSyncConstants.REGISTRY_PATH, Path.Combine(Path.GetTempPath(), "dsjob-settings-" + Guid.NewGuid().ToString("N")));
        }

        public static string TempFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dsjob-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string WriteProject(string folder, string sourceType, IDictionary<string, string> source, string destType, IDictionary<string, string> dest, IEnumerable<MapColumn> map, string destData = null)
        {
            var sb = new StringBuilder();
            sb.AppendLine("<Project Name=\"Test\" Version=\"3.0\" SyncOption=\"SyncAtoB\">");
            AppendDataSource(sb, "Source", sourceType, source, null);
            AppendDataSource(sb, "Destination", destType, dest, destData);
            sb.AppendLine("<DataSourceMap>");
            foreach (var c in map)
            {
                sb.AppendFormat("<Map ColumnName=\"{0}\" ColumnNameA=\"{0}\" ColumnNameB=\"{1}\" ColumnDisplayNameA=\"{0}\" ColumnDisplayNameB=\"{1}\" DataType=\"{2}\" Unique=\"{3}\" AllowNull=\"{4}\" Length=\"-1\" />",
                    SecurityElement.Escape(c.Name), SecurityElement.Escape(c.NameB), c.DataType.FullName, c.Key ? "true" : "false", c.Key ? "false" : "true");
                sb.AppendLine();
            }
            sb.AppendLine("</DataSourceMap>");
            sb.AppendLine("</Project>");

            var fileName = Path.Combine(folder, "job.dsprj");
            File.WriteAllText(fileName, sb.ToString());
            return fileName;
        }

        private static void AppendDataSource(StringBuilder sb, string direction, string type, IDictionary<string, string> parameters, string initializationData)
        {
            sb.AppendFormat("<DataSource Direction=\"{0}\" Type=\"{1}\"><Initialization>", direction, SecurityElement.Escape(type));
            foreach (var p in parameters)
            {
                foreach (var value in p.Value.Split('\n'))
                {
                    sb.AppendFormat("<Parameter Name=\"{0}\" Value=\"{1}\" />", p.Key, SecurityElement.Escape(value));
                }
            }
            sb.Append("</Initialization>");
            if (initializationData != null)
            {
                sb.AppendFormat("<InitializationData>{0}</InitializationData>", initializationData);
            }
            sb.AppendLine("</DataSource>");
        }

        public static JobResult Run(string projectFile, Action beforeWrite = null)
        {
            var project = SynchronisationProject.Open(File.ReadAllText(projectFile), projectFile);
            var a = project.SourceData;
            var b = project.DestData;
            a.Initialize(project.Map.Copy(), DataSchemaSide.A);
            b.Initialize(project.Map.Copy(), DataSchemaSide.B);

            var result = new JobResult { Destination = b };

            using (var dtA = a.GetDataTable())
            using (var dtB = b.GetDataTable())
            using (var compare = new DataCompare(a, b))
            {
                compare.Compare(dtA, dtB, project.Map.Copy(), DataCompareSettings.Default);
                result.Added = compare.Missing.Count;
                result.Updated = compare.Changed.Count;
                result.Deleted = compare.Added.Count;

                beforeWrite?.Invoke();

                var writer = b.GetWriter();
                writer.DataCompare = compare;
                writer.Execute(compare.Missing, compare.Changed, compare.Added, b, new Status(result.Messages));
            }

            return result;
        }

        private class Status : IDataSynchronizationStatus
        {
            private readonly List<string> _messages;
            public Status(List<string> messages) { _messages = messages; }
            public bool ContinueProcessing { get; set; } = true;
            public bool FailOnError { get; set; } = true;
            public void Progress(int max, int value) { }
            public void Message(string message) { _messages.Add(message); }
            public void LogMessage(string message) { _messages.Add(message); }
        }
    }
}
