/*
 * Generates C# source for per-row transform classes from schemas, calculated columns, filter
 * expressions and user transform code, compiles it with Roslyn, and uses the result to validate
 * code, extend a schema with new columns, or load and transform rows. Every path fills the same
 * template with two parts. The first is a generated DataSourceRowInternal class exposing typed
 * properties for the schema's columns. The second is a partial DataSourceRowOverride merged from
 * the user code and generated calculated-column and FilterRow members. DependencyTracker scans
 * that code for column names, so columns the code reads but the target lacks are loaded too and
 * later hidden from the view. During loading, a BeforeStoreCommit callback fills lookup values and
 * runs FilterRow, BeginRow, the override's properties and EndRow on each row before it is
 * committed; the two loading paths cache compiled assemblies by their full source text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Engine
{
	public static class DataTransform
	{
        /// <summary>
        /// Namespace used in templates.
        /// </summary>
        private const string NAMESPACE_NAME = "Belverel.DataSync.DynamicColumns";

        /// <summary>
        /// Class used in templates.
        /// </summary>
        private const string CLASS_NAME = "DataSourceRowOverride";

        /// <summary>
        /// Characters FixPropertyName keeps from a column name; it compares case-insensitively, so
        /// upper-case letters pass too, while spaces and every other character are dropped.
        /// </summary>
        private const string VALID_CHARS = "abcdefghijklmnopqrstuvwxyz0123456789_";

        /// <summary>
        /// Traced after a generated assembly is built or taken from the cache; the text is fixed
        /// and counts nothing.
        /// </summary>
        private const string BUILD_SUCCESS = "========== Dynamic Build: succeeded or up-to-date, 0 failed ==========";
        /// <summary>
        /// Per-diagnostic line: {0} and {1} get the one-based line and column in the generated
        /// source, {2} the diagnostic id and {3} its message.
        /// </summary>
        private const string BUILD_FAIL_MESSAGE = "({0},{1}) : error {2} {3}";
        /// <summary>
        /// Summary line where {0} is the number of errors; the early exits for a missing reader
        /// trace it with a count of 1 even though nothing was compiled.
        /// </summary>
        private const string BUILD_FAIL = "========== Dynamic Build: failed, ({0}) error(s) ==========";
        
        /// <summary>
        /// Builds source text without compiling it. The template receives the source-side
        /// DataSourceRowInternal built from the non-dynamic columns, and its override slot is
        /// emptied. The calculated-columns partial, with no filter, is appended after the filled
        /// template instead of being placed inside it. An empty string comes back when no schema is
        /// given.
        /// </summary>
        public static string GetTransformBaseClass(DataSchema sourceSchema, IDataSourceReader readerA, IDataSourceReader readerB, ICollection<DataCalculatedColumn> calculatedColumns)
		{
			if (sourceSchema == null)
			{
				return string.Empty;
			}

            string dataSourceRowInternal = CreateDataSourceRowInternalClass(sourceSchema.ToNonDynamicMap(), readerA, readerB);
            string dataSourceRowOverride = CreateDataSourceRowOverrideCalculatedColumnsClass(calculatedColumns, CLASS_NAME, null);
			
			return CodeTemplate.Get()
				.Replace("%Namespace%", NAMESPACE_NAME)
				.Replace("%DataSourceRowInternal%", dataSourceRowInternal)
				.Replace("%DataSourceRowOverride%", string.Empty) 
				+ Environment.NewLine + dataSourceRowOverride;
		}

		/// <summary>
		/// Target-side counterpart. The accessor class comes from the schema's ToValidBMap and the
		/// target variant of CreateDataSourceRowInternalClass. An empty DataSourceRowOverride
		/// partial is placed in the same slot right after it, so the override slot stays empty.
		/// </summary>
		public static string GetTransformTargetBaseClass(DataSchema schema, IDataSourceReader reader)
		{
			if (schema == null)
			{
				return string.Empty;
			}

			var dataSourceRowInternal = CreateDataSourceRowInternalClass(schema.ToValidBMap(), reader, DataSchemaSide.Target);
			var dataSourceRowOverride = CreateDataSourceRowOverrideCalculatedColumnsClass(new List<DataCalculatedColumn>(), CLASS_NAME, null);

			return CodeTemplate.Get()
				.Replace("%Namespace%", NAMESPACE_NAME)
				.Replace("%DataSourceRowInternal%", dataSourceRowInternal + Environment.NewLine + dataSourceRowOverride)
				.Replace("%DataSourceRowOverride%", string.Empty);
		}

        /// <summary>
        /// Only Source runs ValidateTransformCode with transform code, calculated columns and
        /// lookups; any other side checks just ReaderB's filter expression.
        /// </summary>
        public static DataTransformCompileResult Validate(ValidateTransformCodeOptions options, DataSchemaSide side)
        {
            if (side != DataSchemaSide.Source)
            {
                return ValidateTransformTargetCode(options);
            }

            return ValidateTransformCode(options);
        }

		private static DataTransformCompileResult ValidateTransformTargetCode(ValidateTransformCodeOptions options)
		{
            // Starts invalid so every early return or failed build reports Valid false; only a
            // successful Emit sets it to true.
            DataTransformCompileResult compileResult = new DataTransformCompileResult() { Valid = false };

            // Without ReaderB there is no filter or provider type to build from, so the result
            // comes back invalid with no messages and no SourceCode.
            if (options.ReaderB == null)
            {
                options.Trace?.TraceError(BUILD_FAIL, 1);
                return compileResult;
            }

			string dataSourceRowInternal = CreateDataSourceRowInternalClass(options.TargetSchema.ToValidBMap(), options.ReaderB, DataSchemaSide.Target);
			// An empty list means the generated override holds at most the FilterRow override
			// built from ReaderB's filter expression.
			string dataSourceRowOverride = CreateDataSourceRowOverrideCalculatedColumnsClass(new List<DataCalculatedColumn>(), CLASS_NAME, options.ReaderB?.FilterExpression);

			// The override shares the DataSourceRowInternal slot with the class it derives from;
			// SourceCode is kept on the result so reported line numbers can be matched against it.
			compileResult.SourceCode = CodeTemplate.Get()
				.Replace("%Namespace%", NAMESPACE_NAME)
				.Replace("%DataSourceRowInternal%",  dataSourceRowInternal + Environment.NewLine + dataSourceRowOverride)
				.Replace("%DataSourceRowOverride%", string.Empty);

            SyntaxTree syntaxTree = CSharpSyntaxTree.ParseText(compileResult.SourceCode);
            // A random name keeps each in-memory assembly distinct; the emitted bytes stay in the
            // MemoryStream and are never loaded, so only the diagnostics matter.
            string assemblyName = Path.GetRandomFileName();
            // References the host's loaded assemblies that have a file, plus those declared by
            // either reader's provider attributes, so transform code can use their types.
            MetadataReference[] references = GetReferencedAssemblies(options.ReaderA, options.ReaderB);

            CSharpCompilation compilation = CSharpCompilation.Create(
                assemblyName,
                syntaxTrees: new[] { syntaxTree },
                references: references,
                options: new CSharpCompilationOptions(Microsoft.CodeAnalysis.OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release));

            using (MemoryStream ms = new MemoryStream())
            {
                var result = compilation.Emit(ms);

                if (!result.Success)
                {
                    // Warnings promoted to errors count as failures; plain warnings are ignored.
                    IEnumerable<Diagnostic> failures = result.Diagnostics.Where(diagnostic =>
                        diagnostic.IsWarningAsError ||
                        diagnostic.Severity == DiagnosticSeverity.Error);

                    foreach (Diagnostic diagnostic in failures)
                    {
                        LinePosition pos = diagnostic.Location.GetLineSpan().StartLinePosition;
                        // Roslyn positions are zero-based and the message adds 1: a diagnostic at
                        // line index 4, character 8 is written as (5,9).
                        string errorMessage = string.Format(BUILD_FAIL_MESSAGE, pos.Line + 1, pos.Character + 1, diagnostic.Id, diagnostic.GetMessage());
                        compileResult.Messages.Add(errorMessage);
                        Trace.TraceError(errorMessage);
                    }

                    // The same filter again, materialized into a list so its Count and the Errors
                    // list below come from one evaluation.
                    var errors = result.Diagnostics.Where(diagnostic =>
                        diagnostic.IsWarningAsError ||
                        diagnostic.Severity == DiagnosticSeverity.Error).ToList();

                    compileResult.Messages.Add(string.Format(BUILD_FAIL, errors.Count));
                    Trace.TraceError(BUILD_FAIL, errors.Count);

                    // Unlike Messages, Errors keeps Roslyn's zero-based line and column, so a
                    // display that shows them beside the message text must add 1.
                    compileResult.Errors = errors.Select(e => new CompileExceptionErrorItem() { ErrorText = e.GetMessage(), LineNo = e.Location.GetLineSpan().Span.Start.Line, ColumnNo = e.Location.GetLineSpan().Span.Start.Character }).ToList();
                }
                else
                {
                    compileResult.Valid = true;
                }
            }

            return compileResult;
		}

        /// <summary>
        /// Validates source-side transform code by generating the full source much as
        /// TransformSource does, without loading any data, and compiling it in memory. The accessor
        /// class covers the target's non-dynamic columns plus every dependency and lookup column
        /// the tracker finds, so code using a source column that the target lacks still compiles.
        /// </summary>
        public static DataTransformCompileResult ValidateTransformCode(ValidateTransformCodeOptions options)
        {
            DataTransformCompileResult compileResult = new DataTransformCompileResult() { Valid = false };

            // ReaderA supplies the filter expression, the provider type for GetDataSourceA and the
            // default schema, so nothing is built without it.
            if (options.ReaderA == null)
            {
                options.Trace?.TraceError(BUILD_FAIL, 1);
                return compileResult;
            }

			DataSchema fullSchemaMap = options.TargetSchema.ToNonDynamicMap(); 

			if (options.SourceSchema == null)
			{
				// options is a struct parameter, so filling in the reader's default schema changes
				// only this call's copy; the caller's field stays null.
				options.SourceSchema = options.ReaderA.GetDefaultDataSchema(true);
			}

			// Generated before dependency tracking because calculated-column expressions and the
			// filter can name columns too; the tracker scans this text together with the transform
			// code.
			string dataSourceRowOverride = CreateDataSourceRowOverrideCalculatedColumnsClass(options.CalculatedColumns, CLASS_NAME, options.ReaderA.FilterExpression);
            DependencyTracker dependencyTracker = new DependencyTracker();          
            // A source column counts as a dependency only when the target has no column with the
            // same display name, for example code that uses Price when the target has no Price
            // column.
            dependencyTracker.TrackDependencies
            (
                options.SourceSchema, 
                options.TargetSchema, 
                options.Lookups, 
                FixTransformCode(options.TransformCode) + " \r\n " + dataSourceRowOverride
            );
            
			foreach (DataSchemaItem item in dependencyTracker.Dependencies.Values)
			{
				options.Trace?.TraceInformation("Info: Dependency detected adding source column: {0}", item.ColumnDisplayNameA);
				// Dependencies and lookup columns are appended so the generated class exposes an
				// accessor for each of them.
				fullSchemaMap.Map.Add(item);
			}
            
			foreach (var item in dependencyTracker.LookupColumns.Values)
			{
				options.Trace?.TraceInformation("Info: Lookup Dependency detected adding source column: {0}", item.ColumnDisplayNameA);
				fullSchemaMap.Map.Add(item);
			}

			string dataSourceRowInternal = CreateDataSourceRowInternalClass(fullSchemaMap, options.ReaderA, options.ReaderB);
			// FixTransformCode runs again because the tracker received its own concatenated copy;
			// this is the text that is compiled.
			string dataSourceRowOverrideClass = CreateDataSourceRowOverrideClass(FixTransformCode(options.TransformCode));

			// The user override and the calculated-columns partial share one slot; both declare
			// partial DataSourceRowOverride, so the compiler merges them into a single class.
			compileResult.SourceCode = CodeTemplate.Get()
				.Replace("%Namespace%", NAMESPACE_NAME)
				.Replace("%DataSourceRowInternal%", dataSourceRowInternal)
				.Replace("%DataSourceRowOverride%", dataSourceRowOverrideClass + Environment.NewLine + dataSourceRowOverride);  

            SyntaxTree syntaxTree = CSharpSyntaxTree.ParseText(compileResult.SourceCode);
            string assemblyName = Path.GetRandomFileName();
            MetadataReference[] references = GetReferencedAssemblies(options.ReaderA, options.ReaderB);

            CSharpCompilation compilation = CSharpCompilation.Create(
                assemblyName,
                syntaxTrees: new[] { syntaxTree },
                references: references,
                options: new CSharpCompilationOptions(Microsoft.CodeAnalysis.OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release));

            using (MemoryStream ms = new MemoryStream())
            {
                var result = compilation.Emit(ms);

                if (!result.Success)
                {
                    IEnumerable<Diagnostic> failures = result.Diagnostics.Where(diagnostic =>
                        diagnostic.IsWarningAsError ||
                        diagnostic.Severity == DiagnosticSeverity.Error);

                    foreach (Diagnostic diagnostic in failures)
                    {
                        LinePosition pos = diagnostic.Location.GetLineSpan().StartLinePosition;
                        string errorMessage = string.Format(BUILD_FAIL_MESSAGE, pos.Line + 1, pos.Character + 1, diagnostic.Id, diagnostic.GetMessage());
                        compileResult.Messages.Add(errorMessage);
                        Trace.TraceError(errorMessage);
                    }

                    var errors = result.Diagnostics.Where(diagnostic =>
                        diagnostic.IsWarningAsError ||
                        diagnostic.Severity == DiagnosticSeverity.Error).ToList();

                    compileResult.Messages.Add(string.Format(BUILD_FAIL, errors.Count));
                    Trace.TraceError(BUILD_FAIL, errors.Count);

                    compileResult.Errors = errors.Select(e => new CompileExceptionErrorItem() { ErrorText = e.GetMessage(), LineNo = e.Location.GetLineSpan().Span.Start.Line, ColumnNo = e.Location.GetLineSpan().Span.Start.Character }).ToList();
                }
                else
                {
                    compileResult.Valid = true;
                }
            }

            return compileResult;
        }

		/// <summary>
		/// Works out which new columns a transform adds by compiling the generated source and
		/// reading the public properties declared directly on DataSourceRowOverride. The schema
		/// object passed in is extended in place and returned; with no transform code, lookups or
		/// calculated columns it comes back untouched.
		/// </summary>
		public static DataSchema TransformSchema(TransformSchemaOptions options)
		{
			if (options.SourceSchema == null)
			{
				return null;
			}

            // Whitespace-only code counts as present here, so it still leads to a compile.
            bool hasTransformCode = Any(options.TransformCode);
            bool hasRowOverrides = Any(options.Lookups) || Any(options.CalculatedColumns);
            
            if (!hasTransformCode && !hasRowOverrides )
			{
				return options.SourceSchema;
			}

            string dataSourceRowOverride = CreateDataSourceRowOverrideCalculatedColumnsClass(options.CalculatedColumns, CLASS_NAME, null);
            DependencyTracker dependencyTracker = new DependencyTracker();
            // The source schema is passed as both source and target, so no source column becomes a
            // dependency because each display name is found in itself; only lookup FromColumns and
            // code-referenced lookup columns can be added.
            dependencyTracker.TrackDependencies
            (
                options.SourceSchema,
                options.SourceSchema,
                options.Lookups,
                FixTransformCode(options.TransformCode) + " \r\n " + dataSourceRowOverride
            );

			foreach (DataSchemaItem item in dependencyTracker.Dependencies.Values)
			{
				options.Trace?.TraceInformation("Info: Dependency detected adding source column: {0}", item.ColumnDisplayNameA);
				// These items stay in the returned schema; unlike the load paths, nothing later
				// hides them.
				options.SourceSchema.Map.Add(item);
			}
            
			foreach (var item in dependencyTracker.LookupColumns.Values)
			{
				options.Trace?.TraceInformation("Info: Lookup Dependency detected adding source column: {0}", item.ColumnDisplayNameA);
				options.SourceSchema.Map.Add(item);				
			}
            
			string dataSourceRowInternal = CreateDataSourceRowInternalClass(options.SourceSchema, options.ReaderA, options.ReaderB);
			string dataSourceRowOverrideClass = CreateDataSourceRowOverrideClass(FixTransformCode(options.TransformCode));

			string source = CodeTemplate.Get()
				.Replace("%Namespace%", NAMESPACE_NAME)
				.Replace("%DataSourceRowInternal%", dataSourceRowInternal)
				.Replace("%DataSourceRowOverride%", dataSourceRowOverrideClass + Environment.NewLine + dataSourceRowOverride);  

            string assemblyName = Path.GetRandomFileName();
            MetadataReference[] references = GetReferencedAssemblies(options.ReaderA, options.ReaderB);
            CSharpCompilation compilation = CSharpCompilation.Create(
                assemblyName,
                syntaxTrees: new[] { CSharpSyntaxTree.ParseText(source) },
                references: references,
                options: new CSharpCompilationOptions(Microsoft.CodeAnalysis.OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release));

            using (MemoryStream ms = new MemoryStream())
            {
                var result = compilation.Emit(ms);

                if (!result.Success)
                {
                    IEnumerable<Diagnostic> failures = result.Diagnostics.Where(diagnostic =>
                        diagnostic.IsWarningAsError ||
                        diagnostic.Severity == DiagnosticSeverity.Error);

                    foreach (Diagnostic diagnostic in failures)
                    {
                        // Errors go to the console as id and message; the loop below writes the
                        // same diagnostics through options.Trace.
                        Console.Error.WriteLine("{0}: {1}", diagnostic.Id, diagnostic.GetMessage());
                    }

                    foreach (Diagnostic diagnostic in result.Diagnostics.Where(diagnostic =>
                        diagnostic.IsWarningAsError ||
                        diagnostic.Severity == DiagnosticSeverity.Error).ToList())
                    {
                        FileLinePositionSpan location = diagnostic.Location.GetLineSpan();
                        options.Trace?.TraceError(BUILD_FAIL_MESSAGE,
                        location.StartLinePosition,
                        location.Span.Start,
                        diagnostic.Id,
                        diagnostic.GetMessage());
                    }

                    // failures is a lazy query, so Count evaluates the filter again and yields the
                    // same number as the list above.
                    options.Trace?.TraceError(BUILD_FAIL, failures.Count());

                    // On a failed build, calculated columns are still added as dynamic items typed
                    // with Type.GetType on their declared type name, so the schema keeps listing
                    // them.
                    if (options.CalculatedColumns != null)
                    {
                        foreach (DataCalculatedColumn column in options.CalculatedColumns)
                        {
                            options.SourceSchema.Map.Add(new DataSchemaItem(column.Name, Type.GetType(column.DataType), false, false, true, -1) { Dynamic = true });
                        }
                    }
                }
                else
                {
                    // Rewinds the stream; ToArray copies the whole buffer regardless of position.
                    ms.Seek(0, SeekOrigin.Begin);

                    // Loaded from bytes, the assembly has no file location, so
                    // GetReferencedAssemblies skips it in later builds.
                    var assembly = Assembly.Load(ms.ToArray());
                    options.Trace?.TraceInformation(BUILD_SUCCESS);

                    // This full name has to match NAMESPACE_NAME and CLASS_NAME; if it does not,
                    // the type is null and no columns are added.
                    var type = assembly.GetType("Belverel.DataSync.DynamicColumns.DataSourceRowOverride");

                    if (type != null)
                    {
                        // DeclaredOnly limits the scan to members of DataSourceRowOverride itself,
                        // leaving out Row, Trace and the column accessors it inherits from
                        // DataSourceRowInternal; what remains are calculated columns and
                        // properties the transform code declares.
                        BindingFlags sf = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.GetProperty;
                        PropertyInfo[] properties = type.GetProperties(sf);
                                                
                        foreach (PropertyInfo pi in properties)
                        {
                            // Properties named after a tracked dependency or a code-referenced
                            // lookup column are skipped, since they are not new columns.
                            if (!dependencyTracker.Dependencies.ContainsKey(pi.Name) && !dependencyTracker.DynamicDependencies.ContainsKey(pi.Name))
                            {
                                // Nullable<T> is unwrapped, so a calculated column generated as
                                // int? is recorded with type int.
                                if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                                {
                                    Type gt = pi.PropertyType.GetGenericArguments()[0];
                                    options.SourceSchema.Map.Add(new DataSchemaItem(pi.Name, gt, false, false, true, -1) { Dynamic = true });
                                }
                                else
                                {
                                    options.SourceSchema.Map.Add(new DataSchemaItem(pi.Name, pi.PropertyType, false, false, true, -1) { Dynamic = true });
                                }                                
                            }
                        }
                    }
                }
            }

			return options.SourceSchema;
		}

		/// <summary>
		/// Source loads through ReaderA with transform code, calculated columns, lookups and
		/// filter; every other side loads through ReaderB with only its filter expression.
		/// </summary>
		public static DataTableStore Transform(TransformOptions options, DataSchemaSide side)
		{
			if (side == DataSchemaSide.Source)
			{
				return TransformSource(options);
			}
			// A fresh options value carries only the listed fields; CalculatedColumns, Lookups,
			// TransformCode and ValueStoreService keep their defaults, so the target path sees
			// null lookups and no transform code.
			return TransformTarget(new TransformOptions
			{
				Properties = options.Properties,
				SourceSchema = options.SourceSchema,
				TargetSchema = options.TargetSchema,
				ReaderA = options.ReaderA,
				ReaderB = options.ReaderB,
				Trace = options.Trace,
				RowCountUpdate = options.RowCountUpdate,
				ContinueLoad = options.ContinueLoad,
				Runtime = options.Runtime
			});
		}
        
		/// <summary>
		/// Loads ReaderA's rows into a DataTableStore shaped by the target schema and runs
		/// generated code on each row before it is committed. It picks one of three paths: a
		/// straight read, a read that only fills lookup columns, or a read driven by a compiled
		/// DataSourceRowOverride instance. On that last path the instance runs Setup, then
		/// FilterRow, BeginRow, property reads and EndRow for each row, and finally End.
		/// </summary>
		private static DataTableStore TransformSource(TransformOptions options)
		{
			/* 
			 * 1. From the SchemaMap Work out any _additional_ dependencies we require..  
			 * 2. Construct the Source for the Expando Class, Build it, Create a new Instance, Wrap it in an _DataSourceRowInternal_ object.
			 * 3. If there is a filter apply it to the return datatable.
			 * 4. Map Source->Target applying any DataSourceRowInternal methods if provided
			 * 
			 * Dependencies for the transform that aren't in the SchemaMap, need a map entry, but then get removed.
			 */
            DependencyTracker dependencyTracker = null;
            // lookupTables holds one loaded helper for each lookup that supplies at least one
            // required column, keyed by lookup name; lookupConnections holds every configured
            // lookup by name.
            Dictionary<string, DataTableLookupHelper> lookupTables = null;
            Dictionary<string, DataLookup> lookupConnections = null;

            if (options.ReaderA == null)
            {
                options.Trace?.TraceError(BUILD_FAIL, 1);
                return null;
            }

            // Lookup columns alone rule out the straight read, because their values are filled per
            // row from separately loaded lookup tables.
            bool hasLookupColumns = options.TargetSchema.HasLookupColumns();
			bool hasTransformCode = (!string.IsNullOrEmpty(options.TransformCode));
			bool hasCalculatedColumns = options.CalculatedColumns != null && options.CalculatedColumns.Count > 0;
			bool hasFilterExpression = (!string.IsNullOrWhiteSpace(options.ReaderA.FilterExpression));

			// Nothing to compute: the reader's own SchemaMap defines the table, and the wrapper
			// disposes it if the read throws.
			if (!hasFilterExpression && !hasTransformCode && !hasCalculatedColumns && !hasLookupColumns)
			{
				DataTableStore store = options.ReaderA.SchemaMap.GetDataTable(options.ReaderA.Side == DataSchemaSide.Source);
				store.RowCountUpdate = options.RowCountUpdate;
                store.ContinueLoad = options.ContinueLoad;
                return GetDataTable(options.ReaderA, store);
			}

			// A reader on the target side is read directly, whatever code or lookups are
			// configured.
			if (options.ReaderA.Side == DataSchemaSide.Target)
			{
				DataTableStore store = options.ReaderA.SchemaMap.GetDataTable(options.ReaderA.Side == DataSchemaSide.Source);
				store.RowCountUpdate = options.RowCountUpdate;
                store.ContinueLoad = options.ContinueLoad;
                return GetDataTable(options.ReaderA, store);
            }

			if (options.SourceSchema == null)
			{
				// Fills the local copy only, since options is a struct parameter.
				options.SourceSchema = options.ReaderA.GetDefaultDataSchema(true);
			}

			if (options.Lookups == null)
			{
				// An empty collection lets the lookup loops below run without null checks.
				options.Lookups = new Collection<DataLookup>();
			}

			string dataSourceRowOverride = CreateDataSourceRowOverrideCalculatedColumnsClass(options.CalculatedColumns, CLASS_NAME, options.ReaderA.FilterExpression);

			dependencyTracker = new DependencyTracker();
			dependencyTracker.TrackDependencies(options.SourceSchema, options.TargetSchema, options.Lookups, FixTransformCode(options.TransformCode) + " \r\n " + dataSourceRowOverride);

			// Get the Internal Map of all Columns required..
			DataSchema targetSchema = options.TargetSchema.ToNonLookupDynamicMap();

			// Add the additional transform dependencies required for the transform.
			foreach (DataSchemaItem nsi in dependencyTracker.Dependencies.Values)
			{
				options.Trace?.TraceInformation("Info: Dependency detected adding source column: {0}", nsi.ColumnDisplayNameA);
				// Dependencies join the schema used for both the table and the reader, so the
				// reader loads them although the target does not list them; the ViewColumns
				// rebuild at the end hides them again.
				targetSchema.Map.Add(nsi);
			}
            
			// Lookup columns are only traced here; they are added to the table below but never to
			// targetSchema, so the reader is not asked for them.
			foreach (var item in dependencyTracker.LookupColumns.Values)
			{
				options.Trace?.TraceInformation("Info: Lookup Dependency detected adding source column: {0}", item.ColumnDisplayNameA);
			}

			DataTableStore dataTable;

			dataTable = targetSchema.GetDataTable(options.ReaderA.Side == DataSchemaSide.Source);
			// Progress and cancellation callbacks go on the table the reader fills.
			dataTable.RowCountUpdate = options.RowCountUpdate;
            dataTable.ContinueLoad = options.ContinueLoad;

            foreach (var item in dependencyTracker.LookupColumns.Values)
			{
				DataSchemaItem si = options.TargetSchema.GetDataSchemaItem(item.ColumnName);
				// Lookup columns are nullable, unlimited-length columns filled by the commit
				// handler; ReadOnly copies the flag of the target item found by ColumnName and
				// defaults to false when none is found.
				dataTable.Columns.Add(new DataTableStoreColumn(item.ColumnDisplayNameA, item.ColumnName, item.DataType) { AllowDBNull = true, MaxLength = -1, ReadOnly = si?.ReadOnly ?? false});				
			}
            
			foreach (var item in dependencyTracker.DynamicColumns.Values)
			{
				DataSchemaItem si = options.TargetSchema.GetDataSchemaItem(item.ColumnName);
				// Dynamic target columns are added the same way; their values come from the
				// compiled override's properties.
				dataTable.Columns.Add(new DataTableStoreColumn(item.ColumnDisplayNameA, item.ColumnName, item.DataType) { AllowDBNull = true, MaxLength = -1, ReadOnly = si?.ReadOnly ?? false});
			}

			lookupTables = new Dictionary<string, DataTableLookupHelper>();
			try
			{
				lookupConnections = new Dictionary<string, DataLookup>();
				foreach (var item in options.Lookups)
				{
					// Names must be unique because columns are matched to lookups by name; a
					// repeat throws before any lookup source is opened.
					if (lookupConnections.ContainsKey(item.Name))
					{
						throw new ArgumentException("Lookup Connection '" + item.Name + "' already exists, Lookup Connections must have unique names.");
					}
					else
					{
						lookupConnections.Add(item.Name, item);
					}					
				}

				if (dependencyTracker.LookupColumns.Count > 0)
				{
					foreach (var lookup in lookupConnections.Values)
					{
						// Only the columns this lookup supplies; a lookup with none is never
						// initialized or read.
						var lookupIntersectingColumns = dependencyTracker.LookupColumns.Values.Where(i => i.LookupName == lookup.Name).ToArray();
				
						var lookupTargetRequireSchema = new DataSchema();
						foreach (var item in lookupIntersectingColumns)
						{
							lookupTargetRequireSchema.Map.Add(item.ToLookupColumn());
						}

						if (lookupTargetRequireSchema.Map.Count > 0)
						{
							// Add the Key Column
							lookupTargetRequireSchema.Map.Insert(0, new DataSchemaItem() { ColumnName = lookup.ToColumn, ColumnNameA = lookup.ToColumn, ColumnDisplayNameA = lookup.ToColumnDisplayName, Unique = true, DataType = lookup.DataType, Length = -1 });

							// Initialized as a source reader with just the needed columns and read
							// fully before any main row is processed.
							lookup.DataSource.Initialize(lookupTargetRequireSchema, DataSchemaSide.Source);

							var result = lookup.DataSource.GetDataTable();
							lookupTables.Add(lookup.Name, new DataTableLookupHelper(result, lookup.ToColumn, lookup.DataType));
						}
					}
				}

				// Compiled code is needed only for transform code, calculated columns or a filter;
				// lookups alone take the plain path after this block.
				if (hasTransformCode || hasCalculatedColumns || hasFilterExpression)
				{
					// A copy, so adding nullable lookup columns for the accessor class leaves
					// targetSchema, which the reader is initialized with, unchanged.
					DataSchema targetFullMap = targetSchema.Copy();

					foreach (var item in dependencyTracker.LookupColumns.Values)
					{
						var l = item.Copy();
						// A row may find no lookup match, so the generated accessor uses a
						// nullable type.
						l.AllowNull = true;
						targetFullMap.Map.Add(l);
					}

					string dataSourceRowInternal = CreateDataSourceRowInternalClass(targetFullMap, options.ReaderA, options.ReaderB);
					string dataSourceRowOverrideClass = CreateDataSourceRowOverrideClass(FixTransformCode(options.TransformCode));

					string source = CodeTemplate.Get()
						.Replace("%Namespace%", NAMESPACE_NAME)
						.Replace("%DataSourceRowInternal%", dataSourceRowInternal)
						.Replace("%DataSourceRowOverride%", dataSourceRowOverrideClass + Environment.NewLine + dataSourceRowOverride);

                    // The cache key is the whole generated source text; any change in schema, code
                    // or filter produces a new compile.
                    Assembly assembly = DynamicAssemblyResolver.ResolveAssembly(source);

                    if (assembly == null)
                    {
                        string assemblyName = Path.GetRandomFileName();
                        MetadataReference[] references = GetReferencedAssemblies(options.ReaderA, options.ReaderB);
                        CSharpCompilation compilation = CSharpCompilation.Create(
                            assemblyName,
                            syntaxTrees: new[] { CSharpSyntaxTree.ParseText(source) },
                            references: references,
                            options: new CSharpCompilationOptions(Microsoft.CodeAnalysis.OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release));

                        using (MemoryStream ms = new MemoryStream())
                        {
                            var result = compilation.Emit(ms);

                            if (!result.Success)
                            {
                                IEnumerable<Diagnostic> failures = result.Diagnostics.Where(diagnostic =>
                                    diagnostic.IsWarningAsError ||
                                    diagnostic.Severity == DiagnosticSeverity.Error).ToList();

                                List<string> errorMessages = failures.Select(error =>
                                {
                                    var pos = error.Location.GetLineSpan().StartLinePosition;
                                    return string.Format(BUILD_FAIL_MESSAGE, pos.Line + 1, pos.Character + 1, error.Id, error.GetMessage());
                                }).ToList();

                                // SourceCode carries only the calculated-column and filter class
                                // text, while line numbers in Messages and Errors refer to the
                                // whole generated source.
                                var ex = new CompileException("Dynamic Columns - Compile Error") { SourceCode = dataSourceRowOverride };
                                ex.Messages.Add(string.Format(BUILD_FAIL, errorMessages.Count));
                                ex.Messages.AddRange(errorMessages.ToArray());
                                ex.Errors = failures.Select(e => new CompileExceptionErrorItem() { ErrorText = e.GetMessage(), LineNo = e.Location.GetLineSpan().Span.Start.Line, ColumnNo = e.Location.GetLineSpan().Span.Start.Character }).ToList();
                                throw ex;
                            }

                            ms.Seek(0, SeekOrigin.Begin);

                            assembly = Assembly.Load(ms.ToArray());
                            // Cached only after a successful load, so a failed build is compiled
                            // again on the next call.
                            DynamicAssemblyResolver.AddAssembly(source, assembly);
                        }
                    }

					if (assembly != null)
					{
						// If the type is absent, the compiled path is skipped and the table loads
						// with only the lookup handler below.
						var type = assembly.GetType("Belverel.DataSync.DynamicColumns.DataSourceRowOverride");
						
						if (type != null)
						{
							options.Trace?.TraceInformation(BUILD_SUCCESS);

							var customColumns = new Dictionary<string, DataTransformColumnInfo>();

							BindingFlags sf = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.GetProperty;
							BindingFlags cf = BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance;
							PropertyInfo[] properties = type.GetProperties(sf);
							for (int n = 0; n < properties.Length; n++)
							{
								PropertyInfo pi = properties[n];
								// Matches a property to a target column by the column's display
								// name passed through FixPropertyName, so a target column named
								// Full Name matches a property FullName; properties with no such
								// column, such as helpers in transform code, are never written to
								// rows.
								DataSchemaItem si = options.TargetSchema.Map.Find(c => FixPropertyName(c.ColumnDisplayNameA).Equals(pi.Name));
								if (si != null)
								{
									customColumns.Add(pi.Name, new DataTransformColumnInfo
									{
										Property = pi,
										SchemaItem = si
									});
								}
							}

							// Creates the instance through its public parameterless constructor;
							// one instance serves every row of this load.
							IDataSourceRow transformInstance = (IDataSourceRow)type.InvokeMember(type.Name, cf, null, null, null);

							transformInstance.Trace = options.Trace;
							transformInstance.ValueStoreService = options.ValueStoreService;
							transformInstance.DataSourceA = new DataTransformSource { Reader = options.ReaderA, Settings = new Dictionary<string, string>() };
							if (options.ReaderA != null)
							{
								// Project properties become a name-to-value dictionary;
								// ToDictionary throws if two share a name.
								transformInstance.Properties = options.Properties.ToDictionary(k => k.Name, v => v.Value);
								foreach (var p in options.ReaderA.GetInitializationParameters() ?? Enumerable.Empty<Providers.ProviderParameter>())
								{
									// Indexer assignment lets a later parameter with the same name
									// overwrite an earlier one.
									transformInstance.DataSourceA.Settings[p.Name] = p.Value;
								}
							}
							
							// DataSourceB is set even when ReaderB is null, so GetDataSourceB then
							// returns null instead of throwing.
							transformInstance.DataSourceB = new DataTransformSource { Reader = options.ReaderB, Settings = new Dictionary<string, string>() };
							if (options.ReaderB != null)
							{
								foreach (var p in options.ReaderB.GetInitializationParameters() ?? Enumerable.Empty<Providers.ProviderParameter>())
								{
									transformInstance.DataSourceB.Settings[p.Name] = p.Value;
								}
							}

							// Captured by the commit handler and updated before each step, so the
							// catch block can report the step, target type and value in progress
							// when a row failed.
							string currentAction = string.Empty;
							Type targetType = null;
							object propertyValue = null;

							try
							{
								currentAction = "Setup()";
								// Runs once, before the reader delivers any row.
								transformInstance.Setup();

								// Runs for each row before the store commits it; returning false
								// drops the row.
								dataTable.BeforeStoreCommit += row =>
								{
									if (lookupConnections.Count > 0)
									{
										foreach (var lookup in lookupConnections.Values)
										{
											var appendColumns = dependencyTracker.LookupColumns.Values.Where(i => i.LookupName == lookup.Name).ToArray();
									
											foreach (var item in appendColumns)
											{
												// Rows with a null key are left unfilled; the key is
												// converted to the lookup's data type so it compares
												// with the helper's keys.
												if (row[lookup.FromColumn] != null)
												{
													DataTableStoreRow lookupRow;
													if (lookupTables[lookup.Name].TryGetValue(DataSchemaTypeConverter.ConvertTo(row[lookup.FromColumn], lookup.DataType), out lookupRow))
													{
														// Written under the lookup column's display name
														// from the helper row's LookupColumnName.
														row[item.ColumnDisplayNameA] = lookupRow[item.LookupColumnName];
													}
												}
											}
										}
									}

									// Row must be set before FilterRow, because the generated
									// accessors and the filter read through it.
									transformInstance.Row = row;

									currentAction = "FilterRow()";
									bool includeRow = transformInstance.FilterRow();

									if (includeRow)
									{
										currentAction = "BeginRow()";
										// BeginRow can also reject the row; only rows passing both
										// steps get override property values.
										includeRow = transformInstance.BeginRow();


										if (includeRow)
										{
											foreach (string name in customColumns.Keys)
											{
												propertyValue = null;
												currentAction = name;
												targetType = customColumns[name].SchemaItem.DataType;
												// Reading the property runs the calculated
												// expression or user getter against the current Row;
												// the value is converted to the target column's type
												// and written by ColumnName.
												propertyValue = customColumns[name].Property.GetValue(transformInstance, null);
												row[customColumns[name].SchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(propertyValue, targetType);
											}
										}
									}

									targetType = null;
									propertyValue = null;

									currentAction = "EndRow()";
									// EndRow runs for every row, including those rejected by
									// FilterRow or BeginRow.
									transformInstance.EndRow();

									return includeRow;
								};

								// The target's unique columns replace any key columns the table
								// was created with.
								dataTable.KeyColumns.Clear();
								foreach (var column in options.TargetSchema.GetUniqueColumns())
								{
									dataTable.KeyColumns.Add(column);
								}

								// Initialized with targetSchema, which holds dependencies but no
								// lookup or dynamic columns, so the reader supplies only columns
								// it owns.
								options.ReaderA.Initialize(targetSchema, options.ReaderA.Side);
                                // The override may replace GetDataTable; the generated default
                                // just calls reader.GetDataTable.
                                DataTableStore t = transformInstance.GetDataTable(dataTable, options.ReaderA);
								// ViewColumns is rebuilt from the target map in order, so
								// dependency-only columns loaded for the transform are not shown.
								t.ViewColumns.Clear();
								// Set ViewColumns to Target Columns
								foreach (DataSchemaItem item in options.TargetSchema.Map)
								{
									t.ViewColumns.Add(item.ColumnNameA, t.Columns.IndexOf(item.ColumnNameA));
								}

                                // Lookup tables are no longer needed once every row has been
                                // committed.
                                foreach (var lookup in lookupTables.Values)
                                {
                                    lookup.Dispose();
                                }

								return t;
							}
							catch (Exception ex)
							{
								DataTableStore errorStore = null;
								// With Runtime false, the exception carries an error table with
								// the same columns and the row being processed; with Runtime true
								// it carries null.
								if (!options.Runtime)
								{
									errorStore = new DataTableStore();
									foreach (DataTableStoreColumn c in dataTable.Columns)
									{
										errorStore.Columns.Add(new DataTableStoreColumn(c.DisplayName, c.ColumnName, c.DataType) { AllowDBNull = c.AllowDBNull, Unique = c.Unique });
									}

									if (transformInstance.Row != null)
									{
										errorStore.Rows.Add(new DataTableStoreRow(errorStore) { ItemArray = transformInstance.Row.ItemArray, ItemIdentifierData = transformInstance.Row.ItemIdentifierData });
									}
								}

                                // The partly filled table and the lookup tables are disposed
                                // before the exception leaves.
                                dataTable?.Dispose();

                                foreach (var lookup in lookupTables.Values)
                                {
                                    lookup?.Dispose();
                                }

								throw new DataTransformException(ex.Message, currentAction, targetType, propertyValue, errorStore, ex);
							}
							finally
							{
								// End runs whether loading succeeded or threw.
								transformInstance.End();
							}
						}
					}
				}

				// Lookup-only path: the handler fills lookup columns and keeps every row.
				dataTable.BeforeStoreCommit += row =>
				{
					if (lookupConnections.Count > 0)
					{
						foreach (var lookup in lookupConnections.Values)
						{
							var appendColumns = dependencyTracker.LookupColumns.Values.Where(i => i.LookupName == lookup.Name).ToArray();
						    
							foreach (var item in appendColumns)
							{
								if (row[lookup.FromColumn] != null)
								{
									DataTableStoreRow lookupRow;
									if (lookupTables[lookup.Name].TryGetValue(DataSchemaTypeConverter.ConvertTo(row[lookup.FromColumn], lookup.DataType), out lookupRow))
									{
										row[item.ColumnDisplayNameA] = lookupRow[item.LookupColumnName];
									}
								}
							}
						}
					}
					return true;
				};

				dataTable.KeyColumns.Clear();
				foreach (var column in options.TargetSchema.GetUniqueColumns())
				{
					dataTable.KeyColumns.Add(column);
				}

				// Same reader setup as the compiled path, but the read goes through the wrapper
				// that disposes the table if it throws.
				options.ReaderA.Initialize(targetSchema, options.ReaderA.Side);
                {
                    DataTableStore t = GetDataTable(options.ReaderA, dataTable);
                    t.ViewColumns.Clear();
                    // Set ViewColumns to Target Columns
                    foreach (DataSchemaItem item in options.TargetSchema.Map)
                    {
                        t.ViewColumns.Add(item.ColumnNameA, t.Columns.IndexOf(item.ColumnNameA));
                    }

                    return t;
                }
            }
            finally
            {
                // Runs on every exit from the try, including an early throw such as a duplicate
                // lookup name.
                foreach (var lookup in lookupTables.Values)
                {
                    lookup?.Dispose();
                }
            }
		}

        /// <summary>
        /// Loads ReaderB's rows and applies only its filter expression, compiled into a FilterRow
        /// override on a generated target accessor class. Columns the filter needs but the target
        /// lacks are loaded and then removed from ViewColumns.
        /// </summary>
        private static DataTableStore TransformTarget(TransformOptions options)
		{
			/* 
			 * 1. From the SchemaMap Work out any _additional_ dependencies we require..  
			 * 2. Construct the Source for the Expando Class, Build it, Create a new Instance, Wrap it in an _DataSourceRowInternal_ object.
			 * 3. If there is a filter apply it to the return datatable.
			 * 4. Map Source->Target applying any DataSourceRowInternal methods if provided
			 * 
			 * Dependencies for the transform that aren't in the SchemaMap, need a map entry, but then get removed.
			 */
            if (options.ReaderB == null)
            {
                options.Trace?.TraceError(BUILD_FAIL, 1);
                return null;
            }

			// With no filter, the reader's own SchemaMap is read directly through the disposing
			// wrapper.
			if (string.IsNullOrWhiteSpace(options.ReaderB.FilterExpression))
			{
				DataTableStore store = options.ReaderB.SchemaMap.GetDataTable(options.ReaderB.Side == DataSchemaSide.Source);
				store.RowCountUpdate = options.RowCountUpdate;
                store.ContinueLoad = options.ContinueLoad;
                return GetDataTable(options.ReaderB, store);
            }

			if (options.SourceSchema == null)
			{
				// Fills the local copy only, since options is a struct parameter.
				options.SourceSchema = options.ReaderB.GetDefaultDataSchema(true);
			}

            // The generated class holds only the FilterRow override; its text is also what the
            // tracker scans for column names.
            string filterColumn = CreateDataSourceRowOverrideCalculatedColumnsClass(new List<DataCalculatedColumn>(), CLASS_NAME, options.ReaderB?.FilterExpression);

			DependencyTracker dependencyTracker = new DependencyTracker();
			dependencyTracker.TrackDependencies(options.SourceSchema, options.TargetSchema, options.Lookups, filterColumn);
			
			// Get the Internal Map of all Columns required..
			var targetSchema = options.TargetSchema.ToValidBMap();
			
			// Add the additional transform dependencies required for the transform.
			foreach (var item in dependencyTracker.Dependencies.Values)
			{
				options.Trace?.TraceInformation("Info: Dependency detected adding source column: {0}", item.ColumnDisplayNameA);
				// Filter dependencies join the schema so the reader loads them.
				targetSchema.Map.Add(item);
			}

			DataTableStore dataTable = targetSchema.GetDataTable(options.ReaderB.Side == DataSchemaSide.Source);
			dataTable.RowCountUpdate = options.RowCountUpdate;
					
			string dataSourceRowInternal = CreateDataSourceRowInternalClass(targetSchema, options.ReaderB, DataSchemaSide.Target);
			// The filter class goes into the DataSourceRowInternal slot next to the accessor class
			// it derives from; the override slot is emptied.
			string dataSource = CodeTemplate.Get()
				.Replace("%Namespace%", NAMESPACE_NAME)
				.Replace("%DataSourceRowInternal%", dataSourceRowInternal + Environment.NewLine + filterColumn)
				.Replace("%DataSourceRowOverride%", string.Empty);
            
            Assembly assembly = DynamicAssemblyResolver.ResolveAssembly(dataSource);

            if (assembly == null)
            {
                string assemblyName = Path.GetRandomFileName();
                MetadataReference[] references = GetReferencedAssemblies(options.ReaderA, options.ReaderB);
                CSharpCompilation compilation = CSharpCompilation.Create(
                    assemblyName,
                    syntaxTrees: new[] { CSharpSyntaxTree.ParseText(dataSource) },
                    references: references,
                    options: new CSharpCompilationOptions(Microsoft.CodeAnalysis.OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release));

                using (var ms = new MemoryStream())
                {
                    var result = compilation.Emit(ms);

                    if (!result.Success)
                    {
                        IEnumerable<Diagnostic> failures = result.Diagnostics.Where(diagnostic =>
                            diagnostic.IsWarningAsError ||
                            diagnostic.Severity == DiagnosticSeverity.Error).ToList();

                        List<string> errorMessages = failures.Select(error =>
                        {
                            LinePosition pos = error.Location.GetLineSpan().StartLinePosition;
                            return string.Format(BUILD_FAIL_MESSAGE, (pos.Line + 1), (pos.Character + 1), error.Id, error.GetMessage());
                        }).ToList();

                        // SourceCode holds just the filter class text, while the line numbers
                        // refer to the whole generated source.
                        var ex = new CompileException("Dynamic Columns - Compile Error [TransformTarget]") { SourceCode = filterColumn };
                        ex.Messages.Add(string.Format(BUILD_FAIL, errorMessages.Count));
                        ex.Messages.AddRange(errorMessages.ToArray());
                        // StartLinePosition gives the same zero-based line and character as
                        // Span.Start in the source path.
                        ex.Errors = failures.Select(e => new CompileExceptionErrorItem() { ErrorText = e.GetMessage(), LineNo = e.Location.GetLineSpan().StartLinePosition.Line, ColumnNo = e.Location.GetLineSpan().StartLinePosition.Character }).ToList();
                        throw ex;
                    }

                    ms.Seek(0, SeekOrigin.Begin);

                    assembly = Assembly.Load(ms.ToArray());
                    DynamicAssemblyResolver.AddAssembly(dataSource, assembly);
                }
            }

            if (assembly != null)
            {
                var type = assembly.GetType("Belverel.DataSync.DynamicColumns.DataSourceRowOverride");
				
				if (type != null)
				{
                    options.Trace?.TraceInformation(BUILD_SUCCESS);

                    // The instance is typed as IDataTargetRow, which exposes Row and FilterRow.
                    IDataTargetRow transformInstance = Core.InstanceHelper.CreateInstance<IDataTargetRow>(type);
					string currentAction = string.Empty;
					Type targetType = null;
					object propertyValue = null;

					try
					{
						// Assigned rather than added, so this handler replaces any delegate
						// already on the table; its result decides whether each row is kept.
						dataTable.BeforeStoreCommit = row =>
						{
							transformInstance.Row = row;

							currentAction = "FilterRow()";
							bool includeRow = transformInstance.FilterRow();
							targetType = null;
							propertyValue = null;
							return includeRow;
						};

						dataTable.KeyColumns.Clear();
						foreach (var column in options.TargetSchema.GetUniqueColumns())
						{
							dataTable.KeyColumns.Add(column);
						}

						options.ReaderB.Initialize(targetSchema, options.ReaderB.Side);

						// Unlike the source path, the read goes straight to the reader with no
						// overridable GetDataTable.
						DataTableStore t = options.ReaderB.GetDataTable(dataTable);
						foreach (DataSchemaItem item in dependencyTracker.Dependencies.Values)
						{
							// Dependencies were loaded only for the filter and are removed from
							// the view by column name.
							t.ViewColumns.Remove(item.ColumnName);
						}

						return t;
					}
					catch (Exception ex)
					{
						DataTableStore errorStore = null;
						if (!options.Runtime)
						{
							errorStore = new DataTableStore();
							foreach (DataTableStoreColumn c in dataTable.Columns)
							{
								errorStore.Columns.Add(new DataTableStoreColumn(c.DisplayName, c.ColumnName, c.DataType) { AllowDBNull = c.AllowDBNull, Unique = c.Unique });
							}

							if (transformInstance.Row != null)
							{
								errorStore.Rows.Add(new DataTableStoreRow(errorStore) { ItemArray = transformInstance.Row.ItemArray, ItemIdentifierData = transformInstance.Row.ItemIdentifierData });
							}
						}

                        dataTable?.Dispose();
						
						// One level of InnerException is unwrapped, so the message shows the
						// underlying error when the failure arrives wrapped.
						var exInner = ex.InnerException;
						if (exInner != null)
						{
							throw new DataTransformException(exInner.Message, currentAction, targetType, propertyValue, errorStore, exInner);
						}
                        throw new DataTransformException(ex.Message, currentAction, targetType, propertyValue, errorStore, ex);
					}
				}
			}

			// Reached only when the generated assembly has no DataSourceRowOverride type.
			throw new InvalidOperationException("Assembly Generation Error in TransformTarget!");
		}

		/// <summary>
		/// Emits a partial class deriving from DataSourceRowInternal with one read-only property
		/// per calculated column and, when a filter is given, a FilterRow override. Names, type
		/// names and expressions are inserted verbatim, so they must already be valid C#.
		/// </summary>
		private static string CreateDataSourceRowOverrideCalculatedColumnsClass(ICollection<DataCalculatedColumn> calculatedColumns, string className, string filterExpression)
		{
			var dataCode = new StringBuilder();

			dataCode.AppendFormat("\tpartial class {0} : Belverel.DataSync.DynamicColumns.DataSourceRowInternal\r\n", className);
			dataCode.Append("\t{\r\n");
			if (calculatedColumns != null && calculatedColumns.Count > 0)
			{
				foreach (DataCalculatedColumn column in calculatedColumns)
				{
					// Name Total, DataType System.Decimal and Expression Price * Qty give: public
					// decimal? Total { get { ASSERTSTACKOVERFLOW(); return
					// (decimal?)DataSchemaTypeConverter.ConvertTo(Price * Qty, typeof(decimal?));
					// } }. allowNull is passed as true, so value types become nullable, and
					// doubled braces are literal braces in the format.
					string code = string.Format(CultureInfo.InvariantCulture, "\t\tpublic {0} {1} {{ get {{ ASSERTSTACKOVERFLOW(); return ({0})DataSchemaTypeConverter.ConvertTo({2}, typeof({0})); }} }}\r\n", TypeShortName(column.DataType, true), column.Name, column.Expression);
				    dataCode.Append(code);
                }
			}

            if (!string.IsNullOrWhiteSpace(filterExpression))
            {
                // The filter expression becomes a FilterRow override whose result passes through
                // ConvertTo<bool>, replacing the base FilterRow that keeps every row.
                string filterCode = string.Format(CultureInfo.InvariantCulture, "\t\tpublic override bool FilterRow() {{ ASSERTSTACKOVERFLOW(); return DataSchemaTypeConverter.ConvertTo<bool>({0}); }}\r\n", filterExpression);
                dataCode.Append(filterCode);
            }

            dataCode.Append("\t}\r\n");

			return dataCode.ToString();
		}

		/// <summary>
		/// Without user code an empty partial still declares DataSourceRowOverride, so the lookup
		/// by type name finds the class even when no calculated columns exist.
		/// </summary>
		private static string CreateDataSourceRowOverrideClass(string transformCode)
		{
			if (string.IsNullOrWhiteSpace(transformCode))
			{
				return "\tpartial class DataSourceRowOverride : Belverel.DataSync.DynamicColumns.DataSourceRowInternal {}\r\n";
			}
			// User code gets a leading tab per line and is otherwise left as given.
			return Indent(transformCode);
		}

		/// <summary>
		/// Emits the source-side base class that user code derives from: context properties, typed
		/// column accessors and the virtual lifecycle hooks that TransformSource calls.
		/// </summary>
		private static string CreateDataSourceRowInternalClass(DataSchema schema, IDataSourceReader readerA, IDataSourceReader readerB)
		{
			var result = new StringBuilder();
			// Implements IDataSourceRow, the interface TransformSource casts the created instance
			// to.
			result.Append("\tclass DataSourceRowInternal : Belverel.DataSync.Engine.DataSourceRowInternalBase, IDataSourceRow \r\n");
			result.Append("\t{\r\n");

			result.Append("\t\t/// <summary>\r\n");
			result.Append("\t\t/// Returns the current Row that is being processed. \r\n");
			result.Append("\t\t/// </summary>\r\n");
			result.Append("\t\tpublic DataTableStoreRow Row { get; set; }\r\n");

			result.Append("\t\t/// <summary>\r\n");
			result.Append("\t\t/// Provides access to all Rows from the DataSource. \r\n");
			result.Append("\t\t/// </summary>\r\n");
			// Table reads Row.Table, so it works only while a row is set.
			result.Append("\t\tpublic DataTableStore Table { get { return Row.Table; } }\r\n");
			
			result.Append("\t\t/// <summary>\r\n");
			result.Append("\t\t/// Provides a set of methods which help you trace your code. \r\n");
			result.Append("\t\t/// </summary>\r\n");
			result.Append("\t\tpublic ITraceWriter Trace { get; set; }\r\n");
            result.Append(Environment.NewLine);

            result.Append("\t\t/// <summary>\r\n");
            result.Append("\t\t/// Provides a set of methods which help you get static values from a remote service. \r\n");
            result.Append("\t\t/// </summary>\r\n");
            result.Append("\t\tpublic IValueStoreService ValueStoreService { get; set; }\r\n");
            result.Append(Environment.NewLine);

            result.Append("\t\t/// <summary>\r\n");
            result.Append("\t\t/// Provides access to the DataSource A Provider Class. \r\n");
            result.Append("\t\t/// </summary>\r\n");
            // GetDataSourceA returns the reader cast to its concrete type so transform code can
            // call provider-specific members; with no reader the return type is IDataSourceReader.
            result.AppendFormat("\t\tpublic {0} GetDataSourceA() {{ return DataSourceA.Reader as {0}; }}\r\n", readerA != null ? readerA.GetType().FullName : "IDataSourceReader");

            result.Append("\t\t/// <summary>\r\n");
			result.Append("\t\t/// Provides access to the DataSource B Provider Class. \r\n");
			result.Append("\t\t/// </summary>\r\n");
			result.AppendFormat("\t\tpublic {0} GetDataSourceB() {{ return DataSourceB.Reader as {0}; }}\r\n", readerB != null ? readerB.GetType().FullName : "IDataSourceReader");
            result.Append(Environment.NewLine);

            var columns = new Dictionary<string, DataSchemaItem>();
			// Dynamic items are skipped because their values come from the override, not from Row;
			// items without ColumnNameA get no accessor.
			foreach (var item in schema.Map.FindAll(c => !c.Dynamic))
			{
				if (item.ColumnNameA != null)
				{
					// The first item per display name wins; later duplicates are ignored.
					if (!columns.ContainsKey(item.ColumnDisplayNameA))
					{
                        columns.Add(item.ColumnDisplayNameA, item);
                    }
				}
			}

			foreach (var name in columns.Keys)
			{
                var dsi = columns[name];
                // Display name Unit Price, ColumnName unit_price, DataType System.Decimal and
                // AllowNull true give public decimal? UnitPrice { get { return
                // (decimal?)Row["unit_price"]; } }.
                result.AppendFormat("\t\tpublic {0} {2} {{ get {{ return ({0})Row[\"{1}\"]; }} }}\r\n", TypeShortName(dsi.DataType.ToString(), dsi.AllowNull), EscapeQuotes(dsi.ColumnName), FixPropertyName(name));
			}

            result.Append(Environment.NewLine);
            result.Append("\t\t/// <summary>\r\n");
            result.Append("\t\t/// Called when this object is setup. \r\n");
            result.Append("\t\t/// </summary>\r\n");
            result.Append("\t\tpublic virtual void Setup() /* Override Setup to handle any Startup Initialization. */ { }\r\n");
            result.Append("\t\t/// <summary>\r\n");
            result.Append("\t\t/// Called after all rows have been processed and before we return. \r\n");
            result.Append("\t\t/// </summary>\r\n");
            result.Append("\t\tpublic virtual void End() /* Override End to handle any clean up at the end. */ { }\r\n");

            result.Append("\t\t/// <summary>\r\n");
            result.Append("\t\t/// Called at the start of each row by the system to filter records. \r\n");
            result.Append("\t\t/// </summary>\r\n");
            // The base FilterRow keeps every row; a filter expression replaces it through the
            // generated override.
            result.Append("\t\tpublic virtual bool FilterRow() /* Do not Override FilterRow */ { return true; }\r\n");
			
			result.Append("\t\t/// <summary>\r\n");
			result.Append("\t\t/// Called at the start of each row. \r\n");
			result.Append("\t\t/// </summary>\r\n");
			result.Append("\t\tpublic virtual bool BeginRow() /* Override BeginRow to handle any Initialization on each row. */ { return true; }\r\n");
			
			result.Append("\t\t/// <summary>\r\n");
			result.Append("\t\t/// Called at the end of each row. \r\n");
			result.Append("\t\t/// </summary>\r\n");
			result.Append("\t\tpublic virtual void EndRow() /* Override EndRow to handle any Cleanup on each row. */ { } \r\n");

            result.Append("\t\t/// <summary>\r\n");
            result.Append("\t\t/// Called to Load the Data from the Source. \r\n");
            result.Append("\t\t/// </summary>\r\n");
            // Default loading delegates to the reader; user code may override it.
            result.Append("\t\tpublic virtual DataTableStore GetDataTable(DataTableStore dt, IDataSourceReader reader) /* Override GetDataTable to handle any Custom DataTable Loading. */ { return reader.GetDataTable(dt); } \r\n");
            result.Append("\t}\r\n");

			return result.ToString();
		}

		/// <summary>
		/// Emits the target-side accessor class: Row, a FilterRow that keeps every row, and one
		/// expression-bodied property per column mapped on both sides.
		/// </summary>
		private static string CreateDataSourceRowInternalClass(DataSchema schema, IDataSourceReader reader, DataSchemaSide side)
		{
			var result = new StringBuilder();
			// Implements IDataTargetRow, the type TransformTarget creates the instance as.
			result.AppendFormat("\tclass DataSourceRowInternal : Belverel.DataSync.Engine.DataSourceRowInternalBase, IDataTargetRow \r\n", Array.Empty<object>());
			result.Append("\t{\r\n");

            result.AppendLine();
			result.Append("\t\tpublic DataTableStoreRow Row { get; set; }\r\n");
			result.Append("\t\tpublic virtual bool FilterRow() { return true; }\r\n");
            result.AppendLine();

			var columns = new Dictionary<string, DataSchemaItem>();
			foreach (DataSchemaItem item in schema.Map)
			{
				// Only items mapped on both sides get an accessor; keyed by ColumnDisplayNameB, a
				// later item with the same name replaces an earlier one, unlike the first-wins
				// rule of the source variant.
				if (item.ColumnNameB != null && item.ColumnNameA != null)
				{
					columns[item.ColumnDisplayNameB] = item;
				}
			}

			foreach (var name in columns.Keys)
			{
				var dsi = columns[name];
				// The property is named from the B display name but reads Row by ColumnName.
				result.AppendFormat("\t\tpublic {0} {2} => ({0})Row[\"{1}\"];\r\n", TypeShortName(dsi.DataType.ToString(), dsi.AllowNull), EscapeQuotes(dsi.ColumnName), FixPropertyName(name));
			}

			result.Append("\t}\r\n");

			return result.ToString();
		}

		/// <summary>
		/// Returns null or empty input unchanged; otherwise every line gets a leading tab and ends
		/// with Environment.NewLine, so mixed line endings come out uniform.
		/// </summary>
		private static string Indent(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			string result = string.Empty;

			using (TextReader reader = new StringReader(value))
			{
				string line;

				while ((line = reader.ReadLine()) != null)
				{
					result += "\t" + line + Environment.NewLine;
				}
			}

			return result;
		}

		/// <summary>
		/// Prepares code for dependency matching: each line is trimmed, and blank lines and those
		/// starting with using, // or # are dropped. A using statement line goes too, so a column
		/// named only there is not detected; trailing comments on code lines stay.
		/// </summary>
		private static string StripUsingLines(string value)
		{
			string result = string.Empty;

			if (!string.IsNullOrEmpty(value))
			{
				using (TextReader reader = new StringReader(value))
				{
					string line;

					while ((line = reader.ReadLine()) != null)
					{
						line = line.Trim();
						if (!line.StartsWith("using", StringComparison.Ordinal) &&
                            !line.StartsWith("//", StringComparison.Ordinal) &&
                            !line.StartsWith("///", StringComparison.Ordinal) &&
                            !line.StartsWith("#", StringComparison.Ordinal) &&
                            !string.IsNullOrWhiteSpace(line))
						{
							result += line + Environment.NewLine;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Maps a CLR type name to the C# spelling used in generated source, adding ? to value
		/// types when allowNull is true. System.Int32 with allowNull gives int?, while
		/// System.String always gives string.
		/// </summary>
		private static string TypeShortName(string value, bool allowNull)
		{
			switch (value)
			{
				case "System.String":
					return "string";
				
                case "System.String[]":
					return "string []";
				
                case "System.DateTime":
					return "DateTime" + ((allowNull) ? "?" : string.Empty);
				
                case "System.Boolean":
					return "bool" + ((allowNull) ? "?" : string.Empty);
				
                case "System.Double":
					return "double" + ((allowNull) ? "?" : string.Empty);

                case "System.Single":
                    return "Single" + ((allowNull) ? "?" : string.Empty);

                case "System.Decimal":
					return "decimal" + ((allowNull) ? "?" : string.Empty);

				case "System.Int64":
					return "long" + ((allowNull) ? "?" : string.Empty);

				case "System.Int32":
					return "int" + ((allowNull) ? "?" : string.Empty);

				case "System.Int32[]":
					return "int[]";

				case "System.Int16":
					return "short" + ((allowNull) ? "?" : string.Empty);

				case "System.Byte":
					return "byte" + ((allowNull) ? "?" : string.Empty);

				case "System.Byte[]":
					return "byte[]";

				case "System.Guid":
					return "Guid" + ((allowNull) ? "?" : string.Empty);

				case "Belverel.DataSync.Date":
					return "Belverel.DataSync.Date" + ((allowNull) ? "?" : string.Empty);

				// Unlisted names such as System.TimeSpan are emitted as given, with no nullable
				// marker.
				default:
					return value;
			}
		}

		/// <summary>
		/// Turns a column display name into a C# identifier: Unit Price gives UnitPrice, 2nd Qty
		/// gives _2ndQty, and % keeps no characters, so its UTF-8 byte is written in hex as _25.
		/// </summary>
		private static string FixPropertyName(string value)
		{
			if (value == null)
			{
				return string.Empty;
			}

			string result = string.Empty;

			foreach (var c in value)
			{
				if (VALID_CHARS.IndexOf(c.ToString(), StringComparison.OrdinalIgnoreCase) != -1)
				{
					result += c.ToString();
				}
			}

			// The hex fallback also covers an empty string, which becomes a lone underscore, so
			// result[0] below always exists.
			if (result.Length == 0)
			{
				foreach (var b in Encoding.UTF8.GetBytes(value))
				{
					result += string.Format(CultureInfo.InvariantCulture, "{0:X2}", b);
				}
				result = "_" + result;
			}

			if (char.IsDigit(result[0]))
			{
				result = "_" + result;
			}

			// Compared case-sensitively with ReservedWords; a match gets one leading underscore.
			foreach (string s in ReservedWords.ToList())
			{
				if (result.Equals(s))
				{
					result = "_" + result;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Escapes double quotes so a column name can sit inside the generated string literal
		/// passed to Row.
		/// </summary>
		private static string EscapeQuotes(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				return value.Replace("\"", "\\\"");
			}
			return value;
		}

		/// <summary>
		/// Makes the user's class declaration partial so it merges with the calculated-columns
		/// partial. The first alternative matches an existing partial declaration, which is
		/// replaced by itself rather than doubled.
		/// </summary>
		private static string FixTransformCode(string code)
		{
			if (!string.IsNullOrWhiteSpace(code))
			{
				return Regex.Replace(code, "partial class DataSourceRowOverride|class DataSourceRowOverride", "partial class DataSourceRowOverride", RegexOptions.Multiline);
			}
			return code;
		}
        
        /// <summary>
        /// Builds the compiler's reference list from the assemblies loaded in the current domain
        /// plus files declared by the reader providers, trying each path as given, then beside this
        /// product's assembly, then in the runtime directory.
        /// </summary>
        private static MetadataReference[] GetReferencedAssemblies(IDataSourceReader readerA, IDataSourceReader readerB)
        {
            Dictionary<string, Assembly> uniqueAssemblies = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
            List<MetadataReference> references = new List<MetadataReference>();

            string frameworkAssemblyPath = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            string currentAssemblyPath = Path.GetDirectoryName(typeof(ProductInfo).Assembly.Location);
            
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string assemblyName = assembly.GetName().Name;
                if (!uniqueAssemblies.ContainsKey(assemblyName) && !assembly.IsDynamic && assembly.GetName().Version.ToString(4) != "0.0.0.0")
                {
                    uniqueAssemblies.Add(assemblyName, assembly);
                }
            }
            
            foreach (Assembly assembly in uniqueAssemblies.Values)
            {
                // Assemblies loaded from bytes, such as earlier compiled transforms, have an empty
                // Location and are skipped.
                if (!String.IsNullOrEmpty(assembly.Location))
                {
                    if (File.Exists(assembly.Location))
                    {
                        references.Add(MetadataReference.CreateFromFile(assembly.Location));
                        continue;
                    }
                    else if (File.Exists(Path.Combine(currentAssemblyPath, assembly.Location)))
                    {
                        references.Add(MetadataReference.CreateFromFile(Path.Combine(currentAssemblyPath, assembly.Location)));
                        continue;
                    }
                    else if (File.Exists(Path.Combine(frameworkAssemblyPath, assembly.Location)))
                    {
                        references.Add(MetadataReference.CreateFromFile(Path.Combine(frameworkAssemblyPath, assembly.Location)));
                        continue;
                    }
                }
            }

            // We also need to include any assembly references specified by the Data Provider...
            List<string> dataSourceAssemblyReferences = new List<string>();
            // Provider-declared references are added after the loaded assemblies; a file found in
            // none of the three places is left out without error.
            GetDataSourceReferencedAssemblies(dataSourceAssemblyReferences, readerA);
            GetDataSourceReferencedAssemblies(dataSourceAssemblyReferences, readerB);

            foreach (string assemblyLocation in dataSourceAssemblyReferences)
            {
                if (File.Exists(assemblyLocation))
                {
                    references.Add(MetadataReference.CreateFromFile(assemblyLocation));
                    continue;
                }
                else if (File.Exists(Path.Combine(currentAssemblyPath, assemblyLocation)))
                {
                    references.Add(MetadataReference.CreateFromFile(Path.Combine(currentAssemblyPath, assemblyLocation)));
                    continue;
                }
                else if (File.Exists(Path.Combine(frameworkAssemblyPath, assemblyLocation)))
                {
                    references.Add(MetadataReference.CreateFromFile(Path.Combine(frameworkAssemblyPath, assemblyLocation)));
                    continue;
                }
            }

            return references.ToArray();
        }

        /// <summary>
        /// Collects AssemblyReference values from DataTransformAssemblyReferenceAttribute on the
        /// reader's type. A file of that name beside the assembly defining the attribute is
        /// preferred; otherwise the value is kept as given.
        /// </summary>
        private static void GetDataSourceReferencedAssemblies(ICollection<string> assemblies, IDataSourceReader dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            string currentAssemblyPath = Path.GetDirectoryName(typeof(DataTransformAssemblyReferenceAttribute).Assembly.Location);
            foreach (var attribute in dataSource.GetType().GetCustomAttributes<DataTransformAssemblyReferenceAttribute>())
            {
				if (!string.IsNullOrEmpty(attribute.AssemblyReference) && !assemblies.Contains(attribute.AssemblyReference))
                {
                    string assemblyReferenceFullPath = Path.Combine(currentAssemblyPath, attribute.AssemblyReference);
					assemblies.Add(File.Exists(assemblyReferenceFullPath) ? assemblyReferenceFullPath : attribute.AssemblyReference);
				}
            }
		}

		/*
		* An Internal wrapper that catches all Exceptions and Disposes of the DataTableStore provided.
		*/
		private static DataTableStore GetDataTable(IDataSourceReader reader, DataTableStore store)
		{
			try
			{
				return reader.GetDataTable(store);
			}
			catch
			{
				store?.Dispose();
				// The store is disposed first, then the original exception is rethrown with its
				// stack trace intact.
				throw;
			}
		}

        /// <summary>
        /// True for any non-empty text, whitespace included.
        /// </summary>
        private static bool Any(string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Accepts typed collections such as ICollection&lt;DataLookup&gt; through covariance; null
        /// counts as empty.
        /// </summary>
        private static bool Any(IEnumerable<object> list)
        {
            return list != null && list.Any();
        }
        
        /// <summary>
        /// Finds columns the generated code refers to by whole-word matching of property names made
        /// with FixPropertyName, and sorts them into four groups. The groups are dependencies to
        /// load, lookup columns to fill, dynamic columns to add and code-referenced lookup columns.
        /// Each TrackDependencies call starts with four new dictionaries.
        /// </summary>
        private class DependencyTracker
        {
            /// <summary>
            /// Source columns or lookup keys the code needs but the target lacks, keyed by
            /// ColumnName.
            /// </summary>
            public Dictionary<string, DataSchemaItem> Dependencies { get; private set; }
            /// <summary>
            /// Lookup columns to fill per row, keyed by display name.
            /// </summary>
            public Dictionary<string, DataSchemaItem> LookupColumns { get; private set; }
            /// <summary>
            /// Dynamic target items, collected only when code is present.
            /// </summary>
            public Dictionary<string, DataSchemaItem> DynamicColumns { get; private set; }
            /// <summary>
            /// Lookup columns the code names but the target lacks; TransformSchema keeps these out
            /// of its new dynamic columns.
            /// </summary>
            public Dictionary<string, DataSchemaItem> DynamicDependencies { get; private set; }
            	        
            public void TrackDependencies(DataSchema sourceSchema, DataSchema targetSchema, ICollection<DataLookup> lookups, string transformCode)
            {
                Dependencies = new Dictionary<string, DataSchemaItem>();
                LookupColumns = new Dictionary<string, DataSchemaItem>();
                DynamicColumns = new Dictionary<string, DataSchemaItem>();
                DynamicDependencies = new Dictionary<string, DataSchemaItem>();

				if (!string.IsNullOrWhiteSpace(transformCode))
                {
                    if (sourceSchema != null)
					{
						foreach (DataSchemaItem item in sourceSchema.Map)
						{
							// The name after FixPropertyName holds only letters, digits and
							// underscores, so it embeds in the pattern as is. The \b anchors stop
							// Price from matching inside UnitPrice, and matching is
							// case-sensitive.
							if (Regex.IsMatch(DataTransform.StripUsingLines(transformCode), @"\b" + DataTransform.FixPropertyName(item.ColumnDisplayNameA) + @"\b", RegexOptions.Multiline))
							{
								// A target column with the same display name is already loaded, so
								// it is not a dependency.
								if ((targetSchema.Map.Find(c => c.ColumnDisplayNameA == item.ColumnDisplayNameA) == null) && !Dependencies.ContainsKey(item.ColumnName))
								{
									Dependencies.Add(item.ColumnName, item.Copy(-1));
								}
							}
						}
					}
					if (targetSchema != null)
					{
						foreach (DataSchemaItem item in targetSchema.Map.Where(j => j.Dynamic))
						{
							if (!DynamicColumns.ContainsKey(item.ColumnName))
							{
								DynamicColumns.Add(item.ColumnName, item.Copy(-1));
							}
						}
					}
				}

				if (targetSchema != null)
				{
					// Every lookup column in the target is tracked whether or not code exists,
					// because its value must be filled per row.
					foreach (var lookupColumn in targetSchema.GetLookupColumns())
					{
						if (lookups != null)
						{
							DataLookup lookup = lookups.FirstOrDefault(l => l.Name == lookupColumn.LookupName);
							if (lookup != null)
							{
								// We need to see if theres a FromColumn to Add
								if (targetSchema.Map.Find(c => c.ColumnDisplayNameA == lookup.FromColumnDisplayName) == null)
								{
									// The FromColumn is the key read from each row; when the
									// target lacks it, it is loaded as a dependency.
									if (!Dependencies.ContainsKey(lookup.FromColumn))
									{
										Dependencies.Add(lookup.FromColumn, new DataSchemaItem() { ColumnName = lookup.FromColumn, ColumnNameA = lookup.FromColumn, ColumnDisplayNameA = lookup.FromColumnDisplayName, DataType = lookup.DataType , Length = -1});
									}
								}
							}
						}

						if (!LookupColumns.ContainsKey(lookupColumn.ColumnDisplayNameA))
						{
							LookupColumns.Add(lookupColumn.ColumnDisplayNameA, lookupColumn.Copy());
						}
					}

					if (!string.IsNullOrWhiteSpace(transformCode) && lookups != null)
					{
						foreach (DataLookup lookup in lookups)
						{
							foreach (DataLookupColumn lookupColumn in lookup.Columns)
							{
                                // A lookup column named in code but missing from the target is
                                // both filled per row and kept out of new dynamic columns.
                                if (Regex.IsMatch(DataTransform.StripUsingLines(transformCode), @"\b" + DataTransform.FixPropertyName(lookupColumn.Name) + @"\b", RegexOptions.Multiline))
								{
									if (targetSchema.Map.Find(c => c.ColumnDisplayNameA == lookupColumn.Name) == null)
									{
										if (!LookupColumns.ContainsKey(lookupColumn.Name))
										{
											LookupColumns.Add(lookupColumn.Name, lookupColumn.ToDataSchemaItem());
										}

										if (!DynamicDependencies.ContainsKey(lookupColumn.Name))
										{
											DynamicDependencies.Add(lookupColumn.Name, lookupColumn.ToDataSchemaItem());
										}

										// We need to see if theres a FromColumn to Add
										if (targetSchema.Map.Find(c => c.ColumnDisplayNameA == lookup.FromColumnDisplayName) == null)
										{
											if (!Dependencies.ContainsKey(lookup.FromColumn))
											{
												Dependencies.Add(lookup.FromColumn, new DataSchemaItem() { ColumnName = lookup.FromColumn, ColumnNameA = lookup.FromColumn, ColumnDisplayNameA = lookup.FromColumnDisplayName, DataType = lookup.DataType, Length = -1 });
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
   
        /// <summary>
        /// Inputs for TransformSchema; it has no target schema because the source schema is
        /// compared with itself.
        /// </summary>
        public struct TransformSchemaOptions
		{
            public ICollection<ProjectProperty> Properties;
			public DataSchema SourceSchema;
            public ICollection<DataCalculatedColumn> CalculatedColumns;
            public ICollection<DataLookup> Lookups;
			public IDataSourceReader ReaderA;
			public IDataSourceReader ReaderB;
			public string TransformCode;
			public ITraceWriter Trace;
		}

		/// <summary>
		/// Inputs for Transform. As a struct it is copied on each call, so fields a callee fills
		/// in, such as SourceSchema or Lookups, do not flow back to the caller.
		/// </summary>
		public struct TransformOptions
		{	
            public ICollection<ProjectProperty> Properties;
			public DataSchema SourceSchema;
			public DataSchema TargetSchema;
            public ICollection<DataCalculatedColumn> CalculatedColumns;
            public ICollection<DataLookup> Lookups;
			public IDataSourceReader ReaderA;
			public IDataSourceReader ReaderB;
			public string TransformCode;
			public ITraceWriter Trace;
			/// <summary>
			/// Attached to the loaded table as its RowCountUpdate callback.
			/// </summary>
			public Action<int> RowCountUpdate;
            public Func<int, bool> ContinueLoad;
            /// <summary>
            /// When true, a failed row yields an exception with no error table.
            /// </summary>
            public bool Runtime;
            public IValueStoreService ValueStoreService;
        }

        /// <summary>
        /// Inputs for Validate; TargetSchema has to be set, because both validation paths build
        /// from it.
        /// </summary>
        public struct ValidateTransformCodeOptions
        {
            public ICollection<ProjectProperty> Properties;
            public DataSchema SourceSchema;
            public DataSchema TargetSchema;
            public ICollection<DataCalculatedColumn> CalculatedColumns;
            public ICollection<DataLookup> Lookups;
            public IDataSourceReader ReaderA;
            public IDataSourceReader ReaderB;
            public string TransformCode;
            public ITraceWriter Trace;
        }
    }
}
