using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.LocalProviders.Tests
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
        public DataTableStore SourceTable;
        public DataTableStore TargetTable;
        public bool Incremental;
        public List<string> Messages = new List<string>();
    }

    /// <summary>
    /// Runs a project the way SynchronisationOperation joins it: SynchronisationProject.Open of the
    /// .dsprj, each reader initialised with the map, GetDataTable of both sides, DataCompare, then the
    /// destination writer. The writer is called directly, behind the licence check, which stays in
    /// force in SynchronisationOperation.
    /// </summary>
    internal static class JobRunner
    {
        public static string TempFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dslp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Parameter list from name, value pairs (names may repeat, as "Column" does).</summary>
        public static List<KeyValuePair<string, string>> P(params string[] nameValues)
        {
            var list = new List<KeyValuePair<string, string>>();
            for (var i = 0; i < nameValues.Length; i += 2)
                list.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
            return list;
        }

        public static string WriteProject(string folder, string sourceType, IEnumerable<KeyValuePair<string, string>> source, string destType, IEnumerable<KeyValuePair<string, string>> dest, IEnumerable<MapColumn> map, string sourceInitializationXml = null, string syncOption = "SyncAtoB", string destinationInitializationXml = null)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("<Project Name=\"Test\" Version=\"3.0\" SyncOption=\"{0}\">", syncOption);
            AppendDataSource(sb, "Source", sourceType, source, sourceInitializationXml);
            AppendDataSource(sb, "Destination", destType, dest, destinationInitializationXml);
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

        private static void AppendDataSource(StringBuilder sb, string direction, string type, IEnumerable<KeyValuePair<string, string>> parameters, string initializationXml)
        {
            if (type == null)
                return;
            sb.AppendFormat("<DataSource Direction=\"{0}\" Type=\"{1}\"><Initialization>", direction, SecurityElement.Escape(type));
            foreach (var p in parameters)
                sb.AppendFormat("<Parameter Name=\"{0}\" Value=\"{1}\" />", p.Key, SecurityElement.Escape(p.Value));
            sb.Append("</Initialization>");
            if (initializationXml != null)
                sb.AppendFormat("<InitializationData>{0}</InitializationData>", initializationXml);
            sb.AppendLine("</DataSource>");
        }

        /// <summary>
        /// Opens the project as Belverel.DataSync.Execute does: the project XML and its file name,
        /// with the connection library beside the project and the default stores.
        /// </summary>
        public static SynchronisationProject Open(string projectFile)
        {
            return SynchronisationProject.Open(File.ReadAllText(projectFile), projectFile);
        }

        public static JobResult Run(string projectFile)
        {
            var project = Open(projectFile);
            var a = project.SourceData;
            var b = project.DestData;
            a.Side = DataSchemaSide.A;
            b.Side = DataSchemaSide.B;
            a.Initialize(project.Map.Copy(), DataSchemaSide.A);
            b.Initialize(project.Map.Copy(), DataSchemaSide.B);

            var result = new JobResult();
            var dtA = a.GetDataTable();
            // Incremental mode reads only the B rows whose keys appear in A, as the operation does.
            var incremental = project.SyncOption == SynchronisationOption.SyncAtoBIncremental && b.SupportsIncrementalReconciliation;
            var dtB = incremental ? b.GetDataTable(project.Map.GetDataTable(true), dtA.AsKeySet(project.Map)) : b.GetDataTable();
            result.Incremental = incremental;
            result.TargetTable = dtB;
            result.SourceTable = dtA;

            using (var compare = new DataCompare(a, b))
            {
                compare.Compare(dtA, dtB, project.Map.Copy(), DataCompareSettings.Default);
                result.Added = compare.Missing.Count;
                result.Updated = compare.Changed.Count;
                result.Deleted = compare.Added.Count;

                var status = new Status(result.Messages);
                var writer = b.GetWriter();
                writer.DataCompare = compare;
                writer.Execute(compare.Missing, compare.Changed, compare.Added, b, status);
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
