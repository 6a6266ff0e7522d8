using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Library.Interfaces
{
    /// <summary>
    /// Writes log entries; the severity forms take an optional message and trace.
    /// </summary>
    public interface ILogService
    {
        void LogEvent(Exception e);
        void LogEvent(Exception e, string category);
        void LogEvent(LogSeverity severity, string category, string message = null, string trace = null);
        void LogEvent(long instanceID, int projectID, int stepID, Exception e);
        void LogEvent(long instanceID, int projectID, int stepID, Exception e, string category);
        void LogEvent(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message = null, string trace = null);
        void LogEvent(Exception e, DateTime startTime, DateTime endTime);
        void LogEvent(Exception e, string category, DateTime startTime, DateTime endTime);
        void LogEvent(LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime);
        void LogEvent(long instanceID, int projectID, int stepID, Exception e, DateTime startTime, DateTime endTime);
        void LogEvent(long instanceID, int projectID, int stepID, Exception e, string category, DateTime startTime, DateTime endTime);
        void LogEvent(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime);
        Task LogEventAsync(Exception e, string category);
        Task LogEventAsync(Exception e, string category, DateTime startTime, DateTime endTime);
        Task LogEventAsync(LogSeverity severity, string category, string message = null, string trace = null);
        Task LogEventAsync(LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime);
        Task LogEventAsync(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime);
        void LogEvents(IEnumerable<LogEntry> logEntries);
        Task LogEventsAsync(IEnumerable<LogEntry> logEntries);
    }

    /// <summary>
    /// Where this process finds its server, database and keys.
    /// </summary>
    public interface IConnectionStringService
    {
        string OuvviServiceUrl { get; }
        string OuvviUsername { get; }
        string OuvviPassword { get; }
        string DBConnectionString { get; }
        string DataSyncInstallPath { get; }
        string MessageSignatureKey { get; }
        string EncryptionKey { get; }
        string CertificateThumbprint { get; }
        string TID { get; }
    }

    /// <summary>
    /// OAuth2 client settings and the current token of the agent towards the server.
    /// </summary>
    public interface IOAuthConfigurationService
    {
        bool IsConfigured { get; }
        string AuthoriseUrl { get; set; }
        string TokenUrl { get; set; }
        string ClientId { get; set; }
        string ClientSecret { get; set; }
        string Resource { get; set; }
        string RedirectUrl { get; set; }
        string Code { get; set; }
        string Scope { get; set; }
        string GrantType { get; set; }
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
        DateTime? TokenExpires { get; set; }
        string TokenType { get; set; }
        void Save(string url);
    }

    /// <summary>
    /// Starts projects and synchronises running instances on behalf of step handlers and the web UI.
    /// </summary>
    public interface IConsoleServiceControl
    {
        long StartProject(Project project);
        long StartProject(Project project, string context);
        long StartProject(Project project, string context, long parentInstanceID, string branchName);
        long StartProject(Project project, string context, long parentInstanceID, string branchName, DateTime queueTime, IEnumerable<int> stepIDs);
        StepExecuteResult SynchroniseInstance(long instanceID);
        StepExecuteResult SynchroniseThreads(long instanceID, int projectID, string branchName);
    }

    /// <summary>
    /// Keeps the change sets that Data Sync steps produce.
    /// </summary>
    public interface IChangeSetService
    {
        int ChangeSetSave(long instanceID, int projectID, int stepID, string path);
        int ChangeSetSave(long instanceID, int projectID, int stepID, byte[] data);
        void ChangeSetAppend(int id, byte[] data);
        ChangeSet ChangeSetGet(long instanceID, int projectID, int stepID);
        ChangeSetResult ChangeSetGetDataSet(int id);
    }

    /// <summary>
    /// The connection library: named connections that projects refer to by key.
    /// </summary>
    public interface IConnectionLibraryService
    {
        IEnumerable<RegistryItem> RegistryListGet();
        RegistryItem RegistryGet(string registryItemName);
        void RegistryAdd(RegistryItem registryItem);
        void RegistryUpdate(RegistryItem registryItem);
        void RegistryDelete(string registryKey);
        ConnectionRegistryItem ConnectionRegistryItemGet(string registryItemName);
    }

    /// <summary>
    /// The store behind the connection library (database table or folder of files).
    /// </summary>
    public interface IConnectionLibraryAdminService : IConnectionLibraryService
    {
    }

    public interface IEmailService
    {
        void SendMessage(MailMessage message);
    }

    /// <summary>
    /// The step and trigger handlers found in the handler assemblies, keyed by type name.
    /// </summary>
    public interface IDiscoveryService
    {
        Dictionary<string, DiscoveryItem> TriggerHandlers { get; }
        Dictionary<string, DiscoveryItem> StepHandlers { get; }
    }
}
