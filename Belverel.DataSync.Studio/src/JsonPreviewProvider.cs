/*
 * Execution step that loads data from a JSON data source in the background and shows it as a
 * preview. Execute configures a JsonDatasourceReader from the settings writer, starts the load on
 * the thread pool and returns Handled at once. A continuation on the caller's synchronization
 * context turns the enabled state off again. It then shows either the first inner exception or the
 * loaded preview.
 */
using System.Linq;
using System.Threading.Tasks;
using Belverel.DataSync.Providers.Json;

internal sealed class JsonPreviewProvider : ExecutionStep
{
    private bool _enableTrace = false;

    public JsonPreviewProvider(bool enableTrace)
    {
        SetTraceEnabled(enableTrace);
    }

    /// <summary>
    /// Returns the trace flag set through the constructor or SetTraceEnabled.
    /// </summary>
    public bool GetException()
    {
        return _enableTrace;
    }

    public void SetTraceEnabled(bool value)
    {
        _enableTrace = value;
    }

    public override ActionResult Execute(ISettingsWriter context)
    {
        var reader = new JsonDatasourceReader();

        reader.Initialize(context.GetContext().GetSecurityService());
        reader.EnableTrace = GetException();

        reader.ConfigurationXml = context.GetConnectionStringConfiguration();
        // Falls back to the first datasource the reader reports; if there is none, FirstOrDefault
        // gives null.
        reader.Datasource = context.GetStoredConnectionDatasource() ?? reader.GetDatasources().FirstOrDefault();
        reader.SchemaMap = reader.GetDefaultDataSchema();

        var table = reader.SchemaMap.GetDataTable();

        // The load continues only while the progress bar has not been cancelled.
        table.ContinueLoad = (x) => !context.CancelLoadProgressBar();
        context.SetEnabled(true);

        // FromCurrentSynchronizationContext throws when the calling thread has no synchronization
        // context, so Execute must run on the UI thread. The continuation then runs there too and
        // may touch the UI.
        Task.Run(() => reader.GetDataTable(table)).ContinueWith(x =>
        {
            context.SetEnabled(false);

            if (x.IsFaulted)
            {
                var inner = x.Exception;

                if (inner is null)
                {
                    context.GetContext().ShowExceptionWindow(x.Exception);
                }
                else
                {
                    // A faulted task wraps its errors in an AggregateException, and only the first
                    // inner exception is shown.
                    context.GetContext().ShowExceptionWindow(inner.InnerExceptions.First());
                }

                return;
            }

            context.GetContext().DisplayDataPreview(x.Result, "Web Source Designer", reader.Datasource, reader.GetConnectorName());

        }, TaskScheduler.FromCurrentSynchronizationContext());

        return ActionResult.Handled;
    }
}
