/*
 * Plain data holder that describes the database for the upgrade page: the current and required
 * schema levels, connection details, permission and existence flags, and whether a migration is
 * needed. MigrationRequired is stored as set and is not derived from the schema levels.
 */
namespace Belverel.Console.Web.Library.ViewModels
{
    public class SetupUpgradeViewModel
    {
        public string CurrentSchemaLevel { get; set; }
        public string RequiredSchemaLevel { get; set; }
        public string DatabaseName { get; set; }
        public string ServerName { get; set; }
        public string DatabaseUser { get; set; }

        public bool DatabaseConnectionStringIsSet { get; set; }
        public bool DatabaseCreateTablePermission { get; set; }

        public bool IsLocalDb { get; set; }
        public bool IsAuthenticated { get; set; }
        public bool DatabaseExists { get; set; }

        public string DatabaseConnectionString { get; set; }
        public string Identity { get; set; }

        public bool MigrationRequired { get; set; }
    }
}
