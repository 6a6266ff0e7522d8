/*
 * Holds the designer-bound settings for the SQL command step, together with the two drop-down
 * sources for its connection fields. The connection library list offers registry entries whose
 * DataType names one of four data source reader types, with an empty "[NotSet]" entry first.
 * SqlStepHandler treats that entry as meaning no library.
 */
using System.Data.Common;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using IDataService = Belverel.Console.Library.Interfaces.IDataService;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Every setting is a string, so the timeout stays text until SqlStepHandler parses it.
    /// </summary>
    public class SqlStepData
    {
        /// <summary>
        /// Auto-postback lets the designer refresh the form when a library is chosen, because a
        /// library replaces the provider and connection string at run time.
        /// </summary>
        [DesignerAttribute(ControlType = DesignerControlType.DropDownList, Description = "Connection Library", ListValuesDataSource = typeof(SqlStepConnectionLibraryTypeListItems), ListValuesDataSourceAutoPostBack = true, CssClass = "connectionLibrary")]
        public string ConnectionLibrary { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.DropDownList, Description = "Connection Provider", ListValuesDataSource = typeof(ConnectionProviderTypeListItems))]
        public string ConnectionProvider { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.TextBoxMultiLine, Description = "Connection String", RequiredField = true)]
        public string ConnectionString { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.Textbox, Description = "Command Timeout", RequiredField = true)]
        public string CommandTimeOut { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.TextBoxCode, Description = "SQL Command", RequiredField = true)]
        public string Command { get; set; }

        /// <summary>
        /// The timeout default is a placeholder string. If it is still not an integer when the step
        /// runs, SqlStepHandler leaves the provider's default timeout in place.
        /// </summary>
        public SqlStepData()
        {
            CommandTimeOut = "{{CommandTimeOut}}";
            ConnectionProvider = "SqlClient";
        }
    }

    public class SqlStepConnectionLibraryTypeListItems : DesignerListCollection
    {
        public SqlStepConnectionLibraryTypeListItems(IDataService dataService)
        {
            // Listed first with an empty value. SqlStepHandler skips the library lookup for both
            // "" and "[NotSet]".
            Add(new DesignerListItem { Value = "", Text = "[NotSet]" });

            foreach (RegistryItem item in dataService.RegistryListGet())
            {
                // Each entry uses item.Key as both its value and its text, and the key is later
                // passed to ConnectionRegistryItemGet.
                if (item.DataType == "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers" ||
                    item.DataType == "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers" ||
                    item.DataType == "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers" ||
                    item.DataType == "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers")
                {
                    Add(new DesignerListItem { Value = item.Key, Text = item.Key });
                }
            }
        }
    }

    public class ConnectionProviderTypeListItems : DesignerListCollection
    {
        public ConnectionProviderTypeListItems(IDataService dataService)
        {
            // These three values are the exact strings that SqlStepHandler.GetConnection compares
            // against.
            Add(new DesignerListItem { Value = "SqlClient", Text = "SqlClient"});
            Add(new DesignerListItem { Value = "OleDb", Text = "OleDb" });
            Add(new DesignerListItem { Value = "Odbc", Text = "Odbc" });
        }
    }
}
