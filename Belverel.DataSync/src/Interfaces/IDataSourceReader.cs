using System;
using System.Collections.Generic;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Providers;
using Belverel.DataSync.TokenStore;

namespace Belverel.DataSync.Interfaces
{
    /// <summary>
    /// A Data Source Provider that reads a <see cref="DataTableStore"/> from a Data Store (shape of <see cref="DataReaderProviderBase"/>).
    /// </summary>
    public interface IDataSourceReader
    {
        IDataSourceLog Log { get; set; }
        DataSchemaSide Side { get; set; }
        DataSchema SchemaMap { get; set; }
        string FilterExpression { get; set; }
        bool EnableAdd { get; set; }
        bool EnableUpdate { get; set; }
        bool EnableDelete { get; set; }
        bool SupportsIncrementalReconciliation { get; }

        DataTableStore GetDataTable();
        DataTableStore GetDataTable(DataTableStore dt);
        DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset);

        DataSchema GetDefaultMap();
        DataSchema GetDefaultDataSchema();
        DataSchema GetDefaultDataSchema(bool fromCache);

        void Initialize(ITokenStoreService tokenStoreService);
        void Initialize(IDataSourceSecurityService securityService);
        void Initialize(IValueStoreService valueStoreService);
        void Initialize(List<ProjectProperty> projectProperties);
        void Initialize(List<ProviderParameter> parameters);
        void Initialize(DataSchema map, DataSchemaSide side);
        void InitializeXml(string xmlString);

        List<ProviderParameter> GetInitializationParameters();
        string GetInitializationXml();

        IDataSourceWriter GetWriter();

        int GetBlobDataCount(DataCompareItem item);
        byte[] GetBlobData(DataCompareItem item, int index);
        string GetFilePath(DataCompareItem item, int index);
        string GetFileName(DataCompareItem item, int index);
        string GetBlobTempFile(DataCompareItem item, int index);

        IDataSourceSetup GetSetupInterface();
        object GetConfigurationInterface();
    }

    /// <summary>
    /// Writes the results of a compare to a Data Store (shape of <see cref="DataWriterProviderBase"/>).
    /// </summary>
    public interface IDataSourceWriter
    {
        DataCompare DataCompare { get; set; }
        DataSchema SchemaMap { get; set; }
        ProjectAutomationBase Automation { get; set; }

        void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status);
        void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status);
        void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status);
        void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status);
    }

    public interface IDataSynchronizationStatus
    {
        bool ContinueProcessing { get; set; }
        bool FailOnError { get; set; }
        void Progress(int max, int value);
        void Message(string message);
        void LogMessage(string message);
    }

    public interface IDataSourceSetup
    {
        void DisplayConfigurationUI(IntPtr parent);
        bool Validate();
        IDataSourceReader GetReader();
    }

    public interface IDataSourceRegistry
    {
        string RegistryKey { get; set; }
        void InitializeFromRegistry(IDataSourceRegistryProvider provider);
        List<ProviderParameter> GetRegistryInitializationParameters();
        object GetRegistryInterface();
    }

    public interface IDataSourceRegistryProvider
    {
        string Title { get; }
        string RegistryPath { get; }
        string RegistryNavigateUrl { get; }
        IDictionary<string, ConnectionRegistryItem> Items { get; }
        ConnectionRegistryItem Get(string key);
        void Update(string key, ConnectionRegistryItem item);
        void Save(ConnectionRegistryItem item);
        void Delete(ConnectionRegistryItem item);
    }

    public interface IDataSourceRegistryView
    {
        RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state);
        object GetRegistryViewConfigurationInterface();
        RegistryConnectionInfo GetRegistryConnectionInfo();
    }

    public interface IDataSourceSecurityService
    {
        string Key { get; }
        string EncryptValue(string plainText);
        string DecyptValue(string cipherText);
    }

    public interface IValueStoreService
    {
        string ServiceUrl { get; }
        T GetValue<T>(string key);
        T GetValue<T>(string key, T defaultValue);
        void SetValue<T>(string key, T value);
        void DeleteValue(string key);
    }

    public interface IDataSourceLog
    {
        int ErrorCount { get; }
        void LogEvent(LogSeverity severity, string source, string message, string stacktrace = null, string context = null);
    }

    public interface IDataSourceLookup
    {
        DataTableStore GetLookupTable(DataLookupSource source, List<string> columns);
    }

    public interface IDataSourceLookupIncremental
    {
        object GetLookupValue(DataLookupSource source, string column, IDictionary<string, object> conditions);
    }

    public interface ITraceWriter
    {
        void Write(object obj);
        void Write(string s);
        void Write(string format, params object[] args);
        void WriteLine(object obj);
        void WriteLine(string s);
        void WriteLine(string format, params object[] args);
        void TraceError(string message);
        void TraceError(string format, params object[] args);
        void TraceInformation(string message);
        void TraceInformation(string format, params object[] args);
        void TraceWarning(string message);
        void TraceWarning(string format, params object[] args);
    }

    public interface ILicenseValidator
    {
        LicenseValidatorResponse Validate(LicenseValidatorRequest request);
    }


    /// <summary>Kinds of log entries (the same levels as <see cref="LogSeverity"/>).</summary>
    public enum LogEntryType
    {
        Information = LogSeverity.Information,
        Warning = LogSeverity.Warning,
        Error = LogSeverity.Error
    }
}
