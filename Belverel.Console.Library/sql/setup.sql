-- Schema of the automation server database (schema version 3.1), as DbAccess, DbSettingsAccess,
-- StoreTableDataService and MaintenanceHandler read and write it. Run by SetupController.Setup
-- (statements separated by GO); the settings rows are added by the setup code afterwards.
CREATE TABLE [Configuration] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Configuration] PRIMARY KEY,
    [Type] INT NOT NULL CONSTRAINT [DF_Configuration_Type] DEFAULT 0,
    [Name] NVARCHAR(50) NOT NULL,
    [Description] NVARCHAR(255) NULL,
    [Value] NVARCHAR(MAX) NULL
)
GO
CREATE UNIQUE INDEX [IX_Configuration_Name] ON [Configuration] ([Name])
GO
CREATE TABLE [SystemSettings] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_SystemSettings] PRIMARY KEY,
    [Name] NVARCHAR(100) NOT NULL,
    [Value] NVARCHAR(MAX) NULL
)
GO
CREATE UNIQUE INDEX [IX_SystemSettings_Name] ON [SystemSettings] ([Name])
GO
CREATE TABLE [Groups] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Groups] PRIMARY KEY,
    [Name] NVARCHAR(255) NOT NULL,
    [Description] NVARCHAR(MAX) NULL
)
GO
CREATE TABLE [Dashboards] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Dashboards] PRIMARY KEY,
    [Name] NVARCHAR(255) NOT NULL,
    [Description] NVARCHAR(MAX) NULL,
    [DefaultView] INT NOT NULL CONSTRAINT [DF_Dashboards_DefaultView] DEFAULT 0
)
GO
CREATE TABLE [Projects] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Projects] PRIMARY KEY,
    [Index] INT NOT NULL CONSTRAINT [DF_Projects_Index] DEFAULT 0,
    [Group] NVARCHAR(255) NULL,
    [Dashboard] INT NULL,
    [Name] NVARCHAR(255) NOT NULL,
    [Content1] NVARCHAR(MAX) NULL,
    [Content2] NVARCHAR(MAX) NULL,
    [Credentials] NVARCHAR(MAX) NULL,
    [Status] INT NOT NULL CONSTRAINT [DF_Projects_Status] DEFAULT 4,
    [StartMode] INT NOT NULL CONSTRAINT [DF_Projects_StartMode] DEFAULT 0,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_Projects_Created] DEFAULT GETUTCDATE(),
    [CreatedBy] NVARCHAR(255) NULL,
    [Updated] DATETIME NULL,
    [UpdatedBy] NVARCHAR(255) NULL,
    [LastInstanceID] BIGINT NULL,
    [LastSuccessfulRun] DATETIME NULL,
    [LastRun] DATETIME NULL,
    [Enabled] BIT NOT NULL CONSTRAINT [DF_Projects_Enabled] DEFAULT 1
)
GO
CREATE TABLE [Steps] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Steps] PRIMARY KEY,
    [ProjectID] INT NOT NULL,
    [Index] INT NOT NULL CONSTRAINT [DF_Steps_Index] DEFAULT 0,
    [Name] NVARCHAR(255) NOT NULL,
    [Content1] NVARCHAR(MAX) NULL,
    [Content2] NVARCHAR(MAX) NULL,
    [Status] INT NOT NULL CONSTRAINT [DF_Steps_Status] DEFAULT 5,
    [Type] NVARCHAR(255) NOT NULL,
    [RunCondition] INT NOT NULL CONSTRAINT [DF_Steps_RunCondition] DEFAULT 0,
    [ConfigurationData] NVARCHAR(MAX) NULL,
    [DependencyName] NVARCHAR(50) NULL,
    [RetryCount] INT NOT NULL CONSTRAINT [DF_Steps_RetryCount] DEFAULT 0,
    [SaveQueueFailure] BIT NOT NULL CONSTRAINT [DF_Steps_SaveQueueFailure] DEFAULT 0,
    [Enabled] BIT NOT NULL CONSTRAINT [DF_Steps_Enabled] DEFAULT 1,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_Steps_Created] DEFAULT GETUTCDATE(),
    [CreatedBy] NVARCHAR(255) NULL,
    [Updated] DATETIME NULL,
    [UpdatedBy] NVARCHAR(255) NULL,
    [LastInstanceID] BIGINT NULL,
    [LastSuccessfulRun] DATETIME NULL,
    [LastRun] DATETIME NULL
)
GO
CREATE INDEX [IX_Steps_ProjectID] ON [Steps] ([ProjectID], [Index])
GO
CREATE TABLE [StepHistory] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_StepHistory] PRIMARY KEY,
    [ProjectID] INT NOT NULL,
    [StepID] INT NOT NULL,
    [Version] INT NOT NULL,
    [Index] INT NOT NULL CONSTRAINT [DF_StepHistory_Index] DEFAULT 0,
    [Name] NVARCHAR(255) NOT NULL,
    [Content1] NVARCHAR(MAX) NULL,
    [Content2] NVARCHAR(MAX) NULL,
    [Type] NVARCHAR(255) NOT NULL,
    [RunCondition] INT NOT NULL CONSTRAINT [DF_StepHistory_RunCondition] DEFAULT 0,
    [ConfigurationData] NVARCHAR(MAX) NULL,
    [DependencyName] NVARCHAR(50) NULL,
    [RetryCount] INT NOT NULL CONSTRAINT [DF_StepHistory_RetryCount] DEFAULT 0,
    [SaveQueueFailure] BIT NOT NULL CONSTRAINT [DF_StepHistory_SaveQueueFailure] DEFAULT 0,
    [Enabled] BIT NOT NULL CONSTRAINT [DF_StepHistory_Enabled] DEFAULT 1,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_StepHistory_Created] DEFAULT GETUTCDATE(),
    [CreatedBy] NVARCHAR(255) NULL,
    [Updated] DATETIME NULL,
    [UpdatedBy] NVARCHAR(255) NULL
)
GO
CREATE TABLE [Triggers] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Triggers] PRIMARY KEY,
    [QID] UNIQUEIDENTIFIER NULL,
    [Name] NVARCHAR(255) NOT NULL,
    [Content1] NVARCHAR(MAX) NULL,
    [Type] NVARCHAR(255) NOT NULL,
    [ConfigurationData] NVARCHAR(MAX) NULL,
    [DependencyName] NVARCHAR(50) NULL,
    [Status] INT NOT NULL CONSTRAINT [DF_Triggers_Status] DEFAULT 0,
    [LastRun] DATETIME NULL,
    [CurrentValue] BIGINT NOT NULL CONSTRAINT [DF_Triggers_CurrentValue] DEFAULT 0,
    [PreviousValue] BIGINT NOT NULL CONSTRAINT [DF_Triggers_PreviousValue] DEFAULT 0,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_Triggers_Created] DEFAULT GETUTCDATE(),
    [CreatedBy] NVARCHAR(255) NULL,
    [Updated] DATETIME NULL,
    [UpdatedBy] NVARCHAR(255) NULL
)
GO
CREATE TABLE [ProjectTriggers] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ProjectTriggers] PRIMARY KEY,
    [ProjectID] INT NOT NULL,
    [TriggerID] INT NOT NULL,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_ProjectTriggers_Created] DEFAULT GETUTCDATE(),
    [CreatedBy] NVARCHAR(255) NULL
)
GO
CREATE TABLE [Queue] (
    [ID] BIGINT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Queue] PRIMARY KEY,
    [QID] UNIQUEIDENTIFIER NULL,
    [ParentInstanceID] BIGINT NOT NULL CONSTRAINT [DF_Queue_ParentInstanceID] DEFAULT 0,
    [InstanceID] BIGINT NOT NULL CONSTRAINT [DF_Queue_InstanceID] DEFAULT 0,
    [ProjectID] INT NOT NULL CONSTRAINT [DF_Queue_ProjectID] DEFAULT 0,
    [QueueName] NVARCHAR(50) NOT NULL,
    [DependencyName] NVARCHAR(50) NULL,
    [BranchName] NVARCHAR(100) NULL,
    [Name] NVARCHAR(255) NULL,
    [Data] NVARCHAR(MAX) NULL,
    [Context] NVARCHAR(MAX) NULL,
    [State] NVARCHAR(MAX) NULL,
    [QueueTime] DATETIME NOT NULL CONSTRAINT [DF_Queue_QueueTime] DEFAULT GETUTCDATE(),
    [PopTime] DATETIME NULL,
    [SleepTime] INT NOT NULL CONSTRAINT [DF_Queue_SleepTime] DEFAULT 0,
    [RetryCount] INT NOT NULL CONSTRAINT [DF_Queue_RetryCount] DEFAULT 0,
    [Status] INT NOT NULL CONSTRAINT [DF_Queue_Status] DEFAULT 0,
    [StatusMessage] NVARCHAR(MAX) NULL
)
GO
CREATE INDEX [IX_Queue_QueueName] ON [Queue] ([QueueName], [Status], [QueueTime])
GO
CREATE TABLE [QueueFailures] (
    [ID] BIGINT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_QueueFailures] PRIMARY KEY,
    [QID] UNIQUEIDENTIFIER NULL,
    [ParentInstanceID] BIGINT NOT NULL CONSTRAINT [DF_QueueFailures_ParentInstanceID] DEFAULT 0,
    [InstanceID] BIGINT NOT NULL CONSTRAINT [DF_QueueFailures_InstanceID] DEFAULT 0,
    [ProjectID] INT NOT NULL CONSTRAINT [DF_QueueFailures_ProjectID] DEFAULT 0,
    [QueueName] NVARCHAR(50) NOT NULL,
    [DependencyName] NVARCHAR(50) NULL,
    [BranchName] NVARCHAR(100) NULL,
    [Name] NVARCHAR(255) NULL,
    [Data] NVARCHAR(MAX) NULL,
    [Context] NVARCHAR(MAX) NULL,
    [State] NVARCHAR(MAX) NULL,
    [QueueTime] DATETIME NOT NULL CONSTRAINT [DF_QueueFailures_QueueTime] DEFAULT GETUTCDATE(),
    [PopTime] DATETIME NULL,
    [SleepTime] INT NOT NULL CONSTRAINT [DF_QueueFailures_SleepTime] DEFAULT 0,
    [RetryCount] INT NOT NULL CONSTRAINT [DF_QueueFailures_RetryCount] DEFAULT 0,
    [Status] INT NOT NULL CONSTRAINT [DF_QueueFailures_Status] DEFAULT 0,
    [StatusMessage] NVARCHAR(MAX) NULL
)
GO
CREATE TABLE [Instance] (
    [ID] BIGINT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Instance] PRIMARY KEY,
    [ParentInstanceID] BIGINT NOT NULL CONSTRAINT [DF_Instance_ParentInstanceID] DEFAULT 0,
    [ProjectID] INT NOT NULL,
    [StartTime] DATETIME NOT NULL,
    [EndTime] DATETIME NULL,
    [Result] INT NOT NULL CONSTRAINT [DF_Instance_Result] DEFAULT 0,
    [Expires] DATETIME NOT NULL
)
GO
CREATE INDEX [IX_Instance_Expires] ON [Instance] ([Expires])
GO
CREATE TABLE [Logs] (
    [ID] BIGINT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Logs] PRIMARY KEY,
    [InstanceID] BIGINT NULL,
    [ProjectID] INT NULL,
    [StepID] INT NULL,
    [Category] NVARCHAR(255) NULL,
    [StartTime] DATETIME NOT NULL,
    [EndTime] DATETIME NULL,
    [Severity] INT NOT NULL,
    [Message] NVARCHAR(1024) NULL,
    [Trace] NVARCHAR(MAX) NULL,
    [Expires] DATETIME NOT NULL
)
GO
CREATE INDEX [IX_Logs_InstanceID] ON [Logs] ([InstanceID])
GO
CREATE INDEX [IX_Logs_Expires] ON [Logs] ([Expires])
GO
CREATE TABLE [StepStatistics] (
    [ID] BIGINT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_StepStatistics] PRIMARY KEY,
    [InstanceID] BIGINT NOT NULL,
    [ProjectID] INT NOT NULL,
    [StepID] INT NOT NULL,
    [Name] NVARCHAR(255) NULL,
    [StartTime] DATETIME NOT NULL,
    [EndTime] DATETIME NOT NULL,
    [SourceCount] INT NOT NULL CONSTRAINT [DF_StepStatistics_SourceCount] DEFAULT 0,
    [TargetCount] INT NOT NULL CONSTRAINT [DF_StepStatistics_TargetCount] DEFAULT 0,
    [TotalAddCount] INT NOT NULL CONSTRAINT [DF_StepStatistics_TotalAddCount] DEFAULT 0,
    [TotalUpdateCount] INT NOT NULL CONSTRAINT [DF_StepStatistics_TotalUpdateCount] DEFAULT 0,
    [TotalDeleteCount] INT NOT NULL CONSTRAINT [DF_StepStatistics_TotalDeleteCount] DEFAULT 0,
    [Result] INT NOT NULL,
    [Expires] DATETIME NOT NULL
)
GO
CREATE INDEX [IX_StepStatistics_InstanceID] ON [StepStatistics] ([InstanceID])
GO
CREATE INDEX [IX_StepStatistics_Expires] ON [StepStatistics] ([Expires])
GO
CREATE TABLE [StepChangeSets] (
    [ID] BIGINT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_StepChangeSets] PRIMARY KEY,
    [InstanceID] BIGINT NOT NULL,
    [ProjectID] INT NOT NULL,
    [StepID] INT NOT NULL,
    [Data] VARBINARY(MAX) NULL,
    [Expires] DATETIME NOT NULL
)
GO
CREATE TABLE [ProjectAbort] (
    [ID] BIGINT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ProjectAbort] PRIMARY KEY,
    [InstanceID] BIGINT NOT NULL,
    [Expires] DATETIME NOT NULL
)
GO
CREATE TABLE [Change] (
    [ChangeID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [PK_Change] PRIMARY KEY,
    [LastChange] DATETIME NOT NULL
)
GO
CREATE TABLE [Services] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Services] PRIMARY KEY,
    [AgentName] NVARCHAR(100) NOT NULL,
    [ServiceName] NVARCHAR(50) NOT NULL,
    [Type] NVARCHAR(255) NOT NULL,
    [DependencyName] NVARCHAR(50) NULL,
    [StartMode] INT NOT NULL CONSTRAINT [DF_Services_StartMode] DEFAULT 0,
    [Status] INT NOT NULL CONSTRAINT [DF_Services_Status] DEFAULT 0,
    [StartedAt] DATETIME NULL,
    [CheckPointAt] DATETIME NULL,
    [RunningAs] NVARCHAR(255) NULL
)
GO
CREATE TABLE [Users] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Users] PRIMARY KEY,
    [Name] NVARCHAR(255) NOT NULL,
    [LogonName] NVARCHAR(255) NOT NULL,
    [EmailAddress] NVARCHAR(255) NULL,
    [SignInToken] NVARCHAR(255) NULL,
    [SignInHash] NVARCHAR(100) NULL,
    [SignInUpdated] DATETIME NULL,
    [SignInChangePassword] INT NOT NULL CONSTRAINT [DF_Users_SignInChangePassword] DEFAULT 0,
    [LockCount] INT NOT NULL CONSTRAINT [DF_Users_LockCount] DEFAULT 0,
    [LockUntil] DATETIME NULL,
    [LastLoggedIn] DATETIME NULL,
    [Role] INT NOT NULL CONSTRAINT [DF_Users_Role] DEFAULT 1,
    [Options] INT NOT NULL CONSTRAINT [DF_Users_Options] DEFAULT 0,
    [Type] INT NOT NULL CONSTRAINT [DF_Users_Type] DEFAULT 0,
    [Enabled] BIT NOT NULL CONSTRAINT [DF_Users_Enabled] DEFAULT 1,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_Users_Created] DEFAULT GETUTCDATE(),
    [Updated] DATETIME NOT NULL CONSTRAINT [DF_Users_Updated] DEFAULT GETUTCDATE()
)
GO
CREATE UNIQUE INDEX [IX_Users_LogonName] ON [Users] ([LogonName])
GO
CREATE TABLE [Registry] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Registry] PRIMARY KEY,
    [Name] NVARCHAR(255) NOT NULL,
    [Description] NVARCHAR(MAX) NULL,
    [DataType] NVARCHAR(500) NULL,
    [Configuration] NVARCHAR(MAX) NULL,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_Registry_Created] DEFAULT GETUTCDATE(),
    [CreatedBy] NVARCHAR(255) NULL,
    [Updated] DATETIME NULL,
    [UpdatedBy] NVARCHAR(255) NULL
)
GO
CREATE TABLE [Assemblies] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Assemblies] PRIMARY KEY,
    [Name] NVARCHAR(255) NOT NULL,
    [FileName] NVARCHAR(255) NULL,
    [Load] BIT NOT NULL CONSTRAINT [DF_Assemblies_Load] DEFAULT 1,
    [AssemblyData] VARBINARY(MAX) NULL
)
GO
CREATE TABLE [StoreTables] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_StoreTables] PRIMARY KEY,
    [Name] NVARCHAR(255) NOT NULL,
    [TableName] NVARCHAR(255) NOT NULL,
    [Content1] NVARCHAR(MAX) NULL,
    [ObjectType] INT NOT NULL CONSTRAINT [DF_StoreTables_ObjectType] DEFAULT 0,
    [SecurityMode] INT NOT NULL CONSTRAINT [DF_StoreTables_SecurityMode] DEFAULT 0,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_StoreTables_Created] DEFAULT GETUTCDATE(),
    [Updated] DATETIME NOT NULL CONSTRAINT [DF_StoreTables_Updated] DEFAULT GETUTCDATE()
)
GO
CREATE TABLE [StoreTableColumns] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_StoreTableColumns] PRIMARY KEY,
    [StoreTableID] INT NOT NULL,
    [Index] INT NOT NULL CONSTRAINT [DF_StoreTableColumns_Index] DEFAULT 0,
    [Name] NVARCHAR(255) NOT NULL,
    [DisplayName] NVARCHAR(255) NULL,
    [ValueTransform] NVARCHAR(255) NULL,
    [DataType] NVARCHAR(255) NOT NULL,
    [Length] INT NOT NULL CONSTRAINT [DF_StoreTableColumns_Length] DEFAULT 0,
    [AllowNull] BIT NOT NULL CONSTRAINT [DF_StoreTableColumns_AllowNull] DEFAULT 1,
    [Unique] BIT NOT NULL CONSTRAINT [DF_StoreTableColumns_Unique] DEFAULT 0,
    [System] BIT NOT NULL CONSTRAINT [DF_StoreTableColumns_System] DEFAULT 0
)
GO
