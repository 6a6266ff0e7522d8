/*
 * Holds the project's synchronisation settings in one shared instance returned by GetInstance.
 * Each value sits behind a plain getter and setter with no validation or change notice, so other
 * code reads what was last stored, such as ImportSchemaAction checking for a source reader.
 * Reference-type values start as null unless a field initializer sets them, and collections are
 * kept by reference, so changes made later through the caller's reference show through the getter.
 */
using System;
using System.Collections.Generic;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.TokenStore;

internal sealed class SyncSettings
{
    /// <summary>
    /// Created on the first GetInstance call and reused after that.
    /// </summary>
    private static SyncSettings instance;
    private SynchronisationOption synchronisationOption;
    private SynchronisationProjectExecutionMode executionMode;
    private PromptChoice projectOptions;
    private bool includeDeleted;
    private bool dryRun;
    private DuplicateKeyMode duplicateKeyMode;
    private Guid projectId;
    private bool isEnabled;
    private string sourceName;
    private string destinationName;
    private string keyColumn;
    private string filterExpression;
    private IDataSourceReader sourceReader;
    private IDataSourceReader destinationReader;
    private string projectDescription;
    private ICollection<DataLookup> lookups;
    private ICollection<DataCalculatedColumn> calculatedColumns;
    private List<ProjectProperty> projectProperties;
    private ICollection<string> ignoredColumns;
    private string projectPath;
    private IDataSourceRegistryProvider registryProvider;
    private string workspaceName;
    private IValueStoreService valueStore;
    private LicenseInfo context;
    private IDataSourceSecurityService securityService;
    /// <summary>
    /// These three flags start true, unlike the other bool fields, which start false.
    /// </summary>
    private bool showPreview = true;
    private bool validateOnSave = true;
    private bool autoStart = true;
    /// <summary>
    /// A file-based token store is present from construction, so GetTokenStore is non-null until
    /// SetTokenStore replaces it.
    /// </summary>
    private ITokenStoreService tokenStore = new FileTokenStoreService();

    /// <summary>
    /// The constructor runs before any setter, so SetCertificateMode always receives false here; a
    /// later SetIncludeDeleted does not call it again.
    /// </summary>
    public SyncSettings()
    {
        this.SetIsEnabled(false);
        CertificateValidation.SetCertificateMode(this.GetIncludeDeleted());
    }

    /// <summary>
    /// The public constructor remains usable, and each extra instance repeats the certificate-mode
    /// call.
    /// </summary>
    public static SyncSettings GetInstance()
    {
        if (instance == null)
        {
            instance = new SyncSettings();
        }
        return instance;
    }

    public Guid GetProjectId()
    {
        return this.projectId;
    }

    /// <summary>
    /// Remains Guid.Empty until a value is set.
    /// </summary>
    public void SetProjectId(Guid value)
    {
        this.projectId = value;
    }

    public bool GetIsEnabled()
    {
        return this.isEnabled;
    }

    public void SetIsEnabled(bool value)
    {
        this.isEnabled = value;
    }

    public SynchronisationOption GetSynchronisationOption()
    {
        return synchronisationOption;
    }

    /// <summary>
    /// Enum settings hold their zero value until set.
    /// </summary>
    public void SetSynchronisationOption(SynchronisationOption value)
    {
        synchronisationOption = value;
    }

    public SynchronisationProjectExecutionMode GetExecutionMode()
    {
        return executionMode;
    }

    public void SetExecutionMode(SynchronisationProjectExecutionMode value)
    {
        executionMode = value;
    }

    public bool GetShowPreview()
    {
        return showPreview;
    }

    public void SetShowPreview(bool value)
    {
        showPreview = value;
    }

    public string GetSourceName()
    {
        return this.sourceName;
    }

    /// <summary>
    /// Strings are stored as given, null or empty included, with no trimming.
    /// </summary>
    public void SetSourceName(string value)
    {
        this.sourceName = value;
    }

    public string GetDestinationName()
    {
        return this.destinationName;
    }

    public void SetDestinationName(string value)
    {
        this.destinationName = value;
    }

    public string GetKeyColumn()
    {
        return this.keyColumn;
    }

    public void SetKeyColumn(string value)
    {
        this.keyColumn = value;
    }

    public string GetFilterExpression()
    {
        return this.filterExpression;
    }

    public void SetFilterExpression(string value)
    {
        this.filterExpression = value;
    }

