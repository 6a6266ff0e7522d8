using System;

namespace Belverel.Console.Library.Configuration
{
    /// <summary>
    /// Names of the settings kept in the Configuration table; the setting is stored under the name.
    /// </summary>
    public enum SettingKey
    {
        Administrator,
        AdministratorContactName,
        AgentMaintenanceServiceInterval,
        AgentServiceInterval,
        AllowExportStep,
        AlwaysCreateDeltaChangeSets,
        AppName,
        AppTitle,
        BackgroundServiceLoopTimeout,
        Certificate,
        ClientImportVersion,
        ConnectionLibraryPath,
        ConsoleSmsServicePassword,
        ConsoleSmsServiceUsername,
        DataSyncEngineServiceUrl,
        DataSyncProjectRoot,
        DataSyncSnapshotPath,
        DataSyncSolutionRoot,
        DataSyncSsisApplicationPath,
        DefaultProjectView,
        DefaultRetryCount,
        DelayThreshold,
        EnableDataCompareChangeSetShare,
        EnableDataSyncProjectXmlEditor,
        EnableDataSyncRawEditor,
        EndOfDay,
        ExecutionContext,
        GENERAL_CONNECTORS_TITLE,
        GENERAL_LOG_DELETE_TOP,
        GENERAL_QUEUE_TIMEOUT,
        GENERAL_RETRY_COUNT,
        GENERAL_TRIGGER_QUEUE_TIMEOUT,
        GetServerTimezone,
        GraphClientId,
        GraphClientSecret,
        GraphEmailClientId,
        GraphEmailClientSecret,
        GraphEmailMailbox,
        GraphEmailTenantId,
        GraphMailbox,
        GraphTenantId,
        HttpUrlHost,
        Internal_Interaction_UserAccessKey,
        Internal_Server_ApplicationName,
        Key,
        LastTriggerConfigChange,
        LicenseClientId,
        LicenseDocument,
        LicenseKey,
        Locale,
        LogDeleteBatchSize,
        LogExpiry,
        LogLevel,
        MessageQueueRetryCount,
        MessageQueueSleep,
        MessageQueueThreadSleep,
        MessageQueueTimeout,
        NonAdminExport,
        OAuthAuthoriseUrl,
        OAuthClientId,
        OAuthRedirectUrl,
        OAuthResource,
        OAuthTokenUrl,
        OperationLongPollTimeout,
        ProjectsLayout,
        SMTPPassword,
        SMTPPort,
        SMTPServer,
        SMTPServerName,
        SMTPServerPassword,
        SMTPServerPort,
        SMTPServerUserName,
        SMTPUseSSL,
        SMTPUsername,
        SaveChangesets,
        SchemaVersion,
        ServerAllowControl,
        ServiceLoopTimeout,
        ServiceName,
        StartOfDay,
        StudioProjectSolutionStorePath,
        SupportEmail,
        SupportPhone,
        Theme,
        TimeZoneIana,
        Timezone,
        TriggerMessageQueueTimeout,
        UseGraphEmail,
        UserCanExportProjects,
        WebServicesMaxSizeIndividualResult
    }
}

namespace Belverel.Console.Library.Entities
{
    /// <summary>
    /// Names of the settings kept in the SystemSettings table.
    /// </summary>
    public enum SystemSettingKey
    {
        AAD,
        AADClientID,
        AADCodeVerify,
        AADRedirectUrl,
        AADTenantID,
        AllowedIps,
        AuthMode,
        AuthenticationMode,
        CoreClienid,
        CoreLicenseDocument,
        CoreLicenseKey,
        EncryptionCertificate,
        EncryptionKey,
        EncryptionServiceCertificateEncryptionKey,
        EncryptionServiceCertificateName,
        InstanceId,
        LicenseClientID,
        LicenseClientId,
        LicenseDocument,
        LicenseKey,
        OAuthSecretKey,
        SharedKey,
        WebACLList
    }

    /// <summary>
    /// How a setting is shown, exported and stored.
    /// </summary>
    public enum SettingType
    {
        Boolean,
        Connection,
        Constant,
        Default,
        EncryptString,
        Encrypted,
        EncryptedExportable,
        EncryptedString,
        EncryptedText,
        Environment,
        Exportable,
        Folder,
        General,
        Ini,
        Int32,
        Internal,
        InternalEncrypted,
        List,
        ListBox,
        NumberRange,
        Password,
        Private,
        PrivateConnectionString,
        PrivateEncrypted,
        Public,
        ReadOnly,
        Script,
        Secure,
        SecureString,
        SqlConnection,
        SqlConnectionString,
        String,
        System,
        SystemSecure,
        Text,
        User,
        UserConnectionString,
        UserEncrypted,
        UserExecutionList,
        UserSecure
    }

    [Serializable]
    public class Setting
    {
        public SettingType Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }
}
