using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Massive;

namespace Belverel.Console.Library
{
    /// <summary>
    /// The tables of the server database, each keyed by its [ID] column ([Change] by [ChangeID]).
    /// </summary>
    public static class DynamicModels
    {
        public static DynamicModel Any(string connectionString)
        {
            return new DynamicModel(connectionString, "", "ID");
        }

        public static DynamicModel Any(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "", "ID");
        }

        public static DynamicModel AssemblyModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Assemblies]", "ID");
        }

        public static DynamicModel ChangeModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Change]", "ChangeID");
        }

        public static DynamicModel ConfigurationModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Configuration]", "ID");
        }

        public static DynamicModel DashboardModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Dashboards]", "ID");
        }

        public static DynamicModel GroupModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Groups]", "ID");
        }

        public static DynamicModel InstanceModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Instance]", "ID");
        }

        public static DynamicModel LogModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Logs]", "ID");
        }

        public static DynamicModel ProjectAbortModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[ProjectAbort]", "ID");
        }

        public static DynamicModel ProjectModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Projects]", "ID");
        }

        public static DynamicModel ProjectTriggersModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[ProjectTriggers]", "ID");
        }

        public static DynamicModel QueueFailureModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[QueueFailures]", "ID");
        }

        public static DynamicModel QueueModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Queue]", "ID");
        }

        public static DynamicModel ServiceModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Services]", "ID");
        }

        public static DynamicModel StepHistoryModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[StepHistory]", "ID");
        }

        public static DynamicModel StepModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Steps]", "ID");
        }

        public static DynamicModel StepStatisticsModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[StepStatistics]", "ID");
        }

        public static DynamicModel StoreTableColumnsModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[StoreTableColumns]", "ID");
        }

        public static DynamicModel StoreTableModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[StoreTables]", "ID");
        }

        public static DynamicModel SystemSettingModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[SystemSettings]", "ID");
        }

        public static DynamicModel TriggersModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Triggers]", "ID");
        }

        public static DynamicModel UserModel(IConnectionStringService connectionStringService)
        {
            return new DynamicModel(connectionStringService.DBConnectionString, "[Users]", "ID");
        }
    }
}
