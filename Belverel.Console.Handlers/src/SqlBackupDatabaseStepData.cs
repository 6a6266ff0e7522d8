/*
 * Describes the settings form for a SQL database backup step: connection string, command timeout,
 * database, optional backup name and description, backup type, backup set mode, target file name
 * and a zip flag. Both dropdowns take their choices from the list collections below through
 * ListValuesDataSource. The defaults pick one listed value for each dropdown.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    public class SqlBackupDatabaseStepData
    {
        [Designer(ControlType = DesignerControlType.DbConnectionStringBuilder, Description = "Connection String", RequiredField = true)]
        public string ConnectionString { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Command Timeout", RequiredField = true)]
        public string CommandTimeOut { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Database", RequiredField = true)]
        public string Database { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Name (optional)")]
        public string BackupName { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Description (optional)")]
        public string BackupDescription { get; set; }

        [Designer(ControlType = DesignerControlType.Dropdown, Description = "Backup Type", ListValuesDataSource = typeof(BackupTypeListItems))]
        public string BackupOption { get; set; }

        [Designer(ControlType = DesignerControlType.Dropdown, Description = "Backup Set", ListValuesDataSource = typeof(BackupSetTypeListItems))]
        public string BackupSetOption { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Backup Filename", RequiredField = true)]
        public string BackupToFileName { get; set; }

        [Designer(ControlType = DesignerControlType.Checkbox, Description = "Compress Backup to Zip Archive")]
        public string ZipBackup { get; set; }

        public SqlBackupDatabaseStepData()
        {
            // CommandTimeOut starts as a {{CommandTimeOut}} placeholder, not a number.
            CommandTimeOut = "{{CommandTimeOut}}";
            // OVERWRITE and FULL_BACKUP must keep matching a Value in BackupSetTypeListItems and
            // BackupTypeListItems, or the dropdown's default will not be among its choices.
            BackupSetOption = "OVERWRITE";
            BackupOption = "FULL_BACKUP";
            // ZipBackup is stored as BooleanHelper's string form of true, like the other checkbox
            // fields.
            ZipBackup = BooleanHelper.GetBoolString(true);
        }
    }

    public class BackupTypeListItems : DesignerListCollection
    {
        /// <summary>
        /// Each item uses the same string for Value and Text, so the stored option is exactly what
        /// the dropdown shows.
        /// </summary>
        public BackupTypeListItems(IDataService dataService)
        {
            Add(new DesignerListItem { Value = "FULL_BACKUP", Text = "FULL_BACKUP" });
            Add(new DesignerListItem { Value = "DIFFERENTIAL", Text = "DIFFERENTIAL" });
        }
    }

    public class BackupSetTypeListItems : DesignerListCollection
    {
        public BackupSetTypeListItems(IDataService dataService)
        {
            Add(new DesignerListItem { Value = "OVERWRITE", Text = "OVERWRITE" });
            Add(new DesignerListItem { Value = "APPEND", Text = "APPEND" });
        }
    }
}
