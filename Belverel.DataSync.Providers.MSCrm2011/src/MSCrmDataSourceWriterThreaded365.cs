/*
 * Writes inserts, updates and deletes to a Microsoft CRM entity by sending each group of items as
 * ExecuteMultipleRequest batches, with several groups handled in parallel. Execute must run first:
 * it stores the reader, opens the shared proxy, and loads entity metadata, the primary key name
 * and the column mapping. Only then does it call AddItems, UpdateItems and DeleteItems in that
 * order. Each of those splits its list with ChunkList and runs one Parallel.ForEach body per
 * chunk, and each body uses its own cloned proxy. The bodies share the pick-list cache, the
 * virtual-column log and a progress counter. Failed batch items are either logged or rethrown once
 * the loop ends, depending on status.FailOnError.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// Multi-Threaded Data Source Writer for Microsoft CRM.
    /// </summary>
    public class MSCrmDataSourceWriterThreaded365 : DataWriterProviderBase
    {
        /// <summary>
        /// Pairs a compared source item with the container that builds its create and state-change
        /// requests, and records where its create request sits in the batch.
        /// </summary>
        class MsCrmDataItemWrapper
        {
            /// <summary>
            /// Collects the attributes, the EntityID and the optional state, status and assign
            /// requests for one new record.
            /// </summary>
            public MsCrmDataItemContainer CrmItem { get; set; }
            /// <summary>
            /// Source-side view of the compared row; its Sync flag decides whether the item is sent
            /// at all.
            /// </summary>
            public DataCompareItemInvariant Item { get; set; }
            /// <summary>
            /// Position of this item's CreateRequest in the ExecuteMultipleRequest, used to find
            /// its CreateResponse. It stays -1 for items skipped because Sync is false.
            /// </summary>
            public int BatchIndex { get; set; }
        }

        /// <summary>
        /// Name of the entity's primary key column, filled through the out parameter of
        /// GetEntitySchema in Execute. A mapped column with this name sets the record id instead of
        /// becoming an attribute.
        /// </summary>
        private string _primaryKey;

        /// <summary>
        /// Proxy opened in Execute and disposed when Execute ends. Parallel bodies send requests
        /// through their own clones, but option-set lookups for the pick-list cache use this
        /// instance directly.
        /// </summary>
        private MsCrmProxy _serviceProxy;

        /// <summary>
        /// Guards the first load of a column's option-set values into pickListItems when several
        /// chunks meet the same state column at once.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Cache keyed by column name, then by state value, then by a named property such as
        /// "InvariantName" or "DefaultStatus". It is filled lazily by the "state" branches and read
        /// by GetPickListItem.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, Dictionary<string, object>>> pickListItems = new Dictionary<string, Dictionary<int, Dictionary<string, object>>>();

        /// <summary>
        /// Records virtual columns that have already been reported, so each name, compared without
        /// regard to case, produces only one message across all threads.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> VirtualColumnLog = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Attribute metadata of the target entity keyed by column name. GetEntityColumnMetaData
        /// reads it to choose how each mapped column is converted.
        /// </summary>
        private Dictionary<string, AttributeMetadata> EntityMetaData { get; set; }

        /// <summary>
        /// Lookup-related columns taken from EntityMetaData. GetPropertyValue checks it so that
        /// integer columns tied to a lookup are sent as strings.
        /// </summary>
        private Dictionary<string, AttributeMetadata> EntityLookupData { get; set; }

        /// <summary>
        /// Reader passed to Execute. It supplies the entity name, the id attribute name, the batch
        /// size, the thread count and the proxy flags used throughout.
        /// </summary>
        private MSCrmDataSourceReader DataSourceReader { get; set; }

        private IList<DataSchemaItem> UniqueKeys { get; set; }

        /// <summary>
        /// Source-to-destination column mapping built in Execute. Every branch uses it to skip
        /// unmapped columns and to find destination names.
        /// </summary>
        private DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// Add a List of DataCompareItems to the Data Source.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="status"></param>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // An empty or null list returns at once, so no proxy is cloned and no progress is
            // reported.
            if (items == null || items.Count <= 0)
                return;

            // Affinity cookies are turned off only if the reader disables them, more than one
            // thread is used, and the integer ratio of items to batch size exceeds 10. With a
            // batch size of 100, 1100 items give 11 and bypass the cookie, but 1000 items give
            // exactly 10 and keep it.
            bool bypassAffitityCookie = ((!DataSourceReader.EnableAffinityCookie) && DataSourceReader.ThreadCount > 1 && items.Count / DataSourceReader.UpdateBatchSize > 10);
            // Count of items sent so far, shared by all chunks. It is increased only through
            // Interlocked.Add and is passed to status.Progress.
            int currentIndex = 0;

            // Create a queue to store exceptions.
            var exceptionList = new ConcurrentQueue<Exception>();

            // Each chunk from ChunkList becomes one parallel body, with at most ThreadCount
            // running at once. Exceptions other than the three types caught below escape the loop,
            // and Parallel.ForEach wraps them in an AggregateException.
            Parallel.ForEach(items.ChunkList(DataSourceReader.UpdateBatchSize), new ParallelOptions { MaxDegreeOfParallelism = DataSourceReader.ThreadCount }, (IList<DataCompareItem> chunk, ParallelLoopState loopState, long index) =>
            {
                // Each body clones the shared proxy so that threads do not share a channel. The
                // using block disposes the clone after the chunk, including when an exception is
                // thrown.
                using (var proxy = _serviceProxy.CloneProxy())
                {
                    // The per-clone settings copy the cookie decision made once for the whole
                    // list, along with the reader's plugin-bypass flag.
                    proxy.EnableAffinityCookie = !bypassAffitityCookie;
                    proxy.BypassPluginExecution = DataSourceReader.BypassPluginExecution;

                    // Reports progress before any work starts. Break only stops the loop from
                    // starting chunks after this one; the current chunk still runs in full below.
                    if (status != null)
                    {
                        status.Progress(items.Count, currentIndex);
                        if (!status.ContinueProcessing)
                            loopState.Break();
                    }

                    // Every item in the chunk is wrapped, including those that will later be
                    // skipped. BatchIndex starts at -1 until a create request is queued for the
                    // item.
                    var crmItems = chunk.Select(p => new MsCrmDataItemWrapper
                    {
                        Item = new DataCompareItemInvariant(p),
                        CrmItem = new MsCrmDataItemContainer(DataSourceReader.Entity, DataSourceReader.EntityID),
                        BatchIndex = -1
                    }).ToList();

                    // ReturnResponses is required because new record ids are read back from the
                    // CreateResponse items. ContinueOnError is the inverse of FailOnError, so a
                    // failure either stops the server batch or lets the remaining requests run.
                    var executeMultipleRequest = new ExecuteMultipleRequest
                    {
                        Requests = new OrganizationRequestCollection(),
                        Settings = new ExecuteMultipleSettings
                        {
                            ContinueOnError = !status.FailOnError,
                            ReturnResponses = true
                        }
                    };

                    try
                    {

                        foreach (MsCrmDataItemWrapper item in crmItems)
                        {
                            // The before-add hook runs before Sync is read, so the hook sees every
                            // item in the chunk.
                            if (Automation != null)
                            {
                                Automation.BeforeAddItem(this, item.Item, null);
                            }

                            // Unsynced items add no request and keep BatchIndex -1. The later
                            // loops filter on Sync, so they never index the responses with -1.
                            if (!item.Item.Sync)
                                continue;

                            // Each mapped source column becomes either the record id, an
                            // attribute, or part of a state or status request on the container.
                            foreach (var srcDataItem in item.Item.SourceRow)
                            {
                                if (!Mapping.ColumnMapsToDestination(srcDataItem))
                                    continue;

                                // The value tested and used for most attributes is
                                // BeforeColumnValue. The owner, state and status branches read
                                // AfterColumnValue.
                                object columnBValue = srcDataItem.BeforeColumnValue;

                                // Columns with a null value are left out entirely, so creation
                                // sends no attribute for them.
                                if (columnBValue == null)
                                    continue;

                                string columnB = Mapping.MapColumnToDestination(srcDataItem);

                                // The primary key column sets the id of the new record rather than
                                // an attribute.
                                if (columnB.Equals(_primaryKey))
                                {
                                    item.CrmItem.EntityID = DataSchemaTypeConverter.ConvertTo<Guid>(columnBValue);
                                    continue;
                                }

                                // The branch is chosen by the lowercase name of the column's CRM
                                // attribute type. A column missing from the metadata raises an
                                // ArgumentException, which the catch clauses here do not handle.
                                switch (GetEntityColumnMetaData(columnB).AttributeType.Value.ToString().ToLower())
                                {
                                    case "owner":
                                        // Owner references take their entity type from the mapped
                                        // "owneridtype" column of the same row, and fall back to
                                        // "systemuser" when no such column exists.
                                        if (srcDataItem.AfterColumnValue != null)
                                        {
                                            item.CrmItem.Properties.Add(columnB, new EntityReference
                                            {
                                                LogicalName = DataSchemaTypeConverter.ConvertTo<string>(GetRelatedValue(item.Item.SourceRow, "owneridtype", "systemuser")),
                                                Id = DataSchemaTypeConverter.ConvertTo<Guid>(srcDataItem.AfterColumnValue)
                                            });
                                        }
                                        break;

                                    case "state":

                                        // Double-checked loading: the outer test avoids taking the
                                        // lock once a column is cached, and the inner test stops a
                                        // second thread from adding the same key.
                                        if (!pickListItems.ContainsKey(columnB))
                                        {
                                            lock (_lockObject)
                                            {
                                                if (!pickListItems.ContainsKey(columnB))
                                                {
                                                    // Loads the option-set values for this state column
                                                    // through the shared proxy, not the chunk's clone.
                                                    pickListItems.Add(columnB, MSCrmSchemaHelper.GetOptionSetValuesAll(_serviceProxy, DataSourceReader.Entity, columnB));
                                                }
                                            }
                                        }

                                        // The state value is looked up in the cached option set. A
                                        // value missing there makes GetPickListItem throw an
                                        // ArgumentException.
                                        int stateValue = DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue);

                                        // For opportunity, quote, incident and salesorder,
                                        // particular invariant names select a dedicated close
                                        // request instead of a plain SetStateRequest. Every such
                                        // request takes its status from the option's
                                        // "DefaultStatus" entry.
                                        if (DataSourceReader.Entity == "opportunity" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Lost")
                                        {
                                            item.CrmItem.SetStateRequest = new LoseOpportunityRequest
                                            {
                                                RequestName = "LoseOpportunity",
                                                OpportunityClose = new Entity("opportunityclose"),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "opportunity" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Won")
                                        {
                                            item.CrmItem.SetStateRequest = new WinOpportunityRequest
                                            {
                                                RequestName = "WinOpportunity",
                                                OpportunityClose = new Entity("opportunityclose"),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "quote" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Won")
                                        {
                                            // A won quote gets two requests: a SetStateRequest
                                            // with fixed state and status values, sent first as
                                            // the before-state step, and then the WinQuote
                                            // request.
                                            item.CrmItem.SetBeforeStateRequest = new SetStateRequest
                                            {
                                                State = new OptionSetValue(1),
                                                Status = new OptionSetValue(2)
                                            };
                                            item.CrmItem.SetStateRequest = new WinQuoteRequest
                                            {
                                                RequestName = "WinQuote",
                                                QuoteClose = new Entity("quoteclose"),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "quote" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Closed")
                                        {
                                            item.CrmItem.SetBeforeStateRequest = new SetStateRequest
                                            {
                                                State = new OptionSetValue(1),
                                                Status = new OptionSetValue(2)
                                            };
                                            item.CrmItem.SetStateRequest = new CloseQuoteRequest
                                            {
                                                RequestName = "CloseQuote",
                                                QuoteClose = new Entity("quoteclose"),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "incident" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Resolved")
                                        {
                                            item.CrmItem.SetStateRequest = new CloseIncidentRequest
                                            {
                                                RequestName = "CloseIncident",
                                                IncidentResolution = new Entity("incidentresolution"),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "salesorder" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Fulfilled")
                                        {
                                            // The order-close record's actual end date comes from
                                            // the row's mapped "datefulfilled" column, or today's
                                            // date if none is mapped.
                                            var orderClose = new Entity("orderclose");
                                            orderClose.Attributes.Add("actualend", GetRelatedValue(item.Item.SourceRow, "datefulfilled", DateTime.Today));

                                            item.CrmItem.SetStateRequest = new FulfillSalesOrderRequest
                                            {
                                                RequestName = "FulfillSalesOrder",
                                                OrderClose = orderClose,
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else
                                        {
                                            // Any other entity or state gets a generic
                                            // SetStateRequest using the source state value and
                                            // that state's default status.
                                            item.CrmItem.SetStateRequest = new SetStateRequest
                                            {
                                                State = new OptionSetValue(stateValue),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }

                                        break;

                                    // A status column updates the Status of a state request
                                    // already built for this item. This works only if the state
                                    // column came earlier in the row. If not, the status is kept
                                    // as a separate attribute collection, which is replaced on
                                    // every status column.
                                    case "status":
                                        if (item.CrmItem.SetStateRequest != null && item.CrmItem.SetStateRequest is LoseOpportunityRequest)
                                        {
                                            ((LoseOpportunityRequest)item.CrmItem.SetStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (item.CrmItem.SetStateRequest != null && item.CrmItem.SetStateRequest is WinOpportunityRequest)
                                        {
                                            ((WinOpportunityRequest)item.CrmItem.SetStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (item.CrmItem.SetStateRequest != null && item.CrmItem.SetStateRequest is WinQuoteRequest)
                                        {
                                            ((WinQuoteRequest)item.CrmItem.SetStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (item.CrmItem.SetStateRequest != null && item.CrmItem.SetStateRequest is CloseQuoteRequest)
                                        {
                                            ((CloseQuoteRequest)item.CrmItem.SetStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (item.CrmItem.SetStateRequest != null && item.CrmItem.SetStateRequest is SetStateRequest)
                                        {
                                            ((SetStateRequest)item.CrmItem.SetStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (item.CrmItem.SetStateRequest != null && item.CrmItem.SetStateRequest is CloseIncidentRequest)
                                        {
                                            ((CloseIncidentRequest)item.CrmItem.SetStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (item.CrmItem.SetStateRequest != null && item.CrmItem.SetStateRequest is FulfillSalesOrderRequest)
                                        {
                                            ((FulfillSalesOrderRequest)item.CrmItem.SetStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else
                                        {
                                            // No state request exists yet, so the status value is
                                            // converted like a normal attribute and held apart
                                            // from the create attributes.
                                            item.CrmItem.SetStatusRequestProperties = new AttributeCollection();
                                            item.CrmItem.SetStatusRequestProperties.Add(columnB, GetPropertyValue(status, columnB, srcDataItem.AfterColumnValue, GetEntityColumnMetaData(columnB), item.Item.SourceRow));
                                        }
                                        break;

                                    case "partylist":

                                        // A party-list value must be a string array. Any other
                                        // type throws an ArgumentException, which escapes the
                                        // parallel loop instead of being logged.
                                        if (columnBValue != null && columnBValue.GetType() != typeof(string[]))
                                        {
                                            throw new ArgumentException("PartyList must be of Data Type string []");
                                        }

                                        var partyLists = new List<Entity>();

                                        if (columnBValue != null)
                                            foreach (string partyText in (string[])columnBValue)
                                            {
                                                if (string.IsNullOrEmpty(partyText))
                                                    continue;

                                                // Each entry is split on '|'. If Value1 is
                                                // "addressused", Value2 becomes an address
                                                // attribute; otherwise Value1 is an entity name and
                                                // Value2 its id. For example, "contact|<guid>"
                                                // becomes a party whose partyid references that
                                                // contact. Empty entries are skipped.
                                                var partyData = new StringSplit(partyText, '|');
                                                var party = new Entity("activityparty");

                                                if (partyData.Value1.ToLowerInvariant() == "addressused")
                                                {
                                                    party["addressused"] = DataSchemaTypeConverter.ConvertTo<string>(partyData.Value2);
                                                }
                                                else
                                                {
                                                    party.Attributes["partyid"] = new EntityReference(partyData.Value1, DataSchemaTypeConverter.ConvertTo<Guid>(partyData.Value2));
                                                }

                                                partyLists.Add(party);
                                            }

                                        // The party list is stored as an array of activityparty
                                        // entities. FormatRequestMessageValue has a matching case
                                        // to print it.
                                        item.CrmItem.Properties.Add(columnB, partyLists.ToArray());

                                        break;

                                    default:
                                        // All other attribute types are converted by
                                        // GetPropertyValue using the column's metadata. The source
                                        // value given to it here is BeforeColumnValue.
                                        item.CrmItem.Properties.Add(columnB, GetPropertyValue(status, columnB, columnBValue, GetEntityColumnMetaData(columnB), item.Item.SourceRow));
                                        break;
                                }
                            }

                            // One create request is queued per synced item, so the position
                            // recorded next matches the response order. For example, if two synced
                            // items come before this one, it is stored at index 2.
                            executeMultipleRequest.Requests.Add(item.CrmItem.GetCreateRequest());
                            // The index is needed because unsynced items leave gaps, so the order
                            // of crmItems does not match the order of the requests.
                            item.BatchIndex = executeMultipleRequest.Requests.Count - 1;
                        }

                        // If no item in the chunk was synced, no create call is made and no
                        // follow-up requests are built.
                        if (executeMultipleRequest.Requests.Any())
                        {
                            // Sends all creates in one call with incremental retry.
                            // ValidateResponse throws on the first fault when FailOnError is set;
                            // otherwise it logs the faults and the code goes on.
                            var response = MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, executeMultipleRequest) as ExecuteMultipleResponse;
                            ValidateResponse(executeMultipleRequest, response, status, DataSourceReader.OnErrorOutputRequestDetails);

                            // Responses are matched to items by the BatchIndex recorded earlier. A
                            // failed create under ContinueOnError yields no CreateResponse, so
                            // that item's EntityID is not set from the server.
                            var responses = (ExecuteMultipleResponseItemCollection)response.Results["Responses"];

                            foreach (var item in crmItems.Where(p => p.Item.Sync))
                            {
                                if (responses[item.BatchIndex].Response is CreateResponse createResponse)
                                    item.CrmItem.EntityID = createResponse.id;
                            }

                            // The same request object is reused for the follow-up requests, so the
                            // creates must be removed first or they would be sent again.
                            executeMultipleRequest.Requests.Clear();

                            // Follow-up requests are queued only after the create responses have
                            // filled in each EntityID. Per item the order is before-state, state,
                            // status, then assign.
                            foreach (var item in crmItems.Where(p => p.Item.Sync))
                            {
                                if (item.CrmItem.SetBeforeStateRequest != null)
                                {
                                    item.CrmItem.ConfigureSetBeforeStateRequest();
                                    executeMultipleRequest.Requests.Add(item.CrmItem.SetBeforeStateRequest);
                                }
                                // VerifyOrExecuteBatch sends and clears the batch once it holds
                                // UpdateBatchSize requests. For example, with a size of 2, queuing
                                // a before-state and a state request sends both before the status
                                // step.
                                VerifyOrExecuteBatch(executeMultipleRequest, proxy, status);

                                if (item.CrmItem.SetStateRequest != null)
                                {
                                    item.CrmItem.ConfigureSetStateRequest();
                                    executeMultipleRequest.Requests.Add(item.CrmItem.SetStateRequest);
                                }
                                VerifyOrExecuteBatch(executeMultipleRequest, proxy, status);

                                if (item.CrmItem.SetStatusRequest != null)
                                {
                                    item.CrmItem.ConfigureSetStatusRequest();
                                    executeMultipleRequest.Requests.Add(item.CrmItem.SetStatusRequest);
                                }
                                VerifyOrExecuteBatch(executeMultipleRequest, proxy, status);

                                // Assign requests are not followed by a size check. The leftover
                                // flush after this loop sends whatever remains.
                                if (item.CrmItem.AssignUpdateRequest != null)
                                {
                                    item.CrmItem.ConfigureAssignUpdateRequest();
                                    executeMultipleRequest.Requests.Add(item.CrmItem.AssignUpdateRequest);
                                }
                            }
                        }

                        // Sends any follow-up requests left below the batch-size threshold.
                        if (executeMultipleRequest.Requests.Any())
                        {
                            ValidateResponse(executeMultipleRequest, MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, executeMultipleRequest) as ExecuteMultipleResponse, status, DataSourceReader.OnErrorOutputRequestDetails);
                        }

                        // The after-add hook runs only once the whole chunk has been sent without
                        // a rethrown error. It receives the id taken from the create response.
                        if (Automation != null)
                        {
                            foreach (var p in crmItems.Where(p => p.Item.Sync))
                            {
                                Automation.AfterAddItem(this, p.Item, p.CrmItem.EntityID);
                            }
                        }

                        // Only synced items count toward progress, so skipped items never move the
                        // counter.
                        Interlocked.Add(ref currentIndex, crmItems.Count(p => p.Item.Sync));

                        // Reached only on the success path. A chunk that fails and is caught below
                        // skips this call.
                        ClearSyncStatus(chunk);

                        // The return leaves before the catch clauses. The finally block still
                        // reports progress.
                        return;
                    }
                    catch (ApplicationException ex)
                    {
                        // With FailOnError set, the exception is saved for rethrow after the loop
                        // and no further chunks are started. Without it, only the message is
                        // logged and the chunk's remaining work is abandoned.
                        if (status.FailOnError)
                        {
                            exceptionList.Enqueue(ex);
                            loopState.Break();
                        }
                        else
                            status.LogMessage(ex.Message);
                    }
                    catch (FaultException<OrganizationServiceFault> exception)
                    {
                        // This catch sits before the plain FaultException catch because
                        // FaultException<OrganizationServiceFault> derives from FaultException.
                        // Faults rethrown by ValidateResponse arrive here.
                        if (status.FailOnError)
                        {
                            exceptionList.Enqueue(exception);
                            loopState.Break();
                        }
                        else
                            status.LogMessage(exception.Detail.Message);
                    }
                    catch (FaultException ex)
                    {
                        if (status.FailOnError)
                        {
                            exceptionList.Enqueue(ex);
                            loopState.Break();
                        }
                        else
                            status.LogMessage(ex.Message);
                    }
                    finally
                    {
                        // Runs on success and on every caught failure, so the status stays current
                        // even for abandoned chunks.
                        status.Progress(items.Count, currentIndex);
                    }
                }
            });

            // Only the first queued exception is rethrown. Others from chunks that failed in
            // parallel are dropped.
            if (exceptionList.Any())
            {
                throw exceptionList.First();
            }

            // A final progress report after all chunks have finished.
            status.Progress(items.Count, currentIndex);
        }

        /// <summary>
        /// Verifies if the Batch needs to be executed
        /// or continues adding items to the Batch.
        /// </summary>
        /// <param name="executeMultipleRequest">Execute Multiple Request object.</param>
        /// <param name="proxy">Proxy</param>
        /// <param name="status">Status</param>
        private void VerifyOrExecuteBatch(ExecuteMultipleRequest executeMultipleRequest, MsCrmProxy proxy, IDataSynchronizationStatus status)
        {
            // The check is greater-than-or-equal, so a batch that already holds UpdateBatchSize
            // requests is sent and emptied. The caller then keeps adding to the same, now empty,
            // request object.
            if (executeMultipleRequest.Requests.Count >= DataSourceReader.UpdateBatchSize)
            {
                ValidateResponse(executeMultipleRequest, MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, executeMultipleRequest) as ExecuteMultipleResponse, status, DataSourceReader.OnErrorOutputRequestDetails);
                executeMultipleRequest.Requests.Clear();
            }
        }

        /// <summary>
        /// Update a List of DataCompareItems to the Data Source.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="status"></param>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // Follows the same chunked, parallel pattern as AddItems. Each synced item's changed
            // columns become an UpdateRequest on an existing record id, plus any state, status or
            // assign requests.
            if (items == null || items.Count <= 0)
                return;

            // Same cookie rule as AddItems: more than ten batches' worth of items, multiple
            // threads, and cookies disabled on the reader.
            bool bypassAffitityCookie = ((!DataSourceReader.EnableAffinityCookie) && DataSourceReader.ThreadCount > 1 && items.Count / DataSourceReader.UpdateBatchSize > 10);
            int currentIndex = 0;

            // Create a queue to store exceptions.
            var exceptionList = new ConcurrentQueue<Exception>();

            Parallel.ForEach(items.ChunkList(DataSourceReader.UpdateBatchSize), new ParallelOptions { MaxDegreeOfParallelism = DataSourceReader.ThreadCount }, (IList<DataCompareItem> chunk, ParallelLoopState loopState, long index) =>
            {
                using (var proxy = _serviceProxy.CloneProxy())
                {
                    proxy.EnableAffinityCookie = !bypassAffitityCookie;
                    proxy.BypassPluginExecution = DataSourceReader.BypassPluginExecution;

                    if (status != null)
                    {
                        status.Progress(items.Count, currentIndex);
                        if (!status.ContinueProcessing)
                            loopState.Break();
                    }

                    // Update items need no wrapper, because the target id is already known and no
                    // response has to be matched back.
                    var crmItems = chunk.Select(p => new DataCompareItemInvariant(p)).ToList();

                    var executeMultipleRequest = new ExecuteMultipleRequest
                    {
                        Requests = new OrganizationRequestCollection(),
                        Settings = new ExecuteMultipleSettings
                        {
                            ContinueOnError = !status.FailOnError,
                            ReturnResponses = true
                        }
                    };

                    try
                    {

                        foreach (DataCompareItemInvariant item in crmItems)
                        {
                            // The target id is read before the hook and before the Sync test. It
                            // is used in both the update target and the close-entity references.
                            Guid id = item.GetTargetIdentifier<Guid>();

                            if (Automation != null)
                            {
                                Automation.BeforeUpdateItem(this, item, id);
                            }

                            // The before-update hook has already run for unsynced items too; only
                            // synced items build requests.
                            if (!item.Sync)
                                continue;

                            var properties = new AttributeCollection();

                            AssignRequest assignRequest = null;
                            OrganizationRequest setStateRequest = null;
                            AttributeCollection setStatusRequestProperties = null;

                            // Unlike AddItems, this loop uses the row's AfterColumnValue
                            // throughout and does not skip null values, so nulls are sent as
                            // attribute values.
                            foreach (DataCompareColumnItem srcDataItem in item.Row)
                            {
                                if (!Mapping.ColumnMapsToDestination(srcDataItem))
                                    continue;

                                string columnB = Mapping.MapColumnToDestination(srcDataItem);

                                // The primary key and "overriddencreatedon" are never sent on
                                // update; the id comes from GetTargetIdentifier instead.
                                if (columnB.Equals(_primaryKey) || columnB.Equals("overriddencreatedon"))
                                    continue;

                                switch (GetEntityColumnMetaData(columnB).AttributeType.Value.ToString().ToLower())
                                {
                                    case "owner":
                                        if (srcDataItem.AfterColumnValue != null)
                                        {
                                            properties.Add(columnB, new EntityReference
                                            {
                                                LogicalName = DataSchemaTypeConverter.ConvertTo<string>(GetRelatedValue(item.Row, "owneridtype", "systemuser")),
                                                Id = DataSchemaTypeConverter.ConvertTo<Guid>(srcDataItem.AfterColumnValue)
                                            });
                                        }
                                        break;

                                    case "state":
                                        if (!pickListItems.ContainsKey(columnB))
                                        {
                                            lock (_lockObject)
                                            {
                                                if (!pickListItems.ContainsKey(columnB))
                                                {
                                                    pickListItems.Add(columnB, MSCrmSchemaHelper.GetOptionSetValuesAll(_serviceProxy, DataSourceReader.Entity, columnB));
                                                }
                                            }
                                        }

                                        // The same lazily loaded pick-list cache as in AddItems
                                        // resolves the invariant name and default status for this
                                        // state value.
                                        int stateValue = DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue);

                                        if (DataSourceReader.Entity == "opportunity" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Lost")
                                        {
                                            // On update, each close entity gets a reference to the
                                            // record under the reader's EntityID attribute name,
                                            // because the record already exists. The create path
                                            // leaves this to the container.
                                            var closeEntity = new Entity("opportunityclose");
                                            closeEntity.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, id));

                                            setStateRequest = new LoseOpportunityRequest
                                            {
                                                RequestName = "LoseOpportunity",
                                                OpportunityClose = closeEntity,
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "opportunity" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Won")
                                        {
                                            var closeEntity = new Entity("opportunityclose");
                                            closeEntity.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, id));

                                            setStateRequest = new WinOpportunityRequest
                                            {
                                                RequestName = "WinOpportunity",
                                                OpportunityClose = closeEntity,
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "quote" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Won")
                                        {
                                            var closeEntity = new Entity("quoteclose");
                                            closeEntity.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, id));

                                            setStateRequest = new WinQuoteRequest
                                            {
                                                RequestName = "WinQuote",
                                                QuoteClose = closeEntity,
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "quote" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Closed")
                                        {
                                            var closeEntity = new Entity("quoteclose");
                                            closeEntity.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, id));

                                            setStateRequest = new CloseQuoteRequest
                                            {
                                                RequestName = "CloseQuote",
                                                QuoteClose = closeEntity,
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "incident" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Resolved")
                                        {
                                            // The incident resolution is created first and its
                                            // record reference added after, so the cast reads the
                                            // same entity that the request holds.
                                            setStateRequest = new CloseIncidentRequest
                                            {
                                                RequestName = "CloseIncident",
                                                IncidentResolution = new Entity("incidentresolution"),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };

                                            ((CloseIncidentRequest)setStateRequest).IncidentResolution.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, id));
                                        }
                                        else if (DataSourceReader.Entity == "salesorder" && (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Fulfilled")
                                        {
                                            var closeEntity = new Entity("orderclose");
                                            closeEntity.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, id));
                                            closeEntity.Attributes.Add("actualend", GetRelatedValue(item.Row, "datefulfilled", DateTime.Today));

                                            setStateRequest = new FulfillSalesOrderRequest
                                            {
                                                RequestName = "FulfillSalesOrder",
                                                OrderClose = closeEntity,
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else
                                        {
                                            // The generic fallback names the record through
                                            // EntityMoniker, built from the entity name and the
                                            // target id.
                                            setStateRequest = new SetStateRequest
                                            {
                                                EntityMoniker = new EntityReference(DataSourceReader.Entity, id),
                                                State = new OptionSetValue(stateValue),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }

                                        break;

                                    // Same rule as in AddItems: the status folds into a state
                                    // request only when the state column was handled earlier in
                                    // this row.
                                    case "status":
                                        if (setStateRequest != null && setStateRequest is LoseOpportunityRequest)
                                        {
                                            ((LoseOpportunityRequest)setStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (setStateRequest != null && setStateRequest is WinOpportunityRequest)
                                        {
                                            ((WinOpportunityRequest)setStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (setStateRequest != null && setStateRequest is WinQuoteRequest)
                                        {
                                            ((WinQuoteRequest)setStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (setStateRequest != null && setStateRequest is CloseQuoteRequest)
                                        {
                                            ((CloseQuoteRequest)setStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (setStateRequest != null && setStateRequest is SetStateRequest)
                                        {
                                            ((SetStateRequest)setStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (setStateRequest != null && setStateRequest is CloseIncidentRequest)
                                        {
                                            ((CloseIncidentRequest)setStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else if (setStateRequest != null && setStateRequest is FulfillSalesOrderRequest)
                                        {
                                            ((FulfillSalesOrderRequest)setStateRequest).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(srcDataItem.AfterColumnValue));
                                        }
                                        else
                                        {
                                            // A status with no state request goes into a second
                                            // UpdateRequest, sent after the main attribute update.
                                            setStatusRequestProperties = new AttributeCollection();
                                            setStatusRequestProperties.Add(columnB, GetPropertyValue(status, columnB, srcDataItem.AfterColumnValue, GetEntityColumnMetaData(columnB), item.Row));
                                        }
                                        break;

                                    case "partylist":

                                        // Null is accepted here and produces an empty party array.
                                        // Any other non-string-array value throws an
                                        // ArgumentException.
                                        if (srcDataItem.AfterColumnValue != null && srcDataItem.AfterColumnValue.GetType() != typeof(string[]))
                                        {
                                            throw new ArgumentException("PartyList must be of Data Type string []");
                                        }

                                        var partyLists = new List<Entity>();

                                        if (srcDataItem.AfterColumnValue != null)
                                            foreach (string partyText in (string[])srcDataItem.AfterColumnValue)
                                            {
                                                if (string.IsNullOrEmpty(partyText))
                                                    continue;

                                                var partyData = new StringSplit(partyText, '|');
                                                var party = new Entity("activityparty");

                                                if (partyData.Value1.ToLowerInvariant() == "addressused")
                                                {
                                                    party["addressused"] = DataSchemaTypeConverter.ConvertTo<string>(partyData.Value2);
                                                }
                                                else
                                                {
                                                    party.Attributes["partyid"] = new EntityReference(partyData.Value1, DataSchemaTypeConverter.ConvertTo<Guid>(partyData.Value2));
                                                }

                                                partyLists.Add(party);
                                            }

                                        properties.Add(columnB, partyLists.ToArray());

                                        break;

                                    default:
                                        properties.Add(columnB, GetPropertyValue(status, columnB, srcDataItem.AfterColumnValue, GetEntityColumnMetaData(columnB), item.Row));
                                        break;
                                }
                            }

                            // An update is queued only when at least one attribute changed. A row
                            // that only changes state sends just the state request.
                            if (properties.Count > 0)
                            {
                                // Here the size check comes before each add, so the batch never
                                // grows beyond UpdateBatchSize. With a size of 100, the 101st
                                // request sends the first 100 and starts a new batch.
                                VerifyOrExecuteBatch(executeMultipleRequest, proxy, status);
                                executeMultipleRequest.Requests.Add(new UpdateRequest
                                {
                                    Target = new Entity
                                    {
                                        LogicalName = DataSourceReader.Entity,
                                        Id = id,
                                        Attributes = properties
                                    }
                                });
                            }

                            // Per item, requests are queued in the order update, state, status
                            // update, assign, and ExecuteMultiple processes them in that order.
                            if (setStateRequest != null)
                            {
                                VerifyOrExecuteBatch(executeMultipleRequest, proxy, status);
                                executeMultipleRequest.Requests.Add(setStateRequest);
                            }

                            if (setStatusRequestProperties != null)
                            {
                                VerifyOrExecuteBatch(executeMultipleRequest, proxy, status);
                                executeMultipleRequest.Requests.Add(new UpdateRequest
                                {
                                    Target = new Entity
                                    {
                                        LogicalName = DataSourceReader.Entity,
                                        Id = id,
                                        Attributes = setStatusRequestProperties
                                    }
                                });
                            }

                            if (assignRequest != null)
                            {
                                VerifyOrExecuteBatch(executeMultipleRequest, proxy, status);
                                executeMultipleRequest.Requests.Add(assignRequest);
                            }
                        }

                        // Sends the requests that remain below the batch-size threshold.
                        if (executeMultipleRequest.Requests.Any())
                        {
                            ValidateResponse(executeMultipleRequest, MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, executeMultipleRequest) as ExecuteMultipleResponse, status, DataSourceReader.OnErrorOutputRequestDetails);
                        }

                        if (Automation != null)
                        {
                            foreach (DataCompareItemInvariant p in crmItems.Where(p => p.Sync))
                            {
                                // The after-update hook reads the target id again from the item
                                // and runs only after every batch in the chunk has been sent.
                                Automation.AfterUpdateItem(this, p, p.GetTargetIdentifier<Guid>());
                            }
                        }

                        Interlocked.Add(ref currentIndex, crmItems.Count(p => p.Sync));

                        ClearSyncStatus(chunk);

                        return;
                    }
                    catch (ApplicationException ex)
                    {
                        if (status.FailOnError)
                        {
                            exceptionList.Enqueue(ex);
                            loopState.Break();
                        }
                        else
                            status.LogMessage(ex.Message);
                    }
                    catch (FaultException<OrganizationServiceFault> exception)
                    {
                        if (status.FailOnError)
                        {
                            exceptionList.Enqueue(exception);
                            loopState.Break();
                        }
                        else
                            status.LogMessage(exception.Detail.Message);
                    }
                    catch (FaultException ex)
                    {
                        if (status.FailOnError)
                        {
                            exceptionList.Enqueue(ex);
                            loopState.Break();
                        }
                        else
                            status.LogMessage(ex.Message);
                    }
                    finally
                    {
                        status.Progress(items.Count, currentIndex);
                    }
                }
            });

            if (exceptionList.Any())
            {
                throw exceptionList.First();
            }

            status.Progress(items.Count, currentIndex);
        }

        /// <summary>
        /// Delete a List of DataCompareItems to the Data Source.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="status"></param>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count <= 0)
                return;

            bool bypassAffitityCookie = ((!DataSourceReader.EnableAffinityCookie) && DataSourceReader.ThreadCount > 1 && items.Count / DataSourceReader.UpdateBatchSize > 10);
            int currentIndex = 0;

            // Create a queue to store exceptions.
            var exceptionList = new ConcurrentQueue<Exception>();

            // Delete uses the same chunked, parallel pattern, with one delete request per synced
            // item and no per-item follow-up requests.
            Parallel.ForEach(items.ChunkList(DataSourceReader.UpdateBatchSize), new ParallelOptions { MaxDegreeOfParallelism = DataSourceReader.ThreadCount }, (IList<DataCompareItem> chunk, ParallelLoopState loopState, long index) =>
            {
                using (var proxy = _serviceProxy.CloneProxy())
                {
                    proxy.EnableAffinityCookie = !bypassAffitityCookie;
                    proxy.BypassPluginExecution = DataSourceReader.BypassPluginExecution;

                    if (status != null)
                    {
                        status.Progress(items.Count, currentIndex);
                        if (!status.ContinueProcessing)
                            loopState.Break();
                    }

                    // The target id of each item comes from GetTargetIdentifier; no column mapping
                    // is read for deletes.
                    var crmItems = chunk.Select(p => new DataCompareItemInvariant(p)).ToList();

                    var executeMultipleRequest = new ExecuteMultipleRequest
                    {
                        Requests = new OrganizationRequestCollection(),
                        Settings = new ExecuteMultipleSettings
                        {
                            ContinueOnError = !status.FailOnError,
                            ReturnResponses = true
                        }
                    };

                    try
                    {

                        foreach (DataCompareItemInvariant item in crmItems)
                        {
                            // The id is read before the hook, so BeforeDeleteItem receives it even
                            // for items that are not synced.
                            Guid entityGuid = item.GetTargetIdentifier<Guid>();

                            if (Automation != null)
                            {
                                Automation.BeforeDeleteItem(this, item, entityGuid);
                            }

                            if (!item.Sync)
                                continue;

                            // A temporary container, given only the entity name, the id attribute
                            // and the id, builds the delete request.
                            var container = new MsCrmDataItemContainer(DataSourceReader.Entity, DataSourceReader.EntityID) { EntityID = entityGuid };

                            // All deletes are queued without any batch-size check and are sent in
                            // one call below.
                            executeMultipleRequest.Requests.Add(container.GetDeleteRequest());
                        }

                        if (executeMultipleRequest.Requests.Any())
                        {
                            ValidateResponse(executeMultipleRequest, MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, executeMultipleRequest) as ExecuteMultipleResponse, status, DataSourceReader.OnErrorOutputRequestDetails);
                        }

                        if (Automation != null)
                        {
                            foreach (DataCompareItemInvariant p in crmItems.Where(p => p.Sync))
                            {
                                Automation.AfterDeleteItem(this, p, p.GetTargetIdentifier<Guid>());
                            }
                        }

                        Interlocked.Add(ref currentIndex, crmItems.Count(p => p.Sync));

                        ClearSyncStatus(chunk);

                        return;
                    }
                    catch (ApplicationException ex)
                    {
                        if (status.FailOnError)
                        {
                            exceptionList.Enqueue(ex);
                            loopState.Break();
                        }
                        else
                            status.LogMessage(ex.Message);
                    }
                    catch (FaultException<OrganizationServiceFault> exception)
                    {
                        if (status.FailOnError)
                        {
                            exceptionList.Enqueue(exception);
                            loopState.Break();
                        }
                        else
                            status.LogMessage(exception.Detail.Message);
                    }
                    catch (FaultException ex)
                    {
                        if (status.FailOnError)
                        {
                            exceptionList.Enqueue(ex);
                            loopState.Break();
                        }
                        else
                            status.LogMessage(ex.Message);
                    }
                    finally
                    {
                        status.Progress(items.Count, currentIndex);
                    }
                }
            });

            if (exceptionList.Any())
            {
                throw exceptionList.First();
            }

            status.Progress(items.Count, currentIndex);
        }

        /// <summary>
        /// Add, Update and Delete items to the destination.
        /// </summary>
        /// <param name="addItems"></param>
        /// <param name="updateItems"></param>
        /// <param name="deleteItems"></param>
        /// <param name="reader"></param>
        /// <param name="status"></param>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // A reader that is not an MSCrmDataSourceReader makes the method return without
            // writing anything, right after the unique keys are read.
            DataSourceReader = reader as MSCrmDataSourceReader;

            // Sets UniqueKeys from the schema map before the reader type is checked.
            UniqueKeys = SchemaMap.GetUniqueColumns();

            // The shared proxy is opened only after this check, so an early return leaves nothing
            // to dispose.
            if (DataSourceReader == null)
                return;

            // The proxy is kept in a local and in the field. Each chunk clones the field, and the
            // finally block disposes the local.
            var proxy = _serviceProxy = DataSourceReader.Connection.GetProxy();

            try
            {
                // The schema load also returns the primary key name, which AddItems and
                // UpdateItems compare against mapped column names.
                EntityMetaData = MSCrmSchemaHelper.GetEntitySchema(DataSourceReader.Connection, DataSourceReader.Entity, out _primaryKey);
                EntityLookupData = MSCrmSchemaHelper.GetLookupColumnsFromSchema(EntityMetaData);

                // The mapping must exist before any write method runs, because all of them call
                // Mapping for each column.
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                // Adds, updates and deletes run one after another in that order. Each runs only if
                // its list is not null and the status still allows processing.
                if (addItems != null && status.ContinueProcessing)
                    AddItems(addItems, status);

                if (updateItems != null && status.ContinueProcessing)
                    UpdateItems(updateItems, status);

                if (deleteItems != null && status.ContinueProcessing)
                    DeleteItems(deleteItems, status);

            }
            finally
            {
                // Disposing in the finally block closes the shared proxy even when a write method
                // throws. Clones made by the chunks have already been disposed by their own using
                // blocks.
                proxy?.Dispose();
            }
        }

        /// <summary>
        /// Shortcut that returns the default status stored for a state value.
        /// </summary>
        private object GetPickListItem(string columnB, int stateValue)
        {
            return GetPickListItem(columnB, stateValue, "DefaultStatus");
        }

        /// <summary>
        /// Looks up a cached option-set property, for example the "InvariantName" of state value 1
        /// of a state column. It throws an ArgumentException naming the first level that is
        /// missing: the column, the state value, or the property.
        /// </summary>
        private object GetPickListItem(string columnB, int stateValue, string value)
        {
            if (!pickListItems.ContainsKey(columnB))
                throw new ArgumentException(string.Format("Pick-list for: {0} not found.", columnB));

            if (!pickListItems[columnB].ContainsKey(stateValue))
                throw new ArgumentException(string.Format("Pick-list Item for: {0}={1} not found.", columnB, stateValue));

            if (!pickListItems[columnB][stateValue].ContainsKey(value))
                throw new ArgumentException(string.Format("Pick-list Item for: {0}={1}/{2} not found.", columnB, stateValue, value));

            return pickListItems[columnB][stateValue][value];
        }

        /// <summary>
        /// Returns the metadata for a destination column, or throws an ArgumentException naming the
        /// column and entity when the entity has no such attribute.
        /// </summary>
        private AttributeMetadata GetEntityColumnMetaData(string columnB)
        {
            if (EntityMetaData.ContainsKey(columnB))
                return EntityMetaData[columnB];

            throw new ArgumentException(string.Format("Column: {0} not found on Entity: {1}.", columnB, DataSourceReader.Entity));
        }

        /// <summary>
        /// Walks every item returned by an ExecuteMultiple call. For each fault it logs the failed
        /// request, then either throws a FaultException rebuilt from the fault or logs the fault
        /// message.
        /// </summary>
        private static void ValidateResponse(ExecuteMultipleRequest requests, ExecuteMultipleResponse response, IDataSynchronizationStatus status, bool messageTrace)
        {
            // Reads the "Responses" result, which exists because each batch is built with
            // ReturnResponses set.
            var responses = (ExecuteMultipleResponseItemCollection)response.Results["Responses"];

            for (var i = 0; i < responses.Count; i++)
            {
                var responseItem = responses[i];
                if ((responseItem.Fault == null))
                    continue;

                // RequestIndex points back to the failed request in the batch. This holds only
                // while the batch has not yet been cleared, which is why callers validate before
                // clearing.
                if (requests != null)
                    LogRequestMessage(requests.Requests[responseItem.RequestIndex], status, messageTrace);

                // Copies the item's fault fields into a new OrganizationServiceFault, so the catch
                // clauses in the write methods can treat it like a service fault. The first fault
                // ends the walk.
                if (status.FailOnError)
                    throw new FaultException<OrganizationServiceFault>(new OrganizationServiceFault
                    {
                        ErrorCode = responseItem.Fault.ErrorCode,
                        Message = responseItem.Fault.Message,
                        TraceText = responseItem.Fault.TraceText,
                        ErrorDetails = responseItem.Fault.ErrorDetails,
                        InnerFault = responseItem.Fault.InnerFault,
                        Timestamp = responseItem.Fault.Timestamp
                    }, new FaultReason(responseItem.Fault.Message));

                // Fault messages that are empty, or exactly "Request", are not logged.
                if (!string.IsNullOrEmpty(responseItem.Fault.Message) && !responseItem.Fault.Message.Equals("Request"))
                    status.LogMessage(string.Format("Exception({0}): {1}({2})", responseItem.Fault.GetType().FullName, responseItem.Fault.Message, responseItem.Fault.ErrorCode));
            }
        }

        /// <summary>
        /// Chooses the formatter by runtime type. The cast is needed because overloads are picked
        /// at compile time, and without it every request would use the general OrganizationRequest
        /// version.
        /// </summary>
        private static void LogRequestMessage(OrganizationRequest request, IDataSynchronizationStatus status, bool messageTrace)
        {
            if (request is CreateRequest)
                status.Message(FormatRequestMessage(request as CreateRequest, messageTrace));
            else if (request is UpdateRequest)
                status.Message(FormatRequestMessage(request as UpdateRequest, messageTrace));
            else if (request is DeleteRequest)
                status.Message(FormatRequestMessage(request as DeleteRequest, messageTrace));
            else if (request != null)
                status.Message(FormatRequestMessage(request, messageTrace));
        }

        /// <summary>
        /// Writes "UPDATE:" with the entity name and id. When message tracing is on, it also lists
        /// each attribute on a tab-indented line under "SET".
        /// </summary>
        private static string FormatRequestMessage(UpdateRequest request, bool messageTrace)
        {
            StringBuilder result = new StringBuilder();

            if (request != null)
            {
                result.AppendFormat("UPDATE:{0}({1}){2}", request.Target.LogicalName, request.Target.Id, Environment.NewLine);

                if (messageTrace && request.Target.Attributes != null && request.Target.Attributes.Any())
                {
                    result.AppendLine("SET");

                    foreach (var kp in request.Target.Attributes)
                    {
                        result.AppendFormat("\t{0}={1}{2}", kp.Key, FormatRequestMessageValue(kp.Value), Environment.NewLine);
                    }
                }
            }

            return result.ToString();
        }

        private static string FormatRequestMessage(CreateRequest request, bool messageTrace)
        {
            StringBuilder result = new StringBuilder();

            if (request != null)
            {
                result.AppendFormat("CREATE:{0}({1}){2}", request.Target.LogicalName, request.Target.Id, Environment.NewLine);

                if (messageTrace && request.Target.Attributes != null && request.Target.Attributes.Any())
                {
                    result.AppendLine("SET");

                    foreach (var kp in request.Target.Attributes)
                    {
                        result.AppendFormat("\t{0}={1}{2}", kp.Key, FormatRequestMessageValue(kp.Value), Environment.NewLine);
                    }
                }
            }

            return result.ToString();
        }

        private static string FormatRequestMessage(DeleteRequest request, bool messageTrace)
        {
            StringBuilder result = new StringBuilder();

            if (request != null)
            {
                // Deletes print only the entity name and id, so messageTrace adds nothing for
                // them.
                result.AppendFormat("DELETE:{0}({1}){2}", request.Target.LogicalName, request.Target.Id, Environment.NewLine);
            }

            return result.ToString();
        }

        /// <summary>
        /// Handles state, close, assign and other requests by their RequestName. With tracing on it
        /// prints each parameter; entity parameters are expanded into lines of the form
        /// parameter.attribute=value.
        /// </summary>
        private static string FormatRequestMessage(OrganizationRequest request, bool messageTrace)
        {
            var result = new StringBuilder();

            if (request != null)
            {
                result.AppendFormat("REQUEST:{0}{1}", request.RequestName, Environment.NewLine);

                if (messageTrace && request.Parameters != null && request.Parameters.Any())
                {
                    result.AppendLine("SET");

                    foreach (var kp in request.Parameters)
                    {
                        // Entity parameters such as close records print their own attributes
                        // instead of the entity name and id.
                        if (kp.Value is Entity)
                        {
                            foreach (var keyPair in ((Entity)kp.Value).Attributes)
                            {
                                result.AppendFormat("\t{0}.{1}={2}{3}", kp.Key, keyPair.Key, FormatRequestMessageValue(keyPair.Value), Environment.NewLine);
                            }
                            continue;
                        }

                        result.AppendFormat("\t{0}={1}{2}", kp.Key, FormatRequestMessageValue(kp.Value), Environment.NewLine);
                    }
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Turns an attribute value into a short text form for request logs. Null prints as
        /// "(null)", references print as the entity name with the id in brackets, and option sets
        /// print as optionset(value).
        /// </summary>
        private static string FormatRequestMessageValue(object value)
        {
            if (value == null)
            {
                return "(null)";
            }

            if (value is Entity)
            {
                return $"{((Entity)value).LogicalName}({((Entity)value).Id})";
            }

            // Party lists print comma-separated. An activity party shows either its partyid
            // reference or its addressused text, and a party with neither adds nothing but its
            // separator.
            if (value is Entity[])
            {
                var results = new StringBuilder();
                var separatorNeeded = false;

                foreach (var item in (Entity[])value)
                {
                    if (separatorNeeded)
                        results.Append(", ");

                    if (item.LogicalName.Equals("activityparty"))
                    {
                        if (item.Attributes.ContainsKey("partyid"))
                        {
                            if (item.Attributes["partyid"] is EntityReference partyId)
                            {
                                results.AppendFormat("{0}({1})", partyId.LogicalName, partyId.Id);
                            }
                        }
                        else if (item.Attributes.ContainsKey("addressused"))
                        {
                            results.Append(item.Attributes["addressused"]);
                        }
                    }
                    else
                    {
                        results.AppendFormat("{0}({1})", item.LogicalName, item.Id);
                    }

                    separatorNeeded = true;
                }

                return results.ToString();
            }

            if (value is EntityReference)
            {
                return $"{((EntityReference)value).LogicalName}({((EntityReference)value).Id})";
            }

            if (value is OptionSetValue)
            {
                return $"optionset({((OptionSetValue)value).Value})";
            }

            if (value is Money)
            {
                return $"{((Money)value).Value}";
            }

            // Dates use the "o" round-trip format, so their full precision and offset kind appear
            // in the log.
            if (value is DateTime)
            {
                return $"{((DateTime)value).ToString("o")}";
            }

            var text = value.ToString();

            // Any other value is printed with ToString and cut to its first 100 characters. For
            // example, a 250-character string prints 100 characters followed by the truncation
            // note.
            if (text.Length > 100)
            {
                return text.Substring(0, 100) + " ... (value truncated)";
            }

            return text;
        }

        /// <summary>
        /// Finds the first row column whose destination name matches the given name, ignoring case,
        /// and returns its after value even if that value is null. The default is returned only
        /// when no column maps to that name.
        /// </summary>
        private object GetRelatedValue(IList<DataCompareColumnItem> row, string name, object defaultValue)
        {
            foreach (var item in row)
            {
                var columnB = Mapping.MapColumnToDestination(item);
                if (!string.IsNullOrEmpty(columnB) && columnB.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return item.AfterColumnValue;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Converts a source value into the CRM SDK value for the column's attribute type through
        /// the CrmType helpers. Virtual and unknown types return null after a message.
        /// </summary>
        private object GetPropertyValue(IDataSynchronizationStatus status, string columnB, object sourceValue, AttributeMetadata dataType, IList<DataCompareColumnItem> row)
        {
            // The switch uses the type name produced by MSCrmSchemaTransformer, not the raw
            // AttributeType enum that the callers switch on.
            string dest = MSCrmSchemaTransformer.AttributeTypeName(dataType);

            switch (dest)
            {
                case "uniqueidentifier":
                    return CrmType.GuidProperty(sourceValue);

                case "primarykey":
                    return CrmType.KeyProperty(sourceValue);

                case "integer":
                    // Integer columns linked to a lookup in EntityLookupData are sent as strings
                    // instead of integers.
                    if (MSCrmSchemaHelper.IsRelatedToColumn(dataType, EntityLookupData))
                        return CrmType.StringProperty(sourceValue);
                    return CrmType.IntegerProperty(sourceValue);

                case "double":
                    return CrmType.DoubleProperty(sourceValue);

                case "decimal":
                    return CrmType.DecimalProperty(sourceValue);

                case "string":
                case "memo":
                    return CrmType.StringProperty(sourceValue);

                case "datetime":
                    // Date conversion uses the reader's DateTimeHandling setting.
                    return CrmType.DateTimeProperty(sourceValue, DataSourceReader.DateTimeHandling);

                case "boolean":
                    return CrmType.BooleanProperty(sourceValue);

                case "bigint":
                    return CrmType.BigIntProperty(sourceValue);

                case "money":
                    return CrmType.MoneyProperty(sourceValue);

                case "state":
                    return CrmType.StateProperty(sourceValue);

                case "picklist":
                    return CrmType.PicklistProperty(sourceValue);

                case "lookup":
                case "customer":
                case "owner":
                    // Lookup, customer and owner types choose the target entity from the lookup's
                    // Targets list, in order of preference.
                    var lookup = dataType as LookupAttributeMetadata;

                    // Without lookup metadata, the column name itself is passed as the target
                    // entity name.
                    if (lookup == null)
                    {
                        // If Lookup is Null default to string.
                        return CrmType.LookupProperty(columnB, sourceValue);
                    }

                    // A lookup with exactly one target uses that target without looking at the
                    // row.
                    if (lookup.Targets != null && lookup.Targets.Length == 1)
                    {
                        return CrmType.LookupProperty(lookup.Targets[0], sourceValue);
                    }

                    // Polymorphic Entity Lookup.
                    // Need to trace possible targets for this polymorphic lookup in our dataset / schema
                    // The schema will need to contain the target entities / columns
                    foreach (var item in row)
                    {
                        // For a lookup with several targets, the first row column related to this
                        // lookup supplies the target entity name from its after value.
                        var targetColumnB = Mapping.MapColumnToDestination(item);
                        if (targetColumnB != null && MSCrmSchemaHelper.IsRelatedToColumn(targetColumnB, columnB))
                        {
                            return CrmType.LookupProperty(DataSchemaTypeConverter.ConvertTo<string>(item.AfterColumnValue), sourceValue);
                        }
                    }

                    // No related target column, default to the first target.
                    if (lookup.Targets.Length > 0)
                    {
                        return CrmType.LookupProperty(lookup.Targets[0], sourceValue);
                    }

                    // Reached when no related column is found and Targets is empty; the column
                    // name is then used as the target.
                    return CrmType.LookupProperty(columnB, sourceValue);

                case "status":
                    return CrmType.StatusProperty(sourceValue);

                case "entityname":
                    return CrmType.EntityNameProperty(sourceValue);

                case "image":
                    return CrmType.EntityImageProperty(sourceValue);

                case "virtual":
                    // Virtual columns are reported once per column name across all threads, and
                    // null is returned for them.
                    if (!VirtualColumnLog.ContainsKey(columnB))
                    {
                        status.Message($"Ignoring virtual column [{columnB}].");
                        VirtualColumnLog.TryAdd(columnB, columnB);
                    }
                    break;

                case "multiselectpicklist":
                    return CrmType.MultiSelectPickListValue(sourceValue);
                default:
                    // Unknown attribute types are logged on every call, not once per column, and
                    // their value becomes null.
                    status.LogMessage($"Unknown CRM Data Type [{dataType}] [{columnB}]");
                    break;
            }

            return null;
        }

    }
}
