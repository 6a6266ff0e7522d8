using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Belverel.DataSync.Compiler;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Ado;

namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// Operations that actions use to read and change the main window and the open project.
    /// </summary>
    interface IUIContext
    {
        /// <summary>
        /// Marks the project as changed when value is true, or as unchanged when false.
        /// </summary>
        void Dirty(bool value);

        void Close();
          
        Form MainForm { get; }

        /// <summary>
        /// With includeUnMapped true, the schema also holds columns that are not mapped.
        /// </summary>
        DataSchema GetDataSchema(bool includeUnMapped);

        DataSchema SourceSchema { get; }

        DataSchema DestSchema { get; }

        global::RecentFileList RecentManager { get; }

        void ClearCompareResults();

        /// <summary>
        /// The three lists hold errors, warnings and information messages, shown together with the
        /// compare result.
        /// </summary>
        void DisplayCompareResults(DataCompare dc, ProjectAutomationBase automation, List<string> errorList, List<string> warningList, List<string> informationList, global::ExecutionOptions statistic);

        /// <summary>
        /// One overload picks the preview pane by schema side, the other by key and title.
        /// </summary>
        void DisplayDataPreview(DataTableStore dt, DataSchemaSide label, string infoText);

        void DisplayDataPreview(DataTableStore dt, string key, string title, string infoText);

        void ClearDataPreview(DataSchemaSide label);

        /// <summary>
        /// Sets the given reader as the destination data source.
        /// </summary>
        void LoadDataDestination(IDataSourceReader datasource);

        void LoadDataSource(IDataSourceReader datasource);

        void LoadMap(DataSchema schema);

        /// <summary>
        /// The flags control case and whitespace handling, invalid XML characters, and whether an
        /// empty string equals null.
        /// </summary>
        void NewProject(string fileName, string name, string version, bool ignoreCase, bool ignoreWhiteSpace, bool ignoreInvalidXmlChars, string syncOption, bool syncFailOnError, bool emptyStringAndNullAreEqual, IDataSourceReader source, IDataSourceReader dest, DataSchema map);

        void SaveProject(string fileName);

        string GetAutomationCode();

        void UpdateDataSourceAPropertyGrid();

        void UpdateDataSourceBPropertyGrid();

        void RefreshDataSourceA();

        void RefreshDataSourceB();

        void UpdateAssemblies();

        void ShowDynamicColumnsWindow();

        void ShowProjectAutomationWindow();

        void ShowJsonDesignerWindow();

        void ShowExceptionWindow(Exception e);

        /// <summary>
        /// When force is true the library window is shown even when it might otherwise not be.
        /// </summary>
        void ShowConnectionLibraryWindow(bool force);

        void SetApplicationStatus(string status);

        List<ProjectProperty> ProjectProperties { get; }

        /// <summary>
        /// Refresh a Connection from the Library
        /// </summary>
        void RefreshConnectionLibrary();

        /// <summary>
        /// Change the Connection Library File
        /// </summary>
        void ChangeConnectionLibrary(string path);

        /// <summary>
        /// The quote characters and parameter marker let the tool build SQL for the given provider.
        /// </summary>
        void DisplaySqlQueryTool(AdoDbProviderFactory providerFactory, string connectionString, string startQuoteChar, string endQuoteChar, string parameterMarker);

        void DisplaySqlTableTool(DataSchema schema);

        void LicenseRefresh();

        /// <summary>
        /// Sign into Ouvvi as the active user
        /// </summary>
        bool DoOuvviSignIn(string url, Control callback);

        /// <summary>
        /// Sign out of Ouvvi for the active user
        /// </summary>
        bool DoOuvviSignOut(string url, Control callback);
    }
}
