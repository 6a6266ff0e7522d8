using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Belverel.DataSync.Providers.MSCrm.CrmService
{
    /// <summary>
    /// Results of the CRM 4.0 CrmService's asynchronous Fetch, Retrieve and RetrieveMultiple calls, as the
    /// event handlers in CrmService.cs take them.
    /// </summary>
    public class FetchCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] _results;

        internal FetchCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            _results = results;
        }

        /// <summary>The FetchXML result set.</summary>
        public string Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (string)_results[0];
            }
        }
    }

    public class RetrieveCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] _results;

        internal RetrieveCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            _results = results;
        }

        public BusinessEntity Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (BusinessEntity)_results[0];
            }
        }
    }

    public class RetrieveMultipleCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] _results;

        internal RetrieveMultipleCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            _results = results;
        }

        public BusinessEntityCollection Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (BusinessEntityCollection)_results[0];
            }
        }
    }

    /// <summary>A CRM 4.0 record.</summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public abstract class BusinessEntity
    {
    }

    /// <summary>One page of CRM 4.0 records.</summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class BusinessEntityCollection
    {
        [XmlArrayItem(IsNullable = false)]
        public BusinessEntity[] BusinessEntities { get; set; }

        public string EntityName { get; set; }

        public bool MoreRecords { get; set; }

        public string PagingCookie { get; set; }
    }
}
