namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Used to communicate to the Menu to run internal SQL Tools Commands.
    /// </summary>
    public enum MenuActionCommand
    {
        /// <summary>File New Command.</summary>
        FileNew = 0,
        /// <summary>File Open Command.</summary>
        FileOpen = 1,
        /// <summary>File Save Command.</summary>
        FileSave = 2,
        /// <summary>File SaveAs Command.</summary>
        FileSaveAs = 3,
        /// <summary>File Print Command.</summary>
        FilePrint = 4,
        /// <summary>File Print Preview Command.</summary>
        FilePrintPreview = 5,
        /// <summary>File Print Options Command.</summary>
        FilePrintOptions = 6,
        /// <summary>File Connect Command.</summary>
        FileConnect = 7,
        /// <summary>File Server Connect Command.</summary>
        FileServerConnect = 8,
        /// <summary>File Server Properties Command.</summary>
        FileServerConnectProperties = 9,
        /// <summary>File Refresh Command.</summary>
        FileRefresh = 10,
        /// <summary>File Exit Command.</summary>
        FileExit = 11,
        /// <summary>Edit Find Replace Command.</summary>
        EditFindReplace = 12,
        /// <summary>Edit Cut Command.</summary>
        EditCut = 13,
        /// <summary>Edit Copy Command.</summary>
        EditCopy = 14,
        /// <summary>Edit Paste Command.</summary>
        EditPaste = 15,
        /// <summary>Query Clear Command.</summary>
        QueryClear = 16,
        /// <summary>Query Check Query Command.</summary>
        QueryCheck = 17,
        /// <summary>Query Run Command.</summary>
        QueryRun = 18,
        /// <summary>Server Command.</summary>
        Server = 19,
        /// <summary>Server Logins Command.</summary>
        ServerLogins = 20,
        /// <summary>Server Databases Command.</summary>
        ServerDatabases = 21,
        /// <summary>Server Refresh Command.</summary>
        ServerRefresh = 22,
        /// <summary>Database Command.</summary>
        Database = 23,
        /// <summary>Database New Command.</summary>
        DatabaseNew = 24,
        /// <summary>Database Users Command.</summary>
        DatabaseUsers = 25,
        /// <summary>Database Roles Command.</summary>
        DatabaseRoles = 26,
        /// <summary>Database Backup Command.</summary>
        DatabaseBackup = 27,
        /// <summary>Database Restore Command.</summary>
        DatabaseRestore = 28,
        /// <summary>Database Refresh Command.</summary>
        DatabaseRefresh = 29,
        /// <summary>Database Drop Command.</summary>
        DatabaseDrop = 30,
        /// <summary>Database Attach Command.</summary>
        DatabaseAttach = 31,
        /// <summary>Database Detach Command.</summary>
        DatabaseDetach = 32,
        /// <summary>Database Difference Command.</summary>
        DatabaseDifference = 33,
        /// <summary>Database Import Tables Command.</summary>
        DatabaseImportTables = 34,
        /// <summary>Database Script Command.</summary>
        DatabaseScript = 35,
        /// <summary>Table New Command.</summary>
        TableNew = 36,
        /// <summary>Table Open Command.</summary>
        TableOpen = 37,
        /// <summary>Table Open10 Command.</summary>
        TableOpen10 = 38,
        /// <summary>Table Open100 Command.</summary>
        TableOpen100 = 39,
        /// <summary>Table Open1000 Command.</summary>
        TableOpen1000 = 40,
        /// <summary>Table Open25Percent Command.</summary>
        TableOpen25Percent = 41,
        /// <summary>Table Open50Percent Command.</summary>
        TableOpen50Percent = 42,
        /// <summary>Table Open75Percent Command.</summary>
        TableOpen75Percent = 43,
        /// <summary>Table Design Command.</summary>
        TableDesign = 44,
        /// <summary>Table Design Indexes Command.</summary>
        TableDesignIndexes = 45,
        /// <summary>Table Design Constraints Command.</summary>
        TableDesignConstraints = 46,
        /// <summary>Table Design Foreign Keys Command.</summary>
        TableDesignForeignKeys = 47,
        /// <summary>Table Drop Command.</summary>
        TableDrop = 48,
        /// <summary>Table Drops Command.</summary>
        TableDrops = 49,
        /// <summary>Table Indexes Command.</summary>
        TableIndexes = 50,
        /// <summary>Table Refresh Command.</summary>
        TableRefresh = 51,
        /// <summary>View Open Command.</summary>
        ViewOpen = 52,
        /// <summary>View Design Command.</summary>
        ViewDesign = 53,
        /// <summary>View Script Command.</summary>
        ViewScript = 54,
        /// <summary>View Drop Command.</summary>
        ViewDrop = 55,
        /// <summary>View Drops Command.</summary>
        ViewDrops = 56,
        /// <summary>Procedure New Command.</summary>
        ProcedureNew = 57,
        /// <summary>Procedure Design Command.</summary>
        ProcedureDesign = 58,
        /// <summary>Procedure Script Command.</summary>
        ProcedureScript = 59,
        /// <summary>Procedure Drop Command.</summary>
        ProcedureDrop = 60,
        /// <summary>Procedure Drops Command.</summary>
        ProcedureDrops = 61,
        /// <summary>Function New Command.</summary>
        FunctionNew = 62,
        /// <summary>Function Design Command.</summary>
        FunctionDesign = 63,
        /// <summary>Function Script Command.</summary>
        FunctionScript = 64,
        /// <summary>Function Drop Command.</summary>
        FunctionDrop = 65,
        /// <summary>Function Drops Command.</summary>
        FunctionDrops = 66,
        /// <summary>Trigger New Command.</summary>
        TriggerNew = 67,
        /// <summary>Trigger Design Command.</summary>
        TriggerDesign = 68,
        /// <summary>Trigger Script Command.</summary>
        TriggerScript = 69,
        /// <summary>Trigger Drop Command.</summary>
        TriggerDrop = 70,
        /// <summary>Help About Command.</summary>
        HelpAbout = 71,
        /// <summary>Help Web Command.</summary>
        HelpWebsite = 72,
        /// <summary>Help Activate Command.</summary>
        HelpActivateLicense = 73,
        /// <summary>Help Online Command.</summary>
        HelpOnline = 74,
        /// <summary>Help Command.</summary>
        HelpFile = 75,
        /// <summary>Help Reference Command.</summary>
        HelpReference = 76,
        /// <summary>Help Get Trial License Command.</summary>
        HelpGetTrialLicense = 77,
        /// <summary>Help Online Store Buy Command.</summary>
        HelpBuyOnline = 78,
        /// <summary>Templates Command. Allows you to run a template from the menu.</summary>
        Templates = 79,
        /// <summary>New Template Command.</summary>
        TemplateNew = 80,
        /// <summary>Design Template Command.</summary>
        TemplateDesign = 81,
        /// <summary>Delete Template Command.</summary>
        TemplateDelete = 82,
        /// <summary>Run Template Command.</summary>      
        TemplateRun = 83,
        /// <summary>Option Command.</summary>
        Options = 84,
        /// <summary>Import DataSet Command.</summary>
        ImportDataSet = 85,
        /// <summary>New GUIDs Command.</summary>
        ToolsNewGuid = 86,
        /// <summary>Create Schedule Command.</summary>
        ToolsCreateSchedule = 87,
        /// <summary>Show Schema Window Command.</summary>
        ShowSchemaWindow = 88,
        /// <summary>Show Template Window Command.</summary>
        ShowTemplateWindow = 89,
        /// <summary>Duplicate Query Designer window state and show it.</summary>
        QueryDesign = 90,
        /// <summary>Remove server from registered servers list.</summary>
        ServerRemove = 91,
        /// <summary>Rename a server.</summary>
        ServerRename = 92,
        /// <summary>Show server processes in query window.</summary>
        ServerProcesses = 93,
        /// <summary>Exports the result toolbars to a cleaner xml format.</summary>
        ExportToolbar = 94,
        /// <summary>Selects the TagPageWindow (Useful when activated from a Shortcut).</summary>
        SelectWindow = 95,
        /// <summary>Intellisense</summary>
        Intellisense,
        /// <summary>Synonym Script</summary>
        SynonymScript,
        /// <summary>Synonym Design</summary>
        SynonymDesign,
        /// <summary>Synonym Drop</summary>
        SynonymDrop,
        /// <summary>View Server Log</summary>
        ViewServerLog,
        /// <summary>Refresh Server Log</summary>
        ServerLogsRefresh,
        /// <summary>Compare Data</summary>
        CompareData,
        DataBaseDesign,
        DatabaseAddFile,
        DatabaseDataDifference,
        DatabaseDropFile,
        DatabaseScriptObject,
        Execute,
        FileSaveAll,
        FileServerRefresh,
        OperationAbout,
        OperationClear,
        OperationOptions,
        OperationWebsite,
        QueryExecutionPlan,
        RefreshDatabaseObjects,
        RefreshSchema,
        RefreshServerLog,
        RefreshTableObject,
        Save,
        ScriptFileAdd,
        SqlExecute,
        TableExecuteRows,
        TableExecuteRowsTop10,
        TableExecuteRowsTop100,
        TableExecuteRowsTop1000,
        TableExecuteRowsTopPer25,
        TableExecuteRowsTopPer50,
        TableExecuteRowsTopPer75,
        TableScript,
        TemplateNewFolder,
        TemplateNewTemplate,
        ToolbarAlter,
        ToolbarCreate,
        ToolbarDesign,
        ToolbarDrop,
        ToolbarExecuteFunction,
        ToolbarOpen,
        ToolbarScript,
        ToolbarScriptDataTable,
        ToolbarSelectTops,
        ToolsImportExportWizard,
        ToolsModifyConnection,
        ToolsSynchronizeView,
        ViewExecuteRows,
        ViewSchemaWindow,
        ViewTemplateWindow,
        /// <summary>Same command as OperationAbout, under the name the main form uses.</summary>
        FileAbout = OperationAbout,
        /// <summary>Same command as FileConnect, under the name the main form uses.</summary>
        FileNewServer = FileConnect,
        /// <summary>Same command as SelectWindow, under the name the main form uses.</summary>
        FocusWindow = SelectWindow,
        /// <summary>Same command as TemplateDesign, under the name the main form uses.</summary>
        QueryEditTemplate = TemplateDesign,
        /// <summary>Same command as SqlExecute, under the name the main form uses.</summary>
        QueryExecute = SqlExecute,
        /// <summary>Same command as FileNew, under the name the main form uses.</summary>
        QueryNewWindow = FileNew,
    }
}