    public bool GetValidateOnSave()
    {
        return validateOnSave;
    }

    public void SetValidateOnSave(bool value)
    {
        validateOnSave = value;
    }

    public bool GetAutoStart()
    {
        return autoStart;
    }

    public void SetAutoStart(bool value)
    {
        autoStart = value;
    }

    public bool GetIncludeDeleted()
    {
        return this.includeDeleted;
    }

    public void SetIncludeDeleted(bool value)
    {
        this.includeDeleted = value;
    }

    public bool GetDryRun()
    {
        return this.dryRun;
    }

    public void SetDryRun(bool value)
    {
        this.dryRun = value;
    }

    public DuplicateKeyMode GetDuplicateKeyMode()
    {
        return this.duplicateKeyMode;
    }

    public void SetDuplicateKeyMode(DuplicateKeyMode value)
    {
        this.duplicateKeyMode = value;
    }

    public PromptChoice GetProjectOptions()
    {
        return projectOptions;
    }

    public void SetProjectOptions(PromptChoice value)
    {
        projectOptions = value;
    }

    /// <summary>
    /// Null until set; ImportSchemaAction refuses to run while this is null.
    /// </summary>
    public IDataSourceReader GetSourceReader()
    {
        return this.sourceReader;
    }

    public void SetSourceReader(IDataSourceReader value)
    {
        this.sourceReader = value;
    }

    public IDataSourceReader GetDestinationReader()
    {
        return this.destinationReader;
    }

    public void SetDestinationReader(IDataSourceReader value)
    {
        this.destinationReader = value;
    }

    public string GetProjectDescription()
    {
        return this.projectDescription;
    }

    public void SetProjectDescription(string value)
    {
        this.projectDescription = value;
    }

    public ICollection<DataLookup> GetLookups()
    {
        return this.lookups;
    }

    /// <summary>
    /// Stores the caller's collection itself, not a copy.
    /// </summary>
    public void SetLookups(ICollection<DataLookup> value)
    {
        this.lookups = value;
    }

    public ICollection<DataCalculatedColumn> GetCalculatedColumns()
    {
        return this.calculatedColumns;
    }

    public void SetCalculatedColumns(ICollection<DataCalculatedColumn> value)
    {
        this.calculatedColumns = value;
    }

    public List<ProjectProperty> GetProjectProperties()
    {
        return this.projectProperties;
    }

    /// <summary>
    /// Exposes a mutable List, so callers can add or remove properties through the getter.
    /// </summary>
    public void SetProjectProperties(List<ProjectProperty> value)
    {
        this.projectProperties = value;
    }

    public ICollection<string> GetIgnoredColumns()
    {
        return this.ignoredColumns;
    }

    public void SetIgnoredColumns(ICollection<string> value)
    {
        this.ignoredColumns = value;
    }

    public string GetProjectPath()
    {
        return this.projectPath;
    }

    /// <summary>
    /// Stored without normalisation or any check that the path exists.
    /// </summary>
    public void SetProjectPath(string value)
    {
        this.projectPath = value;
    }

    public IDataSourceRegistryProvider GetRegistryProvider()
    {
        return this.registryProvider;
    }

    public void SetRegistryProvider(IDataSourceRegistryProvider value)
    {
        this.registryProvider = value;
    }

    public string GetWorkspaceName()
    {
        return this.workspaceName;
    }

    public void SetWorkspaceName(string value)
    {
        this.workspaceName = value;
    }

    public IValueStoreService GetValueStore()
    {
        return this.valueStore;
    }

    public void SetValueStore(IValueStoreService value)
    {
        this.valueStore = value;
    }

    public LicenseInfo GetContext()
    {
        return this.context;
    }

    /// <summary>
    /// Holds a LicenseInfo despite the field's name.
    /// </summary>
    public void SetContext(LicenseInfo value)
    {
        this.context = value;
    }

    public IDataSourceSecurityService GetSecurityService()
    {
        return this.securityService;
    }

    public void SetSecurityService(IDataSourceSecurityService value)
    {
        this.securityService = value;
    }

    public ITokenStoreService GetTokenStore()
    {
        return this.tokenStore;
    }

    /// <summary>
    /// Replaces the default file token store; null is accepted and later returned by GetTokenStore.
    /// </summary>
    public void SetTokenStore(ITokenStoreService value)
    {
        this.tokenStore = value;
    }
}
