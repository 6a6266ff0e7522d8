using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Settings for a step that starts a SQL Server Agent job by name.
    /// </summary>
    public class SqlJobStepData
    {
        /// <summary>
        /// Gets or sets the connection to use from the Connection Library.
        /// </summary>
        [Designer(ControlType = DesignerControlType.DropDown, Description = "Connection Library", ListValuesDataSource = typeof(SqlJobStepConnectionLibraryTypeListItems), ListValuesDataSourceAutoPostBack = true, CssClass = "connectionLibrary")]
        public string ConnectionLibrary { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        [Designer(ControlType = DesignerControlType.PasswordTextBox, Description = "Connection String", RequiredField = true)]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the command timeout in seconds.
        /// </summary>
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Command Timeout", RequiredField = true)]
        public string CommandTimeOut { get; set; }

        /// <summary>
        /// Gets or sets the job name.
        /// </summary>
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Job Name", RequiredField = true)]
        public string JobName { get; set; }

        public SqlJobStepData()
        {
            // The timeout stays a token so it can be expanded when the step runs.
            CommandTimeOut = "{{CommandTimeOut}}";
        }
    }

    /// <summary>
    /// Connection library choices for the job step; the first entry, with an empty value and shown
    /// as [NotSet], means no library is used.
    /// </summary>
    public class SqlJobStepConnectionLibraryTypeListItems : DesignerListCollection
    {
        public SqlJobStepConnectionLibraryTypeListItems(IDataService dataService)
        {
            this.Add(new DesignerListItem() { Value = "", Text = "[NotSet]" });

            foreach (RegistryItem item in dataService.RegistryListGet())
            {
                // Only registry items whose type name exactly matches this SQLClient reader are
                // listed.
                if (item.DataType == "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers")
                {
                    this.Add(new DesignerListItem() { Value = item.Key, Text = item.Key });
                }
            }
        }
    }
}
