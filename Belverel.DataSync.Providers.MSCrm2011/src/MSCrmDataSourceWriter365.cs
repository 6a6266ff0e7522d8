/*
 * Writes compared rows into one entity of a CRM organization service. Execute opens a proxy from
 * the reader's connection and loads the entity's attribute metadata, primary key name and column
 * mapping. It then runs adds, updates and deletes in that order while the status object allows.
 * Each row is turned column by column into an attribute collection, but state, status, owner and
 * party list columns become special requests that are sent after the record is created or updated.
 * Every service call goes through one static Execute helper, which writes a formatted dump of the
 * request to the status object when the call fails and then rethrows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Messages;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Engine;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    using CrmDataWriterStatusObject = IDataSynchronizationStatus;

    /// <summary>
    /// Writer bound to one entity per Execute call. AddItems, UpdateItems and DeleteItems rely on
    /// fields that Execute sets first: the proxy, the metadata, the mapping and the reader.
    /// </summary>
    internal class MSCrmDataSourceWriter365 : DataWriterProviderBase
    {
        /// <summary>
        /// Option set cache keyed by destination column name, then by integer state value, then by
        /// a property name such as "InvariantName" or "DefaultStatus". A column is loaded the first
        /// time a state column is met. Nothing in this class clears it, so entries carry over
        /// between items and between Execute calls on the same instance.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, Dictionary<string, object>>> pickListItems = new Dictionary<string, Dictionary<int, Dictionary<string, object>>>();
        /// <summary>
        /// Logical name of the entity's primary key, filled as an out value of GetEntitySchema in
        /// Execute. A source column that maps to it supplies the Guid of a created record, and it
        /// is skipped during updates.
        /// </summary>
        private string _primaryKey;
        /// <summary>
        /// Assigned by the using statement in Execute and disposed when that block ends, so the
        /// item methods have a live proxy only while Execute is running them.
        /// </summary>
        private MsCrmProxy _serviceProxy;

        /// <summary>
        /// Attribute metadata keyed by the names GetEntitySchema returns. Every mapped destination
        /// column must be present, because GetEntityColumnMetaData throws when one is not.
        /// </summary>
        private Dictionary<string, AttributeMetadata> EntityMetaData { get; set; }

        /// <summary>
        /// Lookup columns taken from EntityMetaData. GetPropertyValue checks it to decide whether
        /// an integer column relates to a lookup.
        /// </summary>
        private Dictionary<string, AttributeMetadata> EntityLookupData { get; set; }

        /// <summary>
        /// The reader passed to Execute, cast with "as". It supplies the entity name, the EntityID
        /// attribute used on close activities, the connection, the date handling and the error
        /// trace flag.
        /// </summary>
        private MSCrmDataSourceReader DataSourceReader { get; set; }

        /// <summary>
        /// Unique columns of the schema map, refreshed at the start of every Execute call.
        /// </summary>
        private IList<DataSchemaItem> UniqueKeys { get; set; }

        /// <summary>
        /// Built fresh in every Execute call. It decides which source columns are written and gives
        /// each one its destination name.
        /// </summary>
        private DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// Creates one record per item, then sends any state or close requests that need the new
        /// record's id. Items are processed strictly in list order, and the status object can stop
        /// the loop before any item.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, CrmDataWriterStatusObject status)
        {
            // A null or empty list returns before any progress is reported.
            if (items == null || items.Count <= 0) return;

            // Counts handled items for progress. It is incremented in the finally block, so
            // skipped and failed items are counted too.
            var count = 0;

            foreach (var item in items)
            {

                // cancel processing
                if (!status.ContinueProcessing)
                    return;

                // The wrapper, not the raw item, is what the automation hooks see and what
                // supplies SourceRow and Sync. Changes a hook makes to it therefore steer the rest
                // of this item.
                var compareItemInvariant = new DataCompareItemInvariant(item);

                // Only ApplicationException and FaultException are caught below.
                // ArgumentException, which the helpers in this class throw, is not an
                // ApplicationException, so it leaves AddItems after the finally block has reported
                // progress.
                try
                {

                    // The hook gets a null identifier because no record exists yet. It may clear
                    // Sync to skip the item, which the next check honours.
                    if (Automation != null)
                        Automation.BeforeAddItem(this, compareItemInvariant, null);

                    // If the automation object has set sync then add the item.
                    if (compareItemInvariant.Sync)
                    {

                        // Up to four requests can come out of one row: the create built from
                        // attributes, statusPostCreateRequest (an early state move used only for quotes), request
                        // (the state or close action), and statusPostCreateUpdateCollection (a follow-up update for a
                        // status given without a state).
                        var attributes = new AttributeCollection();
                        // Holds the state or close action. Each state column replaces it, so when
                        // a row has several the last one wins.
                        OrganizationRequest request = null;
                        // Set only for won or closed quotes. It runs after the create and before
                        // request.
                        OrganizationRequest statusPostCreateRequest = null;
                        // Set only when a status column arrives and no state or close request has
                        // been built yet, in the column order of the row.
                        AttributeCollection statusPostCreateUpdateCollection = null;
                        // Stays null unless a mapped column targets the primary key, in which case
                        // the create sends that Guid as the record id.
                        object primaryKeyValue = null;

                        // Adds read SourceRow, while updates read Row.
                        foreach (var columnItem in compareItemInvariant.SourceRow)
                        {
                            // Columns that have no destination in the mapping are never written.
                            if (!Mapping.ColumnMapsToDestination(columnItem))
                                continue;

                            // Whether a column is used at all depends on BeforeColumnValue. The
                            // owner, state and status branches below still read AfterColumnValue
                            // for the value they send.
                            var rightValue = columnItem.BeforeColumnValue;

                            if (rightValue == null)
                                continue;

                            // Destination attribute name; every check below is made against this
                            // name, not against the source column name.
                            var rightName = Mapping.MapColumnToDestination(columnItem);

                            // String.Equals is an exact, case-sensitive ordinal comparison here.
                            // On a match the value goes into Target.Id and never into the
                            // attribute collection.
                            if (rightName.Equals(_primaryKey))
                            {
                                primaryKeyValue = (Guid)DataSchemaTypeConverter.ConvertTo(rightValue, typeof(Guid));
                                continue;
                            }

                            // Add a Checking for PickList Items that ensures that it has a correct value
                            var dataType = GetEntityColumnMetaData(rightName).AttributeType.Value.ToString().ToLower();

                            // The owner reference needs an entity type as well as an id.
                            // GetRelatedValue takes it from a mapped "owneridtype" column in the
                            // same row, or uses "systemuser" when the row has none. A null
                            // AfterColumnValue adds nothing, so the service keeps its own default
                            // owner.
                            if (dataType == "owner")
                            {
                                if (columnItem.AfterColumnValue != null)
                                    attributes.Add(rightName, new EntityReference()
                                    {
                                        LogicalName = DataSchemaTypeConverter.ConvertTo<string>(GetRelatedValue(compareItemInvariant.SourceRow, "owneridtype", "systemuser")),
                                        Id = DataSchemaTypeConverter.ConvertTo<Guid>(columnItem.AfterColumnValue)
                                    });
                            }
                            else if (dataType == "state")
                            {
                                // Load up option set value ready for use
                                if (!pickListItems.ContainsKey(rightName))
                                {
                                    // pull back all option set values needed
                                    pickListItems.Add(rightName, MSCrmSchemaHelper.GetOptionSetValuesAll(_serviceProxy, DataSourceReader.Entity, rightName));
                                }

                                // If the value is a state it will also need to set the status at the same time.
                                var columnOptionSetState = DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue);

                                // Need to handle setting in the opportunity close request.
                                if (DataSourceReader.Entity == "opportunity" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Lost")
                                {
                                    // The opportunityclose entity is left empty here because the
                                    // record id is not known until after the create. The link to
                                    // the record is added once CreateResponse returns.
                                    // GetPickListItem with two arguments returns the state's
                                    // DefaultStatus. For example, if the cache holds state 5 with
                                    // InvariantName "Lost" and DefaultStatus 7, the request
                                    // carries status 7.
                                    request = new LoseOpportunityRequest()
                                    {
                                        OpportunityClose = new Entity("opportunityclose"),
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "LoseOpportunity"
                                    };
                                }
                                else if (DataSourceReader.Entity == "opportunity" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Won")
                                {
                                    // Same shape as the lost branch; only the request type and
                                    // name differ. The close entity gets its record link after the
                                    // create.
                                    request = new WinOpportunityRequest()
                                    {
                                        OpportunityClose = new Entity("opportunityclose"),
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "WinOpportunity"
                                    };
                                }
                                else if (DataSourceReader.Entity == "quote" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Won")
                                {
                                    // A quote has to be moved to state 1 with status 2 before it
                                    // can be won or closed. This statusPostCreateRequest runs between the create
                                    // and the win or close request.
                                    statusPostCreateRequest = new SetStateRequest()
                                    {
                                        State = new OptionSetValue(1),
                                        Status = new OptionSetValue(2)
                                    };

                                    // Its QuoteClose entity is linked to the new quote only after
                                    // the create, and it runs after statusPostCreateRequest.
                                    request = new WinQuoteRequest()
                                    {
                                        QuoteClose = new Entity("quoteclose"),
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "WinQuote"
                                    };
                                }
                                else if (DataSourceReader.Entity == "quote" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Closed")
                                {
                                    // The same preliminary move as in the won-quote branch, so a
                                    // closed quote also gets three calls: create, SetState, then
                                    // CloseQuote.
                                    statusPostCreateRequest = new SetStateRequest()
                                    {
                                        State = new OptionSetValue(1),
                                        Status = new OptionSetValue(2)
                                    };

                                    // The status comes from the DefaultStatus of the row's state
                                    // unless a later status column replaces it.
                                    request = new CloseQuoteRequest()
                                    {
                                        QuoteClose = new Entity("quoteclose"),
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "CloseQuote"
                                    };
                                }
                                else if (DataSourceReader.Entity == "incident" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Resolved")
                                {
                                    // The incidentresolution entity receives its reference to the
                                    // new incident after the create, under the attribute named by
                                    // DataSourceReader.EntityID.
                                    request = new CloseIncidentRequest()
                                    {
                                        IncidentResolution = new Entity("incidentresolution"),
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "CloseIncident"
                                    };
                                }
                                else if (DataSourceReader.Entity == "salesorder" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Fulfilled")
                                {
                                    // Unlike the other close entities, this one gets a data
                                    // attribute before the create. Only the record link waits
                                    // until after.
                                    var orderClose = new Entity("orderclose");
                                    // actualend is the AfterColumnValue of a mapped
                                    // "datefulfilled" column, passed unconverted, or today's local
                                    // date when no such column is mapped. A mapped column holding
                                    // null yields null, not today.
                                    orderClose.Attributes.Add("actualend", GetRelatedValue(compareItemInvariant.SourceRow, "datefulfilled", DateTime.Today));

                                    // The OrderClose entity built above is attached here and
                                    // receives the record link after the create.
                                    request = new FulfillSalesOrderRequest()
                                    {
                                        OrderClose = orderClose,
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "FulfillSalesOrder"
                                    };
                                }
                                else
                                {
                                    // Any other state value, or any entity without a named close
                                    // action, falls back to a plain SetStateRequest carrying the
                                    // state itself and its DefaultStatus. Its EntityMoniker is
                                    // filled in after the create.
                                    request = new SetStateRequest()
                                    {
                                        State = new OptionSetValue(columnOptionSetState),
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState)))
                                    };
                                }

                            }
                            else if (dataType == "status")
                            {
                                // Replace the status with the correct instance. Set on Create.
                                if (request != null && request is LoseOpportunityRequest)
                                {
                                    ((LoseOpportunityRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is WinOpportunityRequest)
                                {
                                    ((WinOpportunityRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is WinQuoteRequest)
                                {
                                    ((WinQuoteRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is CloseQuoteRequest)
                                {
                                    ((CloseQuoteRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is SetStateRequest)
                                {
                                    ((SetStateRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is CloseIncidentRequest)
                                {
                                    ((CloseIncidentRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is FulfillSalesOrderRequest)
                                {
                                    ((FulfillSalesOrderRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else
                                {
                                    // Parameterless Action
                                    statusPostCreateUpdateCollection = new AttributeCollection();
                                    // Only one status-only column is kept, because each one
                                    // replaces statusPostCreateUpdateCollection completely.
                                    statusPostCreateUpdateCollection.Add(rightName, GetPropertyValue(status, rightName, columnItem.AfterColumnValue, GetEntityColumnMetaData(rightName), compareItemInvariant.SourceRow));
                                }
                            }
                            else if (dataType == "partylist")
                            {
                                // A party list value must arrive as a string array. Any other
                                // runtime type throws ArgumentException, which the handlers of
                                // this method do not catch.
                                if (rightValue != null && rightValue.GetType() != typeof(string[]))
                                    throw new ArgumentException("PartyList must be of Data Type string []");

                                // The parties are gathered as activityparty entities and sent
                                // inside the parent record; none of them is created on its own.
                                var activityParty = new List<Entity>();

                                if (rightValue != null)
                                {
                                    // Each entry is split by StringSplit on '|' into Value1 and
                                    // Value2. For example, "contact|" followed by a Guid becomes a
                                    // party whose partyid references a contact with that Guid.
                                    foreach (string party in (string[])rightValue)
                                    {
                                        // Null or empty entries are dropped without an error.
                                        if (string.IsNullOrEmpty(party))
                                            continue;

                                        // Value1 is used as either an entity logical name or the
                                        // literal "addressused", compared without regard to case.
                                        var lookupFields = new StringSplit(party, '|');
                                        // A new entity is built for each entry, so one entry never
                                        // shares state with another.
                                        var bloggerEntity = new Entity("activityparty");

                                        // addressused has a different data type compared with other fields
                                        if (lookupFields.Value1.ToLowerInvariant() == "addressused")
                                            bloggerEntity["addressused"] = DataSchemaTypeConverter.ConvertTo<string>(lookupFields.Value2);
                                        else
                                            bloggerEntity.Attributes["partyid"] = new EntityReference(lookupFields.Value1, DataSchemaTypeConverter.ConvertTo<Guid>(lookupFields.Value2));

                                        // Entries keep their order from the source array.
                                        activityParty.Add(bloggerEntity);
                                    }
                                }

                                // The array is added even when every entry was skipped, so the
                                // column is then sent as an empty party list.
                                attributes.Add(rightName, activityParty.ToArray());
                            }
                            else
                            {
                                // All other attribute types are converted by GetPropertyValue from
                                // BeforeColumnValue. A null result, such as for a virtual column,
                                // is still added under the column name.
                                attributes.Add(rightName, GetPropertyValue(status, rightName, rightValue, GetEntityColumnMetaData(rightName), compareItemInvariant.SourceRow));
                            }
                        }

                        // The create is built only after every column has been seen, because state
                        // and status columns may have changed request along the way.
                        var createRequest = new CreateRequest()
                        {
                            Target = new Entity()
                            {
                                LogicalName = DataSourceReader.Entity
                            }
                        };

                        // Without a mapped primary key, Target.Id is left unset for the service to
                        // assign.
                        if (primaryKeyValue != null)
                        {
                            createRequest.Target.Id = (Guid)primaryKeyValue;
                        }

                        // Replaces the entity's attribute collection with the one built above
                        // rather than copying entries into it.
                        createRequest.Target.Attributes = attributes;

                        // The id from the response is the anchor for every follow-up request on
                        // this record. A failure here stops the item before any state change is
                        // attempted.
                        var result = Execute(_serviceProxy, createRequest, status, DataSourceReader.OnErrorOutputRequestDetails) as CreateResponse;

                        // Used below as the EntityMoniker of SetState requests, as the record link
                        // on close activities, as the target of the status update, and for
                        // AfterAddItem.
                        var primary = result.id;

                        // Present only for won or closed quotes. It must run before request
                        // because the win or close call follows it.
                        if (statusPostCreateRequest != null)
                        {
                            // Move to Active before closing.
                            if (statusPostCreateRequest is SetStateRequest)
                                ((SetStateRequest)statusPostCreateRequest).EntityMoniker = new EntityReference(DataSourceReader.Entity, primary);

                            // Any failure here skips the win or close request and the status
                            // update for this item.
                            Execute(_serviceProxy, statusPostCreateRequest, status, DataSourceReader.OnErrorOutputRequestDetails);
                        }

                        // The follow-up requests are completed here rather than when built because
                        // the record id only exists now. Each type gets the id in the place it
                        // expects.
                        if (request != null)
                        {
                            // A SetStateRequest names its record through EntityMoniker.
                            if (request is SetStateRequest)
                                ((SetStateRequest)request).EntityMoniker = new EntityReference(DataSourceReader.Entity, primary);

                            // Close actions name their record through an attribute on the activity
                            // entity, named by DataSourceReader.EntityID.
                            if (request is WinOpportunityRequest)
                                ((WinOpportunityRequest)request).OpportunityClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primary));

                            if (request is LoseOpportunityRequest)
                                ((LoseOpportunityRequest)request).OpportunityClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primary));

                            if (request is WinQuoteRequest)
                                ((WinQuoteRequest)request).QuoteClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primary));

                            if (request is CloseQuoteRequest)
                                ((CloseQuoteRequest)request).QuoteClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primary));

                            if (request is CloseIncidentRequest)
                                ((CloseIncidentRequest)request).IncidentResolution.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primary));

                            if (request is FulfillSalesOrderRequest)
                                ((FulfillSalesOrderRequest)request).OrderClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primary));

                            // Runs after the create and, for quotes, after the preliminary
                            // SetState.
                            Execute(_serviceProxy, request, status, DataSourceReader.OnErrorOutputRequestDetails);
                        }

                        // A status-only change is sent last, as a separate update on the record
                        // just created.
                        if (statusPostCreateUpdateCollection != null)
                        {
                            Execute(_serviceProxy, new UpdateRequest()
                            {
                                Target = new Entity()
                                {
                                    LogicalName = DataSourceReader.Entity,
                                    Id = primary,
                                    Attributes = statusPostCreateUpdateCollection
                                }
                            }, status,
                                DataSourceReader.OnErrorOutputRequestDetails);
                        }

                        // Sync is checked again, so only an item still marked for sync reaches
                        // AfterAddItem and has its status cleared. ClearSyncStatus receives the
                        // original item, not the wrapper.
                        if (compareItemInvariant.Sync)
                        {
                            if (Automation != null)
                                Automation.AfterAddItem(this, compareItemInvariant, primary);

                            ClearSyncStatus(item);
                        }
                    }
                }
                catch (ApplicationException e)
                {
                    // The hook gets a null identifier even when the create succeeded and a later
                    // request failed.
                    if (Automation != null)
                        Automation.ErrorItem(this, compareItemInvariant, null, e);

                    // Without FailOnError only the message is logged and the loop moves on to the
                    // next item.
                    if (!status.FailOnError)
                        status.LogMessage(e.Message);

                    // With FailOnError the exception leaves AddItems and Execute, so the update
                    // and delete phases never run.
                    if (status.FailOnError)
                        throw;
                }
                catch (FaultException e)
                {
                    // Service faults follow the same log-or-rethrow rule as application
                    // exceptions.
                    if (Automation != null)
                        Automation.ErrorItem(this, compareItemInvariant, null, e);

                    if (!status.FailOnError)
                        status.LogMessage(e.Message);

                    if (status.FailOnError)
                        throw;
                }
                finally
                {
                    // Reported for every attempted item, including skipped and failed ones. Items
                    // left unprocessed after cancellation are not reported.
                    status.Progress(items.Count, ++count);
                }
            }
        }

        /// <summary>
        /// Updates existing records by target id. Plain attributes go in one UpdateRequest,
        /// followed in a fixed order by a state or close action, a status-only update, and the
        /// systemuser business unit and parent changes.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, CrmDataWriterStatusObject status)
        {
            // A null or empty list returns before any progress is reported.
            if (items == null || items.Count <= 0) return;

            // Progress counter, incremented in the finally block so failures are counted too.
            var count = 0;

            foreach (var item in items)
            {

                // Cancel processing
                if (!status.ContinueProcessing)
                    return;

                // All hooks and row reads below go through this wrapper.
                var itemInvariant = new DataCompareItemInvariant(item);
                // Read before the try block, so a failure to obtain the Guid is not handled by the
                // catch blocks below and ends UpdateItems.
                var primaryKey = itemInvariant.GetTargetIdentifier<Guid>();

                try
                {

                    // Unlike in AddItems, this hook receives the known record id and may clear
                    // Sync to skip the item.
                    if (Automation != null)
                        Automation.BeforeUpdateItem(this, itemInvariant, primaryKey);

                    // If the automation object has set sync then update the item.
                    if (itemInvariant.Sync)
                    {
                        // Plain attributes only. Special columns are collected into the separate
                        // requests declared next.
                        var attributes = new AttributeCollection();
                        // The state or close action. The last state column in the row wins.
                        OrganizationRequest request = null;
                        // Set when a status column comes before any state request exists. Each
                        // such column replaces it.
                        AttributeCollection statusPostCreateUpdateCollection = null;
                        // Built only for systemuser rows that map businessunitid.
                        SetBusinessSystemUserRequest businessRequest = null;
                        // Built only for systemuser rows that map parentsystemuserid.
                        SetParentSystemUserRequest parentRequest = null;
                        // Updates read Row, while adds read SourceRow.
                        foreach (var columnItem in itemInvariant.Row)
                        {
                            // Unmapped columns are ignored.
                            if (!Mapping.ColumnMapsToDestination(columnItem))
                                continue;

                            // Every test below, including the excluded names, uses this
                            // destination name.
                            var rightName = Mapping.MapColumnToDestination(columnItem);

                            // Check for primary key, ignore as it is auto inserted
                            if ((rightName.Equals(_primaryKey) ||
                                rightName.Equals("importsequencenumber") ||
                                rightName.Equals("overriddencreatedon")))
                                continue;

                            // Add a Checking for PickList Items that ensures that it has a correct value
                            var dataType = GetEntityColumnMetaData(rightName).AttributeType.Value.ToString().ToLower();

                            // Check if changing parent system id
                            if (DataSourceReader.Entity == "systemuser" && rightName.Equals("parentsystemuserid"))
                            {
                                // A null new parent is refused with ArgumentException, which is
                                // not among the exception types caught below.
                                if (columnItem.AfterColumnValue == null)
                                    throw new ArgumentException("'parentsystemuserid' cannot be set to null once it has a value.");

                                // Changing a user's manager goes through its own request instead
                                // of the attribute update. KeepChildUsers is true, and the request
                                // runs last for the item.
                                parentRequest = new SetParentSystemUserRequest()
                                {
                                    UserId = primaryKey,
                                    ParentId = DataSchemaTypeConverter.ConvertTo<Guid>(columnItem.AfterColumnValue),
                                    KeepChildUsers = true
                                };
                            }
                            else if (DataSourceReader.Entity == "systemuser" && rightName.Equals("businessunitid"))
                            {
                                // A business unit change also uses its own request.
                                // ReassignPrincipal points at the same user, and the request runs
                                // before the parent change.
                                businessRequest = new SetBusinessSystemUserRequest()
                                {
                                    BusinessId = DataSchemaTypeConverter.ConvertTo<Guid>(columnItem.AfterColumnValue),
                                    UserId = primaryKey,
                                    ReassignPrincipal = new EntityReference("systemuser", primaryKey)
                                };
                            }
                            else if (dataType == "owner")
                            {
                                // Same owner rule as in AddItems, but "owneridtype" is looked up
                                // in Row. A null new owner leaves the current owner unchanged.
                                if (columnItem.AfterColumnValue != null)
                                    attributes.Add(rightName, new EntityReference()
                                    {
                                        LogicalName = DataSchemaTypeConverter.ConvertTo<string>(GetRelatedValue(itemInvariant.Row, "owneridtype", "systemuser")),
                                        Id = DataSchemaTypeConverter.ConvertTo<Guid>(columnItem.AfterColumnValue)
                                    });
                            }
                            else if (dataType == "state")
                            {
                                // Load up option set value ready for use
                                if (!pickListItems.ContainsKey(rightName))
                                {
                                    // pull back all option set values needed
                                    pickListItems.Add(rightName, MSCrmSchemaHelper.GetOptionSetValuesAll(_serviceProxy, DataSourceReader.Entity, rightName));
                                }

                                // If the value is a state it will also need to set the status at the same time.
                                var columnOptionSetState = DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue);

                                // Need to handle setting in the opportunity close request.
                                if (DataSourceReader.Entity == "opportunity" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Lost")
                                {
                                    // The record already exists, so the close entity can be linked
                                    // to it immediately, unlike during a create.
                                    var oppcloseEntity = new Entity("opportunityclose");
                                    oppcloseEntity.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primaryKey));

                                    // Sent after the attribute update, carrying the DefaultStatus
                                    // of the state unless a later status column replaces it.
                                    request = new LoseOpportunityRequest()
                                    {
                                        OpportunityClose = oppcloseEntity,
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "LoseOpportunity"
                                    };
                                }
                                else if (DataSourceReader.Entity == "opportunity" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Won")
                                {
                                    // Same immediate linking as the lost branch.
                                    var oppcloseEntity = new Entity("opportunityclose");
                                    oppcloseEntity.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primaryKey));

                                    // Sent after the attribute update.
                                    request = new WinOpportunityRequest()
                                    {
                                        OpportunityClose = oppcloseEntity,
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "WinOpportunity"
                                    };
                                }
                                else if (DataSourceReader.Entity == "quote" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Won")
                                {
                                    // Updates send no preliminary SetStateRequest for quotes,
                                    // unlike AddItems; the win request goes out directly after the
                                    // attribute update.
                                    var quotecloseEntity = new Entity("quoteclose");
                                    quotecloseEntity.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primaryKey));

                                    // Sent after the attribute update.
                                    request = new WinQuoteRequest()
                                    {
                                        QuoteClose = quotecloseEntity,
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "WinQuote"
                                    };
                                }
                                else if (DataSourceReader.Entity == "quote" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Closed")
                                {
                                    // The close entity is linked to the existing quote at once.
                                    var quotecloseEntity = new Entity("quoteclose");
                                    quotecloseEntity.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primaryKey));

                                    // Like the won branch, no preliminary state move is sent.
                                    request = new CloseQuoteRequest()
                                    {
                                        QuoteClose = quotecloseEntity,
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "CloseQuote"
                                    };
                                }
                                else if (DataSourceReader.Entity == "incident" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Resolved")
                                {
                                    // The resolution is linked right after construction, through
                                    // the cast on the next statement.
                                    request = new CloseIncidentRequest()
                                    {
                                        IncidentResolution = new Entity("incidentresolution"),
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "CloseIncident"
                                    };

                                    ((CloseIncidentRequest)request).IncidentResolution.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primaryKey));
                                }
                                else if (DataSourceReader.Entity == "salesorder" && (string)GetPickListItem(rightName, columnOptionSetState, "InvariantName") == "Fulfilled")
                                {
                                    // The order close activity receives both the record link and
                                    // the fulfilment date before it is sent.
                                    var orderClose = new Entity("orderclose");
                                    orderClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, primaryKey));
                                    // actualend comes from a mapped "datefulfilled" column in Row,
                                    // or today's local date when none is mapped.
                                    orderClose.Attributes.Add("actualend", GetRelatedValue(itemInvariant.Row, "datefulfilled", DateTime.Today));

                                    // Sent after the attribute update.
                                    request = new FulfillSalesOrderRequest()
                                    {
                                        OrderClose = orderClose,
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState))),
                                        RequestName = "FulfillSalesOrder"
                                    };
                                }
                                else
                                {
                                    // The EntityMoniker can be set here because the id is known,
                                    // so nothing has to be completed later.
                                    request = new SetStateRequest()
                                    {
                                        EntityMoniker = new EntityReference(DataSourceReader.Entity, primaryKey),
                                        State = new OptionSetValue(columnOptionSetState),
                                        Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(rightName, columnOptionSetState)))
                                    };
                                }

                            }
                            else if (dataType == "status")
                            {
                                // Replace the status with the correct instance if state has already been set. (So will already be a request)
                                if (request != null && request is LoseOpportunityRequest)
                                {
                                    ((LoseOpportunityRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is WinOpportunityRequest)
                                {
                                    ((WinOpportunityRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is WinQuoteRequest)
                                {
                                    ((WinQuoteRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is CloseQuoteRequest)
                                {
                                    ((CloseQuoteRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is SetStateRequest)
                                {
                                    ((SetStateRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is CloseIncidentRequest)
                                {
                                    ((CloseIncidentRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else if (request != null && request is FulfillSalesOrderRequest)
                                {
                                    ((FulfillSalesOrderRequest)request).Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(columnItem.AfterColumnValue));
                                }
                                else // Just a status no action
                                {
                                    // Reached when no state column has been seen yet in the row,
                                    // either because there is none or because it comes later in
                                    // the column order.
                                    statusPostCreateUpdateCollection = new AttributeCollection();
                                    // The status value is converted through GetPropertyValue, like
                                    // any plain attribute.
                                    statusPostCreateUpdateCollection.Add(rightName, GetPropertyValue(status, rightName, columnItem.AfterColumnValue, GetEntityColumnMetaData(rightName), itemInvariant.Row));
                                }
                            }
                            else if (dataType == "partylist")
                            {
                                // Current Limitation: Remove Existing Parties not Supported, Please handle this with a plugin and check item.Row.Action property.
                                if (columnItem.AfterColumnValue != null && columnItem.AfterColumnValue.GetType() != typeof(string[]))
                                    throw new ArgumentException("PartyList must be of Data Type string []");

                                // Entries are gathered into activityparty entities sent with the
                                // record update.
                                var activityParty = new List<Entity>();

                                if (columnItem.AfterColumnValue != null)
                                {
                                    // Updates read AfterColumnValue for party lists, while
                                    // AddItems reads BeforeColumnValue.
                                    foreach (string party in ((string[])columnItem.AfterColumnValue))
                                    {
                                        // Null or empty entries are skipped.
                                        if (string.IsNullOrEmpty(party))
                                            continue;

                                        // Value1 is an entity logical name or "addressused", and
                                        // Value2 is the Guid or the address text.
                                        var lookupFields = new StringSplit(party, '|');
                                        // A fresh activityparty entity is built for each entry.
                                        var bloggerEntity = new Entity("activityparty");

                                        // addressused has a different data type compared with other fields
                                        if (lookupFields.Value1.ToLowerInvariant() == "addressused")
                                            bloggerEntity["addressused"] = DataSchemaTypeConverter.ConvertTo<string>(lookupFields.Value2);
                                        else
                                            bloggerEntity.Attributes["partyid"] = new EntityReference(lookupFields.Value1, DataSchemaTypeConverter.ConvertTo<Guid>(lookupFields.Value2));

                                        // The order of the source array is kept.
                                        activityParty.Add(bloggerEntity);
                                    }
                                }

                                // Added even when empty, so a column whose entries were all
                                // skipped is sent as an empty list.
                                attributes.Add(rightName, activityParty.ToArray());
                            }
                            else
                            {
                                // Unlike AddItems, a null AfterColumnValue is not skipped here; it
                                // is passed on to GetPropertyValue like any other value.
                                attributes.Add(rightName, GetPropertyValue(status, rightName, columnItem.AfterColumnValue, GetEntityColumnMetaData(rightName), itemInvariant.Row));
                            }
                        }

                        // No UpdateRequest is sent when every mapped column went to a special
                        // request. For example, a row that only changes the state sends just the
                        // state action.
                        if (attributes.Count > 0)
                        {
                            // The plain attribute update always runs before the state action, the
                            // status update and the systemuser requests.
                            Execute(_serviceProxy, new UpdateRequest()
                            {
                                Target = new Entity()
                                {
                                    LogicalName = DataSourceReader.Entity,
                                    Id = primaryKey,
                                    Attributes = attributes
                                }
                            }, status,
                                DataSourceReader.OnErrorOutputRequestDetails);
                        }

                        // Post Update also process Action or Status
                        if (request != null)
                        {
                            // A failure here skips the status update and both systemuser requests
                            // for this item.
                            Execute(_serviceProxy, request, status, DataSourceReader.OnErrorOutputRequestDetails);
                        }

                        // Parameterless Action
                        if (statusPostCreateUpdateCollection != null)
                        {
                            // A status-only change is sent as its own update after any state
                            // action.
                            Execute(_serviceProxy, new UpdateRequest()
                            {
                                Target = new Entity()
                                {
                                    LogicalName = DataSourceReader.Entity,
                                    Id = primaryKey,
                                    Attributes = statusPostCreateUpdateCollection
                                }
                            }, status,
                                DataSourceReader.OnErrorOutputRequestDetails);
                        }

                        // The business unit change runs before the parent change.
                        if (businessRequest != null)
                        {
                            Execute(_serviceProxy, businessRequest, status, DataSourceReader.OnErrorOutputRequestDetails);
                        }

                        // The parent change runs last for the item.
                        if (parentRequest != null)
                        {
                            Execute(_serviceProxy, parentRequest, status, DataSourceReader.OnErrorOutputRequestDetails);
                        }

                        // Only items still marked for sync reach AfterUpdateItem and have their
                        // sync status cleared.
                        if (itemInvariant.Sync)
                        {
                            if (Automation != null)
                                Automation.AfterUpdateItem(this, itemInvariant, primaryKey);

                            // Clears the status on the original item passed in, not on the
                            // wrapper.
                            ClearSyncStatus(item);
                        }
                    }
                }
                catch (ApplicationException e)
                {
                    // The hook gets the target id, which is known even when the update failed.
                    if (Automation != null)
                        Automation.ErrorItem(this, itemInvariant, primaryKey, e);

                    // Without FailOnError the message is logged and the next item is processed.
                    if (!status.FailOnError)
                        status.LogMessage(e.Message);

                    // With FailOnError the exception ends UpdateItems and Execute, so the delete
                    // phase never runs.
                    if (status.FailOnError)
                        throw;
                }
                catch (FaultException e)
                {
                    // Service faults are handled by the same rule.
                    if (Automation != null)
                        Automation.ErrorItem(this, itemInvariant, primaryKey, e);

                    if (!status.FailOnError)
                        status.LogMessage(e.Message);

                    // Rethrow keeps the original stack trace.
                    if (status.FailOnError)
                        throw;
                }
                finally
                {
                    // Every attempted item counts toward progress.
                    status.Progress(items.Count, ++count);
                }
            }
        }

        /// <summary>
        /// Deletes records by the target id of each item, one request per item, with the same hook,
        /// cancellation and error rules as the other phases.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, CrmDataWriterStatusObject status)
        {
            // A null or empty list returns without reporting progress.
            if (items == null || items.Count <= 0) return;

            // Progress counter, incremented in the finally block.
            var count = 0;

            foreach (var item in items)
            {
                // Cancellation is checked before each item; remaining items are left untouched.
                if (!status.ContinueProcessing)
                    return;

                var compareItemInvariant = new DataCompareItemInvariant(item);

                // Read before the try block, so a failure here is not caught by the handlers
                // below.
                var primaryKey = compareItemInvariant.GetTargetIdentifier<Guid>();

                try
                {
                    // The hook may clear Sync to keep the record.
                    if (Automation != null)
                        Automation.BeforeDeleteItem(this, compareItemInvariant, primaryKey);

                    if (compareItemInvariant.Sync)
                    {
                        // Only the entity name and id are sent; no row values are read for a
                        // delete.
                        Execute(_serviceProxy, new DeleteRequest()
                        {
                            Target = new EntityReference()
                            {
                                LogicalName = DataSourceReader.Entity,
                                Id = primaryKey,
                            },
                        }, status, DataSourceReader.OnErrorOutputRequestDetails);

                        // Called only after the delete request returned without an exception.
                        if (Automation != null)
                            Automation.AfterDeleteItem(this, compareItemInvariant, primaryKey);

                        // Clears the status on the original item.
                        ClearSyncStatus(item);
                    }
                }
                catch (ApplicationException e)
                {
                    // The hook receives the id of the record that could not be deleted.
                    if (Automation != null)
                        Automation.ErrorItem(this, compareItemInvariant, primaryKey, e);

                    if (!status.FailOnError)
                        status.LogMessage(e.Message);

                    // With FailOnError the exception ends the delete phase and leaves Execute.
                    if (status.FailOnError)
                        throw;
                }
                catch (FaultException e)
                {
                    // Service faults follow the same rule.
                    if (Automation != null)
                        Automation.ErrorItem(this, compareItemInvariant, primaryKey, e);

                    if (!status.FailOnError)
                        status.LogMessage(e.Message);

                    if (status.FailOnError)
                        throw;
                }
                finally
                {
                    // Every attempted item counts toward progress.
                    status.Progress(items.Count, ++count);
                }
            }
        }

        /// <summary>
        /// Entry point for one run. It prepares the shared state and runs the three phases against
        /// a single proxy, which is disposed when they finish or throw.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, CrmDataWriterStatusObject status)
        {
            // A reader that is not an MSCrmDataSourceReader makes this null, and the whole run
            // then does nothing and raises no error.
            DataSourceReader = reader as MSCrmDataSourceReader;
            UniqueKeys = SchemaMap.GetUniqueColumns();

            if (DataSourceReader != null)
            {
                // The using statement assigns the field itself, so every helper reaches the same
                // open proxy until the block ends.
                using (_serviceProxy = DataSourceReader.Connection.GetProxy())
                {
                    // The reader's bypass flag is copied onto the proxy before any request is
                    // sent.
                    _serviceProxy.BypassPluginExecution = DataSourceReader.BypassPluginExecution;
                    // Also sets _primaryKey through the out argument. Both must be ready before
                    // any item method runs.
                    EntityMetaData = MSCrmSchemaHelper.GetEntitySchema(DataSourceReader.Connection, DataSourceReader.Entity, out _primaryKey);
                    EntityLookupData = MSCrmSchemaHelper.GetLookupColumnsFromSchema(EntityMetaData);
                    // Built from the base class SchemaMap and DataCompare on every call.
                    Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                    // Each phase runs only if its list is non-null and processing has not been
                    // stopped, so cancelling during adds also skips updates and deletes.
                    if (addItems != null && status.ContinueProcessing)
                        AddItems(addItems, status);

                    // Updates run after adds.
                    if (updateItems != null && status.ContinueProcessing)
                        UpdateItems(updateItems, status);

                    // Deletes run last.
                    if (deleteItems != null && status.ContinueProcessing)
                        DeleteItems(deleteItems, status);
                }
            }
        }

        /// <summary>
        /// Shortcut that returns the DefaultStatus stored for a state value, used when building
        /// state and close requests.
        /// </summary>
        private object GetPickListItem(string columnB, int stateValue)
        {
            return GetPickListItem(columnB, stateValue, "DefaultStatus");
        }

        /// <summary>
        /// Three-level lookup: column, then state value, then property name. For example,
        /// ("statecode", 1, "InvariantName") reads pickListItems["statecode"][1]["InvariantName"].
        /// The result is an object that callers cast or convert.
        /// </summary>
        private object GetPickListItem(string columnB, int stateValue, string value)
        {
            // Thrown when the column was never loaded. The state branches load it before their
            // first lookup.
            if (!pickListItems.ContainsKey(columnB))
                throw new ArgumentException(string.Format("Pick-list for: {0} not found.", columnB));

            // A state value that the service's option set does not contain stops the item with
            // ArgumentException.
            if (!pickListItems[columnB].ContainsKey(stateValue))
                throw new ArgumentException(string.Format("Pick-list Item for: {0}={1} not found.", columnB, stateValue));

            // Get the default Status or something else
            if (!pickListItems[columnB][stateValue].ContainsKey(value))
                throw new ArgumentException(string.Format("Pick-list Item for: {0}={1}/{2} not found.", columnB, stateValue, value));

            // Returned as stored; callers use a string cast for InvariantName and ConvertTo<int>
            // for DefaultStatus.
            return pickListItems[columnB][stateValue][value];
        }

        /// <summary>
        /// Scans the row in column order and returns the AfterColumnValue of the first column whose
        /// mapped name matches, ignoring case. The default is used only when no column matches, so
        /// a matching column that holds null returns null. For example, a mapped owneridtype of
        /// "team" yields "team", and a row without one yields "systemuser".
        /// </summary>
        private object GetRelatedValue(List<DataCompareColumnItem> row, string name, object defaultValue)
        {
            foreach (var columnItem in row)
            {
                // Every column is mapped here, including ones that ColumnMapsToDestination would
                // skip, so the mapper must accept unmapped columns and may return null or empty.
                var rightName = Mapping.MapColumnToDestination(columnItem);

                if (!string.IsNullOrEmpty(rightName) && rightName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return columnItem.AfterColumnValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Lookup with no fallback. A mapped column missing from the entity metadata stops the
        /// item.
        /// </summary>
        private AttributeMetadata GetEntityColumnMetaData(string columnB)
        {
            if (EntityMetaData.ContainsKey(columnB))
                return EntityMetaData[columnB];

            // The message names both the column and the entity.
            throw new ArgumentException(string.Format("Column: {0} not found on Entity: {1}.", columnB, DataSourceReader.Entity));
        }

        /// <summary>
        /// Converts one source value into the SDK form for its attribute. The type name comes from
        /// MSCrmSchemaTransformer.AttributeTypeName, and each case hands off to a CrmType method.
        /// </summary>
        private object GetPropertyValue(IDataSynchronizationStatus status, string columnB, object sourceValue, AttributeMetadata dataType, List<DataCompareColumnItem> row)
        {
            // AttributeType
            string type = MSCrmSchemaTransformer.AttributeTypeName(dataType);

            // Cases that return null make the caller store null under the column name.
            switch (type)
            {
                case "uniqueidentifier":
                    return CrmType.GuidProperty(sourceValue);
                case "primarykey":
                    return CrmType.KeyProperty(sourceValue);
                case "integer":
                    // An integer column related to a lookup is passed on as a string instead of an
                    // integer.
                    if (MSCrmSchemaHelper.IsRelatedToColumn(dataType, EntityLookupData))
                    {
                        return CrmType.StringProperty(sourceValue);
                    }

                    return CrmType.IntegerProperty(sourceValue);
                case "double":
                    return CrmType.DoubleProperty(sourceValue);
                case "decimal":
                    return CrmType.DecimalProperty(sourceValue);
                case "string":
                case "memo":
                    return CrmType.StringProperty(sourceValue);
                case "datetime":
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
                    // For lookups, the referenced entity type has to be chosen before the
                    // reference can be built.
                    var mdata = dataType as LookupAttributeMetadata;
                    if (mdata != null)
                    {
                        // A lookup with exactly one target entity uses that target directly.
                        if (mdata.Targets != null && mdata.Targets.Length == 1)
                            return CrmType.LookupProperty(mdata.Targets[0], sourceValue);


                        // Set the Lookup type to the name of the column mapped to the lookup column
                        foreach (var columnItem in row)
                        {
                            // Looks for another mapped column in the row related to this lookup;
                            // the first one found supplies the entity type name through its
                            // AfterColumnValue.
                            var rightName = Mapping.MapColumnToDestination(columnItem);

                            // Columns with no destination name or no relation to columnB are
                            // passed over.
                            if (rightName == null || !MSCrmSchemaHelper.IsRelatedToColumn(rightName, columnB))
                                continue;

                            return CrmType.LookupProperty(DataSchemaTypeConverter.ConvertTo<string>(columnItem.AfterColumnValue), sourceValue);
                        }

                        // The loop returns on its first pass, so it picks the first target. An
                        // empty Targets array falls through to the column name below.
                        foreach (var lookupTarget in mdata.Targets)
                        {
                            return CrmType.LookupProperty(lookupTarget, sourceValue);
                        }
                    }

                    // Reached when the metadata is not LookupAttributeMetadata or has no targets;
                    // the column name itself is then passed as the lookup type.
                    return CrmType.LookupProperty(columnB, sourceValue);

                case "status":
                    return CrmType.StatusProperty(sourceValue);

                case "entityname":
                    return CrmType.EntityNameProperty(sourceValue);

                case "image":
                    return CrmType.EntityImageProperty(sourceValue);

                // Virtual columns are not written. The message is sent once per column name for
                // the life of the writer, with names compared without regard to case.
                case "virtual":
                    if (!VirtualColumnLog.ContainsKey(columnB))
                    {
                        status.Message($"Ignoring virtual column [{columnB}].");
                        // TryAdd is used on the concurrent dictionary; a name that is already
                        // present simply leaves it unchanged.
                        VirtualColumnLog.TryAdd(columnB, columnB);
                    }

                    return null;

                case "multiselectpicklist":
                    return CrmType.MultiSelectPickListValue(sourceValue);
                // Unknown type names are logged each time they occur and produce null.
                default:
                    status.LogMessage($"Unknown CRM Data Type [{dataType}] [{columnB}]");
                    return null;
            }
        }

        /// <summary>
        /// Single path for every service call in this class. A failed call is logged with its
        /// request details and rethrown, and a successful call returns the response unchanged.
        /// </summary>
        private static OrganizationResponse Execute(MsCrmProxy proxy, OrganizationRequest request, CrmDataWriterStatusObject status, bool messageTrace)
        {
            try
            {
                // Hands the request to MsCrmRetry.ExecuteQueryWithIncrementalRetry together with
                // the proxy.
                return MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, request);
            }
            catch (Exception)
            {
                // Every exception type is logged here, including ones the item methods do not
                // catch, and "throw;" keeps the original stack trace.
                LogRequestMessage(request, status, messageTrace);
                throw;
            }
        }

        /// <summary>
        /// Chooses the formatter by runtime type. The explicit casts are needed because overloads
        /// are picked at compile time, and the request is typed as OrganizationRequest here. The
        /// specific types are tested before the general case, and a null request writes nothing.
        /// </summary>
        private static void LogRequestMessage(OrganizationRequest request, CrmDataWriterStatusObject status, bool messageTrace)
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
        /// Always writes a header line such as "UPDATE:account(id)". With the trace flag, it adds a
        /// "SET" line followed by one tab-indented name=value line per attribute.
        /// </summary>
        private static string FormatRequestMessage(UpdateRequest request, bool messageTrace)
        {
            var builder = new StringBuilder();

            if (request != null)
            {
                // Output some processing info
                builder.AppendFormat("UPDATE:{0}({1}){2}", request.Target.LogicalName, request.Target.Id, Environment.NewLine);

                // The attribute list is skipped when the flag is off or there are no attributes.
                if (messageTrace && request.Target.Attributes != null && request.Target.Attributes.Any())
                {
                    builder.AppendLine("SET");
                    foreach (var attribute in request.Target.Attributes)
                    {

                        // Each value is rendered by FormatRequestMessageValue, which also shortens
                        // long strings.
                        builder.AppendFormat("\t{0}={1}{2}", attribute.Key, FormatRequestMessageValue(attribute.Value), Environment.NewLine);
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Same layout as the update dump, but with a "CREATE:" header. The id shows whatever
        /// Target.Id held when the request was sent.
        /// </summary>
        private static string FormatRequestMessage(CreateRequest request, bool messageTrace)
        {
            var builder = new StringBuilder();

            if (request != null)
            {
                // Output some processing info
                builder.AppendFormat("CREATE:{0}({1}){2}", request.Target.LogicalName, request.Target.Id, Environment.NewLine);

                // Attributes are listed only with the trace flag.
                if (messageTrace && request.Target.Attributes != null && request.Target.Attributes.Any())
                {
                    builder.AppendLine("SET");
                    foreach (var attribute in request.Target.Attributes)
                    {
                        builder.AppendFormat("\t{0}={1}{2}", attribute.Key, FormatRequestMessageValue(attribute.Value), Environment.NewLine);
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Only the header line is written; the trace flag has no effect for deletes.
        /// </summary>
        private static string FormatRequestMessage(DeleteRequest request, bool messageTrace)
        {
            var builder = new StringBuilder();

            if (request != null)
            {
                // Output some processing info
                builder.AppendFormat("DELETE:{0}({1}){2}", request.Target.LogicalName, request.Target.Id, Environment.NewLine);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Used for state and close actions. The header shows RequestName, and the trace flag lists
        /// the parameters.
        /// </summary>
        private static string FormatRequestMessage(OrganizationRequest request, bool messageTrace)
        {
            var builder = new StringBuilder();

            if (request != null)
            {
                // Output some processing info
                builder.AppendFormat("REQUEST:{0}{1}", request.RequestName, Environment.NewLine);

                // Nothing beyond the header is written when the flag is off or there are no
                // parameters.
                if (messageTrace && request.Parameters != null && request.Parameters.Any())
                {
                    builder.AppendLine("SET");
                    foreach (var attribute in request.Parameters)
                    {
                        // Entity parameters are expanded one level, so a close activity prints
                        // lines such as "OpportunityClose.<attribute>=<value>" instead of a single
                        // summary.
                        if (attribute.Value is Entity)
                        {
                            foreach (var childAttribute in ((Entity)attribute.Value).Attributes)
                            {
                                builder.AppendFormat("\t{0}.{1}={2}{3}", attribute.Key, childAttribute.Key, FormatRequestMessageValue(childAttribute.Value), Environment.NewLine);
                            }
                        }
                        else
                        {
                            // Plain parameters such as an OptionSetValue status are written as one
                            // line.
                            builder.AppendFormat("\t{0}={1}{2}", attribute.Key, FormatRequestMessageValue(attribute.Value), Environment.NewLine);
                        }
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Turns one value into a short text for the logs. Types are tested in a fixed order, and
        /// anything unmatched falls back to ToString with a length cap.
        /// </summary>
        private static string FormatRequestMessageValue(object value)
        {
            if (value == null)
                return "(null)";

            // A single entity is shown as LogicalName(Id), without its attributes.
            if (value is Entity)
                return $"{((Entity)value).LogicalName}({((Entity)value).Id})";

            // Entity arrays, such as party lists, are joined with ", ".
            if (value is Entity[])
            {
                var builder = new StringBuilder();

                var separatorNeeded = false;
                foreach (var childValue in (Entity[])value)
                {
                    if (separatorNeeded)
                        builder.Append(", ");

                    // An activity party shows either its partyid reference or its addressused
                    // text; partyid is checked first.
                    if (childValue.LogicalName.Equals("activityparty"))
                    {
                        if (childValue.Attributes.ContainsKey("partyid"))
                        {
                            var partyReference = childValue.Attributes["partyid"] as EntityReference;
                            // A partyid that is not an EntityReference prints nothing for that
                            // party.
                            if (partyReference != null)
                                builder.AppendFormat("{0}({1})", partyReference.LogicalName, partyReference.Id);
                        }
                        else if (childValue.Attributes.ContainsKey("addressused"))
                        {
                            builder.Append(childValue.Attributes["addressused"]);
                        }

                    }
                    else
                    {
                        // Entities other than activity parties are shown as LogicalName(Id).
                        builder.AppendFormat("{0}({1})", childValue.LogicalName, childValue.Id);
                    }


                    // Set even when a party printed nothing, so such an entry leaves an empty slot
                    // between two separators.
                    separatorNeeded = true;
                }
                return builder.ToString();
            }

            if (value is EntityReference)
                return $"{((EntityReference)value).LogicalName}({((EntityReference)value).Id})";

            // Option set values print as "optionset(n)", so states and statuses are readable in
            // the dump.
            if (value is OptionSetValue)
                return $"optionset({((OptionSetValue)value).Value})";

            // Money prints only its decimal amount.
            if (value is Money)
                return $"{((Money)value).Value}";

            // The round-trip "o" format keeps the full precision and the Kind marker of the value.
            if (value is DateTime)
                return $"{((DateTime)value):o}"; // ISO8601 format

            var val = value.ToString();

            // Long values are cut to their first 100 characters. For example, a 250-character
            // string prints 100 characters followed by " ... (value truncated)".
            if (val.Length > 100)
            {
                return val.Substring(0, 100) + " ... (value truncated)";
            }

            return val;
        }

        /// <summary>
        /// Virtual column names that have already been reported. The comparer ignores case, so
        /// "Foo" and "foo" produce a single message.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> VirtualColumnLog = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
