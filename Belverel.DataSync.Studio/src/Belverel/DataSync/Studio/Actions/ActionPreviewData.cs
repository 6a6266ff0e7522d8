/*
 * Loads preview data for one side of a comparison without blocking the form. ExecuteAppAction
 * shows an FCompare progress dialog modally while a BackgroundWorker runs Execute. Execute lets
 * the project automation adjust the schema and then reads the table through the reader. Failures
 * are stored in the inherited LastError. When the worker completes, the dialog is closed with OK
 * or No, and on failure the stored exception is rethrown on the calling thread. The loaded table
 * is kept in Results until Dispose.
 */
using Belverel.DataSync.Interfaces;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionPreviewData : UIAction, IDisposable
    {
        private readonly IDataSourceReader Reader;
        /// <summary>
        /// Shared between the UI thread and the worker. It is set before the worker starts and is
        /// read for progress, continue checks and completion.
        /// </summary>
        private FCompare fCompare;
        /// <summary>
        /// Written by the worker and read after the dialog closes with OK.
        /// </summary>
        private DataTableStore Results;

        public ActionPreviewData(IDataSourceReader reader)
        {
            Reader = reader;
        }

        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // With no reader, the action fails before clearing the view or starting any work.
            if (Reader == null)
                return UIActionResult.Failure;

            //
            // Clear the View
            //
            state.ClearDataPreview(Reader.Side);
            
            //
            // Load the Data, Process the Project Automation
            // then load the data from the Database, Apply Filters etc.
            //
            using var tracker = fCompare = new FCompare();
            fCompare.DisplayLabel = "Loading Data";
            using var worker = new BackgroundWorker();
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            // The context is passed as the worker argument and recovered in Worker_DoWork.
            worker.RunWorkerAsync(state);

            // ShowDialog blocks until Worker_RunWorkerCompleted calls Complete, so Results is set
            // by the time the result is OK.
            if (fCompare.ShowDialog(state.MainForm) != DialogResult.OK)
            {
                // ExceptionDispatchInfo.Throw rethrows the worker's exception with its original
                // stack trace. If no error was recorded, the method just reports failure.
                LastError?.Throw(); // Rethrow Error
                return UIActionResult.Failure;
            }

            //
            // Load the Reader into the Data View
            //
            state.DisplayDataPreview(Results, Reader.Side);

            return UIActionResult.Success;
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //
            // Inform the Dialog that the work is complete, close on OK
            //
            fCompare.Complete(LastError == null ? DialogResult.OK : DialogResult.No);
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            //
            // Load Up the Data
            //
            if (e.Argument is IUIContext state)
            {
                Execute(fCompare, state);
            }
        }

        private void Execute(FCompare fCompare, IUIContext state)
        {
            ProjectAutomationBase pa = null;
            try
            {
                // The schema is copied without length constraints before automation receives it.
                var schema = Reader.GetDefaultDataSchema(true).CopyNoLengthConstraints();
                var t = new ProjectTraceWriter();
                var service = Project.Current.ValueStoreService;

                //
                // Automation Process and get the Final Schema
                //
                pa = state.GetAutomationInstance();
                if (pa != null)
                {
                    pa.IsInteractive = true; // We are running it from a form.
                    pa.Trace = t;
                    pa.ValueStoreService = service;
                    // The keys are case-insensitive, so two project properties whose names differ
                    // only by case make Add throw. That exception is caught below and becomes
                    // LastError.
                    pa.Properties = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    pa.ProjectName = Project.Current.ProjectName;
                    pa.SchemaMap = schema.Copy();

                    foreach (var p in Project.Current.Properties)
                    {
                        pa.Properties.Add(p.Name, p.Value);
                    }

                    // Only the reader's side is assigned a source. The other side is explicitly
                    // set to null.
                    if (Reader.Side == DataSchemaSide.A)
                    {
                        pa.SetDataSourceA(Reader);
                        pa.SetDataSourceB(null);
                    }
                    else
                    {
                        pa.SetDataSourceA(null);
                        pa.SetDataSourceB(Reader);
                    }

                    Trace.TraceInformation("Automation: Start()");
                    pa.Start();

                    // The schema returned by automation after Start replaces the default one.
                    schema = pa.GetDataSchema(schema).Copy();
                }

                Reader.SchemaMap = schema; // copy the schema from this process back to the reader

                //
                // Load Data From the Reader
                //
                var dt = Reader.SchemaMap.GetDataTable(Reader.Side == DataSchemaSide.A);
                // UpdateRowCountA sends progress to the A or B counter depending on the reader's
                // side.
                dt.RowCountUpdate = UpdateRowCountA;
                // The callback ignores the count and lets the dialog's Continue flag decide
                // whether loading goes on.
                dt.ContinueLoad = (int count) => fCompare.Continue; //Set the Continue
                Results = Reader.GetDataTable(dt);
            }
            catch (Exception ex)
            {
                LastError = ExceptionDispatchInfo.Capture(ex);
                // The automation is told about the error only if it was created before the
                // failure.
                pa?.Error(new ProjectAutomationException { ExceptionObject = ex });
            }
        }

        private void UpdateRowCountA(int count)
        {
            // Despite its name, this updates the B counter whenever the reader is not side A.
            if (Reader != null && Reader.Side == DataSchemaSide.A)
                fCompare?.UpdateRowCountA(count); //Update the Row Count
            else
                fCompare?.UpdateRowCountB(count); //Update the Row Count
        }

        public void Dispose()
        {
            // Disposes the loaded table and clears the field, so a second call does nothing.
            Results?.Dispose();
            Results = null;
        }
    }
}
