/*
 * Writes synchronization results into one CRM entity by sending create, update and delete requests
 * in ExecuteMultipleRequest batches. Execute has to run first: it stores the reader, batch size,
 * service proxy, attribute metadata, primary key name and column mapping that AddItems,
 * UpdateItems, DeleteItems and GetPropertyValue all read. Each of the three write methods walks
 * its item list in slices of at most BATCH_SIZE requests, sends each slice in one call, reports
 * progress through the status object and passes the response to LogResponseFaults.
 * GetPropertyValue turns a mapped source value into a CRM attribute value according to the
 * destination attribute's metadata type. Errors raised while a batch executes are logged and
 * rethrown only when FailOnError is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using

Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    public class MSCrmDataSourceWriterExecuteMultipleRequest : WriterProviderBase
    {
        /// <summary>
        /// Maximum number of requests per ExecuteMultipleRequest; the 500 here holds until Execute
        /// replaces it with the reader's UpdateBatchSize.
        /// </summary>
        private int BATCH_SIZE = 500;

        /// <summary>
        /// Logical name of the entity's primary key attribute, set through the out parameter of
        /// GetEntitySchema in Execute; a source column mapped to it sets the record Id on create
        /// and is left out of updates.
        /// </summary>
        private string _primaryKey;

        /// <summary>
        /// The reader passed to Execute, cast to MSCrmDataSourceReader; it supplies the target
        /// entity name, the connection, the batch size and the DateTimeHandling used for date
        /// values.
        /// </summary>
        private MSCrmDataSourceReader DataSourceReader
        {
            get; set;
        }

        /// <summary>
        /// Attribute metadata keyed by destination attribute name; the write methods index it
        /// directly with each mapped destination name, so a mapped column absent from it makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, AttributeMetadata> EntityMetaData
        {
            get; set;
        }

        /// <summary>
        /// Proxy from the reader's connection that executes every batch request.
        /// </summary>
        private Microsoft.Xrm.Sdk.Client.OrganizationServiceProxy _serviceProxy;

        private IList<DataSchemaItem> UniqueKeys
        {
            get; set;
        }

        /// <summary>
        /// Built in Execute from SchemaMap and DataCompare; decides which source columns are
        /// written and the destination attribute name each one maps to.
        /// </summary>
        private DataSchemaMapping Mapping
        {
            get; set;
        }

        /// <summary>
        /// Creates one record per item from its SourceRow, taking each mapped column's
        /// BeforeColumnValue; null values are not sent at all, and a column mapped to the primary
        /// key becomes the new record's Id rather than an attribute.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // A null or empty list sends nothing and reports no progress.
            if (items != null && items.Count > 0)
            {
                var total = items.Count;
                var count = 0;
                var batch = 0;

                // Progress is reported and ContinueProcessing checked before a batch only once
                // more than a second has passed since the last check, so the first batch normally
                // goes out without that check; the finally block below still reports after every
                // batch.
                DateTime progressTimer = DateTime.Now;

                // Split into Batches
                while (count < items.Count)
                {
                    // count carries over between passes and is the index of the first unsent item,
                    // so each pass fills one batch from where the previous one stopped. Example
                    // with 1200 items and BATCH_SIZE 500: the passes cover items 0 to 499, 500 to
                    // 999 and 1000 to 1199, three service calls in all.
                    batch = 0;
                    // ContinueOnError is the inverse of FailOnError, so with FailOnError off the
                    // server keeps going past failing rows. Only faulted responses are returned
                    // here, unlike update and delete.
                    var execRequest = new ExecuteMultipleRequest()
                    {
                        Requests = new OrganizationRequestCollection(),
                        Settings = new ExecuteMultipleSettings()
                        {
                            ContinueOnError = !status.FailOnError,
                            ReturnResponses = false
                        }
                    };

                    if (DateTime.Now.Subtract(progressTimer).TotalSeconds > 1)
                    {
                        if (status != null)
                            status.Progress(total, count);
                        // Returning here leaves batches already executed in place; no later batch
                        // is built.
                        if (status != null && !status.ContinueProcessing)
                            return;
                        progressTimer = DateTime.Now;
                    }

                    // This part will become the Batch
                    for (int i = count; i < items.Count; i++)
                    {
                        var item = items[i];

                        batch++;
                        // batch is raised before the test, so the item that would be number
                        // BATCH_SIZE + 1 breaks the loop before count moves past it, and it opens
                        // the next batch instead.
                        if (batch > BATCH_SIZE)
                            break;
                        count++;

                        var attributeCollection = new AttributeCollection();
                        // Stays null unless a non-null mapped column maps to the primary key; only
                        // then is the entity's Id set below.
                        object PrimaryKeyValue = null;

                        foreach (var sourceCol in item.SourceRow)
                        {
                            if (Mapping.ColumnMapsToDestination(sourceCol))
                            {
                                var sourceValue = sourceCol.BeforeColumnValue;

                                if (sourceValue == null) // Skip Null Values.
                                {
                                    continue;
                                }

                                var destination = Mapping.MapColumnToDestination(sourceCol);

                                if (destination.Equals(_primaryKey))
                                {
                                    // The key value is converted to a Guid, and the continue keeps
                                    // it out of the attribute collection.
                                    PrimaryKeyValue = DataSchemaTypeConverter.ConvertTo(sourceValue, typeof(Guid));
                                    continue;
                                }


                                //Check for Party List and Process
                                var dataType = (EntityMetaData[destination].AttributeType.Value).ToString().ToLower();
                                // The AttributeType enum name is lowercased above, so a PartyList
                                // attribute matches "partylist"; party lists are built here
                                // instead of going through GetPropertyValue.
                                if (dataType == "partylist")
                                {
                                    // Anything but a string array throws ArgumentException; this
                                    // happens outside the try around the service call below, so it
                                    // leaves AddItems whatever FailOnError says and the current
                                    // batch is never sent.
                                    if (sourceValue != null && sourceValue.GetType() != typeof(string[]))
                                        throw new ArgumentException("PartyList must be of Data Type string []");

                                   

                                    // Populate the ActivityParties
                                    var toList = new List<Entity>();
                                   

                                    if (sourceValue != null)
                                    {
                                        foreach (string activityParty in ((string[])sourceValue))
                                        {
                                            // Null or empty entries add no party.
                                            if (!string.IsNullOrEmpty(activityParty))
                                            {
                                                // Each entry is split at '|': Value1 is used as the
                                                // party's entity logical name and Value2 is
                                                // converted to a Guid, giving one activityparty
                                                // entity whose partyid references that record.
                                                var tokens = new StringSplit(activityParty, '|');
                                                var to = new Entity("activityparty");
                                                to.Attributes["partyid"] = new EntityReference(tokens.Value1, DataSchemaTypeConverter.ConvertTo<Guid>(tokens.Value2));
                                                toList.Add(to);
                                            }
                                        }
                                    }

                                    // The attribute always gets an array, empty when every entry
                                    // was empty.
                                    attributeCollection.Add(destination, toList.ToArray());
                                }
                                else
                                {
                                    // GetPropertyValue may return null for virtual or unknown
                                    // types; that null is still added as the attribute value.
                                    attributeCollection.Add(destination, GetPropertyValue(status, destination, sourceValue, EntityMetaData[destination], item.SourceRow));
                                }
                            }
                        }

                        var createRequest = new CreateRequest();

                        //start to add the data row to upsert request list
                        var entity = new Entity() { LogicalName = DataSourceReader.Entity };

                        if (PrimaryKeyValue != null)
                            entity.Id = (Guid)PrimaryKeyValue;

                        entity.Attributes = attributeCollection;
                        createRequest.Target = entity;
                        // Every item in the slice yields one CreateRequest, so an add batch is
                        // never empty.
                        execRequest.Requests.Add(createRequest);
                    }

                    // One service round trip per batch. LogResponseFaults throws
                    // ApplicationException when FailOnError is set and any request faulted, which
                    // the first catch then logs and rethrows.
                    try
                    {
                        // Execute our Batch Request
                        LogResponseFaults((ExecuteMultipleResponse)_serviceProxy.Execute(execRequest), status);
                    }
                    catch (ApplicationException argEx)
                    {
                        // With FailOnError off the error is only logged and the outer loop carries
                        // on with the next batch; count has already moved past this batch's items,
                        // so they are not retried.
                        status.LogMessage(argEx.Message);
                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException<OrganizationServiceFault> fault)
                    {
                        // The service fault's TraceText, when Detail is present, is appended to
                        // the logged message.
                        status.LogMessage(fault.Message + (fault.Detail != null ? fault.Detail.TraceText : String.Empty));
                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException fault)
                    {
                        status.LogMessage(fault.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        // Runs on success and on rethrow, so the caller sees the count of items
                        // handed to the service, including those of a failed batch.
                        status.Progress(total, count);
                    }
                }
            }
        }

        /// <summary>
        /// Updates one existing record per item, identified by its target identifier, from the
        /// mapped columns of item.Row using AfterColumnValue; unlike AddItems, null values are
        /// passed on to GetPropertyValue instead of being skipped, and the key column is never
        /// written.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var total = items.Count;
                var count = 0;
                var batch = 0;

                DateTime progressTimer = DateTime.Now;

                // Split into Batches
                while (count < items.Count)
                {
                    batch = 0;
                    var execRequest = new ExecuteMultipleRequest()
                    {
                        Requests = new OrganizationRequestCollection(),
                        Settings = new ExecuteMultipleSettings()
                        {
                            ContinueOnError = !status.FailOnError,
                            ReturnResponses = true
                        }
                    };

                    if (DateTime.Now.Subtract(progressTimer).TotalSeconds > 1)
                    {
                        if (status != null)
                            status.Progress(total, count);
                        if (status != null && !status.ContinueProcessing)
                            return;

                        progressTimer = DateTime.Now;
                    }

                    // This part will become the Batch
                    for (int i = count; i < items.Count; i++)
                    {
                        var item = items[i];

                        batch++;
                        if (batch > BATCH_SIZE)
                            break;
                        count++;

                        var attributeCollection = new AttributeCollection();
                        // The record to update is taken from the compare item's target identifier,
                        // read as a Guid, not from the mapped columns.
                        Guid PrimaryKeyValue = item.GetTargetIdentifier<Guid>();

                        foreach (var sourceCol in item.Row)
                        {
                            if (Mapping.ColumnMapsToDestination(sourceCol))
                            {
                                var destination = Mapping.MapColumnToDestination(sourceCol);

                                // Do not update the Key.
                                if (destination.Equals(_primaryKey))
                                    continue;

                                // check for Party List
                                var dataType = (EntityMetaData[destination].AttributeType.Value).ToString().ToLower();
                                if (dataType == "partylist")
                                {
                                    // Same party-list rule as AddItems; a null value passes the
                                    // check and results in an empty party array being written.
                                    if (sourceCol.AfterColumnValue != null && sourceCol.AfterColumnValue.GetType() != typeof(string[]))
                                        throw new ArgumentException("PartyList must be of Data Type string []");

                                    // Populate the ActivityParties
                                    var toList = new List<Entity>();

                                    if (sourceCol.AfterColumnValue != null)
                                    {
                                        foreach (string activityParty in ((string[])sourceCol.AfterColumnValue))
                                        {
                                            if (!string.IsNullOrEmpty(activityParty))
                                            {
                                                // Entries use the same entity name, '|', Guid form
                                                // as in AddItems.
                                                var tokens = new StringSplit(activityParty, '|');
                                                var to = new Entity("activityparty");
                                                to.Attributes["partyid"] = new EntityReference(tokens.Value1, DataSchemaTypeConverter.ConvertTo<Guid>(tokens.Value2));
                                                toList.Add(to);
                                            }
                                        }
                                    }

                                    attributeCollection.Add(destination, toList.ToArray());
                                }
                                else
                                {
                                    attributeCollection.Add(destination, GetPropertyValue(status, destination, sourceCol.AfterColumnValue, EntityMetaData[destination], item.Row));
                                }
                            }
                        }

                        // Rows whose mapped columns hold only the key produce no UpdateRequest,
                        // yet they still count toward batch and count; a batch made only of such
                        // rows is sent with an empty request collection.
                        if (attributeCollection.Count > 0)
                            execRequest.Requests.Add(new UpdateRequest()
                            {
                                Target = new Entity()
                                {
                                    LogicalName = DataSourceReader.Entity,
                                    Id = PrimaryKeyValue,
                                    Attributes = attributeCollection
                                }
                            });
                    }

                    try
                    {
                        LogResponseFaults((ExecuteMultipleResponse)_serviceProxy.Execute(execRequest), status);
                    }
                    catch (ApplicationException argEx)
                    {
                        status.LogMessage(argEx.Message);
                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException<OrganizationServiceFault> fault)
                    {
                        status.LogMessage(fault.Message + (fault.Detail != null ? fault.Detail.TraceText : String.Empty));
                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException fault)
                    {
                        status.LogMessage(fault.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        status.Progress(total, count);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes one record per item by its target identifier read as a Guid; no column mapping
        /// or metadata is used, only the entity name.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var total = items.Count;
                var count = 0;
                var batch = 0;

                DateTime progressTimer = DateTime.Now;

                // Split into Batches
                while (count < items.Count)
                {
                    batch = 0;
                    var execRequest = new ExecuteMultipleRequest()
                    {
                        Requests = new OrganizationRequestCollection(),
                        Settings = new ExecuteMultipleSettings()
                        {
                            ContinueOnError = !status.FailOnError,
                            ReturnResponses = true
                        }
                    };

                    if (DateTime.Now.Subtract(progressTimer).TotalSeconds > 1)
                    {
                        if (status != null)
                            status.Progress(total, count);
                        if (status != null && !status.ContinueProcessing)
                            return;
                        progressTimer = DateTime.Now;
                    }

                    // This part will become the Batch
                    for (int i = count; i < items.Count; i++)
                    {
                        var item = items[i];

                        batch++;
                        if (batch > BATCH_SIZE)
                            break;
                        count++;

                        Guid PrimaryKey = item.GetTargetIdentifier<Guid>();

                        execRequest.Requests.Add(new DeleteRequest()
                        {
                            Target = new EntityReference
                            {
                                LogicalName = DataSourceReader.Entity,
                                Id = PrimaryKey
                            }
                        });
                    }

                    try
                    {
                        LogResponseFaults((ExecuteMultipleResponse)_serviceProxy.Execute(execRequest), status);
                    }
                    catch (ApplicationException argEx)
                    {
                        status.LogMessage(argEx.Message);
                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException<OrganizationServiceFault> fault)
                    {
                        status.LogMessage(fault.Message + (fault.Detail != null ? fault.Detail.TraceText : String.Empty));
                        if (status.FailOnError)
                            throw;
                    }
                    catch (FaultException fault)
                    {
                        status.LogMessage(fault.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        status.Progress(total, count);
                    }
                }
            }
        }

        /// <summary>
        /// Binds the per-run state that the write methods need, then runs adds, updates and deletes
        /// in that order. When reader is not an MSCrmDataSourceReader nothing is written and no
        /// error is raised.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            DataSourceReader = reader as MSCrmDataSourceReader;
            UniqueKeys = SchemaMap.GetUniqueColumns();

            if (DataSourceReader != null)
            {
                // Get Crm Organization Service Proxy & Entity Metadata
                BATCH_SIZE = DataSourceReader.UpdateBatchSize;
                // The proxy and metadata are fetched once per Execute and reused by every batch of
                // all three operations.
                _serviceProxy = DataSourceReader.Connection.GetProxy();

                // Returns attribute metadata for the reader's entity and sets _primaryKey through
                // the out parameter.
                EntityMetaData = MSCrmSchemaHelper.GetEntitySchema(DataSourceReader.Connection, DataSourceReader.Entity, out _primaryKey);

                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                // Each step runs only when its list is non-null and ContinueProcessing is still
                // true at that moment, so a stop requested during the adds skips updates and
                // deletes.
                if (addItems != null)
                    if (status.ContinueProcessing)
                        AddItems(addItems, status);

                if (updateItems != null)
                    if (status.ContinueProcessing)
                        UpdateItems(updateItems, status);

                if (deleteItems != null)
                    if (status.ContinueProcessing)
                        DeleteItems(deleteItems, status);
            }
        }

        /// <summary>
        /// Logs each faulted request in a batch response and throws when FailOnError is set.
        /// </summary>
        private void LogResponseFaults(ExecuteMultipleResponse response, IDataSynchronizationStatus status)
        {
            // A null response or one with IsFaulted false logs nothing and never throws.
            if (response == null || !response.IsFaulted)
                return;

            // Only entries carrying a Fault are logged, each with its TraceText when set; when
            // FailOnError is off this is the only trace a failing row leaves, since
            // ContinueOnError lets the rest of the batch run.
            foreach (var responseItem in response.Responses)
            {
                if (responseItem.Fault != null)
                    status.LogMessage(responseItem.Fault.Message + (responseItem.Fault.TraceText ?? String.Empty));
            }

            // Thrown after every fault is logged; the caller's ApplicationException catch logs
            // this message as well and rethrows it.
            if (status.FailOnError)
                throw new ApplicationException("One or more requests in the batch failed.");
        }

        /// <summary>
        /// Converts sourceValue for destination attribute columnB by dispatching on the lowercased
        /// AttributeType name of its metadata to the matching CrmType helper. Returns null when
        /// AttributeType is null, or for virtual and unrecognised types after logging them. row is
        /// used only for lookups, to find a sibling column naming the referenced entity.
        /// </summary>
        private object GetPropertyValue(IDataSynchronizationStatus status, string columnB, object sourceValue, AttributeMetadata dataType, List<DataCompareColumnItem> row)
        {
            if (dataType.AttributeType != null)
            {
                var dataTypeName = (dataType.AttributeType.Value).ToString().ToLower();

                switch (dataTypeName)
                {
                    // Each case is an attribute type name in lower case; "memo" and "string" share
                    // one conversion.
                    case "uniqueidentifier": //Guid
                        return CrmType.GuidProperty(columnB, sourceValue);
                    case "primarykey": //_key
                        return CrmType.KeyProperty(columnB, sourceValue);
                    case "integer": //int
                        return CrmType.IntegerProperty(columnB, sourceValue);
                    case "double": //fp
                        return CrmType.DoubleProperty(columnB, sourceValue);
                    case "decimal": //money
                        return CrmType.DecimalProperty(columnB, sourceValue);
                    case "memo": // string
                    case "string": // string
                        return CrmType.StringProperty(columnB, sourceValue);
                    case "datetime": //datetime
                        // Date values use the reader's DateTimeHandling setting, the only case
                        // here that depends on the reader.
                        return CrmType.DateTimeProperty(columnB, sourceValue, DataSourceReader.DateTimeHandling);
                    case "boolean": // bit
                        return CrmType.BooleanProperty(columnB, sourceValue);
                    case "bigint":
                        return CrmType.BigIntProperty(columnB, sourceValue);
                    case "money":
                        return CrmType.MoneyProperty(columnB, sourceValue);
                    case "state": //state code
                        return CrmType.StateProperty(columnB, sourceValue);
                    case "picklist":
                        return CrmType.PicklistProperty(columnB, sourceValue);
                    case "owner": // owner
                    case "lookup": //Lookup
                    case "customer":
                        // Lookup-style attributes need the referenced entity's logical name.
                        // Resolution order: the single metadata target if there is exactly one;
                        // else a sibling column whose mapped name is columnB with a trailing "id"
                        // replaced by "typecode", then columnB plus "type", "typecode" or
                        // "objecttypecode", taking that column's AfterColumnValue as the name;
                        // else the first metadata target; and when none of these applies, columnB
                        // itself.
                        var lookupMetadata = dataType as LookupAttributeMetadata;

                        if (lookupMetadata != null)
                        {
                            //Target's exists in the metadata
                            if (lookupMetadata.Targets != null && lookupMetadata.Targets.Length == 1)
                                return CrmType.LookupProperty(lookupMetadata.Targets[0], sourceValue);

                           // Target's does not exist in the metadata
                           // Look for an entity/type name in the attributes

                            var tryEntityLogicalName = columnB;

                            // Example: "regardingobjectid" becomes "regardingobjecttypecode". When
                            // columnB does not end in "id" the search below looks for columnB
                            // itself.
                            if (tryEntityLogicalName.EndsWith("id"))
                                tryEntityLogicalName = tryEntityLogicalName.Substring(0, (tryEntityLogicalName.Length - 2)) + "typecode";

                            foreach (DataCompareColumnItem col in row)
                            {
                                var mappedColumnName = Mapping.MapColumnToDestination(col);

                                // Names compare case-insensitively, columns with no mapped name
                                // are passed over, and the first match wins.
                                if (!string.IsNullOrEmpty(mappedColumnName) && mappedColumnName.Equals(tryEntityLogicalName, StringComparison.OrdinalIgnoreCase))
                                    return CrmType.LookupProperty(DataSchemaTypeConverter.ConvertTo<string>(col.AfterColumnValue), sourceValue);
                            }

                            // Try columnName + type
                            foreach (DataCompareColumnItem col in row)
                            {
                                var mappedColumnName = Mapping.MapColumnToDestination(col);

                                if (!string.IsNullOrEmpty(mappedColumnName) && mappedColumnName.Equals(columnB + "type", StringComparison.OrdinalIgnoreCase))
                                    return CrmType.LookupProperty(DataSchemaTypeConverter.ConvertTo<string>(col.AfterColumnValue), sourceValue);
                            }

                            // Try columnName + typecode
                            foreach (DataCompareColumnItem col in row)
                            {
                                var mappedColumnName = Mapping.MapColumnToDestination(col);

                                if (!string.IsNullOrEmpty(mappedColumnName) && mappedColumnName.Equals(columnB + "typecode", StringComparison.OrdinalIgnoreCase))
                                    return CrmType.LookupProperty(DataSchemaTypeConverter.ConvertTo<string>(col.AfterColumnValue), sourceValue);
                            }

                            // Try columnName + objecttypecode
                            foreach (DataCompareColumnItem col in row)
                            {
                                var mappedColumnName = Mapping.MapColumnToDestination(col);

                                if (!string.IsNullOrEmpty(mappedColumnName) && mappedColumnName.Equals(columnB + "objecttypecode", StringComparison.OrdinalIgnoreCase))
                                    return CrmType.LookupProperty(DataSchemaTypeConverter.ConvertTo<string>(col.AfterColumnValue), sourceValue);
                            }

                            // Apparently we cant work out what the hell the entity name is, enumerate the targets and see.
                            if (lookupMetadata.Targets != null)
                            {
                                // The loop returns on its first pass, so with several targets the
                                // first one is used; an empty array falls through to columnB.
                                foreach (var target in lookupMetadata.Targets)
                                {
                                    return CrmType.LookupProperty(target, sourceValue);
                                }
                            }
                        }

                        // If we cant work out the entity name just pass in the column... we couldnt work out where to pass it but lets store the value and let the user sort it.
                        return CrmType.LookupProperty(columnB, sourceValue);
                    case "status":
                        //Lookup (always status)
                        return CrmType.StatusProperty(columnB, sourceValue);
                    case "entityname":
                        return CrmType.EntityNameProperty(columnB, sourceValue);
                    case "virtual":
                        // Virtual attributes are logged and converted to null; the write methods
                        // still add that null.
                        status.LogMessage(String.Format("Ignoring virtual column [{0}].", columnB));
                        break;
                    default:
                        // Unknown types are logged with the metadata object and column name, then
                        // yield null.
                        status.LogMessage(String.Format("Unknown CRM Data Type [{0}] [{1}]", dataType, columnB));
                        break;
                }
            }
            return null;
        }
    }
}
