using System;

namespace Belverel.Console.Library.Entities
{
    /// <summary>
    /// Log severities are flags: the LogLevel setting holds the sum of the severities that are kept.
    /// Names the callers spell otherwise share the value of the same severity.
    /// </summary>
    [Flags]
    public enum LogSeverity
    {
        Trace = 1,
        Verbose = Trace,
        Information = 2,
        Info = Information,
        INFO = Information,
        Message = Information,
        Warning = 4,
        Error = 8,
        ERROR = Error,
        Audit = 16,
        Security = Audit,
        Debug = 32
    }

    public enum StepStatus
    {
        // the numbers are those the database holds: 0 success, 1 running, 2 error, 4 aborted
        Success = 0,
        Running = 1,
        Error = 2,
        Failure = Error,
        Warning = 3,
        Aborted = 4,
        Idle = 5,
        Skipped = 6,
        Ok_Data_Changed = 7,
        Suspended = 8
    }

    public enum RunCondition
    {
        Always = 0,
        UnConditional = Always,
        Any = Always,
        Success = 1,
        OnSuccess = Success,
        LastStepSucceded = Success,
        Failure = 2,
        LastStepFailed = Failure,
        SuccessDataChanges = 3,
        Disabled = 4,
        Sequential = 5
    }

    public enum ProjectStatus
    {
        // the numbers are those the database holds: 1 running, 3 aborted
        Success = 0,
        Succeeded = Success,
        Running = 1,
        Failure = 2,
        Failed = Failure,
        Aborted = 3,
        Idle = 4,
        UserAbort = 5
    }

    public enum ProjectStartMode
    {
        Manual = 0,
        OnDemand = Manual,
        AutoStart = 1,
        Singleton = 2,
        Serial = 3,
        Passive = 4,
        AllSteps = 5
    }

    public enum TriggerStatus
    {
        // the database holds 0 for an enabled trigger
        Enabled = 0,
        Disabled = 1
    }

    public enum ServiceStatus
    {
        None = 0,
        Running = 1,
        Stopped = 2
    }

    public enum ServiceStartMode
    {
        Automatic = 0,
        Manual = 1,
        Disabled = 2
    }

    public enum UserType
    {
        Windows = 0,
        WindowsIdentity = Windows,
        Local = 1,
        BasicIdentity = Local,
        Internal = 2,
        ApiUser = 3,
        LDAP = 4,
        AzureAdIdentity = 5
    }

    [Flags]
    public enum UserRole
    {
        User = 1,
        Basic = User,
        Admin = 2,
        AdminRole = Admin,
        Administrator = Admin,
        Agent = 4,
        DataSyncAgent = Agent
    }

    [Flags]
    public enum UserOptions
    {
        None = 0,
        AutoLock = 1,
        CanChangePassword = 2
    }

    public enum StepExecuteResultType
    {
        Success = 0,
        Failure = 1,
        Failed = Failure,
        Error = Failure,
        Suspended = 2,
        // a re-queued step is reported to the server as suspended, with its state
        ReQueue = Suspended,
        BranchComplete = 4
    }

    [Flags]
    public enum Days
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }

    [Flags]
    public enum Months
    {
        None = 0,
        January = 1,
        February = 2,
        March = 4,
        April = 8,
        May = 16,
        June = 32,
        July = 64,
        August = 128,
        September = 256,
        October = 512,
        November = 1024,
        December = 2048
    }

    public enum DashboardView
    {
        Default = 0,
        List = 1,
        Tiles = 2
    }
}
