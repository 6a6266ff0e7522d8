using System.CodeDom.Compiler;
using System;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace Belverel.DataSync.Providers.MSCrm.CrmService
{
	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum FaxState
	{
		Open,
		Completed,
		Canceled
	}

	[GeneratedCode("System.Web.Services", "4.6.1038.0")]
	public delegate void FetchCompletedEventHandler(object sender, FetchCompletedEventArgs e);

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum ImportDataState
	{
		Active
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum ImportFileState
	{
		Active
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum ImportLogState
	{
		Active
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum ImportMapState
	{
		Active,
		Inactive
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum ImportState
	{
		Active
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum IncidentResolutionState
	{
		Open,
		Completed,
		Canceled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum IncidentState
	{
		Active,
		Resolved,
		Canceled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum InvoiceState
	{
		Active,
		Closed,
		Paid,
		Canceled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
	public enum JoinOperator
	{
		Inner,
		LeftOuter,
		Natural
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum KbArticleState
	{
		Draft,
		Unapproved,
		Published
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum LeadState
	{
		Open,
		Qualified,
		Disqualified
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum LetterState
	{
		Open,
		Completed,
		Canceled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum ListState
	{
		Active,
		Inactive
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
	public enum LogicalOperator
	{
		And,
		Or
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum LookUpMappingState
	{
		Active
	}

	[Serializable]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	public enum MailMergeTemplateState
	{
		Active,
		Inactive
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum OpportunityCloseState
	{
		Open,
		Completed,
		Canceled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum OpportunityState
	{
		Open,
		Won,
		Lost
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum OrderCloseState
	{
		Open,
		Completed,
		Canceled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
	public enum OrderType
	{
		Ascending,
		Descending
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum OwnerMappingState
	{
		Active
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum PhoneCallState
	{
		Open,
		Completed,
		Canceled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum PickListMappingState
	{
		Active
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum PriceLevelState
	{
		Active,
		Inactive
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/CoreTypes")]
	public enum PrivilegeDepth
	{
		Basic,
		Local,
		Deep,
		Global
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum ProductState
	{
		Active,
		Inactive
	}

	[Serializable]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/CoreTypes")]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	public enum PropagationOwnershipOptions
	{
		None,
		Caller,
		ListMemberOwner
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum QuoteCloseState
	{
		Open,
		Completed,
		Canceled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum QuoteState
	{
		Draft,
		Active,
		Won,
		Closed
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum RelationshipRoleState
	{
		Active,
		Inactive
	}

	[GeneratedCode("System.Web.Services", "4.6.1038.0")]
	public delegate void RetrieveCompletedEventHandler(object sender, RetrieveCompletedEventArgs e);

	[GeneratedCode("System.Web.Services", "4.6.1038.0")]
	public delegate void RetrieveMultipleCompletedEventHandler(object sender, RetrieveMultipleCompletedEventArgs e);

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/CoreTypes")]
	public enum RollupType
	{
		None,
		Related,
		Extended
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/CoreTypes")]
	public enum RouteType
	{
		Auto,
		User,
		Queue
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum SalesOrderState
	{
		Active,
		Submitted,
		Canceled,
		Fulfilled,
		Invoiced
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum SdkMessageProcessingStepState
	{
		Enabled,
		Disabled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Scheduling")]
	public enum SearchDirection
	{
		Forward,
		Backward
	}

	[Serializable]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/CoreTypes")]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	public enum SecurityPrincipalType
	{
		User,
		Team
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum ServiceAppointmentState
	{
		Open,
		Closed,
		Canceled,
		Scheduled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Scheduling")]
	public enum SubCode
	{
		Unspecified,
		Schedulable,
		Committed,
		Uncommitted,
		Break,
		Holiday,
		Vacation,
		Appointment,
		ResourceStartTime,
		ResourceServiceRestriction,
		ResourceCapacity,
		ServiceRestriction,
		ServiceCost
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum SystemUserState
	{
		Active,
		Inactive
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
	public enum TargetFieldType
	{
		All,
		ValidForCreate,
		ValidForUpdate,
		ValidForRead
	}

	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	public enum TaskState
	{
		Open,
		Completed,
		Canceled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Scheduling")]
	public enum TimeCode
	{
		Available,
		Busy,
		Unavailable,
		Filter
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum TransactionCurrencyState
	{
		Active,
		Inactive
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum TransformationMappingState
	{
		Active
	}

	[GeneratedCode("System.Web.Services", "4.6.1038.0")]
	public delegate void UpdateCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum UserQueryState
	{
		Active,
		Inactive
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum WFProcessInstanceState
	{
		Initial,
		Active,
		Waiting,
		Paused,
		Completed,
		Aborted,
		Failure
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum WFProcessState
	{
		Active,
		Inactive,
		Disabled
	}

	[Serializable]
	[GeneratedCode("System.Xml", "4.6.1064.2")]
	[XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
	public enum WorkflowState
	{
		Draft,
		Published
	}
}
