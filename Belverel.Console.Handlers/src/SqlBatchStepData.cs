using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using System.Web;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Settings for a SQL batch step, stored as string values that the designer edits and that are
    /// expanded as tokens when the step runs.
    /// </summary>
    public class SqlBatchStepData
    {
        /// <summary>
        /// Gets or sets the connection to use from the Connection Library.
        /// </summary>
        [Designer(ControlType = DesignerControlType.DropDown, Description = "Connection Library", ListValuesDataSource = typeof(SqlStepConnectionLibraryTypeListItems), ListValuesDataSourceAutoPostBack = true, CssClass = "connectionLibrary")]
        public string ConnectionLibrary { get; set; }

        /// <summary>
        /// Gets or sets the connection provider to use.
        /// </summary>
        [Designer(ControlType = DesignerControlType.DropDown, Description = "Connection Provider", ListValuesDataSource = typeof(ConnectionProviderTypeListItems))]
        public string ConnectionProvider { get; set; }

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
        /// Get or sets the file name if the batch is to be
        /// read from a file.
        /// </summary>
        [Designer(ControlType = DesignerControlType.TextBox, Description = "SQL Batch Filename", RequiredField = false)]
        public string BatchFileName { get; set; }

        /// <summary>
        /// Gets or sets the batch.
        /// </summary>
        [Designer(ControlType = DesignerControlType.TextArea, Description = "SQL Batch", RequiredField = false)]
        public string Batch { get; set; }

        /// <summary>
        /// Gets or sets the statement separator.
        /// </summary>
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Statement Separator", RequiredField = true)]
        public string StatementSeperator { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if we should run the batch in a transaction context
        /// </summary>
        [Designer(ControlType = DesignerControlType.CheckBox, Description = "Run Batch in Transaction")]
        public string UseTransaction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if we should log the output of each statement.
        /// </summary>
        [Designer(ControlType = DesignerControlType.CheckBox, Description = "Log each statement in the batch")]
        public string LogEachStatement { get; set; }

        /// <summary>
        /// Defaults for a new step: the timeout stays a token to be expanded at run time, GO splits
        /// statements, SqlClient is the provider, and both transaction and per-statement logging
        /// start on.
        /// </summary>
        public SqlBatchStepData()
        {
            CommandTimeOut = "{{CommandTimeOut}}";
            ConnectionProvider = "SqlClient";
            // The separator goes into a regular expression without escaping, so characters with a
            // regex meaning act as pattern syntax.
            StatementSeperator = "GO";
            UseTransaction = BooleanHelper.GetBoolString(true);
            LogEachStatement = BooleanHelper.GetBoolString(true);
        }
    }
}
