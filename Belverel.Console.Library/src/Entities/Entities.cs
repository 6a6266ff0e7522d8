using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.Entities
{
    /// <summary>
    /// The outcome of a project instance.
    /// </summary>
    public enum LogInstanceResult
    {
        // the numbers are those the database holds: 0 pending, 2 failure, 3 aborted, 4 running
        Pending = 0,
        Ok = 1,
        Succeeded = Ok,
        Failure = 2,
        Failed = Failure,
        Aborted = 3,
        Running = 4,
        OkData = 5,
        Warning = 6,
        Warn = Warning,
        Inconclusive = 7,
        DependencyFail = 8,
        TimedOut = 9,
        Recovered = 10
    }

    public class LogInstance
    {
        public long ID { get; set; }
        public long ParentInstanceID { get; set; }
        public int ProjectID { get; set; }
        public string Name { get; set; }
        public LogInstanceResult Result { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime? Expires { get; set; }
    }

    public class LogInstanceSummary
    {
        public long ID { get; set; }
        public long InstanceID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int TotalAdded { get; set; }
        public int TotalUpdated { get; set; }
        public int TotalDeleted { get; set; }
    }

    public class ProjectStatisticStatItem
    {
        public long ID { get; set; }
        public long InstanceID { get; set; }
        public int ProjectID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public LogInstanceResult Result { get; set; }
        public int TotalAdded { get; set; }
        public int TotalUpdated { get; set; }
        public int TotalDeleted { get; set; }
    }

    public class UsageStepItem
    {
        public int ID { get; set; }
        public int ProjectID { get; set; }
        public string Name { get; set; }
        public string ProjectName { get; set; }
    }

    public enum StoreTableObjectType
    {
        Table = 0,
        View = 1
    }

    public enum StoreTableSecurityMode
    {
        AuthenticatedReadWrite = 0,
        AuthenticatedRead = 1,
        Public = 2
    }

    public class StoreTable
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Content1 { get; set; }
        public string TableName { get; set; }
        public string TableUpdateKey { get; set; } = "WS_ID";
        public StoreTableObjectType ObjectType { get; set; }
        public StoreTableSecurityMode SecurityMode { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public ICollection<StoreTableColumn> Columns { get; set; } = new List<StoreTableColumn>();
    }

    public class WebStoreTableColumn
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public bool AllowNull { get; set; }
        public int MaxLength { get; set; }
        public bool Unique { get; set; }
        public bool System { get; set; }
    }

    /// <summary>
    /// Options of a store table read: one row by ID, or a page of rows with filter, order and columns;
    /// or the rows whose Column is in Filters.
    /// </summary>
    public class WebStoreOptions
    {
        public string ID { get; set; }
        public int Limit { get; set; } = 500;
        public int Page { get; set; } = 1;
        public string Filter { get; set; }
        public string OrderBy { get; set; }
        public string Columns { get; set; } = "*";
        public string Column { get; set; }
        public List<object> Filters { get; set; } = new List<object>();
    }
}
