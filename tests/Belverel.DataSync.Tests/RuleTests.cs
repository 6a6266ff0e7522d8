using System;
using System.Linq;
using Belverel.DataSync.Engine;
using Xunit;

namespace Belverel.DataSync.Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests
    {
        public RuleTests()
        {
            TestEnvironment.Init();
        }

        [Theory]
        [InlineData("IncludeFirst", new[] { 1, 2 }, "Alice")]
        [InlineData("RemoveAll", new[] { 2 }, null)]
        public void DuplicateKeys_AreKeptOrDroppedByDuplicateKeyMode(string mode, int[] expectedAdds, string expectedName)
        {
            var project = Projects.Open(Projects.Project(
                Projects.Rows((1, "Alice"), (1, "Alicia"), (2, "Bob")), Projects.Rows(),
                extraProjectAttributes: $"DuplicateKeyMode=\"{mode}\""));

            var (a, _, compare) = JobTests.Compare(project);

            Assert.True(a.HasDuplicates);
            Assert.Equal(expectedAdds, compare.Missing.Select(i => (int)i.Key).OrderBy(k => k));
            Assert.Equal(expectedName, compare.Missing.Where(i => (int)i.Key == 1).Select(i => (string)i.SourceRow["Name"].BeforeColumnValue).SingleOrDefault());
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public void NullAndEmptyString_AreEqualOnlyWhenTheProjectSaysSo(bool emptyStringAndNullAreEqual, int expectedChanges)
        {
            var project = Projects.Open(Projects.Project(
                Projects.Rows((1, ""), (2, "Bob")), Projects.Rows((1, null), (2, "Bob")),
                extraProjectAttributes: $"EmptyStringAndNullAreEqual=\"{emptyStringAndNullAreEqual.ToString().ToLowerInvariant()}\""));
            var settings = DataCompareSettings.Default;
            settings.EmptyStringAndNullAreEqual = project.EmptyStringAndNullAreEqual;

            var (_, _, compare) = JobTests.Compare(project, settings);

            Assert.Equal(expectedChanges, compare.Changed.Count);
        }

        [Theory]
        [InlineData("alice ", true, true, 0)]
        [InlineData("alice", false, true, 1)]
        [InlineData("Alice ", true, false, 1)]
        public void CaseAndWhiteSpace_AreIgnoredByTheCompareSettings(string targetName, bool ignoreCase, bool ignoreWhiteSpace, int expectedChanges)
        {
            var project = Projects.Open(Projects.Project(Projects.Rows((1, "Alice")), Projects.Rows((1, targetName))));
            var settings = DataCompareSettings.Default;
            settings.IgnoreCase = ignoreCase;
            settings.IgnoreWhiteSpace = ignoreWhiteSpace;

            var (_, _, compare) = JobTests.Compare(project, settings);

            Assert.Equal(expectedChanges, compare.Changed.Count);
        }

        [Fact]
        public void IncrementalRun_LoadsOnlyTheTargetRowsWithTheSourceKeys()
        {
            var project = Projects.Open(Projects.Project(
                Projects.Rows((1, "Alice"), (2, "Bob")),
                Projects.Rows((1, "Alice"), (2, "Bob"), (3, "Carol")),
                extraProjectAttributes: "SyncOption=\"SyncAtoBIncremental\"",
                targetParameters: "<Parameter Name=\"Incremental\" Value=\"true\" />"));
            var log = new TestLog();
            var operation = new SynchronisationOperation { Log = log, SyncStaus = log };

            operation.Execute(project);

            var target = (MemoryReader)project.DestData;
            Assert.Equal(new object[] { 1, 2 }, target.LastKeySet.KeyValues.OrderBy(k => (int)k));
            Assert.Equal(2, operation.OperationResult.TargetRowCount);
            Assert.Equal(0, operation.OperationResult.DeleteCount);
            Assert.True(operation.OperationResult.CompletedSucessfully);
        }

        [Fact]
        public void EnumNames_ThatMeanTheSameThing_ShareAValue()
        {
            Assert.True(DataSchemaSide.A == DataSchemaSide.Source && DataSchemaSide.Source == DataSchemaSide.DataSourceA
                        && DataSchemaSide.Left == DataSchemaSide.A && DataSchemaSide.rhs == DataSchemaSide.A && UpdateSide.SideA == DataSchemaSide.A);
            Assert.True(DataSchemaSide.B == DataSchemaSide.Target && DataSchemaSide.Target == DataSchemaSide.Destination && DataSchemaSide.DataSourceB == DataSchemaSide.B);
            Assert.NotEqual(DataSchemaSide.A, DataSchemaSide.B);
            Assert.Equal(LogSeverity.Error, LogSeverity.ERROR);
            Assert.Equal(LogSeverity.Information, LogSeverity.INFO);
            Assert.Equal(ProjectAutomationResultCancellation.CancelNoError, ProjectAutomationResultCancellation.Error);
            Assert.Equal(ProjectAutomationResultCancellation.CancelThrowError, ProjectAutomationResultCancellation.CancelWithError);
            Assert.Equal(MappingTarget.DataSourceA, (MappingTarget)Enum.Parse(typeof(MappingTarget), "Source", true));
            Assert.Equal(DataSchemaSide.A, Projects.Open(Projects.Project(Projects.Rows(), Projects.Rows())).SourceData.Side);
        }

        [Fact]
        public void CrossApplyDataTypes_KeepsTheSourceCompareAndDuplicateKeySettings()
        {
            var source = new DataSchema { IgnoreCase = true, EmptyStringAndNullAreEqual = true, DuplicateKeyMode = DuplicateKeyMode.RemoveAll };
            source.Map.Add(new DataSchemaItem("Name", typeof(string), false, false, true, 10));
            var current = new DataSchema();
            current.Map.Add(new DataSchemaItem("Name", typeof(string), false, false, false, 50));

            var applied = DataSchema.CrossApplyDataTypes(source, current);

            Assert.Equal(50, applied.Map.Single().Length);
            Assert.True(applied.IgnoreCase && applied.EmptyStringAndNullAreEqual);
            Assert.Equal(DuplicateKeyMode.RemoveAll, applied.DuplicateKeyMode);
        }

        // Mapping rules written without indentation are all read back, with every condition, action and map item.
        [Fact]
        public void MappingRules_WrittenWithoutIndentation_AreAllReadBack()
        {
            var rules = new System.Collections.Generic.List<MappingRule>();
            foreach (var name in new[] { "one", "two" })
            {
                var rule = new MappingRule { Name = name };
                foreach (var value in new[] { "A", "B" })
                {
                    rule.Conditions.Add(new MappingCondition { Target = MappingTarget.DataSourceA, Operation = MappingOperator.Equal, Value = value });
                    rule.Actions.Add(new MappingAction { Target = MappingTarget.DataSourceB, Operation = MappingActionOperator.DatasourceProperty, Property = "P", Value = value });
                    rule.DataSourceMap.Map.Add(new DataSchemaItem(value, typeof(string), false, false, true, -1));
                }
                rules.Add(rule);
            }
            var xml = new System.Text.StringBuilder();
            using (var w = System.Xml.XmlWriter.Create(xml)) MappingRuleSerializer.ToXml(rules, w);

            var loaded = MappingRuleSerializer.FromXml(System.Xml.XmlReader.Create(new System.IO.StringReader(xml.ToString())));

            Assert.Equal(new[] { "one", "two" }, loaded.Select(r => r.Name));
            Assert.All(loaded, r => Assert.Equal(new[] { 2, 2, 2 }, new[] { r.Conditions.Count, r.Actions.Count, r.DataSourceMap.Map.Count }));
        }

        // A table written as XML on a machine with a comma culture is read back by a DataSet.
        [Fact]
        public void XmlExport_OnACommaCulture_ReadsBackNumbersAndDates()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            var stream = new System.IO.MemoryStream();
            using (var store = new DataTableStore())
            {
                store.Columns.Add("Amount", typeof(double));
                store.Columns.Add("Price", typeof(decimal));
                store.Columns.Add("When", typeof(DateTime));
                store.Rows.Add(new object[] { 1.5, 2.25m, new DateTime(2024, 1, 2, 10, 20, 30) });
                try
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
                    store.WriteXml(stream);
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                }
            }

            stream.Position = 0;
            var ds = new System.Data.DataSet();
            ds.ReadXml(stream, System.Data.XmlReadMode.ReadSchema);
            Assert.Equal(1.5, ds.Tables[0].Rows[0]["Amount"]);
            Assert.Equal(2.25m, ds.Tables[0].Rows[0]["Price"]);
            Assert.Equal(new DateTime(2024, 1, 2, 10, 20, 30), ds.Tables[0].Rows[0]["When"]);
        }
    }
}
