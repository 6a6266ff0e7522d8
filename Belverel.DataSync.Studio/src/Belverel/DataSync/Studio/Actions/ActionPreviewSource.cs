/*
 * Loads a preview of one side's transformed source data on a background worker while a modal
 * progress form blocks the UI thread, then passes the table to the UI context. The worker can run
 * the project's automation instance to attach both readers and refine the schema before
 * DataTransform builds the rows. The worker hands its outcome back through the Results and
 * LastError fields, which the UI thread reads after the form closes. Dispose releases the loaded
 * results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Studio.Actions
{
    class ActionPreviewSource : UIAction, IDisposable
    {         
        private readonly ICollection<DataLookup> Lookups;
        private readonly ICollection<DataCalculatedColumn> CalculatedColumns;
        private readonly IDataSourceReader ReaderA;
        private readonly IDataSourceReader ReaderB;
        private DataTableStore Results;
        /// <summary>
        /// Assigned on the UI thread before the worker starts and used from both threads: the
        /// worker polls it for Continue and row counts, and the completed handler closes it.
        /// </summary>
        private FCompare fCompare;      

        public ActionPreviewSource(ICollection<DataCalculatedColumn> calculatedColumns, ICollection<DataLookup> lookups, IDataSourceReader readerA, IDataSourceReader readerB, DataSchema map)
        {
            Lookups = lookups;
            CalculatedColumns = calculatedColumns;
            ReaderA = readerA;
            ReaderB = readerB;
            // Only ReaderA receives the map, and Execute reads it back from there as the starting
            // target schema.
            ReaderA.SchemaMap = map;
        } 

        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // Without ReaderA no worker runs and the action returns Failure.
            if (ReaderA != null)
            {               
                using (fCompare = new FCompare())
                {
                    fCompare.DisplayLabel = "Loading Data";

                    using (BackgroundWorker worker = new BackgroundWorker())
                    {
                        worker.DoWork += Worker_DoWork;
                        worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                        // The worker starts before ShowDialog, and the completed event is posted
                        // back through the form's message loop, which lets Complete close the
                        // dialog.
                        worker.RunWorkerAsync(state);

                        if (fCompare.ShowDialog(state.MainForm) == DialogResult.OK)
                        {
                            // Results belong to this action until Dispose, so the preview uses the
                            // table without taking ownership of it.
                            state.DisplayDataPreview(Results, ReaderA.Side);

                            return UIActionResult.Success;
                        }
                        else
                        {
                            // Rethrows the worker's exception, if any, with its original stack
                            // trace on the UI thread.
                            LastError?.Throw();
                        }
                    }                       
                }
            }
            return UIActionResult.Failure;
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A captured error closes the form with Cancel, which sends ExecuteAppAction to its
            // rethrow branch.
            fCompare.Complete(LastError == null ? DialogResult.OK : DialogResult.Cancel);
        } 

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is the context passed to RunWorkerAsync.
            if (e.Argument is IUIContext state)
            {
                Execute(fCompare, state);
            }
        } 

        /// <summary>
        /// Runs on the worker thread and stores any exception in LastError instead of letting it
        /// escape, because the completed handler checks only LastError.
        /// </summary>
        private void Execute(FCompare fCompare, IUIContext state)
        {
            ProjectAutomationBase automation = null;
            try
            {
                var map = ReaderA.SchemaMap;               

                var trace = new ProjectTraceWriter();

                var valueStoreService = Project.Current.ValueStoreService;

                // Run the Automation process.
                automation = state.GetAutomationInstance();

                if (automation != null)
                {
                    automation.IsInteractive = true;                   
                    automation.Trace = trace;
                    automation.ValueStoreService = valueStoreService;
                    // Add throws on duplicate keys, so two project properties whose names differ
                    // only in case raise an exception that the catch below captures.
                    automation.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    automation.ProjectName = Project.Current.ProjectName;
                    // Gives the automation its own copy, so its changes leave the reader's map
                    // alone.
                    automation.SchemaMap = map.Copy();

                    foreach (var prop in Project.Current.Properties)
                        automation.Properties.Add(prop.Name, prop.Value);

                    // The automation always gets its readers in A/B order; when previewing side B,
                    // ReaderA holds the B reader and goes to SetDataSourceB.
                    if (ReaderA.Side == DataSchemaSide.A)
                    {
                        automation.SetDataSourceA(ReaderA);
                        automation.SetDataSourceB(ReaderB);
                    }
                    else
                    {
                        automation.SetDataSourceA(ReaderB);
                        automation.SetDataSourceB(ReaderA);
                    }

                    System.Diagnostics.Trace.TraceInformation("Automation: Start()");
                    automation.Start();

                    // Fetch the Schema
                    map = automation.GetDataSchema(map).Copy();
                }

                // Builds the rows into a new store against the target map only. ContinueLoad lets
                // the progress form stop the load through its Continue flag.
                Results = Belverel.DataSync.Engine.DataTransform.Transform(new Belverel.DataSync.Engine.DataTransform.TransformOptions { Properties = Project.Current.Properties, SourceSchema = null, TargetSchema = map, CalculatedColumns = CalculatedColumns, Lookups = Lookups, ReaderA = ReaderA, ReaderB = ReaderB, TransformCode = state.GetSourceTransformCode(), Trace = trace, ValueStoreService = valueStoreService, RowCountUpdate = UpdateRowCountA, ContinueLoad = count => fCompare.Continue, Runtime = false }, DataSchemaSide.Source);
            }
            catch (Exception ex)
            {
                LastError = ExceptionDispatchInfo.Capture(ex);
                // The automation is told of the failure only if it was created before the
                // exception.
                automation?.Error(new ProjectAutomationException() { ExceptionObject = ex });
            }
        }

        /// <summary>
        /// The count goes to the form's A or B counter by ReaderA's side, so previewing side B
        /// updates the B counter.
        /// </summary>
        private void UpdateRowCountA(int count)
        {
            if (ReaderA != null && ReaderA.Side == DataSchemaSide.A)
            {
                fCompare?.UpdateRowCountA(count);
            }
            else
            {
                fCompare?.UpdateRowCountB(count);
            }
        }

        public void Dispose()
        {
            // Results may be null if loading failed or never ran.
            Results?.Dispose();
            Results = null;
        }
    }
}
