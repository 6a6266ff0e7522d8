/*
 * Declares what actions may call on the main window and the open project, all as interface
 * members: a dirty flag, the source and destination schemas, compare-result and data-preview
 * display, project creation and saving, tool windows, the application status, and access to the
 * security, token-store and value-store services.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Ado;
using Belverel.DataSync.TokenStore;
using Belverel.DataSync.Studio.Interfaces;

namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// Operations that actions use to read and change the main window and the open project
    /// (the members FMain implements).
    /// </summary>
    interface IUIContext
    {
        void Dirty(bool value);

        bool IsDirty();

        void Close();

        Control MainForm { get; }

        RecentFileManager RecentManager { get; }

        DataSchema GetDataSchema(bool includeUnMapped);

        DataSchema SourceSchema { get; }

        DataSchema DestSchema { get; }

        void ClearCompareResults();

        /// <summary>
        /// Takes the comparison, the automation instance, three separate message lists and the
        /// statistics in one call, so the results are handed to the display together.
        /// </summary>
        void DisplayCompareResults(DataCompare dc, ProjectAutomationBase automation, List<string> errorList, List<string> warningList, List<string> informationList, DataStatistic statistics);

        ProjectAutomationBase GetAutomationInstance();

        void UpdateDataSourceAPropertyGrid();

        void UpdateDataSourceBPropertyGrid();

        void UpdateAssemblies();

        IDataSourceSecurityService GetSecurityService();

        ITokenStoreService GetTokenStoreService();

        IValueStoreService GetValueStoreService();

        List<ProjectProperty> ProjectProperties { get; }

        void RefreshConnectionLibrary();

        void ChangeConnectionLibrary(string path);

        void LoadDataDestination(IDataSourceReader datasource);

        void LoadDataSource(IDataSourceReader datasource);

        void LoadMap(DataSchema schema);

        /// <summary>
        /// Takes every project setting, both readers and the map as arguments, so a caller supplies
        /// a complete project in a single call.
        /// </summary>
        void NewProject(string fileName, string name, string version, bool ignoreCase, bool ignoreWhiteSpace, bool ignoreInvalidXmlChars, string syncOption, bool syncFailOnError, bool emptyStringAndNullAreEqual, IDataSourceReader source, IDataSourceReader dest, DataSchema map);

        void SaveProject(string fileName);

        string GetSourceTransformCode();

        string GetAutomationCode();

        ISyncChanges GetSyncChanges();

        /// <summary>
        /// Takes a DataSchemaSide, as DisplayDataPreview does, so one pair of methods serves either
        /// side.
        /// </summary>
        void ClearDataPreview(DataSchemaSide side);

        void DisplayDataPreview(DataTableStore dt, DataSchemaSide side);

        /// <summary>
        /// Gets the provider factory, connection string, quote characters and parameter marker as
        /// arguments, so the tool receives these connection and SQL syntax details from its caller.
        /// </summary>
        void DisplaySqlQueryTool(AdoDbProviderFactory providerFactory, string connectionString, string startQuoteChar, string endQuoteChar, string parameterMarker);

        void DisplaySqlTableTool(DataSchema schema);

        void UpdateStartScreen();

        void ShowDynamicColumnsWindow();

        void ShowProjectAutomationWindow();

        void ShowConnectionLibraryWindow(bool force);

        string GetSyncMode();

        void SetApplicationStatus(string status);

        void LicenseRefresh();
    }
}
