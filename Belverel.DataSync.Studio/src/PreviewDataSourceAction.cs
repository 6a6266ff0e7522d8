/*
 * Loads the full contents of one data source reader while a modal progress dialog is shown, then
 * displays them as a data preview for the reader's side. Execute starts a BackgroundWorker that
 * builds a schema and loads the table into _data. The worker captures any exception instead of
 * letting it escape. Its completion handler closes the dialog with OK or No, depending on whether
 * an exception was captured. After OK the preview is shown; otherwise a captured exception is
 * rethrown with its original stack, and a plain cancel returns Cancelled. _progressView and _data
 * are shared between the UI thread and the worker.
 */
using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Studio.Actions;
using Belverel.DataSync.Interfaces;

internal sealed class PreviewDataSourceAction : ActionBase, IDisposable
{
    private readonly IDataSourceReader _reader;
    private ProgressDialog _progressView;
    /// <summary>
    /// Filled by the worker, handed to DisplayDataPreview and disposed by Dispose.
    /// </summary>
    private DataTableStore _data;

    public PreviewDataSourceAction(IDataSourceReader reader)
    {
        _reader = reader;
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        // With no reader nothing is loaded and Cancelled is returned.
        if (_reader != null)
        {
            context.ClearDataPreview(_reader.Side);

            // _progressView is assigned here so that the worker and RowCountUpdate can reach the
            // dialog.
            using (var form = _progressView = new ProgressDialog())
            {
                _progressView.SetMessage(StringLookup.Get(-85459612));

                using (var backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += ManualLoader_DoWork;
                    backgroundWorker.RunWorkerCompleted += ManualLoader_RunWorkerCompleted;

                    // Run Background task for Default Data Schema
                    backgroundWorker.RunWorkerAsync(context);

                    // The worker was started before ShowDialog. Its completion handler sets the
                    // dialog result, which ends ShowDialog.
                    if (_progressView.ShowDialog(context.MainForm) == DialogResult.OK)
                    {
                        // Display the Data Preview Tab
                        context.DisplayDataPreview(_data, _reader.Side, ProviderNameResolver.GetProviderName(_reader));
                        return ActionResult2.Handled;
                    }

                    // Throw rethrows with the worker's original stack trace. With no captured
                    // exception, the method falls through to Cancelled.
                    GetCapturedException()?.Throw();
                }
            }
        }

        return ActionResult2.Cancelled;
    }

    private void ManualLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        _progressView.SetDialogResult(GetCapturedException() == null ? DialogResult.OK : DialogResult.No);
    }

    /// <summary>
    /// Background Task for Default data schema
    /// </summary>
    private void ManualLoader_DoWork(object sender, DoWorkEventArgs e)
    {
        if (e.Argument is IUIContext studio)
        {
            ManualLoader_DoWork(_progressView, studio);
        }
    }

    private void ManualLoader_DoWork(ProgressDialog progressView, IUIContext studio)
    {
        try
        {
            var schema = _reader.GetDefaultDataSchema(true).CopyNoLengthConstraints();

            _reader.SchemaMap = schema;

            // The argument is true only for the source side.
            var table = _reader.SchemaMap.GetDataTable(_reader.Side == DataSchemaSide.Source);

            // Connector can report load progress
            table.RowCountUpdate = RowCountUpdate;
            // Loading continues only while the progress dialog allows it.
            table.ContinueLoad = (x) => progressView.CanContinue();

            // Load the Data
            _data = _reader.GetDataTable(table);
        }
        catch (Exception ex)
        {
            SetCapturedException(ExceptionDispatchInfo.Capture(ex));
        }
    }

    /// <summary>
    /// Source counts go to UpdateProgress. Anything else, including the case of a null reader, goes
    /// to UpdateProgressDest.
    /// </summary>
    private void RowCountUpdate(int count)
    {
        if (_reader != null && _reader.Side == DataSchemaSide.Source)
        {
            _progressView?.UpdateProgress(count);
        }
        else
        {
            _progressView?.UpdateProgressDest(count);
        }
    }

    /// <summary>
    /// Disposes the loaded table, including one already passed to DisplayDataPreview, and clears
    /// the field.
    /// </summary>
    public void Dispose()
    {
        _data?.Dispose();
        _data = null;
    }
}
