using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.TokenStore;

namespace Belverel.DataSync.Tests
{
    /// <summary>
    /// Points the product's settings folders at a temp folder before any test touches them.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Root;

        static TestEnvironment()
        {
            Root = Path.Combine(Path.GetTempPath(), "Belverel.DataSync.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable(DataSyncConstants.REGISTRY_PATH, Path.Combine(Root, "settings"));
        }

        public static void Init()
        {
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>
    /// A reader over rows given as XML in the project (InitializationData: &lt;Rows&gt;&lt;Row ID=".." Name=".."/&gt;&lt;/Rows&gt;).
    /// It records the order of its Initialize calls and whether a key-set load was asked for.
    /// </summary>
    public class MemoryReader : DataReaderProviderBase
    {
        public readonly List<string> Calls = new List<string>();
        public string Xml;
        public DataTableKeySet LastKeySet;
        public MemoryWriter Writer = new MemoryWriter();

        public override void Initialize(ITokenStoreService tokenStoreService) { Calls.Add("TokenStore"); base.Initialize(tokenStoreService); }
        public override void Initialize(IDataSourceSecurityService securityService) { Calls.Add("Security"); base.Initialize(securityService); }
        public override void Initialize(IValueStoreService valueStoreService) { Calls.Add("ValueStore"); base.Initialize(valueStoreService); }
        public override void Initialize(List<ProjectProperty> projectProperties) { Calls.Add("Properties"); base.Initialize(projectProperties); }

        private List<ProviderParameter> _parameters = new List<ProviderParameter>();

        public override List<ProviderParameter> GetInitializationParameters() => _parameters;

        public override void Initialize(List<ProviderParameter> parameters)
        {
            _parameters = parameters;
            Calls.Add("Parameters:" + string.Join(",", parameters.Select(p => p.Name)));
            if (parameters.Any(p => p.Name == "Incremental" && p.Value == "true"))
                SupportsIncrementalReconciliation = true;
        }

        public override void InitializeXml(string xmlString)
        {
            Calls.Add("Xml");
            Xml = xmlString;
        }

        public override DataSchema GetDefaultDataSchema()
        {
            return new DataSchema
            {
                Map =
                {
                    new DataSchemaItem("ID", typeof(int), true, false, false, -1),
                    new DataSchemaItem("Name", typeof(string), false, false, true, -1)
                }
            };
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            return Fill(dt, null);
        }

        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            LastKeySet = keyset;
            return Fill(dt, keyset.KeyValues.Select(Convert.ToInt32).ToList());
        }

        private DataTableStore Fill(DataTableStore dt, List<int> keys)
        {
            var mapping = new DataSchemaMapping(SchemaMap, Side);
            if (string.IsNullOrEmpty(Xml)) return dt;

            var doc = new XmlDocument();
            doc.LoadXml(Xml);
            foreach (XmlElement rowNode in doc.SelectNodes("//Row"))
            {
                if (keys != null && !keys.Contains(int.Parse(rowNode.GetAttribute("ID")))) continue;

                var row = dt.NewRow();
                foreach (var column in SchemaMap.GetIncludedColumns())
                {
                    var source = mapping.MapColumnToDestination(column);
                    if (source != null && rowNode.HasAttribute(source))
                        row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(rowNode.GetAttribute(source), column.DataType);
                }
                if (dt.Rows.Add(row) == DataTableStore.ABORT) break;
            }
            return dt;
        }

        public override IDataSourceWriter GetWriter()
        {
            Writer.SchemaMap = SchemaMap;
            return Writer;
        }
    }

    /// <summary>
    /// A writer that keeps the items it was asked to add, update and delete.
    /// </summary>
    public class MemoryWriter : DataWriterProviderBase
    {
        public readonly List<Dictionary<string, object>> Added = new List<Dictionary<string, object>>();
        public readonly List<Dictionary<string, object>> Updated = new List<Dictionary<string, object>>();
        public readonly List<object> Deleted = new List<object>();

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            var mapping = new DataSchemaMapping(SchemaMap, DataSchemaSide.B);
            foreach (var item in items) Added.Add(AddItemToDictionary(mapping, item));
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            var mapping = new DataSchemaMapping(SchemaMap, DataSchemaSide.B);
            foreach (var item in items) Updated.Add(UpdateItemToDictionary(mapping, item));
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            foreach (var item in items) Deleted.Add(item.Key);
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            if (addItems != null) AddItems(addItems, status);
            if (updateItems != null) UpdateItems(updateItems, status);
            if (deleteItems != null) DeleteItems(deleteItems, status);
        }
    }

    /// <summary>Builds .dsprj project text for the tests.</summary>
    internal static class Projects
    {
        public const string ReaderType = "Belverel.DataSync.Tests.MemoryReader, Belverel.DataSync.Tests";

        public static string Rows(params (int id, string name)[] rows)
        {
            return "<Rows>" + string.Concat(rows.Select(r => r.name == null
                ? $"<Row ID=\"{r.id}\" />"
                : $"<Row ID=\"{r.id}\" Name=\"{System.Security.SecurityElement.Escape(r.name)}\" />")) + "</Rows>";
        }

        public static string Project(string sourceRows, string targetRows, string extraProjectAttributes = "", string sourceExtra = "", string projectExtra = "", string targetParameters = "")
        {
            return $@"<?xml version=""1.0"" encoding=""utf-8""?>
<Project Name=""Test"" Version=""1"" {extraProjectAttributes}>
  <Properties><Property Name=""Customer"" Value=""Acme"" /></Properties>
  <DataSource Direction=""Source"" Type=""{ReaderType}"">
    <Initialization><Parameter Name=""Table"" Value=""People"" /></Initialization>
    <InitializationData>{sourceRows}</InitializationData>
    {sourceExtra}
  </DataSource>
  <DataSource Direction=""Destination"" Type=""{ReaderType}"" EnableAdd=""true"" EnableUpdate=""true"" EnableDelete=""true"">
    <Initialization>{targetParameters}</Initialization>
    <InitializationData>{targetRows}</InitializationData>
  </DataSource>
  <DataSourceMap>
    <Map ColumnName=""ID"" ColumnNameA=""ID"" ColumnNameB=""ID"" ColumnDisplayNameA=""ID"" ColumnDisplayNameB=""ID"" DataType=""System.Int32"" Unique=""true"" />
    <Map ColumnName=""Name"" ColumnNameA=""Name"" ColumnNameB=""Name"" ColumnDisplayNameA=""Name"" ColumnDisplayNameB=""Name"" DataType=""System.String"" AllowNull=""true"" />
  </DataSourceMap>
  {projectExtra}
</Project>";
        }

        public static SynchronisationProject Open(string xml)
        {
            TestEnvironment.Init();
            var folder = TestEnvironment.NewFolder();
            return SynchronisationProject.Open(xml, Path.Combine(folder, "test.dsprj"));
        }
    }

    /// <summary>Collects the log of a run.</summary>
    internal class TestLog : IDataSourceLog, IDataSynchronizationStatus
    {
        public readonly List<string> Lines = new List<string>();
        public int ErrorCount { get; private set; }
        public void LogEvent(LogSeverity severity, string source, string message, string stacktrace = null, string context = null)
        {
            if (severity == LogSeverity.Error) ErrorCount++;
            Lines.Add(severity + ": " + message);
        }
        public bool ContinueProcessing { get; set; } = true;
        public bool FailOnError { get; set; }
        public void Progress(int max, int value) { }
        public void Message(string message) { Lines.Add("Message: " + message); }
        public void LogMessage(string message) { Lines.Add("LogMessage: " + message); }
    }
}
