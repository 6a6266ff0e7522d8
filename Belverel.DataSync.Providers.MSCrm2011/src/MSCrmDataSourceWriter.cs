/*
 * Writes synchronised rows into one Dynamics CRM entity by sending organization service requests.
 * The public Execute is the entry point. It loads the entity's attribute metadata and primary key
 * name, builds the column mapping, opens one proxy, and then runs AddItems, UpdateItems and
 * DeleteItems in turn; the three item methods depend on those fields being set first. Within a
 * row, mapped columns become SDK values through GetPropertyValue, except owner, state, status and
 * partylist columns, which turn into follow-up requests or activity party arrays. Every request
 * goes through the static Execute, which logs the failed request before rethrowing, and state
 * option sets are cached in pickListItems across rows and phases.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// The fields below are all reassigned at the start of each Execute call, except pickListItems
    /// and VirtualColumnLog. Those two are never cleared, so their contents carry over from one run
    /// to the next on the same instance.
    /// </summary>
    public class MSCrmDataSourceWriter : DataWriterProviderBase
    {
        /// <summary>
        /// Obtained from the reader's connection inside Execute and disposed in its finally block.
        /// AddItems, UpdateItems and DeleteItems send every request through this proxy, so they
        /// must only run while Execute holds it open.
        /// </summary>
        private MsCrmProxy _serviceProxy;

        /// <summary>
        /// Attribute metadata keyed by destination column name, loaded by GetSchema in Execute.
        /// GetEntityColumnMetaData reads it for every mapped column that is not the primary key, so
        /// any mapped name missing from it raises an ArgumentException for that row.
        /// </summary>
        private Dictionary<string, AttributeMetadata> EntityMetaData { get; set; }

        /// <summary>
        /// Derived from EntityMetaData in Execute. Only GetPropertyValue reads it, in the integer
        /// case, to decide whether an integer attribute belongs to a lookup and must be sent as a
        /// string.
        /// </summary>
        private Dictionary<string, AttributeMetadata> EntityLookupData { get; set; }

        /// <summary>
        /// The reader passed to Execute, cast to the CRM reader type. It supplies the entity
        /// logical name, the attribute name used to link close activities, the DateTimeHandling
        /// mode for date conversion and the flag that controls request tracing on error.
        /// </summary>
        private MSCrmDataSourceReader DataSourceReader { get; set; }

        private IList<DataSchemaItem> UniqueKeys { get; set; }

        /// <summary>
        /// Built in Execute from SchemaMap and DataCompare. It decides which source columns are
        /// written at all and translates each one to its destination attribute name;
        /// GetRelatedValue and the lookup branch of GetPropertyValue rely on it too.
        /// </summary>
        private DataSchemaMapping Mapping { get; set; }

        // ReSharper disable once InconsistentNaming
        private string _primaryKey;

        /// <summary>
        /// Three-level cache: state column name, then state option value, then a named property of
        /// that option. The code reads the "InvariantName" and "DefaultStatus" properties. For
        /// example, resolving the default status for state 1 of columnB reads
        /// pickListItems[columnB][1]["DefaultStatus"], with GetPickListItem checking each level
        /// first.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, Dictionary<string, object>>> pickListItems = new Dictionary<string, Dictionary<int, Dictionary<string, object>>>();

        /// <summary>
        /// Creates one record per synchronised row, then applies its state, status and owner
        /// through separate follow-up requests. Each row is handled independently. An
        /// ApplicationException or FaultException is logged and the loop continues, unless
        /// FailOnError is set, in which case it rethrows and stops the batch. Progress is reported
        /// for every row, including failed ones.
        /// </summary>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // A null or empty list returns at once without calling Progress.
            if (items != null && items.Count > 0)
            {
                // Counts rows handled so far. It is incremented in the finally block, so skipped
                // and failed rows advance progress as well.
                var i = 0;
                foreach (var item in items)
                {
                    // Stopping mid-batch leaves earlier rows written. Rows already written are not
                    // rolled back.
                    if (!status.ContinueProcessing)
                        return;

                    // The wrapper is what the automation hooks and column loops see. The original
                    // item is kept for ClearSyncStatus.
                    var row = new DataCompareItemInvariant(item);

                    try
                    {
                        // The hook runs before row.Sync is read, so it sees rows that are then
                        // skipped. An ApplicationException or FaultException thrown here goes to
                        // the same catch blocks as a failed request.
                        Automation?.BeforeAddItem(this, row, null);

                        // Rows with Sync false send no request and keep their sync status, but
                        // still count toward progress.
                        if (row.Sync)
                        {
                            // Collects every attribute sent in the single CreateRequest for this
                            // row.
                            var attributeCollection = new AttributeCollection();
                            // These requests are only built during the column loop and cannot run
                            // until the create returns the new id. A null value means the row
                            // asked for no such change.
                            AssignRequest ownerRequest = null;
                            OrganizationRequest stateRequest = null;
                            OrganizationRequest statusPostCreateRequest = null;
                            AttributeCollection statusPostCreateUpdateCollection = null;
                            // Stays null unless a column maps to the destination primary key. It
                            // is unboxed into target.Id before create.
                            object primaryKey = null;

                            // Add scans SourceRow, and the owneridtype and datefulfilled lookups
                            // below scan SourceRow as well, whereas update scans row.Row.
                            foreach (var col in row.SourceRow)
                            {
                                if (!Mapping.ColumnMapsToDestination(col))
                                    continue;

                                // Add uses BeforeColumnValue for ordinary attributes, but owner,
                                // state and status use AfterColumnValue. Columns whose
                                // BeforeColumnValue is null are skipped entirely, even when their
                                // AfterColumnValue is set.
                                var columnAValue = col.BeforeColumnValue;

                                if (columnAValue == null)
                                    continue;

                                // The mapped name is compared to _primaryKey with string.Equals,
                                // which is ordinal and case-sensitive, so the mapping must produce
                                // the key name exactly as GetEntitySchema returned it.
                                var columnB = Mapping.MapColumnToDestination(col);

                                // The destination primary key is never written as an attribute. It
                                // is used only as the id of the new record.
                                if (columnB.Equals(_primaryKey))
                                {
                                    // The converted key is kept boxed here. Only the create step
                                    // reads it, as the record id.
                                    primaryKey = DataSchemaTypeConverter.ConvertTo(columnAValue, typeof(Guid));
                                }
                                else
                                {
                                    // The enum name is lowercased so the branches below can
                                    // compare against "owner", "state", "status" and "partylist";
                                    // for example an Owner attribute type becomes "owner". The
                                    // metadata lookup throws ArgumentException for an unknown
                                    // column, and that exception is not caught per row.
                                    var columnTypeB = GetEntityColumnMetaData(columnB).AttributeType.Value.ToString().ToLower();

                                    // An owner column is never written as an attribute. It becomes
                                    // an AssignRequest sent after create. The assignee type comes
                                    // from a mapped owneridtype column and defaults to systemuser.
                                    // A null AfterColumnValue means no assignment.
                                    if (columnTypeB == "owner")
                                    {
                                        if (col.AfterColumnValue != null)
                                        {
                                            // Target is left unset here because the record does
                                            // not exist yet. It is filled in with the new id just
                                            // before this request is sent.
                                            ownerRequest = new AssignRequest
                                            {
                                                Assignee = new EntityReference
                                                {
                                                    LogicalName = DataSchemaTypeConverter.ConvertTo<string>(GetRelatedValue(row.SourceRow, "owneridtype", "systemuser")),
                                                    Id = DataSchemaTypeConverter.ConvertTo<Guid>(col.AfterColumnValue)
                                                }
                                            };
                                        }
                                    }
                                    else if (columnTypeB == "state")
                                    {
                                        // Option set values for a state column are fetched once
                                        // per column name and cached for the lifetime of this
                                        // writer. Entity is not part of the key, so the cache
                                        // assumes one entity per writer.
                                        if (!pickListItems.ContainsKey(columnB))
                                        {
                                            // The first state column seen triggers one metadata
                                            // call. Every later row, in add or update, reuses the
                                            // cached option set.
                                            pickListItems.Add(columnB, MSCrmSchemaHelper.GetOptionSetValuesAll(_serviceProxy, DataSourceReader.Entity, columnB));
                                        }

                                        // The same integer is the key for every option lookup
                                        // below and, in the fallback branch, the State sent in
                                        // SetStateRequest.
                                        var stateValue = DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue);

                                        // Each state branch compares the option's InvariantName
                                        // for the target entity. Only opportunity Lost or Won,
                                        // quote Won or Closed, incident Resolved and salesorder
                                        // Fulfilled get a dedicated close request. Every other
                                        // combination becomes a plain SetStateRequest.
                                        if (DataSourceReader.Entity == "opportunity" &&
                                            (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Lost")
                                        {
                                            // Lost Opp
                                            stateRequest = new LoseOpportunityRequest
                                            {
                                                RequestName = "LoseOpportunity",
                                                OpportunityClose = new Entity("opportunityclose"),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "opportunity" &&
                                            (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Won")
                                        {
                                            // Won Opp
                                            stateRequest = new WinOpportunityRequest
                                            {
                                                RequestName = "WinOpportunity",
                                                OpportunityClose = new Entity("opportunityclose"),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "quote" &&
                                                 (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Won")
                                        {
                                            // Won Quote, this must be active first
                                            statusPostCreateRequest = new SetStateRequest { State = new OptionSetValue(1), Status = new OptionSetValue(2) };

                                            // The quoteclose entity is empty at this point. It
                                            // receives its link to the new quote after create,
                                            // once the id is known.
                                            stateRequest = new WinQuoteRequest
                                            {
                                                RequestName = "WinQuote",
                                                QuoteClose = new Entity("quoteclose"),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "quote" &&
                                                 (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Closed")
                                        {
                                            // Close Quote, this must be active first
                                            statusPostCreateRequest = new SetStateRequest { State = new OptionSetValue(1), Status = new OptionSetValue(2) };

                                            // Built like the WinQuote case. Together they are the
                                            // only paths that set statusPostCreateRequest, so only
                                            // quotes get an activation step between create and the
                                            // state request.
                                            stateRequest = new CloseQuoteRequest
                                            {
                                                RequestName = "CloseQuote",
                                                QuoteClose = new Entity("quoteclose"),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "incident" &&
                                                 (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Resolved")
                                        {
                                            // Case
                                            stateRequest = new CloseIncidentRequest
                                            {
                                                RequestName = "CloseIncident",
                                                IncidentResolution = new Entity("incidentresolution"),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else if (DataSourceReader.Entity == "salesorder" &&
                                                 (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Fulfilled")
                                        {
                                            // On add, the orderclose entity holds only actualend
                                            // at this point. Its link to the new order is added
                                            // after create.
                                            var orderClose = new Entity("orderclose");
                                            // The close date comes from a mapped datefulfilled
                                            // column if one exists; otherwise it is today's date.
                                            // If the column is mapped but its value is null, the
                                            // null is sent, because GetRelatedValue returns null
                                            // rather than the default.
                                            orderClose.Attributes.Add("actualend", GetRelatedValue(row.SourceRow, "datefulfilled", DateTime.Today));

                                            // As in every special branch, Status starts as the
                                            // DefaultStatus of the chosen state. A status column
                                            // later in the row can replace it.
                                            stateRequest = new FulfillSalesOrderRequest()
                                            {
                                                RequestName = "FulfillSalesOrder",
                                                OrderClose = orderClose,
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                        }
                                        else
                                            stateRequest = new SetStateRequest
                                            {
                                                State = new OptionSetValue(stateValue),
                                                Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                            };
                                    }
                                    else if (columnTypeB == "status")
                                    {
                                        // A status column overrides the Status that the state
                                        // branch took from the option set's DefaultStatus. This
                                        // works only when the state column comes before the status
                                        // column in the row. If status comes first, stateRequest
                                        // is still null and the value goes to a separate update
                                        // instead.
                                        if (stateRequest != null && stateRequest is LoseOpportunityRequest)
                                        {
                                            // Each branch replaces only the Status of the request
                                            // already built, keeping its state and close entity.
                                            // The value comes from the status column's
                                            // AfterColumnValue converted to int, not from the
                                            // option set.
                                            var r = (LoseOpportunityRequest)stateRequest;
                                            r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                        }
                                        else if (stateRequest != null && stateRequest is WinOpportunityRequest)
                                        {
                                            var r = (WinOpportunityRequest)stateRequest;
                                            r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                        }
                                        else if (stateRequest != null && stateRequest is WinQuoteRequest)
                                        {
                                            var r = (WinQuoteRequest)stateRequest;
                                            r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                        }
                                        else if (stateRequest != null && stateRequest is CloseQuoteRequest)
                                        {
                                            var r = (CloseQuoteRequest)stateRequest;
                                            r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                        }
                                        else if (stateRequest != null && stateRequest is SetStateRequest)
                                        {
                                            var r = (SetStateRequest)stateRequest;
                                            r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                        }
                                        else if (stateRequest != null && stateRequest is CloseIncidentRequest)
                                        {
                                            var r = (CloseIncidentRequest)stateRequest;
                                            r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                        }
                                        else if (stateRequest != null && stateRequest is FulfillSalesOrderRequest)
                                        {
                                            var r = (FulfillSalesOrderRequest)stateRequest;
                                            r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                        }
                                        else
                                        {
                                            // Only the last unmatched status column survives,
                                            // because the collection is replaced rather than
                                            // appended to.
                                            statusPostCreateUpdateCollection = new AttributeCollection();
                                            // The status value goes through GetPropertyValue with
                                            // the status attribute's own metadata, so it is
                                            // converted by the "status" case there rather than by
                                            // the option set cache.
                                            statusPostCreateUpdateCollection.Add(columnB, GetPropertyValue(status, columnB, col.AfterColumnValue, GetEntityColumnMetaData(columnB), row.SourceRow));
                                        }
                                    }
                                    else if (columnTypeB == "partylist")
                                    {
                                        // A partylist value must be a string array. Each non-empty
                                        // element is "logicalname|guid", or "addressused|text" for
                                        // an address-only party. For example, "contact|<guid>"
                                        // becomes partyid = EntityReference("contact", guid). Null
                                        // or empty elements are skipped. An array with no usable
                                        // elements sends an empty party array.
                                        if (columnAValue != null && columnAValue.GetType() != typeof(string[]))
                                            throw new ArgumentException("PartyList must be of Data Type string []");

                                        // On add the parties come from the BeforeColumnValue read
                                        // earlier, like other ordinary attributes.
                                        var parties = new List<Entity>();

                                        if (columnAValue != null)
                                        {
                                            // The type check above guarantees this cast succeeds
                                            // whenever the value is non-null.
                                            foreach (var e in (string[])columnAValue)
                                            {
                                                if (!string.IsNullOrEmpty(e))
                                                {
                                                    // Value1 is treated as the party type or the
                                                    // "addressused" marker, and Value2 as the id or
                                                    // address text.
                                                    var entityData = new StringSplit(e,'|');
                                                    var entity = new Entity("activityparty");

                                                    // The comparison lowercases Value1 first, so
                                                    // "AddressUsed|text" and "addressused|text" are
                                                    // treated the same.
                                                    if (entityData.Value1.ToLowerInvariant() == "addressused")
                                                    {
                                                        entity["addressused"] = DataSchemaTypeConverter.ConvertTo<string>(entityData.Value2);
                                                    }
                                                    else
                                                    {
                                                        // Any first part other than addressused is used as
                                                        // the logical name of the referenced record, with
                                                        // the second part converted to its Guid.
                                                        entity.Attributes["partyid"] = new EntityReference(entityData.Value1, DataSchemaTypeConverter.ConvertTo<Guid>(entityData.Value2));
                                                    }

                                                    parties.Add(entity);
                                                }
                                            }
                                        }

                                        // Unlike owner, state and status, a partylist goes
                                        // straight into the create attributes, so parties are set
                                        // in the same request that creates the record.
                                        attributeCollection.Add(columnB, parties.ToArray());
                                    }
                                    else
                                    {
                                        // Every other attribute type is converted by
                                        // GetPropertyValue. A null result, as for virtual columns,
                                        // is still added under its name.
                                        attributeCollection.Add(columnB, GetPropertyValue(status, columnB, columnAValue, GetEntityColumnMetaData(columnB), row.SourceRow));
                                    }
                                }
                            }

                            // The logical name comes from the reader, so every row in the batch
                            // creates a record of the same entity.
                            var target = new Entity
                            {
                                LogicalName = DataSourceReader.Entity
                            };

                            if (primaryKey != null)
                            {
                                // Unboxes the Guid produced by the key conversion. Without a
                                // mapped key column the Id stays unset and the server chooses it.
                                target.Id = (Guid) primaryKey;
                            }

                            // Replaces the entity's attribute collection with the one built for
                            // this row.
                            target.Attributes = attributeCollection;

                            // Create runs first because every later request needs the id it
                            // returns. The opening state, status, owner and close records are all
                            // deferred until the record exists. If the source primary key
                            // converted to a Guid, it is sent as the record id; otherwise the
                            // server assigns one.
                            var entityID = (Execute(_serviceProxy, new CreateRequest { Target = target }, status, DataSourceReader.OnErrorOutputRequestDetails) as CreateResponse).id;

                            // For a quote being won or closed, this SetState with state 1 and
                            // status 2 runs before the WinQuote or CloseQuote request. The quote
                            // is then active before it is won or closed, as the comment where it
                            // is built requires.
                            if (statusPostCreateRequest != null)
                            {
                                // statusPostCreateRequest is only ever a SetStateRequest, built
                                // without a moniker, so it is pointed at the new record here
                                // before it is sent.
                                if (statusPostCreateRequest is SetStateRequest)
                                {
                                    ((SetStateRequest)statusPostCreateRequest).EntityMoniker = new EntityReference(DataSourceReader.Entity, entityID);
                                }

                                // Runs before the state request below, so a quote is activated
                                // before it is won or closed.
                                Execute(_serviceProxy, statusPostCreateRequest, status, DataSourceReader.OnErrorOutputRequestDetails);
                            }

                            // If the SetState Request for a new Opp is anything other than Open we need to update or it fails
                            if (stateRequest != null)
                            {
                                // A plain SetStateRequest built during add has no target yet. It
                                // is pointed at the new record here, while the close-type requests
                                // are linked through their close entity below.
                                if (stateRequest is SetStateRequest)
                                {
                                    ((SetStateRequest)stateRequest).EntityMoniker = new EntityReference(DataSourceReader.Entity, entityID);
                                }

                                // Close-activity requests built during add have no link to the new
                                // record, so the record is attached here. The key used is
                                // DataSourceReader.EntityID, keyed on the new id.
                                if (stateRequest is WinOpportunityRequest)
                                {
                                    ((WinOpportunityRequest)stateRequest).OpportunityClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, entityID));
                                }

                                if (stateRequest is LoseOpportunityRequest)
                                {
                                    ((LoseOpportunityRequest)stateRequest).OpportunityClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, entityID));
                                }

                                if (stateRequest is WinQuoteRequest)
                                {
                                    ((WinQuoteRequest)stateRequest).QuoteClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, entityID));
                                }

                                if (stateRequest is CloseQuoteRequest)
                                {
                                    ((CloseQuoteRequest)stateRequest).QuoteClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, entityID));
                                }

                                if (stateRequest is CloseIncidentRequest)
                                {
                                    ((CloseIncidentRequest)stateRequest).IncidentResolution.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, entityID));
                                }

                                // These are separate if statements rather than an else-if chain.
                                // At most one matches, because stateRequest holds a single request
                                // of one type.
                                if (stateRequest is FulfillSalesOrderRequest)
                                {
                                    ((FulfillSalesOrderRequest)stateRequest).OrderClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, entityID));
                                }

                                // A failure from here on leaves the record already created. The
                                // row then goes to the catch blocks and keeps its sync status.
                                Execute(_serviceProxy, stateRequest, status, DataSourceReader.OnErrorOutputRequestDetails);
                            }

                            // A status column with no preceding special state request is sent as
                            // its own update after create and state changes. It never goes in the
                            // create attributes.
                            if (statusPostCreateUpdateCollection != null)
                            {
                                // Targets the new record by id. The attributes are the single
                                // status value collected during the loop.
                                var updateStatus = new UpdateRequest
                                {
                                    Target = new Entity
                                    {
                                        LogicalName = DataSourceReader.Entity,
                                        Id = entityID,
                                        Attributes = statusPostCreateUpdateCollection
                                    }
                                };

                                Execute(_serviceProxy, updateStatus, status, DataSourceReader.OnErrorOutputRequestDetails);
                            }

                            if (ownerRequest != null)
                            {
                                // Assignment runs last among the add requests, after create, state
                                // and status changes, and uses the id that create returned.
                                ownerRequest.Target = new EntityReference(DataSourceReader.Entity, entityID);
                                Execute(_serviceProxy, ownerRequest, status, DataSourceReader.OnErrorOutputRequestDetails);
                            }

                            // This repeats the row.Sync check above. Automation and
                            // ClearSyncStatus still see the row only after all requests for it
                            // succeeded, because any throw skips to the catch blocks.
                            if (row.Sync)
                            {
                                // This hook and the cleared sync status are reached only after
                                // every request for the row returned without throwing.
                                Automation?.AfterAddItem(this, row, entityID);
                                // The original item, not the invariant wrapper, is passed so the
                                // caller's list entry is the one cleared.
                                ClearSyncStatus(item);
                            }
                        }
                    }
                    catch (ApplicationException ex)
                    {
                        // No record id is passed to the error hook on add, even when the create
                        // step already succeeded before a later request failed.
                        Automation?.ErrorItem(this, row, null, ex);

                        // The message is logged only when the run continues. With FailOnError set,
                        // the exception is rethrown unlogged here, and the finally block still
                        // reports progress before it leaves the method.
                        if (!status.FailOnError)
                            status.LogMessage(ex.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    catch (System.ServiceModel.FaultException crmFaultException)
                    {
                        Automation?.ErrorItem(this, row, null, crmFaultException);

                        if (!status.FailOnError)
                            status.LogMessage(crmFaultException.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        // Pre-increment makes progress 1-based. For three items the calls are
                        // Progress(3,1), Progress(3,2) and Progress(3,3), including rows that
                        // failed or were skipped.
                        status.Progress(items.Count, ++i);
                    }
                }
            }
        }

        /// <summary>
        /// Updates existing records by the target identifier. It builds one attribute update plus
        /// optional state, status, owner, business unit and parent user requests, and sends them in
        /// a fixed order after the loop over columns.
        /// </summary>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // As on add, an empty or null list sends nothing and reports no progress.
            if (items != null && items.Count > 0)
            {
                var i = 0;
                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    var row = new DataCompareItemInvariant(item);

                    // The target identifier is read before the try block, so a failure converting
                    // it to a Guid escapes without the per-row logging or the FailOnError check.
                    var pk = row.GetTargetIdentifier<Guid>();

                    try
                    {
                        // Unlike add, the hook receives the record id, because the row already
                        // identifies an existing record.
                        Automation?.BeforeUpdateItem(this, row, pk);

                        if (row.Sync)
                        {
                            // Holds plain attribute changes for one UpdateRequest. Unlike add, a
                            // row here can also build business unit and parent user requests,
                            // which apply only to systemuser.
                            var attributeCollection = new AttributeCollection();
                            AssignRequest ownerRequest = null;
                            OrganizationRequest stateRequest = null;
                            AttributeCollection statusPostCreateUpdateCollection = null;
                            SetBusinessSystemUserRequest businessRequest = null;
                            SetParentSystemUserRequest parentRequest = null;

                            // Update reads row.Row and uses AfterColumnValue throughout. Null
                            // values are not skipped as on add; they are passed on to the
                            // converters and requests.
                            foreach (var col in row.Row)
                            {
                                if (!Mapping.ColumnMapsToDestination(col))
                                    continue;

                                // Each mapped destination name is checked against the key and the
                                // import-only names, and then against the metadata.
                                var columnB = Mapping.MapColumnToDestination(col);

                                // The key and the import-only columns importsequencenumber and
                                // overriddencreatedon are never sent on update.
                                if (columnB.Equals(_primaryKey) || columnB.Equals("importsequencenumber") || columnB.Equals("overriddencreatedon"))
                                    continue;

                                // The metadata lookup runs before the systemuser checks, so
                                // parentsystemuserid and businessunitid must still exist in
                                // EntityMetaData or the row throws.
                                var columnTypeB = GetEntityColumnMetaData(columnB).AttributeType.Value.ToString().ToLower();

                                // For systemuser, the parent and business unit cannot go through a
                                // normal update. They are sent as dedicated requests after all
                                // other changes.
                                if (DataSourceReader.Entity == "systemuser" && columnB.Equals("parentsystemuserid"))
                                {
                                    // A null parent is rejected outright rather than skipped,
                                    // because once a parent is set it cannot be cleared.
                                    if (col.AfterColumnValue == null) throw new ArgumentException("'parentsystemuserid' cannot be set to null once it has a value.");

                                    // The request carries the user id from the row's target
                                    // identifier and the new parent converted to a Guid.
                                    // KeepChildUsers is fixed to true.
                                    parentRequest = new SetParentSystemUserRequest
                                    {
                                        UserId = pk,
                                        ParentId = DataSchemaTypeConverter.ConvertTo<Guid>(col.AfterColumnValue),
                                        KeepChildUsers = true
                                    };
                                }
                                else if (DataSourceReader.Entity == "systemuser" && columnB.Equals("businessunitid"))
                                {
                                    // ReassignPrincipal is the user themself, so records the user
                                    // owns stay with that user when the business unit moves.
                                    businessRequest = new SetBusinessSystemUserRequest
                                    {
                                        BusinessId = DataSchemaTypeConverter.ConvertTo<Guid>(col.AfterColumnValue),
                                        UserId = pk,
                                        ReassignPrincipal = new EntityReference("systemuser", pk)
                                    };
                                }
                                else if (columnTypeB == "owner")
                                {
                                    // A null owner value builds no assignment. The target record
                                    // is known, so Target is set right away rather than after the
                                    // loop.
                                    if (col.AfterColumnValue != null)
                                    {
                                        ownerRequest = new AssignRequest
                                        {
                                            Assignee = new EntityReference
                                            {
                                                LogicalName = DataSchemaTypeConverter.ConvertTo<string>(GetRelatedValue(row.Row, "owneridtype", "systemuser")),
                                                Id = DataSchemaTypeConverter.ConvertTo<Guid>(col.AfterColumnValue)
                                            },
                                            Target = new EntityReference
                                            {
                                                LogicalName = DataSourceReader.Entity,
                                                Id = pk
                                            }
                                        };
                                    }
                                }
                                else if (columnTypeB == "state")
                                {
                                    // Shares the cache filled during add, so a state column
                                    // already seen there needs no second metadata call.
                                    if (!pickListItems.ContainsKey(columnB))
                                    {
                                        pickListItems.Add(columnB, MSCrmSchemaHelper.GetOptionSetValuesAll(_serviceProxy, DataSourceReader.Entity, columnB));
                                    }

                                    // As on add, this value is both the option set key and, in the
                                    // fallback branch, the State sent with SetState.
                                    var stateValue = DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue);

                                    if (DataSourceReader.Entity == "opportunity" &&
                                        (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Lost")
                                    {
                                        // On update each close entity is linked to the existing
                                        // record as it is built. The attribute name used for the
                                        // link comes from the reader.
                                        var opportunityClose = new Entity("opportunityclose");
                                        opportunityClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, pk));

                                        stateRequest = new LoseOpportunityRequest
                                        {
                                            RequestName = "LoseOpportunity",
                                            OpportunityClose = opportunityClose,
                                            Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                        };
                                    }
                                    else if (DataSourceReader.Entity == "opportunity" &&
                                        (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Won")
                                    {
                                        var opportunityClose = new Entity("opportunityclose");
                                        opportunityClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, pk));

                                        stateRequest = new WinOpportunityRequest
                                        {
                                            RequestName = "WinOpportunity",
                                            OpportunityClose = opportunityClose,
                                            Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                        };
                                    }
                                    else if (DataSourceReader.Entity == "quote" &&
                                             (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Won")
                                    {
                                        // The quote branches here send no activating SetState
                                        // first. Only add builds that extra step.
                                        var quoteClose = new Entity("quoteclose");
                                        quoteClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, pk));

                                        stateRequest = new WinQuoteRequest
                                        {
                                            RequestName = "WinQuote",
                                            QuoteClose = quoteClose,
                                            Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                        };
                                    }
                                    else if (DataSourceReader.Entity == "quote" &&
                                             (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Closed")
                                    {
                                        // Built like the WinQuote branch, with its own quoteclose
                                        // linked to the existing quote.
                                        var quoteClose = new Entity("quoteclose");
                                        quoteClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, pk));

                                        stateRequest = new CloseQuoteRequest
                                        {
                                            RequestName = "CloseQuote",
                                            QuoteClose = quoteClose,
                                            Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                        };
                                    }
                                    else if (DataSourceReader.Entity == "incident" &&
                                             (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Resolved")
                                    {
                                        // Unlike on add, the incident resolution gets its record
                                        // link immediately, because the id is already known here.
                                        stateRequest = new CloseIncidentRequest
                                        {
                                            RequestName = "CloseIncident",
                                            IncidentResolution = new Entity("incidentresolution"),
                                            Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                        };

                                        ((CloseIncidentRequest)stateRequest).IncidentResolution.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, pk));
                                    }
                                    else if (DataSourceReader.Entity == "salesorder" &&
                                             (string)GetPickListItem(columnB, stateValue, "InvariantName") == "Fulfilled")
                                    {
                                        // The orderclose carries both the link and actualend. As
                                        // on add, a mapped but null datefulfilled sends a null
                                        // actualend, and an unmapped one falls back to today's
                                        // date.
                                        var orderClose = new Entity("orderclose");
                                        orderClose.Attributes.Add(DataSourceReader.EntityID, new EntityReference(DataSourceReader.Entity, pk));
                                        orderClose.Attributes.Add("actualend", GetRelatedValue(row.Row, "datefulfilled", DateTime.Today));

                                        stateRequest = new FulfillSalesOrderRequest()
                                        {
                                            RequestName = "FulfillSalesOrder",
                                            OrderClose = orderClose,
                                            Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                        };
                                    }
                                    else
                                        stateRequest = new SetStateRequest
                                        {
                                            EntityMoniker = new EntityReference(DataSourceReader.Entity, pk),
                                            State = new OptionSetValue(stateValue),
                                            Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(GetPickListItem(columnB, stateValue)))
                                        };
                                }
                                else if (columnTypeB == "status")
                                {
                                    // Same override rules as on add: the status column only
                                    // changes a request built by an earlier state column in the
                                    // same row.
                                    if (stateRequest != null && stateRequest is LoseOpportunityRequest)
                                    {
                                        var r = (LoseOpportunityRequest)stateRequest;
                                        r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                    }
                                    else if (stateRequest != null && stateRequest is WinOpportunityRequest)
                                    {
                                        var r = (WinOpportunityRequest)stateRequest;
                                        r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                    }
                                    else if (stateRequest != null && stateRequest is WinQuoteRequest)
                                    {
                                        var r = (WinQuoteRequest)stateRequest;
                                        r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                    }
                                    else if (stateRequest != null && stateRequest is CloseQuoteRequest)
                                    {
                                        var r = (CloseQuoteRequest)stateRequest;
                                        r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                    }
                                    else if (stateRequest != null && stateRequest is SetStateRequest)
                                    {
                                        var r = (SetStateRequest)stateRequest;
                                        r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                    }
                                    else if (stateRequest != null && stateRequest is CloseIncidentRequest)
                                    {
                                        var r = (CloseIncidentRequest)stateRequest;
                                        r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                    }
                                    else if (stateRequest != null && stateRequest is FulfillSalesOrderRequest)
                                    {
                                        var r = (FulfillSalesOrderRequest)stateRequest;
                                        r.Status = new OptionSetValue(DataSchemaTypeConverter.ConvertTo<int>(col.AfterColumnValue));
                                    }
                                    else
                                    {
                                        // A new collection replaces any earlier one, so with two
                                        // unmatched status columns only the last is sent.
                                        statusPostCreateUpdateCollection = new AttributeCollection();
                                        statusPostCreateUpdateCollection.Add(columnB, GetPropertyValue(status, columnB, col.AfterColumnValue, GetEntityColumnMetaData(columnB), row.Row));
                                    }
                                }
                                else if (columnTypeB == "partylist")
                                {
                                    // The update path tests AfterColumnValue, so a null value
                                    // skips the type check and produces an empty party array that
                                    // is still sent for the attribute.
                                    if (col.AfterColumnValue != null && col.AfterColumnValue.GetType() != typeof(string[]))
                                        throw new ArgumentException("PartyList must be of Data Type string []");

                                    var parties = new List<Entity>();

                                    if (col.AfterColumnValue != null)
                                    {
                                        // Each element is split as on add. Empty strings are
                                        // skipped, and each remaining element becomes one
                                        // activityparty entity.
                                        foreach (var e in (string[])col.AfterColumnValue)
                                        {
                                            if (!string.IsNullOrEmpty(e))
                                            {
                                                var entityData = new StringSplit(e, '|');
                                                var entity = new Entity("activityparty");

                                                if (entityData.Value1.ToLowerInvariant() == "addressused")
                                                {
                                                    entity["addressused"] = DataSchemaTypeConverter.ConvertTo<string>(entityData.Value2);
                                                }
                                                else
                                                {
                                                    entity.Attributes["partyid"] = new EntityReference(entityData.Value1, DataSchemaTypeConverter.ConvertTo<Guid>(entityData.Value2));
                                                }

                                                parties.Add(entity);
                                            }
                                        }
                                    }

                                    // The party array is part of the plain attribute update sent
                                    // first below.
                                    attributeCollection.Add(columnB, parties.ToArray());
                                }
                                else
                                {
                                    // Null values reach GetPropertyValue here, and its result is
                                    // added to the update whatever it is.
                                    attributeCollection.Add(columnB, GetPropertyValue(status, columnB, col.AfterColumnValue, GetEntityColumnMetaData(columnB), row.Row));
                                }
                            }

                            // An update is sent only when at least one plain attribute changed. A
                            // row carrying only state, owner or hierarchy changes skips it.
                            if (attributeCollection.Count > 0)
                            {
                                // The record is addressed by the target identifier of the row,
                                // with only the changed attributes in the collection.
                                var updateDetails = new UpdateRequest
                                {
                                    Target = new Entity
                                    {
                                        LogicalName = DataSourceReader.Entity,
                                        Id = pk,
                                        Attributes = attributeCollection
                                    }
                                };

                                Execute(_serviceProxy, updateDetails, status, DataSourceReader.OnErrorOutputRequestDetails);
                            }

                            // Update order: plain attributes, then the state or close request,
                            // then the status update, then owner, business unit and parent user.
                            // The business unit goes before the parent change.
                            if (stateRequest != null)
                            {
                                // The state or close request already carries its target, set when
                                // it was built, so it is sent unchanged.
                                Execute(_serviceProxy, stateRequest, status, DataSourceReader.OnErrorOutputRequestDetails);
                            }

                            if (statusPostCreateUpdateCollection != null)
                            {
                                // A separate update for a status value that had no state request
                                // to attach to, sent after the state change.
                                var updateDetails = new UpdateRequest
                                {
                                    Target = new Entity
                                    {
                                        LogicalName = DataSourceReader.Entity,
                                        Id = pk,
                                        Attributes = statusPostCreateUpdateCollection
                                    }
                                };

                                Execute(_serviceProxy, updateDetails, status, DataSourceReader.OnErrorOutputRequestDetails);
                            }

                            if (ownerRequest != null)
                            {
                                // Owner assignment follows the attribute, state and status
                                // changes.
                                Execute(_serviceProxy, ownerRequest, status, DataSourceReader.OnErrorOutputRequestDetails);
                            }

                            if (businessRequest != null)
                            {
                                // For systemuser rows, the business unit move comes before the
                                // parent change below.
                                Execute(_serviceProxy, businessRequest, status, DataSourceReader.OnErrorOutputRequestDetails);
                            }

                            if (parentRequest != null)
                            {
                                // The parent change is the last request for the row. If any
                                // earlier request throws, it is never sent.
                                Execute(_serviceProxy, parentRequest, status, DataSourceReader.OnErrorOutputRequestDetails);
                            }

                            // The AfterUpdateItem hook and the cleared sync status are reached
                            // only when every request for the row returned.
                            if (row.Sync)
                            {
                                Automation?.AfterUpdateItem(this, row, pk);
                                ClearSyncStatus(item);
                            }
                        }
                    }
                    catch (ApplicationException ex)
                    {
                        // Unlike add, the error hook receives the record id.
                        Automation?.ErrorItem(this, row, pk, ex);

                        // Same logging rule as add: log and continue, or rethrow unlogged once
                        // FailOnError is set.
                        if (!status.FailOnError)
                            status.LogMessage(ex.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    catch (System.ServiceModel.FaultException crmFaultException)
                    {
                        Automation?.ErrorItem(this, row, pk, crmFaultException);

                        if (!status.FailOnError)
                            status.LogMessage(crmFaultException.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        // Counts every handled row, as in add.
                        status.Progress(items.Count, ++i);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes each synchronised row by its target identifier. Error handling, FailOnError and
        /// progress reporting follow the same pattern as add and update.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // An empty or null list sends nothing.
            if (items != null && items.Count > 0)
            {
                var i = 0;
                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    var row = new DataCompareItemInvariant(item);

                    // As in update, the identifier is converted before the try block, so a failed
                    // conversion bypasses the per-row error handling.
                    var pk = row.GetTargetIdentifier<Guid>();

                    try
                    {
                        // The hook runs before the Sync check, so it sees rows that are then
                        // skipped.
                        Automation?.BeforeDeleteItem(this, row, pk);

                        if (row.Sync)
                        {
                            // Only the entity name and id are sent; no column values are read for
                            // a delete.
                            var delete = new DeleteRequest {Target = new EntityReference {LogicalName = DataSourceReader.Entity, Id = pk}};

                            Execute(_serviceProxy, delete, status, DataSourceReader.OnErrorOutputRequestDetails);

                            // Reached only when the delete request returned without throwing.
                            Automation?.AfterDeleteItem(this, row, pk);

                            // Clears the sync status on the original item after a successful
                            // delete.
                            ClearSyncStatus(item);
                        }
                    }
                    catch (ApplicationException ex)
                    {
                        // Failures log and continue, or rethrow when FailOnError is set, as in the
                        // other two phases.
                        Automation?.ErrorItem(this, row, pk, ex);

                        if (!status.FailOnError)
                            status.LogMessage(ex.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    catch (System.ServiceModel.FaultException crmFaultException)
                    {
                        Automation?.ErrorItem(this, row, pk, crmFaultException);

                        if (!status.FailOnError)
                            status.LogMessage(crmFaultException.Message);

                        if (status.FailOnError)
                            throw;
                    }
                    finally
                    {
                        // Progress advances for every row, deleted, skipped or failed.
                        status.Progress(items.Count, ++i);
                    }
                }
            }
        }

        /// <summary>
        /// Runs add, update and delete in that order on one proxy, and disposes the proxy
        /// afterwards even when a step throws. It does nothing when the reader is not an
        /// MSCrmDataSourceReader. Entity metadata and the primary key name are loaded once here.
        /// Every later column lookup depends on them.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // The as-cast yields null for any other reader type, and the whole method then does
            // nothing beyond setting UniqueKeys.
            DataSourceReader = reader as MSCrmDataSourceReader;
            // Assigned before the reader check, so it is set even when nothing else runs.
            UniqueKeys = SchemaMap.GetUniqueColumns();

            if (DataSourceReader != null)
            {
                try
                {
                    // The proxy is obtained inside the try, so the finally block disposes it even
                    // when the metadata loading below throws.
                    _serviceProxy = DataSourceReader.Connection.GetProxy();

                    // Also fills _primaryKey through the out parameter. AddItems and UpdateItems
                    // compare every mapped column name against it.
                    EntityMetaData = MSCrmSchemaHelper.GetEntitySchema(DataSourceReader.Connection, DataSourceReader.Entity, out _primaryKey);
                    // Built from the metadata just loaded, so it always describes the same entity.
                    EntityLookupData = MSCrmSchemaHelper.GetLookupColumnsFromSchema(EntityMetaData);

                    // The mapping is rebuilt for each run from the writer's current SchemaMap and
                    // DataCompare.
                    Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                    // ContinueProcessing is checked again before each phase, so a cancellation
                    // during add also skips update and delete.
                    if (addItems != null)
                    {
                        // Each phase also checks ContinueProcessing row by row, so a stop request
                        // can end a phase part way through.
                        if (status.ContinueProcessing)
                            AddItems(addItems, status);
                    }

                    if (updateItems != null)
                    {
                        if (status.ContinueProcessing)
                            UpdateItems(updateItems, status);
                    }

                    if (deleteItems != null)
                    {
                        // Delete runs last, after add and update.
                        if (status.ContinueProcessing)
                            DeleteItems(deleteItems, status);
                    }
                }
                finally
                {
                    // The null check matters when GetProxy throws on a first run, because the
                    // field is then still unset.
                    if (_serviceProxy != null)
                        _serviceProxy.Dispose();
                }
            }
        }

        /// <summary>
        /// With no key given, this returns the DefaultStatus entry for the state value. That entry
        /// is the status code sent with the state change.
        /// </summary>
        private object GetPickListItem(string columnB, int stateValue)
        {
            // Used for the Status of every state and close request, so each starts with the option
            // set's default status for the chosen state.
            return GetPickListItem(columnB, stateValue, "DefaultStatus");
        }

        /// <summary>
        /// Unknown columns, state values and keys raise an ArgumentException. That is not an
        /// ApplicationException, so it passes the per-row catch blocks and ends the whole run.
        /// </summary>
        private object GetPickListItem(string columnB, int stateValue, string value)
        {
            // All three checks run before the value is read, so a missing level raises the
            // descriptive ArgumentException instead of a KeyNotFoundException.
            if (!pickListItems.ContainsKey(columnB))
            {
                throw new ArgumentException($"Pick-list for: {columnB} not found.");
            }

            // The state value comes from the row's data, so a state not in the option set fails
            // here.
            if (!pickListItems[columnB].ContainsKey(stateValue))
            {
                throw new ArgumentException($"Pick-list Item for: {columnB}={stateValue} not found.");
            }

            // The third key is a property name, "InvariantName" or "DefaultStatus" in this class.
            if (!pickListItems[columnB][stateValue].ContainsKey(value))
            {
                throw new ArgumentException($"Pick-list Item for: {columnB}={stateValue}/{value} not found.");
            }

            // Returns the raw object. Callers cast it to string or convert it to int.
            return pickListItems[columnB][stateValue][value];
        }

        /// <summary>
        /// Returns the AfterColumnValue of the first column whose mapped destination name matches,
        /// ignoring case, or the default when no column maps to it.
        /// </summary>
        private object GetRelatedValue(List<DataCompareColumnItem> row, string name, object defaultValue)
        {
            // Scans the columns in row order, so with two columns mapping to the same name the
            // first one wins.
            foreach (var col in row)
            {
                // Each column is mapped again here. Columns whose mapped name is null or empty are
                // passed over.
                var colm = Mapping.MapColumnToDestination(col);

                if (!string.IsNullOrEmpty(colm) && colm.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the value even when it is null, so a present column always replaces
                    // the default.
                    return col.AfterColumnValue;
                }
            }

            // Reached only when no column maps to the name, for example an unmapped owneridtype on
            // an owner column, which yields "systemuser".
            return defaultValue;
        }

        /// <summary>
        /// An unmapped destination column throws ArgumentException. As with the pick-list lookups,
        /// that propagates out of the row loop.
        /// </summary>
        private AttributeMetadata GetEntityColumnMetaData(string columnB)
        {
            // The key lookup follows the dictionary as GetEntitySchema built it; no case folding
            // happens here.
            if (EntityMetaData.ContainsKey(columnB))
            {
                return EntityMetaData[columnB];
            }

            // The message names both the column and the entity, which helps trace a mapping that
            // points at an attribute the entity lacks.
            throw new ArgumentException(string.Format("Column: {0} not found on Entity: {1}.", columnB, DataSourceReader.Entity));
        }

        /// <summary>
        /// Converts a source value into the SDK type expected by the attribute type. Virtual and
        /// unknown types return null, which is still added to the attribute collection.
        /// </summary>
        private object GetPropertyValue(IDataSynchronizationStatus status, string columnB, object sourceValue, AttributeMetadata dataType, List<DataCompareColumnItem> row)
        {
            // The transformer yields a lowercase type name that selects a CrmType converter below.
            // The switch matches these names exactly.
            var type = MSCrmSchemaTransformer.AttributeTypeName(dataType);

            switch (type)
            {
                case "uniqueidentifier":
                    return CrmType.GuidProperty(sourceValue);
                case "primarykey":
                    return CrmType.KeyProperty(sourceValue);
                // The integer case depends on EntityLookupData to tell a lookup-linked integer
                // from an ordinary one.
                case "integer":
                    // An integer attribute that is tied to a lookup column is sent as a string.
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
                    // Dates are converted using the reader's DateTimeHandling setting, so the same
                    // value can be written differently depending on the reader's configuration.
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
                    // The as-cast returns null when the metadata is not lookup metadata. The
                    // method then goes straight to using the column name as the entity type.
                    var lookupMeta = dataType as LookupAttributeMetadata;

                    if (lookupMeta != null)
                    {
                        // A lookup with exactly one target uses that target. Otherwise a related
                        // type column in the row decides, for example a customer type column
                        // beside a customer id. Failing that, the first listed target is used. As
                        // a last resort, the column name itself is used as the entity type.
                        if (lookupMeta.Targets != null && lookupMeta.Targets.Length == 1)
                        {
                            // With a single target there is no ambiguity, so the related type
                            // column is not consulted.
                            return CrmType.LookupProperty(lookupMeta.Targets[0], sourceValue);
                        }

                        // Every column in the row is mapped and tested against this column's name.
                        // The first related one supplies the entity type from its
                        // AfterColumnValue.
                        foreach (var col in row)
                        {
                            var colM = Mapping.MapColumnToDestination(col);

                            // The null check skips columns that map to no destination before the
                            // relation test.
                            if (colM != null && MSCrmSchemaHelper.IsRelatedToColumn(colM, columnB))
                            {
                                return CrmType.LookupProperty(DataSchemaTypeConverter.ConvertTo<string>(col.AfterColumnValue), sourceValue);
                            }
                        }

                        // The loop returns on its first element, so this picks the first listed
                        // target. An empty target list falls through to the column name.
                        foreach (var tar in lookupMeta.Targets)
                        {
                            return CrmType.LookupProperty(tar, sourceValue);
                        }
                    }

                    // Used when the metadata is not lookup metadata, or when no target or related
                    // type column was found.
                    return CrmType.LookupProperty(columnB, sourceValue);

                case "status":
                    return CrmType.StatusProperty(sourceValue);

                case "entityname":
                    return CrmType.EntityNameProperty(sourceValue);

                case "image":
                    return CrmType.EntityImageProperty(sourceValue);

                case "virtual":
                    // Each virtual column is reported once per writer instance. The dictionary
                    // ignores case.
                    if (!VirtualColumnLog.ContainsKey(columnB))
                    {
                        // Reported through status.Message, and only on the first sighting of each
                        // name.
                        status.Message($"Ignoring virtual column [{columnB}].");

                        // TryAdd is used on the concurrent dictionary; a name that is already
                        // present leaves the entry unchanged.
                        VirtualColumnLog.TryAdd(columnB, columnB);
                    }

                    // The null is still added to the attribute collection by the caller, so the
                    // virtual column appears in the request with no value.
                    return null;
                default:
                    // Unlike virtual columns, unknown types are logged every time they are seen,
                    // then return null.
                    status.LogMessage($"Unknown CRM Data Type [{dataType}] [{columnB}]");
                    break;
            }

            return null;
        }

        /// <summary>
        /// Remembers which virtual columns were already reported, ignoring case, for the life of
        /// the writer.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> VirtualColumnLog = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Retries run inside MsCrmRetry. When the final attempt fails, the request is written to
        /// status and the original exception is rethrown unchanged, so the per-row catch blocks
        /// still see it.
        /// </summary>
        private static OrganizationResponse Execute(MsCrmProxy proxy, OrganizationRequest request, IDataSynchronizationStatus status, bool messageTrace)
        {
            try
            {
                // Returns the SDK response. AddItems casts the create response to read the new
                // record id.
                return MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, request);
            }
            catch (Exception)
            {
                // Catches every exception type so the failed request is always written to status,
                // whatever the failure was.
                LogRequestMessage(request, status, messageTrace);
                // The bare throw keeps the original exception and stack trace, so
                // ApplicationException and FaultException still reach the per-row handlers.
                throw;
            }
        }
        /// <summary>
        /// The type checks are needed because overload resolution happens at compile time. The
        /// request is typed as OrganizationRequest here, so without them the general overload would
        /// always be chosen.
        /// </summary>
        private static void LogRequestMessage(OrganizationRequest request, IDataSynchronizationStatus status, bool messageTrace)
        {
            if (request is CreateRequest)
            {
                status.Message(FormatRequestMessage(request as CreateRequest, messageTrace));
            }
            else if (request is UpdateRequest)
            {
                status.Message(FormatRequestMessage(request as UpdateRequest, messageTrace));
            }
            else if (request is DeleteRequest)
            {
                status.Message(FormatRequestMessage(request as DeleteRequest, messageTrace));
            }
            else
            {
                // Any other request type, such as SetState, Assign or a close request, uses the
                // general format.
                if (request != null)
                {
                    // A null request logs nothing.
                    status.Message(FormatRequestMessage(request, messageTrace));
                }
            }
        }

        private static string FormatRequestMessage(UpdateRequest request, bool messageTrace)
        {
            var sb = new StringBuilder();

            if (request != null)
            {
                // The header always names the entity and id. For example an account update logs
                // "UPDATE:account(<id>)" followed by a line break.
                sb.AppendFormat("UPDATE:{0}({1}){2}", request.Target.LogicalName, request.Target.Id, Environment.NewLine);

                // Attribute values are listed only when messageTrace is on. Otherwise only the
                // operation, entity and id are logged.
                if (messageTrace && request.Target.Attributes != null && request.Target.Attributes.Any())
                {
                    sb.AppendLine("SET");

                    foreach (var attribute in request.Target.Attributes)
                    {
                        sb.AppendFormat("\t{0}={1}{2}", attribute.Key, FormatRequestMessageValue(attribute.Value), Environment.NewLine);
                    }
                }
            }

            return sb.ToString();
        }

        private static string FormatRequestMessage(CreateRequest request, bool messageTrace)
        {
            var sb = new StringBuilder();

            if (request != null)
            {
                // On create the id shown is the one set before the request was sent. When no key
                // column was mapped, it is not one the server assigned.
                sb.AppendFormat("CREATE:{0}({1}){2}", request.Target.LogicalName, request.Target.Id, Environment.NewLine);

                if (messageTrace && request.Target.Attributes != null && request.Target.Attributes.Any())
                {
                    // The SET block appears only with tracing on and at least one attribute
                    // present.
                    sb.AppendLine("SET");

                    foreach (var attribute in request.Target.Attributes)
                    {
                        sb.AppendFormat("\t{0}={1}{2}", attribute.Key, FormatRequestMessageValue(attribute.Value), Environment.NewLine);
                    }
                }
            }

            return sb.ToString();
        }

        private static string FormatRequestMessage(DeleteRequest request, bool messageTrace)
        {
            var sb = new StringBuilder();

            if (request != null)
            {
                // A delete carries no attributes, so only the entity and id are logged.
                sb.AppendFormat("DELETE:{0}({1}){2}", request.Target.LogicalName, request.Target.Id, Environment.NewLine);
            }

            return sb.ToString();
        }

        private static string FormatRequestMessage(OrganizationRequest request, bool messageTrace)
        {
            var sb = new StringBuilder();

            if (request != null)
            {
                // The header shows the request name, for example "WinQuote" for the requests built
                // above.
                sb.AppendFormat("REQUEST:{0}{1}", request.RequestName, Environment.NewLine);

                if (messageTrace && request.Parameters != null && request.Parameters.Any())
                {
                    sb.AppendLine("SET");

                    foreach (var attribute in request.Parameters)
                    {
                        // Entity parameters, such as close activities, are flattened as
                        // parameter.attribute so their record links show up in the log.
                        if (attribute.Value is Entity)
                        {
                            // For example, a WinQuote failure with tracing on lists
                            // "\tQuoteClose.<link name>=quote(<id>)" for the link added before
                            // sending.
                            foreach (var entityAttribute in ((Entity)attribute.Value).Attributes)
                            {
                                sb.AppendFormat("\t{0}.{1}={2}{3}", attribute.Key, entityAttribute.Key, FormatRequestMessageValue(entityAttribute.Value), Environment.NewLine);
                            }
                        }
                        else
                        {
                            // Non-entity parameters, such as OptionSetValue or EntityReference, go
                            // through the same value formatter as attributes.
                            sb.AppendFormat("\t{0}={1}{2}", attribute.Key, FormatRequestMessageValue(attribute.Value), Environment.NewLine);
                        }
                    }
                }
            }

            return sb.ToString();
        }

        private static string FormatRequestMessageValue(object value)
        {
            // Null values print as "(null)" instead of an empty string, so they show up clearly in
            // the trace.
            if (value == null)
                return "(null)";

            // Entities and references print as logicalname(id) rather than their full contents.
            if (value is Entity)
                return string.Format("{0}({1})", (value as Entity).LogicalName, (value as Entity).Id);

            // Party arrays from partylist columns are joined with ", " into one line.
            if (value is Entity[])
            {
                var sb = new StringBuilder();
                var separatorNeeded = false;

                foreach (var entity in (Entity[])value)
                {
                    // The separator goes before every entity except the first, so the joined text
                    // has no trailing comma.
                    if (separatorNeeded)
                    {
                        sb.Append(", ");
                    }

                    // Activity parties print their party reference, or else their address. A party
                    // with neither prints nothing but still gets a separator.
                    if (entity.LogicalName.Equals("activityparty"))
                    {
                        // A partyid holding something other than an EntityReference prints nothing
                        // for that party.
                        if (entity.Attributes.ContainsKey("partyid"))
                        {
                            var reference = entity.Attributes["partyid"] as EntityReference;

                            if (reference != null)
                            {
                                sb.AppendFormat("{0}({1})", reference.LogicalName, reference.Id);
                            }
                        }
                        else if (entity.Attributes.ContainsKey("addressused"))
                        {
                            sb.Append(entity.Attributes["addressused"]);
                        }
                    }
                    else
                    {
                        // Entities other than activityparty print as logicalname(id).
                        sb.AppendFormat("{0}({1})", entity.LogicalName, entity.Id);
                    }

                    separatorNeeded = true;
                }

                return sb.ToString();
            }

            if (value is EntityReference)
                return string.Format("{0}({1})", (value as EntityReference).LogicalName, (value as EntityReference).Id);

            // Option sets print only their integer value, for example "optionset(3)".
            if (value is OptionSetValue)
                return string.Format("optionset({0})", (value as OptionSetValue).Value);

            // Money prints only its decimal amount, with no currency.
            if (value is Money)
                return string.Format("{0}", (value as Money).Value);

            // The "o" round-trip format keeps the full precision and the DateTimeKind information
            // of the date.
            if (value is DateTime)
                return string.Format("{0}", ((DateTime)value).ToString("o"));

            // Any other value falls back to ToString before the length check.
            var val = value.ToString();

            // Long values are cut at 100 characters. For example, a 250-character memo logs its
            // first 100 characters plus the truncation marker.
            if (val.Length > 100)
                return val.Substring(0, 100) + " ... (value truncated)";

            return val;
        }
    }
}
