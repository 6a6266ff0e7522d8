/// <summary>
/// Turns a command name into a new action object. The name is tested against looked-up strings from
/// top to bottom, and the first match decides the result. Each call creates a fresh instance.
/// Several names lead to the same action type. A name that matches nothing produces a
/// ShowMessageAction carrying that name, so callers always get an action and never null.
/// </summary>
internal sealed class ProviderFactory
{
    /// <summary>
    /// Passes a null argument, which only the recent-item action receives.
    /// </summary>
    public static ActionBase Create(string name)
    {
        return CreateWithArgument(name, null);
    }

    /// <summary>
    /// The tests use string ==, which is ordinal and case-sensitive. If two lookups returned the
    /// same text, only the earlier branch could ever match.
    /// </summary>
    public static ActionBase CreateWithArgument(string name, string argument)
    {
        if (name == StringLookup.o(-85464446)) return new SyncChangesPrompt();
        if (name == StringLookup.o(-85464209)) return new OpenUrlAction();
        if (name == StringLookup.o(-85464247)) return new OpenRegistryFileCommand();
        if (name == StringLookup.o(-85464231)) return new ProjectSaveAction();
        if (name == StringLookup.o(-85464279)) return new CloseAction();
        if (name == StringLookup.o(-85464263)) return new RemoteJsonSource();
        if (name == StringLookup.o(-85464291)) return new ChangeSetExportAction();
        if (name == StringLookup.o(-85464077)) return new SynchronisationSettingsAction();
        if (name == StringLookup.o(-85464103)) return new SwapMappingAction();
        // This is the only branch that uses argument, for example the entry chosen from a recent
        // list.
        if (name == StringLookup.o(-85464153)) return new OpenRecentAction(argument);
        if (name == StringLookup.o(-85464179)) return new SyncOptionAction();
        if (name == StringLookup.o(-85464167)) return new OpenProductLinkAction();
        if (name == StringLookup.o(-85464987)) return new ChooseFolderAction();
        if (name == StringLookup.o(-85465018)) return new ProjectAutomationAction();
        if (name == StringLookup.o(-85465053)) return new ConnectionDialogAction();
        if (name == StringLookup.o(-85465060)) return new ImportSchemaAction();
        if (name == StringLookup.o(-85464839)) return new OpenGuideAction();
        if (name == StringLookup.o(-85464870)) return new ConnectorInstaller();
        if (name == StringLookup.o(-85464902)) return new ShowColumnsAction();
        if (name == StringLookup.o(-85464934)) return new AddDataSourceAction();
        if (name == StringLookup.o(-85464710)) return new ImportDataSourceAction();
        if (name == StringLookup.o(-85464742)) return new OpenConnectorFolderAction();
        // ShowColumnsAction is also produced above. The same holds for ImportDataSourceAction,
        // ProjectAutomationAction and DataSourceExportAction, each reachable through two names.
        if (name == StringLookup.o(-85464774)) return new ShowColumnsAction();
        if (name == StringLookup.o(-85464804)) return new CsvExportAction();
        if (name == StringLookup.o(-85464602)) return new LaunchToolAction();
        if (name == StringLookup.o(-85464632)) return new ProjectAutomationAction();
        if (name == StringLookup.o(-85464657)) return new ShowConnectionLibraryAction();
        if (name == StringLookup.o(-85464654)) return new ExportToAccessAction();
        if (name == StringLookup.o(-85464687)) return new ExportXmlDataAction();
        if (name == StringLookup.o(-85465484)) return new ConfigureDataSourceAction2();
        if (name == StringLookup.o(-85465509)) return new ApplyMappingRuleAction();
        if (name == StringLookup.o(-85465538)) return new ConfigureDataSourceAction();
        if (name == StringLookup.o(-85465575)) return new CreateEmptyDestinationAction();
        if (name == StringLookup.o(-85465352)) return new ConfigureDestinationAction();
        if (name == StringLookup.o(-85465417)) return new SqlReaderAction();
        if (name == StringLookup.o(-85465448)) return new ImportDataSourceAction();
        if (name == StringLookup.o(-85465219)) return new OpenOptionsAction();
        if (name == StringLookup.o(-85465274)) return new GeneratedAction41();
        if (name == StringLookup.o(-85465145)) return new OpenRegistryFolderAction();
        if (name == StringLookup.o(-85465153)) return new ExportPackageAction();
        if (name == StringLookup.o(-85465999)) return new ShowJsonDesignerAction();
        if (name == StringLookup.o(-85466023)) return new VersionInfoAction();
        if (name == StringLookup.o(-85466100)) return new UnsavedChangesPrompt();
        if (name == StringLookup.o(-85466081)) return new OpenSettingsAction();
        if (name == StringLookup.o(-85465874)) return new ExcelExporter2();
        if (name == StringLookup.o(-85465871)) return new SqlQueryToolAction();
        if (name == StringLookup.o(-85464200)) return new NewProjectAction();
        if (name == StringLookup.o(-85464095)) return new SaveAsCommand();
        if (name == StringLookup.o(-85465381)) return new ExportDataTableAction();
        if (name == StringLookup.o(-85465301)) return new ConfigureAction();
        if (name == StringLookup.o(-85465344)) return new DataSourceSetupAction();
        if (name == StringLookup.o(-85465119)) return new CreateMappingRuleAction();
        if (name == StringLookup.o(-85465193)) return new OpenSchemaCacheAction();
        if (name == StringLookup.o(-85466079)) return new CompareAction();
        if (name == StringLookup.o(-85465896)) return new DataSourceExportAction();
        if (name == StringLookup.o(-85465970)) return new DataSourceExportAction();

        // The fallback keeps the unmatched name and does not throw.
        return new ShowMessageAction(name);
    }
}
