using System;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// One record a batch writer sends: its attributes, and the state, status and assign requests
    /// that must follow its create once the new id is known (the Configure… methods fill the id in).
    /// </summary>
    public class MsCrmDataItemContainer
    {
        private readonly string _entityName;
        private readonly string _entityIdAttribute;

        public MsCrmDataItemContainer(string entityName, string entityIdAttribute)
        {
            _entityName = entityName;
            _entityIdAttribute = entityIdAttribute;
        }

        public Guid EntityID { get; set; }

        public AttributeCollection Properties { get; } = new AttributeCollection();

        public OrganizationRequest SetBeforeStateRequest { get; set; }

        public OrganizationRequest SetStateRequest { get; set; }

        public AttributeCollection SetStatusRequestProperties { get; set; }

        public OrganizationRequest AssignUpdateRequest { get; set; }

        /// <summary>
        /// The update that writes the status columns after the create; null when there are none.
        /// </summary>
        public UpdateRequest SetStatusRequest { get; private set; }

        private EntityReference Moniker => new EntityReference(_entityName, EntityID);

        public CreateRequest GetCreateRequest()
        {
            var entity = new Entity(_entityName) { Attributes = Properties };

            if (EntityID != Guid.Empty)
                entity.Id = EntityID;

            if (SetStatusRequestProperties != null)
                SetStatusRequest = new UpdateRequest { Target = new Entity(_entityName) { Attributes = SetStatusRequestProperties } };

            return new CreateRequest { Target = entity };
        }

        public DeleteRequest GetDeleteRequest()
        {
            return new DeleteRequest { Target = Moniker };
        }

        public void ConfigureSetBeforeStateRequest()
        {
            if (SetBeforeStateRequest is SetStateRequest setState)
                setState.EntityMoniker = Moniker;
        }

        /// <summary>
        /// Points the state request at the record: a plain state change by its moniker, a close or
        /// win request through the id column of its close activity.
        /// </summary>
        public void ConfigureSetStateRequest()
        {
            switch (SetStateRequest)
            {
                case SetStateRequest r:
                    r.EntityMoniker = Moniker;
                    break;
                case WinOpportunityRequest r:
                    r.OpportunityClose.Attributes[_entityIdAttribute] = Moniker;
                    break;
                case LoseOpportunityRequest r:
                    r.OpportunityClose.Attributes[_entityIdAttribute] = Moniker;
                    break;
                case WinQuoteRequest r:
                    r.QuoteClose.Attributes[_entityIdAttribute] = Moniker;
                    break;
                case CloseQuoteRequest r:
                    r.QuoteClose.Attributes[_entityIdAttribute] = Moniker;
                    break;
                case CloseIncidentRequest r:
                    r.IncidentResolution.Attributes[_entityIdAttribute] = Moniker;
                    break;
                case FulfillSalesOrderRequest r:
                    r.OrderClose.Attributes[_entityIdAttribute] = Moniker;
                    break;
            }
        }

        public void ConfigureSetStatusRequest()
        {
            SetStatusRequest.Target.Id = EntityID;
        }

        public void ConfigureAssignUpdateRequest()
        {
            if (AssignUpdateRequest is UpdateRequest update)
                update.Target.Id = EntityID;
            else if (AssignUpdateRequest is AssignRequest assign)
                assign.Target = Moniker;
        }
    }
}
