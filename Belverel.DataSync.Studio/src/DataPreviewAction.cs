/*
 * Loads a preview of transformed data on a background worker while a modal progress dialog is
 * shown, then hands the resulting table to the UI context. Execute starts the worker, whose DoWork
 * handler runs LoadPreview. LoadPreview may first prepare a project automation instance, then runs
 * the transform and stores either the table or a captured exception. The completion handler closes
 * the dialog with OK or No depending on that exception, and Execute then either displays the table
 * or rethrows the exception on the calling thread. The progressDialog field is shared by all these
 * handlers and by the row-count callbacks.
 */
#define TRACE
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Actions;
using System.Runtime.ExceptionServices;


sealed class DataPreviewAction : ActionBase, IDisposable
{
    private readonly ICollection<DataLookup> lookups;
    private readonly ICollection<DataCalculatedColumn> calculatedColumns;
    private readonly IDataSourceReader sourceReader;
    private readonly IDataSourceReader targetReader;
    private readonly DataSchemaSide side;
    private Belverel.DataSync.DataTableStore previewTable;
    private ProgressDialog progressDialog;

    /// <summary>
    /// Both readers get the same schema map. LoadPreview later reads it back from whichever reader
    /// is non-null, trying the source reader first.
    /// </summary>
    public DataPreviewAction(ICollection<DataCalculatedColumn> calculatedColumns, ICollection<DataLookup> lookups, IDataSourceReader sourceReader, IDataSourceReader targetReader, DataSchema schemaMap, DataSchemaSide side)
    {
        this.lookups = lookups;
        this.calculatedColumns = calculatedColumns;
        this.sourceReader = sourceReader;
        this.targetReader = targetReader;

        if (sourceReader != null)
        {
            this.sourceReader.SchemaMap = schemaMap;
        }

        if (targetReader != null)
        {
            this.targetReader.SchemaMap = schemaMap;
        }

        this.side = side;
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        // With neither reader there is nothing to preview, so Cancel is returned without showing
        // any dialog.
        if (this.sourceReader != null || this.targetReader != null)
        {
            // The field is set here because the worker, completion and row-count handlers read it
            // instead of receiving the dialog as an argument.
            using (this.progressDialog = new ProgressDialog())
            {
                this.progressDialog.SetCaption(StringLookup.Get(-85459612));
                using (var backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += OnDoWork;
                    backgroundWorker.RunWorkerCompleted += OnRunWorkerCompleted;

                    // The context is passed as the worker argument. OnDoWork skips loading if that
                    // argument is not an IUIContext.
                    backgroundWorker.RunWorkerAsync(context);

                    if (progressDialog.ShowDialog(context.MainForm) == DialogResult.OK)
                    {
                        // The caption uses the source reader's provider name when side is rhs and
                        // the target reader's otherwise, followed by a looked-up suffix.
                        context.DisplayDataPreview(this.previewTable, this.side, ProviderNameResolver.GetProviderName(side == DataSchemaSide.rhs ? this.sourceReader : this.targetReader) + StringLookup.Get(-85468890));
                        return ActionResult2.Success;
                    }
                    // ExceptionDispatchInfo.Throw rethrows the worker's exception here, on the UI
                    // thread, and keeps its original stack trace.
                    GetCapturedException().Throw();
                }
            }
        }

        return ActionResult2.Cancel;
    }

    private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Reports OK only when LoadPreview captured no exception.
        progressDialog.Complete((this.GetCapturedException() == null ? DialogResult.OK : DialogResult.No));
    }

    private void OnDoWork(object sender, DoWorkEventArgs e)
    {
        var uiContext = e.Argument as IUIContext;

        if (uiContext != null)
        {
            this.LoadPreview(progressDialog, uiContext);
        }
    }

    private void LoadPreview(ProgressDialog dialog, IUIContext context)
    {
        ProjectAutomationBase automation = null;

        try
        {
            // Execute guarantees at least one reader, so this takes the source reader's schema and
            // falls back to the target's.
            var schemaMapB = this.sourceReader != null ? this.sourceReader.SchemaMap : this.targetReader.SchemaMap;

            var trace = new ProjectTraceWriter();

            var valueStoreService = SyncSettings.GetInstance().GetValueStore();

            automation = context.GetAutomationInstance();
            if (automation != null)
            {
                automation.IsInteractive = true;
                automation.Trace = trace;
                automation.ValueStoreService = valueStoreService;
                // Keys are compared ignoring case. Two project properties whose names differ only
                // in case make Add throw, and the catch below records that as the preview failure.
                automation.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                automation.ProjectName = SyncSettings.GetInstance().GetFilterExpression();

                // Setup Automation Parameters
                automation.SchemaMap = schemaMapB.Copy();

                foreach (var p in SyncSettings.GetInstance().GetProjectProperties())
                {
                    automation.Properties.Add(p.Name, p.Value);
                }

                automation.SetDataSourceA(this.sourceReader);
                automation.SetDataSourceB(this.targetReader);

                // Prepare the Data Sources
                System.Diagnostics.Trace.TraceInformation(StringLookup.Get(-85459165));
                automation.Start();

                // The transform below targets a copy of the schema the automation returns after
                // Start, not the map read from the reader.
                schemaMapB = automation.GetDataSchema(schemaMapB).Copy();
            }

            // RowCountUpdate sends counts to the dialog's A counter when side is rhs and to its B
            // counter otherwise. ContinueLoad ignores the row count and asks the dialog whether
            // loading may go on.
            var options = new Belverel.DataSync.Engine.DataTransform.TransformOptions
            {
                Properties = SyncSettings.GetInstance().GetProjectProperties(),
                SourceSchema = null,
                TargetSchema = schemaMapB,
                CalculatedColumns = calculatedColumns,
                Lookups = lookups,
                ReaderA = this.sourceReader,
                ReaderB = this.targetReader,
                TransformCode = context.GetSourceTransformCode(),
                Trace = trace,
                RowCountUpdate = (this.side == DataSchemaSide.rhs ? new Action<int>(this.OnRowCountA) : new Action<int>(this.OnRowCountB)),
                ContinueLoad = (rowcount => dialog.CanContinue()),
                Runtime = false,
                ValueStoreService = SyncSettings.GetInstance().GetValueStore()
            };

            this.previewTable = Belverel.DataSync.Engine.DataTransform.Transform(options, this.side);
        }
        catch (Exception exception)
        {
            // The exception is captured rather than thrown so that Execute can rethrow it after
            // the dialog closes. If an automation instance was obtained, it is also told of the
            // error.
            SetCapturedException(ExceptionDispatchInfo.Capture(exception));

            automation?.Error(new ProjectAutomationException() { ExceptionObject = exception });
        }
    }

    private void OnRowCountA(int count)
    {
        // The null check covers calls made when no dialog is assigned.
        progressDialog?.SetRowCountA(count);
    }

    private void OnRowCountB(int count)
    {
        progressDialog?.SetRowCountB(count);
    }

    public void Dispose()
    {
        // Releases the last preview table and clears the field, so a second Dispose does nothing.
        previewTable?.Dispose();
        previewTable = null;
    }
}
