/*
 * Pushes inserted, changed and removed option values of a CRM option set by turning each compare
 * item into an Insert, Update or DeleteOptionValueRequest and sending it through the incremental
 * retry helper. Execute sets the shared reader, proxy and mapping first, then runs adds, updates
 * and deletes in that order. Each item's handled failure is logged and then either rethrown or
 * skipped, depending on FailOnError. The proxy is disposed once all three phases end.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    public class MSCrmOptionSetDataSourceWriter : DataWriterProviderBase
    {
        /// <summary>
        /// Assigned from the reader's connection in Execute and disposed in Execute's finally
        /// block, so the Add, Update and Delete methods only work when called through Execute.
        /// </summary>
        private MsCrmProxy ServiceProxy;

        /// <summary>
        /// Supplies the entity, attribute, option set name, global flag and label language code
        /// that every request is built from.
        /// </summary>
        private MSCrmOptionSetDataSourceReader DataSourceReader { get; set; }

        /// <summary>
        /// Rebuilt on each Execute from SchemaMap and DataCompare; it decides which columns count
        /// as the "id" and "name" destinations.
        /// </summary>
        private DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// Sends one InsertOptionValueRequest per item; a null or empty list does nothing.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if ((items != null) && (items.Count > 0))
            {
                // Incremented in the finally block, so failed items are counted in progress as
                // well as successful ones.
                var i = 0;

                foreach (var row in items)
                {
                    // Checked before each item, so a cancel stops between requests and the
                    // remaining items get no progress report.
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        // For a global option set, the name is the reader's OptionSetName, or List
                        // when that is null or empty; for a local one it is null. Example:
                        // IsGlobal true, OptionSetName "" and List "x" gives "x".
                        var req = new InsertOptionValueRequest()
                        {
                            AttributeLogicalName = DataSourceReader.List,
                            EntityLogicalName = DataSourceReader.Entity,
                            OptionSetName = DataSourceReader.IsGlobal ? string.IsNullOrEmpty(DataSourceReader.OptionSetName) ? DataSourceReader.List : DataSourceReader.OptionSetName : null
                        };

                        // Reads source-side values (SourceRow, BeforeColumnValue). A column mapped
                        // to "id" sets the numeric value, one mapped to "name" sets the label in
                        // the reader's language, and other destinations are ignored.
                        foreach (var column in row.SourceRow)
                        {
                            if (Mapping.ColumnMapsToDestination(column))
                            {
                                var destination = Mapping.MapColumnToDestination(column);

                                if (destination == "id")
                                {
                                    req.Value = DataSchemaTypeConverter.ConvertTo<int>(column.BeforeColumnValue);
                                }

                                if (destination == "name")
                                {
                                    req.Label = new Label(DataSchemaTypeConverter.ConvertTo<string>(column.BeforeColumnValue), DataSourceReader.LanguageCode);
                                }
                            }
                        }

                        MsCrmRetry.ExecuteQueryWithIncrementalRetry(ServiceProxy, req);
                    }
                    catch (ApplicationException ex)
                    {
                        // Only ApplicationException and the two fault types are caught here; any
                        // other exception escapes and ends the whole run.
                        status.LogMessage(ex.Message);

                        // A bare throw keeps the original stack; without FailOnError the loop
                        // moves on to the next item.
                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException<OrganizationServiceFault> fex)
                    {
                        // Appends the server's trace text when a fault detail exists. This catch
                        // must come before the plain FaultException one, because the generic fault
                        // type derives from it.
                        status.LogMessage(fex.Message + fex.Detail?.TraceText);

                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException ex)
                    {
                        status.LogMessage(ex.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        // Reports the total and a 1-based count. For example, the third of ten
                        // items reports (10, 3) whether or not it succeeded.
                        status.Progress(items.Count, ++i);
                    }
                }
            }
        }

        /// <summary>
        /// Changes only the label of an existing option, which is found by the target identifier of
        /// each compare item.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if ((items != null) && (items.Count > 0))
            {
                var i = 0;

                foreach (var row in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        // MergeLabels keeps the option's labels in other languages and replaces
                        // only the label for the language given.
                        var req = new UpdateOptionValueRequest()
                        {
                            AttributeLogicalName = DataSourceReader.List,
                            EntityLogicalName = DataSourceReader.Entity,
                            OptionSetName = DataSourceReader.IsGlobal ? string.IsNullOrEmpty(DataSourceReader.OptionSetName) ? DataSourceReader.List : DataSourceReader.OptionSetName : null,
                            Value = row.GetTargetIdentifier<int>(),
                            MergeLabels = true
                        };

                        // NOTE: We do not allow changing the ID so no need to check it.
                        foreach (var column in row.Row)
                        {
                            // Uses the new value (AfterColumnValue). If no column maps to "name",
                            // Label stays null.
                            if (Mapping.ColumnMapsToDestination(column) && Mapping.MapColumnToDestination(column) == "name")
                            {
                                req.Label = new Label(DataSchemaTypeConverter.ConvertTo<string>(column.AfterColumnValue), DataSourceReader.LanguageCode);
                            }
                        }

                        MsCrmRetry.ExecuteQueryWithIncrementalRetry(ServiceProxy, req);
                    }
                    catch (ApplicationException ex)
                    {
                        status.LogMessage(ex.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException<OrganizationServiceFault> fex)
                    {
                        status.LogMessage(fex.Message + fex.Detail?.TraceText);

                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException ex)
                    {
                        status.LogMessage(ex.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        status.Progress(items.Count, ++i);
                    }
                }
            }
        }

        /// <summary>
        /// Reads no columns; the target identifier alone selects the option value to remove.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if ((items != null) && (items.Count > 0))
            {
                var i = 0;

                foreach (var row in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        // Uses the same global or local option set naming as AddItems.
                        var req = new DeleteOptionValueRequest()
                        {
                            AttributeLogicalName = DataSourceReader.List,
                            EntityLogicalName = DataSourceReader.Entity,
                            OptionSetName = DataSourceReader.IsGlobal ? string.IsNullOrEmpty(DataSourceReader.OptionSetName) ? DataSourceReader.List : DataSourceReader.OptionSetName : null,
                            Value = row.GetTargetIdentifier<int>()
                        };

                        MsCrmRetry.ExecuteQueryWithIncrementalRetry(ServiceProxy, req);
                    }
                    catch (ApplicationException ex)
                    {
                        status.LogMessage(ex.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException<OrganizationServiceFault> fex)
                    {
                        status.LogMessage(fex.Message + fex.Detail?.TraceText);

                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException ex)
                    {
                        status.LogMessage(ex.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        status.Progress(items.Count, ++i);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the reader is an MSCrmOptionSetDataSourceReader, because every
        /// request needs its entity and option set settings.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            DataSourceReader = reader as MSCrmOptionSetDataSourceReader;

            if (DataSourceReader != null)
            {
                try
                {
                    ServiceProxy = DataSourceReader.Connection.GetProxy();
                    // Built before any write so all three phases share one mapping.
                    Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                    // Each phase is skipped when its list is null, or when a cancel happened
                    // during an earlier phase.
                    if (addItems != null && status.ContinueProcessing)
                        AddItems(addItems, status);

                    if (updateItems != null && status.ContinueProcessing)
                        UpdateItems(updateItems, status);

                    if (deleteItems != null && status.ContinueProcessing)
                        DeleteItems(deleteItems, status);
                }
                finally
                {
                    // Runs even when FailOnError rethrows an item's exception, so the proxy is
                    // released on every exit from the try block.
                    ServiceProxy?.Dispose();
                }
            }
        }
    }
}
