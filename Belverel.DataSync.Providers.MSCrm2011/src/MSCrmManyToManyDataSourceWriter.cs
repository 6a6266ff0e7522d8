/*
 * Applies the result of a data comparison to a many-to-many relationship in Dynamics 365, adding
 * items as links and removing deleted items. Execute must run first: it takes the connection,
 * relationship metadata, column mapping and batch size from the reader, then calls AddItems,
 * UpdateItems and DeleteItems in that order. Adds and deletes split items into chunks of
 * BatchSize; above 1 each chunk goes out as one ExecuteMultipleRequest, otherwise each item is
 * sent alone through the retry helper. The campaign-list relationship uses its own campaign
 * requests instead of associate and disassociate. Failures are logged and rethrown only when the
 * status says to fail on error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    public class MSCrmManyToManyDataSourceWriter : DataWriterProviderBase
    {
        /// <summary>
        /// Set once in Execute and reused for every request in the run.
        /// </summary>
        private MsCrmProxy _serviceProxy;

        /// <summary>
        /// Starts at 1 and is replaced in Execute by the reader's UpdateBatchSize.
        /// </summary>
        private int BatchSize = 1;

        /// <summary>
        /// Filled in Execute; gives the intersect attribute names used to find the link columns and
        /// the logical names of the two linked entities.
        /// </summary>
        private ManyToManyRelationshipMetadata RelationshipMetaData { get; set; }

        private MSCrmManyToManyDataSourceReader DataSourceReader { get; set; }

        /// <summary>
        /// Used only on the campaign-list path to turn a source column into its destination column
        /// name.
        /// </summary>
        private DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// Associates each item's pair of records; callers must run Execute first, since the fields
        /// used here are set there.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // A null or empty list returns at once and reports no progress.
            if (items == null || items.Count <= 0)
                return;

            int count = 0;

            string targetColumnName = null;
            string sourceColumnName = null;

            // Works out which mapped columns hold the two ends of the link. On either side, the Entity1
            // intersect attribute gives the target column and the Entity2 one the source column. If no mapping
            // matches, a name stays null and the later Find returns null.
            foreach (DataSchemaItem schema in SchemaMap.Map)
            {
                if (DataCompare.SourceObject.Side == DataSchemaSide.A)
                {
                    if (schema.ColumnNameB.Equals(RelationshipMetaData.Entity1IntersectAttribute)) targetColumnName = schema.ColumnName;
                    if (schema.ColumnNameB.Equals(RelationshipMetaData.Entity2IntersectAttribute)) sourceColumnName = schema.ColumnName;
                }
                else
                {
                    if (schema.ColumnNameB.Equals(RelationshipMetaData.Entity1IntersectAttribute)) targetColumnName = schema.ColumnName;
                    if (schema.ColumnNameB.Equals(RelationshipMetaData.Entity2IntersectAttribute)) sourceColumnName = schema.ColumnName;
                }
            }

            // With BatchSize 1 every request goes out inside the item loop; with a larger size the
            // chunk's requests are gathered and sent together after the loop.
            foreach (var chunk in items.ChunkList(BatchSize))
            {
                // Checked once per chunk, so a stop takes effect between chunks and anything
                // already sent remains.
                if (!status.ContinueProcessing)
                    return;

                // ContinueOnError is the inverse of FailOnError, so when failures are tolerated
                // the server goes on past a failed request in the batch; ReturnResponses false
                // means no per-request results are sent back.
                var ems = new ExecuteMultipleRequest
                {
                    Requests = new OrganizationRequestCollection(),
                    Settings = new ExecuteMultipleSettings
                    {
                        ContinueOnError = !status.FailOnError,
                        ReturnResponses = false
                    }
                };

                foreach (DataCompareItem item in chunk)
                {
                    //Campaign List Associate
                    if (DataSourceReader.Relationship.Equals("campaignlist_association"))
                    {
                        var request = new AddItemCampaignRequest();

                        // The destination name is compared in lower case, so its casing does not
                        // matter; an unmapped column is skipped, and a missing one leaves its
                        // field at the default, Guid.Empty or null.
                        foreach (DataCompareColumnItem colItem in item.SourceRow)
                        {
                            var colName = Mapping.MapColumnToDestination(colItem);

                            if (colName == null) continue;

                            switch (colName.ToLowerInvariant())
                            {
                                case "campaignid":
                                    request.CampaignId = DataSchemaTypeConverter.ConvertTo<Guid>(colItem.BeforeColumnValue);
                                    break;
                                case "entityid":
                                    request.EntityId = DataSchemaTypeConverter.ConvertTo<Guid>(colItem.BeforeColumnValue);
                                    break;
                                case "entitytype":
                                    request.EntityName = DataSchemaTypeConverter.ConvertTo<string>(colItem.BeforeColumnValue);
                                    break;
                            }
                        }

                        // Queued requests are not sent until the whole chunk has been built.
                        if (BatchSize > 1)
                        {
                            ems.Requests.Add(request);
                            continue;
                        }

                        // The typed fault catch has to stay ahead of the plain FaultException
                        // catch because it derives from it; the typed one adds the server trace
                        // text to the log.
                        try
                        {
                            MsCrmRetry.ExecuteQueryWithIncrementalRetry(_serviceProxy, request);
                        }
                        catch (System.ApplicationException ex)
                        {
                            status.LogMessage(ex.Message);
                            if (status.FailOnError) throw;
                        }
                        catch (FaultException<OrganizationServiceFault> ex)
                        {
                            status.LogMessage(ex.Message + (ex.Detail?.TraceText ?? string.Empty));

                            if (status.FailOnError) throw;
                        }
                        catch (FaultException ex)
                        {
                            status.LogMessage(ex.Message);
                            if (status.FailOnError) throw;
                        }
                        // Skips the generic association below, which does not apply to this
                        // relationship.
                        continue;

                    }

                    //Generic Associate
                    var associate = new AssociateRequest();
                    // If a column name is null or absent from the row, Find returns null and the
                    // next line throws an exception that none of the catch blocks below handle.
                    var targetCol = item.SourceRow.Find(p => p.ColumnName.Equals(targetColumnName));
                    var sourceCol = item.SourceRow.Find(p => p.ColumnName.Equals(sourceColumnName));

                    // The record in the Entity1 column becomes the target and the Entity2 record
                    // becomes the single related entity, both as Guids taken from the before
                    // values.
                    associate.Target = new EntityReference(RelationshipMetaData.Entity1LogicalName, DataSchemaTypeConverter.ConvertTo<Guid>(targetCol.BeforeColumnValue));
                    associate.RelatedEntities = new EntityReferenceCollection();
                    associate.RelatedEntities.Add(new EntityReference(RelationshipMetaData.Entity2LogicalName, DataSchemaTypeConverter.ConvertTo<Guid>(sourceCol.BeforeColumnValue)));
                    associate.Relationship = new Relationship(DataSourceReader.Relationship);
                    // The reader's role is matched to the SDK EntityRole by name, ignoring case; a
                    // name missing from EntityRole makes Enum.Parse throw.
                    associate.Relationship.PrimaryEntityRole = (EntityRole)Enum.Parse(typeof(EntityRole), DataSourceReader.RelationshipRole.ToString(), true);

                    if (BatchSize > 1)
                    {
                        ems.Requests.Add(associate);
                        continue;
                    }

                    try
                    {
                        MsCrmRetry.ExecuteQueryWithIncrementalRetry(_serviceProxy, associate);
                    }
                    catch (System.ApplicationException ex)
                    {
                        status.LogMessage(ex.Message);
                        if (status.FailOnError) throw;
                    }
                    catch (FaultException<OrganizationServiceFault> ex)
                    {
                       status.LogMessage(ex.Message + (ex.Detail?.TraceText ?? string.Empty));

                        if (status.FailOnError) throw;
                    }
                    catch (FaultException ex)
                    {
                        status.LogMessage(ex.Message);
                        if (status.FailOnError) throw;
                    }
                }

                try
                {
                    // Empty when BatchSize is 1, since every request has already been sent inside
                    // the item loop.
                    if (ems.Requests.Count > 0)
                        MsCrmRetry.ExecuteQueryWithIncrementalRetry(_serviceProxy, ems);
                }
                catch (System.ApplicationException ex)
                {
                    status.LogMessage(ex.Message);
                    if (status.FailOnError) throw;
                }
                catch (FaultException<OrganizationServiceFault> ex)
                {
                    status.LogMessage(ex.Message + (ex.Detail?.TraceText ?? string.Empty));

                    if (status.FailOnError) throw;
                }
                catch (FaultException ex)
                {
                    status.LogMessage(ex.Message);
                    if (status.FailOnError) throw;
                }
                finally
                {
                    // Runs even when an error is rethrown, so progress is reported first. With
                    // BatchSize 3 and three queued requests count rises by 3; with BatchSize 1 it
                    // rises by 1 per chunk.
                    count += BatchSize > 1 ? ems.Requests.Count : BatchSize;

                    status.Progress(items.Count, count);
                }
            }
        }

        /// <summary>
        /// Sends nothing to the server; it warns and marks every item as done, so the run's
        /// progress still completes.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count <= 0)
                return;

            status.Message("Warning: N:N relationships cannot be updated.");
            status.Progress(items.Count, items.Count);
        }

        /// <summary>
        /// Follows the same steps as AddItems, but sends disassociate requests and, for the
        /// campaign list, removal requests.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count <= 0)
                return;

            int count = 0;

            string targetColumnName = null;
            string sourceColumnName = null;

            foreach (DataSchemaItem schema in SchemaMap.Map)
            {
                if (DataCompare.SourceObject.Side == DataSchemaSide.A)
                {
                    if (schema.ColumnNameB.Equals(RelationshipMetaData.Entity1IntersectAttribute)) targetColumnName = schema.ColumnName;
                    if (schema.ColumnNameB.Equals(RelationshipMetaData.Entity2IntersectAttribute)) sourceColumnName = schema.ColumnName;
                }
                else
                {
                    if (schema.ColumnNameB.Equals(RelationshipMetaData.Entity1IntersectAttribute)) targetColumnName = schema.ColumnName;
                    if (schema.ColumnNameB.Equals(RelationshipMetaData.Entity2IntersectAttribute)) sourceColumnName = schema.ColumnName;
                }
            }

            foreach (var chunk in items.ChunkList(BatchSize))
            {
                if (!status.ContinueProcessing)
                    return;

                var ems = new ExecuteMultipleRequest
                {
                    Requests = new OrganizationRequestCollection(),
                    Settings = new ExecuteMultipleSettings
                    {
                        ContinueOnError = !status.FailOnError,
                        ReturnResponses = false
                    }
                };

                foreach (DataCompareItem item in chunk)
                {
                    //Campaign List Disassociate
                    if (DataSourceReader.Relationship.Equals("campaignlist_association"))
                    {
                        var request = new RemoveItemCampaignRequest();

                        foreach (DataCompareColumnItem colItem in item.SourceRow)
                        {
                            var colName = Mapping.MapColumnToDestination(colItem);

                            if (colName == null) continue;

                            // Unlike the add path, only the campaign and entity ids are read; the
                            // entity type is not used for removal.
                            switch (colName.ToLowerInvariant())
                            {
                                case "campaignid":
                                    request.CampaignId = DataSchemaTypeConverter.ConvertTo<Guid>(colItem.BeforeColumnValue);
                                    break;
                                case "entityid":
                                    request.EntityId = DataSchemaTypeConverter.ConvertTo<Guid>(colItem.BeforeColumnValue);
                                    break;
                            }
                        }

                        if (BatchSize > 1)
                        {
                            ems.Requests.Add(request);
                            continue;
                        }

                        try
                        {
                            MsCrmRetry.ExecuteQueryWithIncrementalRetry(_serviceProxy, request);
                        }
                        catch (System.ApplicationException ex)
                        {
                            status.LogMessage(ex.Message);
                            if (status.FailOnError) throw;
                        }
                        catch (FaultException<OrganizationServiceFault> ex)
                        {
                            status.LogMessage(ex.Message + (ex.Detail?.TraceText ?? string.Empty));

                            if (status.FailOnError) throw;
                        }
                        catch (FaultException ex)
                        {
                            status.LogMessage(ex.Message);
                            if (status.FailOnError) throw;
                        }
                        continue;
                    }

                    //Generic Disassociate
                    var associate = new DisassociateRequest();
                    var targetCol = item.SourceRow.Find(p => p.ColumnName.Equals(targetColumnName));
                    var sourceCol = item.SourceRow.Find(p => p.ColumnName.Equals(sourceColumnName));

                    associate.Target = new EntityReference(RelationshipMetaData.Entity1LogicalName, DataSchemaTypeConverter.ConvertTo<Guid>(targetCol.BeforeColumnValue));
                    associate.RelatedEntities = new EntityReferenceCollection();
                    associate.RelatedEntities.Add(new EntityReference(RelationshipMetaData.Entity2LogicalName, DataSchemaTypeConverter.ConvertTo<Guid>(sourceCol.BeforeColumnValue)));
                    associate.Relationship = new Relationship(DataSourceReader.Relationship);
                    associate.Relationship.PrimaryEntityRole = (EntityRole)Enum.Parse(typeof(EntityRole), DataSourceReader.RelationshipRole.ToString(), true);

                    if (BatchSize > 1)
                    {
                        ems.Requests.Add(associate);
                        continue;
                    }

                    try
                    {
                        MsCrmRetry.ExecuteQueryWithIncrementalRetry(_serviceProxy, associate);
                    }
                    catch (System.ApplicationException ex)
                    {
                        status.LogMessage(ex.Message);
                        if (status.FailOnError) throw;
                    }
                    catch (FaultException<OrganizationServiceFault> ex)
                    {
                        status.LogMessage(ex.Message + (ex.Detail?.TraceText ?? string.Empty)); 

                        if (status.FailOnError) throw;
                    }
                    catch (FaultException ex)
                    {
                        status.LogMessage(ex.Message);
                        if (status.FailOnError) throw;
                    }
                }

                try
                {
                    if (ems.Requests.Count > 0)
                        MsCrmRetry.ExecuteQueryWithIncrementalRetry(_serviceProxy, ems);
                }
                catch (System.ApplicationException ex)
                {
                    status.LogMessage(ex.Message);
                    if (status.FailOnError) throw;
                }
                catch (FaultException<OrganizationServiceFault> ex)
                {
                    status.LogMessage(ex.Message + (ex.Detail?.TraceText ?? string.Empty));

                    if (status.FailOnError) throw;
                }
                catch (FaultException ex)
                {
                    status.LogMessage(ex.Message);
                    if (status.FailOnError) throw;
                }
                finally
                {
                    count += BatchSize > 1 ? ems.Requests.Count : BatchSize;

                    status.Progress(items.Count, count);
                }
            }
        }

        /// <summary>
        /// If the reader is not an MSCrmManyToManyDataSourceReader, the cast gives null and the
        /// method returns without doing anything or reporting any status.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems,
            IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            DataSourceReader = reader as MSCrmManyToManyDataSourceReader;

            if (DataSourceReader != null)
            {
                _serviceProxy = DataSourceReader.Connection.GetProxy();
                // Fetched once per run by relationship name; AddItems and DeleteItems rely on it
                // for column matching and entity names.
                RelationshipMetaData = MSCrmSchemaHelper.GetRelationshipDetail(_serviceProxy, DataSourceReader.Relationship);
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);
                BatchSize = DataSourceReader.UpdateBatchSize;

                // Each stage runs only if its list is non-null and processing has not been
                // stopped, so a stop during adds also skips updates and deletes.
                if (addItems != null && status.ContinueProcessing) AddItems(addItems, status);
                if (updateItems != null && status.ContinueProcessing) UpdateItems(updateItems, status);
                if (deleteItems != null && status.ContinueProcessing) DeleteItems(deleteItems, status);
            }
        }
    }
}
