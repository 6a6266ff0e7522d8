/*
 * Builds a read-only data source that groups and summarises rows taken from one or more DataSync
 * projects. GetDataTable opens the project markup held in SourceProjectXml first, then each file
 * in Sources. For each project it runs the project's automation start step, then loads its rows
 * and merges them into one shared dictionary of groups. A last call with a null project writes one
 * output row per group. Settings are persisted as provider parameters or as the markup string. The
 * connection registry must be supplied through IDataSourceRegistry, because every project is
 * opened with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Analysis.TypeEditors;
using Belverel.DataSync.Synchronisation;
using Belverel.DataSync.Engine;

using LogEntryType = Belverel.DataSync.Interfaces.LogEntryType;

namespace Belverel.DataSync.Providers.Analysis
{
	[ProviderInfo(Name = "Group By Analysis", Description = "Group and Summarise your data set.")]
	public class AnalysisGroupByDataSourceReader : DataReadOnlyReaderProviderBase, IDataSourceSetup, IDataSourceRegistry
	{
		#region Properties - XML Serialized

		/// <summary>
		/// Raw project markup. It is read before any file in Sources and is also what
		/// GetInitializationXml and InitializeXml round-trip.
		/// </summary>
		[Category("1.Settings")]
		[Description("DataSync project markup to use as the source data.")]
		[Editor(typeof(DataSyncProjectEditor), typeof(UITypeEditor))]
		public string SourceProjectXml { get; set; }

		[Category("1.Settings")]
		[Description("DataSync project file(s) to use as the source data.")]
		[Editor(typeof(SourceFilePropertyEditor), typeof(UITypeEditor))]
		public List<SourceFileProperty> Sources { get; set; }
	
		
		/// <summary>
		/// When true, rows with an empty group key are dropped, and null cells are left out of
		/// every aggregate. The constructor defaults it to true.
		/// </summary>
		[Category("1.Settings")]
		[Description("Remove all NULL values")]
		public bool ExcludeNullValues { get; set; }

		[Category("2.Group")]
		[Editor(typeof(GroupByPropertyEditor), typeof(UITypeEditor))]
		[Description("Columns in the Source to Group By")]
		public List<GroupByColumnProperty> GroupByColumns { get; set; }

		[Category("3.Values")]
		[Editor(typeof(ValuePropertyEditor), typeof(UITypeEditor))]
		[Description("Columns in the Source to use for the Values and function to apply to these values.")]
		public List<ValueColumnProperty> ValueColumns { get; set; }

		#endregion
		#region - Constructors -

		public AnalysisGroupByDataSourceReader()
		{
			this.Sources = new List<SourceFileProperty>();
			this.GroupByColumns = new List<GroupByColumnProperty>();
			this.ValueColumns = new List<ValueColumnProperty>();
			this.ExcludeNullValues = true;
		}

		#endregion
		#region - Overridden Properties -

		public override DataTableStore GetDataTable(DataTableStore dt)
		{
			var mapping = new DataSchemaMapping(this.SchemaMap, Side);
			// The groups are shared across every project. Keys are compared case-insensitively, so
			// "abc" from one project and "ABC" from another fall into the same group.
			var grouped = new Dictionary<string, AnalysisGroupByItem>(StringComparer.OrdinalIgnoreCase);

			if (!String.IsNullOrEmpty(SourceProjectXml))
			{
				// A null XmlResolver stops the document from resolving external resources that the
				// markup refers to.
				var xml = new XmlDocument {XmlResolver = null};
				xml.LoadXml(SourceProjectXml);

				var project = SynchronisationProject.Open(xml, "project.dsprj", _ConnectionRegistry, ValueStoreService, TokenStoreService, SecurityService);
				// The automation start step runs before this project's rows are loaded in the next
				// call.
				InitializeAndExecuteProjectAutomationStart(project);
				GetDataTable(mapping, dt, grouped, project);
			}

			foreach (var source in Sources)
			{
				var xml = new XmlDocument {XmlResolver = null};
				xml.Load(source.FileName);

				var project = SynchronisationProject.Open(xml, source.FileName, _ConnectionRegistry, ValueStoreService, TokenStoreService, SecurityService);
				InitializeAndExecuteProjectAutomationStart(project);
				GetDataTable(mapping, dt, grouped, project);
			}

			// Write the merged groups once, after every project has been read.
			GetDataTable(mapping, dt, grouped, null);

			return dt;
		}

		/// <summary>
		/// Runs only when the project carries automation source. If no automation instance can be
		/// built, it returns silently. The instance gets this reader's project properties and a
		/// copy of this reader's SchemaMap, not the project's, and only Start is invoked.
		/// </summary>
		private void InitializeAndExecuteProjectAutomationStart(SynchronisationProject project)
		{
			// Do something on DataSync SyncStart if required.
			if (!String.IsNullOrEmpty(project.AutomationSource))
			{
				var automation = ProjectAutomationGenerator.AutomationInstance(project.SourceData, project.DestData, project.AutomationSource);

				if (automation == null) return;
				
				automation.IsInteractive = false;
				automation.Trace = new SynchronisationTraceWriter(Log);
				automation.ValueStoreService = ValueStoreService;
				automation.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				automation.ProjectName = project.ProjectName;
				automation.SchemaMap = SchemaMap.Copy();
				automation.SyncMode = SynchronisationOptionEnumConverter.SyncModeFromSynchronisationOption(project.SyncOption, automation.SyncMode);

				foreach (var pp in ProjectProperties)
				{
					automation.Properties[pp.Name] = pp.Value;
				}

				// Populate Source(s)
				automation.SetDataSourceA(project.SourceData);
				automation.SetDataSourceB(project.DestData);

				// Start
				automation.Trace.TraceInformation("Automation: Start()");
				automation.Start();
			}
		}

		/// <summary>
		/// Works in two modes. With a project, it folds that project's rows into grouped and
		/// returns before writing. With null, it loads nothing and writes every gathered group to
		/// dt. Rows are therefore merged across all projects before any aggregate is computed.
		/// </summary>
		private void GetDataTable(DataSchemaMapping mapping, DataTableStore dt, Dictionary<string, AnalysisGroupByItem> grouped, SynchronisationProject project)
		{
			// A null project loads nothing and writes the groups gathered so far.
			using (var source = project != null ? SynchronisationProjectDataTableStore.LoadFrom(project) : null)
			{
				// Compute
				if (source != null)
				foreach (var row in source.Rows)
				{
					// With no group-by columns the key is empty. Every row then takes the null-key
					// path: all rows are dropped when ExcludeNullValues is true, or all go into a
					// single "(null)" group otherwise.
					var key = GetGroupKey(row, GroupByColumns);

					if (String.IsNullOrEmpty(key))
					{
						if (ExcludeNullValues)
							continue;

						key = "(null)";
					}
					
					// For an existing group only the values are appended. Group-by values are
					// stored once, from the row that created the group.
					if (grouped.ContainsKey(key))
					{
						var item = grouped[key];
						
						foreach (var vc in ValueColumns)
						{
							// When nulls are kept, they are stored and later count toward Count.
							// Sum and Average turn them into 0 through Convert.ToDecimal, which
							// returns 0 for null.
							if (row[vc.ColumnName] == null && ExcludeNullValues)
								continue;

							item.AddValue(vc.Name, row[vc.ColumnName]);
						}
					}
					else
					{
						// Group-by values are keyed by source column name, while aggregated values
						// are keyed by the value column's Name. The output lookup below relies on
						// that split.
						var item = new AnalysisGroupByItem { Key = key };
						foreach (var gc in this.GroupByColumns)
						{
							item.AddGroupBy(gc.ColumnName, row[gc.ColumnName]);
						}
						
						foreach (var vc in ValueColumns)
						{
							if (row[vc.ColumnName] == null && ExcludeNullValues)
								continue;

							item.AddValue(vc.Name, row[vc.ColumnName]);
						}

						grouped[key] = item;
					}
				}

				// Groups are written only once every project has been read.
				if (project != null)
					return;

				// Value column Names must be unique, since ToDictionary throws on a duplicate key.
				var vcDict = ValueColumns.ToDictionary(p => p.Name);

				// Write Grouped results to the Output Datatable
				foreach (var g in grouped.Values.OrderBy(p => p.Key))
				{
					var newRow = dt.NewRow();

					foreach (var di in SchemaMap.GetIncludedColumns())
					{
						// Each included output column is matched by its mapped destination name. A
						// group-by value is checked first, then an aggregated value. A column that
						// matches neither is left unset in the row.
						var destKey = mapping.MapColumnToDestination(di);

						if (g.GroupByValues.ContainsKey(destKey))
						{
							newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(g.GroupByValues[destKey], di.DataType);
						}
						else if (g.Values.ContainsKey(destKey))
						{
							var valueColumn = vcDict[destKey];
							var function = valueColumn.Function;

							switch (function)
							{
								case AggregateFunctionEnum.Sum:
									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(g.Values[destKey].Sum(p => Convert.ToDecimal(p)), di.DataType);
									break;
								case AggregateFunctionEnum.Count:
									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(g.Values[destKey].Count(), di.DataType);
									break;
								case AggregateFunctionEnum.Min:
									// Min and Max convert each value to the value column's
									// declared type before comparing, so numbers stored as strings
									// compare numerically and not as text.
									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(g.Values[destKey].Min(p => DataSchemaTypeConverter.ConvertTo(p, DataTypeConverter.GetType(valueColumn.DataType))), di.DataType);
									break;
								case AggregateFunctionEnum.Max:
									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(g.Values[destKey].Max(p => DataSchemaTypeConverter.ConvertTo(p, DataTypeConverter.GetType(valueColumn.DataType))), di.DataType);
									break;
								case AggregateFunctionEnum.Average:
									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(g.Values[destKey].Average(p => Convert.ToDecimal(p)), di.DataType);
									break;
								case AggregateFunctionEnum.First:
									// First and Last follow read order: rows from SourceProjectXml
									// come first, then each Sources file in list order.
									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(g.Values[destKey].FirstOrDefault(), di.DataType);
									break;
								case AggregateFunctionEnum.Last:
									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(g.Values[destKey].LastOrDefault(), di.DataType);
									break;
								case AggregateFunctionEnum.Mode:
									// Picks the most frequent value. On a tie, the value seen
									// first wins, because OrderByDescending keeps the original
									// order of equal counts.
									var modeValue = g.Values[destKey].GroupBy(i => i)
										.OrderByDescending(x => x.Count())
										.Select(x => x.Key)
										.FirstOrDefault();
									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(modeValue, di.DataType);
									break;
								case AggregateFunctionEnum.Median:
									// Median, Range, Variance and StDev work in double. A NaN
									// result makes continue move on to the next output column,
									// leaving this cell unset.
									var medianValue = Median(g.Values[destKey].Select(p => Convert.ToDouble(p)));
									if (double.IsNaN(medianValue))
										continue;

									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(medianValue, di.DataType);
									break;
								case AggregateFunctionEnum.Range:
									var rangeValue = Range(g.Values[destKey].Select(p => Convert.ToDouble(p)));
									if (double.IsNaN(rangeValue))
										continue;

									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(rangeValue, di.DataType);
									break;
								case AggregateFunctionEnum.Variance:
									var varienceValue = g.Values[destKey].Select(p => Convert.ToDouble(p));
									// Variance is sample variance, so a group holding a single
									// value gives 0/0 = NaN and the cell is skipped.
									if (double.IsNaN(Variance(varienceValue)))
										continue;

									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(Variance(varienceValue), di.DataType);
									break;
								case AggregateFunctionEnum.StDev:
									// StDev of a single value is also 0/0 = NaN and is skipped.
									// For values 2 and 4 it gives sqrt(2) ≈ 1.414.
									var stdevValue = StDev(g.Values[destKey].Select(p => Convert.ToDouble(p)));
									if (double.IsNaN(stdevValue))
										continue;

									newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(stdevValue, di.DataType);
									break;
								case AggregateFunctionEnum.StringArray:
									if (g.Values[destKey] != null)
									{
										newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(g.Values[destKey].ToArray(), di.DataType);
									}
									break;
								case AggregateFunctionEnum.IntArray:
									if (g.Values[destKey] != null)
									{
										newRow[di.ColumnName] = DataSchemaTypeConverter.ConvertTo(g.Values[destKey].ToArray(), di.DataType);
									}
									break;
							}
						}
					}

					// Writing stops as soon as the table reports ABORT. Groups not yet written are
					// dropped.
					if (dt.Rows.Add(newRow) == DataTableStore.ABORT)
						return;
				}
			}
		}

		/// <summary>
		/// Reads a schema from the configured Connections Properties.
		/// </summary>
		/// <returns></returns>
		public override DataSchema GetDefaultDataSchema()
		{
			// Group-by columns are always declared as strings of length 500. Value columns take
			// the type from their DataType setting, with length -1 except First, Last and Count,
			// which use 500.
			var schema = new DataSchema();

			foreach (var g in GroupByColumns)
			{
				schema.Map.Add(new DataSchemaItem(g.ColumnName, typeof (string), false, false, true, 500));
			}

			foreach (var v in ValueColumns)
			{
				switch (v.Function)
				{
					case AggregateFunctionEnum.StringArray:
						schema.Map.Add(new DataSchemaItem(v.Name, DataTypeConverter.GetType(v.DataType), false, false, true, -1));
						break;
					case AggregateFunctionEnum.IntArray:
						schema.Map.Add(new DataSchemaItem(v.Name, DataTypeConverter.GetType(v.DataType), false, false, true, -1));
						break;
					case AggregateFunctionEnum.Mode:
					case AggregateFunctionEnum.Median:
					case AggregateFunctionEnum.Range:
					case AggregateFunctionEnum.StDev:
						schema.Map.Add(new DataSchemaItem(v.Name, DataTypeConverter.GetType(v.DataType), false, false, true, -1));
						break;
					case AggregateFunctionEnum.First:
					case AggregateFunctionEnum.Last:
						schema.Map.Add(new DataSchemaItem(v.Name, DataTypeConverter.GetType(v.DataType), false, false, true, 500));
						break;
					case AggregateFunctionEnum.Count:
						schema.Map.Add(new DataSchemaItem(v.Name, DataTypeConverter.GetType(v.DataType), false, false, false, 500));
						break;
					default:
						schema.Map.Add(new DataSchemaItem(v.Name, DataTypeConverter.GetType(v.DataType), false, false, true, -1));
						break;
				}
			}

			return schema;
		}

		#endregion
		#region - XML Configuration Implementation -

		public override string GetInitializationXml()
		{
			return SourceProjectXml;
		}

		public override void InitializeXml(string xmlString)
		{
			SourceProjectXml = xmlString;
		}

		#endregion
		#region - Provider Parameters -

		public override List<ProviderParameter> GetInitializationParameters()
		{
			var parameters = new List<ProviderParameter>();
			// ExcludeNullValues is written with the invariant culture, as "True" or "False", which
			// Boolean.TryParse in Initialize reads back.
			parameters.Add(new ProviderParameter("ExcludeNullValues", ExcludeNullValues.ToString(CultureInfo.InvariantCulture), GetConfigKey("ExcludeNullValues")));
            
			foreach (var s in Sources)
			{
				parameters.Add(new ProviderParameter("Source",s.FileName));
			}

			foreach (var g in GroupByColumns)
			{
				parameters.Add(new ProviderParameter("GroupBy", g.ColumnName));
			}
			
			foreach (var v in ValueColumns)
			{
				// Each value column is packed as "Name;ColumnName;Function;DataType", for example
				// "Total;Amount;Sum;Decimal".
				parameters.Add(new ProviderParameter("Value", String.Format("{0};{1};{2};{3}", v.Name, v.ColumnName, v.Function, v.DataType)));
			}

			return parameters;
		}

		public override void Initialize(List<ProviderParameter> parameters)
		{
			// Sources and GroupByColumns are rebuilt from the parameters. A parameter with an
			// unknown name is ignored, but its config key is still recorded.
			Sources = new List<SourceFileProperty>();
			GroupByColumns = new List<GroupByColumnProperty>();

			foreach(var p in parameters)
			{
				AddConfigKey(p.Name, p.ConfigKey);

				switch (p.Name)
				{
					case "Source":
						Sources.Add(SourceFileProperty.FromConfigValue(p.Value));
						break;
					
					case "GroupBy":
						GroupByColumns.Add(GroupByColumnProperty.FromConfigValue(this, p.Value));
						break;
					
					case "Value":
						ValueColumns.Add(ValueColumnProperty.FromConfigValue(this, p.Value));
						break;

					case "ExcludeNullValues":
						bool excludeNullValues;
						// A value that does not parse as a boolean leaves the current setting in
						// place.
						if (Boolean.TryParse(p.Value, out excludeNullValues))
						{
							ExcludeNullValues = excludeNullValues;
						}
						break;
				}
			}
		}

		public override IDataSourceWriter GetWriter()
		{
			// No writer is offered, so this source can only be read.
			return null;
		}

		#endregion
		#region - IDataSource Implementation -

		/// <summary>
		/// The configuration control is created on first display and reused afterwards. Each call
		/// attaches the same instance to the given parent and fills it.
		/// </summary>
		private ConnectionInterface _connectionIf;

		/// <summary>
		/// Display the Configuration UI for Setup etc
		/// </summary>
		/// <param name="parent">Window Handle of the parent Window</param>
		public void DisplayConfigurationUI(IntPtr parent)
		{
			var p = Control.FromHandle(parent);

			if (_connectionIf == null)
			{
				_connectionIf = new ConnectionInterface();
				// The grid edits a wrapper that exposes only Sources, backed by this reader's
				// list.
				_connectionIf.PropertyGrid.SelectedObject = new AnalysisGroupByConnectionProperties(this);
			}

			_connectionIf.Font = p.Font;
			_connectionIf.Size = new Size(p.Width, p.Height);
			_connectionIf.Location = new Point(0, 0);
			_connectionIf.Dock = DockStyle.Fill;
			p.Controls.Add(_connectionIf);
		}

		/// <summary>
		/// Validate the current connection settings.
		/// </summary>
		/// <returns>True if the settings are valid.</returns>
		public bool Validate()
		{
			// Settings are always reported as valid, without any check.
			return true;
		}

		public IDataSourceReader GetReader()
		{
			return this;
		}

		/// <summary>
		/// Return the current set of Columns names for the Source.
		/// </summary>
		/// <returns></returns>
		public List<string> GetSourceColumns()
		{
			// Column names are gathered case-insensitively across all projects. When two spellings
			// differ only in case, the spelling seen last is the one returned.
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (!String.IsNullOrEmpty(SourceProjectXml))
			{
				var project = SynchronisationProject.Open(SourceProjectXml, "project.dsprj", _ConnectionRegistry);
				GetSourceColumns(result, project);
			}

			foreach (var source in Sources)
			{
				var project = SynchronisationProject.Open(source.FileName, _ConnectionRegistry);
				GetSourceColumns(result, project);
			}

			return result.Values.ToList();
		}

		public void GetSourceColumns(Dictionary<string, string> result, SynchronisationProject project)
		{
			var map = project.Map;

			// When a project has no column map, one is derived from the source's default map, run
			// through the project's transform, lookups and calculated columns. This yields the
			// same columns the project would produce.
			if (map == null || map.Map.Count == 0)
			{
				var schema = project.SourceData.GetDefaultMap();

				map = DataTransform.TransformSchema(new DataTransform.TransformSchemaOptions
				{
					Properties = project.Properties,
					SourceSchema = schema,
					CalculatedColumns = project.CalculatedColumns,
					Lookups = project.Lookups,
					ReaderA = project.SourceData,
					ReaderB = project.DestData,
					TransformCode = project.SourceTransform
				});
			}

			foreach (var di in map.Map)
			{
				// Only the A-side, or source, column names are collected.
				result[di.ColumnNameA] = di.ColumnNameA;
			}
		}

		#endregion

		public void AddGroupByColumn(string value)
		{
			this.GroupByColumns.Add(new GroupByColumnProperty { ColumnName = value, Reader = this });
		}

		public void AddValueColumn(string name, string function, string columnName)
		{
			// The function name is parsed case-insensitively. An unknown name makes Enum.Parse
			// throw, and nothing is added.
			var func = (AggregateFunctionEnum)Enum.Parse(typeof(AggregateFunctionEnum), function, true);
			this.ValueColumns.Add(new ValueColumnProperty { Name = name, Function = func, ColumnName = columnName, DataType = GetDataTypeForFunction(func), Reader = this });
		}

		/// <summary>
		/// Returns a CLR type name such as "Decimal", "Double", "Int32" or "String[]". Functions
		/// not listed, such as Sum, Average, Min, Max and Variance, get "Decimal".
		/// </summary>
		public static string GetDataTypeForFunction(AggregateFunctionEnum function)
		{
			switch (function)
			{
				case AggregateFunctionEnum.StringArray:
					return typeof(string[]).Name;
				case AggregateFunctionEnum.IntArray:
					return typeof(int[]).Name;
				case AggregateFunctionEnum.Median:
				case AggregateFunctionEnum.Mode:
				case AggregateFunctionEnum.StDev:
				case AggregateFunctionEnum.Range:
					return typeof (double).Name;
				case AggregateFunctionEnum.First:
				case AggregateFunctionEnum.Last:
					return typeof (string).Name;
				case AggregateFunctionEnum.Count:
					return typeof(int).Name;
				default:
					return typeof(decimal).Name;
			}
		}

		public void AddValueColumn(string name, string function, string columnName, string typeName)
		{
			// Same as the overload above, except that the caller supplies the data type name
			// instead of it being derived from the function.
			this.ValueColumns.Add(new ValueColumnProperty { Name = name, Function = (AggregateFunctionEnum)Enum.Parse(typeof(AggregateFunctionEnum), function, true), ColumnName = columnName, DataType = typeName, Reader = this });
		}

		public void AddProjectToSourceList(string fileName)
		{
			Sources.Add(new SourceFileProperty { FileName = fileName });
		}

		public void ImportProjectFile(string fileName)
		{
			// The whole file is stored as markup. It is not parsed until GetDataTable or
			// GetSourceColumns opens it.
			SourceProjectXml = File.ReadAllText(fileName);
		}

		/// <summary>
		/// A single column gives its value as the key. Several columns are joined with "-", so
		/// values "A" and "B" give "A-B". A multi-column key always contains separators, so it is
		/// never empty.
		/// </summary>
		private string GetGroupKey(DataTableStoreRow row, List<GroupByColumnProperty> groupBy)
		{
			if (groupBy.Count == 1)
			{
				return DataSchemaTypeConverter.ConvertTo<string>(row[groupBy[0].ColumnName]);
			}

			string key = String.Empty;
			bool separatorNeeded = false;

			foreach (var gc in groupBy)
			{
				if (separatorNeeded)
					key += "-";
				key += DataSchemaTypeConverter.ConvertTo<string>(row[gc.ColumnName]);
				separatorNeeded = true;
			}

			return key;
		}

		/// <summary>
		/// Uses the sum-of-squares form of the sample standard deviation: sqrt((n*Σx² - (Σx)²) /
		/// (n*(n-1))). For 2 and 4 this is sqrt((2*20 - 36) / 2) = sqrt(2).
		/// </summary>
		private static double StDev(IEnumerable<double> values)
		{
			double count = values.Count();
			double sum = values.Sum();

			// Sum of the squared values
			var sumOfSquares = values.Sum(t => Math.Pow(t, 2));

			// Put it all together
			return Math.Sqrt((values.Count() * sumOfSquares - Math.Pow(sum, 2)) / (count * (count - 1)));
		}

		/// <summary>
		/// Single-pass running mean update. For 2 and 4: after 2, the mean is 2 and M2 is 0; after
		/// 4, the mean is 3 and M2 is 2; the result is 2 / (2-1) = 2.
		/// </summary>
		private static double Variance(IEnumerable<double> values)
		{
			// variance is square of stdev
			int n = 0;
			double mean = 0;
			double M2 = 0;

			foreach (var x in values)
			{
				n = n + 1;
				double delta = x - mean;
				mean = mean + delta / n;
				M2 = M2 + delta * (x - mean);
			}

			return M2 / (n - 1);
		}

		private static double Median(IEnumerable<double> values)
		{
			// T -> http://stackoverflow.com/questions/5057265/what-is-the-fastest-way-to-get-the-median-of-an-unsorted-sequence-using-linq 
			// Order the enumerable
			var orderedEnumrable = values.OrderBy(n => n);
			// For 1, 3, 5, 7 the count is 4 and the midpoint is 2, giving (5 + 3) / 2 = 4. For 1,
			// 3, 5 the middle element, 3, is returned.
			var count = orderedEnumrable.Count();

			// Find the middle index
			var midpoint = count / 2;

			if (count % 2 != 0)
			{
				// If it is odd, you can just select the item
				// in the middle of the ordered enumerable
				return orderedEnumrable.ElementAt(midpoint);
			}

			// If it is even, you select the middle item and add it to the item after the cast to a double
			// and divide the sum by 2 to get the middle measure
			return (orderedEnumrable.ElementAt(midpoint) + orderedEnumrable.ElementAt(midpoint - 1)) / 2.0;
		}

		private static double Range(IEnumerable<double> values)
		{
			// Called only for groups whose value list holds at least one entry, so Max and Min
			// always have input.
			return values.Max() - values.Min();
		}

		#region - IDataSourceRegistry Implementation -

		string IDataSourceRegistry.RegistryKey { get; set; }

		void IDataSourceRegistry.InitializeFromRegistry(IDataSourceRegistryProvider provider)
		{
			// This provider is passed to every SynchronisationProject.Open call in this class.
			_ConnectionRegistry = provider;
		}

		List<ProviderParameter> IDataSourceRegistry.GetRegistryInitializationParameters()
		{
			// No registry-level parameters are stored. All settings travel through
			// GetInitializationParameters instead.
			return new List<ProviderParameter>();
		}

		object IDataSourceRegistry.GetRegistryInterface()
		{
			return this;
		}

		private IDataSourceRegistryProvider _ConnectionRegistry;
		#endregion
	}
}
