using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Belverel.DataSync.Providers.MSCrm.CrmMetaDataService
{
    /// <summary>
    /// SOAP client of the Dynamics CRM 4.0 MetadataService (MSCRMServices/2007/MetadataService.asmx): one Execute
    /// call carrying a metadata request, with the CrmAuthenticationToken header naming the organisation.
    /// </summary>
    [WebServiceBinding(Name = "MetadataServiceSoap", Namespace = Namespaces.WebServices)]
    [XmlInclude(typeof(CrmMetadata))]
    public class MetadataService : SoapHttpClientProtocol
    {
        public CrmAuthenticationToken CrmAuthenticationTokenValue { get; set; }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Namespaces.WebServices + "/Execute", RequestNamespace = Namespaces.WebServices, ResponseNamespace = Namespaces.WebServices, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Response")]
        public MetadataServiceResponse Execute(MetadataServiceRequest Request)
        {
            return (MetadataServiceResponse)Invoke("Execute", new object[] { Request })[0];
        }
    }

    internal static class Namespaces
    {
        public const string WebServices = "http://schemas.microsoft.com/crm/2007/WebServices";
        public const string CoreTypes = "http://schemas.microsoft.com/crm/2007/CoreTypes";
    }

    [XmlRoot(Namespace = Namespaces.CoreTypes, IsNullable = false)]
    [XmlType(Namespace = Namespaces.CoreTypes)]
    public class CrmAuthenticationToken : SoapHeader
    {
        public int AuthenticationType { get; set; }

        public string OrganizationName { get; set; }

        public Guid CallerId { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    [XmlInclude(typeof(RetrieveAllEntitiesRequest))]
    [XmlInclude(typeof(RetrieveEntityRequest))]
    [XmlInclude(typeof(RetrieveAttributeRequest))]
    public abstract class MetadataServiceRequest
    {
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    [XmlInclude(typeof(RetrieveAllEntitiesResponse))]
    [XmlInclude(typeof(RetrieveEntityResponse))]
    [XmlInclude(typeof(RetrieveAttributeResponse))]
    public abstract class MetadataServiceResponse
    {
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public enum MetadataItems
    {
        EntitiesOnly,
        IncludeAttributes,
        IncludeRelationships,
        All
    }

    [Flags]
    [XmlType(Namespace = Namespaces.WebServices)]
    public enum EntityItems
    {
        EntityOnly = 1,
        IncludeAttributes = 2,
        IncludePrivileges = 4,
        IncludeRelationships = 8,
        All = 16
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class RetrieveAllEntitiesRequest : MetadataServiceRequest
    {
        public MetadataItems MetadataItems { get; set; }

        public bool RetrieveAsIfPublished { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class RetrieveAllEntitiesResponse : MetadataServiceResponse
    {
        [XmlArrayItem(IsNullable = false)]
        public CrmMetadata[] CrmMetadata { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class RetrieveEntityRequest : MetadataServiceRequest
    {
        public EntityItems EntityItems { get; set; }

        public string LogicalName { get; set; }

        public Guid MetadataId { get; set; }

        public bool RetrieveAsIfPublished { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class RetrieveEntityResponse : MetadataServiceResponse
    {
        public EntityMetadata EntityMetadata { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class RetrieveAttributeRequest : MetadataServiceRequest
    {
        public string EntityLogicalName { get; set; }

        public string LogicalName { get; set; }

        public Guid MetadataId { get; set; }

        public bool RetrieveAsIfPublished { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class RetrieveAttributeResponse : MetadataServiceResponse
    {
        public AttributeMetadata AttributeMetadata { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    [XmlInclude(typeof(EntityMetadata))]
    [XmlInclude(typeof(AttributeMetadata))]
    public abstract class CrmMetadata
    {
        public Guid MetadataId { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class EntityMetadata : CrmMetadata
    {
        public string LogicalName { get; set; }

        public string PrimaryKey { get; set; }

        public string PrimaryField { get; set; }

        [XmlArrayItem(IsNullable = false)]
        public AttributeMetadata[] Attributes { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    [XmlInclude(typeof(BooleanAttributeMetadata))]
    [XmlInclude(typeof(FloatAttributeMetadata))]
    [XmlInclude(typeof(DateTimeAttributeMetadata))]
    [XmlInclude(typeof(IntegerAttributeMetadata))]
    [XmlInclude(typeof(DecimalAttributeMetadata))]
    [XmlInclude(typeof(MoneyAttributeMetadata))]
    [XmlInclude(typeof(StringAttributeMetadata))]
    [XmlInclude(typeof(MemoAttributeMetadata))]
    [XmlInclude(typeof(PicklistAttributeMetadata))]
    [XmlInclude(typeof(StateAttributeMetadata))]
    [XmlInclude(typeof(StatusAttributeMetadata))]
    public class AttributeMetadata : CrmMetadata
    {
        public string LogicalName { get; set; }

        public string EntityLogicalName { get; set; }

        public CrmAttributeType AttributeType { get; set; }

        public CrmBoolean ValidForRead { get; set; }

        public CrmAttributeRequiredLevel RequiredLevel { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class BooleanAttributeMetadata : AttributeMetadata { }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class FloatAttributeMetadata : AttributeMetadata { }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class DateTimeAttributeMetadata : AttributeMetadata { }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class IntegerAttributeMetadata : AttributeMetadata { }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class DecimalAttributeMetadata : AttributeMetadata { }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class MoneyAttributeMetadata : AttributeMetadata { }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class StringAttributeMetadata : AttributeMetadata { }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class MemoAttributeMetadata : AttributeMetadata { }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class PicklistAttributeMetadata : AttributeMetadata
    {
        [XmlArrayItem(IsNullable = false)]
        public Option[] Options { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class StateAttributeMetadata : AttributeMetadata
    {
        [XmlArrayItem(IsNullable = false)]
        public StateOption[] Options { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class StatusAttributeMetadata : AttributeMetadata
    {
        [XmlArrayItem(IsNullable = false)]
        public StatusOption[] Options { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    [XmlInclude(typeof(StateOption))]
    [XmlInclude(typeof(StatusOption))]
    public class Option
    {
        public CrmNumber Value { get; set; }

        public CrmLabel Label { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class StateOption : Option { }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class StatusOption : Option
    {
        public CrmNumber State { get; set; }
    }

    [XmlType(Namespace = Namespaces.CoreTypes)]
    public class CrmLabel
    {
        [XmlArrayItem(IsNullable = false)]
        public LocLabel[] LocLabels { get; set; }

        public LocLabel UserLocLabel { get; set; }
    }

    [XmlType(Namespace = Namespaces.CoreTypes)]
    public class LocLabel
    {
        public string Label { get; set; }

        public CrmNumber LanguageCode { get; set; }
    }

    [XmlType(Namespace = Namespaces.CoreTypes)]
    public class CrmNumber
    {
        [XmlText]
        public int Value { get; set; }
    }

    [XmlType(Namespace = Namespaces.CoreTypes)]
    public class CrmBoolean
    {
        [XmlText]
        public bool Value { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public enum AttributeRequiredLevel
    {
        None,
        SystemRequired,
        Required,
        Recommended,
        ReadOnly
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class CrmAttributeRequiredLevel
    {
        [XmlText]
        public AttributeRequiredLevel Value { get; set; }
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public enum AttributeType
    {
        Boolean,
        Customer,
        DateTime,
        Decimal,
        Float,
        Integer,
        Internal,
        Lookup,
        Memo,
        Money,
        Owner,
        PartyList,
        Picklist,
        PrimaryKey,
        State,
        Status,
        String,
        UniqueIdentifier,
        Virtual,
        CalendarRules
    }

    [XmlType(Namespace = Namespaces.WebServices)]
    public class CrmAttributeType
    {
        [XmlText]
        public AttributeType Value { get; set; }
    }
}
