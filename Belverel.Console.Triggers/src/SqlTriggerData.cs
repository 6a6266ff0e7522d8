/*
 * Holds the designer-edited settings of a SQL trigger and fills its two drop-down lists. The
 * constructor sets the timeout to a token placeholder and selects SqlClient as the provider. One
 * list is built from registry entries whose data type names a SQL, SQLClient, OleDb or Odbc
 * reader; the other offers three fixed provider names.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using Belverel.DataSync;
using Belverel.DataSync.Providers;

namespace Belverel.Console.Triggers
{
    public class SqlTriggerData
    {
        [Designer(ControlType = DesignerControlType.DropDown, Description = "Connection Library", ListValuesDataSource = typeof(SqlTriggerConnectionLibraryTypeListItems), ListValuesDataSourceAutoPostBack = true, CssClass = "connectionLibrary")]
        public string ConnectionLibrary { get; set; }

        [Designer(ControlType = DesignerControlType.DropDown, Description = "Connection Provider", RequiredField = true, ListValuesDataSource = typeof(SqlConnectionProviderTypeListItems))]
        public string ConnectionProvider { get; set; }

        [Designer(ControlType = DesignerControlType.TokenEditor, Description = "ConnectionString", RequiredField = true)]
        public string ConnectionString { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "CommandTimeOut", RequiredField = true)]
        public string CommandTimeOut { get; set; }

        [Designer(ControlType = DesignerControlType.Command, Description = "Command", RequiredField = true)]
        public string Command { get; set; }

        /// <summary>
        /// CommandTimeOut is a string, so it can hold the token text set here instead of a number.
        /// </summary>
        public SqlTriggerData()
        {
            CommandTimeOut = "{{CommandTimeOut}}";
            ConnectionProvider = "SqlClient";
        }
    }

    public class SqlTriggerConnectionLibraryTypeListItems : DesignerListCollection
    {
        public SqlTriggerConnectionLibraryTypeListItems(IDataService dataService)
        {
            // An item with an empty value and the text "[NotSet]" always heads the list, so the
            // connection library can be left unselected.
            Add(new DesignerListItem() { Value = "", Text = "[NotSet]" });

            foreach (var item in dataService.RegistryListGet())
            {
                // The comparison is exact and case-sensitive on the full assembly-qualified type
                // name. Entries with any other data type are left out.
                if (item.DataType == "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers" ||
                    item.DataType == "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers" ||
                    item.DataType == "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers" ||
                    item.DataType == "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers")
                {
                    // The registry key serves as both the stored value and the shown text.
                    Add(new DesignerListItem() { Value = item.Key, Text = item.Key });
                }
            }
        }
    }

    public class SqlConnectionProviderTypeListItems : DesignerListCollection
    {
        public SqlConnectionProviderTypeListItems(IDataService dataService)
        {
            // The three fixed choices include "SqlClient", the default set in the SqlTriggerData
            // constructor.
            Add(new DesignerListItem() { Value = "SqlClient", Text = "SqlClient" });
            Add(new DesignerListItem() { Value = "OleDb", Text = "OleDb" });
            Add(new DesignerListItem() { Value = "Odbc", Text = "Odbc" });
        }
    }
}
