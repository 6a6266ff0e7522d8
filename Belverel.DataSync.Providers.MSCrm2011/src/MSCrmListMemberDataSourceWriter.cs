/*
 * Writes marketing-list membership rows to Dynamics CRM. Execute takes the reader's connection,
 * builds the column mapping and batch size, then runs adds, updates and deletes in that order, and
 * disposes the proxy at the end. AddItems and DeleteItems follow the same path: each chunk of
 * items is scanned for source columns mapped to listid and entityid, and each row with both ids
 * becomes an add-member or remove-member request. Requests are sent one at a time when BatchSize
 * is 1, or gathered into an ExecuteMultipleRequest otherwise. Errors are logged through the status
 * and rethrown only when FailOnError is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using System.ServiceModel;
using Belverel.DataSync.Serializer;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    public class MSCrmListMemberDataSourceWriter : DataWriterProviderBase
    {
        /// <summary>
        ///     Batch Size for the Update, default is 1.
        /// </summary>
        private int BatchSize = 1;

        /// <summary>
        /// Set in Execute and disposed there in a finally block, so AddItems and DeleteItems only
        /// have a live proxy while Execute is running.
        /// </summary>
        private MsCrmProxy ServiceProxy;

        private MSCrmDataSourceReader DataSourceReader { get; set; }
        private DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// Depends on Mapping, ServiceProxy and BatchSize, which only Execute sets, so calling this
        /// directly before Execute fails on a null Mapping.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var currentItem = 0;

                foreach (var chunks in items.ChunkList(BatchSize))
                {
                    // The stop flag is checked once per chunk, so a cancel takes effect between
                    // batches; with BatchSize 1 that means between items.
                    if (!status.ContinueProcessing)
                        return;

                    // ContinueOnError is the inverse of FailOnError, so a batch either runs past
                    // failed members or stops at the first fault. ReturnResponses false keeps
                    // successful responses out of the reply.
                    var multipleRequest = new ExecuteMultipleRequest()
                    {
                        Requests = new OrganizationRequestCollection(),
                        Settings = new ExecuteMultipleSettings()
                        {
                            ContinueOnError = !status.FailOnError,
                            ReturnResponses = false
                        }
                    };

                    foreach (var item in chunks)
                    {
                        // Guid.Empty marks an id that was not found; a row missing either mapped
                        // id is skipped without any log message.
                        var listid = Guid.Empty;
                        var entityid = Guid.Empty;
                        
                        foreach (var column in item.SourceRow)
                        {
                            if (Mapping.ColumnMapsToDestination(column))
                            {
                                var targetColumn = Mapping.MapColumnToDestination(column);

                                // Needs an exact match on the destination names. If several
                                // columns map to the same name, the last one read wins. The id
                                // comes from BeforeColumnValue.
                                if (targetColumn.Equals("listid"))
                                    listid = DataSchemaTypeConverter.ConvertTo<Guid>(column.BeforeColumnValue);
 
                                if (targetColumn.Equals("entityid"))
                                    entityid = DataSchemaTypeConverter.ConvertTo<Guid>(column.BeforeColumnValue);
                            }
                        }

                        if (listid != Guid.Empty && entityid != Guid.Empty)
                        {
                            var createRequest = new AddListMembersListRequest()
                            {
                                ListId = listid,
                                MemberIds = new[] { entityid }
                            };

                            // In the unbatched path each request is sent at once with retry, and
                            // its error is handled here, so one failed member does not stop the
                            // chunk unless FailOnError is set.
                            if (BatchSize > 1)
                            {
                                multipleRequest.Requests.Add(createRequest);
                            }
                            else
                            {
                                try
                                {
                                    MsCrmRetry.ExecuteQueryWithIncrementalRetry(ServiceProxy, createRequest);
                                }
                                catch (ApplicationException ae)
                                {
                                    status.LogMessage(ae.Message);
                                    if (status.FailOnError)
                                        throw;
                                }
                                catch (FaultException<OrganizationServiceFault> fe)
                                {
                                    // Prefers the server fault's TraceText over the exception
                                    // message when a fault detail is present.
                                    status.LogMessage(fe.Detail != null ? fe.Detail.TraceText : fe.Message);
                                    if (status.FailOnError)
                                        throw;
                                }
                                catch (FaultException fe)
                                {
                                    status.LogMessage(fe.Message);
                                    if (status.FailOnError)
                                        throw;
                                }
                            }
                        }
                    }

                    try
                    {
                        // With BatchSize 1 nothing was queued, so this block sends nothing and
                        // only its finally runs.
                        if (multipleRequest.Requests.Count > 0)
                        {
                            var response = MsCrmRetry.ExecuteQueryWithIncrementalRetry(ServiceProxy, multipleRequest) as ExecuteMultipleResponse;
                            if (response != null && response.IsFaulted)
                            {
                                // Because ReturnResponses is false, the responses listed here are
                                // the failed ones; each is logged by trace text or message.
                                foreach (var responseItem in response.Responses)
                                {
                                    if (responseItem.Fault != null)
                                        status.LogMessage(responseItem.Fault.TraceText ?? responseItem.Fault.Message);
                                }
                            }
                        }
                    }
                    catch (ApplicationException ae)
                    {
                        status.LogMessage(ae.Message);
                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException<OrganizationServiceFault> fe)
                    {
                        status.LogMessage(fe.Detail != null ? fe.Detail.TraceText : fe.Message);
                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException fe)
                    {
                        status.LogMessage(fe.Message);
                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        // Runs even when an error is rethrown. Batched chunks count only queued
                        // requests: a chunk of 100 with 3 rows missing an id adds 97, so the final
                        // progress can fall short of items.Count. Unbatched chunks always add 1,
                        // skipped rows included.
                        currentItem += BatchSize > 1 ? multipleRequest.Requests.Count : BatchSize;
                        status.Progress(items.Count, currentItem);
                    }
                }
            }
        }

        /// <summary>
        /// Sends no requests. It posts the warning and reports progress as complete so the run's
        /// totals still add up.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                status.Message("Warning: listmember cannot be updated.");
                status.Progress(items.Count, items.Count);
            }
        }

        /// <summary>
        /// Mirrors AddItems step for step, but builds RemoveMemberListRequest, which takes a single
        /// EntityId instead of a member array.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var currentItem = 0;

                foreach (var chunks in items.ChunkList(BatchSize))
                {
                    if (!status.ContinueProcessing)
                        return;

                    var multipleRequest = new ExecuteMultipleRequest()
                    {
                        Requests = new OrganizationRequestCollection(),
                        Settings = new ExecuteMultipleSettings()
                        {
                            ContinueOnError = !status.FailOnError,
                            ReturnResponses = false
                        }
                    };

                    foreach (var item in chunks)
                    {
                        var listid = Guid.Empty;
                        var entityid = Guid.Empty;
                        
                        foreach (var column in item.SourceRow)
                        {
                            if (Mapping.ColumnMapsToDestination(column))
                            {
                                var targetColumn = Mapping.MapColumnToDestination(column);

                                if (targetColumn.Equals("listid"))
                                    listid = DataSchemaTypeConverter.ConvertTo<Guid>(column.BeforeColumnValue);
 
                                if (targetColumn.Equals("entityid"))
                                    entityid = DataSchemaTypeConverter.ConvertTo<Guid>(column.BeforeColumnValue);
                            }
                        }

                        if (listid != Guid.Empty && entityid != Guid.Empty)
                        {
                            // Delete
                            var deleteRequest = new RemoveMemberListRequest()
                            {
                                ListId = listid,
                                EntityId = entityid
                            };

                            // The batched path queues a fresh request with the same ids, so
                            // deleteRequest is only sent when unbatched.
                            if (BatchSize > 1)
                            {
                                multipleRequest.Requests.Add(new RemoveMemberListRequest()
                                {
                                    ListId = listid,
                                    EntityId = entityid
                                });
                            }
                            else
                            {
                                try
                                {
                                    MsCrmRetry.ExecuteQueryWithIncrementalRetry(ServiceProxy, deleteRequest);
                                }
                                catch (ApplicationException ae)
                                {
                                    status.LogMessage(ae.Message);
                                    if (status.FailOnError)
                                        throw;
                                }
                                catch (FaultException<OrganizationServiceFault> fe)
                                {
                                    status.LogMessage(fe.Detail != null ? fe.Detail.TraceText : fe.Message);
                                    if (status.FailOnError)
                                        throw;
                                }
                                catch (FaultException fe)
                                {
                                    status.LogMessage(fe.Message);
                                    if (status.FailOnError)
                                        throw;
                                }
                            }
                        }
                    }

                    try
                    {
                        if (multipleRequest.Requests.Count > 0)
                        {
                            var response = MsCrmRetry.ExecuteQueryWithIncrementalRetry(ServiceProxy, multipleRequest) as ExecuteMultipleResponse;
                            if (response != null && response.IsFaulted)
                            {
                                foreach (var responseItem in response.Responses)
                                {
                                    if (responseItem.Fault != null)
                                        status.LogMessage(responseItem.Fault.TraceText ?? responseItem.Fault.Message);
                                }
                            }
                        }
                    }
                    catch (ApplicationException ae)
                    {
                        status.LogMessage(ae.Message);
                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException<OrganizationServiceFault> fe)
                    {
                        status.LogMessage(fe.Detail != null ? fe.Detail.TraceText : fe.Message);
                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException fe)
                    {
                        status.LogMessage(fe.Message);
                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        // Same counting as in AddItems: rows skipped for a missing id are counted
                        // only when BatchSize is 1.
                        currentItem += BatchSize > 1 ? multipleRequest.Requests.Count : BatchSize;
                        status.Progress(items.Count, currentItem);
                    }
                }
            }
        }

        /// <summary>
        /// Any reader that is not an MSCrmDataSourceReader makes this call do nothing, with no
        /// message or progress reported.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems,
            List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            DataSourceReader = reader as MSCrmDataSourceReader;

            if (DataSourceReader != null)
            {
                try
                {
                    ServiceProxy = DataSourceReader.Connection.GetProxy();
                    
                    // Built from the base class's SchemaMap and DataCompare. Every item's columns
                    // are resolved to listid and entityid through this mapping.
                    Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                    BatchSize = DataSourceReader.UpdateBatchSize;

                    // Adds run before updates and deletes, and each stage first checks
                    // ContinueProcessing, so a stop during adds skips the later stages.
                    if (addItems != null && status.ContinueProcessing)
                        AddItems(addItems, status);

                    if (updateItems != null && status.ContinueProcessing)
                        UpdateItems(updateItems, status);

                    if (deleteItems != null && status.ContinueProcessing)
                        DeleteItems(deleteItems, status);
                }
                finally
                {
                    // The null-conditional call covers GetProxy throwing before a proxy was
                    // assigned.
                    ServiceProxy?.Dispose();
                }
            }
        }
    }
}
