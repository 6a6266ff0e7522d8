/*
 * Handles the two stages of opening a project in the studio form, and reports web failures raised
 * while reading a data source. LoadProjectDocumentAsync shows a wait cursor, copies the loader's
 * file, connector and mapping values into the shared ProjectContext.Current, closes documents left
 * from the previous project and clears both editors. ProjectDocumentActive acts only while the
 * loader's project id still matches the id stored by that first call. It then copies the full set
 * of loader values, parses option strings into enums, reselects connections and refreshes the UI,
 * and it always restores the cursor and busy indicator. HandleHttpWebException logs a reader error
 * and passes a message to the progress sink, adding the HTTP response body when one can be read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using BelverelDataSyncStudio;
using BelverelDataSyncStudio.Properties;

internal sealed partial class ProjectSyncForm : Form, IStatusDisplay, IProjectCommands
{
    #region Event Handlers

    void IProjectCommands.LoadProjectDocumentAsync(ProjectLoader e)
    {
        // The wait cursor is not reset in this method; the finally block of ProjectDocumentActive
        // sets it back to the default.
        Cursor = Cursors.WaitCursor;
        // Switched on here and switched off again at the start of ProjectDocumentActive.
        EnableThreadDetect(true);
        // A null or empty filename leaves the working directory unchanged.
        if (!string.IsNullOrEmpty(e.Filename))
            Environment.CurrentDirectory = Path.GetDirectoryName(e.Filename);
        ((IStatusDisplay)this).SetBusyIndicatorStatus(SR.MainForm_OpenProjectStatus);

        ProjectContext.Current.Filename = e.Filename;
        ProjectContext.Current.ConnectorA = e.ConnectorA;
        // Both readers are cleared so none from the previous project stays in the shared context;
        // ProjectDocumentActive copies the reader inputs but does not set these readers.
        ProjectContext.Current.DataReaderA = null;
        ProjectContext.Current.DataReaderB = null;
        // ProjectDocumentActive compares against this id, so loading another project in the
        // meantime makes an earlier activation return without changes.
        ProjectContext.Current.ID = e.ProjectId;
        ProjectContext.Current.ConnectionStringA = e.ConnectionStringA;
        ProjectContext.Current.AnchorSchema = e.AnchorSchema;
        ProjectContext.Current.AttributeMap = e.AttributeMap;
        ProjectContext.Current.LookupTable = e.LookupTable;
        ProjectContext.Current.CalculatedColumns = e.CalculatedColumns;
        ProjectContext.Current.PreviewComparer = e.PreviewComparer;

        // Each document is looked up by its resource key and closed only if the lookup returns a
        // document, meaning it is open.
        if (DocumentHost.ActiveDocuments[Resources.DOCUMENT_MAPPING] != null)
            DocumentHost.ActiveDocuments[Resources.DOCUMENT_MAPPING].Close();

        if (DocumentHost.ActiveDocuments[Resources.DOCUMENT_SCHEMAA_COMPONENT] != null)
            DocumentHost.ActiveDocuments[Resources.DOCUMENT_SCHEMAA_COMPONENT].Close();

        if (DocumentHost.ActiveDocuments[Resources.DOCUMENT_SCHEMAB_COMPONENT] != null)
            DocumentHost.ActiveDocuments[Resources.DOCUMENT_SCHEMAB_COMPONENT].Close();

        if (DocumentHost.ActiveDocuments[Resources.DOCUMENT_CONNECTION_A] != null)
            DocumentHost.ActiveDocuments[Resources.DOCUMENT_CONNECTION_A].Close();

        if (DocumentHost.ActiveDocuments[Resources.DOCUMENT_LOOKUP] != null)
        {
            DocumentHost.ActiveDocuments[Resources.DOCUMENT_LOOKUP].Close();
            // The cached component field is cleared together with its closed document; the same
            // happens for the calculated-column document below.
            lookupDocumentComponent = null;
        }

        if (DocumentHost.ActiveDocuments[Resources.DOCUMENT_CALCULATEDCOLUMN] != null)
        {
            DocumentHost.ActiveDocuments[Resources.DOCUMENT_CALCULATEDCOLUMN].Close();
            calculatedColumnDocumentComponent = null;
        }

        // The schema editor keeps the new project's calculated columns and lookup table but gets
        // no reader, while the lookup editor is cleared entirely.
        SchemaEditor.SetReaderandSchemaAsync(null, ProjectContext.Current.CalculatedColumns, ProjectContext.Current.LookupTable, null, false);
        LookupEditor.SetReaderandSchemaAsync(null, null, null, null, false);

        LoadSchemaBCalcColumns();
        RefreshProjectExplorer(true);
        UpdateUICommands();
        ShowConnectionToolBar(false);

        Trace.TraceInformation(Resources.LOG_PROJECT_LOADED, e.Filename);
    }

    void IProjectCommands.ProjectDocumentActive(ProjectLoader e)
    {
        // This project document is no longer active.
        if (ProjectContext.Current.ID != e.ProjectId)
            return;

        // The finally block restores the cursor and clears the busy indicator even if a step
        // throws, for example Enum.Parse on an unknown option name.
        try
        {
            EnableThreadDetect(false);
            ProjectContext.Current.ConnectorA = e.ConnectorA;
            ProjectContext.Current.SourcePathA = e.SourcePathA;
            ProjectContext.Current.VersionA = e.VersionA;
            ProjectContext.Current.Filename = e.Filename;
            ProjectContext.Current.SourcePathB = e.SourcePathB;
            ProjectContext.Current.VersionB = e.VersionB;
            ProjectContext.Current.ProviderModeSource = e.ProviderModeSource;
            ProjectContext.Current.ConnectorB = e.ConnectorB;
            ProjectContext.Current.ProviderModeDestination = e.ProviderModeDestination;
            ProjectContext.Current.DataReaderInputA = e.DataReaderInputA;
            ProjectContext.Current.ConnectionStringA = e.ConnectionStringA;
            ProjectContext.Current.AnchorSchema = e.AnchorSchema;
            ProjectContext.Current.AttributeMap = e.AttributeMap;
            ProjectContext.Current.Workflow = e.Workflow;
            ProjectContext.Current.LookupTable = e.LookupTable;
            ProjectContext.Current.ConnectionStringB = e.ConnectionStringB;
            ProjectContext.Current.CalculatedColumns = e.CalculatedColumns;
            ProjectContext.Current.ConnectorAAdoTableName = e.ConnectorAAdoTableName;
            ProjectContext.Current.DataReaderInputB = e.DataReaderInputB;
            ProjectContext.Current.ConnectorBAdoTableName = e.ConnectorBAdoTableName;
            ProjectContext.Current.PreviewComparer = e.PreviewComparer;
            ProjectContext.Current.TaskComparer = e.TaskComparer;

            // An empty string falls back to the enum's default value. Otherwise the name is parsed
            // ignoring case, and an unknown name throws out of this method after the finally block
            // runs.
            if (string.IsNullOrEmpty(e.SyncOptions))
                ProjectContext.Current.SyncOptions = default(SynchronisationOption);
            else
                ProjectContext.Current.SyncOptions = (SynchronisationOption)Enum.Parse(typeof(SynchronisationOption), e.SyncOptions, true);

            if (string.IsNullOrEmpty(e.ProjectExecutionMode))
                ProjectContext.Current.ProjectExecutionMode = default(SynchronisationProjectExecutionMode);
            else
                ProjectContext.Current.ProjectExecutionMode = (SynchronisationProjectExecutionMode)Enum.Parse(typeof(SynchronisationProjectExecutionMode), e.ProjectExecutionMode, true);

            // The mapping document is closed only when both the anchor schema and the attribute
            // map are null; if either is set, it stays open.
            if (ProjectContext.Current.AnchorSchema == null && ProjectContext.Current.AttributeMap == null)
            {
                if (DocumentHost.ActiveDocuments[Resources.DOCUMENT_MAPPING] != null)
                    DocumentHost.ActiveDocuments[Resources.DOCUMENT_MAPPING].Close();

                mappingDocumentComponent = null;
            }

            if (!string.IsNullOrEmpty(e.ConnectionStringA))
                DataSourceAConnectionOnSelected(false);

            // This checks the context value, while side A checks the loader value; both hold the
            // same string after the copying above.
            if (!string.IsNullOrEmpty(ProjectContext.Current.ConnectionStringB))
                DataSourceBConnectionOnSelected(false);

            LoadSchemaAAndBFromSettings(false);
            UpdateUICommands();
            RefreshDocuments();

            SchemaEditor.UpdateSyncStatus(SyncStatusFactory.Create(true));
            LookupEditor.UpdateSyncStatus(SyncStatusFactory.Create(true));

            ShowConnectionToolBar(true);
            UpdateMenuRecentProjects();
        }
        finally
        {
            Cursor = Cursors.Default;
            ((IStatusDisplay)this).SetBusyIndicatorStatus(null);
            Trace.TraceInformation(SR.SplashStatus_Ready);
        }
    }

    #endregion Event Handlers

    private void HandleHttpWebException(IDataSourceReader reader, DataSchemaSide side, IProgressSink pleaseWaitDialog, Exception ex)
    {
        // Any exception that is not a WebException becomes null here and takes the generic branch
        // at the end.
        var httpEx = (ex as WebException);

        if (httpEx?.Response != null)
        {
            var stream = httpEx.Response.GetResponseStream();

            // Without a readable response stream, only the bare exception message is logged, with
            // no source label.
            if (stream != null && stream.CanRead)
            {
                // Disposing the reader also closes the response stream.
                using (var sr = new StreamReader(stream))
                {
                    var json = sr.ReadToEnd();

                    // The side picks the label: Source logs under DataSource, and any other side
                    // logs under DataSource2.
                    System.Diagnostics.Trace.TraceError(SR.TraceError_KeyValue, side == DataSchemaSide.Source ? SR.DataSource : SR.DataSource2, ex.Message);

                    if (!string.IsNullOrEmpty(json))
                        System.Diagnostics.Trace.TraceError(SR.TraceError_KeyValue, side == DataSchemaSide.Source ? SR.DataSource : SR.DataSource2, json);

                    // The progress message always carries the exception text and the body, even
                    // when the body is empty.
                    pleaseWaitDialog.ReportProgress(reader, string.Format(SR.HTTP_ErrorStatusMessage, ex.Message, json));
                }
            }
            else
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
                pleaseWaitDialog.ReportProgress(reader, ex.Message);
                return;
            }
        }
        else
        {
            // The log gets the text built by ErrorFormatter, while the progress sink gets only
            // ex.Message.
            System.Diagnostics.Trace.TraceError(SR.TraceError_KeyValue, side == DataSchemaSide.Source ? SR.DataSource : SR.DataSource2, ErrorFormatter.ExceptionMessage(ex));
            pleaseWaitDialog.ReportProgress(reader, ex.Message);
        }
    }
}
