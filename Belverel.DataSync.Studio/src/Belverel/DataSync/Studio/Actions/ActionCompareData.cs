/*
 * Runs a data comparison between two readers on a background worker while a modal progress dialog
 * is shown, then hands the outcome to the UI context. DoCompare prepares both readers and any
 * automation instance on the calling thread, packs its arguments into ActionCompareDataState and
 * starts a BackgroundWorker whose DoWork runs RunCompare; the dialog stays up until
 * Worker_RunWorkerCompleted calls Complete. RunCompare loads side A, then loads or builds side B,
 * compares them and stores timings in Results, recording any exception in LastError instead of
 * letting it escape. The readers log back through LogEvent into the error, warning and information
 * lists, which DoCompare passes to DisplayCompareResults only when the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Properties;

namespace Belverel.DataSync.Studio.Actions
{
	class ActionCompareData : UIAction, IDataSourceLog
    {
        /// <summary>
        /// Filled by LogEvent from the readers while they load on the worker thread, and handed to
        /// DisplayCompareResults on success.
        /// </summary>
        readonly List<String> ErrorList = new List<string>();
        readonly List<String> WarningList = new List<string>(); 
        readonly List<String> InformationList = new List<string>();
        /// <summary>
        /// Written at the end of RunCompare on the worker thread and read by DoCompare after the
        /// dialog returns OK; table counts are 0 when loading failed or was cancelled.
        /// </summary>
        private DataStatistic Results;
        /// <summary>
        /// Progress dialog shared by DoCompare, the worker and the row-count callbacks; each
        /// DoCompare call creates a new one and disposes it in its finally block.
        /// </summary>
        private FCompare fCompare;

        /// <summary>
        /// Counts Error-severity events from LogEvent and is reported to automation as TotalErrors.
        /// </summary>
        public int ErrorCount { get ; set; }

        /// <summary>
        /// The base action does nothing and reports Failure; the A-to-B and B-to-A subclasses
        /// override it and call DoCompare.
        /// </summary>
        public override UIActionResult ExecuteAppAction(IUIContext state)
	    {
            return UIActionResult.Failure;
	    }

        /// <summary>
        /// Carries DoCompare's arguments to the worker thread as the RunWorkerAsync argument, so
        /// RunCompare does not depend on DoCompare's locals.
        /// </summary>
        class ActionCompareDataState
        {
            public IUIContext UIContext;
            public DataCompare DataCompare;
            public bool EmptyStringAndNullAreEqual;
            public ProjectAutomationBase AutomationInstance;
            public ICollection<DataCalculatedColumn> CalculatedColumns;
            public ICollection<DataLookup> Lookups;
            public IDataSourceReader DataSource;
            public IDataSourceReader DataTarget;
            public string DataSourceTransformCode;
            public string DataTargetTransformCode;
            public DataSchema Schema;
            public ITraceWriter Trace;
        }

        /// <summary>
        /// Returns Success only when the dialog closes with OK; a captured worker exception is
        /// rethrown here with its original stack, and any other outcome returns Failure.
        /// </summary>
        protected UIActionResult DoCompare(IUIContext state, DataSchema schema, ICollection<DataCalculatedColumn> calculatedColumns, ICollection<DataLookup> lookups, IDataSourceReader ds_1, IDataSourceReader ds_2, string dataSourceTransformCode, string dataTargetTransformCode, DataCompare dc, ITraceWriter trace)
		{
            trace.TraceInformation("========== Compare: Start ==========");

            fCompare = new FCompare();

            ProjectAutomationBase automationInstance = null;

            try
			{
                state.ClearCompareResults();

                // Readers first get the project properties; they are initialized again with the
                // schema once automation has had a chance to replace it.
                ds_1.Initialize(Project.Current.Properties);
                ds_2.Initialize(Project.Current.Properties);

                automationInstance = state.GetAutomationInstance();

                if (automationInstance != null)
                {
                    automationInstance.IsInteractive = true;
                    automationInstance.Trace = trace;
                    automationInstance.ValueStoreService = Project.Current.ValueStoreService;
                    // Keys are case-insensitive, so two project properties whose names differ only
                    // by case make Add throw.
                    automationInstance.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    automationInstance.ProjectName = Project.Current.ProjectName;
                    automationInstance.SchemaMap = schema.Copy();

                    foreach (var p in Project.Current.Properties)
                    {
                        automationInstance.Properties.Add(p.Name, p.Value);
                    }

                    automationInstance.SetDataSourceA(ds_1);
                    automationInstance.SetDataSourceB(ds_2);

                    Trace.TraceInformation("Automation: Start()");

                    automationInstance.Start();

                    // Whatever schema automation returns from GetDataSchema replaces the one
                    // passed in for the rest of the compare.
                    schema = automationInstance.GetDataSchema(schema).Copy();                                       
                }

                // Sides follow each reader's project role: for A-to-B ds_1 is SourceData and gets
                // A, ds_2 is DestData and gets B; for B-to-A ds_1 is DestData and gets B, ds_2 is
                // SourceData and gets A.
                ds_1.Initialize(schema.Copy(), ds_1 == Project.Current.SourceData ? DataSchemaSide.A : DataSchemaSide.B);
                ds_2.Initialize(schema.Copy(), ds_2 == Project.Current.DestData ? DataSchemaSide.B : DataSchemaSide.A);

                state.UpdateDataSourceAPropertyGrid();
                state.UpdateDataSourceBPropertyGrid();

                // RunWorkerCompleted is raised on the UI thread because the worker is started from
                // it, and ShowDialog below pumps messages until Complete closes the dialog.
                using (var bgw = new BackgroundWorker())
                {
                    bgw.DoWork += Worker_DoWork;
                    bgw.RunWorkerCompleted += Worker_RunWorkerCompleted;

                    bgw.RunWorkerAsync(new ActionCompareDataState {UIContext = state, DataCompare = dc, EmptyStringAndNullAreEqual = Project.Current.EmptyStringAndNullAreEqual, AutomationInstance = automationInstance, CalculatedColumns = calculatedColumns, Lookups = lookups, DataSource = ds_1, DataTarget = ds_2, DataSourceTransformCode = dataSourceTransformCode, DataTargetTransformCode = dataTargetTransformCode, Schema = schema, Trace = trace });

                    // Blocks on the modal dialog; Worker_RunWorkerCompleted passes OK when no
                    // error was captured and Abort otherwise.
                    if (fCompare.ShowDialog(state.MainForm) == DialogResult.OK)
                    {
                        state.DisplayCompareResults(dc, automationInstance, ErrorList, WarningList, InformationList, Results);
						
                        return UIActionResult.Success;
					}
                    
                    // For any other result, automation is told of the failure, with a null
                    // ExceptionObject when nothing was captured.
                    if (automationInstance != null)
                    {
                        automationInstance.Error(new ProjectAutomationException() {ExceptionObject = LastError?.SourceException});
                    }

                    // ExceptionDispatchInfo.Throw keeps the worker's stack trace; with no captured
                    // error, execution falls through to Failure.
                    LastError?.Throw();
				}
			}
			finally
			{
				if (fCompare != null)
				{
					fCompare.Dispose();
				}
			}

	        return UIActionResult.Failure;
		}

        void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set only by exceptions thrown after RunCompare's try block, such as from
            // AfterCompare or End; an error already captured inside RunCompare takes precedence.
            if (e.Error != null && LastError == null)
            {
                LastError = ExceptionDispatchInfo.Capture(e.Error);
            }

            fCompare.Complete( LastError == null ? DialogResult.OK : DialogResult.Abort );
        }

	    void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A missing or wrong-typed argument skips the work, and the completion handler then
            // reports OK.
            var state = e.Argument as ActionCompareDataState;

            if (state != null)
            {
                RunCompare(fCompare, state);
            }
        }

        /// <summary>
        /// The fCompare parameter is the same dialog as the field. Both tables are disposed and set
        /// to null whenever loading throws or the user stops before the compare, so Results then
        /// reports zero rows for them.
        /// </summary>
        private void RunCompare(FCompare fCompare, ActionCompareDataState state)
        {
            var tTotal = new Stopwatch();
            var tSourceA = new Stopwatch();
            var tSourceB = new Stopwatch();
            var tCompare = new Stopwatch();

            DataTableStore dt1 = null;
            DataTableStore dt2 = null;

            try
            {
                tTotal.Start();

                // Readers report their events back through LogEvent while loading.
                state.DataSource.Log = this;
                state.DataTarget.Log = this;

                // Side A is loaded with the calculated columns, lookups and source transform code,
                // and is timed by tSourceA.
                dt1 = GetDataTable(fCompare, state.CalculatedColumns, state.Lookups, state.DataSource, state.DataTarget, state.Schema, tSourceA, state.DataSourceTransformCode, state.Trace, UpdateRowCountA);

                // If DT1 is empty exit.
                if (dt1.Rows.Count == 0 && !state.DataTarget.EnableDelete)
                {
                    tSourceB.Start();
                    
                    try
                    {
                        // Side B is not read at all here; an empty table built from the schema
                        // takes its place, and tSourceB times only that.
                        dt2 = state.Schema.GetDataTable(state.DataSource.Side == DataSchemaSide.A);
                    }
                    finally
                    {
                        tSourceB.Stop();
                    }
                }
                else
                {
                    // In an incremental mode a target that supports it loads only the rows
                    // whose keys appear in side A.
                    if ((Project.Current.SyncOption == SynchronisationOption.SyncAtoBIncremental || Project.Current.SyncOption == SynchronisationOption.SyncBtoAIncremental) && state.DataTarget.SupportsIncrementalReconciliation)
                    {
                        tSourceB.Start();
                        // The flag is true when the first reader is side A, as in an A-to-B
                        // compare.
                        var dtdest = state.Schema.GetDataTable(state.DataSource.Side == DataSchemaSide.A);
                        dtdest.RowCountUpdate = UpdateRowCountB;
	                    // Loading stops once the dialog's Continue turns false; the row count
	                    // argument is ignored.
	                    dtdest.ContinueLoad = (count) => fCompare.Continue;

                        try
                        {
                            var keySet = dt1.AsKeySet(state.Schema);
                            dt2 = state.DataTarget.GetDataTable(dtdest, keySet);
                        }
                        catch
                        {
                            // The table prepared for loading is disposed only on failure; the
                            // rethrown exception is recorded by the outer catch.
                            dtdest?.Dispose();
                            throw;
                        }
                        finally
                        {
                            tSourceB.Stop();
                        }
                    }
                    else
                    {
                        // Side B gets no calculated columns or lookups, the readers are passed in
                        // swapped order, and the target transform code is used, which B-to-A fills
                        // with the source transform code.
                        dt2 = GetDataTable(fCompare, null, null, state.DataTarget, state.DataSource, state.Schema, tSourceB, state.DataTargetTransformCode, state.Trace, UpdateRowCountB);
                    }
                }

                if (dt1 == null)
                    throw new ArgumentException("DT1 is NULL");

                if (dt2 == null)
                    throw new ArgumentException("DT2 is NULL");

                UpdateRowCountA(dt1.Rows.Count);
                UpdateRowCountB(dt2.Rows.Count);

                state.Trace.TraceInformation("Data source A: Total Rows:{0} in {1}", dt1.Rows.Count, tSourceA.Elapsed);
                state.Trace.TraceInformation("Data source B: Total Rows:{0} in {1}", dt2.Rows.Count, tSourceB.Elapsed);

                var compareSettings = DataCompareSettings.Default;

                // Project options override the defaults; the empty-string-versus-null choice comes
                // from the value captured in DoCompare.
                compareSettings.IgnoreWhiteSpace = Project.Current.IgnoreWhiteSpace;
                compareSettings.IgnoreInvalidXmlChars = Project.Current.IgnoreInvalidXmlChars;
                compareSettings.IgnoreCase = Project.Current.IgnoreCase;
                compareSettings.EmptyStringAndNullAreEqual = state.EmptyStringAndNullAreEqual;

                if (state.AutomationInstance != null)
                {
                    // Automation sees both loaded tables and the settings before any differences
                    // are searched.
                    state.AutomationInstance.BeforeCompare(new ProjectAutomationLoadResult()
                    {
                        TableA = dt1,
                        TableB = dt2,
                        CompareSettings = compareSettings
                    });
                }

                fCompare.StartCompare();

                // When Continue is false the user stopped the run, so the compare is skipped and
                // both tables are released.
                if (fCompare.Continue)
                {
                    try
                    {
                        tCompare.Start();

                        fCompare.UpdateStatus("Searching for Differences");

                        state.DataCompare.Compare(dt1, dt2, state.Schema, compareSettings);

                        if (dt1.DuplicateKeys.Count > 0)
                        {
                            state.Trace.TraceWarning( "Data source A contains {0} Duplicate Key values.", dt1.DuplicateKeys.Count);
                        }

                        if (dt2.DuplicateKeys.Count > 0)
                        {
                            state.Trace.TraceWarning("Data source B contains {0} Duplicate Key values.", dt2.DuplicateKeys.Count);
                        }

                        if (state.DataCompare.HasChanges())
                        {
                            // The Add figure comes from Missing and the Delete figure from Added.
                            state.Trace.TraceInformation("========== Compare: Result Add:{0}, Update:{1}, Delete:{2} ==========",
                                state.DataCompare.Missing.Count, 
                                state.DataCompare.Changed.Count,
                                state.DataCompare.Added.Count);
                        }
                        else
                        {
                            state.Trace.TraceInformation("========== Compare: Result [No Change] ==========");
                        }   
                    }             
                    finally
                    {
                        tCompare.Stop();
                    }
                } 
                else
                {
                    dt1?.Dispose();
                    dt1 = null;

                    dt2?.Dispose();
                    dt2 = null;
                }
            }
            catch (Exception ex)
            {
                // Captured so that DoCompare can rethrow it on the UI thread; the worker itself
                // then ends normally.
                LastError = ExceptionDispatchInfo.Capture( ex );

                dt1?.Dispose();
                dt1 = null;

                dt2?.Dispose();
                dt2 = null;
            }
            finally
            {
                tTotal.Stop();
            }
            
            // Runs even after a captured error or a cancel, with whatever the DataCompare holds at
            // that point.
            if (state.AutomationInstance != null)
            {
	            state.AutomationInstance.AfterCompare(new ProjectAutomationCompareResult(state.DataCompare));

                // End is called here only when the compare found no changes, so Success is true
                // and HasChanges is false whenever it is called.
                if (!state.DataCompare.HasChanges())
                {
                    state.AutomationInstance.End(new ProjectAutomationResult()
                    {
                        Success = true,
						HasChanges = state.DataCompare.HasChanges(),
						TotalErrors = this.ErrorCount,
						CompareResult = new ProjectAutomationCompareResult(state.DataCompare)
                    });
                }
            }

            // Each elapsed value is zero for a step that never started, for example Compare when
            // the user stopped before the compare.
            Results = new DataStatistic()
			{
				LoadDataSourceA = tSourceA.Elapsed,
				LoadDataSourceB = tSourceB.Elapsed,
				Compare = tCompare.Elapsed,
				TotalTime = tTotal.Elapsed,
				DataSourceACount = dt1 == null ? 0 : dt1.Rows.Count,
				DataSourceBCount = dt2 == null ? 0 : dt2.Rows.Count,
				DataSourceADuplicateCount = dt1 == null ? 0 : dt1.DuplicateKeys.Count,
				DataSourceBDuplicateCount = dt2 == null ? 0 : dt2.DuplicateKeys.Count,
			};
        }

        /// <summary>
        /// The debugger steps over these forwarding callbacks, and the update is dropped when no
        /// dialog is assigned.
        /// </summary>
        [DebuggerStepThrough]
        private void UpdateRowCountA( int count)
        {
            fCompare?.UpdateRowCountA(count);
        }

        [DebuggerStepThrough]
        private void UpdateRowCountB(int count)
        {
            fCompare?.UpdateRowCountB(count);
        }

        /// <summary>
        /// Times the load on the caller's stopwatch even when Transform throws, and lets the
        /// dialog's Continue stop loading; RunCompare passes the reader for the table being built
        /// as readerA and the other reader as readerB.
        /// </summary>
        static DataTableStore GetDataTable(FCompare fCompare, ICollection<DataCalculatedColumn> calculatedColumns, ICollection<DataLookup> lookups, IDataSourceReader readerA, IDataSourceReader readerB, DataSchema schema, Stopwatch watch, string code, ITraceWriter trace, Action<int> rowCountUpdate)
        {
            watch.Start();
	        
            try
			{
				fCompare.UpdateStatus("Loading Data");
				
				return DataTransform.Transform(new DataTransform.TransformOptions { Properties = Project.Current.Properties, SourceSchema = null, TargetSchema = schema, CalculatedColumns = calculatedColumns, Lookups = lookups, ReaderA = readerA, ReaderB = readerB, TransformCode = code, Trace = trace, ValueStoreService = Project.Current.ValueStoreService, RowCountUpdate = rowCountUpdate, ContinueLoad = (count) => fCompare.Continue, Runtime = false }, DataSchemaSide.Source);
			}
			finally
			{
				watch.Stop();
			}
        }
		
        /// <summary>
        /// Called by the readers during loading; the text is prefixed with the source when one is
        /// given, so source "Reader" and message "timeout" give "Reader, timeout". Any severity
        /// other than the three handled is dropped.
        /// </summary>
        public void LogEvent(LogSeverity severity, string source, string message, string stacktrace, string context)
        {
            switch (severity)
            {
                case LogSeverity.Information:
                    InformationList.Add( string.IsNullOrEmpty(source) ? message : $"{source}, {message}");
                    break;
                case LogSeverity.Warning:
                    WarningList.Add(string.IsNullOrEmpty(source) ? message : $"{source}, {message}");
                    break;
                case LogSeverity.Error:
					ErrorCount += 1;
                    ErrorList.Add(string.IsNullOrEmpty(source) ? message : $"{source}, {message}");
                    break;
            }
        }
    }
}
