/*
 * Turns an action string from the UI into a new UIAction object, which the caller then runs
 * through ExecuteAppAction. Both overloads end in one switch, and each call builds a fresh
 * instance, so actions keep no state between calls. Other actions also call back into this factory
 * by string: ActionFileClose asks for "File.Save", and ActionFileNew and ActionFileOpen ask for
 * "File.Close". Renaming a case string therefore changes their behaviour too.
 */
namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionFactory
    {
        /// <summary>
        /// Passes a null tag. Only the "RecentFiles." case reads the tag, so every other action is
        /// built the same way by either overload.
        /// </summary>
        public static UIAction GetAction(string actionParameter)
        {
            return ActionFactory.GetAction(actionParameter, (string) null);
        }

        /// <summary>
        /// Matches actionParameter exactly and case-sensitively against each case label. A string
        /// that matches none, including null, falls to the default branch rather than throwing.
        /// </summary>
        public static UIAction GetAction(string actionParameter, string tag)
        {
            switch (actionParameter)
            {
                case "Sync.Changes":
                    return new ActionSyncChanges();
                case "File.New":
                    return new ActionFileNew();
                case "File.Open":
                    return new ActionFileOpen();
                case "File.Save":
                    return new ActionFileSave();
                case "File.SaveAs":
                    return new ActionFileSaveAs();
                case "File.Properties":
                    return new ActionFileProperties();
                case "File.SyncMode":
                    return new ActionFileSyncMode();
                case "File.ChangeConnectionLibrary":
                    return new ActionFileChangeConnectionLibrary();
                case "File.InstallDataConnector":
                    return new ActionFileInstallDataConnector();
                // Two labels share one target here and in the pairs below, so either spelling of
                // the command yields the same action type.
                case "View.DynamicColumnsWindow":
                case "View.DynamicColumns":
                    return new ActionViewDynamicColumns();
                case "View.ProjectAutomationWindow":
                case "View.ProjectAutomation":
                    return new ActionViewProjectAutomation();
                case "View.ConnectionLibrary":
                    return new ActionViewConnectionLibrary();
                case "Tools.CreateSharePointList":
                    return new ActionCreateSharePointList();
                case "Tools.CreateSharePointColumn":
                    return new ActionCreateSharePointColumn();
                case "Tools.CreateExcelSheet":
                    return new ActionCreateExcelSheet();
                case "Tools.CreateOpenXmlExcelSheet":
                    return new ActionCreateOpenXmlExcelSheet();
                case "Tools.CreateCSVFile":
                    return new ActionCreateCSVFile();
                case "Tools.CreateSQLTable":
                    return new ActionCreateSqlTable();
                case "Tools.CreateAccessTable":
                    return new ActionCreateAccessTable();
                case "Tools.CreateXmlDataSet":
                    return new ActionCreateXmlDataSet();
                case "Tools.CreateSqlCeDatabase":
                    return new ActionCreateSqlCeDatabase();
                case "Tools.CreateNullDatasource":
                    return new ActionCreateNullDataSource();
                case "Tools.CreateStaticDatasource":
                    return new ActionCreateStaticDataSource();
                case "Tools.CreateAzureTable":
                    return new ActionCreateAzureTable();
                case "Tools.CreateSqliteDatabase":
                    return new ActionCreateSqliteDatabase();
                case "Tools.CreateAmazonSimpleDBDomain":
                    return new ActionCreateAmazonSimpleDBDomain();
                // The web store table command and the app command both build the same
                // ActionCreateWebStoreList object.
                case "Tools.CreateWebStoreTable":
                case "Tools.CreateOuvviApp":
                    return new ActionCreateWebStoreList();
                case "Tools.CreateEmailDataset":
                    return new ActionCreateEmailDataset();
                case "Tools.CreateMappingRule":
                    return new ActionCreateMappingRule();
                case "Tools.OpeninRunTool":
                    return new ActionToolsOpenInRunTool();
                case "Tools.SwapSides":
                    return new ActionToolsSwapSides();
                case "Tools.OpenConnectionLibraryFolder":
                    return new ActionOpenConnectionLibraryFolder();
                case "Tools.OpenSchemaCacheFolder":
                    return new ActionOpenSchemaCacheFolder();
                case "Tools.OpenConnectorFolder":
                    return new ActionOpenConnectorFolder();
                case "Tools.CreateDataProviderVSProject":
                    return new ActionCreateDataProviderVSProject();
                case "Tools.EncryptionKeys":
                    return new ActionToolsEncryptionKeys();
                case "Data.CompareAB":
                    return new ActionCompareDataAB();
                case "Data.CompareBA":
                    return new ActionCompareDataBA();
                // File.Close builds an action that only prompts about unsaved changes;
                // ActionFileNew and ActionFileOpen use it as a guard before replacing the project.
                case "File.Close":
                    return new ActionFileClose();
                case "File.Exit":
                    return new ActionFileExit();
                case "Help.About":
                    return new ActionHelpAbout();
                case "Help.ActivateLicense":
                    return new ActionHelpActivateLicense();
                case "Help.Contents":
                    return new ActionHelpContents();
                case "Help.Support":
                    return new ActionHelpSupport();
                case "Help.CheckUpdates":
                    return new ActionHelpCheckUpdates();
                // The label ends with a dot and must match as written. The tag is what
                // ActionFileOpenRecent receives, and it is null when the one-argument overload is
                // used.
                case "RecentFiles.":
                    return new ActionFileOpenRecent(tag);
                case "Sync.ExportResults":
                    return new ActionSyncExportResults();
                case "Sync.ExportResultsXml":
                    return new ActionSyncExportResultsXml();
                // The convert command and the use command both return the same grouping action.
                case "Tools.ConvertToGroupandAggregateProject":
                case "Tools.UseProjectwithAnalysisGrouping":
                    return new ActionUseProjectwithAnalysisGrouping();
                // Applying a mapping rule builds ActionMappingRule, a different type from the
                // ActionCreateMappingRule built for Tools.CreateMappingRule above.
                case "Tools.ApplyMappingRule":
                    return new ActionMappingRule();
                case "Tools.OuvviDeploymentManager":
                    return new ActionToolsOuvviDeploymentManager();
                case "Tools.OuvviOnlineAgentManager":
                    return new ActionToolsOuvviOnlineAgentManager();
                case "Tools.SQLQueryTool":
                    return new ActionToolsSqlQueryTool();
                // Unrecognised strings still produce an action object, ActionUnknown, holding the
                // original string, so callers get a non-null result for any input.
                default:
                    return new ActionUnknown(actionParameter);
            }
        }
    }
}
